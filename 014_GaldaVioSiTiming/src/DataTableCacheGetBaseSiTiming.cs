/*
 * Extends the view's data table cache reader with a typed Singleton property, which is looked up
 * through the base GetDataTable on each read.
 */
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class DataTableCacheGetBaseSiTiming : WinBase.View.DataTableCacheGetBase
    {
        public DataTableCacheGetBaseSiTiming(WinBase.View<SiTiming> view)
            : base(view)
        {
        }

        public Singleton Singleton
        {
            get
            {
                return GetDataTable<Singleton>();
            }
        }
    }
}
