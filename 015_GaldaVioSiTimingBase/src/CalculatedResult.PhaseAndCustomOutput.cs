/*
 * Provides four result processors that share one base class, and each is enabled only when the
 * course's complex scoring configuration holds its section. The phase processor tracks which phase
 * a competitor is in as punches are processed in order. It applies that phase's per-control rules,
 * switches phase at configured controls and can replace the finish time with the start time of a
 * successfully completed phase. The control-group processor sums points per named group. The two
 * custom output processors collect final splits per output group or per control to build extra
 * summary columns. Every processor builds its dictionaries in InitaliseStorage, and the later
 * hooks and ExportColumns index those dictionaries directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using System.Drawing.Printing;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using GaldaVio.GPS;
using System.Xml.Serialization;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.Constants;

namespace GaldaVio.SiTimingBase
{
	public static partial class CalculatedResult
	{
		private static partial class ResultProcessorContainerComplex
		{
			private partial class PhaseResultProcessor : ResultProcessorBase
			{
				public PhaseResultProcessor(SplitWorking.ResultWorking result) : base(result)
				{

				}

				/// <summary>
				/// Phase processing runs only when the course defines phase settings, and every
				/// other member of this class reads PhaseSettings without a null check.
				/// </summary>
				public override bool ProcessorApplies
				{
					get
					{
						return Result.CourseVariant.Course.ComplexScoringConfig.PhaseSettings != null;
					}
				}

				public override void InitaliseStorage()
				{
					timeLimitBonusOrPenaltyResultComponent = new TimeLimitBonusOrPenaltyResultComponent();

					// The competitor starts in the configured initial phase with a phase start
					// time of zero, so the first phase's time is measured from the zero point of
					// the punch times. No replacement finish exists until a successful phase
					// change asks for one.
					currentPhaseNumber = Result.CourseVariant.Course.ComplexScoringConfig.PhaseSettings.InitialPhase;
					phaseStartTime = TimeSpan.Zero;
					replacementFinishTime = null;
					compulsoryControlComponents = new Dictionary<int, CompulsoryControlComponent>();
					bonusPenaltyTimeOrPointsResultComponents = new Dictionary<int, BonusPenaltyTimeOrPointsResultComponent>();
					prePointResultComponents = new Dictionary<int, PrePointResultComponent>();
					spellingResultComponents = new Dictionary<int, SpellingResultComponent>();
					phasesEntered = new Dictionary<int, bool>();
					// Builds one set of components per configured phase, keyed by phase number,
					// and a repeated phase number makes Dictionary.Add throw. Only the initial
					// phase starts as entered: phases 1, 2 and 3 with initial phase 1 give
					// phasesEntered {1: true, 2: false, 3: false}.
					foreach (PhaseSettingsPhase phaseSettingsPhase in Result.CourseVariant.Course.ComplexScoringConfig.PhaseSettings.Phase)
					{
						compulsoryControlComponents.Add(phaseSettingsPhase.PhaseNumber, new CompulsoryControlComponent());
						bonusPenaltyTimeOrPointsResultComponents.Add(phaseSettingsPhase.PhaseNumber, new BonusPenaltyTimeOrPointsResultComponent());
						prePointResultComponents.Add(phaseSettingsPhase.PhaseNumber, new PrePointResultComponent(Result.PunchCompetitors));
						spellingResultComponents.Add(phaseSettingsPhase.PhaseNumber, new SpellingResultComponent());
						phasesEntered.Add(phaseSettingsPhase.PhaseNumber, phaseSettingsPhase.PhaseNumber == Result.CourseVariant.Course.ComplexScoringConfig.PhaseSettings.InitialPhase);
					}

					// Collects each distinct word checked by any spelling check control in any
					// phase, all starting as not spelt. A word used by several controls gets one
					// entry and one export column.
					wordsSpeltCorrectly = new Dictionary<string, bool>();
					foreach (CourseControl courseControl in Result.CourseVariant.Controls)
					{
						if (courseControl.ComplexScoringConfig.PhaseControl != null)
						{
							foreach (PhaseControl phaseControl in courseControl.ComplexScoringConfig.PhaseControl)
							{
								if (phaseControl.SpellingCheckControl != null)
								{
									if (!wordsSpeltCorrectly.ContainsKey(phaseControl.SpellingCheckControl.Word))
									{
										wordsSpeltCorrectly.Add(phaseControl.SpellingCheckControl.Word, false);
									}
								}
							}
						}
					}
				}

				/// <summary>
				/// Judges a punch against the rules of the phase the competitor is in now, so the
				/// same control can be valid in one phase and invalid in another. All checks run
				/// rather than stopping at the first failure, and any one of them marks the split
				/// invalid. Controls with no phase configuration are not invalidated here.
				/// </summary>
				public override bool IsInvalid(SplitWorking split)
				{
					bool invalid = false;
					if (split.CourseControl.ComplexScoringConfig.PhaseControl != null)
					{
						PhaseControl phaseConfig = GetPhaseConfig(split.CourseControl, currentPhaseNumber);

						if (NumberPunchedInvalid(split, phaseConfig.NumberToPunch))
						{
							invalid = true;
						}
						// The required pre-point check takes a single punch time, while the
						// prohibited check gets the minimum and maximum punch times of the split.
						if (phaseConfig.PrePointRequired != null)
						{
							if (prePointResultComponents[currentPhaseNumber].InvalidPrePointRequired(split, phaseConfig.PrePointRequired, split.PunchCompetitors, split.PunchTime()))
							{
								invalid = true;
							}
						}
						if (phaseConfig.PrePointProhibited != null)
						{
							if(prePointResultComponents[currentPhaseNumber].InvalidPrePointProhibited(split, 
								phaseConfig.PrePointProhibited, 
								split.PunchCompetitors, 
								split.PunchTime(MinOrMax.Min), 
								split.PunchTime(MinOrMax.Max)))
							{
								invalid = true;
							}
						}
					}
					return invalid;
				}

				/// <summary>
				/// Applies the current phase's effects in a fixed order with the phase change last.
				/// Every earlier effect for this punch therefore belongs to the phase the
				/// competitor was in when punching, and the new phase governs only later punches.
				/// Most effects skip invalid splits. Required pre-point processing, spelling word
				/// checks and registrations flagged to include invalid visits still run for them.
				/// </summary>
				public override void ProcessPunch(SplitWorking split)
				{
					if (split.CourseControl.ComplexScoringConfig.PhaseControl != null)
					{
						PhaseControl phaseConfig = GetPhaseConfig(split.CourseControl, currentPhaseNumber);

						if (!String.IsNullOrEmpty(phaseConfig.NoteOnPunch))
						{
							split.AddNote(phaseConfig.NoteOnPunch);
						}
						// Only valid visits count toward this phase's compulsory controls, which
						// AfterAllPunches checks once all punches are done.
						if (phaseConfig.CompulsoryControl != null && !split.Invalid)
						{
							compulsoryControlComponents[currentPhaseNumber].AddControlVisit(split.CourseControl);
						}
						if (phaseConfig.BonusPenaltyTimeOrPoints != null && !split.Invalid)
						{
							// Each bonus or penalty rule of the phase is applied to this punch on
							// its own, in configured order.
							foreach (GaldaVio.SiTimingBase.ComplexScoringConfig.BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPoints in phaseConfig.BonusPenaltyTimeOrPoints)
							{
								bonusPenaltyTimeOrPointsResultComponents[currentPhaseNumber].ProcessPunch(split, split.CourseControl, bonusPenaltyTimeOrPoints, null);
							}
						}
						if (phaseConfig.PrePointRequired != null)
						{
							prePointResultComponents[currentPhaseNumber].ProcessPrePointRequired(split, split.Invalid, phaseConfig.PrePointRequired, split.PunchCompetitors, split.PunchTime());
						}
						if (phaseConfig.PrePointRegister != null)
						{
							// A registration flagged with RegisterInvalidVisits records the
							// pre-point even when this split was judged invalid. The span of punch
							// times is passed along with it.
							foreach (PrePointRegister prePointRegister in phaseConfig.PrePointRegister)
							{
								if (!split.Invalid || prePointRegister.RegisterInvalidVisits)
								{
									prePointResultComponents[currentPhaseNumber].RegsiterPrePoint(prePointRegister, 
										split.PunchCompetitors, 
										split.PunchTime(MinOrMax.Min),
										split.PunchTime(MinOrMax.Max));
								}								
							}
						}
						// Here the whole punch time is passed as the elapsed value against the
						// limit, unlike the phase-change limits below, which measure from the
						// phase start.
						if (phaseConfig.TimeLimitFinish != null && !split.Invalid)
						{
							if (split.PunchTime().HasValue)
							{
								timeLimitBonusOrPenaltyResultComponent.ApplyBonusesOrPenalties(split, phaseConfig.TimeLimitFinish.TimeLimitBonusOrPenalty, split.PunchTime().Value, phaseConfig.TimeLimitFinish.TimeLimit);
							}
						}
						// Letters are collected only from valid splits and only into the current
						// phase's spelling component, so a letter punched in another phase does
						// not count toward this phase's word.
						if (phaseConfig.SpellingLetterControl != null && !split.Invalid)
						{
							spellingResultComponents[currentPhaseNumber].AddLetter(split, phaseConfig.SpellingLetterControl);
						}
						// The word check runs even for invalid splits. A correct spelling in any
						// phase sets the shared flag, and nothing resets it, so one success is
						// enough for the export column.
						if (phaseConfig.SpellingCheckControl != null)
						{
							if(spellingResultComponents[currentPhaseNumber].CheckWord(split, phaseConfig.SpellingCheckControl))
							{
								wordsSpeltCorrectly[phaseConfig.SpellingCheckControl.Word] = true;
							};
						}
						// A phase change needs a valid split. The success branch (replacement
						// finish, notes and phase time limits) also needs the result not to have
						// failed so far, but the switch of phase below happens either way.
						if (phaseConfig.PhaseChange != null && !split.Invalid)
						{
							if (phaseConfig.PhaseChange.Success != null && !split.ResultDetailTotals.Failed)
							{
								// The replacement finish is the start time of the phase being
								// left. For example, a phase entered at 00:42:10 and left
								// successfully here gives a finish time of 00:42:10, unless a
								// later successful change overwrites it.
								if (phaseConfig.PhaseChange.Success.PhaseStartTimeReplacesFinishTime)
								{
									replacementFinishTime = phaseStartTime;
									split.AddNote("Finish Time " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, replacementFinishTime));
								}

								if (phaseConfig.PhaseChange.Success.TimeLimit != null)
								{
									if (split.PunchTime().HasValue)
									{
										// For example, a phase started at 00:30:00 with this punch
										// at 00:47:30 gives a phase time of 00:17:30, which is
										// tested against each configured limit in turn.
										TimeSpan phaseTime = split.PunchTime().Value - phaseStartTime;

										split.AddNote("Time Taken " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, phaseTime));

										foreach (PhaseControlPhaseChangeSuccessTimeLimit phaseControlPhaseChangeSuccessTimeLimit in phaseConfig.PhaseChange.Success.TimeLimit)
										{
											timeLimitBonusOrPenaltyResultComponent.ApplyBonusesOrPenalties(split, phaseControlPhaseChangeSuccessTimeLimit.TimeLimitBonusOrPenalty, phaseTime, phaseControlPhaseChangeSuccessTimeLimit.TimeLimit);
										}
									}
								}
							}

							// Later punches use the target phase's rules and components.
							// Components are kept per phase, so re-entering a phase continues its
							// earlier counts and letters.
							currentPhaseNumber = phaseConfig.PhaseChange.PhaseNumberTo;
							phasesEntered[phaseConfig.PhaseChange.PhaseNumberTo] = true;
							// A phase change on a punch with no time keeps the previous phase
							// start time; like the time-limit branch above, HasValue is checked
							// first.
							if (split.PunchTime().HasValue)
							{
								phaseStartTime = split.PunchTime().Value;
							}
							if (!String.IsNullOrEmpty(phaseConfig.PhaseChange.Note))
							{
								split.AddNote(phaseConfig.PhaseChange.Note);
							}
						}
					}
				}

				/// <summary>
				/// After the base step, checks each configured phase's compulsory controls against
				/// the visits recorded while in that phase. This includes phases the competitor
				/// never entered. The delegates are passed on to CheckVisited unchanged.
				/// </summary>
				public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
				{
					base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

					foreach (int phaseNumber in compulsoryControlComponents.Keys)
					{
						foreach (CourseControl courseControl in Result.CourseVariant.Controls)
						{
							if (courseControl.ComplexScoringConfig.PhaseControl != null)
							{
								PhaseControl phaseConfig = GetPhaseConfig(courseControl, phaseNumber);

								if(phaseConfig.CompulsoryControl != null)
								{
									compulsoryControlComponents[phaseNumber].CheckVisited(Result, getSplitTotal, createSplitForAdjustment, courseControl, phaseConfig.CompulsoryControl);
								}
							}
						}
					}
				}

				/// <summary>
				/// When a replacement finish time was set and the result has not failed, the total
				/// is recalculated from that time in place of the base total. A failed result keeps
				/// the base total even if a replacement was recorded.
				/// </summary>
				public override ModifyTime CalculateTotal(SplitFinal splitFinal)
				{
					ModifyTime split = base.CalculateTotal(splitFinal);
					if (!splitFinal.ResultDetailTotals.Failed && this.replacementFinishTime.HasValue)
					{
						split = new ModifyTime(new TimeSpan?(splitFinal.CalculateTotalBasic(this.replacementFinishTime).Value));
					}
					return split;
				}

				/// <summary>
				/// Adds one "Phase N Entered" column per configured phase in settings order, then
				/// one "&lt;word&gt; Correct" column per checked word, each holding "Y" or an empty
				/// string.
				/// </summary>
				public override ExportColumn[] ExportColumns(EntryEvent entryEvent, SplitTotal splitTotal)
				{
					List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns(entryEvent, splitTotal));
					foreach(PhaseSettingsPhase phaseSettingsPhase in Result.CourseVariant.Course.ComplexScoringConfig.PhaseSettings.Phase)
					{
						exportColumns.Add(new ExportColumnString(entryEvent, phasesEntered[phaseSettingsPhase.PhaseNumber] ? "Y" : String.Empty, "Phase " + phaseSettingsPhase.PhaseNumber.ToString() + " Entered"));
					}
					foreach(string word in wordsSpeltCorrectly.Keys)
					{
						exportColumns.Add(new ExportColumnString(entryEvent, wordsSpeltCorrectly[word] ? "Y" : string.Empty, word + " Correct"));
					}
					return exportColumns.ToArray();
				}

			}

			/// <summary>
			/// Adds up, per group name, the points a competitor earns at controls whose group entry
			/// carries a total-points setting.
			/// </summary>
			private class ControlGroupTotalPointsResultProcessor : ResultProcessorBase
			{
				private Dictionary<string, decimal> groupToPoints;

				public ControlGroupTotalPointsResultProcessor(SplitWorking.ResultWorking result) : base(result)
				{

				}

				/// <summary>
				/// Applies when any control of the variant has a group entry with a total-points
				/// setting, and the scan stops at the first one found.
				/// </summary>
				public override bool ProcessorApplies
				{
					get
					{
						foreach (CourseControl courseControl in Result.CourseVariant.Controls)
						{
							if (courseControl.ComplexScoringConfig.ControlGroupControl != null)
							{
								if (courseControl.ComplexScoringConfig.ControlGroupControl.Length > 0)
								{
									foreach (ControlGroupControl controlGroupControl in courseControl.ComplexScoringConfig.ControlGroupControl)
									{
										if (controlGroupControl.ControlGroupTotalPoints != null)
										{
											return true;
										}
									}
								}
							}
						}
						return false;
					}
				}

				public override void InitaliseStorage()
				{
					groupToPoints = new Dictionary<string, decimal>();

					foreach (CourseControl courseControl in Result.CourseVariant.Controls)
					{
						if (courseControl.ComplexScoringConfig.ControlGroupControl != null)
						{
							if (courseControl.ComplexScoringConfig.ControlGroupControl.Length > 0)
							{
								foreach (ControlGroupControl controlGroupControl in courseControl.ComplexScoringConfig.ControlGroupControl)
								{
									if (controlGroupControl.ControlGroupTotalPoints != null)
									{
										// A group name used on several controls gets one running
										// total that starts at zero.
										if(!groupToPoints.ContainsKey(controlGroupControl.GroupName))
										{
											groupToPoints.Add(controlGroupControl.GroupName, 0);
										}
									}
								}
							}
						}
					}
				}

				/// <summary>
				/// This processor only observes punches and never invalidates a split.
				/// </summary>
				public override bool IsInvalid(SplitWorking split)
				{
					return false;
				}

				public override void ProcessPunch(SplitWorking split)
				{
					if (split.CourseControl.ComplexScoringConfig.ControlGroupControl != null)
					{
						if (split.CourseControl.ComplexScoringConfig.ControlGroupControl.Length > 0)
						{
							foreach (ControlGroupControl controlGroupControl in split.CourseControl.ComplexScoringConfig.ControlGroupControl)
							{
								if (controlGroupControl.ControlGroupTotalPoints != null)
								{
									// Adds the points already recorded on this split's result
									// detail for the group's points set, counting a missing value
									// as zero. For example, a split holding 5 points in set 2 for
									// group North adds 5 to North. Invalid splits are not skipped,
									// so whatever points the detail holds at this step count.
									groupToPoints[controlGroupControl.GroupName] += split.ResultDetail.GetPointsTotal(controlGroupControl.ControlGroupTotalPoints.PointsSetNumber) ?? 0;
								}
							}
						}
					}
				}

				/// <summary>
				/// Adds one "Total Points &lt;group&gt;" column per group, holding the summed
				/// decimal as text.
				/// </summary>
				public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
				{
					List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
					foreach (string controlGroupName in groupToPoints.Keys)
					{
						exportColumns.Add(new ExportColumnString(entry, groupToPoints[controlGroupName].ToString(), "Total Points " + controlGroupName));
					}
					return exportColumns.ToArray();
				}
			}

			/// <summary>
			/// Gathers result details of final splits into the course's named output groups and
			/// exports a combined total for each group.
			/// </summary>
			private class CustomOutputGroupControlResultProcessor : ResultProcessorBase
			{
				/// <summary>
				/// Maps each group name to the result details collected for it, in the order splits
				/// are added.
				/// </summary>
				private Dictionary<string, List<ResultDetailBase>> customOutputGroups;

				public CustomOutputGroupControlResultProcessor(SplitWorking.ResultWorking result) : base(result)
				{

				}

				public override bool ProcessorApplies
				{
					get
					{
						return Result.CourseVariant.Course.ComplexScoringConfig.CustomOutputGroup != null;
					}
				}

				public override void InitaliseStorage()
				{
					customOutputGroups = new Dictionary<string, List<ResultDetailBase>>();
					// Creates an empty list for each declared group, and a repeated group name
					// makes Dictionary.Add throw.
					foreach (CustomOutputGroup customOutputGroup in Result.CourseVariant.Course.ComplexScoringConfig.CustomOutputGroup)
					{
						customOutputGroups.Add(customOutputGroup.GroupName, new List<ResultDetailBase>());
					}
				}

				public override bool IsInvalid(SplitWorking split)
				{
					return false;
				}

				/// <summary>
				/// Punch-time hooks do nothing here because all the work waits until final splits
				/// exist.
				/// </summary>
				public override void ProcessPunch(SplitWorking split)
				{

				}

				/// <summary>
				/// A split's own result detail joins every group its control names, and a name not
				/// declared on the course throws InvalidOperationException. Then, for every
				/// declared group, any extra details the split supplies for that group are appended
				/// as well, which also covers splits with no course control.
				/// </summary>
				public override void AfterSplitAdded(SplitFinal splitFinal, TimeSpan? total)
				{
					base.AfterSplitAdded(splitFinal, total);
					if (splitFinal.CourseControl != null)
					{
						if (splitFinal.CourseControl.ComplexScoringConfig.CustomOutputGroupControl != null)
						{
							foreach (CustomOutputGroupControl customOutputGroupControl in splitFinal.CourseControl.ComplexScoringConfig.CustomOutputGroupControl)
							{
								if (!customOutputGroups.ContainsKey(customOutputGroupControl.CustomOutputGroup))
								{
									throw new InvalidOperationException("Custom output group does not exist: " + customOutputGroupControl.CustomOutputGroup);
								}
								customOutputGroups[customOutputGroupControl.CustomOutputGroup].Add(splitFinal.ResultDetail);
							}
						}
					}
					foreach (string group in customOutputGroups.Keys)
					{
						customOutputGroups[group].AddRange(splitFinal.ResultDetailsForCustomOutputGroup(group));
					}
				}

				/// <summary>
				/// For each declared group, builds a ResultDetailTotal over the details collected
				/// for it and lets ExportColumnResultDetail produce the columns under the group
				/// name. A group that collected nothing still yields columns, built from an empty
				/// array.
				/// </summary>
				public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
				{
					List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
					foreach (CustomOutputGroup customOutputGroup in Result.CourseVariant.Course.ComplexScoringConfig.CustomOutputGroup)
					{
						exportColumns.AddRange(CalculatedResult.ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course,
							entry,
							new ResultDetailTotal(Result, customOutputGroups[customOutputGroup.GroupName].ToArray()),
							customOutputGroup.GroupName,
							false));
					}
					return exportColumns.ToArray();
				}
			}

			private partial class CustomOutputControlResultProcessor : ResultProcessorBase
			{
				/// <summary>
				/// Per-control statistics are keyed only by controls that have custom output
				/// configured: the highest punch count seen, earliest and latest elapsed times,
				/// result details, and total and valid visit counts.
				/// </summary>
				private Dictionary<CourseControl, int> controlToPunchCount;
				private Dictionary<CourseControl, TimeSpan?> controlToMinTime;
				private Dictionary<CourseControl, TimeSpan?> controlToMaxTime;
				private Dictionary<CourseControl, List<ResultDetailTotal>> controlTotals;
				private Dictionary<CourseControl, int> controlToVisitCount;
				private Dictionary<CourseControl, int> controlToVisitValidCount;

				/// <summary>
				/// Earliest and latest absolute time of day across a control's punches, null until
				/// a punch with a time is seen.
				/// </summary>
				private Dictionary<CourseControl, TimeSpan?> controlToMinTimeOfDay;
				private Dictionary<CourseControl, TimeSpan?> controlToMaxTimeOfDay;

                /// <summary>
                /// Distinct punch competitors seen on valid visits to each control.
                /// </summary>
                private Dictionary<CourseControl, List<PunchCompetitor>> controlToValidCompsPunched;

				public CustomOutputControlResultProcessor(SplitWorking.ResultWorking result) : base(result)
				{

				}

				/// <summary>
				/// Applies when any control in the variant has custom output configuration, and the
				/// scan returns at the first one found.
				/// </summary>
				public override bool ProcessorApplies
				{
					get
					{
						foreach (CourseControl courseControl in Result.CourseVariant.Controls)
						{
							if (courseControl.ComplexScoringConfig.CustomOutputControl != null)
							{
								return true;
							}
						}
						return false;
					}
				}

				public override void InitaliseStorage()
				{
					controlToPunchCount = new Dictionary<CourseControl, int>();
					controlToMinTime = new Dictionary<CourseControl, TimeSpan?>();
					controlToMaxTime = new Dictionary<CourseControl, TimeSpan?>();
					controlTotals = new Dictionary<CourseControl, List<ResultDetailTotal>>();
					controlToVisitCount = new Dictionary<CourseControl, int>();
					controlToVisitValidCount = new Dictionary<CourseControl, int>();
					controlToMinTimeOfDay = new Dictionary<CourseControl, TimeSpan?>();
					controlToMaxTimeOfDay = new Dictionary<CourseControl, TimeSpan?>();
					controlToValidCompsPunched = new Dictionary<CourseControl, List<PunchCompetitor>>();
					// Adds one entry per configured control to every dictionary. AfterSplitAdded
					// and ExportColumns index them directly after the same non-null test, so the
					// three places must stay in step.
					foreach (CourseControl courseControl in Result.CourseVariant.Controls)
					{
						if (courseControl.ComplexScoringConfig.CustomOutputControl != null)
						{
							controlToPunchCount.Add(courseControl, 0);
							controlToMinTime.Add(courseControl, null);
							controlToMaxTime.Add(courseControl, null);
							controlTotals.Add(courseControl, new List<ResultDetailTotal>());
							controlToVisitCount.Add(courseControl, 0);
							controlToVisitValidCount.Add(courseControl, 0);
							controlToMinTimeOfDay.Add(courseControl, null);
							controlToMaxTimeOfDay.Add(courseControl, null);
							controlToValidCompsPunched.Add(courseControl, new List<PunchCompetitor>());
						}
					}
				}

				public override bool IsInvalid(SplitWorking split)
				{
					return false;
				}

				public override void ProcessPunch(SplitWorking split)
				{

				}

				/// <summary>
				/// Updates the statistics of the split's control and ignores splits with no course
				/// control or no custom output configuration. Valid and invalid visits both feed
				/// the counts, times and totals. Only the valid-visit count and the competitor list
				/// leave invalid visits out.
				/// </summary>
				public override void AfterSplitAdded(SplitFinal splitFinal, TimeSpan? total)
				{
					base.AfterSplitAdded(splitFinal, total);
					if (splitFinal.CourseControl != null)
					{
						if (splitFinal.CourseControl.ComplexScoringConfig.CustomOutputControl != null)
						{
							if (splitFinal.Punch != null)
							{
								// Keeps the largest NumberPunched rather than a sum, so visits
								// with 2 and then 3 punches give 3.
								if (splitFinal.Punch.NumberPunched > controlToPunchCount[splitFinal.CourseControl])
								{
									controlToPunchCount[splitFinal.CourseControl] = splitFinal.Punch.NumberPunched;
								}
							}
							if (splitFinal.Punch != null)
							{
								if (splitFinal.MinPunchTime != null)
								{
									// The first non-null time sets the minimum, and later ones
									// replace it only when smaller. For example, 00:12:00 and then
									// 00:09:30 leave 00:09:30, and the maximum below works the
									// same way in reverse.
									if (controlToMinTime[splitFinal.CourseControl] == null || splitFinal.MinPunchTime.Value < controlToMinTime[splitFinal.CourseControl].Value)
									{
										controlToMinTime[splitFinal.CourseControl] = splitFinal.MinPunchTime.Value;
									}
								}
							}
							if (splitFinal.Punch != null)
							{
								if (splitFinal.MaxPunchTime != null)
								{
									if (controlToMaxTime[splitFinal.CourseControl] == null || splitFinal.MaxPunchTime.Value > controlToMaxTime[splitFinal.CourseControl].Value)
									{
										controlToMaxTime[splitFinal.CourseControl] = splitFinal.MaxPunchTime.Value;
									}
								}
							}
							// Every visit adds its result detail to the control's total and counts
							// as a visit, even a split with no punch.
							controlTotals[splitFinal.CourseControl].Add(splitFinal.ResultDetail);
							controlToVisitCount[splitFinal.CourseControl]++;
							if (splitFinal.Invalid == false)
							{
								controlToVisitValidCount[splitFinal.CourseControl]++;
							}
							if (splitFinal.Punch != null)
							{
								// For a combined punch, the absolute minimum and maximum times of
								// its parts bound the control's time-of-day range.
								CombinedPunchTime punchTime = splitFinal.Punch.PunchTime(CombinedPunchMinMax.AbsoluteMin);
								if (punchTime.Time.HasValue)
								{
									if (controlToMinTimeOfDay[splitFinal.CourseControl] == null || punchTime.Time.Value < controlToMinTimeOfDay[splitFinal.CourseControl].Value)
									{
										controlToMinTimeOfDay[splitFinal.CourseControl] = punchTime.Time.Value;
									}
								}
							}
							if (splitFinal.Punch != null)
							{
								CombinedPunchTime punchTime = splitFinal.Punch.PunchTime(CombinedPunchMinMax.AbsoluteMax);
								if (punchTime.Time.HasValue)
								{
									if (controlToMaxTimeOfDay[splitFinal.CourseControl] == null || punchTime.Time.Value > controlToMaxTimeOfDay[splitFinal.CourseControl].Value)
									{
										controlToMaxTimeOfDay[splitFinal.CourseControl] = punchTime.Time.Value;
									}
								}
							}
							if (!splitFinal.Invalid && splitFinal.Punch != null)
							{
	                            // Each punch competitor is recorded once per control, so a card
	                            // that validly visits the same control twice still counts once.
	                            foreach (PunchCompetitor punchComp in splitFinal.Punch.PunchCompetitors)
	                            {
	                                if (!controlToValidCompsPunched[splitFinal.CourseControl].Contains(punchComp))
	                                {
	                                    controlToValidCompsPunched[splitFinal.CourseControl].Add(punchComp);
                                    }
	                            }
							}
						}
					}
				}

				public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
				{
					// For each configured control and each of its output entries, adds columns in
					// a fixed order for the flags that are set. One ResultDetailTotal is built per
					// control and shared by all its entries.
					List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
					foreach (CourseControl courseControl in Result.CourseVariant.Controls)
					{
						if (courseControl.ComplexScoringConfig.CustomOutputControl != null)
						{
							ResultDetailTotal resultDetailTotal = new ResultDetailTotal(Result, controlTotals[courseControl].ToArray());
							foreach (CustomOutputControl customOutputControl in courseControl.ComplexScoringConfig.CustomOutputControl)
							{
								if (customOutputControl.NumPunched)
								{
									exportColumns.Add(new ExportColumnInt(entry, controlToPunchCount[courseControl], ExportColumnTitle(courseControl, customOutputControl, "Num Punched")));
								}
								if (customOutputControl.MinTime)
								{
									exportColumns.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, controlToMinTime[courseControl], ExportColumnTitle(courseControl, customOutputControl, "Min Time"), null));
								}
								if (customOutputControl.MaxTime)
								{
									exportColumns.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, controlToMaxTime[courseControl], ExportColumnTitle(courseControl, customOutputControl, "Max Time"), null));
								}
								if (customOutputControl.TotalBonus)
								{
									exportColumns.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, resultDetailTotal.TimeBonus, ExportColumnTitle(courseControl, customOutputControl, "Total Bonus"), null));
								}
								if (customOutputControl.TotalPenalty)
								{
									exportColumns.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, resultDetailTotal.TimePenalty, ExportColumnTitle(courseControl, customOutputControl, "Total Penalty"), null));
								}
								// Adds one points column per points set the course defines.
								// Nothing is added when the course has no points settings, even if
								// the flag is set.
								if (customOutputControl.Points && Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings != null)
								{
									foreach (PointsSettings pointsSetting in Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings)
									{
										exportColumns.Add(new ExportColumnPoints(Result.CourseVariant.Course, entry, pointsSetting.PointsSetNumber, resultDetailTotal.GetPointsTotal(pointsSetting.PointsSetNumber), ExportColumnTitle(courseControl, customOutputControl, "Points " + pointsSetting.PointsSetNumber)));
									}
								}
								if (customOutputControl.NumTotalVisits)
								{
									exportColumns.Add(new ExportColumnInt(entry, controlToVisitCount[courseControl], ExportColumnTitle(courseControl, customOutputControl, "Num Total Visits")));
								}
								if (customOutputControl.NumValidVisits)
								{
									exportColumns.Add(new ExportColumnInt(entry, controlToVisitValidCount[courseControl], ExportColumnTitle(courseControl, customOutputControl, "Num Valid Visits")));
								}
								if (customOutputControl.MinTimeOfDay)
								{
									exportColumns.Add(new ExportColumnTimeOfDay(Result.CourseVariant.Course, entry, controlToMinTimeOfDay[courseControl], ExportColumnTitle(courseControl, customOutputControl, "Min Time of Day")));
								}
								if (customOutputControl.MaxTimeOfDay)
								{
									exportColumns.Add(new ExportColumnTimeOfDay(Result.CourseVariant.Course, entry, controlToMaxTimeOfDay[courseControl], ExportColumnTitle(courseControl, customOutputControl, "Max Time of Day")));
								}
							    // "Num Valid SI-Cards" is the count of distinct competitors on
							    // valid visits, and "Visited Validly" is "Y" when that count is at
							    // least one.
							    if (customOutputControl.NumValidDiscreteCards)
								{
									exportColumns.Add(new ExportColumnInt(entry, controlToValidCompsPunched[courseControl].Count, ExportColumnTitle(courseControl, customOutputControl, "Num Valid SI-Cards")));
								}
                                if (customOutputControl.ValidVisitsY)
								{
									exportColumns.Add(new ExportColumnString(entry, (controlToValidCompsPunched[courseControl].Count) > 0 ? "Y" : string.Empty, ExportColumnTitle(courseControl, customOutputControl, "Visited Validly")));
								}
							}
						}
					}
					return exportColumns.ToArray();
				}
			}
		}
	}
}
