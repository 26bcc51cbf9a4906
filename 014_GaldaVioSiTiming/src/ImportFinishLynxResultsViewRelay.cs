/*
 * Handles .lif imports for relay events: the class index maps to the event's relay classes, and
 * each number is a team number within that class. As with individual classes, the file's start
 * time becomes the relay class mass start time when it differs. Each finish is written to the
 * team's final leg.
 */
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using static GaldaVio.WinBase.View;
using System;

namespace GaldaVio.SiTiming {
    public class ImportFinishLynxResultsViewRelay : ImportFinishLynxResultsViewBase {
        /// <summary>
        /// Exposes the relay class whose mass start time is checked and whose teams are searched.
        /// </summary>
        private DataTableCacheGetRelayClass dataTableCacheGetRelayClass=null;

        public ImportFinishLynxResultsViewRelay(SiTiming application,View parentView) : base(application,parentView) {
        }

        protected override void DelayedBuild() {
            base.DelayedBuild();
            dataTableCacheGetRelayClass=new DataTableCacheGetRelayClass(this);
        }
        protected override bool CanShowView() {
            bool ret=base.CanShowView();
            if (!DataTableCacheGet.Event.IsRelay) ret=false;
            return ret;
        }
        protected override View.DataTableCacheSetBase FindClass(int classPtr,string className,TimeSpan startTime) {
            DataTableCacheSetRelayClass ret=null;

            RelayClass[] classes=RelayClass.GetClassesForEvent(DataTableCacheGet.Event);
            // The same index and name checks as for individual classes; on failure null is
            // returned and no rows are processed.
            if (classes.Length<=classPtr) LogMessage("Class number higher than number of classes.");
            else if (classes[classPtr].Name!=className) LogMessage("Class names do not match.");
            else {
                ret=new DataTableCacheSetRelayClass(this,classes[classPtr]);
                // Writes the start time only when it is missing or has changed, then recalculates
                // the relay class.
                if (!dataTableCacheGetRelayClass.RelayClass.MassStartTime.HasValue || dataTableCacheGetRelayClass.RelayClass.MassStartTime.Value!=startTime) {
                    RunTransaction((DataTransaction transaction) => {
                        dataTableCacheGetRelayClass.RelayClass.MassStartTime=startTime;
                        dataTableCacheGetRelayClass.RelayClass.Save(transaction);
                    },() => {
                        dataTableCacheGetRelayClass.RelayClass.Recalc(LogException);
                        LogMessage(classes[classPtr].Name+" mass start time added.");
                    },LogException);
                }
            }
            return ret;
        }
        protected override EntryEvent FindEntryEvent(int number) {
            EntryEvent ret=null;
            // Team numbers are looked up only within the current relay class, so the same number
            // in another class is never matched.
            RelayTeam team=RelayTeam.GetTeamByClassAndTeamNumber(dataTableCacheGetRelayClass.RelayClass,number);
            if (team==null) LogMessage("Cannot find team "+number.ToString());
            else ret=team.GetEntryEvent(new RelayClass.LegAndParallelNumber(dataTableCacheGetRelayClass.RelayClass.NumLegs,1));
            return ret;
        }
        protected override string EntryEventRepresentation(EntryEvent entryEvent) {
            return entryEvent.RelayTeam.RecordRepresentation;
        }
    }
}
