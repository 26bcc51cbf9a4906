/*
 * Builds the input and output device descriptions from the form's radio buttons, combo boxes and
 * settings, and hands them to the shared reader. It also checks and reports the station
 * configuration the reader reads back, fills the serial device and plugin lists, localizes the
 * controls, moves and snaps the borderless window, and answers a Windows-message control protocol
 * from an external controlling window. _refreshDeviceList fills _deviceInfoList, keyed by combo
 * index, which _setInputDevice later looks up. _fillPluginsList puts "(none)" at index 0, which
 * _findSelectedPlugin relies on. WndProc decodes each control message into OrWareMessage, acts on
 * it and usually replies through _sendOrWareMessage with a response value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using GaldaVio;
using GaldaVio.Communication;
using GaldaVio.Communication.UsbDevice;
using GaldaVio.Db;
using GaldaVio.Common;
using System.Text.RegularExpressions;

namespace ReaderUI
{
    #region OrWare Integration

    /// <summary>
    /// Reader control via Windows message (WM_APP_ORWARE) is derived from the ORWARE ctrl.
    /// Variants and some parameters slightly changed.
    /// </summary>
    /// 
    enum OrWareMessage
    {
        // requests from orware to reader
        CONNECT_REQUEST = 1,
        /// <summary>
        /// Implicit values count on from CONNECT_REQUEST = 1, so these requests are 2 through 6.
        /// </summary>
        DISCONNECT_REQUEST,
        DEVICE_STATUS_REQUEST,
        QUIT_REQUEST,
        ALIVE_TEST_REQUEST,
        CHANGE_FLAGS_REQUEST,
        /// <summary>
        /// NOT_DEFINED is given -1 explicitly, so it does not shift the counting of the other
        /// members; _toDefinedMessage returns it for any wParam that matches no member.
        /// </summary>
        NOT_DEFINED = -1,
        // GaldaVio-specific
        CONNECT_RESPONSE = 11,
        /// <summary>
        /// Counting restarts after CONNECT_RESPONSE = 11, so these responses are 12 through 15 in
        /// this order. The pairing is by name, not by adding a fixed offset: ALIVE_TEST_REQUEST is
        /// 5 but ALIVE_TEST_RESPONSE is 14.
        /// </summary>
        DISCONNECT_RESPONSE,
        DEVICE_STATUS_RESPONSE,
        ALIVE_TEST_RESPONSE,
        CHANGE_FLAGS_RESPONSE,
        // requests from reader to orware
        READ_CARD_REQUEST = 21,
        /// <summary>
        /// Counting restarts after READ_CARD_REQUEST = 21, so these are 22 through 25.
        /// </summary>
        READ_CARD_RESPONSE,
        CARD_INSERTED_REQUEST,
        CARD_INSERTED_RESPONSE,
        READ_CARD_FAILED,
        // Appended with their own numbers, so the members above keep theirs.
        QUIT_RESPONSE = 16,
        /// <summary>
        /// QUIT_RESPONSE takes 16, the first free value after the responses. READ_COMPLETED takes
        /// 26, right after READ_CARD_FAILED (25), so the next two members become 27 and 28.
        /// </summary>
        READ_COMPLETED = 26,
        READ_PROGRESS_CHANGED,
        READOUT_READ_RESPONSE
    };

    #endregion OrWare Integration

    /// <summary>
    /// main form
    /// </summary>
    public partial class FormMain : Form
    {
        /// <summary>
        /// Handler for the reader's station-configuration event. It first rejects the three error
        /// results, then branches on product family: it logs and displays the device details and
        /// warns about settings that stop data from arriving. For text file output it also warns
        /// when the list format does not suit the operating mode.
        /// </summary>
        private void _reader_DeviceConfigurationRead(object sender, StationConfigurationEventArgs e)
        {
            // The event can arrive off the UI thread. The handler re-invokes itself on the form's
            // thread and returns, because the code below writes to txtStationConfig and shows
            // message boxes.
            if (InvokeRequired)
            {
                Invoke(new DeviceConfigurationReadEventHandler(_reader_DeviceConfigurationRead), new object[] { sender, e });
                return;
            }

            // This placeholder stays visible only when the result is an error or the product
            // family falls into the default branch. Every recognized family overwrites it.
            txtStationConfig.Text = "Unknown device";
            var msg = "no description available";

            var isError = false;
            // Only these three results count as errors. Any other result goes on to the family
            // check with msg and isError unchanged.
            switch (e.Result)
            {
                case StationConfigurationResult.OperatingModeNotSupported:
                    msg = "The selected operating mode is not supported on the current device.";
                    isError = true;
                    break;

                case StationConfigurationResult.BackupMemoryNotAvailable:
                    msg = "The device does not have a backup memory storage.";
                    isError = true;
                    break;

                case StationConfigurationResult.HardwareNotSupported:
                    msg = "Reading the backup of SI-Master with firmware < FW595 is not supported.";
                    isError = true;
                    break;
            }

            if (isError)
            {
                Program.OnLogEvent("The device configuration could not be read successfully. Reason is probably: " + e.Result, LogLevel.Exception);
                MessageBox.Show(string.Format("The device configuration could not be read successfully. Reason is probably: {0} ({1})", e.Result, msg), Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // On an error the devices are closed, so the user has to connect again after
                // fixing the cause.
                _closeDevices();
                return;
            }

            switch (e.Device.Product.ProductFamily)
            {
                case ProductFamily.BSMxxF3:
                case ProductFamily.SIMula:
                case ProductFamily.SimSrr:
                    Program.OnLogEvent(string.Format("GaldaVio device details --- S/N: {0}, FW: {1}, OpMode: {2}, Protocol: {3}, Channel: {4}",
                        e.Device.SerialNumber, e.Device.FirmwareVersion, e.Device.Product.ProductType, e.Device.SimSrrUseModD3Protocol, e.Device.SimSrrChannel), LogLevel.Config);

                    txtStationConfig.Text = string.Format("S/N: {0}, FW: {1}, OpMode: {2}, Protocol: {3}, Channel: {4}",
                        e.Device.SerialNumber, e.Device.FirmwareVersion, e.Device.Product.ProductType, e.Device.SimSrrUseModD3Protocol, e.Device.SimSrrChannel);

                    // Any value other than 1 triggers the warning, so 0 or an unexpected number
                    // both count as "AIR+ not enabled".
                    if (e.Device.SimSrrUseModD3Protocol != 1)
                    {
                        Program.OnLogEvent("The device is not configured to use AIR+ protocol. To use extended features it is recommended to enable AIR+ protocol for this device.", LogLevel.Warning);
                        MessageBox.Show("The device is not configured to use AIR+ protocol. To use extended features it is recommended to enable AIR+ protocol for this device.", Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    break;

                case ProductFamily.SI6Series:
                case ProductFamily.SI9Series:
                case ProductFamily.SI10Series:
                case ProductFamily.SI11Series:
                case ProductFamily.SI12Series:
                // the families the communication library reports for these stations
                case ProductFamily.Bsx7:
                case ProductFamily.Bsx8:
                case ProductFamily.Bs8SiMaster:
                case ProductFamily.Bsx8Ostarter:
                case ProductFamily.Bsf9:
                case ProductFamily.Bsm9:
                case ProductFamily.Bs11LoopAntenna:
                case ProductFamily.Bs11Large:
                case ProductFamily.Bs11Small:
                case ProductFamily.Bs12Gsm:
                    Program.OnLogEvent(string.Format("GaldaVio device details --- Code no.: {0} (S/N: {1}, FW: {2}), OpMode: {3}, AutoSend: {4}, Legacy prot: {5}",
                        e.Device.CodeNumber, e.Device.SerialNumber, e.Device.FirmwareVersion, e.Device.OperatingMode, e.Device.AutoSendMode, e.Device.LegacyProtocolMode), LogLevel.Config);

                    txtStationConfig.Text = string.Format("Code no.: {0} (S/N: {1}, FW: {2}), OpMode: {3}, AutoSend: {4}, Legacy prot: {5}",
                        e.Device.CodeNumber, e.Device.SerialNumber, e.Device.FirmwareVersion, e.Device.OperatingMode, e.Device.AutoSendMode, e.Device.LegacyProtocolMode);

                    // A station delivers data to this program only in Readout mode or with
                    // autosend. The else-if means that a station failing both tests gets only the
                    // first warning, even when legacy protocol is also on.
                    if (e.Device.OperatingMode != OperatingMode.Readout && !e.Device.AutoSendMode)
                    {
                        Program.OnLogEvent("The device is not configured to read cards and has not set autosend flag. No data can be processed from this device. Please reconfigure!", LogLevel.Warning);
                        MessageBox.Show(Program.Localization.LoadStringResource(string.Empty, "warning_station_malconfig", "The device is not configured to read cards and has not set autosend flag. No data can be processed from this station.\n\nPlease reconfigure!"), Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (e.Device.LegacyProtocolMode)
                    {
                        Program.OnLogEvent("The device is configured to use legacy protocol. This application does not support legacy protocol. Please reconfigure!", LogLevel.Warning);
                        MessageBox.Show(Program.Localization.LoadStringResource(string.Empty, "warning_station_malconfig_ext", "The device is configured to use legacy protocol.\nThis application does not support legacy protocol.\n\nPlease reconfigure!"), Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    // The list-format checks below matter only for text file output, so every
                    // other output type stops here after the warnings above.
                    if (CurrentOutputDevice.ReaderDeviceType != ReaderDeviceType.Textfile)
                    {
                        return;
                    }

                    // Punch-record modes and card-readout modes each clash with different list
                    // formats. For example, Control mode with SiTiming, or Readout mode with
                    // SiConfigControl, shows a warning and returns. A combination not listed falls
                    // through to the breaks.
                    switch (e.Device.OperatingMode)
                    {
                        case OperatingMode.Control:
                        case OperatingMode.Start:
                        case OperatingMode.Finish:
                        case OperatingMode.ReadoutLegacy:
                        case OperatingMode.Check:
                            switch (CurrentOutputDevice.ListFormat)
                            {
                                case ListFormat.SiConfigReadout:
                                case ListFormat.SiTiming:
                                    Program.OnLogEvent("The chosen list format for output text file is not recommenced to be used with autosend punch records! Please use different list format!", LogLevel.Warning);
                                    MessageBox.Show(Program.Localization.LoadStringResource(string.Empty, "warning_list_format_punch", "The chosen list format for output text file is not recommenced to be used with autosend punch records!\n\nPlease use different list format!"), Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                            }
                            break;

                        case OperatingMode.Readout:
                        case OperatingMode.ClearAccess:
                            switch (CurrentOutputDevice.ListFormat)
                            {
                                case ListFormat.SiConfigControl:
                                    Program.OnLogEvent("The chosen list format for output text file is not recommenced to be used with card readout records! Please use different list format!", LogLevel.Warning);
                                    MessageBox.Show(Program.Localization.LoadStringResource(string.Empty, "warning_list_format_card", "The chosen list format for output text file is not recommenced to be used with card readout records!\n\nPlease use different list format!"), Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                            }
                            break;
                    }
                    break;

                // Any family not listed above is treated as unsupported. The product type is shown
                // as a two-digit hex value, so a type of 10 prints as 0x0A, and the devices are
                // closed.
                default:
                    Program.OnLogEvent("GaldaVio device not recognized.", LogLevel.Exception);
                    MessageBox.Show(string.Format("The device could not be recognized or is not supported (Product identifier: 0x{0:X2}).", (int)e.Device.Product.ProductType), Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _closeDevices();
                    break;
            }
        }

        /// <summary>
        /// Writes each reported integrity issue as one indented warning line between begin and end
        /// marker lines. An empty item list logs only the two markers.
        /// </summary>
        private static void _reader_DatabaseIntegrityFailure(object sender, DatabaseIntegrityFailureEventArgs e)
        {
            Program.OnLogEvent("##### BEGIN Database integrity check, found issues ############################################################", LogLevel.Warning);
            foreach (var item in e.Items)
            {
                Program.OnLogEvent(string.Format("   {0}", item), LogLevel.Warning);
            }
            Program.OnLogEvent("##### END Database integrity check ############################################################################", LogLevel.Warning);
        }

        /// <summary>
        /// Turns the input selection into a ReaderDeviceInfo, assigns it to Program.Reader and
        /// saves it to the settings. It returns false on any failed check. suppressErrors only
        /// hides the validation message boxes; the return value is the same either way.
        /// </summary>
        private bool _setInputDevice(bool suppressErrors = false)
        {
            ReaderDeviceInfo deviceInfo = null;

            if (rdoInputSiDevice.Checked)
            {
                // check if there is a device found at all
                if (cmbSerialPort.Items.Count == 0)
                {
                    if (!suppressErrors)
                    {
                        MessageBox.Show(Program.Localization.LoadStringResource(string.Empty, "Error_No_Serial_Device",
                            "There was no suitable serial port device found on your system.\nConnect a suitable device to the computer and refresh the applications device list or choose a different input device."),
                            Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    return false;
                }

                // check if the information about stored USB device information is missing
                if (!_deviceInfoList.ContainsKey(cmbSerialPort.SelectedIndex) ||
                    !ReaderDeviceInfo.IsDeviceValid(_deviceInfoList[cmbSerialPort.SelectedIndex].DeviceName))
                {
                    if (!suppressErrors)
                    {
                        MessageBox.Show(Program.Localization.LoadStringResource(string.Empty, "Error_Determine_Device", "Could not determine device. Please refresh the device list and retry."), Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }

                deviceInfo = new ReaderDeviceInfo(_deviceInfoList[cmbSerialPort.SelectedIndex], ReaderDeviceType.SiDevice);
            }
            else if (rdoInputSiLive.Checked)
            {
                // Validation of the input settings happens in a separate method; the settings read
                // below are assumed to be filled once it returns true.
                if (!_siLiveSoapValidateInputSettingsFromUi(true))
                {
                    return false;
                }

                // The TryParse result is not checked. Text it cannot parse leaves eventId at 0.
                long.TryParse(Program.Settings.SiLiveSoapEventId, out long eventId);
                deviceInfo = new ReaderDeviceInfo(ReaderDeviceType.SiLiveSoapService, "SiLiveSoapService")
                {
                    SiLiveSoapUrl = Program.Settings.SiLiveSoapUrl,
                    SiLiveSoapApiKey = Program.Settings.SiLiveSoapApiKey,
                    SiLiveSoapEventId = eventId,
                    SiLiveSoapFilterStartDate = Program.Settings.SiLiveSoapFilterStartDate,
                    SiLiveSoapFilterEndDate = Program.Settings.SiLiveSoapFilterEndDate,
                    SiLiveSoapFilterCn = Program.Settings.SiLiveSoapFilterCn,
                    SiLiveSoapOffset = Program.Settings.SiLiveSoapFilterOffset
                };
            }

            // deviceInfo is still null only when neither input radio button is checked.
            if (deviceInfo == null)
            {
                if (!suppressErrors)
                {
                    MessageBox.Show(Program.Localization.LoadStringResource(string.Empty, "Error_Determine_Device", "Could not determine device. Please refresh the device list and retry."), Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }

            // Assigning the input device to the reader may throw. The exception text is shown and
            // the method returns false before the settings are changed.
            try
            {
                Program.Reader.InputDevice = deviceInfo;
            }
            catch (Exception ex)
            {
                MessageBox.Show(Program.Localization.LoadStringResource(Name, "Error_Prepare_Device", "An exception occured preparing the device {0}: \n\n{1}.", new object[] { CurrentInputDevice, ex.Message }), Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // The settings are updated only after the reader has accepted the device, so a
            // rejected device is not remembered for the next start.
            Program.Settings.InputDeviceName = deviceInfo.DeviceName;
            Program.Settings.InputDeviceType = deviceInfo.ReaderDeviceType;

            lblInputSiLiveLastPoll.Text = string.Empty;
            toolTipNormal.SetToolTip(lblInputSiLiveLastPoll, string.Empty);

            picInputDevice.Visible = true;

            return true;
        }

        /// <summary>
        /// finds the currently selected plugin in the lookup box
        /// </summary>
        /// <returns>null if no plugin is selected or a matching AvailablePlugin is correspondingly selected</returns>
        private Plugin.AvailablePlugin _findSelectedPlugin()
        {
            // Index 0 always holds the "(none)" entry added by _fillPluginsList. A list with fewer
            // than two items therefore has no plugin in it, and index 0 means no plugin is chosen.
            if (cmbOutputPlugins.Items.Count < 2 || cmbOutputPlugins.SelectedIndex == 0)
                return null;

            // The plugin is looked up by its displayed name, which _fillPluginsList takes from
            // pi.Instance.Name.
            return Program.Plugins.AvailablePlugins.Find(cmbOutputPlugins.Text);
        }

        /// <summary>
        /// Builds the output ReaderDeviceInfo from whichever output radio button is checked, saves
        /// the chosen values to the settings and passes the device on to _setCurrentOutputDevice.
        /// suppressErrors hides only the empty-field warnings.
        /// </summary>
        private bool _setOutputDevice(bool suppressErrors = false)
        {
            ReaderDeviceInfo deviceInfo = null;

            if (rdoOutputNone.Checked)
            {
                // The "none" output option can still carry a plugin. With a plugin selected, the
                // output becomes a Plugin device named after that plugin.
                var pi = _findSelectedPlugin();

                if (pi == null)
                {
                    deviceInfo = new ReaderDeviceInfo(ReaderDeviceType.None);
                }
                else
                {
                    deviceInfo = new ReaderDeviceInfo(ReaderDeviceType.Plugin, pi.Instance.Name);

                    // plugin is initialized via new device info members
                    _mustInitPlugin = true;

                    // plugin is selected -> hook events
                    _activePlugin = pi;

                    // unregister possibly stale events
                    _activePlugin.Instance.PluginExceptionOccured -= new FileLoggerEventHandler(_plugin_PluginExceptionOccured);
                    // Both handlers are removed before they are added, so calling this method
                    // again for the same plugin leaves one subscription per event instead of two.
                    _activePlugin.Instance.PluginWriteLogEntry -= new FileLoggerEventHandler(_plugin_PluginWriteLogEntry);

                    _activePlugin.Instance.PluginExceptionOccured += new FileLoggerEventHandler(_plugin_PluginExceptionOccured);
                    _activePlugin.Instance.PluginWriteLogEntry += new FileLoggerEventHandler(_plugin_PluginWriteLogEntry);
                }
            }
            else if (rdoOutputTextFile.Checked)
            {
                // An empty path is rejected. Any non-empty text is accepted here without further
                // checks.
                if (txtOutputTextFile.Text == string.Empty)
                {
                    if (!suppressErrors)
                    {
                        MessageBox.Show(Program.Localization.LoadStringResource(string.Empty, "Error_OutFile_Empty", "Please define a text file to output data to."), Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    return false;
                }

                deviceInfo = new ReaderDeviceInfo(ReaderDeviceType.Textfile, string.Empty);

                // Index 0, or -1 with no selection, gives SiReader; 1 to 4 must follow the
                // order of the combo box items.
                switch (cmbOutputFileFormat.SelectedIndex)
                {
                    // Example: a SelectedIndex of 3 gives ListFormat.SiTiming.
                    case 1:
                        deviceInfo.ListFormat = ListFormat.SiConfigReadout;
                        break;
                    case 2:
                        deviceInfo.ListFormat = ListFormat.SiConfigControl;
                        break;
                    case 3:
                        deviceInfo.ListFormat = ListFormat.SiTiming;
                        break;
                    case 4:
                        deviceInfo.ListFormat = ListFormat.SiReceive;
                        break;
                    default:
                        deviceInfo.ListFormat = ListFormat.SiReader;
                        break;
                }

                deviceInfo.FilePath = txtOutputTextFile.Text;

                // The chosen format is saved so the combo box can be restored on the next start.
                Program.Settings.TextFileFormat = deviceInfo.ListFormat;
            }
            else if (rdoOutputDatabase.Checked)
            {
                if (cmbOutputDatabase.Text == string.Empty)
                {
                    if (!suppressErrors)
                    {
                        MessageBox.Show(Program.Localization.LoadStringResource(string.Empty, "Error_OutDb_Empty", "Please define a database host to output data to."), Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    return false;
                }

                // Index 0, or -1 when nothing is selected, falls to the default branch and selects
                // MySql. Indices 1 to 3 must follow the order of the combo box items.
                switch (cmbDatabaseType.SelectedIndex)
                {
                    case 1:
                        Program.Settings.DatabaseType = DatabaseType.MsSql;
                        break;

                    case 2:
                        Program.Settings.DatabaseType = DatabaseType.SqLite;
                        break;

                    case 3:
                        Program.Settings.DatabaseType = DatabaseType.MsAccess;
                        break;
                    default:
                        Program.Settings.DatabaseType = DatabaseType.MySql;
                        break;
                }

                // The typed host is added to the stored host list, and the combo box is then
                // rebuilt from that list.
                Program.Settings.AddDatabaseHost(cmbOutputDatabase.Text);

                cmbOutputDatabase.Items.Clear();
                cmbOutputDatabase.Items.AddRange(Program.Settings.DatabaseHosts.ToArray());
                // SelectedIndex 0 is valid here because the list has just had a host added to it.
                cmbOutputDatabase.SelectedIndex = 0;

                // The device takes its host from the first entry of the refreshed list, the same
                // entry the combo box now selects.
                deviceInfo = new ReaderDeviceInfo(ReaderDeviceType.Database, Program.Settings.DatabaseType.ToString())
                {
                    Hostname = Program.Settings.DatabaseHosts[0],
                    Port = Program.Settings.DatabasePortMySql,
                    UserName = Program.Settings.DatabaseUserName,
                    Password = Program.Settings.DatabaseUserPassword,
                    SchemaName = Program.Settings.DatabaseSchemaName,
                    DatabaseType = Program.Settings.DatabaseType
                };

                _updateDatabaseInfo();
            }
            else if (rdoOutputSiLive.Checked)
            {
                // This validation writes the API key and event id into the settings that the
                // device below is built from.
                if (!_siLiveSoapValidateOutputSettingsFromUi(true))
                {
                    return false;
                }

                // The TryParse result is not checked. A value the validation accepts but long
                // cannot hold, such as 19 digits above long.MaxValue, leaves eventId at 0.
                long.TryParse(Program.Settings.SiLiveSoapEventId, out long eventId);
                deviceInfo = new ReaderDeviceInfo(ReaderDeviceType.SiLiveSoapService, "SiLiveSoapService")
                {
                    SiLiveSoapUrl = Program.Settings.SiLiveSoapUrl,
                    SiLiveSoapApiKey = Program.Settings.SiLiveSoapApiKey,
                    SiLiveSoapEventId = eventId,
                    SiLiveSoapFilterStartDate = Program.Settings.SiLiveSoapFilterStartDate,
                    SiLiveSoapFilterEndDate = Program.Settings.SiLiveSoapFilterEndDate,
                    SiLiveSoapFilterCn = Program.Settings.SiLiveSoapFilterCn,
                    SiLiveSoapOffset = Program.Settings.SiLiveSoapFilterOffset
                };
            }

            // deviceInfo stays null only when no output radio button is checked. In that case no
            // device is set and the method still returns true.
            if (deviceInfo != null)
            {
                if (!_setCurrentOutputDevice(deviceInfo))
                {
                    return false;
                }
            }

            picOutputDevice.Visible = true;

            return true;
        }

        /// <summary>
        /// Forwards a plugin's log entries to the program log unchanged.
        /// </summary>
        private static void _plugin_PluginWriteLogEntry(object sender, FileLoggerEventArgs e)
        {
            Program.OnLogEvent(e);
        }

        /// <summary>
        /// Every exception event is logged, but a message box appears only when the event is
        /// flagged as an exception and actually carries one.
        /// </summary>
        private static void _plugin_PluginExceptionOccured(object sender, FileLoggerEventArgs e)
        {
            Program.OnLogEvent(e);

            if (e.IsException && e.ThrownException != null)
            {
                MessageBox.Show("An exception occured during an operation in the plugin. The error message is: " + e.ThrownException.Message, Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Rebuilds the plugin tree and the output plugin combo box from Program.Plugins, and
        /// clears the plugin detail labels. The selection is kept by plugin name across the
        /// rebuild.
        /// </summary>
        private void _fillPluginsList()
        {
            var selected = string.Empty;

            // remember selected plugin
            if (cmbOutputPlugins.Items.Count > 1 && cmbOutputPlugins.SelectedIndex > 0)
            {
                selected = cmbOutputPlugins.Text;
            }

            tvwPlugins.Nodes.Clear();
            cmbOutputPlugins.Items.Clear();

            lblPluginName.Text = string.Empty;
            lblPluginCompatibleVersion.Text = string.Empty;
            lblPluginAuthor.Text = string.Empty;
            lblPluginDescription.Text = string.Empty;
            lblPluginVersion.Text = string.Empty;

            // Adding "(none)" first places the plugin at combo index i + 1 for the i-th available
            // plugin, which _findSelectedPlugin relies on.
            cmbOutputPlugins.Items.Add("(none)");

            foreach (Plugin.AvailablePlugin pi in Program.Plugins.AvailablePlugins)
            {
                var tn = new TreeNode(pi.Instance.Name, 0, 0);

                tvwPlugins.Nodes.Add(tn);
                cmbOutputPlugins.Items.Add(pi.Instance.Name);
            }

            if (!string.IsNullOrEmpty(selected))
            {
                // FindStringExact returns -1 when the saved plugin is no longer available; the
                // check below then falls back to "(none)".
                cmbOutputPlugins.SelectedIndex = cmbOutputPlugins.FindStringExact(selected);
            }

            if (cmbOutputPlugins.SelectedIndex == -1)
            {
                cmbOutputPlugins.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Lists the available devices in the serial port combo box and rebuilds _deviceInfoList so
        /// that each combo index maps to its DeviceInfo. _setInputDevice depends on that mapping.
        /// </summary>
        private void _refreshDeviceList()
        {
            Program.OnLogEvent("Gathering devices and filling device lists", LogLevel.Info);

            cmbSerialPort.Items.Clear();
            // A new dictionary replaces the old one, so indices from an earlier list can never
            // point at the wrong device.
            _deviceInfoList = new Dictionary<int, DeviceInfo>();

            var deviceList = DeviceInfo.GetAvailableDeviceList(true, 5);

            Program.OnLogEvent(string.Format("DeviceInfo.GetAvailableDeviceList completed, found {0} devices", deviceList.Count), LogLevel.Info);

            var index = 0;
            foreach (var info in deviceList)
            {
                var deviceInfo = info;
                cmbSerialPort.Items.Add(DeviceInfo.GetPrettyDeviceName(info));

                // The device saved in the settings is preselected. If more than one device has
                // that name, the last one wins.
                if (info.DeviceName == Program.Settings.InputDeviceName)
                {
                    cmbSerialPort.SelectedIndex = index;
                }

                // The dictionary key is the combo index the item was just added under, so both
                // stay in step.
                _deviceInfoList.Add(index++, deviceInfo);
            }

            // Without a match on the saved name, the first device is selected so a device is
            // always chosen when any exist.
            if (cmbSerialPort.Items.Count > 0 && cmbSerialPort.SelectedIndex == -1)
            {
                cmbSerialPort.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Lets the user drag the window by pressing the left button on the form and moving. Mouse
        /// capture is released and a non-client button-down on the caption is sent, so Windows runs
        /// its normal window-move loop. Nothing happens while the window is maximized or minimized.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button != MouseButtons.Left) return;
            if (WindowState != FormWindowState.Normal) return;
            ReleaseCapture();
            SendMessage(this.Handle, WM_NCLBUTTONDOWN, new UIntPtr(HT_CAPTION), IntPtr.Zero);
        }

        /// <summary>
        /// Same drag behaviour as OnMouseMove, for use as a MouseMove handler on controls that sit
        /// on the form.
        /// </summary>
        private void OnControlMouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            if (WindowState != FormWindowState.Normal) return;
            ReleaseCapture();
            SendMessage(this.Handle, WM_NCLBUTTONDOWN, new UIntPtr(HT_CAPTION), IntPtr.Zero);
        }

        #region OrWare Integration

        /// <summary>
        /// Casting an int to an enum never fails in C#, so Enum.IsDefined is used to catch unknown
        /// values. For example, 7 matches no member and gives NOT_DEFINED, while 16 gives
        /// QUIT_RESPONSE.
        /// </summary>
        private static OrWareMessage _toDefinedMessage(int value)
        {
            if (Enum.IsDefined(typeof(OrWareMessage), value)) return (OrWareMessage)value;
            return OrWareMessage.NOT_DEFINED;
        }

        /// <summary>
        /// Sends one control message to the controlling window: the OrWareMessage value in wParam
        /// and a payload in lParam. It does nothing unless the program is externally controlled and
        /// that window's handle is known.
        /// </summary>
        private static void _sendOrWareMessage(OrWareMessage wParam, int lParam)
        {
            if (!Program.IsOrWareControlled) return;
            if (Program.OrWareWindowHandle == IntPtr.Zero) return;

            // SendMessage is synchronous, so the log line below is written only after the
            // receiving window has handled the message.
            SendMessage(Program.OrWareWindowHandle, WM_APP_ORWARE, new UIntPtr((uint)wParam), new IntPtr(lParam));

            Program.OnLogEvent(string.Format("ORWARE ### SEND - hwnd: 0x{0:X} ; ", Program.OrWareWindowHandle.ToInt32())
                             + string.Format("msg: 0x{0:X} ; wParam: 0x{1:X} ({2}) ; lParam: 0x{3:X}", WM_APP_ORWARE, (uint)wParam, wParam, lParam), LogLevel.Debug);
        }

        #endregion OrWare Integration

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // The position is adjusted in place, and the message still goes on to base.WndProc
                // so Windows applies the changed values.
                case WM_WINDOWPOSCHANGING:                        // Sent to a window whose size, position or place in the Z order is about to change
                    _snapToDesktopBorder(m.LParam);
                    break;
                #region OrWare Integration
                case WM_APP_ORWARE:
                    // When the program is not externally controlled, the message is not handled
                    // here and goes to base.WndProc like any other message.
                    if (Program.IsOrWareControlled)
                    {
                        Program.OnLogEvent(string.Format("ORWARE ###  REC - hwnd: 0x{0:X} ; ", m.HWnd.ToInt32())
                               + string.Format("msg: 0x{0:X} ; wParam: 0x{1:X} ({2}) ; lParam: 0x{3:X}", m.Msg, m.WParam.ToInt32(), _toDefinedMessage(m.WParam.ToInt32()), m.LParam.ToInt32()), LogLevel.Debug);

                        var message = _toDefinedMessage(m.WParam.ToInt32());
                        switch (message)
                        {
                            case OrWareMessage.CONNECT_REQUEST:
                                // The response is sent before connecting, and a repeated request
                                // while already connected only gets the response.
                                _sendOrWareMessage(OrWareMessage.CONNECT_RESPONSE, 0);
                                if (IsConnected == false)                                // only if currently disconnected
                                {
                                    _connectDisconnect(true);
                                }
                                break;
                            case OrWareMessage.DEVICE_STATUS_REQUEST:
                                // The reply carries the reader's input device state, cast to int,
                                // in lParam.
                                _sendOrWareMessage(OrWareMessage.DEVICE_STATUS_RESPONSE, (int)Program.Reader.InputDeviceState);
                                break;
                            case OrWareMessage.DISCONNECT_REQUEST:
                                _sendOrWareMessage(OrWareMessage.DISCONNECT_RESPONSE, 0);
                                if (IsConnected == true)
                                {
                                    _connectDisconnect(false);
                                }
                                break;
                            case OrWareMessage.QUIT_REQUEST:
                                // Closing the form ends the session, and no response is sent for
                                // this request.
                                Close();
                                break;
                            case OrWareMessage.ALIVE_TEST_REQUEST:
                                // The reply carries this form's own window handle, so the
                                // controller can address it.
                                _sendOrWareMessage(OrWareMessage.ALIVE_TEST_RESPONSE, this.Handle.ToInt32());
                                break;
                            case OrWareMessage.CHANGE_FLAGS_REQUEST:
                                // Bit 0 of lParam sets card-detection-only mode and bit 1 sets
                                // sub-second times. For example, lParam 3 sets both, and 2 sets
                                // only sub-seconds.
                                var options = m.LParam.ToInt32();
                                Program.Reader.SiDeviceDetectCardOnly = (options & 1) == 1;
                                Program.Reader.SiDeviceUseSubSeconds = (options & 2) == 2;
                                _sendOrWareMessage(OrWareMessage.CHANGE_FLAGS_RESPONSE, 0);
                                break;
                            default:
                                // undefined messages are ignored
                                break;
                        }
                        // Handled control messages return here without calling base.WndProc, and
                        // so does any undefined value.
                        return;
                    }
                    break;
                #endregion OrWare Integration
            }

            base.WndProc(ref m);
            // After default processing, a hit test that lands on the client area is reported as
            // caption. Pressing anywhere on the form background then drags the window.
            if (m.Msg == WM_NCHITTEST && (int)m.Result == HTCLIENT) m.Result = (IntPtr)HT_CAPTION;
        }

        /// <summary>
        /// Reads the WINDOWPOS structure that lParam points to, moves it onto the nearest
        /// working-area edge when that edge is within SNAP_OFFSET pixels, and writes it back so
        /// Windows uses the new position.
        /// </summary>
        private void _snapToDesktopBorder(nint lParam)
        {
            var posStruct = (WindowPos)Marshal.PtrToStructure(lParam, typeof(WindowPos));

            // Too lazy to test all combos, this clause filters out most of them:
            if ((posStruct.flags & SWP.NoSize) != 0 && (posStruct.flags & SWP.NoMove) != 0)
                return;

            var workArea = Screen.FromControl(this).WorkingArea;
            bool change = false;

            // Workarea snapping
            if (Math.Abs(posStruct.x - workArea.X) <= SNAP_OFFSET)
            {
                posStruct.x = workArea.X;
                change = true;
            }
            else if (Math.Abs((posStruct.x + posStruct.cx) - workArea.Right) <= SNAP_OFFSET)
            {
                // Snapping to the right edge keeps the width and moves x so that x + cx equals
                // workArea.Right.
                posStruct.x = workArea.Right - posStruct.cx;
                change = true;
            }

            if (Math.Abs(posStruct.y - workArea.Y) <= SNAP_OFFSET)
            {
                posStruct.y = workArea.Y;
                change = true;
            }
            else if (Math.Abs((posStruct.y + posStruct.cy) - workArea.Bottom) <= SNAP_OFFSET)
            {
                posStruct.y = workArea.Bottom - posStruct.cy;
                change = true;
            }

            // The structure is written back only if something changed, so other window position
            // changes pass through untouched.
            if (change)
            {
                Marshal.StructureToPtr(posStruct, lParam, true);
            }
        }

        /// <summary>
        /// Switches the localization to the given language code, saves it, ticks the matching
        /// language in the list and re-translates every control. If the language cannot be set, it
        /// only logs a warning and changes nothing.
        /// </summary>
        private void _setUiLanguage(string code)
        {
            if (!Program.Localization.SetLanguage(code))
            {
                Program.OnLogEvent("Could not select language " + code, LogLevel.Warning);
                return;
            }

            Program.Settings.UiLanguageCode = code;

            // update language items list; avoid re-setting the active language
            lstVwLanguages.ItemChecked -= lstVwLanguages_ItemChecked;
            foreach (ListViewItem item in lstVwLanguages.Items)
            {
                // Each list item's Tag holds its language code, so exactly the items whose Tag
                // equals code end up checked.
                item.Checked = (item.Tag.ToString() == code);
            }
            lstVwLanguages.ItemChecked += lstVwLanguages_ItemChecked;

            // recursively get all controls and localize
            _missingLangItems = new StringBuilder();
            _getLocalizationToControl(this);

            // The column and tab captions are loaded inside a try block, so a failure here is
            // logged and the rest of the switch still completes.
            try
            {
                lstVwLanguages.Columns[0].Text = Program.Localization.LoadStringResource(string.Empty, "lstVwEvents_hdrEventName", "Name");
                lstVwLanguages.Columns[1].Text = Program.Localization.LoadStringResource(string.Empty, "lstVwLanguages_hdrVersion", "Version");
                lstVwLanguages.Columns[2].Text = Program.Localization.LoadStringResource(string.Empty, "lstVwLanguages_hdrTranslator", "Translator");

                tabGeneral.Text = Program.Localization.LoadStringResource(string.Empty, "tabMain_tabGeneral", "Device settings");
                tabLanguages.Text = Program.Localization.LoadStringResource(string.Empty, "tabMain_tabLanguages", "Languages");
                tabMaintenance.Text = Program.Localization.LoadStringResource(string.Empty, "tabMain_tabMaintenance", "Maintenance");
                tabPlugins.Text = Program.Localization.LoadStringResource(string.Empty, "tabMain_tabLog", "Log");
            }
            catch (Exception ex)
            {
                Program.OnLogEvent("Failed to load UI language strings.", ex);
            }

            pnlMissingElements.Visible = !string.IsNullOrEmpty(_missingLangItems.ToString());

            Program.OnLogEvent("Switched language to " + Program.Localization.CurrentLanguage.Name + ", " + Program.Localization.CurrentLanguage.FilePath + " ", LogLevel.Info);
        }

        /// <summary>
        /// Translates a control and then each of its children recursively. The resource key is the
        /// form's Name plus the control's Name, and the control's current text is the fallback.
        /// Controls without a resource are recorded in _missingLangItems.
        /// </summary>
        private void _getLocalizationToControl(Control item)
        {
            // The help keyword "no_translate" excludes only this control's own text; its children
            // are still visited below.
            if (localizationHelper.GetHelpKeyword(item) != "no_translate")
            {
                // Unnamed controls have no key to look up, so they are neither translated nor
                // reported as missing.
                if (!string.IsNullOrEmpty(item.Name))
                {
                    if (Program.Localization.HasStringResource(Name, item.Name))
                    {
                        item.Text = Program.Localization.LoadStringResource(Name, item.Name, item.Text);
                    }
                    else
                    {
                        _missingLangItems.AppendLine("Missing element: " + Name + "." + item.Name);
                    }
                }
            }

            // recursive code
            if (!item.HasChildren)
            {
                return;
            }

            foreach (Control child in item.Controls)
            {
                _getLocalizationToControl(child);
            }
        }

        /// <summary>
        /// Flips the ShowSettings flag and resizes the form's client height. When shown, the height
        /// reaches SNAP_OFFSET below the bottom of tabMain; when hidden, it stops SNAP_OFFSET above
        /// tabMain's top. For example, with tabMain at Top 100 and Height 300, the heights are 400
        /// + SNAP_OFFSET and 100 - SNAP_OFFSET.
        /// </summary>
        private void _showHideSettings()
        {
            // cannot get it done via Anchor = Top|Bottom...
            Program.Settings.ShowSettings = !Program.Settings.ShowSettings;
            ClientSize = Program.Settings.ShowSettings
                ? new Size(ClientSize.Width, tabMain.Top + tabMain.Height + SNAP_OFFSET)
                : new Size(ClientSize.Width, tabMain.Top - SNAP_OFFSET);
        }

        /// <summary>
        /// Checks the output API key and event id text boxes and copies each into the settings once
        /// it passes. Because the key is stored before the event id is checked, a bad event id
        /// returns false with the key already saved.
        /// </summary>
        private bool _siLiveSoapValidateOutputSettingsFromUi(bool showMessage = true)
        {
            // The key must have the 8-4-4-4-12 hexadecimal group layout, either case, and nothing
            // else around it.
            if (string.IsNullOrEmpty(txtOutputSoapApiKey.Text) ||
                !Regex.IsMatch(txtOutputSoapApiKey.Text, @"^[A-Fa-f0-9]{8}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{12}$"))
            {
                if (showMessage)
                {
                    MessageBox.Show("The API key is empty or does not seem to be of correct format. Please check again.", Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }

            // force lower case, although connection is case insensitive
            Program.Settings.SiLiveSoapApiKey = txtOutputSoapApiKey.Text.ToLower();

            // Only 1 to 19 decimal digits are accepted, with no sign or spaces.
            if (string.IsNullOrEmpty(txtOutputSoapEventId.Text) ||
                !Regex.IsMatch(txtOutputSoapEventId.Text, "^[0-9]{1,19}$"))
            {
                if (showMessage)
                {
                    MessageBox.Show("The event id is empty or does not seem to be of correct format (numeric, max 19 digits). Please check again.", Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }

            Program.Settings.SiLiveSoapEventId = txtOutputSoapEventId.Text;
            return true;
        }
    }
}
