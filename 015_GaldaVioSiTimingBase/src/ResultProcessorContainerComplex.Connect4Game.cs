/*
 * Scores a Connect 4 game played through control punches: controls hand out discs, drop them into
 * board columns, trigger opponent moves, reset the board, select a mode or play jokers. Each
 * ProcessPunch call applies the punched control's configured actions to the shared board state in
 * a fixed order. DoDrop places discs and EvaluateBoard scans the board for lines of the configured
 * length. On a reset or finish control, EvaluateBoard scores the board against the team line bonus
 * table, stores it in previousGames and clears it through ResetBoard. AfterAllPunches,
 * PrintFooter, ExportColumns and GetProcessedData then report drop penalties, line counts, bonuses
 * and the stored boards. The horse racing processor sets up its nutrition, bet and race storage
 * and rejects repeated nutrition visits and second bets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using GaldaVio.Data;
using GaldaVio.Base;
using System.Drawing;
using System.Xml.Serialization;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase.ComplexScoringConfig;

namespace GaldaVio.SiTimingBase
{
	public static partial class CalculatedResult
	{
        private static partial class ResultProcessorContainerComplex
        {
            private partial class Connect4ResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// One disc on the board: which side dropped it and its sequence number, written by
                /// GetProcessedData as "T:n" or "O:n".
                /// </summary>
                private class Drop
                {
                    public Drop(bool isTeam, int dropNumber)
                    {
                        this.IsTeam = isTeam;
                        this.DropNumber = dropNumber;
                    }

                    public bool IsTeam { get; private set; }
                    public int DropNumber { get; private set; } // 1 based
                }

                /// <summary>
                /// A run of same-side cells found by EvaluateBoard. Two Lines are equal when they
                /// belong to the same side and cover the same cells in any order, so the scan can
                /// drop the copy of a line found from its opposite end.
                /// </summary>
                private class Line
                {
                    /// <summary>
                    /// The reference check handles both-null and same-instance; the casts to object
                    /// below avoid recursing into this operator.
                    /// </summary>
                    public static bool operator ==(Line x, Line y)
                    {
                        // If both are null, or both are same instance, return true.
                        if (ReferenceEquals(x, y))
                            return true;

                        // If one is null, but not both, return false.
                        if (((object)x == null) || ((object)y == null))
                            return false;

                        // Return true if the fields match:
                        return x.Equals(y);
                    }

                    public static bool operator !=(Line x, Line y)
                    {
                        return !(x == y);
                    }

                    private bool isTeam;
                    /// <summary>
                    /// Board coordinates, x being the column index and y the row counted from the
                    /// bottom, in the order they were collected from the starting cell.
                    /// </summary>
                    private Point[] points;

                    public Line(bool isTeam, Point[] points)
                    {
                        this.isTeam = isTeam;
                        this.points = points;
                    }

                    public bool IsTeam { get { return isTeam; } }

                    public string Legend
                    {
                        get
                        {
                            // Names the line by its two end cells; a four-cell line collected from
                            // (0,0) towards (3,0) gives CellLegend(0,0) + "-" + CellLegend(3,0).
                            string legend = CellLegend(points[0].X, points[0].Y) + "-" + CellLegend(points[points.Length - 1].X, points[points.Length - 1].Y);

                            if (IsTeam)
                                return "Line " + legend;
                            else
                                return "Opponent " + legend;
                        }
                    }

                    public Connect4LineType LineType
                    {
                        get
                        {
                            // Counts distinct X and Y values: one distinct X means all cells share
                            // a column (vertical), one distinct Y means they share a row
                            // (horizontal), and anything else is diagonal because EvaluateBoard
                            // only builds straight lines in the eight directions.
                            List<int> xLower = new List<int>();
                            List<int> yLower = new List<int>();

                            foreach (Point p in points)
                            {
                                if (!xLower.Contains(p.X))
                                {
                                    xLower.Add(p.X);
                                }

                                if (!yLower.Contains(p.Y))
                                {
                                    yLower.Add(p.Y);
                                }
                            }

                            // Checked before Horizontal, so a single-cell line (NumberToMakeALine
                            // of 1) reports Vertical.
                            if (xLower.Count == 1)
                                return Connect4LineType.Vertical;

                            if (yLower.Count == 1)
                                return Connect4LineType.Horizontal;

                            return Connect4LineType.Diagonal;
                        }
                    }

                    public override bool Equals(object obj)
                    {
                        // Objects that are not Lines fall back to object reference equality.
                        if (obj is Line)
                            return this.Equals(obj as Line);
                        return base.Equals(obj);
                    }

                    public bool Equals(Line other)
                    {
                        if (this.isTeam != other.isTeam)
                            return false;

                        // Every point of this line must appear somewhere in the other, so
                        // direction does not matter: a line collected from (0,0) to (3,3) equals
                        // the one collected from (3,3) to (0,0).
                        foreach (Point p in this.points)
                        {
                            if (!(Array.Exists(other.points, findPoint => findPoint == p)))
                                return false;
                        }

                        return true;
                    }

                    public override int GetHashCode()
                    {
                        // XOR of the side's hash and each point's hash does not depend on point
                        // order, so both directions of the same line hash alike, in step with
                        // Equals.
                        int res = this.isTeam.GetHashCode();

                        foreach (Point p in this.points)
                            res = res ^ p.GetHashCode();

                        return res;
                    }
                }

                /// <summary>
                /// Applies the punched control's actions in a fixed order: timed expert opponent
                /// drops, mode selection, disc pickup, column drop, reset, hard reset, joker
                /// collect, joker play, then finish scoring. A control carrying several actions has
                /// them applied in this order.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    // Expert opponent moves are timed, so every move due before this punch is
                    // played first, even when the punch itself is invalid, because this runs
                    // before the Invalid check.
                    if (mode == Connect4Mode.Expert) {
                        // first do opponent moves
                        TimeSpan? punchTime = split.PunchTime(null, null);
                        if (punchTime != null) {
                            ExpertModeDrops(split, punchTime.Value);
                        }
                    }

                    // All remaining actions are skipped for an invalid punch.
                    if (!split.Invalid) {
                        if (split.CourseControl.ComplexScoringConfig.Connect4SelectMode != null) {
							// The mode can only be chosen before either side has dropped a disc
							// and no later than ExpertModeFirst. With a null punch time the lifted
							// comparison is false, so only the drop check applies.
							if (anyDropsMade || split.PunchTime(null,null) > Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings.ExpertModeFirst) {
								split.AddNote("Too late to change mode");
							} else {
								mode = split.CourseControl.ComplexScoringConfig.Connect4SelectMode.Mode;
							}
                        }

                        if (split.CourseControl.ComplexScoringConfig.Connect4DiscPoint != null) {
                            bool gotDiscThisControl = false;

                            // Only one competitor takes a disc per punch: the first in
                            // PunchCompetitors not already holding one. If every punching
                            // competitor already holds a disc, nothing changes and the note is
                            // added.
                            foreach (PunchCompetitor comp in split.PunchCompetitors) {
                                if (!gotDisc[comp]) {
                                    gotDiscThisControl = true;
                                    gotDisc[comp] = true;
                                    break;
                                }
                            }

                            if (!gotDiscThisControl) {
                                split.AddNote("Already got disc");
                            }
                        }

                        if (split.CourseControl.ComplexScoringConfig.Connect4Column != null) {
                            bool discDroppedThisControl = false;

                            // Likewise only the first competitor holding a disc drops it, and
                            // their drop count rises; AfterAllPunches later checks that count
                            // against MinDropsCompetitor.
                            foreach (PunchCompetitor comp in split.PunchCompetitors) {
                                if (gotDisc[comp]) {
                                    discDroppedThisControl = true;
                                    gotDisc[comp] = false;
                                    dropsPerComp[comp] = dropsPerComp[comp] + 1;
                                    break;
                                }
                            }

                            if (!discDroppedThisControl) {
                                split.AddNote("No disc");
                            } else {
                                // In Basic mode each team drop is answered by an opponent drop
                                // placed just before it; in Expert mode opponent drops come only
                                // from the timed loop.
                                if (mode == Connect4Mode.Basic) {
                                    this.OpponentDrop(split, null);
                                }

                                // teamDropCount is pre-incremented, so the first team disc is
                                // numbered 1. A normal reset leaves it alone, so numbering
                                // continues across games until a hard reset.
                                this.DoDrop(split, string.Empty, split.CourseControl.ComplexScoringConfig.Connect4Column.ColumnLetter, true, ++this.teamDropCount);
                                // In Basic mode OpponentDrop has just set this to zero, so it is 1
                                // after every team drop and the limit below is exceeded only when
                                // MaxDrops is 0; in Expert mode it grows between timed moves.
                                dropsSinceLastOpponent++;

                                // With MaxDrops 2, the third, fourth and each further team drop
                                // before the next opponent move get the note and the penalty.
                                if (Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings.MaxDropsBeforeOpponent != null
                                    && dropsSinceLastOpponent > Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings.MaxDropsBeforeOpponent.MaxDrops) {
                                        split.AddNote(dropsSinceLastOpponent.ToString() + " drops in a row");

                                        if (Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings.MaxDropsBeforeOpponent.BonusPenaltyTimeOrPoints != null) {
                                            bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings.MaxDropsBeforeOpponent.BonusPenaltyTimeOrPoints);
                                        }
                                    }
                            }
                        }

                        if (split.CourseControl.ComplexScoringConfig.Connect4Reset != null) {
                            // The minimum-drop check applies only to a game not yet won, and the
                            // count sums the discs of both sides.
                            if (split.CourseControl.ComplexScoringConfig.Connect4Reset.MinDropsGame != null && !gameWon) {
                                int dropCount = 0;

                                foreach (List<Drop> col in columns)
                                {
                                    dropCount += col.Count;
                                }

                                if (dropCount < split.CourseControl.ComplexScoringConfig.Connect4Reset.MinDropsGame.MinDrops) {
                                    if (dropCount == 0)
                                        split.AddNote("No drops");
                                    else if (dropCount == 1)
                                        split.AddNote("Only 1 drop");
                                    else
                                        split.AddNote("Only " + dropCount.ToString() + " drops");

                                    if (split.CourseControl.ComplexScoringConfig.Connect4Reset.MinDropsGame.BonusPenaltyTimeOrPoints != null) {
                                        bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, split.CourseControl, split.CourseControl.ComplexScoringConfig.Connect4Reset.MinDropsGame.BonusPenaltyTimeOrPoints);
                                    }
                                }
                            }

                            // Scores the board as a reset, which also stores and clears it.
                            this.EvaluateBoard(split, true);
                        }

                        if (split.CourseControl.ComplexScoringConfig.Connect4HardReset != null) {
                            switch (mode) {
                                case Connect4Mode.Basic:
                                    // Unlike a normal reset, a hard reset neither scores nor
                                    // stores the board, and it also restarts the opponent column
                                    // sequence and the team drop numbering.
                                    this.ResetBoard();
                                    this.nextDropPtr = 0;
                                    this.teamDropCount = 0;

                                    if (split.CourseControl.ComplexScoringConfig.Connect4HardReset.BonusPenaltyTimeOrPoints != null) {
                                        bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, split.CourseControl, split.CourseControl.ComplexScoringConfig.Connect4HardReset.BonusPenaltyTimeOrPoints);
                                    }

                                    break;
                                case Connect4Mode.Expert:
                                    split.AddNote("Cannot hard reset in Expert mode!");
                                    break;
                            }
                        }

                        if (split.CourseControl.ComplexScoringConfig.Connect4JokerCollect != null) {
                            // Jokers accumulate with no cap here; a played joker takes effect only
                            // from the next game, when ResetBoard copies jokerNextGame into
                            // jokerThisGame.
                            ++this.jokersHeld;
                        }

                        if (split.CourseControl.ComplexScoringConfig.Connect4JokerPlay != null) {
                            // At most one joker can be pending at a time.
                            if (jokerNextGame) {
                                split.AddNote("Already played joker");
                            } else if (jokersHeld <= 0) {
                                split.AddNote("Not holding any jokers");
                            } else {
                                jokerNextGame = true;
                                --jokersHeld;
                            }
                        }

                        if (split.CourseControl.ComplexScoringConfig.FinishControl != null) {
                            // The finish control scores the last board the same way a reset
                            // control does.
                            this.EvaluateBoard(split, true);
                        }
                    }
                }

                /// <summary>
                /// Plays opponent moves at fixed intervals after lastExpertModeDrop, stopping at
                /// the first time that is not earlier than the punch or is later than
                /// ExpertModeLast. Example: last move at 0:00, interval 5 minutes, punch at 12:00
                /// gives moves at 5:00 and 10:00; 15:00 ends the loop and lastExpertModeDrop stays
                /// 10:00, so the next punch resumes from there.
                /// </summary>
                private void ExpertModeDrops(SplitWorking split, TimeSpan timeUpTo)
                {
                    bool done = false;

                    do {
                        TimeSpan nextDropTime = lastExpertModeDrop + Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings.ExportModeFrequency;

                        if (nextDropTime >= timeUpTo || nextDropTime > Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings.ExpertModeLast) {
                            done = true;
                        }
                        else {
                            OpponentDrop(split, nextDropTime);
                            lastExpertModeDrop = nextDropTime;
                        }
                    }
                    while (!done);
                }

                private void OpponentDrop(SplitWorking split, TimeSpan? expertModeDropTime)
                {
                    // Wraps to the start of OpponentDropColumnLetters once every entry has been
                    // used, so the opponent repeats its sequence. The move number in the note is
                    // the position in that sequence, not a running count.
                    if (nextDropPtr == Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings.OpponentDropColumnLetters.Length) {
                        nextDropPtr = 0;
                    }

                    string notePre = "Move#" + (nextDropPtr + 1).ToString();

                    if (expertModeDropTime != null) {
                        // Expert moves also carry their scheduled time in the note.
                        notePre += "@" + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, expertModeDropTime.Value);
                    }

                    this.DoDrop(split, notePre, Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings.OpponentDropColumnLetters[nextDropPtr], false, nextDropPtr + 1);
                    ++this.nextDropPtr;

                    // Any opponent move restarts the count of consecutive team drops.
                    dropsSinceLastOpponent = 0;
                }

                private void DoDrop(SplitWorking split, string notePrefix, string columnLetter, bool isTeam, int dropNumber)
                {
                    // Set before the win check, so even a disc dropped after the game is won
                    // blocks a later mode change.
                    this.anyDropsMade = true;

                    int columnPtr = ColumnLetterToPointer(columnLetter);

                    // After a win, further discs are not placed and only the prefix note is
                    // recorded, which is empty for team drops.
                    if (gameWon) {
                        split.AddNote(notePrefix);
                        return;
                    }

                    // The column already holds Rows discs, so the disc is wasted and noted as "W",
                    // and the flag makes PrintFooter add the W legend.
                    if (columns[columnPtr].Count >= this.Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings.Rows) {
                        gotAnyColumnFullNotes = true;
                        split.AddNote(notePrefix + "W");
                        return;
                    }

                    columns[columnPtr].Add(new Drop(isTeam, dropNumber));
                    // The row index is Count - 1 after adding, so rows count from 0 at the bottom;
                    // the first disc in column 0 is CellLegend(0, 0).
                    split.AddNote(notePrefix + CellLegend(columnPtr, columns[columnPtr].Count - 1));
                    // A non-reset evaluation only notes lines; it neither scores nor clears the
                    // board.
                    this.EvaluateBoard(split, false);
                }

                /// <summary>
                /// Rebuilds the board from the column lists and finds every line of
                /// NumberToMakeALine same-side discs. During play it notes them; with isReset it
                /// scores the first line, stores the board and clears it.
                /// </summary>
                private void EvaluateBoard(SplitWorking split, bool isReset)
                {
                    // Rows-by-columns grid with row 0 at the bottom, holding null where a column
                    // has fewer discs than that row.
                    Drop[][] grid = new Drop[this.Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings.Rows][];

                    for (int y = 0; y < this.Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings.Rows; ++y)
                    {
                        grid[y] = new Drop[this.columns.Length];

                        for (int x = 0; x < this.columns.Length; ++x)
                        {
                            grid[y][x] = (columns[x].Count <= y ? null : this.columns[x][y]);
                        }
                    }

                    List<Line> lines = new List<Line>();

                    for (int y = 0; y < this.Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings.Rows; ++y)
                    {
                        for (int x = 0; x < this.columns.Length; ++x)
                        {
                            // The scan tries all eight directions from every occupied cell, so
                            // each line is found from both ends, and the Contains check with Line
                            // equality keeps one copy.
                            if (grid[y][x] != null)
                            {
                                for (int dy = -1; dy <= 1; ++dy)
                                {
                                    for (int dx = -1; dx <= 1; ++dx)
                                    {
                                        if (dy != 0 || dx != 0)
                                        {
                                            List<Point> points = new List<Point>();
                                            points.Add(new Point(x, y));

                                            // Each step adds at most one point, so points reaches
                                            // NumberToMakeALine only when every following cell is
                                            // on the board and owned by the same side; a gap or an
                                            // opponent disc leaves it short.
                                            for (int multiplier = 1; multiplier < this.Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings.NumberToMakeALine; ++multiplier)
                                            {
                                                int lineY = y + (dy * multiplier);
                                                int lineX = x + (dx * multiplier);

                                                if (lineY >= 0 && lineX >= 0
                                                    && lineY < grid.Length && lineX < grid[lineY].Length
                                                    && grid[lineY][lineX] != null && grid[lineY][lineX].IsTeam == grid[y][x].IsTeam)
                                                {
                                                    points.Add(new Point(lineX, lineY));
                                                }
                                            }

                                            // With NumberToMakeALine 4, team discs at (0,0) to
                                            // (3,0) give the same line from (0,0) rightwards and
                                            // from (3,0) leftwards, and only the first is kept;
                                            // five in a row give two distinct lines of four.
                                            if (points.Count == this.Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings.NumberToMakeALine)
                                            {
                                                Line line = new Line(grid[y][x].IsTeam, points.ToArray());

                                                if (!lines.Contains(line))
                                                {
                                                    lines.Add(line);
                                                    // A line by either side marks the game won, which
                                                    // stops further discs being placed until the board
                                                    // is reset.
                                                    gameWon = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                        }

                    }

                    Line[] linesToAdd = lines.ToArray();
                    // Lines are ordered by Connect4LineType value, so the line scored at a reset
                    // is one of the lowest-valued type present.
                    Array.Sort(linesToAdd, (Line x, Line y) => { return x.LineType.CompareTo(y.LineType); });

                    // During play each line found is noted by its legend and the board is kept as
                    // is.
                    if (!isReset) {
                        foreach (Line line in linesToAdd) {
                            split.AddNote(line.Legend);
                        }

                        return;
                    }

                    // else isReset == true

                    if (Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings.TeamLineBonuses != null && linesToAdd.Length > 0 && linesToAdd[0].IsTeam) {
                        // Only one line is scored per game, and only when the first sorted line
                        // belongs to the team; an opponent line sorted first means no bonus even
                        // if the team also made a line.
                        Line line = linesToAdd[0];
                        lineTypeToCount[line.LineType] = lineTypeToCount[line.LineType] + 1;

                        // Consecutive scored games with the same line type build a streak, and a
                        // different type restarts it at 1; a game with no scored team line leaves
                        // the streak untouched.
                        if (lastLineType != null && lastLineType.Value == line.LineType) {
                            ++lineTypeInARowCount;
                        } else {
                            lastLineType = line.LineType;
                            lineTypeInARowCount = 1;
                        }

                        int lineTypeInARowToUse = lineTypeInARowCount;
                        if (Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings.TeamLineBonuses.LineTypeInARowMod != null) {
                            // With LineTypeInARowMod the streak wraps for the bonus lookup: mod 3
                            // maps streaks 1, 2, 3, 4 to 1, 2, 0, 1, while the note below shows
                            // the unwrapped count.
                            lineTypeInARowToUse %= Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings.TeamLineBonuses.LineTypeInARowMod.Value;
                        }

                        // find the right bonus config
                        Connect4SettingsTeamLineBonusesTeamLineBonus bonusConfig = Array.Find(Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings.TeamLineBonuses.TeamLineBonus,
                                (Connect4SettingsTeamLineBonusesTeamLineBonus findBonus) =>
                                {
                                    // The bonus entry must match the mode, the line type, the
                                    // wrapped streak and whether a joker is active this game.
                                    // Without a match the line is still counted but gets no note
                                    // or bonus.
                                    return findBonus.Mode == mode
                                            && findBonus.LineType == line.LineType
                                            && findBonus.LineTypeInARow == lineTypeInARowToUse
                                            && findBonus.Joker == jokerThisGame;
                                }
                            );

                        if (bonusConfig != null)
                        {
                            split.AddNote(line.LineType.ToString().FormatEnumName());

                            if (lineTypeInARowCount > 1)
                                split.AddNote(lineTypeInARowCount.SmartPosition() + " in a row");

                            if (jokerThisGame)
                                split.AddNote("Joker");

                            if (bonusConfig.BonusPenaltyTimeOrPoints != null) {
                                // The returned result detail is kept per line type for the bonus
                                // export columns.
                                lineTypeToBonus[line.LineType].Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, bonusConfig.BonusPenaltyTimeOrPoints));
                            }
                        }
                    }

                    // The clone copies only the outer array, which holds rows freshly built in
                    // this call, so reversing it stores the board top row first without changing
                    // grid.
                    Drop[][] gridToStore = (Drop[][])grid.Clone();
                    Array.Reverse(gridToStore);
                    previousGames.Add(gridToStore);
                    // Clearing afterwards also ends the win state and promotes any pending joker.
                    this.ResetBoard();
                }

                /// <summary>
                /// Leaves nextDropPtr, teamDropCount, jokersHeld and the line streak unchanged; the
                /// opponent sequence and team numbering restart only on a hard reset.
                /// </summary>
                private void ResetBoard()
                {
                    foreach (List<Drop> col in columns) {
                        col.Clear();
                    }

                    gameWon = false;
                    dropsSinceLastOpponent = 0;

                    jokerThisGame = jokerNextGame;
                    jokerNextGame = false;
                }

                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    if (Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings.MinDropsCompetitor != null) {
                        // Adds one extra split named "Min Drops" that notes each competitor whose
                        // drop count is below MinDrops. With MinDrops 2, a competitor with one
                        // drop gets a note ending "1 drop" and, if configured, a penalty kept for
                        // export.
                        createSplitForAdjustment(Result, "Min Drops", false, split =>
                            {
                                foreach (PunchCompetitor comp in this.dropsPerComp.Keys) {
                                    if (this.dropsPerComp[comp] < Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings.MinDropsCompetitor.MinDrops) {
                                        split.AddNote(comp.Representation + " " + this.dropsPerComp[comp].ToString() + " drop" + (this.dropsPerComp[comp] == 1 ? string.Empty : "s"));

                                        if (Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings.MinDropsCompetitor.BonusPenaltyTimeOrPoints != null) {
                                            this.minDropsCompetitorPenalties.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings.MinDropsCompetitor.BonusPenaltyTimeOrPoints));
                                        }
                                    }
                                }
                            });
                    }
                }

                public override FooterLine[] PrintFooter(SplitTotal splitTotal)
                {
                    List<FooterLine> footerLines = new List<FooterLine>(base.PrintFooter(splitTotal));

                    // The W legend is printed only when some disc was wasted in a full column.
                    if (gotAnyColumnFullNotes == true)
                        footerLines.Add(FooterLine.Single("W = Column Full, Disc Wasted"));

                    return footerLines.ToArray();
                }

                public override ExportColumn[] ExportColumns(EntryEvent entryEvent, SplitTotal splitTotal)
                {
                    List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns(entryEvent, splitTotal));

                    // Reports the mode in force at the end, since Expert can be selected partway
                    // through.
                    exportColumns.Add(new ExportColumnString(entryEvent, this.mode.ToString().FormatEnumName(), "Mode"));

                    // Adds one count column and one bonus total column per line type, in enum
                    // order.
                    foreach (Connect4LineType lineType in Enum.GetValues(typeof(Connect4LineType)))
                    {
                        exportColumns.Add(new ExportColumnInt(entryEvent, lineTypeToCount[lineType], lineType.ToString().FormatEnumName() + " Lines"));
                        exportColumns.AddRange(
                            CalculatedResult.ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course,
                                entryEvent, new ResultDetailTotal(Result, lineTypeToBonus[lineType].ToArray()),
                                lineType.ToString().FormatEnumName() + " Bonus", false)
                        );
                    }

                    exportColumns.AddRange(
                        CalculatedResult.ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course,
                            entryEvent, new ResultDetailTotal(Result, minDropsCompetitorPenalties.ToArray()),
                            "Min Drops", false)
                    );

                    return exportColumns.ToArray();
                }

                public override ComplexScoringProcessedDataFile[] GetProcessedData()
                {
                    // One leading column for the row label plus one per board column; the first
                    // header cell stays null.
                    CSV csv = new CSV(columns.Length + 1);

                    string[] header = new string[csv.ColumnCount];

                    for (int x = 0; x < columns.Length; ++x)
                    {
                        header[x + 1] = ColumnPointerToLetter(x);
                    }

                    // Each stored game is written as the header and then its rows, with cells
                    // "T:n" for team or "O:n" for opponent discs and blank for empty cells,
                    // followed by a part line.
                    foreach (Drop[][] grid in previousGames)
                    {
                        csv.AddLine(header);

                        for (int row = 0; row < grid.Length; ++row)
                        {
                            var line = new List<string>();

                            // Stored grids are reversed, so index 0 is the top row: with 6 rows it
                            // is labelled 6 and the bottom row 1.
                            line.Add((grid.Length - row).ToString());

                            foreach (Drop drop in grid[row])
                            {
                                line.Add(drop == null ? string.Empty : (drop.IsTeam ? "T" : "O") + ":" + drop.DropNumber.ToString());
                            }

                            csv.AddLine(line.ToArray());
                        }

                        csv.AddPartLine();
                    }

                    // The board file is appended after whatever the base class returns.
                    return new List<ComplexScoringProcessedDataFile>(base.GetProcessedData()) { new ComplexScoringProcessedDataFile(csv, this, Result.Entry) }.ToArray();
                }
            }

			private partial class HorseRacingResultProcessor : ResultProcessorBase
			{
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;

                private Dictionary<int, RankingPointsResultComponent> raceRankingComponents;
                /// <summary>
                /// Number of nutrition controls on the course variant, counted in InitaliseStorage;
                /// IsInvalid uses it as the cycle length.
                /// </summary>
                private int nutritionPointsToCollect;
                private int? horseSelected;
                private decimal? jockeyMultiplier;
                private decimal? trainerMultiplier;
                private List<HorseRacingNutritionControl> nutritionCollected;
                private bool betPlaced;
                private Dictionary<int, decimal> adjustedForm;

                private Dictionary<int, Position> virtualRacePositions;
                private Dictionary<int, ResultDetailTotal> virtualRaceBonuses;

				public HorseRacingResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
				{
				}

				public override bool ProcessorApplies
				{
					// Applies only to courses with HorseRacingSettings configured.
					get { return Result.CourseVariant.Course.ComplexScoringConfig.HorseRacingSettings != null; }
				}

				/// <summary>
				/// Creates fresh storage for one result and counts the nutrition controls before
				/// ResetRace runs.
				/// </summary>
				public override void InitaliseStorage()
				{
                    this.bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    this.raceRankingComponents = new Dictionary<int, RankingPointsResultComponent>();

                    this.nutritionPointsToCollect = 0;
                    foreach (CourseControl control in Result.CourseVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.HorseRacingNutritionControl != null)
                            this.nutritionPointsToCollect++;
                    }

                    this.nutritionCollected = new List<HorseRacingNutritionControl>();
                    this.adjustedForm = new Dictionary<int, decimal>();

                    this.virtualRacePositions = new Dictionary<int, Position>();
                    this.virtualRaceBonuses = new Dictionary<int, ResultDetailTotal>();

                    this.ResetRace();
				}

                /// <summary>
                /// Checks a punch against the nutrition visit rules and the single-bet rule; both
                /// checks can add notes to the same split.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    bool invalid = false;

                    if (split.CourseControl.ComplexScoringConfig.HorseRacingNutritionControl != null)
                    {
                        if (this.nutritionCollected.Count > 0)
                        {
                            // Revisiting the nutrition control recorded last in nutritionCollected
                            // is rejected.
                            if (this.nutritionCollected[this.nutritionCollected.Count - 1].Number == split.CourseControl.ComplexScoringConfig.HorseRacingNutritionControl.Number)
                            {
                                split.AddNote("Twice in succession");
                                invalid = true;
                            }
                            else
                            {
                                // pos is the number of visits in the current, incomplete cycle,
                                // and the loop scans only those. With 3 nutrition controls and
                                // visits 1, 2, 3, 1, 2, pos is 2 and the scan covers 1 and 2, so
                                // punching 1 gives "Not visited all 3" while punching 3 is
                                // accepted.
                                int pos = this.nutritionCollected.Count % this.nutritionPointsToCollect;

                                for (int x = this.nutritionCollected.Count - pos; x < this.nutritionCollected.Count; ++x)
                                {
                                    if (this.nutritionCollected[x].Number == split.CourseControl.ComplexScoringConfig.HorseRacingNutritionControl.Number)
                                    {
                                        split.AddNote("Not visited all " + this.nutritionPointsToCollect.ToString());
                                        invalid = true;
                                    }
                                }
                            } 
                        }
                    }

                    // Once betPlaced is set, every further bet control is invalid.
                    if (split.CourseControl.ComplexScoringConfig.HorseRacingBetControl != null && this.betPlaced)
                    {
                        split.AddNote("Already placed bet");
                        invalid = true;
                    }

                    return invalid;
                }
			}
        }
	}
}
