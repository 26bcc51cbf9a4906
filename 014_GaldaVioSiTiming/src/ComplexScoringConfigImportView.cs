using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Shows the view that lets the user import a complex scoring configuration file.
    /// </summary>
    public class ComplexScoringConfigImportView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCourseVariant>, IReadFileView, ILicenceRestrictedView
    {
        private TextBoxBrowseFile filename;
        private LogWindowReportable log;

        /// <summary>
        /// Initializes an instance of the ComplexScoringConfigImportView class.
        /// </summary>
        /// <param name="application">A reference to the application object.</param>
        /// <param name="parentView">The view that shows this view, or null if this view is at the top level.</param>
        public ComplexScoringConfigImportView(SiTiming application, View parentView) : base(application, parentView)
        {
        }

        /// <summary>
        /// Loads the user interface components after the constructor.
        /// For a more detailed description see the base class.
        /// </summary>
        protected override void DelayedBuild()
        {
            // The true argument is also passed by the other import view for its source file, while
            // the export view passes false for its output file.
            filename = new TextBoxBrowseFile(this, true);
            filename.Label = "Config File";
            filename.SetFileExtension(".xml");

            new Button(this).SetAction(WinAction.ReadFile);

            log = new LogWindowReportable(this);
        }

        /// <summary>
        /// Gets the view specific actions that can be done from this view.
        /// For a more detailed description see the base class.
        /// </summary>
        protected override View.Action[] Actions
        {
            get
            {
                // Copies the base actions and appends a save-sample-schema action, so the base
                // array itself is not changed.
                return new List<View.Action>(base.Actions)
                {
                    Application.SaveSampleFile("ComplexScoringConfig.xsd", "Schema")
                }.ToArray();
            }
        }

        /// <summary>
        /// Gets the name of the view.
        /// For a more detailed description see the base class.
        /// </summary>
        /// <returns>The name of the view.</returns>
        public override string GetName()
        {
            return "Import Complex Scoring Config";
        }

        /// <summary>
        /// Gets the SiTiming Software product that the view is for.
        /// </summary>
        /// <returns>The required product.</returns>
        public LicenceDetails.Products LicenceProductRequired()
        {
            return LicenceDetails.Products.MULTI_STAGE_EVENTS;
        }

        /// <summary>
        /// Checks if the view should be shown to the user.
        /// For a more detailed description see the base class.
        /// </summary>
        /// <returns>True if the the view should be shown.</returns>
        protected override bool CanShowView()
        {
            var result = base.CanShowView();

            // Complex scoring is configured per course, so the view is hidden whenever the current
            // course variant's course does not use it, even when the base checks pass.
            if (!DataTableCacheGet.CourseVariant.Course.ComplexScoring)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Imports a complex scoring configuration file.
        /// For a more detailed description see the base class.
        /// </summary>
        public void ReadFile()
        {
            // The question is asked only after validation, so an empty or invalid file name never
            // reaches the confirmation.
            if (ValidateView())
            {
                Application.ShowQuestion("Import this Complex Scoring config file?",
                () =>
                {
                    // Runs only when the user confirms; the import result drives both the log
                    // report and whether a recalculation follows.
                    var result = DataTableCacheGet.CourseVariant.ComplexScoringConfigImport(Application, filename.Value);
                    log.ShowReport(result);

                    // A failed import leaves nothing new to score, so the course is recalculated
                    // only after a successful import.
                    if (!result.Failed)
                    {
                        Recalculator.RecalcCheckCourse(this, null);
                    }

                }
                );
            }
        }
    }
}
