/*
 * Scores tasks on a complex-scoring course. For each task point, the first punch at its start
 * control opens the attempt, and intermediate controls punched while it is open are recorded in
 * order. The second start punch closes the attempt and checks the order of the last intermediate
 * punches. Three dictionaries keyed by task number, seeded in the constructor, hold the
 * start-punch count, the intermediate punches and whether each task was completed. ProcessPunch
 * fills them punch by punch, AfterAllPunches adds a time penalty for each task short of the
 * minimum, and ExportColumns reports completion per task.
 */
using GaldaVio.Base;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private class TaskResultProcessor : ResultProcessorBaseOld
            {
                private Dictionary<int, int> taskPointVisitedCount = new Dictionary<int, int>();
                private Dictionary<int, bool> tasksCompleted = new Dictionary<int, bool>();
                private Dictionary<int, List<ComplexScoringConfig.TaskIPControl>> taskIPsVisited = new Dictionary<int, List<ComplexScoringConfig.TaskIPControl>>();

                /// <summary>
                /// Seeds every task number with a zero count, not-completed and an empty list, so
                /// ProcessPunch can index the dictionaries directly. Task point numbers must be
                /// unique, since a repeated one makes Dictionary.Add throw.
                /// </summary>
                public TaskResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                    if (ProcessorApplies)
                    {
                        foreach (ComplexScoringConfig.TaskPoint tp in Result.course.ComplexScoringConfig.TaskSettings.TaskPoint)
                        {
                            taskPointVisitedCount.Add(tp.Number, 0);
                            tasksCompleted.Add(tp.Number, false);
                            taskIPsVisited.Add(tp.Number, new List<ComplexScoringConfig.TaskIPControl>());
                        }
                    }
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.course.ComplexScoringConfig.TaskSettings != null;
                    }
                }

                /// <summary>
                /// Linear search by Number; returns null when no task point matches.
                /// </summary>
                private ComplexScoringConfig.TaskPoint GetTaskPoint(int pointNo)
                {
                    foreach (ComplexScoringConfig.TaskPoint tp in Result.course.ComplexScoringConfig.TaskSettings.TaskPoint)
                    {
                        if (tp.Number == pointNo)
                        {
                            return tp;
                        }
                    }
                    return null;
                }

                /// <summary>
                /// Punches already marked invalid leave every task state unchanged. A control may
                /// be both a task start and an intermediate control; its start role is handled
                /// first.
                /// </summary>
                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    if (!alreadyInvalid)
                    {
                        if (punch.Control.ComplexScoringConfig.TaskStartControl != null)
                        {
                            // The count after the increment decides the role: 1 opens the attempt,
                            // 2 closes and checks it, and anything higher is a repeat.
                            int punchCount = ++taskPointVisitedCount[punch.Control.ComplexScoringConfig.TaskStartControl.TaskNumber];
                            if (punchCount > 2)
                            {
                                line.AddNote(Result.course.ComplexScoringConfig.TaskSettings.TaskName + " already attempted");
                            }
                            else if (punchCount == 2)
                            {
                                // See if the dip pattern is correct
                                ComplexScoringConfig.TaskPoint tp = GetTaskPoint(punch.Control.ComplexScoringConfig.TaskStartControl.TaskNumber);
                                bool dipsCorrect;
                                int tipsDipped = taskIPsVisited[punch.Control.ComplexScoringConfig.TaskStartControl.TaskNumber].Count;
                                // Recording fewer intermediate punches than LastNDips fails the
                                // pattern outright.
                                if (tipsDipped < tp.LastNDips)
                                {
                                    dipsCorrect = false;
                                }
                                else
                                {
                                    dipsCorrect = true;
                                    // Compares the last LastNDips recorded punches with positions
                                    // 1 to N. With LastNDips 3 and 5 recorded, list indexes 2, 3
                                    // and 4 must carry order (or alternative order) 1, 2 and 3;
                                    // earlier punches are ignored.
                                    for (int i = 1; i <= tp.LastNDips; i++)
                                    {
                                        ComplexScoringConfig.TaskIPControl tipC =
                                            taskIPsVisited[punch.Control.ComplexScoringConfig.TaskStartControl.TaskNumber][tipsDipped - tp.LastNDips + i - 1];
                                        bool dipCorrectInPlace = ((tipC.OrderForFinalDip == i) || (tipC.AltOrderForFinalDip == i));
                                        if (!dipCorrectInPlace)
                                        {
                                            dipsCorrect = false;
                                            break;
                                        }
                                    }
                                }

                                if (!dipsCorrect)
                                {
                                    line.AddNote("Incorrect dip pattern");
                                }
                                else
                                {
                                    line.AddNote(Result.course.ComplexScoringConfig.TaskSettings.TaskName + " completed");
                                    tasksCompleted[punch.Control.ComplexScoringConfig.TaskStartControl.TaskNumber] = true;
                                    // Each task can complete only once, on its second start punch,
                                    // so the all-tasks points are added at most once: on the punch
                                    // that completes the last task.
                                    if (AllTasksAchieved)
                                    {
                                        new ResultDetail(Result, line).AddPoints(
                                            Result.course.ComplexScoringConfig.TaskSettings.PointsSetNumber,
                                            Result.course.ComplexScoringConfig.TaskSettings.PointsForAllTasks);
                                    }
                                }
                            }
                        }
                        if (punch.Control.ComplexScoringConfig.TaskIPControl != null)
                        {
                            // Intermediate punches count only while the attempt is open, that is
                            // after exactly one start punch.
                            if (taskPointVisitedCount[punch.Control.ComplexScoringConfig.TaskIPControl.TaskNumber] == 0)
                            {
                                line.AddNote("Not started " + Result.course.ComplexScoringConfig.TaskSettings.TaskName);
                            }
                            else if (taskPointVisitedCount[punch.Control.ComplexScoringConfig.TaskIPControl.TaskNumber] > 1)
                            {
                                line.AddNote(Result.course.ComplexScoringConfig.TaskSettings.TaskName + " already attempted");
                            }
                            else
                            {
                                taskIPsVisited[punch.Control.ComplexScoringConfig.TaskIPControl.TaskNumber].Add(punch.Control.ComplexScoringConfig.TaskIPControl);
                            }
                        }
                    }
                    // Returns false on every path.
                    return false;
                }

                /// <summary>
                /// True when no task is left incomplete; also true when there are no task points.
                /// </summary>
                private bool AllTasksAchieved
                {
                    get
                    {
                        foreach (int taskNumber in tasksCompleted.Keys)
                        {
                            if (!tasksCompleted[taskNumber])
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                }

                private int NumTasksAchieved
                {
                    get
                    {
                        int num = 0;
                        foreach (int taskNumber in tasksCompleted.Keys)
                        {
                            if (tasksCompleted[taskNumber])
                            {
                                num++;
                            }
                        }
                        return num;
                    }
                }

                /// <summary>
                /// The penalty is PenaltyPerTaskShort once for each missing task. With MinTasks 3
                /// and 1 completed, the loop runs twice and one line carries double the per-task
                /// penalty.
                /// </summary>
                public override void AfterAllPunches()
                {
                    if (NumTasksAchieved < Result.course.ComplexScoringConfig.TaskSettings.MinTasks)
                    {
                        ResultLine rl = new ResultLine(Result, null, false);
                        rl.DescriptionForNoPunch = "Completed " + NumTasksAchieved + " of " + Result.course.ComplexScoringConfig.TaskSettings.MinTasks
                            + " " + Result.course.ComplexScoringConfig.TaskSettings.TaskName + "s";
                        System.TimeSpan penaltyTime = System.TimeSpan.Zero;
                        for (int i = NumTasksAchieved; i < Result.course.ComplexScoringConfig.TaskSettings.MinTasks; i++)
                        {
                            penaltyTime += Result.course.ComplexScoringConfig.TaskSettings.PenaltyPerTaskShort;
                        }
                        new ResultDetail(Result, rl).AddPenaltyTime(penaltyTime);
                        Result.AddLine(rl);
                    }
                }

                /// <summary>
                /// One "True"/"False" column per task point, headed by the task name followed
                /// directly by its number.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> exportColBase = new List<ExportColumn>(base.ExportColumns);
                        foreach (ComplexScoringConfig.TaskPoint tp in Result.course.ComplexScoringConfig.TaskSettings.TaskPoint)
                        {
                            exportColBase.Add(new ExportColumnString(Result.entryConcrete, tasksCompleted[tp.Number] ? "True" : "False",
                                Result.course.ComplexScoringConfig.TaskSettings.TaskName + tp.Number));
                        }
                        return exportColBase.ToArray();
                    }
                }
            }
        }
    }
}
