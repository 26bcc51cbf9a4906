/*
 * Prints one table of every punch on the event's SI cards whose status is not OK. The group
 * constructor loads the entries, sorts them by bib number or card number, and flattens their
 * cards' punches into one list, pairing each punch with the card it came from. Rows then wraps
 * each pair in a row. Each row looks up its control once when built and formats the bib number,
 * name, card, code, description, time and status on request.
 */
using GaldaVio.Base;
using GaldaVio.Base.SiData;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
    public class PrintManualPunchesView : PrintViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        public PrintManualPunchesView(SiTiming application, View parentView)
            : base(application, parentView, "Manual Punches")
        {
        }

        protected override PrintJobBase Print(PrintJobParameters printJobParameters)
        {
            return new PrintManualPunches(Application, printJobParameters, DataTableCacheGet.Event);
        }

        private class PrintManualPunches : SiTimingPrintJobEvent
        {
            public PrintManualPunches(Application application, PrintJobParameters printJobParameters, Event eventObj)
                : base(application, printJobParameters, eventObj)
            {
            }

            protected override string[] Titles
            {
                get
                {
                    List<string> ret = new List<string>(base.Titles);
                    ret.Add("Manual Punches");
                    return ret.ToArray();
                }
            }

            protected override Group[] Groups
            {
                get
                {
                    // A single untitled group holds every listed punch, so the report has no split
                    // by class.
                    return new Group[] { new ManualPunchesGroup(this) };
                }
            }

            private class ManualPunchesGroup : StandardFormatGroup<PrintManualPunches>
            {
                /// <summary>
                /// Filled once in the constructor and only read by Rows, so punches that change
                /// after the group is built are not shown.
                /// </summary>
                private PunchBaseToSiCard[] punches;

                private Column BibNumber { get; set; }
                private Column Name { get; set; }
                private Column SiCard { get; set; }
                private Column Code { get; set; }
                private Column Description { get; set; }
                private Column Time { get; set; }
                private Column Status { get; set; }

                public ManualPunchesGroup(PrintManualPunches printJob)
                    : base(printJob, null)
                {
                    // Loads all entries of the event; the loops below walk each entry's SiCards.
                    EntryEvent[] entries = EntryEvent.GetAllEntriesOnEventSiCardJoin(PrintJob.eventObj);
                    EntryEvent.SortOrder sortOrder;

                    // Sorts by bib number when the event uses bib numbers and by card number
                    // otherwise; the same test decides whether the bib column prints.
                    if (PrintJob.eventObj.BibNumberApplies(false))
                    {
                        sortOrder = EntryEvent.SortOrder.BibNumber;
                    }
                    else
                    {
                        sortOrder = EntryEvent.SortOrder.CardNumber;
                    }

                    // Sorting the entries sets the printed order: punches follow entry order, then
                    // card order within an entry, then the order PunchesCombined returns.
                    Array.Sort<EntryEvent>(entries, new EntryEvent.EntryEventSorter(PrintJob.eventObj, sortOrder));

                    List<PunchBaseToSiCard> punchesList = new List<PunchBaseToSiCard>();

                    foreach (EntryEvent entry in entries)
                    {
                        foreach (SiCard card in entry.SiCards)
                        {
                            foreach (PunchBase punch in card.PunchesCombined(true))
                            {
                                // Keeps only punches whose status is not OK; e.g. an entry with
                                // two cards and one such punch on each yields two rows, one for
                                // each card.
                                if (punch.PunchStatus != PunchDataStatus.OK)
                                {
                                    // The card is kept with the punch so each row can reach the
                                    // card's entry for the bib number and name.
                                    punchesList.Add(new PunchBaseToSiCard(punch, card));
                                }
                            }
                        }
                    }

                    punches = punchesList.ToArray();

                    // The column methods below compare incoming column numbers against the Number
                    // of each Column made here.
                    BibNumber = new Column(columns);
                    Name = new Column(columns);
                    SiCard = new Column(columns);
                    Code = new Column(columns);
                    Description = new Column(columns);
                    Time = new Column(columns);
                    Status = new Column(columns);
                }

                protected override GroupRow[] Rows
                {
                    get
                    {
                        List<ManualPunchesGroupRow> ret = new List<ManualPunchesGroupRow>();

                        // One row per collected punch; an event with no punches outside OK gives a
                        // group with no rows.
                        foreach (PunchBaseToSiCard punch in punches)
                        {
                            ret.Add(new ManualPunchesGroupRow(this, punch));
                        }

                        return ret.ToArray();
                    }
                }

                protected override bool ColumnApplies(int columnNo)
                {
                    if (columnNo == BibNumber.Number)
                    {
                        // Only the bib number column depends on the event; every other column
                        // always prints.
                        return PrintJob.eventObj.BibNumberApplies(false);
                    }

                    return true;
                }

                protected override Alignment ColumnAlign(int columnNo)
                {
                    if (columnNo == Time.Number)
                    {
                        // The time column is right aligned and all others left.
                        return Alignment.Right;
                    }

                    return Alignment.Left;
                }

                protected override string ColumnTitle(int columnNo)
                {
                    if (columnNo == BibNumber.Number)
                    {
                        // Fully qualified because the group's SiCard column property would
                        // otherwise be found first for this name.
                        return SiTimingBase.SiCard.BibNumberTypeLabel(PrintJob.eventObj, false);
                    }
                    else if (columnNo == Name.Number)
                    {
                        return "Name";
                    }
                    else if (columnNo == SiCard.Number)
                    {
                        return "SI-Card";
                    }
                    else if (columnNo == Code.Number)
                    {
                        return "Code";
                    }
                    else if (columnNo == Description.Number)
                    {
                        return "Description";
                    }
                    else if (columnNo == Time.Number)
                    {
                        return "Time";
                    }
                    else if (columnNo == Status.Number)
                    {
                        return "Status";
                    }
                    else
                    {
                        return string.Empty;
                    }
                }

                private class ManualPunchesGroupRow : GroupRow<ManualPunchesGroup>
                {
                    private PunchBaseToSiCard punch;
                    /// <summary>
                    /// Control for the punch's station, or null when the punch has no station
                    /// config; it is resolved once per row rather than per cell.
                    /// </summary>
                    private ControlMaster controlMaster;

                    public ManualPunchesGroupRow(ManualPunchesGroup group, PunchBaseToSiCard punch)
                        : base(group)
                    {
                        this.punch = punch;

                        if (punch.Punch.StationConfig != null)
                        {
                            controlMaster = group.PrintJob.eventObj.GetControlMasterForStation(punch.Punch.StationConfig);
                        }
                    }

                    public override string ColumnValue(int columnNo)
                    {
                        if (columnNo == Group.BibNumber.Number)
                        {
                            // Bib number and name come from the card's entry, while the card
                            // number comes from the punch itself.
                            return punch.SiCard.BibNumberForDisplay(false).Number;
                        }
                        else if (columnNo == Group.Name.Number)
                        {
                            return punch.SiCard.EntryEvent.Entry.NameForDisplay;
                        }
                        else if (columnNo == Group.SiCard.Number)
                        {
                            return punch.Punch.CardNumber.ToString();
                        }
                        else if (columnNo == Group.Code.Number)
                        {
                            // With no control master, both the code and the description print
                            // empty.
                            if (this.controlMaster != null)
                            {
                                return controlMaster.PublishedCode;
                            }
                            else
                            {
                                return string.Empty;
                            }
                        }
                        else if (columnNo == Group.Description.Number)
                        {
                            if (this.controlMaster != null)
                            {
                                return controlMaster.Description;
                            }
                            else
                            {
                                return string.Empty;
                            }
                        }
                        else if (columnNo == Group.Time.Number)
                        {
                            // A punch with no calculated time of day prints the word Credit
                            // instead of a time.
                            if (punch.Punch.CalculatedTimeOfDay != null)
                            {
                                return Group.PrintJob.eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display,
                                    punch.Punch.CalculatedTimeOfDay.Value, false);
                            }
                            else
                            {
                                return "Credit";
                            }
                        }
                        else if (columnNo == Group.Status.Number)
                        {
                            // The status enum's name is passed through FormatEnumName for display
                            // rather than printed as is.
                            return CommonFunctions.FormatEnumName(punch.Punch.PunchStatus.ToString());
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
