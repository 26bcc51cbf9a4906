/*
 * Builds parts of calculated complex-scoring results: processors that add notes, footer lines and
 * export columns, a coordinator that links components across several results, export columns for
 * result details, and a printed team result sheet. Each processor wraps one ResultWorking and
 * overrides only the hooks of ResultProcessorBase it needs; the base supplies no-op or empty
 * defaults. The coordinator stores items keyed by their runtime type and number, and passes each
 * item only the registered components whose result is in the array it is given. The team sheet
 * takes its splits, competitors and footer lines at construction, and its group lays these out as
 * columns and rows.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.SiTimingBase.ManualValue;
using static GaldaVio.Base.StandardFormatPrintJob;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            private partial class CustomOutputControlResultProcessor : CalculatedResult.ResultProcessorBase
            {
                /// <summary>
                /// Uses the configured label as the title when it is non-empty. Otherwise the title
                /// is the prefix, a space and the event's short name for the control; for example,
                /// prefix "Split" gives "Split " followed by that short name.
                /// </summary>
                private string ExportColumnTitle(CourseControl control, GaldaVio.SiTimingBase.ComplexScoringConfig.CustomOutputControl customOutputControl, string defaultPrefix)
                {
                    if (!string.IsNullOrEmpty(customOutputControl.Label))
                    {
                        return customOutputControl.Label;
                    }
                    return defaultPrefix + " " + Result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameShort(control);
                }
            }

            private class ManualValuePrintResultProcessor : CalculatedResult.ResultProcessorBase
            {
                public ManualValuePrintResultProcessor(CalculatedResult.SplitWorking.ResultWorking result) : base(result)
                {
                }

                /// <summary>
                /// True as soon as any control of the course variant has a PrintManualValue
                /// setting, so the processor is used when at least one control prints a manual
                /// value.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl courseControl in Result.CourseVariant.Controls)
                        {
                            if (courseControl.ComplexScoringConfig.PrintManualValue != null)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                }

                public override bool IsInvalid(CalculatedResult.SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                /// Controls without a PrintManualValue setting get no note. For the others, the
                /// entry's manual value is looked up by the configured field name and added to the
                /// split as a display-format string.
                /// </summary>
                public override void ProcessPunch(CalculatedResult.SplitWorking split)
                {
                    if (split.CourseControl.ComplexScoringConfig.PrintManualValue != null)
                    {
                        IManualValue manualValue = Result.Entry.GetManualValue(split.CourseControl.ComplexScoringConfig.PrintManualValue.ManualValueFieldName);
                        // When the entry holds no value for the field, the configured
                        // missing-value note is added in its place and formatting is skipped.
                        if (manualValue == null)
                        {
                            split.AddNote(split.CourseControl.ComplexScoringConfig.PrintManualValue.ValueMissingNote);
                            return;
                        }
                        split.AddNote(manualValue.StringValue(TimeFormatType.Display, Result.CourseVariant.Course.Event, false));
                    }
                }
            }

            /// <summary>
            /// Adds the window in which the next event may start, counted from this result's
            /// finish, to the printed footer and to the export columns. It adds nothing to
            /// individual splits.
            /// </summary>
            private class NextEventStartTimeResultProcessor : CalculatedResult.ResultProcessorBase
            {
                public NextEventStartTimeResultProcessor(CalculatedResult.SplitWorking.ResultWorking result) : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        // The processor applies only when the course has a
                        // NextEventStartTimeRange. PrintFooter and StartTimeRange read that range
                        // without a null check, so they depend on this test.
                        return Result.CourseVariant.Course.ComplexScoringConfig.NextEventStartTimeRange != null;
                    }
                }

                public override void InitaliseStorage()
                {
                }

                public override bool IsInvalid(CalculatedResult.SplitWorking split)
                {
                    return false;
                }

                public override void ProcessPunch(CalculatedResult.SplitWorking split)
                {
                }

                /// <summary>
                /// Always returns two elements: the earliest and then the latest start time. The
                /// callers depend on this order and length.
                /// </summary>
                private TimeSpan?[] StartTimeRange(CalculatedResult.SplitTotal splitTotal)
                {
                    // Without a start time or a finish time no window can be worked out, so both
                    // ends are null and are shown blank rather than leaving out the columns or
                    // footer text.
                    if (Result.StartTime == null || splitTotal.FinishTime == null)
                    {
                        return new TimeSpan?[]
                        {
                            null,
                            null
                        };
                    }
                    // Start plus finish gives the finish as a time of day. For example, start
                    // 10:00:00 and finish 1:05:00 give 11:05:00; with an earliest offset of
                    // 0:30:00 and a latest of 1:00:00, the window is 11:35:00 to 12:05:00.
                    TimeSpan v = Result.StartTime.Value + splitTotal.FinishTime.Value;
                    return new TimeSpan?[]
                    {
                        v + Result.CourseVariant.Course.ComplexScoringConfig.NextEventStartTimeRange.EarliestAfterFinish,
                        v + Result.CourseVariant.Course.ComplexScoringConfig.NextEventStartTimeRange.LatestAfterFinish
                    };
                }

                /// <summary>
                /// Keeps the footer lines of the base class, adds a blank line, then one large
                /// line: the range label, a space, and the two ends formatted as times of day and
                /// joined by "-".
                /// </summary>
                public override CalculatedResult.FooterLine[] PrintFooter(CalculatedResult.SplitTotal splitTotal)
                {
                    return new List<CalculatedResult.FooterLine>(base.PrintFooter(splitTotal))
                    {
                        CalculatedResult.FooterLine.Blank,
                        CalculatedResult.FooterLine.Single(Result.CourseVariant.Course.ComplexScoringConfig.NextEventStartTimeRange.Label + " " + CommonFunctions.GenericJoin<TimeSpan?>("-", this.StartTimeRange(splitTotal), (TimeSpan? startTime) => Result.CourseVariant.Course.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, startTime, false)), true)
                    }.ToArray();
                }

                /// <summary>
                /// Adds two time-of-day columns after those of the base class. The counter names
                /// them "Next Event Start Time1" for the earliest and "Next Event Start Time2" for
                /// the latest, in the order StartTimeRange returns.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entryEvent, CalculatedResult.SplitTotal splitTotal)
                {
                    List<ExportColumn> list = new List<ExportColumn>(base.ExportColumns(entryEvent, splitTotal));
                    int num = 1;
                    foreach (TimeSpan? time in this.StartTimeRange(splitTotal))
                    {
                        list.Add(new ExportColumnTimeOfDay(Result.CourseVariant.Course, entryEvent, time, "Next Event Start Time" + num));
                        num++;
                    }
                    return list.ToArray();
                }
            }
        }

        /// <summary>
        /// Base for result components that take part in coordination. It stores the ResultWorking
        /// it belongs to so that coordinator items can match components to results.
        /// </summary>
        private abstract class ResultComponentCoordinatedBase : CalculatedResult.ResultComponentBase
        {
            public ResultComponentCoordinatedBase(CalculatedResult.SplitWorking.ResultWorking result)
            {
                this.Result = result;
            }

            public CalculatedResult.SplitWorking.ResultWorking Result { get; private set; }
        }

        /// <summary>
        /// Registry of coordination items. Each item is keyed by its concrete type together with
        /// its number, so items of different types can share a number.
        /// </summary>
        private class ResultCoordinator
        {
            /// <summary>
            /// Dictionary key that pairs a Type with a number and compares by value.
            /// </summary>
            private class Key
            {
                /// <summary>
                /// Two references to the same key, or two nulls, are equal. When only one side is
                /// null they are unequal; otherwise the value comparison decides.
                /// </summary>
                public static bool operator ==(CalculatedResult.ResultCoordinator.Key x, CalculatedResult.ResultCoordinator.Key y)
                {
                    return object.ReferenceEquals(x, y) || !object.ReferenceEquals(x, null) && !object.ReferenceEquals(y, null) && x.Equals(y);
                }

                public static bool operator !=(CalculatedResult.ResultCoordinator.Key x, CalculatedResult.ResultCoordinator.Key y)
                {
                    return !(x == y);
                }

                public Key(Type type, int number)
                {
                    this.type = type;
                    this.number = number;
                }

                /// <summary>
                /// Another Key is compared by type and number. Any other object falls back to the
                /// base comparison by reference, which is false for a non-Key.
                /// </summary>
                public override bool Equals(object obj)
                {
                    if (obj is CalculatedResult.ResultCoordinator.Key)
                    {
                        return this.Equals(obj as CalculatedResult.ResultCoordinator.Key);
                    }
                    return base.Equals(obj);
                }

                public bool Equals(CalculatedResult.ResultCoordinator.Key other)
                {
                    return this.type == other.type && this.number == other.number;
                }

                /// <summary>
                /// Combines the type hash and the number hash with XOR, so keys that are equal by
                /// value hash alike, as the dictionary needs.
                /// </summary>
                public override int GetHashCode()
                {
                    return this.type.GetHashCode() ^ this.number.GetHashCode();
                }

                private Type type;

                private int number;
            }
        
            public ResultCoordinator()
            {
            }

            public bool HasItems
            {
                get
                {
                    return this.items.Count > 0;
                }
            }

            /// <summary>
            /// The key uses typeof(T), while AddItem uses the runtime type of the item. A lookup
            /// only finds an item when T is exactly the concrete class that was registered, not a
            /// base class.
            /// </summary>
            public T GetItem<T>(int number) where T : CalculatedResult.ResultCoordinator.ResultCoordinatorItemBase
            {
                CalculatedResult.ResultCoordinator.Key key = new CalculatedResult.ResultCoordinator.Key(typeof(T), number);
                if (!this.items.ContainsKey(key))
                {
                    // A missing item gives null (the default of a reference type), not an
                    // exception, so callers can test for it and create the item.
                    return default(T);
                }
                return this.items[key] as T;
            }

            /// <summary>
            /// Dictionary.Add throws when the key already exists, so only one item can be
            /// registered for each pair of concrete type and number.
            /// </summary>
            public void AddItem(CalculatedResult.ResultCoordinator.ResultCoordinatorItemBase item)
            {
                this.items.Add(new CalculatedResult.ResultCoordinator.Key(item.GetType(), item.Number), item);
            }

            /// <summary>
            /// Hands the same delegate and results array to every registered item. Each item picks
            /// its own components from that array.
            /// </summary>
            public void Coordinate(CalculatedResult.CreateSplitForAdjustmentDelegate createSplitForAdjustment, CalculatedResult.SplitWorking.ResultWorking[] results)
            {
                foreach (CalculatedResult.ResultCoordinator.ResultCoordinatorItemBase resultCoordinatorItemBase in this.items.Values)
                {
                    resultCoordinatorItemBase.Coordinate(createSplitForAdjustment, results);
                }
            }

            /// <summary>
            /// Non-generic base, so items of different component types can share one dictionary and
            /// be coordinated through one abstract call.
            /// </summary>
            public abstract class ResultCoordinatorItemBase
            {
                public ResultCoordinatorItemBase(int number)
                {
                    this.number = number;
                }

                public int Number
                {
                    get
                    {
                        return this.number;
                    }
                }

                public abstract void Coordinate(CalculatedResult.CreateSplitForAdjustmentDelegate createSplitForAdjustment, CalculatedResult.SplitWorking.ResultWorking[] results);

                private int number;
            }

            /// <summary>
            /// Typed item that collects coordinated components of type T from many results and
            /// coordinates them as a group.
            /// </summary>
            public abstract class ResultCoordinatorItemBase<T> : CalculatedResult.ResultCoordinator.ResultCoordinatorItemBase where T : CalculatedResult.ResultComponentCoordinatedBase
            {

                /// <summary>
                /// Subclasses implement the actual coordination. They receive only the components
                /// whose result is in the array passed to the public Coordinate.
                /// </summary>
                protected abstract void Coordinate(CalculatedResult.CreateSplitForAdjustmentDelegate createSplitForAdjustment, T[] filteredResults);

                public ResultCoordinatorItemBase(int number) : base(number)
                {
                }

                public void AddResult(T result)
                {
                    this.results.Add(result);
                }

                /// <summary>
                /// Counts the registered components that belong to the given result. For example,
                /// three components added for one result and one for another give 3 for the first.
                /// </summary>
                public int NumberResultsPerResult(CalculatedResult.SplitWorking.ResultWorking result)
                {
                    return this.results.FindAll((T findResult) => findResult.Result == result).Count;
                }

                /// <summary>
                /// Sealed so subclasses cannot skip the filtering step. It keeps the registration
                /// order of the components and drops those whose result is not in the given array.
                /// </summary>
                public sealed override void Coordinate(CalculatedResult.CreateSplitForAdjustmentDelegate createSplitForAdjustment, CalculatedResult.SplitWorking.ResultWorking[] results)
                {
                    List<T> list = new List<T>();
                    using (List<T>.Enumerator enumerator = this.results.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            T result = enumerator.Current;
                            // Results are matched with ==, and the lambda captures the current
                            // component so each one is tested against the whole array.
                            if (Array.Exists<CalculatedResult.SplitWorking.ResultWorking>(results, (CalculatedResult.SplitWorking.ResultWorking findResult) => findResult == result.Result))
                            {
                                list.Add(result);
                            }
                        }
                    }
                    // An empty filtered array is still passed on, so subclasses must handle a
                    // group with no members.
                    this.Coordinate(createSplitForAdjustment, list.ToArray());
                }

                private List<T> results = new List<T>();
            }
        
            /// <summary>
            /// Holds at most one item per key. The dictionary gives no guaranteed order, so the
            /// order in which Coordinate visits items depends only on the dictionary.
            /// </summary>
            private Dictionary<CalculatedResult.ResultCoordinator.Key, CalculatedResult.ResultCoordinator.ResultCoordinatorItemBase> items = new Dictionary<CalculatedResult.ResultCoordinator.Key, CalculatedResult.ResultCoordinator.ResultCoordinatorItemBase>();
        }

        /// <summary>
        /// Base for per-result processors. Every hook except ProcessorApplies, InitaliseStorage,
        /// IsInvalid and ProcessPunch has a no-op or empty default, so a subclass overrides only
        /// the stages it uses.
        /// </summary>
        private abstract class ResultProcessorBase : CalculatedResult.ResultComponentBase
        {
            protected CalculatedResult.SplitWorking.ResultWorking Result
            {
                get
                {
                    return this.result;
                }
            }

            public abstract bool ProcessorApplies { get; }

            public ResultProcessorBase(CalculatedResult.SplitWorking.ResultWorking result)
            {
                this.result = result;
            }

            public abstract void InitaliseStorage();

            public abstract bool IsInvalid(CalculatedResult.SplitWorking split);

            /// <summary>
            /// The hooks below are empty by default. Processors that need to create adjustment
            /// splits receive the delegate through the hooks that take one.
            /// </summary>
            public virtual void BeforeAllPunches(CalculatedResult.CreateSplitForAdjustmentDelegate createSplitForAdjustment)
            {
            }

            public virtual void SectionStart(CourseControl[] sectionControls)
            {
            }

            /// <summary>
            /// Returns false by default, so a processor that does not override it never asks for a
            /// section to be repeated.
            /// </summary>
            public virtual bool SectionRepeatEnd(CourseControl[] sectionControls, int repeatCount)
            {
                return false;
            }

            public virtual void SectionEnd(CourseControl[] sectionControls, CalculatedResult.CreateSplitForAdjustmentDelegate createSplitForAdjustment)
            {
            }

            public abstract void ProcessPunch(CalculatedResult.SplitWorking split);

            public virtual void BeforePunch(TimeSpan? elapsedAllowForExcluded, CalculatedResult.CreateSplitForAdjustmentDelegate createSplitForAdjustment)
            {
            }

            /// <summary>
            /// Null means the processor does not change the total. Only overriding processors
            /// supply a ModifyTime.
            /// </summary>
            public virtual CalculatedResult.ModifyTime CalculateTotal(CalculatedResult.SplitFinal splitFinal)
            {
                return null;
            }

            public virtual void AfterSplitAdded(CalculatedResult.SplitFinal splitFinal, TimeSpan? total)
            {
            }

            public virtual void AfterAllPunches(CalculatedResult.GetSplitTotalDelegate getSplitTotal, CalculatedResult.CreateSplitForAdjustmentDelegate createSplitForAdjustment)
            {
            }

            public virtual void AfterAllPunches2(CalculatedResult.GetSplitTotalDelegate getSplitTotal, CalculatedResult.CreateSplitForAdjustmentDelegate createSplitForAdjustment)
            {
            }

            /// <summary>
            /// The empty defaults let callers append the contributions of every processor without
            /// null checks, as NextEventStartTimeResultProcessor does with base.PrintFooter.
            /// </summary>
            public virtual CalculatedResult.FooterLine[] PrintFooter(CalculatedResult.SplitTotal splitTotal)
            {
                return new CalculatedResult.FooterLine[0];
            }

            public virtual CalculatedResult.ComplexScoringProcessedDataFile[] GetProcessedData()
            {
                return new CalculatedResult.ComplexScoringProcessedDataFile[0];
            }

            public virtual ExportColumn[] ExportColumns(EntryEvent entryEvent, CalculatedResult.SplitTotal splitTotal)
            {
                return new ExportColumn[0];
            }

            private CalculatedResult.SplitWorking.ResultWorking result;
        }

        /// <summary>
        /// Export column for a result detail that packs the time total, the points totals, the
        /// disqualify reasons and the fail state into one cell, or spreads them over several
        /// columns when the course says so.
        /// </summary>
        private class ExportColumnResultDetail : ExportColumn
        {
            /// <summary>
            /// Builds either one combined column or a set of separate columns, depending on whether
            /// the title appears in the course's ExportColumnResultDetailExpand list. A null
            /// resultDetail still gives the same columns, with empty or null values.
            /// </summary>
            public static ExportColumn[] CreateExportColumns(Course course, EntryEvent entry, CalculatedResult.ResultDetailBase resultDetail, string title, bool forceBonusTimePositive = false)
            {
                List<ExportColumn> list = new List<ExportColumn>();
                bool expandColumns = false;
                // A missing expand list means no title is expanded, and the first matching title
                // is enough to expand.
                if (course.ComplexScoringConfig.ExportColumnResultDetailExpand != null)
                {
                    foreach (GaldaVio.SiTimingBase.ComplexScoringConfig.ExportColumnResultDetailExpand exportColumnResultDetailExpand in course.ComplexScoringConfig.ExportColumnResultDetailExpand)
                    {
                        if (exportColumnResultDetailExpand.Title == title)
                        {
                            expandColumns = true;
                            break;
                        }
                    }
                }
                // The combined column is built through the private constructor, so callers always
                // go through this factory.
                if (!expandColumns)
                {
                    list.Add(new CalculatedResult.ExportColumnResultDetail(course, entry, resultDetail, title, forceBonusTimePositive));
                }
                else
                {
                    // The expanded form gives penalty, bonus, one points column per points set, a
                    // disqualify column and a fail column. For example, title "Leg" with points
                    // sets 1 and 2 gives "Leg TimePenalty", "Leg TimeBonus", "Leg Points1", "Leg
                    // Points2", "Leg Disq" and "Leg Fail".
                    list.Add(new ExportColumnElapsedTime(course, entry, (resultDetail != null) ? resultDetail.TimePenalty : null, title + " TimePenalty", null));
                    list.Add(new ExportColumnElapsedTime(course, entry, (resultDetail != null) ? resultDetail.TimeBonus : null, title + " TimeBonus", null));
                    // Points columns take their names from PointsSetNumber, not from the position
                    // of the set in the list.
                    if (course.ComplexScoringConfig.PointsSettings != null)
                    {
                        foreach (GaldaVio.SiTimingBase.ComplexScoringConfig.PointsSettings pointsSettings in course.ComplexScoringConfig.PointsSettings)
                        {
                            list.Add(new ExportColumnPoints(course, entry, pointsSettings.PointsSetNumber, (resultDetail != null) ? resultDetail.GetPointsTotal(pointsSettings.PointsSetNumber) : null, title + " Points" + pointsSettings.PointsSetNumber));
                        }
                    }
                    // Disqualify reasons are joined with spaces here, while the combined Value
                    // joins all parts with semicolons.
                    list.Add(new ExportColumnString(entry, (resultDetail != null) ? CommonFunctions.GenericJoin<CalculatedResult.DisqReason>(" ", resultDetail.DisqualifyReasons, (CalculatedResult.DisqReason reason) => reason.ReasonString) : string.Empty, title + " Disq"));
                    list.Add(new ExportColumnString(entry, (resultDetail != null && resultDetail.Failed) ? "Fail" : string.Empty, title + " Fail"));
                }
                return list.ToArray();
            }

            /// <summary>
            /// forceBonusTimePositive is fixed at construction, whereas negativeTimeTotalAll can be
            /// set later through NegativeTimeTotalAll.
            /// </summary>
            private ExportColumnResultDetail(Course course, EntryEvent entry, CalculatedResult.ResultDetailBase resultDetail, string title, bool forceBonusTimePositive) : base(entry, title, null)
            {
                this.course = course;
                this.resultDetail = resultDetail;
                this.forceBonusTimePositive = forceBonusTimePositive;
            }

            public TimeSpan? TimeTotal
            {
                get
                {
                    if (this.resultDetail == null)
                    {
                        return null;
                    }
                    return this.resultDetail.TimeTotal;
                }
            }

            /// <summary>
            /// Write-only. Setting it turns on the CSV title suffix and, when true, flips the sign
            /// of the total time in Value.
            /// </summary>
            public bool NegativeTimeTotalAll
            {
                set
                {
                    this.negativeTimeTotalAll = new bool?(value);
                }
            }

            /// <summary>
            /// The suffix is added only after NegativeTimeTotalAll has been set: true gives "
            /// (Bonus+ve)", false gives " (Bonus-ve)", and when unset the base suffix is used.
            /// </summary>
            public override string TitleSuffixCsv
            {
                get
                {
                    if (this.negativeTimeTotalAll == null)
                    {
                        return base.TitleSuffixCsv;
                    }
                    return " (Bonus" + (this.negativeTimeTotalAll.Value ? "+" : "-") + "ve)";
                }
            }

            /// <summary>
            /// Collects in order the total time, each points total, each disqualify reason and
            /// "Fail", then joins them with ";". A result with total 0:12:30, 40 points and a fail
            /// gives those three parts in that order.
            /// </summary>
            public override string Value(TimeFormatType timeFormatType, bool forCsv)
            {
                if (this.resultDetail == null)
                {
                    return string.Empty;
                }
                List<string> list = new List<string>();
                if (this.resultDetail.TimeTotal != null)
                {
                    TimeSpan t = this.resultDetail.TimeTotal.Value;
                    // The sign is flipped when either flag asks for it. For example, a total of
                    // -0:02:00 comes out as 0:02:00.
                    if ((this.negativeTimeTotalAll != null && this.negativeTimeTotalAll.Value) || this.forceBonusTimePositive)
                    {
                        t = -t;
                    }
                    // CSV output uses the CSV elapsed-time format of the combined event; other
                    // output uses the normal elapsed format.
                    if (forCsv)
                    {
                        list.Add(this.course.Event.CombinedEvent.FormatTimespanElapsedForCSV(timeFormatType, new TimeSpan?(t)));
                    }
                    else
                    {
                        list.Add(this.course.Event.CombinedEvent.FormatTimespanElapsed(timeFormatType, new TimeSpan?(t)));
                    }
                }
                // Points sets without a total for this detail are skipped, so the number of parts
                // can vary from row to row.
                if (this.course.ComplexScoringConfig.PointsSettings != null)
                {
                    foreach (GaldaVio.SiTimingBase.ComplexScoringConfig.PointsSettings pointsSettings in this.course.ComplexScoringConfig.PointsSettings)
                    {
                        decimal? pointsTotal = this.resultDetail.GetPointsTotal(pointsSettings.PointsSetNumber);
                        if (pointsTotal != null)
                        {
                            if (forCsv)
                            {
                                // In CSV the raw decimal is written. Elsewhere the course formats
                                // it, taking the fail state and the settings of the points set
                                // into account.
                                list.Add(pointsTotal.Value.ToString());
                            }
                            else
                            {
                                list.Add(this.course.FormatPoints(pointsTotal.Value, this.resultDetail.Failed, pointsSettings));
                            }
                        }
                    }
                }
                // Each disqualify reason becomes its own part, after all the points.
                foreach (CalculatedResult.DisqReason disqReason in this.resultDetail.DisqualifyReasons)
                {
                    list.Add(disqReason.ReasonString);
                }
                if (this.resultDetail.Failed)
                {
                    list.Add("Fail");
                }
                // A detail with no time, no points, no reasons and no fail gives an empty string,
                // the same as a null detail.
                return string.Join(";", list.ToArray());
            }

            /// <summary>
            /// Sorts by total time, where a null detail has a null time. The other column is cast
            /// to this type, so it is compared only with columns of the same type.
            /// </summary>
            protected override int CompareTo(ExportColumn other)
            {
                return CommonFunctions.CompareTimes(TimeTotal, (other as ExportColumnResultDetail).TimeTotal, false);
            }

            /// <summary>
            /// Only a missing detail counts as no result. A detail that is present but empty still
            /// counts as a result.
            /// </summary>
            public override bool NoResult(ExportColumnResultsOptions resultsOptions)
            {
                return this.resultDetail == null;
            }

            public override Alignment Alignment
            {
                get
                {
                    return Alignment.Right;
                }
            }

            private Course course;

            private CalculatedResult.ResultDetailBase resultDetail;

            private bool forceBonusTimePositive;

            private bool? negativeTimeTotalAll = null;
        }

        private partial class TeamResultSheet : PrintSplitsEntryBase
        {
            private PunchCompetitor[] punchCompetitors;

            private CourseVariant courseVariant;

            private CalculatedResult.SplitWorking[] splits;

            private CalculatedResult.FooterLine[] footer;

            /// <summary>
            /// Keeps the competitors, the variant, the splits and the prebuilt footer lines. The
            /// header, footer and group properties read these, so they must all be supplied.
            /// </summary>
            public TeamResultSheet(Application application, PrintJobParameters printJobParameters, EntryEvent entry, PunchCompetitor[] punchCompetitors, CourseVariant courseVariant, CalculatedResult.SplitWorking[] splits, CalculatedResult.FooterLine[] footer) : base(application, printJobParameters, entry, null, null)
            {
                this.punchCompetitors = punchCompetitors;
                this.courseVariant = courseVariant;
                this.splits = splits;
                this.footer = footer;
            }

            protected override string VariantName
            {
                get
                {
                    return string.Empty;
                }
            }

            /// <summary>
            /// Adds one full-width line after the base header for each manual value field marked
            /// PrintOnHeader: the formatted field name, ": ", and the entry's value.
            /// </summary>
            protected override PrintJobBase.Item[][] Header
            {
                get
                {
                    List<PrintJobBase.Item[]> list = new List<PrintJobBase.Item[]>(base.Header);
                    if (this.courseVariant.Course.ComplexScoringConfig.ManualValueField != null)
                    {
                        foreach (ManualValueField manualValueField in this.courseVariant.Course.ComplexScoringConfig.ManualValueField)
                        {
                            if (manualValueField.PrintOnHeader)
                            {
                                string text = string.Empty;
                                // The first manual value with a matching name is used. If none
                                // matches, the line still prints, with an empty value.
                                foreach (IManualValue manualValue in base.entry.ManualValues)
                                {
                                    if (manualValue.Name == manualValueField.Name)
                                    {
                                        text = manualValue.StringValue(TimeFormatType.Display, this.courseVariant.Course.Event, false);
                                        break;
                                    }
                                }
                                // The field name is passed through FormatEnumName before printing,
                                // so the header shows that form rather than the raw name.
                                list.Add(PrintJobBase.Item.CreateFullWidthText(base.GridFont, CommonFunctions.FormatEnumName(manualValueField.Name) + ": " + text, Alignment.Left, true));
                            }
                        }
                    }
                    return list.ToArray();
                }
            }

            protected override PrintReportBase.Group[] Groups
            {
                get
                {
                    return new PrintReportBase.Group[]
                    {
                        new CalculatedResult.TeamResultSheet.TeamResultSheetGroup(this)
                    };
                }
            }

            /// <summary>
            /// Builds, in order: a note on multiple dips if needed, the footer lines from the
            /// processors, and then the base footer.
            /// </summary>
            protected override PrintJobBase.Item[][] Footer
            {
                get
                {
                    List<PrintJobBase.Item[]> list = new List<PrintJobBase.Item[]>();
                    // The marker note is printed when any split has more than one punch for any
                    // competitor, so one such case is enough to add it.
                    bool anyMultiplePunches = false;
                    foreach (CalculatedResult.SplitWorking split in this.splits)
                    {
                        foreach (PunchCompetitor punchCompetitor in this.punchCompetitors)
                        {
                            if (TeamResultSheet.ShowMultiplePunchesSymbol(split, punchCompetitor))
                            {
                                anyMultiplePunches = true;
                            }
                        }
                    }
                    if (anyMultiplePunches)
                    {
                        base.AddFooterGap(list);
                        list.Add(PrintJobBase.Item.CreateFullWidthText(base.GridFont, "† = Multiple dips", Alignment.Left, true));
                    }
                    // A gap comes before the processor lines only when there are any.
                    if (this.footer.Length > 0)
                    {
                        base.AddFooterGap(list);
                        foreach (CalculatedResult.FooterLine footerLine in this.footer)
                        {
                            // A line with no first text becomes a gap, which is how
                            // FooterLine.Blank prints.
                            if (string.IsNullOrEmpty(footerLine.Text1))
                            {
                                list.Add(this.Gap);
                            }
                            else if (string.IsNullOrEmpty(footerLine.Text2))
                            {
                                list.Add(PrintJobBase.Item.CreateFullWidthText(footerLine.Large ? base.GroupHeaderTitleFont : base.GridFont, footerLine.Text1, Alignment.Left, true));
                            }
                            else
                            {
                                // A line with a second text is laid out in two right-aligned cells
                                // of width 130, with an optional third cell taking the rest of the
                                // page width, which is PageWidth minus 260.
                                List<PrintJobBase.Item> lineItems = new List<PrintJobBase.Item>();
                                lineItems.Add(PrintJobBase.Item.CreateText(base.GridFont, footerLine.Text1 + ":", Alignment.Right, 130, false, null));
                                lineItems.Add(PrintJobBase.Item.CreateText(base.GridFont, footerLine.Text2, Alignment.Right, 130, false, null));
                                if (!string.IsNullOrEmpty(footerLine.Text3))
                                {
                                    lineItems.Add(PrintJobBase.Item.CreateText(base.GridFont, footerLine.Text3, Alignment.Left, base.PageWidth - 260, false, null));
                                }
                                list.Add(lineItems.ToArray());
                            }
                        }
                    }
                    // The base footer comes after the content specific to this sheet.
                    list.AddRange(base.Footer);
                    return list.ToArray();
                }
            }

            /// <summary>
            /// A split without a punch never shows the marker. Otherwise it needs more than one
            /// punch for this competitor.
            /// </summary>
            private static bool ShowMultiplePunchesSymbol(CalculatedResult.SplitWorking split, PunchCompetitor punchCompetitor)
            {
                return split.Punch != null && split.Punch.GetPunchesForCompetitor(punchCompetitor).Length > 1;
            }

            private partial class TeamResultSheetGroup : StandardFormatGroup<CalculatedResult.TeamResultSheet>
            {
                /// <summary>
                /// Creates the columns in a fixed order against one columns collection:
                /// description, one punch-time column per competitor, notes, two points columns per
                /// points set, time bonus and time penalty.
                /// </summary>
                public TeamResultSheetGroup(CalculatedResult.TeamResultSheet printJob) : base(printJob, null)
                {
                    this.punchTimesSecondRow = null;
                    this.Description = new Column(this.columns);
                    this.PunchTimes = new RepeatingColumn(this.columns, base.PrintJob.punchCompetitors.Length);
                    this.Notes = new Column(this.columns);
                    // With no points settings the pattern repeats zero times, so no points columns
                    // are created.
                    this.Points = new RepeatingColumnPattern(this.columns, (printJob.courseVariant.Course.ComplexScoringConfig.PointsSettings != null) ? printJob.courseVariant.Course.ComplexScoringConfig.PointsSettings.Length : 0, 2);
                    this.TimeBonus = new Column(this.columns);
                    this.TimePenalty = new Column(this.columns);
                }

                private Column Description { get; set; }

                private RepeatingColumn PunchTimes { get; set; }

                private Column Notes { get; set; }

                private RepeatingColumnPattern Points { get; set; }

                private Column TimeBonus { get; set; }

                private Column TimePenalty { get; set; }

                /// <summary>
                /// Adds a title row with a bordered, centred heading over the punch-time columns,
                /// made from the first competitor's title plus " Times", with spacers on each side.
                /// </summary>
                protected override PrintJobBase.Item[][] ExtraGridTitles
                {
                    get
                    {
                        // No heading is added for a single competitor, on narrow paper, or when
                        // the event uses no non-download data and has zero downloads.
                        if (base.PrintJob.punchCompetitors.Length == 1 || base.PrintJob.NarrowPaper || (base.PrintJob.courseVariant.Course.Event.UseNonDownloadData == UseNonDownloadData.No && base.PrintJob.courseVariant.Course.Event.NumberDownloads == NumberDownloads.Zero))
                        {
                            return base.ExtraGridTitles;
                        }
                        // Only applicable columns on the first line count. Widths before the punch
                        // times go to the left spacer and widths after them to the right. For
                        // example, description 200, three punch columns of 80 and notes 150 give
                        // 200, 240 and 150.
                        int leftSpacerWidth = 0;
                        int punchTimesWidth = 0;
                        int rightSpacerWidth = 0;
                        bool foundPunchTimes = false;
                        foreach (Column column in this.columns)
                        {
                            if (this.ColumnApplies(column.Number) && base.GetColumnLineNo(column.Number) == 0)
                            {
                                int columnWidthLayout = base.GetColumnWidthLayout(column.Number);
                                if (this.PunchTimes.ContainsColumnNo(column.Number))
                                {
                                    foundPunchTimes = true;
                                    punchTimesWidth += columnWidthLayout;
                                }
                                else if (!foundPunchTimes)
                                {
                                    leftSpacerWidth += columnWidthLayout;
                                }
                                else
                                {
                                    rightSpacerWidth += columnWidthLayout;
                                }
                            }
                        }
                        // If no punch-time column applies on the first line there is nothing to
                        // head, so the base titles are used.
                        if (!foundPunchTimes)
                        {
                            return base.ExtraGridTitles;
                        }
                        return new PrintJobBase.Item[][]
                        {
                            new List<PrintJobBase.Item>
                            {
                                PrintJobBase.Item.CreateWidthSpacer(leftSpacerWidth, null, false),
                                PrintJobBase.Item.CreateText(base.PrintJob.GridTitleFont, base.PrintJob.punchCompetitors[0].Title + " Times", Alignment.Center, punchTimesWidth, false, PrintJobBase.Borders.All),
                                PrintJobBase.Item.CreateWidthSpacer(rightSpacerWidth, null, false)
                            }.ToArray()
                        };
                    }
                }

                /// <summary>
                /// One row for each split that is not suppressed, in the order of the splits.
                /// </summary>
                protected override PrintReportBase.Group.GroupRow[] Rows
                {
                    get
                    {
                        List<CalculatedResult.TeamResultSheet.TeamResultSheetGroup.TeamResultSheetGroupRow> list = new List<CalculatedResult.TeamResultSheet.TeamResultSheetGroup.TeamResultSheetGroupRow>();
                        foreach (CalculatedResult.SplitWorking split in base.PrintJob.splits)
                        {
                            if (!split.SuppressSplit)
                            {
                                list.Add(new CalculatedResult.TeamResultSheet.TeamResultSheetGroup.TeamResultSheetGroupRow(this, split));
                            }
                        }
                        return list.ToArray();
                    }
                }

                /// <summary>
                /// Decides which columns print. Punch times, description and notes always print;
                /// the points, bonus and penalty columns depend on the course configuration.
                /// </summary>
                protected override bool ColumnApplies(int colNo)
                {
                    if (this.PunchTimes.ContainsColumnNo(colNo))
                    {
                        return true;
                    }
                    if (this.Points.ContainsColumnNo(colNo))
                    {
                        // RepeatPtr picks the points set and PatternPtr picks its column: 0 is the
                        // change column and 1 is the total column, each hidden by its own setting.
                        RepeatingColumnPattern.Pointers pointersFromColumnNumber = this.Points.GetPointersFromColumnNumber(colNo);
                        GaldaVio.SiTimingBase.ComplexScoringConfig.PointsSettings pointsSettings = base.PrintJob.courseVariant.Course.ComplexScoringConfig.PointsSettings[pointersFromColumnNumber.RepeatPtr];
                        switch (pointersFromColumnNumber.PatternPtr)
                        {
                            case 0:
                                return !pointsSettings.HideChangeColumn;
                            case 1:
                                return !pointsSettings.HideTotalColumn;
                        }
                        return false;
                    }
                    if (colNo == this.Description.Number)
                    {
                        return true;
                    }
                    if (colNo == this.Notes.Number)
                    {
                        return true;
                    }
                    // The bonus column needs TimeSettings with any mode other than Neither.
                    if (colNo == this.TimeBonus.Number)
                    {
                        return base.PrintJob.courseVariant.Course.ComplexScoringConfig.TimeSettings != null && base.PrintJob.courseVariant.Course.ComplexScoringConfig.TimeSettings.BonusPenaltyMode != BonusPenaltyMode.Neither;
                    }
                    // The penalty column needs BonusPenaltyMode.Both, so a mode that only shows
                    // the bonus column leaves it out. Columns not matched above do not print.
                    return colNo == this.TimePenalty.Number && (base.PrintJob.courseVariant.Course.ComplexScoringConfig.TimeSettings != null && base.PrintJob.courseVariant.Course.ComplexScoringConfig.TimeSettings.BonusPenaltyMode == BonusPenaltyMode.Both);
                }

                private bool? punchTimesSecondRow;
            }
        }
    }
}
