/*
 * Wraps a card download that has no entry yet in the entry-event interface used for calculated
 * results. The single punch competitor and the combined punches are fixed once in the constructor;
 * manual values and manual disqualification are never present.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTimingBase
{
  public class PendingEntryEvent : IEntryEventForCalculatedResult
  {
    private PunchCompetitor punchCompetitor;
    private PunchCombinationResult punchCombinationResult;
    private bool rdoAtStopControl;
    public PendingEntryEvent(Download download)
    {
      // With specific-competitor card allocation, the competitor is built from the combined event;
      // otherwise it is built from the downloaded card number. The combined punches are then
      // created for that competitor.
      if (download.Event.CombinedEvent.CardAllocation.SpecificCompetitor)
      {
        punchCompetitor = new PunchCompetitor(download.Event.CombinedEvent);
      }
      else
      {
        punchCompetitor = new PunchCompetitor(download.CardNumber);
      }
      punchCombinationResult = CombinedPunch.CreateForDownloadPendingEntry(download, punchCompetitor);
      rdoAtStopControl = download.AtStopControl;
    }

    public bool DisqManual
    {
      get
      {
        return false;
      }
    }
    public bool AllReturnedOrLostBroken
    {
      get
      {
        return rdoAtStopControl;
      }
    }
    public IManualValue GetManualValue(string name)
    {
      return null;
    }
    public PunchCompetitor[] PunchCompetitors
    {
      get
      {
        return new PunchCompetitor[] { punchCompetitor };
      }
    }
    public PunchCombinationResult GetCombinedPunches()
    {
      return punchCombinationResult;
    }
  }
}
