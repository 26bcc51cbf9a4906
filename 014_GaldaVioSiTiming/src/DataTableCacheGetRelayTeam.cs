/*
 * Adds relay team access and a deletion notice to the event cache; DataTableCacheSetRelayTeam
 * looks relay teams up under the event returned by an event-derived cache.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetRelayTeam : DataTableCacheGetEvent
  {
    public DataTableCacheGetRelayTeam(View view)
      : base(view)
    {
    }

    public GaldaVio.SiTimingBase.RelayTeam RelayTeam
    {
      get { return GetDataTable<GaldaVio.SiTimingBase.RelayTeam>(); }
    }

    public void RelayTeamDeleted()
    {
      Deleted<GaldaVio.SiTimingBase.RelayTeam>();
    }
  }
}
