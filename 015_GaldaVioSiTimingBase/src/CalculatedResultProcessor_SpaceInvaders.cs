/*
 * Part of the Space Invaders result processor. NewGame checks that a difficulty is selected and
 * under its game limit, resets per-game state and calls StartLevel for level 0; StartLevel resets
 * per-level counters and uses GetCurrentLevel to find the invader target for the current
 * difficulty. Completed levels are held as LevelComplete records in levelsComplete, and two later
 * steps read them. AfterAllPunches adds a penalty split for each level-reached check that no
 * completed set satisfies, and records those penalties in levelReachedPenalties. ExportColumns
 * turns crackshot, move, per-level, per-difficulty and level-reached details into export columns.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.SiTimingBase.ManualValue;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            private partial class SpaceIndvadersResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Pairs a power-up control's config with a count of how often it has been used, so
                /// Active can decide from the power-up kind whether it still has effect.
                /// </summary>
                private class PowerUp
                {
                    /// <summary>
                    /// Starts at zero and is raised only by AddUse.
                    /// </summary>
                    private int uses;

                    public PowerUp(SpaceInvadersPowerUpControl config)
                    {
                        this.Config = config;
                    }

                    public SpaceInvadersPowerUpControl Config
                    {
                        get;
                        private set;
                    }

                    public void AddUse()
                    {
                        uses++;
                    }

                    /// <summary>
                    /// Shot power stays active while uses is below NumberUses: with NumberUses 3 it
                    /// is active after 0, 1 or 2 uses and inactive after 3. Shoot-all is active
                    /// only before its first use. Number-invaders, and any other kind, is never
                    /// active.
                    /// </summary>
                    public bool Active()
                    {
                        if (Config.PowerUp.Item is SpaceInvadersPowerUpControlPowerUpShotPower)
                            return uses < (Config.PowerUp.Item as SpaceInvadersPowerUpControlPowerUpShotPower).NumberUses;
                        else if (Config.PowerUp.Item is SpaceInvadersPowerUpControlPowerUpNumberInvaders)
                            return false;
                        else if (Config.PowerUp.Item is SpaceInvadersPowerUpControlPowerUpShootAll)
                            return uses == 0;
                        return false;
                    }
                }

                /// <summary>
                /// The base step runs first. A check passes when at least one of its
                /// difficulty-and-level sets has every listed pair present in levelsComplete,
                /// meeting that set's faster-each-level rule where it asks for one. Each failing
                /// check gets its own "Level Reached" adjustment split.
                /// </summary>
                public override void AfterAllPunches(CalculatedResult.GetSplitTotalDelegate getSplitTotal, CalculatedResult.CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    // A null list means no level-reached checks are configured, so nothing is
                    // added.
                    if (Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.LevelReachedCheck != null)
                        foreach (SpaceInvadersSettingsLevelReachedCheck levelReachedCheck in Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.LevelReachedCheck)
                        {
                            bool ok = false;
                            foreach (SpaceInvadersSettingsLevelReachedCheckDifficultyAndLevelSet difficultyAndLevel in levelReachedCheck.DifficultyAndLevelSet)
                            {
                                // Stays true unless a listed pair is missing, so a set with no
                                // pairs counts as matched.
                                bool matchForCheck = true;
                                foreach (SpaceInvadersDifficultyAndLevel find in difficultyAndLevel.SpaceInvadersDifficultyAndLevel)
                                    if (!levelsComplete.Exists((findLevelComplete) 
                                        => findLevelComplete.DifficultyName == find.DifficultyName 
                                        && findLevelComplete.LevelName == find.LevelName
                                        && findLevelComplete.CheckMustHaveDoneEachLevelFaster(difficultyAndLevel.MustHaveDoneEachLevelFaster)))
                                    {
                                        matchForCheck = false;
                                        break;
                                    }
                                // The sets are alternatives: the first set that fully matches
                                // satisfies the check and the rest are skipped.
                                if (matchForCheck)
                                {
                                    ok = true;
                                    break;
                                }
                            }

                            if (!ok)
                                createSplitForAdjustment.Invoke(Result, "Level Reached", false, (split) =>
                                    {
                                        split.AddNote(levelReachedCheck.Note);
                                        // Only failing checks that have a bonus or penalty
                                        // configured are stored, keyed by the check; ExportColumns
                                        // later makes columns from these entries.
                                        if (levelReachedCheck.BonusPenaltyTimeOrPoints != null)
                                            levelReachedPenalties[levelReachedCheck] = bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, levelReachedCheck.BonusPenaltyTimeOrPoints, null);
                                    });
                        }
                }

                /// <summary>
                /// Columns are added after the base columns in this order: crackshot, move, one per
                /// level and difficulty pair in config order, one total per difficulty, and one per
                /// stored level-reached penalty.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entryEvent, SplitTotal splitTotal)
                {
                    List<ExportColumn> response = new List<ExportColumn>(base.ExportColumns(entryEvent, splitTotal));

                    response.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entryEvent, new ResultDetailTotal(Result, crackshotBonuses.ToArray()), "Space Invaders Crackshot", false));
                    response.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entryEvent, new ResultDetailTotal(Result, movePointPenalties.ToArray()), "Space Invaders Move", false));
                    // Gathers bonuses across all levels so that each difficulty name gets a single
                    // total column.
                    Dictionary<string, List<ResultDetailBase>> byDifficulty = new Dictionary<string, List<ResultDetailBase>>();
                    foreach (SpaceInvadersSettingsLevel level in Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.Level)
                        foreach (SpaceInvadersSettingsLevelDifficulty difficulty in level.Difficulty)
                        {
                            // A level completed several times, for example in separate games, adds
                            // one bonus for each completion; completions without a bonus are
                            // skipped.
                            List<ResultDetailBase> results = new List<ResultDetailBase>();
                            foreach (LevelComplete levelComplete in levelsComplete.FindAll((findLevelComplete) => findLevelComplete.DifficultyName == difficulty.DifficultyName && findLevelComplete.LevelName == level.LevelName))
                                if (levelComplete.Bonus != null)
                                    results.Add(levelComplete.Bonus);

                            // The column prefix joins the names, e.g. difficulty "Hard" and level
                            // "L2" give "Space Invaders Hard L2".
                            response.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entryEvent, new ResultDetailTotal(Result, results.ToArray()), "Space Invaders " + difficulty.DifficultyName + " " + level.LevelName, false));

                            if (!byDifficulty.ContainsKey(difficulty.DifficultyName))
                                byDifficulty.Add(difficulty.DifficultyName, new List<ResultDetailBase>());
                            byDifficulty[difficulty.DifficultyName].AddRange(results);
                        }

                    foreach (string difficultyName in byDifficulty.Keys)
                        response.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entryEvent, new ResultDetailTotal(Result, byDifficulty[difficultyName].ToArray()), "Space Invaders " + difficultyName, false));

                    // Each column uses the check's Note as its prefix.
                    foreach (SpaceInvadersSettingsLevelReachedCheck levelReached in this.levelReachedPenalties.Keys)
                        response.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entryEvent, this.levelReachedPenalties[levelReached], levelReached.Note, false));

                    return response.ToArray();
                }

                /// <summary>
                /// Refused games, with no difficulty or over the limit, only add a note and leave
                /// the game count and all state unchanged.
                /// </summary>
                private void NewGame(CalculatedResult.SplitWorking split)
                {
                    if (string.IsNullOrEmpty(difficulty))
                    {
                        split.AddNote("Not selected difficulty!");
                        return;
                    }

                    if (!difficultyToNumberGamesStarted.ContainsKey(difficulty))
                        difficultyToNumberGamesStarted.Add(difficulty, 0);
                    // With MaxiumumNumberNewGamesPerDifficulty 2, a third game on the same
                    // difficulty finds the count at 2 and is refused.
                    if (difficultyToNumberGamesStarted[difficulty] >= Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.MaxiumumNumberNewGamesPerDifficulty)
                    {
                        split.AddNote("Too many new games");
                        return;
                    }
                    difficultyToNumberGamesStarted[difficulty]++;

                    // Clears the previous game's move history, power-up, crackshot timer and
                    // faster-each-level flag, so that none of them carries into the new game; the
                    // flag starts true.
                    movePointsVisitedRecently.Clear();
                    powerUpInUse = null;
                    crackshotStartTime = null;
                    doneEachLevelFaster = true;

                    // Level 0 is the first entry of the SpaceInvadersSettings.Level array.
                    StartLevel(split, 0, TimeSpan.MaxValue);
                }

                /// <summary>
                /// The level start time is the split's latest punch time (MinOrMax.Max), or zero
                /// when the split has no punch time. levelPtr is set first because GetCurrentLevel
                /// and the start note both index by it.
                /// </summary>
                private void StartLevel(SplitWorking split, int levelPtr, TimeSpan levelEndTime)
                {
                    this.levelPtr = levelPtr;
                    levelInvadersShot = 0;
                    movesSinceLastShot = 0;
                    if (split.PunchTime().HasValue)
                        levelStartTime = split.PunchTime(CalculatedResult.MinOrMax.Max).Value;
                    else
                        levelStartTime = TimeSpan.Zero;
                    this.levelEndTime = levelEndTime;
                    shootPointsVisitedLevel.Clear();

                    invadersRequiredLevel = GetCurrentLevel().Invaders;
                    // Writes a note such as "Hard L2 Start", followed by the target note.
                    split.AddNote(difficulty + " " + Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.Level[this.levelPtr.Value].LevelName + " Start");
                    AddTargetNote(split);
                }

                /// <summary>
                /// Finds the entry for the selected difficulty in the level at levelPtr; Array.Find
                /// returns null when no entry has that name. levelPtr must already have a value.
                /// </summary>
                private SpaceInvadersSettingsLevelDifficulty GetCurrentLevel()
                {
                    return Array.Find<SpaceInvadersSettingsLevelDifficulty>(Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.Level[levelPtr.Value].Difficulty, (SpaceInvadersSettingsLevelDifficulty findDifficulty) => findDifficulty.DifficultyName == difficulty);
                }

                /// <summary>
                /// Writes a note such as "Target 20" from invadersRequiredLevel.
                /// </summary>
                private void AddTargetNote(SplitWorking split)
                {
                    split.AddNote("Target " + invadersRequiredLevel.ToString());
                }

                /// <summary>
                /// Holds, after construction, one completed level for one difficulty: whether every
                /// level so far was done faster, and the bonus detail, which may be null.
                /// </summary>
                private class LevelComplete
                {
                    public LevelComplete(string difficultyName, string levelName, bool doneEachLevelFaster, ResultDetailBase bonus)
                    {
                        this.DifficultyName = difficultyName;
                        this.LevelName = levelName;
                        this.DoneEachLevelFaster = doneEachLevelFaster;
                        this.Bonus = bonus;
                    }

                    public string DifficultyName
                    {
                        get;
                        private set;
                    }

                    public string LevelName
                    {
                        get;
                        private set;
                    }

                    public bool DoneEachLevelFaster
                    {
                        get;
                        private set;
                    }

                    public ResultDetailBase Bonus
                    {
                        get;
                        private set;
                    }

                    /// <summary>
                    /// When the check does not require it, any completion matches; otherwise only
                    /// completions flagged DoneEachLevelFaster match.
                    /// </summary>
                    public bool CheckMustHaveDoneEachLevelFaster(bool mustHaveDoneEachLevelFaster)
                    {
                        if (!mustHaveDoneEachLevelFaster)
                            return true;
                        return this.DoneEachLevelFaster;
                    }
                }
            }
        }
    }
}
