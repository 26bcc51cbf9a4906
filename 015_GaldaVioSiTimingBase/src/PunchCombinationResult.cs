/*
 * Immutable holder for a punch combination's outcome: the competitors, whether time order was
 * used, and the combined punches. The constructor stores the references as given, with no copy or
 * check, and the getters return them.
 */
namespace GaldaVio.SiTimingBase
{
    public class PunchCombinationResult
    {
        private PunchCompetitor[] punchCompetitors;
        private bool timeOrderUsed;
        private CombinedPunch[] punches;

        public PunchCombinationResult(PunchCompetitor[] punchCompetitors, bool timeOrderUsed, CombinedPunch[] punches)
        {
            this.punchCompetitors = punchCompetitors;
            this.timeOrderUsed = timeOrderUsed;
            this.punches = punches;
        }

        public PunchCompetitor[] PunchCompetitors { get { return punchCompetitors; } }
        public bool TimeOrderUsed { get { return timeOrderUsed; } }
        public CombinedPunch[] Punches { get { return punches; } }
    }
}
