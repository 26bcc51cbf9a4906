/*
 * Adds card archive membership access on top of the card archive cache, so one object serves both
 * a membership and its owning archive; DataTableCacheSetCardArchiveMembership reads the archive
 * from it.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetCardArchiveMembership : DataTableCacheGetCardArchive
  {
    public DataTableCacheGetCardArchiveMembership(View view)
      : base(view)
    {
    }

    public GaldaVio.SiTimingBase.CardArchiveMembership CardArchiveMembership
    {
      get { return GetDataTable<GaldaVio.SiTimingBase.CardArchiveMembership>(); }
    }

    public void CardArchiveMembershipDeleted()
    {
      Deleted<GaldaVio.SiTimingBase.CardArchiveMembership>();
    }
  }
}
