/*
 * Scores a collect-and-build course. Each competitor on a punch carries at most one material with
 * a count. Per punch, one course control can pick up material, build the shared crafting table,
 * convert material, deposit one unit into a named object, or start the endo challenge. Deposits
 * are checked against the object's configured material sequence, and a wrong material clears the
 * object. When the sequence is complete, a bonus or penalty is recorded that depends on whether
 * the crafting table was already built. After all punches, object types still unbuilt get a "Not
 * Built" adjustment split, and a started endo challenge gets a range adjustment. Export reads the
 * values stored by those two stages, so it belongs after them.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            private partial class MinecraftResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Each block below checks one kind of control config, so a single control that
                /// carries several configs acts in this order: pickup, crafting table, conversion,
                /// object, endo challenge.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (split.CourseControl.ComplexScoringConfig.MinecraftControl != null)
                    {
                        foreach (PunchCompetitor comp in split.PunchCompetitors)
                        {
                            // Carrying a different material, or punching an invalid split, drops
                            // the whole load. For example, 2 Wood then a Stone pickup of 1 gives
                            // "Dropped Wood", then 1 Stone. A Wood pickup of 3 instead gives 5
                            // Wood.
                            if (carryingMaterial[comp] != null)
                            {
                                if (carryingMaterial[comp] != split.CourseControl.ComplexScoringConfig.MinecraftControl.Material || split.Invalid)
                                {
                                    split.AddNote("Dropped " + ((MinecraftMaterial)carryingMaterial[comp]).ToString().FormatEnumName());
                                    carryingMaterial[comp] = null;
                                    carryingQuantity[comp] = 0;
                                }
                            }
                            // Only a valid split picks up. The quantity is added after any drop,
                            // so a same-material pickup accumulates.
                            if (split.Invalid == false)
                            {
                                carryingMaterial[comp] = split.CourseControl.ComplexScoringConfig.MinecraftControl.Material;
                                carryingQuantity[comp] += split.CourseControl.ComplexScoringConfig.MinecraftControl.Quantity;
                                AddCarryNote(split, comp);
                            }
                        }
                    }
                    // Crafting, conversion, object deposits and the endo flag are all ignored on
                    // invalid splits.
                    if (split.Invalid == false)
                    {
                        if (split.CourseControl.ComplexScoringConfig.MinecraftCraftingTableControl != null)
                        {
                            foreach (PunchCompetitor comp in split.PunchCompetitors)
                            {
                                // The competitor must carry the configured material with at least
                                // the configured quantity. For example, with a requirement of 4
                                // Wood, carrying 6 Wood builds the table and leaves 2 Wood.
                                if (carryingMaterial[comp] == null || (MinecraftMaterial)carryingMaterial[comp] != Result.CourseVariant.Course.ComplexScoringConfig.MinecraftSettings.CraftingTable.Material ||
                                    carryingQuantity[comp] < Result.CourseVariant.Course.ComplexScoringConfig.MinecraftSettings.CraftingTable.Quantity)
                                {
                                    split.AddNote("Not carrying " + Result.CourseVariant.Course.ComplexScoringConfig.MinecraftSettings.CraftingTable.Quantity.ToString() + " " +
                                        Result.CourseVariant.Course.ComplexScoringConfig.MinecraftSettings.CraftingTable.Material.ToString().FormatEnumName());
                                    continue;
                                }
                                // craftingTableBuilt is one flag for the whole result, not per
                                // competitor. Nothing here sets it back to false.
                                craftingTableBuilt = true;
                                split.AddNote("Crafting Table built");
                                carryingQuantity[comp] -= Result.CourseVariant.Course.ComplexScoringConfig.MinecraftSettings.CraftingTable.Quantity;
                                if (carryingQuantity[comp] == 0)
                                {
                                    carryingMaterial[comp] = null;
                                }
                                AddCarryNote(split, comp);
                            }
                        }
                        if (split.CourseControl.ComplexScoringConfig.MinecraftConversionControl != null)
                        {
                            foreach (PunchCompetitor comp in split.PunchCompetitors)
                            {
                                // Only the input material is checked, not the quantity. The whole
                                // load converts, so 3 of MaterialIn with QuantityOut 2 becomes 6
                                // of MaterialOut.
                                if (carryingMaterial[comp] == null || (MinecraftMaterial)carryingMaterial[comp] != split.CourseControl.ComplexScoringConfig.MinecraftConversionControl.MaterialIn)
                                {
                                    split.AddNote("Not carrying " + split.CourseControl.ComplexScoringConfig.MinecraftConversionControl.MaterialIn.ToString().FormatEnumName());
                                    continue;
                                }
                                carryingMaterial[comp] = split.CourseControl.ComplexScoringConfig.MinecraftConversionControl.MaterialOut;
                                carryingQuantity[comp] *= split.CourseControl.ComplexScoringConfig.MinecraftConversionControl.QuantityOut;
                                AddCarryNote(split, comp);
                            }
                        }
                        if (split.CourseControl.ComplexScoringConfig.MinecraftObjectControl != null)
                        {
                            // An object name missing from objectToSequenceSoFar only adds a note,
                            // and no competitor's load is touched.
                            if (objectToSequenceSoFar.ContainsKey(split.CourseControl.ComplexScoringConfig.MinecraftObjectControl.ObjectName) == false)
                            {
                                split.AddNote("Unknown object!");
                            }
                            else
                            {
                                foreach (PunchCompetitor comp in split.PunchCompetitors)
                                {
                                    // Each punching competitor deposits one unit per punch. An
                                    // empty load is skipped without any change.
                                    if (carryingMaterial[comp] == null || carryingQuantity[comp] == 0)
                                    {
                                        split.AddNote("Not carrying anything!");
                                        continue;
                                    }
                                    // A non-null entry means the object is complete. The unit is
                                    // still consumed by the decrement further down.
                                    if (objectToBonus[split.CourseControl.ComplexScoringConfig.MinecraftObjectControl.ObjectName] != null)
                                    {
                                        split.AddNote("Already built " + split.CourseControl.ComplexScoringConfig.MinecraftObjectControl.ObjectName);
                                    }
                                    else
                                    {
                                        // The new material is appended, then the whole sequence so
                                        // far is compared position by position with the configured
                                        // Sequence. With a configured sequence of Stone then Wood,
                                        // depositing Stone twice fails at index 1 and clears the
                                        // object, so building restarts from empty.
                                        objectToSequenceSoFar[split.CourseControl.ComplexScoringConfig.MinecraftObjectControl.ObjectName].Add((MinecraftMaterial)carryingMaterial[comp]);
                                        split.AddNote("Deposited " + ((MinecraftMaterial)carryingMaterial[comp]).ToString().FormatEnumName());
                                        bool validity = true;
                                        for (int i = 0; i < objectToSequenceSoFar[split.CourseControl.ComplexScoringConfig.MinecraftObjectControl.ObjectName].Count; ++i)
                                        {
                                            if (objectToSequenceSoFar[split.CourseControl.ComplexScoringConfig.MinecraftObjectControl.ObjectName][i] !=
                                                objectToConfig[split.CourseControl.ComplexScoringConfig.MinecraftObjectControl.ObjectName].Sequence[i].Material)
                                            {
                                                validity = false;
                                                break;
                                            }
                                        }
                                        if (validity == false)
                                        {
                                            split.AddNote("Wrong order");
                                            split.AddNote(split.CourseControl.ComplexScoringConfig.MinecraftObjectControl.ObjectName + " destroyed");
                                            objectToSequenceSoFar[split.CourseControl.ComplexScoringConfig.MinecraftObjectControl.ObjectName].Clear();
                                        }
                                        else if (objectToSequenceSoFar[split.CourseControl.ComplexScoringConfig.MinecraftObjectControl.ObjectName].Count ==
                                            objectToConfig[split.CourseControl.ComplexScoringConfig.MinecraftObjectControl.ObjectName].Sequence.Length)
                                        {
                                            split.AddNote("Built " + split.CourseControl.ComplexScoringConfig.MinecraftObjectControl.ObjectName);
                                            // Removing the object's type from
                                            // typesNotBuiltToPenalties means that type gets no Not
                                            // Built penalty after the last punch.
                                            if (typesNotBuiltToPenalties.ContainsKey(objectToConfig[split.CourseControl.ComplexScoringConfig.MinecraftObjectControl.ObjectName].Type))
                                            {
                                                typesNotBuiltToPenalties.Remove(objectToConfig[split.CourseControl.ComplexScoringConfig.MinecraftObjectControl.ObjectName].Type);
                                            }
                                            BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPoints;
                                            // The bonus variant is fixed by whether any competitor
                                            // built the crafting table before this completing
                                            // deposit.
                                            if (craftingTableBuilt)
                                            {
                                                bonusPenaltyTimeOrPoints = objectToConfig[split.CourseControl.ComplexScoringConfig.MinecraftObjectControl.ObjectName].BuiltCraftingTable.BonusPenaltyTimeOrPoints;
                                            }
                                            else
                                            {
                                                split.AddNote("Not built Crafting Table!");
                                                bonusPenaltyTimeOrPoints = objectToConfig[split.CourseControl.ComplexScoringConfig.MinecraftObjectControl.ObjectName].NotBuiltCraftingTable.BonusPenaltyTimeOrPoints;
                                            }
                                            // The stored result doubles as the "built" marker that
                                            // the check above reads.
                                            objectToBonus[split.CourseControl.ComplexScoringConfig.MinecraftObjectControl.ObjectName] =
                                                bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, split.CourseControl, bonusPenaltyTimeOrPoints);
                                        }
                                    }
                                    // This runs for both a deposit and an already-built object.
                                    // Reaching zero clears the material so later checks see
                                    // nothing carried.
                                    carryingQuantity[comp]--;
                                    if (carryingQuantity[comp] == 0)
                                    {
                                        carryingMaterial[comp] = null;
                                    }
                                    AddCarryNote(split, comp);
                                }
                            }
                        }
                        if (split.CourseControl.ComplexScoringConfig.MinecraftEndoChallengeControl != null)
                        {
                            endoChallengeStarted = true;
                        }
                    }
                }

                /// <summary>
                /// The note reads "Now carrying nothing" when no material is held, otherwise the
                /// count and the formatted material name, e.g. "Now carrying 5 Wood".
                /// </summary>
                private void AddCarryNote(SplitWorking split, PunchCompetitor comp)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("Now carrying ");
                    if (carryingMaterial[comp] == null)
                    {
                        sb.Append("nothing");
                    }
                    else
                    {
                        sb.Append(carryingQuantity[comp]);
                        sb.Append(" ");
                        sb.Append(((MinecraftMaterial)carryingMaterial[comp]).ToString().FormatEnumName());
                    }
                    split.AddNote(sb.ToString());
                }

                /// <summary>
                /// The base processing runs first. The Not Built split is only created when some
                /// object type is still unbuilt and NotBuiltType is configured. Inside it, the
                /// remaining types are walked in enum order, and each placeholder is replaced by
                /// the result of applying the NotBuiltType bonus or penalty with no course control.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);
                    if (typesNotBuiltToPenalties.Count > 0 && Result.CourseVariant.Course.ComplexScoringConfig.MinecraftSettings.NotBuiltType != null)
                    {
                        createSplitForAdjustment(Result, "Not Built", false, delegate(SplitWorking split)
                        {
                            foreach (MinecraftObjectType type in Enum.GetValues(typeof(MinecraftObjectType)))
                            {
                                if (typesNotBuiltToPenalties.ContainsKey(type))
                                {
                                    split.AddNote(type.ToString().FormatEnumName());
                                    typesNotBuiltToPenalties[type] = bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null,
                                        Result.CourseVariant.Course.ComplexScoringConfig.MinecraftSettings.NotBuiltType.BonusPenaltyTimeOrPoints);
                                }
                            }
                        });
                    }
                    // The range adjustment is looked up from the points total in the configured
                    // points set at this point in processing. A missing total counts as 0.
                    if (endoChallengeStarted)
                    {
                        endoChallengeBonusPenalty = bonusPenaltyRangeResultComponent.AddRangeCreateSplitIfNeeded(Result, createSplitForAdjustment,
                            Result.CourseVariant.Course.ComplexScoringConfig.MinecraftSettings.EndoChallenge.BonusPenaltyRange,
                            getSplitTotal().ResultDetailTotals.GetPointsTotal(Result.CourseVariant.Course.ComplexScoringConfig.MinecraftSettings.EndoChallenge.PointsSetNumber) ?? 0,
                            "Endo Challenge");
                    }
                }

                /// <summary>
                /// Columns come in this order: base columns, one set per object, then, when
                /// NotBuiltType is configured, one set per enum value and a "Not Built Total", then
                /// the endo challenge columns.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entryEvent, SplitTotal splitTotal)
                {
                    List<ExportColumn> ret = new List<ExportColumn>(base.ExportColumns(entryEvent, splitTotal));
                    foreach (string obj in objectToBonus.Keys)
                    {
                        ret.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entryEvent, objectToBonus[obj], obj));
                    }
                    if (Result.CourseVariant.Course.ComplexScoringConfig.MinecraftSettings.NotBuiltType != null)
                    {
                        List<ResultDetailTotal> totalList = new List<ResultDetailTotal>();
                        foreach (MinecraftObjectType type in Enum.GetValues(typeof(MinecraftObjectType)))
                        {
                            // Types that were built, or never had a penalty entry, still export
                            // with a null detail. This keeps the column layout the same for every
                            // competitor.
                            ResultDetailTotal res = null;
                            if (typesNotBuiltToPenalties.ContainsKey(type))
                            {
                                res = typesNotBuiltToPenalties[type];
                                totalList.Add(res);
                            }
                            ret.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entryEvent, res, "Not Built " + type.ToString().FormatEnumName()));
                        }
                        // The total is built from only the types still carrying a penalty entry.
                        ret.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entryEvent,
                            new ResultDetailTotal(Result, totalList.ToArray()), "Not Built Total"));
                    }
                    // The column shows "Y" when an endo challenge control was punched on a valid
                    // split, and is blank otherwise.
                    ret.Add(new ExportColumnString(entryEvent, endoChallengeStarted ? "Y" : string.Empty, "Endo Challenge Started"));
                    ret.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entryEvent, endoChallengeBonusPenalty, "Endo Challenge"));
                    return ret.ToArray();
                }
            }
        }
    }
}
