/*
 * Builds a printed start list by taking the entries of the chosen course classes, filtering them
 * by start type, selected start controls and a start time window, and sorting them with a
 * format-dependent key list. The sorted array is then cut into titled groups wherever the group
 * key changes between neighbouring entries. Each group sets its column order by format and hides
 * columns that its title already conveys. In the start official's format, each group also adds
 * blank rows for empty minutes and rules off each change of start time. Groups sets printSeeded
 * before creating any group, and entry rows read it later to mark seeded names.
 */
using System;

using System.Collections.Generic;
using System.Linq;

using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.Constants;
using System.Web;



namespace GaldaVio.SiTimingBase
{
	public class PrintStartList : PrintEntriesBase
	{
		public enum StartListFormat
		{
			ForStartOfficial,
			ForEnquiries,
			ForCompetitors,
			ByClubThenName,
			ByClubThenTime,
			ByCourse,
			ByName
		}

        /// <summary>
        /// Maps each format to the ordered sort keys handed to the start time sorter in Groups;
        /// several lists use default(EntryEvent.SortOrder), the enum's zero value. An unlisted
        /// format throws rather than falling back to some order.
        /// </summary>
        public static EntryEvent.SortOrder[] GetSortOrder(StartListFormat startListFormat)
        {
            switch (startListFormat)
            {
                case StartListFormat.ForStartOfficial:
                    return new EntryEvent.SortOrder[] { EntryEvent.SortOrder.StartListTime, EntryEvent.SortOrder.Course };

                case StartListFormat.ForEnquiries:
                    return new EntryEvent.SortOrder[] { EntryEvent.SortOrder.Class, default(EntryEvent.SortOrder) };

                case StartListFormat.ForCompetitors:
                    return new EntryEvent.SortOrder[] { EntryEvent.SortOrder.Class, EntryEvent.SortOrder.StartListTime };

                case StartListFormat.ByClubThenName:
                    return new EntryEvent.SortOrder[] { EntryEvent.SortOrder.Club, default(EntryEvent.SortOrder) };

                case StartListFormat.ByClubThenTime:
                    return new EntryEvent.SortOrder[] { EntryEvent.SortOrder.Club, EntryEvent.SortOrder.StartListTime, EntryEvent.SortOrder.Class };

                case StartListFormat.ByName:
                    return new EntryEvent.SortOrder[] { default(EntryEvent.SortOrder) };

                case StartListFormat.ByCourse:
                    return new EntryEvent.SortOrder[] { EntryEvent.SortOrder.Course, EntryEvent.SortOrder.StartListTime};

                default:
                    throw new ApplicationException("Unknown start list sort: " + startListFormat.ToString());
            }
        }

		/// <summary>
		/// Start type is judged from StartListTime alone: an entry with no allotted time counts as
		/// a punching starter.
		/// </summary>
		public enum PunchingStarts
		{
			AllStarters,
			NonPunchingStartersOnly,
			PunchingStartersOnly
		}

		private StartListFormat format;
		private PunchingStarts punchingStarts;
		/// <summary>
		/// A null bound leaves that side of the window open; entries without a start time are never
		/// removed by either bound.
		/// </summary>
		private TimeSpan? timeFrom, timeTo;
		private bool pageBreaks;
		private string startsSelectedLegend;
		private ControlMaster[] starts;
		private ICourseClass[] courseClasses;
		/// <summary>
		/// Set on every read of Groups and read by entry rows when their name cells are rendered.
		/// </summary>
		private bool printSeeded;

		public PrintStartList(Application application, PrintJobParameters printJobParameters, Event eventObj, bool printFlags, StartListFormat format, PunchingStarts punchingStarts, TimeSpan? timeFrom, TimeSpan? timeTo, bool pageBreaks, string startsSelectedLegend, ControlMaster[] starts, ICourseClass[] courseClasses)
			: base(application, printJobParameters, eventObj, printFlags)
		{
			this.format = format;
			this.punchingStarts = punchingStarts;
			this.timeFrom = timeFrom;
			this.timeTo = timeTo;
			this.pageBreaks = pageBreaks;
			this.startsSelectedLegend = startsSelectedLegend;
			this.starts = starts;
			this.courseClasses = courseClasses;
		}

		protected override string[] Titles
		{
			get
			{
				List<string> titles = new List<string>(base.Titles);
				titles.Add("Start List");
				return titles.ToArray();
			}
		}

		protected override bool NewPageAfterEachGroup
		{
			get
			{
				return pageBreaks;
			}
		}

		/// <summary>
		/// Only the start official's format skips the base row formatting; every other format
		/// defers to it.
		/// </summary>
		protected override void FormatRowForAdding(Item[][] input, AltRow altRow)
		{
			switch (format)
			{
				case StartListFormat.ForStartOfficial:

					break;

				default:
					base.FormatRowForAdding(input, altRow);
					break;
			}
		}

		protected override Group[] Groups
		{
			get
			{
				// The copy is only used for the membership test on each entry's start control.
				List<ControlMaster> startList = new List<ControlMaster>(starts);
				// Seed markers are printed in every format except the competitor and enquiry
				// lists.
				printSeeded = true;
				switch (format)
				{
					case StartListFormat.ForCompetitors:
					case StartListFormat.ForEnquiries:
						printSeeded = false;
						break;
				}

				List<EntryEvent> entries = new List<EntryEvent>();

				foreach (ICourseClass cc in courseClasses)
				{
						foreach (EntryEvent entry in cc.GetEntries(null))
						{
							bool doAdd;
							switch (punchingStarts)
							{
								case PunchingStarts.AllStarters:
									doAdd = true;
									break;

								case PunchingStarts.NonPunchingStartersOnly:
									doAdd = entry.StartListTime != null;
									break;

								case PunchingStarts.PunchingStartersOnly:
									doAdd = entry.StartListTime == null;
									break;

								default:
									throw new ApplicationException("Unknown punching start value.");
							}

							// Only show those that have starts selected:
							ControlMaster startControlMaster = null;
							// Entries with no class, or whose course has no common start control,
							// are never dropped by the start selection.
							if (entry.Class != null)
							{
								startControlMaster = entry.Class.Course.CommonStartControlAllVariants;
							}
							if (startControlMaster != null && !startList.Contains(startControlMaster))
							{
								doAdd = false;
							}

							// Both bounds are inclusive: with timeFrom at 10:00, an entry at 09:59
							// is dropped and one at exactly 10:00 is kept.
							if (timeFrom != null && entry.StartListTime != null && entry.StartListTime < timeFrom)
							{
								doAdd = false;
							}

							if (timeTo != null && entry.StartListTime != null && entry.StartListTime > timeTo)
							{
								doAdd = false;
							}

							if (doAdd)
							{
								entries.Add(entry);
							}
						}
				}

				EntryEvent[] entryEvents = entries.ToArray();
				// Sorting must come before grouping, because a group is only a run of consecutive
				// entries with equal keys.
				Array.Sort(entryEvents, EntryEvent.EntryEventSorter.CreateStartTimeSorter(eventObj, GetSortOrder(format)));

				CaseInsensitiveString currentGroup = null;
				List<EntryEvent> currentGroupEntries = new List<EntryEvent>();
				List<Group> groups = new List<Group>();
				foreach (EntryEvent en in entryEvents)
				{
					CaseInsensitiveString group;
					switch (format)
					{
						case StartListFormat.ForStartOfficial:
							// The start official's list puts every entry in one group titled with
							// the legend of the selected starts.
							group = new CaseInsensitiveString(startsSelectedLegend);
							break;

						case StartListFormat.ByName:
							group = new CaseInsensitiveString(String.Empty);
							break;

						case StartListFormat.ForEnquiries:
						case StartListFormat.ForCompetitors:
							if (en.Class == null)
							{
								group = new CaseInsensitiveString(String.Empty);
							}
							else if (en.Class.ShouldPrintClassName)
							{
								// The course is named in the title here because ColumnApplies
								// hides the Course and Class columns for these formats.
								group = new CaseInsensitiveString(en.Class.Name + " (Course: " + en.Class.Course.Name + ")");
							}
							else
							{
								group = new CaseInsensitiveString(en.Class.Course.Name);
							}
							break;

						case StartListFormat.ByClubThenName:
						case StartListFormat.ByClubThenTime:
							group = new CaseInsensitiveString(en.Entry.Club);
							break;

						case StartListFormat.ByCourse:
							if (en.Class == null)
							{
								group = new CaseInsensitiveString(String.Empty);
							}
							else
							{
								group = new CaseInsensitiveString(en.Class.Course.Name);
							}
							break;

						default:
							throw new ApplicationException("Unknown print format for start list.");
					}

					// Each key is compared only with the previous entry's key, so a key that
					// recurs after a different one starts a second group with the same title.
					if (currentGroup == null || group != currentGroup)
					{
						if (currentGroupEntries.Count != 0)
						{
							groups.Add(new PrintStartListGroup(this, currentGroup.Value, currentGroupEntries.ToArray()));
						}
						currentGroupEntries.Clear();
						currentGroup = group;
					}
					currentGroupEntries.Add(en);
				}
				// The loop only closes a group when the key changes, so the last run is added
				// here; with no entries, no groups are returned.
				if (currentGroupEntries.Count != 0)
				{
					groups.Add(new PrintStartListGroup(this, currentGroup.Value, currentGroupEntries.ToArray()));
				}
				return groups.ToArray();
			}
		}

		private class PrintStartListGroup : PrintEntriesBaseGroup<PrintStartList>
		{
			private Column Time { get; set; }

			

			/// <summary>
			/// The order of the Column constructions sets the column order. The start official's
			/// list puts the time and card columns first, the other formats put them after the
			/// basic and custom columns, and every format ends with the competitor name columns.
			/// </summary>
			public PrintStartListGroup(PrintStartList printJob, string title, EntryEvent[] entries)
				: base(printJob, title, EntriesParameters.Get(printJob.eventObj.CombinedEvent, entries), entries)
			{
				switch (this.PrintJob.format)
				{
					case StartListFormat.ForStartOfficial:
						Time = new Column(columns);
						SiCards = new Column(columns);
						CreateBasicColumns();
						Course = new Column(columns);
						Class = new Column(columns);
						CreateCustomFieldColumns();
						break;

					case StartListFormat.ByClubThenName:
					case StartListFormat.ByClubThenTime:
					case StartListFormat.ByCourse:
					case StartListFormat.ByName:
						CreateBasicColumns();
						CreateCustomFieldColumns();
						SiCards = new Column(columns);
						Course = new Column(columns);
						Class = new Column(columns);
						Time = new Column(columns);
						break;

					case StartListFormat.ForEnquiries:
					case StartListFormat.ForCompetitors:
						CreateBasicColumns();
						CreateCustomFieldColumns();
						SiCards = new Column(columns);
						Time = new Column(columns);
						Course = new Column(columns);
						Class = new Column(columns);
						break;
				}

				CompetitorNames = new Column(columns);
				CreateCompetitorsColumns();
			}

			/// <summary>
			/// The Time column is always shown, whatever the base class decides. The Course, Class
			/// and Club columns are hidden when the group title already carries that value. In
			/// every other case the base class decides.
			/// </summary>
			protected override bool ColumnApplies(int colNo)
			{
				if (colNo == Time.Number)
				{
					return true;
				}
				if (colNo == Course.Number)
				{
					switch (PrintJob.format)
					{
						case StartListFormat.ForEnquiries:
						case StartListFormat.ForCompetitors:
						case StartListFormat.ByCourse:
							return false;

						case StartListFormat.ByClubThenName:
						case StartListFormat.ByClubThenTime:
						default:
							return base.ColumnApplies(colNo);
					}
				}
				else if (colNo == Class.Number)
				{
					switch (PrintJob.format)
					{
						case StartListFormat.ForEnquiries:
						case StartListFormat.ForCompetitors:
							return false;

						default:
							return base.ColumnApplies(colNo);
					}
				}
				else if (colNo == Club.Number)
				{
					switch (PrintJob.format)
					{
						case StartListFormat.ByClubThenName:
						case StartListFormat.ByClubThenTime:
							return false;
						default:
							return base.ColumnApplies(colNo);
					}
				}
				else
				{
					return base.ColumnApplies(colNo);
				}
			}

			protected override string ColumnTitle(int colNo)
			{
				if (colNo == Time.Number)
				{
					return "Time";
				}

				return base.ColumnTitle(colNo);
			}

			/// <summary>
			/// In the start official's format, a blank row is added for each whole minute strictly
			/// between two consecutive start times. For example, 10:02:30 followed by 10:05 gives
			/// floors of 602 and 605 minutes, so numToCreate is 3 and rows for 10:03 and 10:04 are
			/// added. Adjacent minutes give no blank row, and neither do times within the same
			/// minute.
			/// </summary>
			protected override GroupRow[] Rows
			{
				get
				{
					List<GroupRow> rows = new List<GroupRow>();

					EntryEvent[] e = Entries;
					for (int ct = 0; ct < e.Length; ct++)
					{
						bool lineBelow = false;

						if (PrintJob.format == StartListFormat.ForStartOfficial)
						{
							// Blank rows are only added when both entries have allotted times;
							// punching starters break the minute sequence.
							if (e[ct].StartListTime != null && ct > 0)
							{
								if (e[ct - 1].StartListTime != null && e[ct - 1].StartListTime != e[ct].StartListTime)
								{
									TimeSpan time = e[ct].StartListTime.Value;
									int numToCreate = (int)Math.Floor(time.TotalMinutes) - (int)Math.Floor(e[ct - 1].StartListTime.Value.TotalMinutes);
									for (int cu = 1; cu < numToCreate; cu++)
									{
										rows.Add(new PrintStartListGroupBlankRow(this, TimeSpan.FromMinutes((int)Math.Floor(e[ct - 1].StartListTime.Value.TotalMinutes) + cu)));
									}
								}
							}

							// A rule goes below an entry when the next entry's time differs or the
							// next entry is a punching starter. The last row and rows without a
							// time never get one.
							if (e[ct].StartListTime != null && ct < e.Length - 1)
							{
								TimeSpan? nextTime = e[ct + 1].StartListTime;
								if (nextTime == null)
								{
									lineBelow = true;
								}
								else
								{
									lineBelow = nextTime != e[ct].StartListTime;
								}
							}
						}
						rows.Add(new PrintStartListGroupEntryRow(this, e[ct], lineBelow));
					}
					return rows.ToArray();
				}
			}

			/// <summary>
			/// Stands for an unused start minute: it shows only that time, and it is ruled off
			/// beneath.
			/// </summary>
			private class PrintStartListGroupBlankRow : ParticipantGroupRow<PrintStartListGroup>
			{
				private TimeSpan time;

				public PrintStartListGroupBlankRow(PrintStartListGroup group, TimeSpan time)
					: base(group, String.Empty, String.Empty, new string[0])
				{
					this.time = time;
				}

				public override string ColumnValue(int colNo)
				{
					if (colNo == Group.Time.Number)
					{
						return Group.PrintJob.eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, time, false);
					}
					return String.Empty;
				}

				public override Borders ColumnBordersCell(int colNo)
				{
					// Rows can span several print lines; only cells on the last line get the
					// bottom border.
					if (Group.GetColumnLineNo(colNo) == Group.NumberOfLines - 1)
					{
						return Borders.BottomOnly;
					}
					return base.ColumnBordersCell(colNo);
				}
			}

			private class PrintStartListGroupEntryRow : PrintEntriesBaseGroupRow<PrintStartListGroup>
			{
				private bool lineBelow;

				public PrintStartListGroupEntryRow(PrintStartListGroup group, EntryEvent entry, bool lineBelow)
					: base(group, entry)
				{
					this.lineBelow = lineBelow;
				}

				public override string ColumnValue(int colNo)
				{
					if (colNo == Group.Time.Number)
					{
						// Entries without an allotted time print "Punching" in place of a time.
						if (entry.StartListTime != null)
						{
							return Group.PrintJob.eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, entry.StartListTime.Value, false);
						}
						else
						{
							return "Punching";
						}
					}
					else if (colNo == Group.Name.Number)
					{
						string name = base.ColumnValue(colNo);
						// The asterisk is only added when the format allows seed markers and the
						// entry is seeded.
						if (Group.PrintJob.printSeeded && entry.Seeded)
						{
							name = "* " + name;
						}
						return name;
					}
					else
					{
						return base.ColumnValue(colNo);
					}
				}

				public override Borders ColumnBordersCell(int colNo)
				{
					// Like the blank row, this border applies only to the last print line of the
					// row, and only when Rows asked for a line below it.
					if (lineBelow && Group.GetColumnLineNo(colNo) == Group.NumberOfLines - 1)
					{
						return Borders.BottomOnly;
					}
					return base.ColumnBordersCell(colNo);
				}
			}
		}
	}
}
