/*
 * Ranks or combines results across entrants for complex scoring. Each component wraps one result,
 * and its static Add method registers it in a result set that the result's Coordinator holds under
 * a number: the first call for a number creates and adds the set, and later calls reuse it. When a
 * set's Coordinate runs, it sees all of its components together. Ranking sets sort them through
 * ResultHelper, which hands positions back through SetPosition. Average and slowest sets compute
 * one shared value and push it to callbacks registered on each component, while joint-venture sets
 * build a legend per result.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
	public static partial class CalculatedResult
	{
		private static partial class ResultProcessorContainerComplex
		{
			private partial class RankingPointsResultComponent : ResultComponentCoordinatedBase, IResult<ResultsOptionsRanking>
			{
				private partial class RankingPointsResultSet : ResultCoordinator.ResultCoordinatorItemBase<RankingPointsResultComponent>
				{
					/// <summary>
					/// Sorts ascending by points and flips the sign when HighestFirst is set; the
					/// options and compareForEquals are not used. With HighestFirst, points 5
					/// against 8 give +1, so 8 sorts ahead of 5.
					/// </summary>
					private int CompareResults(RankingPointsResultComponent x, RankingPointsResultComponent y, ResultsOptionsRanking resultsOptions, bool compareForEquals)
					{
						var comparison = x.points.CompareTo(y.points);
						if (x.rankingPoints.HighestFirst) comparison = -comparison;
						return comparison;
					}

					/// <summary>
					/// The options wrap createSplitForAdjustment, so components can create
					/// adjustment splits when SortAndSetPositions hands them their positions.
					/// </summary>
					protected override void Coordinate(CreateSplitForAdjustmentDelegate createSplitForAdjustment, RankingPointsResultComponent[] results)
					{ new ResultHelper<RankingPointsResultComponent, ResultsOptionsRanking>(CompareResults, new ResultsOptionsRanking(createSplitForAdjustment)).SortAndSetPositions(results); }
				}
			}

			private class RankingPointsToTimeResultComponent : ResultComponentCoordinatedBase, RankingBonusTimeComponent<RankingPointsToTimeResultComponent>.IRankingBonusTimeResult, IResultWithTopN<ResultsOptionsRanking>
			{
				private class RankingPointsToTimeResultSet : ResultCoordinator.ResultCoordinatorItemBase<RankingPointsToTimeResultComponent>
				{
					/// <summary>
					/// True ranks fewer points first, which is the opposite sense to HighestFirst
					/// in the ranking-points set above.
					/// </summary>
					private bool lowestWins;
					private RankingBonusTimeComponent<RankingPointsToTimeResultComponent> rankingBonusTimeComponent;

					public RankingPointsToTimeResultSet(int number, bool lowestWins, ComplexScoringConfig.RankingBonusTime rankingBonusTime) : base(number)
					{
						this.lowestWins = lowestWins;
						rankingBonusTimeComponent = new RankingBonusTimeComponent<RankingPointsToTimeResultComponent>(rankingBonusTime);
					}

					/// <summary>
					/// With lowestWins false, points 3 against 7 give -(-1) = +1, so 7 ranks ahead
					/// of 3.
					/// </summary>
					private int CompareResults(RankingPointsToTimeResultComponent x, RankingPointsToTimeResultComponent y, ResultsOptionsRanking resultsOptions, bool compareForEquals)
					{
						var comparison = x.points.CompareTo(y.points);
						if (!lowestWins) comparison = -comparison;
						return comparison;
					}

					/// <summary>
					/// Sorting, positions and the time bonus are all left to the shared
					/// RankingBonusTimeComponent, which gets this set's comparer.
					/// </summary>
					protected override void Coordinate(CreateSplitForAdjustmentDelegate createSplitForAdjustment, RankingPointsToTimeResultComponent[] results)
					{ rankingBonusTimeComponent.Coordinate(createSplitForAdjustment, results, CompareResults); }
				}

				public static RankingPointsToTimeResultComponent AddToRankingCoordinator(SplitWorking.ResultWorking result, string description, int rankingNo, bool lowestWins, ComplexScoringConfig.RankingBonusTime rankingBonusTime, decimal points)
				{
					var rankingResult = new RankingPointsToTimeResultComponent(result, description, points);
					// The set for rankingNo is built from the first call's lowestWins and
					// rankingBonusTime. Later calls for the same number reuse that set, and their
					// own values for these two arguments have no effect.
					var rankingSet = result.Coordinator.GetItem<RankingPointsToTimeResultSet>(rankingNo);
					if (rankingSet == null)
					{
						rankingSet = new RankingPointsToTimeResultSet(rankingNo, lowestWins, rankingBonusTime);
						result.Coordinator.AddItem(rankingSet);
					}
					rankingSet.AddResult(rankingResult);
					return rankingResult;
				}

				private string description;
				private decimal points;
				private Position position;
				private RankingBonusResultComponent rankingBonusResultComponent = new RankingBonusResultComponent();
				private ResultDetail bonus;

				private RankingPointsToTimeResultComponent(SplitWorking.ResultWorking result, string description, decimal points) : base(result)
				{
					this.description = description;
					this.points = points;
				}

				/// <summary>
				/// Only stores the position. The time bonus reaches this component separately
				/// through SetBonus.
				/// </summary>
				public void SetPosition(Position position, ResultsOptionsRanking resultsOptions)
				{
					this.position = position;
				}

				public Position GetPosition(ResultsOptionsRanking resultsOptions) { return position; }
				/// <summary>
				/// Every entrant reports itself as competitive and as having a result.
				/// </summary>
				public bool AreNonCompetitive(ResultsOptionsRanking resultsOptions) { return false; }
				public bool NoResult(ResultsOptionsRanking resultsOptions) { return false; }

				/// <summary>
				/// Asks for an adjustment split on this result, labelled with the description. Only
				/// inside that callback is a ResultDetail built on the split and the bonus time
				/// added, so Bonus stays null until the callback runs.
				/// </summary>
				public void SetBonus(CreateSplitForAdjustmentDelegate createSplitForAdjustment, TimeSpan bonus)
				{ createSplitForAdjustment(Result, description, false, split => { this.bonus = new ResultDetail(split, null); this.bonus.AddBonusTime(bonus); }); }

				public Position Position { get { return position; } }
				public ResultDetail Bonus { get { return bonus; } }
			}

			/// <summary>
			/// Ranks entrants by how close their proximity points lie to the average of every
			/// entrant's pointsForAverage, then turns each position into bonus splits.
			/// </summary>
			private class RankingProximityToAverageResultComponent : ResultComponentCoordinatedBase, IResult<ResultsOptionsRanking>
			{
				private class RankingProximityToAverageResultSet : ResultCoordinator.ResultCoordinatorItemBase<RankingProximityToAverageResultComponent>
				{
					public RankingProximityToAverageResultSet(int number) : base(number) { }

					protected override void Coordinate(CreateSplitForAdjustmentDelegate createSplitForAdjustment, RankingProximityToAverageResultComponent[] results)
					{
						// The average covers all entrants in the set, including those with no
						// proximity points. For example, pointsForAverage values of 6, 10 and 14
						// give 30 / 3 = 10.
						var average = decimal.Zero;
						foreach (var result in results) average += result.pointsForAverage;
						average /= results.Length;
						var withDifference = new List<RankingProximityToAverageResultComponent>();
						foreach (var result in results)
						{
							// averageOfAll must be set before Difference is read. Entrants without
							// proximity points still get the average, but they are not passed to
							// SortAndSetPositions, so their position and Bonus stay unset here.
							result.averageOfAll = average;
							if (result.Difference.HasValue) withDifference.Add(result);
						}
						// The comparer reads Difference.Value on every entrant passed in, so only
						// the withDifference list, holding entrants with proximity points, is sorted.
						// Closest to the average ranks first: averages 10, points 8 and 13 give
						// differences -2 and 3, so 8 beats 13 on absolute value.
						new ResultHelper<RankingProximityToAverageResultComponent, ResultsOptionsRanking>((x, y, resultsOptions, compareForEquals) => Math.Abs(x.Difference.Value).CompareTo(Math.Abs(y.Difference.Value)), new ResultsOptionsRanking(createSplitForAdjustment)).SortAndSetPositions(withDifference.ToArray());
					}
				}

				/// <summary>
				/// A null pointsForProximity keeps the entrant in the average but out of the
				/// ranking.
				/// </summary>
				public static RankingProximityToAverageResultComponent AddToRankingCoordinator(SplitWorking.ResultWorking result, string description, int rankingNo, ComplexScoringConfig.RankingBonus[] rankingBonus, decimal pointsForAverage, decimal? pointsForProximity, bool applyIfLostAllBonus)
				{
					var rankingResult = new RankingProximityToAverageResultComponent(result, description, rankingBonus, pointsForAverage, pointsForProximity, applyIfLostAllBonus);
					var rankingSet = result.Coordinator.GetItem<RankingProximityToAverageResultSet>(rankingNo);
					if (rankingSet == null)
					{
						rankingSet = new RankingProximityToAverageResultSet(rankingNo);
						result.Coordinator.AddItem(rankingSet);
					}
					rankingSet.AddResult(rankingResult);
					return rankingResult;
				}

				private string description;
				private ComplexScoringConfig.RankingBonus[] rankingBonus;
				private decimal pointsForAverage;
				private decimal? pointsForProximity;
				private bool applyIfLostAllBonus;
				private decimal averageOfAll;
				private Position position;
				private RankingBonusResultComponent rankingBonusResultComponent = new RankingBonusResultComponent();
				private ResultDetailTotal bonus;

				private RankingProximityToAverageResultComponent(SplitWorking.ResultWorking result, string description, ComplexScoringConfig.RankingBonus[] rankingBonus, decimal pointsForAverage, decimal? pointsForProximity, bool applyIfLostAllBonus) : base(result)
				{
					this.description = description;
					this.rankingBonus = rankingBonus;
					this.pointsForAverage = pointsForAverage;
					this.pointsForProximity = pointsForProximity;
					this.applyIfLostAllBonus = applyIfLostAllBonus;
				}

				/// <summary>
				/// Setting the position is also what creates the bonus splits. This uses the
				/// configured rankingBonus entries, the new position and applyIfLostAllBonus,
				/// through the split factory that Coordinate put into the options.
				/// </summary>
				public void SetPosition(Position position, ResultsOptionsRanking resultsOptions)
				{
					this.position = position;
					bonus = rankingBonusResultComponent.AddRankingBonusSplits(Result, resultsOptions.CreateSplitForAdjustment, rankingBonus, description, position, null, applyIfLostAllBonus);
				}

				public bool AreNonCompetitive(ResultsOptionsRanking resultsOptions) { return false; }
				public bool NoResult(ResultsOptionsRanking resultsOptions) { return false; }

				public Position Position { get { return position; } }
				/// <summary>
				/// Signed distance from the average, or null when there are no proximity points.
				/// For example, proximity 12 against an average of 10 gives 2, and 8 gives -2.
				/// </summary>
				public decimal? Difference { get { return pointsForProximity==null ? (decimal?)null : pointsForProximity.Value-averageOfAll; } }
				public ResultDetailTotal Bonus { get { return bonus; } }
			}

			/// <summary>
			/// Groups entrants by an alliance name taken from a manual value. It averages points
			/// within each alliance and hands that average to every member's registered callbacks.
			/// </summary>
			private class AllianceAverageResultComponent : ResultComponentCoordinatedBase
			{
				private class AllianceAverageResultSet : ResultCoordinator.ResultCoordinatorItemBase<AllianceAverageResultComponent>
				{
					public AllianceAverageResultSet(int number) : base(number) { }

					protected override void Coordinate(CreateSplitForAdjustmentDelegate createSplitForAdjustment, AllianceAverageResultComponent[] results)
					{
						// Both dictionaries get the same keys at the same time, so each count is
						// at least 1 before it is used as a divisor.
						var totals = new Dictionary<string, decimal>();
						var counts = new Dictionary<string, int>();
						foreach (var result in results)
						{
							if (!totals.ContainsKey(result.allianceName))
							{
								totals.Add(result.allianceName, decimal.Zero);
								counts.Add(result.allianceName, 0);
							}
							totals[result.allianceName] += result.points;
							counts[result.allianceName]++;
						}
						foreach (var allianceName in totals.Keys)
						{
							// Alliance points of 4 and 7 give a total of 11 and a count of 2, so
							// the average is 5.5. Each alliance rescans the whole results array to
							// find its members.
							var average = totals[allianceName]/counts[allianceName];
							foreach (var result in results) if (result.allianceName==allianceName)
							{
								// The average is stored before the callbacks run, so Average is
								// already set when a callback reads it.
								result.average = average;
								foreach (var applyAverage in result.applyAverages) applyAverage(average);
							}
						}
					}
				}

				/// <summary>
				/// Returns null, and registers nothing, when the alliance-name manual value is not
				/// a ManualValueString, which includes no value coming back. Callers must allow for
				/// that null.
				/// </summary>
				public static AllianceAverageResultComponent AddToAverageCoordinator(SplitWorking.ResultWorking result, ComplexScoringConfig.AllianceAverage allianceAverage, decimal points)
				{
					var allianceNameManualValue = result.Entry.GetManualValue(allianceAverage.ManualValueFieldAllianceName) as ManualValue.ManualValueString;
					if (allianceNameManualValue==null) return null;
					var averageResult = new AllianceAverageResultComponent(result, allianceNameManualValue.Value, points);
					var averageSet = result.Coordinator.GetItem<AllianceAverageResultSet>(allianceAverage.AllianceAverageNo);
					if (averageSet==null)
					{
						averageSet = new AllianceAverageResultSet(allianceAverage.AllianceAverageNo);
						result.Coordinator.AddItem(averageSet);
					}
					averageSet.AddResult(averageResult);
					return averageResult;
				}

				/// <summary>
				/// Callbacks are invoked only for components in a set whose Coordinate runs. A
				/// callback added after that point is not called by it.
				/// </summary>
				public delegate void ApplyAverage(decimal average);

				private string allianceName;
				private decimal points;
				private decimal? average;
				private List<ApplyAverage> applyAverages = new List<ApplyAverage>();

				private AllianceAverageResultComponent(SplitWorking.ResultWorking result, string allianceName, decimal points) : base(result)
				{
					this.allianceName = allianceName;
					this.points = points;
				}

				public void AddApplyAverage(ApplyAverage applyAverage) { applyAverages.Add(applyAverage); }

				/// <summary>
				/// Null until the set's Coordinate has run.
				/// </summary>
				public decimal? Average { get { return average; } }
			}

			/// <summary>
			/// Finds the longest time taken among all components in one time-limit set and passes
			/// it to every component's callbacks.
			/// </summary>
			private class SlowestResultComponent : ResultComponentCoordinatedBase
			{
				private class SlowestResultResultSet : ResultCoordinator.ResultCoordinatorItemBase<SlowestResultComponent>
				{
					public SlowestResultResultSet(int number) : base(number) { }

					protected override void Coordinate(CreateSplitForAdjustmentDelegate createSplitForAdjustment, SlowestResultComponent[] results)
					{
						var slowest = TimeSpan.Zero;
						// Missing times are skipped. Times of 1:05, 1:20 and null give 1:20. If no
						// time is present at all, TimeSpan.Zero is passed on.
						foreach (var result in results) if (result.timeTaken!=null && result.timeTaken.Value>slowest) slowest = result.timeTaken.Value;
						// Components with no time of their own still receive the slowest value.
						foreach (var result in results) foreach (var applySlowest in result.applySlowests) applySlowest(slowest);
					}
				}
				public delegate void ApplySlowest(TimeSpan slowest);

				/// <summary>
				/// timeLimitNumber is the key for the set, so results that share a number are
				/// compared together.
				/// </summary>
				public static SlowestResultComponent AddToSlowestCoordinator(SplitWorking.ResultWorking result, int timeLimitNumber, TimeSpan? timeTaken)
				{
					var slowestResult = new SlowestResultComponent(result, timeTaken);
					var slowestSet = result.Coordinator.GetItem<SlowestResultResultSet>(timeLimitNumber);
					if (slowestSet==null)
					{
						slowestSet = new SlowestResultResultSet(timeLimitNumber);
						result.Coordinator.AddItem(slowestSet);
					}
					slowestSet.AddResult(slowestResult);
					return slowestResult;
				}

				private List<ApplySlowest> applySlowests = new List<ApplySlowest>();
				private TimeSpan? timeTaken;

				private SlowestResultComponent(SplitWorking.ResultWorking result, TimeSpan? timeTaken) : base(result) { this.timeTaken = timeTaken; }

				public void AddApplySlowest(ApplySlowest applySlowest) { applySlowests.Add(applySlowest); }
			}

			private partial class JointVentureResultComponent : ResultComponentCoordinatedBase
			{
				private partial class JointVentureResultSet : ResultCoordinator.ResultCoordinatorItemBase<JointVentureResultComponent>
				{
					private List<JointVentureResultComponent> results = new List<JointVentureResultComponent>();
					private List<string[]> processedDataRows = new List<string[]>();
					private ComplexScoringConfig.JVSettings jvSettings;
					private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;

					/// <summary>
					/// The settings' JVCoordinationNumber becomes the set's number, which is the
					/// key that GetItem looks it up by.
					/// </summary>
					public JointVentureResultSet(ComplexScoringConfig.JVSettings jvSettings) : base(jvSettings.JVCoordinationNumber)
					{
						this.jvSettings = jvSettings;
						bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
					}

					/// <summary>
					/// Joins the settings description, " #" and whatever NumberResultsPerResult
					/// returns for this result.
					/// </summary>
					public string GenerateLegend(SplitWorking.ResultWorking result) { return jvSettings.Description+" #"+NumberResultsPerResult(result); }
				}

				public static JointVentureResultComponent AddToJointVentureCoordinator(SplitWorking.ResultWorking result, int jvCoordinationNumber, TimeSpan? timeOfDay)
				{
					var jvResult = new JointVentureResultComponent(result, timeOfDay);
					var jvSet = result.Coordinator.GetItem<JointVentureResultSet>(jvCoordinationNumber);
					if (jvSet==null)
					{
						// The settings are the course's JVSettings entry with a matching number.
						// Array.Find returns null when none matches, and the constructor then
						// throws NullReferenceException when it reads JVCoordinationNumber.
						jvSet = new JointVentureResultSet(Array.Find(result.CourseVariant.Course.ComplexScoringConfig.JVSettings, findJVSettings => findJVSettings.JVCoordinationNumber==jvCoordinationNumber));
						result.Coordinator.AddItem(jvSet);
					}
					jvSet.AddResult(jvResult);
					// The legend is generated after AddResult, once this result belongs to the
					// set.
					jvResult.legend = jvSet.GenerateLegend(result);
					return jvResult;
				}

				/// <summary>
				/// Returns null when no joint-venture set was registered under that number.
				/// </summary>
				public static CSV GetProcessedData(ResultCoordinator resultCoordinator, int jvCoordinationNumber)
				{
					var jvSet = resultCoordinator.GetItem<JointVentureResultSet>(jvCoordinationNumber);
					return jvSet==null ? null : jvSet.GetProcessedData();
				}

				private List<EntryEvent> jvWith = new List<EntryEvent>();
				private TimeSpan? timeOfDay;
				private string legend;

				private JointVentureResultComponent(SplitWorking.ResultWorking result, TimeSpan? timeOfDay) : base(result) { this.timeOfDay = timeOfDay; }

				/// <summary>
				/// Null when the result's entry is not an EntryEvent.
				/// </summary>
				private EntryEvent ConcreteEntry { get { return Result.Entry as EntryEvent; } }

				public string Legend { get { return legend; } }

				/// <summary>
				/// Puts the bib number first, but only when the event applies bib numbers, then the
				/// display name, joined by single spaces. For example, bib 12 and name X give "12
				/// X".
				/// </summary>
				private static string EntryLegend(EntryEvent entry)
				{
					var entries = new List<string>();
					if (entry.Event.BibNumberApplies(true)) entries.Add(entry.BibNumberForDisplay(true).Number);
					entries.Add(entry.Entry.NameForDisplay);
					return string.Join(" ", entries.ToArray());
				}
			}
		}
	}
}
