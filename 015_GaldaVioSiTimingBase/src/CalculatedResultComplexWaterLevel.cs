/*
 * Simulates water levels in one or more reservoirs on a fixed grid of minutes. Each step starts at
 * StartMinutes and is ChangeLevelMinutes apart, running until EndMinutes. Punches on flow or pump
 * controls change a reservoir's flow rate or pump state. ChangeLevels runs before each timed punch
 * and once after the last punch, and moves the simulation up to that time. On the way it creates
 * adjustment splits for monitoring points, which add notes, bonuses and final multipliers, and for
 * each step's level change. AfterAllPunches turns each reservoir's final value times its collected
 * multipliers into bonus points. GetProcessedData writes the per-step rows out as a CSV.
 */
using GaldaVio.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
	public static partial class CalculatedResult
	{
		static partial class ResultProcessorContainerComplex
		{
			private class WaterLevelResultProcessor : ResultProcessorBase
			{
				private ResultProcessorContainerComplex.BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
				/// <summary>
				/// Next grid minute still to process; it only grows, so each minute is simulated
				/// once across every ChangeLevels call.
				/// </summary>
				private int nextCheckLevelMinutes;
				/// <summary>
				/// Upper limit for each reservoir's level: the highest To value over all its
				/// monitoring levels, or 0 if it has none.
				/// </summary>
				private Dictionary<int, decimal> maxLevels;
				private Dictionary<int, decimal> currentLevels;
				private Dictionary<int, decimal> currentFlowRates;
				private Dictionary<int, bool> currentPumpOns;
				/// <summary>
				/// Level recorded per reservoir at each monitoring minute, used for the export
				/// columns.
				/// </summary>
				private Dictionary<int, Dictionary<int, decimal>> reservoirMonitoring;
				private Dictionary<int, Dictionary<int, ResultDetailTotal>> bonuses;
				private List<string[]> processedData;
				/// <summary>
				/// Multipliers collected from matched monitoring levels; AfterAllPunches multiplies
				/// them into the final value.
				/// </summary>
				private Dictionary<int, List<decimal>> finalMultipliers;
				private Dictionary<int, decimal?> finalValuesForMultiplying;
				/// <summary>
				/// Marks whether a reservoir has already received its zero-level penalty.
				/// </summary>
				private Dictionary<int, bool> levelMonitoredAtZeroPenaltyGivens;
				public WaterLevelResultProcessor(SplitWorking.ResultWorking result)
					: base(result)
				{ }

				public override bool ProcessorApplies
				{
					get
					{
						return (Result.CourseVariant.Course.ComplexScoringConfig.WaterLevelSettings != null);
					}
				}
				public override void InitaliseStorage()
				{
					bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
					nextCheckLevelMinutes = Result.CourseVariant.Course.ComplexScoringConfig.WaterLevelSettings.StartMinutes;
					maxLevels = new Dictionary<int, decimal>();
					currentLevels = new Dictionary<int, decimal>();
					currentFlowRates = new Dictionary<int, decimal>();
					currentPumpOns = new Dictionary<int, bool>();
					reservoirMonitoring = new Dictionary<int, Dictionary<int, decimal>>();
					bonuses = new Dictionary<int, Dictionary<int, ResultDetailTotal>>();
					processedData = new List<string[]>();
					finalMultipliers = new Dictionary<int, List<decimal>>();
					finalValuesForMultiplying = new Dictionary<int, decimal?>();
					levelMonitoredAtZeroPenaltyGivens = new Dictionary<int, bool>();
					foreach (ComplexScoringConfig.WaterLevelSettingsReservoir reservoir in Result.CourseVariant.Course.ComplexScoringConfig.WaterLevelSettings.Reservoir)
					{
						maxLevels.Add(reservoir.Number, 0);
						// Scans every level of every monitoring point to find the largest To; the
						// clamp in ChangeLevels then holds the reservoir inside this range.
						foreach (ComplexScoringConfig.WaterLevelSettingsReservoirLevelMonitoringPoint monitoringPoint in reservoir.LevelMonitoringPoint)
						{
							foreach (ComplexScoringConfig.WaterLevelSettingsReservoirLevelMonitoringPointLevel level in monitoringPoint.Level)
							{
								if (level.To > maxLevels[reservoir.Number])
								{
									maxLevels[reservoir.Number] = level.To;
								}
							}
						}
						currentLevels.Add(reservoir.Number, reservoir.StartingLevel);
						currentFlowRates.Add(reservoir.Number, reservoir.StartingFlowRate);
						currentPumpOns.Add(reservoir.Number, reservoir.StartingPumpOn);
						reservoirMonitoring.Add(reservoir.Number, new Dictionary<int, decimal>());
						bonuses.Add(reservoir.Number, new Dictionary<int, ResultDetailTotal>());
						finalMultipliers.Add(reservoir.Number, new List<decimal>());
						finalValuesForMultiplying.Add(reservoir.Number, null);
						levelMonitoredAtZeroPenaltyGivens.Add(reservoir.Number, false);
					}
				}
				public override void BeforePunch(TimeSpan? elapsedAllowForExcluded, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
				{
					base.BeforePunch(elapsedAllowForExcluded, createSplitForAdjustment);

					if (elapsedAllowForExcluded.HasValue)
					{
						ChangeLevels(elapsedAllowForExcluded.Value, createSplitForAdjustment);
					}
				}
				public override bool IsInvalid(SplitWorking split)
				{
					// Water-level scoring never rejects a split.
					return false;
				}
				public override void ProcessPunch(SplitWorking split)
				{
					// Only valid splits with a punch time change flow or pump state, and the
					// change affects only grid steps processed after this punch.
					if (split.AnyNonNullPunchTimes && (!split.Invalid))
					{
						if (split.CourseControl.ComplexScoringConfig.WaterLevelFlowControl != null)
						{
							// Additional flow controls add their Value to the current rate; the
							// others replace the rate. For example, a rate of 3 becomes 5 after an
							// additional +2 control, or becomes 2 after a replacing control with
							// Value 2.
							if (split.CourseControl.ComplexScoringConfig.WaterLevelFlowControl.Additional)
							{
								currentFlowRates[split.CourseControl.ComplexScoringConfig.WaterLevelFlowControl.ReservoirNumber] += split.CourseControl.ComplexScoringConfig.WaterLevelFlowControl.Value;
							}
							else
							{
								currentFlowRates[split.CourseControl.ComplexScoringConfig.WaterLevelFlowControl.ReservoirNumber] = split.CourseControl.ComplexScoringConfig.WaterLevelFlowControl.Value;
							}
						}
						if (split.CourseControl.ComplexScoringConfig.WaterLevelPumpControl != null)
						{
							currentPumpOns[split.CourseControl.ComplexScoringConfig.WaterLevelPumpControl.ReservoirNumber] = split.CourseControl.ComplexScoringConfig.WaterLevelPumpControl.FlowOn;
						}
					}
				}

				private void ChangeLevels(TimeSpan checkAt, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
				{
					// Whole minutes, rounded down. The cap stops TimeSpan.MaxValue from
					// AfterAllPunches overflowing the int cast.
					int checkAtMinutes = (int)Math.Floor(Math.Min(checkAt.TotalMinutes, int.MaxValue));
					while (checkAtMinutes % Result.CourseVariant.Course.ComplexScoringConfig.WaterLevelSettings.ChangeLevelMinutes != 0) checkAtMinutes--;
					// With StartMinutes 0, step 5 and EndMinutes 60, a first call at minute 15
					// handles minutes 0, 5, 10 and 15, and a later call at minute 23 handles only
					// 20.
					while ((nextCheckLevelMinutes <= checkAtMinutes) && (nextCheckLevelMinutes <= Result.CourseVariant.Course.ComplexScoringConfig.WaterLevelSettings.EndMinutes))
					{
						foreach (ComplexScoringConfig.WaterLevelSettingsReservoir reservoir in Result.CourseVariant.Course.ComplexScoringConfig.WaterLevelSettings.Reservoir)
						{
							// Array.Find returns the first match, so at most one monitoring point
							// per reservoir is handled for each minute.
							ComplexScoringConfig.WaterLevelSettingsReservoirLevelMonitoringPoint monitoringPoint = Array.Find<ComplexScoringConfig.WaterLevelSettingsReservoirLevelMonitoringPoint>(reservoir.LevelMonitoringPoint, findMonitoringPoint =>
								findMonitoringPoint.Minutes == nextCheckLevelMinutes
							);
							if (monitoringPoint != null)
							{
								// The monitoring split for a minute is requested before that
								// minute's level-change split further down.
								createSplitForAdjustment(Result, reservoir.Name + " @" + monitoringPoint.Minutes, false, delegate(SplitWorking split)
								{
									split.AddNote(currentLevels[reservoir.Number].ToString());
									if (monitoringPoint.FinalValueForMultiplying != null)
									{
										finalValuesForMultiplying[reservoir.Number] = monitoringPoint.FinalValueForMultiplying;
									}
									foreach (ComplexScoringConfig.WaterLevelSettingsReservoirLevelMonitoringPointLevel level in monitoringPoint.Level)
									{
										// Both ends of the range are inclusive, so a level equal
										// to one range's To and the next range's From matches
										// both; each match adds its note and its multiplier.
										if ((level.From <= currentLevels[reservoir.Number]) && (level.To >= currentLevels[reservoir.Number]))
										{
											split.AddNote(level.Description);
											if (level.FinalMultiplier != null)
											{
												finalMultipliers[reservoir.Number].Add(level.FinalMultiplier.Value);
											}
											// A level on the shared boundary of two ranges gets only the first
											// range's bonus, the one kept for this monitoring point.
											if (level.BonusPenaltyTimeOrPoints != null && !bonuses[reservoir.Number].ContainsKey(monitoringPoint.Minutes))
											{
												bonuses[reservoir.Number].Add(
													monitoringPoint.Minutes,
													bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, level.BonusPenaltyTimeOrPoints)
												);
											}
										}
									}
									if ((reservoir.LevelMonitoredAtZeroPenalty != null) && (currentLevels[reservoir.Number] == 0))
									{
										// The zero-level penalty is given at most once per
										// reservoir unless AllowRevisit is set, in which case it
										// repeats at every monitoring point where the level is 0.
										if (!levelMonitoredAtZeroPenaltyGivens[reservoir.Number] || reservoir.LevelMonitoredAtZeroPenalty.AllowRevisit)
										{
											if (!string.IsNullOrEmpty(reservoir.LevelMonitoredAtZeroPenalty.Note))
											{
												split.AddNote(reservoir.LevelMonitoredAtZeroPenalty.Note);
											}
											if (reservoir.LevelMonitoredAtZeroPenalty.BonusPenaltyTimeOrPoints != null)
											{
												bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, reservoir.LevelMonitoredAtZeroPenalty.BonusPenaltyTimeOrPoints);
											}
											levelMonitoredAtZeroPenaltyGivens[reservoir.Number] = true;
										}
									}
								});
								// Uses Add, so a repeated minute for the same reservoir would
								// throw. A positive step keeps minutes rising, so each key is
								// added once.
								reservoirMonitoring[reservoir.Number].Add(monitoringPoint.Minutes, currentLevels[reservoir.Number]);
							}
						}
						// No level-change split is created at EndMinutes itself, so the level seen
						// at an EndMinutes monitoring point is never changed again.
						if (nextCheckLevelMinutes != Result.CourseVariant.Course.ComplexScoringConfig.WaterLevelSettings.EndMinutes)
						{
							createSplitForAdjustment(Result, nextCheckLevelMinutes.ToString(), true, delegate(SplitWorking split)
							{
								List<string> processedDataForThisLine = new List<string>();
								processedDataForThisLine.Add(nextCheckLevelMinutes.ToString());
								foreach (ComplexScoringConfig.WaterLevelSettingsReservoir reservoir in Result.CourseVariant.Course.ComplexScoringConfig.WaterLevelSettings.Reservoir)
								{
									processedDataForThisLine.Add(string.Empty);
									processedDataForThisLine.Add(currentPumpOns[reservoir.Number] ? "ON" : "OFF");
									processedDataForThisLine.Add(currentFlowRates[reservoir.Number].ToString());
									if (currentPumpOns[reservoir.Number])
									{
										decimal pumpFlow = currentFlowRates[reservoir.Number];
										// When a points set feeds the pump, the pumped amount is
										// limited to that set's current total and charged to it as
										// penalty points. A missing total counts as 0.
										if (Result.CourseVariant.Course.ComplexScoringConfig.WaterLevelSettings.PointsSetNumberFeedFrom != null)
										{
											decimal remainingInTreasury = split.ResultDetailTotals.GetPointsTotal(Result.CourseVariant.Course.ComplexScoringConfig.WaterLevelSettings.PointsSetNumberFeedFrom.Value) ?? 0;
											// Example: flow 10 with 6 left gives the note, raises
											// the level by 6 and charges 6 penalty points.
											if (pumpFlow > remainingInTreasury)
											{
												split.AddNote("Insufficient funds");
												pumpFlow = remainingInTreasury;
											}
											new ResultDetail(split, null).AddPenaltyPoints(Result.CourseVariant.Course.ComplexScoringConfig.WaterLevelSettings.PointsSetNumberFeedFrom.Value, pumpFlow);
										}
										currentLevels[reservoir.Number] += pumpFlow;
									}
									decimal totalChange = 0;
									// Every scheduled change for this reservoir at this minute is
									// summed, so several entries for the same minute add together.
									foreach (ComplexScoringConfig.WaterLevelSettingsReservoirChange change in Array.FindAll<ComplexScoringConfig.WaterLevelSettingsReservoirChange>(reservoir.Change, findChange =>
										findChange.Minutes == nextCheckLevelMinutes
									))
									{
										totalChange += change.Value;
									}
									currentLevels[reservoir.Number] += totalChange;
									processedDataForThisLine.Add(totalChange.ToString());
									// Clamps the level into the range 0 to maxLevels after the
									// pump flow and the scheduled change have both been applied.
									if (currentLevels[reservoir.Number] < 0)
									{
										currentLevels[reservoir.Number] = 0;
									}
									if (currentLevels[reservoir.Number] > maxLevels[reservoir.Number])
									{
										currentLevels[reservoir.Number] = maxLevels[reservoir.Number];
									}
									processedDataForThisLine.Add(currentLevels[reservoir.Number].ToString());
								}

								// Each row holds the minute, then five cells per reservoir: a
								// blank, the pump state, the flow rate, the total scheduled change
								// and the new level. This matches the 1 + 5 × reservoirs width
								// used in GetProcessedData.
								processedData.Add(processedDataForThisLine.ToArray());
							});
						}
						nextCheckLevelMinutes += Result.CourseVariant.Course.ComplexScoringConfig.WaterLevelSettings.ChangeLevelMinutes;
					}
				}

				public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
				{
					base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);
					// Without MonitoringStopsAtFinish, or with no finish time, the simulation runs
					// on to EndMinutes.
					TimeSpan monitoringTo = TimeSpan.MaxValue;
					if (Result.CourseVariant.Course.ComplexScoringConfig.WaterLevelSettings.MonitoringStopsAtFinish)
					{
						TimeSpan? finishTime = getSplitTotal().FinishTime;
						if (finishTime != null)
						{
							monitoringTo = finishTime.Value;
						}
					}
					ChangeLevels(monitoringTo, createSplitForAdjustment);
					if (Result.CourseVariant.Course.ComplexScoringConfig.WaterLevelSettings.FinalValues != null)
					{
						foreach (ComplexScoringConfig.WaterLevelSettingsReservoir reservoir in Result.CourseVariant.Course.ComplexScoringConfig.WaterLevelSettings.Reservoir)
						{
							createSplitForAdjustment(Result, reservoir.Name + " " + Result.CourseVariant.Course.ComplexScoringConfig.WaterLevelSettings.FinalValues.Description, false, delegate(SplitWorking split)
							{
								// A reservoir that never passed a monitoring point with
								// FinalValueForMultiplying still gets its split, but no points are
								// added to it.
								if (finalValuesForMultiplying[reservoir.Number] != null)
								{
									decimal amount = finalValuesForMultiplying[reservoir.Number].Value;
									foreach (decimal multiplier in finalMultipliers[reservoir.Number])
									{
										// Example: final value 100 with multipliers 1.5 and 0.8
										// gives 120. Rounding to zero places with AwayFromZero
										// would turn 2.5 into 3.
										amount *= multiplier;
									}
									amount = Math.Round(amount, Result.CourseVariant.Course.ComplexScoringConfig.WaterLevelSettings.FinalValues.ResultingDecimalPlaces, MidpointRounding.AwayFromZero);
									new ResultDetail(split, null).AddBonusPoints(Result.CourseVariant.Course.ComplexScoringConfig.WaterLevelSettings.FinalValues.DestinationPointsSetNumber, amount);
								}
							});
						}
					}
				}
				public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
				{
					List<ExportColumn> result = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
					foreach (ComplexScoringConfig.WaterLevelSettingsReservoir reservoir in Result.CourseVariant.Course.ComplexScoringConfig.WaterLevelSettings.Reservoir)
					{
						foreach (ComplexScoringConfig.WaterLevelSettingsReservoirLevelMonitoringPoint monitoringPoint in reservoir.LevelMonitoringPoint)
						{
							// A monitoring minute that was never reached, for example one after
							// the finish when monitoring stops there, exports an empty level and a
							// null bonus.
							result.Add(new ExportColumnString(entry, reservoirMonitoring[reservoir.Number].ContainsKey(monitoringPoint.Minutes) ? reservoirMonitoring[reservoir.Number][monitoringPoint.Minutes].ToString() : string.Empty, reservoir.Name + " Level at " + monitoringPoint.Minutes.ToString()));
							result.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, bonuses[reservoir.Number].ContainsKey(monitoringPoint.Minutes) ? bonuses[reservoir.Number][monitoringPoint.Minutes] : null, reservoir.Name + " Bonus at " + monitoringPoint.Minutes.ToString(), false));
						}
					}
					return result.ToArray();
				}
				public override ComplexScoringProcessedDataFile[] GetProcessedData()
				{
					// One Minute column plus five per reservoir, in the same order as the rows
					// built in ChangeLevels.
					CSV waterLevelMonitoringCsv = new CSV(1 + 5 * Result.CourseVariant.Course.ComplexScoringConfig.WaterLevelSettings.Reservoir.Length);
					List<string> waterLevelMonitoringCsvTitles = new List<string>();
					waterLevelMonitoringCsvTitles.Add("Minute");
					foreach (ComplexScoringConfig.WaterLevelSettingsReservoir reservoir in Result.CourseVariant.Course.ComplexScoringConfig.WaterLevelSettings.Reservoir)
					{
						waterLevelMonitoringCsvTitles.AddRange(new string[] { string.Empty, "Pump", "Flow Team", "Flow Config", "Level " + reservoir.Number.ToString() });
					}
					waterLevelMonitoringCsv.Titles = waterLevelMonitoringCsvTitles.ToArray();
					foreach (string[] s in processedData)
					{
						waterLevelMonitoringCsv.AddLine(s);
					}

					List<ComplexScoringProcessedDataFile> results = new List<ComplexScoringProcessedDataFile>(base.GetProcessedData());
					results.Add(new ComplexScoringProcessedDataFile(waterLevelMonitoringCsv, this, Result.Entry));
					return results.ToArray();
				}
			}
		}
	}
}
