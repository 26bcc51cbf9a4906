/*
 * Applies per-punch scoring rules while a complex-scoring result is built. Each nested processor
 * derives from ResultProcessorBaseOld or ResultProcessorBaseNew and reports through
 * ProcessorApplies whether the course configuration uses its rule. Old-style processors return
 * from ProcessPunch whether a punch is invalid. New-style ones split that into IsInvalid and a
 * ProcessPunch that receives the invalid flag. Processors keep per-result state in fields, such as
 * visit counts, the current map section, lunch times, star counters and the alarm reset time, so
 * punches must reach them in order. They act by adding notes to a ResultLine, adding penalty time
 * or points through ResultDetail, marking punches invalid, or appending export columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.SiTimingBase.ComplexScoringConfig;

using System.Web;
using GaldaVio.GPS;

using RcOut = GaldaVio.Base.RemoteClient.RemoteClientOutput;
using RcStonega = GaldaVio.Base.RemoteClient.RemoteClientStonega;

using CourseControlCollection = System.Collections.Generic.List<GaldaVio.SiTimingBase.CourseControl>;


namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private partial class TeamCompositionCheckingResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Splits the card numbers of one team punch into consecutive groups of
                /// NumTeamMembers and updates each card's grouping according to ChangeMode. It acts
                /// only at team-composition change controls, and on invalid punches only when
                /// ChangeIfPunchInvalid is set.
                /// </summary>
                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (punch.Control.ComplexScoringConfig.TeamCompositionChangeControl != null)
                    {
                        if (!invalid || punch.Control.ComplexScoringConfig.TeamCompositionChangeControl.ChangeIfPunchInvalid)
                        {
                            // arrange the punches into groups matching whoever punched
                            List<CardNumber[]> punchesGroupedByCard = new List<CardNumber[]>();
                            // Integer division sets the number of groups, so leftover cards are
                            // dropped. With NumTeamMembers 3, six cards give groups [0,1,2] and
                            // [3,4,5], while seven cards still give two groups and the seventh is
                            // ignored. NumTeamMembers must not be zero, or the division throws
                            // DivideByZeroException.
                            for (int i = 0; i < punch.CardNumbersPunched.Length / punch.Control.ComplexScoringConfig.TeamCompositionChangeControl.NumTeamMembers; ++i)
                            {
                                List<CardNumber> cardNumbers = new List<CardNumber>();
                                for (int j = 0; j < punch.Control.ComplexScoringConfig.TeamCompositionChangeControl.NumTeamMembers; ++j)
                                {
                                    // Index i * NumTeamMembers + j walks the flat array in order,
                                    // so with NumTeamMembers 2, group 1 takes entries 2 and 3.
                                    cardNumbers.Add(punch.CardNumbersPunched[i * punch.Control.ComplexScoringConfig.TeamCompositionChangeControl.NumTeamMembers + j]);
                                }
                                punchesGroupedByCard.Add(cardNumbers.ToArray());
                            }

                            // loop through the punch groups and check for changes
                            foreach (CardNumber[] punchingPersons in punchesGroupedByCard)
                            {
                                // Computed over the whole group before any assignment, so giving
                                // the first member a new grouping in AssignIfNotAssigned mode does
                                // not make the later members look already assigned.
                                bool anyMemberAlreadyAssigned = false;
                                foreach (CardNumber id in punchingPersons)
                                {
                                    if (groupings[id] != null)
                                    {
                                        anyMemberAlreadyAssigned = true;
                                        break;
                                    }
                                }

                                // One fresh Guid per group, shared by all its members, so cards
                                // that punched together share a grouping value and cards in other
                                // groups or other punches get different ones.
                                Guid newGrouping = Guid.NewGuid();

                                foreach (CardNumber id in punchingPersons)
                                {
                                    switch (punch.Control.ComplexScoringConfig.TeamCompositionChangeControl.ChangeMode)
                                    {
                                        case TeamCompositionChangeMode.Assign:
                                            // Assign overwrites any earlier grouping, moving the
                                            // card out of whatever group it was in.
                                            groupings[id] = newGrouping;
                                            break;
                                        
                                        case TeamCompositionChangeMode.AssignIfNotAssigned:
                                            // The whole group is left untouched if even one member
                                            // already had a grouping, so no partial assignment
                                            // happens.
                                            if (!anyMemberAlreadyAssigned)
                                            {
                                                groupings[id] = newGrouping;
                                            }
                                            break;

                                        case TeamCompositionChangeMode.Unassign:
                                            // Unassign clears the grouping of each card in the
                                            // group, leaving null, which a later
                                            // AssignIfNotAssigned check treats as unassigned.
                                            groupings[id] = null;
                                            break;

                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Invalidates punches at alarm-required controls when an alarm time has passed with no
            /// later alarm-reset punch. It remembers the latest reset across the punches of one
            /// result.
            /// </summary>
            private class AlarmResultProcessor : ResultProcessorBaseOld
            {
                public AlarmResultProcessor(ComplexScoringResult result) : base(result)
                { }


                public override bool ProcessorApplies
                {
                    get { return Result.course.ComplexScoringConfig.AlarmSettings != null; }
                }

                /// <summary>
                /// Earliest punch time of the last valid alarm-reset punch seen. It stays null
                /// until the first one, so any alarm already due counts as unreset.
                /// </summary>
                private TimeSpan? mostRecentResetTime;

                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    bool invalid = false;
                    // Punches that are already invalid neither reset the alarm nor get checked
                    // against it.
                    if (!alreadyInvalid)
                    {
                        // The reset is recorded before the required check, so a control that is
                        // both reset and required passes. Its reset time equals the punch time,
                        // which is never earlier than an alarm at or before it.
                        if (punch.Control.ComplexScoringConfig.AlarmReset != null)
                        {
                            mostRecentResetTime = MinPunchTime(punch, false);
                        }

                        if (punch.Control.ComplexScoringConfig.AlarmRequired != null)
                        {
                            TimeSpan? mostRecentAlarmTime = null;
                            // Keeps the last entry, in list order, whose time is at or before the
                            // punch's earliest time; with ascending alarm times that is the latest
                            // alarm already due. Example: with alarms at 10:00 and 11:00, a punch
                            // at 11:15 gives 11:00 and a punch at 10:45 gives 10:00.
                            foreach (AlarmTime alarmTime in Result.course.ComplexScoringConfig.AlarmSettings.AlarmTime)
                            {
                                if (alarmTime.Time <= MinPunchTime(punch, false))
                                {
                                    mostRecentAlarmTime = alarmTime.Time;
                                }
                            }

                            // No alarm due yet means there is nothing to reset, so the punch stays
                            // valid.
                            if (mostRecentAlarmTime != null)
                            {
                                // Invalid when no reset has happened or the last reset came before
                                // the alarm. A reset at 10:30 clears the 10:00 alarm for a punch
                                // at 10:45, but not the 11:00 alarm for a punch at 11:15. A reset
                                // exactly at the alarm time counts.
                                if (mostRecentResetTime == null || mostRecentResetTime.Value < mostRecentAlarmTime)
                                {
                                    invalid = true;

                                    // The legend note is optional; the punch is invalid whether or
                                    // not one is configured.
                                    if (!string.IsNullOrEmpty(Result.course.ComplexScoringConfig.AlarmSettings.NotResetLegend))
                                    {
                                        line.AddNote(Result.course.ComplexScoringConfig.AlarmSettings.NotResetLegend);
                                    }
                                }
                            }
                        }
                    }
                    return invalid;
                }


            }

            /// <summary>
            /// Invalidates punches at controls that carry open bands unless the punch falls inside
            /// one of them. Offset controls shift the bands through one OpenBandResultComponent
            /// shared by both methods.
            /// </summary>
            private class OpenBandResultProcessor : ResultProcessorBaseNew
            {
                private OpenBandResultComponent openBandComponent;

                public OpenBandResultProcessor(ComplexScoringResult result) : base(result)
                { }

                public override bool ProcessorApplies
                {
                    get
                    {
                        // Applies when any control of the course's only variant has a non-empty
                        // OpenBand array; an empty array counts as no bands.
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.OpenBand != null && control.ComplexScoringConfig.OpenBand.Length > 0)
                            { return true; }
                        }

                        return false;
                    }
                }

                /// <summary>
                /// Creates the component that holds the open-band offset; IsInvalid and
                /// ProcessPunch dereference it, so this must run before any punch is handled.
                /// </summary>
                public override void InitaliseStorage()
                {
                    openBandComponent = new OpenBandResultComponent();
                }

                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    // default to invalid and check each of the open bands to see if one applies
                    bool returnValue = false;

                    // Controls without open bands are never invalidated here. For controls with
                    // bands the result starts as invalid, and only a matching band clears it.
                    if (punch.Control.ComplexScoringConfig.OpenBand != null && punch.Control.ComplexScoringConfig.OpenBand.Length > 0)
                    {
                        returnValue = true;

                        // A punch with no recorded times cannot match any band, so it stays
                        // invalid and gets the Closed note.
                        if (punch.AnyNonNullPunchTimes)
                        {
                            foreach (ComplexScoringConfig.OpenBand openBand in punch.Control.ComplexScoringConfig.OpenBand)
                            {
                                // The team's earliest and latest punch times are passed together,
                                // so the component judges the whole span of the team's punches
                                // against the band. The first open band found ends the search.
                                if (openBandComponent.IsOpen(openBand, MinPunchTime(punch, false).Value, MaxPunchTime(punch, false).Value))
                                {
                                    returnValue = false;
                                    break;
                                }
                            }
                        }

                        if (returnValue)
                        {
                            // no open bands match the punch time so the punch is invalid
                            line.AddNote("Closed");
                        }
                    }

                    return returnValue;
                }
                
                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    // Only a valid punch at an offset control with at least one time moves the
                    // offset, using the team's earliest punch time. Because the same component
                    // answers IsOpen, later punches are judged with the new offset.
                    if (!invalid && punch.Control.ComplexScoringConfig.OpenBandOffsetControl != null && punch.AnyNonNullPunchTimes)
                    {
                        openBandComponent.SetOffset(MinPunchTime(punch, false).Value);
                    }
                }
            }

            /// <summary>
            /// Combines open bands with a per-band visit limit. A punch at a revisit control is
            /// Closed when no band contains it, and Too many visits when its band already has
            /// VisitsAllowedInBand counted visits.
            /// </summary>
            private class OpenBandRevisitControlProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Used here only for IsOpen tests; nothing in this class sets an offset on it.
                /// </summary>
                ResultProcessorContainer.OpenBandResultComponent openBandResultComponent;
                // a count of the visits in each open band - this only works with open bands at the momment but could
                // be changed to count visit numbers if required
                Dictionary<OpenBandRevisitControl, int> visitCount;

                public OpenBandRevisitControlProcessor(ComplexScoringResult result)
                    : base(result)
                { }

                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.OpenBandRevisitControl != null)
                            { return true; }
                        }

                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                    openBandResultComponent = new OpenBandResultComponent();
                    // Both the component and the counts are created here rather than at
                    // declaration, so IsInvalid and ProcessPunch depend on this running first.
                    visitCount = new Dictionary<OpenBandRevisitControl, int>();
                }

                /// <summary>
                /// Only reads the visit count; ProcessPunch does the counting, so a punch is judged
                /// against the visits recorded before it. With VisitsAllowedInBand 2, once two
                /// visits in the band are counted, the next check finds 2 &gt;= 2 and adds Too many
                /// visits.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    bool returnValue = false;

                    if (punch.Control.ComplexScoringConfig.OpenBandRevisitControl != null)
                    {
                        OpenBandRevisitControl openBand = GetOpenBand(punch);
                        // No band contains the punch, or the punch has no times, so the control is
                        // treated as closed.
                        if (openBand == null)
                        {
                            line.AddNote("Closed");
                            returnValue = true;
                        }
                        else
                        {
                            int visits = 0;
                            // A band not yet in the dictionary has had no counted visits.
                            if (visitCount.ContainsKey(openBand))
                            {
                                visits = visitCount[openBand];
                            }

                            if (visits >= openBand.VisitsAllowedInBand)
                            {
                                line.AddNote("Too many visits");
                                returnValue = true;
                            }
                        }
                    }

                    return returnValue;
                }

                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    // Counts the visit against the band containing the punch. Invalid punches
                    // count only when that band's CountInvalidVisits is set, and punches outside
                    // every band are never counted.
                    if (punch.Control.ComplexScoringConfig.OpenBandRevisitControl != null)
                    {
                        OpenBandRevisitControl openBand = GetOpenBand(punch);
                        if (openBand != null)
                        {
                            if (!invalid || openBand.CountInvalidVisits)
                            {
                                // The first counted visit adds the key at zero so the increment
                                // below can use the indexer.
                                if (!visitCount.ContainsKey(openBand))
                                {
                                    visitCount.Add(openBand, 0);
                                }
                                visitCount[openBand]++;
                            }
                        }
                    }
                }

                /// <summary>
                /// Returns the first band, in array order, that is open for the span from the
                /// team's earliest to latest punch time. It returns null when either time is
                /// missing or no band matches.
                /// </summary>
                private OpenBandRevisitControl GetOpenBand(TeamPunch punch)
                {
                    TimeSpan? punchTime = MinPunchTime(punch, false);
                    TimeSpan? maxPunchTime = MaxPunchTime(punch, false);

                    if (punchTime != null && maxPunchTime != null)
                    {
                        foreach (OpenBandRevisitControl openBand in punch.Control.ComplexScoringConfig.OpenBandRevisitControl)
                        {
                            if (openBandResultComponent.IsOpen(openBand.OpenBand, punchTime.Value, maxPunchTime.Value))
                            {
                                return openBand;
                            }
                        }
                    }

                    return null;
                }
            }

            /// <summary>
            /// Splits a course into named map sections and invalidates a punch that returns to a
            /// section the team has already left.
            /// </summary>
            private class MapResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// Map name of the section in progress; null until the first map control is
                /// punched.
                /// </summary>
                private string currentMapSection;
                /// <summary>
                /// Sections the team has moved on from; a later punch naming any of them is
                /// rejected.
                /// </summary>
                private List<string> oldMapSections = new List<string>();

                public MapResultProcessor(ComplexScoringResult result) : base(result)
                { }


                public override bool ProcessorApplies
                {
                    get { return Result.course.ComplexScoringConfig.MapSettings != null; }
                }

                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    bool invalid = false;

                    // With CountInvalidVisits set, already-invalid punches still switch the
                    // current section, so they can close a section just like valid ones.
                    if (!alreadyInvalid || Result.course.ComplexScoringConfig.MapSettings.CountInvalidVisits)
                    {
                        // Punches at controls without a map control, or in the section already in
                        // progress, change nothing.
                        if (punch.Control.ComplexScoringConfig.MapControl != null && punch.Control.ComplexScoringConfig.MapControl.MapName != currentMapSection)
                        {

                            // Before any map control is punched the field is null, so the first
                            // section is simply taken as current.
                            if (string.IsNullOrEmpty(currentMapSection))
                            {
                                // first map section - can't be invalid
                                currentMapSection = punch.Control.ComplexScoringConfig.MapControl.MapName;
                            }
                            else if (oldMapSections.Contains(punch.Control.ComplexScoringConfig.MapControl.MapName))
                            {
                                // The current section is left unchanged. After sections A then B,
                                // a punch in A is rejected here and the team still counts as being
                                // in B.
                                line.AddNote("Already completed " + punch.Control.ComplexScoringConfig.MapControl.MapName);
                                // already done this map section
                                invalid = true;
                            }
                            else
                            {
                                // Moving on archives the section being left: with A, then B, then
                                // C, the list holds A and B, and either one would be rejected
                                // later.
                                oldMapSections.Add(currentMapSection);
                                currentMapSection = punch.Control.ComplexScoringConfig.MapControl.MapName;
                            }
                        }
                    }

                    return invalid;
                }
            }

            /// <summary>
            /// At points-level-check controls, compares the team's running total in one points set
            /// against a minimum. When it falls short, it notes the requirement and applies
            /// whichever consequences are configured.
            /// </summary>
            private class PointsLevelCheckResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// Applies any bonus or penalty configured on a failed check; one instance per
                /// processor.
                /// </summary>
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();

                public PointsLevelCheckResultProcessor(ComplexScoringResult result) : base(result)
                { }

                public override bool ProcessorApplies
                {
                    get
                    {
                        // make sure at least one of the controls is a PointsLevelCheck
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.PointsLevelCheck != null)
                            { return true; }
                        }

                        return false;
                    }
                }

                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    bool invalid = false;
                    if (punch.Control.ComplexScoringConfig.PointsLevelCheck != null)
                    {
                        // Total so far for the check's PointsSetNumber, with a missing total read
                        // as 0, so a team with no points in that set fails any positive minimum.
                        decimal points = Result.ResultDetailTotals.GetPointsTotal(punch.Control.ComplexScoringConfig.PointsLevelCheck.PointsSetNumber) ?? (decimal)0;

                        // Strictly greater, so a total equal to MinPoints passes: with MinPoints
                        // 50, a total of 50 passes and 49 fails.
                        if (punch.Control.ComplexScoringConfig.PointsLevelCheck.MinPoints > points)
                        {
                            // not enough points
                            line.AddNote("Requires " + Result.course.FormatPoints(punch.Control.ComplexScoringConfig.PointsLevelCheck.MinPoints, true, punch.Control.ComplexScoringConfig.PointsLevelCheck.PointsSetNumber));
                            
                            // The three consequences are independent, so any mix of invalidating,
                            // zeroing and bonus or penalty can apply to the same failed check.
                            if (punch.Control.ComplexScoringConfig.PointsLevelCheck.PunchInvalid)
                            {
                                invalid = true;
                            }

                            if (punch.Control.ComplexScoringConfig.PointsLevelCheck.ZeroPoints)
                            {
                                // Adds the negated total so the set drops to zero: a total of 30
                                // gets a -30 detail on this line.
                                new ResultDetail(Result, line).AddPoints(punch.Control.ComplexScoringConfig.PointsLevelCheck.PointsSetNumber, -points);
                            }

                            if (punch.Control.ComplexScoringConfig.PointsLevelCheck.BonusPenaltyTimeOrPoints != null)
                            {
                                bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(Result, line, punch.Control, punch.Control.ComplexScoringConfig.PointsLevelCheck.BonusPenaltyTimeOrPoints);
                            }
                        }
                    }

                    return invalid;
                }
            }

            /// <summary>
            /// Enforces a lunch break taken between a start and an end lunch-break control within
            /// configured time windows. It adds penalty time for a late, short or missing break and
            /// invalidates punches made while on lunch.
            /// </summary>
            private class LunchBreakResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// Time the break began, taken from the latest time of the accepted start punch;
                /// null until then.
                /// </summary>
                private TimeSpan? lunchStart;
                /// <summary>
                /// Time the break ended, taken from the earliest time of the accepted end punch;
                /// null before the break and while on lunch.
                /// </summary>
                private TimeSpan? lunchEnd;

                /// <summary>
                /// Set once any lunch penalty is given, so AfterAllPunches does not add a second
                /// one for a missing break; it is also exported.
                /// </summary>
                private bool lunchPenaltyAwarded;

                public LunchBreakResultProcessor(ComplexScoringResult result) : base(result)
                { }

                public override bool ProcessorApplies
                {
                    get { return Result.course.ComplexScoringConfig.LunchBreakSettings != null; }
                }

                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    bool invalid = false;
                    
                    if (punch.Control.ComplexScoringConfig.LunchBreakControl == null)
                    {
                        // A punch at any ordinary control not marked LunchBreakAllowed while the
                        // break is open is invalid. This is the only path that returns invalid;
                        // timing problems at the lunch controls only add notes or penalties.
                        if (punch.Control.ComplexScoringConfig.LunchBreakAllowed == null && lunchStart != null && lunchEnd == null)
                        {
                            line.AddNote("On lunch");
                            invalid = true;
                        }
                    }
                    else
                    {
                        // start punch
                        if (punch.Control.ComplexScoringConfig.LunchBreakControl.IsStart)
                        {
                            // A second start punch is only noted and does not move the start time.
                            if (lunchStart != null)
                            {
                                line.AddNote("Already started");
                            }
                            else
                            {
                                // The start window is tested against the team's latest punch time,
                                // so the break starts only once every member has punched in.
                                if (Result.course.ComplexScoringConfig.LunchBreakSettings.EarliestIn != null && MaxPunchTime(punch, false) < Result.course.ComplexScoringConfig.LunchBreakSettings.EarliestIn.Value)
                                {
                                    // punched too early
                                    line.AddNote("Too early");
                                }
                                else if (Result.course.ComplexScoringConfig.LunchBreakSettings.LatestIn != null && MaxPunchTime(punch, false) > Result.course.ComplexScoringConfig.LunchBreakSettings.LatestIn.Value)
                                {
                                    // punched too late
                                    line.AddNote("Too late");
                                    // A late start is penalised but the break is not started, so
                                    // lunchStart stays null. A later end punch then gets Not
                                    // started, and the flag stops AfterAllPunches from adding a
                                    // second penalty.
                                    new ResultDetail(Result, line).AddPenaltyTime(Result.course.ComplexScoringConfig.LunchBreakSettings.Penalty);
                                    lunchPenaltyAwarded = true;
                                }
                                else
                                {
                                    // Accepted start: from here until the end punch, other
                                    // controls that do not allow lunch are invalid.
                                    lunchStart = MaxPunchTime(punch, false);
                                }
                            }
                        }
                        // end punch
                        else
                        {
                            // An end punch without an accepted start adds a note and changes no
                            // state.
                            if (lunchStart == null)
                            {
                                line.AddNote("Not started");
                            }
                            else if (lunchEnd != null)
                            {
                                line.AddNote("Already finished");
                            }
                            else
                            {
                                // The end window uses the team's earliest punch time, so the break
                                // ends as soon as the first member punches out. A too-early end
                                // leaves lunchEnd null, so the team is still on lunch for later
                                // punches and can punch the end control again.
                                if (Result.course.ComplexScoringConfig.LunchBreakSettings.EarliestOut != null && MinPunchTime(punch, false) < Result.course.ComplexScoringConfig.LunchBreakSettings.EarliestOut.Value)
                                {
                                    // punched too early
                                    line.AddNote("Too early");
                                }
                                else
                                {
                                    // Recorded before the latest-out test, so a late end still
                                    // closes the break and stops the On lunch check.
                                    lunchEnd = MinPunchTime(punch, false);

                                    // A late end is penalised but its length is not checked, so a
                                    // break that is both late and short gets one penalty.
                                    if (Result.course.ComplexScoringConfig.LunchBreakSettings.LatestOut != null && MinPunchTime(punch, false) > Result.course.ComplexScoringConfig.LunchBreakSettings.LatestOut.Value)
                                    {
                                        // punched too late
                                        line.AddNote("Too late");
                                        new ResultDetail(Result, line).AddPenaltyTime(Result.course.ComplexScoringConfig.LunchBreakSettings.Penalty);
                                        lunchPenaltyAwarded = true;
                                    }
                                    else
                                    {
                                        // Example: a start at 12:00 and an end at 12:40 give 40
                                        // minutes, shown as a note. With MinLunchBreak of 45
                                        // minutes, the break is too short and earns the penalty.
                                        TimeSpan lunchBreak = lunchEnd.Value - lunchStart.Value;
                                        line.AddNote(Result.course.Event.CombinedEvent.FormatTimespanElapsed(lunchBreak));

                                        if (lunchBreak < Result.course.ComplexScoringConfig.LunchBreakSettings.MinLunchBreak)
                                        {
                                            line.AddNote("Too short");
                                            new ResultDetail(Result, line).AddPenaltyTime(Result.course.ComplexScoringConfig.LunchBreakSettings.Penalty);
                                            lunchPenaltyAwarded = true;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    return invalid;
                }

                /// <summary>
                /// Runs after the punches. A team that never started or never ended the break gets
                /// the penalty here, unless one was already given during the punches.
                /// </summary>
                public override void AfterAllPunches()
                {
                    if (!lunchPenaltyAwarded)
                    {
                        // check for failure to take lunch break
                        if (lunchEnd == null || lunchStart == null)
                        {
                            // add line now so it isn't propigated to another processor                            
                            ResultLine line = new ResultLine(Result, null, false);
                            // The line has no punch, so it carries a description instead and is
                            // added to the result by AddLine below.
                            line.DescriptionForNoPunch = "Failed to take lunch break";

                            new ResultDetail(Result, line).AddPenaltyTime(Result.course.ComplexScoringConfig.LunchBreakSettings.Penalty);
                            lunchPenaltyAwarded = true;

                            Result.AddLine(line);
                        }
                    }
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> returnValue = new List<ExportColumn>(base.ExportColumns);
                        // Adds a Lunch Penalty column with lunchPenaltyAwarded as text (True or
                        // False), taken from the flag's value when the columns are read.
                        returnValue.Add(new ExportColumnString(Result.entryConcrete, lunchPenaltyAwarded.ToString(), "Lunch Penalty"));
                        return returnValue.ToArray();
                    }
                }
            }

            /// <summary>
            /// Requires each star control to come within a set number of controls after a reset
            /// control. Each StarSettings number keeps its own counters, optionally per card, and
            /// can record split times to and from its star controls for export.
            /// </summary>
            private class StarControlResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// StarSettings by StarSettingsNumber; every StarControl punched looks up its
                /// settings here, so its number must be one of the course's settings.
                /// </summary>
                private Dictionary<int, StarSettings> starSettings = new Dictionary<int, StarSettings>();

                // stores how long since last reset
                private Dictionary<int, int> teamCountSinceLastReset = new Dictionary<int, int>();
                /// <summary>
                /// Per-card counts used by PerCard settings, seeded from result.cardNumbers; the
                /// indexers below expect every punching card to be among them.
                /// </summary>
                private Dictionary<int, Dictionary<CardNumber, int>> cardCountSinceLastReset = new Dictionary<int, Dictionary<CardNumber, int>>();

                /// <summary>
                /// Whether the one-off penalty has been given for each settings number, so it is
                /// charged at most once per result.
                /// </summary>
                private Dictionary<int, bool> oneOffPenaltyApplied = new Dictionary<int, bool>();

                // for keeping track of the time taken to controls
                Dictionary<int, TimeSpan> lastPunchTime = new Dictionary<int, TimeSpan>();
                /// <summary>
                /// Last star control punched in period for each settings, or null at the start and
                /// after a reset. The dictionary above holds the latest time of the last valid
                /// punch at any star or reset control.
                /// </summary>
                Dictionary<int, CourseControl> lastPunchAt = new Dictionary<int, CourseControl>();

                /// <summary>
                /// Elapsed time to the first in-period star control after a reset or the start,
                /// keyed by control; null until recorded.
                /// </summary>
                Dictionary<int, Dictionary<CourseControl, TimeSpan?>> timesTakenToControls = new Dictionary<int, Dictionary<CourseControl, TimeSpan?>>();
                /// <summary>
                /// Elapsed time from the last in-period star control to the following reset or
                /// finish punch.
                /// </summary>
                Dictionary<int, Dictionary<CourseControl, TimeSpan?>> timesTakenFromControls = new Dictionary<int, Dictionary<CourseControl, TimeSpan?>>();

                public StarControlResultProcessor(ComplexScoringResult result) : base(result)
                {
                    // Counters are seeded only when star settings exist; otherwise the
                    // dictionaries stay empty.
                    if (ProcessorApplies)
                    {
                        foreach (StarSettings starSettings in Result.course.ComplexScoringConfig.StarSettings)
                        {
                            this.starSettings.Add(starSettings.StarSettingsNumber, starSettings);

                            // StartReset makes the start count as a reset. Without it the count
                            // begins at ControlsBetweenResets, so the first star punch is already
                            // out of period: with ControlsBetweenResets 2 it finds 2 >= 2. With
                            // StartReset, two star punches pass and the third is out.
                            int initialControlsBetweenResets = starSettings.StartReset ? 0 : starSettings.ControlsBetweenResets;
                            teamCountSinceLastReset.Add(starSettings.StarSettingsNumber, initialControlsBetweenResets);
                            cardCountSinceLastReset.Add(starSettings.StarSettingsNumber, new Dictionary<CardNumber, int>());
                            foreach (CardNumber card in result.cardNumbers)
                            {
                                cardCountSinceLastReset[starSettings.StarSettingsNumber].Add(card, initialControlsBetweenResets);
                            }

                            oneOffPenaltyApplied.Add(starSettings.StarSettingsNumber, false);

                            // Starting at TimeSpan.Zero means the first split is measured from
                            // time zero of the punch times.
                            lastPunchTime.Add(starSettings.StarSettingsNumber, TimeSpan.Zero);
                            lastPunchAt.Add(starSettings.StarSettingsNumber, null);

                            timesTakenToControls.Add(starSettings.StarSettingsNumber, new Dictionary<CourseControl, TimeSpan?>());
                            timesTakenFromControls.Add(starSettings.StarSettingsNumber, new Dictionary<CourseControl, TimeSpan?>());
                            // Split entries are seeded with null for each non-reset star control
                            // of this settings, so every one has an entry even if it is never
                            // reached.
                            if (starSettings.ExportSplitTimes)
                            {
                                foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                                {
                                    if (control.ComplexScoringConfig.StarControl != null)
                                    {
                                        foreach (StarControl starControl in control.ComplexScoringConfig.StarControl)
                                        {
                                            if (starControl.StarSettingsNumber == starSettings.StarSettingsNumber
                                            && !starControl.IsReset)
                                            {
                                                timesTakenToControls[starSettings.StarSettingsNumber].Add(control, null);
                                                timesTakenFromControls[starSettings.StarSettingsNumber].Add(control, null);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                public override bool ProcessorApplies
                {
                    get 
                    {
                        return Result.course.ComplexScoringConfig.StarSettings != null && Result.course.ComplexScoringConfig.StarSettings.Length > 0;
                    }
                }

                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    // all checks must be done before any penalties are applied
                    bool invalid = false;
                    
                    if (punch.Control.ComplexScoringConfig.StarControl != null)
                    {
                        foreach (StarControl starControl in punch.Control.ComplexScoringConfig.StarControl)
                        {
                            StarSettings settings = starSettings[starControl.StarSettingsNumber];

                            // A reset punch clears the team count and the counts of the cards that
                            // punched it; already-invalid reset punches clear nothing.
                            if (starControl.IsReset)
                            {
                                if (!alreadyInvalid)
                                {
                                    teamCountSinceLastReset[starControl.StarSettingsNumber] = 0;
                                    // reset count for individual cards
                                    foreach (CardNumber id in punch.CardNumbersPunched)
                                    {
                                        cardCountSinceLastReset[starControl.StarSettingsNumber][id] = 0;
                                    }

                                    // Closes the From split of the last in-period star control at
                                    // this reset, then clears lastPunchAt so the next in-period
                                    // star control records a To split.
                                    if (settings.ExportSplitTimes && lastPunchAt[starControl.StarSettingsNumber] != null)
                                    {
                                        timesTakenFromControls[starControl.StarSettingsNumber][lastPunchAt[starControl.StarSettingsNumber]] = MaxPunchTime(punch, false) - lastPunchTime[starControl.StarSettingsNumber];
                                        lastPunchAt[starControl.StarSettingsNumber] = null;
                                    }
                                }
                            }
                            else
                            {
                                bool periodExceeded = false;

                                // Team mode checks one shared count. PerCard mode flags the punch
                                // when any punching card has reached the limit, even if the others
                                // were reset more recently.
                                if (!settings.PerCard)
                                {
                                    periodExceeded = teamCountSinceLastReset[starControl.StarSettingsNumber] >= settings.ControlsBetweenResets;
                                }
                                else
                                {
                                    // check if any individual card has exceeded the reset period
                                    foreach (CardNumber id in punch.CardNumbersPunched)
                                    {
                                        if (cardCountSinceLastReset[starControl.StarSettingsNumber][id] >= settings.ControlsBetweenResets)
                                        {
                                            periodExceeded = true;
                                        }
                                    }
                                }

                                if (periodExceeded)
                                {
                                    // The legend note is added on every out-of-period punch.
                                    // Invalidation, a per-punch penalty and the one-off penalty
                                    // then follow independently from the settings.
                                    line.AddNote(settings.NotResetLegend);

                                    if (settings.PunchWithoutResetInvalid)
                                    {
                                        invalid = true;
                                    }

                                    if (settings.PunchWithoutResetPenalty != null)
                                    {
                                        new ResultDetail(Result, line).AddPenaltyTime(settings.PunchWithoutResetPenalty.Value);
                                    }

                                    // The one-off penalty is charged on the first out-of-period
                                    // punch for this settings and never again for the result.
                                    if (settings.PunchWithoutResetOneOffPenalty != null && !oneOffPenaltyApplied[starControl.StarSettingsNumber])
                                    {
                                        new ResultDetail(Result, line).AddPenaltyTime(settings.PunchWithoutResetOneOffPenalty.Value);
                                        oneOffPenaltyApplied[starControl.StarSettingsNumber] = true;
                                    }
                                }
                                else
                                {
                                    // Only the first in-period star control after a reset or the
                                    // start gets a To split, measured from the last valid reset or
                                    // star punch time.
                                    if (settings.ExportSplitTimes && lastPunchAt[starControl.StarSettingsNumber] == null)
                                    {
                                        timesTakenToControls[starControl.StarSettingsNumber][punch.Control] = MaxPunchTime(punch, false) - lastPunchTime[starControl.StarSettingsNumber];
                                    }

                                    lastPunchAt[starControl.StarSettingsNumber] = punch.Control;
                                }

                                // Counts rise on every star punch, in period or not and even when
                                // already invalid, so a team stays out of period until it resets.
                                teamCountSinceLastReset[starControl.StarSettingsNumber]++;
                                // increment for individual cards
                                foreach (CardNumber id in punch.CardNumbersPunched)
                                {
                                    cardCountSinceLastReset[starControl.StarSettingsNumber][id]++;
                                }
                            }

                            // invalid accumulates over the loop, so once one settings invalidates
                            // the punch, the later settings in the loop do not update their
                            // lastPunchTime.
                            if (!invalid)
                            {
                                lastPunchTime[starControl.StarSettingsNumber] = MaxPunchTime(punch, false);
                            }
                        }
                    }

                    // A finish punch closes the From split of the last in-period star control for
                    // every settings that exports split times.
                    if (punch.Control.ComplexScoringConfig.FinishControl != null)
                    {
                        foreach (StarSettings settings in starSettings.Values)
                        {
                            if (settings.ExportSplitTimes && lastPunchAt[settings.StarSettingsNumber] != null)
                            {
                                timesTakenFromControls[settings.StarSettingsNumber][lastPunchAt[settings.StarSettingsNumber]] = MaxPunchTime(punch, false) - lastPunchTime[settings.StarSettingsNumber];
                            }
                        }
                    }

                    return invalid;
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        // Appends a To and a From column for each non-reset star control of each
                        // exporting settings, in settings then course-control order. Splits never
                        // recorded export as null.
                        List<ExportColumn> returnValue = new List<ExportColumn>(base.ExportColumns);
                        
                        foreach (StarSettings settings in starSettings.Values)
                        {
                            if (settings.ExportSplitTimes)
                            {
                                foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                                {
                                    if (control.ComplexScoringConfig.StarControl != null)
                                    {
                                        foreach (StarControl starControl in control.ComplexScoringConfig.StarControl)
                                        {
                                            if (starControl.StarSettingsNumber == settings.StarSettingsNumber
                                            && !starControl.IsReset)
                                            {
                                                returnValue.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, timesTakenToControls[settings.StarSettingsNumber].ContainsKey(control)? timesTakenToControls[settings.StarSettingsNumber][control] : null, "To " + Result.course.Event.ControlNamingModel.CourseControlNameShort(control)));
                                                returnValue.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, timesTakenFromControls[settings.StarSettingsNumber].ContainsKey(control) ? timesTakenFromControls[settings.StarSettingsNumber][control] : null, "From " + Result.course.Event.ControlNamingModel.CourseControlNameShort(control)));
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        return returnValue.ToArray();
                    }
                }
            }

            /// <summary>
            /// Counts visits to revisit controls and applies every configured band that covers the
            /// current visit number. Bands can add notes, invalidate the punch, or score time and
            /// points through the shared components.
            /// </summary>
            private class RevisitControlResultProcessor : ResultProcessorBaseOld
            {
                private TimeControlResultComponent timeControlComponent = new TimeControlResultComponent();
                private PointsControlResultComponent pointsControlComponent = new PointsControlResultComponent();

                /// <summary>
                /// Visit count per control, seeded at zero for every control of the only variant so
                /// the increment in ProcessPunch always finds a key.
                /// </summary>
                private Dictionary<CourseControl, int> visitCount = new Dictionary<CourseControl, int>();

                public RevisitControlResultProcessor(ComplexScoringResult result) : base(result)
                {
                    if (ProcessorApplies)
                    {
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            visitCount.Add(control, 0);
                        }
                    }
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.RevisitControl != null)
                            { return true; }
                        }

                        return false;
                    }
                }

                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    bool invalid = false;
                    if (punch.Control.ComplexScoringConfig.RevisitControl != null)
                    {
                        // With CountInvalidVisits set, an already-invalid punch still counts as a
                        // visit and can still trigger bands.
                        if (!alreadyInvalid || punch.Control.ComplexScoringConfig.RevisitControl.CountInvalidVisits)
                        {
                            visitCount[punch.Control]++;

                            foreach (RevisitControlBand revisitControlBand in punch.Control.ComplexScoringConfig.RevisitControl.RevisitControlBand)
                            {
                                // Bands include both ends, and a null VisitNumberTo has no upper
                                // limit: a band from 2 with no upper limit matches the second and
                                // every later visit. Several bands can match one visit, and each
                                // applies in turn.
                                if (revisitControlBand.VisitNumberFrom <= visitCount[punch.Control] && (revisitControlBand.VisitNumberTo == null || revisitControlBand.VisitNumberTo >= visitCount[punch.Control]))
                                {
                                    if (!string.IsNullOrEmpty(revisitControlBand.Note))
                                    {
                                        line.AddNote(revisitControlBand.Note);
                                    }
                                    else
                                    {
                                        // A matching band without its own note falls back to the
                                        // Revisit note.
                                        line.AddNote("Revisit");
                                    }

                                    if (revisitControlBand.PunchInvalid)
                                    {
                                        invalid = true;
                                    }

                                    if (revisitControlBand.TimeControl != null)
                                    {
                                        timeControlComponent.ProcessPunch(Result, line, punch.Control, revisitControlBand.TimeControl);
                                    }

                                    if (revisitControlBand.PointsControl != null)
                                    {
                                        pointsControlComponent.ProcessPunch(Result, line, revisitControlBand.PointsControl, null);
                                    }
                                }
                            }
                        }
                    }
                    return invalid;
                }
            }

            private partial class KeyChestResultProcessor : ResultProcessorBaseOld
            {
                private bool chestOpened;
            }
        }
    }
}
