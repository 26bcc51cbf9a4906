using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase.ComplexScoringConfig;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// These are the results for all the entries.
    /// </summary>
    public static partial class CalculatedResult
    {
        /// <summary>
        /// Uses special rules to determine which results to calculate
        /// </summary>
        private static partial class ResultProcessorContainerComplex
        {
            /// <summary>
            /// Scores a board game played at controls: rounds survived, plus a final outcome of
            /// lost, drawn or won.
            /// </summary>
            private class ChessResultProcessor : ResultProcessorBase
            {
                private enum ResultStatus
                {
                    Lost,
                    Drawn,
                    Won
                }

                int survivedRounds;
                ResultStatus status;
                TimeSpan lastPunchTime;

                /// <summary>
                /// Creates the processor for the given result.
                /// </summary>
                /// <param name="result">Result.</param>
                public ChessResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                /// <summary>
                /// Determines if the current result is checked against this result processor.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl control in Result.CourseVariant.Controls)
                            if (control.ComplexScoringConfig.ChessControl != null)
                                return true;

                        return false;
                    }
                }

                /// <summary>
                /// Performs non-Punch based actions that are required for setup for this processor.
                /// </summary>
                public override void InitaliseStorage()
                {
                    survivedRounds = 0;
                    // Lost is the default, so a run without a win or draw control counts as a
                    // loss.
                    status = ResultStatus.Lost;
                    lastPunchTime = TimeSpan.Zero;
                }

                /// <summary>
                /// Checks if a Result is marked as Invalid.
                /// </summary>
                /// <param name="split">Split Result Working.</param>
                /// <returns>Is the result marked as invalid.</returns>
                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                /// Process this punch / split.
                /// </summary>
                /// <param name="split">Split Result Working.</param>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid && split.CourseControl.ComplexScoringConfig.ChessControl != null)
                    {
                        // Punches without a time leave the last time unchanged, so the fallback
                        // finish is the last timed game punch.
                        if (split.PunchTime(null).HasValue)
                            lastPunchTime = split.PunchTime(null).Value;

                        switch (split.CourseControl.ComplexScoringConfig.ChessControl.Type)
                        {
                            case ChessControlType.Survived:
                                survivedRounds++;
                                break;
                            case ChessControlType.Win:
                                // The outcome is overwritten by whichever win or draw control
                                // comes last, and can never go back to Lost.
                                status = ResultStatus.Won;
                                break;
                            case ChessControlType.Draw:
                                status = ResultStatus.Drawn;
                                break;
                        }
                    }
                }

                /// <summary>
                /// Records the game outcome at the end, setting the finish time to the last punch if there is none.
                /// </summary>
                /// <param name="getSplitTotal">Gets split working total.</param>
                /// <param name="createSplitForAdjustment">Delegate for for logging an adjustment.</param>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    // The adjustment note is always added. The finish time is only set to the last
                    // game punch when there is no finish punch, and it is zero if no timed game
                    // punch was made.
                    createSplitForAdjustment(Result, CommonFunctions.FormatEnumName(status.ToString())+" game after "+survivedRounds.ToString()+" rounds", false, delegate(SplitWorking split)
                    {
                        if (getSplitTotal().FinishTime == null)
                            split.FinishTimeAdjust(lastPunchTime);
                    });
                }

                /// <summary>
                /// Returns the extra columns this processor requires.
                /// </summary>
                /// <param name="entry">Entry</param>
                /// <param name="splitTotal">Split Total</param>
                /// <returns>Export Columns</returns>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    // Rounds and result are added after the base columns, in that order.
                    return new List<ExportColumn>(base.ExportColumns(entry, splitTotal))
                    {
                        new ExportColumnInt(entry, survivedRounds, "Rounds"),
                        new ExportColumnString(entry, status.ToString(), "Result")
                    }.ToArray();
                }
            }
        }
    }
}
