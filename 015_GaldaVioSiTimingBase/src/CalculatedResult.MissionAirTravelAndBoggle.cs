/*
 * Scores three kinds of complex course: missions, air-travel journeys and Boggle, each as a result
 * processor nested in CalculatedResult and derived from ResultProcessorBase. For each split,
 * ProcessPunch reads the control's role from its ComplexScoringConfig and updates per-competitor
 * state held in instance fields: the current mission, the points visited and the statuses, or the
 * first punch per journey and control type. AfterAllPunches then turns that state into adjustment
 * splits: a range bonus or penalty for the number of missions completed, journey bonuses and
 * penalties, and a bonus for unused air miles. ExportColumns reads the same fields back, so it
 * gives full values only after the punches and AfterAllPunches have run. For Boggle, only the
 * fields and the test for whether it applies are shown.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Constants;
using System.Linq;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {		
		private static partial class ResultProcessorContainerComplex
		{
		private partial class MissionResultProcessor : ResultProcessorBase //To process a mission.
			{
			/// <summary>
			/// Each mission in missionStatuses moves from NotAttempted to Started at its start
			/// control, then to Failed or Completed at its finish. Completed is final, because a
			/// completed mission can never be started again.
			/// </summary>
			enum MissionStatus {NotAttempted, Started, Failed,Completed}			

				/// <summary>
				/// A single control may hold several mission roles. They are checked in a fixed
				/// order (start, finish, mission point, completed-bonus), all against the same
				/// state, so anything an earlier block changes is seen by the later ones. Invalid
				/// splits are ignored.
				/// </summary>
				public override void ProcessPunch(SplitWorking split)
				{
					if (!split.Invalid)
					{
						// A start is acted on only when its mission number is a key in missions.
						// Otherwise the role is skipped silently.
						if (split.CourseControl.ComplexScoringConfig.MissionStartControl != null && missions.ContainsKey(split.CourseControl.ComplexScoringConfig.MissionStartControl.MissionNumber)) //Start of a mission
						{
							// A completed mission is always refused. A failed or still-started
							// mission is refused only when AllowReattemptMissions is off; when it
							// is on, the start resets all per-mission state through StartMission.
							if (missionStatuses[split.CourseControl.ComplexScoringConfig.MissionStartControl.MissionNumber] == MissionStatus.Completed)
							{
								split.AddNote("Mission " + split.CourseControl.ComplexScoringConfig.MissionStartControl.MissionNumber + " already completed");
							}
							else if (!Result.CourseVariant.Course.ComplexScoringConfig.MissionSettings.AllowReattemptMissions && missionStatuses[split.CourseControl.ComplexScoringConfig.MissionStartControl.MissionNumber] != MissionStatus.NotAttempted)
							{
								split.AddNote("Mission " + split.CourseControl.ComplexScoringConfig.MissionStartControl.MissionNumber + " already attempted");
							}
							else
							{
								// Starting overwrites the current mission number. A mission left
								// unfinished keeps the status Started and never reaches Failed or
								// Completed.
								StartMission(split.CourseControl.ComplexScoringConfig.MissionStartControl.MissionNumber, split.PunchTime(), split.CourseControl.ComplexScoringConfig.MissionStartControl.Dummy);
								split.AddNote(missions[split.CourseControl.ComplexScoringConfig.MissionStartControl.MissionNumber].MissionName);
								// The number-punched bonus is credited under this mission number,
								// and with the dummy-start flag that StartMission has just set.
								if (missions[split.CourseControl.ComplexScoringConfig.MissionStartControl.MissionNumber].MissionStart != null && missions[split.CourseControl.ComplexScoringConfig.MissionStartControl.MissionNumber].MissionStart.MissionNumberPunchedBonus != null)
								{ //They pass the dip stick and get time depends on how many pass
									ProcessNumberPunchedBonus(split, split.CourseControl.ComplexScoringConfig.MissionStartControl.MissionNumber, missions[split.CourseControl.ComplexScoringConfig.MissionStartControl.MissionNumber].MissionStart.MissionNumberPunchedBonus);
								}

								//Start is also effectively a CP
								CheckOpenBands(split, split.CourseControl.ComplexScoringConfig.MissionStartControl.MissionNumber);
							}							
						}

						// A finish counts only for the mission currently in progress. A finish for
						// any other mission just adds a note and leaves the current mission
						// running.
						if (split.CourseControl.ComplexScoringConfig.MissionFinishControl != null && missions.ContainsKey(split.CourseControl.ComplexScoringConfig.MissionFinishControl.MissionNumber))
						{
							if (!mission.HasValue || mission.Value != split.CourseControl.ComplexScoringConfig.MissionFinishControl.MissionNumber)
							{
								split.AddNote("Not on this mission");
							}
							else
							{
								// The open-band check runs before missionTimeWindowClosed is read
								// just below, so a closed window at the finish punch itself also
								// fails the mission.
								CheckOpenBands(split, mission.Value);
								split.AddNote(missions[mission.Value].MissionName);
								// The mission fails if any earlier punch on it (start, point or
								// finish) fell outside its open bands, or if any required point
								// was not visited. Every missing point gets its own note.
								bool missionFailed = missionTimeWindowClosed;
								foreach (MissionSettingsMissionMissionPointRequired missionPointRequired in missions[mission.Value].MissionPointRequired)
								{
									if (!missionPointsVisited.Contains(missionPointRequired.MissionPoint.Name))
									{
										split.AddNote("Not visited " + missionPointRequired.MissionPoint.Name);
										missionFailed = true;
									}
								}
								if (missionFailed)
								{
									split.AddNote("Mission failed");
									missionStatuses[mission.Value] = MissionStatus.Failed;
								}
								else
								{
									split.AddNote("Mission completed");
									missionStatuses[mission.Value] = MissionStatus.Completed;

									if (missions[mission.Value].Complete!= null && missions[mission.Value].Complete.MissionBonus != null)
									{
										ProcessMissionBonus(split, mission.Value, missions[mission.Value].Complete.MissionBonus);
									}
									// The time taken runs from the start punch to the finish
									// punch. It is recorded only for completed missions, and only
									// when both times are known.
									if (split.PunchTime().HasValue && missionStartTime.HasValue)
									{
										missionTimeTakens[split.CourseControl.ComplexScoringConfig.MissionFinishControl.MissionNumber] = split.PunchTime().Value - missionStartTime.Value;
									}
									// Remembering the mission just completed lets a
									// completed-bonus control with
									// MustBeDoneBeforeAnotherMissionStarts pay out until the next
									// mission start clears this value.
									lastDipMissionNumberComplete = mission.Value;
								}
								// After a finish, whether passed or failed, the competitor is on
								// no mission. Further mission points are then refused until a new
								// start.
								mission = null;
								missionPointsVisited.Clear();
							}
						}
					

						// A mission point counts only when a mission is in progress, when it has
						// not been visited on this attempt, and when it is in the current
						// mission's required list. Points are matched by name.
						if (split.CourseControl.ComplexScoringConfig.MissionPointControl != null) //This is a control on a mission
						{
							if (!mission.HasValue)
							{
								split.AddNote("Not on a mission");
							}
							else if (missionPointsVisited.Contains(split.CourseControl.ComplexScoringConfig.MissionPointControl.MissionPoint.Name))
							{
								split.AddNote("Already visited");
							}
							else
							{

								// The search runs over the current mission's MissionPointRequired
								// array. A null result means this point belongs to some other
								// mission.
								var missionPointRequired = Array.Find(missions[mission.Value].MissionPointRequired, findMissionPointRequired => findMissionPointRequired.MissionPoint.Name == split.CourseControl.ComplexScoringConfig.MissionPointControl.MissionPoint.Name);
								if (missionPointRequired == null)
								{
									split.AddNote("Not on this mission");
								}
								else
								{

									// Only required points not yet visited are added, so the list
									// holds no duplicates, keeps the order of punching, and its
									// count reaching the array length means every required point
									// has been visited.
									missionPointsVisited.Add(split.CourseControl.ComplexScoringConfig.MissionPointControl.MissionPoint.Name);
									if (!string.IsNullOrEmpty(missionPointRequired.Note))
									{
										split.AddNote(missionPointRequired.Note);
									}
									// The number-punched bonus is credited to the current mission,
									// and only when exactly the configured number of competitors
									// punched.
									if (missionPointRequired.MissionNumberPunchedBonus != null)
									{ //They pass the dip stick and get time depends on how many pass
										ProcessNumberPunchedBonus(split, mission.Value, missionPointRequired.MissionNumberPunchedBonus);
									}

								// The order check runs once, at the punch that completes the set
								// of required points. For example, with required A, B, C and
								// visits A, C, B, the loop stops at index 1, so there is no
								// "Correct order" note and no bonus.
								if (missions[mission.Value].MissionPointsInOrder != null && missionPointsVisited.Count == missions[mission.Value].MissionPointRequired.Length)
								{
									//We can check and see it they done in order
									bool inOrder = true;
									for (int i = 0; i < missions[mission.Value].MissionPointRequired.Length; i++)
									{
										if (missionPointsVisited[i] != missions[mission.Value].MissionPointRequired[i].MissionPoint.Name)
										{
											inOrder = false;
											break;
										}
									}
									if (inOrder)
									{
										split.AddNote("Correct order");
										if (missions[mission.Value].MissionPointsInOrder.MissionBonus != null)
										{
											ProcessMissionBonus(split, mission.Value, missions[mission.Value].MissionPointsInOrder.MissionBonus);
										}
									}
								}

								// Only points that are on the current mission are tested against
								// its open bands. Refused punches never close the window.
								CheckOpenBands(split, mission.Value);
								}
							
							}
						}

						// The completed-bonus control pays only for a mission whose status is
						// Completed. Its mission number must also be a key in missions, or the
						// whole role is skipped.
						if (split.CourseControl.ComplexScoringConfig.MissionCompletedBonusControl != null && missions.ContainsKey(split.CourseControl.ComplexScoringConfig.MissionCompletedBonusControl.MissionNumber))
						{
							if (missionStatuses[split.CourseControl.ComplexScoringConfig.MissionCompletedBonusControl.MissionNumber] != MissionStatus.Completed)
							{
								split.AddNote("Mission not completed");
							}
							else
							{
								bool allow = true;
								// lastDipMissionNumberComplete is set at a successful finish and
								// cleared by every StartMission. This option therefore rejects the
								// bonus once any later mission has been started, and also when the
								// last finish was for a different mission.
								if (split.CourseControl.ComplexScoringConfig.MissionCompletedBonusControl.MustBeDoneBeforeAnotherMissionStarts)
								{
									if (!lastDipMissionNumberComplete.HasValue || lastDipMissionNumberComplete.Value != split.CourseControl.ComplexScoringConfig.MissionCompletedBonusControl.MissionNumber)
									{
										split.AddNote("Another mission started");
										allow = false;
									}
								}
								if (allow)
								{
									if (!string.IsNullOrEmpty(split.CourseControl.ComplexScoringConfig.MissionCompletedBonusControl.Note))
									{
										split.AddNote(split.CourseControl.ComplexScoringConfig.MissionCompletedBonusControl.Note);
									}
									if (split.CourseControl.ComplexScoringConfig.MissionCompletedBonusControl.MissionBonus != null)
									{
										ProcessMissionBonus(split,split.CourseControl.ComplexScoringConfig.MissionCompletedBonusControl.MissionNumber, split.CourseControl.ComplexScoringConfig.MissionCompletedBonusControl.MissionBonus);
									}
								}

							}
						}
					}
				}

				/// <summary>
				/// The base processing runs first. The range adjustment is then added only when
				/// MissionSettings has a BonusPenaltyRange.
				/// </summary>
				public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
				{
					base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

					// A mission counts only when its status is Completed. Failed, started and
					// unattempted missions all count as zero.
					if (Result.CourseVariant.Course.ComplexScoringConfig.MissionSettings.BonusPenaltyRange != null)
					{
						int complete = 0;
						foreach (MissionStatus missionStatus in missionStatuses.Values)
						{
							if (missionStatus == MissionStatus.Completed)
							{
								complete++;
							}
						}
						// The stored result is what ExportColumns later shows as
						// NumberMissionsBonus.
						numberMissionsCompleteBonus = bonusPenaltyRangeResultComponent.AddRangeCreateSplitIfNeeded(Result, createSplitForAdjustment, Result.CourseVariant.Course.ComplexScoringConfig.MissionSettings.BonusPenaltyRange, complete, "Number Missions");
					}
				}

				/// <summary>
				/// Resets every per-mission field for a fresh attempt: the visited points, the
				/// closed-window flag, the start time, and whether the start was a dummy. The dummy
				/// flag is what picks the bonus variant in ProcessMissionBonus.
				/// </summary>
				private void StartMission(int missionNumber, TimeSpan? startTime, bool dummyStart)
				{
					missionStatuses[missionNumber] = MissionStatus.Started;
					mission = missionNumber;
					missionStartTime = startTime;
					missionPointsVisited.Clear();
					missionTimeWindowClosed = false;
					missionDummyStart = dummyStart;

					// Clearing this field is how MustBeDoneBeforeAnotherMissionStarts learns that
					// another mission has begun.
					lastDipMissionNumberComplete = null;
				}

				/// <summary>
				/// Does nothing unless the mission is in missions and has OpenBand entries. The
				/// punch passes if any one band is open for the span from the earliest to the
				/// latest punch time of the split.
				/// </summary>
				private void CheckOpenBands(SplitWorking split, int missionNumber)
				{
					if (missions.ContainsKey(missionNumber) && missions[missionNumber].OpenBand != null)
					{
						bool ok = false;
						// With no punch time, ok stays false, so the punch is treated as closed.
						if (split.PunchTime().HasValue)
						{
							foreach (OpenBand openBand in missions[missionNumber].OpenBand)
							{
								if (openBandResultComponent.IsOpen(openBand, split.PunchTime(MinOrMax.Min), split.PunchTime(MinOrMax.Max)))
									ok = true;
							}
						}
						// The flag stays set until the next StartMission, so one closed punch
						// fails the whole attempt at its finish.
						if (!ok)
						{
							split.AddNote("Closed");
							missionTimeWindowClosed = true;
						}
					}
				}

				/// <summary>
				/// The bonus needs an exact match between the number of competitors punching and
				/// NumberPunched. For example, with NumberPunched 2 and three competitors punching,
				/// only a note is skipped and no bonus is given.
				/// </summary>
				private void ProcessNumberPunchedBonus(SplitWorking split, int missionNumber, MissionNumberPunchedBonus numberPunchedBonus)
				{
					// Nothing is given, and no note added, when the counts differ.
					if (split.PunchCompetitors.Length == numberPunchedBonus.NumberPunched)
					{
						split.AddNote(numberPunchedBonus.NumberPunched.ToString() + " dipped");
						if (numberPunchedBonus.MissionBonus != null)
						{
							ProcessMissionBonus(split, missionNumber, numberPunchedBonus.MissionBonus);
						}
					}
				}

				/// <summary>
				/// Appends the bonus or penalty to missionBonuses under the given mission number.
				/// ExportColumns sums that list into the MissionBonus columns.
				/// </summary>
				private void ProcessMissionBonus(SplitWorking split, int missionNumber, MissionBonus bonus)
				{
					// missionDummyStart comes from the most recent StartMission, so bonuses are
					// valued by how the current or last mission was started.
					if (missionDummyStart)
					{
						missionBonuses[missionNumber].Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, bonus.DummyStart.BonusPenaltyTimeOrPoints));
					}
					else
					{
						missionBonuses[missionNumber].Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, bonus.CorrectStart.BonusPenaltyTimeOrPoints));
					}
				}
				

				/// <summary>
				/// Adds three groups of columns for each configured mission, in config order:
				/// status, time taken, and the summed bonuses. Each is named with the mission
				/// number as a suffix. The number-of-missions range columns come last, when that
				/// range is configured.
				/// </summary>
				public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
				{
					List<ExportColumn> list = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
					foreach (MissionSettingsMission mission in Result.CourseVariant.Course.ComplexScoringConfig.MissionSettings.Mission)
					{
						// missionStatuses, missionTimeTakens and missionBonuses are indexed
						// directly by each configured mission number, so each of them needs an
						// entry for every mission.
						list.Add(new ExportColumnString(entry, missionStatuses[mission.MissionNumber].ToString(), "MissionStatus" + mission.MissionNumber.ToString()));
						list.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, missionTimeTakens[mission.MissionNumber], "MissionTimeTaken" + mission.MissionNumber.ToString()));
						list.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, new ResultDetailTotal(Result, missionBonuses[mission.MissionNumber].ToArray()),"MissionBonus" + mission.MissionNumber.ToString()));
					}
					// These columns sit behind the same condition as the one that fills
					// numberMissionsCompleteBonus in AfterAllPunches.
					if (Result.CourseVariant.Course.ComplexScoringConfig.MissionSettings.BonusPenaltyRange != null)
					{ //Penalty or bonus for number of missions complete
						list.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, numberMissionsCompleteBonus, "NumberMissionsBonus"));
					}
					return list.ToArray();					
				}

				}

				/// <summary>
				/// Scores journeys built from Passenger, Upgrade, Carrier and Destination controls.
				/// Punches are only recorded while the course is read. After all punches, each
				/// journey whose Passenger control was punched is turned into an adjustment split
				/// carrying its bonus or penalty, and any air miles left over can become a time
				/// bonus.
				/// </summary>
				private class AirTravelResultProcessor : ResultProcessorBase
				{
                    
                    /// <summary>
                    /// Holds the earliest and latest punch times of one split, so that checks can
                    /// use the whole span of a team's punches.
                    /// </summary>
                    private class JourneyPunch
                    {
                        private TimeSpan minTime;
                        private TimeSpan maxTime;

                        public JourneyPunch(TimeSpan minTime, TimeSpan maxTime)
                        {
                            this.minTime = minTime;
                            this.maxTime = maxTime;
                        }

                        public TimeSpan MinTime
                        {
                            get
                            {
                                return minTime;
                            }
                        }

                        public TimeSpan MaxTime
                        {
                            get
                            {
                                return maxTime;
                            }
                        }
                    }
                   
                    /// <summary>
                    /// The values are bit flags, so a completed journey can hold JourneyBonus
                    /// together with UpgradeBonus and DestinationBonus. FailPenalty is assigned on
                    /// its own.
                    /// </summary>
                    [Flags]
                    private enum JourneyStatus {NotAttempted = 0, FailPenalty = 1, JourneyBonus = 2, UpgradeBonus = 4, DestinationBonus = 8 }
                    
                    /// <summary>
                    /// Keyed by journey name and then by control type. Only the first punch of each
                    /// type per journey is stored, and later repeats are refused.
                    /// </summary>
                    private Dictionary<string, Dictionary<AirTravelControlType, JourneyPunch>> journeyPunches;
                    /// <summary>
                    /// Passenger punches are the journey starts. Because the type can be stored
                    /// only once per journey, each name appears here at most once, in the order the
                    /// journeys were started.
                    /// </summary>
                    private List<string> journeysStartedInOrder; //Each time start punched we must record this - note start CP can only appear once per journey
                    private Dictionary<string, JourneyStatus> journeyStatuses;
                    /// <summary>
                    /// Stays null unless the unused-air-miles bonus is configured and
                    /// AfterAllPunches has run.
                    /// </summary>
                    private TimeSpan? unusedAirMilesBonus;

					public AirTravelResultProcessor(SplitWorking.ResultWorking result)
						: base(result)
					{ }

					public override bool ProcessorApplies
					{
						get
						{
							return Result.CourseVariant.Course.ComplexScoringConfig.AirTravelSettings != null;
						}
					}

					/// <summary>
					/// Pre-creates an empty punch map and a NotAttempted status for every
					/// configured journey. Dictionary.Add throws on a repeated key, so journey
					/// names must be unique.
					/// </summary>
					public override void InitaliseStorage()
					{
                        journeyPunches = new Dictionary<string, Dictionary<AirTravelControlType, JourneyPunch>>();
                        journeysStartedInOrder = new List<string>();
                        journeyStatuses = new Dictionary<string, JourneyStatus>();
                        unusedAirMilesBonus = null;

					    // These keys are the only journey names the later lookups accept. A
					    // control naming an unconfigured journey makes the indexer in ProcessPunch
					    // throw.
					    foreach (AirTravelJourney journey in Result.CourseVariant.Course.ComplexScoringConfig.AirTravelSettings.AirTravelJourney)
					    {
                            journeyPunches.Add(journey.JourneyName, new Dictionary<AirTravelControlType, JourneyPunch>());
					    	journeyStatuses.Add(journey.JourneyName, JourneyStatus.NotAttempted);
                        }
					    
					}

					/// <summary>
					/// The air-travel rules never mark a split invalid.
					/// </summary>
					public override bool IsInvalid(SplitWorking split)
					{
						return false;
					}
					
					/// <summary>
					/// Records punches only. Bonuses and penalties are decided later, in
					/// AfterAllPunches.
					/// </summary>
					public override void ProcessPunch(SplitWorking split)
					{
						// Requires at least one punch time, since the minimum and maximum times
						// are read with Value just below.
						if (!split.Invalid && split.CourseControl.ComplexScoringConfig.AirTravelControl != null && split.AnyNonNullPunchTimes)
						{
                            // A second punch of the same type on the same journey adds a note and
                            // changes nothing.
                            if (journeyPunches[split.CourseControl.ComplexScoringConfig.AirTravelControl.JourneyName].ContainsKey(split.CourseControl.ComplexScoringConfig.AirTravelControl.Type))
							{
								split.AddNote("Already visited");
								return;
							}
							else
							{
                                journeyPunches[split.CourseControl.ComplexScoringConfig.AirTravelControl.JourneyName].Add(split.CourseControl.ComplexScoringConfig.AirTravelControl.Type, new JourneyPunch(split.PunchTime(MinOrMax.Min).Value,split.PunchTime(MinOrMax.Max).Value));

							    // Only Passenger punches start a journey, and only started
							    // journeys are scored in AfterAllPunches.
							    if (split.CourseControl.ComplexScoringConfig.AirTravelControl.Type == AirTravelControlType.Passenger)
							    {
                                    journeysStartedInOrder.Add(split.CourseControl.ComplexScoringConfig.AirTravelControl.JourneyName);
							    }

							    // The upgrade note appears at whichever of Passenger or Upgrade is
							    // punched second, because UpgradeOK returns null until both have
							    // been punched.
							    if (split.CourseControl.ComplexScoringConfig.AirTravelControl.Type == AirTravelControlType.Passenger || split.CourseControl.ComplexScoringConfig.AirTravelControl.Type == AirTravelControlType.Upgrade)
							    {
							        bool? upgrade = UpgradeOK(split.CourseControl.ComplexScoringConfig.AirTravelControl.JourneyName);
							        if (upgrade != null)
							        {
							            split.AddNote("Upgrade " + (upgrade.Value ? "Successful" : "Failed"));
							        }
							    }
							}
						}
					}

					/// <summary>
					/// Passes when the whole span from the earlier minimum to the later maximum of
					/// the two punches fits within UpgradeDipRequiredWithin. For example, a
					/// passenger punch at 10:00:00–10:00:20 and an upgrade at 10:00:50–10:01:05
					/// give 65 s, which fails a 60 s limit.
					/// </summary>
					private bool? UpgradeOK(string journeyName)
					{
					    if (!journeyPunches[journeyName].ContainsKey(AirTravelControlType.Passenger)
                            || !journeyPunches[journeyName].ContainsKey(AirTravelControlType.Upgrade)
                            )
					        return null; //Not applicable
                        var passengerMinTime = journeyPunches[journeyName][AirTravelControlType.Passenger].MinTime;
                        var passengerMaxTime = journeyPunches[journeyName][AirTravelControlType.Passenger].MaxTime;
					    var upgradeMinTime = journeyPunches[journeyName][AirTravelControlType.Upgrade].MinTime;
					    var upgradeMaxTime = journeyPunches[journeyName][AirTravelControlType.Upgrade].MaxTime;

					    // The order of the two punches does not matter, because the span is taken
					    // across both of them.
					    var minTime = TimeFunctions.MinTime(passengerMinTime, upgradeMinTime);
					    var maxTime = TimeFunctions.MaxTime(passengerMaxTime, upgradeMaxTime);

					    // The comparison is inclusive: a span exactly equal to the limit passes.
					    return maxTime - minTime <= Result.CourseVariant.Course.ComplexScoringConfig.AirTravelSettings.UpgradeDipRequiredWithin;
					}

				    /// <summary>
				    /// Linear search over the configured journeys that returns null when there is
				    /// no match. Names taken from journeysStartedInOrder have already passed the
				    /// journeyPunches lookup, so they are found.
				    /// </summary>
				    private AirTravelJourney GetJourneyFromName(string name)
				    {
				        foreach (AirTravelJourney journey in Result.CourseVariant.Course.ComplexScoringConfig.AirTravelSettings.AirTravelJourney)
				        {
				            if (journey.JourneyName == name)
				            {
				                return journey;
				            }
				        }
				        return null;
				    }

				    /// <summary>
				    /// Worked example: a 300 s JourneyBonus at an UpgradePercentage of 20 gives 60
				    /// s. Fractions of a second are kept, because the arithmetic is done in double.
				    /// </summary>
				    private TimeSpan UpgradeBonus(AirTravelJourney journey)
				    {
				        return TimeSpan.FromSeconds((journey.JourneyBonus.TotalSeconds * Result.CourseVariant.Course.ComplexScoringConfig.AirTravelSettings.UpgradePercentage) / 100.0);
				    }

					/// <summary>
					/// Creates one adjustment split per started journey, in the order they were
					/// started, and then an optional unused-air-miles split. journeyStatuses is
					/// changed only inside the delegates, and ExportColumns reads it from there.
					/// </summary>
					public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
					{
                        base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);
						// journeysStartedInOrder holds only journeys whose Passenger control was
						// punched, so the Passenger entry used in the carrier check below always
						// exists.
						foreach (string journeyName in journeysStartedInOrder)
						{
                            var journey = GetJourneyFromName(journeyName);
							// A journey is complete only if the Carrier control was punched no
							// earlier than the Passenger control, and if the points total in
							// PointsSetNumber, read through getSplitTotal as the delegate runs,
							// reaches AirMilesRequired.
							createSplitForAdjustment(Result, "Journey " + journeyName, false, delegate(SplitWorking split)
							{
							    bool incomplete = true;

							    // Checks run in order and stop at the first failure, so the note
							    // names only that reason.
							    if (!journeyPunches[journeyName].ContainsKey(AirTravelControlType.Carrier))
							    {
                                    split.AddNote("No CP");
							    }
							    else if (journeyPunches[journeyName][AirTravelControlType.Carrier].MinTime < journeyPunches[journeyName][AirTravelControlType.Passenger].MinTime)
							    {
							        split.AddNote("CP too early");
							    }
                                else if (getSplitTotal().ResultDetailTotals.GetPointsTotal(Result.CourseVariant.Course.ComplexScoringConfig.AirTravelSettings.PointsSetNumber).GetValueOrDefault() < journey.AirMilesRequired)
							    {
							        split.AddNote("Not enough Air Miles");
							    }
							    else
							    {
							        // A completed journey spends its AirMilesRequired from the
							        // points set and earns JourneyBonus. The status is assigned
							        // rather than combined, replacing NotAttempted.
							        incomplete = false;
							        var resultDetail = new ResultDetail(split);
							        resultDetail.SubtractPoints(Result.CourseVariant.Course.ComplexScoringConfig.AirTravelSettings.PointsSetNumber, journey.AirMilesRequired);
							        resultDetail.AddBonusTime(journey.JourneyBonus);
							        journeyStatuses[journeyName] = JourneyStatus.JourneyBonus;
							        // The upgrade bonus needs a timely upgrade punch, as judged by
							        // UpgradeOK. The destination bonus needs only a destination
							        // punch, at any time.
							        if (journeyPunches[journeyName].ContainsKey(AirTravelControlType.Upgrade)
							            && UpgradeOK(journeyName).GetValueOrDefault())
							        {
							            resultDetail.AddBonusTime(UpgradeBonus(journey));
							            journeyStatuses[journeyName] = journeyStatuses[journeyName] | JourneyStatus.UpgradeBonus;
							        }
						            // The destination bonus is added only for a journey that has
						            // already passed the checks above.
						            if (journeyPunches[journeyName].ContainsKey(AirTravelControlType.Destination))
						            {
						                resultDetail.AddBonusTime(journey.DestinationBonus);
						                journeyStatuses[journeyName] = journeyStatuses[journeyName] | JourneyStatus.DestinationBonus;
						            }
							    }

							    // An incomplete journey is penalised only when
							    // JourneyNotCompletePenalty is set. Otherwise its status stays
							    // NotAttempted and its export columns stay empty.
							    if (incomplete)
							    {
							        if (Result.CourseVariant.Course.ComplexScoringConfig.AirTravelSettings.JourneyNotCompletePenalty != null)
							        {
							            var resultDetail = new ResultDetail(split);

							            resultDetail.AddPenaltyTime(Result.CourseVariant.Course.ComplexScoringConfig.AirTravelSettings.JourneyNotCompletePenalty.Value);
							            // Assigned rather than combined, so a failed journey
							            // carries only FailPenalty.
							            journeyStatuses[journeyName] = JourneyStatus.FailPenalty;
							        }
							    }
							});
						}
                        // Remaining points are converted to time. For example, 5 air miles at 8
                        // per bonus minute gives 300/8 = 37.5, which rounds away from zero to 38
                        // s. The divisor must not be zero, because decimal division by zero
                        // throws.
                        if (Result.CourseVariant.Course.ComplexScoringConfig.AirTravelSettings.UnusedAirMilesPerBonusMinute != null)
                        {
                            decimal remainingAirMiles = getSplitTotal().ResultDetailTotals.GetPointsTotal(Result.CourseVariant.Course.ComplexScoringConfig.AirTravelSettings.PointsSetNumber).GetValueOrDefault();
                            // The points total is read once, here, and the same amount is
                            // subtracted in the delegate below.
                            var bonusSeconds = (int)Math.Round((60 * remainingAirMiles) / Result.CourseVariant.Course.ComplexScoringConfig.AirTravelSettings.UnusedAirMilesPerBonusMinute.Value, MidpointRounding.AwayFromZero);
                            var bonus = TimeSpan.FromSeconds(bonusSeconds);
                            // The adjustment split both adds the bonus and subtracts the converted
                            // miles, so the miles cannot also count as points.
                            createSplitForAdjustment(Result, "Unused Air Miles", false, delegate(SplitWorking split)
                            {
                                var resultDetail = new ResultDetail(split);
                                resultDetail.AddBonusTime(bonus);
                                resultDetail.SubtractPoints(Result.CourseVariant.Course.ComplexScoringConfig.AirTravelSettings.PointsSetNumber, remainingAirMiles);
                            });
                            // Stored for the "Unused Air Miles" export column.
                            unusedAirMilesBonus = bonus;
                        }
					}

					/// <summary>
					/// Writes four columns per configured journey: bonus, upgrade, destination and
					/// fail. Each one holds a value only when its flag is set in journeyStatuses
					/// and is empty otherwise. An "Unused Air Miles" column follows when that bonus
					/// is configured.
					/// </summary>
					public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
					{
                        List<ExportColumn> list = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
                        foreach (AirTravelJourney journey in Result.CourseVariant.Course.ComplexScoringConfig.AirTravelSettings.AirTravelJourney)
                        {
                            var status = journeyStatuses[journey.JourneyName];
                            // Amounts are worked out again from the configuration rather than
                            // stored. The upgrade column uses the same UpgradeBonus formula that
                            // was used when the bonus was awarded.
                            list.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, (status & JourneyStatus.JourneyBonus) > 0 ? journey.JourneyBonus : (TimeSpan?)null, "Journey " + journey.JourneyName + " Bonus"));
                            list.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, (status & JourneyStatus.UpgradeBonus) > 0 ? UpgradeBonus(journey) : (TimeSpan?)null, "Journey " + journey.JourneyName + " Uppgrade"));
                            list.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, (status & JourneyStatus.DestinationBonus) > 0 ? journey.DestinationBonus : (TimeSpan?)null, "Journey " + journey.JourneyName + " Destination"));
                            list.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, (status & JourneyStatus.FailPenalty) > 0 ? Result.CourseVariant.Course.ComplexScoringConfig.AirTravelSettings.JourneyNotCompletePenalty : (TimeSpan?)null, "Journey " + journey.JourneyName + " Fail"));
                        }
                        // Uses the same condition as the one that sets unusedAirMilesBonus in
                        // AfterAllPunches.
                        if (Result.CourseVariant.Course.ComplexScoringConfig.AirTravelSettings.UnusedAirMilesPerBonusMinute != null)
						{ 
							list.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, unusedAirMilesBonus, "Unused Air Miles"));
						}
                        return list.ToArray();					    
					}

                }
				
				private partial class BoggleResultProcessor : ResultProcessorBase
				{
					/// <summary>
					/// Shown alongside the fields that follow, which hold the current word, its
					/// score and start time, the pending multipliers, a word list, the words and
					/// per-length bonuses and counts.
					/// </summary>
					private BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;
					private string currentWord;
					private int currentWordScore;
					private TimeSpan? wordStartTime;
					private List<BoggleMultiplierControl> pendingMultipliers;
					private List<string> dictionary;
					private List<string> words;
					private Dictionary<int, TimeSpan> wordLengthBonuses;
					private Dictionary<int, int> wordLengthCount;
					public BoggleResultProcessor(SplitWorking.ResultWorking result)
						: base(result)
					{ }

					/// <summary>
					/// The Boggle processor takes part only when the course's complex scoring
					/// config has BoggleSettings.
					/// </summary>
					public override bool ProcessorApplies
					{
						get
						{
							return Result.CourseVariant.Course.ComplexScoringConfig.BoggleSettings != null;
						}
					}
				}
			}
		}
	}
