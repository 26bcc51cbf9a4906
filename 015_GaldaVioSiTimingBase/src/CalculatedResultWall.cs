/*
 * Scores a wall-building course where competitors pick up resources at resource controls and
 * deliver them to wall controls, while timed waves wear the walls down. ProcessPunch tracks what
 * each punching competitor carries and the last control and resource location they visited, and at
 * a wall control it turns the carried load into an increase of that wall's level. ApplyWaves
 * subtracts wave damage from wallLevels and records a wall-breached penalty for each wave.
 * AfterAllPunches applies the waves that are still outstanding, and ExportColumns then reads the
 * per-wave penalties.
 */
using System.Collections.Generic;
using System;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            private partial class WallResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Applies every configured wave whose time is after lastWaveAt and no later than
                /// timeAt, each through its own adjustment split, and advances lastWaveAt so a wave
                /// is applied only once.
                /// </summary>
                private void ApplyWaves(TimeSpan timeAt, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    foreach (ComplexScoringConfig.WallSettingsWave wave in Result.CourseVariant.Course.ComplexScoringConfig.WallSettings.Wave)
                    {
                        // Wall repair waves
                        if (wave.Time > lastWaveAt && wave.Time <= timeAt)
                        {
                            // The penalty list is keyed by wave time, and ExportColumns later
                            // reads it the same way.
                            wavePenalties.Add(wave.Time, new List<ResultDetailBase>());
                            createSplitForAdjustment(Result, "Wave " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, wave.Time),
                                        false, (split) =>
                                        {
                                            foreach (ComplexScoringConfig.WallSettingsWaveDamage damage in wave.Damage)
                                            {
                                                // Example: a wall at 3 hit by damage 5 would go to
                                                // -2 and is clamped to 0.
                                                wallLevels[damage.WallName] = wallLevels[damage.WallName] - damage.Value;
                                                if (wallLevels[damage.WallName] < 0)
                                                {
                                                    wallLevels[damage.WallName] = 0;
                                                }
                                                split.AddNote(damage.WallName + ": " + wallLevels[damage.WallName].ToString());
                                                // The penalty is added whenever a damaged wall ends
                                                // at 0, including a wall that was already at 0
                                                // before this wave.
                                                if (wallLevels[damage.WallName] == 0)
                                                {
                                                    wavePenalties[wave.Time].Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, Result.CourseVariant.Course.ComplexScoringConfig.WallSettings.WallBreached.BonusPenaltyTimeOrPoints));
                                                }
                                            }
                                        });
                            // Waves are visited in configuration order, so lastWaveAt holds the
                            // last wave applied in that order.
                            lastWaveAt = wave.Time;
                        }
                    }
                }

                /// <summary>
                /// With UniquePickup set, a competitor carrying any resource at all, not only
                /// another unique one, makes the punch invalid.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    // Unique wall resource control
                    bool invalid = false;
                    if (split.CourseControl.ComplexScoringConfig.WallResourceControl != null)
                    {
                        foreach (PunchCompetitor punchCompetitor in split.PunchCompetitors)
                        {
                            // Each competitor on a shared split is checked separately, and any one
                            // of them carrying something invalidates the whole split.
                            if (split.CourseControl.ComplexScoringConfig.WallResourceControl.UniquePickup && wallResourcesBeingCarried[punchCompetitor].Count > 0)
                            {
                                split.AddNote("Carrying something already");
                                invalid = true;
                            }
                        }
                    }
                    return (invalid);
                }

                /// <summary>
                /// Valid splits update carried resources and wall levels, but the last-control
                /// bookkeeping at the end runs for invalid splits too.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        // Wall resource control
                        if (split.CourseControl.ComplexScoringConfig.WallResourceControl != null)
                        {
                            foreach (PunchCompetitor punchCompetitor in split.PunchCompetitors)
                            {
                                // Lose what you are carrying if it is a new unique resource
                                foreach (ComplexScoringConfig.WallResourceControl wallResourceBeingCarried in wallResourcesBeingCarried[punchCompetitor].ToArray())
                                {
                                    // Any valid resource-control punch drops previously carried
                                    // unique pickups, whether or not the new control is unique;
                                    // the list is copied first so removing items does not disturb
                                    // the loop.
                                    if (wallResourceBeingCarried.UniquePickup)
                                    {
                                        wallResourcesBeingCarried[punchCompetitor].Remove(wallResourceBeingCarried);
                                        split.AddNote("Lost " + wallResourceBeingCarried.ResourceLocation);
                                    }
                                }

                                // Set when any resource at this control is refused, either because
                                // the same resource from this location is already carried or
                                // because of shuttle running.
                                bool alreadyCarryingSomethingAtNewLocation = false;
                                foreach (ComplexScoringConfig.WallResourceControlResource resource in split.CourseControl.ComplexScoringConfig.WallResourceControl.Resource)
                                {
                                    foreach (ComplexScoringConfig.WallResourceControl wallResourceBeingCarried in wallResourcesBeingCarried[punchCompetitor])
                                    {
                                        // Are you already carrying it at that location?
                                        if (wallResourceBeingCarried.ResourceLocation == split.CourseControl.ComplexScoringConfig.WallResourceControl.ResourceLocation
                                            && wallResourceBeingCarried.Resource != null)
                                        {
                                            foreach (ComplexScoringConfig.WallResourceControlResource beingCarriedResource in wallResourceBeingCarried.Resource)
                                            {
                                                if (beingCarriedResource.ResourceName == resource.ResourceName)
                                                {
                                                    // A matching resource name from the same location
                                                    // means the pickup would duplicate a carried one.
                                                    split.AddNote("Already carrying " + split.CourseControl.ComplexScoringConfig.WallResourceControl.ResourceLocation + " " + resource.ResourceName);
                                                    alreadyCarryingSomethingAtNewLocation = true;
                                                }
                                            }
                                        }
                                    }
                                    // No shuttle running - visited same resource last
                                    if (Result.CourseVariant.Course.ComplexScoringConfig.WallSettings.ProhibitShuttleRunning
                                        && lastResourceLocationVisited[punchCompetitor] == split.CourseControl.ComplexScoringConfig.WallResourceControl.ResourceLocation
                                        && lastControlVisited[punchCompetitor].ComplexScoringConfig.WallResourceControl == null)
                                    {
                                        // Shuttle running here means the last resource location
                                        // visited is this one and the control just before was not
                                        // a resource control, for example X, then a wall, then X
                                        // again.
                                        split.AddNote("Visited " + split.CourseControl.ComplexScoringConfig.WallResourceControl.ResourceLocation + " twice in a row");
                                        alreadyCarryingSomethingAtNewLocation = true;
                                    }
                                }
                                ComplexScoringConfig.WallResourceControl control = split.CourseControl.ComplexScoringConfig.WallResourceControl;
                                if (alreadyCarryingSomethingAtNewLocation)
                                {
                                    // A refused pickup is still added as a resource-free clone, so
                                    // its location still counts in the carrying distance traced at
                                    // the wall.
                                    control = control.CreateCloneWithNoResource();
                                }
                                wallResourcesBeingCarried[punchCompetitor].Add(control);
                            }
                        }
                        // Wall control
                        if (split.CourseControl.ComplexScoringConfig.WallControl != null)
                        {
                            foreach (PunchCompetitor punchCompetitor in split.PunchCompetitors)
                            {
                                int weight = 0;
                                decimal totalCarryingCapacityUsed = 0;
                                // The carried list is reversed so that the route is traced back
                                // from the wall to the earliest pickup.
                                ComplexScoringConfig.WallResourceControl[] wallResourcesReverse = wallResourcesBeingCarried[punchCompetitor].ToArray();
                                Array.Reverse(wallResourcesReverse);

                                string lastResourceLocation = split.CourseControl.ComplexScoringConfig.WallControl.ResourceLocation;
                                decimal carryingDistance = 0;
                                // Distance builds up from the wall's location back along the
                                // route, so resources picked up earlier are charged for the longer
                                // distance.
                                foreach (ComplexScoringConfig.WallResourceControl wallResource in wallResourcesReverse)
                                {
                                    if (wallResource.ResourceLocation != lastResourceLocation)
                                    {
                                        // Resource-location distances are looked up in either
                                        // order, A to B or B to A.
                                        carryingDistance += Array.Find(Result.CourseVariant.Course.ComplexScoringConfig.WallSettings.ResourceLocationDistance,
                                                                       (findDistance) => (findDistance.ResourceLocationA == wallResource.ResourceLocation && findDistance.ResourceLocationB == lastResourceLocation)
                                                                                         || (findDistance.ResourceLocationB == wallResource.ResourceLocation && findDistance.ResourceLocationA == lastResourceLocation)).Distance;
                                        lastResourceLocation = wallResource.ResourceLocation;
                                    }
                                    if (wallResource.Resource != null)
                                    {
                                        foreach (ComplexScoringConfig.WallResourceControlResource resource in wallResource.Resource)
                                        {
                                            int carryingWeight = Array.Find(Result.CourseVariant.Course.ComplexScoringConfig.WallSettings.ResourceWeight,
                                                                            (findWeight) => (findWeight.ResourceName == resource.ResourceName)).Weight;
                                            int wallLevel = Array.Find(Result.CourseVariant.Course.ComplexScoringConfig.WallSettings.ResourceWallLevel,
                                                                       (findWallLevel) => (findWallLevel.ResourceName == resource.ResourceName)).WallLevel;
                                            // Example with the wall at W and pickups A then B: B
                                            // adds d(B,W) = 2, and a resource there of value 1 and
                                            // weight 3 uses 6; A adds d(A,B) = 4, making 6, and
                                            // value 2 with weight 1 uses 12, for a total of 18.
                                            totalCarryingCapacityUsed += (resource.Value * carryingWeight) * carryingDistance;
                                            // Wall level gained is each resource's value times its
                                            // ResourceWallLevel, with no regard to distance.
                                            weight += resource.Value * wallLevel;
                                        }
                                    }
                                }
                                split.AddNote("Carrying capacity used: " + totalCarryingCapacityUsed.ToString(Result.CourseVariant.Course.ComplexScoringConfig.WallSettings.ResourceCarryingCapacityFormat));
                                foreach (ComplexScoringConfig.WallSettingsResourceCarryingCapacity capacity in Result.CourseVariant.Course.ComplexScoringConfig.WallSettings.ResourceCarryingCapacity)
                                {
                                    // Bands run from From (exclusive) to To (inclusive); with the
                                    // example total of 18, a band from 10 to 20 with multiplier
                                    // 0.5 halves the weight, rounding down.
                                    if (totalCarryingCapacityUsed > capacity.From && totalCarryingCapacityUsed <= capacity.To)
                                    {
                                        // Every band that matches is applied in turn, so
                                        // overlapping bands multiply together.
                                        weight = (int)Math.Floor(weight * capacity.Multiplier);
                                    }
                                }
                                wallLevels[split.CourseControl.ComplexScoringConfig.WallControl.WallName] = wallLevels[split.CourseControl.ComplexScoringConfig.WallControl.WallName] + weight;
                                split.AddNote(wallLevels[split.CourseControl.ComplexScoringConfig.WallControl.WallName].ToString());
                                // Delivery empties the competitor's load, so the next wall punch
                                // starts from nothing.
                                wallResourcesBeingCarried[punchCompetitor].Clear();
                            }
                        }
                    }
                    // Store last control
                    foreach (PunchCompetitor punchCompetitor in split.PunchCompetitors)
                    {
                        // This is recorded for every split, valid or not, so the shuttle-running
                        // check sees the true previous control.
                        lastControlVisited[punchCompetitor] = split.CourseControl;
                        if (split.CourseControl.ComplexScoringConfig.WallResourceControl != null)
                        {
                            lastResourceLocationVisited[punchCompetitor] = split.CourseControl.ComplexScoringConfig.WallResourceControl.ResourceLocation;
                        }
                    }
                }
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);
                    // TimeSpan.MaxValue applies every wave still outstanding, so each wave gets
                    // its wavePenalties entry before ExportColumns reads it.
                    ApplyWaves(TimeSpan.MaxValue, createSplitForAdjustment);
                }

                public override ExportColumn[] ExportColumns(EntryEvent entryEvent, SplitTotal splitTotal)
                {
                    // Export columns from wall breached penalty points
                    List<ExportColumn> returnList = new List<ExportColumn>(base.ExportColumns(entryEvent, splitTotal));

                    // One set of columns is added per configured wave, totalling that wave's
                    // breach penalties under a heading with the wave's time.
                    foreach (ComplexScoringConfig.WallSettingsWave wave in Result.CourseVariant.Course.ComplexScoringConfig.WallSettings.Wave)
                    {
                        returnList.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entryEvent,
                                                                                         new ResultDetailTotal(Result, wavePenalties[wave.Time].ToArray()),
                                                                                         "Wave " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, wave.Time),
                                                                                         false));
                    }
                    return (returnList.ToArray());
                }
            }
        }
    }
}
