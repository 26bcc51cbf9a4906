/*
 * Scores "brain cell" puzzles on a complex-scoring course, where each numbered cell has a
 * question-point control plus answer controls marked incorrect, correct or time-up.
 * InitaliseStorage builds one entry per configured cell in every per-cell map, and both IsInvalid
 * and ProcessPunch index those maps directly by the punched control's cell number. IsInvalid
 * rejects a punch at a cell whose outcome is already recorded, and an answer punch made before
 * that cell's question point. ProcessPunch then records the question-point start time, passes
 * incorrect and correct punch times to the helpers, and turns correct-answer times and early
 * time-up punches into time-band bonus or penalty details.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using GaldaVio.SiTimingBase;

#endregion

namespace GaldaVio.SiTimingBase
{
	public static partial class CalculatedResult
	{
		partial class ResultProcessorContainerComplex
		{
			private partial class BrainCellResultProcessor : ResultProcessorBase
			{
				/// <summary>
				/// Turns a measured duration into a bonus or penalty detail through a configured
				/// time band; it serves both the correct-answer bonus and the time-up-too-early
				/// penalty.
				/// </summary>
				private TimeBandControlResultCompenent timeBandResultComponent;
				private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;

				/// <summary>
				/// Every map below is keyed by BrainCellNumber; a null value means "nothing
				/// recorded yet" for that cell.
				/// </summary>
				private Dictionary<int, bool?> brainCellsCorrect;
				private Dictionary<int, TimeSpan?> brainCellsStartTimes;
				private Dictionary<int, TimeSpan?> brainCellTimeTakens;
				private Dictionary<int, List<ResultDetailBase>> brainCellPenalties;
				private Dictionary<int, List<ResultDetailBase>> brainCellCorrectBonuses;
				private Dictionary<int, TimeSpan?> brainCellLastIncorrects;
				private List<int> brainCellsOrderVisited;
				private ResultDetailBase incorrectOrderPenalty;

				public BrainCellResultProcessor(CalculatedResult.SplitWorking.ResultWorking result)
					: base(result)
				{ }

				/// <summary>
				/// The processor takes part only when the course's complex-scoring configuration
				/// defines brain-cell settings.
				/// </summary>
				public override bool ProcessorApplies
				{
					get
					{
						return this.Result.CourseVariant.Course.ComplexScoringConfig.BrainCellSettings != null;
					}
				}

				/// <summary>
				/// Fills each map with one entry per configured cell, so later lookups by a
				/// configured cell number always find a key. A duplicate BrainCellNumber in the
				/// settings makes Dictionary.Add throw, and a control pointing at an unconfigured
				/// cell number throws KeyNotFoundException later.
				/// </summary>
				public override void InitaliseStorage()
				{
					this.timeBandResultComponent = new TimeBandControlResultCompenent();
					this.bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();

					this.brainCellsCorrect = new Dictionary<int, bool?>();
					this.brainCellsStartTimes = new Dictionary<int, TimeSpan?>();
					this.brainCellTimeTakens = new Dictionary<int, TimeSpan?>();
					this.brainCellPenalties = new Dictionary<int, List<ResultDetailBase>>();
					this.brainCellCorrectBonuses = new Dictionary<int, List<ResultDetailBase>>();
					this.brainCellLastIncorrects = new Dictionary<int, TimeSpan?>();
					this.brainCellsOrderVisited = new List<int>();
					this.incorrectOrderPenalty = null;
					foreach (SiTimingBase.ComplexScoringConfig.BrainCellSettingsBrainCell brainCell in this.Result.CourseVariant.Course.ComplexScoringConfig.BrainCellSettings.BrainCell)
					{
						this.brainCellsCorrect.Add(brainCell.BrainCellNumber, null);
						this.brainCellsStartTimes.Add(brainCell.BrainCellNumber, null);
						this.brainCellTimeTakens.Add(brainCell.BrainCellNumber, null);
						this.brainCellPenalties.Add(brainCell.BrainCellNumber, new List<ResultDetailBase>());
						this.brainCellCorrectBonuses.Add(brainCell.BrainCellNumber, new List<ResultDetailBase>());
						this.brainCellLastIncorrects.Add(brainCell.BrainCellNumber, null);
					}

				}

				public override bool IsInvalid(CalculatedResult.SplitWorking split)
				{
					bool isInvalid = false;
					if (split.CourseControl.ComplexScoringConfig.BrainCellControl != null)
					{
						// Once a cell's correctness entry holds a value, every further punch at
						// any of that cell's controls, including its question point, is rejected.
						if (this.brainCellsCorrect[split.CourseControl.ComplexScoringConfig.BrainCellControl.BrainCellNumber].HasValue)
						{
							split.AddNote("Already completed BC");
							isInvalid = true;
						}
						else
						{
							switch (split.CourseControl.ComplexScoringConfig.BrainCellControl.Type)
							{
								case SiTimingBase.ComplexScoringConfig.BrainCellControlType.Incorrect:
								case SiTimingBase.ComplexScoringConfig.BrainCellControlType.Correct:
								case SiTimingBase.ComplexScoringConfig.BrainCellControlType.TimeUp:
									// Answer controls need a start time, which only a valid
									// QuestionPoint punch stores in ProcessPunch. Without it there
									// is nothing to measure time taken from.
									if (!this.brainCellsStartTimes[split.CourseControl.ComplexScoringConfig.BrainCellControl.BrainCellNumber].HasValue)
									{
										split.AddNote("Not visited QP");
										isInvalid = true;
									}
									break;
							}
						}
					}
					return isInvalid;

				}

				public override void ProcessPunch(CalculatedResult.SplitWorking split)
				{
					// Splits already flagged invalid contribute nothing to the brain-cell state.
					if (!split.Invalid)
					{
						if (split.CourseControl.ComplexScoringConfig.BrainCellControl != null)
						{
							// When several competitors punch together, UseMaxTime picks the latest
							// punch time instead of the earliest.
							TimeSpan? punchTime = split.PunchTime((split.CourseControl.ComplexScoringConfig.BrainCellControl.UseMaxTime ? CalculatedResult.MinOrMax.Max : CalculatedResult.MinOrMax.Min), null);
							switch (split.CourseControl.ComplexScoringConfig.BrainCellControl.Type)
							{
								case SiTimingBase.ComplexScoringConfig.BrainCellControlType.QuestionPoint:
									this.brainCellsStartTimes[split.CourseControl.ComplexScoringConfig.BrainCellControl.BrainCellNumber] = punchTime;
									break;

								case SiTimingBase.ComplexScoringConfig.BrainCellControlType.Incorrect:
									this.CheckLastIncorrectTime(split, split.CourseControl.ComplexScoringConfig.BrainCellControl.BrainCellNumber, punchTime);
									// The stored time is overwritten only after
									// CheckLastIncorrectTime has seen the previous value, so the
									// check compares against the earlier incorrect punch.
									this.brainCellLastIncorrects[split.CourseControl.ComplexScoringConfig.BrainCellControl.BrainCellNumber] = punchTime;
									break;

								case SiTimingBase.ComplexScoringConfig.BrainCellControlType.Correct:
									this.CheckLastIncorrectTime(split, split.CourseControl.ComplexScoringConfig.BrainCellControl.BrainCellNumber, punchTime);
									TimeSpan? actualTimeTaken = this.CalcAndStoreTimeTaken(split.CourseControl.ComplexScoringConfig.BrainCellControl.BrainCellNumber, punchTime, true);
									// A null time taken leaves no "Actual" note and no bonus,
									// because the time band needs a concrete duration.
									if (actualTimeTaken != null)
									{
										split.AddNote("Actual: " + this.Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, actualTimeTaken));
										if (this.GetBrainCell(split.CourseControl.ComplexScoringConfig.BrainCellControl.BrainCellNumber).CorrectTimeTakenBonusOrPenalty != null)
										{
											this.brainCellCorrectBonuses[split.CourseControl.ComplexScoringConfig.BrainCellControl.BrainCellNumber].Add(this.timeBandResultComponent.ProcessPunch(split, actualTimeTaken.Value, this.GetBrainCell(split.CourseControl.ComplexScoringConfig.BrainCellControl.BrainCellNumber).CorrectTimeTakenBonusOrPenalty.TimeBandControl));

										}
									}
									break;

								case SiTimingBase.ComplexScoringConfig.BrainCellControlType.TimeUp:
									TimeSpan? timeUpTimeTaken = this.CalcAndStoreTimeTaken(split.CourseControl.ComplexScoringConfig.BrainCellControl.BrainCellNumber, punchTime, false);
									split.AddNote("Actual: " + this.Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, timeUpTimeTaken));
									if (this.GetBrainCell(split.CourseControl.ComplexScoringConfig.BrainCellControl.BrainCellNumber).TimeUpTooEarlyPenalty != null)
									{
										string note = "Min: " + this.Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, this.GetBrainCell(split.CourseControl.ComplexScoringConfig.BrainCellControl.BrainCellNumber).TimeUpTooEarlyPenalty.MinTime);
										// A missing time taken counts as early. The band input is
										// how far short of MinTime the punch was: with MinTime
										// 5:00 and 3:20 taken, the band receives 1:40. With no
										// time taken, GetValueOrDefault gives zero, so the band
										// receives the full 5:00.
										if (!timeUpTimeTaken.HasValue || timeUpTimeTaken.Value < this.GetBrainCell(split.CourseControl.ComplexScoringConfig.BrainCellControl.BrainCellNumber).TimeUpTooEarlyPenalty.MinTime)
										{
											note += " (Early)";
											this.brainCellPenalties[split.CourseControl.ComplexScoringConfig.BrainCellControl.BrainCellNumber].Add(this.timeBandResultComponent.ProcessPunch(split, this.GetBrainCell(split.CourseControl.ComplexScoringConfig.BrainCellControl.BrainCellNumber).TimeUpTooEarlyPenalty.MinTime - timeUpTimeTaken.GetValueOrDefault(), this.GetBrainCell(split.CourseControl.ComplexScoringConfig.BrainCellControl.BrainCellNumber).TimeUpTooEarlyPenalty.TimeBandControl));

										}
										split.AddNote(note);

									}
									break;
							}
						}
					}
				}

			}
		}
	}
}
