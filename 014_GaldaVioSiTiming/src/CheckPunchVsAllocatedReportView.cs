/*
 * Builds a printed report, offered only for events with allocated start times, that compares each
 * competitor's allocated start with their punches at start-mode stations. The outer view collects
 * a threshold in minutes and an optional sort order. Print hands both, with the event, to the
 * nested print job. That job has one group. Its Rows property walks every entry and keeps those
 * whose start split matches the allocated time and whose SI card has been downloaded. For each
 * kept entry it measures how far the earliest start-mode punch came before the allocated start.
 * Entries that punched at least the threshold ahead are dropped, so the report lists those closer
 * than the threshold or with no such punch, sorted by the chosen order or by that difference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class CheckPunchVsAllocatedReportView : PrintViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        /// <summary>
        /// Threshold in minutes, read by Print through Value.Value. A row is left out when its
        /// earliest start-mode punch came at least this many minutes before the allocated start.
        /// </summary>
        private TextBoxInteger lastCheckMinutesBefore;
        /// <summary>
        /// Null stands for the "Maximum Difference" choice. A non-null value sorts entries with
        /// EntryEventSorter before filtering, while null leaves Rows to sort the finished rows by
        /// difference.
        /// </summary>
        private DropDownList<EntryEvent.SortOrder?> sortOrder;

        public CheckPunchVsAllocatedReportView(SiTiming application, View parentView) : base(application, parentView, "Check vs Allocated Report")
        {
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();
            // The controls are created here and filled in OpenViewShowData. Print reads them, so
            // it relies on this build having run.
            lastCheckMinutesBefore = new TextBoxInteger(this);
            lastCheckMinutesBefore.Label = "Last Check Mins Before Start";
            lastCheckMinutesBefore.ClearValue = 1;

            sortOrder = new DropDownList<EntryEvent.SortOrder?>(this);
            sortOrder.Label = "Sort by";
            // The list is filled in OpenViewShowData with "Maximum Difference" first, so picking
            // the first item on clear falls back to ordering by difference.
            sortOrder.BlankMode = DropDownListBlankMode.PickFirstOnClear;
        }

        protected override bool CanShowView()
        {
            bool retVal = base.CanShowView();
            // The report depends on AllocatedStartTime, so events without allocated starts do not
            // offer this view even when the base would allow it.
            if (DataTableCacheGet.Event.UseAllocatedStartTimes == false)
            {
                retVal = false;
            }

            return retVal;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            Event eventObj = DataTableCacheGet.Event;

            // Rebuilt each time the view opens, so the bib option follows the current event. The
            // bib item appears only when BibNumberApplies(false) is true, and its label matches
            // the report's bib column title.
            List<DropDownList<EntryEvent.SortOrder?>.DropDownListData> sortOrderData = new List<DropDownList<EntryEvent.SortOrder?>.DropDownListData>();
            sortOrderData.Add(new DropDownList<EntryEvent.SortOrder?>.DropDownListData("Maximum Difference", null));
            if (eventObj.BibNumberApplies(false))
            {
                sortOrderData.Add(new DropDownList<EntryEvent.SortOrder?>.DropDownListData(EntryEvent.BibNumberTypeLabel(eventObj, false), EntryEvent.SortOrder.BibNumber));
            }
            sortOrderData.Add(new DropDownList<EntryEvent.SortOrder?>.DropDownListData("Name", EntryEvent.SortOrder.Name));
            sortOrderData.Add(new DropDownList<EntryEvent.SortOrder?>.DropDownListData("Course", EntryEvent.SortOrder.Course));
            sortOrderData.Add(new DropDownList<EntryEvent.SortOrder?>.DropDownListData("Class", EntryEvent.SortOrder.Class));
            sortOrder.Data = sortOrderData.ToArray();
        }

        protected override PrintJobBase Print(PrintJobParameters printJobParameters)
        {
            // The threshold and sort order are copied into the print job when it is created, so
            // later edits in the view do not change that job.
            return new PrintCheckPunchVsAllocatedReport(Application, printJobParameters, DataTableCacheGet.Event, lastCheckMinutesBefore.Value.Value, sortOrder.Value);
        }

        private class PrintCheckPunchVsAllocatedReport : SiTimingPrintJobEvent
		{
            private const string NoCheckTimeText = "No Check";

			/// <summary>
			/// Copied from the view at print time; the nested group reads these through PrintJob.
			/// </summary>
			private int lastCheckMinutesBefore;
            private EntryEvent.SortOrder? sortOrder;

			public PrintCheckPunchVsAllocatedReport(Application application, PrintJobParameters printJobParameters, Event eventObj, int lastCheckMinutesBefore, EntryEvent.SortOrder? sortOrder)
				: base(application, printJobParameters, eventObj)
			{
				this.lastCheckMinutesBefore = lastCheckMinutesBefore;
                this.sortOrder = sortOrder;
			}

			protected override string[] Titles
			{
				get
				{
					return new List<string>(base.Titles)
					{
					    "Check Punch vs Allocated Start Time"
					}.ToArray();
				}
			}

			protected override Group[] Groups
			{
				get
				{
					// The report has a single group holding every entry that passes the filters in
					// Rows.
					return new PrintCheckPunchVsAllocatedReport.CheckPunchVsAllocatedGroup[]
						{
							new PrintCheckPunchVsAllocatedReport.CheckPunchVsAllocatedGroup(this)
						};
				}
			}

			private class CheckPunchVsAllocatedGroup : StandardFormatGroup<PrintCheckPunchVsAllocatedReport>
			{
                /// <summary>
                /// Computed once per group from the event's classes; decides whether the course
                /// column is titled "Course/Class" or "Course".
                /// </summary>
                private bool anyTrueClasses;

                private Column BibNumber { get; set; }
                private Column Name { get; set; }
                private Column Club { get; set; }
                private Column Country { get; set; }
                private Column CourseClass { get; set; }
                private Column Allocated { get; set; }
                private Column CheckEarlierBy { get; set; }

				public CheckPunchVsAllocatedGroup(PrintCheckPunchVsAllocatedReport printJob)
					: base(printJob, null)
				{
                    this.anyTrueClasses = Class.AreAnyTrueClasses(Class.GetClassesForEvent(printJob.eventObj));

                    BibNumber = new Column(columns);
                    Name = new Column(columns);
                    Club = new Column(columns);
                    Country = new Column(columns);
                    CourseClass = new Column(columns);
                    Allocated = new Column(columns);
                    CheckEarlierBy = new Column(columns);
                }

				/// <summary>
				/// The bib, club and country columns print only when the event uses bib numbers,
				/// has a club type, or uses countries respectively. Every other column number
				/// always applies.
				/// </summary>
				protected override bool ColumnApplies(int columnNo)
				{
                    if (columnNo == BibNumber.Number)
                    {
                        return this.PrintJob.eventObj.BibNumberApplies(false);
                    }
                    else if (columnNo == Club.Number)
                    {
                        return this.PrintJob.eventObj.CombinedEvent.ClubType != null;
                    }
                    else if (columnNo == Country.Number)
                    {
                        return this.PrintJob.eventObj.CombinedEvent.UseCountry;
                    }

					return true;
				}

                protected override Alignment ColumnAlign(int columnNo)
                {
                    // Only the difference column is right-aligned, so the times line up.
                    if (columnNo == CheckEarlierBy.Number)
                    {
                        return Alignment.Right;
                    }

                    return Alignment.Left;
                }

				protected override string ColumnTitle(int columnNo)
				{
                    if (columnNo == BibNumber.Number)
                    {
                        return EntryEvent.BibNumberTypeLabel(this.PrintJob.eventObj, false);
                    }
                    else if (columnNo == Name.Number)
                    {
                        return "Name";
                    }
                    else if (columnNo == Club.Number)
                    {
                        // Falls back to an empty title when there is no club type, the same case
                        // in which ColumnApplies hides the column.
                        if (this.PrintJob.eventObj.CombinedEvent.ClubType != null)
                        {
                            return this.PrintJob.eventObj.CombinedEvent.ClubType.Label;
                        }
                        return string.Empty;
                    }
                    else if (columnNo == Country.Number)
                    {
                        return "Country";
                    }
                    else if (columnNo == CourseClass.Number)
                    {
                        if (anyTrueClasses)
                        {
                            return "Course/Class";
                        }
                        else
                        {
                            return "Course";
                        }
                    }
                    else if (columnNo == Allocated.Number)
                    {
                        return "Allocated";
                    }
                    else if (columnNo == CheckEarlierBy.Number)
                    {
                        return "Check Earlier By";
                    }

					return string.Empty;
				}

				protected override Group.GroupRow[] Rows
				{
					get
					{
                        // Rebuilt on every read, from the event's entries joined with their SI
                        // cards.
                        List<CheckPunchVsAllocatedGroupRow> rows = new List<CheckPunchVsAllocatedGroupRow>();

                        EntryEvent[] entries = EntryEvent.GetAllEntriesOnEventSiCardJoin(this.PrintJob.eventObj);
                        // With an explicit sort order the entries are sorted before filtering, so
                        // the rows added below keep that order. The "Maximum Difference" choice
                        // leaves them unsorted until the end.
                        if (this.PrintJob.sortOrder != null)
                        {
                            Array.Sort(entries, new EntryEvent.EntryEventSorter(this.PrintJob.eventObj, new EntryEvent.SortOrder[]{this.PrintJob.sortOrder.Value}));
                        }
                        foreach (EntryEvent entry in entries)
                        {
                            // Entries with no allocated start or no result data cannot be compared
                            // and are skipped.
                            if (entry.AllocatedStartTime == null || entry.GotResultData == false)
                            {
                                continue;
                            }
                            // Set when any split has CourseControlNumber 0 and a time of day
                            // exactly equal to the allocated start. An entry whose split differs
                            // from the allocated time, even by a second, is skipped.
                            bool gotCorrectStart = false;
                            foreach (StoredSplit split in entry.Result.Splits)
                            {
                                if (split.CourseControlNumber == null)
                                {
                                    continue;
                                }
                                if (split.CourseControlNumber.Value != 0)
                                {
                                    continue;
                                }
                                if (split.TimeOfDay == null)
                                {
                                    continue;
                                }
                                if (split.TimeOfDay.Value != entry.AllocatedStartTime.Value)
                                {
                                    continue;
                                }
                                gotCorrectStart = true;
                            }
                            if (gotCorrectStart == false)
                            {
                                continue;
                            }
                            // Needs at least one SI card with NumberDownloads above zero;
                            // otherwise the entry is skipped.
                            bool gotPunches = false;
                            foreach (SiCard siCard in entry.SiCards)
                            {
                                if (siCard.NumberDownloads <= 0)
                                {
                                    continue;
                                }
                                gotPunches = true;
                                break;
                            }
                            if (gotPunches == false)
                            {
                                continue;
                            }
                            // Stays null when no downloaded punch comes from a start-mode station
                            // with a calculated time. Such entries are still kept and shown as "No
                            // Check".
                            TimeSpan? maxDifference = null;
                            foreach (SiCard siCard in entry.SiCards)
                            {
                                foreach (DownloadPunch punch in siCard.PunchesDownload(false))
                                {
                                    if (punch.StationConfig == null)
                                    {
                                        continue;
                                    }
                                    if (punch.StationConfig.StationMode == null)
                                    {
                                        continue;
                                    }
                                    if (punch.StationConfig.StationMode.Value != StationMode.Start)
                                    {
                                        continue;
                                    }
                                    if (punch.CalculatedTimeOfDay == null)
                                    {
                                        continue;
                                    }
                                    // Positive when the punch came before the allocated start,
                                    // negative when after. For an allocated start of 10:00:00,
                                    // punches at 09:57:30 and 09:59:00 give 2:30 and 1:00.
                                    TimeSpan diff = entry.AllocatedStartTime.Value - punch.CalculatedTimeOfDay.Value;
                                    // Keeps the largest diff across all cards, which is the
                                    // earliest qualifying punch; in the example above
                                    // maxDifference ends at 2:30.
                                    if (maxDifference != null)
                                    {
                                        if (diff <= maxDifference)
                                        {
                                            continue;
                                        }
                                    }
                                    maxDifference = diff;
                                }
                            }
                            // With a 1-minute threshold the 2:30 entry is dropped; with 3 minutes
                            // it is kept and shows 2:30. A diff exactly equal to the threshold is
                            // dropped, and a null difference always passes.
                            if (maxDifference != null && maxDifference >= TimeSpan.FromMinutes(this.PrintJob.lastCheckMinutesBefore))
                            {
                                continue;
                            }
                            rows.Add(new CheckPunchVsAllocatedGroupRow(this, entry, maxDifference));
                        }
                        var retVal = rows.ToArray();
                        // For the default order, the finished rows are sorted with
                        // CompareByMaxDifference, largest difference first.
                        if (this.PrintJob.sortOrder == null)
                        {
                            Array.Sort(retVal, CheckPunchVsAllocatedGroupRow.CompareByMaxDifference);
                        }
                        return retVal;
					}
				}

				private class CheckPunchVsAllocatedGroupRow : GroupRow<CheckPunchVsAllocatedGroup>
				{
					private EntryEvent entry;
                    private TimeSpan? maxDifference;

                    /// <summary>
                    /// Non-null differences come before null ones, and non-null values sort in
                    /// descending order by negating TimeSpan.CompareTo. Rows of 2:00, null and 5:00
                    /// come out as 5:00, 2:00, null.
                    /// </summary>
                    public static int CompareByMaxDifference(CheckPunchVsAllocatedGroupRow x, CheckPunchVsAllocatedGroupRow y)
                    {
                        if (x.maxDifference == null && y.maxDifference == null)
                        {
                            return 0;
                        }
                        if (x.maxDifference != null && y.maxDifference == null)
                        {
                            return -1;
                        }
                        if (x.maxDifference == null && y.maxDifference != null)
                        {
                            return 1;
                        }
                        return -1 * x.maxDifference.Value.CompareTo(y.maxDifference.Value);
                    }

                    public CheckPunchVsAllocatedGroupRow(CheckPunchVsAllocatedGroup group, EntryEvent entry, TimeSpan? maxDifference)
                        : base(group)
					{
						this.entry = entry;
                        this.maxDifference = maxDifference;
					}

					public override string ColumnValue(int columnNo)
					{
                        if (columnNo == Group.BibNumber.Number)
                        {
                            return entry.BibNumberForDisplay(false).Number;
                        }
                        else if (columnNo == Group.Name.Number)
                        {
                            return entry.Entry.NameForDisplay;
                        }
                        else if (columnNo == Group.Club.Number)
                        {
                            return entry.Club;
                        }
                        else if (columnNo == Group.Country.Number)
                        {
                            return entry.Country;
                        }
                        else if (columnNo == Group.CourseClass.Number)
                        {
                            return Class.CourseClassFormat(entry.Class);
                        }
                        else if (columnNo == Group.Allocated.Number)
                        {
                            // The allocated start is formatted as a time of day, whereas the
                            // difference below is formatted as elapsed time.
                            return Group.PrintJob.eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, entry.AllocatedStartTime, false);
                        }
                        else if (columnNo == Group.CheckEarlierBy.Number)
                        {
                            // Null here means no downloaded start-mode punch with a calculated
                            // time was found.
                            if (maxDifference != null)
                            {
                                return Group.PrintJob.eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, maxDifference);
                            }
                            else
                            {
                                return NoCheckTimeText;
                            }
                        }

						return string.Empty;
					}
				}
			}
		}
    }
}
