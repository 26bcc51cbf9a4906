/*
 * Adds licence access and a deletion notice directly on the singleton cache, with no event needed;
 * DataTableCacheSetLicence loads licences from the database instead.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetLicence : DataTableCacheGetSingleton
  {
    public DataTableCacheGetLicence(View view)
      : base(view)
    {
    }

    public GaldaVio.SiTimingBase.Licence Licence
    {
      get { return GetDataTable<GaldaVio.SiTimingBase.Licence>(); }
    }

    public void LicenceDeleted()
    {
      Deleted<GaldaVio.SiTimingBase.Licence>();
    }
  }
}
