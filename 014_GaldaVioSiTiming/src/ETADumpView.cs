/*
 * Exports, to a CSV file, each competitor's ETA window and actual time at every control that has
 * an ETA. It covers only courses flagged as having ETAs. WriteFile validates the view and then
 * walks courses, entries with result data, and their splits. It builds a seven-column CSV and
 * saves it through the filename control in one step. Errors anywhere in the export are logged
 * instead of being shown as a success.
 */
using System;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;
using GaldaVio.Constants;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// The view is offered only for events whose courses pass CourseAllowed.
    /// </summary>
    public class ETADumpView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView, ILicenceRestrictedView, ICourseTypeRestrictedView
    {
        private CsvControl csv;

        public ETADumpView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            this.csv = new CsvControl(this, false, null);
            this.csv.Label = "Filename";
            // The button is given only the Save action; no handler is attached here.
            Button save = new Button(this);
            save.SetAction(WinAction.Save);
        }

        public override string GetName()
        {
            return "ETA Data Dump";
        }

        public LicenceDetails.Products LicenceProductRequired()
        {
            return LicenceDetails.Products.GaldaVioWeb;
        }

        public bool CourseAllowed(Course course)
        {
            // A course qualifies only when it has ETAs configured.
            return course.GotETAs;
        }

        public void WriteFile()
        {
            // If validation fails, nothing is built or written.
            if (this.ValidateView())
            {
                try
                {
                    Event rc = this.DataTableCacheGet.Event;
                    // Seven columns, matching the seven titles below by position.
                    CSV csvData = new CSV(7);
                    csvData.Titles = new string[] {
                        "Course",
                        EntryEvent.BibNumberTypeLabel(rc, false),
                        "Name",
                        "Control",
                        "ETA Lower",
                        "ETA Upper",
                        "Actual"
                    };
                    foreach (Course course in Course.GetCoursesForEvent(rc))
                    {
                        if (course.GotETAs)
                        {
                            foreach (EntryEvent entry in EntryEvent.GetEntriesByCourse(course, null))
                            {
                                if (entry.GotResultData)
                                {
                                    foreach (StoredSplit split in entry.Result.Splits)
                                    {
                                        // Only splits with a lower ETA bound are exported; the
                                        // upper bound is not checked here.
                                        if (split.ETALower != null)
                                        {
                                            // A fresh template row per split, so the Actual column
                                            // keeps its template value when there is no time of
                                            // day.
                                            string[] cells = csvData.CreateLineTemplate();
                                            cells[0] = entry.Class.Course.Name;
                                            cells[1] = entry.BibNumberForDisplay(false).Number;
                                            cells[2] = entry.Entry.NameForDisplay;
                                            cells[3] = split.ControlNameLong;
                                            cells[4] = rc.FormatTimespanTimeOfDay(TimeFormatType.Display, split.ETALower, true);
                                            cells[5] = rc.FormatTimespanTimeOfDay(TimeFormatType.Display, split.ETAUpper, true);
                                            if (split.TimeOfDay != null)
                                            {
                                                cells[6] = rc.FormatTimespanTimeOfDay(TimeFormatType.Display, split.TimeOfDay, true);
                                            }
                                            csvData.AddLine(cells);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The file is written once, after every row is collected. An exception before
                    // this point means no file and no success message.
                    this.csv.Save(csvData);
                    this.Application.ShowMessage("ETA times dumped.");
                }
                catch (Exception ex)
                {
                    Application.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Explicit interface implementation that exposes the same event cache to the course-type
        /// restriction check.
        /// </summary>
        DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
        {
            get
            {
                return this.DataTableCacheGet;
            }
        }
    }
}
