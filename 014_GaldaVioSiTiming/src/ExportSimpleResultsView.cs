/*
 * Writes a CSV of results for every course that has split-reporting controls. WriteFile gives
 * CsvControl a delegate that first collects the qualifying courses and the largest split count
 * among them. That count sets the row width at five fixed columns plus one per split, and the
 * delegate then writes a title row and one row per result. The time-of-day checkbox built in
 * DelayedBuild decides which split time the delegate writes. GetSplitAt finds a result's split at
 * each control.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public class ExportSimpleResultsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView, ICourseTypeRestrictedView
	{
		private CsvControl filename;
		private CheckBox useTimeOfDay;

		public ExportSimpleResultsView(SiTiming application, View parentView)
			: base(application, parentView, false)
		{

		}

		protected override void DelayedBuild()
		{
			filename = new CsvControl(this, false);
			filename.Label = "Filename";
			useTimeOfDay = new CheckBox(this);
			useTimeOfDay.Text = "Use Time of Day (as opposed to Elapsed time)?";

			Button save = new Button(this);
			save.SetAction(WinAction.WriteFile);
		}

		public override string GetName()
		{
			return "Export Simple Results";
		}

		/// <summary>
		/// A course qualifies only when it has at least one split-reporting control; WriteFile
		/// applies the same test to pick its courses.
		/// </summary>
		public bool CourseAllowed(Course course)
		{
			return course.SplitsReportingCourse(null, false).Length > 0;
		}

		/// <summary>
		/// Explicit interface implementation that hands ICourseTypeRestrictedView callers the base
		/// cache.
		/// </summary>
		DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet => base.DataTableCacheGet;

		/// <summary>
		/// One line per result of each course with split-reporting controls: course, position,
		/// name, status, total time, then the time at each of the course's split controls (elapsed,
		/// or the time of day when chosen).
		/// </summary>
		public void WriteFile()
		{
			filename.WriteFile(GetName(), delegate
			{
				Event eventObj = DataTableCacheGet.Event;
				List<Course> courses = new List<Course>();
				int maxControls = 0;
				foreach (Course course in Course.GetCoursesForEvent(eventObj))
				{
					if (CourseAllowed(course))
					{
						courses.Add(course);
						// The widest course sets the width: courses with 3 and 5 split controls
						// give 5 split columns, so the CSV has 10 columns.
						maxControls = Math.Max(maxControls, course.SplitsReportingCourse(null, false).Length);
					}
				}

				CSV csv = new CSV(5 + maxControls);
				string[] titles = csv.CreateLineTemplate();
				titles[0] = "Course";
				titles[1] = "Position";
				titles[2] = "Name";
				titles[3] = "Status";
				titles[4] = "Time";
				for (int i = 0; i < maxControls; i++)
				{
					titles[5 + i] = "Split " + (i + 1).ToString();
				}
				csv.AddLine(titles);

				foreach (Course course in courses)
				{
					CourseControl[] controls = course.SplitsReportingCourse(null, false);
					foreach (EntryEvent entryEvent in EntryEvent.GetResults(course).ReturnValue)
					{
						StoredResultAt resultAt = entryEvent.GetResultAt(null);
						string[] line = csv.CreateLineTemplate();
						line[0] = course.Name;
						// Position stays blank when there is no position or no result.
						if (entryEvent.Position != null && entryEvent.Position.GotResult)
						{
							line[1] = entryEvent.Position.PositionOrdinal.ToString();
						}
						line[2] = entryEvent.Entry.NameForDisplay;
						line[3] = resultAt.Disq ? resultAt.DisqReason : "OK";
						if (resultAt.TotalTime != null)
						{
							line[4] = TimeFunctions.TimeSpanToTime(resultAt.TotalTime.Value, "HH:MM:SS", false);
						}
						// A course with fewer controls than maxControls leaves its trailing split
						// cells blank.
						for (int i = 0; i < controls.Length; i++)
						{
							StoredSplit? split = GetSplitAt(resultAt, controls[i].Number);
							TimeSpan? time = null;
							if (split != null)
							{
								// The checkbox picks between the split's time of day and its
								// elapsed total.
								time = useTimeOfDay.Value ? split.Value.TimeOfDay : split.Value.Total;
							}
							if (time != null)
							{
								line[5 + i] = TimeFunctions.TimeSpanToTime(time.Value, "HH:MM:SS", false);
							}
						}
						csv.AddLine(line);
					}
				}
				return csv;
			});
		}

		/// <summary>
		/// Returns the first split whose control number matches and that has a time of day. A
		/// matching split without one is skipped, so a later match can still be used. Returns null
		/// when no split qualifies.
		/// </summary>
		private static StoredSplit? GetSplitAt(StoredResultAt resultAt, int controlNumberAt)
		{
			foreach (StoredSplit split in resultAt.Splits)
			{
				if (split.CourseControlNumber != null && controlNumberAt == split.CourseControlNumber.Value && split.TimeOfDay != null)
				{
					return split;
				}
			}
			return null;
		}
	}
}
