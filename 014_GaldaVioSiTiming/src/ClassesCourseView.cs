/*
 * Lists the classes of the one course held in the data cache, reusing the shared class grid and
 * adding a read-only course name box. It narrows the base view: the grid takes its classes from
 * the course, the per-row course column is hidden, and drill-down opens the class-modify view for
 * the chosen class.
 */
namespace GaldaVio.SiTiming
{
    using GaldaVio.SiTimingBase;
    using GaldaVio.WinBase;

    public class ClassesCourseView : ClassesViewBase<DataTableCacheGetCourse>
    {
        private ModifyClassCourseView modifyView;
        /// <summary>
        /// When true, the view refuses to show for any course with more than one variant. It is set
        /// once, in the constructor.
        /// </summary>
        private bool isCourseVariantView;
        private TextBoxText courseName;

        public ClassesCourseView(SiTiming application, View parentView, bool isCourseVariantView) : base(application, parentView)
        {
            this.modifyView = new ModifyClassCourseView(application, this);
            base.AddToNavigationPanel(new AddClassCourseView(application, this));
            this.isCourseVariantView = isCourseVariantView;
        }

        protected override void DelayedBuild()
        {
            this.courseName = new TextBoxText(this);
            this.courseName.Label = "Course";
            this.courseName.Enabled = false;
            base.DelayedBuild();
        }

        protected override bool CanShowView()
        {
            // Example: a variant view over a course with 2 variants returns false even if the base
            // allows showing; with 1 variant the base result stands.
            bool flag = base.CanShowView();
            if (this.isCourseVariantView && (base.DataTableCacheGet.Course.Variants.Length > 1))
            {
                flag = false;
            }
            return flag;
        }
        protected override bool ColumnApplies(int columnNo)
        {
            if (columnNo == this.columns.CourseName.Number)
            {
                return false;
            }
            return base.ColumnApplies(columnNo);
        }

        protected override void DrillDown(Class classObj)
        {
            // The setter object is created and then dropped before OpenView, so anything it does
            // happens in its constructor and comes before the modify view opens.
            new DataTableCacheSetClass<DataTableCacheGetCourse>(this, classObj);
            base.Application.OpenView(this.modifyView);
        }

        protected override Class[] GetClasses()
        {
            return Class.GetClassesForCourse(base.DataTableCacheGet.Course);
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // Runs after the base fills the grid. The course name goes in its own box, which is
            // why ColumnApplies hides the course column.
            this.courseName.Value = base.DataTableCacheGet.Course.Name;
        }
    }
}
