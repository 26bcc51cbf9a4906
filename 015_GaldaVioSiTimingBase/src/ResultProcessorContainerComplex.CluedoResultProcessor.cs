/*
 * Scores a "Cluedo" style course in which competitors collect clue controls for numbered murders,
 * accuse, obtain warrants and make arrests. Per-murder state, kept in maps keyed 1..NumMurders and
 * built by InitaliseStorage, moves through MurderStatus as punches arrive. The set of currently
 * open murders is shared between IsInvalid and ProcessPunch. IsInvalid checks team size and clue
 * eligibility and records configured penalties. ProcessPunch then handles accuse, warrant, close,
 * Police HQ, murderer and clue roles in that fixed order, so one control carrying several roles is
 * applied step by step. An optional chief-inspector role, claimed by the first accuse or warrant
 * punch, restricts arrests and is excluded when counting clue punches. ExportColumns reports the
 * penalty total plus bonus and speed details for each murder.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.SiTimingBase;

#endregion

namespace GaldaVio.SiTimingBase
{
	public static partial class CalculatedResult
	{
		partial class ResultProcessorContainerComplex
		{
			private partial class CluedoResultProcessor : ResultProcessorBase
			{
				/// <summary>
				/// Result of checking whether a clue punch belongs to an open murder; only OK lets
				/// the clue count.
				/// </summary>
				private enum ClueCollectionStatus { OK, NotStartedAnyMurders, TooManyMurders, IncorrectMurder, PreviouslyStartedMurder }

				/// <summary>
				/// Statuses only move forward: a clue punch starts a murder, collecting every one
				/// of its controls completes it, a warrant follows, and an arrest ends it.
				/// </summary>
				private enum MurderStatus { NotStarted, Started, CollectedAllClues, Warrant, Arrested }
				
				/// <summary>
				/// Murder numbers are assumed to run from 1 to NumMurders. The control loop counts,
				/// per murder, how many variant controls carry its clues. A clue control whose
				/// MurderNumber lies outside that range throws KeyNotFoundException on the
				/// increment.
				/// </summary>
				public override void InitaliseStorage()
				{
					this.bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
					this.bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();
					this.speedBonusComponent = new ResultProcessorContainerComplex.SpeedBonusComponent();
					this.chiefInspectorComp = null;
					this.currentMurders = new List<int>();
					this.murdersStartTimes = new Dictionary<int, TimeSpan?>();
					this.controlPerMurderLookup = new Dictionary<int, int>();
					// Starts true, so the chief inspector may make one murderer visit before any
					// Police HQ visit.
					this.chiefInspectorReset = true;
					this.murderAttemptCounts = new Dictionary<int, int>();
					this.murderStatuses = new Dictionary<int, MurderStatus>();
					this.murderControlsVisited = new Dictionary<int, List<SiTimingBase.CourseControl>>();
					this.murderBonus = new Dictionary<int, List<ResultDetailBase>>();
					this.murderSpeedBonus = new Dictionary<int, ResultDetailBase>();
					this.penalties = new List<ResultDetailBase>();
					for (int i = 1; i <= Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.NumMurders; i++)
					{
						this.murdersStartTimes.Add(i, null);
						this.murderAttemptCounts.Add(i, 0);
						this.murderStatuses.Add(i, MurderStatus.NotStarted);
						this.murderControlsVisited.Add(i, new List<SiTimingBase.CourseControl>());
						this.murderBonus.Add(i, new List<ResultDetailBase>());
						this.murderSpeedBonus.Add(i, null);
						this.controlPerMurderLookup.Add(i, 0);
					}
					foreach (SiTimingBase.CourseControl control in Result.CourseVariant.Controls)
					{
						if (control.ComplexScoringConfig.CluedoControl != null)
						{
							this.controlPerMurderLookup[control.ComplexScoringConfig.CluedoControl.MurderNumber]++;
						}
					}
				}

				/// <summary>
				/// The first caller claims the role for the given competitor. After that, only that
				/// same competitor passes. With the role disabled, every competitor passes.
				/// </summary>
				private bool SetChiefInspectorComp(PunchCompetitor comp)
				{
					if (!Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.UseChiefInspectorRole)
					{
						return true;
					}
					else if (this.chiefInspectorComp == null)
					{
						this.chiefInspectorComp = comp;
						return true;
					}
					else
					{
						return this.chiefInspectorComp == comp;
					}
				}

				/// <summary>
				/// With the role disabled this always returns true. Otherwise false while no chief
				/// inspector has been chosen, so murderer and Police HQ punches act as non-chief
				/// until then.
				/// </summary>
				private bool IsChiefInsepctor(PunchCompetitor[] comps)
				{
					if (!Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.UseChiefInspectorRole)
					{
						return true;
					}
					if (this.chiefInspectorComp == null)
					{
						return false;
					}
					// Any one of the punching competitors being the chief inspector is enough.
					foreach (PunchCompetitor comp in comps)
					{
						if (this.chiefInspectorComp == comp)
						{
							return true;
						}
					}
					return false;
				}

				/// <summary>
				/// Counts the punching competitors other than the chief inspector, or all of them
				/// while none is chosen. Example: a team of three with the chief among them counts
				/// 2, so a clue needing 3 fails.
				/// </summary>
				private int PunchCountNotChiefInspector(PunchCompetitor[] comps)
				{
					if (this.chiefInspectorComp == null)
					{
						return comps.Length;
					}
					else
					{
						int count = 0;
						foreach (PunchCompetitor comp in comps)
						{
							if (this.chiefInspectorComp == comp)
							{
								continue;
							}
							count++;
						}
						return count;
					}
				}

				/// <summary>
				/// This is not a pure query. If the punch can start a murder, a concurrency slot is
				/// free and the murder has never started, it opens the murder, records its start
				/// time and marks it Started. A later call for the same punch therefore finds the
				/// murder current and returns OK.
				/// </summary>
				private ClueCollectionStatus GetClueCollectionStatus(CalculatedResult.SplitWorking split)
				{
					ClueCollectionStatus clueCollectionStatus;
					if (this.currentMurders.Contains(split.CourseControl.ComplexScoringConfig.CluedoControl.MurderNumber))
					{
						clueCollectionStatus = ClueCollectionStatus.OK;
					}
					else if (!split.CourseControl.ComplexScoringConfig.CluedoControl.CanStartMurder)
					{
						if (this.currentMurders.Count == 0)
						{
							clueCollectionStatus = ClueCollectionStatus.NotStartedAnyMurders;
						}
						else
						{
							clueCollectionStatus = ClueCollectionStatus.IncorrectMurder;
						}
					}
					else if (this.currentMurders.Count < Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.MaxConcurrentMurders)
					{
						// A murder that was opened and later closed or cleared keeps its
						// non-NotStarted status, so it can never be reopened.
						if (this.murderStatuses[split.CourseControl.ComplexScoringConfig.CluedoControl.MurderNumber] != MurderStatus.NotStarted)
						{
							clueCollectionStatus = ClueCollectionStatus.PreviouslyStartedMurder;
						}
						else
						{
							this.currentMurders.Add(split.CourseControl.ComplexScoringConfig.CluedoControl.MurderNumber);
							this.murdersStartTimes[split.CourseControl.ComplexScoringConfig.CluedoControl.MurderNumber] = split.PunchTime(null, null);
							this.murderStatuses[split.CourseControl.ComplexScoringConfig.CluedoControl.MurderNumber] = MurderStatus.Started;
							clueCollectionStatus = ClueCollectionStatus.OK;
						}
					}
					else if (Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.MaxConcurrentMurders > 1)
					{
						clueCollectionStatus = ClueCollectionStatus.TooManyMurders;
					}
					else
					{
						clueCollectionStatus = ClueCollectionStatus.IncorrectMurder;
					}
					return clueCollectionStatus;
				}

				public override bool IsInvalid(CalculatedResult.SplitWorking split)
				{
					bool invalid = false;
					// Clue controls punched only by the chief inspector count zero and are skipped
					// here entirely, as they are in ProcessPunch.
					if (split.CourseControl.ComplexScoringConfig.CluedoControl != null && this.PunchCountNotChiefInspector(split.PunchCompetitors) >= 1)
					{
						if (this.PunchCountNotChiefInspector(split.PunchCompetitors) < split.CourseControl.ComplexScoringConfig.CluedoControl.NumberToPunch)
						{
							split.AddNote(split.CourseControl.ComplexScoringConfig.CluedoControl.NumberToPunch.ToString() + " to dip");
							invalid = true;
						}
						else
						{
							// Each rule violation adds a note, and only marks the punch invalid
							// when that rule's PunchInvalid flag is set. A configured
							// time-or-points penalty is recorded whether or not the punch stays
							// valid. Re-attempting a previously started murder is always invalid.
							switch (this.GetClueCollectionStatus(split))
							{
								case ClueCollectionStatus.NotStartedAnyMurders:
									split.AddNote("Not started a " + Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.MurderName);
									if (Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.NotStartedAnyMurders.CluedoPenalty.PunchInvalid)
									{
										invalid = true;
									}
									if (Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.NotStartedAnyMurders.CluedoPenalty.BonusPenaltyTimeOrPoints != null)
									{
										this.penalties.Add(this.bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.NotStartedAnyMurders.CluedoPenalty.BonusPenaltyTimeOrPoints));
									}
									break;

								case ClueCollectionStatus.IncorrectMurder:
									split.AddNote("Incorrect " + Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.MurderName);
									if (Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.IncorrectMurder.CluedoPenalty.PunchInvalid)
									{
										invalid = true;
									}
									if (Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.IncorrectMurder.CluedoPenalty.BonusPenaltyTimeOrPoints != null)
									{
										this.penalties.Add(this.bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.IncorrectMurder.CluedoPenalty.BonusPenaltyTimeOrPoints));
									}
									break;

								case ClueCollectionStatus.TooManyMurders:
									split.AddNote("More than " + Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.MaxConcurrentMurders.ToString() + " cases active simultaneously");
									if (Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.TooManyMurders.CluedoPenalty.PunchInvalid)
									{
										invalid = true;
									}
									if (Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.TooManyMurders.CluedoPenalty.BonusPenaltyTimeOrPoints != null)
									{
										this.penalties.Add(this.bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.TooManyMurders.CluedoPenalty.BonusPenaltyTimeOrPoints));
									}
									break;

								case ClueCollectionStatus.PreviouslyStartedMurder:
									split.AddNote("Already attempted");
									invalid = true;
									break;
							}
						}
					}
					return invalid;
				}

				public override void ProcessPunch(CalculatedResult.SplitWorking split)
				{
					if (!split.Invalid)
					{
						if (split.CourseControl.ComplexScoringConfig.CluedoAccuse != null)
						{
							// The first accuse or warrant punch claims the chief-inspector role
							// for the first punching competitor. Accusations from anyone else are
							// noted and not counted.
							if (!this.SetChiefInspectorComp(split.PunchCompetitors[0]))
							{
								split.AddNote("Not " + Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.ChiefInspectorName);
							}
							else
							{
								// Accusations are counted per murder, and that count later drives
								// the warrant's bonus range.
								this.murderAttemptCounts[split.CourseControl.ComplexScoringConfig.CluedoAccuse.MurderNumber]++;
							}
						}
						if (split.CourseControl.ComplexScoringConfig.CluedoWarrant != null)
						{
							if (!this.SetChiefInspectorComp(split.PunchCompetitors[0]))
							{
								split.AddNote("Not " + Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.ChiefInspectorName);
							}
							else if (Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.WarrantMustBeWhileCurrent && !this.currentMurders.Contains(split.CourseControl.ComplexScoringConfig.CluedoWarrant.MurderNumber))
							{
								split.AddNote("Not current " + Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.MurderName);
							}
							else
							{
								// A warrant is granted only when all clues are collected, and only
								// once per murder.
								switch (this.murderStatuses[split.CourseControl.ComplexScoringConfig.CluedoWarrant.MurderNumber])
								{
									case MurderStatus.Warrant:
									case MurderStatus.Arrested:
										split.AddNote("Already issued");
										break;

									case MurderStatus.NotStarted:
									case MurderStatus.Started:
										split.AddNote("Not collected all clues");
										break;

									case MurderStatus.CollectedAllClues:
										this.murderStatuses[split.CourseControl.ComplexScoringConfig.CluedoWarrant.MurderNumber] = MurderStatus.Warrant;
										// The attempt count fed to the range is raised to at least
										// 1, so a warrant with no prior accusation scores as the
										// first attempt. With two accusations the range receives
										// 2.
										if (this.murderAttemptCounts[split.CourseControl.ComplexScoringConfig.CluedoWarrant.MurderNumber] == 0)
										{
											this.murderAttemptCounts[split.CourseControl.ComplexScoringConfig.CluedoWarrant.MurderNumber]++;
										}
										if (split.CourseControl.ComplexScoringConfig.CluedoWarrant.BonusPenaltyRange != null)
										{
											this.murderBonus[split.CourseControl.ComplexScoringConfig.CluedoWarrant.MurderNumber].Add(this.bonusPenaltyRangeResultComponent.AddRangeResultToCurrentSplit(split, split.CourseControl.ComplexScoringConfig.CluedoWarrant.BonusPenaltyRange, (decimal)this.murderAttemptCounts[split.CourseControl.ComplexScoringConfig.CluedoWarrant.MurderNumber]));
										}
										// Speed is measured from the murder's first clue punch to
										// this warrant punch, and is skipped when either time is
										// missing.
										if (split.CourseControl.ComplexScoringConfig.CluedoWarrant.SpeedBonus != null && this.murdersStartTimes[split.CourseControl.ComplexScoringConfig.CluedoWarrant.MurderNumber] != null && split.AnyNonNullPunchTimes)
										{
											TimeSpan value = split.PunchTime(null, null).Value - this.murdersStartTimes[split.CourseControl.ComplexScoringConfig.CluedoWarrant.MurderNumber].Value;
											split.AddNote("Solved in " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, new TimeSpan?(value)));
											this.murderSpeedBonus[split.CourseControl.ComplexScoringConfig.CluedoWarrant.MurderNumber] = this.speedBonusComponent.Process(split, split.CourseControl.ComplexScoringConfig.CluedoWarrant.SpeedBonus, value);
										}
										break;
								}
							}
						}
						// Closing only removes the murder from the open set. Its status and
						// collected clues stay, so it cannot be restarted.
						if (split.CourseControl.ComplexScoringConfig.CluedoCloseMurder != null)
						{
							if (this.currentMurders.Contains(split.CourseControl.ComplexScoringConfig.CluedoCloseMurder.MurderNumber))
							{
								this.currentMurders.Remove(split.CourseControl.ComplexScoringConfig.CluedoCloseMurder.MurderNumber);
							}
							else
							{
								split.AddNote("Not current " + Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.MurderName);
							}
						}
						// A chief-inspector visit re-arms the next murderer visit. A visit by
						// anyone else, including any visit before a chief inspector exists, closes
						// every open murder at once.
						if (split.CourseControl.ComplexScoringConfig.CluedoPHQ != null)
						{
							if (this.IsChiefInsepctor(split.PunchCompetitors))
							{
								this.chiefInspectorReset = true;
							}
							else
							{
								this.currentMurders.Clear();
							}
						}
						// Non-chief punches at a murderer control are ignored. Each
						// chief-inspector visit uses up the Police HQ reset, even when no arrest
						// results.
						if (split.CourseControl.ComplexScoringConfig.CluedoMurderer != null && this.IsChiefInsepctor(split.PunchCompetitors))
						{
							if (!this.chiefInspectorReset)
							{
								split.AddNote("Not visited " + Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.PoliceHQName);
							}
							else
							{
								this.chiefInspectorReset = false;
								bool arrested = false;
								// Only the first listed murder holding a warrant is arrested per
								// visit; any other warranted murders at this control need another
								// visit.
								foreach (SiTimingBase.ComplexScoringConfig.CluedoMurderer murderer in split.CourseControl.ComplexScoringConfig.CluedoMurderer)
								{
									if (this.murderStatuses[murderer.MurderNumber] == MurderStatus.Warrant)
									{
										split.AddNote(Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.ArrestName + " " + Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.MurderName + " " + murderer.MurderNumber.ToString());
										if (murderer.BonusPenaltyTimeOrPoints != null)
										{
											this.murderBonus[murderer.MurderNumber].Add(this.bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, murderer.BonusPenaltyTimeOrPoints));
										}
										this.murderStatuses[murderer.MurderNumber] = MurderStatus.Arrested;
										arrested = true;
										break;
									}
								}
								if (!arrested)
								{
									split.AddNote("No " + Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.WarrantName);
								}
							}
						}
						// This second status call cannot start a murder a second time: the
						// IsInvalid call has already opened it, so the call returns OK for
						// eligible clues.
						if (split.CourseControl.ComplexScoringConfig.CluedoControl != null && this.PunchCountNotChiefInspector(split.PunchCompetitors) >= 1 && this.GetClueCollectionStatus(split) == ResultProcessorContainerComplex.CluedoResultProcessor.ClueCollectionStatus.OK)
						{
							if (split.CourseControl.ComplexScoringConfig.CluedoControl.BonusPenaltyTimeOrPoints != null)
							{
								this.murderBonus[split.CourseControl.ComplexScoringConfig.CluedoControl.MurderNumber].Add(this.bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, split.CourseControl, split.CourseControl.ComplexScoringConfig.CluedoControl.BonusPenaltyTimeOrPoints));
							}
							// Completion counts distinct controls only, so punching the same clue
							// twice does not advance it. Example: a murder with three clue
							// controls becomes CollectedAllClues on its third distinct control,
							// and only while its status is Started.
							if (!this.murderControlsVisited[split.CourseControl.ComplexScoringConfig.CluedoControl.MurderNumber].Contains(split.CourseControl))
							{
								this.murderControlsVisited[split.CourseControl.ComplexScoringConfig.CluedoControl.MurderNumber].Add(split.CourseControl);
								if (this.murderControlsVisited[split.CourseControl.ComplexScoringConfig.CluedoControl.MurderNumber].Count == this.controlPerMurderLookup[split.CourseControl.ComplexScoringConfig.CluedoControl.MurderNumber] && this.murderStatuses[split.CourseControl.ComplexScoringConfig.CluedoControl.MurderNumber] == MurderStatus.Started)
								{
									this.murderStatuses[split.CourseControl.ComplexScoringConfig.CluedoControl.MurderNumber] = MurderStatus.CollectedAllClues;
									split.AddNote(Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.MurderName + " " + split.CourseControl.ComplexScoringConfig.CluedoControl.MurderNumber.ToString() + " collected all clues");
								}
							}
						}
					}
				}

				/// <summary>
				/// Columns are added after the base columns: first the overall Cluedo penalties,
				/// then for each murder 1..NumMurders its bonus total and its speed-bonus detail.
				/// </summary>
				public override ExportColumn[] ExportColumns(EntryEvent entry, CalculatedResult.SplitTotal splitTotal)
				{
					List<ExportColumn> list = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
					list.AddRange(CalculatedResult.ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, new CalculatedResult.ResultDetailTotal(this.Result, this.penalties.ToArray()), "Cluedo Penalties", false));
					for (int murderNum = 1; murderNum <= Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings.NumMurders; murderNum++)
					{
						list.AddRange(CalculatedResult.ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, new CalculatedResult.ResultDetailTotal(this.Result, this.murderBonus[murderNum].ToArray()), "Murder " + murderNum.ToString(), false));
						list.AddRange(CalculatedResult.ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, this.murderSpeedBonus[murderNum], "Murder " + murderNum.ToString() + " Speed", false));
					}
					return list.ToArray();
				}
			}
		}
	}
}
