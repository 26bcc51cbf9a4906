/*
 * Groups the result-checking reports and tools under one navigation entry by creating each child
 * view with itself as parent and adding it to the navigation panel. It has no controls of its own,
 * so DelayedBuild is empty.
 */
using GaldaVio.Data;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public class ResultCheckingReportsView : View<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetSingleton>
	{		
		public ResultCheckingReportsView(SiTiming application, View parentView)
			: base(application, parentView, false)
		{
			// The children are registered in the constructor, so they appear in this order in the
			// navigation panel.
			AddToNavigationPanel(new UnclassifiedSplitsView(application,this));
			AddToNavigationPanel(new PrintUnclassifiedSplitsView(application, this));
			AddToNavigationPanel(new PrintNegativeFinalSplitView(application,this));
			AddToNavigationPanel(new PunchingStartReportView(application, this));
			AddToNavigationPanel(new ControlBeforeStartReportView(application, this));
			AddToNavigationPanel(new CheckPunchVsAllocatedReportView(application, this));
			AddToNavigationPanel(new FirstLegExportView(application, this));
			AddToNavigationPanel(new CourseVariantReportContainer.CourseVariantReportView(application, this));
			AddToNavigationPanel(new CourseVariantReportContainer.PrintCourseVariantReportView(application, this));
			AddToNavigationPanel(new ReservePunchesView(application, this));

			AddToNavigationPanel(new ComplexScoringProcessedDataView(application, this));
		}

		protected override void DelayedBuild()
		{
		}

		public override string GetName()
		{
			return "Result Checking Reports";
		}
	}
}
