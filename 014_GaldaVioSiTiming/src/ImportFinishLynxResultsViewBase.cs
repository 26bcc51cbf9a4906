/*
 * Imports a .lif results file for one class and writes each finisher's finish time and position
 * onto their entry. ReadFile reads the title row to pick the class and start time, asks the
 * subclass (through FindClass) to locate the class, then takes each data row through
 * FindEntryEvent and UpdateEntryEvent in a separate transaction. Subclasses decide how class
 * numbers and competitor numbers map to records, and how entries are described in the log.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using static GaldaVio.WinBase.View;
using System;
using ManualValue = GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTiming {
    public abstract class ImportFinishLynxResultsViewBase : View<SiTiming,SiTimingDatabase,DataTableCacheGetEvent>, IReadFileView {
        /// <summary>
        /// Output of each row and each failure goes to logWindow, so a bad row is reported and
        /// skipped instead of stopping the import.
        /// </summary>
        private TextBoxBrowseFile filename;
        private LogWindow logWindow;

        public ImportFinishLynxResultsViewBase(SiTiming application,View parentView) : base(application,parentView,false) {
        }

        /// <summary>
        /// Controls are created here instead of in the constructor, and subclasses call this base
        /// version before adding their own caches.
        /// </summary>
        protected override void DelayedBuild() {
            filename=new TextBoxBrowseFile(this,true);
            filename.Label="Filename";
            filename.SetFileExtension(new string[] {".lif"});
            Button button=new Button(this);
            button.SetAction(WinAction.ReadFile);
            logWindow=new LogWindow(this,true);
        }
        /// <summary>
        /// Returns null after logging a reason when the class cannot be matched; ReadFile then
        /// skips every row.
        /// </summary>
        protected abstract View.DataTableCacheSetBase FindClass(int classPtr,string className,TimeSpan startTime);
        /// <summary>
        /// Returns null when no entry matches the number; that row is skipped.
        /// </summary>
        protected abstract EntryEvent FindEntryEvent(int number);
        protected abstract string EntryEventRepresentation(EntryEvent entryEvent);

        public override string GetName() {
            return "Import FinishLynx Results File";
        }

        /// <summary>
        /// The view is offered only when the event uses bib numbers and accepts finish times from
        /// an outside source.
        /// </summary>
        protected override bool CanShowView() {
            bool ret=base.CanShowView();
            Event ev=DataTableCacheGet.Event;
            if (!ev.BibNumberApplies(true)) ret=false;
            if (!ev.ExternalSourceTimes) ret=false;
            return ret;
        }

        /// <summary>
        /// Title columns hold the class number (0), class name (3) and start time (10); row columns
        /// hold position (0), number (1) and time taken (6).
        /// </summary>
        public void ReadFile() {
            if (!ValidateView()) return;
            View.DataTableCacheSetBase dataTableCacheSetClass=null;

            try {
                CSV csv=CSV.Read(filename.Value,11,true);
                if (!int.TryParse(csv.Titles[0],out int classPtr)) LogMessage("Non-numeric class number.");
                else if (classPtr<101) LogMessage("Class number lower than first class expected.");
                else {
                    // Class numbers begin at 101, so 101 becomes index 0 and 103 becomes index 2.
                    classPtr-=101;
                    if (!TimeSpan.TryParse(csv.Titles[10],out TimeSpan startTime)) LogMessage("Start time cannot be parsed.");
                    else {
                        // Rounds to whole milliseconds, so 10:00:00.1237 becomes 10:00:00.124 and
                        // matches the stored mass start time.
                        startTime=TimeSpan.FromMilliseconds(Math.Round(startTime.TotalMilliseconds));
                        dataTableCacheSetClass=FindClass(classPtr,csv.Titles[3],startTime);
                        if (dataTableCacheSetClass!=null) {
                            foreach (CSV.Row row in csv.Rows) {
                                // Short times such as 25:13.450 use the first format; times over
                                // an hour fall back to the second.
                                TimeSpan? timeTaken=TimeFunctions.ParseTimeSpan(row.Contents[6],"MM:SS.FFF");
                                if (!timeTaken.HasValue) timeTaken=TimeFunctions.ParseTimeSpan(row.Contents[6],"HH:MM:SS.FFF");
                                if (!timeTaken.HasValue) LogMessage("Time taken cannot be parsed row "+row.RowNumber+".");
                                else if (!int.TryParse(row.Contents[1],out int number)) LogMessage("Number cannot be parsed row "+row.RowNumber+".");
                                else if (!int.TryParse(row.Contents[0],out int position)) LogMessage("Position cannot be parsed row "+row.RowNumber+".");
                                else {
                                    EntryEvent entryEvent=FindEntryEvent(number);
                                    if (entryEvent!=null) {
                                        View.DataTableCacheSetBase[] datatableCacheSetEntry=DataTableCacheSetEntryAndEntryEvent<DataTableCacheGetEvent>.SetEntryAndEntryEvent(this,entryEvent);
                                        DataTableCacheGetEntryEvent dataTableCacheGetEntryEvent=new DataTableCacheGetEntryEvent(this);
                                        RunTransaction((DataTransaction transaction) => {
                                            // The finish time is the class start plus time taken:
                                            // 10:00:00 + 25:13.450 gives 10:25:13.450.
                                            UpdateEntryEvent(transaction,dataTableCacheGetEntryEvent,startTime+timeTaken.Value,position);
                                        },() => {
                                            LogMessage(csv.Titles[3]+" - "+CommonFunctions.SmartPosition(position)+" - "+EntryEventRepresentation(dataTableCacheGetEntryEvent.EntryEvent)+" finish time updated.");
                                        },LogException);
                                        // The entry caches set up for this row are released after
                                        // its transaction, before the next row is read.
                                        foreach (View.DataTableCacheSetBase cacheSet in datatableCacheSetEntry) cacheSet.RemoveFromCache();
                                    }
                                }
                            }
                        }
                    }
                }
            } catch (Exception e) {LogException(e);} finally {dataTableCacheSetClass?.RemoveFromCache();}
        }
        /// <summary>
        /// Deletes any earlier external time and position before adding the new ones, so importing
        /// the same file twice replaces the values instead of duplicating them.
        /// </summary>
        private void UpdateEntryEvent(DataTransaction transaction,DataTableCacheGetEntryEvent dataTableCacheGetEntryEvent,TimeSpan finishTime,int position) {
            ManualValue.IManualValue manualValue=dataTableCacheGetEntryEvent.EntryEvent.GetManualValue("ExternalFinishTime");
            if (manualValue!=null) dataTableCacheGetEntryEvent.EntryEvent.RemoveManualValue(manualValue);
            manualValue=dataTableCacheGetEntryEvent.EntryEvent.GetManualValue("ExternalFinishPosition");
            if (manualValue!=null) dataTableCacheGetEntryEvent.EntryEvent.RemoveManualValue(manualValue);
            ManualValue.ManualValueTimeOfDay finishLynxTime=new ManualValue.ManualValueTimeOfDay();
            finishLynxTime.Name="ExternalFinishTime";
            finishLynxTime.Value=finishTime;
            dataTableCacheGetEntryEvent.EntryEvent.AddManualValue(finishLynxTime);
            ManualValue.ManualValueInteger finishPosition=new ManualValue.ManualValueInteger();
            finishPosition.Name="ExternalFinishPosition";
            finishPosition.Value=position;
            dataTableCacheGetEntryEvent.EntryEvent.AddManualValue(finishPosition);
            dataTableCacheGetEntryEvent.EntryEvent.Save(transaction);
        }
        protected void LogMessage(string message) {
            logWindow.LogMessage(message);
        }
        /// <summary>
        /// Logs the exception without a pop-up and shows its message in the view's log.
        /// </summary>
        protected void LogException(Exception e) {
            Application.LogExceptionNonVocal(e);
            LogMessage(Application.ExceptionMessage(e));
        }
    }
}
