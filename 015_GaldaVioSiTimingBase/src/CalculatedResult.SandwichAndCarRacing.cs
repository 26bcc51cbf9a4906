/*
 * Scores two complex-scoring game formats, a sandwich business and a car race series, and also
 * declares the constructor and fields of a manual marking speed bonus processor. Each processor
 * derives from ResultProcessorBase. InitaliseStorage resets the state kept for one result, and
 * IsInvalid checks a split against that state and adds notes explaining any failure. ProcessPunch
 * updates the state and awards points for splits not marked invalid, and AfterAllPunches adds
 * final adjustment splits. ExportColumns and GetProcessedData report the accumulated state. In the
 * sandwich game, supplier controls collect proteins and fillings, production controls pair a
 * protein with a filling, and retail controls turn cash points into sets and sell them for profit
 * points; in the race series, each race control records a Race snapshot priced from counters built
 * up by team, collection, refuel and sponsor controls.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Constants;
using GaldaVio.Base;
using GaldaVio.Data;
using System.Data;
using System.Globalization;
using System.Web;
using System.Linq;
using System.Reflection;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace GaldaVio.SiTimingBase
{
    #region Calculated result

    public static partial class CalculatedResult
    {
        #region Result processors

        private static partial class ResultProcessorContainerComplex
        {
            #region Sandwich Result Processor

            private partial class SandwichResultProcessor : ResultProcessorBase
            {
                #region Override base functions

                /// <summary>
                /// Resets all sandwich state for one result, then seeds the supplier dictionary
                /// with a null entry for each supplier letter on the course variant's controls.
                /// IsInvalid and ProcessPunch can then index it by letter without a missing-key
                /// check, and several controls sharing a letter share one entry.
                /// </summary>
                public override void InitaliseStorage()
                {
                    bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();

                    // Holds, for each supplier letter, the last control with that letter that was
                    // punched validly; the value stays null until one is.
                    supplierControlLetterToLastControlVisited = new Dictionary<string, CourseControl>();

                    // Holds the supplier letters in the order of valid visits; protein recipes are
                    // matched against the end of this list.
                    supplierControlLettersVisitedInOrder = new List<string>();

                    proteinsCollected = new List<string>();

                    fillingsCollected = new List<string>();

                    proteinsUsed = new List<string>();

                    fillingsUsed = new List<string>();

                    // Holds the protein production control that was chosen and is waiting for a
                    // filling; null means no protein is pending.
                    productionProteinSelected = null;

                    typesMade = new List<string>();

                    // costPerSet and profitPerSet are running sums over every sandwich made, so
                    // one set holds one sandwich of each type produced.
                    costPerSet = 0;

                    profitPerSet = 0;

                    // Null means no retail control has been reached yet; the first one fixes the
                    // number of sets, and later controls do not change it.
                    numberSetsMade = null;

                    numberSetsSold = 0;

                    profitLossPercentage = 0;

                    foreach (CourseControl supplierControl in Result.CourseVariant.Controls)
                    {
                        if (supplierControl.ComplexScoringConfig.SandwichProteinSupplierControl != null)
                        {
                            if (!supplierControlLetterToLastControlVisited.ContainsKey(supplierControl.ComplexScoringConfig.SandwichProteinSupplierControl.SupplierLetter))
                            {
                                supplierControlLetterToLastControlVisited.Add(supplierControl.ComplexScoringConfig.SandwichProteinSupplierControl.SupplierLetter, null);
                            }
                        }
                    }
                }

                /// <summary>
                /// Returns true and adds a note when the split breaks a sandwich rule. The supplier
                /// check and the production check both run, so one control can collect several
                /// notes. Apart from the notes, the checks only read state, except that a failed
                /// filling attempt clears productionProteinSelected and so discards the pending
                /// protein.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    bool invalid = false;

                    if (split.CourseControl.ComplexScoringConfig.SandwichProteinSupplierControl != null)
                    {
                        // Compares with the last control recorded for this letter, not the last
                        // punch overall. Punching control X (letter A), then a letter B control,
                        // then X again is still rejected, because the entry for A is still X.
                        if (supplierControlLetterToLastControlVisited[split.CourseControl.ComplexScoringConfig.SandwichProteinSupplierControl.SupplierLetter] == split.CourseControl)
                        {
                            split.AddNote("Visited twice in a row.");

                            invalid = true;
                        }
                    }

                    if (split.CourseControl.ComplexScoringConfig.SandwichProductionControl != null)
                    {
                        if (split.CourseControl.ComplexScoringConfig.SandwichProductionControl.IsProtein)
                        {
                            // A protein production control needs that protein to have been
                            // collected through a supplier letter sequence and not yet used in a
                            // sandwich.
                            if (!proteinsCollected.Contains(split.CourseControl.ComplexScoringConfig.SandwichProductionControl.ProteinOrFillingName))
                            {
                                split.AddNote("Not collected");

                                invalid = true;
                            }
                            else
                            {
                                if (proteinsUsed.Contains(split.CourseControl.ComplexScoringConfig.SandwichProductionControl.ProteinOrFillingName))
                                {
                                    split.AddNote("Already used");

                                    invalid = true;
                                }
                            }
                        }
                        else
                        {
                            // A filling needs to have been collected, to be unused and to follow a
                            // selected protein; only the first two failures reset the pending
                            // protein.
                            if (!fillingsCollected.Contains(split.CourseControl.ComplexScoringConfig.SandwichProductionControl.ProteinOrFillingName))
                            {
                                split.AddNote("Not collected");

                                productionProteinSelected = null;

                                invalid = true;
                            }
                            else
                            {
                                if (fillingsUsed.Contains(split.CourseControl.ComplexScoringConfig.SandwichProductionControl.ProteinOrFillingName))
                                {
                                    split.AddNote("Already used");

                                    productionProteinSelected = null;

                                    invalid = true;
                                }
                                else
                                {
                                    if (productionProteinSelected == null)
                                    {
                                        split.AddNote("Not selected a protein");

                                        invalid = true;
                                    }
                                }
                            }
                        }
                    }

                    return invalid;
                }

                /// <summary>
                /// Applies a valid split in three stages: supply, then production, then retail. A
                /// control carrying several of these configs is handled in that order on the same
                /// split, and a split marked invalid changes nothing.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        #region Supply

                        if (split.CourseControl.ComplexScoringConfig.SandwichProteinSupplierControl != null)
                        {
                            // Recording the control here is what lets IsInvalid reject a revisit
                            // of the same control for this letter.
                            supplierControlLetterToLastControlVisited[split.CourseControl.ComplexScoringConfig.SandwichProteinSupplierControl.SupplierLetter] = split.CourseControl;

                            supplierControlLettersVisitedInOrder.Add(split.CourseControl.ComplexScoringConfig.SandwichProteinSupplierControl.SupplierLetter);

                            foreach (ComplexScoringConfig.SandwichSettingsProteinSupply proteinSupply in Result.CourseVariant.Course.ComplexScoringConfig.SandwichSettings.ProteinSupply)
                            {
                                // Each protein recipe is a string of supplier letters, and it
                                // matches when the most recent letters visited, joined with no
                                // separator, equal it. For visits A, B, C against recipe "BC", the
                                // last 2 letters join to "BC", so that protein is collected;
                                // several recipes can match on one punch.
                                if (supplierControlLettersVisitedInOrder.Count >= proteinSupply.Letters.Length)
                                {
                                    if (proteinSupply.Letters == string.Join(string.Empty, supplierControlLettersVisitedInOrder.GetRange(supplierControlLettersVisitedInOrder.Count - proteinSupply.Letters.Length, proteinSupply.Letters.Length)))
                                    {
                                        split.AddNote(proteinSupply.ProteinName);

                                        // Collecting a protein again only adds a note; the state
                                        // is unchanged.
                                        if (proteinsCollected.Contains(proteinSupply.ProteinName))
                                        {
                                            split.AddNote("Already collected");
                                        }
                                        else
                                        {
                                            proteinsCollected.Add(proteinSupply.ProteinName);
                                        }
                                    }
                                }
                            }
                        }

                        // A filling supplier gives its filling on a single visit, whereas a
                        // protein needs a matching letter sequence.
                        if (split.CourseControl.ComplexScoringConfig.SandwichFillingSupplierControl != null)
                        {
                            split.AddNote(split.CourseControl.ComplexScoringConfig.SandwichFillingSupplierControl.FillingName);

                            if (fillingsCollected.Contains(split.CourseControl.ComplexScoringConfig.SandwichFillingSupplierControl.FillingName))
                            {
                                split.AddNote("Already collected");
                            }
                            else
                            {
                                fillingsCollected.Add(split.CourseControl.ComplexScoringConfig.SandwichFillingSupplierControl.FillingName);
                            }
                        }

                        #endregion

                        #region Production

                        if (split.CourseControl.ComplexScoringConfig.SandwichProductionControl != null)
                        {
                            if (split.CourseControl.ComplexScoringConfig.SandwichProductionControl.IsProtein)
                            {
                                // Selecting a protein replaces any protein already pending, and
                                // the replaced one is not marked used.
                                productionProteinSelected = split.CourseControl.ComplexScoringConfig.SandwichProductionControl;
                            }
                            else
                            {
                                // Make sandwich
                                string sandwichTypeName = productionProteinSelected.ProteinOrFillingName + " " + split.CourseControl.ComplexScoringConfig.SandwichProductionControl.ProteinOrFillingName;
                                split.AddNote(sandwichTypeName);
                                // Store details
                                typesMade.Add(sandwichTypeName);
                                // Marking both ingredients used makes IsInvalid reject them at any
                                // later production control, so each protein and each filling goes
                                // into at most one sandwich type.
                                proteinsUsed.Add(productionProteinSelected.ProteinOrFillingName);
                                fillingsUsed.Add(split.CourseControl.ComplexScoringConfig.SandwichProductionControl.ProteinOrFillingName);

                                // Create cost of set
                                decimal setCost = productionProteinSelected.Cost + split.CourseControl.ComplexScoringConfig.SandwichProductionControl.Cost;
                                split.AddNote("Cost " + setCost.ToString());

                                // Store cost
                                costPerSet += setCost;

                                // Create profit from set
                                ComplexScoringConfig.SandwichSettingsSandwichType sandwichType = Array.Find(Result.CourseVariant.Course.ComplexScoringConfig.SandwichSettings.SandwichType, findSandwichType => findSandwichType.ProteinName == productionProteinSelected.ProteinOrFillingName && findSandwichType.FillingName == split.CourseControl.ComplexScoringConfig.SandwichProductionControl.ProteinOrFillingName);
                                // A listed sandwich type earns its fixed Markup; an unlisted
                                // pairing earns setCost times the multiplier, so a cost of 4 with
                                // a multiplier of 1.5 gives a profit of 6.
                                decimal sandwichProfit;
                                if (sandwichType != null)
                                {
                                    sandwichProfit = sandwichType.Markup;
                                }
                                else
                                {
                                    // Not an allowed type, so do extra mark up
                                    sandwichProfit = setCost * Result.CourseVariant.Course.ComplexScoringConfig.SandwichSettings.UnlistedSandwichMarkupMultiplier;
                                }
                                split.AddNote("Profit " + sandwichProfit.ToString());

                                // Store profit
                                profitPerSet += sandwichProfit;

                                // Clearing the selection means each sandwich needs its own protein
                                // selection before the next filling.
                                productionProteinSelected = null;
                            }
                        }

                        #endregion

                        #region Retail

                        if (split.CourseControl.ComplexScoringConfig.SandwichRetailControl != null)
                        {
                            #region Create sets made

                            // Sets are made only at the first valid retail control, from the cash
                            // points total on that split. Production after this point still adds
                            // to costPerSet and profitPerSet, but not to the number of sets.
                            if (numberSetsMade == null)
                            {
                                // Create number sets made

                                decimal? cash = split.ResultDetailTotals.GetPointsTotal(Result.CourseVariant.Course.ComplexScoringConfig.SandwichSettings.PointSetNumberCashPoint);

                                // Check have set cash available
                                if (cash == null || cash.Value == 0)
                                {
                                    numberSetsMade = 0;
                                    split.AddNote("No cash!");
                                }
                                else
                                {
                                    // Can we make any sets at all?
                                    if (costPerSet == 0)
                                    {
                                        numberSetsMade = 0;
                                        split.AddNote("No sandwich types!");
                                    }
                                    else
                                    {
                                        // Gives the whole sets the cash can buy, rounded down:
                                        // cash of 100 at a costPerSet of 12 gives floor(8.33) = 8
                                        // sets.
                                        numberSetsMade = (int)Math.Floor(cash.Value / costPerSet);

                                        split.AddNote(numberSetsMade.ToString() + " sets made");

                                        // Get profit loss percentage from number types made
                                        profitLossPercentage = Array.Find(Result.CourseVariant.Course.ComplexScoringConfig.SandwichSettings.NumberSandwichTypes, findNumberSandwichTypes => findNumberSandwichTypes.NumberSandwichTypes == typesMade.Count).ProfitLossPercentage;

                                        // The percentage noted here comes from the
                                        // NumberSandwichTypes entry whose count equals the exact
                                        // number of types made, and it reduces the pay of every
                                        // later sale.
                                        split.AddNote(typesMade.Count.ToString() + " types made, profit loss " + profitLossPercentage.ToString() + "%");
                                    }
                                }
                            }

                            #endregion

                            #region Sell sets

                            // This is zero when no sets were made or all have been sold; the punch
                            // then ends with a note and no points.
                            int numberStillAvailableForSale = numberSetsMade.Value - numberSetsSold;

                            if (numberStillAvailableForSale == 0)
                            {
                                split.AddNote("Nothing left to sell");

                                return;
                            }

                            // A retail control takes at most its NumberSets: with 5 sets left, a
                            // control taking 3 sells 3 and leaves 2.
                            int numberNowSold = Math.Min(numberStillAvailableForSale, split.CourseControl.ComplexScoringConfig.SandwichRetailControl.NumberSets);

                            split.AddNote(numberNowSold.ToString() + " sets sold");

                            // Track number sold
                            numberSetsSold += numberNowSold;
                            numberStillAvailableForSale -= numberNowSold;

                            // The pay below is sets sold times profit per set, reduced by the
                            // control's discount and by the profit loss percentage, then rounded
                            // half away from zero. For example, 3 sets at a profit of 5 with a 10%
                            // discount and a 20% loss give 3*5*90*80/10000 = 10.8, which is
                            // awarded as bonus points in the profit point set.
                            split.AddNote(numberStillAvailableForSale + " sets remaining");

                            // Create pay due from simple formula
                            decimal payKrone = Math.Round(numberNowSold * profitPerSet * (100 - split.CourseControl.ComplexScoringConfig.SandwichRetailControl.DiscountPercentage) * (100 - profitLossPercentage) / 10000, Result.CourseVariant.Course.ComplexScoringConfig.SandwichSettings.ProfitResultingDecimalPlaces, MidpointRounding.AwayFromZero);

                            // Record pay due
                            new ResultDetail(split, null).AddBonusPoints(Result.CourseVariant.Course.ComplexScoringConfig.SandwichSettings.PointSetNumberProfit, payKrone);

                            #endregion
                        }

                        #endregion
                    }
                }

                /// <summary>
                /// Adds one adjustment split, "Sets Unsold", which notes the number of types made
                /// and applies the bonus/penalty range configured for that number of types to the
                /// count of unsold sets. If no retail control was visited, numberSetsMade is still
                /// null and the unsold count is 0.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    createSplitForAdjustment.Invoke(Result, "Sets Unsold", false, (split) =>
                        {
                            split.AddNote(typesMade.Count.ToString() + " types made");

                            int numberUnsoldSets = numberSetsMade != null ? numberSetsMade.Value - numberSetsSold : 0;

                            split.AddNote(numberUnsoldSets.ToString() + " sets unsold");

                            ComplexScoringConfig.SandwichSettingsNumberSandwichTypesSandwichSetsUnsold unsoldBonusPenalty = Array.Find(Result.CourseVariant.Course.ComplexScoringConfig.SandwichSettings.NumberSandwichTypes, findNumberSandwichTypes => findNumberSandwichTypes.NumberSandwichTypes == typesMade.Count).SandwichSetsUnsold;

                            if (unsoldBonusPenalty != null)
                            {
                                bonusPenaltyRangeResultComponent.AddRangeResultToCurrentSplit(split, unsoldBonusPenalty.BonusPenaltyRange, numberUnsoldSets);
                            }
                        }
                    );
                }
                
                /// <summary>
                /// Appends the sandwich totals to the base columns; cost and profit per set are
                /// exported as text.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entryEvent, SplitTotal splitTotal)
                {
                    List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns(entryEvent, splitTotal));

                    columns.Add(new ExportColumnInt(entryEvent, typesMade.Count, "SandwichNumberTypesMade"));

                    columns.Add(new ExportColumnInt(entryEvent, numberSetsSold, "SandwichSetsSold"));
                    columns.Add(new ExportColumnInt(entryEvent, numberSetsMade, "SandwichSetsMade"));

                    columns.Add(new ExportColumnString(entryEvent, profitPerSet.ToString(), "SandwichProfitPerSet"));
                    columns.Add(new ExportColumnString(entryEvent, costPerSet.ToString(), "SandwichCostPerSet"));

                    // The number of SandwichType columns equals the largest type count in the
                    // config, so every entrant gets the same columns. Entrants who made fewer
                    // types get empty strings in the spare columns, and types beyond that maximum
                    // are not exported.
                    int maximumNumberSandwichTypes = 0;

                    foreach (ComplexScoringConfig.SandwichSettingsNumberSandwichTypes numberSandwichTypes in Result.CourseVariant.Course.ComplexScoringConfig.SandwichSettings.NumberSandwichTypes)
                    {
                        maximumNumberSandwichTypes = Math.Max(maximumNumberSandwichTypes, numberSandwichTypes.NumberSandwichTypes);
                    }

                    for (int n = 0; n < maximumNumberSandwichTypes; n++)
                    {
                        columns.Add(new ExportColumnString(entryEvent, typesMade.Count > n ? typesMade[n] : string.Empty, "SandwichType" + (n + 1).ToString()));
                    }

                    return columns.ToArray();
                }

                #endregion
            }

            #endregion

            #region Car racing series processor

            /// <summary>
            /// Scores the race series. Each race control produces a Race whose total is awarded as
            /// bonus points.
            /// </summary>
            private class CarRacingSeriesProcessor : ResultProcessorBase
            {
                #region Constructors

                public CarRacingSeriesProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                #endregion

                #region Properties

                /// <summary>
                /// Only courses with race series settings use this processor; the other members
                /// read those settings without a null check.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.CourseVariant.Course.ComplexScoringConfig.CarRaceSeriesSettings != null;
                    }
                }

                #endregion

                #region Override base functions

                /// <summary>
                /// Each result starts with the configured initial number of cars and all counters
                /// and collections empty.
                /// </summary>
                public override void InitaliseStorage()
                {
                    openBandResultComponent = new OpenBandResultComponent();

                    bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();

                    numberCarsCurrent = Result.CourseVariant.Course.ComplexScoringConfig.CarRaceSeriesSettings.InitialNumberCars;

                    numberCarsReadyForCollection = 0;

                    numberCarsPendingNextRace = 0;

                    numberRacesSinceLastRefuel = 0;

                    raceTeamsVisited = 0;

                    totalFanRevenue = 0;

                    sponsorPointToValue = new Dictionary<string, decimal>();

                    races = new List<Race>();
                }

                /// <summary>
                /// A race control is closed when no configured race time band is open for the
                /// split's punch time range. A race team control needs enough earlier valid team
                /// visits, and both checks can fail on one split.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    bool invalid = false;

                    if (split.CourseControl.ComplexScoringConfig.CarRaceSeriesRaceControl != null)
                    {
                        if (GetRaceTime(split.CourseControl.ComplexScoringConfig.CarRaceSeriesRaceControl, split.PunchTime(MinOrMax.Min, null), split.PunchTime((MinOrMax.Max), null)) == null)
                        {
                            split.AddNote("Closed");

                            invalid = true;
                        }
                    }

                    if (split.CourseControl.ComplexScoringConfig.CarRaceSeriesRaceTeamControl != null)
                    {
                        // raceTeamsVisited counts only earlier valid team punches, because
                        // ProcessPunch increments it after this check has run.
                        if (raceTeamsVisited < split.CourseControl.ComplexScoringConfig.CarRaceSeriesRaceTeamControl.MinOtherRaceTeamsToHaveBeenVisitedFirst)
                        {
                            split.AddNote("Only visited " + raceTeamsVisited.ToString() + " other teams");

                            invalid = true;
                        }
                    }

                    return invalid;
                }

                /// <summary>
                /// Order within one split matters: the race is priced before this split's
                /// collection, refuel, sponsor and team effects are applied.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        #region Race

                        if (split.CourseControl.ComplexScoringConfig.CarRaceSeriesRaceControl != null)
                        {
                            // The counter is incremented before the Race is built, so the race
                            // counts itself: with NumberRacesBeforeRefuel of 2, the third race
                            // since a refuel gets the slow percentage.
                            numberRacesSinceLastRefuel += 1;

                            Race race = new Race(this, split.CourseControl.ComplexScoringConfig.CarRaceSeriesRaceControl, split.PunchTime(MinOrMax.Min, null), split.PunchTime((MinOrMax.Max), null));

                            // The Race is built before it is added, so its raceOrder of
                            // races.Count + 1 is its 1-based position.
                            races.Add(race);

                            new ResultDetail(split, null).AddBonusPoints(Result.CourseVariant.Course.ComplexScoringConfig.CarRaceSeriesSettings.PointsSetNumber, race.Total);

                            // Cars promised after the next race become collectable once this race
                            // is run, but they join numberCarsCurrent only at a collection
                            // control.
                            numberCarsReadyForCollection += numberCarsPendingNextRace;

                            numberCarsPendingNextRace = 0;
                        }

                        #endregion

                        #region Car collection

                        if (split.CourseControl.ComplexScoringConfig.CarRaceSeriesCarCollectionControl != null)
                        {
                            split.AddNote(numberCarsReadyForCollection.ToString() + " cars collected");

                            numberCarsCurrent += numberCarsReadyForCollection;

                            numberCarsReadyForCollection = 0;

                            split.AddNote(numberCarsCurrent.ToString() + " cars total");
                        }

                        #endregion

                        #region Refuel

                        if (split.CourseControl.ComplexScoringConfig.CarRaceSeriesRefuelControl != null)
                        {
                            numberRacesSinceLastRefuel = 0;
                        }

                        #endregion

                        #region Sponsorship

                        // Keeps one value per sponsor point name, and only the highest seen; an
                        // equal or lower value adds a note and is ignored. The sum of these values
                        // feeds every later race.
                        if (split.CourseControl.ComplexScoringConfig.CarRaceSeriesSponsorControl != null)
                        {
                            if (!sponsorPointToValue.ContainsKey(split.CourseControl.ComplexScoringConfig.CarRaceSeriesSponsorControl.SponsorPointName))
                            {
                                sponsorPointToValue[split.CourseControl.ComplexScoringConfig.CarRaceSeriesSponsorControl.SponsorPointName] = split.CourseControl.ComplexScoringConfig.CarRaceSeriesSponsorControl.Value;
                            }
                            else
                            {
                                if (split.CourseControl.ComplexScoringConfig.CarRaceSeriesSponsorControl.Value > sponsorPointToValue[split.CourseControl.ComplexScoringConfig.CarRaceSeriesSponsorControl.SponsorPointName])
                                {
                                    sponsorPointToValue[split.CourseControl.ComplexScoringConfig.CarRaceSeriesSponsorControl.SponsorPointName] = split.CourseControl.ComplexScoringConfig.CarRaceSeriesSponsorControl.Value;
                                }
                                else
                                {
                                    split.AddNote("Already got higher value");
                                }
                            }
                        }

                        #endregion

                        #region Race team

                        // Team visits add collectable cars, cars pending the next race and fan
                        // revenue. Fan revenue is cumulative and is added in full to every later
                        // race total.
                        if (split.CourseControl.ComplexScoringConfig.CarRaceSeriesRaceTeamControl != null)
                        {
                            numberCarsReadyForCollection += split.CourseControl.ComplexScoringConfig.CarRaceSeriesRaceTeamControl.CarsReadyToCollect;

                            numberCarsPendingNextRace += split.CourseControl.ComplexScoringConfig.CarRaceSeriesRaceTeamControl.CarsReadyAfterNextRace;

                            totalFanRevenue += split.CourseControl.ComplexScoringConfig.CarRaceSeriesRaceTeamControl.FanRevenue;

                            raceTeamsVisited += 1;
                        }

                        #endregion
                    }
                }

                /// <summary>
                /// Applies the configured NumberRaces bonus/penalty range to the number of races
                /// run, creating an adjustment split if needed.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    bonusPenaltyRangeResultComponent.AddRangeCreateSplitIfNeeded(Result, createSplitForAdjustment, Result.CourseVariant.Course.ComplexScoringConfig.CarRaceSeriesSettings.NumberRaces, races.Count, "Number of Races");
                }

                /// <summary>
                /// Adds one points column per race control on the course variant, titled by circuit
                /// name. Each column holds the total of the first recorded race with that circuit
                /// name, or null when that race was not run.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entryEvent, SplitTotal splitTotal)
                {
                    List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns(entryEvent, splitTotal));

                    exportColumns.Add(new ExportColumnInt(entryEvent, races.Count, "NumRaces"));

                    foreach (CourseControl courseControl in Result.CourseVariant.Controls)
                {
                        if (courseControl.ComplexScoringConfig.CarRaceSeriesRaceControl != null)
                        {
                            Race race = races.Find(findRace => findRace.CircuitName == courseControl.ComplexScoringConfig.CarRaceSeriesRaceControl.CircuitName);

                            exportColumns.Add(new ExportColumnPoints(Result.CourseVariant.Course, entryEvent, Result.CourseVariant.Course.ComplexScoringConfig.CarRaceSeriesSettings.PointsSetNumber, race != null ? (decimal?)race.Total : null, courseControl.ComplexScoringConfig.CarRaceSeriesRaceControl.CircuitName));
                        }
                    }

                    return exportColumns.ToArray();
                }
                
                /// <summary>
                /// Adds a CSV of all recorded races to the base processed data for this entry.
                /// </summary>
                public override ComplexScoringProcessedDataFile[] GetProcessedData()
                {
                    return new List<ComplexScoringProcessedDataFile>(base.GetProcessedData()) { new ComplexScoringProcessedDataFile(Race.GetProcessedData(races.ToArray()), this, Result.Entry) }.ToArray();
                }

                #endregion

                #region Utilities

                /// <summary>
                /// Returns the first race time whose open band covers the punch time range, or
                /// null, which IsInvalid treats as closed.
                /// </summary>
                private ComplexScoringConfig.CarRaceSeriesRaceControlRaceTime GetRaceTime(ComplexScoringConfig.CarRaceSeriesRaceControl raceControl, TimeSpan? minTime, TimeSpan? maxTime)
                {
                    return Array.Find(raceControl.RaceTime, findRaceTime => openBandResultComponent.IsOpen(findRaceTime.OpenBand, minTime, maxTime));
                }
                #endregion

                #region Members

                private OpenBandResultComponent openBandResultComponent;

                private BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;

                /// <summary>
                /// Counts the cars available to race; this grows only at collection controls.
                /// </summary>
                private int numberCarsCurrent;

                /// <summary>
                /// Counts the cars waiting to be picked up at a collection control.
                /// </summary>
                private int numberCarsReadyForCollection;

                /// <summary>
                /// Counts the cars that become collectable after the next race is run.
                /// </summary>
                private int numberCarsPendingNextRace;

                /// <summary>
                /// Counts the races since the last refuel control, including the current race when
                /// a Race is built.
                /// </summary>
                private int numberRacesSinceLastRefuel;

                /// <summary>
                /// Counts the valid race team punches.
                /// </summary>
                private int raceTeamsVisited;

                private decimal totalFanRevenue;

                /// <summary>
                /// Holds the best value seen for each sponsor point name.
                /// </summary>
                private Dictionary<string, decimal> sponsorPointToValue;

                private List<Race> races;

                #endregion

                #region Nested types

                /// <summary>
                /// Records one race's pricing, captured from the processor's counters when the race
                /// control is punched. Its private fields also serve as the CSV columns.
                /// </summary>
                private class Race
                {
                    #region Constructors

                    /// <summary>
                    /// Builds a CSV by reflecting over Race's non-public instance fields, so each
                    /// such field becomes a column. Titles pass through FormatEnumName and are then
                    /// title-cased in the current culture. Reflection does not guarantee member
                    /// order, so column order follows what GetMembers returns.
                    /// </summary>
                    public static CSV GetProcessedData(Race[] races)
                    {
                        #region Get fields

                        List<FieldInfo> fields = new List<FieldInfo>();

                        foreach (MemberInfo member in typeof(Race).GetMembers(BindingFlags.NonPublic | BindingFlags.Instance))
                        {
                            if (member is FieldInfo)
                            {
                                fields.Add((FieldInfo)member);
                            }
                        }

                        #endregion

                        CSV csv = new CSV(fields.Count);

                        #region Title line

                        string[] titles = new string[fields.Count];

                        for (int n = 0; n < fields.Count; n++)
                        {
                            titles[n] = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(CommonFunctions.FormatEnumName(fields[n].Name));
                        }

                        csv.Titles = titles;

                        #endregion

                        foreach (Race race in races)
                    {
                            string[] line = new string[fields.Count];

                            for (int nField = 0; nField < fields.Count; nField++)
                            {
                                line[nField] = fields[nField].GetValue(race).ToString();
                            }

                            csv.AddLine(line);
                        }
                        
                        return csv;
                    }

                    /// <summary>
                    /// Copies the processor's state at race time; later punches do not change a
                    /// Race once it is built.
                    /// </summary>
                    public Race(CarRacingSeriesProcessor processor, ComplexScoringConfig.CarRaceSeriesRaceControl raceControl, TimeSpan? minTime, TimeSpan? maxTime)
                    {
                        raceOrder = processor.races.Count + 1;
                        circuitName = raceControl.CircuitName;
                        numberCars = processor.numberCarsCurrent;
                        numberRacesSinceLastRefuel = processor.numberRacesSinceLastRefuel;
                        fullFee = raceControl.FullFee;

                        #region Too few cars

                        tooFewCars = 0;

                        // Finds the race order range containing this race's position; if the
                        // current cars are fewer than that range's minimum, the control's
                        // ReductionTooFewCars is deducted from the fee.
                        if (numberCars < Array.Find(processor.Result.CourseVariant.Course.ComplexScoringConfig.CarRaceSeriesSettings.RaceOrderToNumberCarsRequired, findMinimumNumber => findMinimumNumber.RaceOrderFrom <= raceOrder && findMinimumNumber.RaceOrderTo >= raceOrder).MinimumNumber)
                        {
                        tooFewCars = raceControl.ReductionTooFewCars;
                        }

                        #endregion

                        // Each car above the initial count raises the fee by a fixed percentage,
                        // and having fewer cars than the initial count gives a negative
                        // percentage.
                        numberCarsExtraPercentage = (numberCars - processor.Result.CourseVariant.Course.ComplexScoringConfig.CarRaceSeriesSettings.InitialNumberCars) * processor.Result.CourseVariant.Course.ComplexScoringConfig.CarRaceSeriesSettings.RaceFeePercentageIncreasePerExtraCar;

                        #region Race time

                        raceTimePercentage = 0;

                        slowSailingPercentage = 0;

                        ComplexScoringConfig.CarRaceSeriesRaceControlRaceTime raceTime = processor.GetRaceTime(raceControl, minTime, maxTime);

                        if (raceTime != null)
                        {
                            raceTimePercentage = raceTime.Percentage;
                        }

                        // The slow percentage applies once more races than allowed have been run
                        // since a refuel.
                        if (numberRacesSinceLastRefuel > processor.Result.CourseVariant.Course.ComplexScoringConfig.CarRaceSeriesSettings.RefuelRequirement.NumberRacesBeforeRefuel)
                        {
                            slowSailingPercentage = processor.Result.CourseVariant.Course.ComplexScoringConfig.CarRaceSeriesSettings.RefuelRequirement.PercentageNotRefuel;
                        }

                        #endregion

                        // Calculated in decimal, so there is no integer truncation. For example, a
                        // fee of 1000 with a reduction of 200, a +10% car bonus, a 100% race time
                        // and a 20% slow penalty gives 800 * 1.10 * 0.80 = 704.
                        totalRaceFee = (fullFee - tooFewCars) * ((100 + numberCarsExtraPercentage) / 100) * ((raceTimePercentage - slowSailingPercentage) / 100);

                        #region Sponsorship

                        sponsorshipFlatValue = 0;

                        foreach (decimal value in processor.sponsorPointToValue.Values)
                        {
                            sponsorshipFlatValue += value;
                        }

                        // Sponsorship values of 100 and 50 with a 10% extra-car increase give 150
                        // * 1.10 = 165.
                        sponsorshopExtraPercentage = (numberCars - processor.Result.CourseVariant.Course.ComplexScoringConfig.CarRaceSeriesSettings.InitialNumberCars) * processor.Result.CourseVariant.Course.ComplexScoringConfig.CarRaceSeriesSettings.SponsorshipIncreasePerExtraCar;

                        totalSponsorship = sponsorshipFlatValue * ((100 + sponsorshopExtraPercentage) / 100);

                        #endregion

                        // Fan revenue is the running total from all team visits so far, not only
                        // visits since the last race.
                        fanRevenue = processor.totalFanRevenue;

                        total = totalRaceFee + totalSponsorship + fanRevenue;
                    }

                    #endregion

                    #region Properties

                    public string CircuitName
                    {
                        get
                        {
                            return circuitName;
                        }
                    }

                    public decimal Total
                    {
                        get
                        {
                            return total;
                        }
                    }

                    #endregion

                    #region Members

                    private int raceOrder;

                    private string circuitName;

                    private int numberCars;

                    private int numberRacesSinceLastRefuel;

                    private decimal fullFee;

                    private decimal tooFewCars;

                    private decimal numberCarsExtraPercentage;

                    private decimal raceTimePercentage;

                    private decimal slowSailingPercentage;

                    private decimal totalRaceFee;

                    private decimal sponsorshipFlatValue;

                    private decimal sponsorshopExtraPercentage;

                    private decimal totalSponsorship;

                    private decimal fanRevenue;

                    private decimal total;

                    #endregion
                }

                #endregion
            }

            #endregion

            #region Manual marking speed bonus result processor

            private partial class ManualMarkingSpeedBonusResultProcessor : ResultProcessorBase
            {
                #region Constructors

                /// <summary>
                /// Passes the result to the base processor; the constructor does no other set-up.
                /// </summary>
                public ManualMarkingSpeedBonusResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                #endregion

                #region Members

                private MultiplierControlComponent multiplierControlComponent;

                private TimeBandControlResultCompenent timeBandControlResultCompenent;

                #endregion
            }

            #endregion
        }

        #endregion
    }

    #endregion
}
