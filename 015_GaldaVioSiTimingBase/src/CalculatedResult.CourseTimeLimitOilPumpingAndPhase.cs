/*
 * Three result processors score a course under its complex scoring settings, each switching itself
 * on through ProcessorApplies. The first adds a "Finish Bonus" split after all punches when a
 * success-only time limit bonus is configured. The oil pumping processor loads an entry's starting
 * cash, loan, oil, pumps, compounds, production percentage and task list from manual values,
 * changes that state on each punch, and charges loan and overdraft interest at the end. The phase
 * processor keeps its per-phase components and state in fields. InitaliseStorage must run first,
 * because it creates the collections that later calls fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;

using GaldaVio.Base;
using GaldaVio.SiTimingBase.ComplexScoringConfig;

namespace GaldaVio.SiTimingBase
{
	public static partial class CalculatedResult
	{
		private static partial class ResultProcessorContainerComplex
		{
			/// <summary>
			/// Adds the bonus only after the last punch, so per-punch validation and processing do
			/// nothing here.
			/// </summary>
			private class CourseTimeLimitSuccessBonusResultProcessor : ResultProcessorBase
			{
				private TimeLimitBonusOrPenaltyResultComponent timeLimitBonusOrPenaltyResultComponent;

				public CourseTimeLimitSuccessBonusResultProcessor(SplitWorking.ResultWorking result) : base(result) { }

				public override bool ProcessorApplies
				{
					get
					{
						// All three conditions must hold; a missing settings object or bonus list
						// turns the processor off rather than throwing.
						return
							Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings != null &&
							Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimitBonusOrPenalty != null &&
							Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings.BonusForSuccessOnly;
					}
				}

				public override void InitaliseStorage()
				{
					timeLimitBonusOrPenaltyResultComponent = new TimeLimitBonusOrPenaltyResultComponent();
				}

				public override bool IsInvalid(SplitWorking split) { return false; }

				public override void ProcessPunch(SplitWorking split) { }

				/// <summary>
				/// Stays null unless the finish bonus split's delegate ran, and ExportColumns
				/// passes it on as it is.
				/// </summary>
				private ResultDetailTotal finishBonus;

				public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
				{
					base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

					// The bonus needs a finish time and a total that has not failed; getSplitTotal
					// is called again for each value.
					if (!getSplitTotal().ResultDetailTotals.Failed && getSplitTotal().FinishTime != null)
					{
						TimeLimitBonusOrPenalty[] applicable = this.timeLimitBonusOrPenaltyResultComponent.FilterBonusOrPenalties
						(
							Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimitBonusOrPenalty,
							true
						);

						// When the filter leaves nothing, no adjustment split is created and
						// finishBonus keeps its previous value.
						if (applicable.Length > 0)
						{
							createSplitForAdjustment
							(
								Result,
								"Finish Bonus",
								false,
								delegate(SplitWorking split)
								{
									// Applies the filtered entries against the finish time and the
									// course time limit, and keeps the returned total for export.
									finishBonus = this.timeLimitBonusOrPenaltyResultComponent.ApplyBonusesOrPenalties
									(
										split,
										applicable,
										getSplitTotal().FinishTime.Value,
										Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimit,
										null
									);
								}
							);
						}
					}
				}

				public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
				{
					List<ExportColumn> result = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

					// The columns are always added under "Finish Bonus", even when no bonus split
					// was made.
					result.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, finishBonus, "Finish Bonus", false));

					return result.ToArray();
				}
			}

			/// <summary>
			/// Models an oil business on a course: cash is the running points total in the
			/// settings' points set, and every other quantity lives in fields of this processor.
			/// </summary>
			private class OilPumpingResultProcessor : ResultProcessorBase
			{
				private PointsBandControlResultComponent pointsBandControlComponent;

				private PrePointResultComponent prePointResultComponent;

				/// <summary>
				/// Repayments are a percentage of loanOriginal, capped at loanCurrent, which is the
				/// amount still owed.
				/// </summary>
				private decimal loanOriginal;
				private decimal loanCurrent;
				private int oilLitres;
				private int oilPumps;
				private int compounds;
				/// <summary>
				/// Scales the litres from every stroke; changes are applied as whole percentage
				/// points.
				/// </summary>
				private int percentageOilProduction;
				private List<int> completedTasks;
				/// <summary>
				/// Counts visits per change-production number so a change is applied at most twice.
				/// </summary>
				private Dictionary<int, int> changeInProductionNumberVsVisitCount;

				/// <summary>
				/// The lowest cash balance seen; the overdraft charge is worked out from it, not
				/// from the final balance.
				/// </summary>
				private decimal lowestCash;

				/// <summary>
				/// Base for every production change, so changes do not compound on each other.
				/// </summary>
				private int openingPercentageOilProduction;

				/// <summary>
				/// Time of the last counted or rejected stroke, used to enforce the minimum gap
				/// between strokes.
				/// </summary>
				private TimeSpan? lastStroke;

				/// <summary>
				/// Totals from here down are kept only for export.
				/// </summary>
				private decimal loanInterest;
				private decimal overdraftInterest;
				private int litresPumped;
				private decimal oilRevenue;
				private decimal taskRepeatPenalties;
				private int tasksCompletedCount;

				public OilPumpingResultProcessor(SplitWorking.ResultWorking result) : base(result) { }

				public override bool ProcessorApplies
				{
					get
					{
						return Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings != null;
					}
				}

				public override void InitaliseStorage()
				{
					pointsBandControlComponent = new PointsBandControlResultComponent();
					prePointResultComponent = new PrePointResultComponent(Result.PunchCompetitors);
					completedTasks = new List<int>();
					changeInProductionNumberVsVisitCount = new Dictionary<int, int>();

					lastStroke = null;
					loanInterest = 0;
					overdraftInterest = 0;
					litresPumped = 0;
					oilRevenue = 0;
					taskRepeatPenalties = 0;
					tasksCompletedCount = 0;

					// Seeds every change-production number on the variant with zero visits, so the
					// indexer in ProcessPunch always finds its key; controls that share a number
					// share one counter.
					foreach (CourseControl courseControl in Result.CourseVariant.Controls)
					{
						if (courseControl.ComplexScoringConfig.OilPumpingChangeProductionLevelControl != null && courseControl.ComplexScoringConfig.OilPumpingChangeProductionLevelControl.Length > 0)
						{
							foreach (SiTimingBase.ComplexScoringConfig.OilPumpingChangeProductionLevelControl change in courseControl.ComplexScoringConfig.OilPumpingChangeProductionLevelControl)
							{
								if (!changeInProductionNumberVsVisitCount.ContainsKey(change.ChangeProductionNumber))
								{
									changeInProductionNumberVsVisitCount.Add(change.ChangeProductionNumber, 0);
								}
							}
						}
					}
				}

				public override void BeforeAllPunches(CreateSplitForAdjustmentDelegate createSplitForAdjustment)
				{
					base.BeforeAllPunches(createSplitForAdjustment);

					// A manual value of another type makes the cast null and the .Value read
					// throw; that failure, and a bad task number, are rethrown with a message
					// about the input file.
					try
					{
						decimal openingCash = (Result.Entry.GetManualValue("Cash") as SiTimingBase.ManualValue.ManualValueDecimal).Value;
						// Cash tracking starts at the opening balance, so an entry that never dips
						// below it pays no overdraft charge.
						lowestCash = openingCash;
						loanOriginal = (Result.Entry.GetManualValue("LoanOriginal") as SiTimingBase.ManualValue.ManualValueDecimal).Value;
						loanCurrent = (Result.Entry.GetManualValue("LoanCurrent") as SiTimingBase.ManualValue.ManualValueDecimal).Value;
						oilLitres = (Result.Entry.GetManualValue("OilLitres") as SiTimingBase.ManualValue.ManualValueInteger).Value;
						oilPumps = (Result.Entry.GetManualValue("OilPumps") as SiTimingBase.ManualValue.ManualValueInteger).Value;
						compounds = (Result.Entry.GetManualValue("Compounds") as SiTimingBase.ManualValue.ManualValueInteger).Value;
						percentageOilProduction = (Result.Entry.GetManualValue("PercentageOilProduction") as SiTimingBase.ManualValue.ManualValueInteger).Value;

						// Need to store the original percentageOilProduction so that it can be used for increases/decreases...
						openingPercentageOilProduction = percentageOilProduction;

						// Task numbers are separated by tildes and empty pieces are dropped, so
						// "3~7~" gives tasks 3 and 7.
						foreach (string task in (Result.Entry.GetManualValue("CompletedTasks") as SiTimingBase.ManualValue.ManualValueString).Value.Split("~".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
						{
							completedTasks.Add(int.Parse(task));
						}

						// The opening cash becomes points on a "Balance B/F" split, and every
						// later cash change adds to the same points set.
						createSplitForAdjustment
						(
							Result,
							"Balance B/F",
							false,
							delegate(SplitWorking split)
							{
								split.AddNote("Loan: " + Result.CourseVariant.Course.FormatPoints(loanCurrent, true, Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber));

								ResultDetail points = new ResultDetail(split);

								points.AddPoints(Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber, openingCash);
							}
						);
					}
					catch (Exception exception)
					{
						throw new InvalidOperationException("Problem loading manual values - check your input file.", exception);
					}

					// Example: an opening production of 75% with an initial change of -10 adds
					// Math.Round(-7.5) away from zero, giving -8 and a production of 67%.
					if (Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.InitialChangeInOilProductionPercentage != 0)
					{
						percentageOilProduction += (int)Math.Round(openingPercentageOilProduction * Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.InitialChangeInOilProductionPercentage / 100.0f, MidpointRounding.AwayFromZero);

						createSplitForAdjustment
						(
							Result,
							"Leaks!",
							false,
							delegate(SplitWorking split)
							{
								// The note reads the field when the delegate runs.
								split.AddNote("Production at " + percentageOilProduction.ToString() + "%");
							}
						);
					}
				}

				/// <summary>
				/// A split is marked invalid if any production change on its control has a
				/// pre-point requirement that the check reports as unmet; the remaining changes are
				/// still checked.
				/// </summary>
				public override bool IsInvalid(SplitWorking split)
				{
					bool result = false;

					if (split.CourseControl.ComplexScoringConfig.OilPumpingChangeProductionLevelControl != null && split.CourseControl.ComplexScoringConfig.OilPumpingChangeProductionLevelControl.Length > 0)
					{	// some changes in production
						foreach (SiTimingBase.ComplexScoringConfig.OilPumpingChangeProductionLevelControl change in split.CourseControl.ComplexScoringConfig.OilPumpingChangeProductionLevelControl)
						{
							if (change.PrePointRequired != null)
							{	// need to check if there is a pre-point requirement...
								if (this.prePointResultComponent.InvalidPrePointRequired(split, change.PrePointRequired, split.PunchCompetitors, split.PunchTime()))
								{
									result = true;
								}
							}
						}
					}

					return result;
				}

				public override void ProcessPunch(SplitWorking split)
				{
					// Each block below skips invalid splits, except the production-change block,
					// which also handles pre-point requirements.
					if (split.CourseControl.ComplexScoringConfig.PrePointRegister != null && !split.Invalid)
					{	// registering a pre-point...
						foreach (PrePointRegister register in split.CourseControl.ComplexScoringConfig.PrePointRegister)
						{
							prePointResultComponent.RegsiterPrePoint(register, split.PunchCompetitors, split.PunchTime(MinOrMax.Min), split.PunchTime(MinOrMax.Max));
						}
					}

					if (split.CourseControl.ComplexScoringConfig.OilPumpingStrokeControl != null && !split.Invalid)
					{	// this is a control where they can put a stroke through the pump!
						// With no pumps the punch only gets a note, and the stroke timer is left
						// as it was.
						if (oilPumps == 0)
						{	// sanity check
							split.AddNote("No pumps");
						}
						else if (lastStroke != null && split.AnyNonNullPunchTimes && (lastStroke.Value + Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.MinTimeBetweenStrokes > split.PunchTime().Value))
						{
							split.AddNote("Too soon");
							// Restart the wait - stop them just pumping non-stop
							lastStroke = split.PunchTime();
						}
						else
						{
							// Example: 2 pumps at 10 litres a stroke plus 1 compound at 5 extra,
							// at 80% production, gives (20 + 5) × 80 / 100 = 20 litres.
							int litresExtractedThisTime = (int)Math.Round((oilPumps * Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.LitresPerStroke + compounds * Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.LitresExtraForCompound) * percentageOilProduction / 100.0f, MidpointRounding.AwayFromZero);

							split.AddNote(litresExtractedThisTime + "l pumped");

							oilLitres += litresExtractedThisTime;

							split.AddNote(oilLitres + "l total");
							litresPumped += litresExtractedThisTime;

							lastStroke = split.PunchTime();
						}
					}

					if (split.CourseControl.ComplexScoringConfig.OilPumpingSellOilControl != null && !split.Invalid)
					{	// this is a control where they can sell oil
						int soldOil;

						if (split.CourseControl.ComplexScoringConfig.OilPumpingSellOilControl.IsPercentageNotLitres)
						{	// quantity sold is a percentage of what is in store...
							// Example: 101 litres stored and a 50% sale gives 50.5, rounded away
							// from zero to 51.
							soldOil = (int)Math.Round(oilLitres * split.CourseControl.ComplexScoringConfig.OilPumpingSellOilControl.Amount / 100.0f, MidpointRounding.AwayFromZero);
						}
						else
						{	// quantity sold is an absolute value...
							// A fixed amount is capped at the stock, so oil can never go negative
							// this way.
							soldOil = Math.Min(split.CourseControl.ComplexScoringConfig.OilPumpingSellOilControl.Amount, oilLitres);
						}

						// The oil leaves stock whether or not any revenue is earned below.
						oilLitres -= soldOil;

						split.AddNote(soldOil + "l sold");

						if (Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.PointsBandControls != null)
						{	// we work out points value based on oil prices...
							// Revenue needs both configured price bands and a punch time; at a
							// price of zero no points split is written.
							if (split.PunchTime() != null)
							{
								decimal pointsPerLitre = pointsBandControlComponent.PointsValue
								(
									this.Result,
									split.PunchTime().Value,
									Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.PointsBandControls,
									Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber
								);

								if (pointsPerLitre != 0)
								{
									decimal points = pointsPerLitre * soldOil;

									oilRevenue += points;
									split.AddNote(Result.CourseVariant.Course.FormatPoints(pointsPerLitre, true, Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber) + "/l");

									ResultDetail result = new ResultDetail(split);

									result.AddPoints(Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber, points);
								}
							}
						}
					}

					if (split.CourseControl.ComplexScoringConfig.OilPumpingRepayLoanControl != null && !split.Invalid)
					{	// paying back the loan
						// Example: an original loan of 1000 and a 30% repayment gives 300; if only
						// 200 is owed, the cap below reduces it to 200.
						decimal amountRepaid = loanOriginal * split.CourseControl.ComplexScoringConfig.OilPumpingRepayLoanControl.Percentage / 100;

						if (amountRepaid > loanCurrent)
						{	// they are paying off the loan...
							amountRepaid = loanCurrent;
						}

						loanCurrent -= amountRepaid;

						ResultDetail result = new ResultDetail(split);

						// Repayments are negative points, so they come out of cash.
						result.AddPoints(Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber, -amountRepaid);

						if (loanCurrent == 0)
						{
							split.AddNote("Loan repaid in full");
						}
						else
						{
							split.AddNote("Outstanding: " + Result.CourseVariant.Course.FormatPoints(loanCurrent, true, Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber));
						}
					}

					if (split.CourseControl.ComplexScoringConfig.OilPumpingAquireInfrastructureControl != null && !split.Invalid)
					{	// aquire pumps/compounds etc...
						// A pump bought at the same control is counted before the compound check,
						// so one visit can buy both.
						if (split.CourseControl.ComplexScoringConfig.OilPumpingAquireInfrastructureControl.OilPump)
						{
							oilPumps++;
						}

						if (split.CourseControl.ComplexScoringConfig.OilPumpingAquireInfrastructureControl.Compound)
						{
							// Each compound needs its own pump: compounds may never outnumber
							// pumps.
							if (compounds >= oilPumps)
							{
								split.AddNote("Not enough pumps to build compound");
							}
							else
							{
								compounds++;
							}
						}

						if (oilPumps == 1)
						{
							split.AddNote(oilPumps + " pump");
						}
						else
						{
							split.AddNote(oilPumps + " pumps");
						}

						if (compounds == 1)
						{
							split.AddNote(compounds + " compound");
						}
						else
						{
							split.AddNote(compounds + " compounds");
						}
					}

					if (split.CourseControl.ComplexScoringConfig.OilPumpingChangeProductionLevelControl != null && split.CourseControl.ComplexScoringConfig.OilPumpingChangeProductionLevelControl.Length > 0)
					{   // some changes in production
						foreach (SiTimingBase.ComplexScoringConfig.OilPumpingChangeProductionLevelControl change in split.CourseControl.ComplexScoringConfig.OilPumpingChangeProductionLevelControl)
						{
							if (change.PrePointRequired != null)
							{	// need to make sure they registered the pre-point
								// Called even for invalid splits, passing the invalid flag so the
								// component can decide what to record.
								this.prePointResultComponent.ProcessPrePointRequired(split, split.Invalid, change.PrePointRequired, split.PunchCompetitors, split.PunchTime());
							}

							if (!split.Invalid)
							{
								int numberOfVisits = changeInProductionNumberVsVisitCount[change.ChangeProductionNumber];

								int? changeInPercent = null;

								// First visit uses ChangeInPercentage and a second visit uses the
								// second-visit value if one is set; any other visit only gets a
								// note, but the counter still goes up.
								if (numberOfVisits == 0)
								{
									changeInPercent = change.ChangeInPercentage;
								}
								else if (numberOfVisits == 1 && change.ChangeInPercentageSecondVisit != null)
								{
									changeInPercent = change.ChangeInPercentageSecondVisit.Value;
								}
								else
								{
									split.AddNote("Already visited");
								}

								if (changeInPercent != null)
								{
									// Example: an opening production of 80% and a +25 change adds
									// 20 points of production, whatever the current level is.
									percentageOilProduction += (int)Math.Round(openingPercentageOilProduction * changeInPercent.Value / 100.0f, MidpointRounding.AwayFromZero);
								}

								changeInProductionNumberVsVisitCount[change.ChangeProductionNumber] += 1;
							}
						}

						// The production note is added even when the split is invalid.
						split.AddNote("Production at " + percentageOilProduction.ToString() + "%");
					}

					if (split.CourseControl.ComplexScoringConfig.OilPumpingTaskControl != null && !split.Invalid)
					{	// a task!
						// Tasks loaded from the opening list count as already complete, so
						// tasksCompletedCount counts only tasks first done on this run.
						if (!completedTasks.Contains(split.CourseControl.ComplexScoringConfig.OilPumpingTaskControl.TaskNo))
						{	// punching for the first time...
							completedTasks.Add(split.CourseControl.ComplexScoringConfig.OilPumpingTaskControl.TaskNo);
							tasksCompletedCount++;
						}
						else
						{	// repeated task!
							split.AddNote("Already complete!");

							ResultDetail points = new ResultDetail(split);

							// The configured repeat penalty is added to cash as it stands, so its
							// sign decides whether cash goes down.
							points.AddPoints(Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber, split.CourseControl.ComplexScoringConfig.OilPumpingTaskControl.PenaltyForRepeat);
							taskRepeatPenalties += split.CourseControl.ComplexScoringConfig.OilPumpingTaskControl.PenaltyForRepeat;
						}
					}
				}

				public override void AfterSplitAdded(SplitFinal splitFinal, TimeSpan? total)
				{
					base.AfterSplitAdded(splitFinal, total);

					// Tracks the lowest running points total after each split; a null total counts
					// as zero.
					lowestCash = Math.Min(lowestCash, splitFinal.ResultDetailTotals.GetPointsTotal(Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber) ?? 0);
				}

				public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
				{
					base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

					if (loanCurrent > 0)
					{
						// Example: 500 still owed at a 10% rate gives -50 points of interest.
						loanInterest = loanCurrent * -1 * Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.InterestRate / 100;

						createSplitForAdjustment
						(
							Result,
							"Loan Interest",
							false,
							delegate(SplitWorking split)
							{
								ResultDetail points = new ResultDetail(split);

								points.AddPoints(Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber, loanInterest);
								split.AddNote(Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.InterestRate + "% on " + Result.CourseVariant.Course.FormatPoints(loanCurrent, true, Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber));
							}
						);

						// The total is read again after the interest split is requested, so the
						// low point can include the interest.
						lowestCash = Math.Min(lowestCash, getSplitTotal().ResultDetailTotals.GetPointsTotal(Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber) ?? 0);
					}

					if (lowestCash < 0)
					{	// they have gone into overdraft...
						// Example: a lowest cash of -200 at a 15% overdraft rate gives a charge of
						// -30 points.
						overdraftInterest = lowestCash * Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.OverdraftRate / 100;

						createSplitForAdjustment
						(
							Result,
							"Overdraft Charge",
							false,
							delegate(SplitWorking split)
							{
								ResultDetail points = new ResultDetail(split);

								points.AddPoints(Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber, overdraftInterest);
								// The note shows the overdraft as a positive amount.
								split.AddNote(Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.OverdraftRate + "% on " + Result.CourseVariant.Course.FormatPoints(lowestCash * -1, true, Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber));
							}
						);
					}
				}

				public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
				{
					List<ExportColumn> results = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

					// These statistics are exported as raw strings with no points formatting.
					results.Add(new ExportColumnString(entry, loanInterest.ToString(), "LoanInterest"));
					results.Add(new ExportColumnString(entry, overdraftInterest.ToString(), "OverdraftInterest"));
					results.Add(new ExportColumnString(entry, litresPumped.ToString(), "OilLitresPumped"));
					results.Add(new ExportColumnString(entry, oilRevenue.ToString(), "OilRevenue"));
					results.Add(new ExportColumnString(entry, taskRepeatPenalties.ToString(), "TaskRepeatPenalties"));
					results.Add(new ExportColumnString(entry, tasksCompletedCount.ToString(), "TasksCompletedCount"));

					// Cash is the points total of the oil points set; a null total exports as
					// zero.
					results.Add(new ExportColumnPoints(Result.CourseVariant.Course, entry, Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber, splitTotal.ResultDetailTotals.GetPointsTotal(Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber) ?? 0, "Cash"));
					// The column names from here down match the manual values read in
					// BeforeAllPunches, and the task list uses the same tilde separator.
					results.Add(new ExportColumnString(entry, loanOriginal.ToString(), "LoanOriginal"));
					results.Add(new ExportColumnString(entry, loanCurrent.ToString(), "LoanCurrent"));
					results.Add(new ExportColumnString(entry, oilLitres.ToString(), "OilLitres"));
					results.Add(new ExportColumnString(entry, oilPumps.ToString(), "OilPumps"));
					results.Add(new ExportColumnString(entry, compounds.ToString(), "Compounds"));
					results.Add(new ExportColumnString(entry, percentageOilProduction.ToString(), "PercentageOilProduction"));
					results.Add(new ExportColumnString(entry, CommonFunctions.IntJoin("~", completedTasks.ToArray()), "CompletedTasks"));

					return results.ToArray();
				}

				public override FooterLine[] PrintFooter(SplitTotal splitTotal)
				{
					List<FooterLine> result = new List<FooterLine>(base.PrintFooter(splitTotal));

					// The time limit line appears only when the course also has time limit
					// settings.
					if (Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings != null)
					{
						result.Add(FooterLine.TitleAndValue("Result Time", Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimit)));
						result.Add(FooterLine.Blank);
					}

					result.Add(FooterLine.TitleAndValue("Cash", Result.CourseVariant.Course.FormatPoints(splitTotal.ResultDetailTotals.GetPointsTotal(Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber) ?? 0, true, Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber)));
					result.Add(FooterLine.TitleAndValue("Loan", Result.CourseVariant.Course.FormatPoints(loanCurrent, true, Result.CourseVariant.Course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber)));

					result.Add(FooterLine.TitleAndValue("Oil", oilLitres + "l"));
					result.Add(FooterLine.TitleAndValue("Pumps/Compounds", oilPumps + "/" + compounds));
					result.Add(FooterLine.TitleAndValue("Oil Production", percentageOilProduction + "%"));

					// Counts the whole list, including tasks completed before this run, unlike the
					// exported TasksCompletedCount.
					result.Add(FooterLine.TitleAndValue("Completed Tasks", completedTasks.Count.ToString()));

					return result.ToArray();
				}
			}

			private partial class PhaseResultProcessor : ResultProcessorBase
			{
				private TimeLimitBonusOrPenaltyResultComponent timeLimitBonusOrPenaltyResultComponent;
				/// <summary>
				/// Each component dictionary holds one component per int key.
				/// </summary>
				private Dictionary<int, CompulsoryControlComponent> compulsoryControlComponents;
				private Dictionary<int, BonusPenaltyTimeOrPointsResultComponent> bonusPenaltyTimeOrPointsResultComponents;
				private Dictionary<int, PrePointResultComponent> prePointResultComponents;
				private Dictionary<int, SpellingResultComponent> spellingResultComponents;

				private int currentPhaseNumber;

				private TimeSpan phaseStartTime;
				private TimeSpan? replacementFinishTime;

				/// <summary>
				/// Records, per int key, whether a phase has been entered.
				/// </summary>
				private Dictionary<int, bool> phasesEntered;

				private Dictionary<string, bool> wordsSpeltCorrectly;

				/// <summary>
				/// Returns the control's phase configuration for the given number; if there is
				/// none, it returns a new default whose punch note is the course's invalid-phase
				/// note, so callers never get null.
				/// </summary>
				private static PhaseControl GetPhaseConfig(CourseControl courseControl, int phaseNumber)
				{
					// find the config
					PhaseControl result = Array.Find(courseControl.ComplexScoringConfig.PhaseControl, findPhaseConfig => findPhaseConfig.PhaseNumber == phaseNumber);

					if (result == null)
					{
						result = new PhaseControl();

						result.NoteOnPunch = courseControl.CourseVariant.Course.ComplexScoringConfig.PhaseSettings.NoteForInvalidPhase;
					}

					return result;
				}
			}
		}
	}
}
