/*
 * Cache reader for views that work on one entry. Entry comes from the view's data table cache, and
 * CombinedEvent is read through that entry, so it follows whichever Entry is cached.
 */
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class DataTableCacheGetEntry : DataTableCacheGetBaseSiTiming, IDataTableCacheGetCombinedEvent
    {
        public DataTableCacheGetEntry(WinBase.View<SiTiming> view)
            : base(view)
        {
        }

        public CombinedEvent CombinedEvent
        {
            get
            {
                return Entry.CombinedEvent;
            }
        }

        public Entry Entry
        {
            get
            {
                return GetDataTable<Entry>();
            }
        }
    }
}
