/*
 * Cache writer for a RelayTeam that needs a view whose cache reader is a DataTableCacheGetEvent. A
 * refresh takes the Event from that reader rather than from the generic cache lookup and finds the
 * team by id there.
 */
using System;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class DataTableCacheSetRelayTeam : DataTableCacheSetBaseSiTiming<RelayTeam>
    {
        DataTableCacheGetEvent dataTableCacheGet;

        public DataTableCacheSetRelayTeam(WinBase.View<SiTiming, DataTableCacheGetEvent> view, RelayTeam relayTeam)
            : base(view, relayTeam)
        {
            dataTableCacheGet = view.DataTableCacheGet;
        }

        protected override DataTable DoRefresh(Guid id)
        {
            Event eventObj = dataTableCacheGet.Event;
            if (eventObj == null)
            {
                return null;
            }

            return RelayTeam.GetById(eventObj, id);
        }
    }
}
