/*
 * Adds relay class access and a deletion notice to the event cache; DataTableCacheSetRelayClass
 * looks relay classes up under the event returned by an event cache.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetRelayClass : DataTableCacheGetEvent
  {
    public DataTableCacheGetRelayClass(View view)
      : base(view)
    {
    }

    public GaldaVio.SiTimingBase.RelayClass RelayClass
    {
      get { return GetDataTable<GaldaVio.SiTimingBase.RelayClass>(); }
    }

    public void RelayClassDeleted()
    {
      Deleted<GaldaVio.SiTimingBase.RelayClass>();
    }
  }
}
