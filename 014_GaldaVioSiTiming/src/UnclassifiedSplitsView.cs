using System;
using System.Collections.Generic;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Lists the splits of every unclassified finisher, so mispunches can be checked before the
    /// results are final. Each entry gets a line of its own followed by its splits.
    /// </summary>
    public class UnclassifiedSplitsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IRefreshView
    {
        private DataLabel count;
        private GridNoData grid;

        public UnclassifiedSplitsView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        /// <summary>
        /// Unclassified as the entry list's filter has it: a finisher with all cards back who was
        /// present at a course control and is disqualified. Sorted by bib number where the event
        /// uses them, otherwise by card.
        /// </summary>
        internal static EntryEvent[] GetUnclassifiedEntries(Event eventObj)
        {
            List<EntryEvent> unclassified = new List<EntryEvent>();
            foreach (EntryEvent entryEvent in EntryEvent.GetAllEntriesOnEvent(eventObj))
            {
                if (entryEvent.GotResultData && entryEvent.AllReturnedOrLostBroken && entryEvent.PresentAtAnyCourseControl && entryEvent.Result.Disq)
                {
                    unclassified.Add(entryEvent);
                }
            }
            EntryEvent[] result = unclassified.ToArray();
            Array.Sort(result, new EntryEvent.EntryEventSorter(eventObj, eventObj.BibNumberApplies(false) ? EntryEvent.SortOrder.BibNumber : EntryEvent.SortOrder.CardNumber));
            return result;
        }

        /// <summary>
        /// Bib number where the event uses them, then name and course/class.
        /// </summary>
        internal static string EntryLegend(EntryEvent entryEvent)
        {
            List<string> legend = new List<string>();
            if (entryEvent.Event.BibNumberApplies(false))
            {
                legend.Add(entryEvent.BibNumberForDisplay(false).Number);
            }
            legend.Add(entryEvent.Entry.NameForDisplay);
            legend.Add(Class.CourseClassFormat(entryEvent.Class));
            return string.Join(" ", legend.ToArray());
        }

        protected override void DelayedBuild()
        {
            this.count = new DataLabel(this);
            this.grid = new GridNoData(this, 7);
            this.grid.setColumnWidths(60, 60, 150, 80, 80, 100, 200);
            this.grid.SetTitles("Number", "Code", "Description", "Leg", "Elapsed", "Time of Day", "Error");
            this.grid.setColumnRightAlign(3, true);
            this.grid.setColumnRightAlign(4, true);
            this.grid.setColumnRightAlign(5, true);
        }

        public override string GetName()
        {
            return "Unclassified Splits";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            this.Refresh();
        }

        public void Refresh()
        {
            Event eventObj = this.DataTableCacheGet.Event;
            EntryEvent[] unclassified = GetUnclassifiedEntries(eventObj);
            this.count.Text = unclassified.Length + " Unclassified";
            List<GridNoData.GridNoDataRow> rows = new List<GridNoData.GridNoDataRow>();
            foreach (EntryEvent entryEvent in unclassified)
            {
                rows.Add(new GridNoData.GridNoDataRow(new string[] { EntryLegend(entryEvent), null, null, null, null, null, entryEvent.ResultValue(false, null, true) }));
                foreach (StoredSplit split in entryEvent.Result.Splits)
                {
                    rows.Add(new GridNoData.GridNoDataRow(new string[] {
                        split.PublishedSequence,
                        split.PublishedCode,
                        split.ControlNameLong,
                        eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, split.Leg),
                        eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, split.Elapsed),
                        eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, split.TimeOfDay, false),
                        split.Error }, StoredResultHelper.SplitTextColour(split), null));
                }
            }
            this.grid.SetData(rows.ToArray());
        }
    }
}
