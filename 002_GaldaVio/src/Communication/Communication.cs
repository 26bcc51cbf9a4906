/*
 * Holds the protocol constants, per-device receive state and event plumbing that the rest of this
 * partial class uses to talk to USB and serial stations and to read cards and backup memory. Most
 * event helpers raise their event synchronously with Invoke, while those named Async hand it to
 * BeginInvoke or Task.Run and return without waiting for handlers. The card-read entry point
 * filters unsupported or already-read cards, either by queueing a beep or by starting the data
 * request. Two smaller helpers, the per-device reset pair and the device-open routine, prepare
 * receive parsing and the connection. Further static helpers pack a time of day into a station
 * time value, drop repeated trigger punches and classify raw backup blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GaldaVio.Common;
using GaldaVio.Communication.UsbDevice;

namespace GaldaVio.Communication
{
    /// <summary>
    /// Enthält die wichtigsten Funktionen um mit GaldaVio.Com mit USB Geräten zu kommunizieren.
    /// </summary>
    public partial class Communication
    {
        #region class variables

        #region Communication

        private const byte HID_REPORT_ID = 63;
        private const byte HID_REPORT_SIZE = 64;
        private const int MAX_INSTRUCTION_TRY_COUNT = 3;
        public const int BAUDRATE_AUTO_DETECT = -1;
        public const double SIAC_WARNING_LEVEL = 2.71;
        public const double SIAC_LOW_LEVEL = 2.44;
        /// <summary>
        /// These two backup addresses are 2048 apart.
        /// </summary>
        private const int GALNERA_BACKUP_START_ADDRESS = 8386560;
        private const int GALNERA_BACKUP_END_ADDRESS = 8388608;
        private const int IGNORE_NAK = -15;
        private const long SIAC_RSSI_SIID = 8000000L;
        private const int CARD_BLOCK_READ_TRIES = 3;
        private const byte CARD_COMPLETE = 204;
        private const byte CARD_AUTOSEND = 202;
        private const byte CARD_FAILED = 207;

        #region Commands

        private const byte C_SERIES_R_CARD5 = 82;
        private const byte C_SERIES_U_CARD5 = 85;
        private const byte C_CARD5_DATA_OLD = 49;
        private const byte C_CARD5_DATA = 177;
        private const byte C_CARD_MOVE_OLD = 70;
        private const byte C_BY2_CARD5_OLD = 73;
        private const byte C_BY2_CARD_OUT_OLD = 79;
        private const byte C_PUNCH_TRIGGER_OLD = 83;
        private const byte C_TIME_TRIGGER_OLD = 84;
        private const byte C_PUNCH_TRIGGER = 211;
        private const byte C_CARD6_DATA_OLD = 97;
        private const byte C_CARD6_DATA = 225;
        private const byte C_CARD6_IN_OLD = 102;
        private const byte C_CARD5_IN = 229;
        private const byte C_CARD6_IN = 230;
        private const byte C_CARD_CARD_X_IN = 232;
        private const byte C_CARD_OUT = 231;
        private const byte C_SET_MS_OLD = 112;
        private const byte C_GET_MS_OLD = 113;
        private const byte C_SET_MS = 240;
        private const byte C_GET_MS = 241;
        private const byte C_SET_SDATA_OLD = 114;
        private const byte C_GET_SDATA_OLD = 115;
        private const byte C_WRITE_BACKUP = 128;
        private const byte C_READ_BACKUP = 129;
        private const byte C_SET_SYSDATA = 130;
        private const byte C_GET_SYSDATA = 131;
        private const byte C_SET_PRINTDATA = 132;
        private const byte C_GET_PRINTDATA = 133;
        private const byte C_SET_STDDATA = 134;
        private const byte C_GET_STDDATA = 135;
        private const byte C_SET_SYSDATA2 = 136;
        private const byte C_GET_SYSDATA2 = 137;
        private const byte C_BOOT = 142;
        private const byte C_RESET = 143;
        private const byte C_WRITE_CARD6_PAGE_OLD = 98;
        private const byte C_WRITE_CARD6_PAGE = 226;
        private const byte C_WRITE_CARD6_WORD_OLD = 100;
        private const byte C_WRITE_CARD6_WORD = 228;
        private const byte C_CLEAR_CARD_VALUE = 224;
        private const byte C_WRITE_CARDX_WORD = 234;
        private const byte C_READ_CARDX_WORD = 235;
        private const byte C_WRITE_CARDX_ID = 236;
        private const byte C_READ_CARDX_PAGE = 237;
        private const byte C_ACTIVECARD_ADDR_SEL_FEEDBACK = 115;
        private const byte C_ACTIVECARD_ADDR_MEASURE_BAT = 126;
        private const byte C_ACTIVECARD_ADDR_BAT_THRESHOLD = 117;
        private const byte C_ACTIVECARD_ADDR_ALF_ON_TIMER = 108;
        private const byte C_ACTIVECARD_ADDR_BATTERY_DATE = 111;
        private const byte C_ACTIVECARD_ADDR_BLOCK1_IDENT = 43;
        private const byte C_ACTIVECARD_BAT_LOW_THRESHOLD = 6;
        private const byte C_ACTIVECARD_ADDR_SIID = 6;
        private const byte C_RUNNER_PACKAGE = 213;
        private const byte C_RUNNER_START_RECORD = 250;
        private const byte C_RUNNER_START_TRANSMISSION = 251;
        private const byte C_RUNNER_END_TRANSMISSION = 252;
        private const byte C_RUNNER_POSITION = 4;
        private const byte C_READ_CARDX_BLOCK = 239;
        private const byte C_SET_TIME = 246;
        private const byte C_GET_TIME = 247;
        private const byte C_SET_WPERIOD = 248;
        private const byte C_SET_BAUD = 254;
        private const byte C_BEEP = 249;
        private const byte C_BEEP_CARD = 6;
        private const byte C_ERASE_B_DATA = 245;
        private const byte C_CFG_MSMODE_MASTER = 77;
        private const byte C_CFG_MSMODE_SLAVE = 83;
        private const int OP_TIME_MAX_VALUE = 345540;
        private const byte C_FF = 255;
        private const byte C_STX = 2;
        private const byte C_ETX = 3;
        private const byte C_DLE = 16;
        private const byte C_NAK = 21;

        #endregion

        #region System memory addresses

        /// <summary>
        /// Several names here share one offset (for example 18, 19, 20, 28 to 32, 47 to 52, 61 to
        /// 63, 68, 69, 74, 75 and 100 to 111), so a byte at such an offset goes by whichever name
        /// the reading or writing code uses.
        /// </summary>
        private const byte SYSADR_BN3 = 0;
        private const byte SYSADR_BN2 = 1;
        private const byte SYSADR_BN1 = 2;
        private const byte SYSADR_BN0 = 3;
        private const byte SYSADR_CFG2 = 4;
        private const byte SYSADR_SV2 = 5;
        private const byte SYSADR_SV1 = 6;
        private const byte SYSADR_SV0 = 7;
        private const byte SYSADR_PROD_YEAR = 8;
        private const byte SYSADR_PROD_MONTH = 9;
        private const byte SYSADR_PROD_DAY = 10;
        private const byte SYSADR_CFG1 = 11;
        private const byte SYSADR_CFG0 = 12;
        private const byte SYSADR_BMS = 13;
        private const byte SYSADR_X_CAP = 14;
        private const byte SYSADR_X_TIME = 15;
        private const byte SYSADR_ACT = 16;
        private const byte SYSADR_STB = 17;
        private const byte SYSADR_PUN = 18;
        private const byte SYSADR_LFSCAN = 18;
        private const byte SYSADR_BAT_USAGE = 18;
        private const byte SYSADR_LUMI = 19;
        private const byte SYSADR_LFAIR = 19;
        private const byte SYSADR_FLD = 20;
        private const byte SYSADR_PUN2 = 20;
        private const byte SYSADR_BATT_YEAR = 21;
        private const byte SYSADR_BATT_MONTH = 22;
        private const byte SYSADR_BATT_DAY = 23;
        private const byte SYSADR_BATT_CAP3 = 24;
        private const byte SYSADR_BATT_CAP2 = 25;
        private const byte SYSADR_BATT_CAP1 = 26;
        private const byte SYSADR_BATT_CAP0 = 27;
        private const byte SYSADR_BATT_CONSUMP3 = 28;
        private const byte SYSADR_BATT_CONSUMP2 = 29;
        private const byte SYSADR_BATT_CONSUMP1 = 30;
        private const byte SYSADR_BATT_CONSUMP0 = 31;
        private const byte SYSADR_EP3 = 28;
        private const byte SYSADR_EP2 = 29;
        private const byte SYSADR_USB = 30;
        private const byte SYSADR_RS232 = 31;
        private const byte SYSADR_SST = 32;
        private const byte SYSADR_CFG3 = 32;
        private const byte SYSADR_EP1 = 33;
        private const byte SYSADR_EP0 = 34;
        private const byte SYSADR_ACT_M = 35;
        private const byte SYSADR_ACT_H = 36;
        private const byte SYSADR_ACT_L = 37;
        private const byte SYSADR_STB_M = 38;
        private const byte SYSADR_STB_H = 39;
        private const byte SYSADR_STB_L = 40;
        private const byte SYSADR_PUN_M = 41;
        private const byte SYSADR_PUN_H = 42;
        private const byte SYSADR_PUN_L = 43;
        private const byte SYSADR_MS = 44;
        private const byte SYSADR_SCA = 45;
        private const byte SYSADR_SICF1 = 46;
        private const byte SYSADR_SICF0 = 47;
        private const byte SYSADR_LCDROT = 47;
        private const byte SYSADR_FCG = 48;
        private const byte SYSADR_CLK_TEST = 48;
        private const byte SYSADR_EWD = 49;
        private const byte SYSADR_ESHDN = 50;
        private const byte SYSADR_CARD_BLOCKS = 51;
        private const byte SYSADR_PI3 = 52;
        private const byte SYSADR_PI2 = 53;
        private const byte SYSADR_PI1 = 54;
        private const byte SYSADR_PI0 = 55;
        private const byte SYSADR_PW3 = 56;
        private const byte SYSADR_PW2 = 57;
        private const byte SYSADR_PW1 = 58;
        private const byte SYSADR_PW0 = 59;
        private const byte SYSADR_PRINT = 60;
        private const byte SYSADR_BCKF = 61;
        private const byte SYSADR_BAUD0 = 62;
        private const byte SYSADR_BAUD1 = 63;
        private const byte SYSADR_AP_FREQ_1 = 48;
        private const byte SYSADR_AP_FREQ_2 = 49;
        private const byte SYSADR_AP_FREQ_3 = 50;
        private const byte SYSADR_AP_FREQ_4 = 51;
        private const byte SYSADR_AP_FREQ_C = 52;
        private const byte SYSADR_AP_HANDSHAKE = 62;
        private const byte SYSADR_AP_TELEGRAM = 61;
        private const byte SYSADR_AP_PROT = 63;
        private const byte SYSADR_TC1 = 64;
        private const byte SYSADR_TC0 = 65;
        private const byte SYSADR_TT1 = 66;
        private const byte SYSADR_TT0 = 67;
        private const byte SYSADR_TO1 = 68;
        private const byte SYSADR_TO0 = 69;
        private const byte SYSADR_BATT_OFFSET1 = 68;
        private const byte SYSADR_BATT_OFFSET0 = 69;
        private const byte SYSADR_BEEP_LEN1 = 70;
        private const byte SYSADR_BEEP_LEN0 = 71;
        private const byte SYSADR_PULS_SCAN_ACT1 = 72;
        private const byte SYSADR_PULS_SCAN_ACT0 = 73;
        private const byte SYSADR_PULS_SCAN_STB1 = 74;
        private const byte SYSADR_PULS_SCAN_STB0 = 75;
        private const byte SYSADR_VBAT_OFF1 = 74;
        private const byte SYSADR_VBAT_OFF0 = 75;
        private const byte SYSADR_VBAT_MIN1 = 76;
        private const byte SYSADR_VBAT_MIN0 = 77;
        private const byte SYSADR_BAKE_FIELD = 78;
        private const byte SYSADR_BAKE_DELAY = 79;
        private const byte SYSADR_ADCV_BAT1 = 80;
        private const byte SYSADR_ADCV_BAT0 = 81;
        private const byte SYSADR_ADCV_BATE1 = 82;
        private const byte SYSADR_ADCV_BATE0 = 83;
        private const byte SYSADR_X0_CORR2 = 84;
        private const byte SYSADR_FORGET_TAG = 85;
        private const byte SYSADR_AVG_SCAN_VALUE1 = 86;
        private const byte SYSADR_AVG_SCAN_VALUE0 = 87;
        private const byte SYSADR_FOPT = 88;
        private const byte SYSADR_FACU = 89;
        private const byte SYSADR_FZYK = 90;
        private const byte SYSADR_EMPTY_5B = 91;
        private const byte SYSADR_EMPTY_5C = 92;
        private const byte SYSADR_EMPTY_5D = 93;
        private const byte SYSADR_EMPTY_5E = 94;
        private const byte SYSADR_EMPTY_5F = 95;
        private const byte SYSADR_BOOT_V3 = 96;
        private const byte SYSADR_BOOT_V2 = 97;
        private const byte SYSADR_BOOT_V1 = 98;
        private const byte SYSADR_BOOT_V0 = 99;
        private const byte SYSADR_FUNC_MO7 = 100;
        private const byte SYSADR_FUNC_MO6 = 101;
        private const byte SYSADR_FUNC_MO5 = 102;
        private const byte SYSADR_FUNC_MO4 = 103;
        private const byte SYSADR_FUNC_MO3 = 104;
        private const byte SYSADR_FUNC_MO2 = 105;
        private const byte SYSADR_FUNC_MO1 = 106;
        private const byte SYSADR_FUNC_MO0 = 107;
        private const byte SYSADR_EMPTY_6C = 108;
        private const byte SYSADR_RSSI_OFFSET = 109;
        private const byte SYSADR_RSSI_MIN = 110;
        private const byte SYSADR_RPT_COUNT = 111;
        private const byte SYSADR_STAMP_BUFFER_SIZE = 100;
        private const byte SYSADR_STAMP_BUFFER_IN = 102;
        private const byte SYSADR_STAMP_BUFFER_OUT_UART = 104;
        private const byte SYSADR_STAMP_BUFFER_OUT_GSM = 106;
        private const byte SYSADR_GSM_BDATA = 109;
        private const byte SYSADR_GSM_ASND = 110;
        private const byte SYSADR_GSM_GSMON = 111;
        private const byte SYSADR_SC = 112;
        private const byte SYSADR_MO = 113;
        private const byte SYSADR_CNL = 114;
        private const byte SYSADR_SM_CNH = 115;
        private const byte SYSADR_CPC = 116;
        private const byte SYSADR_POT_YY = 117;
        private const byte SYSADR_POT_MM = 118;
        private const byte SYSADR_POT_DD = 119;
        private const byte SYSADR_POT_DOW = 120;
        private const byte SYSADR_POT_TIMH = 121;
        private const byte SYSADR_POT_TIML = 122;
        private const byte SYSADR_TOT_DOW = 123;
        private const byte SYSADR_TOT_TIMH = 124;
        private const byte SYSADR_TOT_TIML = 125;
        private const byte SYSADR_OFF_VALH = 126;
        private const byte SYSADR_OFF_VALL = 127;
        private const byte SYSADR_GSM_SIM_ID_0 = 160;
        private const byte SYSADR_GSM_SIM_ID_1 = 161;
        private const byte SYSADR_GSM_SIM_ID_2 = 162;
        private const byte SYSADR_GSM_SIM_ID_3 = 163;
        private const byte SYSADR_GSM_SIM_PIN = 176;
        private const byte SYSADR_GSM_PROVIDER = 180;

        #endregion

        private readonly List<string> _bs11LoopAntennaSn;

        private bool _connectionKeepAlive;
        private CardConfigSettings _cardConfigAfterRead;


        //Communication Variables (USB communication)
        private List<byte>[] _usbInBuffer;
        /// <summary>
        /// Each of these USB receive arrays keeps one slot per device, selected by the byte
        /// deviceIndex that _initValues and _resetCounters take, so several devices can be parsed
        /// side by side without sharing flags or buffers.
        /// </summary>
        private List<byte>[] _usbInBytes;
        private byte[] _usbCommandByte;
        private byte[] _usbInstructionByte;
        private bool[] _usbIsDlEread;
        private bool[] _usbIsStXread;
        private bool[] _usbIsEtXread;
        private bool[] _usbIsData;
        private bool[] _usbIsNewCommand;
        private int[] _usbNakReadCount;
        private ushort[] _usbCodeNumber;
        private int[] _usbRealInByteCount;
        private byte[] _usbInstructionLen;

        private List<byte>[] _systemData;

        //Duplicate Block SI5
        private List<byte[]> _duplicateBuffer;

        public TranslatorClass SerialDataTranslator;
        private bool _sysMemHasReadBlock1;

        private DeviceInfo _deviceConnection;

        private Timer _timeOutTimer;
        private Timer _receiveFlushTimer;
        private Timer _onCancelBaudrateResetTimer;
        private bool _globalCancel;
        private bool _useTimeOut;
        private int _currentTimeoutMs;
        private int _actionRetryCount;
        private bool _turnOffAfterWrite;
        private bool _isDefaultConfig;
        private bool _doNotSetDeviceTime;
        private bool _restoreFactoryDefaults;
        private int _actionsIndex;
        private GaldavioDevice _desiredConfiguration;

        private List<byte> _backupMemory;
        private List<byte> _backupMasterSyncBuffer;
        private int _backupCurrentAddress;
        private int _backupCurrRecordAddress;
        private int _backupBlocksCount;
        private int _backupRecordsCount;
        private int _backupRecordSize;
        private byte _backupBlockSize;
        private int _backupStartAddress;
        private int _backupEndAddress;
        private int _backupMemorySize;
        private ChipType _backupCurrChipType;
        private bool _backupContainsCompleteCards;
        private bool _backupContainsVoltageInfo;
        private List<CardPunchData> _backupPunchRecords;
        private List<GaldavioCard> _backupCards;
        private GaldavioCard _backupCurrCard;

        private List<string> _cardReadList;
        private string _cardLastMeasuredSiac;
        private byte _currentCardMaxBlock;
        private byte _currentCardReadBlocks;
        private GaldavioCard _currentCard;
        private SiacModeTss[] _currentCardTss;
        private DateTime _currentCardReadStart;
        private string _currentCardOwnerData;
        private List<byte> _currentCardOwnerBytes;
        private int _cardConfigInstructionCount;
        private int _cardConfigInstructionIndex;
        private byte[] _desiredConfigurationData;
        private byte _configurationBlockStartAddress;
        private bool _hasReadMassStartTime;
        private bool _hasMeasuredBattery;
        private GaldavioDevice _device;

        /// <summary>
        /// Because these two events are private, only code inside this class can subscribe to them;
        /// they are raised through OnSerialDataReceived and OnBackupMemoryBlockReceived.
        /// </summary>
        private event SerialDataEventHandler SerialDataReceived;
        private event SerialDataEventHandler BackupMemoryBlockReceived;

        public event DeviceTimeEventHandler DeviceTimeReceived;
        public event DeviceTimeEventHandler DeviceTimeSet;

        public event FileLoggerEventHandler LogOutput;

        #region Some events to debug the program

        /// <summary>
        /// Private like the events above, so InstructionComplete is only raised and handled inside
        /// the class, while InstructionCompleteAsync is the public counterpart raised through
        /// BeginInvoke.
        /// </summary>
        private event InstructionEventHandler InstructionComplete;
        public event InstructionEventHandler InstructionCompleteAsync;

        #endregion

        public event DeviceStateChangedEventHandler DeviceStateChanged;
        public event SerialDataEventHandler SerialDataSent;
        public event InstructionEventHandler CommunicationRetried;
        public event InstructionEventHandler CommunicationFailed;

        #endregion

        #region GaldaVio SystemBackup Data

        private int _triggerPunchDuplicateBuffer;

        #endregion

        #region GaldaVio Station Configuration and Diagnosis

        public event StationConfigurationEventHandler StationConfigRead;
        public event StationConfigurationEventHandler StationConfigWritten;
        public event StationConfigurationEventHandler StationConfigFailed;

        public event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;

        public event System.ComponentModel.ProgressChangedEventHandler ProgressCompleted;

        #endregion

        #region GaldaVio Backup Memory
        public event System.ComponentModel.ProgressChangedEventHandler BackupReadProgressChanged;
        public event DataReadCompletedEventHandler BackupMemoryReadCompleted;

        #endregion

        #region GaldaVio SiCard Readout

        public event System.ComponentModel.ProgressChangedEventHandler SiCardReadProgressChanged;

        public event System.ComponentModel.ProgressChangedEventHandler SiCardWriteProgressChanged;
        public event DataReadCompletedEventHandler SiCardReadCompleted;
        public event DataReadCompletedEventHandler BackupMemoryPartReceived;
        public event DataReadCompletedEventHandler TriggerPunchReceived;

        public event SiCardEventHandler SiCardIn;

        public event SiCardEventHandler SiCardOut;

        public event SiCardEventHandler SiCardWriteCompleted;
        /// <summary>
        /// Raised synchronously, so a slow SiCardIn handler holds up the caller until it returns.
        /// </summary>
        private void OnSiCardIn(GaldavioCard card)
        {
            SiCardIn?.Invoke(this, new SiCardEventArgs(card));
        }
        private void OnSiCardOut(GaldavioCard card)
        {
            SiCardOut?.Invoke(this, new SiCardEventArgs(card));
        }
        private void OnSiCardWriteCompleted(GaldavioCard card)
        {
            SiCardWriteCompleted?.Invoke(this, new SiCardEventArgs(card));
        }

        #endregion

        #endregion

        #region event handling and manual triggering

        #region Date Time Events

        private void OnDeviceTimeSet(DeviceTime value)
        {
            DeviceTimeSet?.Invoke(this, new DeviceTimeEventArgs(value));
        }

        private void OnDeviceTimeReceived(DeviceTime value)
        {
            DeviceTimeReceived?.Invoke(this, new DeviceTimeEventArgs(value));
        }

        #endregion

        #region General Progress Events

        /// <summary>
        /// Only values above 100 are clamped; zero or negative percentages are passed on unchanged.
        /// </summary>
        private void OnProgressChanged(int percentage)
        {
            if (percentage > 100)
            {
                percentage = 100;
            }

            ProgressChanged?.Invoke(this, new System.ComponentModel.ProgressChangedEventArgs(percentage, null));
        }

        /// <summary>
        /// Always reports exactly 100 with no user state, whatever progress was last reported.
        /// </summary>
        private void OnProgressCompleted()
        {
            ProgressCompleted?.Invoke(this, new System.ComponentModel.ProgressChangedEventArgs(100, null));
        }

        #endregion

        #region Backup Memory Events

        /// <summary>
        /// Handlers are queued with BeginInvoke and no completion callback, so this returns at once
        /// and the handlers run later; the overload for cards passes an empty string and no
        /// timestamp.
        /// </summary>
        private void OnBackupMemoryReadCompletedAsync(GaldavioCard[] data)
        {

            BackupMemoryReadCompleted?.BeginInvoke(this, new GaldavioDataEventArgs(data, ""), null, null);
        }

        /// <summary>
        /// The punch-record overload stamps the event arguments with DateTime.Now at the moment of
        /// raising, not with a time taken from the records.
        /// </summary>
        private void OnBackupMemoryReadCompletedAsync(CardPunchData[] data)
        {
            BackupMemoryReadCompleted?.BeginInvoke(this, new GaldavioDataEventArgs(data, DateTime.Now, ""), null, null);
        }
        /// <summary>
        /// Both percentage and currentBlock are clamped, so a block count that overshoots, e.g.
        /// currentBlock 12 with maxBlock 10, is reported as 10 of 10; record counts pass through
        /// unchanged.
        /// </summary>
        private void OnBackupReadProgressChanged(int currentBlock, int maxBlock, int currentRecord, int maxRecord, int percentage)
        {
            if (percentage > 100)
            {
                percentage = 100;
            }

            if (currentBlock > maxBlock)
            {
                currentBlock = maxBlock;
            }

            BackupReadProgressChanged?.Invoke(this, new System.ComponentModel.ProgressChangedEventArgs(percentage, new MemoryProgressEventArgs(currentRecord, maxRecord, currentBlock, maxBlock)));
        }

        /// <summary>
        /// Same asynchronous pattern as the read-completed helpers, used for partial results while
        /// a backup read is still running.
        /// </summary>
        private void OnBackupMemoryPartReceived(GaldavioCard[] data)
        {
            BackupMemoryPartReceived?.BeginInvoke(this, new GaldavioDataEventArgs(data, ""), null, null);
        }

        private void OnBackupMemoryPartReceived(CardPunchData[] data)
        {
            BackupMemoryPartReceived?.BeginInvoke(this, new GaldavioDataEventArgs(data, DateTime.Now, ""), null, null);
        }

        /// <summary>
        /// Raised synchronously with device index 0, whatever device the block came from.
        /// </summary>
        private void OnBackupMemoryBlockReceived(byte[] memoryBlock)
        {
            BackupMemoryBlockReceived?.Invoke(this, 0, new DataEventArgs(memoryBlock));
        }


        /// <summary>
        /// The duplicate check runs on the calling thread before the task starts, so the duplicate
        /// window is updated in arrival order and a repeated record is dropped without ever
        /// reaching TriggerPunchReceived; the surviving record is then delivered on a thread-pool
        /// task.
        /// </summary>
        private void OnTriggerPunchReceivedAsync(CardPunchData data)
        {
            if (_isRecordDuplicate(data.RawValue))
            {
                return;
            }
            System.Threading.Tasks.Task.Run(() =>
            {
                TriggerPunchReceived?.Invoke(this, new GaldavioDataEventArgs(new[] { data }, DateTime.Now, ""));
                return;
            });

        }
        #endregion

        #region GaldaVio Card Readout Events

        /// <summary>
        /// The event time comes from card.ReadoutDateTime, so card must not be null here.
        /// </summary>
        private void OnSiCardReadCompleted(GaldavioCard card)
        {
            SiCardReadCompleted?.Invoke(this, new GaldavioDataEventArgs(card, card.ReadoutDateTime));
        }
        /// <summary>
        /// Record counters are sent as zero because card reads only track blocks; only the
        /// percentage is clamped, unlike the backup variant that also clamps currentBlock.
        /// </summary>
        private void OnSiCardReadProgressChanged(int currentBlock, int maxBlock, int percentage)
        {
            if (percentage > 100)
            {
                percentage = 100;
            }
            SiCardReadProgressChanged?.Invoke(this,
                new System.ComponentModel.ProgressChangedEventArgs(percentage, new MemoryProgressEventArgs(0, 0, currentBlock, maxBlock)));
        }
        /// <summary>
        /// Carries no user state, only the clamped percentage.
        /// </summary>
        private void OnSiCardWriteProgressChanged(int percentage)
        {
            if (percentage > 100)
            {
                percentage = 100;
            }
            SiCardWriteProgressChanged?.Invoke(this, new System.ComponentModel.ProgressChangedEventArgs(percentage, null));
        }
        #endregion

        #region Log Output Events
        /// <summary>
        /// The event is raised with a null sender through BeginInvoke, so logging never blocks the
        /// communication path.
        /// </summary>
        private void OnLogEventAsync(string text, LogLevel level)
        {
            new FileLoggerEventArgs(text, level);
            LogOutput?.BeginInvoke(null, new FileLoggerEventArgs(text, level), null, null);
        }
        /// <summary>
        /// The exception overload hands the exception to the event arguments instead of a log
        /// level.
        /// </summary>
        private void OnLogEventAsync(string text, Exception ex)
        {
            LogOutput?.BeginInvoke(null, new FileLoggerEventArgs(text, ex), null, null);
        }
        #endregion

        #region Station Configuration Events

        /// <summary>
        /// Reports a successful read, passing on whether the device held its default configuration.
        /// </summary>
        private void OnStationConfigRead(GaldavioDevice device, bool isDefaultConfiguration)
        {
            StationConfigRead?.Invoke(this, new StationConfigurationEventArgs(device, StationConfigurationResult.SuccessfullyRead, isDefaultConfiguration));
        }

        /// <summary>
        /// A failure event always reports isDefaultConfiguration as false, whatever the device
        /// held.
        /// </summary>
        private void OnStationConfigFailed(GaldavioDevice device, StationConfigurationResult result)
        {
            StationConfigFailed?.Invoke(this, new StationConfigurationEventArgs(device, result, false));
        }

        private void OnStationConfigWritten(GaldavioDevice device, bool isDefaultConfiguration)
        {
            StationConfigWritten?.Invoke(this, new StationConfigurationEventArgs(device, StationConfigurationResult.SuccessfullyWritten, isDefaultConfiguration));
        }

        #endregion

        #region Device State Events

        /// <summary>
        /// The arguments capture _deviceConnection as it is when this runs, and handlers run
        /// asynchronously afterwards.
        /// </summary>
        private void OnDeviceStateChangedAsync(DeviceState oldState, DeviceState newState)
        {
            DeviceStateChanged?.BeginInvoke(this,
                new DeviceStateChangedEventArgs(_deviceConnection, oldState, newState), null, null);
        }

        #endregion

        /// <summary>
        /// Unlike most helpers here, the sender and device index are passed through from the caller
        /// rather than fixed to this instance.
        /// </summary>
        private void OnSerialDataReceived(object sender, byte deviceIndex, byte[] data)
        {
            SerialDataReceived?.Invoke(sender, deviceIndex,
                new DataEventArgs(data));
        }
        private void OnSerialDataSent(object sender, byte deviceIndex, byte[] data)
        {
            SerialDataSent?.Invoke(sender, deviceIndex,
                new DataEventArgs(data));
        }

        /// <summary>
        /// Sender is null; the object that issued the instruction travels inside
        /// InstructionEventArgs as the source.
        /// </summary>
        private void OnCommunicationFailed(object source, Instruction instruction)
        {
            CommunicationFailed?.Invoke(null, new InstructionEventArgs(instruction, source));
        }
        private void OnCommunicationRetried(object source, Instruction instruction)
        {
            CommunicationRetried?.Invoke(null, new InstructionEventArgs(instruction, source));
        }

        private void OnInstructionComplete(object source, Instruction instruction)
        {
            InstructionComplete?.Invoke(null, new InstructionEventArgs(instruction, source));
        }

        /// <summary>
        /// Forwards ready-made arguments without building new ones, using the given source as the
        /// sender.
        /// </summary>
        private void OnInstructionCompleteAsync(object source, InstructionEventArgs e)
        {
            InstructionCompleteAsync?.BeginInvoke(source, e, null, null);
        }

        #endregion

        #region Funktionen für Verbindung

        #region Device Config, State, etc.

        #region _initReadSiCard

        /// <summary>
        /// Entry point once a card is detected, deciding whether to beep, stop or request the card
        /// data. _currentCard must already be set, because its CardType is read before anything
        /// else. With isTemporaryMode the stored CardsReadMode stays as it was and the already-read
        /// check is skipped, so a one-off read can run without changing the configured mode.
        /// </summary>
        private void _initReadSiCard(CardsReadMode readMode, int waitMs = 0, bool isTemporaryMode = false)
        {
            // Only waits between 1 and 59999 ms; zero, negative values and values of a minute or
            // more skip the pause entirely.
            if (waitMs > 0 && waitMs < 60000)
            {
                Thread.Sleep(waitMs);
            }

            if (!isTemporaryMode)
            {
                CardsReadMode = readMode;
            }

            // Owner data from a previous card is cleared so it cannot be attached to the card
            // being read now.
            _currentCardOwnerBytes = null;
            _currentCardOwnerData = null;

            switch (readMode)
            {
                // Block-read mode with a block count of 0 would request nothing, so the count is
                // raised to 1.
                case CardsReadMode.CardReadBlocksMode when CardReadBlocks == 0:
                    CardReadBlocks = 1;
                    break;
            }

            // Only the listed card types are read; any other type gets a beep and the method
            // returns before the read list, progress or keep-alive are touched.
            switch (_currentCard.CardType)
            {
                case CardType.Card5:
                case CardType.Card6:
                case CardType.Card8:
                case CardType.Card9:
                case CardType.Card10:
                case CardType.Card11:
                case CardType.PCard:
                case CardType.TCard:
                case CardType.ActiveCard:
                case CardType.ComCardUp:
                case CardType.ComCardPro:
                case CardType.ComCardAir:
                    break;
                default:
                    // The beep is queued on _actions and sent at once, so this path completes the
                    // exchange with the station on its own.
                    _actions.Enqueue(new ActionItem(Command.BeepIfCardReady, new Instruction(Communication.C_BEEP_CARD)) { Description = "BeepIfCardReady" });
                    _sendCurrentInstruction();
                    return;
            }


            // The read list is created on first use and keeps SIIDs for later duplicate checks.
            if (_cardReadList == null)
            {
                _cardReadList = new List<string>();
            }

            switch (readMode)
            {
                case CardsReadMode.CardReadBlocksMode:
                case CardsReadMode.ReadCards:
                case CardsReadMode.ConfigCardsAutoRead:
                    // In the three reading modes, a card whose CurrentSiid is already in the list
                    // is answered with a beep instead of a second read, unless
                    // AllowCardReadDuplicates is set or the read is temporary.
                    if (!AllowCardReadDuplicates && _cardReadList.Any(x => x == CurrentSiid) && !isTemporaryMode)
                    {
                        _actions.Enqueue(new ActionItem(Command.BeepIfCardReady, new Instruction(Communication.C_BEEP_CARD)) { Description = "BeepIfCardReady" });
                        _sendCurrentInstruction();
                        return;
                    }
                    break;

            }

            // Progress is reported with 0 percent before any data request, so listeners see the
            // read start.
            OnSiCardReadProgressChanged(232, 7, 0);
            // Keep-alive is set before the early return below, so even detect-only modes keep the
            // connection marked active.
            _connectionKeepAlive = true;

            switch (readMode)
            {
                // Detect-only and no-readout modes stop here, after the type and duplicate checks,
                // without sending a data request.
                case CardsReadMode.DetectOnly:
                case CardsReadMode.NoReadoutMode:
                    return;
            }

            // Every other mode goes on to request the card data.
            _cmdGetSiCardData();
        }

        #endregion

        #region _initValues

        /// <summary>
        /// Resets the receive parser for one device so the next frame starts from scratch: byte
        /// counts, the collected input bytes, the start, end and escape flags, the data flag, the
        /// code number and the command byte. The NAK count and instruction length are not touched
        /// here; _resetCounters clears those separately, so a retry can restart parsing while
        /// keeping its counters.
        /// </summary>
        private void _initValues(byte deviceIndex)
        {
            _usbRealInByteCount[deviceIndex] = 0;
            _usbInBytes[deviceIndex].Clear();
            _usbIsEtXread[deviceIndex] = false;
            _usbIsStXread[deviceIndex] = false;
            _usbIsDlEread[deviceIndex] = false;
            _usbIsData[deviceIndex] = false;
            _usbCodeNumber[deviceIndex] = 0;
            _usbCommandByte[deviceIndex] = 0;
        }
        #endregion

        #region _resetCounters
        /// <summary>
        /// Clears only the NAK read count and the expected instruction length for the given device,
        /// leaving buffers and framing flags as _initValues left them.
        /// </summary>
        private void _resetCounters(byte deviceIndex)
        {
            _usbNakReadCount[deviceIndex] = 0;
            _usbInstructionLen[deviceIndex] = 0;
        }
        #endregion

        #region _deviceOpen
        /// <summary>
        /// Opens the transport matching DeviceConnection.DeviceType: Android USB serial through the
        /// translator, USB HID through _usbHidDevice if one exists, and a serial port for every
        /// other type.
        /// </summary>
        private void _deviceOpen()
        {
            if (DeviceConnection.DeviceType == DeviceType.AndroidUSBSerial)
            {
                SerialDataTranslator.Open();
            }
            else if (DeviceConnection.DeviceType == DeviceType.UsbHid)
            {
                // With a null _usbHidDevice nothing is opened, yet the method still goes on and
                // sets the device online.
                _usbHidDevice?.Open();
            }
            else
            {
                _openSerialPort();
            }
            // The receive-flush timer callback is run once directly, with a null state, right
            // after opening.
            _receiveFlushTimerTick(null);

            // Cancel flag, keep-alive and action index are reset so a new session does not inherit
            // a cancel or a position in the action queue from the previous one.
            _globalCancel = false;
            _connectionKeepAlive = false;
            _actionsIndex = 0;

            // The state is set to online only after the transport is opened, so DeviceState is not
            // changed if an open call throws.
            DeviceState = DeviceState.D0Online;

            OnLogEventAsync($"Device {_deviceConnection} @ Baudrate {CurrentBaudRate} opened.", LogLevel.Info);
        }
        #endregion

        #endregion


        #endregion

        #region _isRecordDuplicate

        /// <summary>
        /// Keeps a sliding window of the last TriggerPunchDuplicateBuffer distinct records and
        /// reports whether data is already in it. A repeat does not refresh its place in the
        /// window. Example with a window of 2 and records A, B, C, A: A and B are kept, C pushes A
        /// out leaving B and C, so the second A counts as new again.
        /// </summary>
        private bool _isRecordDuplicate(byte[] data)
        {
            // A window size below 1 turns filtering off: nothing is stored and every record counts
            // as new.
            if (TriggerPunchDuplicateBuffer < 1)
            {
                return false;
            }

            // A null record is never treated as a duplicate and is not stored.
            if (data == null)
            {
                return false;
            }

            // The window list is created on first use.
            if (_duplicateBuffer == null)
            {
                _duplicateBuffer = new List<byte[]>();
            }

            // The first record only fills the window; with an empty list the search below could
            // not match anything anyway.
            if (_duplicateBuffer.Count == 0)
            {
                _duplicateBuffer.Add(data);
                return false;
            }

            // Records are matched by Common.Helper.ArraysEqual rather than by reference, so a new
            // array holding the same bytes as a stored one is found.
            if (_duplicateBuffer.Any(item => Common.Helper.ArraysEqual(item, data)))
            {
                return true;
            }

            // A new record is appended before trimming, so the list briefly holds one entry too
            // many.
            _duplicateBuffer.Add(data);

            // Only the oldest entry is removed, which keeps the count at the window size as long
            // as the size stays the same between calls.
            if (_duplicateBuffer.Count > TriggerPunchDuplicateBuffer)
            {
                _duplicateBuffer.RemoveAt(0);
            }

            return false;
        }

        #endregion

        #region _getTimeSIFromTimeOfDayAndDayOfWeek

        /// <summary>
        /// Packs a day of week and a time of day into one value counted in 1/256 second steps: day
        /// times 86400 seconds, plus the seconds of the day, all times 256, plus the rounded
        /// fraction. Example: a day value of 1 at 01:00:00.500 gives 22118400 + 3600 * 256 (921600)
        /// + 128 = 23040128.
        /// </summary>
        private static uint _getTimeSiFromTimeOfDayAndDayOfWeek(DateTime timeOfDay, DayOfWeek dayOfWeek)
        {
            // Whole seconds only; the milliseconds are added separately below as a fraction of
            // 256.
            int secondsOfDay = (int)Math.Floor(timeOfDay.TimeOfDay.TotalSeconds);
            int millisecondsOfDay = timeOfDay.TimeOfDay.Milliseconds;

            byte si5WeekDay;

            // DayOfWeek.NotSetOrInvalid becomes day 0, so the value then holds the time of day
            // alone.
            if (dayOfWeek != DayOfWeek.NotSetOrInvalid)
            {
                si5WeekDay = (byte)dayOfWeek;
            }
            else
            {
                si5WeekDay = 0;
            }

            //set data bytes 4 - 0
            //value = Week day value 0 or 1 - 7
            //value = Seconds after day start (T seconds) (18 bit)
            //value = 22118400 * si5WeekDay is calculated to reach Byte 4. (1/256 steps)
            //value = secondsOfDay * 256 shifts the value by 256 (Byte 3-1) (second Level steps)
            //value = millisecondsOfDay/1000 * 256 Fraction as Byte 0 (1/256 steps)
            var si5TimeValue =
                (uint)(si5WeekDay * 86400 * 0x100 +
                       secondsOfDay * 0x100 +
                       Math.Round(millisecondsOfDay * 256d / 1000, 0));

            // The fraction is rounded, so 998 ms becomes 255 while 999 ms rounds to 256 and
            // carries into the next whole second.
            return si5TimeValue;
        }

        #endregion

        #region Backup Memory

        #region _backupSiEndOfBlockIdentifier
        /// <summary>
        /// Classifies a raw backup block by its identifier bytes. The checks run in a fixed order,
        /// Card6 and CardX at offset 4, Siac1 at offset 44, Siac2 at offset 124 and then a fixed
        /// four-byte pattern at offsets 112 to 115, and the first match wins, so a block matching
        /// more than one pattern gets the earlier type.
        /// </summary>
        private static BlockIdentifier _getBlockIdentifierFromBlock(IList<byte> data)
        {
            // Null or blocks shorter than 62 bytes are not classified and yield NotSet.
            if (data == null || data.Count < 62)
            {
                return BlockIdentifier.NotSet;
            }

            // Card6 is tested before CardX at the same offset 4, so if both patterns match the
            // block counts as Card6.
            if (_backupValidateBlockId(data, BlockIdentifier.Card6, 4))
            {
                return BlockIdentifier.Card6;
            }
            if (_backupValidateBlockId(data, BlockIdentifier.CardX, 4))
            {
                return BlockIdentifier.CardX;
            }
            if (_backupValidateBlockId(data, BlockIdentifier.Siac1, 44))
            {
                return BlockIdentifier.Siac1;
            }
            if (_backupValidateBlockId(data, BlockIdentifier.Siac2, 124))
            {
                return BlockIdentifier.Siac2;
            }
            // This last test compares four bytes directly instead of going through
            // _backupValidateBlockId.
            if (data[112] == 229 && data[113] == 115 && data[114] == 236 && data[115] == 97)
            {
                return BlockIdentifier.Siac3;
            }

            // NotSet means no known identifier was found, the same result as for a block that is
            // too short.
            return BlockIdentifier.NotSet;
        }

        #endregion

        #endregion
    }
}
