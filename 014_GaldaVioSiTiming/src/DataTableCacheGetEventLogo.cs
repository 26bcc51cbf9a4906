/*
 * Adds event logo access and a deletion notice to the event cache; both pass the event logo type
 * to the inherited generic GetDataTable and Deleted.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetEventLogo : DataTableCacheGetEvent
  {
    public DataTableCacheGetEventLogo(View view)
      : base(view)
    {
    }

    public GaldaVio.SiTimingBase.EventLogo EventLogo
    {
      get { return GetDataTable<GaldaVio.SiTimingBase.EventLogo>(); }
    }

    public void EventLogoDeleted()
    {
      Deleted<GaldaVio.SiTimingBase.EventLogo>();
    }
  }
}
