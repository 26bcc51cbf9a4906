using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Shows the view that lets the user import course data from Excel.
    /// </summary>
    public class ImportExcelCourseDataView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IReadFileView
    {
        private TextBoxBrowseFile filename;
        private LogWindowReportable logWindow;

        /// <summary>
        /// Initializes an instance of the ImportExcelCourseDataView class.
        /// </summary>
        /// <param name="application">A reference to the application object.</param>
        /// <param name="parentView">The view that shows this view, or null if this view is at the top level.</param>
        public ImportExcelCourseDataView(SiTiming application, View parentView) : base(application, parentView)
        {
        }

        /// <summary>
        /// Loads the user interface components after the constructor.
        /// For a more detailed description see the base class.
        /// </summary>
        protected override void DelayedBuild()
        {
            filename = new TextBoxBrowseFile(this, true);
            filename.Label = "Filename";
            filename.SetFileExtension(".xlsx");

            new Button(this).SetAction(WinAction.ReadFile);

            logWindow = new LogWindowReportable(this);
        }

        /// <summary>
        /// Gets the name of the view.
        /// For a more detailed description see the base class.
        /// </summary>
        /// <returns>The name of the view.</returns>
        public override string GetName()
        {
            return "Import SiTiming Course Data";
        }

        /// <summary>
        /// Imports the data after a validation passed.
        /// For a more detailed description see the base class.
        /// </summary>
        public void ReadFile()
        {
            if (ValidateView())
            {
                var questions = new List<MultipleQuestion>();
                // The warning is added only for a started event; with an empty list the import is
                // expected to proceed without asking.
                if (DataTableCacheGet.Event.EventStarted)
                {
                    questions.Add(new MultipleQuestion("The event has started! Continue anyway?", true));
                }

                // The import and recalculation run inside the callback, so they happen only once
                // every question has been accepted.
                Application.MultipleQuestions(questions.ToArray(), () => 
                {
                    var returnValue = ImportExportExcelCourses.Import(Application, DataTableCacheGet.Event, filename.Value);
                    logWindow.ShowReport(returnValue.Result);

                    // If the import marked the whole event for recalculation, the event-wide check
                    // replaces the per-course check for just the imported courses.
                    if (DataTableCacheGet.Event.RecalcRequired)
                    {
                        Recalculator.RecalcCheckEvent(this, null);
                    }
                    else
                    {
                        Recalculator.RecalcCheckCourses(Application, returnValue.CoursesImported, null);
                    }
                });
            }
        }
    }
}
