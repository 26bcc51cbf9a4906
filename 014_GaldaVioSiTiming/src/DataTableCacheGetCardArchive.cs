/*
 * Gives access to the card archive table and reports its deletion. Both pass the type to inherited
 * generic helpers, and the class builds directly on the singleton cache rather than on the event
 * cache.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetCardArchive : DataTableCacheGetSingleton
  {
    public DataTableCacheGetCardArchive(View view)
      : base(view)
    {
    }

    public GaldaVio.SiTimingBase.CardArchive CardArchive
    {
      get { return GetDataTable<GaldaVio.SiTimingBase.CardArchive>(); }
    }

    public void CardArchiveDeleted()
    {
      Deleted<GaldaVio.SiTimingBase.CardArchive>();
    }
  }
}
