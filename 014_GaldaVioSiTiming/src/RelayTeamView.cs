/*
 * Opens a relay team leg's entry event view from a grid row, storing the chosen entry event before
 * the view is opened.
 */
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public partial class RelayTeamView
	{
        private void DrillDown(GaldaVio.SiTimingBase.EntryEvent entryEvent)
		{
			DataTableCacheSetEntryAndEntryEvent<DataTableCacheGetRelayTeam>.SetEntryAndEntryEvent(this, entryEvent);
			Application.OpenView(this.viewEntryEventView);
		}
	}
}
