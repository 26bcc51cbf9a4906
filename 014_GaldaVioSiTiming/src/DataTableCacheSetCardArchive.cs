/*
 * Refreshes a card archive by id straight from the inherited Database, with no parent table, so
 * the view only has to supply the singleton cache.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheSetCardArchive : DataTableCacheSetBaseSiTiming<DataTableCacheGetSingleton, CardArchive>
  {
    public DataTableCacheSetCardArchive(View<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton> view, CardArchive cardArchive)
      : base(view, cardArchive)
    {
    }

    protected override GaldaVio.Data.DataTable DoRefresh(System.Guid id)
    {
      return CardArchive.GetById(Database, id);
    }
  }
}
