/*
 * Prints a report of entrants who punched a course control before their start. DelayedBuild
 * creates a sort-order drop-down and OpenViewShowData fills it, offering a bib-number choice only
 * when the event uses bib numbers. Print hands the chosen order and the event to a nested print
 * job, which adds a title and a single group. That group decides which columns appear and builds
 * one row for each split whose total time is negative. CourseAllowed leaves out courses whose
 * start only contains the allocated precedence.
 */
using System;
using System.Collections.Generic;
using GaldaVio.WinBase;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public class ControlBeforeStartReportView : PrintViewBase<SiTiming,SiTimingDatabase,DataTableCacheGetEvent>, ICourseTypeRestrictedView
	{
		public ControlBeforeStartReportView(SiTiming application, View parentView) : base(application, parentView, "Punched Before Start Report")
		{
		}

		protected override void DelayedBuild()
		{
			base.DelayedBuild();
			// The drop-down is created here rather than in the constructor, so OpenViewShowData
			// and Print rely on DelayedBuild having run first.
			sortOrder = new DropDownList<EntryEvent.SortOrder>(this);
			sortOrder.Label = "Sort by";
			// Clearing the list picks its first entry, so Print always has a sort order to pass
			// on.
			sortOrder.BlankMode = DropDownListBlankMode.PickFirstOnClear;
		}

		private DropDownList<EntryEvent.SortOrder> sortOrder;

		private class PrintControlBeforeStartReport : SiTimingPrintJobEvent
		{
			public PrintControlBeforeStartReport(Application application, PrintJobParameters printJobParameters , Event eventObj, EntryEvent.SortOrder sortOrder) : base(application, printJobParameters, eventObj)
			{
				this.sortOrder = sortOrder;
			}

			EntryEvent.SortOrder sortOrder;

			protected override string[] Titles
			{
				get
				{
					// The report title is added after the base titles, so any event-level headings
					// come first.
					return new List<string>(base.Titles){"Controls Punched Before Start"}.ToArray();
				}
			}

			protected override Group[] Groups
			{
				get
				{
					return new Group[]{new ControlBeforeStartGroup(this)};
				}
			}

			private class ControlBeforeStartGroup : StandardFormatGroup<PrintControlBeforeStartReport>
			{
				public ControlBeforeStartGroup(PrintControlBeforeStartReport printJob) : base(printJob, null)
				{
					// Worked out once per print job and only used to choose between the
					// "Course/Class" and "Course" headings.
					anyTrueClasses = Class.AreAnyTrueClasses(Class.GetClassesForEvent(printJob.eventObj));
					// Each Column is created against the group's columns collection, and the
					// methods below match column numbers against each property's Number.
					BibNumber = new Column(columns);
					Name = new Column(columns);
					Club = new Column(columns);
					Country = new Column(columns);
					CourseClass = new Column(columns);
					StartTime = new Column(columns);
					Control = new Column(columns);
					PunchTime = new Column(columns);
				}
				private bool anyTrueClasses;

				private Column BibNumber{get;set;}
				private Column Name{get;set;}
				private Column Club{get;set;}
				private Column Country{get;set;}
				private Column CourseClass{get;set;}
				private Column StartTime{get;set;}
				private Column Control{get;set;}
				private Column PunchTime{get;set;}

				protected override bool ColumnApplies(int columnNo)
				{
					// The bib, club and country columns depend on event settings; every other
					// column is always printed.
					if (columnNo == BibNumber.Number)
					{
						return PrintJob.eventObj.BibNumberApplies(false);
					}
					else if (columnNo == Club.Number)
					{
						return PrintJob.eventObj.CombinedEvent.ClubType != null;
					}
					else if (columnNo == Country.Number)
					{
						return PrintJob.eventObj.CombinedEvent.UseCountry;
					}
					return true;
				}

				protected override Alignment ColumnAlign(int columnNo)
				{
					// Every column is left aligned, including the time columns.
					return Alignment.Left;
				}

				protected override string ColumnTitle(int columnNo)
				{
					if (columnNo == BibNumber.Number)
					{
						return EntryEvent.BibNumberTypeLabel(PrintJob.eventObj, false);
					}
					else if (columnNo == Name.Number)
					{
						return "Name";
					}
					else if (columnNo == Club.Number)
					{
						if (PrintJob.eventObj.CombinedEvent.ClubType != null)
						{
							return PrintJob.eventObj.CombinedEvent.ClubType.Label;
						}
						return string.Empty;
					}
					else if (columnNo == Country.Number)
					{
						return "Country";
					}
					else if (columnNo == CourseClass.Number)
					{
						// When the event has any true classes, the heading names both, since those
						// entries can show a class rather than just a course.
						if (anyTrueClasses)
						{
							return "Course/Class";
						}
						return "Course";
					}
					else if (columnNo == StartTime.Number)
					{
						return "Start Time";
					}
					else if (columnNo == Control.Number)
					{
						return "Control";
					}
					else if (columnNo == PunchTime.Number)
					{
						return "Punch Time";
					}
					return string.Empty;
				}

				protected override Group.GroupRow[] Rows
				{
					get
					{
						List<ControlBeforeStartGroupRow> results = new List<ControlBeforeStartGroupRow>();
						// Only entries that pass FilterThoseWithResult are examined, and they are
						// sorted by the single chosen order before the rows are built.
						EntryEvent[] entries = EntryEvent.GetAllEntriesOnEvent(PrintJob.eventObj);
						entries = EntryEvent.FilterThoseWithResult(entries, false, null);
						Array.Sort(entries, new EntryEvent.EntryEventSorter(PrintJob.eventObj, new EntryEvent.SortOrder[]{PrintJob.sortOrder}));
						foreach (EntryEvent ee in entries)
						{
							// Reset for each entry. Rows added before that entry's
							// control-number-0 split is reached carry a null start time.
							TimeSpan? startTime = null;
							foreach (StoredSplit split in ee.Result.Splits)
							{
								if (split.CourseControlNumber.HasValue)
								{
									// A control number of 0 is treated as the start, and its time
									// of day becomes the start time shown on later rows.
									if (split.CourseControlNumber.Value == 0)
									{
										startTime = split.TimeOfDay;
									}
									if (split.CourseControlNumber.Value > 0)
									{
										// A negative total marks the punch as earlier than the
										// start. One row is added per such split, so an entrant
										// can appear on several rows.
										if (split.Total != null && split.Total < TimeSpan.Zero)
										{
											results.Add(new ControlBeforeStartGroupRow(this, ee, startTime, split));
										}
									}
								}
							}
						}
						return results.ToArray();
					}
				}

				private class ControlBeforeStartGroupRow : Group<PrintControlBeforeStartReport>.GroupRow<ControlBeforeStartGroup>
				{
					public ControlBeforeStartGroupRow(ControlBeforeStartGroup group, EntryEvent entry, TimeSpan? startTime, StoredSplit split ) : base(group)
					{
						this.entry = entry;
						this.startTime = startTime;
						this.split = split;
					}

					private EntryEvent entry;
					private TimeSpan? startTime;
					private StoredSplit split;

					/// <summary>
					/// Maps a column number to text for this entry and split. The start time is
					/// formatted from the stored start, which may be null.
					/// </summary>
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
						else if (columnNo == Group.StartTime.Number)
						{
							// The same event formatter is used for both the start time and the
							// punch time, so both columns follow the event's display format.
							return Group.PrintJob.eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, startTime, false);
						}
						else if (columnNo == Group.Control.Number)
						{
							return split.ControlNameShort;
						}
						else if (columnNo == Group.PunchTime.Number)
						{
							return Group.PrintJob.eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, split.TimeOfDay, false);
						}
						return string.Empty;
					}
				}

			}
		}

		/// <summary>
		/// Exposes the view's data cache to code that only knows the ICourseTypeRestrictedView
		/// interface.
		/// </summary>
		DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
		{
			get
			{
				return DataTableCacheGet;
			}
		}

		public bool CourseAllowed(Course course)
		{
			// Only courses whose start is not made up solely of allocated-time precedence are
			// allowed.
			return ! course.StartOnlyContainsPrecedence(TimePrecedence.Allocated);
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			Event e = DataTableCacheGet.Event;
			List<DropDownList<EntryEvent.SortOrder>.DropDownListData> data = new List<DropDownList<EntryEvent.SortOrder>.DropDownListData>();
			if (e.BibNumberApplies(false))
			{
				// Because this option is added first when bib numbers apply, PickFirstOnClear
				// defaults to bib order; otherwise the default is SI-Card.
				data.Add(new DropDownList<EntryEvent.SortOrder>.DropDownListData(EntryEvent.BibNumberTypeLabel(e, false), EntryEvent.SortOrder.BibNumber));
			}
			data.Add(new DropDownList<EntryEvent.SortOrder>.DropDownListData("SI-Card", EntryEvent.SortOrder.CardNumber));
			data.Add(new DropDownList<EntryEvent.SortOrder>.DropDownListData("Name", EntryEvent.SortOrder.Name));
			data.Add(new DropDownList<EntryEvent.SortOrder>.DropDownListData("Class", EntryEvent.SortOrder.Class));
			data.Add(new DropDownList<EntryEvent.SortOrder>.DropDownListData("Course", EntryEvent.SortOrder.Course));
			sortOrder.Data = data.ToArray();
		}

		protected override PrintJobBase Print(PrintJobParameters printJobParameters)
		{
			// The drop-down's current value is read at print time, so later changes do not affect
			// a job that has already been created.
			return new PrintControlBeforeStartReport(Application,printJobParameters,DataTableCacheGet.Event,sortOrder.Value);
		}
	}
}
