/*
 * Scores points-drain pairs on a complex-scoring course. The question control for a point number
 * must be punched before its answer control, and the answer punch fixes the points for that number
 * once. The points start from a balance grown by deposits timed at or before the punch. That
 * balance is converted through an exchange rate and reduced by a fixed drain per whole minute of
 * punch time. Lists kept across punches record which question points were visited and which
 * numbers have already been scored.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private partial class PointsDrainResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// Point numbers whose question control has been punched; repeats do no harm
                /// because the list is only tested with Contains.
                /// </summary>
                List<int> pointsDrainQuestionPointsVisited = new List<int>();
                /// <summary>
                /// Point numbers already scored; this guards against scoring a pair twice and keeps
                /// the dictionary Add below from meeting a duplicate key.
                /// </summary>
                List<int> pointsDrainNumbersStopped = new List<int>();
                Dictionary<int, decimal> pointsDrainPointsGained = new Dictionary<int, decimal>();

                public PointsDrainResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.course.ComplexScoringConfig.PointsDrainSettings != null;
                    }
                }

                private ComplexScoringConfig.PointsDrainItem GetPointsDrainItem(int pointNo)
                {
                    foreach (ComplexScoringConfig.PointsDrainItem pdi in Result.course.ComplexScoringConfig.PointsDrainSettings.PointsDrainItem)
                    {
                        if (pdi.PointNo == pointNo)
                        {
                            return pdi;
                        }
                    }
                    return null;
                }

                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    // Punches marked invalid, or on controls with no points-drain role, are
                    // ignored.
                    if (!alreadyInvalid && punch.Control.ComplexScoringConfig.PointsDrainControl != null)
                    {
                        if (punch.Control.ComplexScoringConfig.PointsDrainControl.IsQuestion)
                        {
                            pointsDrainQuestionPointsVisited.Add(punch.Control.ComplexScoringConfig.PointsDrainControl.PointNo);
                        }
                        else
                        {
                            if (!pointsDrainQuestionPointsVisited.Contains(punch.Control.ComplexScoringConfig.PointsDrainControl.PointNo))
                            {
                                line.AddNote(Result.course.ComplexScoringConfig.PointsDrainSettings.QuestionName + " not visited");
                            }
                            else
                            {
                                if (pointsDrainNumbersStopped.Contains(punch.Control.ComplexScoringConfig.PointsDrainControl.PointNo))
                                {
                                    line.AddNote("Already stopped");
                                }
                                else
                                {
                                    ComplexScoringConfig.PointsDrainItem item =
                                        GetPointsDrainItem(punch.Control.ComplexScoringConfig.PointsDrainControl.PointNo);
                                    // Example: InitialBalance 100, one deposit of 50 timed before
                                    // the punch and ExchangeRate 10 give 15. With
                                    // DrainAmountPerWholeMinute 0.5 and a punch time of 12 minutes
                                    // 40 seconds, the floor gives 12 minutes, and 15 - 6 = 9
                                    // points. Nothing clamps the result, so a late punch can score
                                    // negative points. An ExchangeRate of zero makes the decimal
                                    // division throw.
                                    decimal balance = item.InitialBalance;
                                    foreach (ComplexScoringConfig.PointsDeposit deposit in item.PointsDeposit)
                                    {
                                        if (deposit.Time <= MinPunchTime(punch, false))
                                        {
                                            balance += deposit.Amount;
                                        }
                                    }
                                    decimal points = balance / item.ExchangeRate;
                                    points -= Result.course.ComplexScoringConfig.PointsDrainSettings.DrainAmountPerWholeMinute *
                                        (decimal)Math.Floor(MinPunchTime(punch, false).TotalMinutes);
                                    new ResultDetail(Result, line).AddPoints(Result.course.ComplexScoringConfig.PointsDrainSettings.PointsSetNumber, points);
                                    pointsDrainNumbersStopped.Add(punch.Control.ComplexScoringConfig.PointsDrainControl.PointNo);
                                    pointsDrainPointsGained.Add(punch.Control.ComplexScoringConfig.PointsDrainControl.PointNo, points);
                                }
                            }
                        }
                    }
                    // Returns false on every path.
                    return false;
                }
            }
        }
    }
}
