/*
 * Immutable bundle, set once in the constructor, of a result method with whether the lowest points
 * score wins and how points draws are settled, so the three travel together as one value.
 */
using GaldaVio.SiTimingBase.CourseConfig;

namespace GaldaVio.SiTimingBase {
    public class ResultMethodExtended {
        private ResultMethod resultMethod;
        private bool pointsLowestWins;
        private PointsDrawResolution pointsDrawResolution;

        public ResultMethodExtended(ResultMethod resultMethod, bool pointsLowestWins, PointsDrawResolution pointsDrawResolution ) {
            this.resultMethod = resultMethod;
            this.pointsLowestWins = pointsLowestWins;
            this.pointsDrawResolution = pointsDrawResolution;
        }

        public ResultMethod ResultMethod { get { return resultMethod; } }
        public bool PointsLowestWins { get { return pointsLowestWins; } }
        public PointsDrawResolution PointsDrawResolution { get { return pointsDrawResolution; } }
    
    }

}
