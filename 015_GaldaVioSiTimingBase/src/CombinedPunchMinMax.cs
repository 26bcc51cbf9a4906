/*
 * Holds the two choices used to reduce a group of punches: earliest or latest within each
 * competitor, and earliest or latest across competitors. A control master's override sets both
 * choices to the same value. Otherwise each person's earliest punch is taken, and then the
 * earliest of those at a start or restart, or the latest elsewhere.
 */
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public class CombinedPunchMinMax
    {
        private bool minTimesWithinCompetitors;
        private bool minTimesAcrossCompetitors;

        public static CombinedPunchMinMax CreateMinMax(CourseControl courseControl)
        {
            return CreateMinMax(courseControl.ControlMaster, courseControl.IsStartOrRestart);
        }

        public static CombinedPunchMinMax CreateMinMax(ControlMaster controlMaster, bool isStartOrRestart)
        {
            if (controlMaster != null)
            {
                if (controlMaster.UseMinTimesOverride != null)
                {
                    return new CombinedPunchMinMax(controlMaster.UseMinTimesOverride.Value, controlMaster.UseMinTimesOverride.Value);
                }
            }
            // Default: within is always min, and across follows isStartOrRestart.
            return new CombinedPunchMinMax(true, isStartOrRestart);
        }

        public static CombinedPunchMinMax AbsoluteMax
        {
            get
            {
                return new CombinedPunchMinMax(false, false);
            }
        }

        public static CombinedPunchMinMax AbsoluteMin
        {
            get
            {
                return new CombinedPunchMinMax(true, true);
            }
        }

        public CombinedPunchMinMax(bool minTimesWithinCompetitors, bool minTimesAcrossCompetitors)
        {
            this.minTimesWithinCompetitors = minTimesWithinCompetitors;
            this.minTimesAcrossCompetitors = minTimesAcrossCompetitors;
        }

        public bool MinTimesWithinCompetitors
        {
            get
            {
                return minTimesWithinCompetitors;
            }
        }

        public bool MinTimesAcrossCompetitors
        {
            get
            {
                return minTimesAcrossCompetitors;
            }
        }
    }
}
