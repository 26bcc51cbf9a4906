/*
 * Scores three kinds of complex course: item carries with a collection window, a shared budget of
 * time spent inside between start and finish controls, and a building game whose per-result state
 * is set up here. Carry records which competitors collected and delivered an item, and the
 * earliest collection time that later punches must fall near. TimeInsideResultProcessor needs
 * InitaliseStorage first, because every other member reads the fields it fills. ProcessPunch then
 * runs on each split and changes the remaining time, allowed members and visits, and opens or
 * closes stints. AfterAllPunches adds adjustment splits for open stints, the unused-time bonus and
 * the penalty cap, and ExportColumns reports the remaining time and the penalty total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.Base;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using System.Collections.Concurrent;

namespace GaldaVio.SiTimingBase
{
    /// <summary>The new business logic</summary>
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            private partial class DiseaseResultProcessor : ResultProcessorBase
            {
                #region Nested classes / structs

                private partial class Carry
                {
                    /// <summary>
                    /// Competitors who have collected this carry's item, in punch order. Collect
                    /// adds without checking, so a competitor collected twice is counted twice
                    /// against NumberToCollect.
                    /// </summary>
                    private List<PunchCompetitor> compsCollected = new List<PunchCompetitor>();
                    /// <summary>
                    /// Competitors who have handed the item over. Only its count is read here, by
                    /// AllDelivered.
                    /// </summary>
                    private List<PunchCompetitor> compsDelivered = new List<PunchCompetitor>();

                    /// <summary>
                    /// Starts with both lists empty. minTime is set by the first Collect, so InTime
                    /// is only meaningful after at least one collection.
                    /// </summary>
                    public Carry(DiseaseCollectionControl collectionControl)
                    {
                        this.collectionControl = collectionControl;
                    }

                    public DiseaseCollectionControl CollectionControl
                    {
                        get
                        {
                            return collectionControl;
                        }
                    }

                    /// <summary>
                    /// Stays true after Deliver, because delivering does not remove the competitor
                    /// from compsCollected.
                    /// </summary>
                    public bool CompCarrying(PunchCompetitor comp)
                    {
                        return compsCollected.Contains(comp);
                    }

                    /// <summary>
                    /// Uses equality, so a count above NumberToCollect reads as not all collected.
                    /// </summary>
                    public bool AllCollected()
                    {
                        return compsCollected.Count == collectionControl.NumberToCollect;
                    }

                    /// <summary>
                    /// Compares the punch with the earliest collection time so far. With minTime
                    /// 10:00 and a 2-minute window, a punch at 10:01:30 differs by 1:30 and is in
                    /// time. A punch at 9:57 differs by 3:00 and is not.
                    /// </summary>
                    public bool InTime(TimeSpan punchTime)
                    {
                        return TimeFunctions.Abs(this.minTime - punchTime) <= collectionControl.PunchWindow;
                    }

                    /// <summary>
                    /// Only the earliest collection is kept as minTime. The window in InTime is
                    /// therefore measured from the first collector, not the latest.
                    /// </summary>
                    public void Collect(PunchCompetitor comp, TimeSpan punchTime)
                    {
                        // With no earlier collection there is nothing to compare, so the first
                        // punch time is taken as it is.
                        if (compsCollected.Count == 0)
                        {
                            minTime = punchTime;
                        }
                        else
                        {
                            minTime = TimeFunctions.MinTime(minTime, punchTime);
                        }
                        compsCollected.Add(comp);
                    }

                    /// <summary>
                    /// Does not check that the competitor collected the item first, or that it was
                    /// not already delivered.
                    /// </summary>
                    public void Deliver(PunchCompetitor comp)
                    {
                        compsDelivered.Add(comp);
                    }

                    /// <summary>
                    /// Equality again, so extra deliveries beyond NumberToCollect make this false.
                    /// </summary>
                    public bool AllDelivered()
                    {
                        return compsDelivered.Count == collectionControl.NumberToCollect;
                    }

                    /// <summary>
                    /// Display text for the carried item: a blood sample's label, a drug
                    /// ingredient's type and amount joined by a space, or an empty string for any
                    /// other item type.
                    /// </summary>
                    public string Legend
                    {
                        get
                        {
                            if (collectionControl.Item is DiseaseCollectionControlBloodSample)
                            {
                                return (collectionControl.Item as DiseaseCollectionControlBloodSample).Label;
                            }
                            else if (collectionControl.Item is DiseaseDrugIngredient)
                            {
                                var drugIngredient = collectionControl.Item as DiseaseDrugIngredient;
                                // For example, type "X" with amount 3 gives "X 3".
                                return drugIngredient.Type + " " + drugIngredient.Amount;
                            }
                            else
                            {
                                return string.Empty;
                            }
                        }
                    }
                }

                /// <summary>
                /// Export column holding one population count. The owning processor formats it, and
                /// it sorts numerically rather than as text.
                /// </summary>
                private class ExportColumnPopulation : ExportColumn
                {
                    private DiseaseResultProcessor processor;
                    private int population;

                    /// <summary>
                    /// Passes null as the base's third argument; the title is the column heading
                    /// given by the caller.
                    /// </summary>
                    public ExportColumnPopulation(DiseaseResultProcessor processor, EntryEvent entry, int population, string title)
                        : base(entry, title, null)
                    {
                        this.processor = processor;
                        this.population = population;
                    }

                    /// <summary>
                    /// The time format is ignored; only the CSV flag reaches FormatPopulation.
                    /// </summary>
                    public override string Value(TimeFormatType timeFormatType, bool forCsv)
                    {
                        return processor.FormatPopulation(population, forCsv);
                    }

                    protected override int CompareTo(ExportColumn other)
                    {
                        // other must also be an ExportColumnPopulation. Any other type gives null
                        // from the as cast, and reading population from it then throws.
                        return population.CompareTo((other as ExportColumnPopulation).population);
                    }

                    /// <summary>
                    /// The column always counts as holding a result, whatever the options.
                    /// </summary>
                    public override bool NoResult(ExportColumnResultsOptions resultsOptions)
                    {
                        return false;
                    }

                    /// <summary>
                    /// Right alignment suits numeric counts.
                    /// </summary>
                    public override Alignment Alignment
                    {
                        get 
                        {
                            return Alignment.Right;
                        }
                    }
                }
                

                #endregion
            }

            /// <summary>
            /// Runs a time budget per result. Each stint between a start control and a finish
            /// control uses up remaining time, and start punches use up visits and are checked
            /// against the allowed member count. Stints are timed either once for the whole entry
            /// or separately per competitor, depending on TimeStartFinishPerComp.
            /// </summary>
            private class TimeInsideResultProcessor : ResultProcessorBase
            {
                #region Private fields

                /// <summary>
                /// Turns configured bonus or penalty settings into result details; each one
                /// produced is kept in totalPenalties.
                /// </summary>
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                /// <summary>
                /// Works out the penalty when a stint uses more time than remains.
                /// </summary>
                private TimeLimitBonusOrPenaltyResultComponent timeLimitPenaltyComponent;
                private PrePointResultComponent prePointResultComponent;
                /// <summary>
                /// Remaining time budget, shared by the entry even when stints are timed per
                /// competitor.
                /// </summary>
                private TimeSpan time;
                /// <summary>
                /// Every bonus or penalty detail this processor creates, so that the penalty cap
                /// and the export can total them.
                /// </summary>
                private List<ResultDetailBase> totalPenalties = new List<ResultDetailBase>();
                /// <summary>
                /// Members allowed inside at once. It can be raised by increase controls, up to the
                /// configured maximum.
                /// </summary>
                private int members;
                /// <summary>
                /// Start punches still allowed without penalty. Each start consumes one.
                /// </summary>
                private int visits;
                /// <summary>
                /// Start time of the open stint when timing per entry; null when no stint is open.
                /// </summary>
                private TimeSpan? startTimeInsideEntry;
                /// <summary>
                /// Start time of each competitor's open stint when timing per competitor; null when
                /// none is open.
                /// </summary>
                private Dictionary<PunchCompetitor, TimeSpan?> startTimeInsideComp;
                /// <summary>
                /// Control names used in notes, so that missing starts or finishes are named by the
                /// course's own controls.
                /// </summary>
                private string startDescription, finishDescription;
                #endregion

                public TimeInsideResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }


                #region ResultProcessor implementation

                /// <summary>
                /// Every other member reads TimeInsideSettings with no null check, so the processor
                /// depends on this guard to skip courses without those settings.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get { return Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings != null; }
                }

                /// <summary>
                /// Resets all state from the settings, so that running the same result again starts
                /// from the initial time, members and visits.
                /// </summary>
                public override void InitaliseStorage()
                {
                    bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    timeLimitPenaltyComponent = new TimeLimitBonusOrPenaltyResultComponent();
                    prePointResultComponent = new PrePointResultComponent(Result.PunchCompetitors);
                    time = Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.InitialTime;
                    members = Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.InitialMembers;
                    visits = Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.InitialVisits;
                    startTimeInsideEntry = null;
                    startTimeInsideComp = new Dictionary<PunchCompetitor, TimeSpan?>();
                    // Every competitor in the result gets a null entry. Later lookups by
                    // competitor then only succeed for competitors who belong to the result.
                    foreach (var comp in Result.PunchCompetitors)
                    {
                        startTimeInsideComp.Add(comp, null);
                    }

                    // Defaults used when no course control is marked as a start or finish. If
                    // several are marked, the last one of each kind wins.
                    startDescription = "Start";
                    finishDescription = "Finish";
                    foreach (var courseControl in Result.CourseVariant.Controls)
                    {
                        if (courseControl.ComplexScoringConfig.TimeInsideStartOrFinishControl != null)
                        {
                            var desription = Result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameLong(courseControl);
                            if (courseControl.ComplexScoringConfig.TimeInsideStartOrFinishControl.IsFinish)
                            {
                                finishDescription = desription;
                            }
                            else
                            {
                                startDescription = desription;
                            }
                        }
                    }

                    // Clears penalties from any earlier run, so that the cap and the export see
                    // only this run's details.
                    totalPenalties = new List<ResultDetailBase>();
                }

                /// <summary>
                /// This processor never marks a split invalid; it only adds notes and penalties.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                /// Invalid splits are skipped entirely. For a valid split the order is pre-point
                /// registration, then increases, then start or finish. An increase at the same
                /// control as a start therefore counts before that start's member and visit checks.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        if (split.CourseControl.ComplexScoringConfig.PrePointRegister != null)
                        {
                            foreach (var prePointRegister in split.CourseControl.ComplexScoringConfig.PrePointRegister)
                            {
                                // Registers the earliest and latest punch times among the split's
                                // competitors.
                                prePointResultComponent.RegsiterPrePoint(prePointRegister, split.PunchCompetitors, split.PunchTime(MinOrMax.Min), split.PunchTime(MinOrMax.Max));
                            }
                        }

                        if (split.CourseControl.ComplexScoringConfig.TimeInsideIncreaseControl != null)
                        {
                            if (split.CourseControl.ComplexScoringConfig.TimeInsideIncreaseControl.TimeIncrease != null)
                            {
                                // Adds to the remaining budget, and the note shows the new total.
                                this.time += split.CourseControl.ComplexScoringConfig.TimeInsideIncreaseControl.TimeIncrease.Value;
                                split.AddNote(Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, time));
                            }

                            if (split.CourseControl.ComplexScoringConfig.TimeInsideIncreaseControl.MembersIncrease != null)
                            {
                                // The cap is checked before adding, so one increase can pass it.
                                // With a maximum of 4, members at 3 and an increase of 2, members
                                // becomes 5. Once members reaches the maximum, further increases
                                // are refused and only noted.
                                if (
                                    (Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.MaxMembers != null)
                                    && (members >= Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.MaxMembers.Value)
                                    )
                                {
                                    split.AddNote("Already got " + Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.MaxMembers.Value.ToString() + " members");
                                }
                                else
                                {
                                    members += split.CourseControl.ComplexScoringConfig.TimeInsideIncreaseControl.MembersIncrease.Value;
                                    split.AddNote(members.ToString() + " members");
                                }
                            }
                            // Visits have no upper limit.
                            if (split.CourseControl.ComplexScoringConfig.TimeInsideIncreaseControl.VisitsIncrease != null)
                            {
                                visits += split.CourseControl.ComplexScoringConfig.TimeInsideIncreaseControl.VisitsIncrease.Value;
                                split.AddNote(visits.ToString() + " visits");
                            }
                        }

                        if (split.CourseControl.ComplexScoringConfig.TimeInsideStartOrFinishControl != null)
                        {
                            if (split.CourseControl.ComplexScoringConfig.TimeInsideStartOrFinishControl.IsFinish)
                            {
                                // A finish uses the latest punch in the split while a start uses
                                // the earliest, so a group's stint runs from the first competitor
                                // in to the last one out.
                                var punchTimeMax = split.PunchTime(MinOrMax.Max);

                                if (!Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.TimeStartFinishPerComp)
                                {
                                    TimeInsideFinish(split, startTimeInsideEntry, punchTimeMax);
                                    // Clearing the start means a second finish without a new start
                                    // is treated as a finish without a start.
                                    startTimeInsideEntry = null;
                                }
                                else
                                {
                                    // Each competitor's stint is deducted from the single shared
                                    // budget. Two competitors starting at 10:00 and finishing at
                                    // 10:05 use 10 minutes in total.
                                    foreach (var comp in split.PunchCompetitors)
                                    {
                                        TimeInsideFinish(split, startTimeInsideComp[comp], punchTimeMax);
                                        startTimeInsideComp[comp] = null;
                                    }
                                }
                            }
                            else
                            {
                                var punchTimeMin = split.PunchTime(MinOrMax.Min);

                                if (!Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.TimeStartFinishPerComp)
                                {
                                    // A new start overwrites any open start without a penalty, so
                                    // the earlier unfinished stint is dropped.
                                    startTimeInsideEntry = punchTimeMin;

                                }
                                else
                                {
                                    foreach (var comp in split.PunchCompetitors)
                                    {
                                        startTimeInsideComp[comp] = punchTimeMin;
                                    }
                                }

                                // With 2 members allowed and 4 competitors punching,
                                // ApplyPerMemberOver gives 2 penalties; otherwise one penalty is
                                // applied whatever the excess.
                                if (split.PunchCompetitors.Length > members)
                                {
                                    split.AddNote("Only allowed " + members.ToString() + " members");
                                    var numberWrongway = 1;
                                    if (Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.NotEnoughMembers.ApplyPerMemberOver)
                                    {
                                        numberWrongway = split.PunchCompetitors.Length - members;
                                    }

                                    for (int wrongway = 0; wrongway < numberWrongway; wrongway++)
                                    {
                                        totalPenalties.Add(
                                            bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null,
                                                split.Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.NotEnoughMembers.BonusPenaltyTimeOrPoints, null));
                                    }
                                }

                                // Each start consumes a visit. With none left, every further start
                                // is penalised and visits stays at 0.
                                if (visits > 0)
                                {
                                    visits--;
                                }
                                else
                                {
                                    split.AddNote("No visits remaining");
                                    totalPenalties.Add(
                                       bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null,
                                           split.Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.NotEnoughVisits.BonusPenaltyTimeOrPoints, null));
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Closes a stint. With no start recorded, it notes the missing start, applies the
                /// optional finish-without-start penalty and deducts the optional assumed time.
                /// With both times present it deducts the difference. A null finish time with a
                /// start present changes nothing.
                /// </summary>
                private void TimeInsideFinish(SplitWorking split, TimeSpan? startTimeInside, TimeSpan? finishTimeInside)
                {
                    if (startTimeInside == null)
                    {
                        // start control not visited
                        split.AddNote("Not visited " + startDescription);
                        if (Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.FinishWithoutStart.BonusPenaltyTimeOrPoints
                            != null)
                        {
                            totalPenalties.Add(
                                bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null,
                                    Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.FinishWithoutStart.BonusPenaltyTimeOrPoints, null));
                        }
                        if (Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.FinishWithoutStart.TimeAssumed != null)
                        {
                            ApplyTimeTaken(split, Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.FinishWithoutStart.TimeAssumed.Value);
                        }
                    }
                    else if (finishTimeInside != null)
                    {
                        ApplyTimeTaken(split, finishTimeInside.Value - startTimeInside.Value);
                    }
                }

                /// <summary>
                /// Deducts a stint from the budget. With 10 minutes left, a 4-minute stint leaves
                /// 6. A stint of exactly 10 leaves zero and is not exceeded. A 12-minute stint is
                /// noted as exceeded and penalised.
                /// </summary>
                private void ApplyTimeTaken(SplitWorking split, TimeSpan timeTaken)
                {
                    split.AddNote(Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, timeTaken) + " inside");
                    if (timeTaken <= time)
                    {
                        time -= timeTaken;
                        split.AddNote("Remaining " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, time));
                    }
                    else
                    {
                        split.AddNote("Exceeded");

                        // The penalty component is given both the time taken and the time that
                        // remained, so it can judge the overrun.
                        totalPenalties.Add(
                            timeLimitPenaltyComponent.ApplyBonusesOrPenalties(split,
                            Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.TooLongInside,
                            timeTaken, time, null));

                        // After an overrun the budget is empty, so later stints also exceed unless
                        // an increase control adds time first.
                        time = TimeSpan.Zero;
                    }
                }

                /// <summary>
                /// The base step runs first. Open stints then each get an adjustment split (one per
                /// competitor still inside when timing per competitor), followed by the unused-time
                /// bonus and finally the penalty cap.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    if (!Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.TimeStartFinishPerComp)
                    {
                        if (startTimeInsideEntry != null)
                        {
                            ApplyStartWithoutFinishPenalty(createSplitForAdjustment);
                        }
                    }
                    else
                    {
                        foreach (var comp in Result.PunchCompetitors)
                        {
                            var startTimeInside = startTimeInsideComp[comp];
                            if (startTimeInside != null)
                            {
                                ApplyStartWithoutFinishPenalty(createSplitForAdjustment);
                            }
                        }
                    }

                    if (Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.UnusedTimeToBonus != null)
                    {
                        // The remaining budget becomes bonus time only when the configured
                        // pre-point requirement is met. A zero budget adds a note but no bonus.
                        createSplitForAdjustment(Result, "Unused time", false, split =>
                        {
                            var invalidPrePoint = prePointResultComponent.InvalidPrePointRequired(split,
                                Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.UnusedTimeToBonus.PrePointRequired,
                                null, null);

                            prePointResultComponent.ProcessPrePointRequired(split, invalidPrePoint,
                                Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.UnusedTimeToBonus.PrePointRequired,
                                null, null);

                            if (!invalidPrePoint)
                            {
                                split.AddNote(split.Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, time));
                                if (time > TimeSpan.Zero)
                                {
                                    new ResultDetail(split).AddBonusTime(time);
                                }
                            }
                        });
                    }

                    if (Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.PenaltyCap != null)
                    {
                        // The cap is worked out from totalPenalties as they stand when this line
                        // runs. TimePenalty is null when they hold no time penalty, and no cap is
                        // then applied.
                        var totalPenalty = new ResultDetailTotal(Result, totalPenalties.ToArray()).TimePenalty;

                        if (totalPenalty != null)
                        {
                            // With a cap of 10 minutes and a total of 14, the adjustment adds a
                            // penalty of 10 − 14 = −4 minutes, bringing the total down to the cap.
                            if (totalPenalty.Value > Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.PenaltyCap.Value)
                            {
                                createSplitForAdjustment(Result, "Penalty capped", false, split =>
                                    {
                                        var resultDetail = new ResultDetail(split);
                                        resultDetail.AddPenaltyTime(Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.PenaltyCap.Value - totalPenalty.Value);
                                        // The adjustment is added to the list, so the exported
                                        // penalty total includes the capped amount.
                                        totalPenalties.Add(resultDetail);
                                    });
                            }
                        }
                    }
                }

                /// <summary>
                /// Adds an adjustment split named after the finish control. It applies the optional
                /// start-without-finish penalty and deducts the optional assumed time through
                /// ApplyTimeTaken, which can itself cause an overrun penalty.
                /// </summary>
                private void ApplyStartWithoutFinishPenalty(CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    createSplitForAdjustment(Result, "Not visited " + finishDescription, false, split =>
                    {
                        if (split.Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.StartWithoutFinish.BonusPenaltyTimeOrPoints != null)
                        {
                            totalPenalties.Add(
                                bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null,
                                    split.Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.StartWithoutFinish.BonusPenaltyTimeOrPoints, null));
                        }
                        if (split.Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.StartWithoutFinish.TimeAssumed != null)
                        {
                            ApplyTimeTaken(split, split.Result.CourseVariant.Course.ComplexScoringConfig.TimeInsideSettings.StartWithoutFinish.TimeAssumed.Value);
                        }
                    }
                     );
                }

                /// <summary>
                /// Adds the remaining budget and this processor's penalty total after the base
                /// columns. Both are read at export time, so they reflect everything added in
                /// AfterAllPunches.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entryEvent, SplitTotal splitTotal)
                {
                    var exportColumns = new List<ExportColumn>(base.ExportColumns(entryEvent, splitTotal));
                    exportColumns.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entryEvent, time, "Time Inside Remaining"));
                    exportColumns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entryEvent, new ResultDetailTotal(Result, totalPenalties.ToArray()), "Time Inside Total Penalties", false));
                    return exportColumns.ToArray();
                }
                #endregion
            }

            private partial class MinecraftResultProcessor : ResultProcessorBase
            {
                #region Private fields



                /// <summary>
                /// Turns configured bonus or penalty settings into result details for the building
                /// rules.
                /// </summary>
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                /// <summary>
                /// Works out bonuses or penalties that depend on a value falling within configured
                /// ranges.
                /// </summary>
                private BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;



                #region Plot-specific fields

                /// <summary>
                /// Cleared by InitaliseStorage at the start of each run.
                /// </summary>
                private bool craftingTableBuilt;

                private bool endoChallengeStarted;
                /// <summary>
                /// Null until a bonus or penalty is recorded for the challenge.
                /// </summary>
                private ResultDetailTotal endoChallengeBonusPenalty;

                /// <summary>Material that competitor is carying</summary>
                private Dictionary<PunchCompetitor, MinecraftMaterial?> carryingMaterial;

                /// <summary>Quantity that competitor is carying</summary>
                private Dictionary<PunchCompetitor, int> carryingQuantity;

                /// <summary>Minecraft object name to configuration</summary>
                private Dictionary<string, MinecraftSettingsObject> objectToConfig;

                /// <summary>Sequence of material so far added to an object</summary>
                private Dictionary<string, List<MinecraftMaterial>> objectToSequenceSoFar;

                /// <summary>Bonus for an object's complete build, if any</summary>
                private Dictionary<string, ResultDetailTotal> objectToBonus;

                /// <summary>
                /// Penalty for an object type not built
                ///  Building one object of a type removes the penalty for all other objects of the type
                /// </summary>
                private Dictionary<MinecraftObjectType, ResultDetailTotal> typesNotBuiltToPenalties;

                #endregion

                #endregion

                public MinecraftResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                #region ResultProcessor implementation

                public override bool ProcessorApplies
                {
                    get { return Result.CourseVariant.Course.ComplexScoringConfig.MinecraftSettings != null; }
                }

                /// <summary>
                /// Resets all building state, so that a run starts with nothing carried, nothing
                /// built and no bonuses or penalties.
                /// </summary>
                public override void InitaliseStorage()
                {
                    bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();

                    #region Plot-specific fields

                    craftingTableBuilt = false;

                    endoChallengeStarted = false;
                    endoChallengeBonusPenalty = null;
                    carryingMaterial = new Dictionary<PunchCompetitor, MinecraftMaterial?>();
                    carryingQuantity = new Dictionary<PunchCompetitor, int>();
                    // Each competitor starts carrying no material and a quantity of 0.
                    foreach (var comp in Result.PunchCompetitors)
                    {
                        carryingMaterial.Add(comp, null);
                        carryingQuantity.Add(comp, 0);
                    }



                    objectToConfig = new Dictionary<string, MinecraftSettingsObject>();
                    objectToSequenceSoFar = new Dictionary<string, List<MinecraftMaterial>>();
                    objectToBonus = new Dictionary<string, ResultDetailTotal>();
                    // Keyed by object name. A name configured twice makes Dictionary.Add throw.
                    foreach (var config in Result.CourseVariant.Course.ComplexScoringConfig.MinecraftSettings.Object)
                    {
                        objectToConfig.Add(config.Name, config);
                        objectToSequenceSoFar.Add(config.Name, new List<MinecraftMaterial>());
                        objectToBonus.Add(config.Name, null);
                    }

                    typesNotBuiltToPenalties = new Dictionary<MinecraftObjectType, ResultDetailTotal>();
                    // One entry for every value of MinecraftObjectType, each null until a penalty
                    // is recorded, so lookups by any type find a key.
                    foreach (MinecraftObjectType type in Enum.GetValues(typeof(MinecraftObjectType)))
                    {
                        typesNotBuiltToPenalties.Add(type, null);
                    }

                    #endregion

                }

                /// <summary>
                /// This processor never marks a split invalid.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }
                
                #endregion

            }
        }
    }
}
