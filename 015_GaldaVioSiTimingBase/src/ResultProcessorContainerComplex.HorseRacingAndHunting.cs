/*
 * Scores punches for several game-style formats, each a ResultProcessorBase that runs only when
 * its ProcessorApplies check finds matching course configuration. The processors share the same
 * lifecycle: InitaliseStorage sets up per-result state, and ProcessPunch receives splits in course
 * order, building up state across punches until a triggering control uses it. In horse racing,
 * earlier punches choose a horse, multipliers, nutrition and a bet, and a race punch turns them
 * into an adjusted form, ranks it against virtual horses and awards bonuses. Hunting pairs start
 * and finish punches per hunt number and judges each hunt against a target time. The wall
 * processor keeps wall levels and per-competitor carrying state, and applies waves before each
 * punch.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.GPS;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using System;
using System.Collections.Generic;
using System.Text;

namespace GaldaVio.SiTimingBase
{
public static partial class CalculatedResult
{
    private static partial class ResultProcessorContainerComplex
    {
        #region HorseRacingResultProcessor
        private partial class HorseRacingResultProcessor : ResultProcessorBase
        {
            /// <summary>
            /// State set by punches earlier in the same race cycle is read when a race control is
            /// reached. The settings checks come before the race check, so a control that both
            /// selects something and starts a race uses the new selection.
            /// </summary>
            public override void ProcessPunch(SplitWorking split)
            {
                // Invalid splits neither change the selections nor trigger a race.
                if (!split.Invalid)
                {
                    // A later horse punch before the race replaces the earlier selection.
                    if (split.CourseControl.ComplexScoringConfig.HorseRacingHorseControl != null)
                        horseSelected = split.CourseControl.ComplexScoringConfig.HorseRacingHorseControl.Number;
                    // Overwrites the default multiplier that ResetRace restores after each race.
                    if (split.CourseControl.ComplexScoringConfig.HorseRacingJockeyControl != null)
                        jockeyMultiplier = split.CourseControl.ComplexScoringConfig.HorseRacingJockeyControl.FormMultiplier;
                    if (split.CourseControl.ComplexScoringConfig.HorseRacingTrainerControl != null)
                        trainerMultiplier = split.CourseControl.ComplexScoringConfig.HorseRacingTrainerControl.FormMultiplier;
                    // Duplicates are kept on purpose: each copy adds its form change again and
                    // counts towards guaranteed-win quantities. For example, punching a nutrition
                    // with FormChange 2 twice adds 4 to the form.
                    if (split.CourseControl.ComplexScoringConfig.HorseRacingNutritionControl != null)
                        nutritionCollected.Add(split.CourseControl.ComplexScoringConfig.HorseRacingNutritionControl);
                    // The bet only pays out if a bonus for the finishing place has a Bet entry.
                    if (split.CourseControl.ComplexScoringConfig.HorseRacingBetControl != null)
                        betPlaced = true;
                    if (split.CourseControl.ComplexScoringConfig.HorseRacingRaceControl != null)
                    {
                        // With no horse the race only gets a note, but ResetRace below still runs,
                        // so any jockey, trainer, nutrition or bet punched for this race is
                        // discarded.
                        if (!horseSelected.HasValue)
                        {
                            split.AddNote("No horse selected");
                        }
                        else
                        {
                            // The results of both lookups are used directly, so the selected horse
                            // number and the race number must exist in the settings.
                            var horse = Array.Find(Result.CourseVariant.Course.ComplexScoringConfig.HorseRacingSettings.Horse, delegate(HorseRacingSettingsHorse findHorse) { return findHorse.Number == horseSelected.Value; });
                            var race = Array.Find(Result.CourseVariant.Course.ComplexScoringConfig.HorseRacingSettings.Race, delegate(HorseRacingSettingsRace findRace) { return findRace.Number == split.CourseControl.ComplexScoringConfig.HorseRacingRaceControl.Number; });

                            // Form is built as ((base + nutrition changes) x jockey x trainer) x
                            // race override, and the note mirrors it. Example: Form 10, one
                            // nutrition +2, jockey 1.5, trainer 2 and race override 0.5 give 12 x
                            // 1.5 = 18, x 2 = 36, x 0.5 = 18, noted as "((10 + 2) x 1.5 x 2) x 0.5
                            // = 18" subject to FormFormat.
                            decimal form = horse.Form;
                            StringBuilder formStringBuilder = new StringBuilder();
                            formStringBuilder.Append("((");
                            formStringBuilder.Append(horse.Form);
                            if (horse.Nutrition != null)
                            {
                                // Every collected nutrition is matched against this horse's own
                                // table. A nutrition the horse has no entry for changes nothing.
                                foreach (var nutrition in nutritionCollected)
                                {
                                    foreach (var horseNutrition in horse.Nutrition)
                                    {
                                        if (nutrition.Number == horseNutrition.Number)
                                        {
                                            form += horseNutrition.FormChange;
                                            formStringBuilder.Append(" + ");
                                            formStringBuilder.Append(horseNutrition.FormChange);
                                        }
                                    }
                                }
                            }
                            // A null multiplier means neither a punch nor a default supplied one,
                            // so the form is left unscaled.
                            if (jockeyMultiplier != null)
                            {
                                form = form * jockeyMultiplier.Value;
                                formStringBuilder.Append(") x ");
                                formStringBuilder.Append(jockeyMultiplier);
                            }
                            if (trainerMultiplier != null)
                            {
                                form = form * trainerMultiplier.Value;
                                formStringBuilder.Append(" x ");
                                formStringBuilder.Append(trainerMultiplier);
                            }
                            formStringBuilder.Append(")");
                            // The horse's per-race multiplier is applied after the jockey and
                            // trainer factors, outside the closing parenthesis of the note.
                            if (horse.Race != null)
                            {
                                var raceForHorseOverride = Array.Find(horse.Race, delegate (HorseRacingSettingsHorseRace findRace) { return findRace.Number == split.CourseControl.ComplexScoringConfig.HorseRacingRaceControl.Number; });
                                if (raceForHorseOverride != null)
                                {
                                    form = form * raceForHorseOverride.FormMultiplier;
                                    formStringBuilder.Append(" x ");
                                    formStringBuilder.Append(raceForHorseOverride.FormMultiplier);
                                }
                            }
                            // A race punched twice on one course replaces the earlier entry,
                            // because each race number can hold only one adjusted form.
                            adjustedForm[race.Number] = form;
                            formStringBuilder.Append(" = ");
                            // Uses the same FormFormat as the AdjustedForm export column, so the
                            // note and the export show the same figure.
                            formStringBuilder.Append(form.ToString(Result.CourseVariant.Course.ComplexScoringConfig.HorseRacingSettings.FormFormat));
                            split.AddNote(formStringBuilder.ToString());

                            // Only races with virtual opposition produce a position and place
                            // bonuses. A race with only OtherTeams skips straight to ranking.
                            if (race.VirtualOppostion != null)
                            {
                                bool guaranteedWin = false;

                                // The flag starts true, and any required nutrition collected fewer
                                // times than its Quantity clears it. An empty requirement list
                                // leaves it true. Example: needing 2 of nutrition 5 with one
                                // collected gives 1 < 2, so there is no guarantee.
                                if (race.VirtualOppostion.NutritionToGuaranteeWin != null)
                                {
                                    guaranteedWin = true;
                                    HorseRacingSettingsRaceVirtualOppostionNutritionToGuaranteeWinNutrition[] nutritionsToGuaranteeWin = race.VirtualOppostion.NutritionToGuaranteeWin.Nutrition;
                                    foreach (var nutrition in nutritionsToGuaranteeWin)
                                    {
                                        var collectedCount = 0;
                                        foreach (var collectedNutrition in nutritionCollected)
                                        {
                                            if (collectedNutrition.Number == nutrition.Number)
                                            {
                                                collectedCount++;
                                            }
                                        }
                                        if (collectedCount < nutrition.Quantity)
                                        {
                                            guaranteedWin = false;
                                        }
                                    }

                                    if (guaranteedWin && !String.IsNullOrEmpty(race.VirtualOppostion.NutritionToGuaranteeWin.Note))
                                    {
                                        split.AddNote(race.VirtualOppostion.NutritionToGuaranteeWin.Note);
                                    }
                                }
                                // Our horse carries the guarantee flag, and the virtual horses
                                // never do, so a guaranteed win outranks any virtual form.
                                HorseRacingResult ourHorse = new HorseRacingResult(form, guaranteedWin);

                                List<HorseRacingResult> results = new List<HorseRacingResult>();
                                results.Add(ourHorse);
                                foreach (var horseInRace in race.VirtualOppostion.Horse)
                                {
                                    results.Add(new HorseRacingResult(horseInRace.Form, false));
                                }
                                // ourHorse.Position is only set through SetPosition, so this sort
                                // is what gives it a value for the lines below.
                                new ResultHelper<HorseRacingResult, HorseRacingResultsOptions>(HorseRacingResult.Compare, new HorseRacingResultsOptions()).SortAndSetPositions(results.ToArray());

                                split.AddNote(ourHorse.Position.ToString());

                                // Keyed by race number for export, so a repeated race overwrites
                                // the earlier position.
                                virtualRacePositions[race.Number] = ourHorse.Position;

                                List<ResultDetailBase> raceBonuses = new List<ResultDetailBase>();

                                // Every bonus whose Place equals the finishing ordinal applies,
                                // including several with the same place. The bet part also
                                // requires a bet punched during this race cycle.
                                if (race.VirtualOppostion.Bonus != null)
                                {
                                    foreach (var bonus in race.VirtualOppostion.Bonus)
                                    {
                                        if (bonus.Place == ourHorse.Position.PositionOrdinal)
                                        {
                                            if (bonus.BonusPenaltyTimeOrPoints != null)
                                                raceBonuses.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, split.CourseControl, bonus.BonusPenaltyTimeOrPoints));
                                            if (bonus.Bet != null && betPlaced)
                                            {
                                                split.AddNote("Bet won");
                                                if (bonus.Bet.BonusPenaltyTimeOrPoints != null)
                                                    raceBonuses.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, split.CourseControl, bonus.Bet.BonusPenaltyTimeOrPoints));
                                            }
                                        }
                                    }
                                }

                                // Stored even when no bonus matched, so the export gets a total
                                // for every race that had virtual opposition.
                                virtualRaceBonuses[race.Number] = new ResultDetailTotal(Result, raceBonuses.ToArray());
                            }
                            if (race.OtherTeams != null)
                            {
                                // Ranking against other teams is deferred to the coordinator using
                                // the final adjusted form. The returned component is kept so its
                                // position and bonus can be exported per race.
                                raceRankingComponents[race.Number] = RankingPointsResultComponent.AddToRankingCoordinator(Result, race.OtherTeams.Description, race.OtherTeams.RankingPoints, form);
                                split.AddNote("Ranked later");
                            }
                        }
                        // Runs after every race punch, with or without a horse, so each race needs
                        // its own horse selection.
                        ResetRace();
                    }
                }
            }

            /// <summary>
            /// Clears the per-race selections so nothing punched for one race carries into the
            /// next. Multipliers go back to the course defaults rather than to null.
            /// </summary>
            private void ResetRace()
            {
                horseSelected = null;
                jockeyMultiplier = Result.CourseVariant.Course.ComplexScoringConfig.HorseRacingSettings.DefaultJockeyFormMultiplier;
                trainerMultiplier = Result.CourseVariant.Course.ComplexScoringConfig.HorseRacingSettings.DefaultTrainerFormMultiplier;
                nutritionCollected.Clear();
                betPlaced = false;
            }

            /// <summary>
            /// Appends the same five column groups for every race in settings order. Races the
            /// entry never reached get empty or null values, so each entry has the same column
            /// layout. Column names carry the race number as a suffix.
            /// </summary>
            public override ExportColumn[] ExportColumns(EntryEvent entryEvent, SplitTotal splitTotal)
            {
                List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns(entryEvent, splitTotal));

                foreach (var race in Result.CourseVariant.Course.ComplexScoringConfig.HorseRacingSettings.Race)
                {
                    exportColumns.Add(new ExportColumnString(entryEvent, adjustedForm.ContainsKey(race.Number) ? adjustedForm[race.Number].ToString(Result.CourseVariant.Course.ComplexScoringConfig.HorseRacingSettings.FormFormat) : string.Empty, "AdjustedForm" + race.Number));
                    exportColumns.Add(new ExportColumnPosition(entryEvent, virtualRacePositions.ContainsKey(race.Number) ? virtualRacePositions[race.Number] : null, "RacePosition" + race.Number));
                    exportColumns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entryEvent, virtualRaceBonuses.ContainsKey(race.Number) ? virtualRaceBonuses[race.Number] : null, "RaceBonus" + race.Number));
                    exportColumns.Add(new ExportColumnPosition(entryEvent, raceRankingComponents.ContainsKey(race.Number) ? raceRankingComponents[race.Number].Position : null, "RaceRankingPosition" + race.Number));
                    exportColumns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entryEvent, raceRankingComponents.ContainsKey(race.Number) ? raceRankingComponents[race.Number].Bonus : null, "RaceRankingBonus" + race.Number));
                }

                return exportColumns.ToArray();
            }

            /// <summary>
            /// Carries no settings; it exists only to satisfy the generic ResultHelper and IResult
            /// signatures.
            /// </summary>
            private class HorseRacingResultsOptions : IResultsOptions
            {
                public HorseRacingResultsOptions()
                {
                }
            }

            private class HorseRacingResult : IResult<HorseRacingResultsOptions>
            {
                private decimal adjustedForm;
                private bool guaranteedWin;
                private Position position;

                /// <summary>
                /// Both comparisons are negated, so guaranteed wins sort before others and higher
                /// form sorts before lower. Example: forms 12 and 9 give -(12.CompareTo(9)) = -1,
                /// putting 12 first. compareForEquals does not change the outcome.
                /// </summary>
                public static int Compare(HorseRacingResult x, HorseRacingResult y, HorseRacingResultsOptions resultsOptions, bool compareForEquals)
                {
                    var returnValue = -x.guaranteedWin.CompareTo(y.guaranteedWin);

                    if (returnValue == 0)
                        returnValue = -x.adjustedForm.CompareTo(y.adjustedForm);

                    return returnValue;
                }

                public HorseRacingResult(decimal adjustedForm, bool guaranteedWin)
                {
                    this.adjustedForm = adjustedForm;
                    this.guaranteedWin = guaranteedWin;
                }

                public void SetPosition(Position position, HorseRacingResultsOptions resultsOptions)
                {
                    this.position = position;
                }

                public Position Position
                {
                    get
                    {
                        return position;
                    }
                }

                /// <summary>
                /// No horse is ever excluded, so every entry in the race receives a position.
                /// </summary>
                public bool AreNonCompetitive(HorseRacingResultsOptions resultsOptions)
                {
                    return false;
                }

                public bool NoResult(HorseRacingResultsOptions resultsOptions)
                {
                    return false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Awards a time-band bonus on controls configured for it, judged by the split's finish
        /// time rather than the punch time.
        /// </summary>
        private class BonusControlBasedOnFinishTimeResultProcessor : ResultProcessorBase
        {
            private TimeBandControlResultCompenent timeBandControlResultCompenent;

            public BonusControlBasedOnFinishTimeResultProcessor(SplitWorking.ResultWorking result)
                : base(result)
            {
            }

            /// <summary>
            /// True when at least one control in the variant carries the finish-time bonus
            /// configuration. The controls are rescanned on each read.
            /// </summary>
            public override bool ProcessorApplies
            {
                get
                {
                    foreach (var block in Result.CourseVariant.Controls)
                    {
                        if (block.ComplexScoringConfig.BonusControlBasedOnFinishTime != null)
                            return true;
                    }
                    return false;
                }
            }

            /// <summary>
            /// A fresh component per initialisation keeps no band state from a previous result.
            /// </summary>
            public override void InitaliseStorage()
            {
                timeBandControlResultCompenent = new TimeBandControlResultCompenent();
            }

            public override bool IsInvalid(SplitWorking split)
            {
                return false;
            }

            /// <summary>
            /// Splits without a finish time are skipped, so no band applies to them.
            /// </summary>
            public override void ProcessPunch(SplitWorking split)
            {
                if (!split.Invalid)
                {
                    if (split.CourseControl.ComplexScoringConfig.BonusControlBasedOnFinishTime != null)
                    {
                        if (split.FinishTime != null)
                        {
                            timeBandControlResultCompenent.ProcessPunch(split, split.FinishTime.Value, split.CourseControl.ComplexScoringConfig.BonusControlBasedOnFinishTime.TimeBandControl);
                        }
                    }
                }
            }
        }

        #region HuntingResultProcessor
        /// <summary>
        /// Tracks hunts by hunt number: a start punch records the elapsed time, and the matching
        /// finish punch compares the hunt's duration with a target built from the prey, the
        /// hunter's current weapon and skill, and the number of earlier hunts.
        /// </summary>
        private class HuntingResultProcessor : ResultProcessorBase
        {
            private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
            private TimeLimitBonusOrPenaltyResultComponent timeLimitBonusOrPenaltyResultComponent;

            private string currentWeapon;
            private int currentSkill;
            /// <summary>
            /// The three dictionaries are keyed by prey HuntNumber and hold the open start time,
            /// the last finish time and the count of completed hunts.
            /// </summary>
            private Dictionary<int, TimeSpan?> huntStartTimes;
            private Dictionary<int, TimeSpan?> huntLastFinishTimes;
            private Dictionary<int, int> huntCounts;

            public HuntingResultProcessor(SplitWorking.ResultWorking result)
                : base(result)
            {
            }

            public override bool ProcessorApplies
            {
                get
                {
                    return Result.CourseVariant.Course.ComplexScoringConfig.HuntingSettings != null;
                }
            }

            /// <summary>
            /// Add throws on a repeated key, so HuntNumbers in Prey must be unique. Hunting
            /// controls must use a number listed there, because the dictionary indexers below throw
            /// on unknown keys.
            /// </summary>
            public override void InitaliseStorage()
            {
                bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                timeLimitBonusOrPenaltyResultComponent = new TimeLimitBonusOrPenaltyResultComponent();

                currentWeapon = null;
                currentSkill = 0;
                huntStartTimes = new Dictionary<int, TimeSpan?>();
                huntLastFinishTimes = new Dictionary<int, TimeSpan?>();
                huntCounts = new Dictionary<int, int>();
                foreach (var prey in Result.CourseVariant.Course.ComplexScoringConfig.HuntingSettings.Prey)
                {
                    huntStartTimes.Add(prey.HuntNumber, null);
                    huntLastFinishTimes.Add(prey.HuntNumber, null);
                    huntCounts.Add(prey.HuntNumber, 0);
                }
            }

            public override bool IsInvalid(SplitWorking split)
            {
                return false;
            }

            public override void ProcessPunch(SplitWorking split)
            {
                if (!split.Invalid)
                {
                    // Weapon and skill persist across hunts until another weapon or skill control
                    // is punched. Nothing resets them after a hunt.
                    if (split.CourseControl.ComplexScoringConfig.HuntingWeaponControl != null)
                        currentWeapon = split.CourseControl.ComplexScoringConfig.HuntingWeaponControl.WeaponName;
                    if (split.CourseControl.ComplexScoringConfig.HuntingSkillControl != null)
                        currentSkill = split.CourseControl.ComplexScoringConfig.HuntingSkillControl.Level;
                    // A hunting punch without an elapsed time is ignored entirely and changes no
                    // start or finish state.
                    if (split.CourseControl.ComplexScoringConfig.HuntingControl != null && split.ElapsedAllowForExcluded != null)
                    {
                        if (split.CourseControl.ComplexScoringConfig.HuntingControl.IsStart)
                        {
                            // A second start before a finish keeps the original start time, so the
                            // hunt is timed from the first start.
                            if (huntStartTimes[split.CourseControl.ComplexScoringConfig.HuntingControl.HuntNumber] != null)
                            {
                                split.AddNote("Already started");
                            }
                            else
                            {
                                huntStartTimes[split.CourseControl.ComplexScoringConfig.HuntingControl.HuntNumber] = split.ElapsedAllowForExcluded.Value;
                            }
                        }
                        else
                        {
                            if (huntStartTimes[split.CourseControl.ComplexScoringConfig.HuntingControl.HuntNumber] == null)
                            {
                                split.AddNote("Not started");
                            }
                            else
                            {
                                // Duration uses the elapsed time that allows for excluded time,
                                // the same basis used for the stored start time.
                                var thisHuntTime = split.ElapsedAllowForExcluded.Value - huntStartTimes[split.CourseControl.ComplexScoringConfig.HuntingControl.HuntNumber].Value;
                                split.AddNote("Actual: " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, thisHuntTime));

                                bool huntTooSoon = false;
                                // Compares this hunt's start with the previous finish of the same
                                // hunt number. Example: last finish at 30:00, new start at 32:00
                                // and a minimum of 5:00 give 2:00 < 5:00, so the hunt is too soon.
                                // It gets the note and penalty but no target judgement.
                                if (Result.CourseVariant.Course.ComplexScoringConfig.HuntingSettings.MinTimeBetweenHunts != null)
                                {
                                    if (huntLastFinishTimes[split.CourseControl.ComplexScoringConfig.HuntingControl.HuntNumber] != null)
                                    {
                                        if (huntStartTimes[split.CourseControl.ComplexScoringConfig.HuntingControl.HuntNumber].Value - huntLastFinishTimes[split.CourseControl.ComplexScoringConfig.HuntingControl.HuntNumber].Value < Result.CourseVariant.Course.ComplexScoringConfig.HuntingSettings.MinTimeBetweenHunts.MinTime)
                                        {
                                            if (!String.IsNullOrEmpty(Result.CourseVariant.Course.ComplexScoringConfig.HuntingSettings.MinTimeBetweenHunts.Note))
                                            {
                                                split.AddNote(Result.CourseVariant.Course.ComplexScoringConfig.HuntingSettings.MinTimeBetweenHunts.Note);
                                            }
                                            if (Result.CourseVariant.Course.ComplexScoringConfig.HuntingSettings.MinTimeBetweenHunts.BonusPenaltyTimeOrPoints != null)
                                            {
                                                // No course control is passed because the penalty
                                                // comes from course-wide settings, not from this
                                                // control.
                                                bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, Result.CourseVariant.Course.ComplexScoringConfig.HuntingSettings.MinTimeBetweenHunts.BonusPenaltyTimeOrPoints);
                                            }
                                            huntTooSoon = true;
                                        }
                                    }
                                }

                                if (!huntTooSoon)
                                {
                                    var prey = Array.Find(Result.CourseVariant.Course.ComplexScoringConfig.HuntingSettings.Prey, delegate(HuntingSettingsPrey findPrey) { return findPrey.HuntNumber == split.CourseControl.ComplexScoringConfig.HuntingControl.HuntNumber; });

                                    // Each earlier completed hunt of this prey, including ones
                                    // that were too soon, raises the target by the configured
                                    // increase. Example: FindingTime 60s, increase 30s and two
                                    // earlier hunts give 120s.
                                    TimeSpan target = prey.FindingTime;
                                    for (var i = 0; i < huntCounts[prey.HuntNumber]; i++)
                                    {
                                        target += Result.CourseVariant.Course.ComplexScoringConfig.HuntingSettings.IncreaseInFindingTimePerSubsequentHunt;
                                    }
                                    // Skill above the prey's level applies one multiplier, below
                                    // applies the other, and equal leaves 1. Continuing the
                                    // example, a multiplier of 0.5 turns 120s into 60s.
                                    double huntMultiplie = 1;
                                    if (currentSkill > prey.Skill)
                                    {
                                        huntMultiplie = Result.CourseVariant.Course.ComplexScoringConfig.HuntingSettings.HunterSkillGreaterMultiplier;
                                    }
                                    else if (currentSkill < prey.Skill)
                                    {
                                        huntMultiplie = Result.CourseVariant.Course.ComplexScoringConfig.HuntingSettings.HunterSkillLessMultiplier;
                                    }
                                    // The scaling goes through seconds as a double, and it happens
                                    // before the health time is added, so the weapon part is never
                                    // scaled by skill.
                                    target = TimeSpan.FromSeconds(target.TotalSeconds * huntMultiplie);

                                    // The correct-weapon rate applies only when the prey lists the
                                    // weapon currently held. Before any weapon punch,
                                    // currentWeapon is null.
                                    var healthPerSecond = (Array.Exists(prey.HuntingWeaponControl, delegate(HuntingWeaponControl findWeapon) { return findWeapon.WeaponName == currentWeapon; }) ? Result.CourseVariant.Course.ComplexScoringConfig.HuntingSettings.HealthPerSecondCorrectWeapon : Result.CourseVariant.Course.ComplexScoringConfig.HuntingSettings.HealthPerSecondDefault);
                                    // Health divided by health per second adds the killing time.
                                    // Example: health 100 at 10 per second adds 10s, so the target
                                    // becomes 70s.
                                    target += TimeSpan.FromSeconds((double)prey.Health / (double)healthPerSecond);
                                    split.AddNote("Target: " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, target));

                                    // The time-limit component weighs the actual hunt time against
                                    // the target to decide bonuses or penalties.
                                    timeLimitBonusOrPenaltyResultComponent.ApplyBonusesOrPenalties(split, Result.CourseVariant.Course.ComplexScoringConfig.HuntingSettings.TimeLimitBonusOrPenalty, thisHuntTime, target);
                                }

                                // Closing the hunt here means the next finish needs a new start.
                                // Recording the finish feeds the minimum-gap check, and the count
                                // grows even for a too-soon hunt.
                                huntStartTimes[split.CourseControl.ComplexScoringConfig.HuntingControl.HuntNumber] = null;
                                huntLastFinishTimes[split.CourseControl.ComplexScoringConfig.HuntingControl.HuntNumber] = split.ElapsedAllowForExcluded.Value;
                                huntCounts[split.CourseControl.ComplexScoringConfig.HuntingControl.HuntNumber]++;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region WallResultProcessor
        private partial class WallResultProcessor : ResultProcessorBase
        {
            private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
            /// <summary>
            /// Time of the last wave processed, starting at zero on each initialisation.
            /// </summary>
            private TimeSpan lastWaveAt;
            /// <summary>
            /// Current level per wall name, seeded from each wall's OpeningValue. Add throws on a
            /// repeated wall name.
            /// </summary>
            private Dictionary<String, int> wallLevels;
            /// <summary>
            /// Per-competitor state, with an entry for each punch competitor on the result, so
            /// lookups by competitor need no existence checks.
            /// </summary>
            private Dictionary<PunchCompetitor, List<WallResourceControl>> wallResourcesBeingCarried;
            private Dictionary<PunchCompetitor, CourseControl> lastControlVisited;
            private Dictionary<PunchCompetitor, String> lastResourceLocationVisited;
            /// <summary>
            /// Penalty details grouped by wave time.
            /// </summary>
            private Dictionary<TimeSpan, List<ResultDetailBase>> wavePenalties;

            public WallResultProcessor(SplitWorking.ResultWorking result)
                : base(result)
            {
            }

            public override bool ProcessorApplies
            {
                get
                {
                    return Result.CourseVariant.Course.ComplexScoringConfig.WallSettings != null;
                }
            }

            /// <summary>
            /// Rebuilds all wall and competitor state from the course settings and the result's
            /// competitors, so nothing carries over between initialisations.
            /// </summary>
            public override void InitaliseStorage()
            {
                bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();

                lastWaveAt = TimeSpan.Zero;

                wallLevels = new Dictionary<String, int>();
                foreach (var wall in Result.CourseVariant.Course.ComplexScoringConfig.WallSettings.Wall)
                {
                    wallLevels.Add(wall.WallName, wall.OpeningValue);
                }
                wallResourcesBeingCarried = new Dictionary<PunchCompetitor, List<WallResourceControl>>();
                lastControlVisited = new Dictionary<PunchCompetitor, CourseControl>();
                lastResourceLocationVisited = new Dictionary<PunchCompetitor, String>();
                foreach (var punchCompetitor in Result.PunchCompetitors)
                {
                    wallResourcesBeingCarried.Add(punchCompetitor, new List<WallResourceControl>());
                    lastControlVisited.Add(punchCompetitor, null);
                    lastResourceLocationVisited.Add(punchCompetitor, null);
                }
                wavePenalties = new Dictionary<TimeSpan, List<ResultDetailBase>>();
            }
            
            /// <summary>
            /// The base handling runs first, then waves are applied up to this punch's elapsed time
            /// with the split factory passed on. A punch with no elapsed time triggers no waves.
            /// </summary>
            public override void BeforePunch(TimeSpan? elapsedAllowForExcluded, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
            {
                base.BeforePunch(elapsedAllowForExcluded, createSplitForAdjustment);

                if (elapsedAllowForExcluded != null)
                    ApplyWaves(elapsedAllowForExcluded.Value, createSplitForAdjustment);
            }
        }
        #endregion
    }
}

}
