/*
 * Extends the download cache with entry and entry event access, both read-only with no deletion
 * methods, so entries are reached through the download branch rather than the event-and-entry
 * chain.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetDownloadAndEntryEvent : DataTableCacheGetDownload
  {
    public DataTableCacheGetDownloadAndEntryEvent(View view)
      : base(view)
    {
    }

    public GaldaVio.SiTimingBase.Entry Entry
    {
      get { return GetDataTable<GaldaVio.SiTimingBase.Entry>(); }
    }

    public GaldaVio.SiTimingBase.EntryEvent EntryEvent
    {
      get { return GetDataTable<GaldaVio.SiTimingBase.EntryEvent>(); }
    }
  }
}
