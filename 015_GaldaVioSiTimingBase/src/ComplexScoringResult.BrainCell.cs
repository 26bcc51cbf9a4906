/*
 * Scores timed brain cells on a team's course: each configured cell is entered at an Entry control
 * and left at a Correct or an Exit control, and the time between them earns bonuses or a
 * minimum-time penalty. InitaliseStorage builds per-cell state keyed by cell number, and the
 * per-punch methods read and update it. IsInvalid rejects leaving a cell that was never entered,
 * and ProcessPunch does nothing for punches flagged invalid. A get-out-of-jail flag is shared by
 * all cells and lowers the exit minimum for later exits. AfterAllPunches penalises required cells
 * never left, and ExportColumns reports four columns per cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            /// <summary>
            /// Every dictionary below holds one entry per configured cell, keyed by its cell number
            /// and filled in InitaliseStorage.
            /// </summary>
            private class BrainCellResultProcessor : ResultProcessorBaseNew
            {
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                /// <summary>
                /// Set by any valid punch at a get-out-of-jail control and not cleared until
                /// storage is reinitialised; it affects every cell's later Exit check.
                /// </summary>
                private bool getOutOfJailCollected;
                /// <summary>
                /// Null until the cell's first Correct or Exit punch, then true for Correct or
                /// false for Exit; a later punch of either kind overwrites it, so the last one
                /// decides, and null is what AfterAllPunches treats as not visited.
                /// </summary>
                private Dictionary<int, bool?> brainCellsCorrect;
                /// <summary>
                /// Time of the latest valid Entry punch per cell; null means the cell has not been
                /// started, which makes Correct and Exit punches there invalid.
                /// </summary>
                private Dictionary<int, TimeSpan?> brainCellInTimes;
                /// <summary>
                /// Elapsed time from entry to the Correct or Exit punch, written only when both
                /// times are known; otherwise the earlier value, or null, is kept.
                /// </summary>
                private Dictionary<int, TimeSpan?> brainCellTimeTakens;
                /// <summary>
                /// Exit-too-early and not-visited penalties per cell, totalled for export.
                /// </summary>
                private Dictionary<int, List<ResultDetailBase>> brainCellPenalties;
                /// <summary>
                /// Time-band bonuses or penalties earned by Correct punches, totalled for export.
                /// </summary>
                private Dictionary<int, List<ResultDetailBase>> brainCellCorrectBonuses;

                public BrainCellResultProcessor(ComplexScoringResult result) : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        return this.Result.course.ComplexScoringConfig.BrainCellTime != null;
                    }
                }

                public override void InitaliseStorage()
                {
                    this.bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    getOutOfJailCollected = false;
                    this.brainCellsCorrect = new Dictionary<int, bool?>();
                    this.brainCellInTimes = new Dictionary<int, TimeSpan?>();
                    this.brainCellTimeTakens = new Dictionary<int, TimeSpan?>();
                    this.brainCellPenalties = new Dictionary<int, List<ResultDetailBase>>();
                    this.brainCellCorrectBonuses = new Dictionary<int, List<ResultDetailBase>>();
                    // Dictionary.Add throws ArgumentException if two configured entries share a
                    // cell number, so cell numbers must be unique.
                    foreach (ComplexScoringConfig.BrainCellTime bc in this.Result.course.ComplexScoringConfig.BrainCellTime)
                    {
                        brainCellsCorrect.Add(bc.Cell, null);
                        brainCellInTimes.Add(bc.Cell, null);
                        brainCellTimeTakens.Add(bc.Cell, null);
                        brainCellPenalties.Add(bc.Cell, new List<ResultDetailBase>());
                        brainCellCorrectBonuses.Add(bc.Cell, new List<ResultDetailBase>());
                    }
                }

                /// <summary>
                /// Linear search that returns the first configured entry for the cell, or null when
                /// none matches.
                /// </summary>
                private ComplexScoringConfig.BrainCellTime GetBrainCell(int cell)
                {
                    foreach (ComplexScoringConfig.BrainCellTime bc in this.Result.course.ComplexScoringConfig.BrainCellTime)
                    {
                        if (bc.Cell == cell)
                        {
                            return bc;
                        }
                    }
                    return null;
                }

                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    bool invalid = false;
                    // Only Correct and Exit punches are checked; an Entry punch is never rejected
                    // here.
                    if (punch.Control.ComplexScoringConfig.BrainCellControl != null)
                    {
                        ComplexScoringConfig.BrainCellTime bcTime = GetBrainCell(punch.Control.ComplexScoringConfig.BrainCellControl.Cell);
                        bool check = false;
                        switch (punch.Control.ComplexScoringConfig.BrainCellControl.Type)
                        {
                            case ComplexScoringConfig.BrainCellControlType.Correct:
                            case ComplexScoringConfig.BrainCellControlType.Exit:
                                {
                                    check = true;
                                    break;
                                }
                        }
                        // A Correct or Exit punch before any Entry for that cell is invalid; since
                        // ProcessPunch ignores invalid punches, no time or outcome is then
                        // recorded for it.
                        if (check)
                        {
                            if (!this.brainCellInTimes[bcTime.Cell].HasValue)
                            {
                                line.AddNote("Not started");
                                invalid = true;
                            }
                        }
                    }
                    return invalid;
                }

                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    // Invalid punches change no state at all, including the get-out-of-jail flag.
                    if (!invalid)
                    {
                        if (punch.Control.ComplexScoringConfig.BrainCellControl != null)
                        {
                            ComplexScoringConfig.BrainCellTime bcTime = GetBrainCell(punch.Control.ComplexScoringConfig.BrainCellControl.Cell);
                            switch (punch.Control.ComplexScoringConfig.BrainCellControl.Type)
                            {
                                case ComplexScoringConfig.BrainCellControlType.Entry:
                                    {
                                        // A repeated Entry overwrites the earlier time, so the
                                        // time taken is measured from the latest entry; UseMaxTime
                                        // selects MaxPunchTime instead of MinPunchTime.
                                        this.brainCellInTimes[bcTime.Cell] = punch.Control.ComplexScoringConfig.BrainCellControl.UseMaxTime ? this.MaxPunchTime(punch, false) : this.MinPunchTime(punch, false);
                                        break;
                                    }
                                case ComplexScoringConfig.BrainCellControlType.Correct:
                                    {
                                        // The cell is marked correct even if no time can be
                                        // computed; the note and time bands need a time taken.
                                        TimeSpan? taken = this.CalcAndStoreTimeTaken(bcTime, punch, true);
                                        if (taken.HasValue)
                                        {
                                            line.AddNote("Actual: " + this.Result.course.Event.CombinedEvent.FormatTimespanElapsed(taken.Value));

                                            if (bcTime.CorrectTimeTakenBonusOrPenalty != null)
                                            {
                                                foreach (ComplexScoringConfig.BrainCellTimeCorrectTimeTakenBonusOrPenalty bonus in bcTime.CorrectTimeTakenBonusOrPenalty)
                                                {
                                                    // Bands are inclusive at both ends and a null To is
                                                    // open-ended; every matching band is applied, so
                                                    // with bands 0:00–5:00 and 4:00–open a time of 4:30
                                                    // adds two entries.
                                                    if (taken.Value >= bonus.From && (!bonus.To.HasValue || taken.Value <= bonus.To.Value))
                                                    {
                                                        this.brainCellCorrectBonuses[bcTime.Cell].Add(this.bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(this.Result, line, punch.Control, bonus.BonusPenaltyTimeOrPoints));
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    }
                                case ComplexScoringConfig.BrainCellControlType.Exit:
                                    {
                                        TimeSpan? taken = this.CalcAndStoreTimeTaken(bcTime, punch, false);
                                        // Without a configured MinTime an Exit only records the
                                        // outcome and time, with no note or penalty.
                                        if (bcTime.MinTime.HasValue)
                                        {
                                            // The reduced minimum is used only if get-out-of-jail
                                            // was collected by an earlier punch and a reduced
                                            // value is configured; with MinTime 10:00,
                                            // MinTimeWithGetOutOfJail 6:00 and 7:00 taken, the
                                            // exit is early without the flag and on time with it.
                                            TimeSpan timeToSubtractFrom = getOutOfJailCollected && bcTime.MinTimeWithGetOutOfJail.HasValue ? bcTime.MinTimeWithGetOutOfJail.Value : bcTime.MinTime.Value;
                                            string text = "Min: " + this.Result.course.Event.CombinedEvent.FormatTimespanElapsed(timeToSubtractFrom) + " Actual: " + this.Result.course.Event.CombinedEvent.FormatTimespanElapsed(taken);
                                            // A missing time taken, from no usable punch or entry
                                            // time, counts as early.
                                            if (!taken.HasValue || taken.Value < timeToSubtractFrom)
                                            {
                                                text += " (Early)";
                                                if (bcTime.NotMinTimePenalty.HasValue)
                                                {
                                                    ResultDetail detail = new ResultDetail(this.Result, line);
                                                    detail.AddPenaltyTime(bcTime.NotMinTimePenalty.Value);
                                                    brainCellPenalties[bcTime.Cell].Add(detail);
                                                }
                                            }
                                            line.AddNote(text);
                                        }
                                        break;
                                    }
                            }
                        }

                        // Checked after the brain-cell handling, so the flag affects only later
                        // Exit punches, not the current one.
                        if (punch.Control.ComplexScoringConfig.BrainCellGetOfJailControl != null)
                        {
                            getOutOfJailCollected = true;
                        }
                    }
                }

                private TimeSpan? CalcAndStoreTimeTaken(ComplexScoringConfig.BrainCellTime bc, TeamPunch punch, bool correct)
                {
                    // The outcome is stored before any time check, so a punch without a usable
                    // time still counts the cell as visited.
                    this.brainCellsCorrect[bc.Cell] = correct;
                    TimeSpan? taken = null;
                    TimeSpan? punchTime = punch.Control.ComplexScoringConfig.BrainCellControl.UseMaxTime ? this.MaxPunchTime(punch, false) : this.MinPunchTime(punch, false);
                    if (punchTime.HasValue)
                    {
                        if (this.brainCellInTimes[bc.Cell].HasValue)
                        {
                            // For example an entry at 10:02:00 and a punch at 10:15:30 give 13:30.
                            taken = punchTime.Value - this.brainCellInTimes[bc.Cell].Value;
                            this.brainCellTimeTakens[bc.Cell] = taken;
                        }
                    }
                    return taken;
                }

                public override void AfterAllPunches()
                {
                    // A cell whose only punch was Entry still has a null outcome and is penalised
                    // here; optional cells are never penalised.
                    foreach (ComplexScoringConfig.BrainCellTime bc in this.Result.course.ComplexScoringConfig.BrainCellTime)
                    {
                        if (!bc.Optional)
                        {
                            if (!this.brainCellsCorrect[bc.Cell].HasValue)
                            {
                                // The penalty sits on a new line with no punch, described by the
                                // cell's name followed by its number, and is also kept with the
                                // cell's penalties for export.
                                ResultLine line = new ResultLine(this.Result, null, false);
                                line.DescriptionForNoPunch = bc.Name + " " + bc.Cell.ToString();
                                line.AddNote("Not visited");
                                ResultDetail detail = new ResultDetail(this.Result, line);
                                detail.AddPenaltyTime(bc.NotDippedPenalty);
                                brainCellPenalties[bc.Cell].Add(detail);
                                this.Result.AddLine(line);
                            }
                        }
                    }
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns);
                        foreach (ComplexScoringConfig.BrainCellTime bc in this.Result.course.ComplexScoringConfig.BrainCellTime)
                        {
                            // Time Correct is filled only when the last outcome was Correct and
                            // Time Not Correct only when it was Exit; an unvisited cell leaves
                            // both empty.
                            columns.Add(new ExportColumnElapsedTime(
                                 this.Result.course,
                                 this.Result.entryConcrete,
                                 this.brainCellsCorrect[bc.Cell].HasValue && this.brainCellsCorrect[bc.Cell].Value ? this.brainCellTimeTakens[bc.Cell] : null,
                                 bc.Name + " Time Correct " + bc.Cell.ToString(),
                                 null));
                            columns.Add(new ExportColumnElapsedTime(
                                 this.Result.course,
                                 this.Result.entryConcrete,
                                 !this.brainCellsCorrect[bc.Cell].HasValue || this.brainCellsCorrect[bc.Cell].Value ? null : this.brainCellTimeTakens[bc.Cell],
                                 bc.Name + " Time Not Correct " + bc.Cell.ToString(),
                                 null));
                            
                            // Penalty and Bonus columns total the details stored for the cell,
                            // which may be an empty list.
                            columns.Add(new ExportColumnResultDetail(
                                this.Result.course,
                                this.Result.entryConcrete,
                                new ResultDetailTotal(this.Result, this.brainCellPenalties[bc.Cell].ToArray()),
                                bc.Name + " Penalty " + bc.Cell.ToString(),
                                false));
                            
                            columns.Add(new ExportColumnResultDetail(
                                this.Result.course,
                                this.Result.entryConcrete,
                                new ResultDetailTotal(this.Result, this.brainCellCorrectBonuses[bc.Cell].ToArray()),
                                bc.Name + " Bonus " + bc.Cell.ToString(),
                                false));
                        }
                        return columns.ToArray();
                    }
                }
            }
        }
    }
}
