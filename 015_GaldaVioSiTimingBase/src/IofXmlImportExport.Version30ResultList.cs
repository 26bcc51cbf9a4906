/*
 * Builds an IOF-style ResultList XML document for the selected relay classes and course or score
 * classes of one event. Relay classes are handled leg by leg: team results are first computed
 * after each leg to record the team's running time, position and status, and then each member's
 * own result is exported with splits offset by the team's time so far. Course classes export one
 * PersonResult per entry, plus an overall result for points classes that belong to a combined
 * event. When the emma client flag is set, the radio controls used for each class or leg are
 * collected during the build. After serialisation they are inserted as XML comments at the top of
 * the matching Class or Leg element. ExportRaceResultDetails fills in the time, start, finish and
 * split data shared by both kinds of result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Reflection;
using GaldaVio.Base;
using GaldaVio.SiTimingBase.IOF;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.GPS;
using GaldaVio.SiTimingBase.MembershipTypeConfig;


namespace GaldaVio.SiTimingBase
{
    public static partial class IofXmlImportExport
    {
        private static partial class Version30
            {
            /// <summary>
            /// Relay classes are always processed before course classes, and this order is relied
            /// on again by the emma comment pass at the end. Either class array may be null, in
            /// which case that kind of class is skipped and the ResultList may end up with no
            /// ClassResult at all.
            /// </summary>
            public static XmlDocument ExportResultList(Base.Application application,
                Event eventObj,
                MembershipTypeConfig.MembershipTypeConfig[] membershipTypes,
                CompetitiveFlags competitiveFlags,
                ProcessingResult result,
                ICourseClass[] selectedCourseClasses,
                RelayClass[] selectedRelayClasses,
                bool attemptGenderDobFromCategory,
                bool eventorVersion,
                bool includeCombinedEventDetails,
                bool emmaClient)
                {
                // EventStatus is ignored, just Complete

                ResultList resultList = new ResultList { status = ResultListStatus.Complete };

                // The Event header includes combined event details only when
                // includeCombinedEventDetails is set.
                resultList.Event = ExportEvent(eventObj, includeCombinedEventDetails);

                // Holds relay ClassResults first, then course ClassResults, in the order they will
                // be serialised.
                List< ClassResult > classResults = new List< ClassResult >();

                // Each relay class adds one entry, an array indexed by leg. In emma mode each
                // course class also adds one entry, a one-row array. The entries line up by index
                // with the serialised Class elements when the comments are added.
                List< ControlMasterInterimResultVisit[][] > extraInfoList = new List< ControlMasterInterimResultVisit[][] >();

                // A null relay selection skips relay export entirely.
                if (selectedRelayClasses != null)
                    {
                    foreach (RelayClass relay in selectedRelayClasses)
                        {
                        ClassResult classResult = new ClassResult();
                        classResult.Class = new global::GaldaVio.SiTimingBase.IOF.Class();
                        classResult.Class.Name = relay.Name;

                        // One empty Leg element per leg. Their position matters later because emma
                        // comments are inserted into the Leg element at the same index as the leg.
                        classResult.Class.Leg = new Leg[relay.NumLegs];

                        // Rows are only filled in emma mode. Otherwise the array stays full of
                        // nulls, but it is still added to extraInfoList.
                        ControlMasterInterimResultVisit[][] extraInfo =
                            new ControlMasterInterimResultVisit[relay.NumLegs][];

                        for (int leg = 0; leg < relay.NumLegs; leg++)
                            {
                            classResult.Class.Leg[leg] = new Leg();
                            }

                        // These three dictionaries record, for each team and each zero-based leg,
                        // the team's overall time, position and status as they stood after that
                        // leg.
                        RelayTeam[] teams = RelayTeam.GetTeamsInClass(relay);
                        Dictionary<RelayTeam, TimeSpan?[]> activeTimes = new Dictionary<RelayTeam, TimeSpan?[]>();
                        Dictionary<RelayTeam, Position[]> positions = new Dictionary<RelayTeam, Position[]>();
                        Dictionary<RelayTeam, ResultStatus?[]> legStatus = new Dictionary<RelayTeam, ResultStatus?[]>();

                        foreach (RelayTeam team in teams)
                            {
                            // Every slot starts as null, meaning no result was recorded for that
                            // team after that leg. Teams missing from a leg's result keep these
                            // nulls.
                            activeTimes.Add(team, new TimeSpan?[relay.NumLegs]);
                            positions.Add(team, new Position[relay.NumLegs]);
                            legStatus.Add(team, new ResultStatus?[relay.NumLegs]);
                            for (int leg = 0; leg < relay.NumLegs; leg++)
                                {
                                activeTimes[team][leg] = null;
                                positions[team][leg] = null;
                                legStatus[team][leg] = null;
                                }
                            }

                        // Computes the team standings after each leg in turn. There are three
                        // modes: emma mode up to the leg's finish radio control, the last leg as a
                        // full result, and earlier legs as interim results up to the leg's end.
                        for (int leg = 0; leg < relay.NumLegs; leg++)
                            {
                            RelayTeam[] legResult;
                            RelayInterimResultSettings interimResultSettings;
                            bool returnLastLeg, updateTeams;

                            if (emmaClient)
                                {
                                // Leg numbers passed on are one-based, so leg index 0 asks for leg
                                // 1. A leg with no radio controls shared by the teams aborts the
                                // whole export.
                                ControlMasterInterimResultVisit [] radioControlVisits = CommentaryData.GetCommonRadioRelayCourse(teams, leg + 1);
                                if (radioControlVisits.Length == 0)
                                    throw new InvalidOperationException("No radio controls found for " + relay.Name + " Leg " + (leg + 1) + ".");

                                List< ControlMasterInterimResultVisit > radioControlsIfEmma = new List< ControlMasterInterimResultVisit >();
                                ControlMasterInterimResultVisit endControl = null;

                                // Every visit is kept for the comment output. If more than one
                                // visit is a finish, the last one becomes the end control.
                                foreach (ControlMasterInterimResultVisit radioControlVisit in radioControlVisits)
                                    {
                                    radioControlsIfEmma.Add(radioControlVisit);

                                    // The result must end with the finish visit
                                    if (radioControlVisit.IsFinish)
                                        endControl = radioControlVisit;
                                    }

                                // Without a finish visit the interim result cannot end at the
                                // finish, so the export aborts.
                                if (endControl == null)
                                    throw new InvalidOperationException("Cannot find finish radio control found for " + relay.Name + " Leg " + (leg + 1) + ".");

                                extraInfo[leg] = radioControlsIfEmma.ToArray();

                                // The interim result is computed for leg number leg + 1, ending at
                                // the finish radio control found above.
                                interimResultSettings = new RelayInterimResultSettings(leg + 1,
                                    endControl,
                                    true);
                                returnLastLeg = false;
                                updateTeams = false;
                                }
                            else if (leg == relay.NumLegs - 1)
                                {
                                // The last leg, outside emma mode, asks for a full result with no
                                // interim settings. updateTeams then makes the final ordering and
                                // overall times the team list used for export.
                                interimResultSettings = null;
                                returnLastLeg = true;
                                updateTeams = true;
                                }
                            else
                                {
                                // Earlier legs outside emma mode use interim settings for that leg
                                // with no specific end control.
                                interimResultSettings = new RelayInterimResultSettings(leg + 1,
                                    null,
                                    true);

                                returnLastLeg = false;
                                updateTeams = false;
                                }

                            // The same teams array is passed in each time. Outside emma mode the
                            // array is only replaced after the last leg.
                            legResult = RelayTeam.GetResults
                                    (relay,
                                    null,
                                    null,
                                    interimResultSettings,
                                    returnLastLeg,
                                    false,
                                    teams
                                    ).ReturnValue;

                            // Time, position and status are taken from each returned team using
                            // the same interim settings that produced the result. With null
                            // settings on the last leg this is the full result time.
                            foreach (RelayTeam team in legResult)
                                {
                                activeTimes[team][leg] = team.GetResultTime(interimResultSettings);
                                positions[team][leg] = team.Position;
                                legStatus[team][leg] = IofXmlStatus(interimResultSettings, team);
                                }

                            // Only the last non-emma leg sets updateTeams. In emma mode teams
                            // keeps the order returned by GetTeamsInClass.
                            if (updateTeams)
                                teams = legResult; // These teams actually have completed stage overall times
                            }

                        List< TeamResult > teamResults = new List< TeamResult >();

                        // Teams flagged NoCardNumbers are left out of the export, although their
                        // leg data above was still computed.
                        foreach (RelayTeam team in teams)
                            {
                            if (!team.NoCardNumbers)
                                {
                                TeamResult teamResult = new TeamResult();
                                // EntryId is written only when the team has an entry system id.
                                if (team.EntrySystemId != null)
                                    teamResult.EntryId = new Id { Value = team.EntrySystemId.Value.ToString() };
                                teamResult.Name = team.TeamName;
                                teamResult.Organisation = new Organisation[]
                                    {ExportClub(eventObj, result, team.Club, eventorVersion)};
                                teamResult.BibNumber = team.TeamNumber.ToString();

                                // The running team time used as the split offset for each member.
                                // It starts at zero for leg 1 and becomes null for good once any
                                // member lacks result data or a total time. For example, after a
                                // 30:00 first leg, a 5:00 split on leg 2 is exported as 35:00
                                // (2100 seconds).
                                TimeSpan? overallTotal = TimeSpan.Zero;
                                List< TeamMemberResult > teamMembers = new List< TeamMemberResult >();

                                for (int leg = 0; leg < relay.NumLegs; leg++)
                                    {
                                    // Leg numbers are one-based here. A leg with no runner
                                    // produces no TeamMemberResult, so members can be fewer than
                                    // legs.
                                    EntryEvent entry = team.GetResultForLegNumber(leg + 1);

                                    if (entry != null)
                                        {
                                        TeamMemberResult teamMember = new TeamMemberResult();
                                        teamMember.Person = ExportPerson(membershipTypes,
                                            result,
                                            entry.Entry,
                                            attemptGenderDobFromCategory,
                                            eventorVersion);
                                        teamMember.Result = new TeamMemberRaceResult[1];
                                        teamMember.Result[0] = new TeamMemberRaceResult();
                                        teamMember.Result[0].Leg = (leg + 1).ToString();
                                        // Each member carries their own display bib number as well
                                        // as the team bib number.
                                        teamMember.Result[0].BibNumber = entry.BibNumberForDisplay(true).Number;

                                        List< TeamMemberRaceResultPosition > teamMemberPositions =
                                            new List< TeamMemberRaceResultPosition >();

                                        // The leg position is added only when the runner has a
                                        // ranked position.
                                        if (entry.Position != null && entry.Position.GotResult)
                                            {
                                            TeamMemberRaceResultPosition teamMemberPosition =
                                                new TeamMemberRaceResultPosition();
                                            teamMemberPosition.type = TeamMemberRaceResultPositionType.Leg;
                                            teamMemberPosition.Value = entry.Position.PositionOrdinal.ToString();

                                            teamMemberPositions.Add(teamMemberPosition);
                                            }

                                        teamMember.Result[0].Position = teamMemberPositions.ToArray();

                                        // Member status is always computed with all competitive
                                        // flags, not with the competitiveFlags parameter used for
                                        // course classes.
                                        teamMember.Result[0].Status =
                                            IofXmlStatus(entry, (CompetitiveFlags)CompetitiveHelper.CompetitiveAll, emmaClient);

                                        // If an earlier leg has a status that is not ok, that status must be carried forward
                                        ResultStatus? resultStatus = legStatus[team][leg];

                                        // The fallback only applies when no team status was
                                        // recorded for this leg.
                                        if (!resultStatus.HasValue)
                                            {
                                            // Missing punch, disqualified and not competing carry forward, other statuses don't

                                            if (leg == 0)
                                                {
                                                // On leg 1 the fallback depends on whether the event
                                                // is final. If not final, the team is Active when
                                                // the runner has result data and Inactive otherwise.
                                                // If final, it is DidNotFinish with data and
                                                // DidNotStart without.
                                                resultStatus = !eventObj.FinalForResults
                                                    ? (entry.GotResultData
                                                        ? ResultStatus.Active
                                                        : ResultStatus.Inactive)
                                                    : (entry.GotResultData
                                                        ? ResultStatus.DidNotFinish
                                                        : ResultStatus.DidNotStart);
                                                }
                                            else
                                                {
                                                // On later legs only the immediately preceding leg's
                                                // recorded status is checked. Only MissingPunch,
                                                // Disqualified and NotCompeting are copied, and any
                                                // other status leaves this leg without an overall
                                                // result. The copied value is not written back into
                                                // legStatus.
                                                if (legStatus[team][leg - 1].HasValue)
                                                    {
                                                    switch (legStatus[team][leg - 1].Value)
                                                        {
                                                        case ResultStatus.MissingPunch:
                                                        case ResultStatus.Disqualified:
                                                        case ResultStatus.NotCompeting:
                                                            resultStatus = legStatus[team][leg - 1];
                                                            break;
                                                        }
                                                    }
                                                }
                                            }

                                        // OverallResult is written only when a status is known.
                                        // Time and position are added only when this leg's team
                                        // result supplied them.
                                        if (resultStatus.HasValue)
                                            {
                                            teamMember.Result[0].OverallResult = new OverallResult();
                                            if (activeTimes[team][leg].HasValue)
                                                {
                                                // Time is exported as total seconds, for example
                                                // 1:02:30 becomes 3750.
                                                teamMember.Result[0].OverallResult.Time =
                                                    activeTimes[team][leg].Value.TotalSeconds;
                                                }
                                            if (positions[team][leg] != null && positions[team][leg].GotResult)
                                                teamMember.Result[0].OverallResult.Position =
                                                    positions[team][leg].PositionOrdinal.ToString();
                                            teamMember.Result[0].OverallResult.Status = resultStatus.Value;
                                            }

                                        // Passing the running team time makes this member's split
                                        // times cumulative from the team's start. A null offset
                                        // exports splits without times.
                                        ExportRaceResultDetails(entry, teamMember.Result[0], overallTotal,
                                            eventorVersion, emmaClient);

                                        teamMembers.Add(teamMember);

                                        // Once the total is null it stays null. Otherwise this
                                        // member's total time is added for the next leg.
                                        if (overallTotal.HasValue)
                                            {
                                            overallTotal = entry.GotResultData &&
                                                           entry.Result.TotalTime.HasValue
                                                ? (overallTotal + entry.Result.TotalTime.Value)
                                                : (TimeSpan?) null;
                                            }
                                        }
                                    }

                                teamResult.TeamMemberResult = teamMembers.ToArray();
                                teamResults.Add(teamResult);
                                }
                            }

                        // extraInfo is appended for every relay class, including non-emma exports,
                        // so the list stays aligned with relay ClassResults.
                        classResult.TeamResult = teamResults.ToArray();
                        classResults.Add(classResult);
                        extraInfoList.Add(extraInfo);
                        }
                    }

                // Course classes are exported only when at least one is selected.
                if (selectedCourseClasses != null && selectedCourseClasses.Length > 0)
                    {
                    // Combined event classes keyed by name. Only those whose representative course
                    // is scored by points are kept, so other classes get no overall result.
                    Dictionary< string, CombinedEventClass > combinedEventClasses =
                        new Dictionary< string, CombinedEventClass >();

                    if (!eventObj.CombinedEvent.IsSingleEvent)
                        {
                        if (includeCombinedEventDetails)
                            {
                            // The type of the first selected item decides whether combined classes
                            // are looked up by course or by class for the whole selection.
                            foreach (CombinedEventClass combinedEventClass in
                                CombinedEventClass.GetCoursesClassesForResults(eventObj,
                                    selectedCourseClasses[0] is Course).ReturnValue)
                                {
                                // We don't currently export combined event classes that aren't score

                                if (combinedEventClass.CourseForRepresentation != null &&
                                    combinedEventClass.CourseForRepresentation.ResultMethod ==
                                    global::GaldaVio.SiTimingBase.ResultMethod.Points)
                                    combinedEventClasses.Add(combinedEventClass.Name, combinedEventClass);
                                }
                            }
                        }

                    foreach (ICourseClass courseClass in selectedCourseClasses)
                        {
                        CombinedEventClass combinedEventClass = null;

                        // A course class is matched to its combined event class by name only.
                        if (combinedEventClasses.ContainsKey(courseClass.Name))
                            {
                            combinedEventClass = combinedEventClasses[courseClass.Name];
                            }

                        ClassResult classResult = new ClassResult();
                        classResult.Class = new GaldaVio.SiTimingBase.IOF.Class();
                        classResult.Class.Name = courseClass.Name;

                        // One course element is written, with distance and climb converted to
                        // metres. The control count comes from the first variant, counting
                        // controls between start and finish.
                        classResult.Course = new SimpleRaceCourse[1];
                        classResult.Course[0] = new SimpleRaceCourse();
                        classResult.Course[0].Name = courseClass.CourseDetails.Name;
                        classResult.Course[0].Length = MeasurementsHelper.MeasurementToMetres(courseClass.CourseDetails.Distance);
                        classResult.Course[0].Climb = MeasurementsHelper.MeasurementToMetres(courseClass.CourseDetails.Climb);

                        classResult.Course[0].NumberOfControls = courseClass.CourseDetails.FirstVariant.CountControlsBetweenStartAndFinish.ToString();

                        Dictionary< Entry, CombinedEventResult > combinedEventResults =
                            new Dictionary< Entry, CombinedEventResult >();

                        // Combined results are keyed by Entry so each individual can find their
                        // overall result. Dictionary.Add throws if the same Entry appears twice.
                        if (combinedEventClass != null)
                            {
                            foreach (CombinedEventResult combinedResult in CombinedEventResult.CalcResults(combinedEventClass,
                                null,
                                null,
                                false,
                                false,
                                null,
                                false,
                                false,
                                null,
                                null,
                                competitiveFlags,
                                null,
                                false).ReturnValue)
                                combinedEventResults.Add(combinedResult.Entry, combinedResult);
                            }

                        EntryEvent[] entries;

                        // The plain export uses the array returned by GetResults, which includes
                        // entries that did not start.
                        if (!emmaClient && !eventorVersion)
                            {
                            // Show DNS
                            entries = EntryEvent.GetResults(courseClass,
                                        null,
                                        null,
                                        null,
                                        false,
                                        false,
                                        false,
                                        null,
                                        CalcLegPositions.No,
                                        false,
                                        false,
                                        null,
                                        false,
                                        false,
                                        null,
                                        false,
                                        null,
                                        null,
                                        competitiveFlags,
                                        null).ReturnValue;
                            }
                        else
                            {
                            // Filter DNS
                            entries = courseClass.GetEntries(null);

                            // Stays null outside emma mode. In emma mode it becomes commentary
                            // settings ending at the finish radio control, and is passed to
                            // GetResults. Here GetResults fills in the entries array obtained from
                            // GetEntries rather than returning a new one.
                            InterimResultSettings interimResultSettings = null;

                            if (emmaClient)
                                {
                                // The course's interim result radio visits. An empty list aborts
                                // the export.
                                ControlMasterInterimResultVisit [] radioControlVisits = courseClass.CourseDetails.ControlMasterInterimResultVisits(false);
                                if (radioControlVisits.Length == 0)
                                    throw new InvalidOperationException("No radio controls found for " + courseClass.Name + ".");

                                // One row per course class, added only in emma mode, keeping
                                // extraInfoList aligned with the Class elements.
                                extraInfoList.Add(new ControlMasterInterimResultVisit[][] { radioControlVisits });

                                // The result must end with the finish visit
                                foreach (ControlMasterInterimResultVisit radioControlVisit in radioControlVisits)
                                    if (radioControlVisit.IsFinish)
                                        interimResultSettings = InterimResultSettings.CreateForCommentary(radioControlVisit);

                                // If no visit is a finish, no commentary settings were created and
                                // the export aborts. When several are finishes, the last one wins.
                                if (interimResultSettings == null)
                                    throw new InvalidOperationException("No finish radio control found for " + courseClass.Name + ".");
                                }

                            // Populate the entries
                            EntryEvent.GetResults(courseClass,
                                null,
                                null,
                                null,
                                false,
                                false,
                                false,
                                interimResultSettings,
                                CalcLegPositions.No,
                                false,
                                false,
                                null,
                                false,
                                false,
                                null,
                                false,
                                null,
                                null,
                                competitiveFlags,
                                entries);
                            }

                        // One PersonResult per entry, in the order of the entries array.
                        List< PersonResult > personResults = new List< PersonResult >();

                        foreach (EntryEvent entryEvent in entries)
                            {
                            CombinedEventResult combinedEventResult = null;
                            // Entries without a matching combined result get no OverallResult.
                            if (combinedEventResults.ContainsKey(entryEvent.Entry))
                                combinedEventResult = combinedEventResults[entryEvent.Entry];
                            var personResult = new PersonResult();

                            personResult.Person = ExportPerson(membershipTypes, result, entryEvent.Entry, attemptGenderDobFromCategory, eventorVersion);
                            personResult.Organisation = ExportClub(eventObj, result, entryEvent.Entry.Club, eventorVersion);

                            var raceResult = new PersonRaceResult();
                            // raceNumber is written only for multi-event competitions when
                            // combined details are requested.
                            if (!entryEvent.Event.CombinedEvent.IsSingleEvent)
                                {
                                if (includeCombinedEventDetails)
                                    {
                                    raceResult.raceNumber = entryEvent.Event.CombinedEventOrder.ToString();
                                    }
                                }

                            // Bib numbers are written only when the event uses them.
                            if (courseClass.Event.BibNumberApplies(true))
                                raceResult.BibNumber = entryEvent.BibNumberForDisplay(true).Number;

                            // Multiple card numbers support
                            var cards = new List< ControlCard >();

                            // Every SI card on the entry becomes a ControlCard, all with the same
                            // punching system.
                            foreach (var card in entryEvent.SiCards)
                                {
                                ControlCard controlCard = new ControlCard();
                                controlCard.Value = card.CardNumber.ToString();
                                controlCard.punchingSystem = PunchingSystem;
                                cards.Add(controlCard);
                                }

                            raceResult.ControlCard = cards.ToArray();

                            // Do not add position for non-competitive combined events
                            if (!entryEvent.Event.CombinedEvent.NonCompetitiveEventSortOrder.HasValue &&
                                entryEvent.Position != null && entryEvent.Position.GotResult)
                                raceResult.Position = entryEvent.Position.PositionOrdinal.ToString();

                            // Time behind is taken without the plus-one adjustment, and skipped
                            // when it yields null.
                            if (entryEvent.TimeBehind != null)
                                {
                                var timeBehind = entryEvent.TimeBehind.Time(TimeBehindSettings.DoNotApplyPlusOne);
                                if (timeBehind != null)
                                    raceResult.TimeBehind = IofXmlTime(timeBehind.Value);
                                }

                            // Unlike relay members, individuals use the caller's competitiveFlags.
                            raceResult.Status = IofXmlStatus(entryEvent, competitiveFlags, emmaClient);

                            // Zero offset makes split times relative to the runner's own start.
                            ExportRaceResultDetails(entryEvent, raceResult, TimeSpan.Zero, eventorVersion, emmaClient);

                            // For points courses the final score is always written, and a penalty
                            // only when it is non-zero. The penalty is written as a negative
                            // value, so a penalty of 20 becomes -20.
                            if (entryEvent.Class.Course.ResultMethod == ResultMethod.Points)
                                {
                                List < Score > scores = new List< Score >();

                                Score score = new Score();
                                score.type = "FinalScore";
                                score.Value = (double) entryEvent.Result.FinalScore;
                                scores.Add(score);

                                if (entryEvent.Result.Penalty != 0m)
                                    {
                                    Score penalty = new Score();
                                    penalty.type = "PenaltyScore";
                                    penalty.Value = (double) -entryEvent.Result.Penalty;
                                    scores.Add(penalty);
                                    }

                                raceResult.Score = scores.ToArray();
                                }

                            // The overall result comes from the combined event calculation.
                            if (combinedEventResult != null)
                                {
                                raceResult.OverallResult = new OverallResult();

                                // The total time across the combined races, written only when it
                                // is known.
                                var totalTime = combinedEventResult.TotalTime();
                                if (totalTime != null)
                                    raceResult.OverallResult.Time = IofXmlTime(totalTime.Value);

                                if (combinedEventResult.TimeBehind != null)
                                    {
                                    var timeBehind = combinedEventResult.TimeBehind.Time(TimeBehindSettings.DoNotApplyPlusOne);
                                    if (timeBehind != null)
                                        raceResult.OverallResult.TimeBehind = IofXmlTime(timeBehind.Value);
                                    }

                                // Overall position is suppressed for non-competitive combined
                                // events, just like the race position above.
                                if (!entryEvent.Event.CombinedEvent.NonCompetitiveEventSortOrder.HasValue &&
                                    combinedEventResult.Position != null &&
                                    combinedEventResult.Position.GotResult)
                                    raceResult.OverallResult.Position = combinedEventResult.Position.PositionOrdinal.ToString();

                                // The overall status is derived from the combined result with the
                                // caller's competitive flags.
                                raceResult.OverallResult.Status = IofXmlStatus(combinedEventResult, competitiveFlags);
                                }

                            personResult.Result = new[] { raceResult };

                            personResults.Add(personResult);
                            }

                        classResult.PersonResult = personResults.ToArray();

                        classResults.Add(classResult);
                        }
                    }

                // Relay classes come first, then course classes, matching the order in
                // extraInfoList.
                resultList.ClassResult = classResults.ToArray();

                // Serialises the object model. The emma comment step below edits this document
                // directly.
                XmlDocument document = ToXml(application, resultList);

                // In emma mode each relay and course class added exactly one extraInfoList entry.
                // The i-th Class element in the document is therefore paired with entry i.
                if (emmaClient)
                    {
                    // Add comment showing the splits returned by each interim result
                    int i = 0;
                    // Matching depends on Class elements appearing in the same order as
                    // classResults.
                    foreach (XmlElement classElement in document.DocumentElement.GetElementsByTagName("Class"))
                        {
                        ControlMasterInterimResultVisit [][]extraInfo = extraInfoList[i];
                        for (int leg = 0; leg < extraInfo.Length; leg++)
                            {
                            // Two comments are built per class or leg. The first lists published
                            // control codes, with any code that is not an integer written as 999,
                            // for example 31,45,999. The second lists control descriptions, each
                            // in double quotes.
                            string[] commentStrings =
                            {
                                " SplitTimeControls: " + CommonFunctions.GenericJoin(",", extraInfo[leg], (controlMaster) => CommonFunctions.IsInt32(controlMaster.ControlMaster.PublishedCode) ? controlMaster.ControlMaster.PublishedCode : "999") + " ",
                                " SplitTimeControlsNames: " + CommonFunctions.GenericJoin(",", extraInfo[leg], controlMaster => "\"" + controlMaster.ControlMaster.Description + "\"") + " "
                            };

                            XmlNode classXmlNode = classElement;
                            // For relays with more than one leg, the comments go into the Leg
                            // element at the same index. For single-leg relays and course classes
                            // they go into the Class element itself.
                            if (extraInfo.Length > 1)
                                {
                                classXmlNode = classElement.GetElementsByTagName("Leg")[leg];
                                }

                            // The original first child is captured once. Each comment is then
                            // inserted before it, so the two comments keep their order ahead of
                            // the existing content. An empty element simply gets them appended in
                            // order.
                            XmlNode classXmlNode2 = classXmlNode.FirstChild;
                            foreach (string data in commentStrings)
                                {
                                XmlComment xmlComment = document.CreateComment(data);
                                if (classXmlNode2 == null)
                                    {
                                    classXmlNode.AppendChild(xmlComment);
                                    }
                                else
                                    {
                                    classXmlNode.InsertBefore(xmlComment, classXmlNode2);
                                    }
                                }
                            }

                        // Moves on to the next extraInfoList entry for the next Class element.
                        i++;
                        }
                    }

                return document;
                }
                
            /// <summary>
            /// Fills the shared result fields for a relay member or an individual. These are the
            /// total time in seconds, the start and finish times of day from the start and finish
            /// punches, and split times shifted by splitTimeOffset. In emma mode a known start time
            /// overrides the punched start.
            /// </summary>
            private static void ExportRaceResultDetails(EntryEvent result,
                IRaceResult raceResult,
                TimeSpan? splitTimeOffset,
                bool eventorVersion,
                bool emmaClient)
                {
                    // Without result data no time or splits are written, but an emma start time
                    // may still be set below.
                    if (result.GotResultData)
                    {
                        // Result time in seconds, for example 45:10 becomes 2710.
                        if (result.Result.TotalTime.HasValue)
                            raceResult.Time = result.Result.TotalTime.Value.TotalSeconds;

                        List<SplitTime> splitTimes = new List< SplitTime >();

                        // Start and finish times are the event date plus the punch's time of day.
                        foreach (var split in result.Result.Splits)
                        {
                            // Start time from the start punch
                            if (split.CourseControlNumber != null && split.CourseControlNumber == CourseControl.StartControlNumber && split.TimeOfDay != null)
                                raceResult.StartTime = result.Event.Date + split.TimeOfDay.Value;

                            // Finish time from the finish punch
                            if (split.CourseControlNumber != null && split.CourseControlNumber == CourseControl.FinishControlNumber && split.TimeOfDay != null)
                                raceResult.FinishTime = result.Event.Date + split.TimeOfDay.Value;

                            // Start and finish are not split times
                            if (split.CourseControlNumber != null && (split.CourseControlNumber <= CourseControl.StartControlNumber || split.CourseControlNumber >= CourseControl.FinishControlNumber))
                                {
                                // Splits numbered at or below the start or at or above the finish
                                // are skipped. Splits with no course control number, which are
                                // additional punches, carry on.
                                continue;
                                }

                            // Which splits are exported depends on the client. In emma mode only
                            // splits that carry interim results are written. For Eventor, only
                            // course controls not marked "*" are written. Otherwise every split
                            // except suppressed ones is written.
                            bool exportControlCode;

                            if (emmaClient)
                                {
                                exportControlCode = !string.IsNullOrEmpty(split.InterimResults);
                                }
                            else if (eventorVersion)
                                exportControlCode = split.CourseControlNumber != null && split.PublishedSequence != "*";
                            else
                                exportControlCode = !split.SuppressSplit;

                            if (exportControlCode)
                                {
                                // Status is Additional when there is no course control, Missing
                                // when the split is invalid, and OK otherwise.
                                SplitTime splitTime = new SplitTime();

                                // OK => not an additional punch, not missing
                                if (split.CourseControlNumber == null)
                                    splitTime.status = SplitTimeStatus.Additional;
                                else if (split.Invalid)
                                    splitTime.status = SplitTimeStatus.Missing;
                                else
                                    splitTime.status = SplitTimeStatus.OK;

                                // The published code is always written, even when no time is
                                // available.
                                splitTime.ControlCode = split.PublishedCode;

                                // A time is written only when both the split total and the offset
                                // exist. A null relay offset after an earlier gap therefore leaves
                                // the split without a time.
                                if (split.Total != null && splitTimeOffset != null)
                                    splitTime.Time = IofXmlTime(split.Total.Value + splitTimeOffset.Value);

                                splitTimes.Add(splitTime);
                            }
                        }

                        raceResult.SplitTime = splitTimes.ToArray();
                    }

                    // We won't have start time for non-started ones except in emma format
                    TimeSpan? startTime = null;
                    // In emma mode relays take the class mass start time, and individuals without
                    // result data take the start time from commentary data.
                    if (emmaClient)
                        {
                        if (result.Event.IsRelay)
                            {
                            startTime = result.RelayTeam.RelayClass.MassStartTime;
                            }
                        else
                            {
                            if (!result.GotResultData)
                                startTime = CommentaryData.GetStartTime(result);
                            }
                        }

                    // When set, this replaces any start time taken from the start punch above.
                    if (startTime != null)
                        raceResult.StartTime = result.Event.Date + startTime.Value;
                }
            }
        }
}
