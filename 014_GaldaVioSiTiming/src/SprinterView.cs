/*
 * Shows sprinter times for one control master in a grid, each row pairing a sprinter time with a
 * card punch, and lets the operator correct the selected row. DelayedBuild creates the controls,
 * and OpenViewShowData resets them and fills the master list. The auto-refresh controller calls
 * Refresh, which locks the master choice on its first call and then refills the grid through
 * DoRefresh. Drilling into a row stores it in actionPunch, and ConfigureActions then shows two
 * action panels whose check boxes act as one radio group. Update runs DoDatabaseActions in a
 * transaction, and ActionPunchUpdated then clears the selection so both panels hide again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase.ManualValue;
using SprinterPunch = GaldaVio.SiTimingBase.NonDownloadPunch.SprinterPunch;
using PunchWave = GaldaVio.SiTimingBase.NonDownloadPunch.PunchWave;

namespace GaldaVio.SiTiming
{
    public partial class SprinterView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISearchView
    {
        /// <summary>
        /// Shown in large red text whenever auto-refresh is stopped, so the operator can see the
        /// grid is stale; StartStop toggles it.
        /// </summary>
        const string NotRunningLegend = "NOT REFRESHING!";

        /// <summary>
        /// Set once by the constructor; it switches on the "(Test)" name, the licence check in
        /// CanShowView, the test flag passed to TimeNowTimeOfDay, and performance logging.
        /// </summary>
        private bool testing;
        /// <summary>
        /// Created in OpenViewShowData only when testing. StartStop and DoRefresh use it only under
        /// the same flag, so it must exist before refresh starts.
        /// </summary>
        private PerformanceLogger logger;
        /// <summary>
        /// The grid row chosen for an action, or null when no action panel is open.
        /// ConfigureActions, ExtraValidation and DoDatabaseActions all read it, and DoRefresh
        /// highlights the row whose CombinedIDs match.
        /// </summary>
        private SprinterPunch actionPunch;
        private Label notRunningWarning;
        /// <summary>
        /// Holds only masters that have sprinter stations. It stays enabled until the first Refresh
        /// call disables it, and that Enabled flag is how Refresh and ConfigureActions tell whether
        /// refreshing has begun.
        /// </summary>
        private DropDownList<ControlMaster> sprinterMaster;
        private SpinBox maxRows;
        private CheckBox showDeleted;
        private CheckBox showOutOfSynch;
        private Grid<SprinterPunch> grid;
        private AutoRefreshController refresh;
        private Label manualPunchGroupLabel;
        private ManualPunchControl manualPunchControl;
        /// <summary>
        /// Every action check box from both panels is added here. The change handler in CreateRadio
        /// unchecks all other entries, so the two panels together behave as a single radio group.
        /// </summary>
        private List<CheckBox> radios;
        /// <summary>
        /// Only the sprinter panel's check boxes, so EnableUpdateButton can enable that panel's
        /// Update button on its own.
        /// </summary>
        private List<CheckBox> sprinterRadios;
        private DataLabel sprinterGroupTitle;
        private CheckBox sprinterDelete;
        private CheckBox sprinterInsertBelow;
        private TextBoxTime sprinterInsertBelowTime;
        private CheckBox sprinterInsertAbove;
        private TextBoxTime sprinterInsertAboveTime;
        private CheckBox sprinterModify;
        private TextBoxTime sprinterModifyTime;
        private CheckBox sprinterRestore;
        private Button sprinterUpdate;
        private Button sprinterCancel;
        /// <summary>
        /// Only the entry panel's check boxes; it is the counterpart of sprinterRadios for
        /// punchUpdate.
        /// </summary>
        private List<CheckBox> punchRadios;
        private DataLabel punchGroupTitle;
        private CheckBox punchDelete;
        private CheckBox punchInsertBelow;
        private TextBoxCardNumber punchInsertBelowCardNumber;
        private CheckBox punchInsertAbove;
        private TextBoxCardNumber punchInsertAboveCardNumber;
        private CheckBox punchMoveUp;
        private CheckBox punchMoveDown;
        private CheckBox punchRestore;
        private CheckBox punchManualTime;
        private TextBoxTime punchManualTimeEdit;
        private CheckBox punchManualTimeFromSprinter;
        private Button punchUpdate;
        private Button punchCancel;
        /// <summary>
        /// Builds the entry text used in the grid and the panel title. A bib appears only when the
        /// event uses bib numbers, e.g. bib 42 and name "A Runner" give "(42) - A Runner", or " - A
        /// Runner" without bibs. The result is empty when the row has no entry.
        /// </summary>
        private static string EntryToString(SprinterPunch sprinterPunch)
        {
            string result = string.Empty;
            EntryEvent entry = sprinterPunch.Entry;
            if (null != entry)
            {
                if (entry.Event.BibNumberApplies(false))
                    result += "(" + entry.BibNumberForDisplay(false).Number + ")";

                result += " - " + entry.Entry.NameForDisplay;
            }

            return result;
        }
        /// <summary>
        /// Only stores the test flag; the controls are created later in DelayedBuild.
        /// </summary>
        public SprinterView(SiTiming application, View parentView, bool testing)
            : base(application, parentView)
        {
            this.testing = testing;
        }
        /// <summary>
        /// Builds every control in two stacks. The top stack holds the warning, master list,
        /// options and grid; the bottom stack holds the refresh controller, the manual punch group
        /// and the two action panels. Visibility and values are set later by OpenViewShowData and
        /// ConfigureActions.
        /// </summary>
        protected override void DelayedBuild()
        {
            LayoutPanel topLayoutPanel;
            LayoutPanel lastLayoutPanel;
            LayoutPanel layoutPanel;

            topLayoutPanel = new LayoutPanel(this, false);
            this.notRunningWarning = new Label(topLayoutPanel);
            this.notRunningWarning.SetFont(Label.FontType.Big, Color.Red);
            this.notRunningWarning.Text = NotRunningLegend;

            this.sprinterMaster = new DropDownList<ControlMaster>(topLayoutPanel);

            layoutPanel = new LayoutPanel(topLayoutPanel, true);
            this.maxRows = new SpinBox(layoutPanel);
            this.maxRows.Text = "Max Rows to Show";
            // The numbers given to SetRange bound the row cap that DoRefresh reads through
            // maxRows.Value.
            this.maxRows.SetRange(100, 50, 5000, 50);
            this.showDeleted = new CheckBox(layoutPanel);
            this.showDeleted.Text = "Show Deleted?";
            this.showOutOfSynch = new CheckBox(layoutPanel);
            this.showOutOfSynch.Text = "Show if out of Synch?";

            // Six columns, matching the six titles and widths set in Refresh and the indexes 0 to
            // 5 that DoRefresh fills.
            this.grid = new Grid<SprinterPunch>(topLayoutPanel, 6);
            this.grid.DrillDownImage = "Action.gif";
            // The same handler serves drilling into a row and cancelling, since CancelActionPunch
            // and ActionPunchUpdated call it with null.
            this.grid.DrillDownDelegate = DrillDownOrCancel;
            this.grid.HideScrollBarsOnRefresh = false;


            lastLayoutPanel = new LayoutPanel(this, false);
            this.refresh = new AutoRefreshController(lastLayoutPanel, false, false);
            this.refresh.SetRange(1, 1, 15, 1);
            // Refresh is called by the controller; StartStop runs when refreshing starts or stops.
            this.refresh.Refresh = Refresh;
            this.refresh.StartStop = StartStop;

            new Label(lastLayoutPanel);


            layoutPanel = new LayoutPanel(lastLayoutPanel, false);
            layoutPanel.Border = true;
            this.manualPunchGroupLabel = new Label(layoutPanel);
            this.manualPunchGroupLabel.SetFont(Label.FontType.Title);
            this.manualPunchGroupLabel.Text = "Add Manual Punch by Bib Number";

            // The manual punch control builds its punch through CreateNonDownloadPunch once it has
            // a card number.
            this.manualPunchControl = new ManualPunchControl(this, layoutPanel, CreateNonDownloadPunch);

            new Label(lastLayoutPanel);



            // Both lists must exist before the first CreateRadio call, because CreateRadio adds to
            // them.
            this.radios = new List<CheckBox>();
            this.sprinterRadios = new List<CheckBox>();

            layoutPanel = new LayoutPanel(lastLayoutPanel, false);
            layoutPanel.Border = true;
            this.sprinterGroupTitle = new DataLabel(layoutPanel);
            this.sprinterGroupTitle.SetFont(Label.FontType.Title);
            // The true argument files these check boxes under sprinterRadios; the entry panel
            // below passes false.
            this.sprinterDelete = CreateRadio(layoutPanel, "Delete", true);
            LayoutPanel insertBelowLayoutPanel = new LayoutPanel(layoutPanel, true);
            this.sprinterInsertBelow = CreateRadio(insertBelowLayoutPanel, "Insert Below", true);
            this.sprinterInsertBelowTime = new TextBoxTime(insertBelowLayoutPanel);
            LayoutPanel insertAboveLayoutPanel = new LayoutPanel(layoutPanel, true);
            this.sprinterInsertAbove = CreateRadio(insertAboveLayoutPanel, "Insert Above", true);
            this.sprinterInsertAboveTime = new TextBoxTime(insertAboveLayoutPanel);
            LayoutPanel modifyLayoutPanel = new LayoutPanel(layoutPanel, true);
            this.sprinterModify = CreateRadio(modifyLayoutPanel, "Modify", true);
            this.sprinterModifyTime = new TextBoxTime(modifyLayoutPanel);
            this.sprinterRestore = CreateRadio(layoutPanel, "Restore", true);
            LayoutPanel buttonLayoutPanel = new LayoutPanel(layoutPanel, true);
            this.sprinterUpdate = new Button(buttonLayoutPanel);
            this.sprinterUpdate.SetImage("Save.gif");
            this.sprinterUpdate.Text = "Update";
            // Both Update buttons share UpdateActionPunch, because DoDatabaseActions only acts on
            // whichever check box is ticked.
            this.sprinterUpdate.ClickDelegate = UpdateActionPunch;
            this.sprinterCancel = new Button(buttonLayoutPanel);
            this.sprinterCancel.Text = "Cancel";
            this.sprinterCancel.ClickDelegate = CancelActionPunch;

            new Label(lastLayoutPanel);

            // Created here and not with the other lists, but still before the first CreateRadio
            // call that passes false.
            this.punchRadios = new List<CheckBox>();

            layoutPanel = new LayoutPanel(lastLayoutPanel, false);
            layoutPanel.Border = true;
            this.punchGroupTitle = new DataLabel(layoutPanel);
            this.punchGroupTitle.SetFont(Label.FontType.Title);
            this.punchDelete = CreateRadio(layoutPanel, "Delete", false);
            LayoutPanel insertBelowPanel = new LayoutPanel(layoutPanel, true);
            this.punchInsertBelow = CreateRadio(insertBelowPanel, "Insert Below", false);
            this.punchInsertBelowCardNumber = new TextBoxCardNumber(insertBelowPanel);
            this.punchInsertBelowCardNumber.Label = "SI-Card";
            LayoutPanel insertAbovePanel = new LayoutPanel(layoutPanel, true);
            this.punchInsertAbove = CreateRadio(insertAbovePanel, "Insert Above", false);
            this.punchInsertAboveCardNumber = new TextBoxCardNumber(insertAbovePanel);
            this.punchInsertAboveCardNumber.Label = "SI-Card";
            this.punchMoveUp = CreateRadio(layoutPanel, "Swap Up", false);
            this.punchMoveDown = CreateRadio(layoutPanel, "Swap Down", false);
            this.punchRestore = CreateRadio(layoutPanel, "Restore", false);

            LayoutPanel manualTimeLayoutPanel = new LayoutPanel(layoutPanel, true);
            // The text stays empty here. Refresh sets it from ManualValueName once the master is
            // known, so it names a start or a finish time.
            this.punchManualTime = CreateRadio(manualTimeLayoutPanel, string.Empty, false);
            this.punchManualTimeEdit = new TextBoxTime(manualTimeLayoutPanel);
            // Optional on purpose: an empty time passed to SetManualTime removes the entry's
            // manual value without adding a new one.
            this.punchManualTimeEdit.Required = false;
            this.punchManualTimeFromSprinter = CreateRadio(layoutPanel, "Manual From Sprinter", false);

            buttonLayoutPanel = new LayoutPanel(layoutPanel, true);
            this.punchUpdate = new Button(buttonLayoutPanel);
            this.punchUpdate.SetImage("Save.gif");
            this.punchUpdate.Text = "Update";
            this.punchUpdate.ClickDelegate = UpdateActionPunch;
            this.punchCancel = new Button(buttonLayoutPanel);
            this.punchCancel.Text = "Cancel";
            this.punchCancel.ClickDelegate = CancelActionPunch;
        }

        /// <summary>
        /// Creates one check box in an action panel and registers it in radios and in its panel's
        /// list. Its change handler clears every other checked box in both panels when this one is
        /// ticked, then calls ConfigureRadioSelection so the edit boxes and Update buttons follow
        /// the new choice.
        /// </summary>
        private CheckBox CreateRadio(LayoutBase layoutBase, string text, bool isSprinter)
        {
            CheckBox checkBox = new CheckBox(layoutBase);
            checkBox.Text = text;
            checkBox.ChangeDelegate = delegate {
                if (checkBox.Value)
                {
                    foreach (CheckBox radio in this.radios)
                    {
                        if (
                                radio.Value
                            &&
                                (radio != checkBox)
                        )
                            radio.Value = false;
                    }
                }

                // Runs on both ticking and unticking, so unticking disables the matching edit box
                // and may disable Update.
                ConfigureRadioSelection();
            };


            this.radios.Add(checkBox);
            if (isSprinter)
                this.sprinterRadios.Add(checkBox);
            else
                this.punchRadios.Add(checkBox);



            return checkBox;
        }
        /// <summary>
        /// Gives "Sprinter Monitor", or "Sprinter Monitor (Test)" in test mode.
        /// </summary>
        public override string GetName()
        {
            string result = "Sprinter Monitor";

            if (this.testing)
                result += " (Test)";

            return result;
        }
        /// <summary>
        /// Hidden when the event has no sprinter control master. In test mode it also needs a
        /// licence for the sprinter product. The base result can only be turned to false here,
        /// never to true.
        /// </summary>
        protected override bool CanShowView()
        {
            bool result = base.CanShowView();

            if (!this.DataTableCacheGet.Event.HasControlMasterSprinter)
                result = false;

            if (this.testing)
                if (!this.Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.GaldaVio_Sprinter))
                    result = false;

            return result;
        }
        /// <summary>
        /// Resets the view each time it opens: the warning shows, the master list is refilled and
        /// unlocked, and the manual punch control is hidden. Time boxes get the event's time-of-day
        /// format, card boxes get the allowed card types, and any open action is cleared.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            if (this.testing)
                this.logger = new PerformanceLogger();

            Event theEvent;

            theEvent = this.DataTableCacheGet.Event;

            // Refreshing has not started yet, so the warning starts out visible; StartStop hides
            // it.
            this.notRunningWarning.Visible = true;

            List <ControlMaster> sprinterMasters;

            sprinterMasters = new List<ControlMaster>();

            // Masters without sprinter stations are left out, because DoDatabaseActions reads
            // SprinterStations[0] from the chosen master.
            foreach (ControlMaster controlMaster in theEvent.ControlMasters)
                if (controlMaster.SprinterStations.Length > 0)
                    sprinterMasters.Add(controlMaster);

            this.sprinterMaster.SetDataDirect(sprinterMasters.ToArray());
            // Re-enabling the list lets the next Refresh call repeat its first-call setup for
            // whichever master is chosen.
            this.sprinterMaster.Enabled = true;

            this.showOutOfSynch.Value = true;

            ShowManualPunchControl(false);

            this.sprinterInsertBelowTime.TimeFormat = theEvent.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);
            this.sprinterInsertAboveTime.TimeFormat = theEvent.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);
            this.sprinterModifyTime.TimeFormat = theEvent.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);
            this.punchManualTimeEdit.TimeFormat = theEvent.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);

            this.punchInsertBelowCardNumber.CardTypesAllowed = theEvent.CardTypesAllowed;
            this.punchInsertAboveCardNumber.CardTypesAllowed = theEvent.CardTypesAllowed;

            // Clearing the row before ConfigureActions hides both action panels and resets all
            // check boxes.
            this.actionPunch = null;
            ConfigureActions();
        }
        /// <summary>
        /// With exactly one sprinter master there is nothing to choose, so it is selected and
        /// refreshing starts at once. With none or several, the operator picks a master and starts
        /// refreshing.
        /// </summary>
        protected override void OpenViewStartAction()
        {
            base.OpenViewStartAction();
            if (this.sprinterMaster.Data.Length == 1)
            {
                this.sprinterMaster.Value = this.sprinterMaster.Data[0].Data;
                this.refresh.Running = true;
            }
        }
        /// <summary>
        /// Called by the refresh controller. In test mode, stopping shows the timings DoRefresh
        /// logged while running.
        /// </summary>
        private void StartStop(bool nowRunning)
        {
            this.notRunningWarning.Visible = !nowRunning;

            if (
                    (nowRunning == false)
                &&
                    this.testing
            )
                this.Application.ShowMessage(this.logger.ShowPerformance());
        }
        /// <summary>
        /// Passes the view's search on to the manual punch control.
        /// </summary>
        public void Search()
        {
            this.manualPunchControl.Search();
        }
        /// <summary>
        /// Makes the punch for "Add Manual Punch by Bib Number". It uses the event's current time
        /// of day and the control code and mode of the master's first entry in Stations, and it is
        /// marked Inserted. It is not saved here.
        /// </summary>
        private NonDownloadPunch CreateNonDownloadPunch(int cardNumber)
        {
            NonDownloadPunch nonDownload;
            Event theEvent;
            PunchData punch;

            theEvent = this.DataTableCacheGet.Event;

            punch = new PunchData(cardNumber, PunchDateTime.ParseManualEntry(theEvent.TimeNowTimeOfDay(this.testing), theEvent), this.sprinterMaster.Value.Stations[0].ControlCode, this.sprinterMaster.Value.Stations[0].StationMode);
            punch.PunchStatus = PunchDataStatus.Inserted;

            nonDownload = new NonDownloadPunch(theEvent, punch);

            return nonDownload;
        }
        private string ManualValueName
        {
            get
            {
                // The name follows the kind of master, so start and finish masters read and write
                // their own manual value.
                return SprinterPunch.IsFinish(this.sprinterMaster.Value) ? "ManualFinishTime" : "ManualStartTime";
            }
        }
        /// <summary>
        /// The manual punch group shows only when asked for and when the event uses bib numbers.
        /// Otherwise the control is configured off. Showing it starts the control collecting input.
        /// </summary>
        private void ShowManualPunchControl(bool visible)
        {
            bool manualVisible = visible && this.DataTableCacheGet.Event.BibNumberApplies(false);
            this.manualPunchGroupLabel.Visible = manualVisible;
            if (!manualVisible)
                this.manualPunchControl.Configure(false);
            else
                this.manualPunchControl.StartCollecting();
        }
        /// <summary>
        /// Selects a row, or with null closes the action panels. When auto-refresh is stopped the
        /// grid is refreshed at once, so the highlight moves to the new row. ConfigureActions then
        /// rebuilds the panels inside RedrawSmoothly.
        /// </summary>
        private void DrillDownOrCancel(SprinterPunch punch)
        {
            this.actionPunch = punch;

            if (!this.refresh.Running)
                DoRefresh();

            RedrawSmoothly(() => ConfigureActions());
        }
        /// <summary>
        /// Rebuilds both action panels from actionPunch. Every check box is unchecked, and panels
        /// show only while a row is selected. Each action is enabled from the first punch of its
        /// wave: Delete and the edits need a punch that is not deleted, and Restore needs a deleted
        /// one. The manual time box is pre-filled from the entry's stored manual value.
        /// </summary>
        private void ConfigureActions()
        {
            // The manual punch control shows only after Refresh has locked the master, and only
            // while no row is selected, so it never sits beside an open action panel.
            ShowManualPunchControl(!this.sprinterMaster.Enabled && (this.actionPunch == null));

            foreach (CheckBox checkBox in this.radios)
            {
                checkBox.Visible = (this.actionPunch != null);
                // Clearing the values here means no stale choice carries over from the previously
                // selected row.
                checkBox.Value = false;
            }

            this.sprinterGroupTitle.Visible = (this.actionPunch != null);
            this.sprinterUpdate.Visible = (this.actionPunch != null);
            this.sprinterCancel.Visible = (this.actionPunch != null);
            this.punchGroupTitle.Visible = (this.actionPunch != null);
            this.punchUpdate.Visible = (this.actionPunch != null);
            this.punchCancel.Visible = (this.actionPunch != null);

            // Clearing the times lets ConfigureRadioSelection pre-fill them from the new row's
            // sprinter time when an action is ticked.
            this.sprinterInsertBelowTime.Value = null;
            this.sprinterInsertBelowTime.Required = false;
            this.sprinterInsertBelowTime.Visible = (this.actionPunch != null);

            this.sprinterInsertAboveTime.Value = null;
            this.sprinterInsertAboveTime.Required = false;
            this.sprinterInsertAboveTime.Visible = (this.actionPunch != null);

            this.sprinterModifyTime.Value = null;
            this.sprinterModifyTime.Required = false;
            this.sprinterModifyTime.Visible = (this.actionPunch != null);

            this.punchInsertAboveCardNumber.Value = null;
            this.punchInsertAboveCardNumber.Required = false;
            this.punchInsertAboveCardNumber.Visible = (this.actionPunch != null);

            this.punchInsertBelowCardNumber.Value = null;
            this.punchInsertBelowCardNumber.Required = false;
            this.punchInsertBelowCardNumber.Visible = (this.actionPunch != null);

            this.punchManualTimeEdit.Value = null;
            this.punchManualTimeEdit.Visible = (this.actionPunch != null);

            {
                Event theEvent;

                theEvent = this.DataTableCacheGet.Event;
                this.sprinterGroupTitle.Text = "Sprinter Time";
                // The title adds the sprinter time only when the row has one; a row with just a
                // card punch shows "Sprinter Time" alone.
                if ((this.actionPunch != null) && (this.actionPunch.SprinterTime != null))
                    this.sprinterGroupTitle.Text += " - " + theEvent.FormatTimespanTimeOfDay(TimeFormatType.Display, this.actionPunch.SprinterTime.PunchesInWave[0].CalculatedTimeOfDay, false);

                this.sprinterDelete.Enabled = (this.actionPunch != null) && (this.actionPunch.SprinterTime != null) && (this.actionPunch.SprinterTime.PunchesInWave[0].PunchStatus != PunchDataStatus.Deleted);
                this.sprinterInsertBelow.Enabled = (this.actionPunch != null) && (this.actionPunch.SprinterTime != null) && (this.actionPunch.SprinterTime.PunchesInWave[0].PunchStatus != PunchDataStatus.Deleted);
                this.sprinterInsertAbove.Enabled = (this.actionPunch != null) && (this.actionPunch.SprinterTime != null) && (this.actionPunch.SprinterTime.PunchesInWave[0].PunchStatus != PunchDataStatus.Deleted);
                this.sprinterModify.Enabled = (this.actionPunch != null) && (this.actionPunch.SprinterTime != null) && (this.actionPunch.SprinterTime.PunchesInWave[0].PunchStatus != PunchDataStatus.Deleted);
                this.sprinterRestore.Enabled = (this.actionPunch != null) && (this.actionPunch.SprinterTime != null) && (this.actionPunch.SprinterTime.PunchesInWave[0].PunchStatus == PunchDataStatus.Deleted);

                this.punchGroupTitle.Text = "Entry";
                if ((this.actionPunch != null) && (this.actionPunch.PunchTime != null))
                    this.punchGroupTitle.Text += " - " + theEvent.FormatTimespanTimeOfDay(TimeFormatType.Display, this.actionPunch.PunchTime.PunchesInWave[0].CalculatedTimeOfDay, false)+ " - " + this.actionPunch.PunchTime.PunchesInWave[0].CardNumber +" " + EntryToString(this.actionPunch);

                this.punchDelete.Enabled = (this.actionPunch != null) && (this.actionPunch.PunchTime != null) && (this.actionPunch.PunchTime.PunchesInWave[0].PunchStatus != PunchDataStatus.Deleted);
                // Inserting a punch next to this one is allowed even when it is deleted, unlike
                // the other punch actions.
                this.punchInsertAbove.Enabled = (this.actionPunch != null) && (this.actionPunch.PunchTime != null);
                this.punchInsertBelow.Enabled = (this.actionPunch != null) && (this.actionPunch.PunchTime != null);
                // "Swap Up" needs a next punch and "Swap Down" a prior one. DoDatabaseActions
                // swaps with NextPunch and PriorPunch, and the grid lists rows in reverse of the
                // order GetAllSprinterTimes returns.
                this.punchMoveUp.Enabled = (this.actionPunch != null) && (this.actionPunch.PunchTime != null) && (this.actionPunch.PunchTime.PunchesInWave[0].PunchStatus != PunchDataStatus.Deleted) && (this.actionPunch.NextPunch != null);
                this.punchMoveDown.Enabled = (this.actionPunch != null) && (this.actionPunch.PunchTime != null) && (this.actionPunch.PunchTime.PunchesInWave[0].PunchStatus != PunchDataStatus.Deleted) && (this.actionPunch.PriorPunch != null);
                this.punchRestore.Enabled = (this.actionPunch != null) && (this.actionPunch.PunchTime != null) && (this.actionPunch.PunchTime.PunchesInWave[0].PunchStatus == PunchDataStatus.Deleted);
                // A manual time belongs to the entry, so it needs a row whose punch is linked to
                // an entry.
                this.punchManualTime.Enabled = (this.actionPunch != null) && (this.actionPunch.PunchTime != null) && (this.actionPunch.Entry != null);


                if (
                        (this.actionPunch != null)
                    &&
                        (this.actionPunch.PunchTime != null)
                    &&
                        (this.actionPunch.Entry != null)
                )
                {
                    ManualValueTimeOfDay manualValue;

                    // ManualValueName chooses the start or finish value. A missing value, or one
                    // of another type, leaves the box empty.
                    manualValue = this.actionPunch.Entry.GetManualValue(this.ManualValueName) as ManualValueTimeOfDay;

                    if (null != manualValue)
                        this.punchManualTimeEdit.Value = manualValue.Value;
                }

                // Copying the sprinter time into the manual value needs a punch, an entry and a
                // sprinter time on the same row.
                this.punchManualTimeFromSprinter.Enabled = (this.actionPunch != null) && (this.actionPunch.PunchTime != null) && (this.actionPunch.Entry != null) && (this.actionPunch.SprinterTime != null);

                // Called last so the enabled and required states match the check boxes, which were
                // all cleared above.
                ConfigureRadioSelection();
            }
        }
        /// <summary>
        /// Makes each edit box enabled and required only while its own check box is ticked. The
        /// Update buttons are then re-checked. A sprinter time box that is empty when ticked is
        /// filled with the row's sprinter time as a starting point, e.g. 10:00:10 ready to adjust.
        /// </summary>
        private void ConfigureRadioSelection()
        {
            this.sprinterInsertBelowTime.Enabled = this.sprinterInsertBelow.Value;
            this.sprinterInsertBelowTime.Required = this.sprinterInsertBelow.Value;
            if (this.sprinterInsertBelow.Value)
            {
                if
                (
                    (!this.sprinterInsertBelowTime.Value.HasValue)
                &&
                    (this.actionPunch != null)
                &&
                    (this.actionPunch.SprinterTime != null)
                )
                    this.sprinterInsertBelowTime.Value = this.actionPunch.SprinterTime.PunchesInWave[0].CalculatedTimeOfDay;
            }

            this.sprinterInsertAboveTime.Enabled = this.sprinterInsertAbove.Value;
            this.sprinterInsertAboveTime.Required = this.sprinterInsertAbove.Value;
            if (this.sprinterInsertAbove.Value)
            {
                if (
                        (!this.sprinterInsertAboveTime.Value.HasValue)
                    &&
                        (this.actionPunch != null)
                    &&
                        (this.actionPunch.SprinterTime != null)
                )
                    this.sprinterInsertAboveTime.Value = this.actionPunch.SprinterTime.PunchesInWave[0].CalculatedTimeOfDay;
            }

            this.sprinterModifyTime.Enabled = this.sprinterModify.Value;
            this.sprinterModifyTime.Required = this.sprinterModify.Value;
            if (this.sprinterModify.Value)
            {
                if (
                        (!this.sprinterModifyTime.Value.HasValue)
                    &&
                        (this.actionPunch != null)
                    &&
                        (this.actionPunch.SprinterTime != null)
                )
                    this.sprinterModifyTime.Value = this.actionPunch.SprinterTime.PunchesInWave[0].CalculatedTimeOfDay;
            }

            EnableUpdateButton(this.sprinterRadios, this.sprinterUpdate);


            this.punchInsertAboveCardNumber.Enabled = this.punchInsertAbove.Value;
            this.punchInsertAboveCardNumber.Required = this.punchInsertAbove.Value;
            this.punchInsertBelowCardNumber.Enabled = this.punchInsertBelow.Value;
            this.punchInsertBelowCardNumber.Required = this.punchInsertBelow.Value;

            // Not made required, so an empty manual time stays valid and clears the value when
            // saved.
            this.punchManualTimeEdit.Enabled = this.punchManualTime.Value;

            EnableUpdateButton(this.punchRadios, this.punchUpdate);
        }
        /// <summary>
        /// Enables the button only if at least one check box in the list is ticked; an empty list
        /// leaves it disabled.
        /// </summary>
        private void EnableUpdateButton(List<CheckBox> radios, Button button)
        {
            bool someRadioSelected = false;
            foreach (CheckBox radio in radios)
                if (radio.Value)
                {
                    someRadioSelected = true;
                    break;
                }

            button.Enabled = someRadioSelected;
        }
        /// <summary>
        /// Adds range checks for the sprinter time actions to the base validation. Insert Below
        /// must fall between the prior sprinter time and the selected one. Insert Above must fall
        /// between the selected one and the next. Modify must fall between the prior and next
        /// times. With prior 10:00:05 and selected 10:00:10, an Insert Below time of 10:00:07
        /// passes and 10:00:12 fails. Equal times pass at every bound.
        /// </summary>
        protected override bool ExtraValidation()
        {
            bool validated;

            validated = base.ExtraValidation();

            if (
                    (this.actionPunch != null)
                &&
                    this.sprinterInsertBelow.Value
            )
            {
                // An empty time is not flagged here; ConfigureRadioSelection made the box required
                // when the action was ticked.
                if (
                        this.sprinterInsertBelowTime.Value.HasValue
                    &&
                        (
                            (this.sprinterInsertBelowTime.Value.Value < this.actionPunch.PriorSprinterTime)
                        ||
                            (this.sprinterInsertBelowTime.Value.Value > this.actionPunch.SprinterTime.PunchesInWave[0].CalculatedTimeOfDay)
                        )
                )
                {
                    this.sprinterInsertBelowTime.ValidationError = "You must enter a time that is less than or equal to the sprinter time selected, and greater than or equal to the one below.";
                    validated = false;
                }
            }

            if (
                    (this.actionPunch != null)
                &&
                    this.sprinterInsertAbove.Value
            )
            {
                if (
                        this.sprinterInsertAboveTime.Value.HasValue
                    &&
                        (
                            (this.sprinterInsertAboveTime.Value.Value < this.actionPunch.SprinterTime.PunchesInWave[0].CalculatedTimeOfDay)
                        ||
                            (this.sprinterInsertAboveTime.Value.Value > this.actionPunch.NextSprinterTime)
                        )
                )
                {
                    this.sprinterInsertAboveTime.ValidationError = "You must enter a time that is greater than or equal to the sprinter time selected, and less than or equal to the one above.";
                    validated = false;
                }
            }

            if (
                    (this.actionPunch != null)
                &&
                    this.sprinterModify.Value
            )
            {
                if (
                        this.sprinterModifyTime.Value.HasValue
                    &&
                        (
                            (this.sprinterModifyTime.Value.Value < this.actionPunch.PriorSprinterTime)
                        ||
                            (this.sprinterModifyTime.Value.Value > this.actionPunch.NextSprinterTime)
                        )
                )
                {
                    this.sprinterModifyTime.ValidationError = "You must enter a time that is between the sprinter times either side of the one selected.";
                    validated = false;
                }
            }

            return validated;
        }
        /// <summary>
        /// Replaces the entry's manual start or finish value. Any existing value is removed first,
        /// and a new one is added only when a time is given, so null just clears it. The entry is
        /// saved within the caller's transaction.
        /// </summary>
        private void SetManualTime(DataTransaction transaction, TimeSpan? time)
        {
            EntryEvent entryEvent;

            entryEvent = this.actionPunch.Entry;

            ManualValueTimeOfDay currentValue;

            currentValue = entryEvent.GetManualValue(this.ManualValueName) as ManualValueTimeOfDay;

            if (null != currentValue)
                entryEvent.RemoveManualValue(currentValue);

            if (time.HasValue)
            {
                currentValue = new ManualValueTimeOfDay();
                currentValue.Name = this.ManualValueName;
                currentValue.Value = time.Value;
                entryEvent.AddManualValue(currentValue);
            }

            entryEvent.Save(transaction, false);
        }
        /// <summary>
        /// Swaps the times of two punch waves. The first wave's time is read before ChangePunchTime
        /// changes that wave, so the second wave still gets the original time.
        /// </summary>
        private void SwapPunches(DataTransaction transaction, PunchWave x, PunchWave y)
        {
            PunchDateTime swap;

            swap = x.PunchesInWave[0].PunchDateTime;

            ChangePunchTime(transaction, x, y.PunchesInWave[0].PunchDateTime);
            ChangePunchTime(transaction, y, swap);
        }
        /// <summary>
        /// Moves every punch in a wave to a new time. Inserted punches are edited in place. Normal
        /// punches are kept but marked Deleted, and an Inserted copy is saved at the new time,
        /// linked to a card when SiCardShouldBe finds one. A deleted punch throws, which ends the
        /// action with an error.
        /// </summary>
        private void ChangePunchTime(DataTransaction transaction, PunchWave punchWave, PunchDateTime newTime)
        {
            foreach (NonDownloadPunch punch in punchWave.PunchesInWave)
            {
                switch (punch.PunchStatus)
                {
                    case PunchDataStatus.Deleted:
                        throw new ApplicationException("Can't move a deleted punch!");

                    case PunchDataStatus.Inserted:
                        punch.PunchDateTime = newTime;
                        punch.Save(transaction, false);
                        break;

                    case PunchDataStatus.Normal:
                        punch.PunchStatus = PunchDataStatus.Deleted;
                        punch.Save(transaction, false);

                        NonDownloadPunch insert;
                        
                        insert = new NonDownloadPunch(punch.Event, punch);
                        insert.PunchDateTime = newTime;
                        insert.PunchStatus = PunchDataStatus.Inserted;
                        insert.Save(transaction, false);

                        SiCard siCardShouldBe;

                        siCardShouldBe = SiCardNonDownloadPunch.SiCardShouldBe(insert);

                        if (null != siCardShouldBe)
                        {
                            SiCardNonDownloadPunch siCardNonDownload;

                            siCardNonDownload = new SiCardNonDownloadPunch(siCardShouldBe, insert);
                            siCardNonDownload.Save(transaction, false);
                        }
                        break;
                }
            }
        }

        private void CancelActionPunch()
        {
            // This discards any action and returns us.
            DrillDownOrCancel(null);
        }
        /// <summary>
        /// Called by the refresh controller. The first call after the view opens locks the master
        /// list, names the manual time action, shows the manual punch control, and sets the grid
        /// titles and widths for a start or finish master. Every call then refills the grid.
        /// </summary>
        private bool Refresh(bool fromTimer)
        {
            if (this.sprinterMaster.Enabled)
            {
                this.sprinterMaster.Enabled = false;

                this.punchManualTime.Text = CommonFunctions.FormatEnumName(this.ManualValueName);
                ShowManualPunchControl(true);

                this.grid.SetTitles(new string[] { string.Empty, string.Empty, "Sprinter Time", "Punch Time", "Entry", SprinterPunch.IsFinish(this.sprinterMaster.Value) ? "Finish Time" : "Start Time" });

                int eachColumn;
                // Wider time columns, 100 rather than 80, make room when the event shows a date
                // with each time of day.
                eachColumn = this.DataTableCacheGet.Event.NeedDateOnTimeOfDay ? 100 : 80;
                this.grid.setColumnWidths(new int[] { 70, 30, eachColumn, eachColumn, 200, 250 });
            }

            DoRefresh();

            return false;
        }
        /// <summary>
        /// Refills the grid for the chosen master, or empties it when none is chosen. Rows are
        /// listed in reverse of the order GetAllSprinterTimes returns, and filling stops once
        /// maxRows rows are added. Deleted punches are included only when "Show Deleted?" is
        /// ticked. In test mode the time taken is logged, measured with the event clock.
        /// </summary>
        private void DoRefresh()
        {
            List<Grid<SprinterPunch>.GridRow> rows;

            rows = new List<Grid<SprinterPunch>.GridRow>();

            if (null != this.sprinterMaster.Value)
            {
                Event theEvent;

                theEvent = this.DataTableCacheGet.Event;
                TimeSpan startTime;

                startTime = theEvent.TimeNowTimeOfDay(this.testing);
                SprinterPunch[] sprinterPunches;

                sprinterPunches = NonDownloadPunch.GetAllSprinterTimes(this.sprinterMaster.Value, this.showDeleted.Value, null);

                Array.Reverse(sprinterPunches);

                foreach (SprinterPunch sprinterPunch in sprinterPunches)
                {
                    string[] columns;
                    Color[] foreColours;
                    Color[] backColours;
                    int eachColumn;

                    columns = new string[this.grid.getColumnCount()];
                    foreColours = new Color[this.grid.getColumnCount()];
                    backColours = new Color[this.grid.getColumnCount()];

                    // Every cell starts in the enabled colours; status, out-of-synch and selection
                    // colours are applied over them below.
                    for (eachColumn = 0; eachColumn < this.grid.getColumnCount(); eachColumn++)
                    {
                        foreColours[eachColumn] = WinApplication.ForeColourEnabled;
                        backColours[eachColumn] = WinApplication.BackColourEnabled;
                    }

                    columns[0] = "Actions";
                    if (sprinterPunch.SprinterTime != null)
                    {
                        columns[2] = theEvent.FormatTimespanTimeOfDay(TimeFormatType.Display, sprinterPunch.SprinterTime.PunchesInWave[0].CalculatedTimeOfDay, false);
                        // The time takes the colour of its punch status, so inserted or deleted
                        // punches stand out.
                        foreColours[2] = PunchDataHelper.StatusColour(sprinterPunch.SprinterTime.PunchesInWave[0].PunchStatus);
                    }
                    if (sprinterPunch.PunchTime != null)
                    {
                        columns[3] = theEvent.FormatTimespanTimeOfDay(TimeFormatType.Display, sprinterPunch.PunchTime.PunchesInWave[0].CalculatedTimeOfDay, false);
                        foreColours[3] = PunchDataHelper.StatusColour(sprinterPunch.PunchTime.PunchesInWave[0].PunchStatus);

                        // The card number of the wave's first punch, then the bib and name from
                        // EntryToString.
                        columns[4] = sprinterPunch.PunchTime.PunchesInWave[0].CardNumber + " " + EntryToString(sprinterPunch);

                        EntryEvent entryEvent;

                        entryEvent = sprinterPunch.Entry;
                        if (
                                (null != entryEvent)
                            &&
                                entryEvent.GotResultData
                        )
                        {
                            // Column 5 lists the time sources stored on the entry's result split
                            // for the start or finish control, matching the master type.
                            int controlNumberToFind = SprinterPunch.IsFinish(this.sprinterMaster.Value) ? CourseControl.FinishControlNumber : CourseControl.StartControlNumber;

                            foreach (StoredSplit storedSplit in entryEvent.Result.Splits)
                            {
                                if (
                                        storedSplit.CourseControlNumber.HasValue
                                    &&
                                        (storedSplit.CourseControlNumber.Value == controlNumberToFind)
                                )
                                {
                                    List<string> sources;

                                    sources = new List<string>();
                                    foreach (StoredTimeSource storedTimeSource in storedSplit.TimeSources)
                                        if (storedTimeSource.Found)
                                        {
                                            // Each found source reads as its formatted source name
                                            // and time, and the sources are joined with "; ".
                                            sources.Add(CommonFunctions.FormatEnumName(storedTimeSource.Source.ToString())+" "+ entryEvent.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, storedTimeSource.Time, false));
                                            // A manual time among the sources colours the column
                                            // like an inserted punch, to flag a hand-entered
                                            // result.
                                            if (storedTimeSource.Source == TimePrecedence.Manual)
                                                foreColours[5] = PunchDataHelper.StatusColour(PunchDataStatus.Inserted);
                                        }
                                    columns[5] = string.Join("; ", sources.ToArray());
                                    break;
                                }
                            }
                        }
                    }
                    if (
                            this.showOutOfSynch.Value
                        &&
                            sprinterPunch.OutOfSynch
                    )
                    {
                        // Shown only when "Show if out of Synch?" is ticked and the row reports it
                        // is out of synch.
                        columns[1] = "!!!!!";
                        foreColours[1] = System.Drawing.Color.Red;
                    }

                    // Rows are matched by CombinedIDs rather than by object, because each refresh
                    // builds new SprinterPunch objects.
                    if (
                            (this.actionPunch != null)
                        &&
                            (this.actionPunch.CombinedIDs == sprinterPunch.CombinedIDs)
                    )
                        for (eachColumn = 0; eachColumn < backColours.Length; eachColumn++)
                            backColours[eachColumn] = SelectedColour;

                    rows.Add(new Grid<SprinterPunch>.GridRow(columns, foreColours, backColours, sprinterPunch));

                    // The cap is checked after adding, so exactly maxRows rows are shown when more
                    // are available.
                    if (rows.Count >= this.maxRows.Value)
                        break;
                }

                // Measure performance.
                if (this.testing)
                {
                    TimeSpan endTime;

                    endTime = theEvent.TimeNowTimeOfDay(this.testing) - startTime;

                    this.logger.LogPerformance(endTime);
                }
            }

            this.grid.SetData(rows.ToArray());
        }
        /// <summary>
        /// Applies each ticked action to the selected row inside the caller's transaction.
        /// CreateRadio's handler unchecks the others, so normally one branch runs. Deleting removes
        /// inserted punches outright and only marks others Deleted, which Restore can undo. New
        /// sprinter times use card number 0 and the master's first sprinter station.
        /// </summary>
        private void DoDatabaseActions(DataTransaction transaction)
        {
            Event theEvent;

            theEvent = this.DataTableCacheGet.Event;

            if (this.sprinterDelete.Value)
            {
                foreach (NonDownloadPunch nonDownload in this.actionPunch.SprinterTime.PunchesInWave)
                {
                    if (nonDownload.PunchStatus == PunchDataStatus.Inserted)
                        nonDownload.Delete(transaction, false);
                    else
                    {
                        nonDownload.PunchStatus = PunchDataStatus.Deleted;
                        nonDownload.Save(transaction, false);
                    }
                }
            }

            if (this.sprinterInsertBelow.Value)
            {
                NonDownloadPunch nonDownload;

                // ExtraValidation has already bounded this time between the prior and selected
                // sprinter times.
                nonDownload = new NonDownloadPunch(theEvent, new PunchData(0, PunchDateTime.ParseManualEntry(this.sprinterInsertBelowTime.Value.Value, theEvent), this.sprinterMaster.Value.SprinterStations[0].ControlCode, this.sprinterMaster.Value.SprinterStations[0].StationMode));
                nonDownload.PunchStatus = PunchDataStatus.Inserted;
                nonDownload.Save(transaction, false);
            }

            if (this.sprinterInsertAbove.Value)
            {
                NonDownloadPunch nonDownload;

                nonDownload = new NonDownloadPunch(theEvent, new PunchData(0, PunchDateTime.ParseManualEntry(this.sprinterInsertAboveTime.Value.Value, theEvent), this.sprinterMaster.Value.SprinterStations[0].ControlCode, this.sprinterMaster.Value.SprinterStations[0].StationMode));
                nonDownload.PunchStatus = PunchDataStatus.Inserted;
                nonDownload.Save(transaction, false);
            }

            if (this.sprinterModify.Value)
            {
                PunchDateTime time;

                time = PunchDateTime.ParseManualEntry(this.sprinterModifyTime.Value.Value, theEvent);

                // Inserted punches are edited in place. Other punches are kept but marked Deleted,
                // and an Inserted copy carries the new time.
                foreach (NonDownloadPunch nonDownload in this.actionPunch.SprinterTime.PunchesInWave)
                {
                    if (nonDownload.PunchStatus == PunchDataStatus.Inserted)
                    {
                        nonDownload.PunchDateTime = time;
                        nonDownload.Save(transaction, false);
                    }
                    else 
                    {
                        nonDownload.PunchStatus = PunchDataStatus.Deleted;
                        nonDownload.Save(transaction, false);

                        NonDownloadPunch insert;

                        insert = new NonDownloadPunch(theEvent, nonDownload);
                        insert.PunchStatus = PunchDataStatus.Inserted;
                        insert.PunchDateTime = time;
                        insert.Save(transaction, false);
                    }
                }
            }

            if (this.sprinterRestore.Value)
            {
                foreach (NonDownloadPunch nonDownload in this.actionPunch.SprinterTime.PunchesInWave)
                {
                    nonDownload.PunchStatus = PunchDataStatus.Normal;
                    nonDownload.Save(transaction, false);
                }
            }

            if (this.punchDelete.Value)
            {
                foreach (NonDownloadPunch nonDownload in this.actionPunch.PunchTime.PunchesInWave)
                {
                    if (nonDownload.PunchStatus == PunchDataStatus.Inserted)
                    {
                        SiCardNonDownloadPunch siCardPunch;

                        // An inserted punch may be linked to a card record, and that link is
                        // deleted along with it.
                        siCardPunch = this.actionPunch.PunchTime.GetSiCardNonDownloadPunch(nonDownload);
                        if (null != siCardPunch)
                            siCardPunch.Delete(transaction, false);

                        nonDownload.Delete(transaction, false);
                    }
                    else
                    {
                        nonDownload.PunchStatus = PunchDataStatus.Deleted;
                        nonDownload.Save(transaction, false);
                    }
                }
            }

            if (this.punchInsertAbove.Value)
            {
                NonDownloadPunch punchWave;

                // The new punch sits one second after the wave's last punch and shares its memory
                // slot, e.g. 10:15:30 gives 10:15:31.
                punchWave = this.actionPunch.PunchTime.PunchesInWave[this.actionPunch.PunchTime.PunchesInWave.Length - 1];

                NonDownloadPunch nonDownload;

                nonDownload = new NonDownloadPunch(theEvent, new PunchData(punchInsertAboveCardNumber.Value.Value, PunchDateTime.ParseManualEntry(punchWave.CalculatedTimeOfDay.Value + TimeSpan.FromSeconds(1d), theEvent), this.sprinterMaster.Value.SprinterStations[0].ControlCode, this.sprinterMaster.Value.SprinterStations[0].StationMode));
                nonDownload.PunchStatus = PunchDataStatus.Inserted;
                if (punchWave.MemorySlot.HasValue)
                    nonDownload.MemorySlot = punchWave.MemorySlot.Value;
                nonDownload.Save(transaction, false);

                SiCard siCardShouldBe;

                siCardShouldBe = SiCardNonDownloadPunch.SiCardShouldBe(nonDownload);

                if (null != siCardShouldBe)
                {
                    SiCardNonDownloadPunch siCardNonDownload;

                    siCardNonDownload = new SiCardNonDownloadPunch(siCardShouldBe, nonDownload);
                    siCardNonDownload.Save(transaction, false);
                }
            }

            if (this.punchInsertBelow.Value)
            {
                NonDownloadPunch punchWave;

                // The new punch sits one second before the wave's first punch, e.g. 10:15:30 gives
                // 10:15:29.
                punchWave = this.actionPunch.PunchTime.PunchesInWave[0];

                NonDownloadPunch nonDownload;

                nonDownload = new NonDownloadPunch(theEvent, new PunchData(punchInsertBelowCardNumber.Value.Value, PunchDateTime.ParseManualEntry(punchWave.CalculatedTimeOfDay.Value - TimeSpan.FromSeconds(1d), theEvent), this.sprinterMaster.Value.SprinterStations[0].ControlCode, this.sprinterMaster.Value.SprinterStations[0].StationMode));
                nonDownload.PunchStatus = PunchDataStatus.Inserted;
                if (punchWave.MemorySlot.HasValue)
                    nonDownload.MemorySlot = punchWave.MemorySlot.Value - 1; // One before the other one.
                nonDownload.Save(transaction, false);

                SiCard siCardShouldBe;

                siCardShouldBe = SiCardNonDownloadPunch.SiCardShouldBe(nonDownload);

                if (null != siCardShouldBe)
                {
                    SiCardNonDownloadPunch siCardNonDownload;

                    siCardNonDownload = new SiCardNonDownloadPunch(siCardShouldBe, nonDownload);
                    siCardNonDownload.Save(transaction, false);
                }
            }

            // NextPunch and PriorPunch are non-null here, because ConfigureActions enables these
            // actions only when they exist.
            if (this.punchMoveUp.Value)
                SwapPunches(transaction, this.actionPunch.PunchTime, this.actionPunch.NextPunch);

            if (this.punchMoveDown.Value)
                SwapPunches(transaction, this.actionPunch.PunchTime, this.actionPunch.PriorPunch);

            if (this.punchRestore.Value)
            {
                foreach (NonDownloadPunch nonDownload in this.actionPunch.PunchTime.PunchesInWave)
                {
                    nonDownload.PunchStatus = PunchDataStatus.Normal;
                    nonDownload.Save(transaction, false);
                }
            }

            if (this.punchManualTime.Value)
                SetManualTime(transaction, this.punchManualTimeEdit.Value);

            // Copies the first sprinter punch's time into the entry's manual start or finish
            // value.
            if (this.punchManualTimeFromSprinter.Value)
                SetManualTime(transaction, this.actionPunch.SprinterTime.PunchesInWave[0].CalculatedTimeOfDay);
        }
        /// <summary>
        /// The checked action is saved in one transaction; afterwards the action panels close.
        /// </summary>
        private void UpdateActionPunch()
        {
            RunTransactionShowError(DoDatabaseActions, ActionPunchUpdated);
        }
        /// <summary>
        /// Runs after the update succeeds; clearing the selection hides both action panels and
        /// re-enables the manual punch control.
        /// </summary>
        private void ActionPunchUpdated()
        {
            DrillDownOrCancel(null);
        }
        
        /// <summary>
        /// Background colour DoRefresh gives every cell of the selected row.
        /// </summary>
        private static readonly Color SelectedColour = Color.Aqua;
    }
}
