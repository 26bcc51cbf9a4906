/*
 * Extends the entry event cache with SI card download access, and also implements the download
 * interface.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetSiCardDownload : DataTableCacheGetEntryEvent, IDataTableCacheGetDownload
  {
    public DataTableCacheGetSiCardDownload(View view)
      : base(view)
    {
    }

    public GaldaVio.SiTimingBase.SiCardDownload SiCardDownload
    {
      get { return GetDataTable<SiCardDownload>(); }
    }

    /// <summary>
    /// Reads the download through the SI card download table rather than from a download table of
    /// its own; this is what fulfils IDataTableCacheGetDownload.
    /// </summary>
    public GaldaVio.SiTimingBase.Download Download
    {
      get { return SiCardDownload.Download; }
    }
  }
}
