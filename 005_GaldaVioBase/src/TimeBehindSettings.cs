namespace GaldaVio.Base
{
    /// <summary>
    /// How a time behind is read out. By default a result placed behind the leader on a tie-break
    /// with the same time shows one second behind (the plus-one adjustment); the exact settings
    /// leave that out. The TopN settings show a time behind only for the first N in the list.
    /// </summary>
    public class TimeBehindSettings
    {
        private TimeBehindSettings(bool applyPlusOne, int? topN)
        {
            this.ApplyPlusOne = applyPlusOne;
            this.TopN = topN;
        }

        public bool ApplyPlusOne { get; private set; }
        public int? TopN { get; private set; }

        public static readonly TimeBehindSettings Always = new TimeBehindSettings(true, null);
        public static readonly TimeBehindSettings Place = Always;
        public static readonly TimeBehindSettings ShowNumber = Always;
        public static readonly TimeBehindSettings ShowTotalTimeBehind = Always;
        public static readonly TimeBehindSettings MyResult = Always;
        public static readonly TimeBehindSettings ForResults = Always;
        public static readonly TimeBehindSettings AsTime = Always;
        public static readonly TimeBehindSettings MINS_SECS = Always;
        public static readonly TimeBehindSettings WithSecs = Always;
        public static readonly TimeBehindSettings lapPositionOnCourse = Always;
        public static readonly TimeBehindSettings CommentarySpLeg = Always;
        public static readonly TimeBehindSettings Approximate = Always;
        public static readonly TimeBehindSettings Top25 = new TimeBehindSettings(true, 25);
        public static readonly TimeBehindSettings Top50 = new TimeBehindSettings(true, 50);
        public static readonly TimeBehindSettings Exact = new TimeBehindSettings(false, null);
        public static readonly TimeBehindSettings Actual = Exact;
        public static readonly TimeBehindSettings DoNotApplyPlusOne = Exact;
        public static readonly TimeBehindSettings LegTimeBehindLeader = Exact;
    }
}
