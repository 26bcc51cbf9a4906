/*
 * Scores three kinds of complex course by stepping through a team's punches in order and keeping
 * state for each result between calls. The food-level processor moves supply bundles from supplier
 * controls to restaurant controls. After all punches it plays out each timed period: customers are
 * fed from stored bundles, expired or excess food is dropped, and a balance, range bonus and
 * possible closure are recorded for each restaurant. The knight processor tracks which competitor
 * holds which knight, along with gathered provisions, training points and recovery. At each city
 * point it turns these into people saved and bonus minutes, and later ranks the overall saved
 * percentage against a manual estimate. The estimate-delivery processor here only sets up and
 * resets its tracking state.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
namespace GaldaVio.SiTimingBase
{
	/// <summary>
	/// Static class used to calculate the result for each competitor
	/// </summary>
	public static partial class CalculatedResult
	{
		private static partial class ResultProcessorContainerComplex
		{
			private partial class FoodLevelResultProcessor : ResultProcessorBase
			{
				/// <summary>
				/// Handles one punch. At a restaurant control every carried bundle of that
				/// restaurant's food is handed to the restaurant's stock, and at a supplier control
				/// a new bundle is picked up. A control with both roles delivers first, so food
				/// collected in the same punch is not delivered there.
				/// </summary>
				public override void ProcessPunch(SplitWorking split)
				{
					// Invalid splits change no carried or stored food.
					if (!split.Invalid)
					{
						//restaurant points
						if (split.CourseControl.ComplexScoringConfig.FoodLevelRestaurantControl != null)
						{
							//find all food 
							int originalQuantity = 0;
							int remainingQuantity = 0;
							// Iterates over a copy because matching bundles are removed from the
							// carried list inside the loop. Example: carrying 10 of the
							// restaurant's food collected in period 0, with 2 periods to expiry,
							// delivered in period 3: QuantityLeft gives 0 because 3 - 2 > 0, so
							// the notes read Delivered 0 and Expired 10.
							foreach (SuppliesBundle b in currentlyBeingCarried.ToArray())
							{
								// Bundles of other food types stay carried for a later restaurant.
								if (b.FoodType == this.restaurantLookup[split.CourseControl.ComplexScoringConfig.FoodLevelRestaurantControl.Number].Food)
								{
									restaurantSupplies[split.CourseControl.ComplexScoringConfig.FoodLevelRestaurantControl.Number].Add(b);
									originalQuantity += b.OriginalQuantity;
									// Expired bundles are still moved into restaurant stock; they
									// count 0 here and also give 0 in every later period.
									remainingQuantity += b.QuantityLeft(this.periodNumber);
									currentlyBeingCarried.Remove(b);
								}
							}
							//add notes
							split.AddNote("Delivered " + remainingQuantity.ToString());
							// The gap between the original and the still-usable amounts is
							// reported as expired, since food is only used from bundles after they
							// reach restaurant stock.
							if (remainingQuantity != originalQuantity)
							{
								split.AddNote("Expired " + (originalQuantity - remainingQuantity).ToString());
							}
						}
						//supplier points
						if (split.CourseControl.ComplexScoringConfig.FoodLevelSupplierControl != null)
						{
							// The new bundle takes the supplier's Change as its quantity and the
							// current period as its collection period, which starts its expiry
							// count.
							currentlyBeingCarried.Add(new SuppliesBundle(this, split.CourseControl.ComplexScoringConfig.FoodLevelSupplierControl.Type, split.CourseControl.ComplexScoringConfig.FoodLevelSupplierControl.Change, this.periodNumber));
							//may have more than one control with same number but different times
							if (!this.supplierPointsLastPeriodVisited.ContainsKey(split.CourseControl))
							{
								// Keeps, per course control, the latest period it was visited in;
								// a revisit overwrites the earlier period.
								this.supplierPointsLastPeriodVisited.Add(split.CourseControl, this.periodNumber);
							}
							else
							{
								this.supplierPointsLastPeriodVisited[split.CourseControl] = this.periodNumber;
							}
						}
					}
				}

				/// <summary>
				/// Runs the shared end-of-result handling first, then passes TimeSpan.MaxValue so
				/// that every period not yet settled is monitored, whatever time the punches
				/// stopped at.
				/// </summary>
				public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
				{
					base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

					//keep going until all monitoring done
					this.CheckMonitoring(TimeSpan.MaxValue, createSplitForAdjustment);
				}

				/// <summary>
				/// Settles each period that ends before checkAt, one period per pass of the loop,
				/// advancing periodNumber after each; it stops when the periods run out or the next
				/// period ends at or after checkAt. For every restaurant still open it feeds that
				/// period's customers from stored bundles, caps what remains at MaxFood and creates
				/// an adjustment split that records the resulting balance.
				/// </summary>
				private void CheckMonitoring(TimeSpan checkAt, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
				{
					bool done;
					do
					{
						// Stays true unless a period is processed, so the loop ends on the first
						// pass that finds nothing to settle.
						done = true;

						//check if need to monitor for this period
						if (	Result.CourseVariant.Course.ComplexScoringConfig.FoodLevelSettings.Period.Length > periodNumber
							&&	checkAt > Result.CourseVariant.Course.ComplexScoringConfig.FoodLevelSettings.Period[periodNumber].ElapsedAtEnd)
						{
							foreach (FoodLevelSettingsRestaurant r in Result.CourseVariant.Course.ComplexScoringConfig.FoodLevelSettings.Restaurant)
							{
								//dont do for closed restaurant
								if (!this.restaurantsClosed.Contains(r.Number))
								{
									//process food being consumed
									int numberFood = r.Period[this.periodNumber].FoodConsumption;
									// Running total of food still usable after this period, built
									// up bundle by bundle and then reduced by unmet demand, so it
									// goes negative when customers go unfed.
									int finalFoodBeingCarried = 0;
									int finalExpiringNextPeriod = 0;

									// Bundles are drawn on in delivery order, so earlier
									// deliveries are used up before later ones.
									foreach (SuppliesBundle b in this.restaurantSupplies[r.Number])
									{
										//will keep using up food until customers are satisfied
										//or until we have no food left
										int foodLeft = b.QuantityLeft(this.periodNumber);
										finalFoodBeingCarried += foodLeft;

										//food used
										int foodUsed = Math.Min(foodLeft, numberFood);
										// Example: 12 customers with stored bundles of 5 and 4:
										// the first gives 5 (7 still wanted), the second 4 (3
										// still wanted), leaving a balance of 0 - 3 = -3.
										b.UseFood(foodUsed);
										numberFood -= foodUsed;
										finalFoodBeingCarried -= foodUsed;

										//food waste
										//only allowed to carry maximum, so need to use up
										//food until max reached
										if (finalFoodBeingCarried > r.MaxFood)
										{
											// The total was already cut to MaxFood after the
											// previous bundle, so with a non-negative MaxFood the
											// excess never exceeds what this bundle has left.
											// Example: MaxFood 10, 8 kept so far, this bundle has
											// 5 left after feeding: the total is 13, and 3 is
											// wasted from this bundle.
											int waste = finalFoodBeingCarried - r.MaxFood;
											b.UseFood(waste);
											finalFoodBeingCarried -= waste;
										}

										// Adds what is usable now but not next period, that is,
										// what expires at the period boundary; a bundle still good
										// next period adds 0.
										finalExpiringNextPeriod += b.QuantityLeft(this.periodNumber) - b.QuantityLeft(this.periodNumber + 1);
									}

									//customers left without food
									finalFoodBeingCarried -= numberFood;

									// Period numbers in split names and notes are one-based, so
									// periodNumber 0 appears as Period 1.
									createSplitForAdjustment(Result, r.Name + " Period " + (this.periodNumber + 1).ToString(), false, split =>
										{
											split.AddNote("Customers " + r.Period[this.periodNumber].FoodConsumption.ToString());
											split.AddNote("Balance " + finalFoodBeingCarried.ToString());

											List<ResultDetailTotal> details = new List<ResultDetailTotal>();

											// The range result is scored on the final balance,
											// which already includes unmet demand.
											details.Add(this.bonusPenaltyRangeResultComponent.AddRangeResultToCurrentSplit(split, r.BonusPenaltyRange, (decimal)finalFoodBeingCarried));
											string rangeDescription = null;
											// Status is the description of the first range, in
											// configuration order, that the balance achieves; it
											// stays null if none match.
											foreach (BonusPenaltyRange range in r.BonusPenaltyRange)
											{
												if (this.bonusPenaltyRangeResultComponent.RangeAchieved(range, (decimal)finalFoodBeingCarried))
												{
													rangeDescription = range.Description;
													break;
												}
											}

											// A restaurant closes only when the balance is
											// negative and the course closes restaurants
											// permanently; once in restaurantsClosed it is skipped
											// in later periods. The still-open bonus or penalty is
											// considered only when the restaurant is not closed
											// here.
											if (finalFoodBeingCarried < 0 && Result.CourseVariant.Course.ComplexScoringConfig.FoodLevelSettings.PermanentCloseWhenOutOfStock)
											{
												this.restaurantsClosed.Add(r.Number);
												split.AddNote("Closed");
											}
											else if (Result.CourseVariant.Course.ComplexScoringConfig.FoodLevelSettings.Period[this.periodNumber].StillOpenAtEnd != null)
											{
												details.Add(this.bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, Result.CourseVariant.Course.ComplexScoringConfig.FoodLevelSettings.Period[this.periodNumber].StillOpenAtEnd.BonusPenaltyTimeOrPoints));
											}

											split.AddNote("Expiring " + finalExpiringNextPeriod.ToString());

											// One MonitorResult is appended per settled period
											// while the restaurant stays open, so the list index
											// matches the period; ExportColumns relies on this.
											this.monitorResults[r.Number].Add(new MonitorResult(finalFoodBeingCarried, rangeDescription, new ResultDetailTotal(this.Result, details.ToArray())));
										});

								}
							}

							// Moves to the next period and forces another pass, so consecutive
							// finished periods are all settled in one call.
							this.periodNumber++;

							done = false;
						}
					}
					while (!done);
				}

				/// <summary>
				/// Adds a level column, a status column and a set of bonus columns for every
				/// restaurant and every configured period, so all results export the same columns
				/// even when some periods were never monitored.
				/// </summary>
				public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
				{
					var toReturn = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

					//add columns for each restaurant and period
					foreach (FoodLevelSettingsRestaurant r in Result.CourseVariant.Course.ComplexScoringConfig.FoodLevelSettings.Restaurant)
					{
						for (int period = 0; period < Result.CourseVariant.Course.ComplexScoringConfig.FoodLevelSettings.Period.Length; period++)
						{
							string level = string.Empty;
							string status = string.Empty;
							ResultDetailBase rdt = null;
							// Periods with no monitor result, because the restaurant closed
							// earlier or the period was never settled, export an empty level and
							// status and a null bonus.
							if (period < this.monitorResults[r.Number].Count)
							{
								level = this.monitorResults[r.Number][period].Level.ToString();
								status = this.monitorResults[r.Number][period].Status;
								rdt = this.monitorResults[r.Number][period].Bonus;
							}

							// Headings use one-based period numbers, so the first period of a
							// restaurant is headed Level, the restaurant name and 1.
							string heading = r.Name + " " + (period + 1).ToString();
							toReturn.Add(new ExportColumnString(entry, level, "Level " + heading));
							toReturn.Add(new ExportColumnString(entry, status, "Status " + heading));
							toReturn.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, rdt, "Bonus " + heading, false));
						}
					}

					return toReturn.ToArray();
				}

				/// <summary>
				/// Food collected in one supplier visit, tracked from its collection period until
				/// it expires; quantityUsed only grows as restaurants consume or waste food from
				/// it.
				/// </summary>
				private class SuppliesBundle
				{
					private FoodLevelResultProcessor processor;
					private string foodType;
					private int originalQuantity;
					private int periodCollectedIn;

					private int quantityUsed;

					/// <summary>
					/// The processor reference gives access to the food-type table that sets each
					/// bundle's expiry.
					/// </summary>
					public SuppliesBundle(FoodLevelResultProcessor processor, string foodType, int quantity, int periodCollectedIn)
					{
						this.processor = processor;
						this.foodType = foodType;
						this.originalQuantity = quantity;
						this.periodCollectedIn = periodCollectedIn;
					}

					public string FoodType
					{
						get
						{
							return this.foodType;
						}
					}

					public int OriginalQuantity
					{
						get
						{
							return this.originalQuantity;
						}
					}

					public void UseFood(int quantity)
					{
						this.quantityUsed += quantity;
					}

					/// <summary>
					/// Returns 0 once more than the food type's NumberPeriodsToExpiry periods have
					/// passed since collection, and otherwise the unused amount. Example: collected
					/// in period 1 with 2 periods to expiry, period 3 gives 3 - 2 = 1, which is not
					/// above 1, so the food is still usable; period 4 gives 2 &gt; 1, so 0.
					/// </summary>
					public int QuantityLeft(int periodNumber)
					{
						if (periodNumber - this.processor.foodTypeLookup[this.foodType].NumberPeriodsToExpiry > this.periodCollectedIn)
						{
							return 0;
						}
						else
						{
							return this.originalQuantity - this.quantityUsed;
						}
					}
				}

				/// <summary>
				/// Snapshot of one restaurant period for export: Level is the end balance, Status
				/// the matched range description or null, and Bonus the combined bonus details of
				/// that period.
				/// </summary>
				private class MonitorResult
				{
					private int level;
					private string status;
					private ResultDetailTotal bonus;

					public MonitorResult(int level, string status, ResultDetailTotal bonus)
					{
						this.level = level;
						this.status = status;
						this.bonus = bonus;
					}

					public int Level
					{
						get
						{
							return this.level;
						}
					}

					public string Status
					{
						get
						{
							return this.status;
						}
					}

					public ResultDetailTotal Bonus
					{
						get
						{
							return this.bonus;
						}
					}
				}
			}

			/// <summary>
			/// Scores a team in which each competitor may hold one knight. State is kept per result
			/// and shared by all competitors punching together, with provisions and training points
			/// held in queues for the whole team.
			/// </summary>
			private class KnightResultProcessor : ResultProcessorBase
			{
				private OpenBandResultComponent openBandResultComponent;
				private Queue<KnightPoint> trainingPointsVisited;
				private Queue<int> provisionPointsVisited;
				private Dictionary<string, int> cityPointKnightPercentages;
				private Dictionary<string, int> cityPointEffectivenessPercentages;
				private Dictionary<string, int> cityPointPeopleSaved;
				private Dictionary<string, TimeSpan> cityPointBonuses;
				private RankingProximityToAverageResultComponent averagePercentageSavedRanking;
				/// <summary>
				/// Knight held by each competitor, or null when none has been chosen;
				/// InitaliseStorage adds an entry for every competitor of the result, so lookups
				/// for those competitors find a key.
				/// </summary>
				private Dictionary<PunchCompetitor, KnightPoint> currentKnights;
				/// <summary>
				/// Set to false after a city point until the competitor punches a health point.
				/// </summary>
				private Dictionary<PunchCompetitor, bool> recovered;

				public KnightResultProcessor(SplitWorking.ResultWorking result)
					: base(result)
				{

				}

				public override bool ProcessorApplies
				{
					get
					{
						return Result.CourseVariant.Course.ComplexScoringConfig.KnightSettings != null;
					}
				}

				/// <summary>
				/// Resets all state for a new result. Every competitor starts with no knight and
				/// counts as recovered, so the first city point can be attacked without a health
				/// point visit.
				/// </summary>
				public override void InitaliseStorage()
				{
					this.openBandResultComponent = new OpenBandResultComponent();

					this.trainingPointsVisited = new Queue<KnightPoint>();
					this.provisionPointsVisited = new Queue<int>();

					this.cityPointKnightPercentages = new Dictionary<string, int>();
					this.cityPointEffectivenessPercentages = new Dictionary<string, int>();
					this.cityPointPeopleSaved = new Dictionary<string, int>();
					this.cityPointBonuses = new Dictionary<string, TimeSpan>();

					this.averagePercentageSavedRanking = null;

					//by default no-one is assigned
					this.currentKnights = new Dictionary<PunchCompetitor, KnightPoint>();
					this.recovered = new Dictionary<PunchCompetitor, bool>();
					foreach (PunchCompetitor c in Result.PunchCompetitors)
					{
						this.currentKnights.Add(c, null);

						this.recovered.Add(c, true);
					}
				}

				private KnightCityPointDeaths GetDeaths(SplitWorking split)
				{
					//find the death list active at this point
					foreach (KnightCityPointDeaths deaths in split.CourseControl.ComplexScoringConfig.KnightCityPoint.Deaths)
					{
						// The latest punch time of the split is passed as both ends of the
						// interval, so the first deaths band open at that single moment is used;
						// null means no band covers it.
						if (this.openBandResultComponent.IsOpen(deaths.OpenBand, split.PunchTime(MinOrMax.Max), split.PunchTime(MinOrMax.Max)))
						{
							//found matching
							return deaths;
						}
					}

					return null;
				}

				/// <summary>
				/// This processor never marks a split invalid; problems are reported as notes in
				/// ProcessPunch instead.
				/// </summary>
				public override bool IsInvalid(SplitWorking split)
				{
					return false;
				}

				/// <summary>
				/// Handles the control roles in a fixed order: provision, health, knight, then city
				/// point. A control that is both a health point and a city point therefore recovers
				/// the punching competitors first, and the city point then marks them unrecovered
				/// for the next attack.
				/// </summary>
				public override void ProcessPunch(SplitWorking split)
				{
					if (!split.Invalid)
					{
						//provision point
						if (split.CourseControl.ComplexScoringConfig.KnightProvisionPoint != null)
						{
							//dont count ones already gathered				
							if (this.provisionPointsVisited.Contains(split.CourseControl.ComplexScoringConfig.KnightProvisionPoint.Number))
							{
								//already visited
								split.AddNote("Already visited");
							}
							else
							{
								// Provision numbers are removed again when a city point spends
								// them, so the same provision control can count again after that.
								this.provisionPointsVisited.Enqueue(split.CourseControl.ComplexScoringConfig.KnightProvisionPoint.Number);
							}
						}

						//health point
						//all may be recovered
						if (split.CourseControl.ComplexScoringConfig.KnightHealthPoint != null)
						{
							// Recovery applies only to the competitors punching this split, not to
							// the whole team.
							foreach (PunchCompetitor c in split.PunchCompetitors)
							{
								this.recovered[c] = true;
							}
						}

						//knight point
						if (split.CourseControl.ComplexScoringConfig.KnightPoint != null)
						{
							foreach (PunchCompetitor c in split.PunchCompetitors)
							{
								// An empty TrainingPointName makes this a knight selection point;
								// otherwise it is a training point for the named knight.
								if (string.IsNullOrEmpty(split.CourseControl.ComplexScoringConfig.KnightPoint.TrainingPointName))
								{
									if (this.currentKnights[c] != null)
									{
										split.AddNote("Already chosen " + this.currentKnights[c].ToString());
									}
									else
									{
										//dont allow more than one person to get the same knight
										bool alreadyChosen = false;
										// The check covers every competitor of the result, so a
										// knight can be held by at most one team member.
										foreach (PunchCompetitor checkingEntry in this.Result.PunchCompetitors)
										{
											if (this.currentKnights[checkingEntry] != null && this.currentKnights[checkingEntry].KnightName == split.CourseControl.ComplexScoringConfig.KnightPoint.KnightName)
											{
												split.AddNote("Already got " + split.CourseControl.ComplexScoringConfig.KnightPoint.KnightName);
												alreadyChosen = true;
											}
										}

										if (!alreadyChosen)
										{
											this.currentKnights[c] = split.CourseControl.ComplexScoringConfig.KnightPoint;
										}
									}
								}
								else
								{
									// Training counts only for the competitor who holds this very
									// knight; others get a note and nothing changes.
									if (this.currentKnights[c] == null)
									{
										split.AddNote("Not selected " + this.Result.CourseVariant.Course.ComplexScoringConfig.KnightSettings.KnightWord);
									}
									else if (this.currentKnights[c].KnightName != split.CourseControl.ComplexScoringConfig.KnightPoint.KnightName)
									{
										split.AddNote("Not " + split.CourseControl.ComplexScoringConfig.KnightPoint.KnightName);
									}
									else
									{
										// The queue holds at most MaxTrainingPoints entries by
										// dropping the oldest before adding; a repeated training
										// point is queued again as a separate entry.
										if (this.trainingPointsVisited.Count == this.Result.CourseVariant.Course.ComplexScoringConfig.KnightSettings.MaxTrainingPoints)
										{
											//too many
											this.trainingPointsVisited.Dequeue();
										}
										this.trainingPointsVisited.Enqueue(split.CourseControl.ComplexScoringConfig.KnightPoint);

										//list the training points currently held
										foreach (KnightPoint knightPoint in this.trainingPointsVisited)
										{
											split.AddNote(knightPoint.TrainingPointName);
										}
									}
								}
							}
						}

						//city point
						if (split.CourseControl.ComplexScoringConfig.KnightCityPoint != null)
						{
							//calculate effectiveness percent
							//get number of knights
							int knightPercent = 0;
							// Counts only recovered knight holders and is compared with
							// MaxKnightsAtCityPoint after each competitor, so further competitors
							// are ignored once the limit is reached.
							int knightsCounted = 0;
							// Holds the skill percentage of the last knight whose own skill
							// matched this city's type; a MimicPreviousKnight knight copies it
							// instead of using its own skills, and the training-point bonus is
							// added only while it is null.
							int? previousPercentAchievement = null;

							foreach (PunchCompetitor c in split.PunchCompetitors)
							{
								if (this.currentKnights[c] != null)
								{
									//might not be recovered
									if (!this.recovered[c])
									{
										split.AddNote("Not recovered");
									}
									else
									{
										// Example: a first knight with a matching skill of 30
										// gives 30 and sets the previous value to 30; a following
										// mimicking knight adds another 30, for 60.
										if (this.currentKnights[c].MimicPreviousKnight && previousPercentAchievement.HasValue)
										{
											knightPercent += previousPercentAchievement.Value;
										}
										else
										{
											//look up effectiveness
											//also count previous knight effectiveness gained in training points
											if (!previousPercentAchievement.HasValue)
											{
												// Uses only the oldest queued training point with
												// this knight's name, adding every skill of that
												// point that matches the city type.
												foreach (KnightPoint prevoiusPoint in this.trainingPointsVisited)
												{
													if (prevoiusPoint.KnightName == this.currentKnights[c].KnightName)

													{
														foreach (KnightSkill knightSkill in prevoiusPoint.KnightSkill)
														{
															if (knightSkill.Type == split.CourseControl.ComplexScoringConfig.KnightCityPoint.Type)
															{
																knightPercent += knightSkill.Percentage;
															}
														}

														break;
													}
												}
											}

											// Only the first matching skill of the knight itself
											// is added, and it is remembered for a later mimicking
											// knight.
											foreach (KnightSkill knightSkill in this.currentKnights[c].KnightSkill)
											{
												if (knightSkill.Type == split.CourseControl.ComplexScoringConfig.KnightCityPoint.Type)
												{
													knightPercent += knightSkill.Percentage;
													previousPercentAchievement = knightSkill.Percentage;
													break;
												}
											}
										}

										knightsCounted++;
									}
								}

								if (knightsCounted >= Result.CourseVariant.Course.ComplexScoringConfig.KnightSettings.MaxKnightsAtCityPoint)
								{
									break;
								}
							}

							// The combined knight percentage is capped at 100, so 70 plus 60 gives
							// 100.
							if (knightPercent > 100)
							{
								knightPercent = 100;
							}

							split.AddNote(Result.CourseVariant.Course.ComplexScoringConfig.KnightSettings.KnightWord + " " + knightPercent.ToString() + "%");

							//work out effectiveness percentage
							KnightSettingsKnightEffectiveness effectivenessTable = null;
							// Chooses the table with the most NumberProvisions that does not
							// exceed the provisions held; tables for 0, 2 and 5 with 3 held choose
							// the table for 2.
							foreach (KnightSettingsKnightEffectiveness table in this.Result.CourseVariant.Course.ComplexScoringConfig.KnightSettings.KnightEffectiveness)
							{
								if (table.NumberProvisions <= this.provisionPointsVisited.Count)
								{
									//check that this is better than last one found
									if (effectivenessTable == null || effectivenessTable.NumberProvisions < table.NumberProvisions)
									{
										effectivenessTable = table;
									}
								}
							}

							if (effectivenessTable == null)
							{
								split.AddNote("Cannot find any effectiveness percentage!");
								// Returning here leaves the provisions queued and the competitors
								// recovered, since both are spent only further down.
								return;
							}

							//find out how many has died already
							KnightCityPointDeaths deaths = this.GetDeaths(split);
							// Outside every deaths band no people are saved and no bonus or export
							// values are stored, but provisions are still spent and competitors
							// must still recover.
							if (deaths == null)
							{
								split.AddNote("Too early or late");
							}
							else
							{
								// People saved is the floor of InitialPopulation times the
								// effectiveness, knight and survival fractions. Example:
								// population 1000, effectiveness 80%, knights 50% and 20% lost
								// give 1000 x 0.8 x 0.5 x 0.8 = 320 saved.
								split.AddNote("Effectiveness " + effectivenessTable.EffectivenessPercent.ToString() + "%");

								//work out survived percent
								int survivedPercent = 100 - deaths.PercentLost;

								//work out number of people helped
								int numberPeopleHelped = (int)Math.Floor((float)(split.CourseControl.ComplexScoringConfig.KnightCityPoint.InitialPopulation * (effectivenessTable.EffectivenessPercent / 100f) * (knightPercent / 100f) * (survivedPercent / 100f)));
								split.AddNote("Saved " + numberPeopleHelped.ToString());

								//transform to bonus amount of time to shave off competitor's result
								int bonusMinutes = numberPeopleHelped / Result.CourseVariant.Course.ComplexScoringConfig.KnightSettings.PeopleSavedPerBonusMinute;
								// Integer division drops any part minute, so 320 saved at 50 per
								// bonus minute gives 6 minutes.
								TimeSpan bonusTime = TimeSpan.FromMinutes(bonusMinutes);
								new ResultDetail(split).AddBonusTime(bonusTime);

								// These per-city values feed both the exported columns and the
								// saved-percentage ranking.
								this.cityPointKnightPercentages.Add(split.CourseControl.ComplexScoringConfig.KnightCityPoint.Name, knightPercent);
								this.cityPointEffectivenessPercentages.Add(split.CourseControl.ComplexScoringConfig.KnightCityPoint.Name, effectivenessTable.EffectivenessPercent);
								this.cityPointPeopleSaved.Add(split.CourseControl.ComplexScoringConfig.KnightCityPoint.Name, numberPeopleHelped);
								this.cityPointBonuses.Add(split.CourseControl.ComplexScoringConfig.KnightCityPoint.Name, bonusTime);
							}

							//effectiveness percentage is lost on a per city point visit basis
							for (int r = 0; r < effectivenessTable.NumberProvisions; r++)
							{
								// Spends the oldest provisions, exactly as many as the chosen
								// table required; the queue always holds at least that many,
								// because the table was chosen by that bound.
								this.provisionPointsVisited.Dequeue();
							}

							//need to go back to health point before next attack can be launched
							foreach (PunchCompetitor c in split.PunchCompetitors)
							{
								// Every punching competitor must visit a health point before its
								// knight counts at another city point.
								this.recovered[c] = false;
							}
						}
					}
				}

				/// <summary>
				/// When the course has an average-saved ranking, one extra adjustment split
				/// compares this result's saved percentage with the estimate stored as a manual
				/// value for the entry.
				/// </summary>
				public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
				{
					base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

					if (Result.CourseVariant.Course.ComplexScoringConfig.KnightSettings.AveragePercentageSavedRanking != null)
					{
						createSplitForAdjustment(
							this.Result,
							Result.CourseVariant.Course.ComplexScoringConfig.KnightSettings.AveragePercentageSavedRanking.Description,
							false,
							split =>
							{
								ManualValue.ManualValueDecimal estimatePercent = this.Result.Entry.GetManualValue(this.Result.CourseVariant.Course.ComplexScoringConfig.KnightSettings.AveragePercentageSavedRanking.EstimateManualValueName) as ManualValue.ManualValueDecimal;
								if (estimatePercent == null)
								{
									split.AddNote("Estimate not yet received");
								}
								else
								{
									split.AddNote("Estimate " + estimatePercent.StringValue(TimeFormatType.Display, this.Result.CourseVariant.Course.Event) + "%");
								}

								//work out total population and how many were saved
								int totalInitialPopulation = 0;
								// Population is summed over every city point on the course
								// variant, visited or not, while saved people come only from
								// scored city visits, so unvisited cities lower the percentage.
								int totalPeopleSaved = 0;
								foreach (CourseControl control in this.Result.CourseVariant.Controls)
								{
									if (control.ComplexScoringConfig.KnightCityPoint != null)
									{
										totalInitialPopulation += control.ComplexScoringConfig.KnightCityPoint.InitialPopulation;

										if (this.cityPointPeopleSaved.ContainsKey(control.ComplexScoringConfig.KnightCityPoint.Name))
										{
											totalPeopleSaved += this.cityPointPeopleSaved[control.ComplexScoringConfig.KnightCityPoint.Name];
										}
									}
								}
								// Example: 320 saved out of a total population of 2000 gives 320 x
								// 100 / 2000 = 16.
								decimal savedPercentage = (decimal)totalPeopleSaved*100/(decimal)totalInitialPopulation;

								// A missing estimate is passed as null; the returned component is
								// kept for the Diff and Bonus export columns.
								this.averagePercentageSavedRanking = RankingProximityToAverageResultComponent.AddToRankingCoordinator(
									this.Result,
									this.Result.CourseVariant.Course.ComplexScoringConfig.KnightSettings.AveragePercentageSavedRanking.Description,
									this.Result.CourseVariant.Course.ComplexScoringConfig.KnightSettings.AveragePercentageSavedRanking.RankingNo,
									this.Result.CourseVariant.Course.ComplexScoringConfig.KnightSettings.AveragePercentageSavedRanking.RankingBonus,
									savedPercentage,
									estimatePercent == null ? (decimal?)null : estimatePercent.Value,
									this.Result.CourseVariant.Course.ComplexScoringConfig.KnightSettings.AveragePercentageSavedRanking.ApplyIfLostAllBonus
								);
							}
						);
					}
				}

				/// <summary>
				/// Exports four columns per city point on the variant, empty when that city was not
				/// scored, then the ranking difference and bonus when the ranking is configured.
				/// </summary>
				public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
				{
					var toReturn = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

					foreach (CourseControl city in Result.CourseVariant.Controls)
					{
						if (city.ComplexScoringConfig.KnightCityPoint != null)
						{
							toReturn.Add(new ExportColumnInt(entry, this.cityPointKnightPercentages.ContainsKey(city.ComplexScoringConfig.KnightCityPoint.Name) ? (int?)this.cityPointKnightPercentages[city.ComplexScoringConfig.KnightCityPoint.Name] : null, city.ComplexScoringConfig.KnightCityPoint.Name + " Knights"));
							toReturn.Add(new ExportColumnInt(entry, this.cityPointEffectivenessPercentages.ContainsKey(city.ComplexScoringConfig.KnightCityPoint.Name) ? (int?)this.cityPointEffectivenessPercentages[city.ComplexScoringConfig.KnightCityPoint.Name] : null, city.ComplexScoringConfig.KnightCityPoint.Name + " Effectiveness"));
							toReturn.Add(new ExportColumnInt(entry, this.cityPointPeopleSaved.ContainsKey(city.ComplexScoringConfig.KnightCityPoint.Name) ? (int?)this.cityPointPeopleSaved[city.ComplexScoringConfig.KnightCityPoint.Name] : null, city.ComplexScoringConfig.KnightCityPoint.Name + " Saved"));
							toReturn.Add(new ExportColumnElapsedTime(this.Result.CourseVariant.Course, entry, this.cityPointBonuses.ContainsKey(city.ComplexScoringConfig.KnightCityPoint.Name) ? (TimeSpan?)this.cityPointBonuses[city.ComplexScoringConfig.KnightCityPoint.Name] : null, city.ComplexScoringConfig.KnightCityPoint.Name + " Bonus"));
						}
					}

					//add ranking for average percentage of lives saved
					if (Result.CourseVariant.Course.ComplexScoringConfig.KnightSettings.AveragePercentageSavedRanking != null)
					{
						toReturn.Add(new ExportColumnPoints(
							Result.CourseVariant.Course,
							entry,
							Result.CourseVariant.Course.ComplexScoringConfig.KnightSettings.AveragePercentageSavedRanking.PointsSetNumberForFormat,
							this.averagePercentageSavedRanking.Difference,
							Result.CourseVariant.Course.ComplexScoringConfig.KnightSettings.AveragePercentageSavedRanking.Description + " Diff"
						));
						toReturn.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, this.averagePercentageSavedRanking?.Bonus, Result.CourseVariant.Course.ComplexScoringConfig.KnightSettings.AveragePercentageSavedRanking.Description + " Bonus", false));
					}

					return toReturn.ToArray();
				}
			}

			private partial class EstimateDeliveryResultProcesor : ResultProcessorBase
			{
				/// <summary>
				/// Count of deliveries made by the result; it is set to 0 when storage is
				/// initialised.
				/// </summary>
				private int numDeliveriesMade;
				/// <summary>
				/// Per-delivery state, cleared together by ResetDelivery.
				/// </summary>
				private string currentDelivery;
				private TimeSpan startTime;
				private bool gotGoodsPoint;
				private bool gotDeliveryPoint;
				private TimeSpan maxPunch;
				private TimeSpan minPunch;
				private bool priorityDeliveryStart;
				private bool priorityDeliveryFinish;
				/// <summary>
				/// Time records kept by name for the whole result, unlike the per-delivery fields
				/// above.
				/// </summary>
				private Dictionary<string, TimeSpan> synchronised;
				private Dictionary<string, TimeSpan> actual;
				private Dictionary<string, TimeSpan> bonus;

				public EstimateDeliveryResultProcesor(SplitWorking.ResultWorking result)
					: base(result)
				{

				}

				public override bool ProcessorApplies
				{
					get
					{
						return Result.CourseVariant.Course.ComplexScoringConfig.EstimateDeliverySettings != null;
					}
				}

				/// <summary>
				/// Sets the delivery counter to zero, clears the per-delivery fields and creates
				/// empty dictionaries for a new result.
				/// </summary>
				public override void InitaliseStorage()
				{
					this.numDeliveriesMade = 0;

					this.ResetDelivery();

					this.synchronised = new Dictionary<string, TimeSpan>();
					this.actual = new Dictionary<string, TimeSpan>();
					this.bonus = new Dictionary<string, TimeSpan>();
				}

				private void ResetDelivery()
				{
					this.currentDelivery = null;
					this.startTime = TimeSpan.Zero;
					this.gotGoodsPoint = false;
					this.gotDeliveryPoint = false;
					// The max tracker starts at the smallest TimeSpan and the min tracker at the
					// largest, so the first punch time compared against either replaces it.
					this.maxPunch = TimeSpan.MinValue;
					this.minPunch = TimeSpan.MaxValue;
					this.priorityDeliveryStart = false;
					this.priorityDeliveryFinish = false;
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
