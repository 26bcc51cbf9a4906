using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Shows the view that lets the user export course data to Excel.
    /// </summary>
    public class ExportExcelCourseDataView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView
    {
        private TextBoxBrowseFile filename;
        private DropDownList<ImportExportExcelCourses.SheetCombination> sheetCombination;

        /// <summary>
        /// Initializes an instance of the ExportExcelCourseDataView class.
        /// </summary>
        /// <param name="application">A reference to the application object.</param>
        /// <param name="parentView">The view that shows this view, or null if this view is at the top level.</param>
        public ExportExcelCourseDataView(SiTiming application, View parentView) : base(application, parentView)
        {
        }

        /// <summary>
        /// Loads the user interface components after the constructor.
        /// For a more detailed description see the base class.
        /// </summary>
        protected override void DelayedBuild()
        {
            filename = new TextBoxBrowseFile(this, false);
            filename.Label = "Filename";
            filename.SetFileExtension(".xlsx");

            sheetCombination = new DropDownList<ImportExportExcelCourses.SheetCombination>(this);
            sheetCombination.Label = "Sheets";

            new Button(this).SetAction(WinAction.WriteFile);
        }

        /// <summary>
        /// Gets the name of the view.
        /// For a more detailed description see the base class.
        /// </summary>
        /// <returns>The name of the view.</returns>
        public override string GetName()
        {
            return "Export SiTiming Course Data";
        }

        /// <summary>
        /// The tasks required to show the view when opening it.
        /// For a more detailed description see the base class.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // One course with zero or several variants is enough to offer the sheet combinations
            // meant for multiple variants.
            var multipleVariants = false;
            foreach (var course in Course.GetCoursesForEvent(DataTableCacheGet.Event))
            {
                if (course.Variants.Length != 1)
                {
                    multipleVariants = true;
                    break;
                }
            }
            sheetCombination.SetDataDirect(ImportExportExcelCourses.SheetCombination.GetCombinations(multipleVariants));
        }

        /// <summary>
        /// Writes a file when saving the view.
        /// For a more detailed description see the base class.
        /// </summary>
        public void WriteFile()
        {
            if (ValidateView())
            {
                // Sheets are built before the try, so an exception while building them is not
                // caught by the handler below.
                var sheets = ImportExportExcelCourses.Export(DataTableCacheGet.Event, sheetCombination.Value);
                try
                {
                    CSVPlus.SaveExcelFile(filename.Value, sheets);
                    Application.ShowMessage("SiTiming Course Data exported.");
                }
                catch (System.Exception exception)
                {
                    // A failed save is logged and the success message is skipped; no message is
                    // shown to the user here.
                    Application.LogException(exception);
                }
            }
        }
    }
}
