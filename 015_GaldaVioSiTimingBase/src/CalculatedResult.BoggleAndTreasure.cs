/*
 * Scores four complex course formats, each with its own processor derived from
 * ResultProcessorBase: Boggle words spelt from letter controls, Treasure Ship cargo trading,
 * Treasure Escape zone ordering and Sports World Ranking player picks. Each processor resets its
 * per-result state in InitaliseStorage. ProcessPunch is then called for each split in punch order;
 * it updates that state and attaches notes, points, bonus time or penalty time to the split
 * through ResultDetail. Splits already marked invalid are skipped, and of the four only the sports
 * processor's IsInvalid can return true. ExportColumns reads the accumulated state to add columns
 * after the base ones.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Constants;




namespace GaldaVio.SiTimingBase
{
	public static partial class CalculatedResult
	{
		private static partial class ResultProcessorContainerComplex
		{
			#region Boggle

			/// <summary>
			/// Boggle
			/// </summary>
			private partial class BoggleResultProcessor : ResultProcessorBase
			{
				/// <summary>
				/// Config values are copied into per-result storage, so one processor instance can
				/// be reused across results. The allowed words are lower-cased so they can be
				/// compared with the lower-cased letters built up in ProcessPunch, which makes
				/// matching case-insensitive.
				/// </summary>
				public override void InitaliseStorage()
				{
					bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();
					pendingMultipliers = new List<ComplexScoringConfig.BoggleMultiplierControl>();
					// Must run after pendingMultipliers is created, because NewWord clears that
					// list.
					NewWord();

					dictionary = new List<string>();
					foreach (String s in Result.CourseVariant.Course.ComplexScoringConfig.BoggleSettings.AllowedWords)
					{
						dictionary.Add(s.ToLower());
					}

					words = new List<string>();

					wordLengthBonuses = new Dictionary<int, TimeSpan>();
					wordLengthCount = new Dictionary<int, int>();
					if (Result.CourseVariant.Course.ComplexScoringConfig.BoggleSettings.BoggleBonuses != null)
					{
						foreach (ComplexScoringConfig.BoggleSettingsBoggleBonus bogleBonus in Result.CourseVariant.Course.ComplexScoringConfig.BoggleSettings.BoggleBonuses)
						{
							// Both dictionaries are keyed by letter count, so two configured
							// bonuses with the same Letters value would make Add throw.
							wordLengthBonuses.Add(bogleBonus.Letters, bogleBonus.TimeControl.Time);
							wordLengthCount.Add(bogleBonus.Letters, 0);
						}
					}
				}

				/// <summary>
				/// Resets the word being built. It is called at start-up and after every word end
				/// point, whether the word was accepted, rejected or empty, so letters and
				/// multipliers never carry over into the next word.
				/// </summary>
				void NewWord()
				{
					currentWord = String.Empty;
					currentWordScore = 0;
					wordStartTime = null;
					pendingMultipliers.Clear();
				}

				/// <summary>
				/// Boggle never rejects a punch; bad words are reported as notes when the word
				/// ends.
				/// </summary>
				public override bool IsInvalid(SplitWorking split)
				{
					return false;
				}

				public override void ProcessPunch(SplitWorking split)
				{
					// The three blocks run in a fixed order on one control: letter, then
					// multiplier, then word end. A letter multiplier on the same control as a
					// letter therefore affects the next letter, not this one. A word multiplier on
					// the end-point control does apply to the word being closed.
					if (!split.Invalid)
					{
						if (split.CourseControl.ComplexScoringConfig.BoggleControl != null)
						{
							// The word's clock starts at its first letter. Multiplier time limits
							// are measured from this time.
							if (!wordStartTime.HasValue)
							{
								wordStartTime = split.PunchTime();
							}

							currentWord += split.CourseControl.ComplexScoringConfig.BoggleControl.Letter.ToLower();
							if (split.CourseControl.ComplexScoringConfig.BoggleControl.Score.HasValue)
							{
								// Letter multipliers are applied as each letter is scored. Word
								// multipliers stay pending until the end point.
								currentWordScore += ApplyMultipliers(split, split.PunchTime(), split.CourseControl.ComplexScoringConfig.BoggleControl.Score.Value, true);
							}
						}

						if (split.CourseControl.ComplexScoringConfig.BoggleMultiplierControl != null)
						{
							pendingMultipliers.Add(split.CourseControl.ComplexScoringConfig.BoggleMultiplierControl);
						}

						if (split.CourseControl.ComplexScoringConfig.BoggleWordEndPoint != null)
						{
							// An end point reached with no letters just resets the state and adds
							// no note.
							if (currentWord.Length > 0)
							{
								if (!dictionary.Contains(currentWord))
								{
									split.AddNote("Word: " + currentWord + " invalid");
								}
								else if (words.Contains(currentWord))
								{
									split.AddNote("Word: " + currentWord + " already found");
								}
								else
								{
									split.AddNote("Word: " + currentWord + " validated");
									words.Add(currentWord);

									if (wordLengthBonuses.ContainsKey(currentWord.Length))
									{
										// The length bonus is given to every new valid word of a
										// configured length, even if the word scores zero points.
										new ResultDetail(split, null).AddBonusTime(wordLengthBonuses[currentWord.Length]);
									}
									if (wordLengthCount.ContainsKey(currentWord.Length))
									{
										wordLengthCount[currentWord.Length]++;
									}
									if (currentWordScore > 0)
									{
										// Word multipliers are applied to the summed letter scores
										// here. For example, letters worth 2, 3 and 5 give 10, and
										// a pending DoubleWord makes that 20 points.
										new ResultDetail(split, null).AddPoints(Result.CourseVariant.Course.ComplexScoringConfig.BoggleSettings.PointsSetNumber, ApplyMultipliers(split, split.PunchTime(), currentWordScore, false));
									}
								}
							}

							NewWord();
						}
					}
				}

				/// <summary>
				/// Applies the pending multipliers of the requested kind (letter or word) to
				/// currentScore and consumes them. Multipliers of the other kind stay pending. The
				/// loop walks a copy of the list because matching entries are removed inside it.
				/// Example: a letter worth 3 with DoubleLetter and TripleLetter pending gives 3 × 2
				/// × 3 = 18.
				/// </summary>
				int ApplyMultipliers(SplitWorking split, TimeSpan? punchTime, int currentScore, bool isLetter)
				{
					int score = currentScore;
					foreach (ComplexScoringConfig.BoggleMultiplierControl multiplier in pendingMultipliers.ToArray())
					{
						bool apply;
						switch (multiplier.Type)
						{
							case ComplexScoringConfig.BoggleMultiplierType.DoubleWord:
							case ComplexScoringConfig.BoggleMultiplierType.TripleWord:
								apply = !isLetter;
								break;
							case ComplexScoringConfig.BoggleMultiplierType.DoubleLetter:
							case ComplexScoringConfig.BoggleMultiplierType.TripleLetter:
								apply = isLetter;
								break;
							default:
								throw new InvalidOperationException("Unkown multiplier type");
						}

						if (apply)
						{
							// Removed before the time check, so a multiplier that has run out of
							// time is still used up rather than kept for later.
							pendingMultipliers.Remove(multiplier);
							if (multiplier.TimeLimit != null)
							{
								// A time-limited multiplier is refused when either time is unknown
								// or the word has run longer than the limit. For example, with a
								// 30 s limit and a word started at 10:00, a punch at 10:45 is 45 s
								// in and is refused.
								if (!wordStartTime.HasValue || !punchTime.HasValue || multiplier.TimeLimit.Value < punchTime.Value - wordStartTime.Value)
								{
									if (wordStartTime.HasValue && punchTime.HasValue)
									{
										split.AddNote("Out of time " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, punchTime.Value - wordStartTime.Value));
									}
									else
									{
										split.AddNote("Out of time");
									}
									// Skips the multiplication but goes on with the remaining
									// pending multipliers.
									continue;
								}
							}

							split.AddNote(CommonFunctions.FormatEnumName(multiplier.Type.ToString()) + " applied");

							switch (multiplier.Type)
							{
								case ComplexScoringConfig.BoggleMultiplierType.DoubleWord:
								case ComplexScoringConfig.BoggleMultiplierType.DoubleLetter:
									score *= 2;
									break;
								case ComplexScoringConfig.BoggleMultiplierType.TripleWord:
								case ComplexScoringConfig.BoggleMultiplierType.TripleLetter:
									score *= 3;
									break;
							}
						}
					}

					return score;
				}

				public override void AfterAllPunches(CalculatedResult.GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
				{
					// The base adjustments are made first, then a range bonus or penalty is chosen
					// from the total count of distinct validated words.
					base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

					if (Result.CourseVariant.Course.ComplexScoringConfig.BoggleSettings.NumberOfWordsBonus != null)
					{
						bonusPenaltyRangeResultComponent.AddRangeSplits(Result, createSplitForAdjustment, Result.CourseVariant.Course.ComplexScoringConfig.BoggleSettings.NumberOfWordsBonus.BonusPenaltyRange, words.Count, Result.CourseVariant.Course.ComplexScoringConfig.BoggleSettings.NumberOfWordsBonus.Label);
					}
				}

				public override ExportColumn[] ExportColumns(EntryEvent entry, CalculatedResult.SplitTotal splitTotal)
				{
					List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
					columns.Add(new ExportColumnInt(entry, words.Count, "Total Words"));
					// One column per configured word length, giving how many validated words had
					// that many letters.
					foreach (int wordLength in wordLengthCount.Keys)
					{
						columns.Add(new ExportColumnInt(entry, wordLengthCount[wordLength], wordLength.ToString() + " Letters"));
					}

					return columns.ToArray();
				}
			}


			#endregion //Boggle
			#region Treasure Ship
			/// <summary>
			/// Treasure Ship
			/// </summary>
			private class TreasureShipResultProcessor : ResultProcessorBase
			{
				/// <summary>
				/// Decides which treasure entry is open at a punch time.
				/// </summary>
				OpenBandResultComponent openBandResultComponent;

				/// <summary>
				/// Treasure currently carried. It is held in points units and capped at capacity
				/// when picking up or attacking.
				/// </summary>
				decimal currentCargo;
				/// <summary>
				/// Treasure left at each burial point, keyed by that point's Bp value.
				/// </summary>
				Dictionary<decimal, decimal> buried;
				/// <summary>
				/// Maximum cargo. It starts from the settings and is replaced by the capacity of
				/// each ship purchased.
				/// </summary>
				int capacity;
				/// <summary>
				/// The nation last punched. Until one is punched, every purchase, burial, attack
				/// and drop-off is refused with a note.
				/// </summary>
				ComplexScoringConfig.TreasureShipNation allegiance;
				/// <summary>
				/// Ships already attacked on this run. Each ship yields treasure at most once.
				/// </summary>
				List<CourseControl> attackedShips;
				private Dictionary<string, decimal> nationTotals;
				private decimal atWarBonusTotal;
				/// <summary>
				/// Running sum of the ship costs added to cargo, exported as Spent on Ships.
				/// </summary>
				private decimal spentOnShips;
				/// <summary>
				/// Penalties for attacking the team's own nation, kept so they can be totalled in
				/// their own export column.
				/// </summary>
				private List<ResultDetail> attackOwnPenaltyTotal;

				public TreasureShipResultProcessor(SplitWorking.ResultWorking result)
					: base(result)
				{
				}

				public override bool ProcessorApplies
				{
					get
					{
						return Result.CourseVariant.Course.ComplexScoringConfig.TreasureShipSettings != null;

					}
				}

				public override void InitaliseStorage()
				{
					openBandResultComponent = new OpenBandResultComponent();

					currentCargo = 0;
					buried = new Dictionary<decimal,decimal>();
					capacity = Result.CourseVariant.Course.ComplexScoringConfig.TreasureShipSettings.InitialCapacity;
					allegiance = null;
					attackedShips = new List<CourseControl>();
					nationTotals = new Dictionary<string, decimal>();
					// Every nation reachable on this variant, from its nation and ship controls,
					// gets a zero total up front, so each has an export column even if never
					// attacked, and the += on attack finds its key.
					foreach (CourseControl control in Result.CourseVariant.Controls)
					{
						if (control.ComplexScoringConfig.TreasureShipNation != null)
						{
							if (!nationTotals.ContainsKey(control.ComplexScoringConfig.TreasureShipNation.Nation))
							{
								nationTotals.Add(control.ComplexScoringConfig.TreasureShipNation.Nation, 0);
							}
						}
						if (control.ComplexScoringConfig.TreasureShip != null && !nationTotals.ContainsKey(control.ComplexScoringConfig.TreasureShip.Nation))
						{
							nationTotals.Add(control.ComplexScoringConfig.TreasureShip.Nation, 0);
						}
					}
					atWarBonusTotal = 0;
					spentOnShips = 0;
					attackOwnPenaltyTotal = new List<ResultDetail>();
				}

				public override bool IsInvalid(SplitWorking split)
				{
					return false;
				}


				public override void ProcessPunch(SplitWorking split)
				{
					if (!split.Invalid)
					{
						if (split.CourseControl.ComplexScoringConfig.TreasureShipNation != null)
						{
							// A later nation punch replaces the allegiance, and every following
							// check uses the new nation.
							allegiance = split.CourseControl.ComplexScoringConfig.TreasureShipNation;
						}

						if (split.CourseControl.ComplexScoringConfig.TreasureShipTeamShip != null)
						{
							if (allegiance == null)
							{
								split.AddNote("No " + Result.CourseVariant.Course.ComplexScoringConfig.TreasureShipSettings.AllegianceWord);
							}
							else if (allegiance.Nation == split.CourseControl.ComplexScoringConfig.TreasureShipTeamShip.Nation ||
									 split.CourseControl.ComplexScoringConfig.TreasureShipTeamShip.Nation == "Neutral")
							{
								TimeSpan? punchTime = split.PunchTime();
								if (punchTime == null)
								{
									split.AddNote("Need punch time");
								}
								else
								{
									// The cost is the treasure amount open at the punch time, and
									// it is added to cargo. A purchase is refused when the result
									// would drop below zero. For example, cargo 50 with an amount
									// of -80 gives -30, so the purchase is refused.
									decimal shipCost = TreasureShipTreasureAmount(split.CourseControl.ComplexScoringConfig.TreasureShipTeamShip.TreasureShipTreasure, punchTime.Value);
									if (currentCargo + shipCost < 0)
									{
										split.AddNote("Not enough treasure");
									}
									else
									{
										// The new ship's capacity replaces the old one. Cargo
										// already held is not trimmed to it here.
										capacity = split.CourseControl.ComplexScoringConfig.TreasureShipTeamShip.Capacity;
										split.AddNote("Purchased " + split.CourseControl.ComplexScoringConfig.TreasureShipTeamShip.Type);

										spentOnShips += shipCost;

										currentCargo += shipCost;
										AddCurrentCargoNote(split);
									}
								}
							}
							else
							{
								split.AddNote("Can't purchase here");
							}
						}

						if (split.CourseControl.ComplexScoringConfig.TreasureShipBuriedDrop != null)
						{
							if (allegiance == null)
							{
								split.AddNote("No " + Result.CourseVariant.Course.ComplexScoringConfig.TreasureShipSettings.AllegianceWord);
							}
							else
							{
								if (!buried.ContainsKey(split.CourseControl.ComplexScoringConfig.TreasureShipBuriedDrop.Bp))
								{
									buried.Add(split.CourseControl.ComplexScoringConfig.TreasureShipBuriedDrop.Bp, 0);
								}

								// Burying puts all current cargo at this point, on top of anything
								// already there, and empties the hold.
								buried[split.CourseControl.ComplexScoringConfig.TreasureShipBuriedDrop.Bp] += currentCargo;
								currentCargo = 0;
								AddCurrentCargoNote(split);

								split.AddNote("Total Buried: " + buried[split.CourseControl.ComplexScoringConfig.TreasureShipBuriedDrop.Bp]);
							}
						}

						if (split.CourseControl.ComplexScoringConfig.TreasureShipBuriedPickUp != null)
						{
							if (allegiance == null)
							{
								split.AddNote("No " + Result.CourseVariant.Course.ComplexScoringConfig.TreasureShipSettings.AllegianceWord);
							}
							else if (!buried.ContainsKey(split.CourseControl.ComplexScoringConfig.TreasureShipBuriedPickUp.Bp))
							{
								// Picking up at a point never used creates an empty entry, so
								// later drops and pick-ups find the key.
								buried.Add(split.CourseControl.ComplexScoringConfig.TreasureShipBuriedPickUp.Bp, 0);
								split.AddNote("Empty");
							}
							else
							{
								decimal burriedAmount = buried[split.CourseControl.ComplexScoringConfig.TreasureShipBuriedPickUp.Bp];
								decimal excessAmount = 0;
								// Only what fits is taken and the rest stays buried. For example,
								// with capacity 100, cargo 30 and 90 buried, the excess is 20, so
								// cargo becomes 100 and 20 remains buried.
								if (burriedAmount + currentCargo > capacity)
								{
									excessAmount = burriedAmount + currentCargo - capacity;
								}

								currentCargo += burriedAmount - excessAmount;
								AddCurrentCargoNote(split);

								split.AddNote("Picked Up: " + (burriedAmount - excessAmount));
								buried[split.CourseControl.ComplexScoringConfig.TreasureShipBuriedPickUp.Bp] = excessAmount;

								if (excessAmount > 0)
								{
									split.AddNote("Buried: " + excessAmount);
								}
							}
						}

						if (split.CourseControl.ComplexScoringConfig.TreasureShip != null)
						{
							if (allegiance == null)
							{
								split.AddNote("No " + Result.CourseVariant.Course.ComplexScoringConfig.TreasureShipSettings.AllegianceWord);
							}
							else if (attackedShips.Contains(split.CourseControl))
							{
								if (split.CourseControl.ComplexScoringConfig.TreasureShip.Nation == allegiance.Nation)
								{
									ResultDetail penalty = new ResultDetail(split, null);
									penalty.AddPenaltyTime(Result.CourseVariant.Course.ComplexScoringConfig.TreasureShipSettings.AllegianceAttackPenaltySubsequent);
									attackOwnPenaltyTotal.Add(penalty);
									split.AddNote("Attack own nation again");
								}
								else
								{
									split.AddNote("Already attacked");
								}
							}
							else
							{
								// The ship is marked as attacked before the own-nation and
								// punch-time checks, so even an attack that yields nothing uses up
								// that ship.
								attackedShips.Add(split.CourseControl);
								if (split.CourseControl.ComplexScoringConfig.TreasureShip.Nation == allegiance.Nation)
								{
									ResultDetail penalty = new ResultDetail(split, null);
									penalty.AddPenaltyTime(Result.CourseVariant.Course.ComplexScoringConfig.TreasureShipSettings.AllegianceAttackPenalty);
									attackOwnPenaltyTotal.Add(penalty);
									split.AddNote("Attack own nation");
								}
								else
								{
									TimeSpan? shipTime = split.PunchTime();
									if (shipTime == null)
									{
										split.AddNote("Need punch time");
									}
									else
									{
										decimal atWarBonus = 0;

										// The bonus is added on top of the ship's treasure when
										// its nation appears in the allegiance's at-war list.
										foreach (ComplexScoringConfig.TreasureShipAtWarWith atWar in allegiance.TreasureShipAtWarWith)
										{
											if (atWar.Nation == split.CourseControl.ComplexScoringConfig.TreasureShip.Nation)
											{
												atWarBonus = allegiance.AtWarWithTreasureBonus;
												atWarBonusTotal += atWarBonus;

												split.AddNote("At War Bonus");
											}
										}

										decimal shipAmount = TreasureShipTreasureAmount(split.CourseControl.ComplexScoringConfig.TreasureShip.TreasureShipTreasure, shipTime.Value);
										decimal potentialNewCargo = 0;
										// Treasure beyond capacity is lost. For example, with
										// capacity 100, cargo 70, ship 40 and bonus 10, the total
										// is 120, so 20 is lost and 30 is gained, which fills the
										// hold to 100.
										if ((shipAmount + atWarBonus + currentCargo) > capacity)
										{
											decimal lostAmount = (shipAmount + atWarBonus + currentCargo) - capacity;
											split.AddNote("Capacity reached, lost " + lostAmount);
											potentialNewCargo = shipAmount + atWarBonus - lostAmount;
										}
										else
										{
											potentialNewCargo = shipAmount + atWarBonus;
										}

										// The per-nation total counts only treasure actually
										// loaded from that nation's ships, at-war bonus included.
										nationTotals[split.CourseControl.ComplexScoringConfig.TreasureShip.Nation] += potentialNewCargo;

										currentCargo += potentialNewCargo;
										AddCurrentCargoNote(split);
									}
								}
							}
						}

						if (split.CourseControl.ComplexScoringConfig.TreasureShipFinishDropOff != null)
						{
							if (allegiance == null)
							{
								split.AddNote("No " + Result.CourseVariant.Course.ComplexScoringConfig.TreasureShipSettings.AllegianceWord);
							}
							else
							{
								decimal dropOffAmount = currentCargo;
								currentCargo = 0;
								AddCurrentCargoNote(split);

								// All cargo carried to the finish drop-off becomes points in the
								// configured offload points set. Buried treasure that was never
								// picked up scores nothing.
								new ResultDetail(split, null).AddPoints(Result.CourseVariant.Course.ComplexScoringConfig.TreasureShipSettings.OffloadedPointsSetNumber, dropOffAmount);
							}
						}
					}
				}

				private void AddCurrentCargoNote(SplitWorking split)
				{
					split.AddNote("Cargo " + currentCargo.ToString());
				}

				/// <summary>
				/// Returns the amount of the first treasure entry whose open band contains the
				/// punch time, or 0 when none is open. When bands overlap, the order of the
				/// configured entries decides which one wins.
				/// </summary>
				private decimal TreasureShipTreasureAmount(ComplexScoringConfig.TreasureShipTreasure[] treasures, TimeSpan punchTime)
				{
					foreach (ComplexScoringConfig.TreasureShipTreasure treasure in treasures)
					{
						if (openBandResultComponent.IsOpen(treasure.OpenBand, punchTime, punchTime))
						{
							return treasure.Amount;
						}
					}

					return 0;
				}

				public override ExportColumn[] ExportColumns(EntryEvent entry, CalculatedResult.SplitTotal splitTotal)
				{
					List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

					// The allegiance column is titled with the configured allegiance word and left
					// blank when no nation was punched.
					columns.Add(new ExportColumnString(entry, allegiance != null ? allegiance.Nation : "", Result.CourseVariant.Course.ComplexScoringConfig.TreasureShipSettings.AllegianceWord));

					foreach (string nation in nationTotals.Keys)
					{
						columns.Add(new ExportColumnString(entry, nationTotals[nation].ToString(), nation));
					}

					columns.Add(new ExportColumnString(entry, atWarBonusTotal.ToString(), "Total At War"));
					columns.Add(new ExportColumnString(entry, spentOnShips.ToString(), "Spent on Ships"));


					// The own-nation attack penalties are summarised as a group into their own
					// export columns.
					ResultDetailTotal attackOwnTimes = new ResultDetailTotal(Result, attackOwnPenaltyTotal.ToArray());
					columns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, attackOwnTimes, "Shoot own nation", false));

					return columns.ToArray();
				}
			}


			#endregion //Treasure Ship
			#region Treasure Escape
			/// <summary>
			/// Treasure Escape
			/// </summary>
			private class TreasureEscapeResultProcessor : ResultProcessorBase
			{
				/// <summary>
				/// Highest zone reached in unbroken order, from 1 upward. 0 means no zone is
				/// counted yet.
				/// </summary>
				int lastZone;


				public TreasureEscapeResultProcessor(SplitWorking.ResultWorking result)
					: base(result)
				{
				}

				public override bool ProcessorApplies
				{
					get
					{
						return Result.CourseVariant.Course.ComplexScoringConfig.TreasureEscapeSettings != null;

					}
				}

				public override void InitaliseStorage()
				{
					lastZone = 0;
				}

				public override bool IsInvalid(SplitWorking split)
				{
					return false;
				}


				public override void ProcessPunch(SplitWorking split)
				{
					if (!split.Invalid)
					{

						if (split.CourseControl.ComplexScoringConfig.TreasureEscapeCheck != null)
						{
							// Only the zone just after lastZone advances the count. Re-punching
							// the current zone is noted and changes nothing. Any other zone resets
							// the count to 0, so the sequence must start again from zone 1. The
							// punch that caused the reset does not count itself: after zones 1 and
							// 2, punching zone 1 leaves lastZone at 0.
							if (split.CourseControl.ComplexScoringConfig.TreasureEscapeCheck.Zone == (lastZone + 1))
							{
								lastZone = split.CourseControl.ComplexScoringConfig.TreasureEscapeCheck.Zone;
							}
							else if (split.CourseControl.ComplexScoringConfig.TreasureEscapeCheck.Zone == lastZone)
							{
								split.AddNote("Same order");
							}
							else
							{
								split.AddNote("Incorrect order");
								lastZone = 0;
							}
						}

						if (split.CourseControl.ComplexScoringConfig.FinishControl != null)
						{
							// At a finish control, the out-of-order penalty applies unless the
							// count has reached the configured number of zones.
							if (lastZone != Result.CourseVariant.Course.ComplexScoringConfig.TreasureEscapeSettings.NumberOfZones)
							{
								new ResultDetail(split, null).AddPenaltyTime(Result.CourseVariant.Course.ComplexScoringConfig.TreasureEscapeSettings.OutOfOrderPenalty);
								split.AddNote("Out of order");
							}
						}
					}
				}

				public override ExportColumn[] ExportColumns(EntryEvent entry, CalculatedResult.SplitTotal splitTotal)
				{
					List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
					// Exports 1 when every zone was reached in order, otherwise 0.
					columns.Add(new ExportColumnString(entry, lastZone != Result.CourseVariant.Course.ComplexScoringConfig.TreasureEscapeSettings.NumberOfZones ? "0" : "1", "Correct?"));

					return columns.ToArray();
				}
			}


			#endregion //Treasure Escape
			#region Sports World Ranking
			/// <summary>
			/// Sports World Ranking
			/// </summary>
			private partial class SportsWorldRankingResultProcessor : ResultProcessorBase
			{
				/// <summary>
				/// Hold the sports and players chosen so far, and whether a bonus multiplier
				/// control has been punched during this run.
				/// </summary>
				BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;
				BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
				List<string> sportsSelected;

				List<Player> players;
				bool gotBonusMultiplier;

				public SportsWorldRankingResultProcessor(SplitWorking.ResultWorking result)
					: base(result)
				{
				}

				public override bool ProcessorApplies
				{
					get
					{
						return Result.CourseVariant.Course.ComplexScoringConfig.SportsWorldRankingSettings != null;

					}
				}

				public override void InitaliseStorage()
				{
					bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();
					bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();

					sportsSelected = new List<string>();

					players = new List<Player>();
					gotBonusMultiplier = false;
				}

				/// <summary>
				/// Enforces the sport and player limits before ProcessPunch runs, so a punch over a
				/// limit is marked invalid and then skipped.
				/// </summary>
				public override bool IsInvalid(SplitWorking split)
				{
					// check for invalid punchings
					bool invalid = false;

					if (split.CourseControl.ComplexScoringConfig.SportsWorldRankingSportSelectionControl != null)
					{
						// Once the sport limit is reached, any further sport selection is invalid,
						// including one for a sport already chosen.
						if (sportsSelected.Count >= Result.CourseVariant.Course.ComplexScoringConfig.SportsWorldRankingSettings.MaxSports)
						{
							split.AddNote("Already got " + Result.CourseVariant.Course.ComplexScoringConfig.SportsWorldRankingSettings.MaxSports.ToString() + " sports");
							invalid = true;
						}
					}

					if (split.CourseControl.ComplexScoringConfig.SportsWorldRankingPlayerSelectionControl != null)
					{
						// When sports must come first, a player whose sport is not chosen is
						// rejected before the player limit is checked.
						if (Result.CourseVariant.Course.ComplexScoringConfig.SportsWorldRankingSettings.NeedSportBeforePlayer && !sportsSelected.Contains(split.CourseControl.ComplexScoringConfig.SportsWorldRankingPlayerSelectionControl.SportName))
						{
							split.AddNote("Not selected " + split.CourseControl.ComplexScoringConfig.SportsWorldRankingPlayerSelectionControl.SportName);
							invalid = true;
						}
						else if (players.Count >= Result.CourseVariant.Course.ComplexScoringConfig.SportsWorldRankingSettings.MaxPlayers)
						{
							split.AddNote("Already got " + Result.CourseVariant.Course.ComplexScoringConfig.SportsWorldRankingSettings.MaxPlayers.ToString() + " players");
							invalid = true;
						}
					}

					return invalid;
				}


				public override void ProcessPunch(SplitWorking split)
				{
					if (!split.Invalid)
					{
						if (split.CourseControl.ComplexScoringConfig.SportsWorldRankingSportSelectionControl != null)
						{
							if (!sportsSelected.Contains(split.CourseControl.ComplexScoringConfig.SportsWorldRankingSportSelectionControl.SportName))
							{
								sportsSelected.Add(split.CourseControl.ComplexScoringConfig.SportsWorldRankingSportSelectionControl.SportName);
							}
							else
							{
								split.AddNote("Already got");
							}

						}

						if (split.CourseControl.ComplexScoringConfig.SportsWorldRankingPlayerSelectionControl != null)
						{
							Player player = new Player(Result, split.CourseControl.ComplexScoringConfig.SportsWorldRankingPlayerSelectionControl.Name, split.CourseControl.ComplexScoringConfig.SportsWorldRankingPlayerSelectionControl.SportName);
							// Duplicate detection relies on how Player instances compare. A
							// duplicate gets a note instead of being added twice.
							if (!players.Contains(player))
							{
								players.Add(player);
							}
							else
							{
								split.AddNote("Already got");
							}
						}

						if (split.CourseControl.ComplexScoringConfig.SportsWorldRankingBonusMultiplierControl != null)
						{
							// The flag is never cleared, so it affects every add-ranking control
							// punched afterwards.
							gotBonusMultiplier = true;
						}

						if (split.CourseControl.ComplexScoringConfig.SportsWorldRankingAddRankingControl != null)
						{
							decimal? bonusMultiplier = null;
							if (gotBonusMultiplier)
							{
								bonusMultiplier = split.CourseControl.ComplexScoringConfig.SportsWorldRankingAddRankingControl.BonusMultiplier;
							}

							// Rankings are handed out in the order players were chosen. Player[0]
							// goes to the first player whose sport is selected, Player[1] to the
							// next such player, and so on, until the array runs out. Players whose
							// sport is not selected are passed over and receive nothing.
							List<string> rankingAdded = new List<string>();
							int currentAdd = 0;
							foreach (Player player in players)
							{
								if (sportsSelected.Contains(player.SportName))
								{
									int ranking = split.CourseControl.ComplexScoringConfig.SportsWorldRankingAddRankingControl.Player[currentAdd];
									if (bonusMultiplier != null)
									{
										// Math.Round uses banker's rounding by default. For
										// example, 7 × 1.5 = 10.5 gives 10, while 10 × 1.5 gives
										// 15.
										ranking = (int)Math.Round(ranking * bonusMultiplier.Value);
									}

									player.AddRanking(ranking);
									rankingAdded.Add(ranking.ToString());
									currentAdd++;
									if (currentAdd >= split.CourseControl.ComplexScoringConfig.SportsWorldRankingAddRankingControl.Player.Length)
									{
										break;
									}
								}
							}

							// The note lists the rankings added in order, for example "15/10".
							split.AddNote(String.Join("/", rankingAdded.ToArray()));

						}
					}
				}
			}


			#endregion //Sports World Ranking
		}
	}
}
