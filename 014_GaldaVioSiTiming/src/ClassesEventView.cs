/*
 * Lists the classes of the event held in the data cache, on top of the shared class grid view. The
 * constructor fixes the child views offered in the navigation panel and prepares one modify view
 * that every drill-down reuses. The view is hidden when the event's class cache holds no true
 * classes.
 */
namespace GaldaVio.SiTiming
{
    using GaldaVio.SiTimingBase;
    using GaldaVio.WinBase;

    public class ClassesEventView : ClassesViewBase<DataTableCacheGetEvent>
    {
        private ModifyClassEventView modifyView;

        public ClassesEventView(SiTiming application, View parentView) : base(application, parentView)
        {
            this.modifyView = new ModifyClassEventView(application, this);
            base.AddToNavigationPanel(new AddClassEventView(application, this));
            base.AddToNavigationPanel(new ClassSortView(application, this));
            base.AddToNavigationPanel(new ImportCsvClassesView(application, this, true));
            base.AddToNavigationPanel(new ExportCsvClassesView(application, this));
            base.AddToNavigationPanel(new BadgeCalcOverrideView(application, this));
            base.AddToNavigationPanel(new ColourCalcOverrideViewClass(application, this));
        }

        protected override bool CanShowView()
        {
            bool flag = base.CanShowView();
            // AreAnyTrueClasses decides from the event's class cache. If it finds none, the view
            // cannot show, whatever the base decided.
            if (!Class.AreAnyTrueClasses(base.DataTableCacheGet.Event.ClassCache))
            {
                flag = false;
            }
            return flag;
        }

        protected override void DrillDown(Class classObj)
        {
            // The setter is built and dropped before the shared modify view opens, so its
            // constructor does its work first.
            new DataTableCacheSetClass<DataTableCacheGetEvent>(this, classObj);
            base.Application.OpenView(this.modifyView);
        }

        protected override Class[] GetClasses()
        {
            return Class.GetClassesForEvent(base.DataTableCacheGet.Event);
        }
    }
}
