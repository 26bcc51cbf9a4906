/*
 * Scores a murder-solving course in which clue controls, accusations, warrants, a police
 * headquarters and murderer controls move each numbered murder through the MurderStatus stages.
 * IsInvalid screens clue-control punches, noting rule breaches and adding configured penalties to
 * the Cluedo penalty list. ProcessPunch then, for punches not flagged invalid, updates shared
 * per-murder state: statuses, attempt counts, visited clue controls, start times, the set of
 * current murders and a chief-inspector flag armed at headquarters. Accusations, warrants,
 * headquarters and arrests check the punching card against the chief inspector. ExportColumns
 * reports the penalty total and, for each murder from 1 to NumMurders, its bonus total and speed
 * bonus.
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
            private partial class CluedoResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Outcome of checking a clue-control punch against the team's murders; every value
                /// except OK is acted on in IsInvalid.
                /// </summary>
                private enum ClueCollectionStatus
                {
                    OK,
                    NotStartedAnyMurders,
                    TooManyMurders,
                    IncorrectMurder,
                    PreviouslyStartedMurder
                }
                /// <summary>
                /// Progress of one murder; ProcessPunch only moves it forward, from Started to
                /// CollectedAllClues, then Warrant, then Arrested.
                /// </summary>
                private enum MurderStatus
                {
                    NotStarted,
                    Started,
                    CollectedAllClues,
                    Warrant,
                    Arrested
                }

                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    bool invalid = false;
                    // Checked only for clue controls where PunchCountNotChiefInspector is at least
                    // 1; that count must also reach the control's NumberToPunch, so NumberToPunch
                    // 3 with a count of 2 is invalid with the note "3 to dip".
                    if (punch.Control.ComplexScoringConfig.CluedoControl != null && PunchCountNotChiefInspector(punch.CardNumbersPunched) >= 1)
                    {
                        if (PunchCountNotChiefInspector(punch.CardNumbersPunched) < punch.Control.ComplexScoringConfig.CluedoControl.NumberToPunch)
                        {
                            line.AddNote(punch.Control.ComplexScoringConfig.CluedoControl.NumberToPunch.ToString() + " to dip");
                            invalid = true;
                        }
                        else
                        {
                            // Each non-OK status adds a note; for the first three, the course
                            // settings decide whether the punch becomes invalid and whether a
                            // penalty is recorded, while a previously started murder always
                            // invalidates the punch and OK adds nothing.
                            switch (GetClueCollectionStatus(punch))
                            {
                                case ClueCollectionStatus.NotStartedAnyMurders:
                                    line.AddNote("Not started a " + this.Result.course.ComplexScoringConfig.CluedoSettings.MurderName);
                                    if (this.Result.course.ComplexScoringConfig.CluedoSettings.NotStartedAnyMurders.CluedoPenalty.PunchInvalid)
                                    {
                                        invalid = true;
                                    }
                                    if (this.Result.course.ComplexScoringConfig.CluedoSettings.NotStartedAnyMurders.CluedoPenalty.BonusPenaltyTimeOrPoints != null)
                                    {
                                        // The penalty is recorded whether or not the same setting
                                        // also makes the punch invalid.
                                        penalties.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(
                                            this.Result,
                                            line,
                                            null,
                                            this.Result.course.ComplexScoringConfig.CluedoSettings.NotStartedAnyMurders.CluedoPenalty.BonusPenaltyTimeOrPoints));
                                    }
                                    break;

                                case ClueCollectionStatus.IncorrectMurder:
                                    line.AddNote("Incorrect " + this.Result.course.ComplexScoringConfig.CluedoSettings.MurderName);
                                    if (this.Result.course.ComplexScoringConfig.CluedoSettings.IncorrectMurder.CluedoPenalty.PunchInvalid)
                                    {
                                        invalid = true;
                                    }
                                    if (this.Result.course.ComplexScoringConfig.CluedoSettings.IncorrectMurder.CluedoPenalty.BonusPenaltyTimeOrPoints != null)
                                    {
                                        penalties.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(
                                            this.Result,
                                            line,
                                            null,
                                            this.Result.course.ComplexScoringConfig.CluedoSettings.IncorrectMurder.CluedoPenalty.BonusPenaltyTimeOrPoints));
                                    }
                                    break;

                                case ClueCollectionStatus.TooManyMurders:
                                    line.AddNote("More than " + this.Result.course.ComplexScoringConfig.CluedoSettings.MaxConcurrentMurders.ToString() + " cases active simultaneously");
                                    if (this.Result.course.ComplexScoringConfig.CluedoSettings.TooManyMurders.CluedoPenalty.PunchInvalid)
                                    {
                                        invalid = true;
                                    }
                                    if (this.Result.course.ComplexScoringConfig.CluedoSettings.TooManyMurders.CluedoPenalty.BonusPenaltyTimeOrPoints != null)
                                    {
                                        penalties.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(
                                            this.Result,
                                            line,
                                            null,
                                            this.Result.course.ComplexScoringConfig.CluedoSettings.TooManyMurders.CluedoPenalty.BonusPenaltyTimeOrPoints));
                                    }
                                    break;

                                case ClueCollectionStatus.PreviouslyStartedMurder:
                                    line.AddNote("Already attempted");
                                    invalid = true;
                                    break;
                            }
                        }
                    }
                    return invalid;
                }

                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (!invalid)
                    {
                        // An accusation counts only if SetChiefInspectorCardNo accepts the first
                        // card punched; each accepted one raises the murder's attempt count, which
                        // later selects the warrant's range bonus.
                        if (punch.Control.ComplexScoringConfig.CluedoAccuse != null)
                        {
                            if (!SetChiefInspectorCardNo(punch.CardNumbersPunched[0]))
                            {
                                line.AddNote("Not " + this.Result.course.ComplexScoringConfig.CluedoSettings.ChiefInspectorName);
                            }
                            else
                            {
                                murderAttemptCounts[punch.Control.ComplexScoringConfig.CluedoAccuse.MurderNumber]++;
                            }
                        }

                        if (punch.Control.ComplexScoringConfig.CluedoWarrant != null)
                        {
                            if (!SetChiefInspectorCardNo(punch.CardNumbersPunched[0]))
                            {
                                line.AddNote("Not " + this.Result.course.ComplexScoringConfig.CluedoSettings.ChiefInspectorName);
                            }
                            else
                            {
                                // With WarrantMustBeWhileCurrent set, the murder must still be in
                                // the current set, so one closed at its close control or cleared
                                // at headquarters cannot get a warrant.
                                if (this.Result.course.ComplexScoringConfig.CluedoSettings.WarrantMustBeWhileCurrent && !currentMurders.Contains(punch.Control.ComplexScoringConfig.CluedoWarrant.MurderNumber))
                                {
                                    line.AddNote("Not current " + this.Result.course.ComplexScoringConfig.CluedoSettings.MurderName);
                                }
                                else
                                {
                                    switch (murderStatuses[punch.Control.ComplexScoringConfig.CluedoWarrant.MurderNumber])
                                    {
                                        case MurderStatus.Warrant:
                                        case MurderStatus.Arrested:
                                            line.AddNote("Already issued");
                                            break;

                                        case MurderStatus.NotStarted:
                                        case MurderStatus.Started:
                                            line.AddNote("Not collected all clues");
                                            break;

                                        // Only a murder with all clues collected gets a warrant;
                                        // an attempt count of 0 is raised to 1 so a warrant
                                        // without accusations counts as the first attempt, while
                                        // two earlier accusations give count 2 for the range
                                        // lookup.
                                        case MurderStatus.CollectedAllClues:
                                            murderStatuses[punch.Control.ComplexScoringConfig.CluedoWarrant.MurderNumber] = MurderStatus.Warrant;
                                            if (murderAttemptCounts[punch.Control.ComplexScoringConfig.CluedoWarrant.MurderNumber] == 0)
                                            {
                                                murderAttemptCounts[punch.Control.ComplexScoringConfig.CluedoWarrant.MurderNumber]++;
                                            }
                                            if (punch.Control.ComplexScoringConfig.CluedoWarrant.BonusPenaltyRange != null)
                                            {
                                                murderBonus[punch.Control.ComplexScoringConfig.CluedoWarrant.MurderNumber].Add(
                                                    this.bonusPenaltyRangeResultComponent.AddRangeResultToCurrentLine(
                                                        this.Result,
                                                        line,
                                                        punch.Control.ComplexScoringConfig.CluedoWarrant.BonusPenaltyRange,
                                                        murderAttemptCounts[punch.Control.ComplexScoringConfig.CluedoWarrant.MurderNumber]));
                                            }
                                            if (punch.Control.ComplexScoringConfig.CluedoWarrant.SpeedBonus != null)
                                            {
                                                // Speed runs from the murder's start time to the
                                                // punch's default time and is skipped without either
                                                // time; the result replaces any earlier speed bonus
                                                // for that murder.
                                                if (murdersStartTimes[punch.Control.ComplexScoringConfig.CluedoWarrant.MurderNumber].HasValue && punch.AnyNonNullPunchTimes)
                                                {
                                                    TimeSpan time = (DefaultPunchTime(punch, false).Value - murdersStartTimes[punch.Control.ComplexScoringConfig.CluedoWarrant.MurderNumber].Value);
                                                    line.AddNote("Solved in " + this.Result.course.Event.CombinedEvent.FormatTimespanElapsed(time));
                                                    murderSpeedBonus[punch.Control.ComplexScoringConfig.CluedoWarrant.MurderNumber] = speedBonusComponent.Process(this.Result, line, punch.Control.ComplexScoringConfig.CluedoWarrant.SpeedBonus, time);
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                        }

                        if (punch.Control.ComplexScoringConfig.CluedoCloseMurder != null)
                        {
                            // Closing only removes the murder from the current set; its status is
                            // unchanged.
                            if (currentMurders.Contains(punch.Control.ComplexScoringConfig.CluedoCloseMurder.MurderNumber))
                            {
                                currentMurders.Remove(punch.Control.ComplexScoringConfig.CluedoCloseMurder.MurderNumber);
                            }
                            else
                            {
                                line.AddNote("Not current " + this.Result.course.ComplexScoringConfig.CluedoSettings.MurderName);
                            }
                        }

                        // A chief-inspector punch here arms the arrest flag, while any other punch
                        // clears every current murder.
                        if (punch.Control.ComplexScoringConfig.CluedoPHQ != null)
                        {
                            if (IsChiefInsepctor(punch.CardNumbersPunched))
                            {
                                chiefInspectorReset = true;
                            }
                            else
                            {
                                currentMurders.Clear();
                            }
                        }

                        // Arrests need a chief-inspector punch after a headquarters visit; the
                        // flag is consumed even when no warrant is found, so each arrest attempt
                        // needs its own visit.
                        if (punch.Control.ComplexScoringConfig.CluedoMurderer != null)
                        {
                            if (IsChiefInsepctor(punch.CardNumbersPunched))
                            {
                                if (!chiefInspectorReset)
                                {
                                    line.AddNote("Not visited " + this.Result.course.ComplexScoringConfig.CluedoSettings.PoliceHQName);
                                }
                                else
                                {
                                    chiefInspectorReset = false;
                                    bool foundNoNote = false;
                                    // At most one murder is arrested per punch: the first listed
                                    // murderer whose murder is in Warrant status, whose bonus goes
                                    // to that murder's total.
                                    foreach (ComplexScoringConfig.CluedoMurderer murderer in punch.Control.ComplexScoringConfig.CluedoMurderer)
                                    {
                                        if (murderStatuses[murderer.MurderNumber] == MurderStatus.Warrant)
                                        {
                                            line.AddNote(
                                                this.Result.course.ComplexScoringConfig.CluedoSettings.ArrestName + " " +
                                                this.Result.course.ComplexScoringConfig.CluedoSettings.MurderName + " " +
                                                murderer.MurderNumber.ToString());
                                            if (murderer.BonusPenaltyTimeOrPoints != null)
                                            {
                                                murderBonus[murderer.MurderNumber].Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(
                                                    this.Result, line, null, murderer.BonusPenaltyTimeOrPoints));
                                            }
                                            murderStatuses[murderer.MurderNumber] = MurderStatus.Arrested;
                                            foundNoNote = true;
                                            break;
                                        }
                                    }
                                    if (!foundNoNote)
                                    {
                                        line.AddNote("No " + this.Result.course.ComplexScoringConfig.CluedoSettings.WarrantName);
                                    }
                                }
                            }
                        }

                        // The status is evaluated again here, so a clue punch scores only when it
                        // is OK; a status that was noted but not made invalid still earns nothing.
                        if (punch.Control.ComplexScoringConfig.CluedoControl != null && PunchCountNotChiefInspector(punch.CardNumbersPunched) >= 1 && GetClueCollectionStatus(punch) == ClueCollectionStatus.OK)
                        {
                            // The clue bonus is added on every valid visit, before the duplicate
                            // check below, so revisiting a clue control adds it again.
                            if (punch.Control.ComplexScoringConfig.CluedoControl.BonusPenaltyTimeOrPoints != null)
                            {
                                murderBonus[punch.Control.ComplexScoringConfig.CluedoControl.MurderNumber].Add(
                                    bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(
                                        this.Result, line, punch.Control, punch.Control.ComplexScoringConfig.CluedoControl.BonusPenaltyTimeOrPoints));
                            }
                            // Each control is counted once; when the distinct count reaches the
                            // murder's control count while it is Started, it moves to
                            // CollectedAllClues, so a murder with 4 clue controls changes on the
                            // fourth distinct one, not on a repeat.
                            if (!murderControlsVisited[punch.Control.ComplexScoringConfig.CluedoControl.MurderNumber].Contains(punch.Control))
                            {
                                murderControlsVisited[punch.Control.ComplexScoringConfig.CluedoControl.MurderNumber].Add(punch.Control);
                                if (murderControlsVisited[punch.Control.ComplexScoringConfig.CluedoControl.MurderNumber].Count == controlPerMurderLookup[punch.Control.ComplexScoringConfig.CluedoControl.MurderNumber] &&
                                    murderStatuses[punch.Control.ComplexScoringConfig.CluedoControl.MurderNumber] == MurderStatus.Started)
                                {
                                    murderStatuses[punch.Control.ComplexScoringConfig.CluedoControl.MurderNumber] = MurderStatus.CollectedAllClues;
                                    line.AddNote(this.Result.course.ComplexScoringConfig.CluedoSettings.MurderName + " " + punch.Control.ComplexScoringConfig.CluedoControl.MurderNumber.ToString() + " collected all clues");
                                }
                            }
                        }
                    }
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        // After the base columns come one total of all Cluedo penalties and then
                        // two columns per murder in order 1 to NumMurders, so murderBonus and
                        // murderSpeedBonus are indexed from 1.
                        List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns);
                        columns.Add(new ExportColumnResultDetail(
                            this.Result.course,
                            this.Result.entryConcrete,
                            new ResultDetailTotal(this.Result, penalties.ToArray()),
                            "Cluedo Penalties",
                            false));
                        for (int i = 1; i <= Result.course.ComplexScoringConfig.CluedoSettings.NumMurders; i++)
                        {
                            columns.Add(new ExportColumnResultDetail(
                                this.Result.course,
                                this.Result.entryConcrete,
                                new ResultDetailTotal(this.Result, murderBonus[i].ToArray()),
                                "Murder " + i.ToString(),
                                false));
                            columns.Add(new ExportColumnResultDetail(
                                this.Result.course,
                                this.Result.entryConcrete,
                                murderSpeedBonus[i],
                                "Murder " + i.ToString() + " Speed",
                                false));
                        }
                        return columns.ToArray();
                    }
                }
            }
        }
    }
}
