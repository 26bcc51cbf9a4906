/*
 * Holds three score processors nested in ComplexScoringResult, for prisoner escort, missions and
 * air travel, and each reads settings from the course's ComplexScoringConfig. A processor takes
 * team punches one at a time through ProcessPunch and keeps per-card, per-mission or per-journey
 * state in dictionaries. It writes notes on the punch's ResultLine and adds points or time through
 * ResultDetail. The air travel and prisoner escort processors also add summary lines in
 * AfterAllPunches, and the mission processor reports per-mission columns through ExportColumns.
 * Both summaries read state built by earlier punches, so they are only meaningful after every
 * punch has been processed in order.
 */
namespace GaldaVio.SiTimingBase
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using GaldaVio.Base;
    
    public partial class ComplexScoringResult
    {
        /// <summary>
        /// Container class for all the result processors
        /// </summary>
        private static partial class ResultProcessorContainer
        {
            private partial class PrisonerEscortResultProcessor : ComplexScoringResult.ResultProcessorBaseOld
            {
                /// <summary>
                /// Tracks a team's escorts through the prisoner escort settings: a start-route
                /// control resets a card, checkpoints are recorded, and a destination dip is
                /// matched against the configured routes to move prisoners and award points; the
                /// result is false on every path, and nothing happens when alreadyInvalid is true.
                /// </summary>
                public override bool ProcessPunch(ResultLine line, ComplexScoringResult.TeamPunch punch, bool alreadyInvalid)
                {
                    if (!alreadyInvalid)
                    {
                        // Electronic Estimate Control
                        if (punch.Control.ComplexScoringConfig.ElectronicEstimateControl != null)
                        {
                            // The estimate component sees every estimate punch, and its Estimate
                            // value is read again in AfterAllPunches to judge the final prisoner
                            // count.
                            this.estimateComponent.ProcessPunch(line, punch.Control, punch.Control.ComplexScoringConfig.ElectronicEstimateControl);
                        }

                        // Start Route Command
                        if (punch.Control.ComplexScoringConfig.PrisonerEscortStartRoute != null)
                        {
                            // reset after visiting (which ever SI card does it)
                            foreach (CardNumber cardNum in punch.CardNumbersPunched)
                            {
                                // Every card that punched a start-route control is reset, whatever
                                // state it was in, so any partly built route or pending officer
                                // points on that card are thrown away.
                                ResetRoute(cardNum);
                            }
                        }

                        // Escort Officer Control
                        if (punch.Control.ComplexScoringConfig.PrisonerEscortOfficer != null)
                        {
                            foreach (CardNumber cardNum in punch.CardNumbersPunched)
                            {
                                // Officer points are only taken by a card that has started a
                                // route, and a later officer control on the same route overwrites
                                // the earlier value instead of adding to it.
                                if (siCardIsReset[cardNum])
                                {
                                    // These points are stored for the card but only paid out on
                                    // the second destination dip for a completed route, in the
                                    // branch that compares firstDipMadeRouteNoSiCard.
                                    this.officerEscortPointsSiCard[cardNum] = punch.Control.ComplexScoringConfig.PrisonerEscortOfficer.PointsControl.Points;
                                }
                                else
                                {
                                    line.AddNote("Not started route");
                                }
                            }
                        }

                        // Route Checkpoint
                        if (punch.Control.ComplexScoringConfig.PrisonerEscortCheckpoint != null)
                        {
                            foreach (CardNumber cardNum in punch.CardNumbersPunched)
                            {
                                if (siCardIsReset[cardNum])
                                {
                                    // Checkpoint numbers are kept in punch order and repeats are
                                    // kept as well; the route matching below tolerates a
                                    // checkpoint punched twice in a row.
                                    currentRouteSiCard[cardNum].Add(punch.Control.ComplexScoringConfig.PrisonerEscortCheckpoint.Number);
                                }
                                else
                                {
                                    line.AddNote("Not started route");
                                }
                            }
                        }

                        // Route Destination
                        if (punch.Control.ComplexScoringConfig.PrisonerEscortDestination != null)
                        {
                            foreach (CardNumber cardNum in punch.CardNumbersPunched)
                            {
                                // Routes are tried in configuration order and the first one whose
                                // destination and checkpoint sequence both match is taken, so two
                                // identical routes to one destination can never both be reached.
                                ComplexScoringConfig.PrisonerEscortRoute route = null;
                                foreach (ComplexScoringConfig.PrisonerEscortRoute prisonerEscortRoute in this.Result.course.ComplexScoringConfig.PrisonerEscortSettings.PrisonerEscortRoute)
                                {
                                    if (prisonerEscortRoute.Destination == punch.Control.ComplexScoringConfig.PrisonerEscortDestination.Number)
                                    {
                                        // A route that lists no checkpoints matches only a card
                                        // with no recorded checkpoints, because any recorded punch
                                        // fails the cp == 0 test below.
                                        ComplexScoringConfig.PrisonerEscortCheckpoint[] route1punches = new ComplexScoringConfig.PrisonerEscortCheckpoint[] { };
                                        if (prisonerEscortRoute.PrisonerEscortCheckpoint != null)
                                        {
                                            route1punches = prisonerEscortRoute.PrisonerEscortCheckpoint;
                                        }
                                        int cp = 0;
                                        bool matched = true;
                                        // Walks the card's checkpoints against the route: a punch
                                        // equal to the next expected checkpoint advances cp, a
                                        // repeat of the last matched one is skipped, and anything
                                        // else stops the match. For route 3,5,7, punches 3,3,5,7
                                        // match, while 5,3,7 fails on the first punch.
                                        foreach (int punchedCP in currentRouteSiCard[cardNum])
                                        {
                                            if (cp < route1punches.Length && route1punches[cp].Number == punchedCP)
                                            {
                                                cp++;
                                            }
                                            else if (cp == 0 || route1punches[cp - 1].Number != punchedCP)
                                            {
                                                matched = false;
                                                break;
                                            }
                                        }

                                        // A route matches only when the card punched every
                                        // checkpoint the route lists, so only 3,5 of 3,5,7
                                        // does not match.
                                        if (matched && cp == route1punches.Length)
                                        {
                                            route = prisonerEscortRoute;
                                            break;
                                        }
                                    }
                                }

                                // With no matching route the note depends on whether the card
                                // started one: a card that never passed a start-route control gets
                                // "Not started route", otherwise "Unknown route".
                                if (route == null)
                                {
                                    if (!siCardIsReset[cardNum])
                                    {
                                        line.AddNote("Not started route");
                                    }
                                    else
                                    {
                                        line.AddNote("Unknown route");
                                    }
                                }
                                else if (firstDipMadeRouteNoSiCard[cardNum] == (decimal)route.Number)
                                {
                                    // Because siCardIsReset stays false and the card's checkpoints
                                    // are kept until the next start route, this branch is the one
                                    // taken for every later dip at the same destination by that
                                    // card.
                                    prisonersRemaining -= route.DeniedQuota;
                                    AddPrisonerTotalNote(line);
                                    new ResultDetail(this.Result, line).AddPoints(this.Result.course.ComplexScoringConfig.PrisonerEscortSettings.PointsSetNumber, officerEscortPointsSiCard[cardNum]);
                                }
                                else if (!siCardIsReset[cardNum])
                                {
                                    line.AddNote("Not started route");
                                }
                                else if (routesComplete.Contains(route.Number))
                                {
                                    line.AddNote("Already complete");
                                }
                                else
                                {
                                    routesComplete.Add(route.Number);
                                    // Clearing the reset flag makes the card start a new route
                                    // before its next officer or checkpoint punch counts.
                                    siCardIsReset[cardNum] = false;

                                    // Only the escort quota less the denied quota is removed here;
                                    // the denied part waits for the second dip handled above.
                                    prisonersRemaining -= route.EscortQuota - route.DeniedQuota;
                                    AddPrisonerTotalNote(line);
                                    firstDipMadeRouteNoSiCard[cardNum] = route.Number;
                                    // The first team to reach a destination, on any route, sets
                                    // its reference time and gets no arrival bonus itself.
                                    if (!firstArrivalDestination.ContainsKey(punch.Control.ComplexScoringConfig.PrisonerEscortDestination.Number))
                                    {
                                        firstArrivalDestination.Add(punch.Control.ComplexScoringConfig.PrisonerEscortDestination.Number, MinPunchTime(punch, false));
                                    }
                                    else
                                    {
                                        // Later arrivals at the same destination are timed from
                                        // that first arrival using the earliest punch time, and
                                        // openBandComponent decides from that elapsed time whether
                                        // the destination's arrival bonus is given.
                                        TimeSpan timeSinceFirstArrival = MinPunchTime(punch, false) - firstArrivalDestination[punch.Control.ComplexScoringConfig.PrisonerEscortDestination.Number];
                                        if (openBandComponent.IsOpen(punch.Control.ComplexScoringConfig.PrisonerEscortDestination.OpenBand, timeSinceFirstArrival, timeSinceFirstArrival))
                                        {
                                            line.AddNote("Arrival bonus");
                                            pointsControlComponent.ProcessPunch(this.Result, line, punch.Control.ComplexScoringConfig.PrisonerEscortDestination.PointsControl, null, false);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    return false;
                }

                /// <summary>
                /// Writes the shared prisoner count as a note, so each line that changes the count
                /// shows the new total.
                /// </summary>
                private void AddPrisonerTotalNote(ResultLine line)
                {
                    line.AddNote(prisonersRemaining.ToString() + " remaining");
                }

                /// <summary>
                /// Puts a card back into the started state: it may now collect checkpoints and
                /// officer points, and its completed-route marker is cleared to zero.
                /// </summary>
                private void ResetRoute(CardNumber cardNum)
                {
                    siCardIsReset[cardNum] = true;
                    currentRouteSiCard[cardNum].Clear();
                    officerEscortPointsSiCard[cardNum] = decimal.Zero;
                    firstDipMadeRouteNoSiCard[cardNum] = decimal.Zero;
                }

                /// <summary>
                /// Adds one final line that scores the prisoners still left against the team's
                /// estimate, and appends it to the result.
                /// </summary>
                public override void AfterAllPunches()
                {
                    ResultLine line = new ResultLine(this.Result, null, false);
                    AddPrisonerTotalNote(line);
                    line.DescriptionForNoPunch = "Final Prisoner Count";
                    ResultDetail detail = new ResultDetail(this.Result, line);

                    // The expected remainder is the prisoner total less the estimate. With
                    // PrisonerTotal 50, Estimate 30 and 25 prisoners left, extraPrisonersRemaining
                    // is 25 - 20 = 5 and SuspicionBelowEstimate is applied five times; with 15
                    // left it is -5 and SuspicionAboveEstimate is applied five times.
                    int extraPrisonersRemaining = prisonersRemaining - (Result.course.ComplexScoringConfig.PrisonerEscortSettings.PrisonerTotal - estimateComponent.Estimate);

                    // A result of exactly zero takes the else branch and adds zero points.
                    if (extraPrisonersRemaining > 0)
                    {
                        detail.AddPoints(Result.course.ComplexScoringConfig.PrisonerEscortSettings.PointsSetNumber, (decimal)(Result.course.ComplexScoringConfig.PrisonerEscortSettings.SuspicionBelowEstimate * extraPrisonersRemaining));
                    }
                    else
                    {
                        detail.AddPoints(Result.course.ComplexScoringConfig.PrisonerEscortSettings.PointsSetNumber, (decimal)(Result.course.ComplexScoringConfig.PrisonerEscortSettings.SuspicionAboveEstimate * Math.Abs(extraPrisonersRemaining)));
                    }

                    // Points for every prisoner still left are added on top of the estimate
                    // points, in the same points set.
                    detail.AddPoints(Result.course.ComplexScoringConfig.PrisonerEscortSettings.PointsSetNumber, (decimal)(Result.course.ComplexScoringConfig.PrisonerEscortSettings.SuspicionRemainingPrisoners * prisonersRemaining));

                    this.Result.AddLine(line);
                }
            }

            /// <summary>
            /// Scores missions: a start control opens a mission for the cards that punch it,
            /// mission-point controls record visited points for those cards, and a finish control
            /// completes or fails the mission depending on pairing and the points visited.
            /// </summary>
            private class MissionResultProcessor : ComplexScoringResult.ResultProcessorBaseOld
            {
                /// <summary>
                /// Applies a completed mission's time control to the finish line.
                /// </summary>
                private TimeControlResultComponent timeControlComponent = new TimeControlResultComponent();
                /// <summary>
                /// The mission dictionaries are keyed by mission number and are only filled when
                /// the course defines missions.
                /// </summary>
                private Dictionary<int, ComplexScoringConfig.Mission> missions = new Dictionary<int, ComplexScoringConfig.Mission>();
                private Dictionary<int, MissionStatus> missionStatuses = new Dictionary<int, MissionStatus>();
                private Dictionary<int, TimeSpan?> missionStartTimes = new Dictionary<int, TimeSpan?>();
                private Dictionary<int, TimeSpan?> missionTimeTakens = new Dictionary<int, TimeSpan?>();
                /// <summary>
                /// The mission each card is on, or null when the card is on none; a card's visited
                /// point names are kept separately and are cleared on every ResetCard.
                /// </summary>
                private Dictionary<CardNumber, int?> cardMissions = new Dictionary<CardNumber, int?>();
                private Dictionary<CardNumber, List<string>> cardMissionPointsVisited = new Dictionary<CardNumber, List<string>>();

                public MissionResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                    // When the course has no missions, every dictionary stays empty.
                    if (this.ProcessorApplies)
                    {
                        foreach (ComplexScoringConfig.Mission mission in Result.course.ComplexScoringConfig.Mission)
                        {
                            // If a mission number appears twice, the first definition is kept and
                            // later ones are ignored.
                            if (!missions.ContainsKey(mission.MissionNumber))
                            {
                                missions.Add(mission.MissionNumber, mission);
                                missionStatuses.Add(mission.MissionNumber, MissionStatus.NotAttempted);
                                missionStartTimes.Add(mission.MissionNumber, null);
                                missionTimeTakens.Add(mission.MissionNumber, null);
                            }
                        }

                        // Each of the result's cards starts on no mission with nothing visited.
                        foreach (CardNumber cardNumber in result.cardNumbers)
                        {
                            cardMissions.Add(cardNumber, null);
                            cardMissionPointsVisited.Add(cardNumber, new List<string>());
                        }
                    }
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        return (Result.course.ComplexScoringConfig.Mission != null && Result.course.ComplexScoringConfig.Mission.Length > 0);
                    }
                }

                /// <summary>
                /// Takes the card off its mission and forgets the point names it visited; the
                /// mission's own status is left alone.
                /// </summary>
                private void ResetCard(CardNumber cardNumber)
                {
                    cardMissions[cardNumber] = null;
                    cardMissionPointsVisited[cardNumber].Clear();
                }

                /// <summary>
                /// Handles three kinds of control in turn, start, finish and mission point, and a
                /// single control can be more than one of them; the result is false on every path
                /// and alreadyInvalid skips everything.
                /// </summary>
                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    if (!alreadyInvalid)
                    {
                        // Mission Start
                        if (punch.Control.ComplexScoringConfig.MissionStart != null && missions.ContainsKey(punch.Control.ComplexScoringConfig.MissionStart.MissionNumber))
                        {
                            // A completed mission can never be restarted. A mission that is
                            // started or failed can only be restarted when its
                            // AllowReattemptMissions setting is true.
                            if (missionStatuses[punch.Control.ComplexScoringConfig.MissionStart.MissionNumber] == MissionStatus.Completed)
                            {
                                line.AddNote("Mission " + punch.Control.ComplexScoringConfig.MissionStart.MissionNumber.ToString() + " already completed");
                            }
                            else if (!missions[punch.Control.ComplexScoringConfig.MissionStart.MissionNumber].AllowReattemptMissions && missionStatuses[punch.Control.ComplexScoringConfig.MissionStart.MissionNumber] != MissionStatus.NotAttempted)
                            {
                                line.AddNote("Mission " + punch.Control.ComplexScoringConfig.MissionStart.MissionNumber.ToString() + " already attempted");
                            }
                            else
                            {
                                bool failEntry = false;

                                // Force finishing first
                                if (!failEntry)
                                {
                                    // A start is refused when any punching card is still on a
                                    // mission whose ExitMissionAlwaysRequired is set; a card on a
                                    // mission without that setting is simply moved to the new one.
                                    foreach (CardNumber cardNum in punch.CardNumbersPunched)
                                    {
                                        if (cardMissions[cardNum] != null && missions[cardMissions[cardNum].Value].ExitMissionAlwaysRequired)
                                        {
                                            failEntry = true;
                                        }
                                    }

                                    if (failEntry)
                                    {
                                        line.AddNote("Not finished previous");
                                    }
                                }

                                // Reset any other descending/ascending teams already active on this mission
                                if (!failEntry)
                                {
                                    // Any card already on this mission, including cards of the
                                    // team that did not punch, is taken off it, so a restart
                                    // begins with no visited points.
                                    foreach (CardNumber cardNum in this.Result.cardNumbers)
                                    {
                                        if (cardMissions[cardNum] != null)
                                        {
                                            if (cardMissions[cardNum].Value == punch.Control.ComplexScoringConfig.MissionStart.MissionNumber)
                                            {
                                                ResetCard(cardNum);
                                            }
                                        }
                                    }

                                    missionStatuses[punch.Control.ComplexScoringConfig.MissionStart.MissionNumber] = MissionStatus.Started;
                                    // The start time is the earliest punch time among the punching
                                    // cards and is the base for the time taken at finish.
                                    missionStartTimes[punch.Control.ComplexScoringConfig.MissionStart.MissionNumber] = MinPunchTime(punch, false);
                                    // Only the cards that punched the start join the mission, and
                                    // any other mission they were on is dropped along with its
                                    // visited points.
                                    foreach (CardNumber cardNum in punch.CardNumbersPunched)
                                    {
                                        ResetCard(cardNum);
                                        cardMissions[cardNum] = punch.Control.ComplexScoringConfig.MissionStart.MissionNumber;
                                    }
                                }
                            }
                        }

                        // Mission Finish
                        if (punch.Control.ComplexScoringConfig.MissionFinish != null && punch.Control.ComplexScoringConfig.MissionFinish.Length > 0)
                        {
                            // A finish control may close several missions; finishes counts those
                            // it closed that were in the Started state.
                            int finishes = 0;
                            foreach (ComplexScoringConfig.MissionFinish missionFinish in punch.Control.ComplexScoringConfig.MissionFinish)
                            {
                                // Missions not in the Started state are skipped, so a failed or
                                // completed mission cannot be finished again without a new start.
                                if (missions.ContainsKey(missionFinish.MissionNumber) && missionStatuses[missionFinish.MissionNumber] == MissionStatus.Started)
                                {
                                    finishes++;
                                    bool failEntry = false;
                                    List<CardNumber> otherCards = new List<CardNumber>(punch.CardNumbersPunched);

                                    // Check pairings
                                    foreach (CardNumber cardNum in this.Result.cardNumbers)
                                    {
                                        if (!otherCards.Contains(cardNum))
                                        {
                                            if (cardMissions[cardNum] == missionFinish.MissionNumber)
                                            {
                                                line.AddNote("Incorrect pairing");
                                                failEntry = true;
                                            }
                                        }
                                    }

                                    // Check points visited
                                    if (!failEntry)
                                    {
                                        // Every card still on the mission must have visited every
                                        // mission point by name. If no card is on the mission any
                                        // more, nothing is tested here and the mission completes.
                                        foreach (CardNumber cardNum in this.Result.cardNumbers)
                                        {
                                            if (cardMissions[cardNum] != null)
                                            {
                                                if (cardMissions[cardNum].Value == missionFinish.MissionNumber)
                                                {
                                                    foreach (ComplexScoringConfig.MissionPoint missionPoint in missions[missionFinish.MissionNumber].MissionPoint)
                                                    {
                                                        if (!cardMissionPointsVisited[cardNum].Contains(missionPoint.Name))
                                                        {
                                                            failEntry = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        if (failEntry)
                                        {
                                            line.AddNote("Mission failed");
                                            missionStatuses[missionFinish.MissionNumber] = MissionStatus.Failed;
                                        }
                                        else
                                        {
                                            line.AddNote("Mission " + missionFinish.MissionNumber.ToString() + " completed");
                                            if (missions[missionFinish.MissionNumber].TimeControl != null)
                                            {
                                                this.timeControlComponent.ProcessPunch(Result, line, null, missions[missionFinish.MissionNumber].TimeControl);
                                            }

                                            missionStatuses[missionFinish.MissionNumber] = MissionStatus.Completed;
                                            // Time taken runs from the start time to the latest
                                            // punch at the finish: a start at 10:00 and finish
                                            // punches at 10:12 and 10:13 give 13 minutes.
                                            missionTimeTakens[missionFinish.MissionNumber] = MaxPunchTime(punch, false) - missionStartTimes[missionFinish.MissionNumber].Value;
                                        }
                                    }

                                    // Whatever the outcome, the punching cards leave their
                                    // mission, so a second finish punch by the same cards finds
                                    // nothing to check.
                                    foreach (CardNumber cardNum in punch.CardNumbersPunched)
                                    {
                                        ResetCard(cardNum);
                                    }
                                }
                            }

                            // A finish punched when none of its missions is in progress only gets
                            // a note.
                            if (finishes == 0)
                            {
                                line.AddNote("Mission not in progress");
                            }
                        }
                        
                        // Mission Point Visited
                        if (punch.Control.ComplexScoringConfig.MissionPoint != null && punch.Control.ComplexScoringConfig.MissionPoint.Length > 0)
                        {
                            // The variable's name is the reverse of its meaning here: it starts
                            // true, becomes false when a card outside this punch shares a mission
                            // with a punching card, and a false value means a pairing error.
                            bool failEntry = true;
                            List<CardNumber> otherCards = new List<CardNumber>(punch.CardNumbersPunched);
                            // With cards A and B both on mission 2 and only A punching the point,
                            // B is found on the same mission outside the punch, so the point is
                            // recorded for neither card.
                            foreach (CardNumber punchedCardNum in otherCards)
                            {
                                if (cardMissions[punchedCardNum] != null)
                                {
                                    foreach (CardNumber cardNum in this.Result.cardNumbers)
                                    {
                                        if (cardMissions[cardNum] != null)
                                        {
                                            if (cardMissions[cardNum].Value == cardMissions[punchedCardNum].Value && !otherCards.Contains(cardNum))
                                            {
                                                failEntry = false;
                                            }
                                        }
                                    }
                                }
                            }

                            if (!failEntry)
                            {
                                line.AddNote("Incorrect pairing");
                            }
                            else
                            {
                                // Point names are added to every punching card, even one on no
                                // mission, and a name already recorded is not added again.
                                foreach (ComplexScoringConfig.MissionPoint missionPoint in punch.Control.ComplexScoringConfig.MissionPoint)
                                {
                                    foreach (CardNumber cardNum in otherCards)
                                    {
                                        if (!cardMissionPointsVisited[cardNum].Contains(missionPoint.Name))
                                        {
                                            cardMissionPointsVisited[cardNum].Add(missionPoint.Name);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    return false;
                }

                /// <summary>
                /// Adds three columns per mission to the base columns: its final status, its time
                /// taken (null until completed) and its time bonus.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns);

                        foreach (ComplexScoringConfig.Mission mission in Result.course.ComplexScoringConfig.Mission)
                        {
                            exportColumns.Add(new ExportColumnString(this.Result.entryConcrete, missionStatuses[mission.MissionNumber].ToString(), "Status " + mission.MissionNumber.ToString()));
                            exportColumns.Add(new ExportColumnElapsedTime(this.Result.course, this.Result.entryConcrete, missionTimeTakens[mission.MissionNumber], "Time " + mission.MissionNumber.ToString(), null));
                            TimeSpan? bonus = null;
                            // The bonus is only shown for a completed mission with a time control,
                            // and it is negated when that control is a penalty.
                            if (missionStatuses[mission.MissionNumber] == MissionStatus.Completed && missions[mission.MissionNumber].TimeControl != null)
                            {
                                if (missions[mission.MissionNumber].TimeControl.IsPenalty)
                                {
                                    bonus = -missions[mission.MissionNumber].TimeControl.Time;
                                }
                                else
                                {
                                    bonus = missions[mission.MissionNumber].TimeControl.Time;
                                }
                            }

                            exportColumns.Add(new ExportColumnElapsedTime(this.Result.course, this.Result.entryConcrete, bonus, "Bonus " + mission.MissionNumber.ToString(), null));
                        }

                        return exportColumns.ToArray();
                    }
                }

                /// <summary>
                /// Moves from NotAttempted to Started on a start, and from Started to Failed or
                /// Completed on a finish; a restart can set it back to Started.
                /// </summary>
                private enum MissionStatus
                {
                    NotAttempted,
                    Started,
                    Failed,
                    Completed,
                }
            }

            private partial class AirTravelResultProcessor : ComplexScoringResult.ResultProcessorBaseOld
            {
                /// <summary>
                /// For each journey name, the first punch of each control type; later punches of
                /// the same type are not kept.
                /// </summary>
                private Dictionary<string, Dictionary<ComplexScoringConfig.AirTravelControlType, TeamPunch>> journeyPunches = new Dictionary<string, Dictionary<ComplexScoringConfig.AirTravelControlType, TeamPunch>>();
                /// <summary>
                /// Journey names in the order their Passenger control was first punched, which sets
                /// the order in which AfterAllPunches scores them.
                /// </summary>
                private List<string> journeysStartedInOrder = new List<string>();
                private Dictionary<string, JourneyStatus> journeyStatuses = new Dictionary<string, JourneyStatus>();

                /// <summary>
                /// Holds the bonus time last given for unused air miles.
                /// </summary>
                private TimeSpan unusedAirMilesBonus;

                public AirTravelResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                    // Each journey gets an empty punch table and NotAttempted status; two journeys
                    // with the same name make Dictionary.Add throw.
                    if (this.ProcessorApplies)
                    {
                        foreach (ComplexScoringConfig.AirTravelJourney journey in Result.course.ComplexScoringConfig.AirTravelSettings.AirTravelJourney)
                        {
                            journeyPunches.Add(journey.JourneyName, new Dictionary<ComplexScoringConfig.AirTravelControlType, TeamPunch>());
                            journeyStatuses.Add(journey.JourneyName, JourneyStatus.NotAttempted);
                        }
                    }
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        return this.Result.course.ComplexScoringConfig.AirTravelSettings != null;
                    }
                }

                /// <summary>
                /// Records the first punch of each air travel control type per journey and reports
                /// the upgrade outcome as soon as both the Passenger and Upgrade punches exist;
                /// scoring itself waits for AfterAllPunches, and the result is false on every path.
                /// </summary>
                public override bool ProcessPunch(ResultLine line, ComplexScoringResult.TeamPunch punch, bool alreadyInvalid)
                {
                    if (!alreadyInvalid && punch.Control.ComplexScoringConfig.AirTravelControl != null)
                    {
                        // The control's journey name has to be one of the configured journeys,
                        // because the dictionary indexer throws for any other name.
                        if (journeyPunches[punch.Control.ComplexScoringConfig.AirTravelControl.JourneyName].ContainsKey(punch.Control.ComplexScoringConfig.AirTravelControl.Type))
                        {
                            line.AddNote("Already visited");
                        }
                        else
                        {
                            this.journeyPunches[punch.Control.ComplexScoringConfig.AirTravelControl.JourneyName].Add(punch.Control.ComplexScoringConfig.AirTravelControl.Type, punch);

                            if (punch.Control.ComplexScoringConfig.AirTravelControl.Type == ComplexScoringConfig.AirTravelControlType.Passenger)
                            {
                                journeysStartedInOrder.Add(punch.Control.ComplexScoringConfig.AirTravelControl.JourneyName);
                            }

                            // The upgrade note is written on whichever of the Passenger or Upgrade
                            // punches comes second, because before that UpgradeOK returns null.
                            if (punch.Control.ComplexScoringConfig.AirTravelControl.Type == ComplexScoringConfig.AirTravelControlType.Passenger || punch.Control.ComplexScoringConfig.AirTravelControl.Type == ComplexScoringConfig.AirTravelControlType.Upgrade)
                            {
                                bool? upgradeOK = UpgradeOK(punch.Control.ComplexScoringConfig.AirTravelControl.JourneyName);
                                if (upgradeOK != null)
                                {
                                    line.AddNote("Upgrade " + (upgradeOK.Value ? "Successful" : "Failed"));
                                }
                            }
                        }
                    }

                    return false;
                }

                /// <summary>
                /// Advanced methods
                /// </summary>
                private bool? UpgradeOK(string journeyName)
                {
                    if (!journeyPunches[journeyName].ContainsKey(ComplexScoringConfig.AirTravelControlType.Passenger) || !journeyPunches[journeyName].ContainsKey(ComplexScoringConfig.AirTravelControlType.Upgrade))
                    {
                        return null;
                    }

                    // The span covers both punches together: passenger cards at 10:00:05 and
                    // 10:00:20 with an upgrade at 10:00:40 give 35 seconds, which fails a 30
                    // second limit.
                    TimeSpan minPassenger = TimeFunctions.MinTime(MinPunchTime(journeyPunches[journeyName][ComplexScoringConfig.AirTravelControlType.Passenger], false), MinPunchTime(journeyPunches[journeyName][ComplexScoringConfig.AirTravelControlType.Upgrade], false));
                    TimeSpan maxPassenger = TimeFunctions.MaxTime(MaxPunchTime(journeyPunches[journeyName][ComplexScoringConfig.AirTravelControlType.Passenger], false), MaxPunchTime(journeyPunches[journeyName][ComplexScoringConfig.AirTravelControlType.Upgrade], false));

                    return (maxPassenger - minPassenger <= this.Result.course.ComplexScoringConfig.AirTravelSettings.UpgradeDipRequiredWithin);
                }

                /// <summary>
                /// Returns null when no journey has the name; names taken from
                /// journeysStartedInOrder come from punches accepted by the dictionary, so they are
                /// always found.
                /// </summary>
                private ComplexScoringConfig.AirTravelJourney GetJourneyFromName(string name)
                {
                    foreach (ComplexScoringConfig.AirTravelJourney journey in Result.course.ComplexScoringConfig.AirTravelSettings.AirTravelJourney)
                    {
                        if (journey.JourneyName == name)
                        {
                            return journey;
                        }
                    }
                    return null;
                }

                /// <summary>
                /// The upgrade bonus is a percentage of the journey bonus: a 10 minute journey
                /// bonus at 25 percent gives 150 seconds.
                /// </summary>
                private TimeSpan UpgradeBonus(ComplexScoringConfig.AirTravelJourney journey)
                {
                    return TimeSpan.FromSeconds((journey.JourneyBonus.TotalSeconds * Result.course.ComplexScoringConfig.AirTravelSettings.UpgradePercentage / 100d));
                }

                /// <summary>
                /// Scores each started journey on its own line, then turns any air miles left over
                /// into bonus time on a final line.
                /// </summary>
                public override void AfterAllPunches()
                {
                    base.AfterAllPunches();

                    foreach (string name in this.journeysStartedInOrder)
                    {
                        ComplexScoringConfig.AirTravelJourney journey = GetJourneyFromName(name);
                        ResultLine line = new ResultLine(this.Result, null, false);
                        line.DescriptionForNoPunch = "Journey " + name;
                        // A journey fails when its Carrier control was not punched, when the
                        // Carrier's earliest punch is before the Passenger's, or when there are
                        // not enough air miles in the points set; the checks run in that order and
                        // only the first failure is noted.
                        bool failed = true;
                        if (!journeyPunches[name].ContainsKey(ComplexScoringConfig.AirTravelControlType.Carrier)) // CP missed
                        {
                            line.AddNote("No CP");
                        }
                        else if(MinPunchTime(journeyPunches[name][ComplexScoringConfig.AirTravelControlType.Carrier], false) < MinPunchTime(journeyPunches[name][ComplexScoringConfig.AirTravelControlType.Passenger], false))
                        {
                            line.AddNote("CP too early");
                        }
                        else if (this.Result.ResultDetailTotals.GetPointsTotal(this.Result.course.ComplexScoringConfig.AirTravelSettings.PointsSetNumber).GetValueOrDefault() < (decimal)journey.AirMilesRequired) // check if there are enough air miles
                        {
                            line.AddNote("Not enough Air Miles");
                        }
                        else // normal bonus
                        {
                            failed = false;
                            ResultDetail detail = new ResultDetail(this.Result, line);
                            detail.SubtractPoints(this.Result.course.ComplexScoringConfig.AirTravelSettings.PointsSetNumber, (decimal)journey.AirMilesRequired);
                            detail.AddBonusTime(journey.JourneyBonus);
                            journeyStatuses[name] = JourneyStatus.JourneyBonus;

                            // Value cannot be null here, because every journey in this list has a
                            // Passenger punch and this branch needs an Upgrade punch too.
                            if (journeyPunches[name].ContainsKey(ComplexScoringConfig.AirTravelControlType.Upgrade))
                            {
                                if (UpgradeOK(name).Value)
                                {
                                    detail.AddBonusTime(UpgradeBonus(journey));
                                    // Statuses are combined with a bitwise OR, so a journey can
                                    // carry the journey, upgrade and destination bonuses together.
                                    journeyStatuses[name] = journeyStatuses[name] | JourneyStatus.UpgradeBonus;
                                }
                            }
                            // The destination bonus needs only the Destination punch; its timing
                            // is not checked.
                            if (journeyPunches[name].ContainsKey(ComplexScoringConfig.AirTravelControlType.Destination))
                            {
                                detail.AddBonusTime(journey.DestinationBonus);
                                journeyStatuses[name] = journeyStatuses[name] | JourneyStatus.DestinationBonus;
                            }
                        }

                        if (failed)
                        {
                            // A failed journey gets the penalty only when
                            // JourneyNotCompletePenalty is set, and its status is then overwritten
                            // with FailPenalty.
                            if (this.Result.course.ComplexScoringConfig.AirTravelSettings.JourneyNotCompletePenalty != null)
                            {
                                new ResultDetail(this.Result, line).AddPenaltyTime((TimeSpan)this.Result.course.ComplexScoringConfig.AirTravelSettings.JourneyNotCompletePenalty);
                                journeyStatuses[name] = JourneyStatus.FailPenalty;
                            }
                        }

                        this.Result.AddLine(line);
                    }

                    if (this.Result.course.ComplexScoringConfig.AirTravelSettings.UnusedAirMilesPerBonusMinute != null)
                    {
                        // Whatever remains in the points set after the journeys is converted at
                        // UnusedAirMilesPerBonusMinute miles per minute.
                        decimal totalPoints = this.Result.ResultDetailTotals.GetPointsTotal(this.Result.course.ComplexScoringConfig.AirTravelSettings.PointsSetNumber).GetValueOrDefault();
                        // Seconds are rounded half away from zero: 45 miles at 30 per minute gives
                        // 90 seconds, and 25 miles gives 50 seconds.
                        int totalSeconds = (int)Math.Round(60 * totalPoints / this.Result.course.ComplexScoringConfig.AirTravelSettings.UnusedAirMilesPerBonusMinute.Value, MidpointRounding.AwayFromZero);
                        TimeSpan unusedMilesBonusTime = TimeSpan.FromSeconds(totalSeconds);
                        ResultLine unusedLine = new ResultLine(this.Result, null, false);
                        unusedLine.DescriptionForNoPunch = "Unused Air Miles";
                        ResultDetail totalDetail = new ResultDetail(this.Result, unusedLine);
                        totalDetail.AddBonusTime(unusedMilesBonusTime);
                        // The converted miles are subtracted from the points set, so the same
                        // miles are not counted again as points.
                        totalDetail.SubtractPoints(this.Result.course.ComplexScoringConfig.AirTravelSettings.PointsSetNumber, totalPoints);
                        this.Result.AddLine(unusedLine);
                        this.unusedAirMilesBonus = unusedMilesBonusTime;
                    }

                }
            }

        } // end container class: result processors
    }
}
