/*
 * Prints a variations report for a whole event, with one section per course that has more than one
 * variation. The view's sort combo is filled in OpenView, and its value is read only when Print
 * builds the job. The job makes one sorter and every course group shares it. Each group loads and
 * sorts its course's entries once, declares the fixed columns and one repeating column per
 * variation, and answers column visibility, width, title and alignment by column number. Each row
 * finds its entry's variation index once, and ColumnValue puts an "X" in only that variation
 * column.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class PrintCourseVariationReportView : PrintViewBase<SiTiming>, ICourseTypeRestrictedView
    {
        private ComboBox3<EntryEvent.SortOrder[]> sortOrder;
        class PrintCourseVariationReport : SiTimingPrintJobEvent
        {
            EntryEvent.EntryEventSorter sorter;

            public PrintCourseVariationReport( Application application,
                                PrintJobParameters printJobParameters,
                                Event eventObj,
                                EntryEvent.SortOrder[] sortOrder)
                : base(application, printJobParameters, eventObj)
            {
                // Built once from the sort order passed in at print time, and reused by every
                // VariationReportGroup through PrintJob.sorter.
                sorter = new EntryEvent.EntryEventSorter(eventObj, sortOrder);
            }

            /// <summary>
            /// Builds a new group list on each read. Courses with zero or one variation name are
            /// skipped, so an event with none of these gives an empty array.
            /// </summary>
            protected override Group[] Groups
            {
                get
                {
                    List<VariationReportGroup> groups = new List<VariationReportGroup>();

                    foreach (Course course in Course.GetCoursesForEvent(eventObj))
                    {
                        string[] variationNames = course.VariationNames;
                        if (variationNames.Length > 1)
                        {
                            groups.Add(new VariationReportGroup(this, course, variationNames));
                        }
                    }
                    return groups.ToArray();
                }
            }

            protected override string[] Titles
            {
                get
                {
                    // Copies the base titles so that appending the report name leaves the base
                    // list unchanged.
                    List<string> titles = new List<string>(base.Titles);
                    titles.Add("Variations Report");
                    return titles.ToArray();
                }
            }

            class VariationReportGroup : SiTimingEventGroup<PrintCourseVariationReport>
            {
                Course course;
                string[] variationNames;
                EntryEvent[] entries;
                bool showClass;
                Column RaceNumber { get; set; }
                Column Class { get; set; }
                Column Name { get; set; }
                Column Club { get; set; }
                Column Country { get; set; }
                RepeatingColumn Variations { get; set; }

                public VariationReportGroup(PrintCourseVariationReport printJob, Course course, string[] variationNames)
                    : base(printJob, course.Name)
                {
                    this.course = course;
                    this.variationNames = variationNames;
                    // Entries are queried and sorted once, when the group is built, including
                    // non-competitors. Rows later wrap this array in the same order.
                    entries = EntryEvent.GetResults(this.course,
                                                    null,
                                                    null,
                                                    null,
                                                    false,
                                                    false,
                                                    false,
                                                    null,
                                                    false,
                                                    false,
                                                    null,
                                                    null,
                                                    false,
                                                    false,
                                                    false,
                                                    null,
                                                    null,
                                                    CompetitiveFlags.IncludeNonCompetitors,
                                                    null);
                    Array.Sort<EntryEvent>(entries, PrintJob.sorter);
                    // Whether to print the Class column depends only on the first sorted entry's
                    // class. An empty course gives false.
                    showClass = entries.Length > 0 && entries[0].Class.ShouldPrintClassName;

                    RaceNumber = new Column(columns);
                    Class = new Column(columns);
                    Name = new Column(columns);
                    Club = new Column(columns);
                    Country = new Column(columns);
                    // One repeating column per variation name, with no upper limit, unlike the
                    // on-screen grid's cap of 24.
                    Variations = new RepeatingColumn(columns, variationNames.Length);
                }

                /// <summary>
                /// Variation columns are checked first and always printed. The other columns follow
                /// the event's race number, club type and country settings, plus showClass. Any
                /// unrecognised column number is left out.
                /// </summary>
                protected override bool ColumnApplies(int columnNo)
                {
                    if (Variations.ContainsColumnNo(columnNo))
                    {
                        return true;
                    }

                    if (columnNo == RaceNumber.Number)
                    {
                        return PrintJob.eventObj.RaceNumberType != null;

                    }
                    if (columnNo == Class.Number)
                    {
                        return showClass;
                    }

                    if (columnNo == Name.Number)
                    {
                        return true;
                    }
                    if (columnNo == Club.Number)
                    {
                        return (PrintJob.eventObj.CombinedEvent.ClubType != null);
                    }
                    if (columnNo == Country.Number)
                    {
                        return PrintJob.eventObj.CombinedEvent.UseCountry;
                    }
                    return false;

                }

                /// <summary>
                /// Fixed widths for variation, class and country columns. Race number, name and
                /// club widths come from the base group, and unknown columns get 0.
                /// </summary>
                protected override float ColumnWidth(int columnNo)
                {
                    if (Variations.ContainsColumnNo(columnNo))
                    {
                        return 5f;
                    }
                    if (columnNo == RaceNumber.Number)
                    {
                        return RaceNumberWidth(null);
                    }
                    if (columnNo == Class.Number)
                    {
                        return 9f;
                    }
                    if (columnNo == Name.Number)
                    {
                        return NameWidth(null);
                    }
                    if (columnNo == Club.Number)
                    {
                        return ClubWidth;
                    }
                    if (columnNo == Country.Number)
                    {
                        return 6f;
                    }

                    return 0;
                }

                protected override string ColumnTitle(int columnNo)
                {
                    if (Variations.ContainsColumnNo(columnNo))
                    {
                        // The repeat index maps a column back to its variation name, so column
                        // titles follow the course's variation order.
                        return variationNames[Variations.GetRepeatPtrFromColumnNumber(columnNo)];
                    }
                    if (columnNo == RaceNumber.Number)
                    {
                        return "No.";
                    }
                    if (columnNo == Class.Number)
                    {
                        return "Class";
                    }
                    if (columnNo == Name.Number)
                    {
                        return "Name";
                    }
                    if (columnNo == Club.Number)
                    {
                        if (PrintJob.eventObj.CombinedEvent.ClubType != null)
                        {
                            return PrintJob.eventObj.CombinedEvent.ClubType.Label;
                        }
                        // An empty club title is only a fallback, since ColumnApplies hides the
                        // club column when there is no club type.
                        return string.Empty;
                    }
                    if (columnNo == Country.Number)
                    {
                        return "Country";
                    }
                    return string.Empty;
                }

                protected override Align ColumnAlign(int columnNo)
                {
                    if (Variations.ContainsColumnNo(columnNo))
                    {
                        return Align.Center;
                    }
                    return Align.Left;
                }

                /// <summary>
                /// Creates one row per entry in sorted order each time it is read.
                /// </summary>
                protected override GroupRowBase[] Rows
                {
                    get
                    {
                        List<VariationReportGroupRow> rows = new List<VariationReportGroupRow>();

                        foreach (EntryEvent entry in entries)
                        {
                            rows.Add(new VariationReportGroupRow(this, entry));
                        }

                        return rows.ToArray();
                    }
                }

                class VariationReportGroupRow : GroupRow<VariationReportGroup>
                {
                    EntryEvent entry;
                    /// <summary>
                    /// -1 means no variation name matched. It cannot equal a repeat index, which is
                    /// used as an array index, so the row gets no "X".
                    /// </summary>
                    int variationNo = -1;

                    public VariationReportGroupRow(VariationReportGroup group, EntryEvent entry)
                        : base(group)
                    {
                        this.entry = entry;
                        // Finds the first matching name. For example, with names {A, B, C} and a
                        // result variation of B, variationNo becomes 1.
                        for (int no = 0; no < group.variationNames.Length; no++)
                        {
                            if (entry.Result.VariationName == group.variationNames[no])
                            {
                                variationNo = no;
                                break;
                            }
                        }
                    }

                    public override string ColumnValue(int columnNo)
                    {
                        if (Group.Variations.ContainsColumnNo(columnNo))
                        {
                            // Prints "X" only in the repeat column whose index equals variationNo,
                            // and leaves the other variation cells blank.
                            if (variationNo != Group.Variations.GetRepeatPtrFromColumnNumber(columnNo))
                            {
                                return string.Empty;
                            }

                            return "X";
                        }

                        if (columnNo == Group.RaceNumber.Number)
                        {
                            return entry.RaceNumberForDisplay;
                        }
                        if (columnNo == Group.Class.Number)
                        {
                            return entry.Class.Name;
                        }
                        if (columnNo == Group.Name.Number)
                        {
                            return entry.Entry.Name;
                        }
                        if (columnNo == Group.Club.Number)
                        {
                            return entry.Club;
                        }
                        if (columnNo == Group.Country.Number)
                        {
                            return entry.Country;
                        }
                        return string.Empty;
                    }
                }
            }
        }

        public PrintCourseVariationReportView(SiTiming application, View parentView)
            : base(application, parentView, "Variations Report")
        {
        }

        protected override void DelayedBuild()
        {
            // No change delegate is wired here, because the sort value is read only when Print
            // runs.
            base.DelayedBuild();

            sortOrder = new ComboBox3<EntryEvent.SortOrder[]>(this);
            sortOrder.BlankMode = ComboBoxBlankMode.IfMultiple;
            sortOrder.Label = "Sort by";

        }

        public bool CourseAllowed(Course course)
        {
            return course.VariationNames.Length > 1;
        }

        protected override void OpenView(bool closingChildView)
        {
            base.OpenView(closingChildView);

            Event eventObj = DataTableCacheGet<Event>();
            // The sort choices depend on the event and on whether any of its classes is a true
            // class. Clear then resets the combo after new data is loaded.
            sortOrder.Data = (Application as SiTiming).GetStandardVariationReportSortOrderData( eventObj, Class.AreAnyTrueClasses(Class.GetClassesForEvent(eventObj)) );
            sortOrder.Clear();
        }

        protected override PrintJobBase Print(PrintJobParameters printJobParameters)
        {
            // Passes the combo's value at the moment of printing, and the job builds its sorter
            // from it.
            return new PrintCourseVariationReport(Application as Application, printJobParameters, DataTableCacheGet<Event>(), sortOrder.Value);
        }
    }
}
