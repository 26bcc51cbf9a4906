/*
 * Works out bonuses and points that depend on the whole field of competitors: time bonuses by
 * finishing position, bonuses by rank in time-based and points-based rankings, pro-rata conversion
 * of points into time or points, and sharing a fixed bonus pool by each competitor's share of
 * points. For each competitor result, a static Add method creates a component and puts it into a
 * result set held by the result's Coordinator, keyed by the ranking or pro-rata number. A set is
 * created the first time that number is seen. The set's Coordinate override then gets all of its
 * components together, sorts or totals them, and writes adjustment splits through the
 * createSplitForAdjustment delegate. Bonus, Position and ResultingPoints are set as side effects
 * of that step, so each keeps its initial value until its set has been coordinated.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
	public static partial class CalculatedResult
	{
		private static partial class ResultProcessorContainerComplex
		{
			private partial class RankingBonusTimeComponent<T>
				: ResultComponentBase
				where T : RankingBonusTimeComponent<T>.IRankingBonusTimeResult
			{
				/// <summary>
				/// Implemented by the results that Coordinate ranks; SetBonus receives the time
				/// bonus worked out for the result's group of tied competitors.
				/// </summary>
				public interface IRankingBonusTimeResult
					: IResultWithTopN<ResultsOptionsRanking>
				{
					void SetBonus(CreateSplitForAdjustmentDelegate createSplitForAdjustment, TimeSpan bonus);
				}

				/// <summary>
				/// Ranks results with the given comparison, then walks them in position order one
				/// tied group at a time, reading bonuses from rankingBonusTime.Ranking and giving
				/// each member of a group the same bonus.
				/// </summary>
				public void Coordinate(CreateSplitForAdjustmentDelegate createSplitForAdjustment, T[] results, ResultHelper<T, ResultsOptionsRanking>.ResultComparisonDelegate resultsComparison)
				{
					ResultsOptionsRanking resultsOptions = new ResultsOptionsRanking(createSplitForAdjustment);

					ResultHelper<T, ResultsOptionsRanking> resultHelper = new ResultHelper<T, ResultsOptionsRanking>(resultsComparison, resultsOptions);

					resultHelper.SortAndSetPositions(results);

					// Only results that GotResult are queued; the rest get no SetBonus call and do
					// not count towards numberAlreadyDone.
					Queue<T> queue = new Queue<T>();
					foreach (T result in results)
					{
						if (result.GetPosition(resultsOptions).GotResult)
							queue.Enqueue(result);
					}
					// Counts ranked results already handled, so that in sharing mode the next tied
					// group covers the positions numberAlreadyDone + 1 to numberAlreadyDone +
					// group size.
					int numberAlreadyDone = 0;

					while (queue.Count > 0)
					{
						List<T> tiedBonusResults = new List<T>();
						tiedBonusResults.Add(queue.Dequeue());
						// Takes following results while their PositionOrdinal equals the group's
						// first one. Only neighbours in the queue are compared, so ties must sit
						// next to each other in the sorted order.
						while (queue.Count > 0)
						{
							T next = queue.Peek();
							if (next.GetPosition(resultsOptions).PositionOrdinal == tiedBonusResults[0].GetPosition(resultsOptions).PositionOrdinal)
								tiedBonusResults.Add(queue.Dequeue());
							else
								break;
						}

						TimeSpan bonus;
						// Without draw sharing, each tied result gets the whole bonus of the
						// shared position, or zero if no Ranking entry has that position. Example:
						// two competitors tied for 2nd both get the entry for position 2.
						if (!rankingBonusTime.DrawBonusShare)
						{
							bonus = TimeSpan.Zero;
							foreach (RankingBonusTimeRanking ranking in rankingBonusTime.Ranking)
							{
								if (ranking.Position == tiedBonusResults[0].GetPosition(resultsOptions).PositionOrdinal)
								{
									bonus = ranking.Bonus;
									break;
								}
							}
						}
						else
						{
							// With draw sharing, the bonuses of the positions the group spans are
							// averaged. Example: numberAlreadyDone 1, two tied, bonuses 60s for
							// 2nd and 30s for 3rd: (60 + 30) / 2 = 45s each. Positions with no
							// entry add nothing but still count in the divisor.
							double totalBonusSeconds = 0;
							foreach (RankingBonusTimeRanking ranking in rankingBonusTime.Ranking)
							{
								if ((ranking.Position > numberAlreadyDone) && (ranking.Position <= (numberAlreadyDone + tiedBonusResults.Count)))
									totalBonusSeconds += ranking.Bonus.TotalSeconds;
							}
							// The divisor is at least one, because every group holds the result it
							// was started with.
							totalBonusSeconds /= tiedBonusResults.Count;
							bonus = TimeSpan.FromSeconds(totalBonusSeconds);
						}
						foreach (T result in tiedBonusResults)
							result.SetBonus(createSplitForAdjustment, bonus);

						numberAlreadyDone += tiedBonusResults.Count;
					}
				}
			}

			/// <summary>
			/// Ranks competitors within one ranking by the time they took, and gives each one
			/// ranking bonus splits for their position.
			/// </summary>
			private class RankingTimeResultComponent
				: ResultComponentCoordinatedBase
				, IResult<ResultsOptionsRanking>
			{
				/// <summary>
				/// Creates the component and adds it to the coordinator's set for
				/// rankingTime.RankingNo, so every component sharing that number is ranked
				/// together.
				/// </summary>
				public static RankingTimeResultComponent AddToRankingCoordinator(SplitWorking.ResultWorking result, string description,
					RankingTime rankingTime, TimeSpan timeTaken, decimal? extraPointsMultiplier = null)
				{
					RankingTimeResultComponent component = new RankingTimeResultComponent(result, description, rankingTime, timeTaken, extraPointsMultiplier);
					
					RankingTimeResultSet resultSet = result.Coordinator.GetItem<RankingTimeResultSet>(rankingTime.RankingNo);
					if (resultSet == null)
					{
						resultSet = new RankingTimeResultSet(rankingTime.RankingNo);
						result.Coordinator.AddItem(resultSet);
					}
					resultSet.AddResult(component);

					return component;
				}

				private string description;
				private RankingTime rankingTime;
				private TimeSpan timeTaken;
				private decimal? extraPointsMultiplier;

				private class RankingTimeResultSet
					: CalculatedResult.ResultCoordinator.ResultCoordinatorItemBase<RankingTimeResultComponent>
				{
					public RankingTimeResultSet(int number)
						: base(number)
					{
					}

					/// <summary>
					/// Shorter times come first when FastestFirst is set, otherwise longer times
					/// come first. Equal times compare as zero.
					/// </summary>
					private int CompareResults(RankingTimeResultComponent x, RankingTimeResultComponent y, ResultsOptionsRanking resultsOptions, bool compareForEquals)
					{
						int compare = x.timeTaken.CompareTo(y.timeTaken);
						if (!x.rankingTime.FastestFirst)
							compare = -compare;

						return compare;
					}

					/// <summary>
					/// Ranking adds no split of its own here; bonus splits come from SetPosition.
					/// </summary>
					protected override void Coordinate(CreateSplitForAdjustmentDelegate createSplitForAdjustment, RankingTimeResultComponent[] results)
					{
						ResultHelper<RankingTimeResultComponent, ResultsOptionsRanking> resultHelper = new ResultHelper<RankingTimeResultComponent, ResultsOptionsRanking>(
							CompareResults, new ResultsOptionsRanking(createSplitForAdjustment));
						resultHelper.SortAndSetPositions(results);
					}
				}

				/// <summary>
				/// Each component has its own bonus helper, which builds the splits for this result
				/// only.
				/// </summary>
				private RankingBonusResultComponent rankingBonusResultComponent = new RankingBonusResultComponent();

				private RankingTimeResultComponent(SplitWorking.ResultWorking result, string description,
					RankingTime rankingTime, TimeSpan timeTaken, decimal? extraPointsMultiplier)
					: base(result)
				{
					this.description = description;
					this.rankingTime = rankingTime;
					this.timeTaken = timeTaken;
					this.extraPointsMultiplier = extraPointsMultiplier;
				}

				public TimeSpan TimeTaken { get { return timeTaken; } }

				private Position position = null;

				/// <summary>
				/// Stores the position it was given and creates the ranking bonus splits for it.
				/// Bonus stays null until this runs.
				/// </summary>
				public void SetPosition(Position position, ResultsOptionsRanking resultsOptions)
				{
					this.position = position;

					bonus = rankingBonusResultComponent.AddRankingBonusSplits(Result, resultsOptions.CreateSplitForAdjustment, 
						rankingTime.RankingBonus, description, position, extraPointsMultiplier, rankingTime.ApplyIfLostAllBonus);
				}

				/// <summary>
				/// Always false, so every component in the set takes part in the ranking.
				/// </summary>
				public bool AreNonCompetitive(ResultsOptionsRanking resultsOptions)
				{
					return false;
				}

				public bool NoResult(ResultsOptionsRanking resultsOptions)
				{
					return false;
				}

				public Position Position { get { return position; } }

				private ResultDetailTotal bonus = null;

				public ResultDetailTotal Bonus { get { return bonus; } }
			}

			/// <summary>
			/// Turns each competitor's points into a time bonus scaled against the highest and
			/// lowest points in its pro-rata set.
			/// </summary>
			private class ProRataPointsToTimeResultComponent
				: ResultComponentCoordinatedBase
			{

				/// <summary>
				/// Finds or creates the set for proRata.ProRataNo in the coordinator and adds the
				/// new component to it.
				/// </summary>
				public static ProRataPointsToTimeResultComponent AddToProRataCalculator(SplitWorking.ResultWorking result, string description,
					ProRataPointsToTime proRata, decimal points)
				{
					ProRataPointsToTimeResultComponent component = new ProRataPointsToTimeResultComponent(result, description, proRata, points);

					ProRataPointsToTimeResultSet resultSet = result.Coordinator.GetItem<ProRataPointsToTimeResultSet>(proRata.ProRataNo);
					if (resultSet == null)
					{
						resultSet = new ProRataPointsToTimeResultSet(proRata.ProRataNo);
						result.Coordinator.AddItem(resultSet);
					}
					resultSet.AddResult(component);

					return component;
				}

				private string description;
				private decimal points;
				private ProRataPointsToTime proRataPointsToTime;
				private class ProRataPointsToTimeResultSet
					: CalculatedResult.ResultCoordinator.ResultCoordinatorItemBase<ProRataPointsToTimeResultComponent>
				{
					public ProRataPointsToTimeResultSet(int number)
						: base(number)
					{
					}

					private int CompareResults(ProRataPointsToTimeResultComponent x, ProRataPointsToTimeResultComponent y)
					{
						return x.CompareTo(y);
					}

					protected override void Coordinate(CreateSplitForAdjustmentDelegate createSplitForAdjustment, ProRataPointsToTimeResultComponent[] results)
					{
						// Sorting puts the field's two extremes at results[0] and the last index.
						// An empty array skips the loop, so neither index is read.
						Array.Sort(results, CompareResults);
						foreach (ProRataPointsToTimeResultComponent result in results)
							result.ApplyProRata(createSplitForAdjustment, results[0], results[results.Length - 1]);
					}
				}
				private ProRataPointsToTimeResultComponent(SplitWorking.ResultWorking result, string description,
					ProRataPointsToTime proRataPointsToTime, decimal points)
					: base(result)
				{
					this.description = description;
					this.proRataPointsToTime = proRataPointsToTime;
					this.points = points;
				}

				/// <summary>
				/// Orders by points, ascending unless HighestPointsFirst is set, in which case the
				/// larger points come first.
				/// </summary>
				private int CompareTo(ProRataPointsToTimeResultComponent other)
				{
					int compare = 0;

					compare = points.CompareTo(other.points);

					if (proRataPointsToTime.HighestPointsFirst)
						compare = -compare;

					return compare;
				}

				private TimeSpan bonus = TimeSpan.Zero;

				/// <summary>
				/// Adds a split holding this competitor's bonus, scaled from the first and last
				/// entries of the sorted set.
				/// </summary>
				private void ApplyProRata(CreateSplitForAdjustmentDelegate createSplitForAdjustment, ProRataPointsToTimeResultComponent first, ProRataPointsToTimeResultComponent last)
				{
					createSplitForAdjustment.Invoke(Result, description, false, split =>
					{
						// Without LowestBonus the range is the whole HighestBonus and points are
						// measured from zero. Example: HighestBonus 600s, first 100 pts, own 60
						// pts: 600 * 60 / 100 = 360s.
						double secondsRange = proRataPointsToTime.HighestBonus.TotalSeconds;
						if (proRataPointsToTime.LowestBonus != null)
							secondsRange -= proRataPointsToTime.LowestBonus.Value.TotalSeconds;

						decimal pointsToCount = points;
						if (proRataPointsToTime.LowestBonus != null)
							pointsToCount -= last.points;
						decimal totalPointsRange = first.points;
						if (proRataPointsToTime.LowestBonus != null)
							totalPointsRange -= last.points;

						// Scale the range by this competitor's share of the points span. Example
						// with LowestBonus 60s, HighestBonus 600s, first 100 pts, last 20 pts, own
						// 60 pts: 540 * 40 / 80 = 270s, plus 60 gives 330s. Equal first and last
						// points make the divisor zero, and then no part of the range is added.
						int seconds = 0;
						if (totalPointsRange != 0)
							seconds = (int)Math.Round(secondsRange * (double)pointsToCount / (double)totalPointsRange, MidpointRounding.AwayFromZero);

						// Bonus is assigned inside the split callback, so the Bonus property reads
						// zero until that callback has run.
						bonus = TimeSpan.FromSeconds(seconds);
						if (proRataPointsToTime.LowestBonus != null)
							bonus += proRataPointsToTime.LowestBonus.Value;

						new ResultDetail(split).AddBonusTime(bonus);
					});
				}
				public TimeSpan Bonus { get { return bonus; } }
			}

			/// <summary>
			/// Shares a fixed bonus pool among a set's competitors by their share of the total
			/// points; subclasses decide whether the share becomes time or points.
			/// </summary>
			private abstract class ProRataPointsDistributeBonusResultComponent
				: ResultComponentCoordinatedBase
			{
				protected class ProRataPointsDistributeBonusResultSet
					: CalculatedResult.ResultCoordinator.ResultCoordinatorItemBase<ProRataPointsDistributeBonusResultComponent>
				{
					public ProRataPointsDistributeBonusResultSet(int number)
						: base(number)
					{
					}

					/// <summary>
					/// Adds up the non-negative points and gives each contributor points / total of
					/// the pool. Example: 30, 50 and 20 points give shares of 0.3, 0.5 and 0.2.
					/// </summary>
					protected override void Coordinate(CreateSplitForAdjustmentDelegate createSplitForAdjustment, ProRataPointsDistributeBonusResultComponent[] filteredResults)
					{
						decimal totalPoints = 0;
						foreach (ProRataPointsDistributeBonusResultComponent result in filteredResults)
						{
							// Results with negative points are left out of the total and get no
							// bonus split.
							if (result.points >= 0)
								totalPoints += result.points;
						}

						// A total of zero gives no result a split, which also keeps ApplyProRata
						// from dividing by zero.
						if (totalPoints > 0)
						{
							foreach (ProRataPointsDistributeBonusResultComponent result in filteredResults)
							{
								if (result.points >= 0)
									result.ApplyProRata(createSplitForAdjustment, totalPoints);
							}
						}
					}
				}

				/// <summary>
				/// Both subclasses look up this one set type by pro-rata number, so their
				/// components for the same number share one set.
				/// </summary>
				protected static ProRataPointsDistributeBonusResultSet GetResultSet(ResultCoordinator coordinator, int proRataNo)
				{
					ProRataPointsDistributeBonusResultSet resultSet = coordinator.GetItem<ProRataPointsDistributeBonusResultSet>(proRataNo);

					if (resultSet == null)
					{
						resultSet = new ProRataPointsDistributeBonusResultSet(proRataNo);
						coordinator.AddItem(resultSet);
					}

					return resultSet;
				}

				/// <summary>
				/// Reads the points to feed into a distribution from sourcePointsSet and adds a
				/// split marking that the pro-rata is done later. A finish time at or after
				/// loseAllAt zeroes those points and loses all bonus.
				/// </summary>
				public static decimal CalculatePointsToSend(SplitWorking.ResultWorking result, GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment, string label, int sourcePointsSet, TimeSpan? loseAllAt)
				{
					// A missing points total counts as zero points.
					decimal pointsToSend = getSplitTotal().ResultDetailTotals.GetPointsTotal(sourcePointsSet) ?? 0;

					createSplitForAdjustment.Invoke(result, label, false, split =>
					{
						if (loseAllAt != null)
						{
							// Without a finish time, or when loseAllAt is null, the lose-all check
							// is skipped.
							if (getSplitTotal().FinishTime != null)
							{
								if (getSplitTotal().FinishTime.Value >= loseAllAt.Value)
								{
									split.AddNote("Lose all");
									pointsToSend = 0;
									new ResultDetail(split).LoseAllBonus();
								}
							}
						}
						split.AddNote("Pro-rata done later");
					});
					// The zeroing happens inside the callback, so the returned value includes it
					// only if the callback has run by the time Invoke returns.
					return pointsToSend;
				}

				private string description;
				private decimal points;

				public ProRataPointsDistributeBonusResultComponent(SplitWorking.ResultWorking result, string description,
					decimal points)
					: base(result)
				{
					this.description = description;
					this.points = points;
				}

				/// <summary>
				/// Only reached from Coordinate after totalPoints was found to be positive, so the
				/// division is defined.
				/// </summary>
				private void ApplyProRata(CreateSplitForAdjustmentDelegate createSplitForAdjustment, decimal totalPoints)
				{
					decimal ratio = points / totalPoints;
					createSplitForAdjustment.Invoke(Result, description, false, split =>
					{
						AddBonus(split, ratio);
					});
				}

				/// <summary>
				/// Turns this competitor's share of the pool into a concrete bonus on the
				/// adjustment split.
				/// </summary>
				protected abstract void AddBonus(SplitWorking split, decimal ratio);
			}

			/// <summary>
			/// Gives each competitor a share of a total bonus given in hours, as a time bonus
			/// capped by BonusLimit.
			/// </summary>
			private class ProRataPointsToTimeDistributeBonusResultComponent
				: ProRataPointsDistributeBonusResultComponent
			{
				public static ProRataPointsToTimeDistributeBonusResultComponent AddToProRataCalculator(SplitWorking.ResultWorking result, string description,
					ProRataPointsToTimeDistributeBonus proRata, decimal points, bool lostAll)
				{
					ProRataPointsToTimeDistributeBonusResultComponent component = new ProRataPointsToTimeDistributeBonusResultComponent(result, description, proRata, points, lostAll);

					ProRataPointsDistributeBonusResultSet resultSet = GetResultSet(result.Coordinator, proRata.ProRataNo);
					resultSet.AddResult(component);

					return component;
				}

				private ProRataPointsToTimeDistributeBonusResultComponent(SplitWorking.ResultWorking result, string description,
					ProRataPointsToTimeDistributeBonus proRataPointsToTime, decimal points,
					bool lostAll)
					: base(result, description, points)
				{
					this.proRataPointsToTime = proRataPointsToTime;
					this.lostAll = lostAll;
				}

				private ProRataPointsToTimeDistributeBonus proRataPointsToTime;
				private bool lostAll;

				protected override void AddBonus(SplitWorking split, decimal ratio)
				{
					// A competitor who lost all gets only a note and Bonus stays zero, while their
					// non-negative points still count in the set total.
					if (lostAll)
					{
						split.AddNote("Lose all");
					}
					else
					{
						// Example: TotalBonusHours 2 and ratio 0.3 give 7200 * 0.3 = 2160s,
						// rounded to whole seconds with halves away from zero.
						int seconds = (int)Math.Round(proRataPointsToTime.TotalBonusHours * 60 * 60 * ratio, MidpointRounding.AwayFromZero);
						TimeSpan addTime = TimeSpan.FromSeconds(seconds);
						if (proRataPointsToTime.BonusLimit != null)
						{
							// Example: with BonusLimit 30 minutes, the 2160s above becomes 1800s.
							if (addTime > proRataPointsToTime.BonusLimit.Value)
								addTime = proRataPointsToTime.BonusLimit.Value;
						}
						bonus = addTime;
						new ResultDetail(split).AddBonusTime(bonus);
					}
				}

				private TimeSpan bonus = TimeSpan.Zero;

				public TimeSpan Bonus { get { return bonus; } }
			}

			/// <summary>
			/// Gives each competitor a share of a pool of bonus points, added to the destination
			/// points set.
			/// </summary>
			private class ProRataPointsToPointsDistributeBonusResultComponent
				: ProRataPointsDistributeBonusResultComponent
			{
				public static ProRataPointsToPointsDistributeBonusResultComponent AddToProRataCalculator(SplitWorking.ResultWorking result, string description,
					ProRataPointsToPointsDistributeBonus proRata, decimal points)
				{
					ProRataPointsToPointsDistributeBonusResultComponent component = new ProRataPointsToPointsDistributeBonusResultComponent(result, description, proRata, points);

					ProRataPointsDistributeBonusResultSet resultSet = GetResultSet(result.Coordinator, proRata.ProRataNo);
					resultSet.AddResult(component);

					return component;
				}

				private ProRataPointsToPointsDistributeBonusResultComponent(SplitWorking.ResultWorking result, string description,
					ProRataPointsToPointsDistributeBonus proRataPointsToPoints, decimal points)
					: base(result, description, points)
				{
					this.proRataPointsToPoints = proRataPointsToPoints;
				}

				private ProRataPointsToPointsDistributeBonus proRataPointsToPoints;

				protected override void AddBonus(SplitWorking split, decimal ratio)
				{
					// Example: TotalBonusPoints 50, ratio 0.3 and zero ResultingDecimalPlaces give
					// 15. Rounding comes before the BonusLimit cap, so a capped value is the limit
					// itself.
					decimal addBonus = Math.Round(proRataPointsToPoints.TotalBonusPoints * ratio, proRataPointsToPoints.ResultingDecimalPlaces, MidpointRounding.AwayFromZero);

					if (proRataPointsToPoints.BonusLimit != null)
					{
						if (addBonus > proRataPointsToPoints.BonusLimit.Value)
							addBonus = proRataPointsToPoints.BonusLimit.Value;
					}

					bonus = addBonus;
					new ResultDetail(split).AddPoints(proRataPointsToPoints.DestinationPointsSetNumber, bonus);
				}

				private decimal bonus = 0;

				public decimal Bonus { get { return bonus; } }
			}

			/// <summary>
			/// Scales each competitor's source points so that the first competitor after sorting
			/// gets MaxPoints, then writes the result to the destination points set.
			/// </summary>
			private class ProRataPointsToPointsResultComponent
				: ResultComponentCoordinatedBase
			{
				public static ProRataPointsToPointsResultComponent AddToProRataCalculator(SplitWorking.ResultWorking result, string description,
					ProRataPointsToPoints proRataPointsToPoints, decimal sourcePoints, int destinationPointsSetNumber, RoundingDelegate roundingDelegate, decimal? extraMultiplier = null)
				{
					ProRataPointsToPointsResultComponent component = new ProRataPointsToPointsResultComponent(result, description, proRataPointsToPoints, sourcePoints, destinationPointsSetNumber, roundingDelegate, extraMultiplier);

					ProRataPointsToPointsResultSet resultSet = result.Coordinator.GetItem<ProRataPointsToPointsResultSet>(proRataPointsToPoints.ProRataNo);
					if (resultSet == null)
					{
						resultSet = new ProRataPointsToPointsResultSet(proRataPointsToPoints.ProRataNo);
						result.Coordinator.AddItem(resultSet);
					}
					resultSet.AddResult(component);

					return component;
				}

				private string description;
				private ProRataPointsToPoints proRataPointsToPoints;
				/// <summary>
				/// Rounding given by the caller, applied after any extra multiplier.
				/// </summary>
				public delegate decimal RoundingDelegate(decimal unrounded);
				private class ProRataPointsToPointsResultSet
					: CalculatedResult.ResultCoordinator.ResultCoordinatorItemBase<ProRataPointsToPointsResultComponent>
				{
					public ProRataPointsToPointsResultSet(int number)
						: base(number)
					{
					}

					private int CompareResults(ProRataPointsToPointsResultComponent x, ProRataPointsToPointsResultComponent y)
					{
						return x.CompareTo(y);
					}

					protected override void Coordinate(CreateSplitForAdjustmentDelegate createSplitForAdjustment, ProRataPointsToPointsResultComponent[] results)
					{
						// Sorting decides which competitor is first and so becomes the reference
						// for scaling every other one.
						Array.Sort(results, CompareResults);
						foreach (ProRataPointsToPointsResultComponent result in results)
							result.ApplyProRata(createSplitForAdjustment, results[0], results[results.Length - 1]);
					}
				}
				private decimal sourcePoints;

				private int destinationPointsSetNumber;

				private RoundingDelegate roundingDelegate;
				
				private decimal? extraMultiplier;
				
				private ProRataPointsToPointsResultComponent(SplitWorking.ResultWorking result, string description,
					ProRataPointsToPoints proRataPointsToPoints, decimal sourcePoints, int destinationPointsSetNumber, RoundingDelegate roundingDelegate, decimal? extraMultiplier)
					: base(result)
				{
					this.description = description;
					this.proRataPointsToPoints = proRataPointsToPoints;
					this.sourcePoints = sourcePoints;
					this.destinationPointsSetNumber = destinationPointsSetNumber;
					this.roundingDelegate = roundingDelegate;
					this.extraMultiplier = extraMultiplier;
				}

				/// <summary>
				/// Orders by source points, ascending unless HighestPointsFirst is set.
				/// </summary>
				private int CompareTo(ProRataPointsToPointsResultComponent other)
				{
					int compare = 0;

					compare = sourcePoints.CompareTo(other.sourcePoints);

					if (proRataPointsToPoints.HighestPointsFirst)
						compare = -compare;

					return compare;
				}

				private decimal resultingPoints;

				public void ApplyProRata(CreateSplitForAdjustmentDelegate createSplitForAdjustment, ProRataPointsToPointsResultComponent first, ProRataPointsToPointsResultComponent last)
				{
					createSplitForAdjustment.Invoke(Result, description, false, split =>
					{
						// Scaled against the first competitor after sorting, so with
						// HighestPointsFirst the leader gets MaxPoints. Example: MaxPoints 100,
						// leader 80, own 60 gives 75. A leader with zero points gives zero
						// points.
						resultingPoints = first.sourcePoints == 0 ? 0 : proRataPointsToPoints.MaxPoints * sourcePoints / first.sourcePoints;
						
						// Example: a scaled 75 with extraMultiplier 1.5 becomes 112.5 before
						// rounding.
						if (extraMultiplier != null)
							resultingPoints *= extraMultiplier.Value;
						
						// ResultingPoints holds the rounded value, and that same value is added to
						// the split.
						resultingPoints = roundingDelegate(resultingPoints);

						new ResultDetail(split).AddPoints(destinationPointsSetNumber, resultingPoints);
					});
				}
				public decimal ResultingPoints { get { return resultingPoints; } }
			}

			private partial class RankingPointsResultComponent
				: ResultComponentCoordinatedBase
				, IResult<ResultsOptionsRanking>
			{
				/// <summary>
				/// Creates the component and adds it to the set for rankingPoints.RankingNo,
				/// creating that set the first time the number is seen.
				/// </summary>
				public static RankingPointsResultComponent AddToRankingCoordinator(SplitWorking.ResultWorking result, string description,
					RankingPoints rankingPoints, decimal points)
				{
					RankingPointsResultComponent component = new RankingPointsResultComponent(result, description, rankingPoints, points);

					RankingPointsResultSet resultSet = result.Coordinator.GetItem<RankingPointsResultSet>(rankingPoints.RankingNo);
					if (resultSet == null)
					{
						resultSet = new RankingPointsResultSet(rankingPoints.RankingNo);
						result.Coordinator.AddItem(resultSet);
					}
					resultSet.AddResult(component);

					return component;
				}

				private string description;
				private RankingPoints rankingPoints;
				private decimal points;
				private Position position = null;

				private partial class RankingPointsResultSet
					: CalculatedResult.ResultCoordinator.ResultCoordinatorItemBase<RankingPointsResultComponent>
				{
					public RankingPointsResultSet(int number)
						: base(number)
					{
					}
				}

				private RankingBonusResultComponent rankingBonusResultComponent = new RankingBonusResultComponent();
				private RankingPointsResultComponent(SplitWorking.ResultWorking result, string description,
					RankingPoints rankingPoints, decimal points)
					: base(result)
				{
					this.description = description;
					this.rankingPoints = rankingPoints;
					this.points = points;
				}

				/// <summary>
				/// Stores the position and builds the ranking bonus splits for it. Unlike the time
				/// ranking, no extra multiplier or lose-all option is passed on.
				/// </summary>
				public void SetPosition(Position position, ResultsOptionsRanking resultsOptions)
				{
					this.position = position;

					bonus = rankingBonusResultComponent.AddRankingBonusSplits(Result, resultsOptions.CreateSplitForAdjustment,
						rankingPoints.RankingBonus, description, position);
				}

				/// <summary>
				/// Always false, so every points component is ranked.
				/// </summary>
				public bool AreNonCompetitive(ResultsOptionsRanking resultsOptions)
				{
					return false;
				}

				public bool NoResult(ResultsOptionsRanking resultsOptions)
				{
					return false;
				}

				public Position Position { get { return position; } }

				private ResultDetailTotal bonus = null;

				public ResultDetailTotal Bonus { get { return bonus; } }
			}
		}
	}
}
