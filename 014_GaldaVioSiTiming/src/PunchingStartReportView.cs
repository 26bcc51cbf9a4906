/*
 * Prints a report of competitors whose start split carries a punching time, set beside any
 * allocated start and the time the split used. When the view opens it builds a sort-order list and
 * an exclusion checkbox. Print then hands the chosen sort order, the checkbox value and the event
 * to the nested print job. That job's single group sorts the entries on the event and keeps those
 * with result data. It reads each start split's time sources to build one row per qualifying
 * entry.
 */
namespace GaldaVio.SiTiming
{
	using System;
	using System.Collections.Generic;

	public class PunchingStartReportView : WinBase.PrintViewBase<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetEvent>, ICourseTypeRestrictedView
	{
		/// <summary>
		/// Each option maps to a sequence of sort keys, where later keys break ties in earlier
		/// ones, e.g. Class then bib number.
		/// </summary>
		private WinBase.DropDownList<SiTimingBase.EntryEvent.SortOrder[]> sortOrder;
		private WinBase.CheckBox excludeThoseWithoutAllocatedStarts;

		public PunchingStartReportView(SiTiming application, WinBase.View parentView) :
			base(application, parentView, "Punching Start Report")
		{
		}

		protected override void DelayedBuild()
		{
			base.DelayedBuild();

			this.sortOrder = new WinBase.DropDownList<SiTimingBase.EntryEvent.SortOrder[]>(this);
			this.sortOrder.Label = "Sort by";
			// Clearing the list picks the first option, so a sort order is still selected.
			this.sortOrder.BlankMode = WinBase.DropDownListBlankMode.PickFirstOnClear;

			this.excludeThoseWithoutAllocatedStarts = new WinBase.CheckBox(this);
			this.excludeThoseWithoutAllocatedStarts.Text = "Exclude those without allocated start times?";
		}

		/// <summary>
		/// Allows only courses whose start mixes punching with at least one other time precedence.
		/// A course that starts only by punching, or has no punching at all, is refused.
		/// </summary>
		public bool CourseAllowed(SiTimingBase.Course course)
		{
			return (course.StartContainsPrecedence(SiTimingBase.TimePrecedence.Punching) && !course.StartOnlyContainsPrecedence(SiTimingBase.TimePrecedence.Punching));
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			SiTimingBase.Event @event = this.DataTableCacheGet.Event;

			// The checkbox matters only when allocated start times exist, so it is hidden
			// otherwise, though its value is still passed to the print job.
			this.excludeThoseWithoutAllocatedStarts.Visible = @event.UseAllocatedStartTimes;

			List<WinBase.DropDownList<SiTimingBase.EntryEvent.SortOrder[]>.DropDownListData> data = new List<WinBase.DropDownList<SiTimingBase.EntryEvent.SortOrder[]>.DropDownListData>();

			// Options are added in display order: bib number (only if bib numbers apply), name,
			// class (only if the event has true classes), then course.
			if (@event.BibNumberApplies(false)) data.Add(new WinBase.DropDownList<SiTimingBase.EntryEvent.SortOrder[]>.DropDownListData(SiTimingBase.EntryEvent.BibNumberTypeLabel(@event, false), new[] { SiTimingBase.EntryEvent.SortOrder.BibNumber }));

			data.Add(new WinBase.DropDownList<SiTimingBase.EntryEvent.SortOrder[]>.DropDownListData("Name", new[] { SiTimingBase.EntryEvent.SortOrder.Name }));
			
			if (SiTimingBase.Class.AreAnyTrueClasses(SiTimingBase.Class.GetClassesForEvent(@event)))
			{
				// Class and course sorts break ties by bib number when bib numbers apply and by
				// name otherwise.
				if (@event.BibNumberApplies(false)) data.Add(new WinBase.DropDownList<SiTimingBase.EntryEvent.SortOrder[]>.DropDownListData("Class", new[] { SiTimingBase.EntryEvent.SortOrder.Class, SiTimingBase.EntryEvent.SortOrder.BibNumber }));
				else data.Add(new WinBase.DropDownList<SiTimingBase.EntryEvent.SortOrder[]>.DropDownListData("Class", new[] { SiTimingBase.EntryEvent.SortOrder.Class, SiTimingBase.EntryEvent.SortOrder.Name }));
			}

			if (@event.BibNumberApplies(false)) data.Add(new WinBase.DropDownList<SiTimingBase.EntryEvent.SortOrder[]>.DropDownListData("Course", new[] { SiTimingBase.EntryEvent.SortOrder.Course, SiTimingBase.EntryEvent.SortOrder.BibNumber }));
			else data.Add(new WinBase.DropDownList<SiTimingBase.EntryEvent.SortOrder[]>.DropDownListData("Course", new[] { SiTimingBase.EntryEvent.SortOrder.Course, SiTimingBase.EntryEvent.SortOrder.Name }));

			this.sortOrder.Data = data.ToArray();
		}

		protected override Base.PrintJobBase Print(Base.PrintJobParameters printJobParameters)
		{
			// The sort order and the checkbox are read at print time, so the job uses whatever is
			// selected when printing starts.
			return new PrintPunchingStartReport(
				this.Application,
				printJobParameters,
				this.DataTableCacheGet.Event,
				this.sortOrder.Value,
				this.excludeThoseWithoutAllocatedStarts.Value);
		}

		DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
		{
			get
			{
				return base.DataTableCacheGet;
			}
		}

		/// <summary>
		/// Carries the selected sort keys and the exclusion flag, so the group can read them
		/// through PrintJob while it builds rows.
		/// </summary>
		private class PrintPunchingStartReport : SiTimingBase.SiTimingPrintJobEvent
		{
			private SiTimingBase.EntryEvent.SortOrder[] sortOrder;
			private bool excludeThoseWithoutAllocatedStarts;

			public PrintPunchingStartReport(Base.Application application, Base.PrintJobParameters printJobParameters, SiTimingBase.Event eventObj, SiTimingBase.EntryEvent.SortOrder[] sortOrder, bool excludeThoseWithoutAllocatedStarts) :
				base(application, printJobParameters, eventObj)
			{
				this.sortOrder = sortOrder;
				this.excludeThoseWithoutAllocatedStarts = excludeThoseWithoutAllocatedStarts;
			}

			protected override string[] Titles
			{
				get
				{
					// Appends the report title after the titles supplied by the base job.
					return new List<string>(base.Titles) {
						"Punching Starts"
					}.ToArray();
				}
			}

			protected override Base.PrintReportBase.Group[] Groups
			{
				get
				{
					return new Base.PrintReportBase.Group[] {
						new PunchingStartGroup(this)
					};
				}
			}

			private class PunchingStartGroup : Base.StandardFormatPrintJob.StandardFormatGroup<PrintPunchingStartReport>
			{
				private bool anyTrueClasses;

				private Base.Column BibNumber {get; set;}
				private Base.Column Name {get; set;}
				private Base.Column CourseClass {get; set;}
				private Base.Column Punching {get; set;}
				private Base.Column Allocated {get; set;}
				private Base.Column Used {get; set;}

				public PunchingStartGroup(PrintPunchingStartReport printJob) :
					base(printJob, null)
				{
					// Computed once per group and used by the course/class column title.
					this.anyTrueClasses = SiTimingBase.Class.AreAnyTrueClasses(SiTimingBase.Class.GetClassesForEvent(printJob.eventObj));

					// Each column is created against the group's column collection, and its Number
					// is what the column methods below compare against.
					this.BibNumber = new Base.Column(this.columns);
					this.Name = new Base.Column(this.columns);
					this.CourseClass = new Base.Column(this.columns);
					this.Punching = new Base.Column(this.columns);
					this.Allocated = new Base.Column(this.columns);
					this.Used = new Base.Column(this.columns);
				}

				/// <summary>
				/// Hides the bib number column when bib numbers don't apply and the allocated
				/// column when the event has no allocated start times; all other columns print.
				/// </summary>
				protected override bool ColumnApplies(int columnNo)
				{
					if (columnNo == this.BibNumber.Number) return this.PrintJob.eventObj.BibNumberApplies(false);
					if (columnNo == this.Allocated.Number) return this.PrintJob.eventObj.UseAllocatedStartTimes;
					return true;
				}

				protected override Base.Alignment ColumnAlign(int columnNo)
				{
					return Base.Alignment.Left;
				}

				protected override string ColumnTitle(int columnNo)
				{
					if (columnNo == this.BibNumber.Number) return SiTimingBase.EntryEvent.BibNumberTypeLabel(this.PrintJob.eventObj, false);
					if (columnNo == this.Name.Number) return "Name";
					if (columnNo == this.CourseClass.Number) return (this.anyTrueClasses ? "Course/Class" : "Course");
					if (columnNo == this.Punching.Number) return "Punching";
					if (columnNo == this.Allocated.Number) return "Allocated";
					if (columnNo == this.Used.Number) return "Used";

					// Unknown column numbers get an empty title.
					return string.Empty;
				}

				protected override Base.PrintReportBase.Group.GroupRow[] Rows
				{
					get
					{
						List<PunchingStartGroupRow> punchingStarts = new List<PunchingStartGroupRow>();

						SiTimingBase.EntryEvent[] entries = SiTimingBase.EntryEvent.GetAllEntriesOnEvent(this.PrintJob.eventObj);
						// Sorting happens before filtering, so the rows keep the chosen order.
						Array.Sort(entries, new SiTimingBase.EntryEvent.EntryEventSorter(this.PrintJob.eventObj, this.PrintJob.sortOrder));
			
						foreach (SiTimingBase.EntryEvent entry in entries)
						{
							if (entry.GotResultData)
							{
								// With the exclusion checkbox off, entries without an allocated
								// start are still listed; with it on, they are skipped.
								if (entry.AllocatedStartTime.HasValue || !this.PrintJob.excludeThoseWithoutAllocatedStarts)
								{
									// Find the start punch time and the time used - we're only interested in the first in each case if there are multiple punch types
									TimeSpan? startTime = null;
									TimeSpan? punchStartTime = null;
									SiTimingBase.TimePrecedence? usedSource = null;
									foreach (SiTimingBase.StoredSplit split in entry.Result.Splits)
									{
										// Control number 0 marks the start split, and only the
										// first one found is examined because of the break below.
										if ((split.CourseControlNumber != null) && (split.CourseControlNumber.Value == 0))
										{
											punchStartTime = split.TimeOfDay;

											foreach (SiTimingBase.StoredTimeSource timeSource in split.TimeSources)
											{
												// usedSource takes the first source flagged Found,
												// scanning in stored order up to and including the
												// punching source. For example, [Allocated found,
												// Punching found] gives Allocated, while [Punching
												// found, ...] gives Punching.
												if (timeSource.Found && (usedSource == null)) usedSource = timeSource.Source;

												if (timeSource.Source == SiTimingBase.TimePrecedence.Punching) {
													startTime = timeSource.Time;
													break;
												}
											}

											break;
										}
									}
				
									// Entries with no start split, or whose start split has no
									// punching source, produce no row. The punching source's time
									// goes into the row's punchStartTime, and the split's time of
									// day goes into timeUsed.
									if (startTime.HasValue) punchingStarts.Add(new PunchingStartGroupRow(this, entry, startTime.Value, punchStartTime, usedSource));
								}
							}
						}
						return punchingStarts.ToArray();
					}
				}

				/// <summary>
				/// Holds one entry's times and formats each cell on demand by matching the column
				/// number against the group's columns.
				/// </summary>
				private class PunchingStartGroupRow : Base.PrintReportBase.Group<PrintPunchingStartReport>.GroupRow<PunchingStartGroup>
				{
					private SiTimingBase.EntryEvent entry;
					private TimeSpan punchStartTime;
					private TimeSpan? timeUsed;
					private SiTimingBase.TimePrecedence? usedSource;

					public PunchingStartGroupRow(PunchingStartGroup group, SiTimingBase.EntryEvent entry, TimeSpan punchStartTime, TimeSpan? timeUsed, SiTimingBase.TimePrecedence? usedSource) :
						base(group)
					{
						this.entry = entry;
						this.punchStartTime = punchStartTime;
						this.timeUsed = timeUsed;
						this.usedSource = usedSource;
					}

					public override string ColumnValue(int columnNo)
					{
						if (columnNo == this.Group.BibNumber.Number) return this.entry.BibNumberForDisplay(false).Number;
						if (columnNo == this.Group.Name.Number) return this.entry.Entry.NameForDisplay;
						if (columnNo == this.Group.CourseClass.Number) return SiTimingBase.Class.CourseClassFormat(this.entry.Class);

						if (columnNo == this.Group.Punching.Number) return this.Group.PrintJob.eventObj.FormatTimespanTimeOfDay(SiTimingBase.TimeFormatType.Display, this.punchStartTime);
						// Allocated is blank when the entry has no allocated start.
						if (columnNo == this.Group.Allocated.Number) return (this.entry.AllocatedStartTime.HasValue ? this.Group.PrintJob.eventObj.FormatTimespanTimeOfDay(SiTimingBase.TimeFormatType.Display, this.entry.AllocatedStartTime) : string.Empty);

						if (columnNo == this.Group.Used.Number) {
							if (this.timeUsed.HasValue) {
								List<string> strings = new List<string>();

								strings.Add(this.Group.PrintJob.eventObj.FormatTimespanTimeOfDay(SiTimingBase.TimeFormatType.Display, this.timeUsed));

								// Used shows the split time, followed by the source name formatted
								// from its enum name when a source was recorded.
								if (this.usedSource.HasValue) {
									strings.Add(Base.CommonFunctions.FormatEnumName(this.usedSource.Value.ToString()));
									// For sources that don't require a punch, '[Punch Before]'
									// marks a punching time earlier than the used time. For
									// example, punching at 10:02:00 against a used time of
									// 10:05:00 adds the tag, while punching at 10:06:00 does not.
									if (!SiTimingBase.TimePrecedenceHelper.SourceRequiringPunch(this.usedSource.Value)) {
										if (this.punchStartTime < this.timeUsed.Value) strings.Add("[Punch Before]");
									}
								}
								return string.Join(" ", strings.ToArray());
							}
							return string.Empty;
						}
						return string.Empty;
					}
				}
			}
		}
	}
}
