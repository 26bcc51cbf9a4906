/*
 * Represents one database row that links an entry to an event. It carries the column descriptors
 * and cached related objects for that row, a comparer that ranks two rows for results lists
 * through a long chain of tie-breaks, and static loaders that run SqlBuilder queries. Each loader
 * first creates a throwaway EntryEvent only to supply table and column names. It then passes
 * GetDataSet a factory delegate that creates a new instance for each row read. The join loaders
 * also pass a callback that builds a SiCard from the joined columns. Bib lookups combine these
 * loaders, and for relays they search through the teams.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Xml.Serialization;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTimingBase
{
	public partial class EntryEvent : ManualValueTable, IResultWithTimeBehind<EntryEvent.EntryEventResultsOptions>, IResultWithTopN<EntryEvent.EntryEventResultsOptions>, IGotEntry, IEntryEventForCalculatedResult
	{
		public const int SafetyCommentLength = 200;
		private const int DefaultImpossibleNotDownloadedCount = -1;

		private RetiredFields retiredFields;
		/// <summary>
		/// Column descriptors. The static query builders read eventId, entryId and entryOrder from
		/// a prototype instance to name the columns in WHERE and ORDER BY clauses.
		/// </summary>
		private DataFieldGuid eventId, entryId;
		private DataFieldGuidNullable classId, relayTeamId;
		private DataFieldIntNullable relayLegNumber;
		private DataFieldBoolean disqManual;
		private DataFieldIntNullable startTimePref;
		private DataFieldBoolean seeded;
		private DataFieldStringNullable safetyComment;
		private DataFieldIntNullable smsSentUpToControl;
		private DataFieldImageNullable resultSerialised;
		private DataFieldInt gotResult;
		private DataFieldIntNullable relayParallelNumber;
		private DataFieldGuidNullable resultId;
		private DataFieldInt competitive;
		private DataFieldBoolean allReturnedOrLostBroken;
		private DataFieldInt resultCalculationError;
		private DataFieldInt notDownloadedCount;
		private DataFieldTimeNullable allocatedStartTime;
		private DataFieldTimeNullable lastDownload;
		private DataFieldInt entryOrder;
		private DataFieldBoolean anyData;
		private DataIndex index1, index2, index3, index4;
        private Dictionary<Guid, StoredResultCacheItem> storedResultCache;
        /// <summary>
        /// Rows built by the SiCard join loaders start with an empty list here.
        /// GetAllEntriesOnEvent and GetById do not create one.
        /// </summary>
        private List<SiCard> siCards;
        /// <summary>
        /// GetForEntryMaster sets this to the caller's Entry, so the loaded rows share that object
        /// and do not need a separate lookup.
        /// </summary>
        private Entry entry;
        private Event eventObj;
        private Class classObj;
        private RelayTeam relayTeam;
        private Position position;
        private TimeBehind timeBehind;
        private Position categoryPosition;
        private Position handicapPosition;
        private Dictionary<string, ActivityTime> activityTimes;
		private StageTimes stageTimes;
        private Dictionary<int, TimeLimitStats> timeLimitStats;
        private CurrentPositionDetails currentPosition;
        private CombinedEventResult combinedEventResultClass;
        private bool resultDeserialisationError;
        private ExportColumn[] complexScoringResultExportColumns;

        /// <summary>
        /// Orders laps by lap time alone. The options and the compareForEquals flag are accepted
        /// but play no part.
        /// </summary>
        private static int CompareLaps(Lap x, Lap y, LapResultsOptions resultsOptions, bool compareForEquals)
        {
            return CommonFunctions.CompareTimes(x.LapTime, y.LapTime, false);
        }

        /// <summary>
        /// Ranks by net score, which is Score minus Penalty. The ascending order is flipped when
        /// the course is not lowest-points-wins. For example, x with 30 points and a 5 penalty nets
        /// 25 and y nets 20, so CompareTo is positive. With highest-wins the sign flips to negative
        /// and x ranks first.
        /// </summary>
        private static int CompareTimeLimitStats(TimeLimitStats x, TimeLimitStats y, TimeLimitStatsResultsOptions resultsOptions, bool compareForEquals)
        {
            int result = (x.Score - x.Penalty).CompareTo((y.Score - y.Penalty));
            if (!resultsOptions.CourseControl.CourseVariant.Course.LowestPointsWins(0))
                result = -result;
            // On equal net score, the only draw rule applied is Time, where the smaller TimeTaken
            // ranks first. With None the tie stands.
            if (result == 0)
            {
                switch (resultsOptions.CourseControl.CourseVariant.Course.PointsOptions.DrawResolution)
                {
                    case CourseConfig.PointsDrawResolution.None:
                        break;
                    case CourseConfig.PointsDrawResolution.Time:
                        result = CommonFunctions.CompareTimes(x.TimeTaken, y.TimeTaken, false);
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// None yields null, so callers get no message when there was no error. Any value not
        /// listed falls through to the general message.
        /// </summary>
        public static string ResultCalculationErrorTypeToString(ResultCalculationErrorType type)
        {
            switch (type)
            {
                case ResultCalculationErrorType.None:
                    return null;
                case ResultCalculationErrorType.ComplexScoringCoordinationRequired:
                    return "This result requires co-ordination, it may only be calculated on a whole class basis.";
                case ResultCalculationErrorType.GeneralException:
                default:
                    return "An unspecified error occurred, the result calculation was not successful.";
            }
        }

        /// <summary>
        /// Returns a negative number when x should be placed ahead of y. It applies tie-breakers in
        /// order and stops at the first nonzero result. The order is: no-result grouping, activity
        /// time, external finish positions, and then the rules of the class's result method.
        /// </summary>
        public static int CompareByPosition(EntryEvent x, EntryEvent y, EntryEventResultsOptions resultsOptions, bool compareForEquals)
        {
            int result = 0;

            // The no-result grouping is skipped during ticking commentary, so partial live results
            // are ranked by the method rules alone.
            if (resultsOptions.CommentaryTickingTime == null)
            {
                if (result == 0)
                {
                    // Rows with a result always sort above rows without one, whatever their times.
                    var yesNAX = x.NoResult(resultsOptions);
                    var yesNAY = y.NoResult(resultsOptions);
                    if (!yesNAX && !yesNAY)
                    {
                        // Fine, compare as normal.
                        result = 0;
                    }
                    else if (!yesNAX && yesNAY)
                    {
                        // x has a result, y doesn't. X is lower.
                        result = -1;
                    }
                    else if (yesNAX && !yesNAY)
                    {
                        // No x result, y has. y is lower.
                        result = 1;
                    }
                    else
                    {
                        // Both no results. Disq's go lowest.
                        if (result == 0)
                            result = (-x.AnyData.CompareTo(y.AnyData));

                        // After the AnyData step (rows with any data first, because that compare
                        // is negated), a manual disqualification sorts after a row without one,
                        // since false compares below true.
                        if (result == 0)
                            result = x.DisqManual.CompareTo(y.DisqManual);

                        // The compare is negated, so among the remaining ties, rows holding result
                        // data come before rows without.
                        if (result == 0)
                            result = -(x.GotResultData.CompareTo(y.GotResultData));
                    }
                }
            }

            if (result == 0)
            {
                // With activity options, only the activity result time is compared. The
                // method-specific rules below are not reached.
                if (resultsOptions.ActivityOptions != null)
                {
                    result = CommonFunctions.CompareTimes(x.GetResultTime(resultsOptions), y.GetResultTime(resultsOptions), false);
                }
                else
                {
                    var interimResultVisitReached = false;
                    // Non-relay events fed by external times use the stored external finish
                    // position, but only for the final result (no interim settings, or the interim
                    // visit is the finish).
                    if (x.eventObj.ExternalSourceTimes && !x.eventObj.IsRelay)
                    {
                        // We need to use external positions.
                        if (resultsOptions.InterimResultSettings == null || resultsOptions.InterimResultSettings.ControlMasterInterimResultVisit.IsFinish)
                        {
                            // Each value is null when the manual value is missing or is not an
                            // integer. A row with a position beats a row without one, and two
                            // positions compare ascending.
                            var xExternalPosition = x.GetManualValue("ExternalFinishPosition") as ManualValueInteger;
                            var yExternalPosition = y.GetManualValue("ExternalFinishPosition") as ManualValueInteger;
                            if (xExternalPosition != null || yExternalPosition != null)
                            {
                                // Once either row has an external position, this flag stops the
                                // normal comparison. An equal external position therefore stays a
                                // tie.
                                interimResultVisitReached = true;
                                if (xExternalPosition != null && yExternalPosition == null)
                                    result = -1;
                                else if (xExternalPosition == null && yExternalPosition != null)
                                    result = 1;
                                else
                                    result = xExternalPosition.Value.CompareTo(yExternalPosition.Value);
                            }
                        }
                    }

                    // The result method is taken from x's class course only, so both rows are
                    // assumed to be in the same class.
                    if (!interimResultVisitReached && result == 0)
                    {

                        // Ok must 'normal' compare.
                        switch (x.Class.Course.ResultMethod)
                        {
                            case ResultMethod.Time:
                                // Compare like this only if ok.

                                // Check intermediate control.
                                if (resultsOptions.InterimResultSettings != null && resultsOptions.CommentaryTickingTime == null)
                                {
                                    // At an interim visit, the row with the higher lap count at
                                    // its last split ranks first. This applies only when both rows
                                    // have that lap count.
                                    var xInterim = x.GetResultAt(resultsOptions.InterimResultSettings);
                                    var yInterim = y.GetResultAt(resultsOptions.InterimResultSettings);
                                    if (xInterim.LastSplitInterimResults.HasValue && yInterim.LastSplitInterimResults.HasValue)
                                    {
                                        if (xInterim.LastSplitInterimResults.Value.Laps != null && yInterim.LastSplitInterimResults.Value.Laps != null)
                                        {
                                            result = -(xInterim.LastSplitInterimResults.Value.Laps.Value.CompareTo(yInterim.LastSplitInterimResults.Value.Laps.Value));
                                        }
                                    }
                                }

                                if (result == 0)
                                {
                                    // The main ordering is by result time at the requested point,
                                    // compared through CompareTimes.
                                    result = CommonFunctions.CompareTimes(x.GetResultTime(resultsOptions), y.GetResultTime(resultsOptions), false);

                                    // Check for last split if this is null.
                                    if (result == 0 && x.GetResultTime(resultsOptions) == null && resultsOptions.InterimResultSettings != null && !resultsOptions.InterimResultSettings.ExcludeThoseNotReached)
                                    {
                                        // First find the visit we need.
                                        var visits = x.Class.Course.ControlMasterInterimResultVisits(false);
                                        // When x has no time at the requested interim visit and
                                        // rows that have not reached it are still listed, earlier
                                        // visits are searched for a tie-break. The search starts
                                        // at the visit just before the requested one. If the
                                        // requested visit is not in the list, matchedVisitItem
                                        // stays 0 and the search starts at the first visit.
                                        var matchedVisitItem = 0;
                                        for (var count = 0; count < visits.Length; count++)
                                        {
                                            if (visits[count] == resultsOptions.InterimResultSettings.ControlMasterInterimResultVisit)
                                            {
                                                // For example, with visits [A, B, C] and C requested
                                                // at index 2, the search starts at index 1 (B). If
                                                // the requested visit is first, the index becomes -1
                                                // and no search happens.
                                                matchedVisitItem = count - 1;
                                                break;
                                            }
                                        }

                                        // Comparison is taking the times we know and trying to compare it further up the comparison list based on that to see if it breaks a comparison tie.
                                        if (matchedVisitItem >= 0)
                                        {
                                            var quitComparing = false;
                                            while(!quitComparing)
                                            {
                                                // The options are copied with only the visit
                                                // swapped, so the result time can be read at the
                                                // earlier visit with everything else unchanged.
                                                var newResultsOptions = InterimResultSettings.CopyExceptInterimResultVisit(resultsOptions.InterimResultSettings, visits[matchedVisitItem]);
                                                var newResultsOptionsEE = new EntryEventResultsOptions(resultsOptions.CompetitiveFlags, resultsOptions.IsHandicap, resultsOptions.Eligibility, newResultsOptions, resultsOptions.CategoryIncluded, resultsOptions.HandicapIncluded, resultsOptions.ActivityOptions, resultsOptions.StageOptions, null, null);

                                                // The latest earlier visit that either row reached
                                                // ends the search. A row that reached it ranks ahead
                                                // of one that did not. If both reached it, their
                                                // times there decide.
                                                var xReached = x.ReachedInterim(newResultsOptions.ControlMasterInterimResultVisit);
                                                var yReached = y.ReachedInterim(newResultsOptions.ControlMasterInterimResultVisit);
                                                if (xReached || yReached)
                                                {
                                                    result = -xReached.CompareTo(yReached);
                                                    if (result == 0)
                                                        result = CommonFunctions.CompareTimes(x.GetResultTime(newResultsOptionsEE), y.GetResultTime(newResultsOptionsEE), false);
                                                    quitComparing = true;
                                                }
                                                else
                                                {
                                                    // If neither row reached this visit, the search
                                                    // steps back one more. If it runs past the first
                                                    // visit, the result stays 0.
                                                    matchedVisitItem--;
                                                    if (matchedVisitItem < 0)
                                                    {
                                                        quitComparing = true;
                                                    }

                                                }
                                            }
                                        }
                                    }
                                }

                                if (result == 0)
                                {
                                    // Still 0, what about with stages?
                                    if (x.Class.Course.UseStages)
                                    {
                                        // Stage tie-breaks apply when the course resolves draws in
                                        // reverse stage order. They are skipped when the options
                                        // point at a single non-cumulative stage key.
                                        if (x.Class.Course.StageOptions.ResolveDrawsStagesReverseOrder && !(resultsOptions.StageOptions != null && resultsOptions.StageOptions.Key.KeyType != StageTimeKeyType.Cumulative))
                                        {
                                            var stages = StageTimeKey.GetKeysSpecialResultsFormats(x.Class, resultsOptions.InterimResultSettings, false, false);
                                            // Stages are walked from last to first. At each stage,
                                            // a row not disqualified there ranks first (false
                                            // below true), and then the lower stage time wins. For
                                            // example, with stages S1, S2 and S3, if x and y are
                                            // level in S3 and x is faster in S2, the result is -1.
                                            for (var count = stages.Length - 1; count >= 0; count--)
                                            {
                                                result = x.StageTimes.Disq(stages[count]).CompareTo(y.StageTimes.Disq(stages[count]));
                                                if (result == 0)
                                                    result = CommonFunctions.CompareTimes(x.StageTimes.TimeTaken(stages[count]), y.StageTimes.TimeTaken(stages[count]), false);

                                                if (result != 0)
                                                    break;
                                            }
                                        }
                                    }
                                    else if (result == 0 && x.NoResult(resultsOptions) && y.NoResult(resultsOptions) && x.GotResultData && y.GotResultData && x.Class.Course.TimeOptions.SortDNFByControlReached)
                                    {
                                        // Also give option to sort those who DNF first by control reached.
                                        var xAt = x.GetResultAt(resultsOptions.InterimResultSettings);
                                        var yAt = y.GetResultAt(resultsOptions.InterimResultSettings);

                                        // For two rows that both have result data but no result,
                                        // and only when the course option is on, the reporting
                                        // controls are walked from last to first, so the row that
                                        // got further ranks first. At each control, a present
                                        // split beats a missing one, a valid split beats an
                                        // invalid one, a known total beats none, and then the
                                        // lower total wins.
                                        var splits = x.Class.Course.SplitsReportingCourse(resultsOptions.InterimResultSettings, false);
                                        for (var count = splits.Length - 1; count >= 0; count--)
                                        {
                                            var xSplit = StoredResultHelper.FindSplitForSplitsReportingControl(xAt, splits[count]);
                                            var ySplit = StoredResultHelper.FindSplitForSplitsReportingControl(yAt, splits[count]);
                                            if (xSplit == null && ySplit == null)
                                                result = 0;
                                            else if (xSplit != null && ySplit == null)
                                                result = -1;
                                            else if (xSplit == null && ySplit != null)
                                                result = 1;
                                            else if (xSplit.Value.Invalid && ySplit.Value.Invalid)
                                                result = 0;
                                            else if (!xSplit.Value.Invalid && ySplit.Value.Invalid)
                                                result = -1;
                                            else if (xSplit.Value.Invalid && !ySplit.Value.Invalid)
                                                result = 1;
                                            else if (xSplit.Value.Total == null && ySplit.Value.Total == null)
                                                result = 0;
                                            else if (xSplit.Value.Total != null && ySplit.Value.Total == null)
                                                result = -1;
                                            else if (xSplit.Value.Total == null && ySplit.Value.Total != null)
                                                result = 1;
                                            else
                                                result = xSplit.Value.Total.Value.CompareTo(ySplit.Value.Total.Value);

                                            // The first control that separates the two rows
                                            // decides. When both splits are missing at a control,
                                            // the loop moves to the one before it.
                                            if (result != 0)
                                                break;
                                        }
                                    }
                                }
                                break;
                            case ResultMethod.Points:
                                // Compare on points.

                                decimal? xPoints, yPoints;
                                TimeSpan? xTime, yTime;
                                // During ticking commentary, points and time come from the live
                                // ticking result. A null ticking result leaves both values null.
                                if (resultsOptions.CommentaryTickingTime != null)
                                {
                                    var dataX = CommentaryData.TickingResult(x, resultsOptions.CommentaryTickingTime, resultsOptions.InterimResultSettings, resultsOptions.IsHandicap);
                                    if (dataX != null)
                                    {
                                        xPoints = dataX.FinalScore;
                                        xTime = dataX.TotalTime;
                                    }
                                    else
                                    {
                                        xPoints = null;
                                        xTime = null;
                                    }
                                    var dataY = CommentaryData.TickingResult(y, resultsOptions.CommentaryTickingTime, resultsOptions.InterimResultSettings, resultsOptions.IsHandicap);
                                    if (dataY != null)
                                    {
                                        yPoints = dataY.FinalScore;
                                        yTime = dataY.TotalTime;
                                    }
                                    else
                                    {
                                        yPoints = null;
                                        yTime = null;
                                    }
                                }
                                else
                                {
                                    // With a discipline name, that discipline's totals are used.
                                    // Otherwise the combination result is used for the handicap
                                    // and interim settings in force.
                                    if (!string.IsNullOrEmpty(resultsOptions.DiscipineToTotal))
                                    {
                                        xPoints = x.GetDisciplineTotal(resultsOptions.DiscipineToTotal).TotalPoints;
                                        xTime = x.GetDisciplineTotal(resultsOptions.DiscipineToTotal).TotalTime;
                                        yPoints = y.GetDisciplineTotal(resultsOptions.DiscipineToTotal).TotalPoints;
                                        yTime = y.GetDisciplineTotal(resultsOptions.DiscipineToTotal).TotalTime;
                                    }
                                    else
                                    {
                                        var xResult = x.ResultForCombination(resultsOptions.IsHandicap, resultsOptions.InterimResultSettings);
                                        if (xResult != null)
                                        {
                                            xPoints = xResult.FinalScore;
                                            xTime = xResult.TotalTime;
                                        }
                                        else
                                        {
                                            xPoints = null;
                                            xTime = null;
                                        }

                                        var yResult = y.ResultForCombination(resultsOptions.IsHandicap, resultsOptions.InterimResultSettings);
                                        if (yResult != null)
                                        {
                                            yPoints = yResult.FinalScore;
                                            yTime = yResult.TotalTime;
                                        }
                                        else
                                        {
                                            yPoints = null;
                                            yTime = null;
                                        }
                                    }
                                }

                                // A row with points always ranks ahead of one without. Two rows
                                // without points tie.
                                if (xPoints == null && yPoints == null)
                                {
                                    result = 0;
                                }
                                else if (xPoints != null && yPoints == null)
                                {
                                    // Higher if x isn't null for +.
                                    result = -1;
                                }
                                else if (xPoints == null && yPoints != null)
                                {
                                    result = 1;
                                    // Lower if x is null for +
                                }
                                else
                                {
                                    // Values uneven. Use C.CompareTo.
                                    result = xPoints.Value.CompareTo(yPoints.Value);

                                    // If in reverse mode then reverse result.
                                    if (!x.Class.Course.LowestPointsWins(0))
                                        result = -result;

                                    // Equal points are only broken further when the course's draw
                                    // resolution is Time. The step compares the two total times,
                                    // and when both are present the smaller one ranks first.
                                    if (result == 0)
                                    {
                                        // No draw resolution?
                                        switch (x.Class.Course.PointsOptions.DrawResolution)
                                        {
                                            case CourseConfig.PointsDrawResolution.None:
                                                break;
                                            case CourseConfig.PointsDrawResolution.Time:
                                                if (xTime == null && yTime == null)
                                                {
                                                    result = 0;
                                                }
                                                else if (xTime != null && yTime == null)
                                                {
                                                    result = 1;
                                                }
                                                else if (xTime == null && yTime != null)
                                                {
                                                    result = -1;
                                                }
                                                else
                                                {
                                                    result = xTime.Value.CompareTo(yTime.Value);
                                                }
                                                break;
                                        }
                                    }
                                }
                                break;
                            case ResultMethod.Laps:

                                // The laps score comes from the combination result. A missing
                                // result gives a null score, which sorts after any real score.
                                decimal? xLapsPoints, yLapsPoints;
                                var resultX = x.ResultForCombination(resultsOptions.IsHandicap, resultsOptions.InterimResultSettings);
                                if (resultX != null)
                                {
                                    xLapsPoints = resultX.LapsScore;
                                }
                                else
                                {
                                    xLapsPoints = null;
                                }

                                var resultY = y.ResultForCombination(resultsOptions.IsHandicap, resultsOptions.InterimResultSettings);
                                if (resultY != null)
                                {
                                    yLapsPoints = resultY.LapsScore;
                                }
                                else
                                {
                                    yLapsPoints = null;
                                }

                                if (xLapsPoints == null && yLapsPoints == null)
                                {
                                    result = 0;
                                }
                                else if (xLapsPoints != null && yLapsPoints == null)
                                {
                                    // Higher if x isn't null for +.
                                    result = -1;
                                }
                                else if (xLapsPoints == null && yLapsPoints != null)
                                {
                                    result = 1;
                                    // Lower if x is null for +
                                }
                                else
                                {
                                    // Values uneven. Use C.CompareTo.
                                    result = -xLapsPoints.Value.CompareTo(yLapsPoints.Value);

                                    // The compare above is negated, so the higher laps score ranks
                                    // first. Equal scores are then split by each row's own Result
                                    // total time, and when both are present the smaller one ranks
                                    // first. This uses Result, not the combination result read
                                    // above.
                                    if (result == 0)
                                    {
                                        if (x.Result.TotalTime == null && y.Result.TotalTime == null)
                                        {
                                            result = 0;
                                        }
                                        else if (x.Result.TotalTime != null && y.Result.TotalTime == null)
                                        {
                                            result = 1;
                                        }
                                        else if (x.Result.TotalTime == null && y.Result.TotalTime != null)
                                        {
                                            result = -1;
                                        }
                                        else
                                        {
                                            result = x.Result.TotalTime.Value.CompareTo(y.Result.TotalTime.Value);
                                        }
                                    }

                                }
                                break;
                            case ResultMethod.LiveEventMonitor:
                                // Compare control reached by last split.

                                var xReachedSplit = x.GetResultAt(resultsOptions.InterimResultSettings).LastSplitInterimResults;
                                var yReachedSplit = y.GetResultAt(resultsOptions.InterimResultSettings).LastSplitInterimResults;

                                if (xReachedSplit == null && yReachedSplit == null)
                                    result = 0;
                                else if (xReachedSplit != null && yReachedSplit == null)
                                    result = -1;
                                else if (xReachedSplit == null && yReachedSplit != null)
                                    result = 1;
                                else
                                {
                                    // The higher course control number ranks first, because the
                                    // row got further round the course. Equal controls are then
                                    // split by the lower total time there.
                                    result = -xReachedSplit.Value.CourseControlNumber.Value.CompareTo(yReachedSplit.Value.CourseControlNumber.Value);

                                    if (result == 0)
                                    {
                                        // Next split time.
                                        if (xReachedSplit.Value.Total == null && yReachedSplit.Value.Total == null)
                                            result = 0;
                                        else if (xReachedSplit.Value.Total != null && yReachedSplit.Value.Total == null)
                                            result = -1;
                                        else if (xReachedSplit.Value.Total == null && yReachedSplit.Value.Total != null)
                                            result = 1;
                                        else
                                            result = xReachedSplit.Value.Total.Value.CompareTo(yReachedSplit.Value.Total.Value);
                                    }
                                }
                                break;
                        }
                    }
                }
            }

            return result;
        }

        public static EntryEvent GetById(Event eventObj, Guid id)
        {
            // The delegate gives GetRowById a way to build a new instance bound to this event for
            // the fetched row.
            return GetRowById(eventObj.Database, id, delegate { return new EntryEvent(eventObj); }, null);
        }

        public static EntryEvent GetForEntryMaster(Entry entryMaster, EntryEventKey entryEventKey)
        {
            // A linear search over the rows loaded for the entry and event. Returns the first row
            // whose EntryOrder matches, or null when none does.
            foreach (var itrEntryEvent in GetForEntryMaster(entryMaster, entryEventKey.Event))
                if (itrEntryEvent.EntryOrder == entryEventKey.EntryOrder)
                    return itrEntryEvent;
            return null;
        }

        public static EntryEvent[] GetForEntryMaster(Entry entryMaster, Event eventObj)
        {
            var datSQL = new SqlBuilder();
            var newEntryEvent = new EntryEvent(eventObj);
            SiCard.SiCardPrototype siCard = new SiCard.SiCardPrototype(newEntryEvent);

            // The field list covers both tables, so one query returns the entry-event columns and
            // the card columns together.
            datSQL.Append("SELECT " + SqlFieldList(new DataTable[] { newEntryEvent, siCard.Prototype }) + " FROM " + newEntryEvent.TableName);
            // A LEFT JOIN keeps rows that have no SiCard.
            datSQL.Append(" LEFT JOIN " + siCard.Prototype.TableName + " ON " + siCard.EntryEventId.SqlJoinOn);
            datSQL.Append(" WHERE ");
            datSQL.AddWhereEquals(newEntryEvent.eventId, eventObj.ID);
            datSQL.Append(" AND ");
            datSQL.AddWhereEquals(newEntryEvent.entryId, entryMaster.ID);

            // Rows come back ordered by entryOrder. The keyed lookup above and callers that index
            // by order rely on this.
            datSQL.Append(" ORDER BY " + newEntryEvent.entryOrder.SqlName);

            return GetDataSet(eventObj.Database, datSQL, delegate
            {
                // Each loaded row starts with an empty card list for CreateCollectionSiCard to add
                // to. Its entry is set to the caller's object.
                var loadedEntryEvent = CreateEntryEventForSiCardJoin(eventObj);
                loadedEntryEvent.entry = entryMaster;
                return loadedEntryEvent;
            }, CreateCollectionSiCard, null);
        }

        public static int EntryMasterCountEntryEvents(Entry entryMaster)
        {
            var datSQL = new SqlBuilder();
            // The Event is built only so the prototype can name its table. The count filters on
            // the entry alone, so it counts rows across every event of the combined event.
            var newEntryEvent = new EntryEvent(new Event(entryMaster.CombinedEvent));
            datSQL.AddCount(newEntryEvent);
            datSQL.Append(" WHERE ");
            datSQL.AddWhereEquals(newEntryEvent.entryId, entryMaster.ID);
            return CountQuery(entryMaster.Database, datSQL);
        }

        public static EntryEvent[] GetAllEntriesOnEvent(Event eventObj)
        {
            var datSQL = new SqlBuilder();
            var newEntryEvent = new EntryEvent(eventObj);

            // No card join is made here, so these instances leave siCards unset.
            datSQL.Append("SELECT " + SqlFieldList(new DataTable[] { newEntryEvent }) + " FROM " + newEntryEvent.TableName);
            datSQL.Append(" WHERE ");
            datSQL.AddWhereEquals(newEntryEvent.eventId, eventObj.ID);

            return GetDataSet(eventObj.Database, datSQL, delegate { return new EntryEvent(eventObj); }, null, null);
        }

        public static EntryEvent[] GetAllEntriesOnEventSiCardJoin(Event eventObj)
        {
            var datSQL = new SqlBuilder();
            var entryEvent = new EntryEvent(eventObj);
            SiCard.SiCardPrototype siCard = new SiCard.SiCardPrototype(entryEvent);

            datSQL.Append("SELECT " + SqlFieldList(new DataTable[] { entryEvent, siCard.Prototype }) + " FROM " + entryEvent.TableName);
            datSQL.Append(" LEFT JOIN " + siCard.Prototype.TableName + " ON " + siCard.EntryEventId.SqlJoinOn);
            datSQL.Append(" WHERE ");
            datSQL.AddWhereEquals(entryEvent.eventId, eventObj.ID);

            return GetDataSet(eventObj.Database, datSQL, delegate { return CreateEntryEventForSiCardJoin(eventObj); }, CreateCollectionSiCard, null);
        }

        private static EntryEvent CreateEntryEventForSiCardJoin(Event eventObj)
        {
            // Gives the row an empty card list before any joined card columns are processed.
            return new EntryEvent(eventObj) { siCards = new List<SiCard>() };
        }

        private static void CreateCollectionSiCard(EntryEvent entryEvent, Database.ReadData data)
        {
            // Builds a SiCard bound to this EntryEvent from the current reader row's field values.
            CreateFromFieldValues(entryEvent.Database, data, delegate { return new SiCard(entryEvent); }, null);
        }

        public static EntryEvent[] FindByBibNumber(Event eventObj, string bibNumber)
        {
            // Results from both lookups are merged without repeats using List.Contains.
            var result = new List<EntryEvent>();

            // Non-relay bibs may be stored on the entry, and also on the entry-event when the
            // event defines an entry-event bib type, so both are searched.
            if (eventObj.IsRelay == false)
            {
                // Need to search both entry and entryevent tables.

                // First entry.
                foreach (var itrEntry in Entry.FindByBibNumber(eventObj.CombinedEvent, bibNumber))
                {
                    // Every entry-event of the matching entry in this event is included, not only
                    // one by order.
                    foreach (var itrEntryEvent in GetForEntryMaster(itrEntry, eventObj))
                    {
                        if (!result.Contains(itrEntryEvent))
                            result.Add(itrEntryEvent);
                    }
                }

                // Then entryevent, if necessary.
                if (eventObj.BibNumberTypeEntryEvent != null)
                {
                    foreach (var itrEntryEvent in GetByBibNumber(eventObj, bibNumber))
                    {
                        if (!result.Contains(itrEntryEvent))
                            result.Add(itrEntryEvent);
                    }
                }
            }
            else
            {
                int teamNumber;
                int? legNumber, parallelNumber;
                // A relay bib is split into a team number plus optional leg and parallel parts. A
                // bib that cannot be parsed gives an empty array.
                if (RelayClass.ParseBibNumber(bibNumber, out teamNumber, out legNumber, out parallelNumber))
                {
                    // We need to search those with a leg and parallelism bib number component differently.
                    foreach (var itrRelayTeam in RelayTeam.GetTeamsByTeamNumber(eventObj, teamNumber))
                    {
                        foreach (var itrEntryEvent in itrRelayTeam.AllEntryEvents)
                        {
                            if (!result.Contains(itrEntryEvent))
                            {
                                // A missing leg or parallel part matches any value, so a bare team
                                // number returns every member of the team.
                                if ((legNumber == null || (legNumber != null && legNumber.Value == itrEntryEvent.RelayLegAndParallelNumber.LegNumber)) &&
                                    (parallelNumber == null || (parallelNumber != null && parallelNumber.Value == itrEntryEvent.RelayLegAndParallelNumber.ParallelNumber)))
                                {
                                    result.Add(itrEntryEvent);
                                }
                            }
                        }
                    }
                }                
            }
            return result.ToArray();
		}

        /// <summary>
        /// Returns the rows in this event whose entry-event bib equals the given text exactly. No
        /// card join is made.
        /// </summary>
        public static EntryEvent[] GetByBibNumber(Event eventObj, string bibNumber)
        {
            var datSQL = new SqlBuilder();
            var tmpEntryEvent = new EntryEvent(eventObj);

            datSQL.AddSimpleSelect(tmpEntryEvent);
            datSQL.Append(" WHERE ");
            datSQL.AddWhereEquals(tmpEntryEvent.eventId, eventObj.ID);
            datSQL.Append(" AND ");
            datSQL.AddWhereEquals(tmpEntryEvent.bibNumber, bibNumber);

            return GetDataSet(eventObj.Database, datSQL, delegate { return new EntryEvent(eventObj); }, null, null);
        }
    }
}
