/*
 * Declares the private state and the Windows Forms controls of a Form subclass. The class is
 * partial, so any part of FormMain can read and write these fields. The first region holds plain
 * state: bool flags, int counters, dictionaries keyed by int, lists of cards and punches, a
 * thread-pool timer and cached drawing values. The second region declares the controls, timers,
 * list columns and print objects. No field here has an initializer, so every reference starts
 * null, every bool false and every number or struct zero until it is assigned.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using BrightIdeasSoftware;
using GaldaVio.Communication;
using UsbDevice = GaldaVio.Communication.UsbDevice;
using Timer = System.Windows.Forms.Timer;

namespace GaldaVio.ConfigPlus
{
    public partial class FormMain : Form
    {
        #region Class Variables

        /// <summary>
        /// Lets a bare Resources.x in FormMain reach Properties.Resources, which the namespace
        /// GaldaVio.ConfigPlus.Resources would otherwise hide.
        /// </summary>
        private class Resources : Properties.Resources { }

        /// <summary>
        /// A bool with no initializer, so it reads false from construction until something sets it.
        /// It is a field of its own, apart from the disposal state that Control keeps internally.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// readonly fixes only which array this field points to once construction ends. The
        /// elements stay writable, so a write through this field changes the bytes for every later
        /// reader of the same array.
        /// </summary>
        private readonly byte[] _cardReadDefaultView;
        private bool _deviceCommandsEnabled;
        private bool _manualApplyCardConfig;
        /// <summary>
        /// Holds the default value of ReadCardViewMode until it is assigned, as no initializer is
        /// given.
        /// </summary>
        private ReadCardViewMode _readCardViewMode;
        private int _rtfPrintCharFrom;
        /// <summary>
        /// This is the fully qualified USBClassLibrary.UsbClass, a different type from the
        /// UsbDevice alias, which points into GaldaVio.Communication. Because the field is
        /// readonly, the reference can be set only in an initializer or a constructor. After that
        /// it stays the same object for the form's lifetime.
        /// </summary>
        private readonly USBClassLibrary.UsbClass _usbPort;

        // Device Lists
        private List<USBClassLibrary.UsbClass.DeviceProperties> _usbDeviceProperties;
        /// <summary>
        /// UsbDevice here is the using alias for GaldaVio.Communication.UsbDevice, so DeviceInfo is
        /// that type's nested type, not anything from USBClassLibrary. Keyed by int: the Dictionary
        /// indexer silently overwrites an existing key, while Add throws ArgumentException on a
        /// duplicate.
        /// </summary>
        private Dictionary<int, UsbDevice.DeviceInfo> _deviceInfoList;

        // Firmware and Language Lists
        private Dictionary<int, string> _firmwareIndexToVersion;
        /// <summary>
        /// Also keyed by int, like the dictionary above it. Nothing in these declarations ties the
        /// two key sets together, so a key present in one need not appear in the other.
        /// </summary>
        private Dictionary<int, string> _firmwareIndexFilePath;

        // Cards, Punches and Memory
        private List<GaldavioCard> _readCards;

        /// <summary>
        /// Like every collection field in this region, it starts null. Reading Count or iterating
        /// before an assignment throws NullReferenceException.
        /// </summary>
        private List<CardPunchData> _triggerPunches;
        /// <summary>
        /// Holds CardPunchData, while the next field holds GaldavioCard. Punch records and card
        /// records therefore sit in separate lists, and the count of one says nothing about the
        /// other.
        /// </summary>
        private List<CardPunchData> _backupMemoryPunches;
        private List<GaldavioCard> _backupMemoryCards;

        // Other stuff
        private UsbDevice.DeviceInfo _currentDevice;
        private TargetDevice _currentTargetDevice;
        private bool _currentDeviceStorageRead;
        /// <summary>
        /// Maps an int key to an OperatingConfiguration. Reading an absent key through the indexer
        /// throws KeyNotFoundException, while TryGetValue returns false and leaves the out value at
        /// its default.
        /// </summary>
        private Dictionary<int, OperatingConfiguration> _availableOpModes;
        /// <summary>
        /// An Action delegate with no initializer, so it is null until set. Calling Invoke on it
        /// while null throws NullReferenceException; the ?. operator skips the call instead.
        /// </summary>
        private Action _followUpAction;
        /// <summary>
        /// Spelled out as System.Threading.Timer because the bare name Timer is aliased to
        /// System.Windows.Forms.Timer in this file. Its callback runs on a thread-pool thread, not
        /// the UI thread, so controls touched from it have to be reached through Invoke or
        /// BeginInvoke. With a period set, it keeps firing until Change or Dispose stops it.
        /// </summary>
        private System.Threading.Timer _bigClockTimer;
        private bool _bigClockMustRecalc;
        /// <summary>
        /// Font wraps an unmanaged GDI+ font and implements IDisposable. A Font stored here keeps
        /// its handle alive until it is disposed or the object is collected.
        /// </summary>
        private Font _bigClockDrawFont;
        /// <summary>
        /// SizeF and PointF are structs. This field and the next start at zero width, height, X and
        /// Y rather than null, and assigning either one copies the value.
        /// </summary>
        private SizeF _bigClockDrawSize;
        private PointF _bigClockDrawPosition;
        private bool _writeDeviceConfig;
        private bool _newBatterySet;
        /// <summary>
        /// An int with no initializer, so it starts at 0.
        /// </summary>
        private int _currentPageNumber;
        private bool _runSetupAfterDownload;
        private int _debugKeyStroke;
        private bool _manualUpdateCheck;
        private bool _manualFwUpdateCheck;
        /// <summary>
        /// Holds the default value of CardConfigSettings until assigned, like the rest of this
        /// region.
        /// </summary>
        private CardConfigSettings _currentCardSettings;

        #endregion Class Variables

        #region Controls

        /// <summary>
        /// The IContainer that the Windows Forms designer uses. Components sited in it are disposed
        /// together with it. It has no initializer, so it stays null until it is created.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Panel pnlLeft;
        private Panel pnlMain;
        /// <summary>
        /// A ToolTip is a component, not a control, so it never appears in a Controls collection.
        /// Text is attached to each control separately through SetToolTip.
        /// </summary>
        private ToolTip toolTipDefault;
        private ToolStrip toolStripDevices;
        private ToolStripLabel lblDevices;
        private MenuStrip menuStripMain;
        private ToolStripMenuItem mnuFile;
        private ToolStripMenuItem mnuView;
        private ToolStripMenuItem mnuHelp;
        private ToolStripMenuItem mnuExit;
        private Panel pnlConfig;
        private StatusStrip statusStripMain;
        private Panel pnlSpacer;
        private ListBoxWithToolTip.ToolTipListBox lstDevices;
        private ToolStripMenuItem mnuCheckUpdates;
        private ToolStripMenuItem mnuAbout;
        private ToolStripMenuItem mnuShowHelp;
        private ToolStripSeparator toolStripSeparator2;
        private PictureBox picFirmwareUpdate;
        private TextBox txtProductionDate;
        private TextBox txtSoftwareVersion;
        private TextBox txtSerialNo;
        private Label lblSerialNo;
        private TextBox txtMemory;
        private TextBox txtHardware;
        private Label lblFirmware;
        private Label lblProductionDate;
        private Label lblConfigBsBattery;
        private Label lblConfigBsOperatingTime;
        private Label lblConfigBsOpMode;
        private ComboBox cmbConfigOpMode;
        /// <summary>
        /// MaskedTextBox checks each typed character against its Mask. Depending on TextMaskFormat,
        /// the Text read back may include prompt and literal characters along with what was typed.
        /// </summary>
        private MaskedTextBox txtConfigOperatingTime;
        private Label lblConfigBsCodeNumber;
        /// <summary>
        /// NumericUpDown keeps Value as a decimal between Minimum and Maximum. Typed input is
        /// clamped, but setting Value in code outside that range throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private NumericUpDown udConfigCodeNumber;
        private LinkLabel lnkLblConfigSyncRtc;
        private Label lblConfigBsRtc;
        private ComboBox cmbConfigBcRadioMode;
        private CheckBox chkConfigLegacyProtocol;
        private CheckBox chkConfigStopFullBck;
        private CheckBox chkConfigSprint;
        private CheckBox chkConfigCard6Ext;
        private CheckBox chkConfigAutosend;
        private Label lblConfigBcTimingMode;
        private ComboBox cmbConfigBeaconMode;
        private Label lblConfigBcRadioMode;
        /// <summary>
        /// Timer here is the alias for System.Windows.Forms.Timer, so Tick is raised on the UI
        /// thread through the message loop and a handler may touch controls directly. A long
        /// handler therefore delays painting and input for the whole form.
        /// </summary>
        private Timer tmrOverlayHint;
        private Timer tmrRtc;
        private Panel pnlConfigBsx7;
        private Panel pnlConfigGsmDn;
        private Label lblConfigGsmDnSimPin;
        private Label lblConfigGsmDnProviderApn;
        private Label lblConfigGsmDnProviderUser;
        private TextBox txtConfigGsmDnProviderUser;
        private TextBox txtConfigGsmDnProviderPassword;
        private TextBox txtConfigGsmDnProviderApn;
        private Label lblConfigGsmDnProviderPassword;
        private TextBox txtConfigGsmDnSimPin;
        private Panel pnlConfigSrrDongle;
        private ComboBox cmbConfigSrrChannel;
        private ComboBox cmbConfigSrrProtocol;
        private Label lblConfigSrrProtocol;
        private Label lblConfigSrrChannel;
        private ToolStripLabel lblBaudrate;
        private ToolStripButton btnDevicesRefresh;
        private ToolStripStatusLabel lblProtocolFile;
        private Panel pnlDeviceInformation;
        private TextBox txtDevicePort;
        private Label lblConnection;
        private ToolStrip toolBarMain;
        private Panel pnlConfigContent;
        private Panel pnlConfigBcFlags;
        /// <summary>
        /// A second ToolTip instance, so its delays and display settings can differ from
        /// toolTipDefault. Each ToolTip keeps its own text for each control, and one control may
        /// carry text in both.
        /// </summary>
        private ToolTip toolTipDisabled;
        /// <summary>
        /// The global:: prefix resolves DisabledLabel from the global namespace. A type of the same
        /// name inside a GaldaVio namespace will not be picked up here.
        /// </summary>
        private global::DisabledLabel picConfigCodeNumber;
        private global::DisabledLabel picConfigOpMode;
        private global::DisabledLabel picConfigStopFullBck;
        private global::DisabledLabel picConfigSprint;
        private global::DisabledLabel picConfigCard6Ext;
        private global::DisabledLabel picConfigAutosend;
        private global::DisabledLabel picConfigLegacyProtocol;
        private global::DisabledLabel picConfigBcTimingMode;
        private global::DisabledLabel picConfigBcRadioMode;
        private Label lblConfigRtcValue;
        private LinkLabel lnkLblConfigOpTimeDefault;
        /// <summary>
        /// The same Windows Forms timer type as tmrOverlayHint. It ticks only while Enabled is true
        /// and the message loop is running, and a Tick is never raised while an earlier handler is
        /// still executing on the UI thread.
        /// </summary>
        private Timer tmrCloseProgressOverlay;
        private Label lblConfigRtcDiffValue;
        private Timer tmrRefreshList;
        private PictureBox picProduct;
        private ToolStripMenuItem mnuCommands;
        private ToolStripMenuItem mnuDeviceSetBaudrate;
        private ToolStripMenuItem mnuClearBackupMemory;
        private PictureBox picConfigAirPlus;
        private Label label3;
        private Label label4;
        private Panel pnlConfigBsBatteryUsage;
        private global::DisabledLabel picConfigSrrProtocol;
        private global::DisabledLabel picConfigSrrChannel;
        private Panel pnlConfigStartup;
        private Label lblWelcomeTitle;
        private Panel panel2;
        private Panel panel3;
        private Label lblConfigBcFlagsHint;
        private Panel pnlConfigMemoryPunches;
        /// <summary>
        /// FastObjectListView is the virtual-mode ObjectListView from BrightIdeasSoftware. Rows are
        /// produced on demand from the model objects, so contents are replaced through object
        /// methods such as SetObjects, not by adding ListViewItems.
        /// </summary>
        private FastObjectListView lstVwConfigMemory;
        /// <summary>
        /// Each OLVColumn reads its cell value from the row's model object, through AspectName or
        /// an AspectGetter delegate.
        /// </summary>
        private OLVColumn hdrMemPunId;
        private OLVColumn hdrMemPunSiid;
        private OLVColumn hdrMemPunControlTime;
        private OLVColumn hdrMemPunBatteryVoltage;
        private global::DisabledLabel picConfigAcousticalFeedback;
        private global::DisabledLabel picConfigOpticalFeedback;
        private CheckBox chkConfigAcousticalFeedback;
        private CheckBox chkConfigOpticalFeedback;
        private ToolStripButton btnHomeScreen;
        private ToolStripButton btnViewBackup;
        private ToolStripButton btnViewPunches;
        private ToolStripButton btnViewReadCards;
        private Button btnTargetDevice;
        private ToolStripButton btnViewSettings;
        private global::DisabledLabel picConfigFlipDisplay;
        private CheckBox chkConfigFlipDisplay;
        private ToolStripButton btnShowHexLog;
        private CheckBox chkConfigIncrementCodeNumber;
        private ToolStripMenuItem mnuShowAllAvailableDevices;
        private Timer tmrFollowUpAction;
        private ToolStripMenuItem mnuDebugMode;
        private Panel pnlConfigSetTime;
        private ToolStripButton btnViewClock;
        /// <summary>
        /// Declared as a Label despite the pnl prefix, so only Label and Control members such as
        /// Text, Font and the Paint event are available on it.
        /// </summary>
        private Label pnlBigClock;
        private TableLayoutPanel tableLayoutPanel1;
        private Label lblSetTimeRtcDiffValue;
        private Label lblSetTimeRtcValue;
        private ToolStripMenuItem mnuViewSettings;
        private ToolStripMenuItem mnuViewBackup;
        private ToolStripMenuItem mnuViewClock;
        private ToolStripSeparator toolStripSeparator11;
        private Label lblNoBattery;
        private Panel pnlConfigContentTop;
        private ToolStrip toolBarConfig;
        private ToolStripButton btnConfigRefresh;
        private ToolStripButton btnConfigApply;
        private ToolStripButton btnConfigRevert;
        private ToolStrip toolBarBackupMemory;
        private ToolStripButton btnMemoryRefresh;
        private Panel pnlConfigBsx7Top;
        private ToolStripMenuItem mnuPortableMode;
        private Label label1;
        private Label lblConfigLastModification;
        private ToolStripMenuItem mnuShowApplyAsDefault;
        private ToolStripButton btnConfigApplyDefault;
        private ToolStripButton btnConfigRevertDefault;
        private Panel pnlConfigReadCards;
        private FastObjectListView lstVwConfigReadCards;
        private OLVColumn hdrRdoIndex;
        private OLVColumn hdrRdoSiid;
        private OLVColumn hdrRdoReadDt;
        private OLVColumn hdrRdoFirstName;
        private OLVColumn hdrRdoSurName;
        private ToolStrip toolBarConfigReadCards;
        private ToolStripMenuItem mnuDebug;
        private ToolStripMenuItem mnuTailLog;
        /// <summary>
        /// A SplitContainer always has exactly two panels, Panel1 and Panel2. One side is hidden
        /// through Panel1Collapsed or Panel2Collapsed, and the panels themselves cannot be removed.
        /// </summary>
        private SplitContainer splitConfigReadCard;
        /// <summary>
        /// A RichTextBox holds formatted RTF text but has no printing of its own. Putting its
        /// contents onto pages takes separate PrintDocument handling.
        /// </summary>
        private RichTextBox rtfConfigReadCardsDetail;
        private ToolStripButton btnConfigReadCardsClear;
        private OLVColumn hdrRdoRecordsCount;
        private OLVColumn hdrRdoBatteryVoltage;
        private OLVColumn hdrRdoBatteryDate;
        private OLVColumn hdrRdoCardType;
        private OLVColumn hdrRdoCharacterSet;
        private OLVColumn hdrRdoCity;
        private OLVColumn hdrRdoClass;
        private OLVColumn hdrRdoClearCounter;
        private OLVColumn hdrRdoClub;
        private OLVColumn hdrRdoCountry;
        private OLVColumn hdrRdoDateOfBirth;
        private OLVColumn hdrRdoEmail;
        private OLVColumn hdrRdoFeedbackSel;
        private OLVColumn hdrRdoHardwareVersion;
        /// <summary>
        /// A ContextMenuStrip opens on right click for any control whose ContextMenuStrip property
        /// points to it. One strip can be shared by several controls, and SourceControl tells which
        /// one opened it.
        /// </summary>
        private ContextMenuStrip mnuReadCards;
        private ToolStripMenuItem mnuReadCardsEmptyList;
        private ToolStripMenuItem mnuReadCardsExportToFile;
        private ToolStripSeparator toolStripSeparator22;
        private ToolStripMenuItem mnuReadCardsLoadView;
        private ToolStripMenuItem mnuListViewCards;
        private ToolStripMenuItem mnuReadCardsSaveView;
        private ToolStripSeparator mnuReadCardsLoadViewSep;
        /// <summary>
        /// PrintPreviewDialog renders the pages of the PrintDocument in its Document property. It
        /// runs the same PrintPage handlers that real printing uses, so opening a preview performs
        /// a full page-layout pass.
        /// </summary>
        private PrintPreviewDialog rtfPrintPreviewDlg;
        private ToolStripDropDownButton btnConfigReadCardsPrint;
        private ToolStripMenuItem mnuConfigCardReadPrintList;
        private ToolStripMenuItem mnuConfigCardReadPrintDetails;
        /// <summary>
        /// PrintDocument raises PrintPage once per page, and the handler must set HasMorePages to
        /// true to get another call. Any position carried from one page to the next has to be kept
        /// outside the event arguments, which are new for each page. BeginPrint runs before the
        /// first page for resetting such state.
        /// </summary>
        private PrintDocument rtfPrintDocument;
        private OLVColumn hdrRdoMobile;
        private OLVColumn hdrRdoPhone;
        private OLVColumn hdrRdoProductionDate;
        private OLVColumn hdrRdoSex;
        private OLVColumn hdrRdoSiacBatteryLow;
        private OLVColumn hdrRdoSiacPartnerSiid;
        private OLVColumn hdrRdoSoftwareVersion;
        private OLVColumn hdrRdoStartNo;
        private OLVColumn hdrRdoStreet;
        private OLVColumn hdrRdoZipCode;
        private ToolStripMenuItem mnuReadCardsDeleteView;
        private ToolStripMenuItem mnuReadCardsDeleteAllViews;
        private ToolStripSeparator mnuReadCardsDeleteViewSep;
        private ToolStripSeparator toolStripSeparator24;
        private ToolStripMenuItem mnuReadCardsDeleteCard;
        private ToolStripMenuItem mnuReadCardsPrintCardList;
        private ToolStripSeparator toolStripSeparator25;
        private ToolStripMenuItem mnuReadCardsPrintCardDetails;
        private ToolStripButton btnMemoryPrint;
        private ToolStripMenuItem mnuDeviceFactoryReset;
        private ToolStripButton btnMemoryClear;
        private Panel pnlConfigViewPunch;
        private ToolStrip toolStripViewPunch;
        private ToolStripButton btnViewPunchClear;
        private ToolStripButton btnViewPunchExport;
        private ToolStripButton btnViewPunchPrint;
        /// <summary>
        /// A plain ObjectListView, not the Fast virtual variant used for the other two model lists.
        /// It builds a real ListViewItem for each model object, which costs more per row when the
        /// list grows large.
        /// </summary>
        private ObjectListView lstVwViewPunch;
        private OLVColumn hdrViewPunchId;
        private OLVColumn hdrViewPunchSiid;
        private OLVColumn hdrViewPunchDateTime;
        private ToolStripSeparator toolStripSeparator30;
        private ToolStripButton btnConfigReadAllowDuplicates;
        private OLVColumn hdrRdoClearDow;
        private OLVColumn hdrRdoClearCodeNo;
        private OLVColumn hdrRdoClearTime;
        private OLVColumn hdrRdoCheckDow;
        private OLVColumn hdrRdoCheckCodeNo;
        private OLVColumn hdrRdoCheckTime;
        private OLVColumn hdrRdoStartDow;
        private OLVColumn hdrRdoStartCodeNo;
        private OLVColumn hdrRdoStartTime;
        private OLVColumn hdrRdoFinishDow;
        private OLVColumn hdrRdoFinishCodeNo;
        private OLVColumn hdrRdoFinishTime;
        private OLVColumn hdrRdoFinishrDow;
        private OLVColumn hdrRdoFinishrCodeNo;
        private OLVColumn hdrRdoFinishrTime;
        private OLVColumn hdrRdoStartrDow;
        private OLVColumn hdrRdoStartrCodeNo;
        private OLVColumn hdrRdoStartrTime;
        private ToolStripButton btnConfigReadCardsDetailPanel;
        private ToolStripMenuItem mnuHelpShowQuickTips;
        private OLVColumn hdrViewPunchReadAt;
        private OLVColumn hdrViewPunchCodeNo;
        private OLVColumn hdrViewPunchDow;
        private OLVColumn hdrViewPunchOpMode;
        private OLVColumn hdrViewPunchSiacNo;
        private OLVColumn hdrViewPunchSiacCount;
        private OLVColumn hdrViewPunchRadio;
        private OLVColumn hdrViewPunchBattLow;
        private OLVColumn hdrViewPunchCardFull;
        private OLVColumn hdrViewPunchBeaconMode;
        private OLVColumn hdrViewPunchGateMode;
        private ToolStripLabel toolStripLabel6;
        private ToolStripLabel toolStripLabel4;
        private ToolStripLabel toolStripLabel5;
        private Label lblMemory;
        private ToolStripLabel toolStripLabel7;
        private ToolStripLabel toolStripLabel8;
        private ToolStripLabel toolStripLabel9;
        private ToolStripLabel toolStripLabel10;
        private ToolStripLabel toolStripLabel11;
        /// <summary>
        /// A ToolStripDropDownButton opens a list of menu items, such as the two declared below it.
        /// Each item raises its own Click for the chosen option.
        /// </summary>
        private ToolStripDropDownButton btnConfigReadCardsExport;
        private ToolStripMenuItem mnuConfigCardReadExportCurrentView;
        private ToolStripMenuItem mnuConfigCardReadExportFullList;
        private PictureBox picDeviceState;
        private ToolStripSeparator toolStripSeparator23;
        /// <summary>
        /// A ToolStripProgressBar's Value must lie between Minimum and Maximum, which default to 0
        /// and 100. Setting a value outside that range throws ArgumentOutOfRangeException. For
        /// example, with the defaults, 42 of 84 steps has to be scaled to 50 before it is assigned.
        /// </summary>
        private ToolStripProgressBar pgrBarFirmwareUpdate;
        private ToolStripMenuItem mnuCheckUpdatesFw;
        private ToolStripButton btnConfigReadAllowSubSeconds;
        private ToolStripButton btnViewFirmware;
        private Panel pnlConfigFirmware;
        private Label lblFirmwareSelectVersion;
        private Label lblFirmwareAvailability;
        private LinkLabel lnkLblFirmwareDownload;
        private Label lblFirmwareAvail;
        private Label lblFirmwareRemoteDate;
        private LinkLabel lnkLblFirmwareShowReleaseNotes;
        private LinkLabel lnkLblFirmwareCheckUpdate;
        private Label lblFirmwareRemoteVersion;
        private Label lblFirmwareCurrentVersion;
        private Label lblFirmwareTitle;
        private ComboBox cmbFirmwareInstallVersion;
        private Label lblFirmwareReleased;
        private Label lblFirmwareLatestAvail;
        private Label lblFirmwareCurrent;
        private Panel pnlConfigFirmwareTop;
        private ToolStrip toolBarConfigFirmware;
        private ToolStripButton btnConfigFirmwareStart;
        private Timer tmrRefreshViewPunchList;
        private ToolStripLabel toolStripLabel12;
        private Panel pnlFirmwareInstallFromDirectory;
        private LinkLabel lnkLblFirmwareBrowseDirectory;
        private CheckBox chkFirmwareInstallFromDirectory;
        private Label lblFirmwareSourceDir;
        private TextBox txtFirmwareInstallDirectory;
        private PictureBox picWelcomeScreen;
        private Label lblWelcomeGetStarted;
        private Panel pnlWelcomeScreen;
        private Label lblWelcomeDescription;
        private Panel pnlUsbDriverWarning;
        private Label lblUsbDriverWarningMessage;
        private LinkLabel lnkLblUsbDriverWarningDownload;
        private ToolStripButton btnConfigFirmwareCheckUpdate;
        private PictureBox picBanner;
        private ToolStripLabel btnConfigReadAllowDuplicatesSpacer;
        private Label lblConfigBsLastModif;
        private Panel pnlConfigAdvancedFlags;
        private Label lblConfigAdvancedFlags;
        private Panel pnlConfigAdvancedFlagsInner;
        private Label lblConfigCodeNoHint;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripMenuItem mnuViewFirmware;
        private ToolStripMenuItem mnuViewPunch;
        private ToolStripMenuItem mnuViewReadCards;
        private ToolStripMenuItem mnuViewConfigCards;
        private ToolStripMenuItem mnuReadCardFollowLastEntry;
        private ToolStripLabel toolStripLabel14;
        private ToolStripButton btnViewConfigCards;
        private ToolStripMenuItem mnuService;
        private ToolStripMenuItem mnuDeviceNewBattery;
        private ToolStripSeparator toolStripSeparator36;
        private ToolStripMenuItem mnuSiacNewBattery;
        private ToolStripLabel btnConfigReadAllowSubSecondsSpacer;
        private ToolStripLabel btnConfigReadCardsClearSpacer;
        private ToolStripLabel toolStripLabel15;
        private Panel pnlConfigCardsBattery;
        private Button btnSiacBatterySet;
        private Label lblSiacBatteryTitle;
        private ToolStripLabel toolStripLabel20;
        private ToolStripLabel toolStripLabel21;
        private ToolStripLabel toolStripLabel19;
        private ToolStripLabel toolStripLabel16;
        private ToolStripLabel toolStripLabel22;
        private ToolStripLabel toolStripLabel23;
        private ToolStripLabel toolStripLabel25;
        private ToolStripLabel toolStripLabel26;
        private ToolStripLabel toolStripLabel24;
        private ToolStrip toolBarSetTime;
        private ToolStripLabel toolStripLabel3;
        private ToolStripButton btnClockGetTime;
        private ToolStripLabel toolStripLabel28;
        private ToolStripButton btnClockSetTime;
        private ToolStripLabel toolStripLabel29;
        private ToolStripLabel toolStripLabel27;
        private ToolStripLabel toolStripLabel30;
        private ToolStripLabel toolStripLabel31;
        private Label lblConfigBsBatteryDate;
        private TextBox txtSiacBatteryOldDate;
        /// <summary>
        /// A DateTimePicker's Value is limited to MinDate and MaxDate. Assigning a date outside
        /// them throws ArgumentOutOfRangeException, and a picker without ShowCheckBox always holds
        /// some date.
        /// </summary>
        private DateTimePicker dtSiacBatteryNewDate;
        private Label lblBatteryOldDate;
        private Label lblBatteryNewDate;
        private ToolStripMenuItem mnuSwitchOffDevice;
        private ToolStripButton btnConfigSwitchOff;
        private ToolStripLabel toolStripLabel33;
        private ToolStripLabel toolStripLabel32;
        private ToolStripLabel toolStripLabel34;
        private ToolStripButton btnConfigReadCardsReRead;
        private ToolStripLabel btnConfigReadCardsReReadSpacer;
        private ToolStripButton btnConfigReadCardsClearBackup;
        private ToolStripLabel btnConfigReadCardsClearBackupSpacer;
        private OLVColumn hdrMemPunSerialNo;
        private ToolStripMenuItem mnuShowDeviceLog;
        private ToolStripMenuItem mnuShowAppLog;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem mnuSelectDeviceLog;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem mnuOpenLogDir;
        private OLVColumn hdrRdoBattLowThreshold;
        private Label lblConfigSrrTelegramMode;
        private global::DisabledLabel picConfigSrrTelegram;
        private ComboBox cmbConfigSrrTelegram;
        private ToolStripMenuItem mnuShowAllQueryDialogs;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem mnuExpertMode;
        private Panel pnlConfigSimSrrExpert;
        private ToolStripMenuItem mnuCardReadPerformance;
        private Label lblConfigGsmDnOperatingTime;
        private MaskedTextBox txtConfigGsmDnOperatingTime;
        private LinkLabel lnkLblConfigGsmDnOpTimeDefault;
        private Panel pnlConfigGsmDnExpert;
        private global::DisabledLabel picConfigGsmDnModemEnabled;
        private global::DisabledLabel picConfigGsmDnHandshake;
        private Label lblConfigGsmDnModemMode;
        private ComboBox cmbConfigGsmDnHandshake;
        private Label lblConfigGsmDnHandshake;
        private CheckBox chkConfigGsmDnModemEnabled;
        private global::DisabledLabel picConfigGsmDnMod0Telegram;
        private global::DisabledLabel picConfigGsmDnMod0Protocol;
        private global::DisabledLabel picConfigGsmDnMod0Handshake;
        private Label lblConfigGsmDnModHandshake;
        private ComboBox cmbConfigGsmDnMod0Telegram;
        private global::DisabledLabel picConfigGsmDnMod0Radio;
        private ComboBox cmbConfigGsmDnMod0Handshake;
        private ComboBox cmbConfigGsmDnMod0Radio;
        private Label lblConfigGsmDnModTelegram;
        private ComboBox cmbConfigGsmDnMod0Protocol;
        private Label lblConfigGsmDnModProtocol;
        private Label lblConfigGsmDnModRadio;
        private GroupBox grpConfigGsmModules;
        private Label lblConfigGsmDnModSerial;
        private Label lblConfigGsmDnModProduced;
        private Label lblConfigGsmDnMod0Name;
        private TextBox txtConfigGsmDnMod0Serial;
        private TextBox txtConfigGsmDnMod0Produced;
        private TextBox txtConfigGsmDnMod0Firmware;
        private Label lblConfigGsmDnModSetting;
        private Label label10;
        private Label label9;
        private Label lblConfigGsmDnModFirmware;
        private global::DisabledLabel picConfigGsmDnMod1Radio;
        private global::DisabledLabel picConfigGsmDnMod1Protocol;
        private global::DisabledLabel picConfigGsmDnMod1Telegram;
        private global::DisabledLabel picConfigGsmDnMod1Handshake;
        private TextBox txtConfigGsmDnMod1Serial;
        private TextBox txtConfigGsmDnMod1Produced;
        private Label lblConfigGsmDnMod1Name;
        private TextBox txtConfigGsmDnMod1Firmware;
        private Label label5;
        private ComboBox cmbConfigGsmDnMod1Protocol;
        private ComboBox cmbConfigGsmDnMod1Telegram;
        private ComboBox cmbConfigGsmDnMod1Radio;
        private ComboBox cmbConfigGsmDnMod1Handshake;
        private Label lblConfigGsmDnMod1Na;
        private Label lblConfigGsmDnMod0Na;
        private ToolStripSeparator toolStripSeparator10;
        private ToolStripMenuItem mnuRecentLogFiles;
        private ToolStripLabel toolStripLabel1;
        private ToolStripDropDownButton btnConfigExport;
        private ToolStripMenuItem mnuConfigExportRaw;
        private ToolStripDropDownButton btnMemoryExport;
        private ToolStripMenuItem mnuMemoryExportView;
        private ToolStripMenuItem mnuMemoryExportRaw;
        private ToolStripSeparator toolStripSeparator12;
        private ToolStripSeparator toolStripSeparator13;
        private ToolStripMenuItem mnuConfigCardReadExportCurrentRaw;
        private ToolStripMenuItem mnuUseDefaultLog;
        private OLVColumn hdrMemPunCodeNo;
        private OLVColumn hdrMemPunDow;
        private OLVColumn hdrMemPunDateTime;
        private OLVColumn hdrMemPunOpMode;
        private OLVColumn hdrMemPunSiacNo;
        private OLVColumn hdrMemPunSiacCount;
        private OLVColumn hdrMemPunRadio;
        private OLVColumn hdrMemPunBattLow;
        private OLVColumn hdrMemPunCardFull;
        private OLVColumn hdrMemPunBeaconMode;
        private OLVColumn hdrMemPunGateMode;
        private Panel pnlLanguage;
        private ImageComboBox cmbLanguage;
        private ToolStripMenuItem mnuNewVersionAvail;
        private Panel pnlConfigCards;
        private Label lblConfigCardSiid;
        private Button btnConfigCardRead;
        private CheckBox chkConfigCardAutoRead;
        private CheckBox chkConfigCardAutoApply;
        private Button btnConfigCardApply;
        private Panel pnlConfigCardEdit;
        private Label lblConfigCardFirstName;
        private ComboBox cmbConfigCardFeedback;
        private Label lblConfigCardClub;
        private TextBox txtConfigCardLastName;
        private ComboBox cmbConfigCardsCharset;
        private TextBox txtConfigCardClub;
        private CheckBox chkConfigCardFeedback;
        private CheckBox chkConfigCardPersonalData;
        private TextBox txtConfigCardFirstName;
        private TableLayoutPanel tableLayoutPanel2;
        private TextBox txtConfigCardSex;
        private Label lblConfigCardDob;
        private TextBox txtConfigCardDoB;
        private Label lblConfigCardSex;
        private Label lblConfigCardMail;
        private TableLayoutPanel tableLayoutPanel4;
        private TextBox txtConfigCardPhone;
        private TextBox txtConfigCardNat;
        private Label lblConfigCardPhone;
        private TextBox txtConfigCardMail;
        private Label lblConfigCardLastName;
        private TableLayoutPanel tableLayoutPanel3;
        private TextBox txtConfigCardCity;
        private Label lblConfigCardZipCode;
        private TextBox txtConfigCardZipCode;
        private Label lblConfigCardCity;
        private Label lblConfigCardAddress;
        private TextBox txtConfigCardAddress;
        private Panel pnlFeedbackNotSupported;
        private Label label2;
        private Panel pnlConfigCardPersonalData;
        private CheckBox chkConfigCardFirstNameIsSiid;
        private LinkLabel lnkLblConfigCardClearFields;
        private Label lblConfigCardFirstNameInfo;
        private TableLayoutPanel tableLayoutConfigCard;
        private Label lblConfigCardAddressNs;
        private Label lblConfigCardMailNs;
        private Label lblConfigCardClubNs;
        private Label lblConfigCardLastNameNs;
        private Label lblConfigCardFirstNameNs;
        private Panel panel7;
        private Label lblConfigCardCityNs;
        private Panel panel6;
        private Label lblConfigCardZipCodeNs;
        private Panel panel9;
        private Label lblConfigCardNatNs;
        private Label lblConfigCardNat;
        private Panel panel8;
        private Label lblConfigCardPhoneNs;
        private Panel panel4;
        private Label lblConfigCardDobNs;
        private Panel panel5;
        private Label lblConfigCardSexNs;
        private OLVColumn hdrViewPunchRssi;
        private Label lblConfigBsMassStartTimeValue;
        private Label lblConfigBsMassStartTime;
        private Panel pnlConfigBsPrintoutStation;
        private Label label6;
        private LinkLabel lnkLblClearMassStartTime;
        private ToolStripButton btnConfigApplyNoTime;
        private ToolStripButton btnConfigShowSession;
        private Panel pnlConfigGalnera;
        private Label label8;
        private TextBox txtGalneraUsername;
        private TextBox txtGalneraPassword;
        private CheckBox chkGalneraModemEnabled;
        private TextBox txtGalneraProviderApn;
        private Label label27;
        private TextBox txtGalneraSimPin;
        private Label label28;
        private Label label29;
        private Label label30;
        private Panel pnlGalneraBattRemaining;
        private Label lblGalneraBatteryDate;
        private TextBox txtGalneraBattRemaining;
        private TextBox txtGalneraBattVoltage;
        private Label label12;
        private Label label7;
        /// <summary>
        /// A plain Windows Forms ListView, followed by two ColumnHeader fields. Columns are shown
        /// only in Details view. A ListViewItem's Text fills the first column and its SubItems fill
        /// the columns after it in order.
        /// </summary>
        private ListView lstVwGolfValues;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private LinkLabel lnkLblGalneraWriteCourse;
        private Label label13;
        private LinkLabel lnkLblGalneraReadCourse;
        private Label label11;
        private Label label14;
        /// <summary>
        /// A key header and 27 numbered course headers follow, 28 ColumnHeader fields in all. A row
        /// whose SubItems stop early leaves the trailing columns blank. For example, an item with
        /// text plus 10 sub-items fills the key column and the first ten numbered columns only.
        /// </summary>
        private ListView lstVwGalneraCourseInfo;
        private ColumnHeader hdrGalneraCourseKey;
        private ColumnHeader hdrGalneraCourse1;
        private ColumnHeader hdrGalneraCourse2;
        private ColumnHeader hdrGalneraCourse3;
        private ColumnHeader hdrGalneraCourse4;
        private ColumnHeader hdrGalneraCourse5;
        private ColumnHeader hdrGalneraCourse6;
        private ColumnHeader hdrGalneraCourse7;
        private ColumnHeader hdrGalneraCourse8;
        private ColumnHeader hdrGalneraCourse9;
        private ColumnHeader hdrGalneraCourse10;
        private ColumnHeader hdrGalneraCourse11;
        private ColumnHeader hdrGalneraCourse12;
        private ColumnHeader hdrGalneraCourse13;
        private ColumnHeader hdrGalneraCourse14;
        private ColumnHeader hdrGalneraCourse15;
        private ColumnHeader hdrGalneraCourse16;
        private ColumnHeader hdrGalneraCourse17;
        private ColumnHeader hdrGalneraCourse18;
        private ColumnHeader hdrGalneraCourse19;
        private ColumnHeader hdrGalneraCourse20;
        private ColumnHeader hdrGalneraCourse21;
        private ColumnHeader hdrGalneraCourse22;
        private ColumnHeader hdrGalneraCourse23;
        private ColumnHeader hdrGalneraCourse24;
        private ColumnHeader hdrGalneraCourse25;
        private ColumnHeader hdrGalneraCourse26;
        private ColumnHeader hdrGalneraCourse27;
        private ToolStripMenuItem mnuGaldavioPrinter;
        private ToolStripMenuItem mnuResetPrinterToFactoryDefaults;
        private LinkLabel lnkLblFixPrintoutTemplate;
        private LinkLabel lnkLblClearPrintoutTemplate;
        private Label lblConfigBsPrintoutTemplate;
        private ToolStripMenuItem mnuUpdatePrintoutXmlFile;
        private TextBox txtConfigGsmDnBattRemain;
        private TextBox txtConfigGsmDnBattVoltage;
        private Label label16;
        private Label lblTemperature;
        private TextBox txtTemperature;
        private Label lblConfigBsVoltage;
        private Label lblConfigBsCapacity;
        private Label lblConfigBsUsage;
        /// <summary>
        /// The last control field of the region. Like every control field here, it is null until it
        /// is assigned.
        /// </summary>
        private ToolStripMenuItem mnuDownloadUsbDriver;

        #endregion Controls
    }
}
