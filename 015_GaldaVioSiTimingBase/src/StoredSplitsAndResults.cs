/*
 * Plain value records hold stored split and result data. A StoredResult3 pairs a variant name with
 * its StoredSplit array, and each split carries its own StoredTimeSource array. StoredResultAt
 * bundles one variant's totals, scores and disqualification state with its splits and with
 * optional single splits such as LastSplitCourse and NextETA. Being structs, they are copied on
 * assignment, so changing a copy leaves the array element untouched.
 */
using System;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    [Serializable]
    public struct StoredSplit
    {
        public int? CourseControlNumber;
        public string Sequence;
        public string PublishedSequence;
        public string PublishedCode;
        public string ControlNameShort;
        public string ControlNameLong;
        /// <summary>
        /// An array field in a struct starts as null, so readers must allow for no time sources.
        /// </summary>
        public StoredTimeSource[] TimeSources;
        public TimeSpan? TimeOfDay;
        public TimeSpan? Leg;
        public TimeSpan? Total;
        public TimeSpan? Elapsed;
        public TimeSpan? ExcludedTime;
        /// <summary>
        /// Unlike nullable ExcludedTime, this cannot be absent and reads as TimeSpan.Zero when
        /// never set.
        /// </summary>
        public TimeSpan ExcludedExcess;
        public TimeSpan? Penalty;
        public TimeSpan? Bonus;
        public decimal Points;
        public int? Laps;

        public string Error;

        public bool Invalid;

        public bool Disq;

        public PunchDataStatus? PunchStatus;
        public bool LiveEventUpdate;

        public bool SuppressSplit;
        public string DisqReason;
        public CourseControl.LegTimeExcluded? ExcludeFromTime;
        public decimal PenaltyPoints;

        public TimeSpan? LapTime;
        public string CompetitorRepresentation;
        public string InterimResults;
        public int RepeatCount;

        public bool RunIsNonCounter;
        public bool NotEnoughRuns;

        public TimeSpan? ETALower;
        public TimeSpan? ETAUpper;

        public bool LapCanBeFastest;
        public string LapSectionName;
        
        public bool IsTimeLimitEnd;

        public string StageName;
        public TimeSpan? StageTime;
        public TimeSpan LiaisonExcess;
        public string StageRunDisqReason;

        public string DisciplineCurrent;

        public TimeSpan? DisciplineTimeTaken;
        public decimal DisciplineTimeLimitPenalty;

        public string[] Activities;

        public decimal? LapScore;

        public TimeSpan? TotalCalculationFormat;
        public TimeSpan? TimeOfDayCalculationFormat;
        /// <summary>
        /// Null by default, like every array field here, until a list is assigned.
        /// </summary>
        public int[] CardNumbersPunched;
    }

    [Serializable]
    public struct StoredTimeSource
    {
        public TimePrecedence Source;
        /// <summary>
        /// Pairs with Found; a null Time may appear alongside either Found value.
        /// </summary>
        public TimeSpan? Time;
        public string WaveName;
        public bool Found;
    }

    [Serializable]
    public struct StoredResult3
    {
        public string VariantName;
        public bool AllForceValidResult;
        public StoredSplit[] Splits;
    }

    public struct StoredResultAt
    {
        public string VariantName;
        public bool Disq;
        public string DisqReason;
        public TimeSpan TimeToExclude;
        public TimeSpan ExcludedExcess;
        public TimeSpan LiaisonExcess;
        public TimeSpan? JourneyTime;
        public TimeSpan? ElapsedTime;
        public TimeSpan TotalTimePenalty;
        public TimeSpan TotalTimeBonus;
        public TimeSpan? TotalTime;
        public decimal Score;
        public decimal Penalty;
        public decimal FinalScore;
        public decimal LapsScore;
        /// <summary>
        /// Nullable copies of splits; HasValue is false when no such split was stored.
        /// </summary>
        public StoredSplit? LastSplitCourse;
        public StoredSplit? LastSplitInterimResults;
        public StoredSplit? LastSplitUpdate;
        public StoredSplit? LastSplitPresentAt;
        public string StartWaveName;
        public StoredSplit[] Splits;
        public StoredSplit? NextETA;
    }
}
