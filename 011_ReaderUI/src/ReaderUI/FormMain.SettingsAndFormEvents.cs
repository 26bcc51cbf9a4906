/*
 * Validates and stores the SI-Live input settings, loads the persisted settings into the controls,
 * switches the input and output panels, and handles form load, form closing and several reader
 * library events. FormMain_Load fills the device list, country resources, language list and plugin
 * list, subscribes to reader and settings events, and then calls _applySettings. _applySettings
 * runs again each time Program.SettingsChanged fires through _settingsChanged. Program.Settings is
 * the shared state: the validator writes user input into it, and _applySettings repairs
 * out-of-range values in it before pushing them to the controls. On close, the form detaches its
 * handlers, closes the devices and raises the settings-changed event one last time.
 */
namespace ReaderUI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using LanmeVo.Controls;
    using GaldaVio;
    using GaldaVio.Common;
    using GaldaVio.Communication;
    using GaldaVio.Communication.UsbDevice;

    /// <summary>
    /// The main window.
    /// </summary>
    public partial class FormMain : Form
    {
        #region Private Methods

        #region Settings

        /// <summary>
        /// Validates the settings regarding SI Live Soap service input.
        /// </summary>
        /// <param name="showMessage">Set to true if an options message should be shown.</param>
        /// <returns>True if valid, otherwise false.</returns>
        private Boolean _siLiveSoapValidateInputSettingsFromUi(Boolean showMessage = true)
        {
            // API key
            if (String.IsNullOrEmpty(txtInputSoapApiKey.Text) || !new Regex(@"^[A-Fa-f0-9]{8}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{12}$").IsMatch(txtInputSoapApiKey.Text))
            {
                if (showMessage)
                {
                    MessageBox.Show("The API key is empty or does not seem to be of correct format. Please check again.", Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }
            // Only reached once the key matches five hexadecimal groups of 8-4-4-4-12 characters,
            // with either case allowed. It is stored lower-cased, as _applySettings also shows it.
            // Each setting is written as soon as its own check passes, so a later failure leaves
            // the earlier settings already updated.
            Program.Settings.SiLiveSoapApiKey = txtInputSoapApiKey.Text.ToLower();

            // Event Id
            if (String.IsNullOrEmpty(txtInputSoapEventId.Text) || !Regex.IsMatch(txtInputSoapEventId.Text, @"^[0-9]{1,19}$"))
            {
                // The event id stays a string. It is accepted only as one to nineteen ASCII digits
                // with no sign, spaces or separators, so for example "00042" passes as it is.
                if (showMessage)
                {
                    MessageBox.Show("The event id is empty or does not seem to be of correct format (numeric, max 19 digits). Please check again.", Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }
            // Stored exactly as typed, leading zeros included.
            Program.Settings.SiLiveSoapEventId = txtInputSoapEventId.Text;

            // Filter: Event Date
            DateTime startFilterDate = DateTime.MinValue;
            // DateTime.MinValue in both bounds means "no date filter". An empty text box leaves
            // both bounds at that value, and they are stored that way below.
            DateTime endFilterDate = DateTime.MinValue;
            if (!String.IsNullOrEmpty(txtInputSoapFilterDate.Text))
            {
                // Set to true only when the text parses as one date or as a valid pair. A filled
                // but unparsable text then ends in the error branch.
                var isOk = false;

                // Parse as single date
                if (DateTime.TryParse(txtInputSoapFilterDate.Text.Trim(), out startFilterDate))
                {
                    // A single date is a range of one day, with start and end equal.
                    endFilterDate = startFilterDate;
                    isOk = true;
                }
                else
                {
                    // Split data type filter
                    var datesString = txtInputSoapFilterDate.Text.Split(new[] { " - " }, StringSplitOptions.None);
                    // The separator must be exactly space, hyphen, space. Text with a bare hyphen
                    // between two dates does not split into two parts, so it fails unless
                    // DateTime.TryParse accepted it as a single date above.
                    if (datesString.Length == 2)
                    {
                        isOk = true;
                        // Both halves are parsed even when the first fails. isOk ends false if
                        // either fails.
                        if (!DateTime.TryParse(datesString[0].Trim(), out startFilterDate))
                        {
                            isOk = false;
                        }
                        if (!DateTime.TryParse(datesString[1].Trim(), out endFilterDate))
                        {
                            isOk = false;
                        }
                        // Compares only the calendar dates, so a range within one day with a later
                        // start time still passes. A start after the end is rejected and is not
                        // swapped.
                        if (startFilterDate.Date > endFilterDate.Date)
                        {
                            isOk = false;
                        }
                    }

                    if (!isOk)
                    {
                        if (showMessage)
                        {
                            MessageBox.Show("The filter date does not seem to be of correct format 'start_date - end_date'. Please check again.", Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        return false;
                    }
                }
            }
            // Reached for an empty filter, a single date or a valid range. The empty case stores
            // the MinValue pair, which _siLiveSoapShowDateSpan shows as an empty box.
            Program.Settings.SiLiveSoapFilterStartDate = startFilterDate;
            Program.Settings.SiLiveSoapFilterEndDate = endFilterDate;

            // Filter offset
            if (udInputSoapOffset.Value < 0 || udInputSoapOffset.Value > 99999)
            {
                if (showMessage)
                {
                    MessageBox.Show("The offset value does not seem to be correct (0 - 99 999). Please check again.", Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }
            // The decimal cast drops any fraction, for example 12.7 becomes 12.
            Program.Settings.SiLiveSoapFilterOffset = (Int32)udInputSoapOffset.Value;

            // Filter: Control number
            if (udInputSoapFilterCn.Value < 0 || udInputSoapFilterCn.Value > 511)
            {
                // Valid control numbers lie from 0 to 511 inclusive. Zero is allowed.
                if (showMessage)
                {
                    MessageBox.Show("The filter codenumber does not seem to be correct (0 - 511). Please check again.", Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }
            Program.Settings.SiLiveSoapFilterCn = (Int32)udInputSoapFilterCn.Value;

            // Returned only when every check above passed and all values were written to
            // Program.Settings.
            return true;
        }

        /// <summary>
        /// Shows the date span already available inside the settings, e.g. as filter for SI Live input mode.
        /// </summary>
        private void _siLiveSoapShowDateSpan()
        {
            // Builds the filter text back from the stored bounds. It also normalises those bounds
            // in Program.Settings, so the settings object can change as a side effect.
            var dateSpan = String.Empty;
            // Both bounds unset means no filter, and the text box is cleared.
            if (Program.Settings.SiLiveSoapFilterStartDate == DateTime.MinValue && Program.Settings.SiLiveSoapFilterEndDate == DateTime.MinValue)
            {
                dateSpan = String.Empty;
            }
            else
            {
                // some validity checks
                if (Program.Settings.SiLiveSoapFilterStartDate == DateTime.MinValue) { Program.Settings.SiLiveSoapFilterStartDate = Program.Settings.SiLiveSoapFilterEndDate; }
                // When only one bound is set it is copied to the other, which turns the filter
                // into a single day.
                if (Program.Settings.SiLiveSoapFilterEndDate == DateTime.MinValue) { Program.Settings.SiLiveSoapFilterEndDate = Program.Settings.SiLiveSoapFilterStartDate; }
                // A reversed range is swapped here rather than rejected. Only the date parts are
                // compared, so two times on the same day are never swapped.
                if (Program.Settings.SiLiveSoapFilterStartDate.Date > Program.Settings.SiLiveSoapFilterEndDate.Date)
                {
                    var tempDate = Program.Settings.SiLiveSoapFilterStartDate;
                    Program.Settings.SiLiveSoapFilterStartDate = Program.Settings.SiLiveSoapFilterEndDate;
                    Program.Settings.SiLiveSoapFilterEndDate = tempDate;
                }

                // construct filter based on mode
                dateSpan = Program.Settings.SiLiveSoapFilterStartDate == Program.Settings.SiLiveSoapFilterEndDate
                            ? String.Format("{0:d}", Program.Settings.SiLiveSoapFilterStartDate)
                            : String.Format("{0:d} - {1:d}", Program.Settings.SiLiveSoapFilterStartDate, Program.Settings.SiLiveSoapFilterEndDate);
            }

            // A single date is shown when start and end are equal as full DateTime values,
            // including the time. Otherwise the text has the "start - end" form, which
            // _siLiveSoapValidateInputSettingsFromUi can parse back. Both use the current
            // culture's short date pattern.
            txtInputSoapFilterDate.Text = dateSpan;
        }

        /// <summary>
        /// This action applies all settings from the config object to the UI.
        /// </summary>
        private void _applySettings()
        {
            // Reloads Program.Settings from the settings file, repairs each value that is missing
            // or out of range, and pushes the result into the controls. FormMain_Load calls it,
            // and _settingsChanged calls it each time Program.SettingsChanged fires.
            Program.OnLogEvent("Loading and applying settings from file " + Program.SettingsFileName, LogLevel.Info);
            if (!File.Exists(Program.SettingsFileName))
            {
                Program.OnLogEvent("Settings file not found at " + Program.SettingsFileName, LogLevel.Warning);
                // A missing file or a failed load both start from a fresh ApplicationSettings, so
                // all the repairs below then apply to its default values.
                Program.Settings = new ApplicationSettings();
            }
            else
            {
                if (!Program.LoadSettings(Program.SettingsFileName))
                {
                    Program.Settings = new ApplicationSettings();
                }
            }

            // A zero log level is treated as unset and raised to Force. The file log then uses the
            // same level.
            if (Program.Settings.LogLevel == 0)
            {
                Program.Settings.LogLevel = LogLevel.Force;
            }
            Program.OnLogEvent("Log level set to " + Program.Settings.LogLevel, LogLevel.Debug);
            Program.FileLog.Level = Program.Settings.LogLevel;

            // Window
            Location = Program.Settings.Location;


            // Prepending: Output text file
            if (_isValidFilePath(Program.Settings.TextFileLocation))
            {
                // A stored path is shown only if _isValidFilePath accepts it. Otherwise it is
                // cleared in the settings, and the text box keeps its current text.
                txtOutputTextFile.Text = Program.Settings.TextFileLocation;
            }
            else
            {
                Program.Settings.TextFileLocation = String.Empty;
            }

            // Input: General settings
            if (Program.Settings.EventId < 1)
            {
                // Event ids below 1, including 0 and negative values, are raised to 1 before the
                // reader and the text box receive them.
                Program.Settings.EventId = 1;
            }
            Program.Reader.CurrentEventId = Program.Settings.EventId;
            txtEventId.Text = Program.Settings.EventId.ToString();

            // Output: General settings
            Program.Reader.TextFileEncoding = Program.Settings.TextFileEncoding;
            switch (Program.Settings.TextFileFormat)
            {
                case ListFormat.SiConfigReadout:
                case ListFormat.SiConfigControl:
                case ListFormat.SiTiming:
                case ListFormat.SiReceive:
                    // The enum value is used directly as the combo index, so these four
                    // ListFormat values must match the item order of cmbOutputFileFormat; any
                    // other value selects the first item.
                    cmbOutputFileFormat.SelectedIndex = (Int32)Program.Settings.TextFileFormat;
                    break;
                default:
                    cmbOutputFileFormat.SelectedIndex = 0;
                    break;
            }

            // Falls back to the localization default when no language code is stored or the stored
            // code is not among the available languages.
            if (!String.IsNullOrEmpty(Program.Settings.UiLanguageCode) && Program.Localization.HasLanguage(Program.Settings.UiLanguageCode))
            {
                _setUiLanguage(Program.Settings.UiLanguageCode);
            }
            else
            {
                _setUiLanguage(Program.Localization.DefaultLanguageCode);
            }

            // Toggle settins view
            Program.Settings.ShowSettings = !Program.Settings.ShowSettings;
            _showHideSettings();

            // Database
            if (Program.Settings.DatabaseHosts == null || Program.Settings.DatabaseHosts.Count == 0)
            {
                // A null or empty host list receives one "localhost" entry. This keeps the
                // AddRange and index selection further down from working on an empty list.
                Program.Settings.AddDatabaseHost("localhost");
            }
            // Ports outside the valid TCP range 1 to 65535 are reset to 3306. Empty user name,
            // password and schema name are then filled with fixed defaults.
            if (Program.Settings.DatabasePortMySql < 1 || Program.Settings.DatabasePortMySql > 65535)
            {
                Program.Settings.DatabasePortMySql = 3306;
            }
            if (String.IsNullOrEmpty(Program.Settings.DatabaseUserName))
            {
                Program.Settings.DatabaseUserName = "galdavio";
            }
            if (String.IsNullOrEmpty(Program.Settings.DatabaseUserPassword))
            {
                Program.Settings.DatabaseUserPassword = "galdavio";
            }
            if (String.IsNullOrEmpty(Program.Settings.DatabaseSchemaName))
            {
                Program.Settings.DatabaseSchemaName = "lcgaldavio_events";
            }
            // A non-empty custom connection string hides and disables the host combo, the SQLite
            // button and the database picture, and shows the connection string box instead. An
            // empty string does the reverse, so only one of the two groups is ever visible.
            Program.Reader.DatabaseCustomConnectionString = Program.Settings.DatabaseCustomConnectionString;
            txtCustomConnectionString.Text = Program.Settings.DatabaseCustomConnectionString;
            cmbOutputDatabase.Enabled = String.IsNullOrEmpty(Program.Settings.DatabaseCustomConnectionString);
            cmbOutputDatabase.Visible = String.IsNullOrEmpty(Program.Settings.DatabaseCustomConnectionString);
            btnOutputSQLite.Enabled = String.IsNullOrEmpty(Program.Settings.DatabaseCustomConnectionString);
            btnOutputSQLite.Visible = String.IsNullOrEmpty(Program.Settings.DatabaseCustomConnectionString);
            picOutputDatabase.Enabled = String.IsNullOrEmpty(Program.Settings.DatabaseCustomConnectionString);
            picOutputDatabase.Visible = String.IsNullOrEmpty(Program.Settings.DatabaseCustomConnectionString);
            txtCustomConnectionString.Visible = !(String.IsNullOrEmpty(Program.Settings.DatabaseCustomConnectionString));

            // Output: SI-Live
            if (String.IsNullOrEmpty(Program.Settings.SiLiveSoapApiKey) || !new Regex(@"^[A-Fa-f0-9]{8}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{12}$").IsMatch(Program.Settings.SiLiveSoapApiKey))
            {
                // A stored key that does not match the 8-4-4-4-12 hexadecimal pattern is
                // discarded. The SI-Live input and output boxes then both show an empty key.
                Program.Settings.SiLiveSoapApiKey = String.Empty;
            }
            // The input and output panels share one key and one event id, so both text boxes get
            // the same stored values.
            txtInputSoapApiKey.Text = txtOutputSoapApiKey.Text = Program.Settings.SiLiveSoapApiKey.ToLower();
            if (String.IsNullOrEmpty(Program.Settings.SiLiveSoapEventId))
            {
                Program.Settings.SiLiveSoapEventId = String.Empty;
            }
            txtInputSoapEventId.Text = txtOutputSoapEventId.Text = Program.Settings.SiLiveSoapEventId;
            // Fills the date filter box and may normalise the stored start and end dates as a side
            // effect.
            _siLiveSoapShowDateSpan();
            // The value is checked against the control's own Minimum and Maximum before it is
            // assigned. Setting NumericUpDown.Value outside that range throws, so an out-of-range
            // stored value is reset to 0 first.
            if (Program.Settings.SiLiveSoapFilterOffset < udInputSoapOffset.Minimum || Program.Settings.SiLiveSoapFilterOffset > udInputSoapOffset.Maximum)
            {
                Program.Settings.SiLiveSoapFilterOffset = 0;
            }
            udInputSoapOffset.Value = Program.Settings.SiLiveSoapFilterOffset;
            if (Program.Settings.SiLiveSoapFilterCn < udInputSoapFilterCn.Minimum || Program.Settings.SiLiveSoapFilterCn > udInputSoapFilterCn.Maximum)
            {
                Program.Settings.SiLiveSoapFilterCn = 0;
            }
            udInputSoapFilterCn.Value = Program.Settings.SiLiveSoapFilterCn;

            // Set default indices
            cmbDatabaseType.SelectedIndex = 0;
            // These defaults run first, so the plugin and database type combos already show their
            // first item before the output switch below may change the selection.
            cmbOutputPlugins.SelectedIndex = 0;

            // Select the serial port according to http://stackoverflow.com/a/17396136/1692850
            if (cmbSerialPort.Items.Count > 0)
            {
                // Looks up the saved input device by name among the entries of _deviceInfoList.
                // The key of the matching entry is used as the combo index.
                if (_deviceInfoList != null && _deviceInfoList.Count > 0 && !String.IsNullOrEmpty(Program.Settings.InputDeviceName))
                {
                    // store the port in the selected index
                    cmbSerialPort.SelectedIndex = _deviceInfoList.FirstOrDefault(x => x.Value.DeviceName == Program.Settings.InputDeviceName).Key;
                }
                // If no valid index was set, the first port is selected, so a non-empty port list
                // always ends with a selection.
                if (cmbSerialPort.SelectedIndex == -1)
                {
                    cmbSerialPort.SelectedIndex = 0;
                }
            }

            // Select the correct radio button according to http://stackoverflow.com/a/1177505/1692850
            switch (Program.Settings.InputDeviceType)
            {
                // Only SiLive selects the online input; None, GaldaVio and any other value use the
                // station device.
                case ReaderDeviceType.SiLiveSoapService:  // SI-Live
                    rdoInputSiLive.Checked = true;
                    break;
                case ReaderDeviceType.None:
                case ReaderDeviceType.SiDevice:
                default:
                    rdoInputSiDevice.Checked = true;
                    break;
            }
            // Picks the output radio button that matches the stored output type. An unknown value
            // falls back to the text file output.
            switch (Program.Settings.OutputDeviceType)
            {
                case ReaderDeviceType.None:
                    rdoOutputNone.Checked = true;
                    break;
                case ReaderDeviceType.Plugin:
                    // Plugin output uses the "none" radio button. Its panel is the one where
                    // _outputActivatePanel(1) shows the plugin configure link. The stored plugin
                    // name then selects the combo entry.
                    rdoOutputNone.Checked = true;
                    if (cmbOutputPlugins.Items.Count > 0)
                    {
                        if (!String.IsNullOrEmpty(Program.Settings.OutputDeviceName))
                        {
                            // FindStringExact returns -1 when no item has that exact text. The
                            // check below then falls back to the first plugin.
                            cmbOutputPlugins.SelectedIndex = cmbOutputPlugins.FindStringExact(Program.Settings.OutputDeviceName);
                        }
                        if (cmbOutputPlugins.SelectedIndex == -1)
                        {
                            cmbOutputPlugins.SelectedIndex = 0;
                        }
                    }
                    break;
                case ReaderDeviceType.Database:
                    rdoOutputDatabase.Checked = true;
                    if (cmbDatabaseType.Items.Count > 0)
                    {
                        switch (Program.Settings.DatabaseType)
                        {
                            // Fixed combo positions: MsSql is 1, SqLite is 2 and MsAccess is 3.
                            // Every other database type uses item 0, so the combo items must keep
                            // this order.
                            case DatabaseType.MsSql: cmbDatabaseType.SelectedIndex = 1; break;
                            case DatabaseType.SqLite: cmbDatabaseType.SelectedIndex = 2; break;
                            case DatabaseType.MsAccess: cmbDatabaseType.SelectedIndex = 3; break;
                            default: cmbDatabaseType.SelectedIndex = 0; break;
                        }
                    }
                    break;
                case ReaderDeviceType.SiLiveSoapService:
                    rdoOutputSiLive.Checked = true;
                    break;
                case ReaderDeviceType.Textfile:
                default:
                    rdoOutputTextFile.Checked = true;
                    break;
            }

            // SQL connections
            cmbOutputDatabase.Items.AddRange(Program.Settings.DatabaseHosts.ToArray());
            if (cmbOutputDatabase.Items.Count > 0)
            {
                cmbOutputDatabase.SelectedIndex = 0;
            }

            // Auto-update
            // ReSharper disable once ConvertIfToOrExpression
            if (Program.Settings.UpdateCheckFreqDays > 30 || Program.Settings.UpdateCheckFreqDays < 0)
            {
                // The update check interval must be from 0 to 30 days. Any other value becomes 7.
                Program.Settings.UpdateCheckFreqDays = 7;
            }
            switch (Program.Settings.UpdateChannel)
            {
                case "release":
                case "test":
                    break;
                default:
                    // Only "release" and "test" are kept as update channels. Anything else, null
                    // included, becomes "release".
                    Program.Settings.UpdateChannel = "release";
                    break;
            }
        }

        #endregion

        #region UI

        /// <summary>
        /// Activates the desired input panel and visually disables the others. Indices start at 1 instead of 0.
        /// </summary>
        /// <param name="enableIndex">The index to enable.</param>
        private void _inputActivatePanel(Int32 enableIndex = 0)
        {
            // Index 1 shows the SI device panel and index 2 shows the SI-Live panel. The default
            // 0, or any other value, hides and disables both panels and makes both labels regular.
            pnlInputSiDevice.Visible = enableIndex == 1;
            pnlInputSiLive.Visible = enableIndex == 2;
            pnlInputSiDevice.Enabled = enableIndex == 1;
            pnlInputSiLive.Enabled = enableIndex == 2;

            // Both fonts copy the family and size of rdoOutputNone, so the input and output radio
            // buttons look alike.
            var boldFont = new Font(rdoOutputNone.Font.FontFamily, rdoOutputNone.Font.Size, FontStyle.Bold);
            var regularFont = new Font(rdoOutputNone.Font.FontFamily, rdoOutputNone.Font.Size, FontStyle.Regular);
            rdoInputSiDevice.Font = enableIndex == 1 ? boldFont : regularFont;
            rdoInputSiLive.Font = enableIndex == 2 ? boldFont : regularFont;
			
            // The apply link is enabled on every call, whichever panel is chosen.
            lnkLblInputApply.Enabled = true;

            // The last poll label belongs to the SI-Live input and is shown only with that panel.
            lblInputSiLiveLastPoll.Visible = enableIndex == 2;
        }

        /// <summary>
        /// Activates the desired output panel and visually disables the others. Indices start at 1 instead of 0.
        /// </summary>
        /// <param name="enableIndex">The index to enable.</param>
        private void _outputActivatePanel(Int32 enableIndex = 0)
        {
            // Index mapping: 1 is none/plugin, 2 is text file, 3 is database and 4 is SI-Live. The
            // plugin configure link is shown only with the none panel, because plugin output is
            // selected through that radio button.
            lnkLblPluginConfigure2.Visible = enableIndex == 1;
            pnlOutputNone.Visible = pnlOutputNone.Enabled = enableIndex == 1;
            pnlOutputTextFile.Visible = pnlOutputTextFile.Enabled = enableIndex == 2;
            pnlOutputDatabase.Visible = pnlOutputDatabase.Enabled = enableIndex == 3;
            pnlOutputSiLive.Visible = pnlOutputSiLive.Enabled = enableIndex == 4;

            // The chosen output's radio button turns bold and the other three turn regular. For
            // index 0 all four are regular.
            var boldFont = new Font(rdoOutputNone.Font.FontFamily, rdoOutputNone.Font.Size, FontStyle.Bold);
            var regularFont = new Font(rdoOutputNone.Font.FontFamily, rdoOutputNone.Font.Size, FontStyle.Regular);
            rdoOutputNone.Font = enableIndex == 1 ? boldFont : regularFont;
            rdoOutputTextFile.Font = enableIndex == 2 ? boldFont : regularFont;
            rdoOutputDatabase.Font = enableIndex == 3 ? boldFont : regularFont;
            rdoOutputSiLive.Font = enableIndex == 4 ? boldFont : regularFont;
        }

        #endregion

        #region Utils

        /// <summary>
        /// Displays a comma-seperated list.
        /// </summary>
        /// <param name="addresses">The collection of addresses to be displayed.</param>
        /// <returns>The addresses as comma-seperated list (string).</returns>
        private static String _getIpAddressList(IEnumerable<IPAddress> addresses)
        {
            // Each address is appended with a leading ", ". The first two characters are then
            // removed, so for example two addresses give "a, b".
            var addressList = new StringBuilder();
            foreach (var addressItem in addresses)
            {
                addressList.AppendFormat(", {0}", addressItem);
            }
            // Needs at least one address, because StringBuilder.Remove(0, 2) throws when the
            // builder holds fewer than two characters.
            return addressList.Remove(0, 2).ToString();
        }

        /// <summary>
        /// Determines the Operating System, processor, memory info and returns it as a string.
        /// </summary>
        /// <remarks>
        /// Source: http://www.codeproject.com/Articles/12365/Get-computer-details-using-C
        /// </remarks>
        /// <returns>Device info as string.</returns>
        private static String _getMachineDetails()
        {
            // Two WMI queries: the operating system query gives the OS line and the memory values,
            // and the processor query gives the CPU line. The memory values are collected in the
            // first loop and printed in the second.
            var os = new ManagementObjectSearcher("SELECT Caption, BuildType, CSDVersion, OSArchitecture, MUILanguages, Version, FreePhysicalMemory, TotalVisibleMemorySize FROM Win32_OperatingSystem");
            var coll = os.Get();
            var machineInfo = String.Empty;
            var systemProductName = String.Empty;
            var serviceProductName = String.Empty;
            var serviceCsdVersion = String.Empty;
            var serviceOsArchitecture = String.Empty;
            var serviceMuiLanguages = String.Empty;
            var serviceVersion = String.Empty;
            UInt32 serviceTotalMemory = 0;
            UInt32 serviceFreeMemory = 0;
            var cpuManufactorer = String.Empty;
            var cpuName = String.Empty;
            var cpuCoreCount = String.Empty;

            // get some OS informations from WMI
            try
            {
                // One line is appended for each Win32_OperatingSystem instance. Each property is
                // read only when WMI returns a non-null value, so a missing property keeps its
                // previous value or the empty default.
                foreach (var service in coll)
                {
                    if (service["Caption"] != null)
                    {
                        systemProductName = service["Caption"].ToString().Trim();
                    }

                    if (service["BuildType"] != null)
                    {
                        serviceProductName = service["BuildType"].ToString().Trim();
                    }

                    // Yes CsdVersion, i.e. should read Service Pack version
                    if (service["CsdVersion"] != null)
                    {
                        serviceCsdVersion = service["CsdVersion"].ToString().Trim();
                    }

                    if (service["OsArchitecture"] != null)
                    {
                        serviceOsArchitecture = service["OsArchitecture"].ToString().Trim();
                    }

                    if (service["MuiLanguages"] != null)
                    {
                        // MUILanguages comes back as a string array. It is joined with commas, and
                        // an unexpected type gives an empty string.
                        var array = service["MuiLanguages"] as string[];
                        serviceMuiLanguages = array == null ? String.Empty : String.Join(", ", array);
                    }

                    if (service["Version"] != null)
                    {
                        serviceVersion = service["Version"].ToString().Trim();
                    }

                    if (service["TotalVisibleMemorySize"] != null)
                    {
                        serviceTotalMemory = UInt32.Parse(service["TotalVisibleMemorySize"].ToString());
                    }

                    if (service["FreePhysicalMemory"] != null)
                    {
                        serviceFreeMemory = UInt32.Parse(service["FreePhysicalMemory"].ToString());
                    }

                    // The placeholders are not in argument order: {3} is the architecture and {2}
                    // the version. The service pack part, with its leading comma, appears only
                    // when it is non-empty.
                    machineInfo += String.Format("OS: {0} {1} ({3}); v{2}{4}; {5}", systemProductName, serviceProductName, serviceVersion, serviceOsArchitecture, String.IsNullOrEmpty(serviceCsdVersion) ? String.Empty : ", " + serviceCsdVersion, serviceMuiLanguages);
                }
            }
            catch (Exception)
            {
                // If reading the OS instances throws, everything collected so far is replaced by
                // Environment.OSVersion.
                machineInfo = Environment.OSVersion.ToString();
            }

            os = new ManagementObjectSearcher("SELECT Manufacturer, Name, NumberOfCores FROM Win32_Processor");
            coll = os.Get();

            // A newline separates the OS part from the CPU part only when the OS part is
            // non-empty.
            machineInfo += String.IsNullOrEmpty(machineInfo) ? String.Empty : "\n";
            try
            {
                foreach (var service in coll)
                {
                    if (service["Manufacturer"] != null)
                    {
                        cpuManufactorer = service["Manufacturer"].ToString();
                    }

                    if (service["Name"] != null)
                    {
                        cpuName = service["Name"].ToString();
                    }

                    if (service["NumberOfCores"] != null)
                    {
                        cpuCoreCount = service["NumberOfCores"].ToString();
                    }

                    // One CPU line is added for each processor instance, and each CPU line carries
                    // the same memory figures from the OS query. In the format, {4} is the total
                    // memory and {3} the free memory.
                    machineInfo += String.Format("CPU: {0}x {1} {2}\nMEM: {4:###,###,###} KB total, {3:###,###,###} KB available", cpuCoreCount, cpuManufactorer, cpuName, serviceFreeMemory, serviceTotalMemory);
                }
            }
            catch (Exception)
            {
            }

            return machineInfo;
        }

        /// <summary>
        /// Validates a certain string and checks it for a valid file path.
        /// </summary>
        /// <remarks>
        /// Based on http://stackoverflow.com/a/4996509/1692850
        /// and http://stackoverflow.com/a/4996670/1692850
        /// </remarks>
        /// <param name="filePath">The string to be checked.</param>
        /// <returns>True if it is valid, otherwise false.</returns>
        private static Boolean _isValidFilePath(String filePath)
        {
            if (String.IsNullOrEmpty(filePath))
            {
                return false;
            }

            // A bare file name such as "out.txt" has an empty directory part, and a path ending in
            // a separator has an empty file name. The checks below reject both.
            var dir = Path.GetDirectoryName(filePath);
            var file = Path.GetFileName(filePath);

            // Check if there is a directory returned
            if (String.IsNullOrEmpty(dir))
            {
                return false;
            }

            // Check if there is a filename
            if (String.IsNullOrEmpty(file))
            {
                return false;
            }

            // Check if any of the path chars matches with the invalid chars
            if (Path.GetInvalidPathChars().Any(invalidChar => dir.Contains(invalidChar.ToString(CultureInfo.InvariantCulture))))
            {
                // The directory part must not contain any character from Path.GetInvalidPathChars.
                // Then the file name must not contain any character from
                // Path.GetInvalidFileNameChars, which is a larger set that includes the
                // separators.
                return false;
            }

            // Check if the filename contains only valid chars
            if (Path.GetInvalidFileNameChars().Any(invalidChar => file.Contains(invalidChar.ToString(CultureInfo.InvariantCulture))))
            {
                return false;
            }

            // Only the form of the path is checked. Whether the directory or file exists is not
            // checked.
            return true;
        }

        #endregion

        #endregion

        #region Events

        #region Form

        /// <summary>
        /// Form closing event with proper application shutdown.
        /// </summary>
        /// <param name="sender">The object sending this event.</param>
        /// <param name="e">Event arguments.</param>
        private void FormMain_FormClosing(Object sender, FormClosingEventArgs e)
        {
            // Shutdown steps in order: detach the state handlers, close the devices, mark the form
            // as disconnected, answer a controlling OrWare process, and finally raise the settings
            // event.
            Program.OnLogEvent("Initiating shutdown, runlevel is set to: Shutdown...", LogLevel.Force);

            Program.OnLogEvent("Cutting connections...", LogLevel.Info);
            // The state handlers are detached before _closeDevices, so state changes raised while
            // the devices close no longer reach this form.
            Program.Reader.InputDeviceStateChanged -= _reader_InputDeviceStateChanged;
            Program.Reader.OutputDeviceStateChanged -= _reader_OutputDeviceStateChanged;
            _closeDevices();

            IsConnected = false;

            // When the application is controlled by an OrWare process, that process receives
            // QUIT_RESPONSE with the value 0.
            if (Program.IsOrWareControlled)
            {
                _sendOrWareMessage(OrWareMessage.QUIT_RESPONSE, 0);
            }

            // Save settings
            Program.SettingsChanged -= _settingsChanged;
            // _settingsChanged is detached first, so raising the event here does not run
            // _applySettings again on a form that is closing.
            Program.OnSettingsChanged();
        }

        /// <summary>
        /// Form load event with loading of all important stuff.
        /// </summary>
        /// <param name="sender">The object sending this event.</param>
        /// <param name="e">Event arguments.</param>
        private void FormMain_Load(Object sender, EventArgs e)
        {
            Program.OnLogEvent("Settings and UI loading...", LogLevel.Debug);
            // Starts with the SI device input panel and the text file output panel. _applySettings
            // later checks the radio buttons that match the stored settings.
            _inputActivatePanel(1);
            _outputActivatePanel(2);

            // The title shows the assembly name, the product version and the date part of the
            // executable's last write time.
            Text = String.Format("{0} v{1} ({2:d})", Program.AssemblyName, Program.ProductVersionString, new FileInfo(Assembly.GetExecutingAssembly().Location).LastWriteTime.Date);


            // Adjust UI place
            ClientSize = new Size(ClientSize.Width, tabMain.Top - SNAP_OFFSET);

            // Workaround since .NET3.5 SP1: Color mistake
            foreach (TabPage tab in tabMain.TabPages)
            {
                tab.BackColor = SystemColors.Control;
            }

            // Visually update the list of devices sticked to the computer
            _refreshDeviceList();

            // Load UI resources in memory
            Program.OnLogEvent("Loading resources...", LogLevel.Info);
            // Must run before the language list is filled, because each language's flag is looked
            // up through Countries.FindItemByIsoAlphaCode.
            Countries.Load();

            // Events from Program.Reader
            Program.OnLogEvent("Subscribing to GaldaVio.Reader library events...", LogLevel.Info);
            // The reader events are subscribed before _applySettings, so the reader changes made
            // there can already reach these handlers.
            Program.Reader.InputDeviceChanged += _reader_InputDeviceChanged;
            Program.Reader.OutputDeviceChanged += _reader_OutputDeviceChanged;
            Program.Reader.InputDeviceStateChanged += _reader_InputDeviceStateChanged;
            Program.Reader.OutputDeviceStateChanged += _reader_OutputDeviceStateChanged;
            Program.Reader.LogEvent += _reader_LogEvent;
            Program.Reader.ErrorOccured += _reader_ErrorOccured;
            Program.Reader.OnlineStampRead += _reader_OnlineStampRead;
            Program.Reader.SiCardIn += _reader_SiCardIn;
            Program.Reader.SiCardReadProgressChanged += _reader_SiCardReadProgressChanged;
            Program.Reader.SiCardReadCompleted += _reader_SiCardReadCompleted;
            Program.Reader.DeviceConfigurationRead += _reader_DeviceConfigurationRead;
            Program.Reader.DatabaseIntegrityFailure += _reader_DatabaseIntegrityFailure;
            Program.Reader.RadioReadoutCardCompleted += _reader_RadioReadoutCardCompleted;
            Program.Reader.RadioReadoutCardIncomplete += _reader_RadioReadoutCardIncomplete;
            Program.Reader.SiLiveSoapQueryComplete += _reader_SiLiveSoapQueryComplete;

            // Localization
            lstVwLanguages.ItemChecked -= lstVwLanguages_ItemChecked;
            // ItemChecked is detached above while items are added. This keeps the checked handler
            // from running during the fill, and it is attached again afterwards.
            foreach (var language in Program.Localization.AvailableLanguages)
            {
                var listItem = new ListViewItem(language.Name) { Tag = language.Code };
                lstVwLanguages.Items.Add(listItem);
                // Rows are shaded by the count after adding: the first row (count 1) is light
                // grey, the second is the window colour, and so on. An incompatible language
                // overrides this with a reddish background.
                listItem.BackColor = lstVwLanguages.Items.Count % 2 == 0 ? SystemColors.Window : Color.FromArgb(0xEE, 0xEE, 0xEE);
                if (!language.IsCompatible)
                {
                    listItem.BackColor = Color.FromArgb(0xFF, 0xC0, 0xC0);
                }
                listItem.SubItems.Add(language.Version);
                listItem.SubItems.Add(language.Translator);
                if (language.IsDefault)
                {
                    listItem.Selected = true;
                }
                // A country with a flag adds that flag to the image list and points the item at
                // the last image. Otherwise the item uses image 0.
                var country = Countries.FindItemByIsoAlphaCode(language.IsoAlphaCode);
                if (country != null && country.HasFlag)
                {
                    imgLstLanguage.Images.Add(country.Flag);
                    listItem.ImageIndex = imgLstLanguage.Images.Count - 1;
                }
                else
                {
                    listItem.ImageIndex = 0;
                }
            }
            // After this, the settings event is subscribed and the plugin list is filled before
            // _applySettings runs. The plugin combo must already hold its items for the stored
            // plugin to be selected.
            lstVwLanguages.ItemChecked += lstVwLanguages_ItemChecked;

            // Settings
            Program.SettingsChanged += _settingsChanged;

            // Plugins
            _fillPluginsList();

            // Apply settings
            _applySettings();
        }

        /// <summary>
        /// Event from GaldaVio library inidicating the progress of readout.
        /// </summary>
        /// <param name="sender">The object sending this event.</param>
        /// <param name="e">Event arguments.</param>
        private void _reader_SiCardReadProgressChanged(Object sender, ProgressChangedEventArgs e)
        {
            // The library may raise this event from another thread. Invoke runs the same handler
            // again synchronously on the UI thread, and the current call returns.
            if (InvokeRequired)
            {
                Invoke(new ProgressChangedEventHandler(_reader_SiCardReadProgressChanged), new[] { sender, e });
                return;
            }

            // Progress is only forwarded, as a percentage, to a controlling OrWare process.
            // Without one this event has no visible effect.
            if (Program.IsOrWareControlled)
            {
                _sendOrWareMessage(OrWareMessage.READ_PROGRESS_CHANGED, e.ProgressPercentage);
            }
        }

        /// <summary>
        /// Event from GaldaVio library indicating that a SI card has been inserted and card data will be read.
        /// </summary>
        /// <param name="sender">The object sending this event.</param>
        /// <param name="e">Event arguments.</param>
        private void _reader_SiCardIn(Object sender, SiCardEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new SiCardEventHandler(_reader_SiCardIn), new[] { sender, e });
                return;
            }

            // Nothing is sent without an OrWare controller or without card data.
            if (!Program.IsOrWareControlled || e.Card == null)
            {
                return;
            }

            // In detect-only mode the controller is told that a card was inserted. Otherwise it is
            // told that a readout was read. Both messages carry the card number cast to Int32.
            _sendOrWareMessage(Program.Reader.SiDeviceDetectCardOnly
                                    ? OrWareMessage.CARD_INSERTED_RESPONSE
                                    : OrWareMessage.READOUT_READ_RESPONSE,
                               (Int32)e.Card.SiidValue);
        }

        /// <summary>
        /// Event from GaldaVio library to indicate that settings were changed and should be applied.
        /// </summary>
        /// <param name="sender">The object sending this event.</param>
        /// <param name="e">Event arguments.</param>
        private void _settingsChanged(Object sender, EventArgs e)
        {
            // Each time settings change, the whole settings file is reloaded and applied again
            // through _applySettings.
            _applySettings();
        }

        /// <summary>
        /// Event from GaldaVio tlibrary to indicate that update check failed (no Internet access, no update server).
        /// </summary>
        /// <param name="sender">The object sending this event.</param>
        /// <param name="ex">Event arguments.</param>
        private static void _updateCheck_ErrorOccured(object sender, Exception ex)
        {
            // A failed update check is only logged with its exception. The UI shows no message.
            Program.OnLogEvent("Update check failed due to an error.", ex);
        }

        #endregion

        #endregion
    }
}
