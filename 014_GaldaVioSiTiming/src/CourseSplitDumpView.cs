/*
 * Writes a CSV of per-leg times for every course in the event. For each course it takes the
 * results and derives the distinct legs between consecutive numbered splits. It then writes one
 * line per leg time that LegTimeHelper reports, giving course, name, leg end codes, time and
 * position. Nothing is written unless the view validates, and an exception is logged instead of
 * the success message being shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.WinBase;
using System.IO;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public class CourseSplitDumpView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView
	{
		private CsvControl filename;

		public CourseSplitDumpView(SiTiming application, View parentView)
			: base(application, parentView, false)
		{
		}

		protected override void DelayedBuild()
		{
			this.filename = new CsvControl(this, false, null);
			this.filename.Label = "Filename";

            Button button = new Button(this);
            button.SetAction(WinAction.WriteFile);
        }

		public override string GetName()
		{
			return "Course Splits Dump";
		}

		public void WriteFile()
		{
			if (ValidateView())
			{
				try
				{
					// The six columns match the header line and the six cells filled per leg time
					// below.
					CSV csv = new CSV(6);
					csv.AddLine(new string[] { "Course", "Name", "From", "To", "Time", "Pos" });

					foreach (Course course in Course.GetCoursesForEvent(DataTableCacheGet.Event))
					{
                        EntryEvent[] entries = EntryEvent.GetResults(course, null, null, null).ReturnValue;
                        List<LegTimeHelper.Leg> legs = new List<LegTimeHelper.Leg>();
                        foreach (EntryEvent entry in entries)
                        {
                            // Splits with no CourseControlNumber are skipped without resetting
                            // lastControl, so a leg joins the numbered controls on either side of
                            // them. Splits coded 31, 45, 52 give legs 31-45 and 45-52.
                            string lastControl = null;
                            foreach (StoredSplit split in entry.Result.Splits)
                            {
                                if (split.CourseControlNumber == null)
                                {
                                    continue;
                                }
                                // A leg is formed only when the previous numbered split had a
                                // non-empty published code, so the first numbered split never
                                // starts one.
                                if (string.IsNullOrEmpty(lastControl) == false)
                                {
                                    LegTimeHelper.Leg leg = new LegTimeHelper.Leg(lastControl, split.PublishedCode);
                                    // Each leg is listed once per course however many entries ran
                                    // it, so its times are written once.
                                    if (legs.Contains(leg) == false)
                                    {
                                        legs.Add(leg);
                                    }
                                }
                                lastControl = split.PublishedCode;
                            }
                        }
                        foreach (LegTimeHelper.Leg leg in legs)
                        {
                            foreach (LegTimeHelper.LegTime legTime in LegTimeHelper.GetLegTimes(leg, entries))
                            {
                                string[] line = csv.CreateLineTemplate();
                                line[0] = course.Name;
                                line[1] = legTime.EntryEvent.Entry.NameForDisplay;
                                // Leg ends are joined with "/", so an end holding several codes
                                // fits in one cell.
                                line[2] = string.Join("/", leg.PublishedCodeFrom);
                                line[3] = string.Join("/", leg.PublishedCodeTo);
                                line[4] = course.Event.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, legTime.Split.Leg);
                                line[5] = legTime.Position.ToString();
                                csv.AddLine(line);
                            }
                        }
					}

					// Reached only after every course is processed, so an exception part way
					// through leaves the file unsaved.
					filename.Save(csv);
					Application.ShowMessage("File written.");
				}
				catch (Exception ex)
				{
					Application.LogException(ex);
				}
			}
		}
	}
}
