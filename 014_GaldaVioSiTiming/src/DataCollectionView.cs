/*
 * Builds the Data Collection branch of the navigation tree. The top view registers three child
 * views, and each child registers its own task views in the order they appear. Only the downloads
 * child has content of its own. It hides itself for events with no downloads, and each time it is
 * shown it rebuilds warnings about missing classes, control masters without a code, and missing or
 * non-stop RDO control masters. Its buttons recreate default RDO or PRN control masters inside a
 * transaction, after which the warnings and the navigation panel are refreshed.
 */
using System.Windows.Forms;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.GPS;
using GaldaVio.Data;
using GaldaVio.Constants;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using Button = GaldaVio.WinBase.Button;
using Label = GaldaVio.WinBase.Label;
using View = GaldaVio.WinBase.View;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Container view with no content of its own: DelayedBuild is empty, and everything it offers
    /// comes from the three child views registered in the constructor.
    /// </summary>
    public class DataCollectionView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        #region Private Methods

        public DataCollectionView(SiTiming application, View parentView)
            : base(application, parentView)
        {
            // The three branches are registered in this order: downloads, punch collection, then
            // management. Each is a private nested class below.
            AddToNavigationPanel(new DownloadsView(application, this));
            AddToNavigationPanel(new CollectPunchesView(application, this));
            AddToNavigationPanel(new ManagementView(application, this));
        }

        /// <summary>
        /// Nothing to build, because this view only groups its children.
        /// </summary>
        protected override void DelayedBuild()
        {

        }

        public override string GetName()
        {
            return "Data Collection";
        }

        #endregion

        #region SubSubViews

        /// <summary>
        /// Downloads branch, which shows warnings and create buttons as well as registering its
        /// task views. The label and button fields stay null until DelayedBuild runs and are then
        /// reused on every refresh.
        /// </summary>
        private class DownloadsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>,
                                      IEventInProgressView
        {
            #region Private Fields

            private Label coursesLabel;
            private Label noRDOLabel;
            private Button createRDO;
            private Button createPRN;

            #endregion

            #region Public Methods

            public DownloadsView(SiTiming application, View parentView)
                : base(application, parentView)
            {
                AddToNavigationPanel(new DownloadCardView(application, this));
                AddToNavigationPanel(new DownloadCardViewSelfService(application, this));
                AddToNavigationPanel(new DongleDownloadCardView(application, this));
                AddToNavigationPanel(new TeamResultSheetViews.DownloadTeamResultSheetView(application, this));
                // The same view type is registered twice, once with false and once with true,
                // giving two separate entries. The DripFeederView entries below follow the same
                // pattern.
                AddToNavigationPanel(new DownloadStationView(application, this, false));
                AddToNavigationPanel(new DownloadStationView(application, this, true));
                AddToNavigationPanel(new UnidentifiedDownloadAllocationView(application, this));
                AddToNavigationPanel(new DownloadPrintoutStationBackupView(application, this));
                AddToNavigationPanel(new CardDataDumpView(application, this));
                AddToNavigationPanel(new DripFeederView(application, this, true, true));
                AddToNavigationPanel(new DripFeederView(application, this, true, false));
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// Builds the controls once. Texts that depend on the event, namely the RDO warning and
            /// the RDO button caption, are left unset here and filled in by RefreshWarnings.
            /// </summary>
            protected override void DelayedBuild()
            {
                coursesLabel = new Label(this);
                coursesLabel.SetFont(Label.FontType.Default, Color.Red);
                coursesLabel.Text = "Courses/Classes have not been set-up.";
                noRDOLabel = new Label(this);
                noRDOLabel.SetFont(Label.FontType.Default, Color.Red);
                // The two create buttons share one layout panel rather than sitting directly on
                // this view.
                LayoutPanel panel = new LayoutPanel(this, true);
                createRDO = new Button(panel);
                createRDO.ClickDelegate = CreateRDO;
                createPRN = new Button(panel);
                createPRN.Text = "Create PRN";
                createPRN.ClickDelegate = CreatePRN;
            }

            /// <summary>
            /// The Zero check overrides the base result, so an event with no downloads hides this
            /// whole branch even when the base would show it. Any other NumberDownloads value keeps
            /// the base decision.
            /// </summary>
            protected override bool CanShowView()
            {
                bool canShow = base.CanShowView();
                if (DataTableCacheGet.Event.NumberDownloads == NumberDownloads.Zero)
                {
                    canShow = false;
                }

                return canShow;
            }

            protected override bool OpenViewFromChildReshowData
            {
                get { return true; }
            }

            /// <summary>
            /// Warnings are recomputed on each open, after the base has shown its data.
            /// </summary>
            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();
                RefreshWarnings();
            }

            /// <summary>
            /// Refreshes the cache first so the checks use current event data. It uses the controls
            /// created in DelayedBuild, so it must not run before that.
            /// </summary>
            private void RefreshWarnings()
            {
                DataTableCacheRefresh();
                Event ev = DataTableCacheGet.Event;
                // The courses warning appears only when the event has no classes at all.
                coursesLabel.Visible = (Class.GetClassesForEvent(ev).Length == 0);
                ControlMasterSet set = new ControlMasterSet(ev, new StationMode[] { StationMode.RDO, StationMode.PRN });
                // The missing-code error is shown as a message but does not stop the rest of the
                // refresh.
                if (set.NeedNoCodeError)
                {
                    Application.ShowError(@"There is at least one Control Masters listed which " +
                        @"has no code. It is not recommended to continue as this could cause data to " +
                        @"be associated with the incorrect Control Master.");
                }
                // Only the None and NoStop statuses produce a warning text. Every other status
                // clears it, and the text then drives the visibility settings below.
                switch (ev.GetControlMasterRdoStatus())
                {
                    case ControlMasterRdoStatus.None:
                        noRDOLabel.Text = @"No RDO control masters exist. " +
                            @"You must have at least one to download SI-Card data.";
                        break;
                    case ControlMasterRdoStatus.NoStop:
                        noRDOLabel.Text = @"RDO control master(s) exist but none are stop controls. " +
                            @"All participants will remain active.";
                        break;
                    default:
                        noRDOLabel.Text = string.Empty;
                        break;
                }                
                // Label and RDO button visibility follow the text, so clearing the text in the
                // default case hides both.
                noRDOLabel.Visible = !string.IsNullOrEmpty(noRDOLabel.Text);
                createRDO.Visible = noRDOLabel.Visible;
                // The caption plural follows the event: NumberDownloads.Multiple gives "Create
                // RDOs", and any other value gives "Create RDO".
                createRDO.Text = @"Create RDO" + (ev.NumberDownloads == NumberDownloads.Multiple ? @"s" : string.Empty);
                // PRN creation is offered only when the RDO warning is visible and the event has
                // exactly one download.
                createPRN.Visible = noRDOLabel.Visible && ev.NumberDownloads == NumberDownloads.One;
            }
            /// <summary>
            /// Handler for the RDO button, recreating RDO-mode control masters.
            /// </summary>
            private void CreateRDO()
            {
                CreateRdoInternal(StationMode.RDO);
            }
            private void CreatePRN()
            {
                CreateRdoInternal(StationMode.PRN);
            }
            /// <summary>
            /// Shared by both buttons. The mode selects which default control masters are recreated
            /// and the short name used in the question and the message.
            /// </summary>
            private void CreateRdoInternal(StationMode mode)
            {
                // Nothing happens unless the user confirms the question.
                Application.ShowQuestion(
                    "Recreate default " + StationModeConstants.GetStationModeShort(mode) + " control master(s)?",
                    delegate ()
                    {
                        // The cache is refreshed after the user confirms and before the
                        // transaction, so the event used is current at that moment.
                        DataTableCacheRefresh();
                        RunTransactionShowError(
                            delegate (DataTransaction transaction)
                            {
                                // The first delegate does the database work with the transaction;
                                // the second handles the user-facing follow-up.
                                DataTableCacheGet.Event.CreateDefaultControlMasters(transaction, mode);
                            },
                            delegate ()
                            {
                                Application.ShowMessage(StationModeConstants.GetStationModeShort(mode) + "(s) created.");
                                // Warnings are rebuilt because the new control masters change the
                                // RDO status they are computed from.
                                RefreshWarnings();
                                Application.RefreshNavigationPanelAndToolbar();
                            }
                            );
                    }
                    );
            }
            public override string GetName()
            {
                return "Downloads";
            }

            #endregion
        }

        /// <summary>
        /// Punch-collection branch, a container with no content of its own.
        /// </summary>
        private class CollectPunchesView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
        {
            #region Public Methods

            public CollectPunchesView(SiTiming application, View parentView)
                : base(application, parentView)
            {
                AddToNavigationPanel(new ReadBackupPunchDataView(application, this, true));
                AddToNavigationPanel(new ReadBackupPunchDataView(application, this, false));
                AddToNavigationPanel(new ReadRadioControlView(application, this, false));
                AddToNavigationPanel(new ReadRadioControlView(application, this, true));
                AddToNavigationPanel(new TelemetryDevicesView(application, this));
                // One receiver-pull view is added per device type, in the order
                // StandardOrder(false) returns.
                foreach (TelemetryDevice.DeviceType deviceType in TelemetryDevice.StandardOrder(false))
                {
                    AddToNavigationPanel(new TelemetryReceiverPullView(application, this, deviceType));
                }
                AddToNavigationPanel(new TelemetryDeviceStatusView(application, this));
                AddToNavigationPanel(new SirapListenerView(application, this));
                AddToNavigationPanel(new SprinterView(application, this, false));
                AddToNavigationPanel(new SprinterView(application, this, true));
                AddToNavigationPanel(new BeaconMiniMassStartMonitorView(application, this));
                AddToNavigationPanel(new MapRunApiReaderView(application, this));
                AddToNavigationPanel(new DripFeederView(application, this, false, true));
            }

            #endregion

            #region Private Methods

            protected override void DelayedBuild()
            {

            }

            public override string GetName()
            {
                return "Collect Punches";
            }

            #endregion
        }

        /// <summary>
        /// Management branch. It only registers task views, and DelayedBuild is empty.
        /// </summary>
        private class ManagementView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
        {
            #region Public Methods

            public ManagementView(SiTiming application, View parentView)
                : base(application, parentView)
            {
                AddToNavigationPanel(new ManageDownloadsView(application, this));
                AddToNavigationPanel(new ManagePunchesView(application, this));
                AddToNavigationPanel(new ManualPunchView(application, this));
                AddToNavigationPanel(new ExportPunchDataView(application, this));
                AddToNavigationPanel(new ImportManualPunchesView(application, this));
                AddToNavigationPanel(new ImportTestDataView(application, this));
                AddToNavigationPanel(new ExportTestDataView(application, this));
                AddToNavigationPanel(new DataSerialiseView(application, this));
                AddToNavigationPanel(new DataDeserialiseView(application, this));
                AddToNavigationPanel(new AddSerialisedDownloadView(application, this));
                AddToNavigationPanel(new SplitsPrintSerialView(application, this, false));
                AddToNavigationPanel(new SplitsPrintSerialView(application, this, true));
                AddToNavigationPanel(new SplitsPrintManualView(application, this));
                AddToNavigationPanel(new PrintCertificateManualView(application, this));
                AddToNavigationPanel(new PrintManualPunchesView(application, this));
                AddToNavigationPanel(new DeleteAllSiDataView(application, this));
                AddToNavigationPanel(new ExportSiacStatusDataView(application, this));
                AddToNavigationPanel(new ImportFinishLynxResultsViewIndividual(application, this));
                AddToNavigationPanel(new ImportFinishLynxResultsViewRelay(application, this));
            }

            #endregion

            #region Private Methods

            protected override void DelayedBuild()
            {

            }

            public override string GetName()
            {
                return "Management";
            }

            #endregion
        }

        #endregion
    }
}
