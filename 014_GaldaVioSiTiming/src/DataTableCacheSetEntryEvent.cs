/*
 * Cache writer for an EntryEvent. A refresh by id finds it through EntryEvent.GetById on the
 * cached Event and returns null when no Event is cached.
 */
using System;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class DataTableCacheSetEntryEvent : DataTableCacheSetBaseSiTiming<EntryEvent>
    {
        public DataTableCacheSetEntryEvent(WinBase.View<SiTiming> view, EntryEvent entryEvent)
            : base(view, entryEvent)
        {
        }

        protected override DataTable DoRefresh(Guid id)
        {
            Event eventObj = DataTableCacheGet<Event>();
            if (eventObj == null)
            {
                return null;
            }
            return EntryEvent.GetById(eventObj, id);
        }
    }
}
