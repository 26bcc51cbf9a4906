namespace GaldaVio.SiTimingBase.ComplexScoringConfig
{
    public partial class WallResourceControl
    {
        /// <summary>
        /// A copy of this control, at the same location, that hands out no resource (what a team
        /// already carrying something picks up there).
        /// </summary>
        public WallResourceControl CreateCloneWithNoResource()
        {
            WallResourceControl clone = (WallResourceControl)this.MemberwiseClone();
            clone.Resource = null;
            return clone;
        }
    }
}
