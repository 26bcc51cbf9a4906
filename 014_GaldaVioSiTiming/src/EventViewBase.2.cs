/*
 * Base class for views of an event or combined event. It adds a copy action and a sensitive social
 * media removal action, and can add backup and replication views to the navigation panel.
 * CopyEvent backs up the cached combined event into one replication record and restores it into
 * the same database as a new copy, in background work. It then passes the restored tables to the
 * optional afterCopyDelegate. Both actions ask the user to confirm, run through BackgroundProcess,
 * report in a completion callback and send exceptions to LogException.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.Data.Replication;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public abstract class EventViewBase : View<SiTiming>
    {
        /// <summary>
        /// Passed on to the backup and replication views. Together with IsSingleEvent, it also
        /// decides whether the copy actions appear.
        /// </summary>
        private bool isCombinedEventView;

        /// <summary>
        /// May be null, in which case the copy still happens with no follow-up step.
        /// </summary>
        private RestoreView<SiTiming, SiTimingDatabase>.AfterRestoreDelegate afterCopyDelegate;

        public EventViewBase( SiTiming application, View parentView, bool isCombinedEventView, RestoreView<SiTiming, SiTimingDatabase>.AfterRestoreDelegate afterCopyDelegate )
            : base( application, parentView, false )
        {
            this.isCombinedEventView = isCombinedEventView;
            this.afterCopyDelegate = afterCopyDelegate;
        }

        /// <summary>
        /// Subclasses must call this themselves; the constructor does not add these views.
        /// </summary>
        protected void AddCombinedEventViewsToNavigationPanel()
        {
            AddToNavigationPanel( new BackupCombinedEventView( Application, this, isCombinedEventView ) );
            AddToNavigationPanel( new ReplicationViewWebService( Application, this, isCombinedEventView ) );
            AddToNavigationPanel( new ReplicationViewDatabase( Application, this, isCombinedEventView ) );
        }

        protected override Action[] Actions
        {
            get
            {
                List<Action> actions = new List<Action>( base.Actions );
                // Actions appear on the combined event view, or on an event view whose combined
                // event holds a single event. An event view inside a multi-event combined event
                // gets neither.
                if( isCombinedEventView || DataTableCacheGet<CombinedEvent>().IsSingleEvent )
                {
                    actions.Add( new Action( DataTableCacheGet<CombinedEvent>().IsSingleEvent ? "Copy Event" : "Copy Combined Event", "Copy.gif",
                        CopyEvent ) );
                    // Social media removal also requires the TrailO licensed product.
                    if( Application.Database.ActiveLicence.LicenceDetails.LicensedProduct( LicenceDetails.Products.TrailO ) )
                    {
                        actions.Add( new Action( "Remove Sensitive Social Media", "DeleteAll.gif", RemoveSensitiveSocialMedia ) );
                    }
                }
                return actions.ToArray();
            }
        }

        private void CopyEvent()
        {
            CombinedEvent combinedEvent = DataTableCacheGet<CombinedEvent>();
            string question;
            if( !combinedEvent.IsSingleEvent )
            {
                question = "Create a copy of the whole Combined Event (Excludes Entries, Downloads, Punch Data and any Telemetry Data (Telemetry receipts or devices))?";
            }
            else
            {
                question = "Create a copy of this Event (Excludes Entries, Downloads, Punch Data and any Telemetry Data (Telemetry receipts or devices))?";
            }
            Application.ShowSuperQuestion( question, delegate() {
                ProcessingResult importResult = new ProcessingResult( Application, "Copy Event" );
                Application.BackgroundProcess( "Copying", delegate()
                {
                    // Background work: the event is backed up to one record, then restored using
                    // the whole-event collections. Restore errors go into importResult rather than
                    // stopping the copy.
                    ReplicationRecord sourceRecord = combinedEvent.Backup();
                    DataTable[] restoredTables = DataTable.Restore( Application.Database, Application.Database.GetCollections( CombinedEvent.RestoreType.WholeEvent ), new ReplicationRecord[1] { sourceRecord }, importResult.AddError, true );
                    if( afterCopyDelegate != null )
                    {
                        afterCopyDelegate( restoredTables );
                    }
                }, delegate()
                {
                    // If any error was collected, the error report is shown and the view stays
                    // open. Otherwise a success message is shown and the view closes.
                    if( importResult.Errors.Length > 0 )
                    {
                        Application.ShowError( importResult.Report() );
                    }
                    else
                    {
                        if( !combinedEvent.IsSingleEvent )
                        {
                            Application.ShowMessage( "Combined Event copied." );
                        }
                        else
                        {
                            Application.ShowMessage( "Event copied." );
                        }
                        Application.CloseView();
                    }
                }, Application.LogException );
            }
            );
        }

        private void RemoveSensitiveSocialMedia()
        {
            CombinedEvent combinedEvent = DataTableCacheGet<CombinedEvent>();

            string question = "This will remove any social media which were only held for the purposes of sending out messages during the event.";
            // The warning is added when not all events are closed online, but the user can still
            // continue.
            if( !combinedEvent.AllEventsClosedOnline )
            {
                question += " Event is NOT Closed Online!";
            }
            question += " Continue?";
            Application.ShowSuperQuestion( question, delegate() {
                // Declared outside both delegates so that the completion callback can report what
                // the background work returned.
                ProcessingResultWithCount result = null;
                Application.BackgroundProcess( "Removing", delegate()
                {
                    result = combinedEvent.RemoveSensitiveSocialMedia( Application );
                }, delegate()
                {
                    Application.ShowMessage( result.Report() );
                }, Application.LogException );
            }
            );
        }
    }
}
