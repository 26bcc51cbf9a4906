/*
 * Handles .lif imports for non-relay events: the class index in the file maps to the event's class
 * list, and numbers are bib numbers. FindClass also records the file's start time as the class
 * mass start time. FindEntryEvent limits bib matches to the class that dataTableCacheGetClass
 * exposes.
 */
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using static GaldaVio.WinBase.View;
using System;

namespace GaldaVio.SiTiming {
    public class ImportFinishLynxResultsViewIndividual : ImportFinishLynxResultsViewBase {
        /// <summary>
        /// Exposes the class that mass start checks and bib matching run against.
        /// </summary>
        private DataTableCacheGetClass dataTableCacheGetClass;

        public ImportFinishLynxResultsViewIndividual(SiTiming application,View parentView) : base(application,parentView) {
        }

        protected override void DelayedBuild() {
            base.DelayedBuild();
            dataTableCacheGetClass=new DataTableCacheGetClass(this);
        }

        protected override bool CanShowView() {
            bool ret=base.CanShowView();
            if (DataTableCacheGet.Event.IsRelay) ret=false;
            return ret;
        }
        protected override View.DataTableCacheSetBase FindClass(int classPtr,string className,TimeSpan startTime) {
            DataTableCacheSetClass<DataTableCacheGetEvent> ret=null;

            Class[] classes=Class.GetClassesForEvent(DataTableCacheGet.Event);
            // An index at or past the end of the class list, or a name that differs from the
            // file's title, ends the import with a logged reason.
            if (classes.Length<=classPtr) LogMessage("Class number higher than number of classes.");
            else if (classes[classPtr].Name!=className) LogMessage("Class names do not match.");
            else {
                ret=new DataTableCacheSetClass<DataTableCacheGetEvent>(this,classes[classPtr]);
                // Saves only when there is no mass start time yet or it differs from the file, so
                // repeated imports of the same class do not write again; Recalc runs after the
                // save.
                if (!dataTableCacheGetClass.Class.MassStartTime.HasValue || dataTableCacheGetClass.Class.MassStartTime.Value!=startTime) {
                    RunTransaction((DataTransaction transaction) => {
                        dataTableCacheGetClass.Class.MassStartTime=startTime;
                        dataTableCacheGetClass.Class.Save(transaction);
                    },() => {
                        dataTableCacheGetClass.Class.Recalc(LogException);
                        LogMessage(dataTableCacheGetClass.Class.Name+" mass start time added.");
                    },LogException);
                }
            }
            return ret;
        }
        protected override EntryEvent FindEntryEvent(int number) {
            EntryEvent ret=null;
            // A bib number can match entries in several classes; the first one in the current
            // class is used, and entries with no class are ignored.
            foreach (EntryEvent e in EntryEvent.FindByBibNumber(DataTableCacheGet.Event,number.ToString())) {
                if (e.Class!=null && e.Class==dataTableCacheGetClass.Class) {
                    ret=e;
                    break;
                }
            }
            if (ret==null) LogMessage("Cannot find entry "+number.ToString());
            return ret;
        }
        protected override string EntryEventRepresentation(EntryEvent entryEvent) {
            return entryEvent.Entry.RecordRepresentation;
        }
    }
}
