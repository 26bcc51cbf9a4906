/*
 * Extends the entry event cache with SI card non-download punch access and a deletion notice, so
 * one object also reaches the entry event, entry, event, combined event and singleton.
 */
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetSiCardNonDownloadPunch : DataTableCacheGetEntryEvent
  {
    public DataTableCacheGetSiCardNonDownloadPunch(View view)
      : base(view)
    {
    }

    public GaldaVio.SiTimingBase.SiCardNonDownloadPunch SiCardNonDownloadPunch
    {
      get { return GetDataTable<GaldaVio.SiTimingBase.SiCardNonDownloadPunch>(); }
    }

    public void SiCardNonDownloadPunchDeleted()
    {
      Deleted<GaldaVio.SiTimingBase.SiCardNonDownloadPunch>();
    }
  }
}
