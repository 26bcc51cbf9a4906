/*
 * Holds the nested types that build one competitor's calculated result. Each split records, in
 * precedence order, the sources its time could come from. Processors add bonus and penalty time,
 * points, disqualification reasons and fail flags through ResultDetail records that register
 * themselves on a split. ResultDetailTotal adds those records together. ResultWorking creates its
 * processors by reflection, keeping only those that apply, and uses them when it builds export
 * columns. It also builds a stored result and a match percentage. The standard processors add
 * manual adjustments before any punch is processed, score first visits and disqualify missed
 * controls, and reject repeat visits inside free-order sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        /// <summary>
        /// One candidate source for a split's time, tied to a configured precedence. It stays
        /// not-found, with a null time, until FoundPrecedence is called on it.
        /// </summary>
        public class PrecedenceTimeSource
        {
            private CourseControlConfig.CourseControlTimePrecedence timePrecedence;
            private bool found;
            private TimeSpan? time = null;
            private string waveName;
            private string minMaxLegend;

            /// <summary>
            /// Only the precedence is stored, so a new source starts with Found false and no time,
            /// wave name or legend.
            /// </summary>
            internal PrecedenceTimeSource(CourseControlConfig.CourseControlTimePrecedence timePrecedence)
            {
                this.timePrecedence = timePrecedence;
            }

            /// <summary>
            /// Marks the source as found and replaces all three values. A later call overwrites
            /// earlier ones, and the time may be null even though Found becomes true.
            /// </summary>
            internal void FoundPrecedence(TimeSpan? time, string waveName = null, string minMaxLegend = null)
            {
                found = true;
                this.time = time;
                this.waveName = waveName;
                this.minMaxLegend = minMaxLegend;
            }

            public CourseControlConfig.CourseControlTimePrecedence TimePrecedence
            {
                get
                {
                    return timePrecedence;
                }
            }

            public bool Found
            {
                get
                {
                    return found;
                }
            }
            
            public TimeSpan? Time
            {
                get
                {
                    return time;
                }
            }

            public string WaveName
            {
                get
                {
                    return waveName;
                }
            }

            public string MinMaxLegend
            {
                get
                {
                    return minMaxLegend;
                }
            }

            /// <summary>
            /// Builds the text from the precedence enum name, formatted by
            /// CommonFunctions.FormatEnumName. The wave name is appended in parentheses only when
            /// it is non-empty. Time and MinMaxLegend never appear in the text.
            /// </summary>
            public override string ToString()
            {
                string retVal = CommonFunctions.FormatEnumName(this.TimePrecedence.ToString());

                if (!string.IsNullOrEmpty(this.WaveName))
                {
                    retVal += " (" + this.WaveName + ")";
                }

                return retVal;
            }
        }

        /// <summary>
        /// Wraps a split's sources. Array order is priority order, and the first found source is
        /// the one whose time is used.
        /// </summary>
        public class PrecedenceTimeDetails
        {
            PrecedenceTimeSource[] sources;

            internal PrecedenceTimeDetails(PrecedenceTimeSource[] sources)
            {
                this.sources = sources;
            }

            /// <summary>
            /// Scans the sources in array order and returns the first one marked Found, so a
            /// lower-priority source is ignored once an earlier one is found. Returns null when no
            /// source was found or the array is empty.
            /// </summary>
            public PrecedenceTimeSource UsedPrecedence
            {
                get
                {
                    foreach (PrecedenceTimeSource source in sources)
                    {
                        if (source.Found)
                        {
                            return source;
                        }
                    }

                    return null;
                }
            }

            public PrecedenceTimeSource[] AllSources
            {
                get
                {
                    return sources;
                }
            }

            /// <summary>
            /// Null both when no source was found and when the found source recorded a null time.
            /// Callers that need to tell these apart must check UsedPrecedence.
            /// </summary>
            public TimeSpan? Time
            {
                get
                {
                    PrecedenceTimeSource source = UsedPrecedence;
                    if (source != null)
                    {
                        return source.Time;
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Wraps one nullable time that is set in the constructor and cannot change afterwards.
        /// </summary>
        private class ModifyTime
        {
            TimeSpan? modifiedTime;

            public ModifyTime(TimeSpan? modifiedTime)
            {
                this.modifiedTime = modifiedTime;
            }

            public TimeSpan? ModifiedTime
            {
                get
                {
                    return this.modifiedTime;
                }
            }
        }

        private partial class SplitWorking : IFreeOrderStageRunSplit
        {
            public partial class ResultWorking
            {
                #region construction

                /// <summary>
                /// Looks only at non-public nested types of containerType, so a public processor
                /// class is never picked up. Each concrete ResultProcessorBase subclass is built
                /// through a constructor that takes this ResultWorking as its single argument.
                /// Processors are kept in the order GetNestedTypes returns them.
                /// </summary>
                private void LoadProcessors(Type containerType)
                {
                    foreach (Type nestedType in containerType.GetNestedTypes(BindingFlags.NonPublic))
                    {
                        if (!nestedType.IsAbstract && nestedType.IsSubclassOf(typeof(ResultProcessorBase)))
                        {
                            // A processor type without a constructor matching this single argument
                            // makes Activator.CreateInstance throw here, which stops loading of
                            // the remaining types.
                            ResultProcessorBase processor = (ResultProcessorBase)Activator.CreateInstance(nestedType, new object[] { this });

                            // ProcessorApplies is read before InitaliseStorage runs, so an applies
                            // check must not depend on the processor's own storage. Processors
                            // that do not apply are dropped without being initialised.
                            if (processor.ProcessorApplies)
                            {
                                processor.InitaliseStorage();
                                this.processors.Add(processor);
                            }
                        }
                    }
                }

                #endregion

                #region local functions

                /// <summary>
                /// These read-only accessors let the processors reach the entry, course variant,
                /// punch data, coordinator and start time through the ResultWorking they are given.
                /// </summary>
                public IEntryEventForCalculatedResult Entry
                {
                    get
                    {
                        return entry;
                    }
                }

                public CourseVariant CourseVariant
                {
                    get
                    {
                        return courseVariant;
                    }
                }

                public PunchCompetitor[] PunchCompetitors
                {
                    get
                    {
                        return punchCompetitors;
                    }
                }

                public ResultCoordinator Coordinator
                {
                    get
                    {
                        return coordinator;
                    }
                }

                public TimeSpan? StartTime
                {
                    get
                    {
                        return startTime;
                    }
                }

                #endregion
                
                #region local functions

                /// <summary>
                /// With no splits, returns a total with zero time, null in the other slots, and an
                /// empty ResultDetailTotal: no bonus, penalty, points or disqualification.
                /// Otherwise the last split supplies the total, so the running total is expected to
                /// be carried by the final split.
                /// </summary>
                private SplitTotal GetSplitTotal()
                {
                    if (splits.Count == 0)
                    {
                        return new SplitTotal(null, TimeSpan.Zero, null, new ResultDetailTotal(this, new ResultDetailBase[0]));
                    }

                    return this.splits[this.splits.Count - 1].ToSplitTotal();
                }

                /// <summary>
                /// Columns come in a fixed order: start time, finish time, five columns per
                /// activity when activity reporting is on, one column per manual value prototype,
                /// then each processor's columns in processor order. For example, two activities
                /// and three manual values give 2 + 10 + 3 columns before any processor columns.
                /// </summary>
                private ExportColumn[] ExportColumns(EntryEvent entry)
                {
                    SplitTotal splitTotal = this.GetSplitTotal();

                    List<ExportColumn> retVal = new List<ExportColumn>();

                    retVal.Add(new ExportColumnTimeOfDay(this.CourseVariant.Course, entry, this.startTime, "Start Time"));
                    retVal.Add(new ExportColumnElapsedTime(this.CourseVariant.Course, entry, splitTotal.FinishTime, "Finish Time"));

                    // Activity columns are added only when the event enables activity reporting.
                    // Each activity gives time taken, bonus, penalty, total and position, in that
                    // order.
                    if (this.CourseVariant.Course.Event.GetActivityOption(ActivityOptions.UseActivityReporting))
                    {
                        foreach (string activity in this.CourseVariant.Course.Activities(null))
                        {
                            ActivityTime time = entry.GetActivityTime(activity);

                            retVal.Add(new ExportColumnElapsedTime(this.CourseVariant.Course, entry, time.TimeTaken, activity + " Time Taken"));
                            retVal.Add(new ExportColumnElapsedTime(this.CourseVariant.Course, entry, time.TotalBonus, activity + " Bonus"));
                            retVal.Add(new ExportColumnElapsedTime(this.CourseVariant.Course, entry, time.TotalPenalty, activity + " Penalty"));
                            retVal.Add(new ExportColumnElapsedTime(this.CourseVariant.Course, entry, time.TotalTime, activity + " Total"));
                            retVal.Add(new ExportColumnPosition(entry, time.Position, activity + " Position"));
                        }
                    }

                    foreach (ManualValuePrototype manValueProto in ManualValuePrototype.GetManualValuePrototypes(this.CourseVariant.Course))
                    {
                        IManualValue manValue = entry.GetManualValue(manValueProto.Name);

                        // Manual values that allow arithmetic are right-aligned like numbers; all
                        // others are left-aligned.
                        retVal.Add(new ExportColumnManualValue(this.CourseVariant.Course.Event, entry, manValue, manValueProto.DisplayNameToUse, manValueProto.MathematicsPossible() ? Alignment.Right : Alignment.Left));
                    }

                    // The split total is computed once above and the same object is passed to
                    // every processor.
                    foreach (ResultProcessorBase rp in this.processors)
                    {
                        retVal.AddRange(rp.ExportColumns(entry, splitTotal));
                    }

                    return retVal.ToArray();
                }

                /// <summary>
                /// Copies the variant name and one stored split per working split, in split order.
                /// It also records whether every punch competitor forces a valid result.
                /// </summary>
                private StoredResult3 ToStoredResult()
                {
                    StoredResult3 retVal = new StoredResult3();
                    retVal.VariantName = this.CourseVariant.VariantName;

                    // Starts true and is cleared by the first competitor that does not force a
                    // valid result. With no punch competitors it stays true.
                    retVal.AllForceValidResult = true;

                    foreach (PunchCompetitor pc in this.PunchCompetitors)
                    {
                        if (!pc.ForceValidResult)
                        {
                            retVal.AllForceValidResult = false;
                            break;
                        }
                    }

                    List<StoredSplit> splits = new List<StoredSplit>();

                    List<SplitPublic> allSplits = new List<SplitPublic>();
                    
                    // The disqualification text for each split is built from every split up to and
                    // including it, so it is cumulative. For example, the third stored split's
                    // text reflects splits one to three. The array is rebuilt on each pass.
                    foreach (SplitWorking split in this.splits)
                    {
                        allSplits.Add(split.ToSplitPublic());

                        string disqReasonHtml = DisqReasonHelper.DisqReasonToString(this.CourseVariant.Course.Event.DisqReasonConfig, allSplits.ToArray());

                        splits.Add(split.ToStoredSplit(disqReasonHtml));
                    }

                    retVal.Splits = splits.ToArray();

                    return retVal;
                }

                /// <summary>
                /// True when any split at an identifier control has a found source that
                /// TimePrecedenceHelper says requires a punch. All found sources are checked, not
                /// only the one whose time is used, and splits without precedence details are
                /// skipped.
                /// </summary>
                bool GotPunchAtIdentifierControl
                {
                    get
                    {
                        foreach (SplitWorking split in this.splits)
                        {
                            if (split.CourseControl != null && split.CourseControl.IdentifierControl && split.precedenceDetails != null)
                            {
                                foreach (PrecedenceTimeSource source in split.precedenceDetails.AllSources)
                                {
                                    if (source.Found && TimePrecedenceHelper.SourceRequiringPunch(source.TimePrecedence.Source))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }

                        return false;
                    }
                }

                /// <summary>
                /// Gives the percentage of expected controls that were found, truncated by integer
                /// division. Example: a linear section of 4 numbered controls plus a configured
                /// free-order section of 5, of which 3 are optional, with MinimumOptionalControls
                /// 2. Expected is 4 + 2 + 2 = 8, so 6 found gives 100 * 6 / 8 = 75.
                /// </summary>
                int MatchPercent
                {
                    get
                    {
                        int controlsExpectedTotal = 0;

                        CourseControl[][] courseSections = CalculatedResult.SplitCourseIntoSections(this.CourseVariant.Controls);

                        // Advances once for every free-order section, even one with no matching
                        // config entry. This keeps the nth free-order section paired with the nth
                        // entry of LinearWithFreeOrderSectionsConfig.
                        int courseSectionIndexForLinearWithFreeOrderOptionalControlConfig = 0; // only used for LinearWithFreeOrder

                        for (int sectionCount = 0; sectionCount < courseSections.Length; sectionCount++)
                        {
                            bool thisSectionIsFreeOrder = false;
                            
                            // A section is free-order when its first control carries the
                            // FreeOrder flag.
                            if ((courseSections[sectionCount][0].ControlType & ControlType.FreeOrder) > 0)
                            {
                                // When the config array is missing or too short for this section,
                                // the section is counted as if it were not free-order. Its
                                // optional controls are then expected like any other control.
                                if (this.CourseVariant.CourseVariantConfig.LinearWithFreeOrderSectionsConfig != null &&
                                    this.CourseVariant.CourseVariantConfig.LinearWithFreeOrderSectionsConfig.Length > courseSectionIndexForLinearWithFreeOrderOptionalControlConfig)
                                { 
                                    controlsExpectedTotal += this.CourseVariant.CourseVariantConfig.LinearWithFreeOrderSectionsConfig[courseSectionIndexForLinearWithFreeOrderOptionalControlConfig].MinimumOptionalControls;
                                    thisSectionIsFreeOrder = true;
                                }

                                courseSectionIndexForLinearWithFreeOrderOptionalControlConfig++;
                            }

                            for (int controlCount = 0; controlCount < courseSections[sectionCount].Length; controlCount++)
                            {
                                // Controls numbered 0, and those at or above the finish control
                                // number, are never counted as expected.
                                if (courseSections[sectionCount][controlCount].Number > 0 && courseSections[sectionCount][controlCount].Number < CourseControl.FinishControlNumber)
                                {
                                    // Optional controls are left out only inside a configured
                                    // free-order section, where the minimum number of optional
                                    // controls was already added instead.
                                    if (!courseSections[sectionCount][controlCount].ControlType.HasFlag(ControlType.Optional) || !thisSectionIsFreeOrder)
                                    {
                                        controlsExpectedTotal++;
                                    }
                                }
                            }
                        }

                        // A course with no expected controls counts as a full match, which also
                        // avoids dividing by zero.
                        if (controlsExpectedTotal == 0)
                        {
                            return 100;
                        }

                        // Multiplying before dividing keeps precision, e.g. 7 of 9 gives 700 / 9 =
                        // 77. The result exceeds 100 if controlsFound holds more entries than
                        // expected.
                        return 100 * this.controlsFound.Count / controlsExpectedTotal;
                    }
                }

                #endregion

                #region types
                
                /// <summary>
                /// A value-compared record of a control, its repeat count and a combined punch.
                /// </summary>
                private class RevisitDecisionPoint
                {
                    #region operator

                    /// <summary>
                    /// The casts to object make the null checks use reference comparison instead of
                    /// calling this operator again. Two nulls are equal through ReferenceEquals;
                    /// one null is never equal to a value.
                    /// </summary>
                    public static bool operator ==(RevisitDecisionPoint x, RevisitDecisionPoint y)
                    {
                        if (object.ReferenceEquals(x, y))
                        {
                            return true;
                        }

                        if ((object)x == null || (object)y == null)
                        {
                            return false;
                        }

                        return x.Equals(y);
                    }

                    public static bool operator !=(RevisitDecisionPoint x, RevisitDecisionPoint y)
                    {
                        return !(x == y);
                    }

                    #endregion

                    #region construction

                    public RevisitDecisionPoint(CourseControl courseControl, int repeatCount, CombinedPunch punch)
                    {
                        this.CourseControl = courseControl;
                        this.RepeatCount = repeatCount;
                        this.Punch = punch;
                    }

                    #endregion

                    #region local functions

                    public CourseControl CourseControl
                    {
                        get;
                        private set;
                    }

                    public int RepeatCount
                    {
                        get;
                        private set;
                    }

                    public CombinedPunch Punch
                    {
                        get;
                        private set;
                    }

                    /// <summary>
                    /// Another RevisitDecisionPoint goes to the typed comparison. Any other object,
                    /// including null, falls to object's reference equality, which gives false
                    /// here.
                    /// </summary>
                    public override bool Equals(object obj)
                    {
                        if (obj is RevisitDecisionPoint)
                        {
                            return Equals(obj as RevisitDecisionPoint);
                        }

                        return base.Equals(obj);
                    }

                    /// <summary>
                    /// Compares all three members using the equality operators of their own types,
                    /// so two points built from the same control, count and punch are equal.
                    /// </summary>
                    public bool Equals(RevisitDecisionPoint other)
                    {
                        return this.CourseControl == other.CourseControl
                            && this.RepeatCount == other.RepeatCount && this.Punch == other.Punch;
                    }

                    /// <summary>
                    /// XOR of the hash codes of the same three members that Equals compares. It
                    /// needs a non-null CourseControl and Punch, because calling GetHashCode on
                    /// null throws.
                    /// </summary>
                    public override int GetHashCode()
                    {
                        return this.CourseControl.GetHashCode() ^ this.RepeatCount.GetHashCode() ^ this.Punch.GetHashCode();
                    }

                    /// <summary>
                    /// Produces the control number, then each punch's calculated time of day
                    /// formatted for display through the event, joined with ", ".
                    /// </summary>
                    public override string ToString()
                    {
                        return this.CourseControl.Number.ToString() + " - " + CommonFunctions.GenericJoin<PunchBase>(", ", this.Punch.Punches, delegate(PunchBase punch)
                            {
                                return this.CourseControl.CourseVariant.Course.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, punch.CalculatedTimeOfDay, false);
                            });
                    }

                    #endregion
                }

                #endregion
            }

            #region delegates

            /// <summary>
            /// The callback type for building one adjustment split. It receives the split so it can
            /// attach details and notes to it.
            /// </summary>
            public delegate void AdjustmentDelegate(SplitWorking split);

            #endregion
        }

        /// <summary>
        /// Accumulates one split's effect on a result: time bonus and penalty, bonus and penalty
        /// points per points set, disqualification reasons, and the failed and lost-all-bonus
        /// flags.
        /// </summary>
        private abstract class ResultDetailBase
        {
            #region private variables

            protected SplitWorking.ResultWorking result;

            /// <summary>
            /// Only derived classes set these flags, and none of the shown code ever clears them.
            /// </summary>
            protected bool failed = false, lostAllBonus = false;

            #region time

            /// <summary>
            /// Null means no time adjustment was ever recorded, which is kept distinct from a
            /// recorded zero.
            /// </summary>
            private TimeSpan? timeBonus = null;

            private TimeSpan? timePenalty = null;

            #endregion

            #region points

            /// <summary>
            /// Keyed by points set number. A set number is present only after something was added
            /// for it.
            /// </summary>
            private Dictionary<int, decimal> pointsTotalBonus = new Dictionary<int, decimal>();

            private Dictionary<int, decimal> pointsTotalPenalty = new Dictionary<int, decimal>();

            #endregion

            #region disqualify

            protected List<DisqReason> disqualifyReasons = new List<DisqReason>();
            
            #endregion

            #endregion

            #region construction

            public ResultDetailBase(SplitWorking.ResultWorking result)
            {
                this.result = result;
            }

            #endregion

            #region points

            /// <summary>
            /// Returns the union of bonus and penalty set numbers, each once, sorted ascending. For
            /// example, bonus keys {2, 0} and penalty keys {0, 1} give [0, 1, 2].
            /// </summary>
            public int[] AllPointsSetNumbers
            {
                get
                {
                    List<int> retVal = new List<int>();

                    foreach (int key in this.pointsTotalBonus.Keys)
                    {
                        retVal.Add(key);
                    }

                    foreach (int key in this.pointsTotalPenalty.Keys)
                    {
                        if (!retVal.Contains(key))
                        {
                            retVal.Add(key);
                        }
                    }

                    int[] retValArray = retVal.ToArray();
                    Array.Sort(retValArray);

                    return retValArray;
                }
            }

            #region add

            /// <summary>
            /// The first add turns null into zero before summing, so even adding TimeSpan.Zero
            /// makes TimeBonus non-null.
            /// </summary>
            protected void AddBonusTimeInternal(TimeSpan bonus)
            {
                if (!this.timeBonus.HasValue)
                {
                    this.timeBonus = TimeSpan.Zero;
                }

                this.timeBonus += bonus;
            }

            /// <summary>
            /// Same rule as the bonus: the first add changes a null penalty into a real value.
            /// </summary>
            protected void AddPenaltyTimeInternal(TimeSpan penalty)
            {
                if (!this.timePenalty.HasValue)
                {
                    this.timePenalty = TimeSpan.Zero;
                }

                this.timePenalty += penalty;
            }

            /// <summary>
            /// Creates the set's entry at 0 on first use, so adding 0 points still makes that set
            /// appear in AllPointsSetNumbers.
            /// </summary>
            protected void AddBonusPointsInternal(int pointsSetNumber, decimal points)
            {
                if (!this.pointsTotalBonus.ContainsKey(pointsSetNumber))
                {
                    this.pointsTotalBonus.Add(pointsSetNumber, 0);
                }

                this.pointsTotalBonus[pointsSetNumber] += points;
            }

            protected void AddPenaltyPointsInternal(int pointsSetNumber, decimal points)
            {
                if (!this.pointsTotalPenalty.ContainsKey(pointsSetNumber))
                {
                    this.pointsTotalPenalty.Add(pointsSetNumber, 0);
                }

                this.pointsTotalPenalty[pointsSetNumber] += points;
            }

            #endregion

            #region get

            /// <summary>
            /// Penalty minus bonus, so a negative total is a net time gain. Bonus 30s with penalty
            /// 10s gives -20s. Null only when neither was ever added.
            /// </summary>
            public TimeSpan? TimeTotal
            {
                get
                {
                    if (this.timeBonus == null && this.timePenalty == null)
                    {
                        return null;
                    }

                    TimeSpan retVal = TimeSpan.Zero;

                    if (this.timeBonus != null)
                    {
                        retVal -= this.timeBonus.Value;
                    }

                    if (this.timePenalty != null)
                    {
                        retVal += this.timePenalty.Value;
                    }

                    return retVal;
                }
            }

            public TimeSpan? TimeBonus
            {
                get
                {
                    return this.timeBonus;
                }
            }

            public TimeSpan? TimePenalty
            {
                get
                {
                    return this.timePenalty;
                }
            }

            /// <summary>
            /// The direction depends on the points set. When lowest points win, the total is
            /// penalty minus bonus; otherwise it is bonus minus penalty. Bonus 10 with penalty 3
            /// gives 7 when highest wins and -7 when lowest wins. Null when the set has neither
            /// value.
            /// </summary>
            public decimal? GetPointsTotal(int pointsSetNumber)
            {
                decimal? bonus = GetPointsBonus(pointsSetNumber);
                decimal? penalty = GetPointsPenalty(pointsSetNumber);

                if (bonus == null && penalty == null)
                {
                    return null;
                }

                decimal retVal = 0;

                if (result.CourseVariant.Course.LowestPointsWins(pointsSetNumber))
                {
                    if (penalty != null)
                    {
                        retVal += penalty.Value;
                    }

                    if (bonus != null)
                    {
                        retVal -= bonus.Value;
                    }
                }
                else
                {
                    if (bonus != null)
                    {
                        retVal += bonus.Value;
                    }

                    if (penalty != null)
                    {
                        retVal -= penalty.Value;
                    }
                }

                return retVal;
            }

            /// <summary>
            /// Null when nothing was added for this set, rather than zero.
            /// </summary>
            public decimal? GetPointsBonus(int pointsSetNumber)
            {
                if (!this.pointsTotalBonus.ContainsKey(pointsSetNumber))
                {
                    return null;
                }

                return this.pointsTotalBonus[pointsSetNumber];
            }

            public decimal? GetPointsPenalty(int pointsSetNumber)
            {
                if (!this.pointsTotalPenalty.ContainsKey(pointsSetNumber))
                {
                    return null;
                }

                return this.pointsTotalPenalty[pointsSetNumber];
            }

            #endregion

            #endregion

            #region Disqualify

            /// <summary>
            /// Returns a new array each call, so callers cannot change the stored list through it.
            /// </summary>
            public DisqReason[] DisqualifyReasons
            {
                get
                {
                    return this.disqualifyReasons.ToArray();
                }
            }

            #endregion
            
            public bool Failed
            {
                get
                {
                    return this.failed;
                }
            }

            public bool LostAllBonus
            {
                get
                {
                    return this.lostAllBonus;
                }
            }
        }

        /// <summary>
        /// A detail record for one split. Its constructor registers it on the split, so code can
        /// simply write new ResultDetail(split).Something() without keeping the object.
        /// </summary>
        private class ResultDetail : ResultDetailBase
        {
            #region private variables

            string customOutputGroup;

            #endregion

            #region construction

            /// <summary>
            /// Registration happens before customOutputGroup is stored, so the split receives the
            /// object while that field is still null.
            /// </summary>
            public ResultDetail(SplitWorking split, string customOutputGroup = null) : base(split.Result)
            {
                split.AddResultDetail(this);
                this.customOutputGroup = customOutputGroup;
            }

            #endregion

            #region local functions

            public string CustomOutputGroup
            {
                get
                {
                    return this.customOutputGroup;
                }
            }

            #region add

            /// <summary>
            /// Routes a positive time amount to the penalty or the bonus according to the flag; the
            /// sign of the amount is not examined.
            /// </summary>
            public void AddTime(TimeSpan bonusOrPenalty, bool isPenalty)
            {
                if (isPenalty)
                {
                    AddPenaltyTime(bonusOrPenalty);
                }
                else
                {
                    AddBonusTime(bonusOrPenalty);
                }
            }
            
            public void AddBonusTime(TimeSpan bonus)
            {
                AddBonusTimeInternal(bonus);
            }

            public void AddPenaltyTime(TimeSpan penalty)
            {
                AddPenaltyTimeInternal(penalty);
            }

            /// <summary>
            /// Maps signed points onto bonus or penalty according to the set's direction, always
            /// storing the amount as positive. In a lowest-wins set, AddPoints(1, -5) records a
            /// bonus of 5, which GetPointsTotal turns into -5. Zero goes to penalty when lowest
            /// wins and to bonus otherwise, creating an entry either way.
            /// </summary>
            public void AddPoints(int pointsSetNumber, decimal points)
            {
                if (this.result.CourseVariant.Course.LowestPointsWins(pointsSetNumber))
                {
                    if (points < 0)
                    {
                        AddBonusPoints(pointsSetNumber, -points);
                    }
                    else
                    {
                        AddPenaltyPoints(pointsSetNumber, points);
                    }
                }
                else
                {
                    if (points < 0)
                    {
                        AddPenaltyPoints(pointsSetNumber, -points);
                    }
                    else
                    {
                        AddBonusPoints(pointsSetNumber, points);
                    }
                }
            }

            /// <summary>
            /// Reuses AddPoints with the sign flipped. Subtracting 5 in a highest-wins set
            /// therefore records a penalty of 5.
            /// </summary>
            public void SubtractPoints(int pointsSetNumber, decimal points)
            {
                AddPoints(pointsSetNumber, -points);
            }

            /// <summary>
            /// Unlike AddPoints, these two add the value exactly as given, with no sign mapping.
            /// </summary>
            public void AddBonusPoints(int pointsSetNumber, decimal points)
            {
                AddBonusPointsInternal(pointsSetNumber, points);
            }

            public void AddPenaltyPoints(int pointsSetNumber, decimal points)
            {
                AddPenaltyPointsInternal(pointsSetNumber, points);
            }

            #endregion

            #region disqualify

            /// <summary>
            /// Appends the reason; repeated reasons are kept as separate entries.
            /// </summary>
            public void Disqualify(DisqReason reason)
            {
                disqualifyReasons.Add(reason);
            }

            #endregion

            #region other

            /// <summary>
            /// One-way flags: nothing in this class sets them back.
            /// </summary>
            public void Fail()
            {
                failed = true;
            }

            public void LoseAllBonus()
            {
                lostAllBonus = true;
            }

            #endregion

            #endregion
        }

        /// <summary>
        /// Builds a combined detail by adding the given records together. Bonus and penalty stay
        /// separate rather than being netted, flags are OR-ed, and reasons keep the order of the
        /// input. An empty array leaves every value null or empty.
        /// </summary>
        private class ResultDetailTotal : ResultDetailBase
        {
            #region construction

            /// <summary>
            /// Called with an empty array by GetSplitTotal when there are no splits.
            /// </summary>
            public ResultDetailTotal(SplitWorking.ResultWorking result, ResultDetailBase[] resultDetails) : base(result)
            {
                // add nothing in ctor, collate values.
                foreach (ResultDetailBase resultDetail in resultDetails)
                {
                    if (resultDetail.TimeBonus != null)
                    {
                        AddBonusTimeInternal(resultDetail.TimeBonus.Value);
                    }

                    if (resultDetail.TimePenalty != null)
                    {
                        AddPenaltyTimeInternal(resultDetail.TimePenalty.Value);
                    }

                    // Goes through each set number once, taking bonus and penalty separately. A
                    // set with only a penalty still reaches the penalty add.
                    foreach (int pointsSetNumber in resultDetail.AllPointsSetNumbers)
                    {
                        if (resultDetail.GetPointsBonus(pointsSetNumber) != null)
                        {
                            AddBonusPointsInternal(pointsSetNumber, resultDetail.GetPointsBonus(pointsSetNumber).Value);
                        }

                        if (resultDetail.GetPointsPenalty(pointsSetNumber) != null)
                        {
                            AddPenaltyPointsInternal(pointsSetNumber, resultDetail.GetPointsPenalty(pointsSetNumber).Value);
                        }
                    }

                    // Reasons are appended in input order, so duplicates across records are kept.
                    disqualifyReasons.AddRange(resultDetail.DisqualifyReasons);

                    if (resultDetail.Failed)
                    {
                        failed = true;
                    }

                    if (resultDetail.LostAllBonus)
                    {
                        lostAllBonus = true;
                    }
                }
            }

            #endregion
        }
        
        #region result processors

        private static partial class ResultProcessorContainerStandard
        {
            #region standard

            /// <summary>
            /// Applies to every course. It tracks which controls have already been scored so that
            /// repeat visits earn nothing.
            /// </summary>
            private class UniversalResultProcessor : ResultProcessorBase
            {
                List<CourseControl> controlsVisited;

                #region construction

                public UniversalResultProcessor(CalculatedResult.SplitWorking.ResultWorking result) : base(result)
                {
                }

                #endregion

                #region local functions

                public override bool ProcessorApplies
                {
                    get
                    {
                        return true;
                    }
                }

                public override void InitaliseStorage()
                {
                    this.controlsVisited = new List<CourseControl>();
                }

                /// <summary>
                /// Creates adjustment splits before any punch is processed: manual disqualification
                /// first, then manual time bonus and penalty, then points bonus and penalty for
                /// each points set. A split is created only when the value exists and is non-zero.
                /// </summary>
                public override void BeforeAllPunches(CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.BeforeAllPunches(createSplitForAdjustment);
                    
                    // Only this adjustment passes true to createSplitForAdjustment; the three
                    // manual bonus and penalty adjustments pass false.
                    if (this.Result.Entry.DisqManual)
                    {
                        createSplitForAdjustment(this.Result, "Disqualified", true, 
                            delegate(SplitWorking split)
                            {
                                new ResultDetail(split).Disqualify(CalculatedResult.DisqReason.ForStandardCode(DisqReasonConfig.StandardCode.ManualDisqualify));
                            });
                    }

                    // bonus/penalty time values
                    BeforeAllPunchesAddManualBonusPenalty(createSplitForAdjustment, false, this.Result.Entry.GetManualValue("TimeBonusAdjust") as ManualValueSeconds, "Manual Bonus");
                    // As with the bonus call above, a missing value, or a value of another type,
                    // becomes null through as and creates no split.
                    BeforeAllPunchesAddManualBonusPenalty(createSplitForAdjustment, true, this.Result.Entry.GetManualValue("TimePenaltyAdjust") as ManualValueSeconds, "Manual Penalty");

                    // bonus/penalty point values
                    foreach (IPointsSettings points in this.Result.CourseVariant.Course.PointsSettings)
                    {
                        // Each points set has its own bonus and penalty value, looked up by names
                        // derived from that set.
                        BeforeAllPunchesAddManualBonusPenalty(createSplitForAdjustment, points.PointsSetNumber, false, this.Result.Entry.GetManualValue(ManualValuePrototype.FixedNamePointsBonusAdjust(points)) as ManualValueDecimal, "Manual Bonus");
                        BeforeAllPunchesAddManualBonusPenalty(createSplitForAdjustment, points.PointsSetNumber, true, this.Result.Entry.GetManualValue(ManualValuePrototype.FixedNamePointsPenaltyAdjust(points)) as ManualValueDecimal, "Manual Penalty");
                    }
                }

                /// <summary>
                /// retVal is captured by the delegate, so it is non-null on return only if
                /// createSplitForAdjustment has already run the delegate. It is null whenever the
                /// value is missing or zero.
                /// </summary>
                private ResultDetail BeforeAllPunchesAddManualBonusPenalty(CreateSplitForAdjustmentDelegate createSplitForAdjustment, bool isPenalty, ManualValueSeconds manValue, string splitDescription, string customOutputGroup = null)
                {
                    ResultDetail retVal = null;

                    if (manValue != null && manValue.ValueAsTimeSpan != TimeSpan.Zero)
                    {
                        createSplitForAdjustment(this.Result, splitDescription, false,
                            delegate(SplitWorking split)
                            {
                                retVal = new ResultDetail(split, customOutputGroup);
                                // The value's sign is passed through unchanged, and isPenalty
                                // alone decides whether it is stored as bonus or penalty.
                                retVal.AddTime(manValue.ValueAsTimeSpan, isPenalty);
                                split.AddNote(ManualValuePrototype.DisplayDescription(manValue));
                            });
                    }

                    return retVal;
                }

                /// <summary>
                /// Adds the value straight to bonus or penalty points, skipping AddPoints' sign
                /// mapping, so the value is stored exactly as entered.
                /// </summary>
                private void BeforeAllPunchesAddManualBonusPenalty(CreateSplitForAdjustmentDelegate createSplitForAdjustment, int pointsSet, bool isPenalty, ManualValueDecimal manValue, string description)
                {
                    if (manValue != null && manValue.Value != 0)
                    {
                        createSplitForAdjustment(this.Result, description, false,
                            delegate(SplitWorking split)
                            {
                                if (isPenalty)
                                {
                                    new ResultDetail(split).AddPenaltyPoints(pointsSet, manValue.Value);
                                }
                                else
                                {
                                    new ResultDetail(split).AddBonusPoints(pointsSet, manValue.Value);
                                }

                                split.AddNote(ManualValuePrototype.DisplayDescription(manValue));
                            });
                    }
                }

                /// <summary>
                /// A split is invalid for this processor only when NumberPunchedInvalid rejects the
                /// punch against the control's NumberToPunch.
                /// </summary>
                public override bool IsInvalid(CalculatedResult.SplitWorking split)
                {
                    bool isInvalid = false;

                    if (NumberPunchedInvalid(split, split.CourseControl.NumberToPunch))
                    {
                        isInvalid = true;
                    }
                    
                    return isInvalid;
                }

                /// <summary>
                /// For a valid split, scoring happens only on the first visit to a control: score
                /// points go to points set 0 when the course uses the Points method, plus any
                /// visited time bonus. Finish adjustment and missed-control handling follow.
                /// </summary>
                public override void ProcessPunch(CalculatedResult.SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        if (!this.controlsVisited.Contains(split.CourseControl))
                        {
                            if (this.Result.CourseVariant.Course.ResultMethod == ResultMethod.Points)
                            {
                                new ResultDetail(split).AddBonusPoints(0, split.CourseControl.ScorePoints);
                            }

                            if (split.CourseControl.VisitedBonus != null)
                            {
                                new ResultDetail(split).AddBonusTime(split.CourseControl.VisitedBonus.Value);
                            }
                            
                            this.controlsVisited.Add(split.CourseControl);
                        }

                        // Applies the manual finish adjustment only at the finish control and only
                        // when a finish time already exists.
                        if (split.CourseControl.Number == CourseControl.FinishControlNumber && split.FinishTime != null)
                        {
                            ManualValueSeconds manSecondsAdjustFinish = this.Result.Entry.GetManualValue("FinishTimeAdjust") as ManualValueSeconds;

                            if (manSecondsAdjustFinish != null && manSecondsAdjustFinish.ValueAsTimeSpan != TimeSpan.Zero)
                            {
                                split.AddNote("Adjust " + this.Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, manSecondsAdjustFinish.ValueAsTimeSpan));

                                // The new finish time is the current one plus the adjustment, so a
                                // negative adjustment shortens it; for example, 45:00 with -30s
                                // gives 44:30.
                                split.FinishTimeAdjust(split.FinishTime.Value + manSecondsAdjustFinish.ValueAsTimeSpan);
                            }
                        }
                    }

                    // should we disqualify for a missed control?
                    if (split.Punch == null && split.Invalid)
                    {
                        // A missed control is one with no punch that was marked invalid. It
                        // disqualifies except under LiveEventMonitor, and optional and lap
                        // controls never disqualify here.
                        if (this.Result.CourseVariant.Course.ResultMethod != ResultMethod.LiveEventMonitor
                            && (split.CourseControl.ControlType & (ControlType.Optional | ControlType.Lap)) == 0)
                        {
                            new ResultDetail(split).Disqualify(CalculatedResult.DisqReason.MissedControl(split.CourseControl));
                        }

                        // A missed lap control costs its MissedPenalty time instead, when one is
                        // configured.
                        if ((split.CourseControl.ControlType & ControlType.Lap) > 0
                            && split.CourseControl.MissedPenalty != null)
                        {
                            new ResultDetail(split).AddPenaltyTime(split.CourseControl.MissedPenalty.Value);
                        }
                    }
                }
                #endregion
            }

            /// <summary>
            /// Applies when any control of the variant is free-order. It rejects a second visit to
            /// the same free-order control within one section.
            /// </summary>
            private class FreeOrderVisitedResultProcessor : ResultProcessorBase
            {
                List<CourseControl> controlsVisited;

                #region construction

                public FreeOrderVisitedResultProcessor(CalculatedResult.SplitWorking.ResultWorking result) : base(result)
                {
                }
                
                #endregion

                #region local functions

                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl control in this.Result.CourseVariant.Controls)
                        {
                            if ((control.ControlType & ControlType.FreeOrder) > 0)
                            {
                                return true;
                            }
                        }

                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                    this.controlsVisited = new List<CourseControl>();
                }

                /// <summary>
                /// Clearing at each section start means a control visited in one section can be
                /// visited again in a later one.
                /// </summary>
                public override void SectionStart(CourseControl[] sectionControls)
                {
                    base.SectionStart(sectionControls);
                    this.controlsVisited.Clear();
                }

                public override bool IsInvalid(CalculatedResult.SplitWorking split)
                {
                    bool isInvalid = false;

                    // The free-order check is made only on controls flagged FreeOrder.
                    if ((split.CourseControl.ControlType & ControlType.FreeOrder) > 0)
                    {
                        // Rejoin controls and controls with a stage name are not checked. Under
                        // complex scoring both of those settings are overridden: a control is
                        // checked exactly when it carries a visited bonus or non-zero score
                        // points.
                        bool checkPunch = true;

                        if ((split.CourseControl.ControlType & ControlType.Rejoin) > 0)
                        {
                            checkPunch = false;
                        }

                        if (!string.IsNullOrEmpty(split.CourseControl.StageName))
                        {
                            checkPunch = false;
                        }

                        if (this.Result.CourseVariant.Course.ComplexScoring)
                        {
                            checkPunch = split.CourseControl.VisitedBonus != null || split.CourseControl.ScorePoints != 0;
                        }

                        // A repeat visit is noted on the split and marked invalid, so this
                        // processor's ProcessPunch skips it and records nothing.
                        if (checkPunch && this.controlsVisited.Contains(split.CourseControl))
                        {
                            split.AddNote("Already visited");
                            isInvalid = true;
                        }
                    }

                    return isInvalid;
                }

                /// <summary>
                /// Records only valid punches at free-order controls, and each control is recorded
                /// once, so the list holds the distinct controls visited in the current section.
                /// </summary>
                public override void ProcessPunch(CalculatedResult.SplitWorking split)
                {
                    if (!split.Invalid && (split.CourseControl.ControlType & ControlType.FreeOrder) > 0)
                    {
                        if (!this.controlsVisited.Contains(split.CourseControl))
                        {
                            this.controlsVisited.Add(split.CourseControl);
                        }
                    }
                }

                #endregion
            }

            private partial class TimeoutResultProcessor : ResultProcessorBase
            {
                TimeSpan? previousTimeOfDay;
            }

            #endregion
        }

        #endregion
    }
}
