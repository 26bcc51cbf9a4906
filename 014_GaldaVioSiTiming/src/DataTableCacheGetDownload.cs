/*
 * Adds download access to the event cache and fulfils IDataTableCacheGetDownload through the
 * Download property; unlike most caches here, it has no deletion method.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetDownload : DataTableCacheGetEvent, IDataTableCacheGetDownload
  {
    public DataTableCacheGetDownload(View view)
      : base(view)
    {
    }

    public GaldaVio.SiTimingBase.Download Download
    {
      get { return GetDataTable<GaldaVio.SiTimingBase.Download>(); }
    }
  }
}
