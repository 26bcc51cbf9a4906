/*
 * Top-level view for a combined event: it lists the events in a grid with date, status, entry
 * count and finisher count, and drilling into a row opens the child EventView for that event.
 * Opening can skip straight to that child in two cases: the combined event wraps a single event,
 * or a one-shot flag asks to reopen the last event, whose ID is read from an ini setting. In both
 * cases the chosen event is placed in the data cache before the child view is returned. After
 * opening, an update check runs, and events whose stored results fail serialisation validation are
 * recalculated. Every recalculation ends by rebuilding the grid. Opening is refused without a
 * licence that covers the combined event.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class CombinedEventView : EventViewBase<DataTableCacheGetCombinedEvent>, IDeleteSubView, INoLicenceRequiredView
    {
        private EventView eventView;
        private DeleteCombinedEventView deleteView;
        private Grid<GaldaVio.SiTimingBase.Event> eventGrid;

        private bool openLastEvent;

        public CombinedEventView(SiTiming application, View parentView, RestoreView<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>.AfterRestoreDelegate afterCopyDelegate)
            : base(application, parentView, true, afterCopyDelegate)
        {
            // Child and delete views are created once here and reused; the navigation order is
            // modify, then the shared backup and replication views, then add-event and control
            // summary.
            this.eventView = new EventView(application, this, afterCopyDelegate);
            this.deleteView = new DeleteCombinedEventView(application, this);
            
            AddToNavigationPanel(new ModifyCombinedEventView(this.Application, this));

            // Add common combined event views
            AddCombinedEventViewsToNavigationPanel();

            AddToNavigationPanel(new AddEventInCombinedEventView(application, this));
            AddToNavigationPanel(new CombinedEventControlSummaryView(application, this));

        }

        protected override void DelayedBuild()
        {
            this.eventGrid = new Grid<GaldaVio.SiTimingBase.Event>(this, 5);
            this.eventGrid.setColumnWidths(new int[] { 300, 100, 200, 100, 100 });
            this.eventGrid.SetTitles(new string[] { "Event", "Date", "Status", "Entries", "Finishers" });
            // Indexes 3 and 4 are the Entries and Finishers count columns.
            this.eventGrid.setColumnRightAlign(3, true);
            this.eventGrid.setColumnRightAlign(4, true);
            this.eventGrid.DrillDownDelegate = DrillDown;
        }

        protected override GaldaVio.WinBase.View.Action[] Actions
        {
            get
            {
                List<Action> actions = new List<Action>(base.Actions);
                actions.Add(new Action("Recalculate Results for all Events", "Refresh.gif", RecalcResults));
                return actions.ToArray();
            }
        }

        public override string GetName()
        {
            return "Combined Event Overview";
        }

        protected override bool ShowBreadcrumb
        {
            get
            {
                // Hidden for a single-event wrapper, which OpenChildViewAuto passes straight
                // through to its one event.
                return DataTableCacheGet.CombinedEvent != null && DataTableCacheGet.CombinedEvent.IsSingleEvent == false;
            }
        }

        public View DeleteView
        {
            get
            {
                return this.deleteView;
            }
        }

        protected override string CanOpenViewError()
        {
            // A missing licence is checked before coverage; either message replaces whatever the
            // base returned, and otherwise the base result stands.
            string error = base.CanOpenViewError();
            if (this.Application.Database.ActiveLicence == null)
            {
                error = "You must enter a licence key before proceeding.";
            }
            else if (this.Application.Database.CombinedEventIsLicensed(this.DataTableCacheGet.CombinedEvent) == false)
            {
                error = "Your licence does not cover this type of event.";
            }
            return error;
        }

        protected override System.Type OpenViewCheckDataNotDeletedType
        {
            get
            {
                return typeof(CombinedEvent);
            }
        }

        protected override View OpenChildViewAuto()
        {
            CombinedEvent combinedEvent = this.DataTableCacheGet.CombinedEvent;
            if (combinedEvent.IsSingleEvent) // single event
            {
                // A single-event wrapper with zero or several events shows an error and falls
                // through to the last-event and base handling instead of opening an event.
                if (combinedEvent.Events.Length != 1)
                {
                    this.Application.ShowError("Single event doesn't have exactly one event!");
                }
                else
                {
                    new DataTableCacheSetEvent<DataTableCacheGetCombinedEvent>(this, combinedEvent.Events[0]);
                    return this.eventView;
                }
            }

            if (this.openLastEvent)
            {
                // The flag is cleared before the lookup, so the jump is tried only once per
                // setting of the flag, even if no event here matches the stored ID.
                this.openLastEvent = false;

                // The Guid constructor throws if the stored setting is null or not in a GUID
                // format.
                Guid id = new System.Guid(this.Application.GetIniSetting(SiTiming.LastEventIniFileName.LastEventEventId.ToString()));
                foreach (Event eventObj in combinedEvent.Events)
                {
                    if (eventObj.ID == id)
                    {
                        new DataTableCacheSetEvent<DataTableCacheGetCombinedEvent>(this, eventObj);
                        return this.eventView;
                    }
                }
            }

            return base.OpenChildViewAuto();
        }

        protected override bool OpenParentViewAuto()
        {
            // Single-event wrappers answer true without asking the base.
            if (DataTableCacheGet.CombinedEvent.IsSingleEvent) // single event
            {
                return true;
            }

            return base.OpenParentViewAuto();
        }

        protected override bool OpenViewFromChildReshowData
        {
            get
            {
                // Returning true means the grid is rebuilt with current status and counts whenever
                // a child view returns here.
                return true;
            }
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            RefreshEventGrid();
        }

        protected override void OpenViewStartAction()
        {
            base.OpenViewStartAction();

            // Inside the update-check callback, every event failing ValidateResultSerialisation is
            // gathered and all are recalculated in one call, then AfterRecalc rebuilds the grid;
            // nothing runs when every event validates.
            this.Application.CheckForUpdates<DataTableCacheGetCombinedEvent>(this, false, delegate ()
            {
                List<GaldaVio.SiTimingBase.Event> needRecalcEvents = new List<GaldaVio.SiTimingBase.Event>();
                foreach (GaldaVio.SiTimingBase.Event eventObj in this.DataTableCacheGet.CombinedEvent.Events)
                {
                    if (GaldaVio.SiTimingBase.EntryEvent.ValidateResultSerialisation(eventObj) == false)
                    {
                        needRecalcEvents.Add(eventObj);
                    }
                }
                if (needRecalcEvents.Count > 0)
                {
                    GaldaVio.SiTiming.Recalculator.RecalcDueToSerialisationErrorEvents(this.Application, needRecalcEvents.ToArray(), AfterRecalc);
                }
            });
        }

        private void RefreshEventGrid()
        {
            List<Grid<GaldaVio.SiTimingBase.Event>.GridRow> gridRows = new List<Grid<GaldaVio.SiTimingBase.Event>.GridRow>();
            foreach (GaldaVio.SiTimingBase.Event eventObj in this.DataTableCacheGet.CombinedEvent.Events)
            {
                string[] row = new string[this.eventGrid.getColumnCount()];
                row[0] = eventObj.Name;
                row[1] = eventObj.Date.ToSmartString();
                row[2] = eventObj.StatusMessage();
                // Entries and finishers differ only in the ResultLevel passed to EntryCount:
                // NoData for column 3, Result for column 4.
                row[3] = EntryEvent.EntryCount(eventObj, null, ResultLevel.NoData).ToString();
                row[4] = EntryEvent.EntryCount(eventObj, null, ResultLevel.Result).ToString();
                // Each row carries its event so DrillDown receives it directly.
                gridRows.Add(new Grid<GaldaVio.SiTimingBase.Event>.GridRow(row, eventObj));
            }
            this.eventGrid.SetData(gridRows.ToArray());
        }

        private void DrillDown(GaldaVio.SiTimingBase.Event eventObj)
        {
            // The event is placed in the cache before OpenView so the child view opens on it; the
            // created object is not kept.
            new DataTableCacheSetEvent<DataTableCacheGetCombinedEvent>(this, eventObj);
            this.Application.OpenView(this.eventView);
        }

        private void RecalcResults()
        {
            // Recalculates the whole combined event, unlike the startup path, which recalculates
            // only events that fail validation.
            GaldaVio.SiTiming.Recalculator.RecalcForceCombinedEvent(this.Application, DataTableCacheGet.CombinedEvent, AfterRecalc);
        }

        private void AfterRecalc()
        {
            RefreshEventGrid();
        }

        public bool OpenLastEvent
        {
            // Write-only; OpenChildViewAuto reads the flag once and then clears it.
            set
            {
                this.openLastEvent = value;
            }
        }
    }
}
