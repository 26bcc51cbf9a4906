/*
 * Applies several scoring rules to a team's punches and reports their effect on the result and in
 * export columns: points-drain columns, super-power missions with code-purchase and late-finish
 * penalties, chains of controls that earn bonus time per group, and estimate races made of
 * successive disciplines. Each processor builds its trackers from the course's
 * ComplexScoringConfig when constructed. ProcessPunch is then called once per punch and keeps
 * state between calls, such as visited controls, the last accepted chain control and the race each
 * card is in, so punches must arrive in the order they happened. Effects are recorded as
 * ResultDetail entries and notes on the given ResultLine. ExportColumns appends each processor's
 * own columns after the base columns.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.SiTimingBase.ManualValue;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTimingBase
{
	public partial class ComplexScoringResult
	{
		private static partial class ResultProcessorContainer
		{
			private partial class PointsDrainResultProcessor : ResultProcessorBaseOld
			{
				/// <summary>
				/// Adds one points column per drain item, in settings order, after the base
				/// columns.
				/// </summary>
				public override ExportColumn[] ExportColumns
				{
					get
					{
						List<ExportColumn> list = new List<ExportColumn>(base.ExportColumns);
						foreach (PointsDrainItem pointsDrainItem in Result.course.ComplexScoringConfig.PointsDrainSettings.PointsDrainItem)
						{
							// Stays empty when no course control carries a PointsDrainControl with
							// this item's PointNo, so the column gets an empty label.
							string controlNum = "";
							foreach (CourseControl item2 in Result.course.OnlyVariant.Controls)
							{
								if (item2.ComplexScoringConfig.PointsDrainControl != null && item2.ComplexScoringConfig.PointsDrainControl.PointNo == pointsDrainItem.PointNo)
								{
									controlNum = Result.course.Event.ControlNamingModel.CourseControlNameShort(item2);
									// The first matching control in course order supplies the
									// short name; any later control with the same PointNo is
									// ignored.
									break;
								}
							}
							List<ExportColumn> list2 = list;
							Course course = Result.course;
							EntryEvent entryConcrete = Result.entryConcrete;
							int pointsSetNumber = Result.course.ComplexScoringConfig.PointsDrainSettings.PointsSetNumber;
							decimal? value;
							// A point with no entry in pointsDrainPointsGained is exported as null
							// rather than zero, which keeps a point that gained nothing apart from
							// one that gained zero.
							if (!pointsDrainPointsGained.ContainsKey(pointsDrainItem.PointNo))
							{
								decimal? nullable = default(decimal?);
								value = nullable;
							}
							else
							{
								value = pointsDrainPointsGained[pointsDrainItem.PointNo];
							}
							list2.Add(new ExportColumnPoints(course, entryConcrete, pointsSetNumber, value, controlNum));
						}
						return list.ToArray();
					}
				}
			}

			/// <summary>
			/// Scores super-power courses: bonus points for each completed mission, a penalty for
			/// each code purchased, and a points deduction for finishing after the Close time.
			/// </summary>
			private class SuperPowerResultProcessor : ResultProcessorBaseOld
			{
				/// <summary>
				/// Collects the punches at one mission's locations and works out again, on each new
				/// punch, whether the mission is complete.
				/// </summary>
				private class SuperPowerResultMission
				{
					private SuperPowerResultProcessor ResultProcessor;

					private SuperPowerMission mission;

					private bool missionComplete;

					private List<TeamPunch> punches = new List<TeamPunch>();

					private string missionFailureMessage = "";

					public SuperPowerMission Mission
					{
						get
						{
							return mission;
						}
					}

					public SuperPowerResultMission(SuperPowerResultProcessor ResultProcessor, SuperPowerMission mission)
					{
						this.ResultProcessor = ResultProcessor;
						this.mission = mission;
					}

					public void AddPunch(TeamPunch punch)
					{
						punches.Add(punch);
						CheckMissionComplete();
					}

					/// <summary>
					/// Recomputes completion from every stored punch. Location 1 is always required
					/// and location 2 is required when NumberControls &gt; 1. The first two must
					/// lie within TimeWindowFirstTwo minutes of each other, in either order. With
					/// three controls, location 3 must be no earlier than the later of the first
					/// two and within TimeWindowThree minutes of it.
					/// </summary>
					private void CheckMissionComplete()
					{
						TimeSpan? timeSpan = default(TimeSpan?);
						TimeSpan? timeSpan2 = default(TimeSpan?);
						TimeSpan? timeSpan3 = default(TimeSpan?);
						foreach (TeamPunch punch in punches)
						{
							// When more than one stored punch has the same ordinal, the last one
							// in the list sets that location's time.
							if (punch.Control.ComplexScoringConfig.SuperPowerControl.SuperPowerMissionLocation.MissionLocationOrdinal == 1)
							{
								timeSpan = ResultProcessor.MinPunchTime(punch, false);
							}
							if (punch.Control.ComplexScoringConfig.SuperPowerControl.SuperPowerMissionLocation.MissionLocationOrdinal == 2)
							{
								timeSpan2 = ResultProcessor.MinPunchTime(punch, false);
							}
							if (punch.Control.ComplexScoringConfig.SuperPowerControl.SuperPowerMissionLocation.MissionLocationOrdinal == 3)
							{
								timeSpan3 = ResultProcessor.MinPunchTime(punch, false);
							}
						}
						bool flag = true;
						string text = "";
						// A missing location makes the mission incomplete with an empty message,
						// unlike a broken time window, which gives "Too late".
						if (!timeSpan.HasValue)
						{
							flag = false;
						}
						else if (mission.NumberControls > 1 && !timeSpan2.HasValue)
						{
							flag = false;
						}
						else
						{
							if (mission.TimeWindowFirstTwo.HasValue)
							{
								// Takes the absolute gap, so either location may be punched first.
								// Example: 10:07 and 10:00 give 7 minutes, and with a window of 5
								// the mission fails as "Too late".
								TimeSpan timeSpan4 = (timeSpan.Value <= timeSpan2.Value) ? (timeSpan2.Value - timeSpan.Value) : (timeSpan.Value - timeSpan2.Value);
								if (timeSpan4.TotalMinutes > mission.TimeWindowFirstTwo.Value)
								{
									flag = false;
									text = "Too late";
								}
							}
							if (flag && mission.NumberControls == 3)
							{
								if (!timeSpan3.HasValue)
								{
									flag = false;
								}
								else if (mission.TimeWindowThree.HasValue)
								{
									// The window for location 3 is measured from whichever of the
									// first two locations was punched later.
									TimeSpan value = timeSpan.Value;
									if (timeSpan2.Value > value)
									{
										value = timeSpan2.Value;
									}
									// Location 3 punched before the later of the first two fails
									// the mission with no message.
									if (timeSpan3.Value < value)
									{
										flag = false;
									}
									else if ((timeSpan3.Value - value).TotalMinutes > mission.TimeWindowThree.Value)
									{
										flag = false;
										text = "Too late";
									}
								}
							}
						}
						// Both fields are overwritten on every call, so they always reflect the
						// whole punch list so far.
						missionComplete = flag;
						missionFailureMessage = text;
					}

					public bool MissionComplete
					{
						get
						{
							return missionComplete;
						}
					}

					public string MissionFailureMessage
					{
						get
						{
							return missionFailureMessage;
						}
					}
				}

				/// <summary>
				/// Pairs a code-purchase control with the penalty charged when it was bought;
				/// Penalty stays 0 until that control is punched.
				/// </summary>
				private class SuperPowerResultCodePurchase
				{
					private SuperPowerResultProcessor ResultProcessor;

					private CourseControl control;

					public int Penalty;

					public CourseControl Control
					{
						get
						{
							return control;
						}
					}

					public SuperPowerResultCodePurchase(SuperPowerResultProcessor ResultProcessor, CourseControl control)
					{
						this.ResultProcessor = ResultProcessor;
						this.control = control;
					}
				}

				/// <summary>
				/// Makes each super-power control count once; a repeat visit only adds a note.
				/// </summary>
				private VisitedBeforeComponent visitedBeforeComponent = new VisitedBeforeComponent();

				private List<SuperPowerResultMission> missionPunches = new List<SuperPowerResultMission>();

				private List<SuperPowerResultCodePurchase> codePurchases = new List<SuperPowerResultCodePurchase>();

				/// <summary>
				/// Holds the late-finish deduction for export; it is assigned rather than added to.
				/// </summary>
				private int finishPenalty;

				/// <summary>
				/// Counts purchases made so far and serves as the 1-based index into the
				/// SuperPowerCodePenalty table.
				/// </summary>
				private int codePurchaseCount;

				/// <summary>
				/// Builds one mission tracker per configured mission and one purchase tracker per
				/// course control that has code-purchase config. Both lists stay empty when
				/// SuperPowerSettings is null.
				/// </summary>
				public SuperPowerResultProcessor(ComplexScoringResult result)
					: base(result)
				{
					if (ProcessorApplies)
					{
						foreach (SuperPowerMission superPowerMission in Result.course.ComplexScoringConfig.SuperPowerSettings.SuperPowerMission)
						{
							missionPunches.Add(new SuperPowerResultMission(this, superPowerMission));
						}
						foreach (CourseControl item in Result.course.OnlyVariant.Controls)
						{
							if (item.ComplexScoringConfig.SuperPowerControl != null && item.ComplexScoringConfig.SuperPowerControl.SuperPowerCodePurchase != null)
							{
								codePurchases.Add(new SuperPowerResultCodePurchase(this, item));
							}
						}
					}
				}

				public override bool ProcessorApplies
				{
					get
					{
						return Result.course.ComplexScoringConfig.SuperPowerSettings != null;
					}
				}

				public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
				{
					if (!alreadyInvalid)
					{
						if (punch.Control.ComplexScoringConfig.SuperPowerControl != null)
						{
							// A repeat visit to a super-power control has no effect on missions or
							// purchases.
							if (visitedBeforeComponent.VisitedBefore(punch.Control))
							{
								line.AddNote("Visited before");
							}
							else
							{
								visitedBeforeComponent.AddControlVisit(punch.Control);
								if (punch.Control.ComplexScoringConfig.SuperPowerControl.SuperPowerMissionLocation != null)
								{
									foreach (SuperPowerResultMission missionPunch in missionPunches)
									{
										// The punch goes to the first mission whose number matches
										// the location's MissionNumber.
										if (punch.Control.ComplexScoringConfig.SuperPowerControl.SuperPowerMissionLocation.MissionNumber == missionPunch.Mission.MissionNumber)
										{
											// Captured before the punch is added, so the bonus is
											// paid only on the transition from incomplete to
											// complete.
											bool wasComplete = missionPunch.MissionComplete;
											missionPunch.AddPunch(punch);
											// Points are added on the punch that completes the
											// mission, not again on a later location of a mission
											// already complete.
											if (missionPunch.MissionComplete)
											{
												if (!wasComplete)
													new ResultDetail(Result, line).AddPoints(Result.course.ComplexScoringConfig.SuperPowerSettings.PointsSetNumber, missionPunch.Mission.Bonus);
											}
											else
											{
												// Every accepted location punch that leaves the
												// mission incomplete adds a note, and the note is
												// empty when a location is still missing.
												line.AddNote(missionPunch.MissionFailureMessage);
											}
											break;
										}
									}
								}
								if (punch.Control.ComplexScoringConfig.SuperPowerControl.SuperPowerCodePurchase != null)
								{
									// The count is incremented before the lookup, so the first
									// purchase matches Number 1. Example: with penalties {1:0,
									// 2:5, 3:10}, the third purchase costs 10. When no entry
									// matches, the penalty is 0 and SubtractPoints is still
									// called, with 0.
									codePurchaseCount++;
									int num = 0;
									if (Result.course.ComplexScoringConfig.SuperPowerSettings.SuperPowerCodePenalty != null)
									{
										SuperPowerCodePenalty[] superPowerCodePenalty = Result.course.ComplexScoringConfig.SuperPowerSettings.SuperPowerCodePenalty;
										foreach (SuperPowerCodePenalty superPowerCodePenalty2 in superPowerCodePenalty)
										{
											if (superPowerCodePenalty2.Number == codePurchaseCount)
											{
												num = superPowerCodePenalty2.Penalty;
												break;
											}
										}
									}
									new ResultDetail(Result, line).SubtractPoints(Result.course.ComplexScoringConfig.SuperPowerSettings.PointsSetNumber, num);
									// Records the charged penalty on the matching tracker so
									// ExportColumns can show it per control.
									foreach (SuperPowerResultCodePurchase codePurchase in codePurchases)
									{
										if (codePurchase.Control == punch.Control)
										{
											codePurchase.Penalty = num;
											break;
										}
									}
								}
							}
						}
						// Applies only on a finish-control punch, when RalriTroSettings exists and
						// Result.finishTime is after Close. The result's finish time is used, not
						// this punch's time.
						if (punch.Control.ComplexScoringConfig.FinishControl != null && Result.course.ComplexScoringConfig.RalriTroSettings != null && Result.finishTime.Value > Result.course.ComplexScoringConfig.RalriTroSettings.Close)
						{
							// Minutes late are rounded up and multiplied by LateFinishPerMinute.
							// Example: 2 min 10 s late with 3 points per minute gives 3 × 3 = 9
							// points deducted.
							int num2 = (int)Math.Ceiling((Result.finishTime.Value - Result.course.ComplexScoringConfig.RalriTroSettings.Close).TotalMinutes);
							int num3 = num2 * Result.course.ComplexScoringConfig.SuperPowerSettings.LateFinishPerMinute;
							finishPenalty = num3;
							new ResultDetail(Result, line).SubtractPoints(Result.course.ComplexScoringConfig.SuperPowerSettings.PointsSetNumber, num3);
							// Past Max, the bonus points that ResultDetailTotals reports for the
							// points set are also subtracted and all bonus is dropped, on top of
							// the per-minute deduction.
							if (Result.course.ComplexScoringConfig.RalriTroSettings.Max.HasValue && Result.finishTime.Value > Result.course.ComplexScoringConfig.RalriTroSettings.Max.Value)
							{
								ResultDetail resultDetail = new ResultDetail(Result, line);
								decimal? pointsBonus = Result.ResultDetailTotals.GetPointsBonus(Result.course.ComplexScoringConfig.SuperPowerSettings.PointsSetNumber);
								if (pointsBonus.HasValue)
								{
									resultDetail.SubtractPoints(Result.course.ComplexScoringConfig.SuperPowerSettings.PointsSetNumber, pointsBonus.Value);
								}
								resultDetail.LoseAllBonus();
								line.AddNote("Over Max");
							}
							else
							{
								line.AddNote("Over Close");
							}
						}
					}
					// This processor never returns true, whatever the punch.
					return false;
				}

				/// <summary>
				/// Exports the finish penalty, a blank separator, one column per mission (its bonus
				/// when complete, otherwise blank), another separator, and one column per purchase
				/// control (its penalty only when positive), labelled by the control's short name.
				/// </summary>
				public override ExportColumn[] ExportColumns
				{
					get
					{
						List<ExportColumn> list = new List<ExportColumn>(base.ExportColumns);
						list.Add(new ExportColumnString(Result.entryConcrete, finishPenalty.ToString(), "Finish Penalty"));
						list.Add(new ExportColumnString(Result.entryConcrete, string.Empty, string.Empty));
						foreach (SuperPowerResultMission missionPunch in missionPunches)
						{
							list.Add(new ExportColumnString(Result.entryConcrete, missionPunch.MissionComplete ? missionPunch.Mission.Bonus.ToString() : string.Empty, "Mission " + missionPunch.Mission.MissionNumber));
						}
						list.Add(new ExportColumnString(Result.entryConcrete, string.Empty, string.Empty));
						foreach (SuperPowerResultCodePurchase codePurchase in codePurchases)
						{
							list.Add(new ExportColumnString(Result.entryConcrete, (codePurchase.Penalty <= 0) ? string.Empty : codePurchase.Penalty.ToString(), Result.course.Event.ControlNamingModel.CourseControlNameShort(codePurchase.Control)));
						}
						return list.ToArray();
					}
				}
			}

			/// <summary>
			/// Gives bonus time for chain controls punched in unbroken order within a group,
			/// starting at order 1. The accepted bonuses are kept per group for export.
			/// </summary>
			private class CPChainBPResultProcessor : ResultProcessorBaseOld
			{
				/// <summary>
				/// The last chain control accepted in sequence. Punches at controls with no chain
				/// config leave it unchanged, and a dummy chain control clears it.
				/// </summary>
				private ChainControl lastChainControl;

				private VisitedBeforeComponent visitedBeforeComponent = new VisitedBeforeComponent();

				/// <summary>
				/// Filled in the constructor with one list per group in GroupNumbers, so the lookup
				/// by group in ProcessPunch finds its key.
				/// </summary>
				private Dictionary<int, List<ResultDetail>> bonusesPerGroup = new Dictionary<int, List<ResultDetail>>();

				/// <summary>
				/// Lists the distinct chain groups in course-control order. It is recomputed on
				/// every access.
				/// </summary>
				private int[] GroupNumbers
				{
					get
					{
						List<int> list = new List<int>();
						foreach (CourseControl item in Result.course.OnlyVariant.Controls)
						{
							if (item.ComplexScoringConfig.ChainControl != null && !list.Contains(item.ComplexScoringConfig.ChainControl.Group))
							{
								list.Add(item.ComplexScoringConfig.ChainControl.Group);
							}
						}
						return list.ToArray();
					}
				}

				public CPChainBPResultProcessor(ComplexScoringResult result)
					: base(result)
				{
					int[] groupNumbers = GroupNumbers;
					foreach (int key in groupNumbers)
					{
						bonusesPerGroup.Add(key, new List<ResultDetail>());
					}
				}

				public override bool ProcessorApplies
				{
					get
					{
						return GroupNumbers.Length > 0;
					}
				}

				public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
				{
					if (!alreadyInvalid)
					{
						// Clearing here means the next chain punch is accepted only if it has
						// order 1.
						if (punch.Control.ComplexScoringConfig.ChainControlDummy != null)
						{
							lastChainControl = null;
						}
						if (punch.Control.ComplexScoringConfig.ChainControl != null)
						{
							bool flag = true;
							// Order 1 is always accepted, which starts or restarts a chain. Any
							// other order needs the last accepted control to be in the same group
							// with an order one lower. Example: group 2 order 3 follows only group
							// 2 order 2.
							if (punch.Control.ComplexScoringConfig.ChainControl.Order != 1)
							{
								if (lastChainControl == null)
								{
									flag = false;
								}
								else if (punch.Control.ComplexScoringConfig.ChainControl.Group != lastChainControl.Group)
								{
									flag = false;
								}
								else if (punch.Control.ComplexScoringConfig.ChainControl.Order != lastChainControl.Order + 1)
								{
									flag = false;
								}
							}
							if (!flag)
							{
								line.AddNote("Incorrect sequence");
							}
							else
							{
								// Updated before the visited check, so revisiting a chain control
								// keeps the sequence going but earns no second bonus.
								lastChainControl = punch.Control.ComplexScoringConfig.ChainControl;
								if (visitedBeforeComponent.VisitedBefore(punch.Control))
								{
									line.AddNote("Visited before");
								}
								else
								{
									ResultDetail resultDetail = new ResultDetail(Result, line);
									resultDetail.AddBonusTime(punch.Control.ComplexScoringConfig.ChainControl.Bonus);
									bonusesPerGroup[punch.Control.ComplexScoringConfig.ChainControl.Group].Add(resultDetail);
									visitedBeforeComponent.AddControlVisit(punch.Control);
								}
							}
						}
					}
					return false;
				}

				/// <summary>
				/// Adds one ResultDetailTotal column per group, labelled with the group number,
				/// built from that group's recorded bonuses.
				/// </summary>
				public override ExportColumn[] ExportColumns
				{
					get
					{
						List<ExportColumn> list = new List<ExportColumn>(base.ExportColumns);
						int[] groupNumbers = GroupNumbers;
						foreach (int group in groupNumbers)
						{
							list.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, new ResultDetailTotal(Result, bonusesPerGroup[group].ToArray()), group.ToString(), false));
						}
						return list.ToArray();
					}
				}
			}

			private partial class EstimateRaceResultProcessor : ResultProcessorBaseOld
			{
				private partial class EstimateRacesResultRace
				{
					/// <summary>
					/// The configured race that this tracker follows.
					/// </summary>
					private EstimateRace race;

					/// <summary>
					/// Set on the first successful finish; a later finish for the same race only
					/// adds "Already complete".
					/// </summary>
					public bool Complete;

					/// <summary>
					/// Start time per discipline index. Index 0 is set at a Start control and later
					/// indexes at Transition controls.
					/// </summary>
					public TimeSpan?[] DisciplineStartTimes;

					/// <summary>
					/// Finish time per discipline index. Index 0 is set at a Transition control and
					/// the last index at the Finish control.
					/// </summary>
					public TimeSpan?[] DisciplineFinishTimes;
				}

				/// <summary>
				/// One tracker per configured race, keyed by race number.
				/// </summary>
				private Dictionary<int, EstimateRacesResultRace> races = new Dictionary<int, EstimateRacesResultRace>();

				/// <summary>
				/// Set when any Start or Finish punch fails the discipline check; it is never
				/// reset.
				/// </summary>
				private bool hadIncorrectDiscipline;

				/// <summary>
				/// Each team card's declared discipline, null until declared.
				/// </summary>
				private Dictionary<CardNumber, Discipline> disciplinesPerCard = new Dictionary<CardNumber, Discipline>();

				/// <summary>
				/// The race number each card is currently in, or null when it is in none.
				/// </summary>
				private Dictionary<CardNumber, int?> currentRacePerCard = new Dictionary<CardNumber, int?>();

				/// <summary>
				/// Adds a null discipline and a null current race for every team card, and one
				/// tracker per configured race. Each tracker gets the entry's manual value stored
				/// under the race number as text, which is null if that value is not a
				/// ManualValueString.
				/// </summary>
				public EstimateRaceResultProcessor(ComplexScoringResult result)
					: base(result)
				{
					if (ProcessorApplies)
					{
						foreach (CardNumber cardNumber in result.cardNumbers)
						{
							disciplinesPerCard.Add(cardNumber, null);
							currentRacePerCard.Add(cardNumber, null);
						}
						EstimateRace[] estimateRace = Result.course.ComplexScoringConfig.EstimateRaceSettings.EstimateRace;
						foreach (EstimateRace estimateRace2 in estimateRace)
						{
							ManualValueString manualValue = result.entry.GetManualValue(estimateRace2.Number.ToString()) as ManualValueString;
							races.Add(estimateRace2.Number, new EstimateRacesResultRace(estimateRace2, manualValue));
						}
					}
				}

				public override bool ProcessorApplies
				{
					get
					{
						return Result.course.ComplexScoringConfig.EstimateRaceSettings != null;
					}
				}

				/// <summary>
				/// Only cards with no declared discipline are set, so a card's first declaration is
				/// the one that holds.
				/// </summary>
				private void DeclareDiscipline(CardNumber[] cardNumbers, Discipline discipline)
				{
					foreach (CardNumber key in cardNumbers)
					{
						if (disciplinesPerCard[key] == null)
						{
							disciplinesPerCard[key] = discipline;
						}
					}
				}

				/// <summary>
				/// Every card must have declared a discipline with the same Name; disciplines are
				/// compared by name only. An empty card array passes.
				/// </summary>
				private bool CheckDiscipline(CardNumber[] cardNumbers, Discipline discipline)
				{
					foreach (CardNumber key in cardNumbers)
					{
						if (disciplinesPerCard[key] == null || disciplinesPerCard[key].Name != discipline.Name)
						{
							return false;
						}
					}
					return true;
				}

				private Discipline GetDiscipline(CardNumber cardNumber)
				{
					return disciplinesPerCard[cardNumber];
				}

				private bool AnyCardNotDeclared
				{
					get
					{
						foreach (CardNumber key in disciplinesPerCard.Keys)
						{
							if (disciplinesPerCard[key] == null)
							{
								return true;
							}
						}
						return false;
					}
				}

				private void SetCurrentRace(CardNumber[] cardNumbers, int? raceNumber)
				{
					foreach (CardNumber key in cardNumbers)
					{
						currentRacePerCard[key] = raceNumber;
					}
				}

				/// <summary>
				/// Every card must currently be in this race; a card with no current race fails.
				/// </summary>
				private bool CheckCurrentRace(CardNumber[] cardNumbers, EstimateRace race)
				{
					foreach (CardNumber key in cardNumbers)
					{
						if (currentRacePerCard[key].HasValue)
						{
							if (currentRacePerCard[key].Value == race.Number)
							{
								continue;
							}
						}
						return false;
					}
					return true;
				}

				/// <summary>
				/// Returns the first configured race with this number, or null when there is none.
				/// </summary>
				private EstimateRace FindRace(int raceNumber)
				{
					EstimateRace[] estimateRace = Result.course.ComplexScoringConfig.EstimateRaceSettings.EstimateRace;
					foreach (EstimateRace estimateRace2 in estimateRace)
					{
						if (raceNumber == estimateRace2.Number)
						{
							return estimateRace2;
						}
					}
					return null;
				}

				public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
				{
					if (!alreadyInvalid)
					{
						if (punch.Control.ComplexScoringConfig.EstimateRaceDeclaration != null)
						{
							DeclareDiscipline(punch.CardNumbersPunched, punch.Control.ComplexScoringConfig.EstimateRaceDeclaration.Discipline);
						}
						if (punch.Control.ComplexScoringConfig.EstimateRaceControl != null)
						{
							EstimateRace estimateRace = FindRace(punch.Control.ComplexScoringConfig.EstimateRaceControl.RaceNumber);
							EstimateRaceControlType controlType = punch.Control.ComplexScoringConfig.EstimateRaceControl.ControlType;
							switch (controlType)
							{
							// Every punching card must have declared the race's first discipline.
							// The race then becomes their current race and the earliest punch time
							// becomes the start of discipline 0.
							case EstimateRaceControlType.Start:
							{
								if (!CheckDiscipline(punch.CardNumbersPunched, estimateRace.Discipline[0]))
								{
									hadIncorrectDiscipline = true;
									line.AddNote("Incorrect discipline");
									break;
								}
								SetCurrentRace(punch.CardNumbersPunched, estimateRace.Number);
								races[estimateRace.Number].DisciplineStartTimes[0] = MinPunchTime(punch, false);
								break;
							}
							// For each discipline index, collects the punch times of the cards
							// that punched here and declared that discipline. Index 0 means
							// leaving the first discipline: those cards must be in this race, the
							// latest time is its finish, and their current race is cleared. Any
							// later index starts that discipline at the earliest time and puts
							// those cards in the race.
							case EstimateRaceControlType.Transition:
							{
								int num = 0;
								while (num < estimateRace.Discipline.Length)
								{
									List<TimeSpan> list = new List<TimeSpan>();
									List<CardNumber> list2 = new List<CardNumber>();
									for (int j = 0; j < Result.cardNumbers.Length; j++)
									{
										TimeSpan? timeSpan = punch.PunchTimeForCard(Result.cardNumbers[j]);
										if (timeSpan.HasValue && GetDiscipline(Result.cardNumbers[j]) != null && GetDiscipline(Result.cardNumbers[j]).Name == estimateRace.Discipline[num].Name)
										{
											list.Add(timeSpan.Value);
											list2.Add(Result.cardNumbers[j]);
										}
									}
									if (list.Count <= 0)
									{
										num++;
										continue;
									}
									// When fewer matching cards punched than NumberToPunch
									// requires, only the note is added and this discipline index
									// records nothing.
									if (punch.Control.NumberToPunch.HasValue && list.Count < punch.Control.NumberToPunch.Value)
									{
										line.AddNote(punch.Control.NumberToPunch.ToString() + " to dip");
										num++;
										continue;
									}
									if (num == 0)
									{
										if (!CheckCurrentRace(list2.ToArray(), estimateRace))
										{
											line.AddNote("Not current race");
										}
										else
										{
											races[estimateRace.Number].DisciplineFinishTimes[num] = TimeFunctions.MaxTime(list.ToArray());
											SetCurrentRace(list2.ToArray(), null);
										}
									}
									else
									{
										races[estimateRace.Number].DisciplineStartTimes[num] = TimeFunctions.MinTime(list.ToArray());
										SetCurrentRace(list2.ToArray(), estimateRace.Number);
									}
									num++;
								}
								break;
							}
							// The cards must have the race's last discipline and be in this race.
							// The latest punch time becomes the last discipline's finish and the
							// current race is cleared. Each transition i must then have a start
							// for discipline i and a finish for discipline i-1, with the start not
							// earlier than the finish.
							case EstimateRaceControlType.Finish:
							{
								if (!CheckDiscipline(punch.CardNumbersPunched, estimateRace.Discipline[estimateRace.Discipline.Length - 1]))
								{
									hadIncorrectDiscipline = true;
									line.AddNote("Incorrect discipline");
									break;
								}
								if (!CheckCurrentRace(punch.CardNumbersPunched, estimateRace))
								{
									line.AddNote("Not current race");
									break;
								}
								races[estimateRace.Number].DisciplineFinishTimes[estimateRace.Discipline.Length - 1] = MaxPunchTime(punch, false);
								SetCurrentRace(punch.CardNumbersPunched, null);
								bool flag = true;
								for (int i = 1; i < estimateRace.Discipline.Length; i++)
								{
									if (!races[estimateRace.Number].DisciplineStartTimes[i].HasValue || !races[estimateRace.Number].DisciplineFinishTimes[i - 1].HasValue)
									{
										line.AddNote("No transition");
										flag = false;
										break;
									}
									if (races[estimateRace.Number].DisciplineStartTimes[i].Value < races[estimateRace.Number].DisciplineFinishTimes[i - 1].Value)
									{
										line.AddNote("Negative transition");
										flag = false;
										break;
									}
								}
								if (!flag)
								{
									break;
								}
								if (races[estimateRace.Number].Complete)
								{
									line.AddNote("Already complete");
									break;
								}
								races[estimateRace.Number].Complete = true;
								// Elapsed time runs from the start of discipline 0 to the latest
								// card punch at this finish.
								TimeSpan timeSpan2 = MaxPunchTime(punch, false) - races[estimateRace.Number].DisciplineStartTimes[0].Value;
								TimeSpan timeSpan3 = TimeSpan.Zero;
								TimeSpan? timeSpan4 = default(TimeSpan?);
								TimeSpan? timeSpan5 = default(TimeSpan?);
								EstimateRaceLevel[] estimateRaceLevel = estimateRace.EstimateRaceLevel;
								foreach (EstimateRaceLevel estimateRaceLevel2 in estimateRaceLevel)
								{
									// Keeps the smallest Bonus of all levels. The level whose Name
									// equals the declared estimate supplies the target time and
									// its own bonus, and when no level matches the target stays
									// zero.
									if (!timeSpan5.HasValue || (!(estimateRaceLevel2.Bonus >= timeSpan5.GetValueOrDefault())))
									{
										timeSpan5 = estimateRaceLevel2.Bonus;
									}
									if (estimateRaceLevel2.Name == races[estimateRace.Number].Estimate)
									{
										timeSpan3 = estimateRaceLevel2.Time;
										timeSpan4 = estimateRaceLevel2.Bonus;
									}
								}
								ResultDetail resultDetail = new ResultDetail(Result, line);
								// Over the target, the penalty is whole bands started times
								// PenaltyAmount, and only the smallest bonus is given. Example: 95
								// s over with 60 s bands and a 1 min amount gives 2 bands and 2
								// min. At or under target, the declared level's bonus is given.
								if (timeSpan2 > timeSpan3)
								{
									TimeSpan timeSpan6 = timeSpan2 - timeSpan3;
									double totalSeconds = timeSpan6.TotalSeconds;
									TimeSpan penaltyBand = Result.course.ComplexScoringConfig.EstimateRaceSettings.PenaltyBand;
									int num2 = (int)Math.Ceiling(totalSeconds / penaltyBand.TotalSeconds);
									double num3 = num2;
									TimeSpan penaltyAmount = Result.course.ComplexScoringConfig.EstimateRaceSettings.PenaltyAmount;
									TimeSpan timeSpan7 = TimeSpan.FromMinutes(num3 * penaltyAmount.TotalMinutes);
									resultDetail.AddPenaltyTime(timeSpan7);
									if (timeSpan5.HasValue)
									{
										resultDetail.AddBonusTime(timeSpan5.Value);
									}
								}
								else if (timeSpan4.HasValue)
								{
									resultDetail.AddBonusTime(timeSpan4.Value);
								}
								line.AddNote(Result.course.Event.CombinedEvent.FormatTimespanElapsed(timeSpan2) + " Declared: " + races[estimateRace.Number].Estimate);
								// This detail goes into the race's TotalBonus list, which
								// ExportColumns sums per race.
								races[estimateRace.Number].TotalBonus.Add(resultDetail);
								break;
							}
							}
						}
					}
					return false;
				}

				/// <summary>
				/// Exports whether any discipline check failed, whether any card never declared a
				/// discipline, and one total column per configured race, named after that race.
				/// </summary>
				public override ExportColumn[] ExportColumns
				{
					get
					{
						List<ExportColumn> list = new List<ExportColumn>(base.ExportColumns);
						list.Add(new ExportColumnString(Result.entryConcrete, hadIncorrectDiscipline.ToString(), "Incorrect Discipline"));
						list.Add(new ExportColumnString(Result.entryConcrete, AnyCardNotDeclared.ToString(), "Non Declaration"));
						EstimateRace[] estimateRace = Result.course.ComplexScoringConfig.EstimateRaceSettings.EstimateRace;
						foreach (EstimateRace estimateRace2 in estimateRace)
						{
							list.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, new ResultDetailTotal(Result, races[estimateRace2.Number].TotalBonus.ToArray()), estimateRace2.Name, false));
						}
						return list.ToArray();
					}
				}
			}
		}
	}
}
