using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Prints the splits of every unclassified finisher, one group per entry, the same entries as
    /// the Unclassified Splits screen.
    /// </summary>
    public class PrintUnclassifiedSplitsView : PrintViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        public PrintUnclassifiedSplitsView(SiTiming application, View parentView)
            : base(application, parentView, "Unclassified Splits")
        {
        }

        protected override PrintJobBase Print(PrintJobParameters printJobParameters)
        {
            return new PrintUnclassifiedSplits(Application, printJobParameters, DataTableCacheGet.Event);
        }

        private class PrintUnclassifiedSplits : SiTimingPrintJobEvent
        {
            public PrintUnclassifiedSplits(Application application, PrintJobParameters printJobParameters, Event eventObj)
                : base(application, printJobParameters, eventObj)
            {
            }

            protected override string[] Titles
            {
                get
                {
                    List<string> ret = new List<string>(base.Titles);
                    ret.Add("Unclassified Splits");
                    return ret.ToArray();
                }
            }

            protected override Group[] Groups
            {
                get
                {
                    List<Group> groups = new List<Group>();
                    foreach (EntryEvent entryEvent in UnclassifiedSplitsView.GetUnclassifiedEntries(this.eventObj))
                    {
                        groups.Add(new SplitsGroup(this, entryEvent));
                    }
                    return groups.ToArray();
                }
            }

            private class SplitsGroup : StandardFormatGroup<PrintUnclassifiedSplits>
            {
                private EntryEvent entryEvent;

                private Column Sequence { get; set; }
                private Column Code { get; set; }
                private Column Description { get; set; }
                private Column Leg { get; set; }
                private Column Elapsed { get; set; }
                private Column TimeOfDay { get; set; }
                private Column Error { get; set; }

                public SplitsGroup(PrintUnclassifiedSplits printJob, EntryEvent entryEvent)
                    : base(printJob, UnclassifiedSplitsView.EntryLegend(entryEvent) + " " + entryEvent.ResultValue(false, null, true))
                {
                    this.entryEvent = entryEvent;
                    Sequence = new Column(columns);
                    Code = new Column(columns);
                    Description = new Column(columns);
                    Leg = new Column(columns);
                    Elapsed = new Column(columns);
                    TimeOfDay = new Column(columns);
                    Error = new Column(columns);
                }

                protected override Alignment ColumnAlign(int columnNo)
                {
                    if (columnNo == Leg.Number || columnNo == Elapsed.Number || columnNo == TimeOfDay.Number)
                    {
                        return Alignment.Right;
                    }
                    return Alignment.Left;
                }

                protected override string ColumnTitle(int columnNo)
                {
                    if (columnNo == Sequence.Number) return "Number";
                    if (columnNo == Code.Number) return "Code";
                    if (columnNo == Description.Number) return "Description";
                    if (columnNo == Leg.Number) return "Leg";
                    if (columnNo == Elapsed.Number) return "Elapsed";
                    if (columnNo == TimeOfDay.Number) return "Time of Day";
                    if (columnNo == Error.Number) return "Error";
                    return string.Empty;
                }

                protected override GroupRow[] Rows
                {
                    get
                    {
                        List<SplitRow> rows = new List<SplitRow>();
                        foreach (StoredSplit split in entryEvent.Result.Splits)
                        {
                            rows.Add(new SplitRow(this, split));
                        }
                        return rows.ToArray();
                    }
                }

                private class SplitRow : GroupRow<SplitsGroup>
                {
                    private StoredSplit split;

                    public SplitRow(SplitsGroup group, StoredSplit split)
                        : base(group)
                    {
                        this.split = split;
                    }

                    public override string ColumnValue(int columnNo)
                    {
                        Event eventObj = Group.entryEvent.Event;
                        if (columnNo == Group.Sequence.Number) return split.PublishedSequence;
                        if (columnNo == Group.Code.Number) return split.PublishedCode;
                        if (columnNo == Group.Description.Number) return split.ControlNameLong;
                        if (columnNo == Group.Leg.Number) return eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, split.Leg);
                        if (columnNo == Group.Elapsed.Number) return eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, split.Elapsed);
                        if (columnNo == Group.TimeOfDay.Number) return eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, split.TimeOfDay, false);
                        if (columnNo == Group.Error.Number) return split.Error;
                        return string.Empty;
                    }
                }
            }
        }
    }
}
