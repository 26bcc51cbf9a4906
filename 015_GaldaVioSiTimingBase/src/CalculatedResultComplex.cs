/*
 * Implements several scoring components used while processing results under a complex scoring
 * configuration. Joint-venture results are sorted by time of day and grouped into teams punching
 * together within a time window. Each group is written out as a CSV row and turned into per-split
 * adjustment notes and penalties. Points bands add up points from controls whose open band covers
 * a punch time, and compulsory controls count visits so a later check can add an adjustment for
 * controls visited too few times or a finish over the maximum. Pre-points keep per-team and
 * per-card registrations with optional expiry times, which later punches test as requirements or
 * prohibitions and may clear, and multiplier ranges map an amount to the first range containing
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.GPS;
using GaldaVio.SiTimingBase.ComplexScoringConfig;

namespace GaldaVio.SiTimingBase
{
	/// <summary>
	/// Utility to process the results.
	/// </summary>
	public static partial class CalculatedResult
	{
		#region ResultProcessorContainerComplex

		private static partial class ResultProcessorContainerComplex 
		{
			#region JointVentureResult

			private partial class JointVentureResultComponent : ResultComponentCoordinatedBase
			{

				private partial class JointVentureResultSet : ResultCoordinator.ResultCoordinatorItemBase<JointVentureResultComponent>
				{
					/// <summary>
					/// Groups results into joint ventures, records each group as a row for
					/// GetProcessedData, and then requests one adjustment split per result, whose
					/// delegate adds the notes and penalties. Sorting first matters: the grouping
					/// compares each result only with the first member of the current group, so it
					/// relies on ascending times.
					/// </summary>
					protected override void Coordinate(CreateSplitForAdjustmentDelegate createSplitForAdjustment, JointVentureResultComponent[] results)
					{
						Array.Sort(results, (x, y) => CommonFunctions.CompareTimes(x.timeOfDay, y.timeOfDay));
						
						// byEntry keeps each entry's results in sorted time order, so the
						// per-entry pass below sees them in that same order.
						Dictionary<EntryEvent, List<JointVentureResultComponent>> byEntry = [];
						List<JointVentureResultComponent[]> byJoint = [];
						List<JointVentureResultComponent> jv = [];

						// A group is closed before adding the current result when the result has
						// no time, the group already holds NumberOtherTeamsInJV.Number + 1
						// members, or the result is later than the group's first time plus
						// TimeWindow. Example with a 2-minute window and one other team: 10:00 and
						// 10:01 share a group, 10:01:30 starts a new one because the group is
						// full, and 10:05 starts another because it is past 10:01:30 plus 2
						// minutes.
						foreach (JointVentureResultComponent result in results)
						{
							if (!byEntry.ContainsKey(result.ConcreteEntry))
							{
								byEntry.Add(result.ConcreteEntry, []);
							}
							byEntry[result.ConcreteEntry].Add(result);

							if (!result.timeOfDay.HasValue ||
								jv.Count == jvSettings.NumberOtherTeamsInJV.Number + 1 ||
								(jv.Count > 0 && result.timeOfDay.Value > jv[0].timeOfDay!.Value.Add(jvSettings.TimeWindow)))
							{
								// has to be here
								byJoint.Add([.. jv]);
								jv.Clear();
							}
							jv.Add(result);

						}

						// The last open group is never closed inside the loop, so it is added
						// here.
						byJoint.Add([.. jv]);

						// Each group becomes one CSV row of legend and time pairs, and every
						// member records every other member as a partner in jvWith; a group of
						// three gives each member two partners and a row of six cells.
						foreach (JointVentureResultComponent[] byJ in byJoint)
						{
							List<string> processedDataRow = [];
							foreach (JointVentureResultComponent result in byJ)
							{
								processedDataRow.Add(EntryLegend(result.ConcreteEntry));
								processedDataRow.Add(TimeFunctions.TimeSpanToTime(result.timeOfDay, "HH:MM:SS", false));

								foreach (JointVentureResultComponent jvResult in byJ)
								{
									if (jvResult != result)
									{
										result.jvWith.Add(jvResult.ConcreteEntry);
									}
								}
							}

							processedDataRows.Add([.. processedDataRow]);
						}

						
						// jvsWithFullList is created per entry and shared by all of that entry's
						// delegates, so each delegate adds to the counts left by earlier ones when
						// it runs, counting how often this entry has teamed with each other entry.
						foreach (EntryEvent entry in byEntry.Keys)
						{
							SplitWorking.AdjustmentDelegate? adjustment = null;
							Dictionary<EntryEvent, int> jvsWithFullList = [];

							foreach (JointVentureResultComponent result in byEntry[entry])
							{
								// adjustment is always null here, so a new delegate capturing this
								// result is built for each call.
								createSplitForAdjustment.Invoke(result.Result, result.legend, false, adjustment ?? ((SplitWorking split) =>
									{
										if (result.jvWith.Count > 0)
										{
											split.AddNote($"{jvSettings.Description} with: {CommonFunctions.GenericJoin(", ", [.. result.jvWith], jvWith => EntryLegend(jvWith))}");
										}
										// A group smaller than NumberOtherTeamsInJV.Number + 1
										// gets a note and, if configured, the shortfall penalty;
										// with Number 2, a result with only one partner is short.
										if (result.jvWith.Count < jvSettings.NumberOtherTeamsInJV.Number)
										{
											split.AddNote($"Fewer than {jvSettings.NumberOtherTeamsInJV.Number + 1} in {jvSettings.Description}!");
											if (jvSettings.NumberOtherTeamsInJV.BonusPenaltyTimeOrPoints != null)
											{
												_ = bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, jvSettings.NumberOtherTeamsInJV.BonusPenaltyTimeOrPoints);
											}
										}

										foreach (EntryEvent jv in result.jvWith)
										{
											if (!jvsWithFullList.ContainsKey(jv))
											{
												jvsWithFullList.Add(jv, 0);
											}
											jvsWithFullList[jv]++;

											// The per-partner penalty applies on each pairing once
											// the count passes the limit: with a maximum of 1, the
											// second and later joint ventures with the same entry
											// are penalised.
											if (jvSettings.MaxNumberJVWithEachOtherTeam != null && jvsWithFullList[jv] > jvSettings.MaxNumberJVWithEachOtherTeam.Number)
											{
												split.AddNote($"More than {jvSettings.MaxNumberJVWithEachOtherTeam} {jvSettings.Description}!");
												if (jvSettings.MaxNumberJVWithEachOtherTeam.BonusPenaltyTimeOrPoints != null)
												{
													_ = bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, jvSettings.MaxNumberJVWithEachOtherTeam.BonusPenaltyTimeOrPoints);
												}
											}
										}
									}));
							}
						}
					}

					/// <summary>
					/// Sizes the CSV by the longest row because groups differ in size; shorter rows
					/// are added as partial lines.
					/// </summary>
					public CSV GetProcessedData()
					{
						int columns = 0;
						foreach (string[] row in processedDataRows)
						{
							columns = Math.Max(columns, row.Length);
						}

						CSV csv = new(columns);
						foreach (string[] row in processedDataRows)
						{
							csv.AddPartLine(row);
						}
						return csv;
					}
				}

			}

			#endregion JointVentureResult

			#region PointsBandControlResult

			/// <summary>
			/// Evaluates points-band controls, where each band has an open band tested at the punch
			/// time and only controls in open bands count. The offset given to SetOffSet is held by
			/// the open-band component and is used for the "Not started" check and the elapsed-time
			/// note.
			/// </summary>
			private class PointsBandControlResultComponent : ResultComponentBase
			{
				private OpenBandResultComponent openBandComponent = new();
				private PointsControlResultComponent pointsControlComponent = new();

				public void SetOffSet(TimeSpan offset)
				{
					openBandComponent.SetOffset(offset);
				}

				/// <summary>
				/// Checks every points control of every band open at the punch time and does not
				/// stop at the first invalid one, so each inner IsInvalid call still runs.
				/// </summary>
				public bool IsInvalid(SplitWorking split, PointsBandControls pointsBandControls)
				{
					bool isInvalid = false;

					foreach (PointsBandControl pointsBand in pointsBandControls.PointsBandControl)
					{
						if (openBandComponent.IsOpen(pointsBand.OpenBand, split.PunchTime(), split.PunchTime()) &&
							pointsBand.PointsControl != null && pointsBand.PointsControl.Length > 0)
						{
							foreach (PointsControl pointsControl in pointsBand.PointsControl)
							{
								if (pointsControlComponent.IsInvalid(split, pointsControl))
								{
									isInvalid = true;
								}
							}
						}
					}

					return isInvalid;
				}

				/// <summary>
				/// Stops with a note when the punch has no time, or when the bands require an
				/// offset and none has been set; otherwise, with an offset required, it notes the
				/// elapsed time since the offset before processing the controls in open bands.
				/// </summary>
				public void ProcessPunch(SplitWorking split, PointsBandControls pointsBandControls)
				{
					if (!split.PunchTime().HasValue)
					{
						split.AddNote("Null punch time");
						return;
					}

					if (pointsBandControls.RequireOffset && openBandComponent.Offset == null)
					{
						split.AddNote("Not started");
						return;
					}

					if (pointsBandControls.RequireOffset)
					{
						split.AddNote(split.Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, split.PunchTime()!.Value - openBandComponent.Offset!.Value));
					}

					foreach (PointsBandControl pointsBand in pointsBandControls.PointsBandControl)
					{
						if (openBandComponent.IsOpen(pointsBand.OpenBand, split.PunchTime(), split.PunchTime()) &&
							pointsBand.PointsControl != null && pointsBand.PointsControl.Length > 0)
						{
							foreach (PointsControl pointsControl in pointsBand.PointsControl)
							{
								_ = pointsControlComponent.ProcessPunch(split, pointsControl);
							}

						}
					}

				}

				/// <summary>
				/// Sums Points of controls in open bands whose PointsSetNumber matches; e.g. open
				/// bands holding set 1 controls worth 10 and 5 plus a set 2 control worth 3 give 15
				/// for set 1. Returns 0 when no band is open.
				/// </summary>
				public decimal PointsValue(SplitWorking.ResultWorking result, TimeSpan punchTime, PointsBandControls pointsBandControls, int pointsSetNumber)
				{
					decimal points = 0;
					foreach (PointsBandControl pointsBand in pointsBandControls.PointsBandControl)
					{
						if (openBandComponent.IsOpen(pointsBand.OpenBand, punchTime, punchTime) &&
							pointsBand.PointsControl != null && pointsBand.PointsControl.Length > 0)
						{
							foreach (PointsControl pointsControl in pointsBand.PointsControl)
							{
								if (pointsControl.PointsSetNumber == pointsSetNumber)
								{
									points += pointsControl.Points;
								}
							}
						}
					}
					return points;
				}
			}

			#endregion PointsBandControlResult

			#region PrePointResult

			/// <summary>
			/// Tracks pre-points registered by punches, either for the whole entry or for each
			/// card, each with an expiry time where null means it never expires. Registrations,
			/// requirement and prohibition checks and clears all act on the same two maps, so the
			/// order of calls decides the outcome.
			/// </summary>
			private class PrePointResultComponent : ResultComponentBase
			{
				private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent = new();
				private OpenBandResultComponent openBandResultComponent = new();
				private TimeBandControlResultCompenent timeBandControlResultCompenent = new();

				private Dictionary<string, TimeSpan?> prePointsVisitedEntry = [];
				private Dictionary<PunchCompetitor, Dictionary<string, TimeSpan?>> prePointsVisitedComp = [];

				private List<ResultDetailBase> penalties = [];

				/// <summary>
				/// Every competitor that later appears in compsPunched must be given here, since
				/// the per-card lookups index prePointsVisitedComp directly and throw for an
				/// unknown competitor.
				/// </summary>
				public PrePointResultComponent(PunchCompetitor[] allComps)
				{
					foreach (PunchCompetitor comp in allComps)
					{
						prePointsVisitedComp.Add(comp, []);
					}
				}

				#region PrePointRequired

				/// <summary>
				/// For a per-card pre-point, isAnyCompsPunched selects whether one punching card or
				/// all punching cards must hold it unexpired; with no cards the any-mode gives
				/// false and the all-mode true. Otherwise the entry-wide map decides. Callers here
				/// always pass false.
				/// </summary>
				private bool GotPrePoint(ComplexScoringConfig.PrePointControl ppc, PunchCompetitor[] compsPunched, TimeSpan? timeAt, bool isAnyCompsPunched)
				{
					if (ppc.PerCard)
					{
						if (isAnyCompsPunched)
						{
							foreach (PunchCompetitor comp in compsPunched)
							{
								if (prePointsVisitedComp[comp].ContainsKey(ppc.PrePointName) &&
									PrePointNotExpired(prePointsVisitedComp[comp][ppc.PrePointName], timeAt))
								{
									return true;
								}
							}
							return false;
						}
						else
						{
							foreach (PunchCompetitor comp in compsPunched)
							{
								if (!prePointsVisitedComp[comp].ContainsKey(ppc.PrePointName) ||
									!PrePointNotExpired(prePointsVisitedComp[comp][ppc.PrePointName], timeAt))
								{
									return false;
								}
							}
							return true;
						}
					}

					if (!prePointsVisitedEntry.ContainsKey(ppc.PrePointName) ||
						!PrePointNotExpired(prePointsVisitedEntry[ppc.PrePointName], timeAt))
					{
						return false;
					}

					return true;
				}

				/// <summary>
				/// Example: an expiry of 10:30 tested at 10:30 is still valid, while at 10:31 it is
				/// not.
				/// </summary>
				private bool PrePointNotExpired(TimeSpan? timeExpiry, TimeSpan? timeTested)
				{
					if (timeExpiry == null)
					{
						return true;
					}
					if (timeTested == null)
					{
						return false;
					}

					// not expired happens _if_ timeExpiry is higher or equal to timeTesed (i.e. time is _before_ the time expiry)
					return timeExpiry.Value >= timeTested.Value;
				}

				/// <summary>
				/// Sets are alternatives: the first set whose controls are all held is returned, so
				/// the order of prePointSets decides which set later actions use. A set with no
				/// controls counts as complete.
				/// </summary>
				private PrePointSet? PrePointSetComplete(PrePointSet[] prePointSets, PunchCompetitor[] compsPunched, TimeSpan? timeAt)
				{
					foreach (PrePointSet set in prePointSets)
					{
						bool isComplete = true;
						foreach (ComplexScoringConfig.PrePointControl ppc in set.PrePointControl)
						{
							if (!GotPrePoint(ppc, compsPunched, timeAt, false))
							{
								isComplete = false;
								break;
							}
						}
						if (isComplete)
						{
							return set;
						}
					}
					return null;
				}

				/// <summary>
				/// Check to see any details required, and call the context actions.
				/// </summary>
				public bool InvalidPrePointRequired(SplitWorking split, PrePointRequired[] requireds, PunchCompetitor[] compsPunched, TimeSpan? timeAt)
				{
					// The result is invalid if any unmet requirement has PunchInvalid set.
					bool invalid = false;

					// Each requirement is met if any of its sets is complete; an unmet one adds
					// its label, its penalty and possibly invalidity independently of the others.
					foreach (PrePointRequired required in requireds)
					{
						if (PrePointSetComplete(required.PrePointSet, compsPunched, timeAt) == null)
						{
							if (!string.IsNullOrEmpty(required.LabelForNoPrePointVisit))
							{
								split.AddNote(required.LabelForNoPrePointVisit);
							}

							if (required.Penalty != null)
							{
								// need to get the relevant CourseControl for this penalty, either
								// by a penalty linked to a control, or the current one

								CourseControl? penaltyControl = null;
								// The penalty is attached to the first course control that
								// registers the first pre-point of the first set, or to no control
								// if none does; this needs every requirement to have at least one
								// set with at least one control.
								foreach (CourseControl courseControl in split.Result.CourseVariant.Controls)
								{
									if (courseControl.ComplexScoringConfig.PrePointRegister != null)
									{
										foreach (ComplexScoringConfig.PrePointRegister prePoint in courseControl.ComplexScoringConfig.PrePointRegister)
										{
											if (prePoint.PrePointControl.PrePointName == required.PrePointSet[0].PrePointControl[0].PrePointName)
											{
												penaltyControl = courseControl;
												break;
											}
										}
									}
									if (penaltyControl != null)
									{
										break;
									}
								}
								// The returned penalty detail is discarded here, so TotalPenalties
								// only covers prohibition penalties.
								_ = bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, penaltyControl, required.Penalty.BonusPenaltyTimeOrPoints);
							}

							if (required.PunchInvalid)
							{
								invalid = true;
							}
						}

					}

					return invalid;
				}

				/// <summary>
				/// Call the associated actions, but only for the first pre point set matched.
				/// </summary>
				public void ProcessPrePointRequired(SplitWorking split, bool punchInvalid, PrePointRequired[] requireds, PunchCompetitor[] compsPunched, TimeSpan? timeAt)
				{
					// Uses the set returned by PrePointSetComplete, so only that set's pre-points
					// are cleared, even if a later set would also be complete.
					foreach (PrePointRequired required in requireds)
					{
						PrePointSet? set = PrePointSetComplete(required.PrePointSet, compsPunched, timeAt);
						if (set != null)
						{
							// The time band is applied only for a valid punch with a known time.
							if (!punchInvalid && required.TimeBandControl != null && timeAt != null)
							{
								timeBandControlResultCompenent.ProcessPunch(split, timeAt.Value, required.TimeBandControl);
							}

							bool clear;
							// IfValid clears only when the punch was valid; a value outside the
							// three cases throws.
							switch (required.ClearPrePointVisit)
							{
								case ComplexScoringConfig.PrePointRequiredClearType.Never:
									clear = false; break;
								case ComplexScoringConfig.PrePointRequiredClearType.Always:
									clear = true; break;
								case ComplexScoringConfig.PrePointRequiredClearType.IfValid:
									clear = !punchInvalid; break;
								default:
									throw new ApplicationException($"Unkown ClearPrePointVisit: {required.ClearPrePointVisit}");

							}

							if (clear)
							{
								foreach (ComplexScoringConfig.PrePointControl ppc in set.PrePointControl)
								{
									ClearPrePoint(ppc, compsPunched);
								}
							}

						}
					}
				}
				#endregion PrePointRequired

				#region prePointProhibited
				/// <summary>
				/// Check for any prohibitions.
				/// </summary>
				public bool InvalidPrePointProhibited(SplitWorking split, PrePointProhibited[] prohibiteds, PunchCompetitor[] compsPunched, TimeSpan? minTime, TimeSpan? maxTime)
				{
					bool isInvalid = false;

					foreach (PrePointProhibited prohibited in prohibiteds)
					{
						// Prohibitions test held pre-points against minTime; with IgnoreExpiryTime
						// the test time is zero, so any registered expiry that is not negative
						// still counts as held.
						TimeSpan? timeExpiry = minTime; // remember times are most recent first
						if (prohibited.IgnoreExpiryTime)
						{
							timeExpiry = TimeSpan.Zero;
						}

						if (PrePointSetComplete(prohibited.PrePointSet, compsPunched, timeExpiry) != null)
						{
							if (!string.IsNullOrEmpty(prohibited.LabelForProhibited))
							{
								split.AddNote(prohibited.LabelForProhibited);
							}

							if (prohibited.BonusPenaltyTimeOrPoints != null)
							{
								penalties.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, prohibited.BonusPenaltyTimeOrPoints));
							}

							if (prohibited.PunchInvalid)
							{
								isInvalid = true;
							}

							// A matched prohibition can itself register a pre-point, timed from
							// the same minTime and maxTime.
							if (prohibited.PrePointRegister != null)
							{
								RegsiterPrePoint(prohibited.PrePointRegister, compsPunched, minTime, maxTime);
							}
						}
					}

					return isInvalid;
				}

				/// <summary>
				/// Register a new pre point control, don't worry about setting existing if already in set!
				/// </summary>
				public void RegsiterPrePoint(PrePointRegister prepoint, PunchCompetitor[] compsPunched, TimeSpan? minTime, TimeSpan? maxTime)
				{
					TimeSpan? expiry = null;

					// By default it is always true - simulate a "No time bands, only time limits" check to see
					// if it should be added, and if so even if a success it won't include the time limit!

					bool timeBandAllow = true;
					// With time limits, the first limit whose open band is absent or open between
					// minTime and maxTime allows the registration and sets expiry to minTime plus
					// its TimeLimit; e.g. minTime 10:00 and a 15-minute limit give 10:15. If no
					// limit matches, nothing is registered. Without limits, or with a null
					// minTime, the expiry is null and never expires.
					if (prepoint.PrePointTimeLimit != null && prepoint.PrePointTimeLimit.Length > 0)
					{
						timeBandAllow = false;
						foreach (PrePointRegisterPrePointTimeLimit timeLimit in prepoint.PrePointTimeLimit)
						{
							if (timeLimit.OpenBand == null ||
								openBandResultComponent.IsOpen(timeLimit.OpenBand, minTime, maxTime))
							{
								timeBandAllow = true;
								expiry = minTime + timeLimit.TimeLimit;
								break;
							}
						}
					}

					if (timeBandAllow)
					{
						RegsiterPrePoint(prepoint.PrePointControl.PrePointName, prepoint.PrePointControl.PerCard, compsPunched, expiry);
					}
				}

				/// <summary>
				/// Register a new pre point control, don't worry about setting existing if already in set!
				/// </summary>
				public void RegsiterPrePoint(string prePointName, bool perCard, PunchCompetitor[] compsPunched, TimeSpan? expiry = null)
				{
					// Registering again overwrites the stored expiry, so the newest registration's
					// expiry wins, even if it is earlier than the old one or null.
					if (perCard)
					{
						foreach (PunchCompetitor comp in compsPunched)
						{
							if (!prePointsVisitedComp[comp].ContainsKey(prePointName))
							{
								prePointsVisitedComp[comp].Add(prePointName, expiry);
							}
							else
							{
								prePointsVisitedComp[comp][prePointName] = expiry;
							}
						}
					}
					else
					{
						if (!prePointsVisitedEntry.ContainsKey(prePointName))
						{
							prePointsVisitedEntry.Add(prePointName, expiry);
						}
						else
						{
							prePointsVisitedEntry[prePointName] = expiry;
						}
					}
				}

				/// <summary>
				/// Returns true when registering pointsWantingToRegister would pass any configured
				/// limit. Counts include pre-points already held, even if a registration would only
				/// overwrite them.
				/// </summary>
				public bool WouldBeOverLimits(PrePointLimit limits, PrePointRegister[] pointsWantingToRegister, PunchCompetitor[] compsPunched)
				{
					// Ignore previous entries of same activity, no problem to just keep overwriting them - they all have to go through anyway

					if (limits.TeamLimit != null)
					{
						// Example: an entry holding 2 pre-points and wanting 2 more, with
						// TeamLimit 3, gives 4 > 3, so it is over.
						if (prePointsVisitedEntry.Count + pointsWantingToRegister.Length > limits.TeamLimit.Value)
						{
							// would be over anyway
							return true;
						}
					}

					if (limits.CardLimit != null)
					{
						foreach (PunchCompetitor comp in compsPunched)
						{
							if (prePointsVisitedComp[comp].Count + pointsWantingToRegister.Length > limits.CardLimit.Value)
							{
								// would be over anyway
								return true;
							}
						}
					}

					if (limits.PerCardTotalLimit != null)
					{
						// A per-card total limit caps how many cards, across all competitors given
						// to the constructor, may hold a named pre-point, and is checked only if
						// one of the wanted registrations is that per-card pre-point.
						foreach (PrePointLimitPerCardTotalLimit perCardTotalLimit in limits.PerCardTotalLimit)
						{
							// only applies in case the PrePoint is being registered
							bool hitByThisPrePoint = false;
							foreach (PrePointRegister prePointRegister in pointsWantingToRegister)
							{
								if (prePointRegister.PrePointControl.PrePointName == perCardTotalLimit.PrePointName &&
									prePointRegister.PrePointControl.PerCard)
								{
									hitByThisPrePoint = true;
									break;
								}
							}


							if (hitByThisPrePoint)
							{
								// potentially over limit (knowing we are only checking per card anyway)

								int visitedAllCompsCount = 0;
								// Punching cards that already hold the pre-point are removed,
								// since registering them again adds no new holder.
								List<PunchCompetitor> registeredCompsInOurTeam = new List<PunchCompetitor>(compsPunched);
								foreach (PunchCompetitor comp in prePointsVisitedComp.Keys)
								{
									foreach (string prePointName in prePointsVisitedComp[comp].Keys)
									{
										if (prePointName == perCardTotalLimit.PrePointName)
										{
											visitedAllCompsCount++;
											if (registeredCompsInOurTeam.Contains(comp))
											{
												registeredCompsInOurTeam.Remove(comp);
											}
										}
									}
								}

								// Example: limit 5, four holders none of them punching, and two
								// punching cards without it give 4 + 2 = 6 > 5; if one of the four
								// holders is a punching card, only one card is new, giving 5,
								// which passes.
								if (registeredCompsInOurTeam.Count > 0 &&
									visitedAllCompsCount + registeredCompsInOurTeam.Count > perCardTotalLimit.Limit)
								{
									return true;
								}
							}
						}
					}

					// Nothing over a limit, so must be ok

					return false;
				}


				#endregion prePointProhibited

				#region PrePointAuxillary

				/// <summary>
				/// Removes the pre-point for each punching card or for the entry; clearing one that
				/// is not held does nothing.
				/// </summary>
				public void ClearPrePoint(ComplexScoringConfig.PrePointControl prepoint, PunchCompetitor[] compsPunched)
				{
					if (prepoint.PerCard)
					{
						foreach (PunchCompetitor comp in compsPunched)
						{
							if (prePointsVisitedComp[comp].ContainsKey(prepoint.PrePointName))
							{
								prePointsVisitedComp[comp].Remove(prepoint.PrePointName);
							}
						}
					}
					else
					{
						_ = prePointsVisitedEntry.Remove(prepoint.PrePointName);
					}
				}

				/// <summary>
				/// Keeps each competitor's key so later per-card lookups still work; the collected
				/// penalties are left in place.
				/// </summary>
				public void ClearAll()
				{
					foreach (PunchCompetitor comp in prePointsVisitedComp.Keys)
					{
						prePointsVisitedComp[comp].Clear();
					}
					prePointsVisitedEntry.Clear();
				}

				public ResultDetailTotal TotalPenalties(SplitWorking.ResultWorking result)
				{
					return new ResultDetailTotal(result, penalties.ToArray());
				}
				#endregion PrePointAuxillary


			}

			#endregion PrePointResult

			#region CompulsoryControlComponent

			/// <summary>
			/// Counts visits per course control through AddControlVisit; CheckVisited reads the
			/// counts as they stand and requests an adjustment split for a control visited too few
			/// times or a finish over the maximum, remembering any penalty per control for
			/// GetBonusPenaltyForControl.
			/// </summary>
			private class CompulsoryControlComponent : ResultComponentBase
			{
				private Dictionary<CourseControl, int> controlVisitedCount = [];
				private Dictionary<CourseControl, ResultDetailBase> controlToBonusPenalty = [];

				private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyComponent = new();

				public void CheckVisited(SplitWorking.ResultWorking result, GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment, CourseControl control, ComplexScoringConfig.CompulsoryControl compulsoryControl)
				{
					bool applicable = true;
					string? pendingNote = null;

					// When categories are restricted but the entry is not an EntryEvent, or no
					// category type or category is known, the control still applies and the reason
					// goes into a note; otherwise it applies only if the entry's category matches
					// a listed one, ignoring case.
					if (compulsoryControl.AppliesToCategory != null && compulsoryControl.AppliesToCategory.Length > 0)
					{
						EntryEvent? entry = result.Entry as EntryEvent;
						if (entry == null)
						{
							pendingNote = "Cannot do AppliesToCategory for pending entry!";
						}
						else if (result.CourseVariant.Course.Event.CombinedEvent.CategoryType == null)
						{
							pendingNote = "No category type!";
						}
						else if (string.IsNullOrEmpty(entry.Entry.Category))
						{
							pendingNote = "No " + result.CourseVariant.Course.Event.CombinedEvent.CategoryType.Label + " specified!";
						}
						else
						{
							applicable = false;
							foreach (string category in compulsoryControl.AppliesToCategory)
							{
								if (entry.Entry.Category.ToLower() == category.ToLower())
								{
									applicable = true;
								}
							}
						}
					}

					if (applicable)
					{
						SplitWorking.AdjustmentDelegate? adjustment = null; // Like this so we only create one delegate, but it's not executed if not adjusted
						// A finish over the RalriTro maximum counts as a miss even when
						// the control was visited enough.
						bool overMax = compulsoryControl.MissedIfFinishOverMax &&
							result.CourseVariant.Course.ComplexScoringConfig.RalriTroSettings != null &&
							result.CourseVariant.Course.ComplexScoringConfig.RalriTroSettings.Max != null &&
							getSplitTotal.Invoke().FinishTime != null &&
							getSplitTotal.Invoke().FinishTime!.Value > ResultProcessorContainerComplex.RalriTroResultComponent.MaxTime(result, result.CourseVariant.Course.ComplexScoringConfig.RalriTroSettings.Max);
						// A control never visited has no count and so is never visited enough,
						// even when MinVisits is 0.
						bool visitedEnough = controlVisitedCount.ContainsKey(control) && controlVisitedCount[control] >= compulsoryControl.MinVisits;
						if (!visitedEnough || overMax)
						{
							createSplitForAdjustment.Invoke(result, result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameShort(control), false, adjustment ?? ((SplitWorking split) =>
								{
									if (!string.IsNullOrEmpty(pendingNote))
									{
										split.AddNote(pendingNote);
									}

									// If visited enough, the adjustment exists only because of
									// overMax. Otherwise MinVisits 1 or 0 gives "Not visited" and
									// other values give the count, e.g. MinVisits 3 with 2 visits
									// gives "Visited less than 3 times".
									if (visitedEnough)
									{
										split.AddNote("Over max");
									}
									else if (!visitedEnough && compulsoryControl.MinVisits != 0)
									{
										if (compulsoryControl.MinVisits == 1)
										{
											split.AddNote("Not visited");
										}
										else
										{
											split.AddNote($"Visited less than {compulsoryControl.MinVisits} times");
										}
									}
									else
									{
										split.AddNote("Not visited");
									}

									if (compulsoryControl.BonusPenaltyTimeOrPoints != null)
									{
										// The stored detail is what GetBonusPenaltyForControl
										// returns for this control, and it exists only once this
										// delegate has run.
										controlToBonusPenalty.Add(control, bonusPenaltyComponent.ProcessPunch(split, control, compulsoryControl.BonusPenaltyTimeOrPoints));
									}
								}));
						}
					}
				}

				public void AddControlVisit(CourseControl control)
				{
					if (!controlVisitedCount.ContainsKey(control))
					{
						controlVisitedCount.Add(control, 1);
					}
					else
					{
						controlVisitedCount[control]++;
					}
				}

				/// <summary>
				/// Returns null when no penalty was recorded, including when the adjustment
				/// delegate has not run yet.
				/// </summary>
				public ResultDetailBase? GetBonusPenaltyForControl(CourseControl control)
				{
					if (controlToBonusPenalty.ContainsKey(control))
					{
						return controlToBonusPenalty[control];
					}
					return null;
				}
			}

			#endregion CompulsoryControlComponent

			#region MultiplierControlComponent

			private partial class MultiplierControlComponent : ResultComponentBase
			{
				/// <summary>
				/// Ranges are inclusive at both ends and checked in order, so with overlaps the
				/// first wins; e.g. ranges 0 to 2 giving 1 and 3 to 5 giving 2 return 2 for 3, and
				/// 0 for 6 because an amount in no range returns 0.
				/// </summary>
				public static decimal GetMultiplierFromRange(MultiplierCountRange[] ranges, decimal amount)
				{
					foreach (ComplexScoringConfig.MultiplierCountRange range in ranges)
					{
						if (range.From <= amount &&
							 range.To >= amount)
						{
							return range.MultiplierValue;
						}
					}
					return 0;
				}
			}

			#endregion MultiplierControlComponent

		}

		#endregion ResultProcessorContainerComplex
	}
}
