/*
 * Cache writer for an Entry. Unlike the event-level writers, a refresh looks the entry up within
 * the cached CombinedEvent and yields null when none is cached.
 */
using System;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class DataTableCacheSetEntry : DataTableCacheSetBaseSiTiming<Entry>
    {
        public DataTableCacheSetEntry(WinBase.View<SiTiming> view, Entry entry)
            : base(view, entry)
        {
        }

        protected override DataTable DoRefresh(Guid id)
        {
            CombinedEvent combinedEvent = DataTableCacheGet<CombinedEvent>();
            if (combinedEvent == null)
            {
                return null;
            }
            return Entry.GetById(combinedEvent, id);
        }
    }
}
