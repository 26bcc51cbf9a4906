/*
 * Part of the Tour de France result processor, which applies only when the course has
 * TourDeFranceSettings. InitaliseStorage sets up per-result storage for the required riders,
 * chosen riders, sponsorship, etape choices and a ranking-points slot for each competition. Before
 * each punch, once elapsed time reaches the automatic rider selection time while riders are still
 * required, it adds an adjustment split that runs AutoAssignRiders. IsInvalid rejects a rider
 * punch when the team is full or no slot of that rider type is left. It rejects an etape already
 * completed, and calls AutoAssignRiders first when riders are still required.
 */
using GaldaVio.Base;
using GaldaVio.GPS;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.SiTimingBase.ManualValue;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            private partial class TourDeFranceResultProcessor : ResultProcessorBase
            {
                private const string AutoAssignedRiderName = "Auto-Assigned";

                ResultProcessorContainerComplex.BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                /// <summary>
                /// Keyed by competition name; every value is null straight after InitaliseStorage.
                /// </summary>
                private Dictionary<string, RankingPointsResultComponent> competitionToRankingPointsComponents;
                /// <summary>
                /// A copy of the configured array, so changes to this list leave the config as is.
                /// </summary>
                private List<TourDeFranceSettingsRiderRequired> ridersRequired;
                private List<Rider> riders;
                private List<Sponsorship> sponsorship;
                private Dictionary<string, string> etapeNamesToChoice;
                private int etapeVisitsSinceRecovery;
                private List<ResultDetailBase> autoAssignRiderPenalties;

                public TourDeFranceResultProcessor(CalculatedResult.SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings != null;
                    }
                }

                /// <summary>
                /// Two competitions with the same name make Dictionary.Add throw an
                /// ArgumentException.
                /// </summary>
                public override void InitaliseStorage()
                {
                    this.bonusPenaltyTimeOrPointsResultComponent = new ResultProcessorContainerComplex.BonusPenaltyTimeOrPointsResultComponent();

                    this.competitionToRankingPointsComponents = new Dictionary<string, ResultProcessorContainerComplex.RankingPointsResultComponent>();
                    foreach (var competition in Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.Competition)
                        this.competitionToRankingPointsComponents.Add(competition.CompetitionName, null);

                    this.ridersRequired = new List<TourDeFranceSettingsRiderRequired>(Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.RiderRequired);
                    this.riders = new List<Rider>();
                    this.sponsorship = new List<Sponsorship>();
                    this.etapeNamesToChoice = new Dictionary<string, string>();
                    this.etapeVisitsSinceRecovery = 0;
                    this.autoAssignRiderPenalties = new List<ResultDetailBase>();
                }

                public override void BeforePunch(TimeSpan? elapsedAllowForExcluded, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.BeforePunch(elapsedAllowForExcluded, createSplitForAdjustment);

                    // Nothing happens without an automatic time or an elapsed time. With an
                    // automatic time of 30:00, an elapsed time of exactly 30:00 already triggers
                    // the split, but only while ridersRequired still has entries.
                    if (Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.RiderSelectionAutomaticAt.HasValue && elapsedAllowForExcluded.HasValue)
                        if (elapsedAllowForExcluded.Value >= Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.RiderSelectionAutomaticAt.Value && this.ridersRequired.Count > 0)
                            createSplitForAdjustment.Invoke(Result, "Auto-Assigned Riders", false, AutoAssignRiders);

                }

                /// <summary>
                /// A split can fail both the rider and the etape checks; each failure adds its own
                /// note.
                /// </summary>
                public override bool IsInvalid(CalculatedResult.SplitWorking split)
                {
                    bool response = false;

                    // The team-full test compares riders.Count with the length of the configured
                    // RiderRequired array, not with ridersRequired.
                    if (split.CourseControl.ComplexScoringConfig.TourDeFranceRiderControl != null)
                        if (this.riders.Count == Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.RiderRequired.Length)
                        {
                            split.AddNote("Already got " + Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.RiderRequired.Length + " riders");
                            response = true;
                        }
                        else if (GetNextRiderRequired(split.CourseControl.ComplexScoringConfig.TourDeFranceRiderControl.RiderType) == null)
                        {
                            split.AddNote("Cannot have another " + split.CourseControl.ComplexScoringConfig.TourDeFranceRiderControl.RiderType + " rider");
                            response = true;
                        }

                    if (split.CourseControl.ComplexScoringConfig.TourDeFranceEtapeControl != null)
                    {
                        // Riders still required are auto-assigned on this split before the
                        // repeat-etape check.
                        if (ridersRequired.Count > 0)
                            AutoAssignRiders(split);

                        // Etapes are matched by name, so a second punch for the same etape name is
                        // invalid.
                        if (etapeNamesToChoice.ContainsKey(split.CourseControl.ComplexScoringConfig.TourDeFranceEtapeControl.EtapeName))
                        {
                            split.AddNote("Already completed " + split.CourseControl.ComplexScoringConfig.TourDeFranceEtapeControl.EtapeName);
                            response = true;
                        }
                    }

                    return response;
                }
            }
        }
    }
}
