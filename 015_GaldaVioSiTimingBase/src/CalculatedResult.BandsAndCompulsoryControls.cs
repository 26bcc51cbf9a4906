/*
 * Applies a set of complex-scoring rules to one result, one processor per rule kind. The rule
 * kinds are class-based bonuses, ranking by a manual value, time and points bands, an elapsed-time
 * footer, bonus or penalty by number punched, compulsory controls, and visit counts per control
 * group. Each processor derives from ResultProcessorBase and fills in the same hooks:
 * ProcessorApplies checks the course or its controls for the rule's config, InitaliseStorage
 * creates per-result state, and BeforeAllPunches, ProcessPunch and AfterAllPunches act around and
 * on each split. ExportColumns and PrintFooter then report what was gathered. State lives in
 * fields that are only created in InitaliseStorage, and most of the actual scoring is handed to
 * shared component objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.SiTimingBase.ManualValue;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    // Not part of CombinedEvent so report results function can be used safely OUTOF SI Timing
    public static partial class CalculatedResult
    {
        static partial class ResultProcessorContainerComplex
        {
            partial class ClassBasedBonusResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Runs only for splits not already marked invalid. For each class-based bonus set
                /// on the punched control, it checks whether the bonus names the entry's class and,
                /// if so, applies it through the shared bonus/penalty component.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        // Checked before the entry checks, so ordinary controls without this
                        // config never get the notes below.
                        if (split.CourseControl.ComplexScoringConfig.ClassBasedBonus == null)
                            return;
                        // Only an EntryEvent carries a Class here. Any other entry type gets a
                        // note on the split instead of a bonus, and processing of this split
                        // stops.
                        EntryEvent entry = Result.Entry as EntryEvent;
                        if (entry == null)
                        {
                            split.AddNote("Cannot do Class based bonus for pending entry!");
                            return;
                        }

                        // An entry without a class cannot match any bonus, so it is noted on the
                        // split rather than silently skipped.
                        if (entry.Class == null)
                        {
                            split.AddNote("Cannot do Class based bonus for entry with no Class!");
                            return;
                        }

                        // Matching is exact string equality on the class name. If several
                        // configured bonuses name the same class, each one is applied in turn to
                        // the same split.
                        foreach (ClassBasedBonus classBasedBonus in split.CourseControl.ComplexScoringConfig.ClassBasedBonus)
                            if (classBasedBonus.ClassName == entry.Class.Name)
                                bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, split.CourseControl, classBasedBonus.BonusPenaltyTimeOrPoints, null);
                    }
                }
            }

            /// <summary>
            /// Ranks entries on a decimal manual value and gives ranking points by position. All
            /// the work happens before punches: each value is registered with a ranking
            /// coordinator. Position and bonus are only read back when exporting, and ProcessPunch
            /// does nothing.
            /// </summary>
            class ManualValueRankingPointsResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Keyed by manual value name. A value is null when the entry had no decimal value
                /// under that name, so the key still exists and its export columns come out empty.
                /// </summary>
                Dictionary<string, ResultProcessorContainerComplex.RankingPointsResultComponent> manualValueRankingPointsResultComponent;

                public ManualValueRankingPointsResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        // Looks only at course-level config; the controls of the variant are not
                        // consulted.
                        return Result.CourseVariant.Course.ComplexScoringConfig.ManualValueRankingPoints != null;
                    }
                }

                public override void InitaliseStorage()
                {
                    manualValueRankingPointsResultComponent = new Dictionary<string, ResultProcessorContainerComplex.RankingPointsResultComponent>();
                }

                public override void BeforeAllPunches(CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.BeforeAllPunches(createSplitForAdjustment);

                    // Every configured ranking gets a dictionary key, even when the entry lacks
                    // the value, so each entry exports the same set of columns. Two configs with
                    // the same ManualValueName would make Dictionary.Add throw.
                    foreach (ManualValueRankingPoints manualValueRanking in Result.CourseVariant.Course.ComplexScoringConfig.ManualValueRankingPoints)
                    {
                        {
                            // The as cast yields null when the value is missing or is not a
                            // decimal. In that case the entry is not added to that ranking and no
                            // adjustment split is made.
                            ManualValueDecimal manValue = Result.Entry.GetManualValue(manualValueRanking.ManualValueName) as ManualValueDecimal;
                            ResultProcessorContainerComplex.RankingPointsResultComponent rankingPointsResultComponent = null;
                            if (manValue != null)
                            {
                                // Registers this entry's value under the manual value name. The
                                // returned component's Position and Bonus are read later in
                                // ExportColumns.
                                rankingPointsResultComponent = ResultProcessorContainerComplex.RankingPointsResultComponent.AddToRankingCoordinator(Result, manualValueRanking.ManualValueName, manualValueRanking.RankingPoints, manValue.Value);
                                // Adds an adjustment split titled with the formatted value name,
                                // carrying the value as displayed plus a note. The lambda captures
                                // manValue, which is declared inside the loop, so each split shows
                                // its own value.
                                createSplitForAdjustment(Result, CommonFunctions.FormatEnumName(manualValueRanking.ManualValueName), false, (split) => { split.AddNote(manValue.StringValue(TimeFormatType.Display, Result.CourseVariant.Course.Event)); split.AddNote("Ranked later"); });
                            }
                            manualValueRankingPointsResultComponent.Add(manualValueRanking.ManualValueName, rankingPointsResultComponent);
                        }
                    }
                }

                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }

                public override void ProcessPunch(SplitWorking split)
                {
                }

                /// <summary>
                /// For each configured name, adds a position column and then the bonus detail
                /// columns, titled with the name plus " Pos" and " Bonus".
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
                    foreach (string manualValueName in manualValueRankingPointsResultComponent.Keys)
                    {
                        ResultProcessorContainerComplex.RankingPointsResultComponent rankingPointsResultComponent = manualValueRankingPointsResultComponent[manualValueName];
                        // A null component, meaning the entry had no value, gives a null position
                        // rather than an exception.
                        columns.Add(new ExportColumnPosition(entry, rankingPointsResultComponent?.Position, manualValueName + " Pos"));
                        columns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, rankingPointsResultComponent?.Bonus, manualValueName + " Bonus"));
                    }
                    return columns.ToArray();
                }
            }


            /// <summary>
            /// Applies time-band scoring through one shared component per result. Punches at an
            /// offset control reset the band offset, and punches at band controls are scored
            /// against it, so the order of punches along the course decides which offset each band
            /// sees.
            /// </summary>
            class TimeBandControlResultProcessor : ResultProcessorBase
            {
                private ResultProcessorContainerComplex.TimeBandControlResultCompenent timeBandComponent;

                public TimeBandControlResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        // Applies if any control of the course variant has a time-band config.
                        // Offset controls alone do not switch the processor on.
                        foreach (CourseControl control in Result.CourseVariant.Controls)
                            if (control.ComplexScoringConfig.TimeBandControl != null)
                                return true;
                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                    timeBandComponent = new ResultProcessorContainerComplex.TimeBandControlResultCompenent();
                }

                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }

                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        // The offset is handled before the band, so a control that is both an
                        // offset and a band control is scored against its own punch time. A
                        // missing time only adds a note here and keeps the previous offset.
                        if (split.CourseControl.ComplexScoringConfig.OpenBandOffsetControl != null)
                        {
                            if (!split.PunchTime().HasValue)
                            {
                                split.AddNote("Null punch time");
                            }
                            else
                            {
                                timeBandComponent.SetOffset(split.PunchTime().Value);
                            }
                        }
                        
                        if (split.CourseControl.ComplexScoringConfig.TimeBandControl != null)
                        {
                            // Unlike the offset branch, a missing punch time ends processing of
                            // this split, because a band cannot be scored without a time.
                            if (!split.PunchTime().HasValue)
                            {
                                split.AddNote("Null punch time");
                                return;
                            }                           

                            timeBandComponent.ProcessPunch(split, split.PunchTime().Value, split.CourseControl.ComplexScoringConfig.TimeBandControl);
                        }
                    }
                }
            }

            /// <summary>
            /// Points-band scoring works like the time-band processor, but it can also mark splits
            /// invalid through IsInvalid. It is switched on by non-empty course-level
            /// PointsSettings rather than by any control config.
            /// </summary>
            class PointsBandControlResultProcessor : ResultProcessorBase
            {
                private PointsBandControlResultComponent pointsBandComponent;

                public PointsBandControlResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        // Both the null check and the length check are needed: an empty
                        // PointsSettings array leaves the processor off.
                        return Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings != null && Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings.Length > 0;
                    }
                }

                public override void InitaliseStorage()
                {
                    pointsBandComponent = new PointsBandControlResultComponent();
                }

                /// <summary>
                /// Only controls with PointsBandControls can be made invalid. The decision is left
                /// to the component, which sees the split and the band config.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    bool invalid = false;
                    if (split.CourseControl.ComplexScoringConfig.PointsBandControls != null)
                    {
                        if (pointsBandComponent.IsInvalid(split, split.CourseControl.ComplexScoringConfig.PointsBandControls))
                            invalid = true;
                    }
                    return invalid;
                }

                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        // Same offset handling as for time bands: a missing time adds a note and
                        // keeps the earlier offset, and the band check below still runs.
                        if (split.CourseControl.ComplexScoringConfig.OpenBandOffsetControl != null)
                        {
                            if (!split.PunchTime().HasValue)
                            {
                                split.AddNote("Null punch time");
                            }
                            else
                                pointsBandComponent.SetOffSet(split.PunchTime().Value);
                        }

                        // No punch time is passed here; the component receives the split itself,
                        // so the band punch is processed even when the offset branch saw no time.
                        if (split.CourseControl.ComplexScoringConfig.PointsBandControls != null)
                            pointsBandComponent.ProcessPunch(split, split.CourseControl.ComplexScoringConfig.PointsBandControls);
                    }
                }

            }

            /// <summary>
            /// Has no per-punch work. Its only effect is the extra footer lines built from the
            /// split total.
            /// </summary>
            class ElapsedTimeResultProcessor : ResultProcessorBase
            {
                public ElapsedTimeResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }
                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.CourseVariant.Course.ComplexScoringConfig.ElapsedTimeSettings != null;
                    }
                }

                public override void InitaliseStorage()
                {
                }

                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }

                public override void ProcessPunch(SplitWorking split)
                {
                }

                /// <summary>
                /// FinishTime is treated as the adjusted time, and excluded time is added back to
                /// get elapsed time. For example, finish 1:10:00 with 0:05:00 excluded prints
                /// Elapsed Time 1:15:00, Total Timeout 0:05:00 and Adjusted Time 1:10:00.
                /// </summary>
                public override FooterLine[] PrintFooter(SplitTotal splitTotal)
                {
                    List<FooterLine> footerLines = new List<FooterLine>(base.PrintFooter(splitTotal));
                    // With no finish time, only the base footer lines are returned.
                    if (splitTotal.FinishTime != null)
                    {
                        footerLines.Add(FooterLine.TitleAndValue("Elapsed Time", Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, splitTotal.FinishTime.Value + splitTotal.TotalExcluded)));
                        // Timeout and adjusted lines are printed only when some time was excluded;
                        // otherwise elapsed and adjusted would be the same.
                        if (splitTotal.TotalExcluded != TimeSpan.Zero)
                        {
                            footerLines.Add(FooterLine.TitleAndValue("Total Timeout", Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, splitTotal.TotalExcluded)));
                            footerLines.Add(FooterLine.TitleAndValue("Adjusted Time", Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, splitTotal.FinishTime)));
                        }
                    }
                    return footerLines.ToArray();
                }
            }

            /// <summary>
            /// Gives a bonus or penalty based on the configured rules of each control. One
            /// component instance keeps its state across all punches of this result.
            /// </summary>
            class NumberPunchedBonusPenaltyResultProcessor : ResultProcessorBase
            {
                private NumberPunchedBonusPenaltyResultComponent numberPunchedBonusPenaltyResultComponent;

                public NumberPunchedBonusPenaltyResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        // Applies if any control of the variant has a non-empty
                        // NumberPunchedBonusPenalty array; null and empty are treated alike.
                        foreach (CourseControl control in Result.CourseVariant.Controls)
                            if (control.ComplexScoringConfig.NumberPunchedBonusPenalty != null && control.ComplexScoringConfig.NumberPunchedBonusPenalty.Length > 0)
                                return true;
                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                    numberPunchedBonusPenaltyResultComponent = new NumberPunchedBonusPenaltyResultComponent();
                }

                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }

                public override void ProcessPunch(SplitWorking split)
                {
                    // Repeats the non-empty check for each control, so controls without rules
                    // never reach the component.
                    if (!split.Invalid && split.CourseControl.ComplexScoringConfig.NumberPunchedBonusPenalty != null && split.CourseControl.ComplexScoringConfig.NumberPunchedBonusPenalty.Length > 0)
                    {
                        numberPunchedBonusPenaltyResultComponent.ProcessPunch(split, split.CourseControl.ComplexScoringConfig.NumberPunchedBonusPenalty);
                    }
                }
            }

            /// <summary>
            /// Records visits to compulsory controls while punches are processed. After all punches
            /// it checks every compulsory control of the course against those records.
            /// </summary>
            class CompulsoryControlResultProcessor : ResultProcessorBase
            {
                CompulsoryControlComponent compulsoryControlComponent;

                public CompulsoryControlResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl control in Result.CourseVariant.Controls)
                            if (control.ComplexScoringConfig.CompulsoryControl != null)
                                return true;
                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                    compulsoryControlComponent = new CompulsoryControlComponent();
                }

                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }

                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid && split.CourseControl.ComplexScoringConfig.CompulsoryControl != null)
                    {
                        // Only valid splits are recorded. An invalid punch at a compulsory control
                        // therefore does not count as a visit when CheckVisited runs.
                        compulsoryControlComponent.AddControlVisit(split.CourseControl);
                    }
                }

                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    // Base work runs first, then the checks go through the variant's controls in
                    // course order. Each check gets the delegates so the component can read totals
                    // and add adjustment splits.
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    foreach (CourseControl control in Result.CourseVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.CompulsoryControl != null)
                        {
                            compulsoryControlComponent.CheckVisited(Result, getSplitTotal, createSplitForAdjustment, control, control.ComplexScoringConfig.CompulsoryControl);
                        }
                    }
                }

                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
                    foreach (CourseControl control in Result.CourseVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.CompulsoryControl != null)
                        {
                            // One group of detail columns per compulsory control, titled with the
                            // short control name from the event's naming model, holding that
                            // control's bonus or penalty.
                            columns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, compulsoryControlComponent.GetBonusPenaltyForControl(control), Result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameShort(control)));
                        }
                    }
                    return columns.ToArray();
                }
            }


            /// <summary>
            /// Counts distinct controls visited in each control group, either for the whole entry
            /// or per PunchCompetitor when PerCard is set. These counts are turned into bonuses or
            /// penalties, either at each visit or once at the end when ApplyAtEnd is set. Every
            /// resulting detail total is kept per group for export.
            /// </summary>
            class ControlGroupNumberVisitsResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Each per-card group always gets ten competitor column slots, so the column
                /// layout is the same whatever the team size. Competitors past the tenth are not
                /// exported.
                /// </summary>
                const int MaxCompsExport = 10;

                NumberOfVisitsResultComponent numberOfVisitsResultComponent;

                Dictionary<string, ControlGroupNumberOfVisits> controlGroupNumberVisitsLookup;
                /// <summary>
                /// A group's end-of-course rules apply only while this flag is true. It starts true
                /// without a ControlGroupActive config, or with AlwaysActive set, or when a string
                /// manual value contains the group name. Punching a control whose group link has
                /// ControlGroupActive also sets it.
                /// </summary>
                Dictionary<string, bool> activeGroups;

                /// <summary>
                /// Opening count per group taken from an integer manual value, 0 otherwise. It is
                /// added only to entry-level counts, never to per-card counts.
                /// </summary>
                Dictionary<string, int> visitsCarriedForward;

                /// <summary>
                /// Distinct controls visited per group for the whole entry. Only groups with
                /// PerCard false have a key here.
                /// </summary>
                Dictionary<string, List<CourseControl>> controlsVisitedPerGroupEntry;
                /// <summary>
                /// Distinct controls visited per group and per competitor. Only PerCard groups have
                /// a key, and each one is filled with every competitor at initialisation.
                /// </summary>
                Dictionary<string, Dictionary<PunchCompetitor, List<CourseControl>>> controlsVisitedPerGroupComp;

                /// <summary>
                /// Group name of the last group link processed. ContiguousVisits compares against
                /// it to decide when counts restart.
                /// </summary>
                string lastControlGroupVisitedEntry;
                Dictionary<PunchCompetitor, string> lastControlGroupVisitedComp;

                /// <summary>
                /// Collects every detail total produced for a group, both per visit and at the end,
                /// so the export can show one combined total per group.
                /// </summary>
                Dictionary<string, List<ResultDetailTotal>> groupToBonusPenalties;

                public ControlGroupNumberVisitsResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        if (Result.CourseVariant.Course.ComplexScoringConfig.ControlGroup != null)
                            foreach (ControlGroup controlGroup in Result.CourseVariant.Course.ComplexScoringConfig.ControlGroup)
                                if (controlGroup.ControlGroupNumberOfVisits != null)
                                    return true;

                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                    numberOfVisitsResultComponent = new NumberOfVisitsResultComponent();

                    controlGroupNumberVisitsLookup = new Dictionary<string, ControlGroupNumberOfVisits>();
                    activeGroups = new Dictionary<string, bool>();

                    visitsCarriedForward = new Dictionary<string, int>();

                    controlsVisitedPerGroupEntry = new Dictionary<string, List<CourseControl>>();
                    controlsVisitedPerGroupComp = new Dictionary<string, Dictionary<PunchCompetitor, List<CourseControl>>>();

                    lastControlGroupVisitedEntry = null;
                    lastControlGroupVisitedComp = new Dictionary<PunchCompetitor, string>();

                    groupToBonusPenalties = new Dictionary<string, List<ResultDetailTotal>>();

                    // No null check is needed here, since ProcessorApplies is only true when
                    // ControlGroup is non-null. Groups without ControlGroupNumberOfVisits get no
                    // entries in any of these dictionaries, and a repeated GroupName would make
                    // Add throw.
                    foreach (ControlGroup controlGroup in Result.CourseVariant.Course.ComplexScoringConfig.ControlGroup)
                    {
                        if (controlGroup.ControlGroupNumberOfVisits != null)
                        {
                            controlGroupNumberVisitsLookup.Add(controlGroup.GroupName, controlGroup.ControlGroupNumberOfVisits);

                            bool active = true;
                            if (controlGroup.ControlGroupActive != null)
                            {
                                active = false;
                                if (controlGroup.ControlGroupActive.AlwaysActive)
                                {
                                    active = true;
                                }
                                else if (!string.IsNullOrEmpty(controlGroup.ControlGroupActive.ManualValueFieldName))
                                {
                                    ManualValueString manValue = Result.Entry.GetManualValue(controlGroup.ControlGroupActive.ManualValueFieldName) as ManualValueString;
                                    // This is a substring test on the manual value. For example, a
                                    // value of "Red Blue" activates both a group named Red and a
                                    // group named Blue.
                                    if (manValue != null && manValue.Value.Contains(controlGroup.GroupName))
                                    {
                                        active = true;
                                    }
                                }
                            }
                            activeGroups.Add(controlGroup.GroupName, active);

                            visitsCarriedForward.Add(controlGroup.GroupName, 0);

                            // Entry-level groups get a single list. Per-card groups get one list
                            // per competitor, created up front so later lookups by competitor
                            // always find a list.
                            if (controlGroup.ControlGroupNumberOfVisits.PerCard == false)
                            {
                                controlsVisitedPerGroupEntry.Add(controlGroup.GroupName, new List<CourseControl>());
                            }
                            else
                            {
                                controlsVisitedPerGroupComp.Add(controlGroup.GroupName, new Dictionary<PunchCompetitor, List<CourseControl>>());
                                foreach (PunchCompetitor punchCompetitor in Result.PunchCompetitors)
                                {
                                    controlsVisitedPerGroupComp[controlGroup.GroupName].Add(punchCompetitor, new List<CourseControl>());
                                }
                            }

                            groupToBonusPenalties.Add(controlGroup.GroupName, new List<ResultDetailTotal>());
                        }
                    }

                    // Every competitor starts with no last group, so the first group link always
                    // counts as a change for ContiguousVisits.
                    foreach (PunchCompetitor punchCompetitor in Result.PunchCompetitors)
                    {
                        lastControlGroupVisitedComp.Add(punchCompetitor, null);
                    }
                }

                /// <summary>
                /// Replaces the zero opening count with the entry's integer manual value, where one
                /// is configured and present. It also adds an adjustment split showing that value.
                /// A missing or non-integer value leaves the count at 0 and adds no split.
                /// </summary>
                public override void BeforeAllPunches(CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.BeforeAllPunches(createSplitForAdjustment);

                    foreach (ControlGroup controlGroup in Result.CourseVariant.Course.ComplexScoringConfig.ControlGroup)
                    {
                        if (controlGroup.ControlGroupNumberOfVisits != null && !string.IsNullOrEmpty(controlGroup.ControlGroupNumberOfVisits.ManualValueFieldForOpeningCount))
                        {
                            {
                                ManualValueInteger manValue = Result.Entry.GetManualValue(controlGroup.ControlGroupNumberOfVisits.ManualValueFieldForOpeningCount) as ManualValueInteger;
                                if (manValue != null)
                                {
                                    int opening = manValue.Value;
                                    visitsCarriedForward[controlGroup.GroupName] = opening;
                                    // The lambda captures manValue, which is declared inside the
                                    // loop, so each adjustment split shows its own group's value.
                                    createSplitForAdjustment(Result, controlGroup.ControlGroupNumberOfVisits.ManualValueFieldForOpeningCount, false, (split) => { split.AddNote(manValue.StringValue(TimeFormatType.Display, Result.CourseVariant.Course.Event)); });
                                }
                            }
                        }
                    }
                }

                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                /// A control can link to several groups, and each link is handled in order. A
                /// control already in a group's list is not counted again. For a ContiguousVisits
                /// group, moving into it from another group clears every group's list. For example,
                /// with A holding controls 1 and 2 and B holding control 3, punching 1, 2, 3, 1
                /// gives A a count of 2, then B a count of 1, then A a count of 1.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid && split.CourseControl.ComplexScoringConfig.ControlGroupControl != null && split.CourseControl.ComplexScoringConfig.ControlGroupControl.Length > 0)
                    {
                        foreach (ControlGroupControl controlGroupControl in split.CourseControl.ComplexScoringConfig.ControlGroupControl)
                        {
                            // Activation only affects the end-of-course rules in AfterAllPunches;
                            // per-visit rules below apply whether or not the group is active.
                            if (controlGroupControl.ControlGroupActive != null && activeGroups[controlGroupControl.GroupName] == false)
                            {
                                activeGroups[controlGroupControl.GroupName] = true;
                            }

                            // This entry-level branch runs only for non-per-card groups, and only
                            // on the first visit to this control within the current list.
                            if (controlsVisitedPerGroupEntry.ContainsKey(controlGroupControl.GroupName) && controlsVisitedPerGroupEntry[controlGroupControl.GroupName].Contains(split.CourseControl) == false)
                            {
                                if (controlGroupNumberVisitsLookup[controlGroupControl.GroupName].ContiguousVisits && controlGroupControl.GroupName != lastControlGroupVisitedEntry)
                                {
                                    // All entry-level groups are cleared, not just this one, so
                                    // leaving a group loses its count even if the group is later
                                    // re-entered.
                                    foreach (string groupName in controlsVisitedPerGroupEntry.Keys)
                                    {
                                        controlsVisitedPerGroupEntry[groupName].Clear();
                                    }
                                }
                                controlsVisitedPerGroupEntry[controlGroupControl.GroupName].Add(split.CourseControl);
                                if (!string.IsNullOrEmpty(controlGroupNumberVisitsLookup[controlGroupControl.GroupName].NoteOnVisit))
                                {
                                    split.AddNote(controlGroupNumberVisitsLookup[controlGroupControl.GroupName].NoteOnVisit);
                                }

                                // The count passed in includes the carried-forward opening count.
                                // For example, an opening count of 3 plus a second distinct
                                // control gives 5.
                                groupToBonusPenalties[controlGroupControl.GroupName].Add(numberOfVisitsResultComponent.ProcessNumberOfVisits(split, NumberOfVisitsToApply(controlGroupControl),
                                    visitsCarriedForward[controlGroupControl.GroupName] + controlsVisitedPerGroupEntry[controlGroupControl.GroupName].Count, controlGroupControl.GroupName));
                            }

                            // Per-card groups are counted separately for each competitor on the
                            // split, with no opening count added.
                            if (controlsVisitedPerGroupComp.ContainsKey(controlGroupControl.GroupName))
                            {
                                foreach (PunchCompetitor punchCompetitor in split.PunchCompetitors)
                                {
                                    if (controlsVisitedPerGroupComp[controlGroupControl.GroupName][punchCompetitor].Contains(split.CourseControl) == false)
                                    {
                                        if (controlGroupNumberVisitsLookup[controlGroupControl.GroupName].ContiguousVisits && controlGroupControl.GroupName != lastControlGroupVisitedComp[punchCompetitor])
                                        {
                                            foreach (string groupName in controlsVisitedPerGroupComp.Keys)
                                            {
                                                controlsVisitedPerGroupComp[groupName][punchCompetitor].Clear();
                                            }
                                        }
                                        controlsVisitedPerGroupComp[controlGroupControl.GroupName][punchCompetitor].Add(split.CourseControl);
                                        if (!string.IsNullOrEmpty(controlGroupNumberVisitsLookup[controlGroupControl.GroupName].NoteOnVisit))
                                        {
                                            split.AddNote(controlGroupNumberVisitsLookup[controlGroupControl.GroupName].NoteOnVisit);
                                        }

                                        // The label adds the competitor's representation so each
                                        // competitor's bonus or penalty can be told apart.
                                        groupToBonusPenalties[controlGroupControl.GroupName].Add(numberOfVisitsResultComponent.ProcessNumberOfVisits(split, NumberOfVisitsToApply(controlGroupControl),
                                            controlsVisitedPerGroupComp[controlGroupControl.GroupName][punchCompetitor].Count, controlGroupControl.GroupName + " " + punchCompetitor.Representation));
                                    }
                                }
                            }
                            // The last group is updated even when the visit was not counted.
                            // Because this happens after each link, a later link on the same
                            // control sees the earlier link's group as the last one visited.
                            lastControlGroupVisitedEntry = controlGroupControl.GroupName;
                            foreach (PunchCompetitor punchCompetitor in split.PunchCompetitors)
                            {
                                lastControlGroupVisitedComp[punchCompetitor] = controlGroupControl.GroupName;
                            }
                        }
                    }
                }

                /// <summary>
                /// Builds the rules that apply at a single visit. Group-level rules are included
                /// only when ApplyAtEnd is off, since otherwise AfterAllPunches applies them. Rules
                /// on this control's own group link are always included.
                /// </summary>
                NumberOfVisits[] NumberOfVisitsToApply(ControlGroupControl controlGroupControl)
                {
                    List<NumberOfVisits> allNumberOfVisits = new List<NumberOfVisits>();

                    if (controlGroupNumberVisitsLookup[controlGroupControl.GroupName].NumberOfVisits != null && controlGroupNumberVisitsLookup[controlGroupControl.GroupName].ApplyAtEnd == false)
                    {
                        allNumberOfVisits.AddRange(controlGroupNumberVisitsLookup[controlGroupControl.GroupName].NumberOfVisits);
                    }

                    if (controlGroupControl.ControlGroupNumberOfVisits != null)
                    {
                        allNumberOfVisits.AddRange(controlGroupControl.ControlGroupNumberOfVisits.NumberOfVisits);
                    }

                    return allNumberOfVisits.ToArray();
                }

                /// <summary>
                /// Applies ApplyAtEnd rules once per active group, using the final counts, which
                /// reflect any clearing done by ContiguousVisits. The overload used takes the
                /// result and the adjustment delegate instead of a split.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    foreach (ControlGroup controlGroup in Result.CourseVariant.Course.ComplexScoringConfig.ControlGroup)
                    {
                        if (controlGroup.ControlGroupNumberOfVisits != null && activeGroups[controlGroup.GroupName] == true && controlGroup.ControlGroupNumberOfVisits.NumberOfVisits != null && controlGroup.ControlGroupNumberOfVisits.ApplyAtEnd)
                        {
                            if (!controlGroup.ControlGroupNumberOfVisits.PerCard)
                            {
                                // For entry-level groups, the final count includes the opening
                                // count, matching the per-visit counts above.
                                groupToBonusPenalties[controlGroup.GroupName].Add(numberOfVisitsResultComponent.ProcessNumberOfVisits(Result, createSplitForAdjustment, controlGroup.ControlGroupNumberOfVisits.NumberOfVisits,
                                    visitsCarriedForward[controlGroup.GroupName] + controlsVisitedPerGroupEntry[controlGroup.GroupName].Count, controlGroup.GroupName));
                            }
                            else
                            {
                                // Per-card groups get one evaluation per competitor, using that
                                // competitor's count only.
                                foreach (PunchCompetitor punchCompetitor in Result.PunchCompetitors)
                                {
                                    groupToBonusPenalties[controlGroup.GroupName].Add(numberOfVisitsResultComponent.ProcessNumberOfVisits(Result, createSplitForAdjustment, controlGroup.ControlGroupNumberOfVisits.NumberOfVisits,
                                        controlsVisitedPerGroupComp[controlGroup.GroupName][punchCompetitor].Count, controlGroup.GroupName + " " + punchCompetitor.Representation));
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Entry-level columns show the raw number of distinct controls in the current
                /// list, without the opening count that the footer and scoring add.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
                    foreach (string groupName in controlsVisitedPerGroupEntry.Keys)
                    {
                        columns.Add(new ExportColumnInt(entry, controlsVisitedPerGroupEntry[groupName].Count, "Visits to " + groupName));
                    }

                    // Slot is the outer loop and group the inner, so the columns run competitor 1
                    // for every group, then competitor 2, and so on. Slots beyond the team size
                    // get a null value.
                    for (int i = 0; i < MaxCompsExport; i ++)
                    {
                        foreach (string groupName in controlsVisitedPerGroupComp.Keys)
                        {
                            int? val = null;
                            if (Result.PunchCompetitors.Length > i)
                                val = controlsVisitedPerGroupComp[groupName][Result.PunchCompetitors[i]].Count;

                            columns.Add(new ExportColumnInt(entry, val, "Visits to " + groupName + " Competitor" + (i+1).ToString()));
                        }
                    }

                    foreach (string groupName in groupToBonusPenalties.Keys)
                    {
                        // One detail total per group, built from every bonus or penalty recorded
                        // for it during and after the punches.
                        columns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, new ResultDetailTotal(Result, groupToBonusPenalties[groupName].ToArray()), "Bonus/Pens Visits to " + groupName));
                    }

                    return columns.ToArray();
                }

                /// <summary>
                /// Prints counts only for groups with PrintCountOnFooter. Entry-level lines include
                /// the opening count; per-card groups print one line per competitor.
                /// </summary>
                public override FooterLine[] PrintFooter(SplitTotal splitTotal)
                {
                    List<FooterLine> footerLines = new List<FooterLine>(base.PrintFooter(splitTotal));
                    foreach (ControlGroup controlGroup in Result.CourseVariant.Course.ComplexScoringConfig.ControlGroup)
                    {
                        if (controlGroup.ControlGroupNumberOfVisits != null && controlGroup.ControlGroupNumberOfVisits.PrintCountOnFooter)
                        {
                            if (!controlGroup.ControlGroupNumberOfVisits.PerCard)
                            {
                                footerLines.Add(FooterLine.TitleAndValue(CommonFunctions.FormatEnumName(controlGroup.GroupName), (visitsCarriedForward[controlGroup.GroupName] + controlsVisitedPerGroupEntry[controlGroup.GroupName].Count).ToString()));
                            }
                            else
                            {
                                foreach (PunchCompetitor punchCompetitor in Result.PunchCompetitors)
                                {
                                    footerLines.Add(FooterLine.TitleAndValue(CommonFunctions.FormatEnumName(controlGroup.GroupName) + " " + punchCompetitor.Representation, controlsVisitedPerGroupComp[controlGroup.GroupName][punchCompetitor].Count.ToString()));
                                }
                            }
                        }
                    }

                    return footerLines.ToArray();
                }
            }

            partial class NumberControlGroupsVisitedResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Holds a fresh visits component and a list of group names for each result. Both
                /// are only created in InitaliseStorage.
                /// </summary>
                NumberOfVisitsResultComponent numberOfVisitsResultComponent;

                List<string> controlGroupsVisited;

                public NumberControlGroupsVisitedResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        // Switched on by course-level config alone; the controls of the variant
                        // are not checked.
                        return Result.CourseVariant.Course.ComplexScoringConfig.NumberControlGroupsVisited != null;
                    }
                }

                public override void InitaliseStorage()
                {
                    numberOfVisitsResultComponent = new NumberOfVisitsResultComponent();
                    controlGroupsVisited = new List<string>();
                }

                /// <summary>
                /// This processor never marks a split invalid.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }
            }
        }

    

    }
}
