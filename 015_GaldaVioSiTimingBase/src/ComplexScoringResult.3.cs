/*
 * Turns a scored result detail into an export cell, and defines the pieces that compute scoring
 * for one entry from its punches. Per-punch components turn control settings (time, points, manual
 * values, disqualify, fail, timeouts, counts of punches and time-limit bonuses) into ResultDetail
 * records that the caller collects. Components that need revisit rules keep their own visit
 * history, so state is per component instance. A ResultCoordinator holds coordination items keyed
 * by runtime type and number and runs them together. Abstract processor bases hold the owning
 * ComplexScoringResult, provide no-op lifecycle hooks, and convert punch times to times elapsed
 * since the start with timeouts removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// Results look up for complex scoring
    /// </summary>
    public partial class ComplexScoringResult
    {
        private partial class ExportColumnResultDetail : ExportColumn
        {
            /// <summary>
            /// Builds one text cell from the result detail as semicolon-separated parts: the
            /// elapsed time total (if any), then one points total per configured points set that
            /// has a value, then every disqualify reason, then "Fail" if the detail failed.
            /// </summary>
            public override string Value(bool forCsv)
            {
                // With no result detail the cell is blank rather than an error, so columns for
                // lines without a detail still export.
                if (resultDetail == null)
                {
                    return string.Empty;
                }

                // Parts are appended in a fixed order, so an empty list gives an empty string from
                // the join below.
                List<string> values = new List<string>();

                if (resultDetail.TimeTotal != null)
                {
                    TimeSpan value = resultDetail.TimeTotal.Value;
                    // The time total is sign-flipped when negativeTimeTotalAll is set to true or
                    // forceBonusTimePositive is set; a stored total of -2:00 is then shown as
                    // 2:00.
                    if ((negativeTimeTotalAll != null && negativeTimeTotalAll.Value) || forceBonusTimePositive)
                    {
                        value = -value;
                    }

                    // CSV output and display output go through separate combined-event formatters,
                    // so the two outputs can differ for the same value.
                    if (forCsv)
                    {
                        values.Add(course.Event.CombinedEvent.FormatTimespanElapsedForCSV(value));
                    }
                    else
                    {
                        values.Add(course.Event.CombinedEvent.FormatTimespanElapsed(value));
                    }
                }

                if (course.ComplexScoringConfig.PointsSettings != null)
                {
                    // Points sets are visited in configuration order; a set for which the detail
                    // has no total is skipped entirely, so later parts move left instead of
                    // leaving an empty slot.
                    foreach (PointsSettings pointsSettings in course.ComplexScoringConfig.PointsSettings)
                    {
                        decimal? pointsTotal = resultDetail.GetPointsTotal(pointsSettings.PointsSetNumber);
                        if (pointsTotal != null)
                        {
                            if (forCsv)
                            {
                                // CSV gets the raw decimal through ToString, which follows the
                                // current culture, instead of the course's points formatting.
                                values.Add(pointsTotal.Value.ToString());
                            }
                            else
                            {
                                // Display output passes the failed flag and points set number to
                                // the course formatter, so the same number may be shown
                                // differently for a failed detail.
                                values.Add(course.FormatPoints(pointsTotal.Value, resultDetail.Failed, pointsSettings.PointsSetNumber));
                            }
                        }
                    }
                }

                // Disqualify reasons are added as they stand, one part each, after all time and
                // points parts.
                values.AddRange(resultDetail.DisqualifyReasons);

                if (resultDetail.Failed)
                {
                    values.Add("Fail");
                }

                // Example: a time total, 15 points in one set, a "Disq" reason and a failed detail
                // give four parts joined as "time;15;Disq;Fail".
                return string.Join(";", values.ToArray());
            }

            public override decimal? ValueForCombinedResultComplexScoringTotal()
            {
                // This column holds mixed text, so asking for a numeric total always throws
                // instead of returning a number.
                throw new InvalidOperationException("Cannot total result detail column.");
            }

            public override bool RightAlign
            {
                get
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Co-ordinator for result items requiring coordination, for example to apply scoring points or bonuses
        /// </summary>
        public class ResultCoordinator
        {
            /// <summary>
            /// Results coordinator item
            /// </summary>
            public abstract class ResultCoordinatorItemBase
            {
                /// <summary>
                /// Combined with the runtime type of the item, this number forms the item's key in
                /// ResultCoordinator, so two items of the same type need different numbers.
                /// </summary>
                private int number;

                /// <summary>
                /// Coordinate
                /// </summary>
                public abstract void Coordinate();

                /// <summary>
                /// Create Results coordinator item
                /// </summary>
                /// <param name="number"></param>
                public ResultCoordinatorItemBase(int number)
                {
                    this.number = number;
                }

                /// <summary>
                /// Number of this item
                /// </summary>
                public int Number
                {
                    get
                    {
                        return number;
                    }
                }
            }

            /// <summary>
            /// Dictionary key made of a Type and a number; two keys are equal only when both the
            /// type and the number match, and the hash is built from the same two fields so equal
            /// keys hash alike.
            /// </summary>
            private class Key
            {
                private Type type;
                private int number;

                public static bool operator ==(Key x, Key y)
                {
                    // The same reference, including two nulls, is equal; exactly one null is
                    // unequal; otherwise the field comparison decides.
                    if (object.ReferenceEquals(x, y))
                    {
                        return true;
                    }

                    if (object.ReferenceEquals(x, null) || object.ReferenceEquals(y, null))
                    {
                        return false;
                    }

                    return x.Equals(y);
                }

                public static bool operator !=(Key x, Key y)
                {
                    return !(x == y);
                }


                /// <summary>
                /// Create key item
                /// </summary>
                /// <param name="type"></param>
                /// <param name="number"></param>
                public Key(Type type, int number)
                {
                    this.type = type;
                    this.number = number;
                }

                /// <summary>
                /// Test for equality
                /// </summary>
                /// <param name="obj"></param>
                /// <returns></returns>
                public override bool Equals(object obj)
                {
                    if (obj is Key)
                    {
                        // A Key argument goes to the typed comparison; anything else falls back to
                        // object equality, which is reference equality for this class.
                        return Equals(obj as Key);
                    }
                    else
                    {
                        return base.Equals(obj);
                    }
                }

                /// <summary>
                /// Test for equality
                /// </summary>
                /// <param name="other"></param>
                /// <returns></returns>
                public bool Equals(Key other)
                {
                    return this.type == other.type && this.number == other.number;
                }

                /// <summary>
                /// Get hash code
                /// </summary>
                /// <returns></returns>
                public override int GetHashCode()
                {
                    // XOR of the type hash and the number hash; keys differing only in number
                    // usually land in different buckets.
                    return this.type.GetHashCode() ^ this.number.GetHashCode();
                }
            }

            /// <summary>
            /// Holds at most one item per (runtime type, number) pair, as enforced by
            /// Dictionary.Add in AddItem.
            /// </summary>
            private Dictionary<Key, ResultCoordinatorItemBase> items = new Dictionary<Key, ResultCoordinatorItemBase>();

            /// <summary>
            /// Create results coordinator
            /// </summary>
            public ResultCoordinator()
            {

            }

            /// <summary>
            /// True if this object has anything to co-ordinate, otherwise false
            /// </summary>
            public bool HasItems
            {
                get
                {
                    return this.items.Count > 0;
                }
            }

            /// <summary>
            /// Get coordinator item
            /// </summary>
            /// <typeparam name="T"></typeparam>
            /// <param name="number"></param>
            /// <returns></returns>
            public T GetItem<T>(int number) where T : ResultCoordinatorItemBase
            {
                // The key uses typeof(T) exactly, so an item stored as a subclass of T is not
                // found by asking for T; a match that is not a T still comes back as null through
                // the as-cast.
                Key key = new Key(typeof(T), number);

                if (this.items.ContainsKey(key))
                {
                    return this.items[key] as T;
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Add item
            /// </summary>
            /// <param name="item"></param>
            public void AddItem(ResultCoordinatorItemBase item)
            {
                // The key is built from the item's actual runtime type; adding a second item with
                // the same type and number makes Dictionary.Add throw ArgumentException.
                this.items.Add(new Key(item.GetType(), item.Number), item);
            }

            /// <summary>
            /// Coordinate
            /// </summary>
            public void Coordinate()
            {
                // Each stored item is coordinated once; Dictionary enumeration order is not
                // guaranteed, so items should not rely on running before or after one another.
                foreach (ResultCoordinatorItemBase item in this.items.Values)
                {
                    item.Coordinate();
                }
            }
        }

        /// <summary>
        /// Common base for the scoring components and processors below; it has no state and only a
        /// protected constructor.
        /// </summary>
        private abstract class ResultComponentBase
        {
            protected ResultComponentBase()
            {
            
            }
        }

        private static partial class ResultProcessorContainer
        {
            private class TimeoutComponent : ResultComponentBase
            {
                /// <summary>
                /// Open timeouts keyed by timeout number, holding the time the start control was
                /// punched; an entry exists only between a start and its matching end.
                /// </summary>
                private Dictionary<int, TimeSpan> timeoutStartTimes = new Dictionary<int, TimeSpan>();

                public void ProcessTimeoutStart(TimeoutStartControl startControl, TimeSpan? time)
                {
                    if (time != null)
                    {
                        // A repeated start for the same timeout number overwrites the earlier
                        // start time, so the latest start wins; a null time leaves any existing
                        // start untouched.
                        if (!timeoutStartTimes.ContainsKey(startControl.TimeoutNumber))
                        {
                            timeoutStartTimes.Add(startControl.TimeoutNumber, time.Value);
                        }
                        else
                        {
                            timeoutStartTimes[startControl.TimeoutNumber] = time.Value;
                        }
                    }
                }

                public TimeSpan? ProcessTimeoutEnd(TimeoutEndControl endControl, TimeSpan? time)
                {
                    // No time, or an end with no open start for that number, yields no timeout
                    // instead of a zero timeout.
                    if (time == null || !timeoutStartTimes.ContainsKey(endControl.TimeoutNumber))
                    {
                        return null;
                    }

                    // Example: start at 10:00:00 and end at 10:04:30 give 4:30; with a limit of
                    // 3:00 the result is capped at 3:00 below.
                    TimeSpan timeout = time.Value - timeoutStartTimes[endControl.TimeoutNumber];

                    if (endControl.TimeoutLimit != null)
                    {
                        // The limit caps only long timeouts; a negative span from an end earlier
                        // than its start is returned unchanged.
                        if (timeout > endControl.TimeoutLimit.Value)
                        {
                            timeout = endControl.TimeoutLimit.Value;
                        }
                    }

                    // The start is consumed, so a second end for the same number without a new
                    // start returns null.
                    timeoutStartTimes.Remove(endControl.TimeoutNumber);
                    return timeout;
                }
            }

            private class VisitedBeforeComponent : ResultComponentBase
            {
                private List<CourseControl> controlsVisited = new List<CourseControl>();

                /// <summary>
                /// A null control is never counted as visited, which lets callers pass null for
                /// bonuses that are not tied to a control.
                /// </summary>
                public bool VisitedBefore(CourseControl control)
                {
                    if (control == null)
                    {
                        return false;
                    }

                    // List.Contains compares with the control's Equals and scans the whole list,
                    // so the cost grows with the number of controls visited.
                    return this.controlsVisited.Contains(control);
                }

                public void AddControlVisit(CourseControl control)
                {
                    // Each control is stored once; null is ignored, so null controls never appear
                    // in the count below.
                    if (control != null && !this.controlsVisited.Contains(control))
                    {
                        this.controlsVisited.Add(control);
                    }
                }

                public int NumControlsVisited
                {
                    get
                    {
                        return controlsVisited.Count;
                    }
                }
            }

            private class TimeControlResultComponent : ResultComponentBase
            {
                /// <summary>
                /// Each instance keeps its own visit history, so revisits are only detected among
                /// punches handled by this same component.
                /// </summary>
                VisitedBeforeComponent visitedBeforeComponent = new VisitedBeforeComponent();

                public ResultDetail ProcessPunch(ComplexScoringResult result, ResultLine line, CourseControl control, TimeControl timeControl)
                {
                    ResultDetail resultDetail = new ResultDetail(result, line);

                    // A revisit of a control that does not allow revisits only adds a note;
                    // nothing is applied, but the detail is still returned and still joins any
                    // custom output group.
                    if (visitedBeforeComponent.VisitedBefore(control) && !timeControl.AllowRevisit)
                    {
                        line.AddNote("Visited before");
                    }
                    else if (timeControl.IsPenalty || !result.ResultDetailTotals.LostAllBonus)
                    {
                        // Penalties always apply, while bonuses are skipped once all bonus has
                        // been lost; the control counts as visited only when its time was actually
                        // applied.
                        resultDetail.AddTime(timeControl.Time, timeControl.IsPenalty);
                        visitedBeforeComponent.AddControlVisit(control);
                    }

                    if (!string.IsNullOrEmpty(timeControl.CustomOutputGroup))
                    {
                        // The detail is added to its custom output group whether or not time was
                        // applied, so the group also sees empty details for blocked revisits.
                        result.customOutputGroups[timeControl.CustomOutputGroup].Add(resultDetail);
                    }

                    return resultDetail;
                }
            }

            private class PointsControlResultComponent : ResultComponentBase
            {
                // visited list
                private List<PointsControl> visitedList = new List<PointsControl>();

                public bool IsInvalid(ResultLine line, PointsControl pointsControl)
                {
                    bool invalid = false;

                    // Revisits of a control whose Revisits setting is not Allowed get a note; only
                    // NotAllowed makes the punch invalid, so any other setting gives a note while
                    // the punch stays valid.
                    if (this.visitedList.Contains(pointsControl) && pointsControl.Revisits != RevisitType.Allowed)
                    {
                        line.AddNote("Visited before");
                        if (pointsControl.Revisits == RevisitType.NotAllowed)
                        {
                            invalid = true;
                        }
                    }

                    return invalid;
                }

                public ResultDetail ProcessPunch(ComplexScoringResult result, ResultLine line, PointsControl pointsControl, decimal? extraMultiplier = null, bool applyIfLostAllBonus = false)
                {
                    // apply points unless this is a re-visit and it's not allowed
                    ResultDetail resultDetail = new ResultDetail(result, line);

                    // Points apply on a first visit, or on any visit when revisits are Allowed;
                    // other revisits return an empty detail.
                    if (!this.visitedList.Contains(pointsControl) || pointsControl.Revisits == RevisitType.Allowed)
                    {
                        // Example: 10 points with multiplier 2 give 20; an extra multiplier of 1.5
                        // makes it 30.
                        decimal points = PointsValue(pointsControl);
                        if (extraMultiplier != null)
                        {
                            points *= extraMultiplier.Value;
                        }
                        // Negative points (penalties) always apply; positive points are dropped
                        // after all bonus is lost unless the caller passes applyIfLostAllBonus.
                        if (points < 0m || !result.ResultDetailTotals.LostAllBonus || applyIfLostAllBonus)
                        {
                            resultDetail.AddPoints(pointsControl.PointsSetNumber, points);

                            // The control is recorded as visited only when its points were
                            // applied, so points dropped after losing all bonus do not make a
                            // later visit count as a revisit.
                            if (!this.visitedList.Contains(pointsControl))
                            {
                                this.visitedList.Add(pointsControl);
                            }
                        }
                    }

                    return resultDetail;
                }

                public decimal PointsValue(PointsControl pointsControl)
                {
                    // Points value before any extra multiplier, e.g. 5 points with multiplier 3
                    // give 15.
                    return pointsControl.Points * pointsControl.Multiplier;
                }
            }

            private class ManualTimeControlResultComponent : ResultComponentBase
            {
                VisitedBeforeComponent visitedBeforeComponent = new VisitedBeforeComponent();

                public ResultDetail ProcessPunch(ComplexScoringResult result, ResultLine line, CourseControl control, ManualTimeControl timeControl)
                {
                    ResultDetail resultDetail = new ResultDetail(result, line);

                    // Revisits of a control that does not allow them only add a note; unlike timed
                    // controls, the time from a manual value is added here even after all bonus is
                    // lost.
                    if (visitedBeforeComponent.VisitedBefore(control) && !timeControl.AllowRevisit)
                    {
                        line.AddNote("Visited before");
                    }
                    else
                    {
                        // The time comes from the entry's manual value and is added as bonus time,
                        // and the control is then marked visited.
                        TimeSpan timeValue = this.TimeValue(result, timeControl);
                        resultDetail.AddBonusTime(timeValue);
                        visitedBeforeComponent.AddControlVisit(control);
                    }
                
                    return resultDetail;
                }

                public TimeSpan TimeValue(ComplexScoringResult result, ManualTimeControl timeControl)
                {
                    // The manual value is read by the configured field and must be a seconds
                    // value; a missing value or one of another kind counts as zero time.
                    ManualValue.ManualValueSeconds manualValue = result.entry.GetManualValue(timeControl.ManualValueFieldForTime) as ManualValue.ManualValueSeconds;
                    if (manualValue != null)
                    {
                        return manualValue.ValueAsTimeSpan;
                    }
                    else
                    {
                        return TimeSpan.Zero;
                    }
                }
            }

            private class ManualPointsControlResultComponent : ResultComponentBase
            {
                VisitedBeforeComponent visitedBeforeComponent = new VisitedBeforeComponent();

                public ResultDetail ProcessPunch(ComplexScoringResult result, ResultLine line, CourseControl control, ManualPointsControl pointsControl)
                {
                    // apply points unless this is a re-visit and it's not allowed
                    ResultDetail resultDetail = new ResultDetail(result, line);

                    // Same revisit rule as the manual time component; points are added without any
                    // lost-all-bonus check.
                    if (visitedBeforeComponent.VisitedBefore(control) && !pointsControl.AllowRevisit)
                    {
                        line.AddNote("Visited before");
                    }
                    else
                    {
                        decimal points = PointsValue(result, pointsControl);
                        resultDetail.AddPoints(pointsControl.PointsSetNumber, points);
                        visitedBeforeComponent.AddControlVisit(control);
                    }

                    return resultDetail;
                }

                public decimal PointsValue(ComplexScoringResult result, ManualPointsControl pointsControl)
                {
                    ManualValue.ManualValueDecimal manualValue = result.entry.GetManualValue(pointsControl.ManualValueFieldForPoints) as ManualValue.ManualValueDecimal;
                    if (manualValue != null)
                    {
                        // Example: a manual value of 7.5 with multiplier 2 gives 15 points; a
                        // missing or non-decimal value gives 0 whatever the multiplier.
                        return manualValue.Value * pointsControl.Multiplier;
                    }
                    else
                    {
                        return 0m;
                    }
                }
            }

            private class BonusPenaltyTimeOrPointsResultComponent : ResultComponentBase
            {
                /// <summary>
                /// These two components keep their visit history per instance of this class, so
                /// each owner of a BonusPenaltyTimeOrPointsResultComponent tracks revisits
                /// separately.
                /// </summary>
                TimeControlResultComponent timeControlComponent = new TimeControlResultComponent();
                PointsControlResultComponent pointsControlComponent = new PointsControlResultComponent();

                public ResultDetailTotal ProcessPunch(ComplexScoringResult result, ResultLine line, CourseControl control, BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPoints, decimal? extraMultiplier = null)
                {
                    // Details are collected in a fixed order: time, then each points entry in
                    // configuration order, then disqualify, then fail; all are wrapped in one
                    // total.
                    List<ResultDetailBase> resultDetails = new List<ResultDetailBase>();

                    if (bonusPenaltyTimeOrPoints.TimeControl != null)
                    {
                        // Any of the four parts may be absent; with none set the returned total
                        // has no details.
                        resultDetails.Add(timeControlComponent.ProcessPunch(result, line, control, bonusPenaltyTimeOrPoints.TimeControl));
                    }

                    if (bonusPenaltyTimeOrPoints.PointsControl != null)
                    {
                        foreach (PointsControl points in bonusPenaltyTimeOrPoints.PointsControl)
                        {
                            // The optional extra multiplier is applied to every points entry of
                            // this bonus or penalty.
                            resultDetails.Add(pointsControlComponent.ProcessPunch(result, line, points, extraMultiplier));
                        }
                    }

                    if (bonusPenaltyTimeOrPoints.Disqualify != null)
                    {
                        string disqualifyReason = bonusPenaltyTimeOrPoints.Disqualify.Reason;
                        if (string.IsNullOrEmpty(disqualifyReason))
                        {
                            // An empty or missing reason falls back to "Disq", so the exported
                            // reason is never blank.
                            disqualifyReason = "Disq";
                        }
                        ResultDetail resultDetail = new ResultDetail(result, line);
                        resultDetail.Disqualify(disqualifyReason);
                        resultDetails.Add(resultDetail);
                    }

                    if (bonusPenaltyTimeOrPoints.Fail != null)
                    {
                        string failureNote = bonusPenaltyTimeOrPoints.Fail.Note;
                        if (string.IsNullOrEmpty(failureNote))
                        {
                            // An empty or missing note falls back to "Failed"; the note is added
                            // to the line and a separate detail carries the failed flag.
                            failureNote = "Failed";
                        }
                        line.AddNote(failureNote);
                        ResultDetail resultDetail = new ResultDetail(result, line);
                        resultDetail.Fail();
                        resultDetails.Add(resultDetail);
                    }

                    return new ResultDetailTotal(result, resultDetails.ToArray());
                }
            }

            private class NumberPunchedBonusPenaltyResultComponent : ResultComponentBase
            {
                BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();

                public ResultDetailBase ProcessPunch(ComplexScoringResult result, ResultLine line, CourseControl control, int numValidPunches, NumberPunchedBonusPenalty[] numberPunchedBonusPenalties)
                {
                    List<ResultDetailBase> resultDetails = new List<ResultDetailBase>();

                    // Each rule is checked independently, so several rules can apply to the same
                    // punch count and all their results are added.
                    foreach (NumberPunchedBonusPenalty numberPunchedBonusPenalty in numberPunchedBonusPenalties)
                    {
                        bool applies = false;
                        switch (numberPunchedBonusPenalty.ItemElementName)
                        {
                            case ItemChoiceType.NumberMissed:
                                // NumberMissed compares the count of cardNumbers minus valid
                                // punches with the rule's number; for example 12 entries and 9
                                // valid punches match a rule of 3.
                                if (result.cardNumbers.Length - numValidPunches == numberPunchedBonusPenalty.Item)
                                {
                                    applies = true;
                                }
                                break;
                            case ItemChoiceType.NumberPunched:
                                // NumberPunched matches only the exact count; any other item kind
                                // leaves the rule unapplied.
                                if (numValidPunches == numberPunchedBonusPenalty.Item)
                                {
                                    applies = true;
                                }
                                break;
                        }

                        if (applies)
                        {
                            // Matching rules reuse one shared bonus component, so revisit tracking
                            // spans all of them.
                            resultDetails.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(result, line, control, numberPunchedBonusPenalty.BonusPenaltyTimeOrPoints));
                        }
                    }

                    return new ResultDetailTotal(result, resultDetails.ToArray());
                }
            }

            private class TimeLimitBonusOrPenaltyResultComponent : ResultComponentBase
            {
                BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();

                /// <summary>
                /// Supplies the points total (bonusOnly false) or the bonus points (bonusOnly true)
                /// for a points set, used by lose-bonus and percentage rules.
                /// </summary>
                public delegate decimal GetPointsAccruedDuringTimeLimitDelegate(int pointsSetNumber, bool bonusOnly);

                public ResultDetailTotal ApplyBonusesOrPenalties(ComplexScoringResult result, ResultLine line, TimeLimitBonusOrPenalty[] bonusesOrPens, TimeSpan timeTaken, TimeSpan timeLimit, GetPointsAccruedDuringTimeLimitDelegate getPointsAccruedDuringTimeLimitDelegate = null)
                {
                    if (getPointsAccruedDuringTimeLimitDelegate == null)
                    {
                        // Without a delegate, the amounts come from the result's current detail
                        // totals, with a missing value treated as 0.
                        getPointsAccruedDuringTimeLimitDelegate =
                            ((pointsSetNumber, bonusOnly) =>
                            {
                                if (bonusOnly)
                                {
                                    return result.ResultDetailTotals.GetPointsBonus(pointsSetNumber) ?? 0m;
                                }
                                else
                                {
                                    return result.ResultDetailTotals.GetPointsTotal(pointsSetNumber) ?? 0m;
                                }
                            });
                    }

                    List<ResultDetailBase> resultDetails = new List<ResultDetailBase>();

                    // Whole seconds between time taken and limit, in either direction; e.g. 61:30
                    // taken against a 60:00 limit gives 90, and 58:15 gives 105.
                    int secondsForBonus = (int)Math.Floor(Math.Abs((timeTaken - timeLimit).TotalSeconds));
                    foreach (TimeLimitBonusOrPenalty bonusOrPenalty in bonusesOrPens)
                    {
                        bool applyAtAll = false;
                        // Bonuses need a time under the limit and penalties a time over it; a time
                        // exactly on the limit applies neither.
                        if (bonusOrPenalty.IsBonus)
                        {
                            if (timeTaken < timeLimit)
                            {
                                applyAtAll = true;
                            }
                        }
                        else
                        {
                            if (timeTaken > timeLimit)
                            {
                                applyAtAll = true;
                            }
                        }

                        // A rule applies only once the distance reaches its FromSeconds start.
                        if (applyAtAll && secondsForBonus >= bonusOrPenalty.FromSeconds)
                        {
                            int numBonusesOrPens = 1;
                            int secondsForBonusToUse = secondsForBonus;
                            if (bonusOrPenalty.ToSeconds != null)
                            {
                                // ToSeconds caps the seconds that count, so time beyond it adds no
                                // further repetitions.
                                if (bonusOrPenalty.ToSeconds.Value < secondsForBonus)
                                {
                                    secondsForBonusToUse = bonusOrPenalty.ToSeconds.Value;
                                }
                            }
                            if (bonusOrPenalty.IntervalSeconds != null)
                            {
                                // Integer division counts whole intervals past FromSeconds;
                                // penalties add one for the first interval. Example: 90 s over,
                                // from 1, interval 60: (90-1)/60 = 1, plus 1 gives 2 penalties; a
                                // 105 s bonus from 0, interval 60 gives 1.
                                numBonusesOrPens = (secondsForBonusToUse - bonusOrPenalty.FromSeconds) / bonusOrPenalty.IntervalSeconds.Value;
                                if (!bonusOrPenalty.IsBonus)
                                {
                                    numBonusesOrPens++;
                                }
                            }

                            // Every part of the rule is applied once per repetition; with an
                            // interval present and fewer seconds than a full bonus interval the
                            // count is 0 and nothing is added.
                            for (int i = 0; i < numBonusesOrPens; i++)
                            {
                                if (bonusOrPenalty.BonusPenaltyTimeOrPoints != null)
                                {
                                    // No control is passed, so the time part is never recorded as
                                    // a visit, while its points entries are still tracked by
                                    // PointsControl.
                                    resultDetails.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(result, line, null, bonusOrPenalty.BonusPenaltyTimeOrPoints));
                                }

                                if (bonusOrPenalty.LoseAllBonusPoints != null)
                                {
                                    // The note is added once per repetition, before the per-set
                                    // adjustments.
                                    line.AddNote("Lose all");
                                    foreach (LoseAllBonusPoints loseBonusPoints in bonusOrPenalty.LoseAllBonusPoints)
                                    {
                                        ResultDetail resultDetail = new ResultDetail(result, line);
                                        if (loseBonusPoints.LoseBonusFromInsideTimeLimitOnly)
                                        {
                                            // Removes only the bonus earned inside the time limit
                                            // by adding its negative; lost-all-bonus is not set
                                            // here, so later bonuses still count.
                                            resultDetail.AddPoints(loseBonusPoints.PointsSetNumber, -getPointsAccruedDuringTimeLimitDelegate(loseBonusPoints.PointsSetNumber, true));
                                        }
                                        else
                                        {
                                            // Otherwise all bonus recorded so far in the set is
                                            // removed, e.g. 30 bonus points give -30, and the
                                            // lost-all-bonus flag then blocks later positive
                                            // bonuses.
                                            resultDetail.AddPoints(loseBonusPoints.PointsSetNumber, -(result.ResultDetailTotals.GetPointsBonus(loseBonusPoints.PointsSetNumber) ?? 0m));
                                            resultDetail.LoseAllBonus();
                                        }
                                        resultDetails.Add(resultDetail);
                                    }
                                }

                                if (bonusOrPenalty.ZeroPoints != null)
                                {
                                    line.AddNote("Lose all");
                                    foreach (ZeroPoints zeroPoints in bonusOrPenalty.ZeroPoints)
                                    {
                                        // Cancels both the recorded bonus and the line's own
                                        // points for the set; e.g. bonus 30 and line total 5 give
                                        // -35.
                                        decimal add = 0m - (result.ResultDetailTotals.GetPointsBonus(zeroPoints.PointsSetNumber) ?? 0m) - (line.ResultDetail.GetPointsTotal(zeroPoints.PointsSetNumber) ?? 0m);
                                        ResultDetail resultDetail = new ResultDetail(result, line);
                                        if (add != 0m)
                                        {
                                            resultDetail.AddPoints(zeroPoints.PointsSetNumber, add);
                                        }
                                        // An empty detail is still added when nothing needs
                                        // removing, so the lost-all-bonus flag can still be set.
                                        if (zeroPoints.SetLostAllBonus)
                                        {
                                            resultDetail.LoseAllBonus();
                                        }
                                        resultDetails.Add(resultDetail);
                                    }
                                }

                                if (bonusOrPenalty.PointsPercentage != null)
                                {
                                    foreach (PointsPercentage pointsPercentage in bonusOrPenalty.PointsPercentage)
                                    {
                                        // Percentage of the points from the delegate, rounded to
                                        // whole points away from zero; e.g. 25% of 47 is 11.75,
                                        // giving 12, and -10% of 45 is -4.5, giving -5.
                                        decimal add = Math.Round(getPointsAccruedDuringTimeLimitDelegate(pointsPercentage.PointsSetNumber, pointsPercentage.BonusOnly) * (pointsPercentage.Percentage / 100m), MidpointRounding.AwayFromZero);
                                        ResultDetail resultDetail = new ResultDetail(result, line);
                                        resultDetail.AddPoints(pointsPercentage.PointsSetNumber, add);
                                        resultDetails.Add(resultDetail);
                                    }
                                }
                            }
                        }
                    }

                    return new ResultDetailTotal(result, resultDetails.ToArray());
                }

                /// <summary>
                /// Keeps only the bonuses (true) or only the penalties (false), in their original
                /// order; an empty input gives an empty array.
                /// </summary>
                public TimeLimitBonusOrPenalty[] FilterBonusOrPenalties(TimeLimitBonusOrPenalty[] bonusOrPenalties, bool bonuses)
                {
                    List<TimeLimitBonusOrPenalty> result = new List<TimeLimitBonusOrPenalty>();

                    foreach (TimeLimitBonusOrPenalty tlBonOrPen in bonusOrPenalties)
                    {
                        if (tlBonOrPen.IsBonus == bonuses)
                        {
                            result.Add(tlBonOrPen);
                        }
                    }

                    return result.ToArray();
                }
            }

            private partial class OpenBandResultComponent : ResultComponentBase
            {
                /// <summary>
                /// Null until SetOffset is called; there is no way to clear it back to null.
                /// </summary>
                private TimeSpan? offset = null;

                public void SetOffset(TimeSpan offset)
                {
                    this.offset = offset;
                }

                public TimeSpan? Offset
                {
                    get
                    {
                        return offset;
                    }
                }
            }
        }

        private abstract class ResultProcessorBase : ResultComponentBase
        {
            /// <summary>
            /// The result being scored; shared with subclasses through Result and used by the punch
            /// time adjustments.
            /// </summary>
            private ComplexScoringResult result;

            /// <summary>
            /// Lets the caller decide whether this processor takes part for the current
            /// configuration.
            /// </summary>
            public abstract bool ProcessorApplies { get; }

            public ResultProcessorBase(ComplexScoringResult result)
            {
                this.result = result;
            }

            protected ComplexScoringResult Result
            {
                get
                {
                    return result;
                }
            }

            /// <summary>
            /// Each processor must set up its own state.
            /// </summary>
            public abstract void InitaliseStorage();

            /// <summary>
            /// The hooks below do nothing by default, so subclasses override only the steps they
            /// need.
            /// </summary>
            public virtual void AfterPunchAdded(CourseControl courseControl, ResultLine resultLine)
            {

            }

            public virtual void AfterAllPunches()
            {

            }

            public virtual void PreCalcFinalResult()
            {

            }

            public virtual void CalcFinalResult()
            {

            }

            /// <summary>
            /// Defaults to no footer rows rather than null, so callers can iterate it directly.
            /// </summary>
            public virtual string[][] PrintFooter
            {
                get
                {
                    return new string[0][];
                }
            }

            /// <summary>
            /// Returns null by default, meaning the processor has no testing data.
            /// </summary>
            public virtual CSV TestingDataDump()
            {
                return null;
            }

            /// <summary>
            /// Defaults to an empty array so callers can concatenate columns from all processors
            /// without null checks.
            /// </summary>
            public virtual ExportColumn[] ExportColumns
            {
                get
                {
                    return new ExportColumn[0];
                }
            }
        }
        
        /// <summary>
        /// Processor variant whose punch times are non-nullable and whose ProcessPunch both judges
        /// and applies a punch.
        /// </summary>
        private abstract class ResultProcessorBaseOld : ResultProcessorBase
        {
            public ResultProcessorBaseOld(ComplexScoringResult result)
                : base(result)
            {
            }

            /// <summary>
            /// Processors of this kind need no storage set up in advance.
            /// </summary>
            public override void InitaliseStorage()
            {
                // nothing starting off with
            }

            protected TimeSpan MaxPunchTime(TeamPunch punch, bool timeOfDay = false)
            {
                // The combined punch time must have a value here; Nullable.Value throws
                // InvalidOperationException when it does not.
                return AdjustPunchTime(punch.CombinedPunchTime(new CombinedPunchMinMax(true, false)).Time.Value, timeOfDay);
            }

            protected TimeSpan DefaultPunchTime(TeamPunch punch, bool timeOfDay = false)
            {
                // Which punch times are combined depends on the punch's control, through
                // CreateMinMax.
                return AdjustPunchTime(punch.CombinedPunchTime(CombinedPunchMinMax.CreateMinMax(punch.Control)).Time.Value, timeOfDay);
            }

            protected TimeSpan MinPunchTime(TeamPunch punch, bool timeOfDay = false)
            {
                // Same as the above but passing (true, true) to the min-max setting.
                return AdjustPunchTime(punch.CombinedPunchTime(new CombinedPunchMinMax(true, true)).Time.Value, timeOfDay);
            }

            protected TimeSpan AdjustPunchTime(TimeSpan input, bool timeOfDay)
            {
                // Converts a time of day into elapsed race time: the total timeout is subtracted,
                // then the start time when one is set; e.g. a 10:45:00 punch, 10:00:00 start and
                // 5:00 of timeouts give 40:00.
                TimeSpan result = input;
                if (!timeOfDay)
                {
                    result -= this.Result.totalTimeout;
                    if (this.Result.startTime != null)
                    {
                        result -= this.Result.StartTime.Value;
                    }
                }
                return result;
            }

            /// <summary>
            /// Receives whether an earlier check already found the punch invalid and returns a bool
            /// for the caller.
            /// </summary>
            public abstract bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid);
        }

        /// <summary>
        /// Processor variant whose punch times may be absent and whose checking and applying are
        /// split into two calls.
        /// </summary>
        private abstract class ResultProcessorBaseNew : ResultProcessorBase
        {
            public ResultProcessorBaseNew(ComplexScoringResult result)
                : base(result)
            {
            }

            /// <summary>
            /// Each of these returns null when the punch has no usable combined time instead of
            /// throwing.
            /// </summary>
            protected TimeSpan? MaxPunchTime(TeamPunch punch, bool timeOfDay = false)
            {
                return AdjustPunchTime(punch.CombinedPunchTime(new CombinedPunchMinMax(true, false)), timeOfDay);
            }

            protected TimeSpan? DefaultPunchTime(TeamPunch punch, bool timeOfDay = false)
            {
                return AdjustPunchTime(punch.CombinedPunchTime(CombinedPunchMinMax.CreateMinMax(punch.Control)), timeOfDay);
            }

            protected TimeSpan? MinPunchTime(TeamPunch punch, bool timeOfDay = false)
            {
                return AdjustPunchTime(punch.CombinedPunchTime(new CombinedPunchMinMax(true, true)), timeOfDay);
            }

            protected TimeSpan? AdjustPunchTime(CombinedPunchTime input, bool timeOfDay)
            {
                // A missing combined time or a combined time without a value both give null, and
                // null skips all adjustment.
                if (input == null) return null;
                TimeSpan? result = input.Time;
                if (result != null)
                {
                    if (!timeOfDay)
                    {
                        // Same conversion as the older variant: timeouts and then the start time,
                        // when set, are subtracted unless time of day is wanted.
                        result = result - this.Result.totalTimeout;
                        if (this.Result.startTime != null)
                        {
                            result = result - this.Result.StartTime.Value;
                        }
                    }
                }
                return result;
            }

            /// <summary>
            /// IsInvalid judges a punch and ProcessPunch applies it, receiving that verdict, so a
            /// subclass can add notes or skip scoring for invalid punches.
            /// </summary>
            public abstract bool IsInvalid(ResultLine line, TeamPunch punch);
            public abstract void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid);
        }
    }
}
