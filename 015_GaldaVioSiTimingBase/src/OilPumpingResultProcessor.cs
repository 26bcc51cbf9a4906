/*
 * Scores a course as an oil business game played through punches: acquiring pumps and compounds,
 * pumping strokes that yield litres scaled by a production percentage, selling oil for points,
 * repaying a loan, changing production and completing tasks. The game state lives in fields
 * carried from one ProcessPunch call to the next, so each punch's effect depends on the punches
 * before it. The points total of the configured points set serves as cash. AfterAllPunches must
 * run after the last punch, since it charges loan interest and an overdraft charge as extra lines;
 * ExportColumns and PrintFooter then report the final state.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private partial class OilPumpingResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// Every other member reads OilPumpingSettings without a null check, so they rely
                /// on this gate.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get { return Result.course.ComplexScoringConfig.OilPumpingSettings != null; }
                }

                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    // An invalid punch changes nothing in the game but still reaches the
                    // lowest-cash update at the end; the method itself never reports a punch
                    // invalid.
                    if (!alreadyInvalid)
                    {
                        if (punch.Control.ComplexScoringConfig.PrePointRegister != null)
                        {
                            // Each pre-point is handed, with the punching cards and the visit's
                            // earliest and latest punch times, to the same component that later
                            // judges PrePointRequired at production-change controls.
                            foreach (var prePoint in punch.Control.ComplexScoringConfig.PrePointRegister)
                            {
                                prePointResultComponent.RegsiterPrePoint(prePoint, punch.CardNumbersPunched, MinPunchTime(punch), MaxPunchTime(punch));
                            }
                        }
                        if (punch.Control.ComplexScoringConfig.OilPumpingStrokeControl != null)
                        {
                            // A stroke with no pumps yields nothing and does not restart the
                            // stroke gap.
                            if (oilPumps == 0)
                            {
                                line.AddNote("No pumps");
                            }
                            else
                            {
                                // A stroke is too soon when the previous stroke time plus the
                                // minimum gap is later than this visit's latest punch; e.g. a last
                                // stroke at 10:00 elapsed with a 5-minute gap rejects a visit
                                // whose punches end at 14:30. The first stroke has no previous
                                // time and always pumps.
                                if (lastStroke != null && lastStroke + Result.course.ComplexScoringConfig.OilPumpingSettings.MinTimeBetweenStrokes > MaxPunchTime(punch))
                                {
                                    line.AddNote("Too soon");
                                }
                                else
                                {
                                    // Litres = (pumps × LitresPerStroke + compounds ×
                                    // LitresExtraForCompound) × production% / 100, rounded half
                                    // away from zero. For example, 2 pumps at 10 l, 1 compound
                                    // adding 5 l and 90% production give 25 × 0.9 = 22.5, so 23 l.
                                    // The stock grows here and shrinks on sales, while
                                    // litresPumped only grows.
                                    int litresPumpedThisStroke = (int)Math.Round((oilPumps * Result.course.ComplexScoringConfig.OilPumpingSettings.LitresPerStroke + compounds * Result.course.ComplexScoringConfig.OilPumpingSettings.LitresExtraForCompound) * percentageOilProduction / 100f, MidpointRounding.AwayFromZero);
                                    line.AddNote(litresPumpedThisStroke + "l pumped");
                                    oilLitres += litresPumpedThisStroke;
                                    line.AddNote(oilLitres + "l total");
                                    litresPumped += litresPumpedThisStroke;
                                }
                                // Set for rejected strokes too, so pumping too soon restarts the
                                // wait from this visit's first punch.
                                lastStroke = MinPunchTime(punch);
                            }
                        }
                        if (punch.Control.ComplexScoringConfig.OilPumpingSellOilControl != null)
                        {
                            int sold;
                            if (punch.Control.ComplexScoringConfig.OilPumpingSellOilControl.IsPercentageNotLitres)
                            {
                                // A percentage sale takes a share of the oil held at this moment,
                                // e.g. 25% of 90 l = 22.5, which rounds to 23 l. A fixed-litre
                                // sale is capped by the stock.
                                sold = (int)Math.Round(oilLitres * punch.Control.ComplexScoringConfig.OilPumpingSellOilControl.Amount / 100f, MidpointRounding.AwayFromZero);
                            }
                            else
                            {
                                // E.g. a 50 l sale with only 30 l held sells 30 l.
                                sold = Math.Min(punch.Control.ComplexScoringConfig.OilPumpingSellOilControl.Amount, oilLitres);
                            }
                            // Stock leaves before the price is known, so a sale with no band
                            // settings or a zero price removes oil without any credit.
                            oilLitres -= sold;
                            line.AddNote(sold + "l sold");
                            //cash value of oil dependant on time of sale!
                            if (Result.course.ComplexScoringConfig.OilPumpingSettings.PointsBandControls != null)
                            {
                                decimal litreValue = pointsBandControlComponent.PointsValue(Result, MinPunchTime(punch), Result.course.ComplexScoringConfig.OilPumpingSettings.PointsBandControls, Result.course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber);
                                if (litreValue != 0)
                                {
                                    // E.g. 23 l at 4 points per litre credits 92 points as a new
                                    // detail on this line, and the same amount is added to
                                    // oilRevenue.
                                    decimal creditThisSale = litreValue * sold;
                                    oilRevenue += creditThisSale;
                                    line.AddNote(Result.course.FormatPoints(litreValue, true, Result.course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber) + "/l");
                                    new ResultDetail(Result, line).AddPoints(Result.course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber, creditThisSale);
                                }
                            }
                        }
                        if (punch.Control.ComplexScoringConfig.OilPumpingRepayLoanControl != null)
                        {
                            // Each repayment is a fixed share of the original loan, capped at what
                            // is still owed, and is charged as negative points. With a 1000 loan
                            // and 30%, three visits leave 100 outstanding and a fourth pays only
                            // 100. Once the loan is cleared, further visits repay 0 and report it
                            // repaid again.
                            decimal repaymentThisLoan = loanOriginal * punch.Control.ComplexScoringConfig.OilPumpingRepayLoanControl.Percentage / 100;
                            if (repaymentThisLoan > loanCurrent)
                            {
                                repaymentThisLoan = loanCurrent;
                            }
                            loanCurrent -= repaymentThisLoan;
                            new ResultDetail(Result, line).AddPoints(Result.course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber, -repaymentThisLoan);
                            if (loanCurrent == 0)
                            {
                                line.AddNote("Loan repaid in full");
                            }
                            else
                            {
                                line.AddNote("Outstanding: " + Result.course.FormatPoints(loanCurrent, true, Result.course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber));
                            }
                        }
                        if (punch.Control.ComplexScoringConfig.OilPumpingAquireInfrastructureControl != null)
                        {
                            if (punch.Control.ComplexScoringConfig.OilPumpingAquireInfrastructureControl.OilPump)
                            {
                                oilPumps++;
                            }
                            if (punch.Control.ComplexScoringConfig.OilPumpingAquireInfrastructureControl.Compound)
                            {
                                // Each compound needs a pump of its own, so with 2 pumps and 2
                                // compounds the build is refused. The pump increment above runs
                                // first, so a control granting both a pump and a compound can use
                                // the new pump.
                                if (compounds >= oilPumps)
                                {
                                    line.AddNote("Not enough pumps to build compound");
                                }
                                else
                                {
                                    compounds++;
                                }
                            }
                            if (oilPumps == 1)
                            {
                                line.AddNote(oilPumps + " pump");
                            }
                            else
                            {
                                line.AddNote(oilPumps + " pumps");
                            }
                            if (compounds == 1)
                            {
                                line.AddNote(compounds + " compound");
                            }
                            else
                            {
                                line.AddNote(compounds + " compounds");
                            }
                        }
                        if (punch.Control.ComplexScoringConfig.OilPumpingChangeProductionLevelControl != null && punch.Control.ComplexScoringConfig.OilPumpingChangeProductionLevelControl.Length > 0)
                        {
                            foreach (ComplexScoringConfig.OilPumpingChangeProductionLevelControl changeProductionControl in punch.Control.ComplexScoringConfig.OilPumpingChangeProductionLevelControl)
                            {
                                // The flag starts false for each entry, so a failed check blocks
                                // only that entry's change.
                                bool prePointRequiredFailed = false;
                                if (changeProductionControl.PrePointRequired != null)
                                {
                                    if (prePointResultComponent.InvalidPrePointRequired(Result, line, changeProductionControl.PrePointRequired, punch.CardNumbersPunched, MinPunchTime(punch)))
                                    {
                                        prePointRequiredFailed = true;
                                    }
                                    // The required pre-point is processed whether or not the check
                                    // failed, with the outcome passed along.
                                    prePointResultComponent.ProcessPrePointRequired(Result, line, prePointRequiredFailed, changeProductionControl.PrePointRequired, punch.CardNumbersPunched, MinPunchTime(punch));
                                }
                                
                                if (!prePointRequiredFailed)
                                {
                                    //what visit number is this?
                                    int vistNumber = changeInProductionNumberVsVisitCount[changeProductionControl.ChangeProductionNumber];
                                    // Visits are counted per ChangeProductionNumber, shared by all
                                    // controls with that number, which must already be a key in
                                    // the map. The first visit uses ChangeInPercentage and the
                                    // second uses ChangeInPercentageSecondVisit when it is set;
                                    // any other visit changes nothing.
                                    int? productionChange = null;
                                    if (vistNumber == 0)
                                    {
                                        productionChange = changeProductionControl.ChangeInPercentage;
                                    }
                                    else if (vistNumber == 1 && changeProductionControl.ChangeInPercentageSecondVisit != null)
                                    {
                                        productionChange = changeProductionControl.ChangeInPercentageSecondVisit.Value;
                                    }
                                    else
                                    {
                                        line.AddNote("Already visited");
                                    }

                                    if (productionChange != null)
                                    {
                                        // Changes are taken against the opening level, not the
                                        // current one, and they add up. With an opening 80%, a
                                        // -25% change lowers production by 20 points, e.g. from
                                        // 90% to 70%.
                                        percentageOilProduction += (int)Math.Round(openingPercentageOilProduction * productionChange.Value / 100f, MidpointRounding.AwayFromZero);
                                    }
                                    // The count rises even on visits that changed nothing, but not
                                    // when the pre-point check failed.
                                    changeInProductionNumberVsVisitCount[changeProductionControl.ChangeProductionNumber]++;
                                }
                            }
                            // Reported once per visit, after all entries, even when none of them
                            // changed production.
                            line.AddNote("Production at " + percentageOilProduction + "%");
                        }
                        if (punch.Control.ComplexScoringConfig.OilPumpingTaskControl != null)
                        {
                            // Only the first completion of a task number counts. A repeat adds
                            // PenaltyForRepeat to the points set exactly as configured, so its
                            // sign decides whether it deducts, and also sums it into
                            // taskRepeatPenalties.
                            if (!completedTasks.Contains(punch.Control.ComplexScoringConfig.OilPumpingTaskControl.TaskNo))
                            {
                                completedTasks.Add(punch.Control.ComplexScoringConfig.OilPumpingTaskControl.TaskNo);
                                tasksCompletedCount++;
                            }
                            else
                            {
                                line.AddNote("Already complete!");
                                new ResultDetail(Result, line).AddPoints(Result.course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber, punch.Control.ComplexScoringConfig.OilPumpingTaskControl.PenaltyForRepeat);
                                taskRepeatPenalties += punch.Control.ComplexScoringConfig.OilPumpingTaskControl.PenaltyForRepeat;
                            }
                        }
                    }

                    // Tracks the lowest total of the points set read from
                    // Result.ResultDetailTotals after any punch, valid or not, with a missing
                    // total read as 0. The overdraft charge is based on this low point, not on the
                    // final cash.
                    lowestCash = Math.Min(lowestCash, (Result.ResultDetailTotals.GetPointsTotal(Result.course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber) ?? 0));
                    return false;
                }

                public override void AfterAllPunches()
                {
                    base.AfterAllPunches();
                    if (loanCurrent > 0)
                    {
                        // Interest on the unpaid loan is a negative amount booked on a line with
                        // no punch; e.g. 200 outstanding at 10% charges -20. The low-cash check is
                        // repeated afterwards, so this charge can itself create or deepen an
                        // overdraft.
                        loanInterest = -1 * loanCurrent * Result.course.ComplexScoringConfig.OilPumpingSettings.InterestRate / 100;
                        ResultLine lineTemp = new ResultLine(Result, null, false);
                        lineTemp.DescriptionForNoPunch = "Loan Interest";
                        new ResultDetail(Result, lineTemp).AddPoints(Result.course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber, loanInterest);
                        lineTemp.AddNote(Result.course.ComplexScoringConfig.OilPumpingSettings.InterestRate + "% on " + Result.course.FormatPoints(loanCurrent, true, Result.course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber));
                        Result.AddLine(lineTemp);
                        lowestCash = Math.Min(lowestCash, (Result.ResultDetailTotals.GetPointsTotal(Result.course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber) ?? 0));
                    }

                    // E.g. a lowest cash of -150 at a 20% OverdraftRate charges -30; the note
                    // shows the rate and the overdraft as a positive amount.
                    if (lowestCash < 0)
                    {
                        overdraftInterest = lowestCash * Result.course.ComplexScoringConfig.OilPumpingSettings.OverdraftRate / 100;
                        ResultLine lineTemp = new ResultLine(Result, null, false);
                        lineTemp.DescriptionForNoPunch = "Overdraft Charge";
                        new ResultDetail(Result, lineTemp).AddPoints(Result.course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber, overdraftInterest);
                        lineTemp.AddNote(Result.course.ComplexScoringConfig.OilPumpingSettings.OverdraftRate + "% on " + Result.course.FormatPoints(lowestCash * -1, true, Result.course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber));
                        Result.AddLine(lineTemp);
                    }
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        // Columns start from the base set. Game counters are exported as raw
                        // ToString text, Cash is the current points total formatted as points, and
                        // completed task numbers are joined with "~".
                        List<ExportColumn> list = new List<ExportColumn>(base.ExportColumns);
                        list.Add(new ExportColumnString(Result.entryConcrete, loanInterest.ToString(), "LoanInterest"));
                        list.Add(new ExportColumnString(Result.entryConcrete, overdraftInterest.ToString(), "OverdraftInterest"));
                        list.Add(new ExportColumnString(Result.entryConcrete, litresPumped.ToString(), "OilLitresPumped"));
                        list.Add(new ExportColumnString(Result.entryConcrete, oilRevenue.ToString(), "OilRevenue"));
                        list.Add(new ExportColumnString(Result.entryConcrete, taskRepeatPenalties.ToString(), "TaskRepeatPenalties"));
                        list.Add(new ExportColumnString(Result.entryConcrete, tasksCompletedCount.ToString(), "TasksCompletedCount"));
                        list.Add(new ExportColumnPoints(Result.course, Result.entryConcrete, Result.course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber, Result.ResultDetailTotals.GetPointsTotal(Result.course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber) ?? 0, "Cash"));
                        list.Add(new ExportColumnString(Result.entryConcrete, loanOriginal.ToString(), "LoanOriginal"));
                        list.Add(new ExportColumnString(Result.entryConcrete, loanCurrent.ToString(), "LoanCurrent"));
                        list.Add(new ExportColumnString(Result.entryConcrete, oilLitres.ToString(), "OilLitres"));
                        list.Add(new ExportColumnString(Result.entryConcrete, oilPumps.ToString(), "OilPumps"));
                        list.Add(new ExportColumnString(Result.entryConcrete, compounds.ToString(), "Compounds"));
                        list.Add(new ExportColumnString(Result.entryConcrete, percentageOilProduction.ToString(), "PercentageOilProduction"));
                        list.Add(new ExportColumnString(Result.entryConcrete, CommonFunctions.IntJoin("~", completedTasks.ToArray()), "CompletedTasks"));
                        return list.ToArray();
                    }
                }

                public override string[][] PrintFooter
                {
                    get
                    {
                        List<string[]> list = new List<string[]>(base.PrintFooter);
                        // When a course time limit exists, its time heads the footer, followed by
                        // an empty row that separates it from the game summary.
                        if (Result.course.ComplexScoringConfig.CourseTimeLimitSettings != null)
                        {
                            list.Add(new string[] { "Result Time", Result.course.Event.CombinedEvent.FormatTimespanElapsed(Result.course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimit) });
                            list.Add(new string[] { });
                        }
                        list.Add(new string[] { "Cash", Result.course.FormatPoints(Result.ResultDetailTotals.GetPointsTotal(Result.course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber) ?? 0, true, Result.course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber) });
                        list.Add(new string[] { "Loan", Result.course.FormatPoints(loanCurrent, true, Result.course.ComplexScoringConfig.OilPumpingSettings.PointsSetNumber) });
                        list.Add(new string[] { "Oil", oilLitres + "l" });
                        list.Add(new string[] { "Pumps/Compounds", oilPumps + "/" + compounds });
                        list.Add(new string[] { "Oil Production", percentageOilProduction + "%" });
                        list.Add(new string[] { "Completed Tasks", completedTasks.Count.ToString() });
                        return list.ToArray();
                    }
                }
            }
            
        }
    }
}
