/*
 * Scores two kinds of complex-scoring event as processors nested in CalculatedResult. The
 * consultancy processor gets each split through ProcessPunch and keeps the selected level and the
 * challenge in progress between calls. It charges points when a challenge starts and records the
 * bonus result when it finishes, and ExportColumns reports those results per challenge and summed.
 * The disease processor needs InitaliseStorage to build its per-region and per-ingredient state
 * first. IsInvalid vets each split, and ProcessPunch acts only on splits not marked invalid,
 * moving carried blood samples and ingredients between controls while an infection model advances
 * per region in fixed time bands. AfterAllPunches runs that model to the final time, and
 * GetProcessedData and ExportColumns read its logs and totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Data;
using WebControls = System.Web.UI.WebControls;
using Drawing = System.Drawing;
using File = System.IO.File;
using Path = System.IO.Path;
using System.Net.Mail;
using System.Web.UI;
using System.Xml.Serialization;
using System.Xml.Schema;
using GaldaVio.Constants;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    #region CalculatedResult with ComplexScoring

    public static partial class CalculatedResult
    {
        #region private class ResultProcessorContainerComplex

        private static partial class ResultProcessorContainerComplex
        {
            #region private class ConsultancyChallengeResultProcessor

            private partial class ConsultancyChallengeResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Handles the three consultancy control roles in order: level selection, challenge
                /// start, then challenge finish. One control can carry several roles, and each role
                /// that is set is acted on in that order within a single call. State in
                /// currentSelectedLevel, currentChallenge, currentChallengeLevel,
                /// currentChallengeDoubleStarted and challengesAttemptedWithBonus persists from one
                /// split to the next, so splits must arrive in punch order.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    // An invalid punch at a selection control leaves the previously selected level
                    // in force.
                    if (split.CourseControl.ComplexScoringConfig.ConsultancyChallengeLevelSelectionControl != null && !split.Invalid)
                    {
                        currentSelectedLevel = split.CourseControl.ComplexScoringConfig.ConsultancyChallengeLevelSelectionControl.Level;
                    }

                    // The start handling below runs for invalid splits too, up to the point where
                    // the challenge is made current.
                    if (split.CourseControl.ComplexScoringConfig.ConsultancyChallengeStartControl != null)
                    {
                        // Punching the start of the challenge already in progress marks it double
                        // started, and its finish will then grant no bonus.
                        if (currentChallenge != null && currentChallenge.Value == split.CourseControl.ComplexScoringConfig.ConsultancyChallengeStartControl.ChallengeNumber)
                        {
                            currentChallengeDoubleStarted = true;
                        }

                        // Each challenge number is charged only once. A later start of a number
                        // already in the dictionary neither charges again nor becomes the current
                        // challenge. The null value marks the challenge as attempted until a bonus
                        // result replaces it at the finish.
                        if (!challengesAttemptedWithBonus.ContainsKey(split.CourseControl.ComplexScoringConfig.ConsultancyChallengeStartControl.ChallengeNumber))
                        {
                            challengesAttemptedWithBonus.Add(split.CourseControl.ComplexScoringConfig.ConsultancyChallengeStartControl.ChallengeNumber, null);

                            decimal pointsNeeded = 0;
                            // Takes the first requirement for the currently selected level. If no
                            // requirement matches, the cost stays 0, so the points check passes
                            // and nothing is charged.
                            foreach (ComplexScoringConfig.ConsultancyChallengeStartControlPointsRequired pointsRequirement in split.CourseControl.ComplexScoringConfig.ConsultancyChallengeStartControl.PointsRequired)
                            {
                                if (pointsRequirement.Level == currentSelectedLevel)
                                {
                                    pointsNeeded = pointsRequirement.Points;
                                    break;
                                }
                            }

                            // A team that lacks the points is not charged and is dropped to
                            // the lowest level, Analyst. For example, 40 points against a cost of 50 means
                            // no charge and the lowest level.
                            bool enoughPoints = (split.ResultDetailTotals.GetPointsTotal(Result.CourseVariant.Course.ComplexScoringConfig.ConsultancyChallengeSettings.PointsSetNumber) ?? 0) >= pointsNeeded;
                            // The cost is booked as penalty points in the consultancy points set,
                            // through a new ResultDetail on this split.
                            if (enoughPoints)
                            {
                                new ResultDetail(split).AddPenaltyPoints(Result.CourseVariant.Course.ComplexScoringConfig.ConsultancyChallengeSettings.PointsSetNumber, pointsNeeded);
                            }

                            // Only a valid start becomes the current challenge. This resets the
                            // double-start flag and fixes the level whose bonus the finish control
                            // will look up.
                            if (!split.Invalid)
                            {
                                currentChallenge = split.CourseControl.ComplexScoringConfig.ConsultancyChallengeStartControl.ChallengeNumber;
                                currentChallengeDoubleStarted = false;
                                currentChallengeLevel = enoughPoints ? currentSelectedLevel : ComplexScoringConfig.ConsultancyChallengeLevel.Analyst;

                                split.AddNote(CommonFunctions.FormatEnumName(currentChallengeLevel.Value.ToString()));
                            }
                        }
                    }

                    // An invalid finish punch does not end the challenge, so the current challenge
                    // stays open for a later valid finish.
                    if (split.CourseControl.ComplexScoringConfig.ConsultancyChallengeFinishControl != null && !split.Invalid)
                    {
                        if (split.CourseControl.ComplexScoringConfig.ConsultancyChallengeFinishControl.Bonus != null)
                        {
                            // A double start gives the "No Bonus" note, and the dictionary entry
                            // for the challenge stays null.
                            if (currentChallengeDoubleStarted)
                            {
                                split.AddNote("No Bonus - Double Started");
                            }
                            else
                            {
                                // Picks the first bonus defined for the level the challenge was
                                // started at. With no current level, or no bonus for that level,
                                // nothing is recorded. The result is stored under the current
                                // challenge's number, not the finish control's own number.
                                foreach (ComplexScoringConfig.ConsultancyChallengeFinishControlBonus bonus in split.CourseControl.ComplexScoringConfig.ConsultancyChallengeFinishControl.Bonus)
                                {
                                    if (currentChallengeLevel != null && bonus.Level == currentChallengeLevel.Value)
                                    {
                                        challengesAttemptedWithBonus[currentChallenge.Value] = bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, split.CourseControl, bonus.BonusPenaltyTimeOrPoints);

                                        break;
                                    }
                                }
                            }
                        }

                        // Any valid finish clears the in-progress challenge, whether or not a
                        // bonus was awarded, so the next start begins fresh.
                        currentChallenge = null;
                        currentChallengeLevel = null;
                        currentChallengeDoubleStarted = false;
                    }
                }

                /// <summary>
                /// Adds one group of columns for each finish control that has bonuses, in
                /// course-control order, then a count and a sum. The columns are read from
                /// challengesAttemptedWithBonus, looked up by the finish control's challenge
                /// number.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    List<ExportColumn> ret = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    List<ResultDetailTotal> attempted = new List<ResultDetailTotal>();
                    foreach (CourseControl courseControl in Result.CourseVariant.Controls)
                    {
                        if (courseControl.ComplexScoringConfig.ConsultancyChallengeFinishControl != null && courseControl.ComplexScoringConfig.ConsultancyChallengeFinishControl.Bonus != null)
                        {
                            ResultDetailTotal resultDetailTotal = null;
                            // A challenge never started has no key, and one started but earning no
                            // bonus has a null value. Both give a null total, so the columns are
                            // still produced but have no result.
                            if (challengesAttemptedWithBonus.ContainsKey(courseControl.ComplexScoringConfig.ConsultancyChallengeFinishControl.ChallengeNumber))
                            {
                                resultDetailTotal = challengesAttemptedWithBonus[courseControl.ComplexScoringConfig.ConsultancyChallengeFinishControl.ChallengeNumber];
                            }

                            ret.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, resultDetailTotal, "Challenge " + courseControl.ComplexScoringConfig.ConsultancyChallengeFinishControl.ChallengeNumber, false));
                            // Only challenges with a stored bonus result count toward "Challenges
                            // Complete" and feed the combined "Challenges Bonus" total. For
                            // example, three bonus challenges with two bonuses earned gives a
                            // count of 2 and a sum of those two results.
                            if (resultDetailTotal != null)
                            {
                                attempted.Add(resultDetailTotal);
                            }
                        }
                    }

                    ret.Add(new ExportColumnInt(entry, attempted.Count, "Challenges Complete"));
                    ret.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, new ResultDetailTotal(Result, attempted.ToArray()), "Challenges Bonus", false));

                    return ret.ToArray();
                }
            }

            #endregion

            #region private class DiseaseResultProcessor

            private partial class DiseaseResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Read only in ExportColumns, for the "Pop. Bonus" columns; a null value gives
                /// those columns no result. InitaliseStorage resets it to null.
                /// </summary>
                private ResultProcessorContainerComplex.RankingPointsResultComponent rankingComponent = null;

                #region private class Carry

                private partial class Carry
                {
                    /// <summary>
                    /// The collection control this load was started at. ProcessPunch and IsInvalid
                    /// compare it by reference with the split's control and test its Item type to
                    /// tell blood samples from ingredients.
                    /// </summary>
                    private ComplexScoringConfig.DiseaseCollectionControl collectionControl;
                    private TimeSpan minTime;
                }

                #endregion

                public DiseaseResultProcessor(SplitWorking.ResultWorking result) : base(result) { }

                /// <summary>
                /// The processor takes part only when the course has disease settings. The rest of
                /// the class reads DiseaseSettings without a null check.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.CourseVariant.Course.ComplexScoringConfig.DiseaseSettings != null;
                    }
                }

                /// <summary>
                /// Loads that are being collected or delivered. A carry is removed once it is fully
                /// delivered, or when it reaches a matching delivery control before it is fully
                /// collected.
                /// </summary>
                private List<Carry> currentCarries;

                /// <summary>
                /// Collection controls whose blood sample has been fully delivered. Its count
                /// decides whether ingredients may be collected and which drug-effectiveness row a
                /// vaccine uses.
                /// </summary>
                private List<ComplexScoringConfig.DiseaseCollectionControl> bloodSamplesDelivered;
                /// <summary>
                /// Amount in store for each ingredient type. Warehouse deliveries add to it and
                /// each vaccine subtracts every type's required amount.
                /// </summary>
                private Dictionary<string, decimal> ingredientsStored;

                /// <summary>
                /// All region dictionaries are keyed by region name and filled together in
                /// InitaliseStorage, so each holds the same keys.
                /// </summary>
                private Dictionary<string, ComplexScoringConfig.DiseaseSettingsRegion> regionLoookup;
                private Dictionary<string, int> regionToPopulationInfected;
                private Dictionary<string, TimeSpan> regionToLastTimeChanged;
                private Dictionary<string, decimal> regionToInfectionRate;

                /// <summary>
                /// One row per logged time band per region, holding infected count, rate, batches
                /// and number cured as strings. GetProcessedData turns these rows into CSV lines.
                /// </summary>
                private Dictionary<string, List<string[]>> regionToPopulationInfectedLog;
                /// <summary>
                /// Batches and cures counted since the last logged row. AddLineToProcessedData
                /// zeroes them after each row, so a row shows the activity in the band that ended
                /// there.
                /// </summary>
                private Dictionary<string, int> regionToBatchesThisTimeBand;
                private Dictionary<string, int> regionToNumberCuredThisTimeBand;
                /// <summary>
                /// Running total of people cured in a region. When OnceCuredNoReinfection is set,
                /// SpreadDisease lowers the infection cap by this amount.
                /// </summary>
                private Dictionary<string, int> regionToTotalCured;

                /// <summary>
                /// Rebuilds all state for a new result. Dictionary.Add throws if two ingredients
                /// share a Type or two regions share a Name. Each region starts with its configured
                /// infected count and rate, a last-change time of zero and an initial log row,
                /// which becomes the row for time zero.
                /// </summary>
                public override void InitaliseStorage()
                {
                    rankingComponent = null;
                    currentCarries = new List<Carry>();
                    bloodSamplesDelivered = new List<ComplexScoringConfig.DiseaseCollectionControl>();

                    ingredientsStored = new Dictionary<string, decimal>();
                    foreach (ComplexScoringConfig.DiseaseDrugIngredient ingredient in Result.CourseVariant.Course.ComplexScoringConfig.DiseaseSettings.DiseaseDrugIngredient)
                    {
                        ingredientsStored.Add(ingredient.Type, 0);
                    }

                    regionLoookup = new Dictionary<string, ComplexScoringConfig.DiseaseSettingsRegion>();
                    regionToPopulationInfected = new Dictionary<string, int>();
                    regionToLastTimeChanged = new Dictionary<string, TimeSpan>();
                    regionToInfectionRate = new Dictionary<string, decimal>();

                    regionToPopulationInfectedLog = new Dictionary<string, List<string[]>>();
                    regionToBatchesThisTimeBand = new Dictionary<string, int>();
                    regionToNumberCuredThisTimeBand = new Dictionary<string, int>();
                    regionToTotalCured = new Dictionary<string, int>();

                    foreach (ComplexScoringConfig.DiseaseSettingsRegion region in Result.CourseVariant.Course.ComplexScoringConfig.DiseaseSettings.Region)
                    {
                        regionLoookup.Add(region.Name, region);
                        regionToPopulationInfected.Add(region.Name, region.InitialPopulationInfected);
                        regionToLastTimeChanged.Add(region.Name, TimeSpan.Zero);
                        regionToInfectionRate.Add(region.Name, region.InitialInfectionRate);

                        regionToPopulationInfectedLog.Add(region.Name, new List<string[]>());
                        regionToBatchesThisTimeBand.Add(region.Name, 0);
                        regionToNumberCuredThisTimeBand.Add(region.Name, 0);
                        regionToTotalCured.Add(region.Name, 0);

                        AddLineToProcessedData(region.Name);
                    }
                }

                /// <summary>
                /// Runs every check without stopping at the first failure, so one split can gather
                /// several notes before being reported invalid. Only collection and vaccine
                /// controls are checked.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    bool invalid = false;

                    if (split.CourseControl.ComplexScoringConfig.DiseaseCollectionControl != null)
                    {
                        // A blood sample control whose sample has already been fully delivered
                        // cannot be collected again.
                        if (split.CourseControl.ComplexScoringConfig.DiseaseCollectionControl.Item is ComplexScoringConfig.DiseaseCollectionControlBloodSample && bloodSamplesDelivered.Contains(split.CourseControl.ComplexScoringConfig.DiseaseCollectionControl))
                        {
                            split.AddNote("Already delivered");
                            invalid = true;
                        }

                        // Ingredients are locked until the configured number of blood samples has
                        // been delivered. For example, with a threshold of 2 and one sample
                        // delivered, an ingredient punch is invalid.
                        if (split.CourseControl.ComplexScoringConfig.DiseaseCollectionControl.Item is ComplexScoringConfig.DiseaseDrugIngredient && bloodSamplesDelivered.Count < Result.CourseVariant.Course.ComplexScoringConfig.DiseaseSettings.NumberBloodSamplesDeliveredBeforeCollectIngredients)
                        {
                            split.AddNote("Not delivered " + Result.CourseVariant.Course.ComplexScoringConfig.DiseaseSettings.NumberBloodSamplesDeliveredBeforeCollectIngredients + " blood samples");
                            invalid = true;
                        }

                        // Each competitor punching is checked against every load they are
                        // carrying. The load must not already come from this control, must be of
                        // the same kind (blood or ingredient), and must not be the same ingredient
                        // type.
                        foreach (PunchCompetitor punchCompetitor in split.PunchCompetitors)
                        {
                            foreach (Carry currentCarry in currentCarries)
                            {
                                if (currentCarry.CompCarrying(punchCompetitor))
                                {
                                    if (currentCarry.CollectionControl == split.CourseControl.ComplexScoringConfig.DiseaseCollectionControl)
                                    {
                                        split.AddNote("Already collected");
                                        invalid = true;
                                    }

                                    if (currentCarry.CollectionControl.Item.GetType() != split.CourseControl.ComplexScoringConfig.DiseaseCollectionControl.Item.GetType())
                                    {
                                        split.AddNote("Cannot mix blood/ingredients");
                                        invalid = true;
                                    }

                                    if (currentCarry.CollectionControl.Item is ComplexScoringConfig.DiseaseDrugIngredient && split.CourseControl.ComplexScoringConfig.DiseaseCollectionControl.Item is ComplexScoringConfig.DiseaseDrugIngredient && (currentCarry.CollectionControl.Item as ComplexScoringConfig.DiseaseDrugIngredient).Type == (split.CourseControl.ComplexScoringConfig.DiseaseCollectionControl.Item as ComplexScoringConfig.DiseaseDrugIngredient).Type)
                                    {
                                        split.AddNote("Already carrying " + (split.CourseControl.ComplexScoringConfig.DiseaseCollectionControl.Item as ComplexScoringConfig.DiseaseDrugIngredient).Type);
                                        invalid = true;
                                    }
                                }
                            }
                        }
                    }

                    // A vaccine needs at least the configured amount of every ingredient type in
                    // store. One note is added for each type that falls short.
                    if (split.CourseControl.ComplexScoringConfig.DiseaseVaccineControl != null)
                    {
                        foreach (ComplexScoringConfig.DiseaseDrugIngredient drugIngredient in Result.CourseVariant.Course.ComplexScoringConfig.DiseaseSettings.DiseaseDrugIngredient)
                        {
                            if (ingredientsStored[drugIngredient.Type] < drugIngredient.Amount)
                            {
                                split.AddNote("Only " + ingredientsStored[drugIngredient.Type] + " " + drugIngredient.Type);
                                invalid = true;
                            }
                        }
                    }

                    return invalid;
                }

                /// <summary>
                /// Acts only on valid splits. A control may take part in collection, delivery and
                /// vaccine handling in the same call, in that order.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        if (split.CourseControl.ComplexScoringConfig.DiseaseCollectionControl != null)
                        {
                            List<Carry> sortedCarries = new List<Carry>();

                            // Each competitor is handled separately, so several team members
                            // punching one control can share one carry, which may be fully
                            // collected only once enough of them have punched.
                            foreach (PunchCompetitor punchCompetitor in split.PunchCompetitors)
                            {
                                // A competitor with no punch time is skipped with a note, and so
                                // adds nothing to any carry.
                                TimeSpan? punchTime = split.PunchTime(null, punchCompetitor);
                                if (punchTime == null)
                                {
                                    split.AddNote("Null punch time");
                                    continue;
                                }

                                Carry currentCarry = null;
                                foreach (Carry carry in currentCarries)
                                {
                                    // Looks for an unfinished carry from this same control that
                                    // the punch time still fits. For example, if a teammate has
                                    // started a carry here and it is not yet all collected, this
                                    // competitor joins it instead of starting a new one.
                                    if (carry.CollectionControl == split.CourseControl.ComplexScoringConfig.DiseaseCollectionControl)
                                    {
                                        if (!carry.AllCollected())
                                        {
                                            if (!carry.InTime(punchTime.Value))
                                            {
                                                split.AddNote("Not in time");
                                                // This continue moves on to the next carry in the
                                                // inner loop. A stale carry is skipped and a new one
                                                // may be created below.
                                                continue;
                                            }

                                            currentCarry = carry;

                                            break;
                                        }
                                    }
                                }
                                if (currentCarry == null)
                                {
                                    currentCarry = new Carry(split.CourseControl.ComplexScoringConfig.DiseaseCollectionControl);
                                    currentCarries.Add(currentCarry);
                                }

                                // sortedCarries records each carry touched here, once for every
                                // competitor who collected into it.
                                currentCarry.Collect(punchCompetitor, punchTime.Value);
                                sortedCarries.Add(currentCarry);
                                if (currentCarry.AllCollected())
                                {
                                    split.AddNote("Collected " + currentCarry.Legend);
                                }
                            }

                            // Notes are added only after all competitors are processed, so a carry
                            // that a later teammate completed is not reported as part collected.
                            foreach (Carry carry in sortedCarries)
                            {
                                if (!carry.AllCollected())
                                {
                                    split.AddNote("Part Collected " + carry.Legend);
                                }
                            }
                        }

                        // Blood sample carries are delivered at laboratory controls and ingredient
                        // carries at warehouse controls. A carry of the other kind is ignored at
                        // that control.
                        if (split.CourseControl.ComplexScoringConfig.DiseaseLaboratoryControl != null || split.CourseControl.ComplexScoringConfig.DiseaseWarehouseControl != null)
                        {
                            List<string> delivered = new List<string>();
                            List<string> partDelivered = new List<string>();
                            List<string> alreadyDelivered = new List<string>();
                            List<string> notCollected = new List<string>();

                            foreach (PunchCompetitor punchCompetitor in split.PunchCompetitors)
                            {
                                // The loop runs over a copy because carries are removed from
                                // currentCarries inside it.
                                foreach (Carry currentCarry in currentCarries.ToArray())
                                {
                                    bool appliesToController = false;
                                    if (currentCarry.CollectionControl.Item is ComplexScoringConfig.DiseaseCollectionControlBloodSample)
                                    {
                                        appliesToController = split.CourseControl.ComplexScoringConfig.DiseaseLaboratoryControl != null;
                                    }
                                    if (currentCarry.CollectionControl.Item is ComplexScoringConfig.DiseaseDrugIngredient)
                                    {
                                        appliesToController = split.CourseControl.ComplexScoringConfig.DiseaseWarehouseControl != null;
                                    }

                                    if (appliesToController && currentCarry.CompCarrying(punchCompetitor))
                                    {
                                        // Reaching a delivery point with a load not fully
                                        // collected discards the load, and it is reported as not
                                        // collected fully.
                                        if (!currentCarry.AllCollected())
                                        {
                                            notCollected.Add(currentCarry.Legend);
                                            currentCarries.Remove(currentCarry);
                                            continue;
                                        }

                                        currentCarry.Deliver(punchCompetitor);
                                        // A carry counts as delivered only once all who carry it
                                        // have delivered. Until then it is reported as part
                                        // delivered and stays in currentCarries.
                                        if (!currentCarry.AllDelivered())
                                        {
                                            partDelivered.Add(currentCarry.Legend);
                                            continue;
                                        }

                                        currentCarries.Remove(currentCarry);
                                        // A teammate may have put this legend in partDelivered
                                        // earlier in the same punch. It is removed so that the
                                        // carry is reported only as delivered.
                                        if (partDelivered.Contains(currentCarry.Legend))
                                        {
                                            partDelivered.Remove(currentCarry.Legend);
                                        }

                                        if (currentCarry.CollectionControl.Item is ComplexScoringConfig.DiseaseCollectionControlBloodSample)
                                        {
                                            // A second full delivery of a sample from the same
                                            // collection control is reported but not counted
                                            // again.
                                            if (bloodSamplesDelivered.Contains(currentCarry.CollectionControl))
                                            {
                                                alreadyDelivered.Add(currentCarry.Legend);
                                                continue;
                                            }
                                            else
                                            {
                                                delivered.Add(currentCarry.Legend);
                                                bloodSamplesDelivered.Add(currentCarry.CollectionControl);
                                            }
                                        }
                                        if (currentCarry.CollectionControl.Item is ComplexScoringConfig.DiseaseDrugIngredient)
                                        {
                                            delivered.Add(currentCarry.Legend);
                                            ComplexScoringConfig.DiseaseDrugIngredient drugIngredient = currentCarry.CollectionControl.Item as ComplexScoringConfig.DiseaseDrugIngredient;
                                            // Delivered ingredients add their configured amount to
                                            // the store for their type, for a later vaccine to
                                            // use.
                                            ingredientsStored[drugIngredient.Type] += drugIngredient.Amount;
                                        }
                                    }
                                }
                            }

                            List<string> strs = new List<string>();
                            if (delivered.Count > 0)
                            {
                                strs.Add("Delivered " + string.Join(", ", delivered.ToArray()));
                            }
                            if (partDelivered.Count > 0)
                            {
                                strs.Add("Part Delivered " + string.Join(", ", partDelivered.ToArray()));
                            }
                            if (alreadyDelivered.Count > 0)
                            {
                                strs.Add("Already Delivered " + string.Join(", ", alreadyDelivered.ToArray()));
                            }
                            if (notCollected.Count > 0)
                            {
                                strs.Add("Not Collected Fully " + string.Join(", ", notCollected.ToArray()));
                            }
                            // All delivery outcomes of this punch are joined into one note,
                            // separated by "/".
                            if (strs.Count > 0)
                            {
                                split.AddNote(string.Join("/", strs.ToArray()));
                            }

                            if (split.CourseControl.ComplexScoringConfig.DiseaseLaboratoryControl != null)
                            {
                                split.AddNote("Total " + bloodSamplesDelivered.Count.ToString());
                            }
                        }

                        if (split.CourseControl.ComplexScoringConfig.DiseaseVaccineControl != null)
                        {
                            // The earliest punch time among those at the control is used as the
                            // moment the vaccine is given.
                            TimeSpan? punchTime = split.PunchTime(MinOrMax.Min);
                            if (punchTime == null)
                            {
                                split.AddNote("Null time");
                                return;
                            }
                            // The region's infection is first advanced to the vaccine time, so the
                            // cure is taken from the population as it stands then.
                            SpreadDisease(split.CourseControl.ComplexScoringConfig.DiseaseVaccineControl.Region, punchTime.Value);

                            // Uses the first effectiveness row whose sample count equals the
                            // number of samples delivered exactly. If no row matches, nobody is
                            // cured, but the rate reduction and ingredient use below still happen.
                            foreach (ComplexScoringConfig.DiseaseSettingsDrugEffectiveness drugEffectiveness in Result.CourseVariant.Course.ComplexScoringConfig.DiseaseSettings.DrugEffectiveness)
                            {
                                if (drugEffectiveness.NumberBloodSamples == bloodSamplesDelivered.Count)
                                {
                                    int cured = drugEffectiveness.PopulationCured;
                                    bool allCured = false;
                                    // Cures are capped at the number infected. For example, a row
                                    // curing 500 in a region with 300 infected cures 300, reports
                                    // "All Cured", and adds 300 to the totals. The "Cured" note
                                    // still shows the configured 500.
                                    if (cured > regionToPopulationInfected[split.CourseControl.ComplexScoringConfig.DiseaseVaccineControl.Region])
                                    {
                                        cured = regionToPopulationInfected[split.CourseControl.ComplexScoringConfig.DiseaseVaccineControl.Region];
                                        allCured = true;
                                    }

                                    regionToPopulationInfected[split.CourseControl.ComplexScoringConfig.DiseaseVaccineControl.Region] -= cured;
                                    regionToTotalCured[split.CourseControl.ComplexScoringConfig.DiseaseVaccineControl.Region] += cured;

                                    split.AddNote("Cured " + FormatPopulation(drugEffectiveness.PopulationCured));
                                    if (allCured)
                                    {
                                        split.AddNote("All Cured");
                                    }

                                    regionToBatchesThisTimeBand[split.CourseControl.ComplexScoringConfig.DiseaseVaccineControl.Region]++;
                                    regionToNumberCuredThisTimeBand[split.CourseControl.ComplexScoringConfig.DiseaseVaccineControl.Region] += cured;

                                    break;
                                }
                            }

                            // Every vaccine lowers the region's infection rate by the region's
                            // configured amount, and this change affects later SpreadDisease
                            // steps.
                            regionToInfectionRate[split.CourseControl.ComplexScoringConfig.DiseaseVaccineControl.Region] -= regionLoookup[split.CourseControl.ComplexScoringConfig.DiseaseVaccineControl.Region].VaccineReduceInfectionRateBy;

                            List<string> stored = new List<string>();
                            foreach (ComplexScoringConfig.DiseaseDrugIngredient drugIngredient in Result.CourseVariant.Course.ComplexScoringConfig.DiseaseSettings.DiseaseDrugIngredient)
                            {
                                // Each ingredient type is reduced by its required amount.
                                // IsInvalid checked the store beforehand, so a valid split leaves
                                // each amount at zero or more.
                                ingredientsStored[drugIngredient.Type] -= drugIngredient.Amount;
                                if (ingredientsStored[drugIngredient.Type] > 0)
                                {
                                    stored.Add(ingredientsStored[drugIngredient.Type] + " " + drugIngredient.Type);
                                }
                            }
                            if (stored.Count > 0)
                            {
                                split.AddNote("Remaining " + string.Join(", ", stored.ToArray()));
                            }
                        }
                    }
                }

                /// <summary>
                /// Advances one region's infection from its last change time to timeAt, one step
                /// for each band boundary of length PopulationInfectionTakenEvery crossed in
                /// between. Each step logs a row, so log rows line up with band boundaries.
                /// </summary>
                private void SpreadDisease(string region, TimeSpan timeAt)
                {
                    TimeSpan thisTime = regionToLastTimeChanged[region];
                    int start = (int)Math.Floor(thisTime.TotalSeconds / Result.CourseVariant.Course.ComplexScoringConfig.DiseaseSettings.PopulationInfectionTakenEvery.TotalSeconds);
                    // For example, with 10-minute bands, a last time of 0 and a timeAt of 25
                    // minutes, start is 0 and end is 2, so two growth steps run. A timeAt earlier
                    // than the stored time runs no steps but still replaces the stored time.
                    int end = (int)Math.Floor(timeAt.TotalSeconds / Result.CourseVariant.Course.ComplexScoringConfig.DiseaseSettings.PopulationInfectionTakenEvery.TotalSeconds);

                    for (int i = start; i < end; i++)
                    {
                        // Growth is the infected count times the rate as a percentage, rounded
                        // half away from zero. For example, 1000 at 5% adds 50, giving 1050; then
                        // 1050 at 5% is 52.5, which rounds to 53, giving 1103.
                        int spread = (int)Math.Round(regionToPopulationInfected[region] * regionToInfectionRate[region] / 100, MidpointRounding.AwayFromZero);
                        regionToPopulationInfected[region] += spread;

                        // Infection is capped at the region population. When no reinfection is
                        // allowed, those cured so far are also taken off the cap, so cured people
                        // cannot be counted as infected again.
                        int max = regionLoookup[region].Population;
                        if (Result.CourseVariant.Course.ComplexScoringConfig.DiseaseSettings.OnceCuredNoReinfection)
                        {
                            max -= regionToTotalCured[region];
                        }

                        if (regionToPopulationInfected[region] > max)
                        {
                            regionToPopulationInfected[region] = max;
                        }

                        AddLineToProcessedData(region);
                    }

                    regionToLastTimeChanged[region] = timeAt;
                }

                /// <summary>
                /// Runs after every split has been processed. Each region is advanced to the
                /// configured final time, and an extra log row is added holding the final state and
                /// any band activity not yet logged. One adjustment split is requested per region,
                /// plus one named "Total".
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    int total = 0;
                    foreach (string region in regionLoookup.Keys)
                    {
                        SpreadDisease(region, Result.CourseVariant.Course.ComplexScoringConfig.DiseaseSettings.FinalPopulationTakenAt);
                        createSplitForAdjustment(Result, region, false, null);

                        total += regionToPopulationInfected[region];
                        AddLineToProcessedData(region);
                    }

                    createSplitForAdjustment(Result, "Total", false, null);
                }

                private void AddLineToProcessedData(string region)
                {
                    // Logs a row with the region's current state, then zeroes the per-band
                    // counters so the next row counts only later activity. Every row has four
                    // cells, matching the four CSV columns per region.
                    regionToPopulationInfectedLog[region].Add(new string[] { FormatPopulation(regionToPopulationInfected[region], true), regionToInfectionRate[region].ToString(), regionToBatchesThisTimeBand[region].ToString(), FormatPopulation(regionToNumberCuredThisTimeBand[region], true) });
                    regionToBatchesThisTimeBand[region] = 0;
                    regionToNumberCuredThisTimeBand[region] = 0;
                }

                public override ComplexScoringProcessedDataFile[] GetProcessedData()
                {
                    // The CSV has one time column plus four columns per region, the same count as
                    // the titles built below.
                    CSV csv = new CSV(1 + Result.CourseVariant.Course.ComplexScoringConfig.DiseaseSettings.Region.Length * 4);
                    List<string> titles = new List<string>();
                    int noLines = 0;
                    titles.Add("Time");
                    foreach (string region in regionToPopulationInfectedLog.Keys)
                    {
                        titles.Add(region + " Infected");
                        titles.Add(region + " Rate");
                        titles.Add(region + " Batches");
                        titles.Add(region + " Number Cured");
                        // The row count is taken from the last region in the loop. The regions'
                        // logs have equal lengths when every region has been advanced through the
                        // same band boundaries, as AfterAllPunches does for the final time.
                        noLines = regionToPopulationInfectedLog[region].Count;
                    }
                    csv.Titles = titles.ToArray();
                    for (int a = 0; a < noLines; a++)
                    {
                        List<string> columns = new List<string>();
                        // The time cell is computed from the row index times the band length, not
                        // from a stored time. Row 0 is the initial state at time zero.
                        columns.Add(TimeSpan.FromSeconds(a * Result.CourseVariant.Course.ComplexScoringConfig.DiseaseSettings.PopulationInfectionTakenEvery.TotalSeconds).ToString());

                        foreach (string region in regionToPopulationInfectedLog.Keys)
                        {
                            columns.AddRange(regionToPopulationInfectedLog[region][a]);
                        }

                        csv.AddLine(columns.ToArray());
                    }

                    // The disease CSV is added after the files the base class returns.
                    return new List<ComplexScoringProcessedDataFile>(base.GetProcessedData()) { new ComplexScoringProcessedDataFile(csv, this, Result.Entry) }.ToArray();
                }

                /// <summary>
                /// Adds one infected-population column per region in lookup order, then their sum
                /// as "Total", then the population bonus columns.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    List<ExportColumn> ret = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    int totalPopulationInfected = 0;
                    foreach (string region in regionLoookup.Keys)
                    {
                        int populationInfected = regionToPopulationInfected[region];
                        ret.Add(new ExportColumnPopulation(this, entry, populationInfected, region));
                        totalPopulationInfected += populationInfected;
                    }
                    ret.Add(new ExportColumnPopulation(this, entry, totalPopulationInfected, "Total"));
                    ret.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, rankingComponent == null ? null : rankingComponent.Bonus, "Pop. Bonus", false));

                    return ret.ToArray();
                }

                /// <summary>
                /// CSV cells always use the plain integer form so they stay machine readable. Notes
                /// and other display text use the course's PopulationFormat when one is set.
                /// </summary>
                private string FormatPopulation(int population, bool forCSV = false)
                {
                    if (!forCSV && !String.IsNullOrEmpty(Result.CourseVariant.Course.ComplexScoringConfig.DiseaseSettings.PopulationFormat))
                    {
                        return population.ToString(Result.CourseVariant.Course.ComplexScoringConfig.DiseaseSettings.PopulationFormat);
                    }
                    else
                    {
                        return population.ToString();
                    }
                }
            }

            #endregion
        }

        #endregion
    }

    #endregion
}
