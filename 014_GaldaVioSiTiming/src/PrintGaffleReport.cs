/*
 * Prints a report for relay events with one page per relay class, listing each team and the gaffle
 * name for every leg. The view only shows when the current event is a relay, and it hands that
 * event to the print job. The job makes one group for each class, and each group makes one row for
 * each team in the class. ColumnApplies, ColumnTitle and ColumnValue each test a column number
 * against the repeating leg columns first and then against the fixed columns, so all three must be
 * kept in step when columns are added or removed.
 */
using GaldaVio.Base;
using GaldaVio.Base.SiData;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
    public class PrintGaffleReportView : PrintViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        public PrintGaffleReportView(SiTiming application, View parentView)
            : base(application, parentView, "Gaffles")
        {
        }

        /// <summary>
        /// Starts from the base decision and can only narrow it: a non-relay event hides the view
        /// even when the base allows it, but a relay event never overrides a base refusal.
        /// </summary>
        protected override bool CanShowView()
        {
            bool ret = base.CanShowView();

            if (!DataTableCacheGet.Event.IsRelay)
            {
                ret = false;
            }

            return ret;
        }

        protected override PrintJobBase Print(PrintJobParameters printJobParameters)
        {
            // Passes the cached event at print time, and the job and its groups read it back
            // through eventObj for every column decision.
            return new PrintGaffleReport(Application, printJobParameters, DataTableCacheGet.Event);
        }

        private class PrintGaffleReport : SiTimingPrintJobEvent
        {
            public PrintGaffleReport(Application application, PrintJobParameters printJobParameters, Event eventObj)
                : base(application, printJobParameters, eventObj)
            {
            }

            protected override string[] Titles
            {
                get
                {
                    // Keeps the base titles in their order and appends the report name as the last
                    // title line.
                    List<string> ret = new List<string>(base.Titles);
                    ret.Add("Gaffles");
                    return ret.ToArray();
                }
            }

            protected override bool NewPageAfterEachGroup
            {
                get
                {
                    // True so that each relay class, being one group, starts on its own page.
                    return true;
                }
            }

            protected override Group[] Groups
            {
                get
                {
                    List<GaffleReportGroup> ret = new List<GaffleReportGroup>();

                    // One group per class, in the order GetClassesForEvent yields them; an event
                    // with no classes gives a report with no groups.
                    foreach (RelayClass relayClass in RelayClass.GetClassesForEvent(eventObj))
                    {
                        ret.Add(new GaffleReportGroup(this, relayClass));
                    }

                    return ret.ToArray();
                }
            }

            private class GaffleReportGroup : StandardFormatGroup<PrintGaffleReport>
            {
                /// <summary>
                /// Class whose teams fill this group; it also supplies the group heading and the
                /// number of leg columns.
                /// </summary>
                private RelayClass relayClass;

                private Column TeamNumber { get; set; }
                private Column TeamName { get; set; }
                private Column Category { get; set; }
                private Column Club { get; set; }
                private Column Country { get; set; }
                private RepeatingColumn Legs { get; set; }

                public GaffleReportGroup(PrintGaffleReport printJob, RelayClass relayClass)
                    : base(printJob, relayClass.Name)
                {
                    this.relayClass = relayClass;
                    TeamNumber = new Column(columns);
                    TeamName = new Column(columns);
                    Category = new Column(columns);
                    Club = new Column(columns);
                    Country = new Column(columns);
                    // One leg column per leg of the class, so classes with different leg counts
                    // give groups of different widths; e.g. NumLegs 3 gives the headings Leg 1,
                    // Leg 2 and Leg 3.
                    Legs = new RepeatingColumn(columns, relayClass.NumLegs);
                }

                protected override GroupRow[] Rows
                {
                    get
                    {
                        List<GaffleReportGroupRow> ret = new List<GaffleReportGroupRow>();

                        // Rows are rebuilt on each read of Rows, in the order GetTeamsInClass
                        // returns the teams.
                        foreach (RelayTeam relayTeam in RelayTeam.GetTeamsInClass(relayClass))
                        {
                            ret.Add(new GaffleReportGroupRow(this, relayTeam));
                        }

                        return ret.ToArray();
                    }
                }

                /// <summary>
                /// Team number, team name and every leg column always print; category, club and
                /// country depend on event settings, and any number matching no column is excluded.
                /// </summary>
                protected override bool ColumnApplies(int colNo)
                {
                    // Leg columns are checked first because they span a range of numbers rather
                    // than a single Number.
                    if (Legs.ContainsColumnNo(colNo))
                    {
                        return true;
                    }
                    else if (colNo == TeamNumber.Number)
                    {
                        return true;
                    }
                    else if (colNo == TeamName.Number)
                    {
                        return true;
                    }
                    else if (colNo == Category.Number)
                    {
                        // The category column prints only when the event has a relay category
                        // type, which also supplies its heading.
                        return (PrintJob.eventObj.RelayCategoryType != null);
                    }
                    else if (colNo == Club.Number)
                    {
                        // Club and country settings are read from the combined event, not from the
                        // relay event itself.
                        return (PrintJob.eventObj.CombinedEvent.ClubType != null);
                    }
                    else if (colNo == Country.Number)
                    {
                        return PrintJob.eventObj.CombinedEvent.UseCountry;
                    }
                    else
                    {
                        return false;
                    }
                }

                protected override Alignment ColumnAlign(int columnNo)
                {
                    // Every column, including the team number, is left aligned.
                    return Alignment.Left;
                }

                protected override string ColumnTitle(int columnNo)
                {
                    if (Legs.ContainsColumnNo(columnNo))
                    {
                        // The repeat pointer is zero-based, so the first leg column gives pointer
                        // 0 and the heading Leg 1.
                        return @"Leg " + (Legs.GetRepeatPtrFromColumnNumber(columnNo) + 1);
                    }
                    else if (columnNo == TeamNumber.Number)
                    {
                        return "No.";
                    }
                    else if (columnNo == TeamName.Number)
                    {
                        return "Team Name";
                    }
                    else if (columnNo == Category.Number)
                    {
                        if (PrintJob.eventObj.RelayCategoryType != null)
                        {
                            return PrintJob.eventObj.RelayCategoryType.Label;
                        }
                        else
                        {
                            // Empty heading when there is no category type; ColumnApplies already
                            // excludes the column in that case.
                            return string.Empty;
                        }
                    }
                    else if (columnNo == Club.Number)
                    {
                        if (PrintJob.eventObj.CombinedEvent.ClubType != null)
                        {
                            return PrintJob.eventObj.CombinedEvent.ClubType.Label;
                        }
                        else
                        {
                            // Same rule as the category: no club type gives an empty heading, and
                            // ColumnApplies excludes the column.
                            return string.Empty;
                        }
                    }
                    else if (columnNo == Country.Number)
                    {
                        return "Country";
                    }
                    else
                    {
                        return string.Empty;
                    }
                }

                private class GaffleReportGroupRow : GroupRow<GaffleReportGroup>
                {
                    /// <summary>
                    /// Team shown by this row; each row covers exactly one team.
                    /// </summary>
                    private RelayTeam relayTeam;

                    public GaffleReportGroupRow(GaffleReportGroup group, RelayTeam relayTeam)
                        : base(group)
                    {
                        this.relayTeam = relayTeam;
                    }

                    public override string ColumnValue(int columnNo)
                    {
                        if (Group.Legs.ContainsColumnNo(columnNo))
                        {
                            // Adds one to the zero-based pointer so GaffleName gets a leg number
                            // starting at 1, matching the Leg headings; e.g. the third leg column
                            // asks for GaffleName(3).
                            return relayTeam.GaffleName(Group.Legs.GetRepeatPtrFromColumnNumber(columnNo) + 1);
                        }
                        else if (columnNo == Group.TeamNumber.Number)
                        {
                            return relayTeam.TeamNumber.ToString();
                        }
                        else if (columnNo == Group.TeamName.Number)
                        {
                            return relayTeam.TeamName;
                        }
                        else if (columnNo == Group.Category.Number)
                        {
                            // Category, club and country values come from the team whatever the
                            // event settings; whether they print is left to ColumnApplies.
                            return relayTeam.Category;
                        }
                        else if (columnNo == Group.Club.Number)
                        {
                            return relayTeam.Club;
                        }
                        else if (columnNo == Group.Country.Number)
                        {
                            return relayTeam.Country;
                        }
                        else
                        {
                            // Any column number not matched above yields an empty cell.
                            return string.Empty;
                        }
                    }
                }
            }
        }
    }
}
