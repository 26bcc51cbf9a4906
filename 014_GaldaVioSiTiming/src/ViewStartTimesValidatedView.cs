/*
 * Shows the validated start times of a course read-only, with start time, entry and rules in three
 * separate grid columns.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public class ViewStartTimesValidatedView
		: ViewStartTimesValidatedViewBase
	{
		public ViewStartTimesValidatedView(SiTiming application, View parentView)
			: base(application, parentView) { }
		
		public override string GetName()
		{
			return "View Start Times Validated";
		}

		protected override StartTimeAllocatorHelper.Mode AllocatorMode
		{ get { return StartTimeAllocatorHelper.Mode.Validate; } }

		protected override int ColumnCount
		{ get { return 3; } }

		protected override string EntryLegend(EntryEvent entryEvent)
		{
			return entryEvent.FormatForStartMatrixFullDetailsNoPref();
		}
	}
}
