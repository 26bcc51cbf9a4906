/*
 * Cache writer for a Download. A refresh by id reloads it through Download.GetById on the cached
 * Event, or yields null when no Event is cached.
 */
using System;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class DataTableCacheSetDownload : DataTableCacheSetBaseSiTiming<Download>
    {
        public DataTableCacheSetDownload(WinBase.View<SiTiming> view, Download download)
            : base(view, download)
        {
        }

        protected override DataTable DoRefresh(Guid id)
        {
            Event eventObj = DataTableCacheGet<Event>();
            if (eventObj == null)
            {
                return null;
            }
            return Download.GetById(eventObj, id);
        }
    }
}
