/*
 * Scores several complex-scoring course types, each in a nested processor that resets its fields
 * in InitaliseStorage, checks each team punch in IsInvalid, applies it in ProcessPunch, and may
 * add result lines in AfterAllPunches and columns in ExportColumns. The takeover/alliance
 * processor gives roles to cards, opens items along supply lines, and tests a summed skill against
 * each open required level. The snooker processor makes reds and colours alternate, then moves to
 * a fixed colour sequence. The team-sequence processor counts a match when every group has the
 * same control at the same visit position. The per-visit processor sets a zero count for each
 * qualifying control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
	public partial class ComplexScoringResult
	{
		#region ResultProcessorContainer

		private static partial class ResultProcessorContainer
		{
			private partial class TakeoverOrAllianceSettingsResultProcessor : ResultProcessorBaseNew
			{
				public override void InitaliseStorage()
				{
					openBandResultComponent = new OpenBandResultComponent();
					bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();

					itemLookup = new Dictionary<int, ComplexScoringConfig.TakeoverOrAllianceSettingsTakeoverOrAllianceItem>();
					regionsToItemCount = new Dictionary<string, int>();

					rolesAssigned = new Dictionary<CardNumber, ComplexScoringConfig.TakeoverOrAllianceRoleControl>();

					itemPointsVisited = new List<int>();
					itemPointsWithSupplyLines = new List<int>();

					alliancesMade = new List<int>();
					takeoversMadeWithBonuses = new Dictionary<int, ResultDetailTotal>();

					regionalTakeoversMade = new Dictionary<string, int>();
					regionalBonuses = new Dictionary<string, ResultDetailTotal>();

					baseTakeoverSkill = 0;
					extraTakeoverSkill = 0;
					extraAllianceSkill = 0;

					foreach (ComplexScoringConfig.TakeoverOrAllianceSettingsRegion r in Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.Region)
					{
						regionsToItemCount.Add(r.Name, 0);
						regionalTakeoversMade.Add(r.Name, 0);
					}

					foreach (ComplexScoringConfig.TakeoverOrAllianceSettingsTakeoverOrAllianceItem i 
						in Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.TakeoverOrAllianceItem)
					{
						itemLookup.Add(i.Number, i);
						regionsToItemCount[i.Region]++;
					}
				}

				/// <summary>
				/// Only role controls can be rejected. A role punch must come from exactly one
				/// card, a card may hold only one role, and each role name goes to only one card.
				/// Example: card A punches the role control for a role and card B later punches the
				/// same role; B's punch is noted "Role already assigned".
				/// </summary>
				public override bool IsInvalid(ResultLine line, TeamPunch punch)
				{
					bool rtn = false;

					if (punch.Control.ComplexScoringConfig.TakeoverOrAllianceRoleControl != null)
					{
						if (punch.CardNumbersPunched.Length > 1)
						{
							line.AddNote("More than one dip!");
							return true;
						}
						else if (rolesAssigned.ContainsKey(punch.CardNumbersPunched[0]))
						{
							line.AddNote("Already got role");
							return true;
						}
						else
						{
							bool alreadyAssigned = false;

							// rolesAssigned is keyed by card, so finding whether a role name is
							// taken means scanning its values.
							foreach (ComplexScoringConfig.TakeoverOrAllianceRoleControl r in rolesAssigned.Values)
							{
								if (r.Name == punch.Control.ComplexScoringConfig.TakeoverOrAllianceRoleControl.Name)
								{
									alreadyAssigned = true;
									break;
								}
							}

							if (alreadyAssigned)
							{
								line.AddNote("Role already assigned");
								return true;
							}
						}
					}

					return rtn;
				}

				/// <summary>
				/// One control may carry several configs, and the steps run in order: role
				/// assignment, then extra skill, then the item. An extra-skill gain is therefore
				/// counted before an item attempt made on the same punch.
				/// </summary>
				public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
				{
					if (!invalid)
					{
						if (punch.Control.ComplexScoringConfig.TakeoverOrAllianceRoleControl != null)
						{
							// Dictionary.Add throws on a card that already has a role, so this
							// relies on IsInvalid having flagged such a punch.
							rolesAssigned.Add(punch.CardNumbersPunched[0], punch.Control.ComplexScoringConfig.TakeoverOrAllianceRoleControl);
						}

						if (punch.Control.ComplexScoringConfig.TakeoverOrAllianceExtraSkillControl != null)
						{
							extraTakeoverSkill += punch.Control.ComplexScoringConfig.TakeoverOrAllianceExtraSkillControl.TakeoverSkill;
							extraAllianceSkill += punch.Control.ComplexScoringConfig.TakeoverOrAllianceExtraSkillControl.AllianceSkill;

							AddExtraSkillsBalanceNote(line);
						}

						if (punch.Control.ComplexScoringConfig.TakeoverOrAllianceItemControl != null)
						{
							// Each item is handled once. A revisit only adds a note and spends no
							// skill.
							if (itemPointsVisited.Contains(punch.Control.ComplexScoringConfig.TakeoverOrAllianceItemControl.Number))
							{
								line.AddNote("Already visited");
								return;
							}

							// An item can be entered only if it is a possible start or a neighbour
							// of an item already visited. Example: visiting start item 1 with
							// neighbours 2 and 3 opens 2 and 3, while punching item 5 first is
							// noted "No supply line".
							if (!itemLookup[punch.Control.ComplexScoringConfig.TakeoverOrAllianceItemControl.Number].PossibleStart 
								&& !itemPointsWithSupplyLines.Contains(punch.Control.ComplexScoringConfig.TakeoverOrAllianceItemControl.Number))
							{
								line.AddNote("No supply line");
								return;
							}

							// The item is marked visited and its neighbours are opened before any
							// attempt, so the supply line grows even when the attempt later fails
							// or too few cards punched.
							itemPointsVisited.Add(punch.Control.ComplexScoringConfig.TakeoverOrAllianceItemControl.Number);

							foreach (int n in itemLookup[punch.Control.ComplexScoringConfig.TakeoverOrAllianceItemControl.Number].Neighbour)
							{
								if (!itemPointsWithSupplyLines.Contains(n))
								{
									itemPointsWithSupplyLines.Add(n);
								}
							}

							if (punch.CardNumbersPunched.Length >= 2)
							{
								if (!rolesAssigned.ContainsKey(punch.CardNumbersPunched[0]) || !rolesAssigned.ContainsKey(punch.CardNumbersPunched[1]))
								{
									line.AddNote("Role(s) not defined");
									return;
								}

								string itemRegion = itemLookup[punch.Control.ComplexScoringConfig.TakeoverOrAllianceItemControl.Number].Region;

								int skill = 0;

								StringBuilder counterString = new StringBuilder();

								// The base takeover skill counts only toward takeovers. It grows
								// through BonusTakeoverSkill from earlier successes.
								if (!punch.Control.ComplexScoringConfig.TakeoverOrAllianceItemControl.IsAlly)
								{
									skill += baseTakeoverSkill;
									counterString.Append(baseTakeoverSkill.ToString());
									counterString.Append(Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.BaseTakeoverSkillLabel ?? string.Empty);
									counterString.Append("/");
								}

								// Role level is the lead's alliance or takeover skill, plus both
								// cards' personalities, plus any pair bonus. Example:
								// TakeoverSkill 3, personalities 1 and 2, and a pair bonus of 1
								// give 7.
								int roleLevel = punch.Control.ComplexScoringConfig.TakeoverOrAllianceItemControl.IsAlly ?
									rolesAssigned[punch.CardNumbersPunched[0]].AllianceSkill
									: rolesAssigned[punch.CardNumbersPunched[0]].TakeoverSkill
									;

								roleLevel += rolesAssigned[punch.CardNumbersPunched[0]].Personality;
								roleLevel += rolesAssigned[punch.CardNumbersPunched[1]].Personality;

								// The pair bonus is looked up only in the lead's list, using the
								// first entry whose OtherName equals the second role's name.
								if (rolesAssigned[punch.CardNumbersPunched[0]].PersonalityPair != null)
								{
									foreach (ComplexScoringConfig.TakeoverOrAllianceRoleControlPersonalityPair p
										in rolesAssigned[punch.CardNumbersPunched[0]].PersonalityPair)
									{
										if (p.OtherName == rolesAssigned[punch.CardNumbersPunched[1]].Name)
										{
											roleLevel += p.Personality;
											break;
										}
									}
								}

								skill += roleLevel;

								counterString.Append(roleLevel.ToString());
								counterString.Append(Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.RoleLevelLabel ?? string.Empty);
								counterString.Append("/");

								int extraLevel = punch.Control.ComplexScoringConfig.TakeoverOrAllianceItemControl.IsAlly ?
									extraAllianceSkill
									: extraTakeoverSkill
									;

								skill += extraLevel;

								counterString.Append(extraLevel.ToString());
								counterString.Append(Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.ExtraSkillLabel ?? string.Empty);

								bool madeAttempt = false;

								// Without a minimum punch time no band is tried, and the punch
								// ends up noted "Closed".
								if (MinPunchTime(punch, false).HasValue)
								{
									// Every RequiredLevel whose OpenBand contains the punch time
									// makes an attempt. IsOpen is given that single time as both
									// start and end.
									foreach (ComplexScoringConfig.TakeoverOrAllianceItemControlRequiredLevel m 
										in punch.Control.ComplexScoringConfig.TakeoverOrAllianceItemControl.RequiredLevel)
									{
										if (openBandResultComponent.IsOpen(m.OpenBand, MinPunchTime(punch, false).Value, MinPunchTime(punch, false).Value) && !takeoversMadeWithBonuses.ContainsKey(punch.Control.ComplexScoringConfig.TakeoverOrAllianceItemControl.Number))
										{
											madeAttempt = true;

											// The win margin is added to the required level.
											// Example: Level 8 and SkillLevelToWinBy 1 give must
											// 9, which a skill of 10 meets and a skill of 8 does
											// not.
											int must = m.Level + 
												Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.SkillLevelToWinBy;

											bool success = true;

											// Once MaxAlliances alliances exist, a further
											// alliance attempt only notes the cap.
											if (punch.Control.ComplexScoringConfig.TakeoverOrAllianceItemControl.IsAlly && alliancesMade.Count >= 
												Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.MaxAlliances)
											{
												line.AddNote("Already made " + Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.MaxAlliances.ToString() + " " 
													+ Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.AllianceName);
											}
											else
											{
												line.AddNote(counterString.ToString() + "vs" + m.Level.ToString());

												if (skill < must)
												{
													line.AddNote("Insufficient");
												}
												else
												{
													ResultDetailTotal regionalResult = null;
													// The item's own bonus result is kept with the
													// takeover so it can be exported per item and summed
													// in the total.
													if (punch.Control.ComplexScoringConfig.TakeoverOrAllianceItemControl.BonusPenaltyTimeOrPoints != null)
													{
														regionalResult = bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(Result, line, 
															punch.Control, punch.Control.ComplexScoringConfig.TakeoverOrAllianceItemControl.BonusPenaltyTimeOrPoints, null);
													}

													// A BonusTakeoverSkill raises the base takeover
													// skill for all later takeover attempts, whether it
													// was earned by an alliance or a takeover.
													if (punch.Control.ComplexScoringConfig.TakeoverOrAllianceItemControl.BonusTakeoverSkill != null)
													{
														baseTakeoverSkill += punch.Control.ComplexScoringConfig.TakeoverOrAllianceItemControl.BonusTakeoverSkill.Value;
													}

													if (punch.Control.ComplexScoringConfig.TakeoverOrAllianceItemControl.IsAlly)
													{
														line.AddNote(Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.AllianceName);

														alliancesMade.Add(punch.Control.ComplexScoringConfig.TakeoverOrAllianceItemControl.Number);
													}
													else
													{
														line.AddNote(Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.TakeoverName);

														// Once taken, later open bands for the same item
														// are skipped.
														takeoversMadeWithBonuses.Add(punch.Control.ComplexScoringConfig.TakeoverOrAllianceItemControl.Number,
															regionalResult);

														regionalTakeoversMade[itemRegion]++;

														if (regionalTakeoversMade[itemRegion] == regionsToItemCount[itemRegion])
														{
															ResultDetailTotal regionalBonus = null;

															// The first region with a matching name supplies the
															// bonus. A region without BonusPenaltyTimeOrPoints
															// leaves regionalBonus null.
															foreach (ComplexScoringConfig.TakeoverOrAllianceSettingsRegion r 
																in Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.Region)
															{
																if (r.Name == itemRegion)
																{
																	if (r.BonusPenaltyTimeOrPoints == null)
																	{
																		break;
																	}

																	regionalBonus = bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(Result, line, 
																		null, r.BonusPenaltyTimeOrPoints, null);

																	break;
																}
															}
															// The region is recorded even with a null bonus, so
															// the export still marks it "Y".
															regionalBonuses.Add(itemRegion, regionalBonus);
														}
													}

													if (rolesAssigned[punch.CardNumbersPunched[0]].Region == itemRegion)
													{
														success = false;
													}
												}
											}

											if (success)
											{
												// must is taken from the extra pool of the matching
												// kind, floored at zero. Example: an extra takeover
												// skill of 5 and must 9 leave 0.
												if (!punch.Control.ComplexScoringConfig.TakeoverOrAllianceItemControl.IsAlly)
												{
													extraTakeoverSkill -= must;
													if (extraTakeoverSkill < 0)
													{
														extraTakeoverSkill = 0;
													}
												}
												else
												{
													extraAllianceSkill -= must;
													if (extraAllianceSkill < 0)
													{
														extraAllianceSkill = 0;
													}
												}
											}

											// The balance is noted after every attempt, whatever
											// its outcome.
											AddExtraSkillsBalanceNote(line);
										}
									}
								}

								// "Closed" covers no punch time, no band open at that time, and an
								// item already taken over.
								if (!madeAttempt)
								{
									line.AddNote("Closed");
								}
							}
						}
					}
				}

				/// <summary>
				/// Writes "&lt;ExtraSkillLabel&gt; Balance
				/// &lt;takeover&gt;&lt;ExtraTakeoverSkillLabel&gt;
				/// &lt;alliance&gt;&lt;ExtraAllianceSkillLabel&gt;", but only when all three labels
				/// are non-empty.
				/// </summary>
				private void AddExtraSkillsBalanceNote(ResultLine line)
				{
					if (!string.IsNullOrEmpty(Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.ExtraSkillLabel) 
						&& !string.IsNullOrEmpty(Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.ExtraTakeoverSkillLabel) 
						&& !string.IsNullOrEmpty(Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.ExtraAllianceSkillLabel))
					{
						StringBuilder stringBuilder = new StringBuilder();

						stringBuilder.Append(Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.ExtraSkillLabel);
						stringBuilder.Append(" Balance ");
						stringBuilder.Append(extraTakeoverSkill);
						stringBuilder.Append(Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.ExtraTakeoverSkillLabel);
						stringBuilder.Append(" ");
						stringBuilder.Append(extraAllianceSkill);
						stringBuilder.Append(Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.ExtraAllianceSkillLabel);

						line.AddNote(stringBuilder.ToString());
					}
				}

				/// <summary>
				/// Only takeovers count toward MinTakeoversToNotFail; alliances do not. When too
				/// few are made, a failing line with no punch is added to the result.
				/// </summary>
				public override void AfterAllPunches()
				{
					base.AfterAllPunches();

					if (takeoversMadeWithBonuses.Count < Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.MinTakeoversToNotFail)
					{
						var failLine = new ResultLine(Result, null, false);
						failLine.DescriptionForNoPunch = Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.TakeoverName;
						failLine.AddNote(takeoversMadeWithBonuses.Count.ToString() + " - fail");
						new ResultDetail(Result, failLine).Fail();
						Result.AddLine(failLine);
					}
				}

				/// <summary>
				/// Columns follow config order. Each item gets a taken flag, its bonus and an
				/// alliance flag. Then come the takeover and alliance counts, a flag and bonus for
				/// each region, and one total built from every stored takeover and regional bonus.
				/// </summary>
				public override ExportColumn[] ExportColumns
				{
					get
					{
						List<ExportColumn> exportColumnList = new List<ExportColumn>(base.ExportColumns);

						foreach (ComplexScoringConfig.TakeoverOrAllianceSettingsTakeoverOrAllianceItem i 
							in Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.TakeoverOrAllianceItem)
						{
							exportColumnList.Add(new ExportColumnString(Result.entryConcrete, takeoversMadeWithBonuses.ContainsKey(i.Number) ? "Y" : string.Empty,
								i.Number.ToString() + " " + Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.TakeoverName));

							exportColumnList.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, takeoversMadeWithBonuses.ContainsKey(i.Number) 
								? takeoversMadeWithBonuses[i.Number] : null, i.Number.ToString() + " " + Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.TakeoverName + " Bonus",
								false));

							exportColumnList.Add(new ExportColumnString(Result.entryConcrete, alliancesMade.Contains(i.Number) ? "Y" : string.Empty,
								i.Number.ToString() + " " + Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.AllianceName));
						}

						exportColumnList.Add(new ExportColumnInt(Result.entryConcrete, takeoversMadeWithBonuses.Count, 
							Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.TakeoverName + " Count"));

						exportColumnList.Add(new ExportColumnInt(Result.entryConcrete, alliancesMade.Count, 
							Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.AllianceName + " Count"));

						foreach (ComplexScoringConfig.TakeoverOrAllianceSettingsRegion r in Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.Region)
						{
							exportColumnList.Add(new ExportColumnString(Result.entryConcrete, regionalBonuses.ContainsKey(r.Name) ? "Y" : string.Empty, r.Name));
							exportColumnList.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, 
								regionalBonuses.ContainsKey(r.Name) ? regionalBonuses[r.Name] : null, r.Name + " Bonus", false));
						}

						List<ResultDetailBase> allBonuses = new List<ResultDetailBase>();
						foreach (ResultDetailBase t in takeoversMadeWithBonuses.Values)
						{
							allBonuses.Add(t);
						}
						foreach (ResultDetailBase r in regionalBonuses.Values)
						{
							allBonuses.Add(r);
						}

						exportColumnList.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, new ResultDetailTotal(Result, allBonuses.ToArray()), 
							"Total " + Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings.TakeoverName + " Bonus", false));

						return exportColumnList.ToArray();
					}
				}
			}

			/// <summary>
			/// Punches must alternate red then colour while reds remain. After the white, or after
			/// the last red when there is no white, colours must follow the sequence starting at
			/// Yellow.
			/// </summary>
			private class SnookerResultProcessor : ResultProcessorBaseNew
			{
				private VisitedBeforeComponent visitedBeforeComponent;

				/// <summary>
				/// Null while in the red/colour phase; otherwise the colour that must be punched
				/// next.
				/// </summary>
				private ComplexScoringConfig.SnookerColour? nextInColourSequence;
				/// <summary>
				/// Set by a red and cleared by a colour in the red phase. Used to stop red after
				/// red, and colour without a red.
				/// </summary>
				private bool lastBallRed;
				private bool whiteExists;
				/// <summary>
				/// Starts as the number of red controls on the course and counts down with each
				/// valid red.
				/// </summary>
				private int numberRedsLeft;

				public SnookerResultProcessor(ComplexScoringResult result)
					: base(result)
				{
				}

				/// <summary>
				/// True when any control of the course's only variant has a snooker config.
				/// </summary>
				public override bool ProcessorApplies
				{
					get
					{
						foreach (CourseControl c in Result.course.OnlyVariant.Controls)
						{
							if (c.ComplexScoringConfig.SnookerControl != null)
							{
								return true;
							}
						}
						return false;
					}
				}

				/// <summary>
				/// Counts the red controls and detects whether a white control exists. These decide
				/// when the colour sequence starts.
				/// </summary>
				public override void InitaliseStorage()
				{
					visitedBeforeComponent = new VisitedBeforeComponent();

					nextInColourSequence = null;
					lastBallRed = false;
					whiteExists = false;
					numberRedsLeft = 0;

					foreach (CourseControl c in Result.course.OnlyVariant.Controls)
					{
						if (c.ComplexScoringConfig.SnookerControl != null)
						{
							switch (c.ComplexScoringConfig.SnookerControl.Colour)
							{
								case ComplexScoringConfig.SnookerColour.White:
									whiteExists = true;
									break;

								case ComplexScoringConfig.SnookerColour.Red:
									numberRedsLeft++;
									break;
							}
						}
					}
				}

				/// <summary>
				/// White and each red may be punched only once, and a red may not follow a red.
				/// Colours are not checked for revisits: in the red phase a colour needs a red just
				/// before it, and in the sequence it must be the expected colour.
				/// </summary>
				public override bool IsInvalid(ResultLine line, TeamPunch punch)
				{
					bool rtn = false;

					if (punch.Control.ComplexScoringConfig.SnookerControl != null)
					{
						switch (punch.Control.ComplexScoringConfig.SnookerControl.Colour)
						{
							case ComplexScoringConfig.SnookerColour.White:
								if (visitedBeforeComponent.VisitedBefore(punch.Control))
								{
									line.AddNote("Visited before");
									rtn = true;
								}
								break;

							case ComplexScoringConfig.SnookerColour.Red:
								if (visitedBeforeComponent.VisitedBefore(punch.Control))
								{
									line.AddNote("Visited before");
									rtn = true;
								}
								else if (lastBallRed)
								{
									line.AddNote("No colour potted");
									rtn = true;
								}
								break;

							default:
								// In the sequence a wrong colour is rejected, and the note names
								// the colour expected.
								if (nextInColourSequence != null)
								{
									if (punch.Control.ComplexScoringConfig.SnookerControl.Colour != nextInColourSequence.Value)
									{
										line.AddNote("Not " + CommonFunctions.FormatEnumName(nextInColourSequence.Value.ToString()));
										rtn = true;
									}
								}
								else if (!lastBallRed)
								{
									line.AddNote("No red potted");
									rtn = true;
								}
								break;
						}
					}

					return rtn;
				}

				/// <summary>
				/// Scores the configured Points when set, otherwise the colour's numeric enum
				/// value, into the control's PointsSetNumber.
				/// </summary>
				public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
				{
					if (!invalid && punch.Control.ComplexScoringConfig.SnookerControl != null)
					{
						decimal points;
						if (punch.Control.ComplexScoringConfig.SnookerControl.Points.HasValue)
						{
							points = punch.Control.ComplexScoringConfig.SnookerControl.Points.Value;
						}
						else
						{
							points = (int)punch.Control.ComplexScoringConfig.SnookerControl.Colour;
						}

						new ResultDetail(Result, line).AddPoints(punch.Control.ComplexScoringConfig.SnookerControl.PointsSetNumber, 
							points);

						switch (punch.Control.ComplexScoringConfig.SnookerControl.Colour)
						{
							// Punching the white starts the sequence at Yellow, however many reds
							// are left.
							case ComplexScoringConfig.SnookerColour.White:
								visitedBeforeComponent.AddControlVisit(punch.Control);
								nextInColourSequence = ComplexScoringConfig.SnookerColour.Yellow;
								break;

							case ComplexScoringConfig.SnookerColour.Red:
								visitedBeforeComponent.AddControlVisit(punch.Control);
								numberRedsLeft--;
								lastBallRed = true;
								break;

							default:
								if (nextInColourSequence != null)
								{
									// Adding 1 to the nullable enum moves to the member whose
									// underlying value is one higher.
									nextInColourSequence = nextInColourSequence + 1;
								}
								else
								{
									lastBallRed = false;

									// With no white on the course, the colour punched after the
									// last red starts the sequence. Example with two reds: red,
									// colour, red (count 0), colour, and now Yellow is required.
									// With a white on the course, only the white starts the
									// sequence.
									if (!whiteExists && numberRedsLeft == 0)
									{
										nextInColourSequence = ComplexScoringConfig.SnookerColour.Yellow;
									}
								}
								break;
						}
					}
				}
			}

			/// <summary>
			/// Compares the order in which groups visit named controls and rewards positions where
			/// all groups visited the same control.
			/// </summary>
			private class TeamSequenceResultProcessor : ResultProcessorBaseNew
			{
				private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
				private BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;

				/// <summary>
				/// For each group, the control names it has visited, in punch order.
				/// </summary>
				private Dictionary<string, List<string>> groupToVisits;
				/// <summary>
				/// For each control name, whether it has matched at least once. Later matches do
				/// not change it.
				/// </summary>
				private Dictionary<string, bool> controlNameToMatches;

				private List<ResultDetailBase> allBonuses;
				private ResultDetailBase totalMatchBonus;

				public TeamSequenceResultProcessor(ComplexScoringResult result)
					: base(result)
				{
				}

				public override bool ProcessorApplies
				{
					get
					{
						return Result.course.ComplexScoringConfig.TeamSequenceSettings != null;
					}
				}

				/// <summary>
				/// Builds one entry per distinct group name and per distinct control name found on
				/// the course. Repeats are skipped rather than added twice.
				/// </summary>
				public override void InitaliseStorage()
				{
					bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
					bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();

					groupToVisits = new Dictionary<string, List<string>>();
					controlNameToMatches = new Dictionary<string, bool>();

					allBonuses = new List<ResultDetailBase>();
					totalMatchBonus = null;

					foreach (CourseControl c in Result.course.OnlyVariant.Controls)
					{
						if (c.ComplexScoringConfig.TeamSequenceControl != null)
						{
							if (!groupToVisits.ContainsKey(c.ComplexScoringConfig.TeamSequenceControl.GroupName))
							{
								groupToVisits.Add(c.ComplexScoringConfig.TeamSequenceControl.GroupName, new List<string>());
							}

							if (!controlNameToMatches.ContainsKey(c.ComplexScoringConfig.TeamSequenceControl.ControlName))
							{
								controlNameToMatches.Add(c.ComplexScoringConfig.TeamSequenceControl.ControlName, false);
							}
						}
					}
				}

				public override bool IsInvalid(ResultLine line, TeamPunch punch)
				{
					return false;
				}

				/// <summary>
				/// The name is appended to its group's list, and position is the index it now
				/// occupies. A match is checked only on the punch that fills that index.
				/// </summary>
				public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
				{
					if (!invalid && punch.Control.ComplexScoringConfig.TeamSequenceControl != null)
					{
						groupToVisits[punch.Control.ComplexScoringConfig.TeamSequenceControl.GroupName].Add(
							punch.Control.ComplexScoringConfig.TeamSequenceControl.ControlName);

						int position = groupToVisits[punch.Control.ComplexScoringConfig.TeamSequenceControl.GroupName].Count - 1;

						bool match = true;
						foreach (string groupName in groupToVisits.Keys)
						{
							// The count test runs first so that groups which have not reached this
							// position fail the match without an out-of-range index.
							if (groupToVisits[groupName].Count <= position || groupToVisits[groupName][position] != punch.Control.ComplexScoringConfig.TeamSequenceControl.ControlName)
							{
								match = false;
								break;
							}	
						}

						// Example: group A visits X then Y, and group B visits X. B's X at
						// position 0 meets A's X at position 0 and matches. A's earlier punch did
						// not, because B had not reached that position yet. Each matching punch
						// adds another match bonus, even for a name already matched.
						if (match)
						{
							controlNameToMatches[punch.Control.ComplexScoringConfig.TeamSequenceControl.ControlName] = true;

							if (Result.course.ComplexScoringConfig.TeamSequenceSettings.Match != null)
							{
								allBonuses.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(Result, line, punch.Control, 
									Result.course.ComplexScoringConfig.TeamSequenceSettings.Match.BonusPenaltyTimeOrPoints, null));
							}
						}
					}
				}

				/// <summary>
				/// Counts distinct control names that matched, not match events.
				/// </summary>
				private int TotalMatches
				{
					get
					{
						int rtn = 0;
						foreach (bool b in controlNameToMatches.Values)
						{
							if (b)
							{
								rtn++;
							}
						}
						return rtn;
					}
				}

				/// <summary>
				/// Turns the number of matched names into a range bonus with its own result lines.
				/// The bonus is kept both for its own column and for the total.
				/// </summary>
				public override void AfterAllPunches()
				{
					base.AfterAllPunches();

					if (Result.course.ComplexScoringConfig.TeamSequenceSettings.TotalMatches != null)
					{
						ResultDetailBase result = bonusPenaltyRangeResultComponent.AddRangeResultLines(Result, 
							Result.course.ComplexScoringConfig.TeamSequenceSettings.TotalMatches.BonusPenaltyRange, TotalMatches, 
							Result.course.ComplexScoringConfig.TeamSequenceSettings.TotalMatches.Label);

						allBonuses.Add(result);
						totalMatchBonus = result;
					}
				}

				/// <summary>
				/// Adds one column per control name holding bool.ToString() of its match flag, then
				/// the range bonus when configured, the distinct match count, and the sum of all
				/// match and range bonuses.
				/// </summary>
				public override ExportColumn[] ExportColumns
				{
					get
					{
						List<ExportColumn> exportColumnList = new List<ExportColumn>(base.ExportColumns);

						foreach (string controlName in controlNameToMatches.Keys)
						{
							exportColumnList.Add(new ExportColumnString(Result.entryConcrete, controlNameToMatches[controlName].ToString(), 
								controlName));
						}

						if (Result.course.ComplexScoringConfig.TeamSequenceSettings.TotalMatches != null)
						{
							exportColumnList.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, 
								totalMatchBonus, Result.course.ComplexScoringConfig.TeamSequenceSettings.TotalMatches.Label, false));
						}
						exportColumnList.Add(new ExportColumnInt(Result.entryConcrete, TotalMatches, "Num Sync"));

						exportColumnList.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, new ResultDetailTotal(Result, 
							allBonuses.ToArray()), "Sync Bonus", false));

						return exportColumnList.ToArray();
					}
				}
			}

			private partial class BonusPerVisitPerPointsProcessor : ResultProcessorBaseNew
			{
				private BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;

				/// <summary>
				/// One zero count per control that has a per-visit config. Controls without one
				/// have no key.
				/// </summary>
				private Dictionary<CourseControl, int> visitsPerControl;

				public BonusPerVisitPerPointsProcessor(ComplexScoringResult result)
					: base(result)
				{
				}

				public override bool ProcessorApplies
				{
					get
					{
						foreach (CourseControl c in Result.course.OnlyVariant.Controls)
						{
							if (c.ComplexScoringConfig.BonusPerVisitPerPointsControl != null)
							{
								return true;
							}
						}
						return false;
					}
				}

				public override void InitaliseStorage()
				{
					bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();

					visitsPerControl = new Dictionary<CourseControl, int>();

					foreach (CourseControl c in Result.course.OnlyVariant.Controls)
					{
						if (c.ComplexScoringConfig.BonusPerVisitPerPointsControl != null)
						{
							visitsPerControl.Add(c, 0);
						}
					}
				}

				/// <summary>
				/// Punches are never rejected here.
				/// </summary>
				public override bool IsInvalid(ResultLine line, TeamPunch punch)
				{
					return false;
				}
			}
		}

		#endregion
	}
}
