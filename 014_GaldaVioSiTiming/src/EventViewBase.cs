/*
 * Shared base for views over a combined event; the subclass passes whether it is the combined view
 * itself. The class adds the backup and replication navigation views, forwarding that flag to
 * each. It also offers actions to copy the combined event and, for SiLiveTelemetry licences, to
 * remove sensitive social media. Copying backs up the combined event into one replication record
 * and restores it into the same database. The restored tables then go to the optional
 * afterCopyDelegate.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.Data.Replication;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public abstract class EventViewBase<T> : View<SiTiming, SiTimingDatabase, T> where T : DataTableCacheGetCombinedEvent
    {
        private bool isCombinedEventView;
        private RestoreView<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>.AfterRestoreDelegate afterCopyDelegate;

        public EventViewBase(SiTiming application, View parentView, bool isCombinedEventView, RestoreView<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>.AfterRestoreDelegate afterCopyDelegate)
            : base(application, parentView)
        {
            this.isCombinedEventView = isCombinedEventView;
            this.afterCopyDelegate = afterCopyDelegate;
        }

        /// <summary>
        /// Subclasses call this to place these three views in their navigation panel;
        /// CombinedEventView does so right after its modify view.
        /// </summary>
        protected void AddCombinedEventViewsToNavigationPanel()
        {
            AddToNavigationPanel(new BackupCombinedEventView(this.Application, this, this.isCombinedEventView));
            AddToNavigationPanel(new ReplicationViewWebService(this.Application, this, this.isCombinedEventView));
            AddToNavigationPanel(new ReplicationViewDatabase(this.Application, this, this.isCombinedEventView));
        }

        protected override Action[] Actions
        {
            get
            {
                List<Action> actions = new List<Action>(base.Actions);

                // Copying is offered from the combined view, or from the event view only when the
                // combined event wraps a single event, so a multi-event combined event is copied
                // from its combined view.
                if (isCombinedEventView || DataTableCacheGet.CombinedEvent.IsSingleEvent)
                {
                    actions.Add(new Action(DataTableCacheGet.CombinedEvent.IsSingleEvent ? "Copy Event" : "Copy Combined Event", "Copy.gif", CopyEvent));
                    
                    // The social-media action is added only when the active licence includes
                    // SiLiveTelemetry, and only in the same cases as the copy action.
                    if (this.Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.SiLiveTelemetry))
                    {
                        actions.Add(new Action("Remove Sensitive Social Media", "DeleteAll.gif", RemoveSensitiveSocialMedia));
                    }
                }

                return actions.ToArray();
            }
        }

        private void CopyEvent()
        {
            CombinedEvent combinedEvent = DataTableCacheGet.CombinedEvent;

            string message;
            if (combinedEvent.IsSingleEvent == false)
            {
                message = "Create a copy of the whole Combined Event (Excludes Entries, Downloads, Punch Data and any Telemetry Data (Telemetry receipts or devices))?";
            }
            else
            {
                message = "Create a copy of this Event (Excludes Entries, Downloads, Punch Data and any Telemetry Data (Telemetry receipts or devices))?";
            }
            this.Application.ShowSuperQuestion(message, delegate ()
            {
                // The copy is made by backing up the combined event and restoring that one record
                // with the WholeEvent collections; restore problems are collected through
                // importResult.AddError rather than stopping the restore.
                ReplicationRecord record = combinedEvent.Backup();
                ProcessingResult importResult = new ProcessingResult();
                DataTable[] restored = DataTable.Restore(this.Application.Database, this.Application.Database.GetCollections(CombinedEvent.RestoreType.WholeEvent), new ReplicationRecord[] { record }, importResult.AddError);
                // Runs even when restore errors were collected, and before they are reported.
                if (this.afterCopyDelegate != null)
                {
                    this.afterCopyDelegate(restored);
                }

                if (importResult.Errors.Length > 0)
                {
                    this.Application.ShowError(importResult.Report());
                }
                else
                {
                    if (combinedEvent.IsSingleEvent == false)
                    {
                        this.Application.ShowMessage("Combined Event copied.");
                    }
                    else
                    {
                        this.Application.ShowMessage("Event copied.");
                    }
                    // The view closes only after a copy without errors; with errors it stays open
                    // and the report is shown.
                    this.Application.CloseView();
                }
            }, null);
        }
        void RemoveSensitiveSocialMedia()
        {
            CombinedEvent combinedEvent = this.DataTableCacheGet.CombinedEvent;
            string message = "This will remove any social media which were only held for the purposes of sending out messages during the event.";
            // Not being closed online only adds a warning; the user can still go ahead.
            if (!combinedEvent.AllEventsClosedOnline)
            {
                message += " Event is NOT Closed Online!";
            }
            message += " Continue?";
            this.Application.ShowSuperQuestion(message, delegate ()
            {
                // The outcome of the removal is shown through the result's report.
                ProcessingResultWithCount result = combinedEvent.RemoveSensitiveSocialMedia(this.Application);
                this.Application.ShowMessage(result.Report());
            }, null);
        }
    }
}
