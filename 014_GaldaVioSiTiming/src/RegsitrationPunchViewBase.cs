/*
 * Builds the connection setup for a view that reads punches from an SI master station and
 * optionally runs a SIAC radio test through an SRR dongle on a second port reader. Settings picked
 * before connecting (station mode, safety-data writing, control master, card options) drive
 * Configure, which sets which controls are visible and required. They also drive the hardware
 * checks in CheckMasterCorrect and the reader mode chosen in PortOpened. CheckForData then polls
 * the readers. Without the radio test, each accepted punch goes straight to the subclass's
 * ProcessPunch. With it, the master punch is held until the dongle has sent every radio record for
 * the same card.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming {
    public abstract class RegsitrationPunchViewBase :
        SerialPortReaderViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ILicenceRestrictedView {

        /// <summary>
        /// Station modes offered in the Station Mode drop-down; the first one is picked when the
        /// list is cleared.
        /// </summary>
        public static readonly StationMode[] AllowedModes = {
            StationMode.Clear, StationMode.Check, StationMode.RDO
        };

        /// <summary>
        /// Joins the collected and expected radio punch counts in the progress message, giving text
        /// such as "2/3".
        /// </summary>
        protected const string CardNumberDisplaySeparator = "/";

        /// <summary>
        /// Fixed at construction; it decides whether reader pointer 1, the radio test controls and
        /// the pending-punch state exist at all.
        /// </summary>
        private readonly bool siacRadioTest;

        protected abstract string ViewNameWithoutSiacRadioTest { get; }

        /// <summary>
        /// When false and the mode is RDO, CheckForData asks the reader to acknowledge only after a
        /// punch has been accepted.
        /// </summary>
        protected abstract bool AcknowledgeImmediate { get; }

        /// <summary>
        /// A non-null value overrides the user's choice and locks the safety-data checkbox; null
        /// leaves the choice to the user.
        /// </summary>
        protected abstract bool? WriteSafetyDataForceValue { get; }

        protected abstract void ProcessPunch(PunchData punch);

        /// <summary>
        /// Set by Configure; true only while safety data is on and no control master fits the
        /// selected mode, which shows the warning label and the Create button.
        /// </summary>
        private bool notFoundExpectedControlMaster;

        /// <summary>
        /// Master station punch held back until its radio records are complete; null means no radio
        /// test is in progress.
        /// </summary>
        private PunchData punchPendingRadioTest;
        /// <summary>
        /// Radio records for the pending card, keyed by VisitedOrder so that a record sent twice is
        /// stored only once; created only when the radio test is on.
        /// </summary>
        private Dictionary<int, PunchData> siacRadioTestPunches;

        private DropDownList<StationMode> stationMode;
        private CheckBox writeSafetyData;
        private ControlMasterHardwareSelector punchRegMaster;
        private Label notFoundControlMasterLabel;
        private Button createControlMaster;
        private DropDownList<CardBatteryLevel.BatteryStatus> minimumSiacBatteryLevel;
        private DropDownBoolean clearCard;
        private DropDownBoolean checkCardClear;
        private DropDownBoolean switchOnSiac;

        private DropDownBoolean checkCardClearSiacRadioTest;
        private ControlMasterHardwareSelector punchRegMasterSiacRadioTest;
        private DataLabel performSiacRadioTestMessage;
        private Button cancelSiacRadioTest;

        /// <summary>
        /// Passes 2 to the base when the radio test is on, matching reader pointer 1 (the dongle)
        /// that the rest of the class uses only in that case.
        /// </summary>
        public RegsitrationPunchViewBase(SiTiming application, View parentView, bool siacRadioTest, string closeViewPortOpenQuestion) : base(application, parentView, siacRadioTest ? 2 : 1, false, false, true, null, closeViewPortOpenQuestion) {
            this.siacRadioTest = siacRadioTest;
        }

        protected override string PortReaderTitle(int portReaderControlPtr) {
            switch (portReaderControlPtr) {
                case 0:
                    return "Master Station";
                case 1:
                    return "SRR Dongle";
                default:
                    throw new System.InvalidOperationException("Unknown port reader pointer!");
            }
        }

        /// <summary>
        /// The radio test dictionary and controls are created only for the radio test view, and
        /// ClearPendingSiacRadioTestPunches checks the same flag before touching them.
        /// </summary>
        protected override void DelayedBuild() {
            base.DelayedBuild();
            if (siacRadioTest) {
                siacRadioTestPunches = new Dictionary<int, PunchData>();
                performSiacRadioTestMessage = new DataLabel(this);
                performSiacRadioTestMessage.SetFont(Label.FontType.Title, Color.Red);
                cancelSiacRadioTest = new Button(this);
                cancelSiacRadioTest.Text = "Cancel Test";
                cancelSiacRadioTest.ClickDelegate = CancelSiacRadioTest;
            }
        }

        /// <summary>
        /// Pointer 0 gets the master station settings and pointer 1 gets the dongle settings. Most
        /// controls are disabled once connected. The visibility predicates handed in here are the
        /// same ones Configure uses, so both places agree on what is shown.
        /// </summary>
        protected override SerialPortConnectionControl[] CreateExtraConnectControls(LayoutBase layoutBase, int portReaderControlPtr) {
            var extraControls = new List<SerialPortConnectionControl>(base.CreateExtraConnectControls(layoutBase, portReaderControlPtr));
            switch (portReaderControlPtr) {
                case 0:
                    stationMode = new DropDownList<StationMode>(layoutBase);
                    stationMode.Label = "Station Mode";
                    stationMode.BlankMode = DropDownListBlankMode.PickFirstOnClear;
                    stationMode.ChangeDelegate = ChangeStationMode;
                    stationMode.SetDataDirect(AllowedModes);
                    extraControls.Add(new SerialPortConnectionControl(stationMode, SerialPortConnectionControlEnabledType.DisableOnConnect));

                    writeSafetyData = new CheckBox(layoutBase);
                    writeSafetyData.Text = "Write the punch to the database so that participant is immediately active for safety purposes?";
                    writeSafetyData.ChangeDelegate = ChangeWriteSafetyData;
                    extraControls.Add(new SerialPortConnectionControl(writeSafetyData, SerialPortConnectionControlEnabledType.DisableOnConnect));

                    punchRegMaster = new ControlMasterHardwareSelector(layoutBase);
                    punchRegMaster.Label = "Control Master";
                    extraControls.Add(punchRegMaster.ToConnectionControl());

                    var d3 = new LayoutPanel(layoutBase, true);
                    notFoundControlMasterLabel = new Label(d3);
                    notFoundControlMasterLabel.SetFont(Label.FontType.Title, Color.Red);
                    extraControls.Add(new SerialPortConnectionControl(notFoundControlMasterLabel, SerialPortConnectionControlEnabledType.DisableOnConnect, NotFoundControlMasterControlsVisible));

                    createControlMaster = new Button(d3);
                    createControlMaster.Text = "Create";
                    createControlMaster.ClickDelegate = CreateControlMaster;
                    extraControls.Add(new SerialPortConnectionControl(createControlMaster, SerialPortConnectionControlEnabledType.DisableOnConnect, NotFoundControlMasterControlsVisible));

                    minimumSiacBatteryLevel = new DropDownList<CardBatteryLevel.BatteryStatus>(layoutBase);
                    minimumSiacBatteryLevel.BlankMode = DropDownListBlankMode.AddBlankOption;
                    minimumSiacBatteryLevel.Label = "Minimum SIAC Battery Level";
                    // Offers every BatteryStatus member; AddBlankOption also lets the user leave
                    // the level unset.
                    minimumSiacBatteryLevel.SetDataDirect((CardBatteryLevel.BatteryStatus[])System.Enum.GetValues(typeof(CardBatteryLevel.BatteryStatus)));
                    extraControls.Add(new SerialPortConnectionControl(minimumSiacBatteryLevel, SerialPortConnectionControlEnabledType.DisableOnConnect, MinimumSiacBatteryLevelVisible));

                    clearCard = new DropDownBoolean(layoutBase);
                    clearCard.Label = "Clear SI-Cards?";
                    extraControls.Add(new SerialPortConnectionControl(clearCard, SerialPortConnectionControlEnabledType.DisableOnConnect, ClearCardVisible));

                    checkCardClear = new DropDownBoolean(layoutBase);
                    checkCardClear.Label = "Check SI-Cards Clear?";
                    extraControls.Add(new SerialPortConnectionControl(checkCardClear, SerialPortConnectionControlEnabledType.DisableOnConnect, CheckCardClearVisible));

                    switchOnSiac = new DropDownBoolean(layoutBase);
                    switchOnSiac.Label = "Switch on SIACs?";
                    extraControls.Add(new SerialPortConnectionControl(switchOnSiac, SerialPortConnectionControlEnabledType.DisableOnConnect, SwitchOnSiacVisible));
                    break;
                case 1:
                    checkCardClearSiacRadioTest = new DropDownBoolean(layoutBase);
                    checkCardClearSiacRadioTest.Label = "Check SI-Cards Clear?";
                    checkCardClearSiacRadioTest.ChangeDelegate = ChangeCheckCardClearSiacRadioTest;
                    extraControls.Add(new SerialPortConnectionControl(checkCardClearSiacRadioTest, SerialPortConnectionControlEnabledType.DisableOnConnect));

                    punchRegMasterSiacRadioTest = new ControlMasterHardwareSelector(layoutBase);
                    punchRegMasterSiacRadioTest.Label = "Control Master";
                    extraControls.Add(punchRegMasterSiacRadioTest.ToConnectionControl());
                    break;
            }
            return extraControls.ToArray();
        }

        public override string GetName() {
            if (siacRadioTest) {
                return ViewNameWithoutSiacRadioTest + @"/Radio Test";
            }
            return ViewNameWithoutSiacRadioTest;
        }

        public LicenceDetails.Products LicenceProductRequired() {
            return siacRadioTest ? LicenceDetails.Products.SiacRadioTest : LicenceDetails.Products.PepsPlugin;
        }

        /// <summary>
        /// A radio test view can only be shown when the event allows SIAC cards, on top of whatever
        /// the base requires.
        /// </summary>
        protected override bool CanShowView() {
            var canShowView = base.CanShowView();
            if (siacRadioTest) {
                if (!DataTableCacheGet.Event.CardTypesAllowed.HasFlag(CardType.CardSiac)) {
                    canShowView = false;
                }
            }
            return canShowView;
        }

        /// <summary>
        /// Any half-finished radio test from an earlier opening is dropped first.
        /// </summary>
        protected override void OpenViewShowData() {
            base.OpenViewShowData();

            ClearPendingSiacRadioTestPunches();

            // With a forced value the checkbox is locked to it; otherwise it starts ticked. This
            // must happen before Configure, which reads writeSafetyData.Value.
            writeSafetyData.Enabled = !WriteSafetyDataForceValue.HasValue;
            writeSafetyData.Value = WriteSafetyDataForceValue ?? true;
            Configure();

            // Set after Configure, so the default battery level applies whether or not the
            // drop-down is visible.
            minimumSiacBatteryLevel.Value = CardBatteryLevel.BatteryStatus.Poor;
        }

        void ChangeStationMode() {
            Configure();
        }

        void ChangeWriteSafetyData() {
            Configure();
        }

        void ChangeCheckCardClearSiacRadioTest() {
            Configure();
        }

        /// <summary>
        /// Recomputes the control master choices and the visibility of dependent controls from the
        /// current settings; each setting's change handler calls it.
        /// </summary>
        private void Configure() {
            var eventData = DataTableCacheGet.Event;
            notFoundExpectedControlMaster = false;
            // With no station mode or with safety data off, the selector is configured with no
            // modes. The not-found flag stays false, so no warning appears.
            if (!stationMode.ValueSelected || !writeSafetyData.Value) {
                punchRegMaster.Configure(this, new StationMode[0], null, true, false);
            }else {
                punchRegMaster.Configure(this, new[] { stationMode.Value }, false, false, true);
                switch (stationMode.Value) {
                    case StationMode.RDO:
                        notFoundControlMasterLabel.Text = "The expected Registration RDO control master cannot be found.";
                        break;
                    default:
                        notFoundControlMasterLabel.Text = "No " + CommonFunctions.FormatEnumName(stationMode.Value.ToString()) + " control master can be found.";
                        break;
                }
                createControlMaster.ExtraLabel = "Registration " +
                    CommonFunctions.FormatEnumName(stationMode.Value + " control master");
                // Assumes nothing fits and lets the loop clear the flag. In RDO mode only a master
                // with an RDO station of code 1 counts. In any other mode, any entry in the
                // selector's data counts; for example, in Check mode an empty list leaves the flag
                // true and shows the Create button.
                notFoundExpectedControlMaster = true;
                foreach (var controlMaster in punchRegMaster.Data) {
                    switch (stationMode.Value) {
                        case StationMode.RDO:
                            if (controlMaster.ContainsStationExact(new StationConfigCourse(StationMode.RDO, 1))) {
                                //Found registration RDO control master.
                                notFoundExpectedControlMaster = false;
                            }
                            break;
                        default:
                            notFoundExpectedControlMaster = false;
                            break;
                    }
                }
            }
            notFoundControlMasterLabel.Visible = NotFoundControlMasterControlsVisible();
            createControlMaster.Visible = NotFoundControlMasterControlsVisible();

            minimumSiacBatteryLevel.Visible = MinimumSiacBatteryLevelVisible();

            clearCard.Visible = ClearCardVisible();
            clearCard.Required = ClearCardVisible();
            checkCardClear.Visible = CheckCardClearVisible();
            checkCardClear.Required = CheckCardClearVisible();
            switchOnSiac.Visible = SwitchOnSiacVisible();
            switchOnSiac.Required = SwitchOnSiacVisible();

            // The radio test selector offers Control and Finish masters only when checking cards
            // clear is selected; those masters are used as extra accepted stations in the clear
            // check.
            if (siacRadioTest) {
                if (!checkCardClearSiacRadioTest.ValueSelected || !checkCardClearSiacRadioTest.Value) {
                    punchRegMasterSiacRadioTest.Configure(this, new StationMode[0], null, true, false);
                } else {
                    punchRegMasterSiacRadioTest.Configure(this, new[] { StationMode.Control, StationMode.Finish }, null, false, true);
                }
            }
        }

        /// <summary>
        /// Both conditions are needed because notFoundExpectedControlMaster is only reset by
        /// Configure, while writeSafetyData can be read in between.
        /// </summary>
        private bool NotFoundControlMasterControlsVisible() {
            return writeSafetyData.Value && notFoundExpectedControlMaster;
        }

        /// <summary>
        /// The battery level and Switch-on options only apply to RDO mode on events that allow SIAC
        /// cards.
        /// </summary>
        private bool MinimumSiacBatteryLevelVisible() {
            return stationMode.ValueSelected && stationMode.Value == StationMode.RDO && DataTableCacheGet.Event.CardTypesAllowed.HasFlag(CardType.CardSiac);
        }

        private bool ClearCardVisible() {
            return false;
        }

        private bool CheckCardClearVisible() {
            return stationMode.ValueSelected && stationMode.Value == StationMode.RDO;
        }

        private bool SwitchOnSiacVisible() {
            return stationMode.ValueSelected && stationMode.Value == StationMode.RDO && DataTableCacheGet.Event.CardTypesAllowed.HasFlag(CardType.CardSiac);
        }

        /// <summary>
        /// In RDO mode the question warns that an RDO download master without codes will also be
        /// changed, if GetRdoNoCode finds one.
        /// </summary>
        void CreateControlMaster() {
            string questionMessage;
            switch (stationMode.Value) {
                case StationMode.RDO:
                    questionMessage = "Create registration RDO control master?";
                    if (GetRdoNoCode() != null) {
                        questionMessage += " This will also add a code to your download control master.";
                    }
                    break;
                default:
                    questionMessage = "Create " + CommonFunctions.FormatEnumName(stationMode.Value.ToString()) + " control master?";
                    break;
            }
            // The cache is refreshed inside the confirmed action, so the masters are looked up
            // again rather than taken from the state when the question was shown.
            Application.ShowQuestion(questionMessage, () => {
                DataTableCacheRefresh();
                RunTransaction(transaction => {
                    var regRdoNo = GetRdoNoCode();
                    if (regRdoNo != null) {
                        // Only RDO stations with no electronic code get code 2; stations that
                        // already have a code keep it. The master is saved before the default
                        // masters for the mode are created, in the same transaction.
                        foreach (var station in regRdoNo.StationsConfig) {
                            if (station.StationMode.HasValue) {
                                if (station.StationMode == StationMode.RDO) {
                                    if (!station.ElectronicCode.HasValue) {
                                        station.ElectronicCode = 2;
                                    }
                                }
                            }
                        }
                        regRdoNo.Save(transaction);
                    }
                    DataTableCacheGet.Event.CreateDefaultControlMasters(transaction, null, stationMode.Value);
                }, Configure, e => {
                    Application.LogException(e);
                    Configure();
                });
            });
        }

        /// <summary>
        /// Returns the first event control master that holds an RDO station exactly matching one
        /// with no code, or null if none does.
        /// </summary>
        ControlMaster GetRdoNoCode() {
            foreach (var masterData in DataTableCacheGet.Event.ControlMasters) {
                if (masterData.ContainsStationExact(new StationConfigCourse(StationMode.RDO))) {
                    //Found rdo control master without codes
                    return masterData;
                }
            }
            return null;
        }

        /// <summary>
        /// A null result means the connected hardware is acceptable. For the master station, the
        /// general check runs first, and only when it passes does the RDO download check or the
        /// auto-send check follow. The dongle port accepts only a DongleConfig.
        /// </summary>
        protected override HardwareIncorrect CheckMasterCorrect(int portReaderControlPtr, ConfigBase masterConfig) {
            switch (portReaderControlPtr) {
                case 0: {
                        // The second argument is true for every mode except RDO.
                        var result = HardwareIncorrect.MasterStationCheck(masterConfig, stationMode.Value != StationMode.RDO);
                        if (result == null) {
                            if (stationMode.Value == StationMode.RDO) {
                                result = HardwareIncorrect.DownloadCheck(masterConfig as BS789Config, GetAllowedStationConfig(), ClearCardVisible() && clearCard.Value);
                            } else {
                                result = HardwareIncorrect.AutoSendCheck(masterConfig as StationConfigBase, GetAllowedStationConfig());
                            }
                        }
                        return result;
                    }
                case 1: {
                        if (masterConfig is DongleConfig) {
                            return HardwareIncorrect.AutoSendCheck(masterConfig);
                        } else {
                            return new HardwareIncorrect("Only SRR Dongle allowed here.", null);
                        }
                    }
                default:
                    throw new System.InvalidOperationException("Unknown port reader pointer!");
            }
        }

        /// <summary>
        /// With no control master selected, only the bare station mode is allowed. Otherwise the
        /// master's stations are filtered to those matching the mode.
        /// </summary>
        StationConfigCourse[] GetAllowedStationConfig() {
            if (punchRegMaster.Value == null) {
                return new[] { new StationConfigCourse(stationMode.Value) };
            }
            return punchRegMaster.Value.StationsFilterAllowed(new[] { stationMode.Value });
        }

        /// <summary>
        /// RDO mode reads card numbers from the master station with the card options that are
        /// visible. Other modes take auto-sent punches. The radio test dongle is always put into
        /// auto-send for card and radio records.
        /// </summary>
        protected override void PortOpened(ConfigBase[] masterConfigs) {
            if (stationMode.Value == StationMode.RDO) {
                GetReader(0).WaitForCardNumber(AcknowledgeImmediate, minimumSiacBatteryLevel.Value, ClearCardVisible() && clearCard.Value, SwitchOnSiacVisible() && switchOnSiac.Value, CheckCardClearVisible() && checkCardClear.Value);
            } else {
                GetReader(0).WaitForAutosend(0);
            }
            if (siacRadioTest) {
                GetReader(1).WaitForAutosend(SiacStatusPunches.CardAndRadio);
            }
        }

        /// <summary>
        /// The master station gives at most one punch per poll, while the dongle queue is drained
        /// in a loop. The progress message is rebuilt at the end of every poll.
        /// </summary>
        protected override void CheckForData() {
            base.CheckForData();

            //Master Station
            var punch = GetReader(0).GetNextPunch();
            if (punch != null) {
                // A master punch that arrives while a radio test is pending is rejected with an
                // error and not kept; the held punch stays pending.
                if (punchPendingRadioTest != null) {
                    Application.ShowError("Expecting SIAC Radio test punch.");
                } else if (CanProcessPunch(punch)) {
                    // The acknowledge request is sent only for punches that CanProcessPunch
                    // accepted, so a refused RDO punch is never acknowledged here.
                    if (stationMode.Value == StationMode.RDO && !AcknowledgeImmediate) {
                        GetReader(0).RequestAcknowledge();
                    }
                    Application.ClearMessages();
                    if (!siacRadioTest) {
                        ProcessPunch(punch);
                    } else {
                        // Clearing first discards radio records from any earlier card before the
                        // new punch becomes pending.
                        ClearPendingSiacRadioTestPunches();
                        punchPendingRadioTest = punch;
                    }
                }
            }

            //Dongle
            if (siacRadioTest) {
                while ((punch = GetReader(1).GetNextPunch()) != null) {
                    if (punchPendingRadioTest == null) {
                        Application.ShowError("Expecting Master Station punch.");
                    } else {
                        // Records without TotalPunches or VisitedOrder cannot be counted toward
                        // completion, so they are rejected.
                        if (punch.TotalPunches == null || punch.VisitedOrder == null) {
                            Application.ShowError("Punch is not from SRR Dongle, or Beacon is not in all or unsent records mode.");
                        } else if (punchPendingRadioTest.CardNumber != punch.CardNumber) {
                            Application.ShowError("Unexpected SI-Card Number received from SRR Dongle!");
                        } else {
                            if (!siacRadioTestPunches.ContainsKey(punch.VisitedOrder.Value)) {
                                siacRadioTestPunches.Add(punch.VisitedOrder.Value, punch);
                            }
                            // The test completes when the number of distinct visited orders equals
                            // the total in the current record. For example, with TotalPunches 3,
                            // records numbered 1, 2, 2, 3 store keys 1, 2 and 3, and the third new
                            // key completes the test.
                            if (siacRadioTestPunches.Count == punch.TotalPunches.Value) {
                                bool displayProcessedPunch = true;
                                // Each radio record must come from a Clear or Check station, a
                                // DControl station with control code 124, or a station in the
                                // selected radio test control master. The first record that fails
                                // shows an error and blocks processing.
                                if (checkCardClearSiacRadioTest.Value) {
                                    foreach (var punchData in siacRadioTestPunches.Values) {
                                        var hasClearRadioStation = false;
                                        if (punchData.PunchStationMode == StationMode.Clear) {
                                            hasClearRadioStation = true;
                                        }
                                        if (punchData.PunchStationMode == StationMode.Check) {
                                            hasClearRadioStation = true;
                                        }
                                        if (punchData.PunchStationMode == StationMode.DControl) {
                                            if (punchData.ControlCode == 124) {
                                                hasClearRadioStation = true;
                                            }
                                        }
                                        if (punchRegMasterSiacRadioTest.Value.ContainsStationCourseMatch(PunchDataHelper.GetStationConfigCourse(punchData))) {
                                            hasClearRadioStation = true;
                                        }
                                        if (!hasClearRadioStation) {
                                            Application.ShowError(punchData.CardNumber.ToString() + " does not have clear radio memory!");
                                            displayProcessedPunch = false;
                                            break;
                                        }
                                    }
                                }
                                // The pending punch is copied before clearing, because clearing
                                // sets the field to null. The test state is reset whether or not
                                // the clear check passed.
                                var pendingPunch = punchPendingRadioTest;
                                ClearPendingSiacRadioTestPunches();
                                if (displayProcessedPunch) {
                                    Application.ClearMessages();
                                    ProcessPunch(pendingPunch);
                                }
                            }
                        }
                    }
                }
                if (punchPendingRadioTest == null) {
                    performSiacRadioTestMessage.Clear();
                    cancelSiacRadioTest.Visible = false;
                } else {
                    string messageText = "Perform SIAC Radio Test...";
                    {
                        if (siacRadioTestPunches.Count > 0) {
                            // The expected total is the largest TotalPunches among the stored
                            // records; with 2 records that each report 3, the text ends in "2/3".
                            var expectedPunchesTotal = 0;
                            foreach (var punchData in siacRadioTestPunches.Values) {
                                expectedPunchesTotal = System.Math.Max(expectedPunchesTotal, punchData.TotalPunches.Value);
                            }
                            performSiacRadioTestMessage.Text = messageText + " " + siacRadioTestPunches.Count + CardNumberDisplaySeparator + expectedPunchesTotal;
                        } else {
                            performSiacRadioTestMessage.Text = messageText;
                        }
                        cancelSiacRadioTest.Visible = true;
                    }
                }
            }
        }

        void CancelSiacRadioTest() {
            ClearPendingSiacRadioTestPunches();
        }

        /// <summary>
        /// Used by open, cancel, a new master punch and test completion; it does nothing outside
        /// radio test mode.
        /// </summary>
        protected void ClearPendingSiacRadioTestPunches() {
            if (siacRadioTest) {
                punchPendingRadioTest = null;
                siacRadioTestPunches.Clear();
            }
        }

        /// <summary>
        /// Summarises the active connection as display strings. The master port and mode come
        /// first, then the optional settings, and then the dongle port when the radio test is on.
        /// The RDO-only options are listed only when their controls are visible and set.
        /// </summary>
        protected string[] ConnectionInfo {
            get {
                List<string> connectionInfo = new List<string>();

                connectionInfo.Add(GetReader(0).ConnectedPort);
                connectionInfo.Add(CommonFunctions.FormatEnumName(stationMode.Value.ToString()));
                if (writeSafetyData.Value) { 
                    connectionInfo.Add("Write Safety Data");
                }
                if (stationMode.Value == StationMode.RDO) {
                    // The battery level is listed only for values above the enum's zero value.
                    if (MinimumSiacBatteryLevelVisible() && minimumSiacBatteryLevel.Value > 0) {
                        connectionInfo.Add("SIAC Battery " + CommonFunctions.FormatEnumName(minimumSiacBatteryLevel.Value.ToString()));
                    }
                    if (ClearCardVisible() && clearCard.Value) {
                        connectionInfo.Add("Clear SI-Cards");
                    }
                    if (CheckCardClearVisible() && checkCardClear.Value) {
                        connectionInfo.Add("Check SI-Cards Clear");
                    }
                    if (SwitchOnSiacVisible() && switchOnSiac.Value) {
                        connectionInfo.Add("Switch On SIACs");
                    }
                }

                if (siacRadioTest) {
                    connectionInfo.Add(GetReader(1).ConnectedPort);
                    if (checkCardClearSiacRadioTest.Value) {
                        connectionInfo.Add("Check SI-Cards Clear");
                    }
                }

                return connectionInfo.ToArray();
            }
        }

        /// <summary>
        /// Subclasses read this instead of the checkbox, so a forced value always wins over the
        /// user's setting.
        /// </summary>
        protected bool WriteSafetyData {
            get {
                return WriteSafetyDataForceValue ?? writeSafetyData.Value;
            }
        }

        /// <summary>
        /// True from the moment a master punch is held until its radio test completes, is cancelled
        /// or is replaced.
        /// </summary>
        protected bool WaitingForSiacRadioTest {
            get {
                return punchPendingRadioTest != null;
            }
        }

        /// <summary>
        /// Returning false drops the master punch without acknowledging it, processing it or
        /// starting a radio test for it.
        /// </summary>
        protected virtual bool CanProcessPunch(PunchData punch) {
            return true; //Override if station mode specific punches should not be saved.
        }

        protected delegate void AfterFinishRDOPunch(PunchData punch);
    }
}
