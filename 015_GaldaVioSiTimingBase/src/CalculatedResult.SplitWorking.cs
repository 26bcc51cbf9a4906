/*
 * Calculates results one split at a time. SplitWorking gathers the result details, notes and
 * points-suppression flags for one control visit. It derives punch, leg, elapsed and excluded
 * times relative to the result's start time, and it adds the running excluded total and the result
 * detail carried over from earlier splits. It then turns itself into a SplitTotal for running
 * totals, a SplitPublic for display or a StoredSplit for saving, and stored times are floored to
 * the event's display time format. The static ResultWorking entry points calculate single or
 * coordinated results. Coordinated runs give every eligible entry one shared ResultCoordinator and
 * coordinate only after all workings exist.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using System.Drawing;
using System.Web;
using GaldaVio.Data;
using System.Diagnostics.CodeAnalysis;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        #region SPLIT WORKING

        // the split result calculations
        private partial class SplitWorking : IFreeOrderStageRunSplit
        {
            /// <summary>
            /// Returns true only for points set numbers previously flagged through
            /// SetPointsSuppressNote, so any set that was never flagged gives false.
            /// </summary>
            public bool GetPointsSuppressNote(int pointsSetNumber)
            {
                return pointsSetsSuppressNotes.Contains(pointsSetNumber);
            }

            public void SetPointsSuppressNote(int pointsSetNumber)
            {
                // The membership check keeps each points set number in the list at most once, so
                // flagging the same set repeatedly has no further effect.
                if (!pointsSetsSuppressNotes.Contains(pointsSetNumber))
                {
                    pointsSetsSuppressNotes.Add(pointsSetNumber);
                }
            }

            public void AddResultDetail(ResultDetail resultDetail)
            {
                // Details accumulate in call order and are included in every ResultDetail snapshot
                // built afterwards.
                resultDetails.Add(resultDetail);
            }

            public ResultDetailTotal ResultDetail
            {
                get
                {
                    // A new total is built on every read from the result and a copy of the details
                    // added so far, so a snapshot already taken does not change when later details
                    // are added; callers that need it several times keep it in a local.
                    return new ResultDetailTotal(result, resultDetails.ToArray());
                }
            }

            public ResultDetailTotal ResultDetailTotals
            {
                get
                {
                    // The first split has no earlier running total, so its own detail is the
                    // running total.
                    if (previousResultDetailTotal == null)
                    {
                        return ResultDetail;
                    }
                    // Later splits combine the carried-over total and this split's own detail as
                    // two parts under the same result, so the total grows split by split.
                    return new ResultDetailTotal(result, new ResultDetailBase[] { previousResultDetailTotal, ResultDetail });
                }
            }

            public void AddNote(string note)
            {
                // Notes are kept once per distinct text in first-added order; ToStoredSplit later
                // joins them with "; " into the stored error text.
                if (!notes.Contains(note))
                {
                    notes.Add(note);
                }
            }

            public string[] Notes
            {
                get
                {
                    return notes.ToArray();
                }
            }

            public ResultWorking Result
            {
                get
                {
                    return result;
                }
            }

            public CombinedPunch Punch
            {
                get
                {
                    return punch;
                }
            }

            public CourseControl CourseControl
            {
                get
                {
                    return courseControl;
                }
            }

            public PunchCompetitor[] PunchCompetitors
            {
                get
                {
                    if (Punch != null)
                    {
                        return Punch.PunchCompetitors;
                    }
                    // An empty array instead of null lets callers loop over competitors without a
                    // null check when this split has no punch.
                    return new PunchCompetitor[0];
                }
            }

            public bool AnyNonNullPunchTimes
            {
                get
                {
                    // Gives false when no punch is attached instead of failing on the null punch.
                    return punch != null && punch.AnyNonNullPunchTimes;
                }
            }

            /// <summary>
            /// Chooses how the combined punch is reduced to one time. An explicit min or max wins,
            /// then the course control's setting, then the control master's, then a default
            /// setting. It then takes either one competitor's punch or the combined time, and
            /// removes the total excluded time and the start time. Example: punch at 10:45:00,
            /// total excluded 0:02:00 and start 10:00:00 give 0:43:00. The result is null when
            /// there is no punch or no time.
            /// </summary>
            public TimeSpan? PunchTime(MinOrMax? minMax = null, PunchCompetitor punchCompetitor = null)
            {
                TimeSpan? time = null;
                if (punch != null)
                {
                    CombinedPunchMinMax minMaxSetting;
                    if (minMax.HasValue)
                    {
                        switch (minMax.Value)
                        {
                            case MinOrMax.Min:
                                minMaxSetting = CombinedPunchMinMax.AbsoluteMin;
                                break;
                            case MinOrMax.Max:
                                minMaxSetting = CombinedPunchMinMax.AbsoluteMax;
                                break;
                            default:
                                // Reached only for a MinOrMax value other than Min or Max.
                                throw new InvalidOperationException("Unknown min or max!");
                        }
                    }
                    else if (CourseControl != null)
                    {
                        minMaxSetting = CombinedPunchMinMax.CreateMinMax(CourseControl);
                    }
                    else if (controlMaster != null)
                    {
                        minMaxSetting = CombinedPunchMinMax.CreateMinMax(controlMaster, false);
                    }
                    else
                    {
                        minMaxSetting = new CombinedPunchMinMax(true, false);
                    }

                    if (punchCompetitor != null)
                    {
                        // For a single competitor only the MinTimesWithinCompetitors flag of the
                        // chosen setting is used, to pick among that competitor's punches.
                        PunchBase competitorPunch = punch.GetPunchForCompetitor(punchCompetitor, minMaxSetting.MinTimesWithinCompetitors);
                        if (competitorPunch != null)
                        {
                            time = competitorPunch.CalculatedTimeOfDay;
                        }
                    }
                    else
                    {
                        CombinedPunchTime combinedTime = punch.PunchTime(minMaxSetting);
                        if (combinedTime != null)
                        {
                            time = combinedTime.Time;
                        }
                    }

                    if (time.HasValue)
                    {
                        // Excluded time is always removed, so without a start time the value stays
                        // a time of day less exclusions instead of a time since the start.
                        time = time - TotalExcluded;
                        if (Result.StartTime.HasValue)
                        {
                            time = time - Result.StartTime.Value;
                        }
                    }
                }
                return time;
            }

            public bool SuppressSplit
            {
                get
                {
                    // An explicitly set value overrides all derived rules below.
                    if (suppressSplit.HasValue)
                    {
                        return suppressSplit.Value;
                    }

                    // With a control master, a split is suppressed only when the master asks for
                    // it and there is no course control or its number lies outside 0 to
                    // FinishControlNumber. Example: number -1 gives true, while a number between 0
                    // and the finish number gives false.
                    if (controlMaster != null)
                    {
                        if (!controlMaster.SuppressSplit)
                        {
                            return false;
                        }
                        if (courseControl == null)
                        {
                            return true;
                        }
                        return courseControl.Number < 0 || courseControl.Number > CourseControl.FinishControlNumber;
                    }

                    // Without a control master, a split with no punch or no station configuration
                    // is suppressed, because nothing identifies the station.
                    if (punch == null || punch.StationConfig == null)
                    {
                        return true;
                    }

                    StationMode? stationMode = punch.StationConfig.StationMode;
                    if (stationMode.HasValue)
                    {
                        // Clear, Check and SiacSpecialFunction stations are suppressed; any other
                        // mode, or no mode at all, leaves the split shown.
                        if (stationMode.Value == StationMode.Clear
                            || stationMode.Value == StationMode.Check
                            || stationMode.Value == StationMode.SiacSpecialFunction)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

            private string Sequence
            {
                get
                {
                    // "*" marks a split that is not tied to a course control, while a course
                    // control without a published number gives an empty sequence instead.
                    if (courseControl != null)
                    {
                        if (courseControl.PublishedNumber.HasValue)
                        {
                            return courseControl.PublishedNumber.Value.ToString();
                        }
                        return string.Empty;
                    }
                    return "*";
                }
            }

            private string PublishedCode
            {
                get
                {
                    // The control master's published code takes precedence; otherwise the station
                    // configuration's text is used, and an empty string is the fallback.
                    if (controlMaster != null)
                    {
                        return controlMaster.PublishedCode;
                    }
                    if (punch != null && punch.StationConfig != null)
                    {
                        return punch.StationConfig.ToString(true, true);
                    }
                    return "";
                }
            }

            private string ControlNameShort
            {
                get
                {
                    // Names come from the event's control naming model, with the course control
                    // preferred over the control master and the no-control description or empty
                    // text as the fallback.
                    if (courseControl != null)
                    {
                        return result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameShort(courseControl);
                    }
                    if (controlMaster != null)
                    {
                        return result.CourseVariant.Course.Event.ControlNamingModel.ControlMasterNameShort(controlMaster);
                    }
                    return descriptionForNoControl ?? string.Empty;
                }
            }

            public string ControlNameLong
            {
                get
                {
                    if (courseControl != null)
                    {
                        // Uses the same precedence as ControlNameShort, but asks the naming model
                        // for the long form.
                        return result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameLong(courseControl);
                    }
                    if (controlMaster != null)
                    {
                        return result.CourseVariant.Course.Event.ControlNamingModel.ControlMasterNameLong(controlMaster);
                    }
                    return descriptionForNoControl ?? string.Empty;
                }
            }

            public TimeSpan? TimeOfDay
            {
                get
                {
                    return timeOfDay;
                }
            }

            public TimeSpan? Leg
            {
                get
                {
                    // Legs exist only for course controls; splits without one, or without a time
                    // of day, return null.
                    if (courseControl == null)
                    {
                        return null;
                    }

                    TimeSpan? currentTime = TimeOfDay;
                    if (!currentTime.HasValue)
                    {
                        return null;
                    }

                    // With no previous course control, a positive control number returns this
                    // split's TimeOfDay unchanged as the leg, and number 0 or below gives zero.
                    if (!previousCourseControlNumber.HasValue)
                    {
                        if (courseControl.Number > 0)
                        {
                            return currentTime.Value;
                        }
                        return TimeSpan.Zero;
                    }

                    // A known previous control without a time makes the leg unknown. Example:
                    // previous at 10:05:30 and current at 10:08:10 give a leg of 0:02:40.
                    TimeSpan? previousTime = previousCourseControlTimeOfDay;
                    if (!previousTime.HasValue)
                    {
                        return null;
                    }
                    return currentTime.Value - previousTime.Value;
                }
            }

            private TimeSpan? Elapsed
            {
                get
                {
                    // Both a time of day and a result start time are required; either one missing
                    // gives null.
                    if (timeOfDay.HasValue && result.StartTime.HasValue)
                    {
                        return timeOfDay.Value - result.StartTime.Value;
                    }
                    return null;
                }
            }

            public TimeSpan? ElapsedAllowForExcluded
            {
                get
                {
                    TimeSpan? elapsed = Elapsed;
                    if (elapsed.HasValue)
                    {
                        // Removes the running excluded total from earlier splits plus this split.
                        // Example: elapsed 0:50:00 with 0:06:00 excluded gives 0:44:00.
                        return elapsed.Value - TotalExcluded;
                    }
                    return null;
                }
            }

            public TimeSpan? FinishTime
            {
                get
                {
                    // An adjusted finish time overrides everything else.
                    if (finishTimeAdjusted.HasValue)
                    {
                        return finishTimeAdjusted;
                    }
                    // The finish control computes its own finish time from elapsed time less
                    // exclusions.
                    if (courseControl != null && courseControl.Number == CourseControl.FinishControlNumber)
                    {
                        return ElapsedAllowForExcluded;
                    }
                    // Any other split carries the previous finish time forward, so the value
                    // passes on through the later splits.
                    return previousFinishTime;
                }
            }

            public TimeSpan? ExcludedTime
            {
                get
                {
                    // Null instead of zero means no excluded time was recorded for this split;
                    // TotalExcluded treats that the same as zero.
                    if (excludedTime.Count == 0)
                    {
                        return null;
                    }

                    TimeSpan sum = TimeSpan.Zero;
                    foreach (TimeSpan excluded in excludedTime)
                    {
                        sum += excluded;
                    }
                    return sum;
                }
            }

            private TimeSpan ExcludedExcess
            {
                get
                {
                    // Liaison-with-limit controls report their excess as LiaisonExcess instead, so
                    // ExcludedExcess is zero for them.
                    if (courseControl != null && courseControl.ExcludeFromTime == CourseControl.LegTimeExcluded.LiaisonWithLimit)
                    {
                        return TimeSpan.Zero;
                    }
                    return excludedExcess;
                }
            }

            public TimeSpan LiaisonExcess
            {
                get
                {
                    // This is the counterpart of ExcludedExcess: the same excess value goes to
                    // exactly one of the two properties, depending on the control's exclusion
                    // kind.
                    if (courseControl != null && courseControl.ExcludeFromTime == CourseControl.LegTimeExcluded.LiaisonWithLimit)
                    {
                        return excludedExcess;
                    }
                    return TimeSpan.Zero;
                }
            }

            private TimeSpan TotalExcluded
            {
                get
                {
                    // Starts from the total carried from earlier splits and adds this split's own
                    // exclusions. Example: 0:03:00 carried over plus 0:01:00 and 0:02:00 here
                    // gives 0:06:00.
                    TimeSpan totalExcluded = previousTotalExcluded;
                    if (ExcludedTime.HasValue)
                    {
                        totalExcluded += ExcludedTime.Value;
                    }
                    return totalExcluded;
                }
            }

            private decimal Points
            {
                get
                {
                    // Reads the bonus of points set 0 from a fresh detail snapshot, and a missing
                    // value counts as zero.
                    decimal? points = ResultDetail.GetPointsBonus(0);
                    if (!points.HasValue)
                    {
                        return 0m;
                    }
                    return points.Value;
                }
            }

            private decimal PenaltyPoints
            {
                get
                {
                    // Reads the penalty of points set 0 in the same way, with a missing value
                    // counting as zero.
                    decimal? penaltyPoints = ResultDetail.GetPointsPenalty(0);
                    if (!penaltyPoints.HasValue)
                    {
                        return 0m;
                    }
                    return penaltyPoints.Value;
                }
            }

            public int? Laps
            {
                get
                {
                    return laps;
                }
            }

            private string CompetitorRepresentation
            {
                get
                {
                    // Only events that allocate cards to specific competitors show who punched;
                    // otherwise, or with no punch, the text is empty.
                    if (!result.CourseVariant.Course.Event.CombinedEvent.CardAllocation.SpecificCompetitor)
                    {
                        return string.Empty;
                    }
                    if (punch == null)
                    {
                        return string.Empty;
                    }

                    List<string> representations = new List<string>();
                    // Lists only those of the entry's competitors who have at least one punch in
                    // this combined punch, joined with " & ", so the text is empty when none of
                    // them punched.
                    foreach (PunchCompetitor punchCompetitor in result.Entry.PunchCompetitors)
                    {
                        if (punch.GetPunchesForCompetitor(punchCompetitor).Length > 0)
                        {
                            representations.Add(punchCompetitor.Representation);
                        }
                    }
                    return string.Join(" & ", representations.ToArray());
                }
            }

            public bool Invalid
            {
                get
                {
                    return invalid;
                }
            }

            private Color TextColour
            {
                get
                {
                    // The status stays null when there is no punch, and the colour is derived from
                    // the invalid flag, whether any disqualify reasons exist, and that status.
                    PunchDataStatus? status = null;
                    if (punch != null)
                    {
                        status = punch.Status;
                    }
                    return StoredResultHelper.SplitTextColour(invalid, ResultDetail.DisqualifyReasons.Length > 0, status);
                }
            }

            public SplitTotal ToSplitTotal()
            {
                // Packs the finish time, the running excluded total, the total and the running
                // result detail, so the next split or the result total can carry them on.
                return new SplitTotal(FinishTime, TotalExcluded, total, ResultDetailTotals);
            }

            public SplitPublic ToSplitPublic()
            {
                ResultDetailTotal resultDetail = ResultDetail;
                Dictionary<int, decimal?> pointsTotals = new Dictionary<int, decimal?>();
                // Each points set number appearing in this split's detail gets its total, so sets
                // without a detail are absent from the dictionary rather than null.
                foreach (int pointsSetNumber in resultDetail.AllPointsSetNumbers)
                {
                    pointsTotals.Add(pointsSetNumber, resultDetail.GetPointsTotal(pointsSetNumber));
                }
                return new SplitPublic(PublishedCode, controlMaster, courseControl, ControlNameLong, Sequence, punch, precedenceDetails, timeOfDay, total, Elapsed, Leg, Points, PenaltyPoints, laps, TextColour, resultDetail.DisqualifyReasons, SuppressSplit, pointsTotals);
            }

            public StoredSplit ToStoredSplit(string disqReason)
            {
                // Copies this split's derived values into a storage record. Most time fields are
                // floored to the display format, while TimeOfDay and total are also kept unfloored
                // in their calculation-format fields.
                StoredSplit stored = new StoredSplit();
                if (CourseControl != null)
                {
                    // The control number and repeat count are stored only when the split belongs
                    // to a course control.
                    stored.CourseControlNumber = CourseControl.Number;
                    stored.RepeatCount = repeatCount;
                }
                stored.Activities = activities;
                stored.Sequence = Sequence;
                stored.PublishedSequence = publishedSequence;
                stored.PublishedCode = PublishedCode;
                stored.ControlNameShort = ControlNameShort;
                stored.ControlNameLong = ControlNameLong;
                if (precedenceDetails != null)
                {
                    List<StoredTimeSource> timeSources = new List<StoredTimeSource>();
                    foreach (PrecedenceTimeSource source in precedenceDetails.AllSources)
                    {
                        timeSources.Add(ToStoredTimeSource(result.CourseVariant.Course.Event.CombinedEvent, source));
                    }
                    stored.TimeSources = timeSources.ToArray();
                }
                stored.TimeOfDay = FloorToLevelRequiredForStoredResult(TimeOfDay);
                stored.TimeOfDayCalculationFormat = TimeOfDay;
                stored.Leg = FloorToLevelRequiredForStoredResult(Leg);
                stored.Total = FloorToLevelRequiredForStoredResult(total);
                stored.TotalCalculationFormat = total;
                stored.Elapsed = FloorToLevelRequiredForStoredResult(Elapsed);
                stored.ExcludedTime = FloorToLevelRequiredForStoredResult(ExcludedTime);
                stored.ExcludedExcess = FloorToLevelRequiredForStoredResult(ExcludedExcess);

                // Taken once, so the penalty, bonus and disqualify values all come from the same
                // snapshot.
                ResultDetailTotal resultDetail = ResultDetail;
                stored.Penalty = FloorToLevelRequiredForStoredResult(resultDetail.TimePenalty);
                stored.Bonus = FloorToLevelRequiredForStoredResult(resultDetail.TimeBonus);
                stored.Points = Points;
                stored.Laps = Laps;
                stored.LapScore = lapScore;
                stored.Error = string.Join("; ", Notes);
                stored.Invalid = Invalid;
                // The disqualified flag is set when this split's detail holds any disqualify
                // reason.
                stored.Disq = resultDetail.DisqualifyReasons.Length > 0;
                if (Punch != null)
                {
                    stored.PunchStatus = Punch.Status;
                }
                stored.LiveEventUpdate = CourseControl != null && CourseControl.LiveEventUpdate;
                stored.SuppressSplit = SuppressSplit;
                stored.DisqReason = disqReason;
                if (CourseControl != null)
                {
                    stored.ExcludeFromTime = CourseControl.ExcludeFromTime;
                }
                stored.PenaltyPoints = PenaltyPoints;
                stored.LapTime = FloorToLevelRequiredForStoredResult(lapTime);
                stored.CompetitorRepresentation = CompetitorRepresentation;
                if (CourseControl != null)
                {
                    // Interim results are stored only for course controls that have an interim
                    // result visit.
                    ControlMasterInterimResultVisit interimResultVisit = CourseControl.ControlMasterInterimResultVisit;
                    if (interimResultVisit != null)
                    {
                        stored.InterimResults = interimResultVisit.StoredResultValue;
                    }
                }
                stored.RunIsNonCounter = runIsNonCounter;
                stored.NotEnoughRuns = notEnoughRuns;
                stored.ETALower = FloorToLevelRequiredForStoredResult(etaLower);
                stored.ETAUpper = FloorToLevelRequiredForStoredResult(etaUpper);
                stored.LapCanBeFastest = lapCanBeFastest;
                stored.LapSectionName = lapSectionName;
                // Marks the split as a time limit end whenever its course control has a time limit
                // configuration.
                stored.IsTimeLimitEnd = CourseControl != null && CourseControl.TimeLimitConfig != null;
                if (CourseControl != null)
                {
                    stored.StageName = CourseControl.StageName;
                }
                stored.StageTime = FloorToLevelRequiredForStoredResult(stageTime);
                stored.LiaisonExcess = FloorToLevelRequiredForStoredResult(LiaisonExcess);
                stored.StageRunDisqReason = stageRunDisqReason;
                stored.DisciplineCurrent = disciplineCurrent;
                stored.DisciplineTimeTaken = FloorToLevelRequiredForStoredResult(disciplineTimeTaken);
                stored.DisciplineTimeLimitPenalty = disciplineTimeLimitPenalty;

                // Collects each card number once, in the order first seen among the combined
                // punch's punches, and gives an empty array when there is no punch.
                List<int> cardNumbers = new List<int>();
                if (punch != null)
                {
                    foreach (PunchBase punchBase in punch.Punches)
                    {
                        if (!cardNumbers.Contains(punchBase.CardNumber))
                        {
                            cardNumbers.Add(punchBase.CardNumber);
                        }
                    }
                }
                stored.CardNumbersPunched = cardNumbers.ToArray();
                return stored;
            }

            private TimeSpan? FloorToLevelRequiredForStoredResult(TimeSpan? input)
            {
                // Null passes through unchanged, so missing times stay missing in storage.
                if (!input.HasValue)
                {
                    return null;
                }
                return FloorToLevelRequiredForStoredResult(input.Value);
            }

            private TimeSpan FloorToLevelRequiredForStoredResult(TimeSpan input)
            {
                // Floors to the level set by the combined event's display time format.
                return TimeFunctions.FloorToLevelRequired(input, result.CourseVariant.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.Display));
            }

            public partial class ResultWorking
            {
                private IEntryEventForCalculatedResult entry;
                private bool timeOrderUsed;
                private CourseVariant courseVariant;
                private PunchCompetitor[] punchCompetitors;
                private ResultCoordinator coordinator;
                private Dictionary<RevisitDecisionPoint, bool> revisitDecisionsToTake;
                private int freeOrderSequence;

                /// <summary>
                /// All workings are calculated together before anything is saved, because
                /// coordination needs the full set. An exception during calculation goes to
                /// failDelegate and nothing is saved. Each non-null working is then saved in its
                /// own transaction with the same failure delegate.
                /// </summary>
                public static void CalculateCoordinatedResults(SiTimingDatabase database, EntryEvent[] entriesSorted, Database.TransactionFailDelegate failDelegate)
                {
                    // create all result workings first to we have the club championship source list built
                    Dictionary<EntryEvent, ResultWorking> workings = null;
                    try
                    {
                        workings = CalculateCoordinatedResultsInternal(entriesSorted);
                    }
                    catch (Exception x)
                    {
                        failDelegate(x);
                    }

                    if (workings != null)
                    {
                        // save results
                        foreach (var entry in workings.Keys)
                        {
                            Database.TransactionDataChangesDelegate updateDelegate = null;
                            ResultWorking working = workings[entry];
                            // working may be null if entry is null trial or has no dbid
                            if (working != null)
                            {
                                // The lambda is both assigned to updateDelegate and passed as the
                                // transaction's data-change delegate.
                                database.RunTransaction(
                                    updateDelegate = transaction =>
                                    {
                                        entry.SaveCoordinatedResult(transaction, working.ToStoredResult());
                                    },
                                        null,
                                        failDelegate);
                            }
                        }
                    }
                }

                // called for the `temp coordinator` when calculating results
                public static ResultPublic CalculateResult(IEntryEventForCalculatedResult entry, Course course, CourseVariant forceVariant)
                {
                    // Passes a null coordinator, so this single result is not coordinated with
                    // other entries; forceVariant, when given, fixes the course variant.
                    ResultWorking working = CalculateResultInternal(entry, course, null, forceVariant);
                    // load up splits
                    List<SplitPublic> splits = new List<SplitPublic>();
                    foreach (var split in working.splits)
                    {
                        splits.Add(split.ToSplitPublic());
                    }
                    return new ResultPublic(working.ToStoredResult(), working.Coordinator.HasItems, working.timeOrderUsed, working.StartTime, working.MatchPercent, splits.ToArray());
                }

                public static void PrintTeamResultSheet(Application application, PrintJobParameters printJobParameters, EntryEvent entry)
                {
                    // Calculates on the entry's class course without coordination or a forced
                    // variant, and then collects footer lines from every processor against the
                    // split total.
                    ResultWorking working = CalculateResultInternal(entry, entry.Class.Course, null, null);

                    SplitTotal totalSplit = working.GetSplitTotal();
                    List<FooterLine> footerLines = new List<FooterLine>();
                    foreach (var processor in working.processors)
                    {
                        footerLines.AddRange(processor.PrintFooter(totalSplit));
                    }
                    new TeamResultSheet(application, printJobParameters, entry, working.PunchCompetitors, working.CourseVariant, working.splits.ToArray(), footerLines.ToArray()).Print();
                }

                /// <summary>
                /// Builds export columns class by class, so coordination happens within a class,
                /// and stores them on each entry. It then flags column indexes where no row has a
                /// positive time total. Finally it marks indexes whose display value is empty in
                /// every row.
                /// </summary>
                public static void GetExportColumns(EntryEvent[] entries)
                {
                    // this is required as we need to know if all entries have an empty column that is populated for some entries
                    // split the entries into classes

                    Dictionary<Class, List<EntryEvent>> classList = new Dictionary<Class, List<EntryEvent>>();
                    foreach (EntryEvent entry in entries)
                    {
                        if (!classList.ContainsKey(entry.Class))
                        {
                            classList.Add(entry.Class, new List<EntryEvent>());
                        }
                        classList[entry.Class].Add(entry);
                    }

                    // key true if no entry in that column has a positive time total
                    Dictionary<int, bool> negativeTimeTotalAll = new Dictionary<int, bool>();

                    // assemble the data
                    List<ExportColumn[]> exportColumnsAll = new List<ExportColumn[]>();
                    foreach (Class classObj in classList.Keys)
                    {
                        Dictionary<EntryEvent, ResultWorking> workings = CalculateCoordinatedResultsInternal(classList[classObj].ToArray());
                        foreach (EntryEvent entry in workings.Keys)
                        {
                            ExportColumn[] exportColumns = null;
                            // Entries without a working get null columns, and they take no part in
                            // the flags below.
                            if (workings[entry] != null)
                            {
                                exportColumns = workings[entry].ExportColumns(entry);
                                exportColumnsAll.Add(exportColumns);

                                for (int loop = 0; loop < exportColumns.Length; loop++)
                                {
                                    ExportColumnResultDetail column = exportColumns[loop] as ExportColumnResultDetail;
                                    if (column != null)
                                    {
                                        if (column.TimeTotal != null)
                                        {
                                            // An index becomes true the first time a row has a
                                            // time total there, and any later positive total flips
                                            // it to false. Example: totals of -0:05 and 0:00 keep
                                            // it true, while adding 0:03 makes it false.
                                            if (!negativeTimeTotalAll.ContainsKey(loop))
                                            {
                                                negativeTimeTotalAll.Add(loop, true);
                                            }

                                            if (column.TimeTotal.Value > TimeSpan.Zero)
                                            {
                                                negativeTimeTotalAll[loop] = false;
                                            }
                                        }
                                    }
                                }
                            }

                            entry.SetComplexScoringResultExportColumns(exportColumns);
                        }
                    }

                    // set the flags
                    foreach (int key in negativeTimeTotalAll.Keys)
                    {
                        foreach (ExportColumn[] columns in exportColumnsAll)
                        {
                            // Where the column at that index is not a result-detail column, the
                            // cast gives null and the row is skipped.
                            ExportColumnResultDetail column = columns[key] as ExportColumnResultDetail;
                            if (column != null)
                            {
                                column.NegativeTimeTotalAll = negativeTimeTotalAll[key];
                            }
                        }
                    }

                    // scan and set non-populated columns 
                    List<int> indexesWithAtLeastOnePopulatedColumn = new List<int>();
                    foreach (ExportColumn[] exportColumns in exportColumnsAll)
                    {
                        for (int loop = 0; loop < exportColumns.Length; loop++)
                        {
                            // A column counts as populated when its display-format value without
                            // the extra option is non-empty.
                            if (!string.IsNullOrEmpty(exportColumns[loop].Value(TimeFormatType.Display, false)))
                            {
                                if (!indexesWithAtLeastOnePopulatedColumn.Contains(loop))
                                {
                                    indexesWithAtLeastOnePopulatedColumn.Add(loop);
                                }
                            }
                        }
                    }
                    foreach (ExportColumn[] exportColumns in exportColumnsAll)
                    {
                        for (int loop = 0; loop < exportColumns.Length; loop++)
                        {
                            // Every row's column at an index gets the same flag, which is true
                            // only when no row populated that index.
                            exportColumns[loop].AreAllBlank = !indexesWithAtLeastOnePopulatedColumn.Contains(loop);
                        }
                    }
                }

                public static int ComplexScoringProcessedData(Class classObj, string folder)
                {
                    // find all data sets
                    List<ComplexScoringProcessedDataFile> files = new List<ComplexScoringProcessedDataFile>();
                    Dictionary<EntryEvent, ResultWorking> workings;
                    // Coordinates all entries of the class, including those without a working,
                    // which are skipped below.
                    workings = workings = CalculateCoordinatedResultsInternal(EntryEvent.GetEntriesByClass(classObj, null));
                    foreach (EntryEvent entry in workings.Keys)
                    {
                        if (workings[entry] != null)
                        {
                            foreach (ResultProcessorBase processor in workings[entry].processors)
                            {
                                foreach (ComplexScoringProcessedDataFile file in processor.GetProcessedData())
                                {
                                    // Files are deduplicated with Contains, so a file returned by
                                    // several processors or entries is saved only once.
                                    if (!files.Contains(file))
                                    {
                                        files.Add(file);
                                    }
                                }
                            }
                        }
                    }

                    foreach (var file in files)
                    {
                        file.Save(folder);
                    }

                    // The count is of distinct files saved, and it is zero when no processor gives
                    // data.
                    return files.Count;
                }

                public static Course MatchCourse(Course[] courses, IEntryEventForCalculatedResult entry)
                {
                    // find results for all entries
                    List<ResultWorking> workings = new List<ResultWorking>();
                    foreach (Course course in courses)
                    {
                        // Each course is tried without coordination; a course stays a candidate if
                        // the identifier control was punched or the match percent is at least 85.
                        ResultWorking working = CalculateResultInternal(entry, course, null, null);
                        if (working.GotPunchAtIdentifierControl || working.MatchPercent >= 85)
                        {
                            workings.Add(working);
                        }
                    }

                    if (workings.Count == 0)
                    {
                        // no course contains the punched controls
                        return null;
                    }

                    // choose best match
                    if (workings.Count == 1)
                    {
                        return workings[0].CourseVariant.Course;
                    }
                    else
                    {
                        ResultWorking[] workingsArray = workings.ToArray();
                        // Sorts the candidates with CompareByBestMatch and returns null when the
                        // top two compare equal. Example: two courses that match in the same way
                        // leave the choice ambiguous.
                        Array.Sort(workingsArray, CompareByBestMatch);
                        if (CompareByBestMatch(workingsArray[0], workingsArray[1]) == 0)
                        {
                            // the best course is ambiguous
                            return null;
                        }

                        return workingsArray[0].CourseVariant.Course;
                    }
                }

                private static Dictionary<EntryEvent, ResultWorking> CalculateCoordinatedResultsInternal(EntryEvent[] entriesSorted)
                {
                    // One coordinator is shared by all entries so that coordination, such as club
                    // championship or time limit adjustments, can see every entry.
                    ResultCoordinator coordinator = new ResultCoordinator();
                    Dictionary<EntryEvent, ResultWorking> workings = new Dictionary<EntryEvent, ResultWorking>();
                    List<ResultWorking> resultsList = new List<ResultWorking>();
                    foreach (EntryEvent entry in entriesSorted)
                    {
                        // Entries that fail CanCalcResult(true) map to null so callers still see
                        // every entry key; an entry listed twice makes Dictionary.Add throw.
                        if (!entry.CanCalcResult(true))
                        {
                            // trial does not have a dbid yet - only when saving an updated entry test result reloads all entries into the result list and fails
                            workings.Add(entry, null);
                        }
                        else
                        {
                            ResultWorking working = CalculateResultInternal(entry, entry.Class.Course, coordinator, null);
                            workings.Add(entry, working);
                            resultsList.Add(working);
                        }
                    }

                    // handle club champ and time limit adjustments
                    // only if any coordinator sources added
                    if (coordinator.HasItems)
                    {
                        // Coordination runs only after every working exists, because adjustments
                        // compare across the whole list, and it is skipped when no sources were
                        // registered.
                        coordinator.Coordinate(CreateSplitForAdjustment, resultsList.ToArray());
                    }

                    return workings;
                }
            }
        }
        #endregion
    }
}
