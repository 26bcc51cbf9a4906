/*
 * Scores a Space Invaders style course from each competitor's punches in order. Move controls
 * build up the moves a shot needs and start the crackshot timer. Shoot controls add invaders shot
 * to the current level's total, and finishing a level moves play to the next level or ends the
 * game as won. Difficulty, new-game and power-up controls change the game state that later shots
 * read. InitaliseStorage resets all per-result fields. IsInvalid then runs the revisit and
 * not-moved checks, and ProcessPunch applies valid splits, so both share the move window, shot
 * counters and penalty lists.
 */
using System.Collections.Generic;
using System;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            private partial class SpaceIndvadersResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Turns the BonusPenaltyTimeOrPoints settings into ResultDetailBase entries for
                /// move-control revisits, crackshots and level completion.
                /// </summary>
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;

                private string difficulty;
                /// <summary>
                /// Index into SpaceInvadersSettings.Level for the level being played; null means no
                /// game is running, and the power-up and shoot steps then only note "Game over".
                /// </summary>
                private int? levelPtr;
                /// <summary>
                /// Invaders needed to finish the current level; a NumberInvaders power-up lowers
                /// it, and the shoot step compares levelInvadersShot against it.
                /// </summary>
                private int invadersRequiredLevel;
                private int levelInvadersShot;
                /// <summary>
                /// Counts valid move punches since the last valid shoot punch; IsInvalid compares
                /// it with MovesRequiredBeforeShot.
                /// </summary>
                private int movesSinceLastShot;
                private TimeSpan levelStartTime;
                private TimeSpan levelEndTime;
                private List<CourseControl> shootPointsVisitedLevel;
                /// <summary>
                /// Sliding window of the most recently visited move controls, kept to at most
                /// NumberOtherMoveControlsBeforeRevisit entries, used by IsInvalid to detect a move
                /// control revisited too soon.
                /// </summary>
                private Queue<CourseControl> movePointsVisitedRecently;
                /// <summary>
                /// Earliest punch time of the first move since the last shoot punch; a shot within
                /// CrackshotBonus.TimeLimit of it counts as a crackshot.
                /// </summary>
                private TimeSpan? crackshotStartTime;
                /// <summary>
                /// Stays true until one level is finished at or after its levelEndTime, and then
                /// stays false for the rest of the processing, choosing between the
                /// AllLevelsDoneFaster and AnyLevelDoneSlower settings.
                /// </summary>
                private bool doneEachLevelFaster;
                /// <summary>
                /// Counts every crackshot, including those past MaximumNumber, and supplies the
                /// number shown in the crackshot note.
                /// </summary>
                private int crackshotCount;
                private PowerUp powerUpInUse;
                private List<ResultDetailBase> crackshotBonuses;
                private List<ResultDetailBase> movePointPenalties;
                private List<LevelComplete> levelsComplete;
                private Dictionary<string, int> difficultyToNumberGamesStarted;
                /// <summary>
                /// Holds one entry per configured level-reached check, keyed by the check itself.
                /// </summary>
                private Dictionary<ComplexScoringConfig.SpaceInvadersSettingsLevelReachedCheck, ResultDetailBase> levelReachedPenalties;

                public SpaceIndvadersResultProcessor(SplitWorking.ResultWorking result) : base(result)
                {
                }

                /// <summary>
                /// Other members read SpaceInvadersSettings without a null check, so they depend on
                /// this property being true.
                /// </summary>
                public override bool ProcessorApplies { get { return (Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings != null); } }

                public override void InitaliseStorage()
                {
                    bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();

                    difficulty = null;
                    levelPtr = null;
                    // int.MaxValue keeps the completion test in the shoot step false until another
                    // target is assigned; the percentage cut in the power-up step is done in
                    // decimal, so it cannot overflow int even from this value.
                    invadersRequiredLevel = int.MaxValue;
                    shootPointsVisitedLevel = new List<CourseControl>();
                    movePointsVisitedRecently = new Queue<CourseControl>();
                    crackshotStartTime = null;
                    doneEachLevelFaster = true;
                    crackshotCount = 0;
                    powerUpInUse = null;
                    crackshotBonuses = new List<ResultDetailBase>();
                    movePointPenalties = new List<ResultDetailBase>();
                    levelsComplete = new List<LevelComplete>();
                    difficultyToNumberGamesStarted = new Dictionary<string, int>();
                    levelReachedPenalties = new Dictionary<ComplexScoringConfig.SpaceInvadersSettingsLevelReachedCheck, ResultDetailBase>();
                    // LevelReachedCheck is optional, so with none configured the dictionary stays
                    // empty.
                    if (Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.LevelReachedCheck != null)
                    {
                        foreach (ComplexScoringConfig.SpaceInvadersSettingsLevelReachedCheck levelReachedCheck in Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.LevelReachedCheck)
                        {
                            // Every check starts with a null penalty so that each key already
                            // exists before any later lookup.
                            levelReachedPenalties.Add(levelReachedCheck, null);
                        }
                    }
                }

                /// <summary>
                /// Besides deciding validity, this changes state: it updates the move window and
                /// may add a move-revisit penalty, so each call counts as a visit.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    bool invalid = false;
                    // Move revisit
                    if (split.CourseControl.ComplexScoringConfig.SpaceInvadersMoveControl != null && Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.MoveControlRevisits != null)
                    {
                        // Example with NumberOtherMoveControlsBeforeRevisit = 2 and visits A, B,
                        // A: the window is [A, B] when A comes back, so that visit is a revisit.
                        if (movePointsVisitedRecently.Contains(split.CourseControl))
                        {
                            if (Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.MoveControlRevisits.PunchInvalid)
                            {
                                invalid = true;
                            }
                            if (Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.MoveControlRevisits.BonusPenaltyTimeOrPoints != null)
                            {
                                movePointPenalties.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.MoveControlRevisits.BonusPenaltyTimeOrPoints));
                            }
                        }
                        // The oldest entry is dropped before the new one is added; in the example
                        // [A, B] becomes [B, A].
                        if (movePointsVisitedRecently.Count >= Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.MoveControlRevisits.NumberOtherMoveControlsBeforeRevisit)
                        {
                            movePointsVisitedRecently.Dequeue();
                        }
                        movePointsVisitedRecently.Enqueue(split.CourseControl);
                    }
                    // And shoot without moving
                    if (split.CourseControl.ComplexScoringConfig.SpaceInvadersShootControl != null)
                    {
                        // shootPointsVisitedLevel is filled by ProcessPunch only when this setting
                        // is on, so with the setting off the list stays empty.
                        if (Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.InvalidRevisitShootPointSameLevel && shootPointsVisitedLevel.Contains(split.CourseControl))
                        {
                            split.AddNote("Revisit");
                            invalid = true;
                        }
                        // Example with MovesRequiredBeforeShot = 2: one valid move followed by a
                        // shoot leaves the counter at 1, so the shot is invalid.
                        if (movesSinceLastShot < Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.MovesRequiredBeforeShot)
                        {
                            split.AddNote("Not moved");
                            invalid = true;
                        }
                    }
                    return (invalid);
                }

                public override void ProcessPunch(SplitWorking split)
                {
                    // Invalid splits skip all game logic, so they neither count as moves, nor
                    // reset the move counter or crackshot timer, nor score.
                    if (!split.Invalid)
                    {
                        // Difficulty and new game
                        if (split.CourseControl.ComplexScoringConfig.SpaceInvadersDifficultyControl != null)
                        {
                            // A difficulty control both chooses the difficulty and restarts the
                            // game.
                            difficulty = split.CourseControl.ComplexScoringConfig.SpaceInvadersDifficultyControl.DifficultyName;
                            NewGame(split);
                        }
                        if (split.CourseControl.ComplexScoringConfig.SpaceInvadersNewGameControl != null)
                        {
                            // A new-game control restarts the game with whatever difficulty is
                            // already chosen.
                            NewGame(split);
                        }
                        // Power up
                        if (split.CourseControl.ComplexScoringConfig.SpaceInvadersPowerUpControl != null)
                        {
                            if (!levelPtr.HasValue)
                            {
                                split.AddNote("Game over");
                            }
                            else
                            {
                                // A new power-up replaces any earlier one.
                                powerUpInUse = new PowerUp(split.CourseControl.ComplexScoringConfig.SpaceInvadersPowerUpControl);
                                split.AddNote(split.CourseControl.ComplexScoringConfig.SpaceInvadersPowerUpControl.Name);
                                if (powerUpInUse.Config.PowerUp.Item is ComplexScoringConfig.SpaceInvadersPowerUpControlPowerUpNumberInvaders)
                                {
                                    // Example: 45 invaders required and a 10% decrease gives
                                    // ceil(4.5) = 5, so 40 remain required.
                                    invadersRequiredLevel -= (int)Math.Ceiling((decimal)invadersRequiredLevel
                                                                               * (powerUpInUse.Config.PowerUp.Item as ComplexScoringConfig.SpaceInvadersPowerUpControlPowerUpNumberInvaders).PercentageDecrease
                                                                               / 100);
                                    AddTargetNote(split);
                                }
                            }
                        }
                        // Move
                        if (split.CourseControl.ComplexScoringConfig.SpaceInvadersMoveControl != null)
                        {
                            // Default difficulty
                            if (string.IsNullOrEmpty(difficulty) && !string.IsNullOrEmpty(split.CourseControl.ComplexScoringConfig.SpaceInvadersMoveControl.DefaultDifficulty))
                            {
                                // If no difficulty has been chosen, a move control's
                                // DefaultDifficulty starts a game, so a competitor who skips the
                                // difficulty control can still play.
                                difficulty = split.CourseControl.ComplexScoringConfig.SpaceInvadersMoveControl.DefaultDifficulty;
                                NewGame(split);
                            }
                            movesSinceLastShot += 1;
                            // The earliest punch time on the move split starts the crackshot
                            // window, and later moves keep it until the next shoot punch.
                            TimeSpan? time = split.PunchTime(MinOrMax.Min);
                            if (time.HasValue && !crackshotStartTime.HasValue)
                            {
                                crackshotStartTime = time;
                            }
                        }
                        // Shoot
                        if (split.CourseControl.ComplexScoringConfig.SpaceInvadersShootControl != null)
                        {
                            // A shot before any difficulty is chosen scores nothing, but it still
                            // resets the move counter and crackshot timer at the end of this
                            // block.
                            if (string.IsNullOrEmpty(difficulty))
                            {
                                split.AddNote("Not selected difficulty!");
                            }
                            else
                            {
                                // The latest punch time on the split is used for crackshot timing,
                                // level times and the next level's start.
                                TimeSpan? punchTime = split.PunchTime(MinOrMax.Max);
                                if (punchTime.HasValue)
                                {
                                    if (!levelPtr.HasValue)
                                    {
                                        split.AddNote("Game over");
                                    }
                                    else
                                    {
                                        if (Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.InvalidRevisitShootPointSameLevel)
                                        {
                                            // A shoot control is recorded only when a shot scores;
                                            // a revisit to it on this level is then caught by
                                            // IsInvalid.
                                            shootPointsVisitedLevel.Add(split.CourseControl);
                                        }
                                        // Crackshot bonus
                                        if (Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.CrackshotBonus != null
                                           && crackshotStartTime.HasValue && (punchTime.Value - crackshotStartTime.Value) <= Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.CrackshotBonus.TimeLimit)
                                        {
                                            crackshotCount++;
                                            // Example with MaximumNumber = 3: the fourth crackshot
                                            // still raises crackshotCount but gets no note and no
                                            // bonus.
                                            if (!Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.CrackshotBonus.MaximumNumber.HasValue
                                                || Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.CrackshotBonus.MaximumNumber.Value >= crackshotCount)
                                            {
                                                string crackshotNote = crackshotCount.ToString();
                                                if (!string.IsNullOrEmpty(Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.CrackshotBonus.Note))
                                                {
                                                    crackshotNote += " " + Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.CrackshotBonus.Note;
                                                }
                                                split.AddNote(crackshotNote);
                                                if (Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.CrackshotBonus.BonusPenaltyTimeOrPoints != null)
                                                {
                                                    crackshotBonuses.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.CrackshotBonus.BonusPenaltyTimeOrPoints));
                                                }
                                            }
                                        }
                                        // Work out shot strength
                                        ComplexScoringConfig.SpaceInvadersSettingsLevelDifficulty levelAndDifficulty = GetCurrentLevel();
                                        // The shot strength is this shoot control's InvadersShot
                                        // entry for the current difficulty.
                                        int shot = Array.Find(split.CourseControl.ComplexScoringConfig.SpaceInvadersShootControl.InvadersShot, (findDifficulty) => (findDifficulty.DifficultyName == difficulty)).Number;
                                        if (powerUpInUse != null && powerUpInUse.Active())
                                        {
                                            bool cannotUse = false;
                                            // Can power up be used
                                            if (powerUpInUse.Config.CannotUse != null)
                                            {
                                                foreach (ComplexScoringConfig.SpaceInvadersDifficultyAndLevel difficultyAndLevel in powerUpInUse.Config.CannotUse)
                                                {
                                                    // A power-up listed as CannotUse for this difficulty
                                                    // and level name leaves the base shot unchanged and
                                                    // is not counted as used.
                                                    if (difficultyAndLevel.DifficultyName == difficulty && difficultyAndLevel.LevelName == Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.Level[levelPtr.Value].LevelName)
                                                    {
                                                        split.AddNote("Cannot use");
                                                        cannotUse = true;
                                                        break;
                                                    }
                                                }
                                            }
                                            if (!cannotUse)
                                            {
                                                if (powerUpInUse.Config.PowerUp.Item is ComplexScoringConfig.SpaceInvadersPowerUpControlPowerUpShotPower)
                                                {
                                                    // Example: a base shot of 3 with a 50% increase adds
                                                    // ceil(1.5) = 2, giving 5.
                                                    shot += (int)Math.Ceiling((decimal)shot * (powerUpInUse.Config.PowerUp.Item as ComplexScoringConfig.SpaceInvadersPowerUpControlPowerUpShotPower).PercentageIncrease / 100);
                                                }
                                                if (powerUpInUse.Config.PowerUp.Item is ComplexScoringConfig.SpaceInvadersPowerUpControlPowerUpShootAll)
                                                {
                                                    // Shoot-all sets the shot to exactly the invaders
                                                    // still needed, so the level finishes on this punch.
                                                    shot = invadersRequiredLevel - levelInvadersShot;
                                                }
                                                powerUpInUse.AddUse();
                                            }
                                        }
                                        split.AddNote("Shot " + shot.ToString());
                                        // Shots add up across all shoot punches of the level until
                                        // the required total is reached.
                                        levelInvadersShot += shot;
                                        split.AddNote("Total " + levelInvadersShot.ToString());
                                        // Have you killed enough invaders yet?
                                        if (invadersRequiredLevel <= levelInvadersShot)
                                        {
                                            // Level time runs from levelStartTime to this shot's
                                            // latest punch time.
                                            split.AddNote("Level Time: " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, punchTime.Value - levelStartTime));
                                            // The check is made only while the latch is still
                                            // true, so "Slower" is noted once, at the first slow
                                            // level.
                                            if (doneEachLevelFaster && punchTime.Value >= levelEndTime)
                                            {
                                                doneEachLevelFaster = false;
                                                split.AddNote("Slower");
                                            }
                                            // penalty stays null when the chosen setting has no
                                            // BonusPenaltyTimeOrPoints, and levelsComplete still
                                            // records the level with it.
                                            ResultDetailBase penalty = null;
                                            if (doneEachLevelFaster)
                                            {
                                                if (levelAndDifficulty.AllLevelsDoneFaster.BonusPenaltyTimeOrPoints != null)
                                                {
                                                    penalty = bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, levelAndDifficulty.AllLevelsDoneFaster.BonusPenaltyTimeOrPoints);
                                                }
                                            }
                                            else
                                            {
                                                if (levelAndDifficulty.AnyLevelDoneSlower.BonusPenaltyTimeOrPoints != null)
                                                {
                                                    penalty = bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, levelAndDifficulty.AnyLevelDoneSlower.BonusPenaltyTimeOrPoints);
                                                }
                                            }
                                            // The level name is read before levelPtr moves on, so
                                            // the record names the level just finished.
                                            levelsComplete.Add(new LevelComplete(levelAndDifficulty.DifficultyName,
                                                                       Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.Level[levelPtr.Value].LevelName,
                                                                       doneEachLevelFaster,
                                                                       penalty));
                                            // Example with three levels: finishing index 1 starts
                                            // index 2, and finishing index 2 wins the game.
                                            if (Result.CourseVariant.Course.ComplexScoringConfig.SpaceInvadersSettings.Level.Length > levelPtr.Value + 1)
                                            {
                                                StartLevel(split, levelPtr.Value + 1, (punchTime.Value + punchTime.Value) - levelStartTime);
                                            }
                                            else
                                            {
                                                split.AddNote(difficulty + " game won");
                                                // Clearing levelPtr ends the game, so later shots
                                                // and power-ups only note "Game over" until a new
                                                // game starts.
                                                levelPtr = null;
                                            }
                                        }
                                    }
                                }
                            }

                            // Crackshot only between move points if invaders are on different levels every time!
                            crackshotStartTime = null;
                            // Both counters are reset after every valid shoot punch, whether or
                            // not the shot scored.
                            movesSinceLastShot = 0;
                        }
                    }
                }
            }
        }
    }
}
