/*
 * Exports a CSV matrix of allocated start times, with one column per course after a label column
 * and one row per minute between the event's earliest and latest start limits. Entrants without an
 * allocated time are listed afterwards under a "Punching" label. The view is hidden unless the
 * event uses allocated start times. A detail-level drop-down controls how each entrant is
 * formatted, and the write button runs WriteFile, which builds the CSV inside the callback passed
 * to the CSV control.
 */
using System;
using System.Collections.Generic;
using GaldaVio.WinBase;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public class ExportStartTimeMatrixView : View<SiTiming,SiTimingDatabase,DataTableCacheGetEvent>, IWriteFileView
	{
		private const String PunchingStartLegend = "Punching";

		public ExportStartTimeMatrixView(SiTiming application, View parentView) : base(application, parentView, false)
		{
		}

		protected override void DelayedBuild()
		{
			detailsLevel = new DropDownList<StartMatrixDetailLevel>(this);
			detailsLevel.Label = "Details Level";
			matrix = new CsvControl(this, false, null);
			matrix.Label = "Matrix File";
			write = new Button(this);
			write.SetAction(WinAction.WriteFile);
		}

		private DropDownList<StartMatrixDetailLevel> detailsLevel;
		private CsvControl matrix;
		private Button write;

		public override String GetName()
		{
			return "Export Start Time Matrix";
		}

		protected override bool CanShowView()
		{
			bool result = base.CanShowView();
			Event eventObj = DataTableCacheGet.Event;
			// Without allocated start times the matrix has nothing to place, so the view is not
			// offered.
			if(! eventObj.UseAllocatedStartTimes)
			{
				result = false;
			}
			return result;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			detailsLevel.SetDataDirect(Enum.GetValues(typeof(StartMatrixDetailLevel)) as StartMatrixDetailLevel[]);
		}

		public void WriteFile()
		{
			matrix.WriteFile("Start Time Matrix", () =>
			{
				Event eventObj = DataTableCacheGet.Event;
				Course[] courses = Course.GetCoursesForEvent(eventObj);
				// The first column holds row labels; columns 1 onward follow the order of the
				// courses array.
				CSV result = new CSV(1 + courses.Length);
				TimeSpan? eventMinTime = EntryEvent.GetStartTimeLimit(eventObj,true);
				TimeSpan? eventMaxTime = EntryEvent.GetStartTimeLimit(eventObj,false);
				// If either start limit is missing, the CSV is returned with no lines at all.
				if(eventMinTime!= null && eventMaxTime!= null)
				{
					// For example, a 10:00 minimum and a 10:30:30 maximum give floor(30.5) + 1 =
					// 31 rows, covering 10:00 through 10:30.
					Int32 lines = (Int32)Math.Floor((eventMaxTime.Value - eventMinTime.Value).TotalMinutes)+1;
					string[][] allocation = new string[lines][];
					for(Int32 i = 0;i < lines;i++)
					{
						allocation[i] = new string[courses.Length];
					}
					List<string>[] nonAllocated = new List<string>[courses.Length];
					for(Int32 i = 0;i < courses.Length;i++)
					{
						nonAllocated[i] = new List<string>();
					}
					Int32 maxNonAllocated = 0;
					foreach(EntryEvent entry in EntryEvent.GetAllEntriesOnEvent(eventObj))
					{
						if(entry.Class != null)
						{
							for(Int32 i = 0;i < courses.Length;i++)
							{
								// Courses are matched by equality against the entry's class
								// course, and the loop stops at the first match. Entries without a
								// class are skipped.
								if(courses[i] == entry.Class.Course)
								{
									if(entry.AllocatedStartTime != null)
									{
										// Rounded down to whole minutes from the earliest start,
										// so 10:05:40 lands in the 10:05 row. A second entry in
										// the same cell replaces the first.
										Int32 lineIndex = (Int32)Math.Floor((entry.AllocatedStartTime.Value - eventMinTime.Value).TotalMinutes);
										allocation[lineIndex][i] = entry.FormatForStartMatrix(detailsLevel.Value);
									}
									else
									{
										nonAllocated[i].Add(entry.FormatForStartMatrix(detailsLevel.Value));
										// Records the longest unallocated list, which sets how
										// many "Punching" rows are written.
										maxNonAllocated = Math.Max(maxNonAllocated,nonAllocated[i].Count);
									}
									break;
								}
							}
						}
					}
					// Two heading rows come first: each course's common start description, blank
					// when there is none, then the course names.
					string[] heading = result.CreateLineTemplate();
					heading[0] = "Start:";
					for(Int32 i = 0;i < courses.Length;i++)
					{
						string format = string.Empty;
						ControlMaster start = courses[i].CommonStartControlAllVariants;
		                if  (start != null && start.Description != null)
						{
							format = start.Description;
						}
						heading[1+i] = format;
					}
					result.AddLine(heading);
					string[] header = result.CreateLineTemplate();
					header[0] = "Course:";
					for(Int32 i = 0;i < courses.Length;i++)
					{
						header[1+i] = courses[i].Name;
					}
					result.AddLine(header);
	
					for(Int32 lineIndex = 0;lineIndex < lines;lineIndex++)
					{
						string[] line = result.CreateLineTemplate();
						// The time label for each row is the earliest start plus the row's minute
						// offset.
						line[0] = eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display,eventMinTime.Value.Add(TimeSpan.FromMinutes(lineIndex)),true);
						for(Int32 i = 0;i < courses.Length;i++)
						{
							line[1+i] = allocation[lineIndex][i];
						}
						result.AddLine(line);
					}
					for(Int32 lineIndex = 0;lineIndex < maxNonAllocated;lineIndex++)
					{
						string[] line = result.CreateLineTemplate();
						line[0] = PunchingStartLegend;
						for(Int32 i = 0;i < courses.Length;i++)
						{
							// Courses with fewer unallocated entrants leave their cells blank in
							// the later rows.
							if(nonAllocated[i].Count > lineIndex)
							{
								line[1+i] = nonAllocated[i][lineIndex];
							}
						}
						result.AddLine(line);
					}
				}
				return result;
			});
		}
	}
}
