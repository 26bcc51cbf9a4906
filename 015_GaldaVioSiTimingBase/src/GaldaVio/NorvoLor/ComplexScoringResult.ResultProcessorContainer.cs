/*
 * Scores one entry's time-limited sections of a course and registers them for ranking, alongside
 * two smaller processors for a status column and an exported visited-controls list. Every
 * time-limit table is keyed by the time limit number. InitaliseStorage resets those tables and
 * starts any limit that begins automatically or from a manual value. For each punch, IsInvalid,
 * ProcessPunch and AfterPunchAdded start limits, finish them, note during-controls and
 * adjustments, and add up points. AfterAllPunches then settles limits that never finished, queues
 * rankings and totals, and ExportColumns reads the same tables back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.NorvoLor.ComplexScoringConfig;
using GaldaVio.NorvoLor.ManualValue;

namespace GaldaVio.NorvoLor
{
	public partial class ComplexScoringResult
	{
		private static partial class ResultProcessorContainer
		{
			private partial class TimeLimitResultProcessor : ResultProcessorBaseNew
			{
				/// <summary>
				/// Stands in for a missing or unbounded finish time: Int32.MaxValue seconds is
				/// about 24855 days, so the 10-day check in FinishTimeLimit never writes an elapsed
				/// note for it.
				/// </summary>
				private readonly static TimeSpan InfiniteTime = TimeSpan.FromSeconds(Int32.MaxValue);

				/// <summary>
				/// Must run before any punch, since every later method assumes these tables exist.
				/// Each finish-control entry on the course is either started at zero, started at a
				/// manual seconds value, or left unstarted. A missing manual value, or one of
				/// another type, leaves the limit unstarted.
				/// </summary>
				public override void InitaliseStorage()
				{
					timeLimitPenaltyComponent = new TimeLimitBonusOrPenaltyResultComponent();
					bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();

					// Start times per limit number; a key here means the limit has started, and
					// with no matching timesTaken key it is still running.
					startTimes = new Dictionary<int, TimeSpan>();
					bonusAccruedDuringTimeLimit = new Dictionary<int, Dictionary<int, decimal>>();
					penaltyAccruedDuringTimeLimit = new Dictionary<int, Dictionary<int, decimal>>();
					timesTaken = new Dictionary<int, TimeSpan>();
					rankingsPending = new Dictionary<int, TimeLimitFinishControlRanking>();
					rankingTimeResultComponents = new Dictionary<int, RankingTimeResultComponent>();
					timeLimitBonusOrPenalties = new Dictionary<int, List<ResultDetailBase>>();
					timeLimitDuringControls = new Dictionary<int, List<CourseControl>>();
					timeLimitAdjustmentsVisited = new List<TimeLimitAdjustmentControl>();
					slowestResultComponent = new Dictionary<int, SlowestResultComponent>();
					totalRankingTimeResultComponent = null;

					// Auto-starts are taken from finish-control entries, not start controls, so a
					// limit can run from the course start without any start punch.
					foreach (var c in Result.course.OnlyVariant.Controls)
					{
						if (c.ComplexScoringConfig.TimeLimitFinishControl != null)
						{
							foreach (var tlfc in c.ComplexScoringConfig.TimeLimitFinishControl)
							{
								if (tlfc.StartAutomatically)
								{
									StartTimeLimit(tlfc.TimeLimitNumber, TimeSpan.Zero);
								}
								else if (!string.IsNullOrEmpty(tlfc.StartManualValueName))
								{
									// The cast yields null for a value of any other type, which
									// silently leaves the limit unstarted.
									var mvSeconds = Result.entry.GetManualValue(tlfc.StartManualValueName) as ManualValueSeconds;
									if (mvSeconds != null)
									{
										StartTimeLimit(tlfc.TimeLimitNumber, mvSeconds.ValueAsTimeSpan);
									}
								}
							}
						}
					}
				}

				/// <summary>
				/// A punch on a during-control is invalid unless at least one of its listed limits
				/// is running, meaning started and not yet finished; punches on other controls are
				/// never rejected here.
				/// </summary>
				public override bool IsInvalid(ResultLine line, TeamPunch punch)
				{
					var invalid = false;

					if (punch.Control.ComplexScoringConfig.TimeLimitDuringControl != null)
					{
						var started = false;
						foreach (var tl in punch.Control.ComplexScoringConfig.TimeLimitDuringControl.TimeLimit)
						{
							if (startTimes.ContainsKey(tl.TimeLimitNumber) && !timesTaken.ContainsKey(tl.TimeLimitNumber))
							{
								started = true;
								break;
							}
						}
						// The configured InvalidMessage replaces the default "Not started" note
						// when it is non-empty.
						if (!started)
						{
							invalid = true;
							if (String.IsNullOrEmpty(punch.Control.ComplexScoringConfig.TimeLimitDuringControl.InvalidMessage))
							{
								line.AddNote("Not started");
							}
							else
							{
								line.AddNote(punch.Control.ComplexScoringConfig.TimeLimitDuringControl.InvalidMessage);
							}
						}
					}

					return invalid;
				}

				/// <summary>
				/// Invalid punches change nothing. Valid ones are handled in a fixed order: starts
				/// first, then finishes, then during-controls, then adjustments. The order matters
				/// because finishes must see the starts this same punch just applied.
				/// </summary>
				public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
				{
					if (!invalid)
					{
						// Holds the limits this punch started, so a control that both starts and
						// finishes a limit starts it instead of finishing it with a zero time.
						var startsJustApplied = new List<int>();

						if (punch.Control.ComplexScoringConfig.TimeLimitStartControl != null)
						{
							foreach (var tlsc in punch.Control.ComplexScoringConfig.TimeLimitStartControl)
							{
								var applyStart = true;
								// A limit that is already running is never restarted. A finished
								// one restarts only when the start is Repeatable, and
								// StartTimeLimit then wipes its earlier time.
								if (startTimes.ContainsKey(tlsc.TimeLimitNumber))
								{
									applyStart = false;
									if (timesTaken.ContainsKey(tlsc.TimeLimitNumber))
									{
										if (tlsc.Repeatable)
										{
											applyStart = true;
										}
										else
										{
											line.AddNote("Already finished");
										}
									}
									else
									{
										// Give prority to finish control, only add a note here if this isn't also a finish
										var isAlsoFinish = false;
										if (punch.Control.ComplexScoringConfig.TimeLimitFinishControl != null)
										{
											foreach (var tlfc in punch.Control.ComplexScoringConfig.TimeLimitFinishControl)
											{
												if (tlfc.TimeLimitNumber == tlsc.TimeLimitNumber)
												{
													isAlsoFinish = true;
													break;
												}
											}
										}
										if (!isAlsoFinish)
										{
											line.AddNote("Already started");
										}
									}
								}

								if (applyStart)
								{
									// Uses the earliest time on the team punch; a punch without a
									// time starts the limit at zero.
									StartTimeLimit(tlsc.TimeLimitNumber, MinPunchTime(punch, false) ?? TimeSpan.Zero);
									startsJustApplied.Add(tlsc.TimeLimitNumber);
								}
							}
						}

						if (punch.Control.ComplexScoringConfig.TimeLimitFinishControl != null)
						{
							foreach (var tlfc in punch.Control.ComplexScoringConfig.TimeLimitFinishControl)
							{
								// Skips finish handling for limits this punch started; for other
								// limits exactly one of three cases applies: not started, already
								// finished, or running.
								if (!startsJustApplied.Contains(tlfc.TimeLimitNumber))
								{
									if (!startTimes.ContainsKey(tlfc.TimeLimitNumber))
									{
										line.AddNote("Not started");
										// AppliesTo is a flag set, so the not-start penalty is
										// applied here only when its NotStart bit is set, and it
										// is recorded against the limit for export.
										if (tlfc.NotStartOrFinishPenalty != null && (tlfc.NotStartOrFinishPenalty.AppliesTo & NotStartOrFinishPenaltyAppliesTo.NotStart) > 0)
										{
											AddBonusOrPenalty(tlfc.TimeLimitNumber, bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(Result, line, punch.Control, tlfc.NotStartOrFinishPenalty.BonusPenaltyTimeOrPoints));
										}
									}
									else if (timesTaken.ContainsKey(tlfc.TimeLimitNumber))
									{
										line.AddNote("Already finished");
									}
									else
									{
										// Uses the latest time on the team punch; with no time at
										// all, the finish is treated as infinitely late and noted.
										var ft = MaxPunchTime(punch, false);
										if (ft == null)
										{
											ft = InfiniteTime;
											line.AddNote("Null time");
										}

										// Time taken is finish minus start; for example, a start
										// of 00:12:00 and a finish of 00:40:30 give 00:28:30.
										FinishTimeLimit(line, tlfc, ft.Value - startTimes[tlfc.TimeLimitNumber]);
										if (tlfc.NotStartOrFinishPenalty != null && tlfc.NotStartOrFinishPenalty.UseSlowest != null)
										{
											// Passes the real time taken to the slowest component
											// and keeps the returned component under the limit
											// number, overwriting any earlier one.
											slowestResultComponent[tlfc.TimeLimitNumber] = SlowestResultComponent.AddToSlowestCoordinator(Result, tlfc.TimeLimitNumber, timesTaken[tlfc.TimeLimitNumber]);
										}
									}
								}
							}
						}

						if (punch.Control.ComplexScoringConfig.TimeLimitDuringControl != null)
						{
							// So long as we're within the time limit still
							foreach (var tl in punch.Control.ComplexScoringConfig.TimeLimitDuringControl.TimeLimit)
							{
								// A during-control counts only while its limit is running, and
								// each control is counted once per run however often it is
								// punched; FinishTimeLimit compares this count with the ranking
								// requirement.
								if (startTimes.ContainsKey(tl.TimeLimitNumber) && !timesTaken.ContainsKey(tl.TimeLimitNumber))
								{
									if (!timeLimitDuringControls[tl.TimeLimitNumber].Contains(punch.Control))
									{
										timeLimitDuringControls[tl.TimeLimitNumber].Add(punch.Control);
									}
								}
							}
						}

						if (punch.Control.ComplexScoringConfig.TimeLimitAdjustmentControl != null)
						{
							// Every visit is kept, so an adjustment control punched twice
							// contributes twice in TotalAdjustments.
							timeLimitAdjustmentsVisited.Add(punch.Control.ComplexScoringConfig.TimeLimitAdjustmentControl);
						}
					}
				}

				/// <summary>
				/// Adds this line's points bonus and penalty, for each points set, to every listed
				/// limit that has accumulators. The accumulators exist from the limit's start until
				/// StartTimeLimit replaces them.
				/// </summary>
				public override void AfterPunchAdded(CourseControl courseControl, ResultLine line)
				{
					base.AfterPunchAdded(courseControl, line);

					if (courseControl.ComplexScoringConfig.TimeLimitDuringControl != null && Result.course.ComplexScoringConfig.PointsSettings != null)
					{
						foreach (var ps in Result.course.ComplexScoringConfig.PointsSettings)
						{
							foreach (var tl in courseControl.ComplexScoringConfig.TimeLimitDuringControl.TimeLimit)
							{
								if (bonusAccruedDuringTimeLimit.ContainsKey(tl.TimeLimitNumber))
								{
									var bonusAccruedDTL = bonusAccruedDuringTimeLimit[tl.TimeLimitNumber];
									var psn = ps.PointsSetNumber;
									// The indexer assumes the points set number was seeded with
									// zero in StartTimeLimit; a null bonus counts as zero.
									bonusAccruedDTL[psn] = bonusAccruedDTL[psn] + (line.ResultDetail.GetPointsBonus(psn) ?? 0);
								}
								if (penaltyAccruedDuringTimeLimit.ContainsKey(tl.TimeLimitNumber))
								{
									var penaltyAccruedDTL = penaltyAccruedDuringTimeLimit[tl.TimeLimitNumber];
									var psn = ps.PointsSetNumber;
									penaltyAccruedDTL[psn] = penaltyAccruedDTL[psn] + (line.ResultDetail.GetPointsPenalty(psn) ?? 0);
								}
							}
						}
					}
				}

				/// <summary>
				/// Starting a limit that already has a start first discards its start,
				/// accumulators, during-controls, time taken and pending ranking. This lets a
				/// repeatable start begin a clean run, and it keeps the Add calls below from
				/// throwing on duplicate keys.
				/// </summary>
				private void StartTimeLimit(int timeLimitNumber, TimeSpan startTime)
				{
					if (startTimes.ContainsKey(timeLimitNumber))
					{
						startTimes.Remove(timeLimitNumber);
						bonusAccruedDuringTimeLimit.Remove(timeLimitNumber);
						penaltyAccruedDuringTimeLimit.Remove(timeLimitNumber);
						timeLimitDuringControls.Remove(timeLimitNumber);
						timesTaken.Remove(timeLimitNumber);
						rankingsPending.Remove(timeLimitNumber);
					}
					startTimes.Add(timeLimitNumber, startTime);
					bonusAccruedDuringTimeLimit.Add(timeLimitNumber, new Dictionary<int, decimal>());
					penaltyAccruedDuringTimeLimit.Add(timeLimitNumber, new Dictionary<int, decimal>());
					timeLimitDuringControls.Add(timeLimitNumber, new List<CourseControl>());
					// Seeds a zero bonus and penalty for every points set, so the accumulators in
					// AfterPunchAdded and the delegate in FinishTimeLimit can read any configured
					// set.
					if (Result.course.ComplexScoringConfig.PointsSettings != null)
					{
						foreach (var ps in Result.course.ComplexScoringConfig.PointsSettings)
						{
							bonusAccruedDuringTimeLimit[timeLimitNumber].Add(ps.PointsSetNumber, 0);
							penaltyAccruedDuringTimeLimit[timeLimitNumber].Add(ps.PointsSetNumber, 0);
						}
					}
				}

				/// <summary>
				/// Records the time taken, which throws if the limit already has one. It then
				/// writes the elapsed-time note, applies limit bonuses or penalties and any
				/// RalriTro penalty, and may queue a ranking.
				/// </summary>
				private void FinishTimeLimit(ResultLine line, TimeLimitFinishControl timeLimitFinish, TimeSpan timeTaken)
				{
					timesTaken.Add(timeLimitFinish.TimeLimitNumber, timeTaken);
					if (timeTaken.Days < 10) // Maximum TimeSpan value is 10675199 days
					{
						if (!String.IsNullOrEmpty(timeLimitFinish.Label))
						{
							line.AddNote(Result.course.Event.CombinedEvent.
								FormatTimespanElapsed(timeTaken) + " " + timeLimitFinish.Label);
						}
						else
						{
							line.AddNote(Result.course.Event.CombinedEvent.FormatTimespanElapsed(timeTaken));
						}
					}

					if (timeLimitFinish.TimeLimit != null)
					{
						if (timeLimitFinish.TimeLimitBonusOrPenalty != null && timeLimitFinish.TimeLimitBonusOrPenalty.Length > 0)
						{
							// The delegate reports the points gathered during this limit for one
							// points set: bonus minus penalty, or bonus alone when bonusOnly is
							// true. For example, a bonus of 10 and a penalty of 3 give 7, or 10
							// when bonusOnly is set.
							AddBonusOrPenalty(timeLimitFinish.TimeLimitNumber, timeLimitPenaltyComponent.ApplyBonusesOrPenalties(Result, line,
								timeLimitFinish.TimeLimitBonusOrPenalty, timeTaken, timeLimitFinish.TimeLimit.Value,
								delegate(int pointsSetNumber, bool bonusOnly)
							{
								var bon = bonusAccruedDuringTimeLimit[timeLimitFinish.TimeLimitNumber][pointsSetNumber];
								if (!bonusOnly)
								{
									bon = bon - penaltyAccruedDuringTimeLimit[timeLimitFinish.TimeLimitNumber][pointsSetNumber];
								}
								return bon;
							}));
						}

						if (timeLimitFinish.RalriTroPenalty != null)
						{
							if (timeTaken > timeLimitFinish.TimeLimit.Value)
							{
								// The penalty is the overrun scaled by PenaltyFactor; for example,
								// a 30-minute limit taken in 32 minutes with factor 2 gives 120 s
								// × 2 = 240 s of penalty time.
								var pen = TimeSpan.FromSeconds((timeTaken - timeLimitFinish.TimeLimit.Value).TotalSeconds *
									timeLimitFinish.RalriTroPenalty.PenaltyFactor);
								new ResultDetail(Result, line).AddPenaltyTime(pen);
							}
						}
					}

					// Ranking is only queued when enough distinct during-controls were visited in
					// this run; the ranking itself is registered in AfterAllPunches.
					if (timeLimitFinish.Ranking != null
						&& timeLimitDuringControls[timeLimitFinish.TimeLimitNumber].Count >= timeLimitFinish.Ranking.NumberDuringControlsRequired)
					{
						// A repeatable start clears any pending ranking for the limit, so a
						// second finish does not rank the same limit twice.
						rankingsPending.Add(timeLimitFinish.TimeLimitNumber, timeLimitFinish.Ranking);
						line.AddNote("Ranked later");
					}
				}

				/// <summary>
				/// Gathers all bonus or penalty details per limit, so the export can show one
				/// combined total for each limit.
				/// </summary>
				private void AddBonusOrPenalty(int timeLimitNumber, ResultDetailBase bonusOrPen)
				{
					if (!timeLimitBonusOrPenalties.ContainsKey(timeLimitNumber))
					{
						timeLimitBonusOrPenalties.Add(timeLimitNumber, new List<ResultDetailBase>());
					}
					timeLimitBonusOrPenalties[timeLimitNumber].Add(bonusOrPen);
				}

				/// <summary>
				/// Runs once after every punch. It first settles each finish-control entry whose
				/// limit has no time taken, then registers pending rankings, then the optional
				/// total across several limits.
				/// </summary>
				public override void AfterAllPunches()
				{
					foreach (var c in Result.course.OnlyVariant.Controls)
					{
						if (c.ComplexScoringConfig.TimeLimitFinishControl != null)
						{
							foreach (var tlfc in c.ComplexScoringConfig.TimeLimitFinishControl)
							{
								if (!timesTaken.ContainsKey(tlfc.TimeLimitNumber))
								{
									// Created lazily and shared by the fallback-finish and penalty
									// branches, so each unfinished entry adds at most one extra
									// result line.
									ResultLine notFinishedLine = null;

									if (startTimes.ContainsKey(tlfc.TimeLimitNumber))
									{
										TimeSpan? lsec = null;
										switch (tlfc.NotFinish)
										{
											// Uses the entry's overall finish time, so the limit
											// is closed when the course is finished.
											case TimeLimitNotFinishType.FinishTime:
												lsec = Result.finishTime;
												break;
											case TimeLimitNotFinishType.CloseTime:
												// Ralritro close time takes priority over
												// the course time limit. If neither is set, lsec
												// stays null and no time is recorded.
												if (Result.course.ComplexScoringConfig.RalriTroSettings != null)
												{
													lsec = Result.course.ComplexScoringConfig.RalriTroSettings.Close;
												}
												else if (Result.course.ComplexScoringConfig.CourseTimeLimitSettings != null)
												{
													lsec = Result.course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimit;
												}
												break;
											case TimeLimitNotFinishType.Infinite:
												lsec = InfiniteTime;
												break;
											case TimeLimitNotFinishType.SpecifiedTimeTaken:
												// Adding the start here cancels out in
												// FinishTimeLimit; for example, a start of 00:10:00
												// and a specified time of 00:45:00 give lsec
												// 00:55:00 and a time taken of 00:45:00.
												lsec = startTimes[tlfc.TimeLimitNumber] + tlfc.NotFinishSpecifiedTime;
												break;
											case TimeLimitNotFinishType.None:
											default:
												break;
										}

										if (lsec != null)
										{
											if (notFinishedLine == null)
											{
												notFinishedLine = CreateNotFinishedResultLine(c);
											}
											FinishTimeLimit(notFinishedLine, tlfc, lsec.Value - startTimes[tlfc.TimeLimitNumber]);
										}
									}

									if (tlfc.NotStartOrFinishPenalty != null)
									{
										var apply = false;
										// NotStartAndNotFinish applies whether or not the limit
										// started, while NotFinish below applies only to started
										// limits.
										if ((tlfc.NotStartOrFinishPenalty.AppliesTo & NotStartOrFinishPenaltyAppliesTo.NotStartAndNotFinish) > 0)
										{
											apply = true;
										}
										if ((tlfc.NotStartOrFinishPenalty.AppliesTo & NotStartOrFinishPenaltyAppliesTo.NotFinish) > 0
											&& startTimes.ContainsKey(tlfc.TimeLimitNumber))
										{
											apply = true;
										}

										if (apply)
										{
											if (tlfc.NotStartOrFinishPenalty.BonusPenaltyTimeOrPoints != null)
											{
												if (notFinishedLine == null)
												{
													notFinishedLine = CreateNotFinishedResultLine(c);
												}
												AddBonusOrPenalty(tlfc.TimeLimitNumber, bonusPenaltyTimeOrPointsResultComponent.
													ProcessPunch(Result, notFinishedLine, c, tlfc.NotStartOrFinishPenalty.BonusPenaltyTimeOrPoints));
											}

											// A fallback finish above has already set a time
											// taken, so the slowest rule only applies when
											// NotFinish produced no time, for example with None,
											// or with CloseTime and neither setting present.
											if (tlfc.NotStartOrFinishPenalty.UseSlowest != null && !timesTaken.ContainsKey(tlfc.TimeLimitNumber))
											{
												if (notFinishedLine == null)
												{
													notFinishedLine = CreateNotFinishedResultLine(c);
												}
												notFinishedLine.AddNote("Slowest ranked later");
												// Registers with a null time, so this entry is
												// marked as having no time of its own, and keeps the
												// returned component under the limit number.
												var slow = SlowestResultComponent.AddToSlowestCoordinator(Result, tlfc.TimeLimitNumber, null);
												slowestResultComponent.Add(tlfc.TimeLimitNumber, slow);
												// When the component calls this with a slowest time,
												// it builds a separate "Slowest" line, finishes the
												// limit with that time, and adds the line to the
												// result.
												slow.AddApplySlowest(delegate(TimeSpan slowest)
												{
													var toAddLine = new ResultLine(Result, null);
													toAddLine.DescriptionForNoPunch = "Slowest";
													FinishTimeLimit(toAddLine, tlfc, slowest);
													Result.AddLine(toAddLine);
												});
											}
										}
									}

									if (notFinishedLine != null) { Result.AddLine(notFinishedLine); }
								}
							}
						}
					}

					foreach (var tln in rankingsPending.Keys)
					{
						// Adjustments change only the time sent for ranking; timesTaken keeps the
						// raw time, and the export shows both.
						var time = timesTaken[tln] + TotalAdjustments(tln);
						rankingTimeResultComponents.Add(tln,
							RankingTimeResultComponent.AddToRankingCoordinator(Result, "Time Limit " + tln, rankingsPending[tln].RankingTime, time, null));
					}

					if (Result.course.ComplexScoringConfig.TimeLimitTotal != null)
					{
						// The total is only produced when every listed limit has a time taken; for
						// example, 10 and 12 minutes give 22 minutes, but one missing limit means
						// no total line and no ranking.
						var allFound = true;
						var timeTot = TimeSpan.Zero;
						foreach (var tln in Result.course.ComplexScoringConfig.TimeLimitTotal.TimeLimitNumber)
						{
							if (!timesTaken.ContainsKey(tln)) { allFound = false; }
							else { timeTot += timesTaken[tln]; }
						}

						if (allFound)
						{
							var tl = new ResultLine(Result, null);
							tl.DescriptionForNoPunch = Result.course.ComplexScoringConfig.TimeLimitTotal.Description;
							totalRankingTimeResultComponent = RankingTimeResultComponent.AddToRankingCoordinator(Result,
								Result.course.ComplexScoringConfig.TimeLimitTotal.Description,
								Result.course.ComplexScoringConfig.TimeLimitTotal.RankingTime, timeTot, null);
							tl.AddNote("Ranked later");
							Result.AddLine(tl);
						}
					}
				}

				/// <summary>
				/// Penalty adjustments add their time and the others subtract it; for example, one
				/// 60 s penalty visit and one 30 s non-penalty visit give +30 s.
				/// </summary>
				private TimeSpan TotalAdjustments(int timeLimitNumber)
				{
					var totAdj = TimeSpan.Zero;
					foreach (var tl in timeLimitAdjustmentsVisited)
					{
						if (tl.TimeLimitNumber == timeLimitNumber)
						{
							if (tl.TimeControl.IsPenalty)
							{
								totAdj += tl.TimeControl.Time;
							}
							else
							{
								totAdj -= tl.TimeControl.Time;
							}
						}
					}
					return totAdj;
				}

				/// <summary>
				/// Builds a line with no punch, described by the control's short name and marked
				/// "Not finished"; callers add it to the result.
				/// </summary>
				private ResultLine CreateNotFinishedResultLine(CourseControl control)
				{
					var line = new ResultLine(Result, null);
					line.DescriptionForNoPunch = Result.course.Event.ControlNamingModel.CourseControlNameShort(control);
					line.AddNote("Not finished");
					return line;
				}

				/// <summary>
				/// Columns depend only on course configuration, so every entry on the course gets
				/// the same set, with empty values where this entry lacks data.
				/// </summary>
				public override ExportColumn[] ExportColumns
				{
					get
					{
						var exportColumns = new List<ExportColumn>(base.ExportColumns);

						var timeLimits = new List<int>();
						var timeLimitsCumulative = new List<int>();
						var timeLimitRanking = new List<int>();
						var timeLimitBonusOrPenalty = new List<int>();
						var timeLimitAdjustments = new List<int>();
						foreach (var tl in Result.course.OnlyVariant.Controls)
						{
							if (tl.ComplexScoringConfig.TimeLimitStartControl != null)
							{
								foreach (var tlsc in tl.ComplexScoringConfig.TimeLimitStartControl)
								{
									if (!timeLimits.Contains(tlsc.TimeLimitNumber)) { timeLimits.Add(tlsc.TimeLimitNumber); }
									// A limit with any Repeatable start is treated as cumulative
									// and gets no elapsed-time columns, since a restart replaces
									// its time taken.
									if (tlsc.Repeatable && !timeLimitsCumulative.Contains(tlsc.TimeLimitNumber)) { timeLimitsCumulative.Add(tlsc.TimeLimitNumber); }
								}
							}

							if (tl.ComplexScoringConfig.TimeLimitFinishControl != null)
							{
								foreach (var tlfc in tl.ComplexScoringConfig.TimeLimitFinishControl)
								{
									if (!timeLimits.Contains(tlfc.TimeLimitNumber)) { timeLimits.Add(tlfc.TimeLimitNumber); }
									if (tlfc.Ranking != null && !timeLimitRanking.Contains(tlfc.TimeLimitNumber)) { timeLimitRanking.Add(tlfc.TimeLimitNumber); }

									// A limit gets a bonus/penalty column if it has both a
									// TimeLimit and bonus-or-penalty settings, or a
									// not-start-or-finish penalty; the Contains checks keep each
									// limit number to one entry.
									if (tlfc.TimeLimit != null && tlfc.TimeLimitBonusOrPenalty != null && !timeLimitBonusOrPenalty.Contains(tlfc.TimeLimitNumber)) { timeLimitBonusOrPenalty.Add(tlfc.TimeLimitNumber); }
									if (tlfc.NotStartOrFinishPenalty != null && !timeLimitBonusOrPenalty.Contains(tlfc.TimeLimitNumber)) { timeLimitBonusOrPenalty.Add(tlfc.TimeLimitNumber); }
								}
							}

							if (tl.ComplexScoringConfig.TimeLimitAdjustmentControl != null && !timeLimitAdjustments.Contains(tl.ComplexScoringConfig.TimeLimitAdjustmentControl.TimeLimitNumber))
							{
								timeLimitAdjustments.Add(tl.ComplexScoringConfig.TimeLimitAdjustmentControl.TimeLimitNumber);
							}
						}

						var timeLimitsArr = timeLimits.ToArray();
						// Sorting fixes the column order by limit number, whatever order the
						// controls list them in.
						Array.Sort(timeLimitsArr);
						foreach (var tl in timeLimitsArr)
						{
							if (!timeLimitsCumulative.Contains(tl))
							{
								exportColumns.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, timesTaken.ContainsKey(tl) ? timesTaken[tl] : (TimeSpan?)null, "Time Limit " + tl));
								if (timeLimitAdjustments.Contains(tl))
								{
									exportColumns.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, TotalAdjustments(tl), "Time Limit Adjustments" + tl));
									exportColumns.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete,
										timesTaken.ContainsKey(tl) ? timesTaken[tl] + TotalAdjustments(tl) : (TimeSpan?)null, "Time Limit Adjusted " + tl));
								}
							}

							if (timeLimitRanking.Contains(tl))
							{
								// Position and bonus come from the ranking component registered in
								// AfterAllPunches, and are null when this entry was never queued
								// for ranking.
								exportColumns.Add(new ExportColumnPosition(Result.entryConcrete, rankingTimeResultComponents.ContainsKey(tl) ? rankingTimeResultComponents[tl].Position : null, "Time Limit Ranking Pos " + tl));
								exportColumns.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, rankingTimeResultComponents.ContainsKey(tl) ? rankingTimeResultComponents[tl].Bonus : null, "Time Limit Ranking Bonus " + tl));
							}

							if (timeLimitBonusOrPenalty.Contains(tl))
							{
								// Combines every bonus or penalty detail recorded for the limit
								// into one total.
								exportColumns.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, timeLimitBonusOrPenalties.ContainsKey(tl) ? new ResultDetailTotal(Result, timeLimitBonusOrPenalties[tl].ToArray()) : null, "Time Limit Bonus Penalty " + tl));
							}
						}

						// These three columns appear whenever a total is configured, and they are
						// null when some listed limit was unfinished.
						if (Result.course.ComplexScoringConfig.TimeLimitTotal != null)
						{
							exportColumns.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, totalRankingTimeResultComponent != null ? totalRankingTimeResultComponent.TimeTaken : (TimeSpan?)null, "Time Limit Total Time"));
							exportColumns.Add(new ExportColumnPosition(Result.entryConcrete, totalRankingTimeResultComponent != null ? totalRankingTimeResultComponent.Position : null, "Time Limit Total Position"));
							exportColumns.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, totalRankingTimeResultComponent != null ? totalRankingTimeResultComponent.Bonus : null, "Time Limit Total Bonus"));
						}

						return exportColumns.ToArray();
					}
				}
			}

			/// <summary>
			/// Never affects scoring; it only adds the entry's status to the export and the printed
			/// footer when ShowStatus is configured.
			/// </summary>
			private class ShowStatusResultProcessor : ResultProcessorBaseOld
			{
				public ShowStatusResultProcessor(ComplexScoringResult result) : base(result) { }

				public override bool ProcessorApplies
				{
					get
					{
						return (Result.course.ComplexScoringConfig.ShowStatus != null);
					}
				}

				/// <summary>
				/// Returns false for every punch.
				/// </summary>
				public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
				{
					return false;
				}

				/// <summary>
				/// Joins the disqualification reasons with single spaces, or returns "OK" when the
				/// result is not disqualified.
				/// </summary>
				public string StatusToString()
				{
					if (Result.Disqualified)
					{
						return String.Join(" ", Result.DisqReasons);
					}
					else
					{
						return "OK";
					}
				}

				public override ExportColumn[] ExportColumns
				{
					get
					{
						var ec = new List<ExportColumn>(base.ExportColumns);
						ec.Add(new ExportColumnString(Result.entryConcrete, StatusToString(), "Status"));
						return ec.ToArray();
					}
				}

				public override string[][] PrintFooter
				{
					get
					{
						var pf = new List<string[]>(base.PrintFooter);
						pf.Add(new string[] { "Status", StatusToString() });
						return pf.ToArray();
					}
				}
			}

			private partial class ExportControlsVisitedResultProcessor : ResultProcessorBaseNew
			{
				private List<string> controlsVisited;

				public ExportControlsVisitedResultProcessor(ComplexScoringResult result) : base(result) { }

				/// <summary>
				/// The processor is active only when ExportControlsVisited is configured.
				/// </summary>
				public override bool ProcessorApplies
				{
					get
					{
						return Result.course.ComplexScoringConfig.ExportControlsVisited != null;
					}
				}

				/// <summary>
				/// Each call starts a new, empty list.
				/// </summary>
				public override void InitaliseStorage()
				{
					controlsVisited = new List<string>();
				}

				/// <summary>
				/// Never marks a punch invalid.
				/// </summary>
				public override bool IsInvalid(ResultLine line, TeamPunch punch)
				{
					return false;
				}
			}
		}
	}
}
