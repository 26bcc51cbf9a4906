using System.Collections.Generic;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public partial class ManualPunchControl
	{
		/// <summary>
		/// Saves one punch for each SI-Card of the entry found, each linked to its card, in one
		/// transaction; the saved punches go to the owner's history and the control is ready for
		/// the next bib number.
		/// </summary>
		private void SavePunch()
		{
			EntryEvent entryEvent = entryFound;
			List<SiCardNonDownloadPunch> punchesAdded = new List<SiCardNonDownloadPunch>();
			view.RunTransactionShowError( delegate( DataTransaction transaction )
			{
				punchesAdded.Clear();
				foreach( SiCard siCard in entryEvent.SiCards )
				{
					NonDownloadPunch nonDownloadPunch = createNonDownloadPunch( siCard.CardNumber );
					nonDownloadPunch.Save( transaction, false, false );
					SiCardNonDownloadPunch siCardNonDownloadPunch = new SiCardNonDownloadPunch( siCard, nonDownloadPunch );
					siCardNonDownloadPunch.Save( transaction, false, false );
					punchesAdded.Add( siCardNonDownloadPunch );
				}
			}, delegate
			{
				if( addToHistory != null )
					addToHistory( punchesAdded.ToArray() );
				Cancel();
			} );
		}
	}
}
