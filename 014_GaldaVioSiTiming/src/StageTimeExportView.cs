/*
 * Writes stage times for the selected courses or classes to a CSV file, either once on demand or
 * repeatedly on a timer. The course and class list is filtered by the interim results choice and
 * by whether a course uses stages. The custom fields checkbox appears only when the event has
 * custom fields. The sector times checkbox appears only when a selected course has stage sector
 * controls, and it is re-evaluated whenever the results point or the selection changes. While the
 * timer runs, the settings are locked. Each write runs in the background and reports its result to
 * the log window.
 */
using GaldaVio.WinBase;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase;
using CSV = GaldaVio.Base.CSV;

namespace GaldaVio.SiTiming
{
    public class StageTimeExportView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ICourseTypeRestrictedView
    {
        CsvControl filename;
        /// <summary>
        /// Shared by interimResults and courseClasses, so both work from the same filtered course
        /// list.
        /// </summary>
        CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper;
        InterimResultsControl interimResults;
        CourseClassResultsMultiSelectControl courseClasses;

        CheckBox includeCustomFields, includeSectorTimes;

        AutoRefreshController write;
        LogWindow log;

        public StageTimeExportView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }


        protected override void DelayedBuild()
        {
            Application.CreateFileFormatChangedWarning(this, new Date(2025, 10, 1), false);

            filename = new CsvControl(this, false);
            filename.Label = "Filename";

            courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(this);
            // A course is listed only when it passes the interim results filter and uses stages.
            courseClassSelectionHelper.AppliesDelegate = CourseApplies;

            interimResults = new InterimResultsControl(this, courseClassSelectionHelper, true);
            // A new results point changes which courses apply, so the list is refreshed and sector
            // time visibility is rechecked.
            interimResults.ChangeResultsAtDelegate = ChangeResultsAt;

            courseClasses = new CourseClassResultsMultiSelectControl(this, courseClassSelectionHelper);
            courseClasses.ChangeCourseClasses = ChangeCourseClasses;


            includeCustomFields = new CheckBox(this);
            includeCustomFields.Text = "Include custom fields?";
            includeSectorTimes = new CheckBox(this);
            includeSectorTimes.Text = "Include Sector Times?";


            write = new AutoRefreshController(this, true, false);
            write.RefreshName = "Write Now";
            write.RefreshImage = "Write.gif";
            write.SetRange(15, 1, 60, 1);
            // The timer controller calls WriteFiles for each write, and calls StartStopTimer when
            // the timer is switched on or off.
            write.Refresh = WriteFiles;
            write.StartStop = StartStopTimer;

            log = new LogWindow(this, true);
        }


        public override string GetName()
        {
            return "Stage Times CSV Results";
        }


        /// <summary>
        /// Restricts this view to courses that use stages, through ICourseTypeRestrictedView.
        /// </summary>
        public bool CourseAllowed(Course course)
        {
            return course.UseStages;
        }


        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // Courses are loaded into the shared helper first, because the two controls configured
            // next were built on it.
            courseClassSelectionHelper.GetCourses();
            interimResults.Configure(true);
            courseClasses.Configure();

            includeCustomFields.Visible = ShowCustomFields;
            ConfigureSectorTimes();
        }


        protected override string CloseViewQuestion
        {
            get
            {
                // Confirms before leaving while timed export runs, since leaving stops it.
                if (write.Running)
                    return "Leaving this screen will stop the export on timer.\r\n\r\nAre you sure?";

                return base.CloseViewQuestion;
            }
        }


        void ChangeResultsAt()
        {
            courseClasses.RefreshCourseClassList();
            ConfigureSectorTimes();
        }


        bool CourseApplies(Course course)
        {
            return interimResults.CourseApplies(course)
                && course.UseStages;
        }


        void ChangeCourseClasses()
        {
            ConfigureSectorTimes();
        }


        void ConfigureSectorTimes()
        {
            includeSectorTimes.Visible = ShowSectorTimes;
        }


        bool ShowCustomFields
        {
            get { return DataTableCacheGet.Event.CombinedEvent.CustomFields.Length > 0; }
        }


        /// <summary>
        /// True as soon as any selected course or class has stage sector controls. An empty
        /// selection gives false.
        /// </summary>
        bool ShowSectorTimes
        {
            get
            {
                bool show = false;
                foreach (ICourseClass cc in courseClasses.Value)
                    if (cc.CourseDetails.GotStageSectorControls)
                    {
                        show = true;
                        break;
                    }
                return show;
            }
        }


        /// <summary>
        /// Locks every setting while the timer runs, so each timed write uses the settings that
        /// were in force when it started.
        /// </summary>
        void StartStopTimer(bool running)
        {
            RedrawSmoothly(delegate ()
            {
                filename.Enabled = !running;
                interimResults.Enabled = !running;
                courseClasses.Enabled = !running;
                includeCustomFields.Enabled = !running;
                includeSectorTimes.Enabled = !running;
            });
        }


        bool WriteFiles(bool fromTimer)
        {
            // The export and save run as a background process. Both outcomes call
            // EndAsyncronousRefresh, so the controller is released whether the write succeeds or
            // fails.
            Application.BackgroundProcess("Writing",
                delegate ()
                {
                    CSV csvContents = ImportExportCSVEntries.ExportStageTimes(
                        DataTableCacheGet.Event,
                        courseClasses.Value,
                        interimResults.Value,
                        courseClasses.Selections.CategoryResults,
                        courseClasses.Selections.Eligibility,
                        courseClasses.Selections.HandicapResults,
                        (ShowCustomFields && includeCustomFields.Value),
                        (ShowSectorTimes && includeSectorTimes.Value));
                    filename.Save(csvContents);
                },
                successDelegate: delegate ()
                {
                    log.LogMessage("Data exported.");
                    write.EndAsyncronousRefresh();
                },
                failedDelegate: delegate (System.Exception exc)
                {
                    Application.LogExceptionNonVocal(exc);
                    // Line breaks are replaced with spaces so that each failure is logged as a
                    // single line.
                    log.LogMessage(Application.ExceptionMessage(exc).Replace("\r\n", " "));
                    write.EndAsyncronousRefresh();
                });

            // True tells the controller that the refresh continues asynchronously and will be
            // ended by the delegates above.
            return true; // Indicating BackgroundProcess is now running
        }


        /// <summary>
        /// Explicit interface member that exposes this view's data cache to course-type restriction
        /// code.
        /// </summary>
        DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
        {
            get { return this.DataTableCacheGet; }
        }
    }
}
