/*
 * Lists competitors whose recorded leg time into the finish control is negative. The job has one
 * untitled group. Each read of Rows loads every entry of the event, sorts the entries by bib
 * number or card number, and checks the first finish split of each entry that has result data.
 * Only entries whose finish leg is present and below zero become rows, and each row prints the bib
 * number, name and that leg time.
 */
using GaldaVio.Base;
using GaldaVio.Base.SiData;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
    public class PrintNegativeFinalSplitView : PrintViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        public PrintNegativeFinalSplitView(SiTiming application, View parentView)
            : base(application, parentView, "Negative Finish Leg Time")
        {
        }

        protected override PrintJobBase Print(PrintJobParameters printJobParameters)
        {
            return new PrintNegativeFinalSplit(Application, printJobParameters,
                DataTableCacheGet.Event);
        }

        private class PrintNegativeFinalSplit : SiTimingPrintJobEvent
        {
            public PrintNegativeFinalSplit(Application application, PrintJobParameters printJobParameters, Event eventObj)
                : base(application, printJobParameters, eventObj)
            {
            }

            protected override string[] Titles
            {
                get
                {
                    List<string> ret = new List<string>(base.Titles);
                    ret.Add("Negative Finish Leg Time");
                    return ret.ToArray();
                }
            }

            protected override Group[] Groups
            {
                get
                {
                    // One untitled group covers the whole event.
                    return new FinalSplitGroup[]
                    {
                        new FinalSplitGroup(this)
                    };
                }
            }

            private class FinalSplitGroup : StandardFormatGroup<PrintNegativeFinalSplit>
            {
                private Column BibNumber { get; set; }
                private Column Name { get; set; }
                private Column FinalSplit { get; set; }

                public FinalSplitGroup(PrintNegativeFinalSplit printJob)
                    : base(printJob, null)
                {
                    BibNumber = new Column(columns);
                    Name = new Column(columns);
                    FinalSplit = new Column(columns);
                }

                protected override bool ColumnApplies(int columnNo)
                {
                    if (columnNo == BibNumber.Number)
                    {
                        // The bib column prints only when the event uses bib numbers; name and
                        // finish leg time always print.
                        return this.PrintJob.eventObj.BibNumberApplies(false);
                    }

                    return true;
                }

                protected override Alignment ColumnAlign(int columnNo)
                {
                    if (columnNo == FinalSplit.Number)
                    {
                        // The finish leg time is right aligned and the other columns left.
                        return Alignment.Right;
                    }

                    return Alignment.Left;
                }

                protected override string ColumnTitle(int columnNo)
                {
                    if (columnNo == BibNumber.Number)
                    {
                        // The heading comes from the event's bib number type.
                        return EntryEvent.BibNumberTypeLabel(this.PrintJob.eventObj, false);
                    }
                    else if (columnNo == Name.Number)
                    {
                        return "Name";
                    }
                    else if (columnNo == FinalSplit.Number)
                    {
                        return "Finish Leg Time";
                    }
                    else
                    {
                        return string.Empty;
                    }
                }

                protected override GroupRow[] Rows
                {
                    get
                    {
                        List<FinalSplitGroupRow> ret = new List<FinalSplitGroupRow>();

                        // Entries are loaded and filtered on every read of Rows rather than once
                        // in the constructor.
                        EntryEvent[] entries = EntryEvent.GetAllEntriesOnEvent(PrintJob.eventObj);
                        EntryEvent.SortOrder sortOrder;

                        // Bib number order when bib numbers apply, otherwise card number order;
                        // this sets the printed order.
                        if (PrintJob.eventObj.BibNumberApplies(false))
                        {
                            sortOrder = EntryEvent.SortOrder.BibNumber;
                        }
                        else
                        {
                            sortOrder = EntryEvent.SortOrder.CardNumber;
                        }

                        Array.Sort<EntryEvent>(entries, new EntryEvent.EntryEventSorter(PrintJob.eventObj, sortOrder));

                        foreach (EntryEvent entry in entries)
                        {
                            // Entries without result data have no splits to check and are skipped.
                            if (entry.GotResultData)
                            {
                                foreach (StoredSplit split in entry.Result.Splits)
                                {
                                    // Only a split at the finish control counts, and the first one
                                    // found ends the scan for this entry whatever its value.
                                    if (split.CourseControlNumber != null && split.CourseControlNumber == CourseControl.FinishControlNumber)
                                    {
                                        // A missing leg, or one of zero or more, excludes the
                                        // entry; e.g. a leg of minus four seconds is listed, while
                                        // zero or seventy-two seconds is not.
                                        if (split.Leg == null || split.Leg.Value >= TimeSpan.Zero)
                                        {
                                            break;
                                        }

                                        // The split is stored with the entry so the row can print
                                        // its leg time.
                                        ret.Add(new FinalSplitGroupRow(this, entry, split));

                                        break;
                                    }
                                }
                            }
                        }

                        return ret.ToArray();
                    }
                }

                private class FinalSplitGroupRow : GroupRow<FinalSplitGroup>
                {
                    private EntryEvent entry;
                    private StoredSplit split;

                    public FinalSplitGroupRow(FinalSplitGroup group, EntryEvent entry, StoredSplit split)
                        : base(group)
                    {
                        this.entry = entry;
                        this.split = split;
                    }

                    public override string ColumnValue(int columnNo)
                    {
                        if (columnNo == base.Group.BibNumber.Number)
                        {
                            // Bib number and name come from the entry, the time from the stored
                            // finish split.
                            return entry.BibNumberForDisplay(false).Number;
                        }
                        else if (columnNo == base.Group.Name.Number)
                        {
                            return entry.Entry.NameForDisplay;
                        }
                        else if (columnNo == base.Group.FinalSplit.Number)
                        {
                            // Leg always has a value here because rows are only built for splits
                            // whose Leg is present and negative.
                            return this.Group.PrintJob.eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, split.Leg.Value, false);
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }
                }
            }
        }
    }
}
