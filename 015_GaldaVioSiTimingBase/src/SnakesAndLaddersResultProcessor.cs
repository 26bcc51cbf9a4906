/*
 * Scores a snakes-and-ladders course in which dice controls move a team across one or more boards.
 * InitaliseStorage places the team on the first square of board 0. Each valid dice punch adds the
 * value read by the dice component to the current square. ChangedSquare then applies that square's
 * single effect: miss a turn, a bonus or penalty, a forward or back move, or a snake or ladder. It
 * follows chained moves and steps to the next board when the last square is reached. Reset
 * controls return the team to the current board's first square. After all punches, the final
 * square is scored against the board's range.
 */
using System;
using System.Collections.Generic;
using GaldaVio.SiTimingBase.ComplexScoringConfig;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private class SnakesAndLaddersResultProcessor : ResultProcessorBaseNew
            {
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                private BonusPenaltyRangeResultComponent bonusPenaltyRangeComponent;
                private DicePointResultComponent dicePointComponent;
                /// <summary>
                /// Zero-based index into SnakesAndLaddersSettings.
                /// </summary>
                private int currentBoard;
                /// <summary>
                /// Holds the configured square number, not an index into the square list.
                /// </summary>
                private int currentSquare;
                /// <summary>
                /// Set by a miss-a-turn square. The next dice punch is consumed to clear it instead
                /// of moving the team.
                /// </summary>
                private bool missNextTurn;
                /// <summary>
                /// Collects every bonus or penalty from squares landed on, including repeated
                /// landings on the same square.
                /// </summary>
                private List<ResultDetailBase> landSquareBonusPens;
                /// <summary>
                /// Stays null unless the board reached at the end has a bonus/penalty range.
                /// </summary>
                private ResultDetailTotal finalSquareBonus;

                public SnakesAndLaddersResultProcessor(ComplexScoringResult result) : base(result) { }

                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.course.ComplexScoringConfig.SnakesAndLaddersSettings != null &&
                            Result.course.ComplexScoringConfig.SnakesAndLaddersSettings.Length > 0;
                    }
                }

                public override void InitaliseStorage()
                {
                    bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    bonusPenaltyRangeComponent = new BonusPenaltyRangeResultComponent();
                    dicePointComponent = new DicePointResultComponent();
                    currentBoard = 0;
                    // The first configured square of board 0 is the start, so the settings need at
                    // least one board with at least one square.
                    currentSquare = Result.course.ComplexScoringConfig.SnakesAndLaddersSettings[0].SnakesAndLaddersSquare[0].Square;
                    missNextTurn = false;
                    landSquareBonusPens = new List<ResultDetailBase>();
                    finalSquareBonus = null;
                }

                /// <summary>
                /// Applies the effect of currentSquare and, when that effect moves the team, calls
                /// itself for the new square, so every square reached gets its own "Square" note.
                /// Example: landing on 14, whose ladder goes to 25, notes "Square 14", then
                /// "Ladder", then "Square 25" and the effect of 25.
                /// </summary>
                private void ChangedSquare(ResultLine line)
                {
                    line.AddNote("Square " + currentSquare.ToString());
                    int? nextSquare = null;
                    // Only the first entry with this square number is applied. Every branch below
                    // breaks, so a square triggers at most one effect, checked in this order: miss
                    // a turn, bonus/penalty, forward/back, snake/ladder.
                    foreach (SnakesAndLaddersSquare square in Result.course.ComplexScoringConfig.SnakesAndLaddersSettings[currentBoard].SnakesAndLaddersSquare)
                    {
                        if (square.Square == currentSquare)
                        {
                            if (!string.IsNullOrEmpty(square.Note))
                            {
                                line.AddNote(square.Note);
                            }
                            if (square.MissATurn)
                            {
                                line.AddNote("Miss a turn");
                                missNextTurn = true;
                                break;
                            }
                            if (square.BonusPenaltyTimeOrPoints != null)
                            {
                                landSquareBonusPens.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(Result, line, null, square.BonusPenaltyTimeOrPoints, null));
                                break;
                            }
                            if (square.GoForwardBack != null)
                            {
                                if (square.GoForwardBack.Value > 0)
                                {
                                    line.AddNote("Go forward " + square.GoForwardBack.Value.ToString());
                                }
                                else
                                {
                                    line.AddNote("Go back " + Math.Abs(square.GoForwardBack.Value).ToString());
                                }
                                // Example: GoForwardBack of -3 on square 12 notes "Go back 3" and
                                // moves the team to 9.
                                nextSquare = currentSquare + square.GoForwardBack.Value;
                                break;
                            }
                            if (square.SnakeLadderToSquare != null)
                            {
                                // A target above the current square is noted as a ladder; any
                                // other target is noted as a snake.
                                if (square.SnakeLadderToSquare.Value > currentSquare)
                                {
                                    line.AddNote("Ladder");
                                }
                                else
                                {
                                    line.AddNote("Snake");
                                }
                                nextSquare = square.SnakeLadderToSquare.Value;
                                break;
                            }
                            break;
                        }
                    }
                    if (nextSquare != null)
                    {
                        currentSquare = nextSquare.Value;
                        ChangedSquare(line);
                    }
                    // Reaching or passing the last square on any board but the final one moves the
                    // team to the next board's first square and applies that square's effect. On
                    // the final board the square is left as it is, which CompletedAllBoards then
                    // reads.
                    if (currentSquare >= LastSquareCurrentBoard &&
                        currentBoard < Result.course.ComplexScoringConfig.SnakesAndLaddersSettings.Length - 1)
                    {
                        currentBoard++;
                        currentSquare = Result.course.ComplexScoringConfig.SnakesAndLaddersSettings[currentBoard].SnakesAndLaddersSquare[0].Square;
                        ChangedSquare(line);
                    }
                }

                /// <summary>
                /// True only on the last board, with the square at or beyond that board's finish.
                /// </summary>
                private bool CompletedAllBoards
                {
                    get
                    {
                        return (currentBoard == Result.course.ComplexScoringConfig.SnakesAndLaddersSettings.Length - 1) &&
                            currentSquare >= LastSquareCurrentBoard;
                    }
                }

                /// <summary>
                /// Treats the last entry in the board's square list as the finish square, whatever
                /// its number.
                /// </summary>
                private int LastSquareCurrentBoard
                {
                    get { return Result.course.ComplexScoringConfig.SnakesAndLaddersSettings[currentBoard].SnakesAndLaddersSquare[
                            Result.course.ComplexScoringConfig.SnakesAndLaddersSettings[currentBoard].SnakesAndLaddersSquare.Length - 1].Square; }
                }

                /// <summary>
                /// A dice punch whose value the dice component returns as null marks the punch
                /// invalid. Punches at other controls are never made invalid here.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    bool invalid = false;
                    if (punch.Control.ComplexScoringConfig.DicePointControl != null)
                    {
                        if (dicePointComponent.GetDiceValue(punch.Control.ComplexScoringConfig.DicePointControl,
                            MinPunchTime(punch, false), MaxPunchTime(punch, false), line) == null)
                        {
                            invalid = true;
                        }
                    }
                    return invalid;
                }

                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (invalid == false)
                    {
                        if (punch.Control.ComplexScoringConfig.DicePointControl != null)
                        {
                            // Reading Value relies on IsInvalid having flagged punches whose dice
                            // value is null; Value on a null int? throws.
                            int diceValue = dicePointComponent.GetDiceValue(punch.Control.ComplexScoringConfig.DicePointControl,
                                MinPunchTime(punch, false), MaxPunchTime(punch, false), line).Value;
                            // The checks run in order. Once all boards are done, rolls are
                            // ignored. A pending miss-a-turn consumes this roll. When an exact
                            // finish is required, an overshoot leaves the square unchanged.
                            // Example: last square 30, team on 28, roll 4 gives 32 > 30 and the
                            // note "Off board".
                            if (CompletedAllBoards)
                            {
                                line.AddNote("Completed");
                            }
                            else if(missNextTurn)
                            {
                                missNextTurn = false;
                                line.AddNote("Ignored (from miss turn)");
                            }else if(Result.course.ComplexScoringConfig.SnakesAndLaddersSettings[currentBoard].NeedLandExactFinish
                                && currentSquare + diceValue > LastSquareCurrentBoard)
                            {
                                line.AddNote("Off board");
                            }
                            else
                            {
                                currentSquare += diceValue;
                                ChangedSquare(line);
                            }
                        }
                        // A control can be both a dice control and a reset control; the reset is
                        // applied after any move.
                        if (punch.Control.ComplexScoringConfig.SnakesAndLaddersResetControl != null)
                        {
                            if (CompletedAllBoards)
                            {
                                line.AddNote("Completed");
                            }
                            else
                            {
                                // The reset stays within the current board; earlier boards are not
                                // revisited.
                                currentSquare = Result.course.ComplexScoringConfig.SnakesAndLaddersSettings[currentBoard].SnakesAndLaddersSquare[0].Square;
                                ChangedSquare(line);
                            }
                        }
                    }
                }

                public override void AfterAllPunches()
                {
                    // Uses the range of whichever board was reached, with the square number as the
                    // value scored.
                    if (Result.course.ComplexScoringConfig.SnakesAndLaddersSettings[currentBoard].BonusPenaltyRange != null)
                    {
                        finalSquareBonus = bonusPenaltyRangeComponent.AddRangeResultLines(Result, Result.course.ComplexScoringConfig.SnakesAndLaddersSettings[currentBoard].BonusPenaltyRange, (decimal)currentSquare, "Final Square Bonus");
                    }
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns);
                        exportColumns.Add(new ExportColumnInt(Result.entryConcrete, currentBoard, "Board"));
                        exportColumns.Add(new ExportColumnInt(Result.entryConcrete, currentSquare, "Square"));
                        // finalSquareBonus is null when the board reached has no range.
                        exportColumns.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, finalSquareBonus, "Final Square", false));
                        // All landed-square bonuses and penalties are combined into one total and
                        // expanded into columns under "Squares".
                        exportColumns.AddRange(Result.CreateExpandedExportColumnsForResultDetail(new ResultDetailTotal(Result, landSquareBonusPens.ToArray()),
                            "Squares"));
                        return exportColumns.ToArray();
                    }
                }
            }            
        }
    }
}
