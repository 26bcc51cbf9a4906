/*
 * Stores each punch the listener receives as a non-download punch for the current event, and links
 * it to an SI card when one can be worked out from the punch.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public class SirapListenerView : SirapListenerViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>,
		IEventInProgressView
	{
		#region Constructor

		public SirapListenerView(SiTiming application, View parentView)
			: base(application, parentView)
		{
		}

		#endregion

		#region Private methods

		protected override void SavePunch(PunchData punchData)
		{
			// put the punch into the database
			RunTransactionShowError(transaction =>
			{
				NonDownloadPunch punch = new NonDownloadPunch(DataTableCacheGet.Event, punchData);
				punch.Save(transaction);
				SiCard siCard = SiCardNonDownloadPunch.SiCardShouldBe(punch);
				// A punch with no matching card is still saved, just without a card link.
				if (siCard != null)
				{
					SiCardNonDownloadPunch siCardNonDownloadPunch = new SiCardNonDownloadPunch(siCard, punch);
					siCardNonDownloadPunch.Save(transaction);
				}
			}, null);
		}

		#endregion
	}
}
