/*
 * Provides a base view that connects to a station or dongle over either a serial COM port or an
 * HID-to-UART bridge, passes the bytes it reads to a HardwareReader and writes that reader's
 * commands back to the device. Connecting runs a chain of steps: detect the hardware, read and
 * check its configuration (offering to reprogram it), check the link speed, then check the station
 * clock, before PortOpened is called. Each step issues one reader command and registers a callback
 * through WaitForHardware. A 25 ms timer loop in PollForData reads and frames input, retries
 * failed commands and fires the pending callback when the reader reports the task done or its tick
 * budget runs out. Failures end in ClosePort, which drops the port and resets the shared
 * connection state and the controls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using GaldaVio.SiReader;
using GaldaVio.WinBase;
using System.Diagnostics.CodeAnalysis;
using GaldaVio.Base;
using System.Drawing;
using SLABHIDTOUART_DLL;

namespace GaldaVio.SiReaderSerial
{
    /// <summary>
    /// General base class for viewing and reading from a master station for SiReaderSerial
    /// </summary>
    /// <typeparam name="T">The type of the application controlling this view.</typeparam>
    public abstract class SerialPortReaderView<T> : View<T>
        where T : WinApplication
    {
        /// <summary>
        /// Gives the view one set of calls over two device kinds, so TryOpenPort, PollForData,
        /// SendOutputToHardware and ClosePort do not branch on the device type once the concrete
        /// reader has been chosen.
        /// </summary>
        private abstract class PortReader
        {
            private SerialPortReaderView<T> view;
            /// <summary>
            /// Exposed through PortName, which ConnectedPort reports while this reader is the
            /// view's current port.
            /// </summary>
            private string portName;

            /// <summary>
            /// isRadio asks for the extra setup a radio link needs; only the serial implementation
            /// acts on it, by raising DTR after opening.
            /// </summary>
            public abstract void Open(bool isRadio);
            /// <summary>
            /// PollForData calls this on every tick as a liveness probe; a false result makes the
            /// view report the station as not responding and close the port.
            /// </summary>
            public abstract bool IsOpen();
            /// <summary>
            /// Returns how many bytes were placed at the start of buffer. PollForData keeps calling
            /// while a call fills the whole buffer, so a short or zero count ends that tick's read
            /// round.
            /// </summary>
            public abstract uint Read(Byte[] buffer);
            public abstract void Write(Byte[] data);
            public abstract void Close();

            public PortReader(SerialPortReaderView<T> view, string portName)
            {
                this.view = view;
                this.portName = portName;
            }

            protected SerialPortReaderView<T> View
            {
                get { return view; }
            }

            public string PortName
            {
                get { return portName; }
            }
        }

        private class PortReaderSerial : PortReader
        {
            private SerialPort port;

            public PortReaderSerial(SerialPortReaderView<T> view, COMPortSerial comPort, HardwareReader.BaudRate baudRate)
                : base(view, comPort.PortName)
            {
                // The SerialPort is only constructed here with the numeric rate from CalcBaudRate;
                // nothing touches the device until Open.
                port = new SerialPort(comPort.PortName, CalcBaudRate(baudRate));
            }

            public override void Open(bool isRadio)
            {
                port.Open();
                // DTR is raised only after Open succeeds, because the line can only be driven on
                // an open port; for a non-radio connection it is left as SerialPort's default.
                if (isRadio) port.DtrEnable = true;
            }

            public override bool IsOpen()
            {
                // A closed or missing port is reported without probing. An open one is probed
                // further, because IsOpen alone can stay true after the device stops answering.
                if (port == null || !port.IsOpen) return false;

                try
                {
                    // The value is discarded; reading BytesToRead only serves as a probe, and any
                    // exception it throws is taken to mean the port is no longer usable.
                    int x = port.BytesToRead;
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            public override uint Read(Byte[] buffer)
            {
                int bytesRead = 0;

                // SerialPort.Read blocks until at least one byte arrives, so it is called only
                // when bytes are already waiting. This keeps the timer callback from stalling on
                // an idle port; with nothing waiting, 0 is returned.
                if (port.BytesToRead > 0)
                {
                    // May return fewer bytes than buffer.Length even when more arrive later; such
                    // a short count ends the caller's read loop until the next tick.
                    bytesRead = port.Read(buffer, 0, buffer.Length);
                }

                return (uint)bytesRead;
            }

            public override void Write(Byte[] data)
            {
                port.Write(data, 0, data.Length);
            }

            public override void Close()
            {
                // Exceptions from closing are swallowed so that ClosePort can always go on to
                // reset the view's state and controls.
                if (port.IsOpen)
                {
                    try
                    {
                        port.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private class PortReaderHID : PortReader
        {
            private COMPortHID comPort;
            private HardwareReader.BaudRate baudRate;
            /// <summary>
            /// Holds the bridge handle; null means the device is not open. IsOpen checks HasValue,
            /// and Close sets it back to null.
            /// </summary>
            private IntPtr? devicePtr;


            public PortReaderHID(SerialPortReaderView<T> view, COMPortHID comPort, HardwareReader.BaudRate baudRate)
                : base(view, comPort.PortName)
            {
                this.comPort = comPort;
                this.baudRate = baudRate;
            }

            public override void Open(bool isRadio)
            {
                IntPtr HIDptr = IntPtr.Zero;
                // The device is chosen by its number, VID and PID from the COMPortHID entry;
                // HIDptr receives the handle, and each step's return code goes through
                // CheckReturnCode with a message naming the step.
                SLABHIDTOUART.CheckReturnCode(SLABHIDTOUART.HidUart_Open(ref HIDptr, comPort.DeviceNum, comPort.VID, comPort.PID), "Failed to open port");
                // The handle is stored before the configuration steps, so if one of them fails,
                // TryOpenPort's catch calls ClosePort and Close still has a handle to release.
                devicePtr = HIDptr;

                // Configures the bridge's UART with the same numeric rate that CalcBaudRate gives
                // the serial path; the remaining arguments are passed as fixed values.
                SLABHIDTOUART.CheckReturnCode(SLABHIDTOUART.HidUart_SetUartConfig(devicePtr.Value, (UInt32)CalcBaudRate(baudRate), 3, 0, 0, 0), "Failed to set Baud rate");

                SLABHIDTOUART.CheckReturnCode(SLABHIDTOUART.HidUart_SetTimeouts(devicePtr.Value, 1, 1000), "Failed to set timeouts");

                // Flushes the device's buffers so the first reads start without bytes that were
                // queued before this open.
                SLABHIDTOUART.CheckReturnCode(SLABHIDTOUART.HidUart_FlushBuffers(devicePtr.Value, true, true), "Failed to flush buffers");
            }

            public override bool IsOpen()
            {
                // A reader that was never opened, or has been closed, has no handle and so counts
                // as closed.
                if (!devicePtr.HasValue) return false;
                try
                {
                    byte pinCount = 0;      // not required
                    byte partNumber = 0;    // not required
                    // The part-number query is used only as a round trip to the device. Success
                    // means it still answers; any other code or an exception means it is gone. The
                    // two returned values are discarded.
                    SLABHIDTOUART.ReturnCode Result = (SLABHIDTOUART.ReturnCode) SLABHIDTOUART.HidUart_GetPartNumber(devicePtr.Value, ref pinCount, ref partNumber);
                    return Result == SLABHIDTOUART.ReturnCode.HID_UART_SUCCESS;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            public override uint Read(byte[] buffer)
            {
                uint bytesReceieved = 0;
                // Reads up to BufferSize bytes, the same size PollForData allocates for each
                // buffer, and reports the count through bytesReceieved.
                SLABHIDTOUART.ReturnCode hidReturn = (SLABHIDTOUART.ReturnCode)SLABHIDTOUART.HidUart_Read(devicePtr.Value, buffer, BufferSize, ref bytesReceieved);
                switch (hidReturn)
                {
                    case SLABHIDTOUART.ReturnCode.HID_UART_SUCCESS:
                    case SLABHIDTOUART.ReturnCode.HID_UART_READ_TIMED_OUT:  // no error - just read 0 bytes
                        return bytesReceieved;

                    // Any other code throws; PollForData catches and logs it, so the tick still
                    // finishes and polling continues.
                    default:
                        throw new InvalidOperationException("Failed to read data: " + hidReturn.ToString());
                }
            }

            public override void Write(byte[] data)
            {
                uint bytesWritten = 0;
                // bytesWritten reports how much the bridge accepted. A failed call is reported
                // through CheckReturnCode before the length check.
                SLABHIDTOUART.CheckReturnCode(SLABHIDTOUART.HidUart_Write(devicePtr.Value, data, (uint)data.Length, ref bytesWritten), "Failed to write data");
                // A partial write counts as a failure, because the reader's command bytes would
                // otherwise reach the station incomplete.
                if (bytesWritten != data.Length) throw new InvalidOperationException("Unexpected error - not all data written to HID device.");
            }

            public override void Close()
            {
                try
                {
                    // If the device was never opened, devicePtr.Value throws for a null handle and
                    // the empty catch absorbs it, as it does for errors from closing.
                    SLABHIDTOUART.HidUart_Close(devicePtr.Value);
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Runs whether or not closing succeeded, so IsOpen reports false afterwards
                    // and a second Close does nothing harmful.
                    devicePtr = null;
                }
            }
        }

        /// <summary>
        /// Represents control needs by derivatives.
        /// </summary>
        public enum ConnectionControlEnabledType
        {
            /// <summary>
            /// Control is enabled at all times.
            /// </summary>
            AlwaysEnabled,
            /// <summary>
            /// Control is disabled when connecting to a master station.
            /// </summary>
            DisableOnConnect,
            /// <summary>
            /// Control is enabled only after succesful connection to master station.
            /// </summary>
            EnabledOnConnect
        }



        /// <summary>
        /// Three phases drive EnableConnectControls: idle before connecting, busy while the connect
        /// chain runs, and done once the port is accepted.
        /// </summary>
        private enum EnableControlsStatus
        {
            NotConnected,
            Connecting,
            Connected
        }

        /// <summary>
        /// Interval of the PollForData timer; the tick counts below are measured in these ticks.
        /// </summary>
        private const int ScreenRefreshMillis = 25;
        /// <summary>
        /// After this many consecutive failed replies, the error is shown and the port is closed
        /// instead of retrying again.
        /// </summary>
        private const int MaxCommandRetryAttempts = 10;
        /// <summary>
        /// Ticks a WaitForHardware task may run without completing before it fails. At 25 ms per
        /// tick, 100 ticks give at least about 2.5 seconds. It is also the progress bar's maximum.
        /// </summary>
        private const int WaitForHardwareCount = 100;
        /// <summary>
        /// SetTimeAttempt gives up and reports failure on the sixth call, after five attempts.
        /// </summary>
        private const int MaxTimeSetAttempts = 5;
        /// <summary>
        /// Size in bytes of each read buffer, shared by PollForData and PortReaderHID.Read.
        /// </summary>
        private const uint BufferSize = 64;

        /// <summary>
        /// Bytes received but not yet framed into a complete message. They carry over between ticks
        /// until reader.InputFinished accepts a prefix, and are cleared on a processing error and
        /// on reset.
        /// </summary>
        private List<byte> input = new List<byte>();

        private bool progressBar;
        private bool isRadio;
        private bool autoHide;

        private string slaveFunctionLabel;
        private string closeViewPortOpenQuestion;

        private PortReader port;
        private HardwareReader reader;

        /// <summary>
        /// True while a slave-station task runs. It decides whether retry progress goes on the
        /// slave button and whether errors that end a task also end the slave function.
        /// </summary>
        private volatile bool onSlaveFunction;
        /// <summary>
        /// Ticks the pending hardware task has waited; reset by WaitForHardware and held at zero
        /// while a command retry is pending.
        /// </summary>
        private int waitForHardwareCount;
        /// <summary>
        /// Callback for the single pending hardware task, or null when none is pending. A new
        /// WaitForHardware call replaces it, so only one task can be awaited at a time.
        /// </summary>
        private TaskFinished waitForHardwareFinished;
        /// <summary>
        /// Message shown when the pending task times out or the port must close; null or empty
        /// means fail silently.
        /// </summary>
        private string waitForHardwareErrorFail;

        private int setTimeAttemptCount;

        /// <summary>
        /// Consecutive replies that the reader rejected; a successful reply resets it to zero.
        /// </summary>
        private int commandFailureCount;
        /// <summary>
        /// Ticks left before the last command is resent; zero means no retry is scheduled.
        /// </summary>
        private int commandRetryWaitCount;

        private COMPortComboBox comPort;
        private ComboBox3<HardwareReader.BaudRate> baudRate;
        /// <summary>
        /// Controls from CreateExtraConnectControls whose enabled state and visibility follow the
        /// connection state.
        /// </summary>
        private ConnectionControl[] extraConnectControls;
        private DataLabel connectionLegend;
        private Button hide;
        private Button connect;
        private ProgressBar progress;
        private BigButton slaveButton;
        /// <summary>
        /// Controls from CreateSlaveControls, enabled and disabled together with the slave button.
        /// </summary>
        private IControl[] slaveControls;

        #region Derived Members
        /// <summary>
        /// Represents a control dependent on Connect button.
        /// </summary>
        public class ConnectionControl
        {
            /// <summary>
            /// Delegate which returns whether a control should be visible or not.
            /// </summary>
            public delegate bool ConnectionControlVisibleDelegate();

            /// <summary>
            /// The managed control. Its Enabled flag is set by EnableConnectControls and its
            /// Visible flag by HideControls.
            /// </summary>
            private IControl control;
            private ConnectionControlEnabledType enabledType;
            private ConnectionControlVisibleDelegate visibleDelegate;

            /// <summary>
            /// Constructs a new ConnectionControl instance.
            /// </summary>
            /// <param name="control">The control being managed.</param>
            /// <param name="enabledType">How connection affects control enabled status.</param>
            /// <param name="visibleDelegate">Whether control visibility should be hidden.</param>
            public ConnectionControl(IControl control, ConnectionControlEnabledType enabledType = ConnectionControlEnabledType.DisableOnConnect, ConnectionControlVisibleDelegate visibleDelegate = null)
            {
                this.control = control;
                this.enabledType = enabledType;
                this.visibleDelegate = visibleDelegate;
            }

            /// <summary>
            /// The control being managed.
            /// </summary>
            public IControl Control
            {
                get { return control; }
            }

            /// <summary>
            /// How connection affects control enabled status.
            /// </summary>
            public ConnectionControlEnabledType EnabledType
            {
                get { return enabledType; }
            }

            /// <summary>
            /// Whether or not the control's visibility should be hidden.
            /// </summary>
            public bool ShouldBeVisible
            {
                // With no delegate the control is always shown. The delegate is evaluated every
                // time HideControls un-hides the controls, so it can depend on state that changes
                // over time.
                get { return visibleDelegate == null ? true : visibleDelegate(); }
            }
        }

        /// <summary>
        /// Delegate to inform derivatives of received punch from dongle.
        /// </summary>
        /// <param name="punch">The received punch.</param>
        protected delegate void PollDongleReceivedPunch(PunchData punch);

        /// <summary>
        /// Delegate to inform derivatives of task completion.
        /// </summary>
        /// <param name="success">Whether task completed succesfully.</param>
        protected delegate void TaskFinished(bool success);

        /// <summary>
        /// Delegate to inform derivatives of task completion involving time being retrieved.
        /// </summary>
        /// <param name="difference">Time difference between master station and system time if task succesfully completed; otherwise null.</param>
        protected delegate void TimeTaskFinished(TimeSpan? difference);

        /// <summary>
        /// Represents whether connected device is incorrectly cconfigured.
        /// </summary>
        protected class HardwareIncorrect
        {
            /// <summary>
            /// Message shown when the device is rejected. Across the checks below, a null
            /// HardwareIncorrect means the device is acceptable.
            /// </summary>
            private string errorMessage;
            /// <summary>
            /// Configuration offered for reprogramming; null means the problem can only be
            /// reported, and CheckStationConfig then closes the port.
            /// </summary>
            private ConfigBase plugAndPlayToCorrect;

            /// <summary>
            /// Checks whether a master stations can be connected.
            /// </summary>
            /// <param name="masterConfig">The master config to be checked.</param>
            /// <param name="allowBS11">Whether or not BS11 is permitted.</param>
            /// <returns>Whether connected master station is valid, and if not, messages to show and plug and play setting to invoke.</returns>
            public static HardwareIncorrect MasterStationCheck(ConfigBase masterConfig, bool allowBS11 = false)
            {
                // BS789 stations are always accepted, BS11 stations only when allowBS11 is set,
                // and any other config type is rejected.
                if (masterConfig is BS789Config)
                {
                    return null;
                }
                else if (masterConfig is BS11Config)
                {
                    return allowBS11 ? null : new HardwareIncorrect("You cannot use a BS11 for this task.");
                }
                else
                {
                    return new HardwareIncorrect("Not a station - maybe an SRR dongle?");
                }
            }

            /// <summary>
            /// Checks whether an SRR dongle in Auto send can be connected.
            /// </summary>
            /// <param name="masterConfig">The dongle config to be checked.</param>
            /// <returns>Whether connected dongle is valid, and if not, messages to show and and plug and play setting to invoke.</returns>
            public static HardwareIncorrect AutoSendCheck(ConfigBase masterConfig)
            {
                // Each config type has its own rule. Only the dongle branch offers a plug-and-play
                // config; the other rejections carry just a message.
                if (masterConfig is BS789Config)
                {
                    return ((masterConfig as BS789Config).AutoSend) ? null : new HardwareIncorrect("Not in Auto send!");
                }
                else if (masterConfig is BS11Config)
                {
                    // A BS11Config passes only when its StationType is BS11 and its
                    // SoftwareVersion is below 700. For example, version 650 passes and version
                    // 700 is rejected.
                    if (masterConfig.StationType != StationType.BS11 || masterConfig.SoftwareVersion >= 700)
                    {
                        return new HardwareIncorrect("This station is not capable of Auto send.");
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (masterConfig is DongleConfig)
                {
                    if ((masterConfig as DongleConfig).AutoSend)
                    {
                        return null;
                    }
                    else
                    {
                        DongleConfig plugAndPlayConfig = null;
                        // The proposed dongle config turns on both AutoSend and ExtendedProtocol;
                        // CheckStationConfig asks before ProgramStation writes it.
                        plugAndPlayConfig = new DongleConfig();
                        plugAndPlayConfig.AutoSend = true;
                        plugAndPlayConfig.ExtendedProtocol = true;
                        return new HardwareIncorrect("Not in Auto send!", plugAndPlayConfig);
                    }
                }
                else if (masterConfig is SiGSMConfig)
                {
                    // SiGSM configs pass without further checks.
                    return null;
                }
                else
                {
                    // Unknown config types are rejected with their runtime type name and no
                    // correction to offer.
                    return new HardwareIncorrect("Unknown/unexpected station class: " + masterConfig.GetType().ToString());
                }
            }

            /// <summary>
            /// Checks whether station config is suitable for Auto send.
            /// </summary>
            /// <param name="masterConfig">The station config.</param>
            /// <param name="allowedStationConfig">Allowed station config.</param>
            /// <returns>Whether connected station is valid.</returns>
            public static HardwareIncorrect AutoSendCheck(StationConfigBase masterConfig, StationConfigCourse[] allowedStationConfig)
            {
                // The BS11 capability gate returns at once, before the mode checks, so such a
                // station gets no plug-and-play offer.
                if (masterConfig is BS11Config)
                {
                    if (masterConfig.StationType != StationType.BS11 || masterConfig.SoftwareVersion >= 700)
                    {
                        return new HardwareIncorrect("This station is not capable of Auto send.");
                    }
                }

                // Errors are collected rather than returned one at a time, so a station with both
                // a wrong mode and Auto send off gets one combined message and one correcting
                // config.
                List<string> stationErrors = new List<string>();

                // A mismatch against the allowed list produces a descriptive message; null means
                // one of the allowed entries matched.
                string stationConfigNotAccepted = CheckStationConfigCourse(masterConfig, allowedStationConfig);
                if (!string.IsNullOrEmpty(stationConfigNotAccepted)) stationErrors.Add(stationConfigNotAccepted);

                if (masterConfig is BS789Config)
                {
                    // Only BS789 stations have an AutoSend flag to check here; BS11 stations that
                    // passed the gate above need no such flag.
                    if (!(masterConfig as BS789Config).AutoSend) stationErrors.Add("Not in Auto send!");
                }

                if (stationErrors.Count == 0) return null;
                // autoSend is true, so a proposed BS789 config comes with Auto send switched on.
                return CreatePlugAndPlay(masterConfig, stationErrors.ToArray(), allowedStationConfig, true);
            }

            /// <summary>
            /// Checks whether a master station can be used for downloading.
            /// </summary>
            /// <param name="stationConfig">Station config to check.</param>
            /// <param name="allowedStationConfig"></param>
            /// <param name="clearCard"></param>
            /// <returns>Whether connected station is valid, and if not, messages to show and plug and play setting to invoke.</returns>
            public static HardwareIncorrect DownloadCheck(BS789Config stationConfig, StationConfigCourse[] allowedStationConfig = null, bool clearCard = false)
            {
                if (clearCard)
                {
                    if (stationConfig.SoftwareVersion < 700)
                    {
                        return new HardwareIncorrect("Your master station needs a firmware upgrade in order to clear SI-Cards.");
                    }
                    else if (allowedStationConfig != null)
                    {
                        foreach (StationConfigCourse modeIs in allowedStationConfig)
                        {
                            if (modeIs.ControlCode.HasValue)
                            {
                                if (modeIs.ControlCode.Value != 1)
                                {
                                    return new HardwareIncorrect("Control Code must be 1 in order to clear SI-Cards.");
                                }
                            }
                        }
                    }

                    return new HardwareIncorrect("Clear SI-Cards currently disabled!");
                }

                List<string> stationErrors = new List<string>();

                // Without an allowed list the station must be in data readout mode; with one, its
                // mode must match an entry of that list.
                if (allowedStationConfig == null)
                {
                    if (stationConfig.StationMode.StationMode != StationMode.BS_CX_Data_Readout)
                    {
                        stationErrors.Add("Mode must be " + CommonFunctions.FormatEnumName(StationMode.BS_CX_Data_Readout.ToString()));
                    }
                    else if (clearCard == true && stationConfig.ControlCode != 1)
                    {
                        stationErrors.Add("Code must be 1 for Clear");
                    }
                }
                else
                {
                    string stationConfigNotAccepted = CheckStationConfigCourse(stationConfig, allowedStationConfig);
                    if (!string.IsNullOrEmpty(stationConfigNotAccepted)) stationErrors.Add(stationConfigNotAccepted);
                }

                // Downloading needs Auto send off and the extended protocol on; each wrong setting
                // adds its own message.
                if (stationConfig.AutoSend) stationErrors.Add("Shouldn't be in Auto send");

                if (!stationConfig.ExtendedProtocol) stationErrors.Add("Shouldn't be in Legacy Protocol");

                if (stationErrors.Count == 0) return null;

                // When no allowed list was given, the default download list is used, so the
                // proposed config puts the station into data readout mode.
                return CreatePlugAndPlay(stationConfig, stationErrors.ToArray(),
                        allowedStationConfig ?? GetAllowedDownloadConfig(), false, clearCard);
            }

            /// <summary>
            /// Builds the rejection with all errors joined by "; ". A plug-and-play config is added
            /// only when the best allowed entry has a mode, a control code can be found, and the
            /// existing config is a BS11 or a BS789.
            /// </summary>
            private static HardwareIncorrect CreatePlugAndPlay(StationConfigBase existingConfig, string[] errors, StationConfigCourse[] allowedStationConfig, bool autoSend, bool rdoClearCard = false)
            {
                StationConfigBase plugAndPlayConfig = null;

                // PickBestAllowedConfig prefers the first entry that has a mode, unless a later
                // one also has a control code.
                StationConfigCourse bestStationConfig = PickBestAllowedConfig(allowedStationConfig);
                if (bestStationConfig != null)
                {
                    if (bestStationConfig.StationMode.HasValue)
                    {
                        // An allowed entry's own control code wins. Otherwise a default follows
                        // from the mode: 1 for control, 15 for page scanning, and 2 for data
                        // readout (1 when clearing cards). Any other mode without a code leaves it
                        // null, and no config is proposed.
                        int? controlCode = bestStationConfig.ControlCode;
                        if (!controlCode.HasValue)
                        {
                            switch (bestStationConfig.StationMode.Value)
                            {
                                case StationMode.BS_CX_Control:
                                    controlCode = 1;
                                    break;

                                case StationMode.BS_CX_PageScanning:
                                    controlCode = 15;
                                    break;

                                case StationMode.BS_CX_Data_Readout:
                                    if (rdoClearCard)
                                    {
                                        controlCode = 1;
                                    }
                                    else
                                    {
                                        controlCode = 2;
                                    }
                                    break;
                            }
                        }

                        if (controlCode.HasValue)
                        {
                            if (existingConfig is BS11Config)
                            {
                                // A BS11 gets a plain config; only a BS789 gets ExtendedProtocol
                                // on and AutoSend set from the argument.
                                plugAndPlayConfig = new BS11Config();
                            }
                            else if (existingConfig is BS789Config)
                            {
                                plugAndPlayConfig = new BS789Config()
                                {
                                    ExtendedProtocol = true,
                                    AutoSend = autoSend
                                };
                            }

                            if (plugAndPlayConfig != null)
                            {
                                // Only the mode is taken from the allowed entry; the other
                                // StationModeAndBeacon arguments are fixed, and the working time
                                // is always set to 10 minutes.
                                plugAndPlayConfig.StationMode = new StationModeAndBeacon(bestStationConfig.StationMode.Value, false, false, BackChannelRadio.Auto);
                                plugAndPlayConfig.ControlCode = controlCode.Value;
                                plugAndPlayConfig.WorkingTime = TimeSpan.FromMinutes(10.0);
                            }
                        }
                    }
                }

                // For example, errors "Not in Auto send!" and a mode mismatch become a single
                // message separated by "; "; plugAndPlayConfig may still be null here.
                return new HardwareIncorrect(string.Join("; ", errors), plugAndPlayConfig);
            }

            /// <summary>
            /// Constructs a new HardwareIncorrect object.
            /// </summary>
            /// <param name="errorMessage">Reason for the hardware device configuration being incorrect.</param>
            /// <param name="plugAndPlayToCorrect">Plug and play settings to correct device configuration.</param>
            public HardwareIncorrect(string errorMessage, ConfigBase plugAndPlayToCorrect = null)
            {
                this.errorMessage = errorMessage;
                this.plugAndPlayToCorrect = plugAndPlayToCorrect;
            }

            /// <summary>
            /// Reason for the hardware device configuration being incorrect.
            /// </summary>
            public string ErrorMessage
            {
                get { return errorMessage; }
            }

            /// <summary>
            /// Plug and play settings to correct device configuration.
            /// </summary>
            public ConfigBase PlugAndPlayToCorrect
            {
                get { return plugAndPlayToCorrect; }
            }
        }
        #endregion

        /// <summary>
        /// Constructs a new SerialPortReaderView.
        /// </summary>
        /// <param name="application">The application controlling this view.</param>
        /// <param name="parentView">The 'parent' view for this view.</param>
        /// <param name="progressBar">Whether progress bar should be displayed.</param>
        /// <param name="autoHide">Whether connection controls should be hidden on connect.</param>
        /// <param name="slaveFunctionLabel">Label for slave function.</param>
        /// <param name="closeViewPortOpenQuestion">The question to ask when closing the view when port is open (if value.Length > 0).</param>
        public SerialPortReaderView(T application, View parentView, bool progressBar = false, bool isRadio = false, bool autoHide = false, string slaveFunctionLabel = null, string closeViewPortOpenQuestion = null)
            : base(application, parentView)
        {
            // The constructor only records options; controls and the reader are created later in
            // DelayedBuild, which uses isRadio, autoHide, progressBar and slaveFunctionLabel.
            this.progressBar = progressBar;
            this.isRadio = isRadio;
            this.autoHide = autoHide;
            this.slaveFunctionLabel = slaveFunctionLabel;
            this.closeViewPortOpenQuestion = closeViewPortOpenQuestion;
        }


        #region Derived Abstract Members
        /// <summary>
        /// Checks whether connected SIAC station is incorrectly configured.
        /// </summary>
        /// <param name="masterConfig">The configuration of the master station.</param>
        /// <returns>Description as to why master station is incorrectly configured (if not null); otherwise null.</returns>
        protected abstract HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig);
        #endregion


        #region Internal Functions

        private static int CommandRetryWaitCount(int failureCount)
        {
            // Linear back-off in poll ticks. The 1st failure waits 20 ticks (about 0.5 s) and the
            // 3rd waits 60 ticks (about 1.5 s) before the last command is resent.
            return 20 * failureCount;
        }

        private static TimeSpan MaxTimeDiffSetTime(bool accurate)
        {
            // Tolerance for accepting a time set: 0.2 s when accurate, otherwise 1 s.
            return accurate ? TimeSpan.FromSeconds(0.2) : TimeSpan.FromSeconds(1.0);
        }

        private static TimeSpan MaxTimeDiffPlugAndPlay(bool accurate)
        {
            // Tolerance on connect before the user is offered a time correction: 1 s when
            // accurate, otherwise 5 s. For example, a clock 3 s ahead is accepted unless
            // TimeCheckAccurate is true.
            return accurate ? TimeSpan.FromSeconds(1.0) : TimeSpan.FromSeconds(5.0);
        }

        /// <summary>
        /// Returns array of StationConfigCourses representing Data Extraction modes allowed for punch data download
        /// </summary>
        /// <param name="includeSiacFunctions">Whether or not SIAC functions should be included</param>
        /// <param name="includeSprinter">Whether or not Sprinter is allowed or not</param>
        /// <param name="includeOthers">If false, only returns Sprinter.</param>
        /// <returns>Array of StationConfigCourses representing Data Extraction modes allowed for punch data download</returns>
        protected static StationConfigCourse[] GetAllowedPunchDataConfig(bool includeSiacFunctions = false, bool includeSprinter = true, bool includeOthers = true)
        {
            // Order matters: PickBestAllowedConfig favours earlier entries. With the defaults the
            // list is Control, PageScanning, Finish, Lightning, Start, Check, SprintWithGPS.
            // Without codes, Control is picked and given code 1.
            List<StationConfigCourse> allowed = new List<StationConfigCourse>();

            if (includeSiacFunctions) allowed.Add(new StationConfigCourse(StationMode.SiacSpecialFunction));

            if (includeOthers)
            {
                allowed.Add(new StationConfigCourse(StationMode.BS_CX_Control));
                allowed.Add(new StationConfigCourse(StationMode.BS_CX_PageScanning));
                allowed.Add(new StationConfigCourse(StationMode.BS_CX_Finish));
            }

            // With includeOthers false only the two data extraction modes, and any SIAC entry,
            // remain.
            if (includeSprinter) allowed.Add(new StationConfigCourse(StationMode.DataExtractionLightning));

            if (includeOthers)
            {
                allowed.Add(new StationConfigCourse(StationMode.BS_CX_Start));
                allowed.Add(new StationConfigCourse(StationMode.BS_CX_Check));
            }

            if (includeSprinter) allowed.Add(new StationConfigCourse(StationMode.DataExtractionSprintWithGPS));

            return allowed.ToArray();
        }

        /// <summary>
        /// Returns array of StationConfigCourses representing Data Extraction modes allowed for Download punch/card functionality
        /// </summary>
        /// <param name="includePrintout"></param>
        /// <returns>Array of StationConfigCourses representing Data Extraction modes allowed for Download punch/card functionality</returns>
        protected static StationConfigCourse[] GetAllowedDownloadConfig(bool includePrintout = false)
        {
            List<StationConfigCourse> allowed = new List<StationConfigCourse>();

            // Data readout comes first, so PickBestAllowedConfig proposes it unless a later entry
            // carries a control code.
            allowed.Add(new StationConfigCourse(StationMode.BS_CX_Data_Readout));

            if (includePrintout) allowed.Add(new StationConfigCourse(StationMode.BS_CX_Printout));

            return allowed.ToArray();
        }

        /// <summary>
        /// Returns all StationConfigCourses in input associated to any of allowedModes.
        /// </summary>
        /// <param name="input">Array of StationConfigCourses to filter.</param>
        /// <param name="allowedModes">Allowed modes to filter by.</param>
        /// <returns>All input associated to any of allowedModes.</returns>
        public static StationConfigCourse[] FilterAllowedConfig(StationConfigCourse[] input, params StationMode[] allowedModes)
        {
            // An empty mode list would filter out every entry, so it is rejected up front instead.
            if (allowedModes.Length == 0)
            {
                throw new ArgumentException("Allowed modes cannot be zero length.");
            }

            List<StationConfigCourse> output = new List<StationConfigCourse>();

            // Input order is kept, each entry is added at most once, and entries without a mode
            // are always dropped.
            foreach (StationConfigCourse stationConfig in input)
            {
                if (stationConfig.StationMode.HasValue)
                {
                    foreach (StationMode mode in allowedModes)
                    {
                        if (stationConfig.StationMode.Value == mode)
                        {
                            output.Add(stationConfig);
                            break;
                        }
                    }
                }
            }

            return output.ToArray();
        }

        /// <summary>
        /// Checks whether a station config is contained in a list of station configurations.
        /// </summary>
        /// <param name="stationConfig">Station config to check.</param>
        /// <param name="allowedStationConfig">Station configs to check against.</param>
        /// <returns>How station config does not match; null if answer matches.</returns>
        protected static string CheckStationConfigCourse(StationConfigBase stationConfig, StationConfigCourse[] allowedStationConfig)
        {
            // The station's own config is turned into the same StationConfigCourse form as the
            // allowed entries, so EqualsCourseMatch can compare them.
            StationConfigCourse stationConfigIs = stationConfig.ToStationConfigCourse();

            foreach (StationConfigCourse allowedModeIs in allowedStationConfig)
            {
                if (stationConfigIs.EqualsCourseMatch(allowedModeIs, false))
                {
                    return null;
                }
            }

            // Lists every allowed entry joined by " or ". An empty allowed list never matches, so
            // it always produces this message.
            return "Station is " + stationConfigIs.ToString(true, true) + " but expected " + CommonFunctions.GenericJoin(" or ", allowedStationConfig, scc => scc.ToString(true, true));
        }

        /// <summary>
        /// Selects "best" allowed station config from provided set.
        /// </summary>
        /// <param name="allowedConfig">Station configurations to select from.</param>
        /// <returns>Best station config selected, or null if no allowed station configs.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Checked to be not null.")]
        protected static StationConfigCourse PickBestAllowedConfig(StationConfigCourse[] allowedConfig)
        {
            StationConfigCourse best = null;

            // The first entry with a mode becomes best, and a later one replaces it only when it
            // has a control code and the current best has none. For example, with [Control (no
            // code), PageScanning (code 5), Finish (code 7)], PageScanning is returned.
            foreach (StationConfigCourse allowed in allowedConfig)
            {
                if (allowed.StationMode.HasValue)
                {
                    if (best != null)
                    {
                        if (allowed.ControlCode == null || best.ControlCode != null) continue;
                    }

                    best = allowed;
                }
            }

            return best;
        }

        /// <summary>
        /// Calculates Baud rate from enum representation.
        /// </summary>
        /// <param name="rate">The baud rate.</param>
        /// <returns>The numerical representation in Baud of rate.</returns>
        private static int CalcBaudRate(HardwareReader.BaudRate rate)
        {
            // Maps the two named rates to 4800 and 38400 for SerialPort, the HID UART setup and
            // the speed-selection texts.
            switch (rate)
            {
                case HardwareReader.BaudRate.Rate_4800:
                    return 4800;

                case HardwareReader.BaudRate.Rate_38400:
                    return 38400;

                default:
                    return 0;
            }
        }

        private void Connect()
        {
            // PreConnect runs before validation, so a derived view can prepare its state before
            // ValidateView checks the controls.
            PreConnect();

            if (ValidateView())
            {
                Application.MultipleQuestions(ConnectQuestions,
                    delegate ()
                    {
                        // The chosen port, and the baud rate when the box is shown and set, are
                        // saved only in the callback given to MultipleQuestions; OpenView reads
                        // these keys back.
                        Application.WriteIniSetting("COMPort", comPort.Value.PortName);

                        if (baudRate.Visible)
                        {
                            if (baudRate.ValueSelected)
                            {
                                Application.WriteIniSetting("BaudRate", baudRate.Value.ToString());
                            }  
                        }
                        
                        // Controls are locked as Connecting before the port opens, so the user
                        // cannot start a second connect while the chain runs.
                        EnableConnectControls(EnableControlsStatus.Connecting);
                        TryOpenPort();
                    });
            }
        }

        /// <summary>
        /// Waits for serial port to be ready to receive commands.
        /// </summary>
        /// <param name="errorFail">Error to show if serial port fails.</param>
        /// <param name="finished">Routine to call once port ready or failed.</param>
        private void WaitForHardware(string errorFail, TaskFinished finished)
        {
            // Only records the pending task; nothing is sent here. The caller must already have
            // issued the reader command, and PollForData checks reader.TaskCompleted on later
            // ticks to call finished(true), or finished(false) after a timeout.
            waitForHardwareCount = 0;
            waitForHardwareErrorFail = errorFail;
            waitForHardwareFinished = finished;          
        }

        private void TryOpenPort(bool forceSerialSpeed = false)
        {
            HardwareReader.BaudRate baudRateToUse;
            // A visible baud box wins. Otherwise the first attempt uses 38400 and the forced retry
            // uses 4800.
            if (baudRate.Visible)
            {
                baudRateToUse = baudRate.Value;
            }
            else if (forceSerialSpeed)
            {
                baudRateToUse = HardwareReader.BaudRate.Rate_4800;
            }
            else
            {
                baudRateToUse = HardwareReader.BaudRate.Rate_38400;
            }

            try
            {
                if (comPort.Value is COMPortSerial)
                {
                    port = new PortReaderSerial(this, comPort.Value as COMPortSerial, baudRateToUse);
                }
                else if (comPort.Value is COMPortHID)
                {
                    port = new PortReaderHID(this, comPort.Value as COMPortHID, baudRateToUse);
                }
                else
                {
                    throw new NotSupportedException("Unknown device type: " + comPort.Value.GetType().ToString());
                }

                port.Open(isRadio);
            }
            catch (Exception x)
            {
                // Failing to open is logged, and ClosePort sets port to null, so the check below
                // skips polling and detection.
                Application.LogException(new ApplicationException("An unexpected error has occurred trying to open communications. Is the port already in use by another program?", x));
                ClosePort();
            }

            if (port != null)
            {
                // Polling starts before any command is sent, because replies and WaitForHardware
                // callbacks are handled only by PollForData ticks.
                PollForData();

                if (!isRadio)
                {
                    // On the automatic first attempt no failure message is prepared, so a miss at
                    // 38400 is silent and is retried at 4800. Only the last attempt reports that
                    // no hardware was found.
                    bool tryForceSerial = !baudRate.Visible && !forceSerialSpeed;
                    string noSpeedSpecified = null;
                    if (!tryForceSerial)
                    {
                        noSpeedSpecified = "Hardware cannot be detected on " + comPort.Value.PortName;

                        if (baudRate.Visible)
                        {
                            noSpeedSpecified += " at " + CalcBaudRate(baudRate.Value).ToString() + " Baud.";
                        }
                        else
                        {
                            noSpeedSpecified += " at any speed.";
                        }
                    }


                    // The first command in the chain; its reply, or timeout, drives the callback
                    // below.
                    reader.CheckHardwarePresent();

                    WaitForHardware(noSpeedSpecified,
                        delegate (bool success)
                        {
                            if (success)
                            {
                                GetStationConfig(baudRateToUse);
                            }
                            else
                            {
                                // The port is closed before the retry, so TryOpenPort(true) starts
                                // from a cleared state with new controls and a new port object.
                                ClosePort();

                                if (tryForceSerial)
                                {
                                    TryOpenPort(true);
                                }
                            }
                        });
                }
                else
                {
                    // Radio mode counts as connected at once, without PortOpened, whose autosend
                    // wait would send commands that a radio reader cannot send.
                    EnableConnectControls(EnableControlsStatus.Connected);
                    if (autoHide)
                    {
                        HideControls(true);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the master's configuration; CheckStationConfig receives the baud rate used for
        /// this connection so CheckSpeed can compare it.
        /// </summary>
        private void GetStationConfig(HardwareReader.BaudRate baudRate)
        {
            reader.GetStationConfiguration(false);

            WaitForHardware("Cannot read master station configuration!",
                delegate (bool success)
                {
                    if (success)
                    {
                        CheckStationConfig(reader.StationConfiguration, baudRate);
                    }
                    else
                    {
                        ClosePort();
                    }
                });
        }

        private void CheckStationConfig(ConfigBase masterConfig, HardwareReader.BaudRate baudRate)
        {
            // The derived view decides whether the device suits its task; null goes on to the
            // speed check, and anything else is reported or offered for reprogramming.
            HardwareIncorrect hardwareIncorrect = CheckMasterCorrect(masterConfig);

            if (hardwareIncorrect == null)
            {
                CheckSpeed(masterConfig, baudRate);
            }
            else
            {
                if (hardwareIncorrect.PlugAndPlayToCorrect == null)
                {
                    Application.ShowError(hardwareIncorrect.ErrorMessage);
                    ClosePort();
                }
                else
                {
                    // The question text depends on the config kind. SiGSM and unknown kinds leave
                    // it null, so the port closes after their error has been shown or logged.
                    string reprogId = null;

                    if (masterConfig is StationConfigBase)
                    {
                        reprogId = "Your master station is programmed incorrectly for this task. Would you like to reprogram it correctly now?\r\n\r\nNB This will erase any backup data.";
                    }
                    else if (masterConfig is DongleConfig)
                    {
                        reprogId = "Your dongle is programmed incorrectly for this task. Would you like to reprogram it correctly now?";
                    }
                    else if (masterConfig is SiGSMConfig)
                    {
                        Application.ShowError("Cannot plug and play SIGSM.");
                    }
                    else
                    {
                        Application.LogException(new ApplicationException("Unknown config class."));
                    }

                    if (reprogId == null)
                    {
                        ClosePort();
                    }
                    else
                    {
                        Application.ShowQuestion(reprogId,
                            delegate ()
                            {
                                // slave is false because the master is being reprogrammed. On
                                // success the config is read again, so the new settings go through
                                // the same check.
                                ProgramStation(false, hardwareIncorrect.PlugAndPlayToCorrect,
                                    delegate (bool success)
                                    {
                                        if (success)
                                        {
                                            GetStationConfig(baudRate);
                                        }
                                        else
                                        {
                                            ClosePort();
                                        }
                                    });
                            },
                            ClosePort);
                    }
                }
            }
        }

        /// <summary>
        /// Programs a station.
        /// </summary>
        /// <param name="slave">Whether master or slave.</param>
        /// <param name="newConfig">New config with which to program station.</param>
        /// <param name="finished">Routine to call when finished.</param>
        protected void ProgramStation(bool slave, ConfigBase newConfig, TaskFinished finished)
        {
            // Station configs have their backup cleared before the new config is written, which is
            // why the reprogram question warns about backup data; a failed clear stops before
            // writing.
            if (newConfig is StationConfigBase)
            {
                ClearBackup(slave,
                    delegate (bool success)
                    {
                        if (success)
                        {
                            SetStationConfig(slave, newConfig, finished);
                        }
                        else
                        {
                            finished(false);
                        }
                    });
            }
            else
            {
                SetStationConfig(slave, newConfig, finished);
            }
        }

        /// <summary>
        /// Clears backup memory and rolls over backup to top for station.
        /// </summary>
        /// <param name="slave">Whether master or slave.</param>
        /// <param name="finished">Routine to call when finished.</param>
        protected void ClearBackup(bool slave, TaskFinished finished)
        {
            // The clear command is issued first; WaitForHardware then passes its success or
            // failure to finished.
            reader.ClearBackup(slave);
            WaitForHardware("Failed to clear backup!", finished);
        }

        private void SetStationConfig(bool slave, ConfigBase configToSet, TaskFinished finished)
        {
            reader.SetStationConfiguration(slave, configToSet);
            WaitForHardware("Failed to reprogram!", finished);
        }

        private void CheckSpeed(ConfigBase masterConfig, HardwareReader.BaudRate baudRate)
        {
            // ConnectionType is the speed the station reports for its link, compared with the rate
            // this connection used. A match goes straight to the time check.
            if (masterConfig.ConnectionType == baudRate)
            {
                CheckTime(masterConfig);
            }
            else
            {
                // When a derived view forces the change, no question is asked; if the user
                // declines, the connection continues at the current speed.
                if (SpeedChangeForce)
                {
                    ChangeSpeed(masterConfig, baudRate);
                }
                else
                {
                    Application.ShowQuestion("Your master station is at the incorrect speed for this task. Would you like to change it now?",
                        delegate ()
                        {
                            ChangeSpeed(masterConfig, baudRate);
                        },
                        delegate ()
                        {
                            CheckTime(masterConfig);
                        });
                }
            }
        }

        private void ChangeSpeed(ConfigBase masterConfig, HardwareReader.BaudRate baudRate)
        {
            // The station is set to the speed used to connect; whatever happens, the port is
            // closed and, on success, opened again from the start so the speed is found again.
            reader.SetStationSpeed(baudRate);
            WaitForHardware("Failed to change speed.",
                delegate (bool success)
                {
                    ClosePort();
                    if (success)
                    {
                        TryOpenPort();
                    }
                });
        }

        private void CheckTime(ConfigBase masterConfig)
        {
            // Only station configs have a clock to check here, and a derived view can turn the
            // check off; in both cases the connection succeeds at once.
            if (masterConfig is StationConfigBase && CheckTimeOnConnect)
            {
                GetTime(false,
                    delegate (TimeSpan? timeDiff)
                    {
                        // A failed time read closes the port; the wait has already shown "Failed
                        // to get time.".
                        if (timeDiff.HasValue == false)
                        {
                            ClosePort();
                        }
                        else
                        {
                            if (TimeFunctions.Abs(timeDiff.Value) > MaxTimeDiffPlugAndPlay(TimeCheckAccurate))
                            {
                                // Stations without a battery have their time set without asking.
                                if (StationTypeHelper.StationGotNoBattery(masterConfig.StationType))
                                {
                                    SetTimeConnect(masterConfig);
                                }
                                else
                                {
                                    StringBuilder message = new StringBuilder();

                                    message.Append("Your master station's time is ");

                                    // A negative difference reads as "behind" and a positive one
                                    // as "ahead".
                                    if (timeDiff.Value < TimeSpan.Zero)
                                    {
                                        message.Append("behind");
                                    }
                                    else
                                    {
                                        message.Append("ahead");
                                    }

                                    message.Append(" by ");

                                    TimeSpan absDiff = TimeFunctions.Abs(timeDiff.Value);
                                    // Differences over 7 whole days are not spelled out. For
                                    // example, 7 days 3 hours still has Days == 7, so it prints "7
                                    // days and " followed by the remaining 3 hours in the
                                    // HH:MM:SS.FFF form.
                                    if (absDiff.Days > 7)
                                    {
                                        message.Append("more than a week!");
                                    }
                                    else
                                    {
                                        if (absDiff.Days > 0)
                                        {
                                            message.Append(absDiff.Days);
                                            message.Append(" days and ");
                                            // Whole days are removed after they are printed, so
                                            // the time part only shows the remainder below one
                                            // day.
                                            absDiff = absDiff.Subtract(TimeSpan.FromDays(absDiff.Days));
                                        }

                                        message.Append(TimeFunctions.TimeSpanToTime(absDiff, "HH:MM:SS.FFF", false));

                                        message.Append(".");
                                    }

                                    message.Append(" Would you like to set the master station time to PC time now?");

                                    Application.ShowQuestion(message.ToString(),
                                        delegate ()
                                        {
                                            SetTimeConnect(masterConfig);
                                        },
                                        delegate ()
                                        {
                                            // Declining the correction still completes the
                                            // connection with the clock left as it is.
                                            PortOpenSuccess(masterConfig);
                                        });
                                }
                            }
                            else
                            {
                                PortOpenSuccess(masterConfig);
                            }
                        }
                    });
            }
            else
            {
                PortOpenSuccess(masterConfig);
            }
        }

        /// <summary>
        /// Gets time difference between station and computer.
        /// </summary>
        /// <param name="slave">Whether master or slave.</param>
        /// <param name="finished">Routine to call when completed. Difference is null if error.</param>
        protected void GetTime(bool slave, TimeTaskFinished finished)
        {
            reader.GetTime(slave);

            WaitForHardware("Failed to get time.",
                delegate (bool success)
                {
                    if (success)
                    {
                        // The difference comes from reader.TimeInStation after the reader reports
                        // the task done.
                        finished(reader.TimeInStation.Difference);
                    }
                    else
                    {
                        finished(null);
                    }
                });
        }

        private void SetTimeConnect(ConfigBase masterConfig)
        {
            // A zero offset asks for the station time to match PC time; any non-null result
            // completes the connection.
            SetTime(false, TimeSpan.Zero,
                delegate (TimeSpan? difference)
                {
                    if (difference.HasValue)
                    {
                        PortOpenSuccess(masterConfig);
                    }
                    else
                    {
                        ClosePort();
                    }
                });
        }

        /// <summary>
        /// Sets time on station.
        /// </summary>
        /// <param name="slave">Whether master or slave.</param>
        /// <param name="offset">Offset between departure time and master time as to when to set time.</param>
        /// <param name="finished">Routine to call when completed. Value is null if error.</param>
        protected void SetTime(bool slave, TimeSpan offset, TimeTaskFinished finished)
        {
            // The attempt counter is shared state, so SetTime must not run while another time set
            // is in progress.
            setTimeAttemptCount = 0;
            SetTimeAttempt(slave, offset, finished);
        }

        private void SetTimeAttempt(bool slave, TimeSpan offset, TimeTaskFinished finished)
        {
            setTimeAttemptCount++;
            // Attempts 1 to 5 send the command; the 6th call reports the failure and gives null.
            if (setTimeAttemptCount > MaxTimeSetAttempts)
            {
                Application.ShowError("Failed to set time accurately.");
                finished(null);
            }
            else
            {
                reader.SetTime(slave, offset);

                // No failure message is given, so a timed-out attempt retries silently until the
                // attempt limit is reached.
                WaitForHardware(null,
                    delegate (bool success)
                    {
                        // The offset is subtracted before the tolerance check. For example, with
                        // offset 0, a measured difference of 0.4 s passes in normal mode (limit 1
                        // s) but fails in accurate mode (limit 0.2 s), which triggers another
                        // attempt.
                        TimeSpan timeDiff = reader.TimeInStation.Difference - offset;
                        if (success && TimeFunctions.Abs(timeDiff) <= MaxTimeDiffSetTime(TimeCheckAccurate))
                        {
                            finished(timeDiff);
                        }
                        else
                        {
                            SetTimeAttempt(slave, offset, finished);
                        }
                    });
            }
        }

        /// <summary>
        /// Turns off station.
        /// </summary>
        /// <param name="slave">Whether master or slave.</param>
        /// <param name="finished">Routine to call when finished.</param>
        protected void TurnOffStation(bool slave, TaskFinished finished)
        {
            reader.TurnOff(slave);

            WaitForHardware("Failed to turn off station.",
                delegate (bool success)
                {
                    finished(success);
                });
        }

        /// <summary>
        /// Starts polling srr dongle for commands.
        /// </summary>
        /// <param name="received">Routine to call when punch is received.</param>
        protected void PollDongleStart(PollDongleReceivedPunch received)
        {
            // Each cycle sends one handshake poll and takes at most one punch after it completes,
            // then starts the next cycle. A failed poll ends the loop after showing "Failed to
            // poll dongle.".
            reader.PollDongleHandshakeMode();

            WaitForHardware("Failed to poll dongle.",
                delegate (bool success)
                {
                    if (success)
                    {
                        PunchData punch = Reader.GetNextPunch();
                        if (punch != null) received(punch);

                        PollDongleStart(received);
                    }
                });
        }

        private void PortOpenSuccess(ConfigBase masterConfig)
        {
            // Controls are switched to Connected before PortOpened runs, so derived code starts
            // with the connected layout.
            EnableConnectControls(EnableControlsStatus.Connected);
            if (autoHide)
            {
                HideControls(true);
            }

            PortOpened(masterConfig);
        }

        private void InitaliseReadyForConnect()
        {
            EnableConnectControls(EnableControlsStatus.NotConnected);
            HideControls(false);

            onSlaveFunction = false;

            // Clears any pending wait callback, so a task from a previous connection can no longer
            // fire.
            WaitForHardware(null, null);
            setTimeAttemptCount = 0;

            input.Clear();
            commandFailureCount = 0;
            commandRetryWaitCount = 0;
        }

        /// <summary>
        /// Closes port if open.
        /// </summary>
        protected void ClosePort()
        {
            // port is set to null before closing, so PollForData ticks and SendOutputToHardware
            // see no port even if Close throws or takes time.
            PortReader closePort = port;
            port = null;

            if (closePort != null) closePort.Close();

            // While the application exits, the controls and reader state are not reset and errors
            // are not reported.
            if (Application.IsExiting() == false)
            {
                InitaliseReadyForConnect();
                ReportErrors();
            }
        }

        private void PollForData()
        {
            // The reader that started this loop is captured. If the port is closed or replaced by
            // a new connection, the older loop sees port != pollPort and stops scheduling itself.
            PortReader pollPort = port;

            TimerExec(ScreenRefreshMillis,
                delegate ()
                {
                    // While the application is locked, the tick only reschedules itself and does
                    // no reading or processing.
                    if (Application.IsLocked)
                    {
                        PollForData();
                    }
                    else if (port != null && port == pollPort)
                    {
                        if (!port.IsOpen())
                        {
                            Application.ShowError("Master Station not responding. Has it been unplugged?");
                            ClosePort();
                        }
                        else
                        {
                            bool closePort = false;

                            try
                            {
                                bool endRead = false;
                                while (endRead == false)
                                {
                                    // Bytes are read in BufferSize chunks until a read returns
                                    // fewer than 64. For example, 150 waiting bytes take reads of
                                    // 64, 64 and 22.
                                    byte[] readBuffer = new byte[BufferSize];
                                    uint readBytes = port.Read(readBuffer);
                                    for (int n = 0; n < readBytes; n++)
                                    {
                                        input.Add(readBuffer[n]);
                                    }

                                    endRead = (readBytes != readBuffer.Length);
                                }

                                endRead = false;
                                while (endRead == false)
                                {
                                    if (input.Count == 0)
                                    {
                                        endRead = true;
                                    }
                                    else
                                    {
                                        endRead = true;

                                        // The candidate message grows one byte at a time until the
                                        // reader accepts the prefix as complete. For example, with
                                        // 10 buffered bytes and a 6-byte message, the first 6 are
                                        // removed and processed, and the loop runs again on the
                                        // remaining 4, which stay buffered if they do not form a
                                        // complete message.
                                        List<byte> inputToProcess = new List<byte>();
                                        for (int n = 0; n < input.Count; n++)
                                        {
                                            inputToProcess.Add(input[n]);
                                            if (reader.InputFinished(inputToProcess.ToArray()))
                                            {
                                                // Finding a message sets up another pass, so several
                                                // replies received in one tick are all processed.
                                                endRead = false;

                                                input.RemoveRange(0, inputToProcess.Count);

                                                string error = reader.ProcessInput(inputToProcess.ToArray());

                                                if (String.IsNullOrEmpty(error))
                                                {
                                                    commandFailureCount = 0;

                                                    if (slaveButton != null) slaveButton.Label = slaveFunctionLabel;
                                                }
                                                else
                                                {
                                                    // After a rejected reply all buffered bytes are
                                                    // dropped, so the retried command's reply starts
                                                    // framing from an empty buffer.
                                                    input.Clear();

                                                    commandFailureCount++;

                                                    // Up to 10 failures schedule a resend after the
                                                    // back-off delay. The 11th shows the error, resets
                                                    // the count and closes the port at the end of this
                                                    // tick.
                                                    if (commandFailureCount <= MaxCommandRetryAttempts)
                                                    {
                                                        commandRetryWaitCount = CommandRetryWaitCount(commandFailureCount);

                                                        if (onSlaveFunction)
                                                        {
                                                            slaveButton.Label = "Retrying..." + commandFailureCount.ToString();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Application.ShowError(error);
                                                        commandFailureCount = 0;
                                                        closePort = true;

                                                        if (onSlaveFunction)
                                                        {
                                                            SlaveFunctionFinish();
                                                        }
                                                    }
                                                }

                                                break;
                                            }
                                        }
                                    }
                                }

                                // Counts down the back-off once per tick; the command is resent on
                                // the tick where the count reaches zero.
                                if (commandRetryWaitCount > 0)
                                {
                                    commandRetryWaitCount--;
                                    if (commandRetryWaitCount == 0) reader.RetryLastCommand();
                                }

                                if (waitForHardwareFinished != null)
                                {
                                    if (reader.TaskCompleted == true)
                                    {
                                        // The callback is copied and the wait cleared before it is
                                        // called, because callbacks usually start the next step
                                        // with a new WaitForHardware call, which must not be wiped
                                        // afterwards.
                                        TaskFinished tempFinished = waitForHardwareFinished;
                                        WaitForHardware(null, null);
                                        tempFinished(true);
                                    }
                                    else
                                    {
                                        waitForHardwareCount++;

                                        // While a retry is pending the timeout count stays at
                                        // zero, so back-off delays do not use up the task's time
                                        // budget.
                                        if (commandRetryWaitCount > 0) waitForHardwareCount = 0;

                                        // A port due to close ends the pending task at once;
                                        // otherwise the task fails after 100 ticks without
                                        // completion.
                                        if (closePort || (waitForHardwareCount >= WaitForHardwareCount))
                                        {
                                            TaskFinished tempFinished = waitForHardwareFinished;
                                            string tempErrorFail = waitForHardwareErrorFail;

                                            WaitForHardware(null, null);

                                            if (String.IsNullOrEmpty(tempErrorFail) == false)
                                            {
                                                Application.ShowError(tempErrorFail);
                                            }

                                            tempFinished(false);
                                        }
                                    }
                                }
                            }
                            catch (Exception x)
                            {
                                Application.LogException(x);
                            }

                            // Updated every tick from the reader's percentage; DelayedBuild set
                            // the bar's maximum to 100.
                            if (progress != null) progress.Value = reader.PercentageComplete;

                            ReportErrors();

                            CheckForData();

                            // The next tick is scheduled only while a port remains; ClosePort,
                            // including from inside this tick, ends the loop.
                            if (port != null) PollForData();
                        }
                    }
                });
        }

        private void ReportErrors()
        {
            HardwareReader.HardwareError error;
            // Drains every queued reader error: exceptions are logged, each message is shown, and
            // errors marked as ending a task also end a running slave function.
            while ((error = reader.GetNextError()) != null)
            {
                if (error.Exception != null) Application.LogExceptionNonVocal(error.Exception);

                Application.ShowError(error.MessageToShow(Application));

                if (error.EndedTask)
                {
                    if (onSlaveFunction)
                    {
                        SlaveFunctionFinish();
                    }
                }
            }
        }

        private void ToggleHide()
        {
            // The COM port box is visible exactly when the connection controls are shown, so its
            // state decides the toggle direction.
            HideControls(comPort.Visible);
        }

        private void HideControls(bool hide)
        {
            using (RedrawSmoothly())
            {
                if (connectionLegend != null)
                {
                    if (hide)
                    {
                        // While hidden, the legend names the connected port in place of the
                        // controls; un-hiding clears and hides it.
                        connectionLegend.Text = "CONNECTED: " + comPort.Value.PortName;
                    }
                    else
                    {
                        connectionLegend.Clear();
                    }

                    connectionLegend.Visible = hide;
                }

                if (this.hide != null)
                {
                    this.hide.Label = hide ? "Show" : "Hide";
                    this.hide.SetImage(hide ? "ToggleDown.gif" : "ToggleUp.gif");
                }

                comPort.Visible = !hide;
                // Must follow the comPort change, because ConfigureBaudRate reads comPort.Visible.
                ConfigureBaudRate();

                foreach (ConnectionControl c in extraConnectControls)
                {
                    if (hide)
                    {
                        c.Control.Visible = false;
                    }
                    else
                    {
                        // Un-hiding restores each extra control according to its visibility
                        // delegate, not simply to visible.
                        c.Control.Visible = c.ShouldBeVisible;
                    }
                }

                connect.Visible = !hide;
            }
        }

        private void EnableConnectControls(EnableControlsStatus status)
        {
            // The hide toggle is usable only once connected; the port and baud boxes and the
            // Connect button only when not connected.
            if (hide != null) hide.Enabled = (status == EnableControlsStatus.Connected);
            comPort.Enabled = (status == EnableControlsStatus.NotConnected);
            baudRate.Enabled = (status == EnableControlsStatus.NotConnected);

            foreach (ConnectionControl c in extraConnectControls)
            {
                switch (c.EnabledType)
                {
                    case ConnectionControlEnabledType.AlwaysEnabled:
                        // AlwaysEnabled controls are disabled only during Connecting;
                        // DisableOnConnect only in the NotConnected state, and EnabledOnConnect
                        // only once Connected.
                        c.Control.Enabled = !(status == EnableControlsStatus.Connecting);
                        break;
                    case ConnectionControlEnabledType.DisableOnConnect:
                        c.Control.Enabled = (status == EnableControlsStatus.NotConnected);
                        break;
                    case ConnectionControlEnabledType.EnabledOnConnect:
                        c.Control.Enabled = (status == EnableControlsStatus.Connected);
                        break;
                }
            }

            connect.Enabled = (status == EnableControlsStatus.NotConnected);

            // Slave controls exist only when a slave label was given, and are enabled only while
            // connected.
            if (slaveButton != null) EnableSlaveControls(status == EnableControlsStatus.Connected);
        }

        private void EnableSlaveControls(bool enabled)
        {
            slaveButton.Enabled = enabled;

            foreach (IControl c in slaveControls)
            {
                c.Enabled = enabled;
            }
        }

        private void SlaveFunctionStart()
        {
            // The flag is cleared first so that errors during PreSlave or validation are not
            // treated as belonging to a running slave function.
            onSlaveFunction = false;

            PreSlave();

            if (ValidateView())
            {
                EnableSlaveControls(false);
                // The flag is set before the command, so retry labels and errors that end a task
                // apply to this slave operation.
                onSlaveFunction = true;

                reader.GetStationConfiguration(true);

                WaitForHardware("Failed to read slave station configuration.",
                    delegate (bool success)
                    {
                        if (success == false)
                        {
                            SlaveFunctionFinish();
                        }
                        else
                        {
                            // Only BS789 slave configs are supported; anything else is reported by
                            // type name and ends the slave function.
                            BS789Config slaveConfig = reader.StationConfiguration as BS789Config;
                            if (slaveConfig == null)
                            {
                                Application.ShowError("Unknown/unexpected station class: " + reader.StationConfiguration.GetType().ToString());
                                SlaveFunctionFinish();
                            }
                            else
                            {
                                // A derived SlaveFunction that returns false has not started
                                // anything, so the slave function ends at once; one that returns
                                // true must call SlaveFunctionFinish itself.
                                if (SlaveFunction(slaveConfig) == false)
                                {
                                    SlaveFunctionFinish();
                                }
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Marks Slave function as having finished.
        /// </summary>
        protected void SlaveFunctionFinish()
        {
            onSlaveFunction = false;
            // Issues a hardware check after the slave task, and restores the slave controls and
            // the button label that retries may have changed.
            reader.CheckHardwarePresent();
            EnableSlaveControls(true);
            slaveButton.Label = slaveFunctionLabel;
        }

        private void SendOutputToHardware(byte[] data)
        {
            // The reader's commands are dropped when no port is open.
            if (port != null) port.Write(data);
        }

        /// <summary>
        /// Conditions displayed control dependent on Connect button.
        /// </summary>
        protected virtual ConnectionControl[] CreateExtraConnectControls()
        {
            return new ConnectionControl[] { };
        }

        /// <summary>
        /// Creates controls dependent on SlaveFunction control.
        /// </summary>
        /// <returns>Controls dependent on SlaveFunction control.</returns>
        protected virtual IControl[] CreateSlaveControls()
        {
            return new IControl[] { };
        }

        /// <summary>
        /// Called before connecting to master station.
        /// </summary>
        protected virtual void PreConnect()
        {
        }

        /// <summary>
        /// Called before SlaveFunction risks being called.
        /// </summary>
        protected virtual void PreSlave()
        {
        }

        /// <summary>
        /// Any questions to ask before connecting to master station.
        /// </summary>
        protected virtual MultipleQuestion[] ConnectQuestions
        {
            get { return new MultipleQuestion[] { }; }
        }

        /// <summary>
        /// Whether or not to check master station time on connect.
        /// </summary>
        protected virtual bool CheckTimeOnConnect
        {
            get { return true; }
        }

        /// <summary>
        /// Whether or not time check should be to a second, or a few seconds.
        /// </summary>
        protected virtual bool TimeCheckAccurate
        {
            get { return false; }
        }

        /// <summary>
        /// Whether or not should force a speed change if currently on wrong speed.
        /// </summary>
        protected virtual bool SpeedChangeForce
        {
            get { return false; }
        }

        /// <summary>
        /// Executes SlaveFunction functionality.
        /// </summary>
        /// <param name="slaveConfig">The slave config.</param>
        /// <returns>Whether slave function was succesfully launched.</returns>
        protected virtual bool SlaveFunction(BS789Config slaveConfig)
        {
            // By default no slave function is launched, so SlaveFunctionStart ends it straight
            // away.
            return false;
        }

        /// <summary>
        /// Called when port has succesfully been opened and is awaiting commands.
        /// </summary>
        /// <param name="masterConfig">Master station config.</param>
        protected virtual void PortOpened(ConfigBase masterConfig)
        {
        }

        /// <summary>
        /// Called after processing serial port input.
        /// </summary>
        protected virtual void CheckForData()
        {
        }
        #endregion


        #region Overrides, Event Handlers and obviated members

        /// <summary>
        /// Overridden DelayedBuild, builds common controls.
        /// </summary>
        protected override void DelayedBuild()
        {
            // A non-radio reader sends commands through SendOutputToHardware. The radio reader is
            // built without an output path, which matches TryOpenPort never sending detection or
            // configuration commands in radio mode.
            if (!isRadio)
            {
                reader = new HardwareReader(SendOutputToHardware);
            }
            else
            {
                reader = new HardwareReader(SiacStatusPunches.None, false);
            }

            if (isRadio)
            {
                Label warning = new Label(this);
                warning.SetFont(Label.FontType.ErrorText, Color.Red);
                warning.Text = "While reading a radio control the connected master station's time cannot be verified. You should do this manually.";
            }

            comPort = new COMPortComboBox(this, true);

            baudRate = new ComboBox3<HardwareReader.BaudRate>(this);
            baudRate.Label = "Baud Rate";
            baudRate.BlankMode = ComboBoxBlankMode.No_Blanks;
            List<ComboBox2or3Base<HardwareReader.BaudRate>.ComboBoxData> baudRates = new List<ComboBox2or3Base<HardwareReader.BaudRate>.ComboBoxData>();
            // One entry is listed for each BaudRate value, showing its numeric rate together with
            // the formatted enum name.
            foreach (HardwareReader.BaudRate rate in Enum.GetValues(typeof(HardwareReader.BaudRate)))
            {
                baudRates.Add(new ComboBox2or3Base<HardwareReader.BaudRate>.ComboBoxData(CalcBaudRate(rate).ToString() + " (" + CommonFunctions.FormatEnumName(rate.ToString()) + ")", rate));
            }
            baudRate.Data = baudRates.ToArray();

            extraConnectControls = CreateExtraConnectControls();

            LayoutRow row = new LayoutRow(this);

            // With autoHide the legend and Hide button are never created, so HideControls and
            // EnableConnectControls skip them through their null checks.
            if (!autoHide)
            {
                connectionLegend = new DataLabel(row);
                connectionLegend.SetFont(Label.FontType.ErrorText);
                
                hide = new Button(row);
                hide.ClickDelegate = ToggleHide;
            }

            connect = new Button(row);
            connect.Label = "Connect";
            connect.ClickDelegate = Connect;

            if (progressBar)
            {
                progress = new ProgressBar(this);
                // The maximum of 100 matches the scale of reader.PercentageComplete.
                progress.Maximum = WaitForHardwareCount;
            }

            // The slave button, and so the slave function, exists only when a label was given;
            // later code checks slaveButton for null.
            if (!String.IsNullOrEmpty(slaveFunctionLabel))
            {
                slaveButton = new BigButton(this);
                slaveButton.Label = slaveFunctionLabel;
                slaveButton.ClickDelegate = SlaveFunctionStart;
            }

            slaveControls = CreateSlaveControls();
        }

        /// <summary>
        /// Overridden OpenView, resets view.
        /// </summary>
        /// <param name="closingChildView"></param>
        protected override void OpenView(bool closingChildView)
        {
            base.OpenView(closingChildView);

            if (!closingChildView)
            {
                // A fresh open resets the view and restores the saved port and baud rate.
                // Returning from a child view keeps the connection and restarts polling if a port
                // is still open.
                ClearView();

                comPort.RefreshComPorts();

                if (String.IsNullOrEmpty(Application.GetIniSetting("COMPort")) == false)
                {
                    try
                    {
                        // The saved port is selected only if a port with that exact name is
                        // currently listed; otherwise the default selection stays.
                        foreach (ComboBox2or3Base<COMPort>.ComboBoxData c in comPort.Data)
                        {
                            if (c.Data.PortName == Application.GetIniSetting("COMPort"))
                            {
                                comPort.Value = c.Data;
                                break;
                            }
                        }
                    }
                    catch (Exception x)
                    {
                        Application.LogException(x);
                    }
                }

                if (!String.IsNullOrEmpty(Application.GetIniSetting("BaudRate")))
                {
                    baudRate.Value = (HardwareReader.BaudRate)Enum.Parse(typeof(HardwareReader.BaudRate), Application.GetIniSetting("BaudRate"));
                }

                // Resets controls, pending tasks, buffers and retry counters for a new connection.
                InitaliseReadyForConnect();
            }
            else
            {
                if (port != null) PollForData();
            }
        }

        /// <summary>
        /// Overridden CloseViewQuestion, appends any question when opening a port to close port close question.
        /// </summary>
        protected override string CloseViewQuestion
        {
            get
            {
                // The close question is asked only while a port is open and a question was
                // configured; otherwise the base behaviour applies.
                if (String.IsNullOrEmpty(closeViewPortOpenQuestion) == false && port != null)
                {
                    return closeViewPortOpenQuestion;
                }

                return base.CloseViewQuestion;
            }
        }

        /// <summary>
        /// Overridden CloseView, closes port.
        /// </summary>
        protected override void CloseView()
        {
            base.CloseView();

            // Exceptions are ignored so that closing the view is never blocked by a failing port.
            try { ClosePort(); }
            catch (Exception) { }
        }

        private void ConfigureBaudRate()
        {
            // The baud box is shown, and required, only for radio connections while the connection
            // controls are visible. Other connections detect the speed automatically in
            // TryOpenPort.
            if (comPort.Visible && isRadio)
            {
                baudRate.Visible = true;
                baudRate.Required = true;
            }
            else
            {
                baudRate.Visible = false;
                baudRate.Required = false;
            }
        }

        #endregion

        #region Derived Accessors
        /// <summary>
        /// Reader control to feed data to and from device.
        /// </summary>
        protected HardwareReader Reader
        {
            get { return reader; }
        }

        /// <summary>
        /// Port connected if any.
        /// </summary>
        protected string ConnectedPort
        {
            // Null when no port is open, including right after ClosePort has started.
            get { return port == null ? null : port.PortName; }
        }

        #endregion
    }
}
