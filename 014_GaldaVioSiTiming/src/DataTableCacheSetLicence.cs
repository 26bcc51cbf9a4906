/*
 * Refreshes a licence by id from the inherited Database, with no parent lookup; the result of
 * GetById is cast to DataTable before it is returned.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheSetLicence : DataTableCacheSetBaseSiTiming<DataTableCacheGetSingleton, Licence>
  {
    public DataTableCacheSetLicence(View<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton> view, Licence licence)
      : base(view, licence)
    {
    }

    protected override GaldaVio.Data.DataTable DoRefresh(System.Guid id)
    {
      return (GaldaVio.Data.DataTable)Licence.GetById(Database, id);
    }
  }
}
