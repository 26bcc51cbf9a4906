using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using GaldaVio.Common;
using GaldaVio.Communication.UsbDevice;
using GaldaVio.Communication.UsbDevice.UsbHid;

namespace GaldaVio.Communication
{
    /// <summary>
    /// Public interface of the station communication: connection, station commands and the
    /// transports (serial port, USB HID, Android translator) the frames travel on.
    /// </summary>
    public partial class Communication
    {
        #region Feedback signals of cards (SIAC and card 11 word at block 3, offset 76)

        public static readonly byte[] FeedbackShortSiac = { 0x01, 0xEE, 0xEE, 0xEE };
        public static readonly byte[] FeedbackDefaultSiac = { 0x02, 0xEE, 0xEE, 0xEE };
        public static readonly byte[] FeedbackLongSiac = { 0x03, 0xEE, 0xEE, 0xEE };
        public static readonly byte[] FeedbackBlinkOnlySiac = { 0x04, 0xEE, 0xEE, 0xEE };
        public static readonly byte[] FeedbackShortCard11 = { 0x11, 0xEE, 0xEE, 0xEE };
        public static readonly byte[] FeedbackDefaultCard11 = { 0x12, 0xEE, 0xEE, 0xEE };
        public static readonly byte[] FeedbackLongCard11 = { 0x13, 0xEE, 0xEE, 0xEE };

        #endregion

        private readonly object _thisLock = new object();
        private readonly ActionItemQueue _actions = new ActionItemQueue();
        private int _backupNextCardBlock = 202;
        private int _backupLastCardBlock = -1;
        private int _baudrateSetting = BAUDRATE_AUTO_DETECT;
        private DeviceState _deviceState = DeviceState.D4Disconnected;
        private SerialPort _serialPort;
        private Thread _serialReadThread;
        private UsbHidDevice _usbHidDevice;
        private Action _afterSystemDataRead;
        private int _systemDataReadLength = 128;

        public event ProgressChangedEventHandler BootProgressChanged;
        public event ProgressChangedEventHandler BootProgressCompleted;
        public event ProgressChangedEventHandler BootProgressFailed;

        public Communication()
        {
            _usbInBuffer = new[] { new List<byte>() };
            _usbInBytes = new[] { new List<byte>() };
            _usbCommandByte = new byte[1];
            _usbInstructionByte = new byte[1];
            _usbIsDlEread = new bool[1];
            _usbIsStXread = new bool[1];
            _usbIsEtXread = new bool[1];
            _usbIsData = new bool[1];
            _usbIsNewCommand = new bool[1];
            _usbNakReadCount = new int[1];
            _usbCodeNumber = new ushort[1];
            _usbRealInByteCount = new int[1];
            _usbInstructionLen = new byte[1];

            _device = new GaldavioDevice();
            _currentCard = new GaldavioCard();
            _cardReadList = new List<string>();
            CurrentBaudRate = DeviceBaudrate.HighSpeed;
            TargetDevice = TargetDevice.NotSet;
            CardsReadMode = CardsReadMode.Off;
            DefaultSiCardCharacterSet = SiCardCharacterSet.Default;

            SerialDataReceived += _serialDataReceived;
            SerialDataSent += _writeToDevice;
            InstructionComplete += _onInstructionComplete;
        }

        #region Properties

        /// <summary>
        /// The station as read last (system data, time, backup).
        /// </summary>
        public GaldavioDevice Device => _device;

        /// <summary>
        /// The port or USB device the station is reached on.
        /// </summary>
        public DeviceInfo DeviceConnection
        {
            get => _deviceConnection;
            set
            {
                if (IsOpen)
                    throw new InvalidOperationException("The device connection cannot be changed while it is open.");
                // Reopening the same device keeps what was read from it (the clock's view shows
                // it); another device starts unread.
                if (_deviceConnection?.DeviceName != value?.DeviceName)
                {
                    _device = new GaldavioDevice();
                    _systemData = null;
                }
                _deviceConnection = value;
            }
        }

        public DeviceState DeviceState
        {
            get => _deviceState;
            private set
            {
                if (_deviceState == value)
                    return;
                var oldState = _deviceState;
                _deviceState = value;
                OnDeviceStateChangedAsync(oldState, value);
            }
        }

        public bool IsOpen
        {
            get
            {
                if (_deviceConnection == null)
                    return false;
                switch (_deviceConnection.DeviceType)
                {
                    case DeviceType.AndroidUSBSerial:
                        return SerialDataTranslator != null && _deviceState != DeviceState.D4Disconnected;
                    case DeviceType.UsbHid:
                        return _usbHidDevice != null && _usbHidDevice.IsOpen;
                    default:
                        return _serialPort != null && _serialPort.IsOpen;
                }
            }
        }

        /// <summary>
        /// Whether commands go to the station at the port (Direct) or to the station on the other
        /// end of its radio or wire link (Remote).
        /// </summary>
        public TargetDevice TargetDevice { get; set; }

        /// <summary>
        /// How a card put into the station is read.
        /// </summary>
        public CardsReadMode CardsReadMode { get; set; }

        /// <summary>
        /// Blocks read from a card in CardReadBlocksMode.
        /// </summary>
        public byte CardReadBlocks
        {
            get => _currentCardReadBlocks;
            set => _currentCardReadBlocks = value;
        }

        /// <summary>
        /// The baud rate the port is opened at; -1 (BAUDRATE_AUTO_DETECT) tries 38400 and 4800.
        /// </summary>
        public int BaudRate
        {
            get => _baudrateSetting;
            set => _baudrateSetting = value;
        }

        public int CurrentBaudRate { get; private set; }

        public bool AllowCardReadDuplicates { get; set; }

        public bool AllowCardReadSubSeconds { get; set; }

        public bool DoSingleBeepWhenCardConfigReadComplete { get; set; }

        public bool SiacMeasureBatteryOnRead { get; set; }

        public SiCardCharacterSet DefaultSiCardCharacterSet { get; set; }

        public CardConfigSettings CardConfigSettings
        {
            get => _cardConfigAfterRead;
            set => _cardConfigAfterRead = value;
        }

        /// <summary>
        /// The number of the card in the station, or of the card read last.
        /// </summary>
        public string CurrentSiid { get; private set; }

        public bool IsSiCardPresent { get; private set; }

        /// <summary>
        /// Size of the window of live punch records that are dropped as repeats; below 1 none are.
        /// </summary>
        public int TriggerPunchDuplicateBuffer
        {
            get => _triggerPunchDuplicateBuffer;
            set => _triggerPunchDuplicateBuffer = value;
        }

        #endregion

        #region Connection

        /// <summary>
        /// Opens the connection to DeviceConnection at BaudRate (38400 when it detects).
        /// </summary>
        public void Open()
        {
            if (_deviceConnection == null)
                throw new InvalidOperationException("No device connection is set.");
            if (IsOpen)
                return;

            CurrentBaudRate = _baudrateSetting > 0 ? _baudrateSetting : DeviceBaudrate.HighSpeed;
            if (!_deviceCreateInstance())
                throw new NotSupportedException(string.Format("The device type '{0}' is not supported.", _deviceConnection.DeviceType));

            _setDeviceBaudrate(CurrentBaudRate);
            _deviceOpen();
        }

        public void Close()
        {
            _actions.Clear();
            _deviceClose(true);
        }

        /// <summary>
        /// Stops the running command; the connection is closed when the next retry comes.
        /// </summary>
        public void Cancel()
        {
            _globalCancel = true;
            _stopInstructionTimeOutTimer();
            _actions.Clear();
            if (IsOpen)
                DeviceState = DeviceState.D0Online;
        }

        public void ClearActionQueue()
        {
            _stopInstructionTimeOutTimer();
            _actions.Clear();
        }

        /// <summary>
        /// Sends again the last command that failed and allows to be resumed.
        /// </summary>
        public void ResumeAction()
        {
            var action = _actions.LastResumeableAction;
            if (action == null)
                return;
            _actions.Clear();
            _actions.Enqueue(action);
            _startActions();
        }

        public void ClearResumeAction()
        {
            _actions.LastResumeableAction = null;
        }

        public void ClearCardReadList()
        {
            _cardReadList = new List<string>();
            _duplicateBuffer = null;
        }

        #endregion

        #region Station commands

        /// <summary>
        /// Reads the station's system data into Device; StationConfigRead follows.
        /// </summary>
        public void GetSystemData()
        {
            _afterSystemDataRead = () => OnStationConfigRead(Device, _isDefaultConfig);
            _isDefaultConfig = false;
            _enqueueGetSystemData();
            _startActions();
        }

        /// <summary>
        /// Writes the settings of configuration to the station, sets its clock unless told not to,
        /// reads the system data back and raises StationConfigWritten.
        /// </summary>
        public void SetSystemData(GaldavioDevice configuration, bool turnOffAfterWrite = false, bool setAsDefault = false, bool doNotSetDeviceTime = false)
        {
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));

            _desiredConfiguration = configuration;
            _turnOffAfterWrite = turnOffAfterWrite;
            _isDefaultConfig = setAsDefault;
            _doNotSetDeviceTime = doNotSetDeviceTime;

            var data = _buildSystemDataToWrite(configuration);
            _actions.Enqueue(new ActionItem(Command.SetSystemData, new Instruction(C_SET_SYSDATA, data), 2000) { Description = "SetSystemData" });
            if (setAsDefault)
                _actions.Enqueue(new ActionItem(Command.SetSystemData, new Instruction(C_SET_STDDATA, data), 2000) { Description = "SetDefaultSystemData" });
            if (!doNotSetDeviceTime)
                _enqueueSetTime();

            _afterSystemDataRead = () =>
            {
                OnStationConfigWritten(Device, _isDefaultConfig);
                if (_turnOffAfterWrite)
                    _actions.Enqueue(new ActionItem(Command.SwitchOff, new Instruction(C_SET_WPERIOD, new byte[] { 0x60 }), 2000) { Description = "SwitchOffDevice" });
            };
            _enqueueGetSystemData();
            _startActions();
        }

        /// <summary>
        /// Writes the default settings kept in the station back to its settings.
        /// </summary>
        public void RestoreDefaultSettings()
        {
            _isDefaultConfig = true;
            _actions.Enqueue(new ActionItem(Command.GetSystemData, new Instruction(C_GET_STDDATA, new byte[] { SYSADR_MO, SYSADR_OFF_VALL - SYSADR_MO + 1 }), 2000) { Description = "GetDefaultSystemData" });
            _afterSystemDataRead = () => OnStationConfigWritten(Device, true);
            _enqueueGetSystemData();
            _startActions();
        }

        /// <summary>
        /// Resets the station to its factory settings and reads them back.
        /// </summary>
        public void SetFactoryDefaults()
        {
            _restoreFactoryDefaults = true;
            _actions.Enqueue(new ActionItem(Command.Reset, new Instruction(C_RESET), 5000) { Description = "SetFactoryDefaults" });
            _afterSystemDataRead = () => OnStationConfigWritten(Device, false);
            _enqueueGetSystemData();
            _startActions();
        }

        /// <summary>
        /// Reads the station's backup memory; BackupMemoryReadCompleted follows with the punches
        /// or, for read-out stations, the cards.
        /// </summary>
        public void GetBackupMemory()
        {
            _afterSystemDataRead = _startBackupRead;
            _enqueueGetSystemData();
            _startActions();
        }

        public void ClearBackupMemory()
        {
            _actions.Enqueue(new ActionItem(Command.ClearBackupMemory, new Instruction(C_ERASE_B_DATA), 5000) { Description = "ClearBackupMemory" });
            _afterSystemDataRead = () => OnStationConfigRead(Device, false);
            _enqueueGetSystemData();
            _startActions();
        }

        /// <summary>
        /// Reads the station's clock into Device.DeviceTime; DeviceTimeReceived follows.
        /// </summary>
        public void GetTime()
        {
            _actions.Enqueue(new ActionItem(Command.GetTime, new Instruction(C_GET_TIME), 2000) { Description = "GetTime", RetryWaitTimeMs = 500 });
            _startActions();
        }

        /// <summary>
        /// Sets the station's clock to the computer's; DeviceTimeSet follows.
        /// </summary>
        public void SetTime()
        {
            _enqueueSetTime();
            _startActions();
        }

        /// <summary>
        /// Switches the station and the port to 38400 or 4800 baud.
        /// </summary>
        public void SetBaudrate(int baudrate)
        {
            var value = baudrate == DeviceBaudrate.LowSpeed ? (byte)0 : (byte)1;
            _actions.Enqueue(new ActionItem(Command.SetBaud, new Instruction(C_SET_BAUD, new byte[] { value }), 2000) { Description = "SetBaudrate" });
            _startActions();
        }

        public void SwitchOffDevice()
        {
            _actions.Enqueue(new ActionItem(Command.SwitchOff, new Instruction(C_SET_WPERIOD, new byte[] { 0x60 }), 2000) { Description = "SwitchOffDevice" });
            _startActions();
        }

        /// <summary>
        /// Writes the new battery's date and capacity to the station (and sets its clock).
        /// </summary>
        public void SetNewDeviceBattery(NewBatteryParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            var capacity = (uint)Math.Round(parameters.BatteryCapacity * 3600);
            var consumed = (uint)Math.Round(Math.Max(0, parameters.BatteryCapacityConsumed) * 3600);
            var battery = new byte[]
            {
                SYSADR_BATT_YEAR,
                (byte)(parameters.BatteryDate.Year % 100), (byte)parameters.BatteryDate.Month, (byte)parameters.BatteryDate.Day,
                (byte)(capacity >> 24), (byte)(capacity >> 16), (byte)(capacity >> 8), (byte)capacity,
            };
            _actions.Enqueue(new ActionItem(Command.SetSystemData, new Instruction(C_SET_SYSDATA, battery), 2000) { Description = "SetNewDeviceBattery" });
            _actions.Enqueue(new ActionItem(Command.SetSystemData, new Instruction(C_SET_SYSDATA, new byte[] { 52, (byte)(consumed >> 24), (byte)(consumed >> 16), (byte)(consumed >> 8), (byte)consumed }), 2000) { Description = "SetNewDeviceBatteryConsumption" });
            if (parameters.SyncDeviceTime)
                _enqueueSetTime();
            _afterSystemDataRead = () => OnStationConfigWritten(Device, false);
            _enqueueGetSystemData();
            _startActions();
        }

        /// <summary>
        /// Writes a new battery date to the SIAC card in the station.
        /// </summary>
        public void SetNewCardBatteryDate(DateTime batteryDate)
        {
            var data = new byte[] { C_ACTIVECARD_ADDR_BATTERY_DATE, (byte)(batteryDate.Year % 100), (byte)batteryDate.Month, (byte)batteryDate.Day, 0xEE };
            _actions.Enqueue(new ActionItem(Command.WriteSiCardData, new Instruction(C_WRITE_CARDX_WORD, data), 2000) { Description = "SetNewCardBatteryDate" });
            _startActions();
        }

        /// <summary>
        /// Reads the card in the station now; SiCardReadCompleted follows.
        /// </summary>
        public void GetSiCardData(bool isTemporaryMode)
        {
            if (!IsSiCardPresent || _currentCard == null || string.IsNullOrEmpty(_currentCard.Siid))
            {
                OnLogEventAsync("GetSiCardData: no card in the station.", LogLevel.Warning);
                return;
            }
            if (!IsOpen)
                Open();

            _initReadSiCard(CardsReadMode, 0, isTemporaryMode);
        }

        /// <summary>
        /// Acknowledges the card in the station with a beep.
        /// </summary>
        public void BeepIfCardIsReady()
        {
            _actions.Enqueue(new ActionItem(Command.BeepIfCardReady, new Instruction(Communication.C_BEEP_CARD)) { Description = "BeepIfCardReady" });
            _startActions();
        }

        /// <summary>
        /// Writes personal data, character set and feedback signal of settings to the card in the
        /// station; SiCardWriteCompleted follows.
        /// </summary>
        public void SetSiCardPersonalDataAndFeedback(CardConfigSettings settings)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));
            if (!IsSiCardPresent || _currentCard == null)
            {
                OnLogEventAsync("SetSiCardPersonalDataAndFeedback: no card in the station.", LogLevel.Warning);
                return;
            }

            var instructions = _buildCardWriteInstructions(_currentCard.CardType, settings);
            _cardConfigInstructionCount = instructions.Count;
            _cardConfigInstructionIndex = 0;
            foreach (var instruction in instructions)
                _actions.Enqueue(new ActionItem(Command.WriteSiCardData, instruction, 2000) { Description = "WriteSiCardData" });
            _startActions();
        }

        /// <summary>
        /// Writes the printer layout that fits the GaldaVio printer to a printout station. The
        /// layout itself is not part of this library, so the station is left as it is and
        /// StationConfigFailed reports the operation as not supported.
        /// </summary>
        public void UpdatePrintLayout()
        {
            OnLogEventAsync("UpdatePrintLayout: no printer layout template is available.", LogLevel.Warning);
            OnStationConfigFailed(Device, StationConfigurationResult.OperationNotSupported);
        }

        /// <summary>
        /// Empties the printout template of a printout station (its print data area).
        /// </summary>
        public void ClearPrintoutTemplate()
        {
            for (var address = 0; address < 128; address += 64)
            {
                var empty = new List<byte> { (byte)address };
                empty.AddRange(Helper.CreateInitializedByteArray(64, 0xFF));
                _actions.Enqueue(new ActionItem(Command.SetPrintData, new Instruction(C_SET_PRINTDATA, empty.ToArray()), 3000) { Description = "ClearPrintoutTemplate" });
            }
            _afterSystemDataRead = () => OnStationConfigWritten(Device, false);
            _enqueueGetSystemData();
            _startActions();
        }

        /// <summary>
        /// Clears the mass start time kept in a printout station.
        /// </summary>
        public void ClearMassStartTime()
        {
            _actions.Enqueue(new ActionItem(Command.ClearMassStartTime, new Instruction(C_SET_STDDATA, new byte[] { 0x41, 0xEE, 0xEE, 0xEE, 0xEE }), 2000) { Description = "ClearMassStartTime" });
            _afterSystemDataRead = () => OnStationConfigWritten(Device, false);
            _enqueueGetSystemData();
            _startActions();
        }

        /// <summary>
        /// Writes the golf course file to a Galnera station: its header into the system data from
        /// offset 128, the courses into the last 2048 bytes of the backup memory.
        /// </summary>
        public void GalneraWriteCourseFile(string fileName)
        {
            var loader = new GalneraCourseFileLoader();
            loader.ErrorOccured += (sender, e) => LogOutput?.Invoke(sender, e);
            if (!loader.Load(fileName))
            {
                OnStationConfigFailed(Device, StationConfigurationResult.OperationFailed);
                return;
            }

            if (Device.CurrentSystemData == null)
                Device.CurrentSystemData = new byte[0];
            var data = GalneraConfiguration.SerializeToByteArray(Device, loader.CourseConfiguration);
            for (var i = 0; i < 128; i += 64)
            {
                var chunk = new List<byte> { (byte)(128 + i) };
                chunk.AddRange(data.Skip(i).Take(64));
                _actions.Enqueue(new ActionItem(Command.SetSystemData, new Instruction(C_SET_SYSDATA, chunk.ToArray()), 2000) { Description = "GalneraWriteCourseHeader" });
            }
            for (var i = 128; i < data.Length && GALNERA_BACKUP_START_ADDRESS + i - 128 < GALNERA_BACKUP_END_ADDRESS; i += 128)
            {
                var address = GALNERA_BACKUP_START_ADDRESS + i - 128;
                var chunk = new List<byte> { (byte)(address >> 16), (byte)(address >> 8), (byte)address };
                chunk.AddRange(data.Skip(i).Take(128));
                _actions.Enqueue(new ActionItem(Command.SetSystemData, new Instruction(C_WRITE_BACKUP, chunk.ToArray()), 3000) { Description = "GalneraWriteCourses" });
            }
            Device.GalneraConfiguration = loader.CourseConfiguration;
            _afterSystemDataRead = () => OnStationConfigWritten(Device, false);
            _enqueueGetSystemData();
            _startActions();
        }

        /// <summary>
        /// Reads the golf course header and courses of a Galnera station into
        /// Device.GalneraConfiguration.
        /// </summary>
        public void GalneraReadCourseConfig()
        {
            _systemDataReadLength = 256;
            _afterSystemDataRead = () =>
            {
                _backupMemory = new List<byte>();
                for (var address = GALNERA_BACKUP_START_ADDRESS; address < GALNERA_BACKUP_END_ADDRESS; address += 128)
                    _actions.Enqueue(new ActionItem(Command.GetBackupMemory, new Instruction(C_READ_BACKUP, new byte[] { (byte)(address >> 16), (byte)(address >> 8), (byte)address, 128 }), 3000) { Description = "GalneraReadCourses" });
            };
            _enqueueGetSystemData();
            _startActions();
        }

        /// <summary>
        /// Checks the firmware files for the station in the given folder and starts the boot.
        /// </summary>
        public void BootDeviceFirmware(string firmwareDirectory, int version, string buildDate)
        {
            var serial = Device?.SerialNumber ?? string.Empty;
            var configuration = Device?.Product.ProductConfiguration ?? 0;
            var oldVersion = Device?.FirmwareVersionValue ?? 0;
            var imageFile = string.Empty;
            var keyFile = string.Empty;

            BootProgressResult result;
            if (string.IsNullOrEmpty(firmwareDirectory) || !Directory.Exists(firmwareDirectory))
            {
                result = BootProgressResult.FirmwareUpdateDirectoryNotFound;
            }
            else
            {
                var pattern = string.Format("{0:X4}_{1}*", configuration, version);
                imageFile = Directory.GetFiles(firmwareDirectory, pattern + ".bin").Concat(Directory.GetFiles(firmwareDirectory, pattern + ".hex")).FirstOrDefault() ?? Path.Combine(firmwareDirectory, pattern + ".bin");
                keyFile = Path.ChangeExtension(imageFile, ".key");
                if (!File.Exists(imageFile))
                    result = BootProgressResult.ImageFileNotFound;
                else if (!File.Exists(keyFile))
                    result = BootProgressResult.KeyFileNotFound;
                else
                    result = BootProgressResult.FirmwareBootNotSupported;
            }

            var args = new BootProgressEventArgs(result, firmwareDirectory, imageFile, keyFile, serial, configuration, "Boot", oldVersion, version, 0, 0, 0);
            OnLogEventAsync(string.Format("Firmware boot of #{0} to version {1} ({2}) stopped: {3}", serial, version, buildDate, result), LogLevel.Warning);
            BootProgressFailed?.Invoke(this, new ProgressChangedEventArgs(0, args));
        }

        #endregion

        #region Static helpers

        /// <summary>
        /// The operating time a station gets by default, in seconds.
        /// </summary>
        public static int GetDefaultOperatingSeconds(OperatingMode mode)
        {
            switch (mode)
            {
                case OperatingMode.Readout:
                case OperatingMode.Printout:
                    return 8 * 3600;
                default:
                    return 2 * 3600;
            }
        }

        /// <summary>
        /// Lists the settings of configuration that are allowed but not advisable for the station.
        /// </summary>
        public static ConfigurationIssues TestConfigurationIssues(Communication communication, GaldavioDevice configuration, TargetDevice targetDevice)
        {
            var issues = ConfigurationIssues.None;
            if (configuration == null)
                return issues;

            if (configuration.OperatingTime < TimeSpan.FromSeconds(GetDefaultOperatingSeconds(configuration.OperatingMode)))
                issues |= ConfigurationIssues.SmallerOperatingTime;
            if (configuration.OperatingMode == OperatingMode.BcFinish)
                issues |= ConfigurationIssues.BCFinishRecommended;
            if (configuration.OperatingMode == OperatingMode.Readout && configuration.AutoSendMode)
                issues |= ConfigurationIssues.AutosendNotRecommended;
            if (configuration.LegacyProtocolMode && (communication?.Device == null || !communication.Device.LegacyProtocolMode))
                issues |= ConfigurationIssues.LegacyprotocolNotRecommended;
            if (configuration.OperatingMode == OperatingMode.Printout && communication != null && communication.CurrentBaudRate == DeviceBaudrate.HighSpeed)
                issues |= ConfigurationIssues.WkPortActiveRecommended;

            switch (configuration.OperatingMode)
            {
                case OperatingMode.Clear:
                case OperatingMode.BcClear:
                    if (configuration.CodeNumber != 1)
                        issues |= ConfigurationIssues.ClearStationIsNotCn1;
                    break;
                case OperatingMode.Start:
                case OperatingMode.Finish:
                case OperatingMode.Check:
                case OperatingMode.BcStart:
                case OperatingMode.BcFinish:
                case OperatingMode.BcCheck:
                    if (configuration.CodeNumber < 1 || configuration.CodeNumber > 30)
                        issues |= ConfigurationIssues.CodeNumberRangeRecommended;
                    break;
                case OperatingMode.Control:
                case OperatingMode.BcControl:
                    if (configuration.CodeNumber < 31 || configuration.CodeNumber > 255)
                        issues |= ConfigurationIssues.CodeNumberRangeRequired;
                    break;
            }

            return issues;
        }

        /// <summary>
        /// Names the feedback signal set on the card ("short", "default", "long", "blink only"),
        /// or an empty string.
        /// </summary>
        public static string GetCardFeedbackString(GaldavioCard card)
        {
            if (card?.FeedbackSel == null)
                return string.Empty;
            if (Helper.ArraysEqual(card.FeedbackSel, FeedbackShortSiac) || Helper.ArraysEqual(card.FeedbackSel, FeedbackShortCard11))
                return "short";
            if (Helper.ArraysEqual(card.FeedbackSel, FeedbackDefaultSiac) || Helper.ArraysEqual(card.FeedbackSel, FeedbackDefaultCard11))
                return "default";
            if (Helper.ArraysEqual(card.FeedbackSel, FeedbackLongSiac) || Helper.ArraysEqual(card.FeedbackSel, FeedbackLongCard11))
                return "long";
            if (Helper.ArraysEqual(card.FeedbackSel, FeedbackBlinkOnlySiac))
                return "blink only";
            return string.Empty;
        }

        #endregion

        #region Transport

        /// <summary>
        /// Queues nothing; opens the port when needed and starts the queued commands.
        /// </summary>
        private void _startActions()
        {
            if (!IsOpen)
                Open();
            if (_actions.CurrentAction == null)
                return;
            if (_deviceState == DeviceState.D5Busy && _actions.Actions.Count > 1)
                return; // a running sequence picks the new commands up when it gets to them
            _globalCancel = false;
            _prepareCurrentAction();
        }

        private void _openSerialPort()
        {
            if (_serialPort == null)
                return;
            _serialPort.Open();
            _serialPort.DiscardInBuffer();
            _serialReadThread = new Thread(_serialReadLoop) { IsBackground = true, Name = "Communication serial read" };
            _serialReadThread.Start(_serialPort);
        }

        private void _closeSerialPort()
        {
            var port = _serialPort;
            if (port == null || !port.IsOpen)
                return;
            try
            {
                port.Close();
            }
            catch (IOException)
            {
            }
            if (_serialReadThread != null && _serialReadThread != Thread.CurrentThread)
                _serialReadThread.Join(1000);
            _serialReadThread = null;
        }

        /// <summary>
        /// Reads the port on its own thread (SerialPort's DataReceived event is not raised
        /// everywhere) and hands every chunk to the frame parser.
        /// </summary>
        private void _serialReadLoop(object state)
        {
            var port = (SerialPort)state;
            var buffer = new byte[1024];
            while (port.IsOpen && _serialReadThread == Thread.CurrentThread)
            {
                int count;
                try
                {
                    count = port.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is ObjectDisposedException)
                {
                    if (port.IsOpen)
                        OnLogEventAsync("Serial port read failed", ex);
                    break;
                }

                if (count <= 0)
                    continue;
                var data = new byte[count];
                Array.Copy(buffer, data, count);
                _onDataFromDevice(data);
            }
        }

        private void _usbHidDataReceived(object sender, UsbHidData e)
        {
            var device = _usbHidDevice;
            if (device == null || !device.IsOpen || device.BytesToRead == 0)
                return;
            var buffer = new byte[device.BytesToRead];
            var count = device.Read(ref buffer, (uint)buffer.Length);
            if (count == 0)
                return;
            var data = new byte[count];
            Array.Copy(buffer, data, count);
            _onDataFromDevice(data);
        }

        private void _serialDataTranslatorDataReceived(object sender, TranslatorClass.SerialDataReceivedArgs e)
        {
            _onDataFromDevice(e.Data);
        }

        private void _onDataFromDevice(byte[] data)
        {
            lock (_thisLock)
            {
                OnLogEventAsync($"IN  ::: {BitConverter.ToString(data)}", LogLevel.Finest);
                OnSerialDataReceived(this, 0, data);
            }
        }

        /// <summary>
        /// Sends the bytes of an instruction on the serial port or USB HID device.
        /// </summary>
        private void _writeToDevice(object sender, byte deviceIndex, DataEventArgs e)
        {
            _sendCount++;
            if (e?.Data == null || _deviceConnection == null)
                return;
            if (_actions.CurrentAction?.Instruction?.CommandByte == C_GET_TIME)
                _device.DeviceTime.PcGetTimeSend = DateTime.Now;
            switch (_deviceConnection.DeviceType)
            {
                case DeviceType.AndroidUSBSerial:
                    break;
                case DeviceType.UsbHid:
                    if (_usbHidDevice != null && _usbHidDevice.IsOpen)
                        _usbHidDevice.Write(e.Data, 0, (uint)e.Data.Length);
                    break;
                default:
                    if (_serialPort != null && _serialPort.IsOpen)
                        _serialPort.Write(e.Data, 0, e.Data.Length);
                    break;
            }
        }

        private static string _formatLogHexDump(byte commandByte, byte[] data)
        {
            return string.Format("0x{0:X2} ({1} bytes): {2}", commandByte, data?.Length ?? 0, data == null ? string.Empty : BitConverter.ToString(data));
        }

        /// <summary>
        /// The computer's clock plus msOffset as the station's set-time data: year-2000, month,
        /// day, day of week and half day, seconds of the half day (high, low), 1/256 s.
        /// </summary>
        private static byte[] _getSystemTime(int msOffset)
        {
            var now = DateTime.Now.AddMilliseconds(msOffset);
            var seconds = (int)now.TimeOfDay.TotalSeconds;
            var halfDaySeconds = seconds % 43200;
            return new[]
            {
                (byte)(now.Year - 2000), (byte)now.Month, (byte)now.Day,
                (byte)(((int)now.DayOfWeek << 1) | (seconds >= 43200 ? 1 : 0)),
                (byte)(halfDaySeconds >> 8), (byte)halfDaySeconds,
                (byte)(now.Millisecond * 256 / 1000),
            };
        }

        #endregion
    }
}
