/*
 * Lets the user pick courses or classes, a results point and three optional extras, then exports
 * the results to a CSV file through ImportExportCSVEntries.ExportResults. The selection helper is
 * shared by the interim-results control and the course-class control. The interim control decides
 * which courses apply. Changing the results point refreshes the class list and the activities
 * checkbox. All controls are created in DelayedBuild, so the fields stay null until it runs.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class ExportCSVResultsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView
    {
        /// <summary>
        /// Shared by interimResults and courseClasses so both work on the same course list; it is
        /// created first in DelayedBuild because both controls take it in their constructors.
        /// </summary>
        private CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper;
        private InterimResultsControl interimResults;
        private CourseClassResultsMultiSelectControl courseClasses;
        private CheckBox includeCustomFields, includeActivities, includeAllSplits;
        private CsvControl filename;
        
        public ExportCSVResultsView(SiTiming application, View parentView) : base(application, parentView) { }

        protected override void DelayedBuild()
        {
            courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(this);
            interimResults = new InterimResultsControl(this, courseClassSelectionHelper, true);
            // Called when the results point changes; see ChangeResultsAt.
            interimResults.ChangeResultsAtDelegate = this.ChangeResultsAt;
            courseClasses = new CourseClassResultsMultiSelectControl(this, courseClassSelectionHelper);
            // The helper filters courses with the interim control's rule, so this line has to come
            // after interimResults is created.
            courseClassSelectionHelper.AppliesDelegate = interimResults.CourseApplies;

            includeCustomFields = new CheckBox(this);
            includeCustomFields.Text = "Include custom fields?";

            includeActivities = new CheckBox(this);
            includeActivities.Text = "Include Activities?";

            includeAllSplits = new CheckBox(this);
            includeAllSplits.Text = "Include all splits, even those not on the course? (Will use Elapsed time not allowing for timeouts, bonuses, penalties etc)";

            filename = new CsvControl(this, false);
            filename.Label = Application.Name + " CSV File";

            Button okButton = new Button(this);
            okButton.SetAction(WinAction.WriteFile);
        }

        public override string GetName() { return "Processable CSV Results"; }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // Courses are loaded into the helper before the two controls that read it are
            // configured.
            courseClassSelectionHelper.GetCourses();
            interimResults.Configure(true);
            courseClasses.Configure();
            // The checkbox is hidden when the event has no custom fields; WriteFile then ignores
            // its value as well.
            includeCustomFields.Visible = CustomFieldsAllowed;
            ConfigureIncludeActivities();
        }

        private void ChangeResultsAt()
        {
            // The class list depends on the chosen results point, and activity reporting is
            // checked again too.
            courseClasses.RefreshCourseClassList();
            ConfigureIncludeActivities();
        }

        private void ConfigureIncludeActivities()
        {
            includeActivities.Visible = ActivitiesAllowed; 
        }

        private bool CustomFieldsAllowed
        {
            // True only when the combined event has at least one custom field; an empty array
            // hides the checkbox.
            get { return 0 < DataTableCacheGet.Event.CombinedEvent.CustomFields.Length; }
        }

        private bool ActivitiesAllowed
        {
            get { return DataTableCacheGet.Event.GetActivityOption(ActivityOptions.UseActivityReporting); }
        }

        #region IWriteFileView Members

        public void WriteFile()
        {
            // The export is handed to the CSV control as a delegate, labelled with the view name.
            filename.WriteFile(GetName(), new CsvControl.ExportCsv(() =>
                {
                    // Custom fields and activities are each ANDed with their allowed check, so a
                    // ticked box that is currently hidden adds neither; includeAllSplits has no
                    // such guard.
                    return ImportExportCSVEntries.ExportResults(DataTableCacheGet.Event,
                                                                courseClasses.Value, interimResults.Value,
                                                                courseClasses.Selections.CategoryResults,
                                                                courseClasses.Selections.Eligibility,
                                                                courseClasses.Selections.HandicapResults,
                                                                (CustomFieldsAllowed && includeCustomFields.Value),
                                                                (ActivitiesAllowed && includeActivities.Value),
                                                                includeAllSplits.Value);
                }
            ));
        }
        
        #endregion
    }
}
