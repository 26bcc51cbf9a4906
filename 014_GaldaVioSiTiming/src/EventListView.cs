/*
 * Top-level screen of the application, listing combined events. It hosts the database-wide tools
 * in its navigation panel and actions. Each grid row is keyed by the combined event's Guid.
 * Drilling down puts that combined event into the data cache and opens one shared
 * CombinedEventView. The add and restore views call back into AfterAddTopLevelRecord with the
 * records they created. Those IDs are highlighted on the next refresh and forgotten once the user
 * returns from a child view. When OpenLastEvent has been set, the view can also auto-open the
 * event whose ID is stored in the ini settings. That happens only if the ID still resolves to an
 * event with a unique name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
    public class EventListView : View<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>, INoLicenceRequiredView
    {
        /// <summary>
        /// Background colour for rows whose IDs are in topLevelRecordsJustAdded.
        /// </summary>
        private static readonly System.Drawing.Color RecentAddedColour = System.Drawing.Color.FromArgb(192, 192, 255);
        /// <summary>
        /// Shared by grid drill-down and the last-event auto-open.
        /// </summary>
        private CombinedEventView combinedEventView;
        private Grid<Guid> grid;
        /// <summary>
        /// Filled by AfterAddTopLevelRecord and cleared in OpenViewFromChildShowData after the
        /// highlighted refresh.
        /// </summary>
        private List<Guid> topLevelRecordsJustAdded = new List<Guid>();
        /// <summary>
        /// Set only through the write-only OpenLastEvent property and read in OpenChildViewAuto.
        /// </summary>
        private bool openLastEvent;

        public EventListView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            // The combined event view gets the same callback, so records it adds are highlighted
            // here too.
            this.combinedEventView = new CombinedEventView(this.Application, this, new RestoreView<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>.AfterRestoreDelegate(this.AfterAddTopLevelRecord));
            this.AddToNavigationPanel(new DatabaseSettingsView(application, this));
            this.AddToNavigationPanel(new CardArchiveView(application, this));
            // Two AddSingleEventView instances are registered, differing only in the boolean
            // argument.
            this.AddToNavigationPanel(new AddSingleEventView(application, this, false, new RestoreView<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>.AfterRestoreDelegate(this.AfterAddTopLevelRecord)));
            this.AddToNavigationPanel(new AddSingleEventView(application, this, true, new RestoreView<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>.AfterRestoreDelegate(this.AfterAddTopLevelRecord)));
            this.AddToNavigationPanel(new AddCombinedEventView(application, this, new RestoreView<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>.AfterRestoreDelegate(this.AfterAddTopLevelRecord)));
            this.AddToNavigationPanel(new RestoreEventView(application, this, new RestoreView<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>.AfterRestoreDelegate(this.AfterAddTopLevelRecord)));
            this.AddToNavigationPanel(new OnlineResultsMaintenanceView(application, this));
            this.AddToNavigationPanel(new BackupAllEventsView(application, this));
            this.AddToNavigationPanel(new BritishOrienteeringSeedsListView(application, this));
            this.AddToNavigationPanel(new ExceptionLogView(application, this));
            this.AddToNavigationPanel(new CreateCardListView(application, this));
            this.AddToNavigationPanel(new CreateCardListRadioTestView(application, this));
            this.AddToNavigationPanel(new SiacBatteryHistoryView(application, this));
        }

        protected override void DelayedBuild()
        {
            // Four columns; RefreshGrid fills cells 0 to 3 in this order.
            this.grid = new Grid<Guid>(this, 4);
            this.grid.setColumnWidths(new int[] { 300, 200, 300, 300 });
            this.grid.SetTitles(new string[] { "Name", "Date", "Series", "Status" });
            this.grid.DrillDownDelegate = new Grid<Guid>.GridDrillDownDelegate(this.DrillDown);
        }

        protected override GaldaVio.WinBase.View.Action[] Actions
        {
            get
            {
                List<GaldaVio.WinBase.View.Action> actions = new List<View.Action>(base.Actions);
                // Extra actions need a valid active licence. The Administrator product adds the
                // maintenance actions, while recalculation is available to any valid licence.
                if (this.Application.Database.ActiveLicence != null && this.Application.Database.ActiveLicence.LicenceDetails.IsValidLicence)
                {
                    if (this.Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.Administrator))
                    {
                        actions.Add(new View.Action("Rebuild Indexes", "Action.gif", new View.ActionDelegate(this.RebuildIndexes)));
                        actions.Add(new View.Action("Remove Sensitive Social Media", "DeleteAll.gif", new View.ActionDelegate(this.RemoveSensitiveSocialMedia)));
                        actions.Add(new View.Action("Clear Down SMS Message Queue", "DeleteAll.gif", new View.ActionDelegate(this.ClearDownMessageQueue)));
                        // Rebuilds the grid with the slow serialisation check. The extra status
                        // lasts only until the next ordinary refresh, which passes false.
                        actions.Add(new View.Action("Check for Serialisation Errors", "Action.gif", () =>
                        {
                            this.RefreshGrid(true);
                        }));
                    }
                    actions.Add(new View.Action("Recalculate Results (not Punch Times) on All Events", "Refresh.gif", new View.ActionDelegate(this.RecalcAll)));
                }
                return actions.ToArray();
            }
        }

        /// <summary>
        /// Rebuilds every row from the database's event list. When showSerialisationErrors is true,
        /// it also loads each full combined event to test its result serialisation.
        /// </summary>
        private void RefreshGrid(bool showSerialisationErrors)
        {
            List<Grid<Guid>.GridRow> rows = new List<Grid<Guid>.GridRow>();

            foreach (ICombinedEventForEventsList cEvent in CombinedEvent.GetEventList(this.Application.Database))
            {
                System.Drawing.Color? colour = null;
                if (this.topLevelRecordsJustAdded.Contains(cEvent.ID))
                {
                    colour = RecentAddedColour;
                }

                string[] cells = new string[this.grid.getColumnCount()];
                cells[0] = cEvent.Name;
                // Joins the date range of the combined event's events with " - ".
                cells[1] = CommonFunctions.GenericJoin<Date>(" - ", SiTimingBase.Event.DateRange(cEvent.EventsForEventsList), date => date.ToSmartString());

                List<string> series = new List<string>();
                foreach (IEventForEventsList eventDetails in cEvent.EventsForEventsList)
                {
                    // Keeps distinct, non-empty series names in first-seen order. For example,
                    // "A", "", "A", "B" gives "A, B".
                    if (!string.IsNullOrEmpty(eventDetails.SeriesName) && !series.Contains(eventDetails.SeriesName))
                    {
                        series.Add(eventDetails.SeriesName);
                    }
                }
                cells[2] = string.Join(", ", series.ToArray());

                // The standard status messages come first, and any serialisation error is appended
                // after them.
                string[] messages = CombinedEvent.EventListStatusMessages(cEvent, false);
                if (showSerialisationErrors)
                {
                    CombinedEvent ce = CombinedEvent.GetById(this.Application.Database, cEvent.ID);
                    foreach (SiTimingBase.Event e in ce.Events)
                    {
                        // At most one "Serialisation Error" is added per combined event, however
                        // many of its events fail.
                        if (!EntryEvent.ValidateResultSerialisation(e))
                        {
                            List<string> temp = new List<string>();
                            temp.AddRange(messages);
                            temp.Add("Serialisation Error");
                            messages = temp.ToArray();
                            break; // Do not need to check any more
                        }
                    }
                }
                cells[3] = string.Join(", ", messages);

                // The row's tag is the combined event ID, which DrillDown receives.
                rows.Add(new Grid<Guid>.GridRow(cells, null, colour, cEvent.ID));
            }

            this.grid.SetData(rows.ToArray());
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            this.RefreshGrid(false);
        }

        /// <summary>
        /// The refresh happens before the clear, so just-added records are highlighted exactly once
        /// on returning from the child view.
        /// </summary>
        protected override void OpenViewFromChildShowData()
        {
            base.OpenViewFromChildShowData();
            this.RefreshGrid(false);
            this.topLevelRecordsJustAdded.Clear();
        }

        protected override View OpenChildViewAuto()
        {
            // The ini setting is read only when openLastEvent is set, because of short-circuiting.
            // The stored ID goes through the same lookup as a drill-down, plus the duplicate-name
            // check.
            if (this.openLastEvent && DataTableCacheSetForDrillDown(new Guid(this.Application.GetIniSetting(SiTiming.LastEventIniFileName.LastEventCombinedEventId.ToString())), true))
            {
                // Use last event
                this.combinedEventView.OpenLastEvent = true;
                return this.combinedEventView;
            }
            // Without a usable last event, the base class decides which child view opens.
            return base.OpenChildViewAuto(); // Default behaviour
        }

        protected override void OpenViewStartAction()
        {
            base.OpenViewStartAction();

            // If there is a valid connection to the db then check for updates
            if (this.Application.Database.ActiveLicence != null)
            {
                // Checks for updates only when a licence is active, which the comment above takes
                // as a sign of a working database connection.
                this.Application.CheckForUpdates<DataTableCacheGetSingleton>(this, false);
            }
        }

        #region Member variables and properties

        /// <summary>
        /// Write-only. The owner sets it before the view opens so that OpenChildViewAuto tries the
        /// last event.
        /// </summary>
        public bool OpenLastEvent
        {
            set
            {
                this.openLastEvent = value;
            }
        }

        #endregion

        public override string GetName()
        {
            return "Event List";
        }

        /// <summary>
        /// This is the root view, so no breadcrumb is shown.
        /// </summary>
        protected override bool ShowBreadcrumb
        {
            get
            {
                return false;
            }
        }

        private void DrillDown(Guid combinedEventId)
        {
            if (this.DataTableCacheSetForDrillDown(combinedEventId, false))
            {
                // Drill down to child view
                this.Application.OpenView(this.combinedEventView);
            }
        }

        /// <summary>
        /// Returns false, after showing an error and leaving the data cache untouched, if the ID is
        /// unknown. When opening the last event, it also fails if more than one combined event has
        /// that name. For example, two events both named "Spring Cup" block the auto-open but not a
        /// normal drill-down.
        /// </summary>
        private bool DataTableCacheSetForDrillDown(Guid combinedEventId, bool isOpenLastEvent)
        {
            bool result = true;
            CombinedEvent rc = CombinedEvent.GetById(this.Application.Database, combinedEventId);

            if (rc == null)
            {
                this.Application.ShowError("Cannot find Event!");
                result = false;
            }
            else if (isOpenLastEvent)
            {
                CombinedEvent[] duplicates = CombinedEvent.GetByName(this.Application.Database, rc.Name);
                if (duplicates.Length > 1)
                {
                    this.Application.ShowError("Last event name exists more than once!");
                    result = false;
                }
            }
            if (result) // Only set the context if there wasnt an error
            {
                // Constructing the setter puts the combined event into the cache that
                // combinedEventView reads.
                new DataTableCacheSetCombinedEvent(this, rc);
            }
            return result;
        }

        private void RecalcAll()
        {
            // Forces recalculation across every event, as the action title says.
            Recalculator.RecalcForceAllEvents(this.Application, null);
        }

        private void RebuildIndexes()
        {
            // Only the confirm branch does anything; declining passes null, so nothing runs.
            this.Application.ShowQuestion("This will rebuild indexes which may improve performance.\r\nHowever during this process it may hang or even deadlock other processes e.g. data collection.\r\n\r\nContinue?", () =>
            {
                // The rebuild runs in the background. Any transaction error is rethrown, so it
                // reaches the logging handler instead of the completion message.
                this.Application.BackgroundProcess("Recompiling Indexes...", () =>
                {
                    // Runs in the background; the message follows on the user thread.
                    this.Application.Database.RunTransaction(this.Application.Database.RebuildIndexes, null, e => throw e);
                }, () =>
                {
                    this.Application.ShowMessage("Index rebuild complete.");
                }, this.Application.LogException);
            }, null);
        }

        private void RemoveSensitiveSocialMedia()
        {
            this.Application.ShowSuperQuestion("Within any finalised event this will remove any social media which were only held for the purposes of sending out messages during the event. Continue?", () =>
            {
                // Created before the background work so that the worker and the completion
                // callback share the same result object.
                MultipleProcessingResult result = new MultipleProcessingResult();
                this.Application.BackgroundProcess("Removing sensitive social media ...", () =>
                {
                    foreach (CombinedEvent combinedEvent in CombinedEvent.GetAllFast(this.Application.Database))
                    {
                        // Only combined events whose events are all closed online are processed;
                        // the others are left untouched.
                        if (combinedEvent.AllEventsClosedOnline)
                        {
                            result.AddResult(combinedEvent.RemoveSensitiveSocialMedia(this.Application));
                        }
                    }
                }, () =>
                {
                    this.Application.ShowMessage(result.Report());
                }, this.Application.LogException);
            }, null);
        }

        private void ClearDownMessageQueue()
        {
            this.Application.ShowSuperQuestion(CommonFunctions.FullDeleteQuestion("Clear down the entire message queue?"), () =>
            {
                // Assigned in the background and reported on the user thread.
                ProcessingResultWithCount result = null;
                this.Application.BackgroundProcess("Clearing down the message queue...", () =>
                {
                    result = MessageQueue.ClearQueue(this.Application, this.Application.Database);
                }, () =>
                {
                    this.Application.ShowMessage(result.Report());
                }, this.Application.LogException);
            }, null);
        }

        /// <summary>
        /// Tolerates null. Every restored or added record's ID is queued for highlighting on the
        /// next refresh.
        /// </summary>
        private void AfterAddTopLevelRecord(DataTable[] topLevelRecordsRestored)
        {
            if (topLevelRecordsRestored != null)
            {
                foreach (DataTable cEvent in topLevelRecordsRestored)
                {
                    this.topLevelRecordsJustAdded.Add(cEvent.ID);
                }
            }
        }
    }
}
