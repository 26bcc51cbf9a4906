/*
 * Provides the views that delete entries, entry events, relay teams and classes, classes and
 * courses, each as a subclass of the shared delete view base. Each view builds its checkboxes in
 * DelayedBuild and fills or locks them in OpenViewShowData; ExtraValidation checks the selection
 * where there is one. Delete asks a confirmation question, then does its work inside
 * BackgroundProcess through RunTransaction calls, passing a cache-notification delegate as the
 * second argument or null. Larger deletes cascade down through the smaller ones (course to classes
 * to entry events to entries), and SI card, download and punch data is always removed before the
 * entry event that owns it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    #region DeleteEntries

    /// <summary>
    /// Base for deleting entries on a combined event: a master checkbox chooses the whole
    /// combined-event entry, and a checkbox list chooses individual entry-event keys; subclasses
    /// supply the list items and the actual Delete.
    /// </summary>
    public abstract class DeleteEntriesViewBase<T> : DeleteEntriesBasic<T> where T : DataTableCacheGetCombinedEvent
    {
        /// <summary>
        /// When ticked, the whole combined-event entry is deleted and the per-key list is disabled;
        /// its change delegate re-runs ConfigureEntryEventKeys.
        /// </summary>
        protected CheckBox master;
        /// <summary>
        /// One item per EntryEventKey, which pairs an event with an entry order; its Data is filled
        /// from GetEntryEventKeyData each time the view opens.
        /// </summary>
        protected CheckBoxList<EntryEventKey> entryEventKeys;

        public DeleteEntriesViewBase( SiTiming application, View parentView ) : base( application, parentView )
        {
        }

        /// <summary>
        /// Creates both controls and wires the master's change delegate, then lets the base build
        /// the rest of the view; subclasses set the control texts after calling this.
        /// </summary>
        protected override void DelayedBuild()
        {
            master = new CheckBox( this );
            master.ChangeDelegate = ChangeMaster;
            entryEventKeys = new CheckBoxList<EntryEventKey>( this, CheckBoxListStyle.Vertical );

            base.DelayedBuild();
        }

        protected abstract CheckBoxList<EntryEventKey>.CheckBoxListData[] GetEntryEventKeyData();

        /// <summary>
        /// The list data is assigned after the base has shown its data, and ConfigureEntryEventKeys
        /// runs afterwards so that visibility matches the new item count.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            entryEventKeys.Data = GetEntryEventKeyData();
            ConfigureEntryEventKeys();
        }

        /// <summary>
        /// Relay combined events are refused here; relay data is deleted through the relay views
        /// further down.
        /// </summary>
        protected override bool CanShowView()
        {
            bool result = base.CanShowView();
            if( DataTableCacheGet.CombinedEvent.IsRelay )
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// The list is hidden only when it holds exactly one item. For example, with three keys
        /// both controls show; with one key both are hidden and ShouldDeleteEntryMaster becomes
        /// true, so the whole entry is deleted.
        /// </summary>
        protected virtual bool ShowEntryEventKeys
        {
            get { return entryEventKeys.Data.Length != 1; }
        }

        private void ChangeMaster()
        {
            ConfigureEntryEventKeys();
        }

        /// <summary>
        /// Master and list share one visibility rule, and the list is disabled while master is
        /// ticked, because deleting the whole entry already covers every key.
        /// </summary>
        private void ConfigureEntryEventKeys()
        {
            master.Visible = ShowEntryEventKeys;
            entryEventKeys.Visible = ShowEntryEventKeys;
            entryEventKeys.Enabled = !master.Value;
        }

        /// <summary>
        /// Applies two rules, but only while the list is shown: something must be chosen, and each
        /// chosen key below its event's MaximumCoursesPerEntryToUse needs the key with the next
        /// entry order on the same event chosen as well. For example, with a maximum of 3, choosing
        /// order 2 alone fails because order 3 is missing, while choosing order 3 alone passes. The
        /// second rule reads the list values even when master is ticked.
        /// </summary>
        protected override bool ExtraValidation()
        {
            bool result = base.ExtraValidation();

            if( ShowEntryEventKeys )
            {
                if( !master.Value && entryEventKeys.Value.Length == 0 )
                {
                    master.ValidationError = "You have selected nothing to delete.";
                    result = false;
                }

                EntryEventKey[] keys = entryEventKeys.Value;
                foreach( EntryEventKey key in keys )
                {
                    if( key.EntryOrder < key.Event.MaximumCoursesPerEntryToUse )
                    {
                        EntryEventKey keyToFind = new EntryEventKey( key.Event, key.EntryOrder + 1 );
                        // The break stops at the first failure, so only one missing key is
                        // reported at a time.
                        if( !Array.Exists( keys, delegate( EntryEventKey findKey ) { return findKey == keyToFind; } ) )
                        {
                            entryEventKeys.ValidationError = "You cannot delete " + key.Title + " without deleting " + keyToFind.Title + " first.";
                            result = false;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// True when the list is hidden (a single key) or when master is ticked; subclasses read
        /// this to choose between deleting the whole entry and deleting a single entry event.
        /// </summary>
        protected bool ShouldDeleteEntryMaster
        {
            get { return !ShowEntryEventKeys || master.Value; }
        }

        /// <summary>
        /// Everything runs in one transaction, children before parents: for each key of the
        /// combined event, SI data and then the entry event, then every competitor, and last the
        /// entry itself. The deleted delegate is handed to RunTransaction unchanged and can be
        /// null, as DeleteAllEntriesView passes.
        /// </summary>
        protected void DeleteEntryMaster( DataTableCacheGetEventAndEntry getEntry, View.DataTableCacheGetBase.DeletedDelegate deleted )
        {
            RunTransaction(
                delegate( DataTransaction transaction )
                {
                    foreach( EntryEventKey key in EntryEventKey.GetKeys( getEntry.Entry.CombinedEvent.Events ) )
                    {
                        EntryEvent entryEvent = EntryEvent.GetForEntryMaster( getEntry.Entry, key );
                        // An entry need not have an entry event for every key, so keys without one
                        // are skipped.
                        if( entryEvent != null )
                        {
                            DeleteSiCardAndDownloadsAndPunches( transaction, entryEvent );
                            entryEvent.Delete( transaction );
                        }
                    }
                    foreach( Competitor competitor in getEntry.Entry.Competitors )
                    {
                        competitor.Delete( transaction );
                    }
                    getEntry.Entry.Delete( transaction );
                }
            ,
                deleted
            );
        }

        /// <summary>
        /// Deletes one entry event and its SI data but leaves the entry and its competitors;
        /// EntryEventDeleted is given to RunTransaction as the notification delegate.
        /// </summary>
        protected void DeleteEntryEvent( DataTableCacheGetEntryEvent getEntryEvent )
        {
            RunTransaction(
                delegate( DataTransaction transaction )
                {
                    DeleteSiCardAndDownloadsAndPunches( transaction, getEntryEvent.EntryEvent );
                    getEntryEvent.EntryEvent.Delete( transaction );
                }
            ,
                delegate()
                {
                    getEntryEvent.EntryEventDeleted();
                }
            );
        }
    }

    /// <summary>
    /// Base for deleting a single entry. The list shows only the entry events that exist for this
    /// entry, each tagged with its status, and subclasses decide which items are disabled.
    /// </summary>
    public abstract class DeleteEntryViewBase<T> : DeleteEntriesViewBase<T> where T : DataTableCacheGetEventAndEntry
    {
        public DeleteEntryViewBase( SiTiming application, View parentView ) : base( application, parentView )
        {
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();
            master.Text = "Delete the whole Combined Event entry?";
            entryEventKeys.Label = "Delete entry from events";
        }

        public override string GetName()
        {
            return "Delete Entry";
        }

        protected override bool IsDeleteAll
        {
            get { return false; }
        }

        /// <summary>
        /// Builds one item per existing entry event. The title gets " [Result]" when GotResultData
        /// is set; otherwise it gets " [Started]" when any SI card has at least one combined punch;
        /// otherwise it gets nothing.
        /// </summary>
        protected override CheckBoxList<EntryEventKey>.CheckBoxListData[] GetEntryEventKeyData()
        {
            List<CheckBoxList<EntryEventKey>.CheckBoxListData> list = new System.Collections.Generic.List<CheckBoxList<EntryEventKey>.CheckBoxListData>();
            foreach( EntryEventKey key in EntryEventKey.GetKeys( DataTableCacheGet.Entry.CombinedEvent.Events ) )
            {
                EntryEvent entryEvent = EntryEvent.GetForEntryMaster( DataTableCacheGet.Entry, key );
                if( entryEvent != null )
                {
                    string text = key.Title;
                    if( entryEvent.GotResultData )
                    {
                        text += " [Result]";
                    }
                    else
                    {
                        bool hasData = false;
                        foreach( SiCard card in entryEvent.SiCards )
                        {
                            // Stops scanning cards at the first one that has punches, since one is
                            // enough to mark the entry event as started.
                            if( card.PunchesCombined( true ).Length > 0 )
                            {
                                hasData = true;
                                break;
                            }
                        }
                        if( hasData )
                        {
                            text += " [Started]";
                        }
                    }
                    // The third argument is the item's disabled flag, supplied by the subclass's
                    // DisableEntryEventKey.
                    list.Add( new CheckBoxList<EntryEventKey>.CheckBoxListData( text, key, DisableEntryEventKey( key ) ) );
                }
            }
            return list.ToArray();
        }

        protected abstract bool DisableEntryEventKey( EntryEventKey entryEventKey );
    }


    /// <summary>
    /// Always deletes the whole combined-event entry. Master is ticked and locked, and every list
    /// item is disabled, so the list only shows which entry events will go.
    /// </summary>
    public class DeleteEntryMasterView : DeleteEntryViewBase<DataTableCacheGetEventAndEntry>
    {
        public DeleteEntryMasterView( SiTiming application, View parentView ) : base( application, parentView )
        {
        }

        /// <summary>
        /// Master is set before the base runs so that ConfigureEntryEventKeys, called from the
        /// base, sees it ticked and disables the list.
        /// </summary>
        protected override void OpenViewShowData()
        {
            master.Value = true;
            master.Enabled = false;
            base.OpenViewShowData();
        }

        /// <summary>
        /// Forced to true so that the list shows even with a single key; ShouldDeleteEntryMaster
        /// then depends on master.Value, which OpenViewShowData fixes at true.
        /// </summary>
        protected override bool ShowEntryEventKeys
        {
            get { return true; }
        }

        /// <summary>
        /// After confirmation, deletes the whole entry in the background and passes EntryDeleted as
        /// the notification delegate.
        /// </summary>
        protected override void Delete()
        {
            Application.ShowQuestion( "Delete entry?", delegate
            {
                BackgroundProcess( delegate
                {
                    DeleteEntryMaster( DataTableCacheGet, DataTableCacheGet.EntryDeleted );
                } );
            } );
        }

        protected override bool DisableEntryEventKey( EntryEventKey entryEventKey )
        {
            return true;
        }
    }

    /// <summary>
    /// Opened on one entry event. Only that entry event's key can be chosen in the list, unless
    /// master is ticked to delete the whole entry.
    /// </summary>
    public class DeleteEntryEventView : DeleteEntryViewBase<DataTableCacheGetEntryEvent>
    {
        public DeleteEntryEventView( SiTiming application, View parentView ) : base( application, parentView )
        {
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // Master can be used only when the application returns a non-null result from
            // GetEntryEventSingle for this view; otherwise every list item is ticked instead.
            master.Enabled = ( Application.GetEntryEventSingle<DataTableCacheGetEntryEvent>( this ) != null );
            if( !master.Enabled )
            {
                // Ticking every item meets both validation rules, because every next-order key is
                // selected too.
                entryEventKeys.SetAllValues( true );
            }
        }

        protected override bool DisableEntryEventKey( EntryEventKey entryEventKey )
        {
            // Every key except the one for this view's own entry event is disabled.
            return ( entryEventKey != DataTableCacheGet.EntryEvent.EntryEventKey );
        }

        /// <summary>
        /// When the whole entry goes, both notifications are sent in this order: EntryEventDeleted,
        /// then EntryDeleted. Otherwise only this view's own entry event is deleted, which is the
        /// only key that DisableEntryEventKey leaves selectable.
        /// </summary>
        protected override void Delete()
        {
            Application.ShowQuestion( "Delete entry?", delegate
            {
                BackgroundProcess( delegate
                {
                    if( ShouldDeleteEntryMaster )
                    {
                        DeleteEntryMaster( DataTableCacheGet, delegate
                        {
                            DataTableCacheGet.EntryEventDeleted();
                            DataTableCacheGet.EntryDeleted();
                        } );
                    }
                    else
                    {
                        DeleteEntryEvent( DataTableCacheGet );
                    }
                } );
            } );
        }
    }


    /// <summary>
    /// Deletes entries in bulk for an event. Master deletes every entry on the combined event;
    /// otherwise every entry event on this view's event is deleted, and list keys for other events
    /// are disabled.
    /// </summary>
    public class DeleteAllEntriesView : DeleteEntriesViewBase<DataTableCacheGetEvent>
    {
        public DeleteAllEntriesView( SiTiming application, View parentView ) : base( application, parentView )
        {
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();
            master.Text = "Delete all Combined Event entries?";
            entryEventKeys.Label = "Delete all entries from events";
        }

        public override string GetName()
        {
            return "Delete All Entries";
        }

        protected override bool IsDeleteAll
        {
            get { return true; }
        }

        /// <summary>
        /// Lists every key of the combined event, whether or not any entries use it. " [Started]"
        /// is added when the key's event has started, and a key is disabled when its event is not
        /// this view's event.
        /// </summary>
        protected override CheckBoxList<EntryEventKey>.CheckBoxListData[] GetEntryEventKeyData()
        {
            List<CheckBoxList<EntryEventKey>.CheckBoxListData> list = new System.Collections.Generic.List<CheckBoxList<EntryEventKey>.CheckBoxListData>();
            foreach( EntryEventKey key in EntryEventKey.GetKeys( DataTableCacheGet.Event.CombinedEvent.Events ) )
            {
                string title = key.Title;
                if( key.Event.EventStarted )
                {
                    title += " [Started]";
                }
                list.Add( new CheckBoxList<EntryEventKey>.CheckBoxListData( title, key, key.Event != DataTableCacheGet.Event ) );
            }
            return list.ToArray();
        }

        /// <summary>
        /// Bulk deletes use the stronger ShowSuperQuestion confirmation.
        /// </summary>
        protected override void Delete()
        {
            Application.ShowSuperQuestion( "Delete entries?", delegate
            {
                BackgroundProcess( delegate
                {
                    if( ShouldDeleteEntryMaster )
                    {
                        // Each entry is put into the view's cache through a set object, deleted
                        // through a getter built on this view, and removed from the cache before
                        // the next entry. No notification delegate is passed, and each entry gets
                        // its own transaction.
                        foreach( Entry entry in Entry.GetAllEntriesOnCombinedEvent( DataTableCacheGet.Event.CombinedEvent ) )
                        {
                            View.DataTableCacheSetBase dataTableCacheSetEntry = new DataTableCacheSetEntry<DataTableCacheGetEvent>( this, entry );
                            DeleteEntryMaster( new DataTableCacheGetEventAndEntry( this ), null );
                            dataTableCacheSetEntry.RemoveFromCache();
                        }
                    }
                    else
                    {
                        // Deletes the entry events of this view's event only, leaving the entries
                        // and competitors in place.
                        foreach( EntryEvent entryEvent in EntryEvent.GetAllEntriesOnEvent( DataTableCacheGet.Event ) )
                        {
                            // SetEntryAndEntryEvent returns several set objects, and each of them
                            // is removed from the cache once its entry event is gone.
                            View.DataTableCacheSetBase[] dataTableCacheSetEntries = DataTableCacheSetEntryAndEntryEvent<DataTableCacheGetEvent>.SetEntryAndEntryEvent( this, entryEvent );
                            DeleteEntryEvent( new DataTableCacheGetEntryEvent( this ) );
                            foreach( View.DataTableCacheSetBase dataTableCacheSetEntry in dataTableCacheSetEntries )
                            {
                                dataTableCacheSetEntry.RemoveFromCache();
                            }
                        }
                    }
                } );
            } );
        }
    }

    #endregion

    #region DeleteRelay

    /// <summary>
    /// Base for the relay delete views; it shares the team deletion used by single-team, all-teams
    /// and class deletes.
    /// </summary>
    public abstract class DeleteRelayClassOrTeamViewBase<T> : DeleteEntriesBasic<T> where T : DataTableCacheGetCombinedEvent
    {
        public DeleteRelayClassOrTeamViewBase( SiTiming application, View parentView ) : base( application, parentView )
        {
        }

        /// <summary>
        /// In one transaction, removes the SI data of every entry event in the team first, then
        /// DeleteAndEntries removes the team and its entries; RelayTeamDeleted is the notification
        /// delegate.
        /// </summary>
        protected void DeleteRelayTeam( DataTableCacheGetRelayTeam getRelayTeam )
        {
            RunTransaction(
                delegate( DataTransaction transaction )
                {
                    foreach( EntryEvent entry in getRelayTeam.RelayTeam.AllEntryEvents )
                    {
                        DeleteSiCardAndDownloadsAndPunches( transaction, entry );
                    }

                    getRelayTeam.RelayTeam.DeleteAndEntries( transaction );
                }
            ,
                getRelayTeam.RelayTeamDeleted
            );
        }
    }

    /// <summary>
    /// Deletes a relay class together with all its teams and their entries.
    /// </summary>
    public class DeleteRelayClassView : DeleteRelayClassOrTeamViewBase<DataTableCacheGetRelayClass>
    {
        public DeleteRelayClassView( SiTiming application, View parentView ) : base( application, parentView )
        {
        }

        protected override void DelayedBuild()
        {
            // The checkbox is created before the base build, like the controls in the other views.
            CreatePlaceboCheckbox( "Delete relay teams and their entries?" );
            base.DelayedBuild();
        }

        public override string GetName()
        {
            return "Delete Relay Class";
        }

        protected override bool IsDeleteAll
        {
            get { return false; }
        }

        /// <summary>
        /// Each team is deleted in its own transaction, using the same cache set, delete and remove
        /// pattern as the bulk entry delete, and the class itself is deleted last in a separate
        /// transaction that notifies RelayClassDeleted.
        /// </summary>
        protected override void Delete()
        {
            Application.ShowQuestion( "Delete relay class?", delegate
            {
                BackgroundProcess( delegate
                {
                    foreach( RelayTeam relayTeam in RelayTeam.GetTeamsInClass( DataTableCacheGet.RelayClass ) )
                    {
                        View.DataTableCacheSetBase dataTableCacheSetRelayTeam = new DataTableCacheSetRelayTeam<DataTableCacheGetRelayClass>( this, relayTeam );
                        DeleteRelayTeam( new DataTableCacheGetRelayTeam( this ) );
                        dataTableCacheSetRelayTeam.RemoveFromCache();
                    }

                    RunTransaction(
                        delegate( DataTransaction transaction )
                        {
                            DataTableCacheGet.RelayClass.Delete( transaction );
                        }
                    ,
                        DataTableCacheGet.RelayClassDeleted
                    );
                } );
            } );
        }
    }

    /// <summary>
    /// Deletes every relay team on an event and is offered only for relay events.
    /// </summary>
    public class DeleteRelayTeamsView : DeleteRelayClassOrTeamViewBase<DataTableCacheGetEvent>
    {
        public DeleteRelayTeamsView( SiTiming application, View parentView ) : base( application, parentView )
        {
        }

        public override string GetName()
        {
            return "Delete Relay Teams";
        }

        protected override void DelayedBuild()
        {
            CreatePlaceboCheckbox( "Delete entries?" );
            base.DelayedBuild();
        }

        /// <summary>
        /// Refuses non-relay events while keeping the base's result for relay events.
        /// </summary>
        protected override bool CanShowView()
        {
            bool result = base.CanShowView();
            if( !DataTableCacheGet.Event.IsRelay )
            {
                result = false;
            }
            return result;
        }

        protected override bool IsDeleteAll
        {
            get { return true; }
        }

        /// <summary>
        /// Uses the stronger confirmation and deletes the teams one at a time, each in its own
        /// transaction, without a class-level notification.
        /// </summary>
        protected override void Delete()
        {
            Application.ShowSuperQuestion( "Delete relay teams?", delegate
            {
                BackgroundProcess( delegate
                {
                    foreach( RelayTeam relayTeam in RelayTeam.GetAllTeams( DataTableCacheGet.Event ) )
                    {
                        View.DataTableCacheSetBase dataTableCacheSetRelayTeam = new DataTableCacheSetRelayTeam<DataTableCacheGetEvent>( this, relayTeam );
                        DeleteRelayTeam( new DataTableCacheGetRelayTeam( this ) );
                        dataTableCacheSetRelayTeam.RemoveFromCache();
                    }
                } );
            } );
        }
    }

    /// <summary>
    /// Deletes the single team the view is opened on, notifying through that team's getter.
    /// </summary>
    public class DeleteRelayTeamView : DeleteRelayClassOrTeamViewBase<DataTableCacheGetRelayTeam>
    {
        public DeleteRelayTeamView( SiTiming application, View parentView ) : base( application, parentView )
        {
        }

        public override string GetName()
        {
            return "Delete Relay Team";
        }

        protected override bool IsDeleteAll
        {
            get { return false; }
        }

        protected override void Delete()
        {
            Application.ShowQuestion( "Delete relay team?", delegate
            {
                BackgroundProcess( delegate
                {
                    DeleteRelayTeam( DataTableCacheGet );
                } );
            } );
        }
    }

    #endregion

    #region Course or class


    /// <summary>
    /// Base for deleting classes and courses. deleteEntries chooses between deleting the affected
    /// entry events and just clearing their class; the control-master and RDO checkboxes are hidden
    /// here, and the course views make the control-master one visible.
    /// </summary>
    public abstract class DeleteCourseOrClassViewBase<T> : DeleteEntriesBasic<T> where T : DataTableCacheGetEvent
    {
        protected CheckBox deleteEntries;
        protected CheckBox deleteControlMasters;
        protected CheckBox deleteRDO;

        public DeleteCourseOrClassViewBase( SiTiming application, View parentView ) : base( application, parentView )
        {
        }

        protected override void DelayedBuild()
        {
            deleteEntries = new CheckBox( this );
            deleteEntries.ChangeDelegate = ChangeDeleteEntries;

            deleteControlMasters = new CheckBox( this );
            deleteControlMasters.ChangeDelegate = ChangeDeleteAllControlMasters;
            deleteControlMasters.Visible = false;

            deleteRDO = new CheckBox( this );
            deleteRDO.Text = ControlMaster.IncludingRdoLabel;
            deleteRDO.Visible = false;

            base.DelayedBuild();
        }

        /// <summary>
        /// The view starts with the inherited CheckBoxesEnabled off and RDO disabled, and
        /// ChangeDeleteEntries turns CheckBoxesEnabled on when deleteEntries is ticked.
        /// deleteEntries is enabled only for non-relay events.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            CheckBoxesEnabled = false;
            if( deleteRDO != null )
            {
                deleteRDO.Enabled = false;
            }
            deleteEntries.Enabled = !DataTableCacheGet.Event.IsRelay;
        }

        private void ChangeDeleteEntries()
        {
            CheckBoxesEnabled = deleteEntries.Value;
        }

        /// <summary>
        /// Keeps the RDO checkbox enabled only while the control-master checkbox is ticked.
        /// </summary>
        private void ChangeDeleteAllControlMasters()
        {
            if( deleteRDO != null )
            {
                deleteRDO.Enabled = deleteControlMasters.Value;
            }
        }

        /// <summary>
        /// Builds a checkbox label from the thing's name, for example DeleteEntriesText("Class") as
        /// used by DeleteClassView.
        /// </summary>
        protected string DeleteEntriesText( string deleteThingName )
        {
            return "Delete any entries on " + deleteThingName + "? (Otherwise they will be left with no class or course assigend)";
        }

        /// <summary>
        /// Example: DeleteQuestion("Course", "to this Course") on a relay event yields "Delete
        /// Course? Any relay teams which have a leg assigned to this Course will have that
        /// assignment removed."; on other events only the first sentence is used.
        /// </summary>
        protected string DeleteQuestion( string deleteThingName, string relayText )
        {
            string result = "Delete " + deleteThingName + "?";
            if( DataTableCacheGet.Event.IsRelay )
            {
                result += " Any relay teams which have a leg assigned " + relayText + " will have that assignment removed.";
            }
            return result;
        }

        /// <summary>
        /// Each entry event in the class is handled in its own transaction and removed from the
        /// cache. Only then is the class deleted, in a last transaction that notifies ClassDeleted,
        /// so none of the entry events listed still points at the class.
        /// </summary>
        protected void DeleteClass( DataTableCacheGetClass getClass )
        {
            foreach( EntryEvent entryEvent in EntryEvent.GetEntriesByClass( getClass.Class ) )
            {
                View.DataTableCacheSetBase[] dataTableCacheSetEntry = DataTableCacheSetEntryAndEntryEvent<T>.SetEntryAndEntryEvent( this, entryEvent );
                DeleteOrRemoveClassFromEntry( new DataTableCacheGetEntryEvent( this ) );
                foreach( View.DataTableCacheSetBase dataTableCacheSetEntryItem in dataTableCacheSetEntry )
                {
                    dataTableCacheSetEntryItem.RemoveFromCache();
                }
            }

            RunTransaction(
                delegate( DataTransaction transaction )
                {
                    getClass.Class.Delete( transaction );
                }
            ,
                getClass.ClassDeleted
            );
        }

        /// <summary>
        /// If deleteEntries is disabled (relay events) or unticked, the entry event's class is set
        /// to null and the entry event is saved. Otherwise its SI data and the entry event are
        /// deleted, and when the entry has no entry events left, its competitors and the entry
        /// itself are deleted too. For example, an entry on two events keeps one entry event, so
        /// the entry stays. No notification delegate is passed.
        /// </summary>
        private void DeleteOrRemoveClassFromEntry( DataTableCacheGetEntryEvent getEntryEvent )
        {
            RunTransaction(
                delegate( DataTransaction transaction )
                {
                    if( !deleteEntries.Enabled || !deleteEntries.Value )
                    {
                        getEntryEvent.EntryEvent.Class = null;
                        getEntryEvent.EntryEvent.Save( transaction, false, false );
                    }
                    else
                    {
                        DeleteSiCardAndDownloadsAndPunches( transaction, getEntryEvent.EntryEvent );
                        getEntryEvent.EntryEvent.Delete( transaction );
                        if( EntryEvent.EntryMasterCountEntryEvents( getEntryEvent.EntryEvent.Entry ) == 0 )
                        {
                            foreach( Competitor competitor in getEntryEvent.EntryEvent.Entry.Competitors )
                            {
                                competitor.Delete( transaction );
                            }
                            getEntryEvent.EntryEvent.Entry.Delete( transaction );
                        }
                    }
                }
            ,
                null
            );
        }
    }

    /// <summary>
    /// Deletes one class; the entries in it are handled according to deleteEntries.
    /// </summary>
    public class DeleteClassView : DeleteCourseOrClassViewBase<DataTableCacheGetClass>
    {
        public DeleteClassView( SiTiming application, View parentView ) : base( application, parentView )
        {
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();
            deleteEntries.Text = DeleteEntriesText( "Class" );
        }

        public override string GetName()
        {
            return "Delete Class";
        }

        protected override bool IsDeleteAll
        {
            get { return false; }
        }

        /// <summary>
        /// Adds a second question when GetClassesForCourse returns exactly one class, meaning this
        /// class is the course's last one, and the user must accept every question before the
        /// delete runs.
        /// </summary>
        protected override void Delete()
        {
            List<MultipleQuestion> questions = new List<MultipleQuestion>();
            questions.Add( new MultipleQuestion( DeleteQuestion( "Class", "to this Class" ) ) );
            if( Class.GetClassesForCourse( DataTableCacheGet.Class.Course ).Length == 1 )
            {
                questions.Add( new MultipleQuestion( "This is last Class on the Course. Without a Class, a Course will not be able to have any entries until you create a new Class. Continue anyway?" ) );
            }

            Application.MultipleQuestions( questions.ToArray(), delegate
            {
                BackgroundProcess( delegate
                {
                    DeleteClass( DataTableCacheGet );
                } );
            } );
        }
    }

    /// <summary>
    /// Base for course deletes. It shows the control-master checkbox and provides DeleteCourse,
    /// which cascades through every class on the course.
    /// </summary>
    public abstract class DeleteCourseViewBase<T> : DeleteCourseOrClassViewBase<T> where T : DataTableCacheGetEvent
    {
        public DeleteCourseViewBase( SiTiming application, View parentView ) : base( application, parentView )
        {
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();
            deleteControlMasters.Visible = true;
        }

        /// <summary>
        /// Deletes each class through DeleteClass, with its own cache entry, and then, in one final
        /// transaction, the course's award levels followed by the course and its variants; the
        /// caller's deleted delegate is passed to that last transaction.
        /// </summary>
        protected void DeleteCourse( DataTableCacheGetCourse getCourse, View.DataTableCacheGetBase.DeletedDelegate deleted )
        {
            foreach( Class cls in Class.GetClassesForCourse( getCourse.Course ) )
            {
                View.DataTableCacheSetBase dataTableCacheSetClass = new DataTableCacheSetClass<T>( this, cls );
                DeleteClass( new DataTableCacheGetClass( this ) );
                dataTableCacheSetClass.RemoveFromCache();
            }

            RunTransaction(
                delegate( DataTransaction transaction )
                {
                    foreach( GaldaVio.SiTimingBase.AwardLevel awardLevel in AwardLevel.GetAwardLevelsForCourse( getCourse.Course ) )
                    {
                        awardLevel.Delete( transaction );
                    }
                    getCourse.Course.DeleteAndVariants( transaction );
                }
            ,
                deleted
            );
        }
    }

    /// <summary>
    /// Deletes a course and can also delete control masters that no remaining course uses;
    /// subclasses supply the cache notification through DataTableCacheDeleted.
    /// </summary>
    public abstract class DeleteCourseView<T> : DeleteCourseViewBase<T> where T : DataTableCacheGetCourse
    {
        public DeleteCourseView( SiTiming application, View parentView ) : base( application, parentView )
        {
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();
            deleteEntries.Text = DeleteEntriesText( "Course" );
            deleteControlMasters.Text = "Delete unused Control Masters?";
        }

        public override string GetName()
        {
            return "Delete Course";
        }

        protected override bool IsDeleteAll
        {
            get { return false; }
        }

        protected override void Delete()
        {
            Application.ShowQuestion( DeleteQuestion( "Course", "to this Course" ),
                delegate
                {
                    BackgroundProcess( delegate
                    {
                        // The control masters are gathered before DeleteCourse runs, because
                        // DeleteAndVariants removes the variants whose controls name them.
                        List<ControlMaster> controlMasters = new List<ControlMaster>();
                        if( deleteControlMasters.Value )
                        {
                            foreach( CourseVariant variant in DataTableCacheGet.Course.Variants )
                            {
                                foreach( CourseControl courseControl in variant.Controls )
                                {
                                    ControlMaster controlMaster = courseControl.ControlMaster;
                                    // A control used in several variants, or several times, is
                                    // added only once.
                                    if( !controlMasters.Contains( controlMaster ) )
                                    {
                                        controlMasters.Add( controlMaster );
                                    }
                                }
                            }
                        }

                        DeleteCourse( DataTableCacheGet, DataTableCacheDeleted );

                        if( deleteControlMasters.Value )
                        {
                            foreach( ControlMaster controlMaster in controlMasters )
                            {
                                // A control master is deleted only when no course uses it any
                                // more. For example, a control shared with one other course
                                // returns a length of 1 and is kept.
                                if( Course.GetCoursesWithControl( controlMaster ).Length == 0 )
                                {
                                    View.DataTableCacheSetBase dataTableCacheSetClass = new DataTableCacheSetControlMaster<T>( this, controlMaster );
                                    DeleteControlMaster( new DataTableCacheGetControlMaster( this ) );
                                    dataTableCacheSetClass.RemoveFromCache();
                                }
                            }
                        }

                    } );
                }
            );
        }

        /// <summary>
        /// Supplies the notification delegate passed to DeleteCourse.
        /// </summary>
        protected abstract void DataTableCacheDeleted();

        /// <summary>
        /// Deletes one control master in its own transaction and notifies ControlMasterDeleted.
        /// </summary>
        private void DeleteControlMaster( DataTableCacheGetControlMaster getControlMaster )
        {
            RunTransaction(
                delegate( DataTransaction transaction )
                {
                    getControlMaster.ControlMaster.DeleteAndCheckStopControl( transaction );
                }
            ,
                getControlMaster.ControlMasterDeleted
            );
        }

        /// <summary>
        /// When control masters were deleted, Recalculator.RecalcCheckEvent runs first, and the
        /// base finishing step runs in its completion delegate; otherwise the base runs directly.
        /// </summary>
        protected override void FinishedDeleting()
        {
            if( !deleteControlMasters.Value )
            {
                base.FinishedDeleting();
            }
            else
            {
                Recalculator.RecalcCheckEvent<T>( this,
                    delegate
                    {
                        base.FinishedDeleting();
                    }
                );
            }
        }
    }

    /// <summary>
    /// Concrete course delete view that sends CourseDeleted as its cache notification.
    /// </summary>
    public class DeleteCourseWithVariantsView : DeleteCourseView<DataTableCacheGetCourse>
    {
        public DeleteCourseWithVariantsView( SiTiming application, View parentView ) : base( application, parentView )
        {
        }

        protected override void DataTableCacheDeleted()
        {
            DataTableCacheGet.CourseDeleted();
        }
    }

    #endregion
}
