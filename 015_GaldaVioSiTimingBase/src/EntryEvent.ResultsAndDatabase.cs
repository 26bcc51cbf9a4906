/*
 * Computes, displays and stores an entry event's result, and keeps its per-record statistics,
 * validation and database schema patches. During a save, RecalculateFields rebuilds the stored
 * fields from the SI cards: last download, returned or lost state, any data and the not-downloaded
 * count. It then decides through CanCalcResult whether a result can be produced and stores the
 * serialised result with a gotResult level. ResultTime, ResultForCombination,
 * ShouldAppearInResults and the lazily built caches read these stored values, so they reflect the
 * most recent recalculation. SaveCoordinatedResult injects an externally computed result into that
 * same save path, SaveValidate rejects records that conflict with related records, and
 * ActionRecalculations re-saves the next relay leg's entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.GPS.GPX;
using GaldaVio.SiTimingBase.BibNumberTypeConfig;
using GaldaVio.SiTimingBase.SocialMedia;

namespace GaldaVio.SiTimingBase
{
    public partial class EntryEvent : ManualValueTable, IResultWithTimeBehind<EntryEvent.EntryEventResultsOptions>, IResultWithTopN<EntryEvent.EntryEventResultsOptions>, IGotEntry, IEntryEventForCalculatedResult
    {
        #region IResult

        /// <summary>
        /// A disqualification returns at once, so no time is looked up. When the interim settings
        /// ask for the last location under the Time method, the time is the total at the last
        /// split's interim result, and it stays null when no split has been reached. Otherwise the
        /// stored total time is used.
        /// </summary>
        public ResultTime ResultTime(InterimResultSettings irs, StoredResultAt resultAt)
        {
            if (resultAt.Disq)
            {
                // The disqualification reason is passed on only when ShouldShowDisqReason is set;
                // otherwise an empty string goes in its place.
                return GaldaVio.SiTimingBase.ResultTime.GetDisq(Event, ShouldShowDisqReason ? resultAt.DisqReason : String.Empty);
            }

            TimeSpan? time = null;
            if (InterimResultSettings.ShowLastLocation(irs, ResultMethod.Time))
            {
                if (resultAt.LastSplitInterimResults != null)
                {
                    time = resultAt.LastSplitInterimResults.Value.Total;
                }
            }
            else
            {
                time = resultAt.TotalTime;
            }

            return GaldaVio.SiTimingBase.ResultTime.GetResult(Event, time);
        }

        /// <summary>
        /// Gives an empty string both when there is no result data and when the course's result
        /// method is not one that ResultForCombination handles.
        /// </summary>
        public string ResultForDisplay(bool handicap, InterimResultSettings interimResultSettings = null)
        {
            var ret = ResultForCombination(handicap, interimResultSettings);
            if (ret == null)
            {
                return String.Empty;
            }

            return ret.Representation(false);
        }

        /// <summary>
        /// Reads the stored result at the given interim settings and packs the values the course's
        /// result method needs into a ResultForCombination. Disqualified results skip the method
        /// switch but still go through the handicap step.
        /// </summary>
        internal ResultForCombination ResultForCombination(bool handicap, InterimResultSettings interimResultSettings = null)
        {
            if (!GotResultData)
            {
                return null;
            }

            var resultAt = this.GetResultAt(interimResultSettings);
            ResultForCombination result;

            if (resultAt.Disq)
            {
                result = new ResultForCombination(ShouldShowDisqReason ? resultAt.DisqReason : String.Empty);
            }
            else
            {
                TimeSpan? tSpan = null;
                decimal? decScore = null;
                decimal? decLaps = null;
                int? lastCodeForMLEvent = null;

                // Time uses only the total time. Points adds FinalScore and Laps adds LapsScore.
                // LiveEventMonitor fills the time and the last control number only when a last
                // split exists; otherwise both are left null.
                switch (this.Class.Course.ResultMethod)
                {
                    case ResultMethod.Time:
                        tSpan = resultAt.TotalTime;
                        break;
                    case ResultMethod.Points:
                        tSpan = resultAt.TotalTime;
                        decScore = resultAt.FinalScore;
                        break;
                    case ResultMethod.Laps:
                        tSpan = resultAt.TotalTime;
                        decLaps = resultAt.LapsScore;
                        break;
                    case ResultMethod.LiveEventMonitor:
                        if (resultAt.LastSplitInterimResults != null)
                        {
                            tSpan = resultAt.TotalTime;
                            lastCodeForMLEvent = resultAt.LastSplitInterimResults.Value.CourseControlNumber;
                        }
                        break;
                    default:
                        // An unhandled result method returns null before the handicap step, and
                        // ResultForDisplay turns that null into an empty string.
                        return null;
                }

                result = new ResultForCombination(this.Class.Course, tSpan, decScore, decLaps, lastCodeForMLEvent);
            }

            if (handicap)
            {
                result = HandicapTypeHelper.CalculateHandicapResult(this, result);
            }

            return result;
        }

        #endregion
        #region Normal Methods and Properties

        /// <summary>
        /// This is true if the competitor has a punch at any course control. For a manual event this is true if there are values entered.
        /// </summary>
        public bool PresentAtAnyCourseControl
        {
            // A manual event counts as present once any manual value exists. Other events need
            // result data; a result whose AllForceValidResult flag is set counts as present
            // without any punches. Otherwise the property scans only the splits that have a course
            // control number, looking for a found time source whose source type requires a punch.
            // The loop does not stop at the first match, but the outcome is the same.
            get
            {
                bool ret = false;
                if (Event.ManualEvent)
                {
                    if (this.ManualValues.Length > 0)
                    {
                        ret = true;
                    }
                }
                else if (GotResultData)
                {
                    if (result.Value.AllForceValidResult)
                    {
                        ret = true;
                    }
                    else
                    {
                        foreach (var split in this.Result.Splits)
                        {
                            if (split.CourseControlNumber != null)
                            {
                                foreach (var timeSource in split.TimeSources)
                                {
                                    if (timeSource.Found && TimePrecedenceHelper.SourceRequiringPunch(timeSource.Source))
                                    {
                                        ret = true;
                                    }
                                }
                            }
                        }
                    }
                }
                return ret;
            }
        }

        public bool SiCardsShouldBeProtected
        {
            get
            {
                // Card protection follows course-control presence exactly: an entry with any such
                // punch has its cards protected.
                return PresentAtAnyCourseControl;
            }
        }

        /// <summary>
        /// Works in two stages. First, eligibility: result data plus presence at a course control,
        /// or, once the event is final or every card is returned or lost, a manual disqualification
        /// or the event's ResultsInclude rule. A ResultsInclude value other than the two handled
        /// leaves the entry out. Second, for final lists under the UntilDownload setting, every
        /// card must be downloaded. For example, two cards with only one downloaded and the other
        /// not lost give NotDownloadedCount 1, so the entry is left out of final results but kept
        /// in interim ones.
        /// </summary>
        public bool ShouldAppearInResults(bool isInterim)
        {
            bool ret = false;

            if (GotResultData && PresentAtAnyCourseControl)
            {
                ret = true;
            }
            else if (Event.FinalForResults || AllReturnedOrLostBroken)
            {
                if (DisqManual)
                {
                    ret = true;
                }
                else
                {
                    switch (Event.ResultsInclude)
                    {
                        case GaldaVio.SiTimingBase.ResultsInclude.ThoseWithAnyData:
                            if (this.AnyData)
                            {
                                ret = true;
                            }
                            break;
                        case GaldaVio.SiTimingBase.ResultsInclude.AllEntries:
                            ret = true;
                            break;
                    }
                }
            }
            if (!ret)
            {
                return false;
            }

            if (isInterim)
            {
                return true;
            }
            else
            {
                if (this.Event.UseNonDownloadData != GaldaVio.SiTimingBase.UseNonDownloadData.UntilDownload)
                {
                    return true;
                }
                else
                {
                    return NotDownloadedCount == 0;
                }
            }
        }

        /// <summary>
        /// Builds the activity cache once per instance, keyed by the activity names from the course
        /// details. Dictionary.Add throws if the same activity name comes back twice.
        /// </summary>
        private void LazyLoadActivityTimes()
        {
            if (activityTimes == null)
            {
                activityTimes = new Dictionary<string, ActivityTime>();
                foreach (var activity in this.Class.CourseDetails.Activities(null))
                {
                    activityTimes.Add(activity, new ActivityTime(this, activity));
                }
            }
        }

        public ActivityTime GetActivityTime(string activity)
        {
            // Makes sure the cache exists before lookup. An unknown activity raises
            // ApplicationException instead of returning null.
            LazyLoadActivityTimes();
            if (activityTimes.ContainsKey(activity))
            {
                return activityTimes[activity];
            }
            else
            {
                throw new ApplicationException("Cannot find activity time for: " + activity);
            }
        }

        public StageTimes StageTimes
        {
            get
            {
                // Created on first access and then reused by later calls on this instance.
                if (stageTimes == null)
                {
                    stageTimes = new StageTimes(this);
                }
                return stageTimes;
            }
        }

        /// <summary>
        /// On the first call this builds stats for every time-limit end split at once; later calls
        /// only look up the cache. Each entry holds the time since the previous time-limit end and
        /// the points gathered since then. Example: A (10 points), B (5 points, time-limit end at
        /// 30 min), C (8 points, time-limit end at 50 min) give B as 30 min and 15 points, and C as
        /// 20 min and 8 points. A control number without a time-limit end makes the dictionary
        /// indexer throw KeyNotFoundException.
        /// </summary>
        public TimeLimitStats GetTimeLimitStats(int controlNumber)
        {
            if (timeLimitStats == null)
            {
                timeLimitStats = new Dictionary<int, TimeLimitStats>();

                TimeSpan? lastTimeLimitTotalTime = TimeSpan.Zero;
                decimal lastTimeLimitPoints = 0;

                foreach (var split in this.Result.Splits)
                {
                    // Splits without a course control number are skipped, so their points are not
                    // counted toward any time-limit segment.
                    if (split.CourseControlNumber != null)
                    {
                        lastTimeLimitPoints += split.Points;
                        if (split.IsTimeLimitEnd)
                        {
                            var total = split.Total;
                            // If an earlier time-limit end had no total, lastTimeLimitTotalTime is
                            // null and later totals are stored without subtraction.
                            if (total != null && lastTimeLimitTotalTime != null)
                            {
                                total -= lastTimeLimitTotalTime;
                            }
                            timeLimitStats.Add(split.CourseControlNumber.Value, new TimeLimitStats(this, split.CourseControlNumber.Value, total, lastTimeLimitPoints, split.PenaltyPoints));
                            lastTimeLimitPoints = 0;
                            lastTimeLimitTotalTime = split.Total;
                        }
                    }
                }
            }

            return timeLimitStats[controlNumber];
        }

        /// <summary>
        /// Creates each discipline's total on first request and returns the cached object after
        /// that.
        /// </summary>
        public DisciplineTotal GetDisciplineTotal(string discipline)
        {
            if (!disciplineTotals.ContainsKey(discipline))
            {
                disciplineTotals.Add(discipline, new DisciplineTotal(this, discipline));
            }

            return disciplineTotals[discipline];
        }

        /// <summary>
        /// Course distance divided by total time in hours, in whatever unit Course.Distance uses.
        /// Example: distance 10 and 1 h 30 min give 10 / 1.5 ≈ 6.67. The result is null without
        /// result data, time or distance. A zero time gives positive infinity under double
        /// division, or NaN when the distance is also zero.
        /// </summary>
        public double? AverageSpeed
        {
            get
            {
                double? retVal = null;

                if (GotResultData)
                {
                    TimeSpan? time = this.Result.TotalTime;
                    if (time != null && this.Class.Course.Distance != null)
                    {
                        var distance = (double)this.Class.Course.Distance.Value;
                        retVal = distance / Result.TotalTime.Value.TotalHours;
                    }
                }

                return retVal;
            }
        }

        /// <summary>
        /// Joins the result punches of every card in SiCards order and merges them through
        /// CombinedPunch.Combine.
        /// </summary>
        public PunchCombinationResult GetCombinedPunches()
        {
            List<PunchBaseToSiCard> combinedResults = new List<PunchBaseToSiCard>();

            foreach (var siCard in this.SiCards)
            {
                combinedResults.AddRange(siCard.PunchesResult);
            }

            return CombinedPunch.Combine(eventObj, combinedResults.ToArray(), false);
        }

        /// <summary>
        /// Wraps each card's non-download punches together with that card, merges them, and returns
        /// the first merged punch whose station configuration matches the control. It returns null
        /// when none match.
        /// </summary>
        public CombinedPunch GetCombinedNonDownloadPunchAt(ControlMaster controlMaster)
        {
            List<PunchBaseToSiCard> combinedResults = new List<PunchBaseToSiCard>();

            foreach (var card in this.SiCards)
            {
                foreach (var punch in card.PunchesNonDownload(false))
                {
                    combinedResults.Add(new PunchBaseToSiCard(punch.NonDownloadPunch, card));
                }
            }

            foreach (var punch in CombinedPunch.Combine(this.Event, combinedResults.ToArray(), false).Punches)
            {
                if (controlMaster.ContainsStationCourseMatch(punch.StationConfig))
                {
                    return punch;
                }
            }

            return null;
        }

        /// <summary>
        /// This property and the three that follow read fields written by RecalculateFields, not
        /// the cards themselves, so they are only as fresh as the last save.
        /// </summary>
        public TimeSpan? LastDownload
        {
            get { return this.lastDownload.Value; }
        }

        public bool AllReturnedOrLostBroken
        {
            get
            {
                return this.allReturnedOrLostBroken.Value;
            }
        }

        public int NotDownloadedCount  
        {
            get
            {
                return this.notDownloadedCount.Value;
            }
        }

        public bool AnyData
        {
            get
            {
                return this.anyData.Value;
            }
        }

        /// <summary>
        /// Counts the cards with no download that are not lost or broken. When cards are not
        /// allocated per entry, it also counts competitors who lack a card. Example: 3 competitors
        /// and 2 cards, allocated neither per entry nor to specific competitors, with one card
        /// downloaded: 1 + (3 − 2) = 2. If no card is downloaded or forced valid, it returns the
        /// card count instead, ignoring lost cards and competitors without a card. With no cards at
        /// all, it returns 0.
        /// </summary>
        private int NotDownloadedCountInternal
        {
            get
            {
                int ret = 0;

                bool anyDownloads = false;
                bool forceValidResult = false;

                // A new list, so removing matched competitors below only changes this local copy
                // and not Entry.Competitors.
                List<Competitor> competitors = new List<Competitor>(this.Entry.Competitors);
                foreach (var siCard in this.SiCards)
                {
                    int num = siCard.NumberDownloads;
                    if (num > 0)
                    {
                        anyDownloads = true;
                    }
                    if (num == 0 && !siCard.CardLostBroken)
                    {
                        ret += 1;
                    }
                    if (siCard.ForceValidResult)
                    {
                        forceValidResult = true;
                    }

                    // List.Remove takes out one occurrence, so a competitor holding two cards is
                    // removed once and the second Contains check fails.
                    if (this.Event.CombinedEvent.CardAllocation.SpecificCompetitor && competitors.Contains(siCard.Competitor))
                    {
                        competitors.Remove(siCard.Competitor);
                    }
                }

                if (!this.Event.CombinedEvent.CardAllocation.PerEntry)
                {
                    if (this.Event.CombinedEvent.CardAllocation.SpecificCompetitor)
                    {
                        ret += competitors.Count;
                    }
                    else
                    {
                        // This difference is negative when there are more cards than competitors,
                        // which lowers the count.
                        ret += this.Entry.Competitors.Length - this.SiCards.Length;
                    }
                }

                if (!anyDownloads && !forceValidResult)
                {
                    return this.SiCards.Length;
                }

                return ret;
            }
        }

        /// <summary>
        /// Returns true if we have enough data for a result.
        /// </summary>
        public bool CanCalcResult(bool checkClass)
        {
            bool ret = false;

            if (!checkClass || this.Class != null)
            {
                if (this.Event.ManualEvent)
                {
                    ret = this.ManualValues.Length > 0;
                }
                else
                {
                    bool sicardsExist = false;
                    bool sicardsExistWithDownload = false;
                    bool sicardsExistWithNonDownload = false;
                    bool forceValidResult = false;

                    foreach (var sICard in this.SiCards)
                    {
                        sicardsExist = true;
                        if (sICard.NumberDownloads > 0)
                        {
                            sicardsExistWithDownload = true;
                        }
                        if (sICard.PunchesCombined(false).Length > 0)
                        {
                            sicardsExistWithNonDownload = true;
                        }
                        if (sICard.ForceValidResult)
                        {
                            forceValidResult = true;
                        }
                    }

                    if (sicardsExist)
                    {
                        if (this.Event.NumberDownloads != NumberDownloads.Zero)
                        {
                            if (NotDownloadedCount == 0)
                            {
                                ret = true;
                            }
                            else if (sicardsExistWithDownload || forceValidResult)
                            {
                                if (this.Event.CombinedEvent.CardAllocation.PerEntry && this.Event.LazyPunching)
                                {
                                    ret = true;
                                }
                            }
                        }
                        if (this.Event.UseNonDownloadData != GaldaVio.SiTimingBase.UseNonDownloadData.No)
                        {
                            if (sicardsExistWithNonDownload || forceValidResult)
                            {
                                ret = true;
                            }
                        }
                    }
                }
            }

            return ret;
        }

        public void Recalc(DataTransaction transaction)
        {
            // An entry event without cards saves itself directly; otherwise each of its cards is
            // saved instead.
            if (this.SiCards.Length == 0)
            {
                base.Save(transaction, false);
            }
            else
            {
                foreach (var siCard in this.SiCards)
                {
                    siCard.Save(transaction, false);
                }
            }
        }

        public ResultCalculationErrorType ResultCalculationError
        {
            // The error is stored as an int and cast back to the enum here.
            get { return (ResultCalculationErrorType)this.resultCalculationError.Value; }
        }

        /// <summary>
        /// Each message is prefixed with RecordRepresentationLong and ": ". The array is empty when
        /// there is no calculation error and the entry is not part downloaded.
        /// </summary>
        public string[] ResultCalculationErrorMessages
        {
            get
            {
                List<string> lst = new List<string>();
                if (this.ResultCalculationError != ResultCalculationErrorType.None)
                {
                    lst.Add(ResultCalculationErrorTypeToString(ResultCalculationError));
                }
                if (this.PartDownloaded)
                {
                    lst.Add("Part Downloaded");
                }

                string[] ret = new string[lst.Count];
                for (int i = 0; i < lst.Count; i++)
                {
                    ret[i] = this.RecordRepresentationLong + ": " + lst[i];
                }
                return ret;
            }
        }

        /// <summary>
        /// For complex score event result calculations. Do not call
        /// </summary>
        internal void SaveCoordinatedResult(GaldaVio.Data.DataTransaction transaction, StoredResult3 coordinatedResult)
        {
            // The coordinated result is set only for the length of base.Save, so that
            // RecalculateFields stores it in place of computing one. It is then cleared so later
            // saves compute normally. No try/finally surrounds the save, so an exception leaves it
            // set.
            coordinatedResultToSave = coordinatedResult;
            base.Save(transaction, false);
            coordinatedResultToSave = null;
        }

        /// <summary>
        /// For complex score event result calculations. Do not call
        /// </summary>
        internal void SetComplexScoringResultExportColumns(ExportColumn[] value)
        {
            complexScoringResultExportColumns = value;
        }

        /// <summary>
        /// For complex score event result calculations. Do not call
        /// </summary>
        internal ExportColumn[] GetComplexScoringResultExportColumns()
        {
            return complexScoringResultExportColumns;
        }

        /// <summary>
        /// Linear search by Title(false); the first column with a matching title wins. It returns
        /// null when the columns were never set or nothing matches.
        /// </summary>
        public ExportColumn GetComplexScoringResultExportColumn(string title)
        {
            if (complexScoringResultExportColumns != null)
            {
                foreach (var c in complexScoringResultExportColumns)
                {
                    if (c.Title(false) == title)
                    {
                        return c;
                    }
                }
            }

            return null;
        }

        #endregion
        #region Database Functions

        protected override void ConvertOldFieldsPreSave(DataTransaction transaction)
        {
            // Base conversion runs before the retired fields are converted.
            base.ConvertOldFieldsPreSave(transaction);
            retiredFields.ConvertFieldsPreSave();
        }

        protected override void EnforceFieldValues()
        {
            base.EnforceFieldValues();

            // Relay entry events always have their bib number cleared before saving, whatever
            // value was assigned.
            if (eventObj.IsRelay)
            {
                bibNumber.Value = null;
            }
        }

        /// <summary>
        /// Recomputes the stored aggregate, count and result fields from the cards. The result
        /// caches are cleared both at the start and at the end, so neither values from before nor
        /// values cached during this recalculation outlive it.
        /// </summary>
        protected override void RecalculateFields()
        {
            base.RecalculateFields();

            // Ensures Class is loaded, because CanCalcResult(true) and CalculateResult below use
            // it.
            LazyLoadClass();

            resultFinalCached = null;
            resultAtCached.Clear();

            TimeSpan? lastDownloadTemp = null;

            bool anySICards = false;
            bool allReturnedOrLostBroken = true;
            bool anyData = false;

            foreach (var sICard in this.SiCards)
            {
                anySICards = true;

                // Keeps the latest download time across all cards; it stays null if no card has
                // been downloaded.
                if (sICard.LastDownload != null && (lastDownloadTemp == null || sICard.LastDownload.Value > lastDownloadTemp.Value))
                {
                    lastDownloadTemp = sICard.LastDownload.Value;
                }

                if (!sICard.ReturnedOrLostBroken)
                {
                    allReturnedOrLostBroken = false;
                }

                if (sICard.AnyData)
                {
                    anyData = true;
                }
            }

            this.lastDownload.Value = lastDownloadTemp;

            // The flag starts true for the loop, but an entry with no cards stores false, not
            // true.
            this.allReturnedOrLostBroken.Value = anySICards ? allReturnedOrLostBroken : false;
            this.anyData.Value = anyData;

            // Must come before CanCalcResult, which reads the stored NotDownloadedCount rather
            // than the internal count.
            this.notDownloadedCount.Value = this.NotDownloadedCountInternal;

            StoredResult3? result;
            ResultCalculationErrorType resultCalculationError;
            // The branches are checked in order. A result that cannot be calculated stores null
            // with no error, an injected coordinated result is used as is, and otherwise a result
            // is calculated. A calculation that needs coordination, or any thrown exception,
            // stores null with the matching error code.
            if (!CanCalcResult(true))
            {
                result = null;
                resultCalculationError = ResultCalculationErrorType.None;
            }
            else if (this.coordinatedResultToSave != null)
            {
                result = this.coordinatedResultToSave.Value;
                resultCalculationError = ResultCalculationErrorType.None;
            }
            else
            {
                try
                {
                    var calculatedResult = CalculatedResult.CalculateResult(this, this.Class.Course);
                    if (!calculatedResult.NeedsCoordination)
                    {
                        result = calculatedResult.StoredResult;
                        resultCalculationError = ResultCalculationErrorType.None;
                    }
                    else
                    {
                        result = null;
                        resultCalculationError = ResultCalculationErrorType.ComplexScoringCoordinationRequired;
                    }
                }
                catch (Exception)
                {
                    result = null;
                    resultCalculationError = ResultCalculationErrorType.GeneralException;
                }
            }

            // this.result is assigned before PresentAtAnyCourseControl is read, since that
            // property reads result.Value. gotResult climbs a ladder in which later steps
            // overwrite earlier ones: 0 means no result, 1 a result, 2 present at a course
            // control, 3 every card returned or lost (whatever the presence), and 4 returned or
            // lost, present and disqualified. Example: all cards returned, present, not
            // disqualified gives 3.
            if (result == null)
            {
                this.result = null;
                this.resultSerialised.Value = null;
                this.gotResult.Value = 0;
                this.resultId.Value = null;
            }
            else
            {
                this.result = result;
                this.resultSerialised.Value = StoredResultHelper.Serialise(this.result.Value);
                this.gotResult.Value = 1;

                if (this.PresentAtAnyCourseControl)
                {
                    gotResult.Value = 2;
                }

                if (this.AllReturnedOrLostBroken)
                {
                    gotResult.Value = 3;
                }

                if (this.AllReturnedOrLostBroken && this.PresentAtAnyCourseControl && this.Result.Disq)
                {
                    gotResult.Value = 4;
                }

                // A new identifier is issued on every recalculation that stores a result, even if
                // the result is unchanged.
                resultId.Value = Guid.NewGuid();
            }

            this.resultCalculationError.Value = (int)resultCalculationError;

            resultFinalCached = null;
            resultAtCached.Clear();
        }

        /// <summary>
        /// Backlink closure
        /// </summary>
        protected override void ActionRecalculations(DataTransaction transaction, ActionRecalculationsType type)
        {
            // After a non-delete save, the entries of the same relay team on the next leg are
            // re-saved so they are recalculated against this leg. The last leg has no following
            // leg, and null entries are skipped.
            base.ActionRecalculations(transaction, type);

            if (type != ActionRecalculationsType.Delete)
            {
                if (eventObj.IsRelay && this.RelayLegAndParallelNumber.LegNumber < this.RelayTeam.RelayClass.NumLegs)
                {
                    foreach (EntryEvent relayTeamsEntryEvent in this.RelayTeam.GetAllEntryEventsForLegNumber(this.RelayLegAndParallelNumber.LegNumber + 1))
                    {
                        if (relayTeamsEntryEvent != null)
                        {
                            relayTeamsEntryEvent.Save(transaction, false);
                        }
                    }
                }
            }
        }

        public override GaldaVio.SiTimingBase.BibNumberTypeConfig.BibNumberTypeConfig BibNumberTypeConfig
        {
            get
            {
                return this.Event.BibNumberTypeEntryEvent;
            }
        }

        protected override BibNumberTypeValidatorBase BibNumberTypeValidator
        {
            // Builds a new validator on each access, bound to this event.
            get { return new BibNumberTypeValidatorEntryEvent(this.Event); }
        }

        /// <summary>
        /// Should not be allowed to save a record which is not valid w.r.t. other records in the database. Validation will be done automatically by Save.
        /// </summary>
        protected override void SaveValidate()
        {
            // Checks run in order, and the first failing check throws InvalidOperationException,
            // so the record is not saved.
            base.SaveValidate();

            if (eventObj.IsRelay)
            {
                if (this.relayTeamId.Value == null || this.relayLegNumber.Value == null)
                {
                    throw new InvalidOperationException("Cannot save entry without relay team details on a relay.");
                }
            }

            if (this.Class != null)
            {
                if (this.AllocatedStartTime.HasValue)
                {
                    // Start-time uniqueness on the course is checked only for new records or when
                    // the start time or class changed, so unchanged rows are not checked again.
                    if (this.IsNewRecord 
                        || this.AllocatedStartTime != this.allocatedStartTime.OldValue
                        || this.Class.ID != this.classId.OldValue)
                    {
                        if (!EntryEvent.ValidateStartTimeUniqueCourse(this.Class.Course, this.AllocatedStartTime, this))
                        {
                            throw new InvalidOperationException("Start time is not unique on the course " + eventObj.FormatTimespanTimeOfDay(TimeFormatType.Calculation, this.AllocatedStartTime.Value) + " on " + this.Class.Course.Name + ".");
                        }
                    }
                }
            }
            

            if (this.Class != null && this.Class.Event != this.Event)
            {
                throw new InvalidOperationException("Class is for incorrect Event!");
            }

            // Scans the other entry events of the same entry and event. Relays require all of them
            // to share one team. Otherwise entry orders must be unique, contiguous and within the
            // maximum. Example: a maximum of 2 with orders 1 and 2 present means a new order 3
            // finds order 2 but counts 2 + 1 > 2 and throws.
            bool previousExistence = false;
            int numCoursesPerEntry = 0;
            foreach (var entryEvent in GetForEntryMaster(this.Entry, this.Event))
            {
                if (entryEvent != this)
                {
                    if (this.Event.IsRelay)
                    {
                        if (this.RelayTeam != entryEvent.RelayTeam)
                        {
                            throw new InvalidOperationException("Differring relay teams for the same competitive unit.");
                        }
                    }
                    else
                    {
                        if (entryEvent.EntryOrder + 1 == EntryOrder)
                        {
                            previousExistence = true;
                        }
                        if (entryEvent.EntryOrder == EntryOrder)
                        {
                            throw new InvalidOperationException("Duplicate event entry order for the same competitive unit.");
                        }
                        ++numCoursesPerEntry;
                    }
                }
            }

            if (!this.Event.IsRelay)
            {
                // Order N needs order N − 1 to exist, except while IsRestoring is set.
                if (EntryOrder > 1 && !previousExistence && !IsRestoring)
                {
                    throw new InvalidOperationException("Entry order " + EntryOrder + " cannot exist when Entry order " + (EntryOrder - 1) + " does not.");
                }
                if (numCoursesPerEntry + 1 > this.Event.MaximumCoursesPerEntryNonRelay)
                {
                    throw new InvalidOperationException("Only " + this.Event.MaximumCoursesPerEntryNonRelay.ToString() + " entries are allowed for the same competitive unit.");
                }
            }
        }

        public void DeleteAndSiCardsAndReassignDownloadsAndPunches(DataTransaction transaction)
        {
            // Each card is deleted with its downloads and punches reassigned before the entry
            // event itself is deleted.
            foreach (var siCard in this.SiCards)
            {
                siCard.DeleteAndReassignDownloadsAndPunches(transaction, true);
            }
            base.Delete(transaction);
        }

        /// <summary>
        /// Returns the number of messages send.
        /// </summary>
        public int SendSms(DataTransaction transaction, string message, DateTime? expiry)
        {
            // The prefix and suffix are each joined to the message by one space only when they are
            // non-empty. For example, prefix "A", message "B" and no suffix give "A B".
            var fullMessage = String.Empty;

            if (!string.IsNullOrEmpty(eventObj.MessagePrefix))
            {
                fullMessage = eventObj.MessagePrefix + " ";
            }

            fullMessage += message;

            if (!string.IsNullOrEmpty(eventObj.MessageSuffix))
            {
                fullMessage += " " + eventObj.MessageSuffix;
            }

            int numberCompetitorsAdded = 0;

            // One message is queued for each SMS account of each competitor, so a competitor with
            // two SMS accounts counts twice. Accounts with no type are skipped.
            foreach (var competitor in Entry.Competitors)
            {
                foreach (var social in competitor.SocialMedia)
                {
                    if (social.TypeAsType != null)
                    {
                        switch (social.TypeAsType.Value)
                        {
                            case SocialMediaType.SMS:
                                MessageQueue.QueueMessage(Database, transaction, social.AccountId, fullMessage, MessageQueue.Priorty.Normal, expiry);
                                ++numberCompetitorsAdded;
                                break;
                        }
                    }
                }
            }

            return numberCompetitorsAdded;
        }

        public override string RecordRepresentation
        {
            get 
            {
                // Starts from the entry's representation. A bib label and number are prepended
                // when a bib type is configured and the number is non-empty, and the entry order
                // is appended when more than one course per entry is used. Example: label "Bib",
                // number "12", entry "X" and order 1 give "Bib: 12 - X - 1".
                string ret = Entry.RecordRepresentation;

                if (this.Event.BibNumberTypeEntryEvent != null && !String.IsNullOrEmpty(this.BibNumberAndColour.Number))
                {
                    ret = this.Event.BibNumberTypeEntryEvent.Label + ": " + this.BibNumberAndColour.Number + " - " + ret;
                }

                if (this.Event.MaximumCoursesPerEntryToUse > 1)
                {
                    ret = ret + " - " + this.EntryOrder;
                }
                return ret;
            }
        }

        public string RecordRepresentationLong
        {
            get
            {
                // The parts are joined with single spaces, so an empty club or country still takes
                // a slot and produces consecutive spaces.
                List<string> words = new List<string>();

                if (eventObj.BibNumberApplies(false))
                {
                    words.Add(this.BibNumberForDisplay(false).Number);
                }
                // Relays lead with the team name and put the entry name near the end. Others lead
                // with the entry name and end with the class name, when printed, and the course
                // name.
                if (eventObj.IsRelay)
                {
                    words.Add(this.RelayTeam.TeamName);
                }
                else
                {
                    words.Add(this.Entry.NameForDisplay);
                }
                if (this.Event.CombinedEvent.ClubType != null)
                {
                    words.Add(Club);
                }
                if (this.Event.CombinedEvent.UseCountry)
                {
                    words.Add(Country);
                }
                if (eventObj.IsRelay)
                {
                    words.Add(this.Entry.NameForDisplay);
                }
                else
                {
                    if (this.Class != null)
                    {
                        if (this.Class.ShouldPrintClassName)
                        {
                            words.Add(this.Class.Name);
                        }
                        words.Add(this.Class.Course.Name);
                    }
                }
                return string.Join(" ", words.ToArray());
            }
        }

        /// <summary>
        /// Seeded entries start with "* ", sections are separated by " :: " and the club is shown
        /// in parentheses. Class is used without a null check, so it must be set.
        /// </summary>
        public string FormatForStartMatrixFullDetailsNoPref()
        {
            StringBuilder ret = new StringBuilder();
            if (Seeded)
            {
                ret.Append("* ");
            }
            if (eventObj.BibNumberApplies(false))
            {
                ret.Append(this.BibNumberForDisplay(false).Number);
                ret.Append(" :: ");
            }
            if (this.Class.ShouldPrintClassName)
            {
                ret.Append(this.Class.Name);
                ret.Append(" :: ");
            }
            ret.Append(this.Entry.NameForDisplay);
            if (this.Event.CombinedEvent.ClubType != null)
            {
                ret.Append(" (");
                ret.Append(this.Club);
                ret.Append(")");
            }
            return ret.ToString();
        }

        /// <summary>
        /// FullDetails adds the assumed start time preference in brackets. ClassAndClub can begin
        /// with " (" when the class name is not printed. Club uses the fixed text "IND" when the
        /// entry has no club. Levels not handled return an empty string.
        /// </summary>
        public string FormatForStartMatrix(StartMatrixDetailLevel level)
        {
            StringBuilder ret = new StringBuilder();
            switch (level)
            {
                case StartMatrixDetailLevel.FullDetails:
                    ret.Append(this.FormatForStartMatrixFullDetailsNoPref());
                    ret.Append(" [");
                    ret.Append(CommonFunctions.FormatEnumName(this.StartTimePrefAssumed.ToString()));
                    ret.Append("]");
                    break;
                case StartMatrixDetailLevel.ClassAndClub:
                    if (this.Class.ShouldPrintClassName)
                    {
                        ret.Append(this.Class.Name);
                    }
                    if (Event.CombinedEvent.ClubType != null)
                    {
                        ret.Append(" (");
                        ret.Append(Club);
                        ret.Append(")");
                    }
                    break;
                case StartMatrixDetailLevel.Club:
                    if (!String.IsNullOrEmpty(this.Entry.Club))
                    {
                        ret.Append(this.Entry.Club);
                    }
                    else
                    {
                        ret.Append("IND");
                    }
                    break;
                case StartMatrixDetailLevel.X:
                    ret.Append("X");
                    break;
                default:
                    break;
            }
            return ret.ToString();
        }

        protected override Database.Patch[] GetPatches()
        {
            // Patches are listed as the base patches, then the retired-field patches, then this
            // table's own patches in increasing number.
            List<Database.Patch> ret = new List<Database.Patch>(base.GetPatches());
            ret.AddRange(retiredFields.GetPatches());

            ret.Add(CreatePatch(238, notDownloadedCount.CreateField));

            ret.Add(CreatePatch(360, bibNumberColour.CreateField));

            // The index is dropped before the two column renames and recreated after them, so the
            // renames run while the index is absent.
            ret.Add(CreatePatch(366, index1.DropIndex));
            ret.Add(CreatePatch(367, relayLegNumber.RenameSql));
            ret.Add(CreatePatch(368, relayParallelNumber.RenameSql));
            ret.Add(CreatePatch(369, index1.CreateIndex));

            ret.Add(CreatePatch(384, entryOrder.CreateField));

            ret.Add(CreatePatch(386, () =>
            {
                return RenameRelayLegMemberNumberSql();
            }));

            ret.Add(CreatePatch(391, anyData.CreateField));
            ret.Add(CreatePatch(397));

            return ret.ToArray();
        }

        private string RenameRelayLegMemberNumberSql()
        {
            // SQL Server text that runs sp_rename to give the column relayParallelNumber's name,
            // only when sys.columns lists a column with the old name.
            return "IF EXISTS (SELECT * FROM sys.columns where name = 'RelayLegMemberNumber') EXEC sp_rename '" + TableName + ".RelayLegMemberNumber', " + relayParallelNumber.Name;
        }

        #endregion

        public partial class EntryEventResultsOptions : IResultsOptions
        {
            private CompetitiveFlags competitiveFlag;
            private bool isHandicap;
            private EligibilityFieldResult eligibility;
            private InterimResultSettings interimResultSettings;
            private bool categoryIncluded;
            private bool handicapIncluded;
            private ActivityResultsOptions activityOptions;
            private StageResultsOptions stageOptions;
            private string discipineToTotal;
            private CommentaryData.TickingTime? commentaryTickingTime;

            /// <summary>
            /// The public constructor uses every competitive flag, no handicap and no eligibility
            /// filter.
            /// </summary>
            public EntryEventResultsOptions(InterimResultSettings interimResultSettings)
                : this((CompetitiveFlags)CompetitiveHelper.CompetitiveAll, false, null, interimResultSettings)
            { }

            internal EntryEventResultsOptions(CompetitiveFlags competitiveFlag, InterimResultSettings interimResultSettings, CommentaryData.TickingTime? commentaryTickingTime)
                : this(competitiveFlag, false, null, interimResultSettings, commentaryTickingTime: commentaryTickingTime)
            { }

            /// <summary>
            /// Holds the options passed at construction; the class exposes no setters, so the
            /// values stay fixed after construction.
            /// </summary>
            internal EntryEventResultsOptions(CompetitiveFlags competitiveFlag, bool isHandicap, EligibilityFieldResult eligibility, InterimResultSettings interimResultSettings = null, bool categoryIncluded = false, bool handicapIncluded = false, ActivityResultsOptions activityOptions = null, StageResultsOptions stageOptions = null, string discipineToTotal = null, CommentaryData.TickingTime? commentaryTickingTime = null)
            {
                this.competitiveFlag = competitiveFlag;
                this.isHandicap = isHandicap;
                this.eligibility = eligibility;
                this.interimResultSettings = interimResultSettings;
                this.categoryIncluded = categoryIncluded;
                this.handicapIncluded = handicapIncluded;
                this.activityOptions = activityOptions;
                this.stageOptions = stageOptions;
                this.discipineToTotal = discipineToTotal;
                this.commentaryTickingTime = commentaryTickingTime;
            }

            internal CompetitiveFlags CompetitiveFlags
            {
                get { return this.competitiveFlag; }
            }

            internal bool IsHandicap
            {
                get { return this.isHandicap; }
            }

            internal EligibilityFieldResult Eligibility
            {
                get { return this.eligibility; }
            }

            internal InterimResultSettings InterimResultSettings
            {
                get { return this.interimResultSettings; }
            }

            internal bool CategoryIncluded
            {
                get { return this.categoryIncluded; }
            }

            internal bool HandicapIncluded
            {
                get { return this.handicapIncluded; }
            }

            internal ActivityResultsOptions ActivityOptions
            {
                get { return activityOptions; }
            }

            internal StageResultsOptions StageOptions
            {
                get { return stageOptions; }
            }

            internal string DiscipineToTotal
            {
                get { return discipineToTotal; }
            }
        }
    }
}
