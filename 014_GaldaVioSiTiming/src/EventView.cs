/*
 * Shows the overview screen for one event, whose data comes from the cached event behind the base
 * view. The constructor registers the event's child views in the navigation panel and builds a
 * Workflow that can reload through LoadWorkflow. Opening the view records the event as the last
 * one used in the INI settings, hides the workflow tree and fills in the statistics. Both
 * recalculation actions, and the automatic recalculation after the update check, finish in
 * AfterRecalc. The single/combined toggle only saves after the user confirms the question.
 */
namespace GaldaVio.SiTiming
{
    using GaldaVio.WinBase;
    using System;
    using System.Runtime.CompilerServices;

    public partial class EventView : EventViewBase<DataTableCacheGetEvent>, IHomeView, IRefreshView, IDeleteSubView
    {
        /// <summary>
        /// Exposed through DeleteView for the delete sub-view interface rather than being added to
        /// the navigation panel.
        /// </summary>
        private DeleteEventView deleteView;
        /// <summary>
        /// Built with LoadWorkflow as its reload callback and handed the entries list plus two
        /// views for handling downloads and punches.
        /// </summary>
        private Workflow workflow;
        private DataLabel eventStatus;
        private DataLabel statsEntryEvent;
        private DataLabel statsSiCard;
        private Label majorEventLicenceRequired;
        private Label nameStyleWarning;
        private Button showWorkflow;
        private Tree workflowTree;

        public EventView(SiTiming application, CombinedEventView parentView, RestoreView<SiTiming, GaldaVio.SiTimingBase.SiTimingDatabase, DataTableCacheGetSingleton>.AfterRestoreDelegate afterCopyDelegate) : base(application, parentView, false, afterCopyDelegate)
        {
            this.deleteView = new DeleteEventView(application, this);
            base.AddToNavigationPanel(new ModifyEventInCombinedEventView(application, this));
            base.AddToNavigationPanel(new ModifySingleEventView(base.Application, this));
            this.AddCombinedEventViewsToNavigationPanel();
            base.AddToNavigationPanel(new CoursesView(application, this));
            // Kept in a local because the same instance is both added to the navigation panel and
            // passed to the Workflow.
            ListEntriesView child = new ListEntriesView(application, this);
            base.AddToNavigationPanel(child);
            base.AddToNavigationPanel(new DataCollectionView(application, this));
            base.AddToNavigationPanel(new ResultsView(application, this));
            base.AddToNavigationPanel(new SafetyCheckView(application, this));
            base.AddToNavigationPanel(new CommentaryView(application, this));
            base.AddToNavigationPanel(new MiniMassStartsView(application, this));
            this.workflow = new Workflow(this, new Workflow.WorkflowReload(this.LoadWorkflow), child, new UnidentifiedDownloadAllocationView(application, this), new ManagePunchesView(application, this));
        }

        /// <summary>
        /// Every label, button and tree field stays null until this runs, so ShowStats and the open
        /// methods depend on it having run first.
        /// </summary>
        protected override void DelayedBuild()
        {
            this.eventStatus = new DataLabel(this);
            this.eventStatus.SetFont(Label.FontType.Title, System.Drawing.Color.Red);
            this.statsEntryEvent = new DataLabel(this);
            this.statsSiCard = new DataLabel(this);
            this.majorEventLicenceRequired = new Label(this);
            this.majorEventLicenceRequired.SetFont(Label.FontType.Default, System.Drawing.Color.Red);
            // The 1500 in this text must match the threshold in ShowStats, or the warning would
            // quote a different limit from the one that triggers it.
            this.majorEventLicenceRequired.Text = "This Event has more than " + 1500.ToString() + " entries and therefore requires a " + Base.CommonFunctions.FormatEnumName(GaldaVio.Base.LicenceDetails.Products.PROFESSIONAL.ToString()) + " Licence";
            this.nameStyleWarning = new Label(this);
            this.nameStyleWarning.SetFont(Label.FontType.Default, System.Drawing.Color.Red);
            this.nameStyleWarning.Text = "This Event has Competitor Settings that have been converted from an old Name Style - see help";
            this.showWorkflow = new Button(this);
            this.showWorkflow.Text = "Validate Event";
            this.showWorkflow.ExtraLabel = "Check event for any potential problems";
            this.showWorkflow.SetImage("Refresh.gif");
            // Clicking the button calls the same LoadWorkflow method that the Workflow uses as its
            // reload callback.
            this.showWorkflow.ClickDelegate = new Button.ButtonClickDelegate(this.LoadWorkflow);
            this.workflowTree = new Tree(this);
        }

        public override string GetName()
        {
            return "Event Overview";
        }

        public string HomeName
        {
            get
            {
                return "Event";
            }
        }

        protected override System.Type OpenViewCheckDataNotDeletedType
        {
            get
            {
                return typeof(GaldaVio.SiTimingBase.Event);
            }
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            GaldaVio.SiTimingBase.Event @event = base.DataTableCacheGet.Event;
            // Loops over every member of the enum, so a new member without a case here makes
            // opening the view throw NotImplementedException.
            foreach (SiTiming.LastEventIniFileName name in System.Enum.GetValues(typeof(SiTiming.LastEventIniFileName)))
            {
                string str;
                switch (name)
                {
                    case SiTiming.LastEventIniFileName.LastEventLabel:
                        // For a single event the label is "date : combined event name"; otherwise
                        // " - " and the event's own name are appended.
                        if (@event.CombinedEvent.IsSingleEvent)
                        {
                            str = @event.Date.ToSmartString() + " : " + @event.CombinedEvent.Name;
                        }
                        else
                        {
                            str = @event.Date.ToSmartString() + " : " + @event.CombinedEvent.Name + " - " + @event.Name;
                        }
                        break;

                    case SiTiming.LastEventIniFileName.LastEventDatabaseConnectionString:
                        str = base.Application.Database.ConnectionString.ToString();
                        break;

                    case SiTiming.LastEventIniFileName.LastEventCombinedEventId:
                        str = @event.CombinedEvent.ID.ToString();
                        break;

                    case SiTiming.LastEventIniFileName.LastEventEventId:
                        str = @event.ID.ToString();
                        break;

                    case SiTiming.LastEventIniFileName.LastEventLastUsedDate:
                        str = Constants.Date.Today.ToString();
                        break;

                    default:
                        throw new System.NotImplementedException("Unknown value for Last Event INI file name!");
                }
                // The setting is stored under the enum member's name, one key per case above.
                base.Application.WriteIniSetting(name.ToString(), str);
            }
            // With the tree hidden, AfterRecalc refreshes the statistics instead of reloading the
            // workflow.
            this.workflowTree.Visible = false;
            this.ShowStats();
        }

        /// <summary>
        /// Returning from a child view only refreshes the statistics; it does not rewrite the INI
        /// settings or hide the workflow tree.
        /// </summary>
        protected override void OpenViewFromChildShowData()
        {
            base.OpenViewFromChildShowData();
            this.ShowStats();
        }

        protected override void OpenViewStartAction()
        {
            base.OpenViewStartAction();
            // Runs after the update check; if the stored result serialisation for this event fails
            // validation, only this event is recalculated and AfterRecalc runs when that succeeds.
            base.Application.CheckForUpdates<DataTableCacheGetEvent>(this, false, delegate
            {
                if (!GaldaVio.SiTimingBase.EntryEvent.ValidateResultSerialisation(base.DataTableCacheGet.Event))
                {
                    Recalculator.RecalcDueToSerialisationErrorEvents(base.Application, new GaldaVio.SiTimingBase.Event[] { base.DataTableCacheGet.Event }, new WinApplication.WorkerSuccessDelegate(this.AfterRecalc));
                }
            });
        }

        /// <summary>
        /// Names the opposite of the current state: a single event shows "Change to Combined
        /// Event", a combined one shows "Change to Single Event".
        /// </summary>
        private string ChangeToCombinedEventLabel
        {
            get
            {
                if (base.DataTableCacheGet.Event.CombinedEvent.IsSingleEvent)
                {
                    return "Change to Combined Event";
                }
                return "Change to Single Event";
            }
        }

        protected override View.Action[] Actions
        {
            get
            {
                // The base class actions come first, followed by the toggle and the two
                // recalculation actions.
                return new System.Collections.Generic.List<View.Action>(base.Actions)
                { 
                    new View.Action(this.ChangeToCombinedEventLabel, "Action.gif", new View.ActionDelegate(this.ChangeToCombinedEvent)),
                    new View.Action("Recalculate Event Results", "Refresh.gif", new View.ActionDelegate(this.RecalcResults)),
                    new View.Action("Recalculate Event Punch Times and Results", "Refresh.gif", new View.ActionDelegate(this.RecalcTimesAndResults))
                 }.ToArray();
            }
        }

        private void ChangeToCombinedEvent()
        {
            GaldaVio.SiTimingBase.CombinedEvent combinedEvent = base.DataTableCacheGet.Event.CombinedEvent;
            // The checks run in order: more than one event blocks the change, then a relay blocks
            // it; only a single non-relay event reaches the question.
            if (combinedEvent.Events.Length > 1)
            {
                base.Application.ShowMessage("Cannot convert to single event as there is more than one event!");
            }
            else if (combinedEvent.IsRelay)
            {
                base.Application.ShowMessage("Cannot convert to combined event as the event is a relay!");
            }
            else
            {
                // On yes the flag is flipped in a transaction, then the navigation panel and
                // toolbar are refreshed so the toggle's label matches the new state; nothing is
                // passed for the no answer.
                base.Application.ShowSuperQuestion(this.ChangeToCombinedEventLabel + "?", delegate { this.RunTransactionShowError(this.ChangeToCombinedEventRunTransaction, this.Application.RefreshNavigationPanelAndToolbar); }, null);
            }
        }

        private void RecalcResults()
        {
            // Passing false recalculates results only.
            Recalculator.RecalcForceEvent<DataTableCacheGetEvent>(this, false, new WinApplication.WorkerSuccessDelegate(this.AfterRecalc));
        }

        private void RecalcTimesAndResults()
        {
            // Passing true also recalculates punch times before the results.
            Recalculator.RecalcForceEvent<DataTableCacheGetEvent>(this, true, new WinApplication.WorkerSuccessDelegate(this.AfterRecalc));
        }

        /// <summary>
        /// Shared completion callback for every recalculation started from this view.
        /// </summary>
        private void AfterRecalc()
        {
            if (this.workflowTree.Visible)
            {
                this.LoadWorkflow();
            }
            else
            {
                this.ShowStats();
            }
        }

        public View DeleteView
        {
            get
            {
                return this.deleteView;
            }
        }

        /// <summary>
        /// The refresh interface updates only the statistics, not the workflow tree.
        /// </summary>
        public void Refresh()
        {
            this.ShowStats();
        }

        private void ShowStats()
        {
            GaldaVio.SiTimingBase.Event event2 = base.DataTableCacheGet.Event;
            this.eventStatus.Text = event2.StatusMessage();
            // An event with an empty or null status message hides the red title label.
            this.eventStatus.Visible = !string.IsNullOrEmpty(this.eventStatus.Text);
            // The count at NoData level is shown as total entries and the count at Result level as
            // finishers.
            int num = GaldaVio.SiTimingBase.EntryEvent.EntryCount(event2, null, GaldaVio.SiTimingBase.ResultLevel.NoData);
            this.statsEntryEvent.Text = num.ToString() + " entries/" + GaldaVio.SiTimingBase.EntryEvent.EntryCount(event2, null, GaldaVio.SiTimingBase.ResultLevel.Result).ToString() + " finishers";
            this.statsSiCard.Text = GaldaVio.SiTimingBase.SafetyCard.OutstandingCount(event2).ToString() + " outstanding SI-Cards";
            // Strictly more than 1500 entries is needed: with 1501 entries and no professional
            // licence the warning shows, while 1500 entries never show it.
            this.majorEventLicenceRequired.Visible = (num > 1500) && !base.Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(GaldaVio.Base.LicenceDetails.Products.PROFESSIONAL);
            this.nameStyleWarning.Visible = GaldaVio.SiTimingBase.NameStyleType.NeedAutoConvertedFromWarning(event2.CombinedEvent.NameStyleConfig.AutoConvertedFrom);
        }

        private void ChangeToCombinedEventRunTransaction(GaldaVio.Data.DataTransaction transaction)
        {
            GaldaVio.SiTimingBase.CombinedEvent combinedEvent = base.DataTableCacheGet.Event.CombinedEvent;
            // Inverts whatever the flag was, so the same transaction serves both directions of the
            // toggle.
            combinedEvent.IsSingleEvent = !combinedEvent.IsSingleEvent;
            // Runs inside the transaction started once the user answers yes to the confirmation
            // question.
            combinedEvent.Save(transaction, false, false);
        }
    }
}
