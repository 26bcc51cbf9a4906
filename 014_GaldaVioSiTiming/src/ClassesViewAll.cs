/*
 * Lists every class of the event held in the view's data cache, and adds sort, CSV import and
 * export, and badge and colour override views to its navigation panel.
 */
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;

namespace GaldaVio.SiTiming
{
	public class ClassesViewAll
			: ClassesViewBase<DataTableCacheGetEvent>
	{
		public ClassesViewAll(SiTiming application, View parentView)
				: base(application, parentView)
		{
			this.AddToNavigationPanel(new ClassSortView(application, this));
			this.AddToNavigationPanel(new ImportCsvClassesView(
					application, this, true));
			this.AddToNavigationPanel(new ExportCsvClassesView(application, this));
			this.AddToNavigationPanel(new BadgeCalcOverrideView(application, this));
			this.AddToNavigationPanel(new ColourCalcOverrideViewClass(application, this));
		}

		protected override bool CanShowView()
		{
			bool isOk = base.CanShowView();

			// Even when the base check passes, the view stays hidden if Class.AreAnyTrueClasses
			// finds none in the event's class cache.
			if (!Class.AreAnyTrueClasses(DataTableCacheGet.Event.ClassCache))
			{
				isOk = false;
			}

			return isOk;
		}

		protected override Class[] GetClasses()
		{
			return Class.GetClassesForEvent(DataTableCacheGet.Event);
		}
	}
}
