/*
 * Score processors for four complex course formats: snakes and ladders, ordered controls, prisoner
 * escort and missions. Each one is built around one competitor result and resets its own
 * per-result state in InitaliseStorage. Per split, IsInvalid can mark punches unusable, and
 * ProcessPunch changes the processor's running state, skipping splits already marked invalid.
 * BeforeAllPunches and AfterAllPunches add extra adjustment splits through the supplied delegate,
 * such as prisoner counts or a final-square bonus. ExportColumns then adds the processor's own
 * columns after the base class columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            #region Snakes And Ladders
            private partial class SnakesAndLaddersResultProcessor : ResultProcessorBase
            {
                #region Setup Result
                /// <summary>
                /// Resets the game state for one result so each result starts on the first board.
                /// The three components are created here because ChangedSquare, ProcessPunch and
                /// AfterAllPunches all read them later.
                /// </summary>
                public override void InitaliseStorage()
                {
                    bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    bonusPenaltyRangeComponent = new BonusPenaltyRangeResultComponent();
                    dicePointComponent = new DicePointResultComponent();


                    currentBoard = 0;
                    // The starting position is the Square value of the first entry on board 0, not
                    // a fixed number. An empty board list or an empty square list on board 0
                    // throws here.
                    currentSquare = Result.CourseVariant.Course.ComplexScoringConfig.SnakesAndLaddersSettings[0].SnakesAndLaddersSquare[0].Square;
                    squaresVisited = new List<int>();
                    missNextTurn = false;

                    // Holds the bonus or penalty details from every land square hit on every
                    // board. ExportColumns later totals them into the "Squares" columns.
                    landSquareBonusPens = new List<ResultDetailBase>();
                    finalSquareBonus = null;
                }
                #endregion

                #region Process Punches
                /// <summary>
                /// Changes the square, run with current board and square to start from. Processes snake/ladder movement and bonus/penalties.
                /// </summary>
                /// <param name="split"></param>
                private void ChangedSquare(SplitWorking split)
                {
                    // Runs on every landing, including the extra landings made through recursion.
                    // A chain such as a ladder landing on another ladder therefore leaves one note
                    // per square.
                    split.AddNote("Square " + currentSquare);
                    // Keeps the set free of duplicates. The set is read by the visited-square
                    // bonus in ProcessPunch when MustBeOnSquare is false, and it is cleared on
                    // each board change.
                    if (!squaresVisited.Contains(currentSquare))
                    {
                        squaresVisited.Add(currentSquare);
                    }

                    // Stays null unless the landed square moves the player again, in which case it
                    // holds the absolute square to move to.
                    int? overallMovementAmount = null;

                    // Only the first entry whose Square equals the current square is acted on,
                    // because every path inside the match ends with break. Within that entry the
                    // order of checks sets priority: miss a turn, then a bonus or penalty, then a
                    // relative move, then a snake or ladder. A square that has several of these
                    // only applies the first one.
                    foreach (ComplexScoringConfig.SnakesAndLaddersSquare square in Result.CourseVariant.Course.ComplexScoringConfig.SnakesAndLaddersSettings[currentBoard].SnakesAndLaddersSquare)
                    {
                        if (square.Square == currentSquare)
                        {
                            if (!String.IsNullOrEmpty(square.Note))
                            {
                                split.AddNote(square.Note);
                            }

                            if (square.MissATurn == true)
                            {
                                split.AddNote("Miss a turn");
                                // Sets a flag that the next dice punch in ProcessPunch uses up
                                // without moving.
                                missNextTurn = true;
                                break;
                            }

                            if (square.BonusPenaltyTimeOrPoints != null)
                            {
                                // The component's detail is kept for export. A bonus square never
                                // moves the player, even if it also defines a move.
                                landSquareBonusPens.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, square.BonusPenaltyTimeOrPoints, null));
                                break;
                            }

                            if (square.GoForwardBack.HasValue)
                            {
                                if(square.GoForwardBack.Value > 0)
                                {
                                    split.AddNote("Go forward " + square.GoForwardBack.Value);
                                }
                                else
                                {
                                    split.AddNote("Go back " + Math.Abs(square.GoForwardBack.Value));
                                }

                                // A relative move is added to the current square without clamping.
                                // For example, square 12 with GoForwardBack -3 gives 9, and square
                                // 28 with +5 gives 33, which the board-end check below may then
                                // treat as finished.
                                overallMovementAmount = currentSquare + square.GoForwardBack.Value;
                                break;
                            }

                            if (!square.SnakeLadderToSquare.HasValue)
                            {
                                // A matching square with no move of any kind ends the scan and
                                // leaves the player where they are.
                                break;
                            }

                            // A target higher than the current square is reported with the board's
                            // ladder note; any other target uses the snake note.
                            if (square.SnakeLadderToSquare.Value > currentSquare)
                            {
                                split.AddNote(Result.CourseVariant.Course.ComplexScoringConfig.SnakesAndLaddersSettings[currentBoard].LadderNote);
                            }
                            else
                            {
                                split.AddNote(Result.CourseVariant.Course.ComplexScoringConfig.SnakesAndLaddersSettings[currentBoard].SnakeNote);
                            }

                            // A snake or ladder is an absolute destination, unlike GoForwardBack.
                            overallMovementAmount = square.SnakeLadderToSquare;
                            break;
                        }
                    }

                    // Recursing makes the new square take effect in the same way as a normal
                    // landing. Its note, miss-turn flag, bonus or further move are all applied
                    // before this call goes on to the board-end check.
                    if (overallMovementAmount != null)
                    {
                        currentSquare = overallMovementAmount.Value;
                        ChangedSquare(split);
                    }

                    // Reaching or passing the value of the current board's last square moves the
                    // player to the next board, and any overshoot is dropped. Example: the last
                    // square is 30, the player reaches 32 on board 0 of 2, so they move to board 1
                    // at that board's first square. On the final board the position stays at or
                    // past the end, and CompletedAllBoards then becomes true.
                    if (currentSquare >= LastSquareCurrentBoard && currentBoard < (Result.CourseVariant.Course.ComplexScoringConfig.SnakesAndLaddersSettings.Length - 1))
                    {
                        currentBoard++;
                        currentSquare = Result.CourseVariant.Course.ComplexScoringConfig.SnakesAndLaddersSettings[currentBoard].SnakesAndLaddersSquare[0].Square;
                        // Cleared so that visited-square bonuses only consider squares on the
                        // board now in play.
                        squaresVisited.Clear();
                        // Processes the new board's first square as a landing, so any note or
                        // effect it has applies right away.
                        ChangedSquare(split);
                    }
                }
                /// <summary>
                /// True only on the last board and at or beyond its last square. On any earlier
                /// board it is false even past the end, though ChangedSquare moves the player off
                /// such a position at once.
                /// </summary>
                private bool CompletedAllBoards
                {
                    get
                    {
                        if (currentBoard < (Result.CourseVariant.Course.ComplexScoringConfig.SnakesAndLaddersSettings.Length - 1))
                        {
                            return false;
                        }
                        else
                        {
                            return (currentSquare >= LastSquareCurrentBoard);
                        }
                    }
                }
                /// <summary>
                /// The finish is the Square value of the last listed entry on the current board,
                /// not the largest value on the board. The square list must therefore end with the
                /// finishing square.
                /// </summary>
                private int LastSquareCurrentBoard
                {
                    get
                    {
                        return Result.CourseVariant.Course.ComplexScoringConfig.SnakesAndLaddersSettings[currentBoard].SnakesAndLaddersSquare[Result.CourseVariant.Course.ComplexScoringConfig.SnakesAndLaddersSettings[currentBoard].SnakesAndLaddersSquare.Length - 1].Square;
                    }
                }

                /// <summary>
                /// A dice control makes the split invalid when the dice component gives no value
                /// for the earliest punch time, which is passed as both time arguments. Splits at
                /// other controls are never invalid here.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    bool invalid = false;

                    if (split.CourseControl.ComplexScoringConfig.DicePointControl != null)
                    {
                        if (null == dicePointComponent.GetDiceValue(split.CourseControl.ComplexScoringConfig.DicePointControl, split.PunchTime(MinOrMax.Min), split.PunchTime(MinOrMax.Min), split))
                        {
                            invalid = true;
                        }
                    }

                    return invalid;
                }
                /// <summary>
                /// A control can be a dice control, a reset control and a visited-square bonus
                /// control at once. These are handled in that order, so the bonus check sees the
                /// position after any roll or reset on the same punch.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        if (split.CourseControl.ComplexScoringConfig.DicePointControl != null)
                        {
                            // The cast throws if GetDiceValue returns null. That null case is
                            // exactly what IsInvalid reports as invalid.
                            int diceValue = (int)dicePointComponent.GetDiceValue(split.CourseControl.ComplexScoringConfig.DicePointControl, split.PunchTime(MinOrMax.Min), split.PunchTime(MinOrMax.Min), split);

                            // The checks run in this order: a finished game ignores rolls, a
                            // pending miss-turn uses up this roll, and an exact-finish board
                            // refuses overshooting rolls. A finished game leaves any pending
                            // miss-turn flag set.
                            if (CompletedAllBoards)
                            {
                                split.AddNote("Completed");
                            }
                            else if (missNextTurn)
                            {
                                missNextTurn = false;
                                split.AddNote("Ignored (from miss turn)");
                            }
                            else if (Result.CourseVariant.Course.ComplexScoringConfig.SnakesAndLaddersSettings[currentBoard].NeedLandExactFinish && currentSquare + diceValue > LastSquareCurrentBoard)
                            {
                                // Example: at square 28 with the last square at 30, a roll of 4
                                // would reach 32, so the player stays on 28. Without
                                // NeedLandExactFinish the same roll moves to 32, and ChangedSquare
                                // then advances the board.
                                split.AddNote("Off board");
                            }
                            else
                            {
                                // The roll is added to the current square and the new square is
                                // resolved through ChangedSquare, including chains and board
                                // changes.
                                currentSquare += diceValue;
                                ChangedSquare(split);
                            }
                        }

                        if (split.CourseControl.ComplexScoringConfig.SnakesAndLaddersResetControl != null)
                        {
                            if (CompletedAllBoards)
                            {
                                split.AddNote("Completed");
                            }
                            else
                            {
                                // A reset returns the player to the first square of the current
                                // board, not board 0. squaresVisited is not cleared, so earlier
                                // squares on this board still count for visited-square bonuses.
                                currentSquare = Result.CourseVariant.Course.ComplexScoringConfig.SnakesAndLaddersSettings[currentBoard].SnakesAndLaddersSquare[0].Square;
                                ChangedSquare(split);
                            }
                        }

                        if (split.CourseControl.ComplexScoringConfig.SnakesAndLaddersVisitedSquareBonusControl != null)
                        {
                            bool visited;
                            // With MustBeOnSquare only the position after this split's moves
                            // counts. Otherwise any square reached on the current board since the
                            // last board change counts.
                            if (split.CourseControl.ComplexScoringConfig.SnakesAndLaddersVisitedSquareBonusControl.MustBeOnSquare)
                            {
                                visited = (currentSquare == split.CourseControl.ComplexScoringConfig.SnakesAndLaddersVisitedSquareBonusControl.Square);
                            }
                            else
                            {
                                visited = squaresVisited.Contains(split.CourseControl.ComplexScoringConfig.SnakesAndLaddersVisitedSquareBonusControl.Square);
                            }

                            if (visited)
                            {
                                // The detail this call returns is not added to
                                // landSquareBonusPens, so it is missing from the "Squares" export
                                // total.
                                bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, split.CourseControl.ComplexScoringConfig.SnakesAndLaddersVisitedSquareBonusControl.BonusPenaltyTimeOrPoints, null);
                            }
                        }
                    }
                }
                #endregion

                #region Process end
                /// <summary>
                /// After the base class work, the current board's range bonus is scored against the
                /// final square. finalSquareBonus stays null when the board has no range
                /// configured.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    if (Result.CourseVariant.Course.ComplexScoringConfig.SnakesAndLaddersSettings[currentBoard].BonusPenaltyRange != null)
                    {
                        // currentSquare can be past the last square on the final board, so the
                        // range lookup gets that raw value.
                        finalSquareBonus = bonusPenaltyRangeComponent.AddRangeSplits(Result, createSplitForAdjustment, Result.CourseVariant.Course.ComplexScoringConfig.SnakesAndLaddersSettings[currentBoard].BonusPenaltyRange, currentSquare, "Final Square Bonus");
                    }
                }
                #endregion

                #region Results
                /// <summary>
                /// Board is exported as the zero-based board index. The two detail groups are the
                /// final-square range result and the combined land-square details.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    columns.Add(new ExportColumnInt(entry, currentBoard, "Board"));
                    columns.Add(new ExportColumnInt(entry, currentSquare, "Square"));
                    columns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, finalSquareBonus, "Final Square", false));
                    columns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, new ResultDetailTotal(Result, landSquareBonusPens.ToArray()), "Squares", false));

                    return columns.ToArray();
                }
                #endregion
            }
            #endregion

            #region Order Controls
            /// <summary>
            /// Gives a bonus or penalty based on the position in which each order-tagged control is
            /// first visited, counting only order-tagged controls.
            /// </summary>
            private class OrderControlResultProcessor : ResultProcessorBase
            {
                private VisitedBeforeComponent visitedBeforeComponent;
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;

                //Results
                private Dictionary<CourseControl, ResultDetailTotal> controlsAndBonuses;
                /// <summary>
                /// The number of distinct order-tagged controls visited so far. After the increment
                /// it is the 1-based position of the control just visited.
                /// </summary>
                private int lastOrder;

                public OrderControlResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                #region Custom Properties
                /// <summary>
                /// True as soon as any course control has at least one OrderControl entry; the scan
                /// stops at the first one found.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl control in Result.CourseVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.OrderControl != null && control.ComplexScoringConfig.OrderControl.Length > 0)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }
                #endregion

                #region Setup result
                /// <summary>
                /// Each order-tagged control is entered with a null detail up front. This way every
                /// such control still gets export columns when it earns nothing.
                /// </summary>
                public override void InitaliseStorage()
                {
                    visitedBeforeComponent = new VisitedBeforeComponent();
                    bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();

                    controlsAndBonuses = new Dictionary<CourseControl, ResultDetailTotal>();
                    lastOrder = 0;

                    foreach (CourseControl control in Result.CourseVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.OrderControl != null && control.ComplexScoringConfig.OrderControl.Length > 0)
                        {
                            controlsAndBonuses.Add(control, null);
                        }
                    }
                }
                #endregion

                #region Process punches
                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        if (split.CourseControl.ComplexScoringConfig.OrderControl != null && split.CourseControl.ComplexScoringConfig.OrderControl.Length > 0)
                        {
                            // A revisit neither advances the order nor changes the stored bonus.
                            // Example: for visits A, B, A, C, A is position 1, B is 2, the second
                            // A is noted as visited before, and C is 3.
                            if (visitedBeforeComponent.VisitedBefore(split.CourseControl))
                            {
                                split.AddNote("Visited before");
                            }
                            else
                            {
                                // Splits at controls without OrderControl entries never reach this
                                // point, so they do not use up a position.
                                lastOrder++;
                                visitedBeforeComponent.AddControlVisit(split.CourseControl);

                                // Only the first entry whose Order equals the position counts. If
                                // no entry matches, or it has no bonus, the control's stored
                                // detail stays null.
                                foreach (ComplexScoringConfig.OrderControl orderControl in split.CourseControl.ComplexScoringConfig.OrderControl)
                                {
                                    if (orderControl.Order == lastOrder)
                                    {
                                        if (orderControl.BonusPenaltyTimeOrPoints != null)
                                        {
                                            controlsAndBonuses[split.CourseControl] = bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split,split.CourseControl, orderControl.BonusPenaltyTimeOrPoints, null);
                                        }

                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion

                #region Results
                /// <summary>
                /// Adds one group of columns per order-tagged control, titled with the control's
                /// short name. The group reflects whatever detail is stored, which may be null.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    foreach (CourseControl control in controlsAndBonuses.Keys)
                    {
                        columns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, controlsAndBonuses[control], Result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameShort(control), false));
                    }

                    return columns.ToArray();
                }
                #endregion
            }
            #endregion

            #region PrisonerEscort
            /// <summary>
            /// Tracks each competitor's progress along escort routes and a prisoner count shared by
            /// the whole result. Completed routes reduce the count, and the final count is compared
            /// with the competitor's estimate for suspicion points.
            /// </summary>
            private class PrisonerEscortResultProcessor : ResultProcessorBase
            {
                private ElectronicEstimateResultComponent estimateComponent;
                private OpenBandResultComponent openBandComponent;
                private PointsControlResultComponent pointsControlComponent;

                /// <summary>
                /// True from a reset until a route is completed. While false, checkpoints and
                /// officer punches are refused with "Not started route".
                /// </summary>
                private Dictionary<PunchCompetitor, bool> compIsReset;
                /// <summary>
                /// Checkpoint numbers punched since the last reset, in punch order and including
                /// repeats. Destinations match them against route definitions.
                /// </summary>
                private Dictionary<PunchCompetitor, List<int>> currentRouteComp;
                /// <summary>
                /// Points from the latest officer punch since the last reset. They are paid out
                /// only when the completed route's destination is punched again.
                /// </summary>
                private Dictionary<PunchCompetitor, decimal> officerEscortPointsComp;
                /// <summary>
                /// The number of the route completed since the last reset, or 0 when none. It is
                /// compared against route numbers to spot a second arrival at the same route's
                /// destination.
                /// </summary>
                private Dictionary<PunchCompetitor, decimal> firstDipMadeRouteNoComp;

                /// <summary>
                /// The time of the first completion at each destination number. It may be null when
                /// that punch had no time, which turns off the arrival bonus at that destination.
                /// </summary>
                private Dictionary<int, TimeSpan?> firstArrivalDestination;
                /// <summary>
                /// The shared prisoner count. It is set from the settings in BeforeAllPunches and
                /// lowered by each route completion and each second arrival.
                /// </summary>
                private int prisonersRemaining; 

                /// <summary>
                /// Route numbers already completed by any competitor in this result. Each route can
                /// be completed only once per result.
                /// </summary>
                List<int> routesComplete;

                public PrisonerEscortResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                #region Custom Properties
                public override bool ProcessorApplies
                {
                    get
                    {
                        return (Result.CourseVariant.Course.ComplexScoringConfig.PrisonerEscortSettings != null);
                    }
                }

                #endregion

                #region Setup result
                /// <summary>
                /// Each competitor begins in the reset state with an empty route. The first route
                /// therefore needs no start-route punch, and prisonersRemaining is set later in
                /// BeforeAllPunches.
                /// </summary>
                public override void InitaliseStorage()
                {
                    estimateComponent = new ElectronicEstimateResultComponent();
                    openBandComponent = new OpenBandResultComponent();
                    pointsControlComponent = new PointsControlResultComponent();

                    //Comp
                    compIsReset = new Dictionary<PunchCompetitor, bool>();
                    currentRouteComp = new Dictionary<PunchCompetitor, List<int>>();
                    officerEscortPointsComp = new Dictionary<PunchCompetitor, decimal>();
                    firstDipMadeRouteNoComp = new Dictionary<PunchCompetitor, decimal>();

                    //Result
                    firstArrivalDestination = new Dictionary<int, TimeSpan?>();
                    routesComplete = new List<int>();

                    foreach (PunchCompetitor comp in Result.PunchCompetitors)
                    {
                        compIsReset.Add(comp, true);
                        currentRouteComp.Add(comp, new List<int>());
                        officerEscortPointsComp.Add(comp, 0);
                        firstDipMadeRouteNoComp.Add(comp, 0);
                    }
                }
                /// <summary>
                /// Sets the count from the settings and adds an adjustment split whose note shows
                /// the starting count.
                /// </summary>
                public override void BeforeAllPunches(CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.BeforeAllPunches(createSplitForAdjustment);
                    //Start the number remaining at the number in the settings file
                    prisonersRemaining = Result.CourseVariant.Course.ComplexScoringConfig.PrisonerEscortSettings.PrisonerTotal;

                    createSplitForAdjustment.Invoke(Result, "Initial Prisoner Count", false, (SplitWorking split) =>
                    {
                        AddPrisonerTotalNote(split);
                    });
                }
                #endregion

                #region Process Punches
                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }
                /// <summary>
                /// One control can hold several roles. They are handled in a fixed order: estimate,
                /// start route, officer, checkpoint, destination. A control that both starts a
                /// route and is a checkpoint therefore resets first and then records the
                /// checkpoint.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        #region Estimate Control
                        if(split.CourseControl.ComplexScoringConfig.ElectronicEstimateControl != null)
                        {
                           // The estimate stays in the component and is read as
                           // estimateComponent.Estimate in AfterAllPunches.
                           estimateComponent.ProcessPunch(split, split.CourseControl.ComplexScoringConfig.ElectronicEstimateControl);
                        }
                        #endregion
                        #region Start Route
                        if (split.CourseControl.ComplexScoringConfig.PrisonerEscortStartRoute != null)
                        {
                            foreach (PunchCompetitor comp in split.PunchCompetitors)
                            {
                                // Resets every competitor recorded on this split, not just the
                                // first one.
                                ResetRoute(comp);
                            }
                        }
                        #endregion
                        #region Officer Escort
                        if (split.CourseControl.ComplexScoringConfig.PrisonerEscortOfficer != null)
                        {
                            foreach (PunchCompetitor comp in split.PunchCompetitors)
                            {
                                if (compIsReset[comp])
                                {
                                    // A later officer punch before completion replaces the earlier
                                    // points rather than adding to them.
                                    officerEscortPointsComp[comp] = split.CourseControl.ComplexScoringConfig.PrisonerEscortOfficer.PointsControl.Points;
                                }
                                else
                                {
                                    split.AddNote("Not started route");
                                }
                            }
                        }
                        #endregion
                        #region Checkpoint
                        if (split.CourseControl.ComplexScoringConfig.PrisonerEscortCheckpoint != null)
                        {
                            foreach (PunchCompetitor comp in split.PunchCompetitors)
                            {
                                if (compIsReset[comp])
                                {
                                    // Checkpoints are appended without checks; repeats and order
                                    // are judged only when a destination is punched.
                                    currentRouteComp[comp].Add(split.CourseControl.ComplexScoringConfig.PrisonerEscortCheckpoint.Number);
                                }
                                else
                                {
                                    split.AddNote("Not started route");
                                }
                            }
                        }
                        #endregion
                        #region Destination
                        if (split.CourseControl.ComplexScoringConfig.PrisonerEscortDestination != null)
                        {
                            foreach (PunchCompetitor comp in split.PunchCompetitors)
                            {
                                // Looks for a route that ends at this destination and whose
                                // checkpoints agree with the competitor's punched list. The first
                                // such route in settings order wins.
                                ComplexScoringConfig.PrisonerEscortRoute routeMatch = null;
                                foreach (ComplexScoringConfig.PrisonerEscortRoute route in Result.CourseVariant.Course.ComplexScoringConfig.PrisonerEscortSettings.PrisonerEscortRoute)
                                {
                                    if (route.Destination == split.CourseControl.ComplexScoringConfig.PrisonerEscortDestination.Number)
                                    {
                                        // A route with no checkpoints is treated as an empty list,
                                        // so only a competitor with no recorded checkpoints
                                        // matches it.
                                        ComplexScoringConfig.PrisonerEscortCheckpoint[] routeCPs = new ComplexScoringConfig.PrisonerEscortCheckpoint[0];
                                        if(route.PrisonerEscortCheckpoint != null)
                                        {
                                            routeCPs = route.PrisonerEscortCheckpoint;
                                        }

                                        // The punched list must follow the route's checkpoints in
                                        // order. A repeat of the checkpoint just matched is
                                        // tolerated, but any other number fails. Example for route
                                        // [3,5]: [3,3,5] matches, [5] fails and [3,7] fails. [3]
                                        // also matches, because an unfinished route is not
                                        // rejected here.
                                        int rCtr = 0;
                                        bool match = true;
                                        foreach (int cp in currentRouteComp[comp])
                                        {
                                            if (rCtr < routeCPs.Length && routeCPs[rCtr].Number == cp)
                                            {
                                                rCtr++;
                                            }
                                            else if (rCtr == 0 || routeCPs[rCtr - 1].Number != cp)
                                            {
                                                match = false;
                                                break;
                                            }
                                        }

                                        if (match)
                                        {
                                            routeMatch = route;
                                            break;
                                        }
                                    }
                                }

                                //Found route?
                                if (routeMatch == null)
                                {
                                    // With no matching route, a competitor still in the reset
                                    // state gets "Unknown route"; one who already completed a
                                    // route gets "Not started route".
                                    if (compIsReset[comp])
                                    {
                                        split.AddNote("Unknown route");
                                    }
                                    else
                                    {
                                        split.AddNote("Not started route");
                                    }
                                }
                                else
                                {
                                    //Challenged
                                    if (firstDipMadeRouteNoComp[comp] == routeMatch.Number)
                                    {
                                        // Second arrival at the destination of the route completed
                                        // since the last reset. The denied quota is removed again
                                        // and the stored officer points are awarded. Example:
                                        // EscortQuota 10 and DeniedQuota 4 remove 6 on completion
                                        // and 4 here, 10 in all.
                                        prisonersRemaining -= routeMatch.DeniedQuota;
                                        AddPrisonerTotalNote(split);

                                        // The officer points go into a fresh ResultDetail for this
                                        // split under the settings' points set.
                                        ResultDetail addBonus = new ResultDetail(split, null);
                                        addBonus.AddPoints(Result.CourseVariant.Course.ComplexScoringConfig.PrisonerEscortSettings.PointsSetNumber, officerEscortPointsComp[comp]);
                                    }
                                    //Not card errors
                                    else if (compIsReset[comp] == false)
                                    {
                                        // The competitor completed a different route since the
                                        // last reset and must pass a start-route control first.
                                        split.AddNote("Not started route");
                                    }
                                    else if (routesComplete.Contains(routeMatch.Number))
                                    {
                                        // Another completion of this route number, by this or
                                        // another competitor, already counted.
                                        split.AddNote("Already complete");
                                    }
                                    else
                                    {
                                        // A valid completion: the route is marked taken and the
                                        // competitor leaves the reset state until the next
                                        // start-route control.
                                        routesComplete.Add(routeMatch.Number);
                                        compIsReset[comp] = false;
                                        // Only the escort quota minus the denied quota is removed
                                        // now; the denied part is removed only on a second
                                        // arrival.
                                        prisonersRemaining -= routeMatch.EscortQuota - routeMatch.DeniedQuota;
                                        AddPrisonerTotalNote(split);
                                        firstDipMadeRouteNoComp[comp] = routeMatch.Number;

                                        //Estimate Accuracy
                                        if (!firstArrivalDestination.ContainsKey(split.CourseControl.ComplexScoringConfig.PrisonerEscortDestination.Number))
                                        {
                                            // The first completion at a destination only records
                                            // its time and earns no arrival bonus.
                                            firstArrivalDestination.Add(split.CourseControl.ComplexScoringConfig.PrisonerEscortDestination.Number, split.PunchTime());
                                        }
                                        else if (split.PunchTime() != null)
                                        {
                                            if (firstArrivalDestination[split.CourseControl.ComplexScoringConfig.PrisonerEscortDestination.Number] != null)
                                            {
                                                // Elapsed time since the first completion at this
                                                // destination. Example: first at 40:00 and this at
                                                // 43:30 gives 3:30, which is passed as both bounds
                                                // to the open-band test.
                                                TimeSpan difference = split.PunchTime().Value - firstArrivalDestination[split.CourseControl.ComplexScoringConfig.PrisonerEscortDestination.Number].Value;

                                                if (openBandComponent.IsOpen(split.CourseControl.ComplexScoringConfig.PrisonerEscortDestination.OpenBand, difference, difference))
                                                {
                                                    split.AddNote("Arrival bonus");
                                                    // The bonus comes from the destination's own
                                                    // PointsControl configuration.
                                                    pointsControlComponent.ProcessPunch(split, split.CourseControl.ComplexScoringConfig.PrisonerEscortDestination.PointsControl, null, false);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                }
                private void AddPrisonerTotalNote(SplitWorking split)
                {
                    // The note shows the running count, which can go below zero, since nothing
                    // here stops it.
                    split.AddNote(prisonersRemaining + " remaining");
                }
                private void ResetRoute(PunchCompetitor comp)
                {
                    // Puts the competitor back in the reset state and clears the checkpoints,
                    // officer points and completed-route marker, so a new route can be escorted
                    // and scored.
                    compIsReset[comp] = true;
                    currentRouteComp[comp].Clear();
                    officerEscortPointsComp[comp] = 0;
                    firstDipMadeRouteNoComp[comp] = 0;
                }
                /// <summary>
                /// Adds a final adjustment split with suspicion points. remainingDiff is the actual
                /// count minus the count the estimate implies. Example: 100 prisoners with an
                /// estimate of 30 implies 70 remaining. 75 remaining gives +5 and five times
                /// SuspicionBelowEstimate; 65 remaining gives -5 and five times
                /// SuspicionAboveEstimate. A difference of 0 takes the second branch with 0 points.
                /// SuspicionRemainingPrisoners times the remaining count is always added as well.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    createSplitForAdjustment.Invoke(Result, "Final Prisoner Count", false, (SplitWorking split) =>
                    {
                        ResultDetail bonus = new ResultDetail(split, null);

                        int remainingDiff = prisonersRemaining - (Result.CourseVariant.Course.ComplexScoringConfig.PrisonerEscortSettings.PrisonerTotal - estimateComponent.Estimate);

                        if (remainingDiff > 0)
                        {
                            bonus.AddPoints(Result.CourseVariant.Course.ComplexScoringConfig.PrisonerEscortSettings.PointsSetNumber, Result.CourseVariant.Course.ComplexScoringConfig.PrisonerEscortSettings.SuspicionBelowEstimate * remainingDiff);
                        }
                        else
                        {
                            bonus.AddPoints(Result.CourseVariant.Course.ComplexScoringConfig.PrisonerEscortSettings.PointsSetNumber, Result.CourseVariant.Course.ComplexScoringConfig.PrisonerEscortSettings.SuspicionAboveEstimate * Math.Abs(remainingDiff));
                        }

                        bonus.AddPoints(Result.CourseVariant.Course.ComplexScoringConfig.PrisonerEscortSettings.PointsSetNumber, Result.CourseVariant.Course.ComplexScoringConfig.PrisonerEscortSettings.SuspicionRemainingPrisoners * prisonersRemaining);
                    });
                }
                #endregion
            }
            #endregion

            #region Mission
            private partial class MissionResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Components created in InitaliseStorage.
                /// </summary>
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                private OpenBandResultComponent openBandResultComponent;
                private BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;

                /// <summary>
                /// Mission definitions keyed by MissionNumber. Only the first definition with a
                /// given number is kept.
                /// </summary>
                private Dictionary<int, ComplexScoringConfig.MissionSettingsMission> missions;

                //Results
                private Dictionary<int, MissionStatus> missionStatuses;
                /// <summary>
                /// Time taken per mission number, null until set.
                /// </summary>
                private Dictionary<int, TimeSpan?> missionTimeTakens;
                /// <summary>
                /// Bonus or penalty details per mission number, starting as an empty list for each
                /// mission.
                /// </summary>
                private Dictionary<int, List<ResultDetailBase>> missionBonuses;

                //Flags
                private int? mission;
                /// <summary>
                /// Start time of the mission in progress; null at setup unless a mission is started
                /// automatically.
                /// </summary>
                private TimeSpan? missionStartTime;
                /// <summary>
                /// Entries are strings, unlike the integer mission numbers.
                /// </summary>
                private List<string> missionPointsVisited;
                private bool missionTimeWindowClosed;
                private bool missionDummyStart;

                /// <summary>
                /// Null at setup.
                /// </summary>
                private int? lastDipMissionNumberComplete;

                /// <summary>
                /// Null at setup.
                /// </summary>
                private ResultDetailTotal numberMissionsCompleteBonus;

                public MissionResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                #region Custom properties
                /// <summary>
                /// Applies only when the course has MissionSettings.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        return (Result.CourseVariant.Course.ComplexScoringConfig.MissionSettings != null);
                    }
                }
                #endregion

                #region Setup result
                /// <summary>
                /// Resets every mission to NotAttempted with no time and an empty bonus list.
                /// Missions marked StartAutomatically are started at time zero during this loop, so
                /// when StartMission runs, missions later in the list are not yet in the
                /// dictionaries.
                /// </summary>
                public override void InitaliseStorage()
                {
                    bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    openBandResultComponent = new OpenBandResultComponent();
                    bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();

                    missions = new Dictionary<int, ComplexScoringConfig.MissionSettingsMission>();

                    //Result
                    missionStatuses = new Dictionary<int, MissionStatus>();
                    missionTimeTakens = new Dictionary<int, TimeSpan?>();
                    missionBonuses = new Dictionary<int, List<ResultDetailBase>>();

                    //Flags
                    mission = null;
                    missionStartTime = null;
                    missionPointsVisited = new List<string>();
                    missionTimeWindowClosed = false;
                    missionDummyStart = false;
                    lastDipMissionNumberComplete = null;
                    numberMissionsCompleteBonus = null;

                    foreach (ComplexScoringConfig.MissionSettingsMission mission in Result.CourseVariant.Course.ComplexScoringConfig.MissionSettings.Mission)
                    {
                        if (!missions.ContainsKey(mission.MissionNumber))
                        {
                            missions.Add(mission.MissionNumber, mission);
                            missionStatuses.Add(mission.MissionNumber, MissionStatus.NotAttempted);
                            missionTimeTakens.Add(mission.MissionNumber, null);
                            missionBonuses.Add(mission.MissionNumber, new List<ResultDetailBase>());

                            if (mission.StartAutomatically)
                            {
                                StartMission(mission.MissionNumber, TimeSpan.Zero, false);
                            }
                        }
                    }
                }
                #endregion

                #region Process punches
                /// <summary>
                /// No split is ever made invalid by this processor.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }
                #endregion
            }
            #endregion
        }
    }
}
