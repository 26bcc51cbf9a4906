/*
 * Scores a portfolio game for one result: each valid punch may select roles, buy or sell a company
 * holding, add or replace improvements, track how many competitors dipped, or sell every holding
 * at once, and after the last punch optional auto-sales and percentage bonuses are added as
 * adjustment splits. The punch handler and the after-all-punches step share the instance's
 * collections: portfolioPurchases keyed by company name, improvements,
 * companiesPurchasedAtSomePoint, portfolioRolePurchases, minNumberDipped and related fields.
 * AfterAllPunches turns the counts ProcessPunch has accumulated into bonuses, so those counts are
 * only complete once every punch has been processed.
 */
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTimingBase {
	public static partial class CalculatedResult {
		private static partial class ResultProcessorContainerComplex {
			private partial class PortfolioResultProcessor : ResultProcessorBase {
				/// <summary>
				/// Invalid splits are ignored entirely. Otherwise the blocks below run in order,
				/// each triggered independently by its own config on the course control, so one
				/// punch can, for example, select a role and buy a company.
				/// </summary>
				public override void ProcessPunch(SplitWorking split) {
					if (!split.Invalid) {
						if (split.CourseControl.ComplexScoringConfig.RoleSelection != null) {
							foreach (PunchCompetitor punchCompetitor in split.PunchCompetitors) {
								// Only competitors who pass the role check receive the configured
								// role; the others on the same punch are skipped.
								if (!roleResultComponent.InvalidRoleSelection(split, punchCompetitor, split.CourseControl.ComplexScoringConfig.RoleSelection.Role)) {
									roleResultComponent.RoleSelection(punchCompetitor, split.CourseControl.ComplexScoringConfig.RoleSelection.Role);
								}
							}
						}
						if (split.CourseControl.ComplexScoringConfig.PortfolioRoleSelectionControl != null) {
							// The first portfolio role control punched fixes portfolioRoleSelected
							// for the rest of the result. Punching the same name again does
							// nothing, and a different name leaves the choice unchanged and only
							// adds a note.
							if (string.IsNullOrEmpty(portfolioRoleSelected)) {
								portfolioRoleSelected = split.CourseControl.ComplexScoringConfig.PortfolioRoleSelectionControl.Name;
							}
							else if (portfolioRoleSelected != split.CourseControl.ComplexScoringConfig.PortfolioRoleSelectionControl.Name) {
								// The course's own note text is used when set; otherwise the fixed
								// fallback text is used.
								if (!string.IsNullOrEmpty(Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.AlreadyGotRoleNote)) {
									split.AddNote(Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.AlreadyGotRoleNote);
								}
								else {
									split.AddNote("Already selected!");
								}
							}
						}
						if (split.CourseControl.ComplexScoringConfig.PortfolioControl != null) {
							// Only a Sell punch type takes the sale path; every other type falls
							// through to the purchase path.
							PortfolioControlPunchType type = GetPunchType(split);
							if (type == PortfolioControlPunchType.Sell) {
								//Sell
								bool saleInvalid = SaleInvalid(split, split.CourseControl.ComplexScoringConfig.PortfolioControl.CompanyName, false);
								// With false as the last argument this is the single-company sale,
								// as opposed to the sell-all and auto-sell paths, which pass true.
								if (!saleInvalid) {
									Sell(split, split.CourseControl.ComplexScoringConfig.PortfolioControl.CompanyName, split.PunchTime().Value, split.CourseControl.ComplexScoringConfig.PortfolioControl.PortfolioRoleMultiplier, false);
								}
								// The holding is dropped after a successful sale, or after a
								// failed one when FailedSaleRemovesAnyway is set. Improvements are
								// cleared only in those same cases and only when
								// ClearImprovementsOnSale is on.
								if (!saleInvalid || Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.FailedSaleRemovesAnyway) {
									portfolioPurchases.Remove(split.CourseControl.ComplexScoringConfig.PortfolioControl.CompanyName);
									if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings != null && Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings.ClearImprovementsOnSale) {
										improvements.Clear();
									}
								}
							}
							else if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.FailedPurchasePunchInvalid || !PurchaseInvalid(split, type)) {
								//Buy
								decimal buyPercentage;
								// The purchase path is reached when FailedPurchasePunchInvalid is
								// set, in which case the || short-circuits and PurchaseInvalid is
								// not called, or else when PurchaseInvalid returns false. The buy
								// percentage comes from the control itself unless a per-role table
								// is configured.
								if (split.CourseControl.ComplexScoringConfig.PortfolioControl.PortfolioRolePurchase == null) {
									buyPercentage = split.CourseControl.ComplexScoringConfig.PortfolioControl.BuyPercentage;
								}
								else {
									// The role table is expected to contain an entry for
									// PortfolioRoleToUse, because the result of Array.Find is
									// dereferenced directly. The chosen percentage is also written
									// as a note, for example "25%".
									buyPercentage = Array.Find(split.CourseControl.ComplexScoringConfig.PortfolioControl.PortfolioRolePurchase.PortfolioRoleToBuyPercentage, findBuyPercentage => findBuyPercentage.PortfolioRole == PortfolioRoleToUse).BuyPercentage;
									split.AddNote(buyPercentage.ToString() + "%");
								}
								// This single price drives the funds checks, the token and points
								// deductions, and the stored price of a newly created holding.
								decimal price = GetCompanyPriceAt(split, split.CourseControl.ComplexScoringConfig.PortfolioControl.CompanyName, split.PunchTime().Value, buyPercentage, split.CourseControl.ComplexScoringConfig.PortfolioControl.PortfolioRoleMultiplier, false);

								if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.ReportPurchasePrices) {
									split.AddNote("Price:" + Result.CourseVariant.Course.FormatPoints(price, true, Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit));
								}
								// Two independent funds checks can each set this flag, and either
								// one blocks the whole purchase.
								bool insufficientFunds = false;
								if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.TokenSettings != null && Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.TokenSettings.CheckTokensOnPurchase) {
									// A missing total in the token points set counts as zero.
									decimal tokens = split.ResultDetailTotals.GetPointsTotal(Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.TokenSettings.PointsSetNumberTokens) ?? 0;
									if (tokens < price) {
										insufficientFunds = true;
										split.AddNote("Insufficient funds");
										// A failed token check also strips the remaining balance.
										// For example, with 30 tokens and a price of 50, the note
										// is added and -30 is recorded, leaving 0. At zero there
										// is nothing to remove.
										if (tokens != 0) {
											new ResultDetail(split, null).AddPoints(Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.TokenSettings.PointsSetNumberTokens, -tokens);
										}
									}
								}
								// This check runs only when overdraft is disallowed. With
								// AllowOverdrawn the full price is still subtracted below, even if
								// the balance goes negative.
								if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.SubtractPurchasePrice != null && !Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.SubtractPurchasePrice.AllowOverdrawn) {
									decimal tokens = split.ResultDetailTotals.GetPointsTotal(Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.SubtractPurchasePrice.PointSetNumber) ?? 0;
									if (tokens < price) {
										insufficientFunds = true;
										split.AddNote("Insufficient funds");
									}
								}
								if (!insufficientFunds) {
									if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.TokenSettings != null) {
										decimal tokenLoss = price;
										// Token cost is rounded up to whole tokens. For example, a
										// price of 23 with a token value of 10 gives Ceiling(2.3)
										// = 3 tokens, so 30 is deducted.
										if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.TokenSettings.WholeTokenUsedOnPurchaseValue != null) {
											decimal numberOfWholeTokens = decimal.Ceiling(price / Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.TokenSettings.WholeTokenUsedOnPurchaseValue.Value);
											tokenLoss = numberOfWholeTokens * Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.TokenSettings.WholeTokenUsedOnPurchaseValue.Value;
										}
										new ResultDetail(split, null).AddPoints(Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.TokenSettings.PointsSetNumberTokens, -tokenLoss);
									}

									// This deducts the exact price from its own points set,
									// separately from any token rounding above, and both
									// deductions can apply to the same purchase.
									if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.SubtractPurchasePrice != null) {
										new ResultDetail(split, null).SubtractPoints(Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.SubtractPurchasePrice.PointSetNumber, price);
									}
									PortfolioPurchaseDetails purchase = null;
									// Repeat purchases reuse the existing holding, so its recorded
									// price and first punch competitor come from the first
									// purchase only. Later purchases just add an amount and time.
									if (portfolioPurchases.ContainsKey(split.CourseControl.ComplexScoringConfig.PortfolioControl.CompanyName)) {
										purchase = portfolioPurchases[split.CourseControl.ComplexScoringConfig.PortfolioControl.CompanyName];
									}
									else {
										purchase = new PortfolioResultProcessor.PortfolioPurchaseDetails(split.CourseControl.ComplexScoringConfig.PortfolioControl.CompanyName, price, split.PunchCompetitors[0]);
										portfolioPurchases.Add(split.CourseControl.ComplexScoringConfig.PortfolioControl.CompanyName, purchase);
									}
									purchase.AddPurchaseAmount(buyPercentage, split.PunchTime().Value);
									lastPurchase = split.CourseControl.ComplexScoringConfig.PortfolioControl.CompanyName;
									// This list is never trimmed on sale here, so its Count in
									// AfterAllPunches is the number of distinct companies bought
									// at any point.
									if (!companiesPurchasedAtSomePoint.Contains(split.CourseControl.ComplexScoringConfig.PortfolioControl.CompanyName)) {
										companiesPurchasedAtSomePoint.Add(split.CourseControl.ComplexScoringConfig.PortfolioControl.CompanyName);
									}
									// The companies dictionary must contain every control's
									// company name, because its indexer throws otherwise. Each
									// group is recorded once, in the order it was first bought
									// into.
									if (companies[split.CourseControl.ComplexScoringConfig.PortfolioControl.CompanyName].Group != null && !groupPurchaseOrder.Contains(companies[split.CourseControl.ComplexScoringConfig.PortfolioControl.CompanyName].Group.Value)) {
										groupPurchaseOrder.Add(companies[split.CourseControl.ComplexScoringConfig.PortfolioControl.CompanyName].Group.Value);
									}
									// Every role in the purchase table other than the current
									// PortfolioRoleToUse is added once. The resulting count feeds
									// the role multiplier bonus after all punches.
									if (split.CourseControl.ComplexScoringConfig.PortfolioControl.PortfolioRolePurchase != null) {
										foreach (ComplexScoringConfig.PortfolioControlPortfolioRolePurchasePortfolioRoleToBuyPercentage portfolioRole in split.CourseControl.ComplexScoringConfig.PortfolioControl.PortfolioRolePurchase.PortfolioRoleToBuyPercentage) {
											if (portfolioRole.PortfolioRole != PortfolioRoleToUse && !portfolioRolePurchases.Contains(portfolioRole.PortfolioRole)) {
												portfolioRolePurchases.Add(portfolioRole.PortfolioRole);
											}
										}
									}
									// For each multiplier that RoleMultiplierFilter keeps for
									// these competitors, the last-used time is set to this punch,
									// and a later punch overwrites it.
									if (split.CourseControl.ComplexScoringConfig.PortfolioControl.PortfolioRoleMultiplier != null) {
										foreach (ComplexScoringConfig.PortfolioRoleMultiplier multiplier in RoleMultiplierFilter(split.CourseControl.ComplexScoringConfig.PortfolioControl.PortfolioRoleMultiplier, split.PunchCompetitors)) {
											if (portfolioRoleMultiplierLastUsed.ContainsKey(multiplier)) {
												portfolioRoleMultiplierLastUsed[multiplier] = split.PunchTime().Value;
											}
											else {
												portfolioRoleMultiplierLastUsed.Add(multiplier, split.PunchTime().Value);
											}
										}
									}
								}
							}
						}
						// A slotted improvement replaces any existing improvement in the same
						// slot, while slotless improvements accumulate. The loop iterates a
						// ToArray copy so removing from the list during iteration is allowed.
						if (split.CourseControl.ComplexScoringConfig.PortfolioImprovementControl != null) {
							if (split.CourseControl.ComplexScoringConfig.PortfolioImprovementControl.Slot != null) {
								foreach (ComplexScoringConfig.PortfolioImprovementControl existing in improvements.ToArray()) {
									if (existing.Slot != null && existing.Slot.Value == split.CourseControl.ComplexScoringConfig.PortfolioImprovementControl.Slot.Value) {
										improvements.Remove(existing);
									}
								}
							}
							improvements.Add(split.CourseControl.ComplexScoringConfig.PortfolioImprovementControl);
							// When reporting is enabled, the improvement's value is written as a
							// note formatted like profit points.
							if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings != null && Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings.ReportImprovementValues) {
								if (split.CourseControl.ComplexScoringConfig.PortfolioImprovementControl.Value != null) {
									split.AddNote(Result.CourseVariant.Course.FormatPoints(split.CourseControl.ComplexScoringConfig.PortfolioImprovementControl.Value.Value, true, Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit));
								}
							}
						}
						if (split.CourseControl.ComplexScoringConfig.PortfolioNumDippedControl != null) {
							// minNumberDipped keeps the smallest group size seen on these
							// controls; punches by 3, then 2, then 3 competitors leave it at 2.
							// The set below keeps each competitor only once.
							if (!minNumberDipped.HasValue || split.PunchCompetitors.Length < minNumberDipped.Value) {
								minNumberDipped = split.PunchCompetitors.Length;
							}
							foreach (PunchCompetitor punchCompetitor in split.PunchCompetitors) {
								if (!distinctPunchCompetitorsDipped.Contains(punchCompetitor)) {
									distinctPunchCompetitorsDipped.Add(punchCompetitor);
								}
							}
						}
						if (split.CourseControl.ComplexScoringConfig.PortfolioSellAllControl != null) {
							List<string> companiesToSell = new List<string>();
							// Candidates are all holdings, or, when OwnedByFirstPunchComp is
							// configured, only those first bought by this split's first
							// competitor.
							foreach (string owned in portfolioPurchases.Keys) {
								if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.OwnedByFirstPunchComp == null || portfolioPurchases[owned].FirstPunchComp == split.PunchCompetitors[0]) {
									companiesToSell.Add(owned);
								}
							}
							// With nothing to sell the block still continues, but its loops then
							// do nothing, except that improvements may still be cleared below.
							if (companiesToSell.Count == 0) {
								split.AddNote("Nothing to sell");
							}
							List<string> successful = new List<string>();
							Dictionary<int, int> groupCount = new Dictionary<int, int>();
							// Every candidate is validated before any sale, so each group's count
							// of successful sales is complete before a group multiplier is chosen.
							foreach (string owned in companiesToSell) {
								bool saleInvalid = SaleInvalid(split, owned, true);
								if (!saleInvalid) {
									successful.Add(owned);
									if (companies[owned].Group != null) {
										if (!groupCount.ContainsKey(companies[owned].Group.Value)) {
											groupCount.Add(companies[owned].Group.Value, 0);
										}
										groupCount[companies[owned].Group.Value] = groupCount[companies[owned].Group.Value] + 1;
									}
								}
							}
							// For each group, the first matching group config is used, and within
							// it the first multiplier whose CountSuccessfulSale equals the exact
							// count. For example, 2 successful sales in group 1 selects group 1's
							// count-2 multiplier. A group with no exact match gets no group
							// multiplier.
							Dictionary<int, decimal> groupMultiplierToUse = new Dictionary<int, decimal>();
							if (split.CourseControl.ComplexScoringConfig.PortfolioSellAllControl.Group != null) {
								if (groupCount.Count > 0) {
									foreach (int groupNumber in groupCount.Keys) {
										foreach (ComplexScoringConfig.PortfolioSellAllControlGroup group in split.CourseControl.ComplexScoringConfig.PortfolioSellAllControl.Group) {
											if (group.Number == groupNumber) {
												foreach (ComplexScoringConfig.PortfolioSellAllControlGroupMultiplier multiplier in group.Multiplier) {
													if (multiplier.CountSuccessfulSale == groupCount[groupNumber]) {
														groupMultiplierToUse.Add(groupNumber, multiplier.Multiplier);
														break;
													}
												}
												break;
											}
										}
									}
								}
							}
							// Only validated companies are sold, each with its group multiplier or
							// null, and each is removed from the holdings.
							foreach (string toSell in successful) {
								decimal? groupMultiplier = null;
								if (companies[toSell].Group != null && groupMultiplierToUse.ContainsKey(companies[toSell].Group.Value)) {
									groupMultiplier = groupMultiplierToUse[companies[toSell].Group.Value];
								}
								Sell(split, toSell, split.PunchTime().Value, split.CourseControl.ComplexScoringConfig.PortfolioSellAllControl.PortfolioRoleMultiplier, true, groupMultiplier);
								portfolioPurchases.Remove(toSell);
							}
							// Failed candidates are also dropped when FailedSaleRemovesAnyway is
							// set. The ContainsKey check is needed because successful sales were
							// already removed above.
							if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.FailedSaleRemovesAnyway) {
								foreach (string owned in companiesToSell) {
									if (portfolioPurchases.ContainsKey(owned)) {
										portfolioPurchases.Remove(owned);
									}
								}
							}
							// Improvements are cleared at most once per sell-all, and only if some
							// sale succeeded or failed sales count as removals. The latter case
							// applies even when there was nothing to sell.
							if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings != null && Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings.ClearImprovementsOnSale) {
								if (successful.Count > 0 || Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.FailedSaleRemovesAnyway) {
									improvements.Clear();
								}
							}
						}
					}
				}

				/// <summary>
				/// The base processing runs first. After it come an optional auto-sale of remaining
				/// holdings and up to three count-based bonuses, each done through its own
				/// adjustment split.
				/// </summary>
				public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment) {
					base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

					if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.AutomaticallySellAfterAllPunches != null) {
						// The configured sell time wins; otherwise the finish time of the split
						// total is used. If both are null, no auto-sale happens.
						TimeSpan? timeToSell = Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.AutomaticallySellAfterAllPunches.SellAtTime;
						if (!timeToSell.HasValue) {
							timeToSell = getSplitTotal().FinishTime;
						}
						if (timeToSell != null) {
							// The keys are copied into a list so the loop does not enumerate the
							// dictionary itself. The holdings are not removed from
							// portfolioPurchases here.
							List<string> autoSellCompanies = new List<string>();
							foreach (string companyName in portfolioPurchases.Keys) {
								autoSellCompanies.Add(companyName);
							}
							// Each foreach iteration has its own companyName, so every callback
							// sells its own company at timeToSell inside an adjustment split
							// titled "Sell" plus the name.
							foreach (string companyName in autoSellCompanies.ToArray()) {
								createSplitForAdjustment(Result, string.Format("Sell {0}", companyName), false, delegate (SplitWorking split) {
									bool saleInvalid = SaleInvalid(split, companyName, true);
									if (!saleInvalid) {
										Sell(split, companyName, timeToSell.Value, Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.AutomaticallySellAfterAllPunches.PortfolioRoleMultiplier, true);
									}
								});
							}
						}
					}
					// The three bonuses are keyed by different counts: distinct companies ever
					// bought, distinct other roles from role purchases, and the smallest number of
					// competitors dipping together. Each result is kept in its own field.
					if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PortfolioCompaniesInvestedInMultipliers != null) {
						portfolioCompaniesInvestedInMultiplierBonus = ApplyPortfolioMultipliers(getSplitTotal, createSplitForAdjustment, Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PortfolioCompaniesInvestedInMultipliers.PortfolioMultipliers, companiesPurchasedAtSomePoint.Count);
					}
					if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PortfolioRoleSettings != null && Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PortfolioRoleSettings.PortfolioMultipliers != null) {
						portfolioRolePurchasesMadeMultiplierBonus = ApplyPortfolioMultipliers(getSplitTotal, createSplitForAdjustment, Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PortfolioRoleSettings.PortfolioMultipliers, portfolioRolePurchases.Count);
					}
					if (minNumberDipped.HasValue && Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.MinNumberDipped != null) {
						minNumDippedBonus = ApplyPortfolioMultipliers(getSplitTotal, createSplitForAdjustment, Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.MinNumberDipped.PortfolioMultipliers, minNumberDipped.Value);
					}
				}

				/// <summary>
				/// This adds an adjustment split that notes the count, with the label if one is
				/// set, then applies the first multiplier whose Number equals the count exactly.
				/// The bonus is the rounded percentage of the current profit total; for example,
				/// 15% of 400 adds 60 before rounding. The returned bonus is set inside the
				/// callback, so it is 0 unless that callback has run by the time
				/// createSplitForAdjustment returns.
				/// </summary>
				private decimal ApplyPortfolioMultipliers(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment, ComplexScoringConfig.PortfolioMultipliers multipliers, int countAchieved) {
					decimal bonus = 0;
					createSplitForAdjustment(Result, multipliers.Description, false, delegate (SplitWorking split) {
						if (!string.IsNullOrEmpty(multipliers.Label)) {
							split.AddNote(string.Format("{0} {1}", countAchieved, multipliers.Label));
						}
						else {
							split.AddNote(countAchieved.ToString());
						}
						foreach (ComplexScoringConfig.PortfolioMultiplier multiplier in multipliers.PortfolioMultiplier) {
							if (multiplier.Number == countAchieved) {
								// The profit total is read when the callback runs. If it is null,
								// no points are added, but the count note has already been
								// written.
								decimal? totalInPointsSet = getSplitTotal().ResultDetailTotals.GetPointsTotal(Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit);
								if (totalInPointsSet == null) {
									break;
								}
								bonus = ApplyRounding(totalInPointsSet.Value * multiplier.MultiplierPercentage / 100);
								new ResultDetail(split, null).AddPoints(Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit, bonus);
								split.AddNote(multiplier.MultiplierPercentage.ToString() + "%");
								// This return exits the callback only, and it stops the search
								// after the first matching multiplier.
								return;
							}
						}
					});
					return bonus;
				}
			}
		}
	}
}
