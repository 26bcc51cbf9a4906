/*
 * Common base for typed cache writers. It registers the table with the base cache under its own
 * type T and keeps the view application's database for subclasses.
 */
using GaldaVio.Data;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public abstract class DataTableCacheSetBaseSiTiming<T> : WinBase.View.DataTableCacheSetBase where T : DataTable
    {
        public DataTableCacheSetBaseSiTiming(WinBase.View<SiTiming> view, T table)
            : base(view, typeof(T), table)
        {
            Database = view.Application.Database;
        }

        public SiTimingDatabase Database { get; private set; }
    }
}
