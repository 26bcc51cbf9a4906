/*
 * Holds the result processors that apply per-control scoring rules to one result: role penalties,
 * team composition, alarm resets, open time bands, band revisit limits, map sections, points
 * thresholds, lunch breaks and star controls. Each processor says through ProcessorApplies whether
 * the course configuration needs it, and resets its own per-result state in InitaliseStorage. That
 * state then carries across the splits of the result. Per split, IsInvalid can reject the punch
 * and add notes, and ProcessPunch updates the state. Several ProcessPunch methods read
 * split.Invalid, so the split's validity must be settled before they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.GPS;

namespace GaldaVio.SiTimingBase
{
	public static partial class CalculatedResult
	{
		/// <summary>
		/// Class to store and calculate results against a set of rules supporting many different types of score-o events for a single result
		/// </summary>
		static partial class ResultProcessorContainerComplex
		{
            partial class RoleResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Handles valid splits only. It first gives the control's configured role to each
                /// punching competitor that roleResultComponent does not reject. If the control has
                /// a not-selected penalty, it then walks every competitor of the whole result. Each
                /// one still without a role adds the note and has the bonus or penalty applied.
                /// With two competitors lacking roles, the penalty is applied twice on this split.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        // Roles are assigned before the penalty check, so a competitor who takes a
                        // role at this very control is not penalised here.
                        if (split.CourseControl.ComplexScoringConfig.RoleSelection != null)
                        {
                            foreach (PunchCompetitor punchComp in split.PunchCompetitors)
                            {
                                if (!roleResultComponent.InvalidRoleSelection(split, punchComp, split.CourseControl.ComplexScoringConfig.RoleSelection.Role))
                                    roleResultComponent.RoleSelection(punchComp, split.CourseControl.ComplexScoringConfig.RoleSelection.Role);
                            }
                        }

                        if (split.CourseControl.ComplexScoringConfig.RoleNotSelectedPenalty != null)
                        {
                            // Iterates Result.PunchCompetitors rather than split.PunchCompetitors,
                            // so competitors who did not punch this control are checked as well.
                            foreach (PunchCompetitor punchComp in Result.PunchCompetitors)
                            {
                                if (!roleResultComponent.CompetitorHasRole(punchComp))
                                {
                                    if (!string.IsNullOrEmpty(split.CourseControl.ComplexScoringConfig.RoleNotSelectedPenalty.Note))
                                        split.AddNote(split.CourseControl.ComplexScoringConfig.RoleNotSelectedPenalty.Note);
                                    if (split.CourseControl.ComplexScoringConfig.RoleNotSelectedPenalty.BonusPenaltyTimeOrPoints != null)
                                        bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, split.CourseControl, split.CourseControl.ComplexScoringConfig.RoleNotSelectedPenalty.BonusPenaltyTimeOrPoints, null);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Groups competitors into teams by giving them a shared Guid. Change controls form or
            /// clear groups. Check controls require every member of a punching competitor's group
            /// to punch the same split.
            /// </summary>
            class EntryCompositionCheckingResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Has a key for every competitor of the result, with null meaning unassigned.
                /// Competitors whose values are equal form one group. Indexing with a competitor
                /// that is not in Result.PunchCompetitors throws KeyNotFoundException.
                /// </summary>
                Dictionary<PunchCompetitor, Guid?> groupings;

                public EntryCompositionCheckingResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                { }

                /// <summary>
                /// Returns true as soon as any control of the variant has either a change or a
                /// check configuration.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl control in Result.CourseVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.TeamCompositionChangeControl != null || control.ComplexScoringConfig.TeamCompositionCheckControl != null)
                                return true;
                        }
                        return false;
                    }
                }

                /// <summary>
                /// Must run before IsInvalid or ProcessPunch, because both index groupings
                /// directly. Every competitor starts unassigned.
                /// </summary>
                public override void InitaliseStorage()
                {
                    groupings = new Dictionary<PunchCompetitor, Guid?>();
                    foreach (PunchCompetitor punchComp in Result.PunchCompetitors)
                    {
                        groupings.Add(punchComp, null);
                    }
                }

                /// <summary>
                /// Runs only at check controls. For each punching competitor that has a group, it
                /// scans all competitors for others with the same Guid. It flags the split if any
                /// of them did not punch it. Example: A and B share G1 and C is unassigned. A split
                /// punched by A and C gives "Not correct pair", because B is missing. A split
                /// punched by C alone passes, since unassigned punchers are never checked.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    bool invalid = false;

                    if (split.CourseControl.ComplexScoringConfig.TeamCompositionCheckControl != null)
                    {
                        foreach (PunchCompetitor punchComp in split.PunchCompetitors)
                        {
                            if (groupings[punchComp] != null)
                            {
                                foreach (PunchCompetitor punchCompPrev in Result.PunchCompetitors)
                                {
                                    if (groupings[punchCompPrev] != null && groupings[punchCompPrev].Value == groupings[punchComp].Value)
                                    {
                                        // Membership uses the default equality of PunchCompetitor.
                                        // The break leaves only the inner loop, so another grouped
                                        // puncher can add the note again.
                                        if (!split.PunchCompetitors.ToList().Contains(punchCompPrev))
                                        {
                                            split.AddNote("Not correct pair");
                                            invalid = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    return invalid;
                }

                /// <summary>
                /// Runs at change controls. It regroups when the split is valid, or when
                /// ChangeIfPunchInvalid allows regrouping on an invalid punch.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (split.CourseControl.ComplexScoringConfig.TeamCompositionChangeControl != null)
                    {
                        if (!split.Invalid || split.CourseControl.ComplexScoringConfig.TeamCompositionChangeControl.ChangeIfPunchInvalid)
                        {
                            List<PunchCompetitor[]> punchTeams = new List<PunchCompetitor[]>();
                            // Cuts the punching competitors into consecutive chunks of
                            // NumTeamMembers, in split order. Integer division drops leftovers.
                            // With 5 punchers and 2 per team, the chunks are [0,1] and [2,3], and
                            // the fifth puncher keeps its group. NumTeamMembers must be positive,
                            // because zero throws DivideByZeroException.
                            for (int i = 0; i < split.PunchCompetitors.Length / split.CourseControl.ComplexScoringConfig.TeamCompositionChangeControl.NumTeamMembers; i++)
                            {
                                List<PunchCompetitor> punchTeam = new List<PunchCompetitor>();
                                for (int j = 0; j < split.CourseControl.ComplexScoringConfig.TeamCompositionChangeControl.NumTeamMembers; j++)
                                {
                                    punchTeam.Add(split.PunchCompetitors[i * split.CourseControl.ComplexScoringConfig.TeamCompositionChangeControl.NumTeamMembers + j]);
                                }
                                punchTeams.Add(punchTeam.ToArray());
                            }

                            foreach (PunchCompetitor[] punchTeam in punchTeams)
                            {
                                // True if any member of the chunk already has a group, whichever
                                // group that is.
                                bool prevAssignedToThisTeam = false;
                                foreach (PunchCompetitor punchComp in punchTeam)
                                {
                                    if (groupings[punchComp] != null)
                                    {
                                        prevAssignedToThisTeam = true;
                                        break;
                                    }
                                }

                                // A fresh Guid per chunk, so two chunks at the same control never
                                // end up in the same group.
                                Guid thisGroup = Guid.NewGuid();
                                foreach (PunchCompetitor punchComp in punchTeam)
                                {
                                    switch (split.CourseControl.ComplexScoringConfig.TeamCompositionChangeControl.ChangeMode)
                                    {
                                        case ComplexScoringConfig.TeamCompositionChangeMode.Assign:
                                            groupings[punchComp] = thisGroup;
                                            break;
                                        // Leaves the whole chunk untouched when any member is
                                        // grouped, including members that are still null. For a
                                        // chunk of A (G1) and B (null), neither competitor
                                        // changes.
                                        case ComplexScoringConfig.TeamCompositionChangeMode.AssignIfNotAssigned:
                                            if (prevAssignedToThisTeam)
                                                break;
                                            groupings[punchComp] = thisGroup;
                                            break;
                                        // Clearing the group means later check controls skip these
                                        // competitors entirely.
                                        case ComplexScoringConfig.TeamCompositionChangeMode.Unassign:
                                            groupings[punchComp] = null;
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// After an alarm time has passed, a control marked AlarmRequired is rejected unless a
            /// reset control was punched at or after that alarm time.
            /// </summary>
            class AlarmResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Punch time of the latest valid reset punch. It is null until one happens, and
                /// while null every triggered alarm fails.
                /// </summary>
                TimeSpan? mostRecentResetTime;

                public AlarmResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                { }

                public override bool ProcessorApplies
                {
                    get { return Result.CourseVariant.Course.ComplexScoringConfig.AlarmSettings != null; }
                }

                public override void InitaliseStorage()
                {
                    mostRecentResetTime = null;
                }

                /// <summary>
                /// Picks the last alarm time, in list order, that is at or before the punch time.
                /// Example: alarms 10:00 and 11:00, and a punch at 11:30, give 11:00. A reset at
                /// 10:45 is earlier, so the split is invalid. A reset at 11:00 or later passes,
                /// since equality is not treated as earlier.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    bool invalid = false;
                    if (split.CourseControl.ComplexScoringConfig.AlarmRequired != null)
                    {
                        TimeSpan? alarmTimePunched = null;
                        foreach(ComplexScoringConfig.AlarmTime alarmTime in Result.CourseVariant.Course.ComplexScoringConfig.AlarmSettings.AlarmTime)
                        {
                            // With no punch times, no alarm time matches and the split stays
                            // valid.
                            if (split.AnyNonNullPunchTimes)
                            {
                                TimeSpan? punchTime = split.PunchTime(null);
                                // The lifted comparison on a nullable punch time is false when
                                // that time is null, so no alarm is taken.
                                if ((alarmTime.Time <= punchTime))
                                {
                                    alarmTimePunched = alarmTime.Time;
                                }
                            }
                        }
                        if (alarmTimePunched != null)
                        {
                            if ((mostRecentResetTime == null) || (mostRecentResetTime.Value < alarmTimePunched.Value))
                            {
                                invalid = true;
                                if (!string.IsNullOrEmpty(Result.CourseVariant.Course.ComplexScoringConfig.AlarmSettings.NotResetLegend))
                                {
                                    split.AddNote(Result.CourseVariant.Course.ComplexScoringConfig.AlarmSettings.NotResetLegend);
                                }
                            }
                        }
                    }
                    return invalid;
                }

                /// <summary>
                /// Only valid reset punches move the reset time, so a rejected reset punch does not
                /// satisfy later alarms.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        if (split.CourseControl.ComplexScoringConfig.AlarmReset != null)
                        {
                            mostRecentResetTime = split.PunchTime(null);
                        }
                    }
                }

            }

            /// <summary>
            /// A control with open bands accepts a punch only if at least one of its bands is open
            /// for the punch. An offset control feeds its punch time into the same component that
            /// IsInvalid consults.
            /// </summary>
            class OpenBandResultProcessor : ResultProcessorBase
            {
                OpenBandResultComponent openBandComponent;

                public OpenBandResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                { }

                public override bool ProcessorApplies
                {
                    get {
                        foreach (CourseControl control in Result.CourseVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.OpenBand != null && control.ComplexScoringConfig.OpenBand.Length > 0)
                                return true;
                        }
                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                    openBandComponent = new OpenBandResultComponent();
                }

                /// <summary>
                /// Starts as invalid and clears the flag at the first band that IsOpen accepts.
                /// Each band is given both the earliest and the latest punch time of the split.
                /// With no band open, the note "Closed" is added.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    bool invalid = false;
                    if (split.CourseControl.ComplexScoringConfig.OpenBand != null && split.CourseControl.ComplexScoringConfig.OpenBand.Length > 0)
                    {
                        invalid = true;
                        foreach (ComplexScoringConfig.OpenBand openBand in split.CourseControl.ComplexScoringConfig.OpenBand)
                        {
                            if (openBandComponent.IsOpen(openBand, split.PunchTime(MinOrMax.Min), split.PunchTime(MinOrMax.Max)))
                            {
                                invalid = false;
                                break;
                            }
                        }
                        if (invalid)
                        {
                            split.AddNote("Closed");
                        }
                    }
                    return invalid;
                }

                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        // Only valid punches with a time set the offset. The component instance is
                        // shared with IsInvalid, so later splits of this result are checked
                        // against it.
                        if (split.CourseControl.ComplexScoringConfig.OpenBandOffsetControl != null)
                        {
                            if (split.AnyNonNullPunchTimes)
                            {
                                openBandComponent.SetOffset(split.PunchTime(null).Value);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// For controls with revisit entries, the first entry whose band is open at punch time
            /// is selected. Visits are counted per entry. A punch is rejected once the count
            /// reaches VisitsAllowedInBand. Example: with 2 allowed, the first and second visits
            /// pass (counts 0 and 1) and the third finds 2 and is "Too many visits".
            /// </summary>
            class OpenBandRevisitControlProcessor : ResultProcessorBase
            {
                /// <summary>
                /// A separate component from the one in OpenBandResultProcessor. No offset is set
                /// on it in this class.
                /// </summary>
                OpenBandResultComponent openBandResultComponent;
                /// <summary>
                /// Keyed by the entry object. A missing key means no visits yet.
                /// </summary>
                Dictionary<ComplexScoringConfig.OpenBandRevisitControl, int> visitCount;

                public OpenBandRevisitControlProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                { }

                public override bool ProcessorApplies
                {
                    get {
                        foreach (CourseControl control in Result.CourseVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.OpenBandRevisitControl != null)
                                return true;
                        }
                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                    openBandResultComponent = new OpenBandResultComponent();
                    visitCount = new Dictionary<ComplexScoringConfig.OpenBandRevisitControl, int>();
                }

                public override bool IsInvalid(SplitWorking split)
                {
                    bool invalid = false;
                    if (split.CourseControl.ComplexScoringConfig.OpenBandRevisitControl != null)
                    {
                        ComplexScoringConfig.OpenBandRevisitControl openBand = GetOpenBand(split);
                        // No open entry means the punch falls outside every band, which counts as
                        // closed, not as an excess visit.
                        if (openBand == null)
                        {
                            split.AddNote("Closed");
                            invalid = true;
                        }
                        else
                        {
                            int visitCountOpenBand = 0;
                            if (visitCount.ContainsKey(openBand))
                                visitCountOpenBand = visitCount[openBand];
                            if (visitCountOpenBand >= openBand.VisitsAllowedInBand)
                            {
                                split.AddNote("Too many visits");
                                invalid = true;
                            }
                        }
                    }
                    return invalid;
                }

                public override void ProcessPunch(SplitWorking split)
                {
                    // Must select the same entry as IsInvalid for the same split, so the counted
                    // visit matches the checked one.
                    if (split.CourseControl.ComplexScoringConfig.OpenBandRevisitControl != null)
                    {
                        ComplexScoringConfig.OpenBandRevisitControl openBand = GetOpenBand(split);
                        if (openBand != null)
                        {
                            // Invalid punches are counted only when CountInvalidVisits is set. In
                            // that case even a "Too many visits" punch raises the count further.
                            if (!split.Invalid || openBand.CountInvalidVisits)
                            {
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
                /// Returns the first entry in configuration order whose band is open for the
                /// split's earliest and latest punch times. Where bands overlap, the earlier entry
                /// always wins. It returns null when none is open.
                /// </summary>
                ComplexScoringConfig.OpenBandRevisitControl GetOpenBand(SplitWorking split)
                {
                    foreach (ComplexScoringConfig.OpenBandRevisitControl openBand in split.CourseControl.ComplexScoringConfig.OpenBandRevisitControl)
                    {
                        if (openBandResultComponent.IsOpen(openBand.OpenBand, split.PunchTime(MinOrMax.Min), split.PunchTime(MinOrMax.Max)))
                            return openBand;
                    }
                    return null;
                }
            }

            /// <summary>
            /// Once the competitor moves from one named map section to another, the earlier section
            /// is closed, and punching any of its controls again is invalid.
            /// </summary>
            class MapResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Sections already left. A section name in this list never becomes current again.
                /// </summary>
                List<string> oldMapSections;
                /// <summary>
                /// Section currently in use. It is null before the first map control is processed.
                /// </summary>
                string currentMapSection;

                public MapResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                { }

                public override bool ProcessorApplies
                {
                    get { return Result.CourseVariant.Course.ComplexScoringConfig.MapSettings != null; }
                }

                public override void InitaliseStorage()
                {
                    oldMapSections = new List<string>();
                    currentMapSection = null;
                }

                public override bool IsInvalid(SplitWorking split)
                {
                    bool invalid = false;
                    if (split.CourseControl.ComplexScoringConfig.MapControl != null)
                    {
                        if (oldMapSections.Contains(split.CourseControl.ComplexScoringConfig.MapControl.MapName))
                        {
                            split.AddNote("Already completed " + split.CourseControl.ComplexScoringConfig.MapControl.MapName);
                            invalid = true;
                        }
                    }
                    return invalid;
                }

                /// <summary>
                /// Switching to a map control whose name is neither current nor closed moves the
                /// current section to the closed list. Example: punches on A, A, B, A. The move to
                /// B closes A, and the last A punch gets "Already completed A".
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (split.CourseControl.ComplexScoringConfig.MapControl != null)
                    {
                        // Invalid punches switch sections only when the course's MapSettings allow
                        // counting invalid visits.
                        if (!split.Invalid || Result.CourseVariant.Course.ComplexScoringConfig.MapSettings.CountInvalidVisits)
                        {
                            if (split.CourseControl.ComplexScoringConfig.MapControl.MapName != currentMapSection && !oldMapSections.Contains(split.CourseControl.ComplexScoringConfig.MapControl.MapName))
                            {
                                // Skips the initial null, or an empty name, so no blank section is
                                // ever closed.
                                if (!string.IsNullOrEmpty(currentMapSection))
                                {
                                    oldMapSections.Add(currentMapSection);
                                }
                                currentMapSection = split.CourseControl.ComplexScoringConfig.MapControl.MapName;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Rejects or penalises a punch when the running points total of a points set is below
            /// a configured minimum. All its work happens in IsInvalid.
            /// </summary>
            class PointsLevelCheckResultProcessor : ResultProcessorBase
            {
                BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;

                public PointsLevelCheckResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                { }

                public override bool ProcessorApplies
                {
                    get {
                        foreach (CourseControl control in Result.CourseVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.PointsLevelCheck != null)
                                return true;
                        }
                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                    bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                }

                public override bool IsInvalid(SplitWorking split)
                {
                    bool invalid = false;
                    if (split.CourseControl.ComplexScoringConfig.PointsLevelCheck != null)
                    {
                        // A null total for the set is treated as zero.
                        decimal pointsTotalNow = (split.ResultDetailTotals.GetPointsTotal(split.CourseControl.ComplexScoringConfig.PointsLevelCheck.PointsSetNumber) ?? 0);

                        // Example: MinPoints 50 with a total of 30 adds "Requires" and the
                        // formatted 50. It then applies whichever options are set: invalid, points
                        // zeroed, bonus or penalty. A total of exactly 50 passes.
                        if (split.CourseControl.ComplexScoringConfig.PointsLevelCheck.MinPoints > pointsTotalNow)
                        {
                            split.AddNote("Requires " + Result.CourseVariant.Course.FormatPoints(split.CourseControl.ComplexScoringConfig.PointsLevelCheck.MinPoints, true, split.CourseControl.ComplexScoringConfig.PointsLevelCheck.PointsSetNumber));
                            if (split.CourseControl.ComplexScoringConfig.PointsLevelCheck.PunchInvalid)
                                invalid = true;
                            if (split.CourseControl.ComplexScoringConfig.PointsLevelCheck.ZeroPoints)
                                new ResultDetail(split, null).AddPoints(split.CourseControl.ComplexScoringConfig.PointsLevelCheck.PointsSetNumber, -pointsTotalNow);
                            if (split.CourseControl.ComplexScoringConfig.PointsLevelCheck.BonusPenaltyTimeOrPoints != null)
                                bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, split.CourseControl, split.CourseControl.ComplexScoringConfig.PointsLevelCheck.BonusPenaltyTimeOrPoints, null);
                        }
                    }
                    return invalid;
                }

                /// <summary>
                /// Intentionally empty. The threshold check keeps no state between splits.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                }
            }

            /// <summary>
            /// A start control opens the lunch break and an end control closes it. In between,
            /// ordinary controls are rejected. Time windows, a minimum length and a missing break
            /// can each add the configured penalty.
            /// </summary>
            class LunchBreakResultProcessor : ResultProcessorBase
            {
                TimeSpan? lunchStart;
                TimeSpan? lunchEnd;
                /// <summary>
                /// Set whenever a lunch penalty is added. It stops AfterAllPunches adding the
                /// failure penalty and is exported as a column.
                /// </summary>
                bool lunchPenaltyAwarded;

                public LunchBreakResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                { }

                public override bool ProcessorApplies
                {
                    get { return Result.CourseVariant.Course.ComplexScoringConfig.LunchBreakSettings != null; }
                }

                public override void InitaliseStorage()
                {
                    lunchStart = null;
                    lunchEnd = null;
                    lunchPenaltyAwarded = false;
                }

                /// <summary>
                /// Flags a punch at a control that is neither a lunch control nor marked
                /// LunchBreakAllowed, while a start is recorded and no end is. Example: start at
                /// 12:10 and no end yet, so a normal control at 12:20 is "On lunch".
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    bool invalid = false;
                    if (split.CourseControl.ComplexScoringConfig.LunchBreakControl == null && 
                        split.CourseControl.ComplexScoringConfig.LunchBreakAllowed == null &&
                        lunchStart != null && lunchEnd == null)
                    {
                        split.AddNote("On lunch");
                        invalid = true;
                    }
                    return invalid;
                }

                public override void ProcessPunch(SplitWorking split)
                {
                    if (split.CourseControl.ComplexScoringConfig.LunchBreakControl != null)
                    {
                        if (split.AnyNonNullPunchTimes)
                        {
                            TimeSpan punchTime;
                            if (split.CourseControl.ComplexScoringConfig.LunchBreakControl.IsStart)
                            {
                                // The start uses the latest punch time of the split, so every team
                                // member must have punched before the window checks apply.
                                punchTime = split.PunchTime(MinOrMax.Max).Value;
                                // A second start punch is only noted. The first start time stays.
                                if (lunchStart != null)
                                {
                                    split.AddNote("Already started");
                                    return;
                                }
                                if (Result.CourseVariant.Course.ComplexScoringConfig.LunchBreakSettings.EarliestIn != null)
                                {
                                    if (punchTime < Result.CourseVariant.Course.ComplexScoringConfig.LunchBreakSettings.EarliestIn.Value)
                                    {
                                        // Too early adds no penalty and records no start, so a
                                        // later start punch can still succeed.
                                        split.AddNote("Too early");
                                        return;
                                    }
                                }
                                if (Result.CourseVariant.Course.ComplexScoringConfig.LunchBreakSettings.LatestIn != null)
                                {
                                    if (punchTime > Result.CourseVariant.Course.ComplexScoringConfig.LunchBreakSettings.LatestIn.Value)
                                    {
                                        split.AddNote("Too late");
                                        // A late start is penalised but not recorded. Later
                                        // controls are therefore not "On lunch", and the end punch
                                        // reports "Not started".
                                        new ResultDetail(split, null).AddPenaltyTime(Result.CourseVariant.Course.ComplexScoringConfig.LunchBreakSettings.Penalty);
                                        lunchPenaltyAwarded = true;
                                        return;
                                    }
                                }
                                lunchStart = punchTime;

                            }
                            else
                            {
                                // The end uses the earliest punch time of the split, which gives
                                // the shortest possible break for the length check.
                                punchTime = split.PunchTime(MinOrMax.Min).Value;
                                if (lunchStart == null)
                                {
                                    split.AddNote("Not started");
                                    return;
                                }
                                if (lunchEnd != null)
                                {
                                    split.AddNote("Already finished");
                                    return;
                                }
                                if (Result.CourseVariant.Course.ComplexScoringConfig.LunchBreakSettings.EarliestOut != null)
                                {
                                    if (punchTime < Result.CourseVariant.Course.ComplexScoringConfig.LunchBreakSettings.EarliestOut.Value)
                                    {
                                        split.AddNote("Too early");
                                        return;
                                    }
                                }
                                // The end is stored before the LatestOut check, so a late exit
                                // still closes the break.
                                lunchEnd = punchTime;
                                if (Result.CourseVariant.Course.ComplexScoringConfig.LunchBreakSettings.LatestOut != null)
                                {
                                    if (punchTime > Result.CourseVariant.Course.ComplexScoringConfig.LunchBreakSettings.LatestOut.Value)
                                    {
                                        split.AddNote("Too late");
                                        new ResultDetail(split, null).AddPenaltyTime(Result.CourseVariant.Course.ComplexScoringConfig.LunchBreakSettings.Penalty);
                                        lunchPenaltyAwarded = true;
                                        // Returning here skips the length check, so a late exit
                                        // cannot also be penalised as too short.
                                        return;
                                    }
                                }
                                // Example: start 12:10 and end 12:40 give 30 minutes, which is
                                // added as a formatted note. With a MinLunchBreak of 45 minutes,
                                // this adds "Too short" and the penalty.
                                TimeSpan lunchTime = lunchEnd.Value - lunchStart.Value;
                                split.AddNote(Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, lunchTime));
                                if (lunchTime < Result.CourseVariant.Course.ComplexScoringConfig.LunchBreakSettings.MinLunchBreak)
                                {
                                    split.AddNote("Too short");
                                    new ResultDetail(split, null).AddPenaltyTime(Result.CourseVariant.Course.ComplexScoringConfig.LunchBreakSettings.Penalty);
                                    lunchPenaltyAwarded = true;
                                    return;
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// When no lunch penalty has been awarded and the break was never both started and
                /// ended, this requests an adjustment split labelled "Failed to take lunch break".
                /// The callback adds the penalty to that split and sets the flag.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    if (!lunchPenaltyAwarded)
                    {
                        if (lunchEnd == null || lunchStart == null)
                        {
                            createSplitForAdjustment(Result, "Failed to take lunch break", false, split =>
                            {
                                new ResultDetail(split, null).AddPenaltyTime(Result.CourseVariant.Course.ComplexScoringConfig.LunchBreakSettings.Penalty);
                                lunchPenaltyAwarded = true;
                            });
                        }
                    }
                }

                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    // Appends a "Lunch Penalty" column holding the flag as "True" or "False" after
                    // the base columns.
                    return new List<ExportColumn>(base.ExportColumns(entry, splitTotal))
                    {
                        new ExportColumnString(entry, lunchPenaltyAwarded.ToString(), "Lunch Penalty"),
                    }.ToArray();
                }
            }

            partial class StarControlResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Maps each StarSettingsNumber to its settings. Numbers must be unique, because
                /// Add throws on duplicates.
                /// </summary>
                Dictionary<int, ComplexScoringConfig.StarSettings> starSettings;
                /// <summary>
                /// Count of controls since the last reset, per settings number, shared by the whole
                /// entry.
                /// </summary>
                Dictionary<int, int> entryCountSinceLastReset;
                /// <summary>
                /// The same count kept per competitor, used when settings are PerCard.
                /// </summary>
                Dictionary<int, Dictionary<PunchCompetitor, int>> compCountSinceLastReset;
                /// <summary>
                /// Records whether the one-off penalty has already been given for each settings
                /// number.
                /// </summary>
                Dictionary<int, bool> oneOffPenaltyApplied;

                /// <summary>
                /// The three maps below are filled only for settings with ExportSplitTimes.
                /// </summary>
                Dictionary<int, TimeSpan?> lastPunchTime;
                Dictionary<int, CourseControl> lastPunchAt;
                /// <summary>
                /// Per settings number, two parallel maps keyed by false and true. Each lists every
                /// non-reset star control of that number, with a null time at the start.
                /// </summary>
                Dictionary<int, Dictionary<bool, Dictionary<CourseControl, TimeSpan?>>> timesTakenControls;

                public StarControlResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                { }

                public override bool ProcessorApplies
                {
                    get { return Result.CourseVariant.Course.ComplexScoringConfig.StarSettings != null && Result.CourseVariant.Course.ComplexScoringConfig.StarSettings.Length > 0; }
                }

                public override void InitaliseStorage()
                {
                    starSettings = new Dictionary<int, ComplexScoringConfig.StarSettings>();
                    entryCountSinceLastReset = new Dictionary<int, int>();
                    compCountSinceLastReset = new Dictionary<int, Dictionary<PunchCompetitor, int>>();
                    oneOffPenaltyApplied = new Dictionary<int, bool>();
                    lastPunchTime = new Dictionary<int, TimeSpan?>();
                    lastPunchAt = new Dictionary<int, CourseControl>();
                    timesTakenControls = new Dictionary<int, Dictionary<bool, Dictionary<CourseControl, TimeSpan?>>>();

                    foreach (ComplexScoringConfig.StarSettings settings in Result.CourseVariant.Course.ComplexScoringConfig.StarSettings)
                    {
                        starSettings.Add(settings.StarSettingsNumber, settings);
                        // StartReset gives a count of 0. Otherwise the count starts at
                        // ControlsBetweenResets, already at the limit, so the first star punch
                        // needs a reset before it. Example: with a limit of 3 and no StartReset,
                        // the first star control is "not reset".
                        int count = settings.StartReset ? 0 : settings.ControlsBetweenResets;
                        entryCountSinceLastReset.Add(settings.StarSettingsNumber, count);
                        compCountSinceLastReset.Add(settings.StarSettingsNumber, new Dictionary<PunchCompetitor, int>());
                        foreach (PunchCompetitor punchComp in Result.PunchCompetitors)
                        {
                            compCountSinceLastReset[settings.StarSettingsNumber].Add(punchComp, count);
                        }
                        oneOffPenaltyApplied.Add(settings.StarSettingsNumber, false);

                        if (settings.ExportSplitTimes)
                        {
                            lastPunchTime.Add(settings.StarSettingsNumber, TimeSpan.Zero);
                            lastPunchAt.Add(settings.StarSettingsNumber, null);
                            timesTakenControls.Add(settings.StarSettingsNumber, new Dictionary<bool, Dictionary<CourseControl, TimeSpan?>>());
                            timesTakenControls[settings.StarSettingsNumber].Add(false, new Dictionary<CourseControl, TimeSpan?>());
                            timesTakenControls[settings.StarSettingsNumber].Add(true, new Dictionary<CourseControl, TimeSpan?>());
                            foreach (CourseControl control in Result.CourseVariant.Controls)
                            {
                                if (control.ComplexScoringConfig.StarControl != null)
                                {
                                    foreach (ComplexScoringConfig.StarControl starControl in control.ComplexScoringConfig.StarControl)
                                    {
                                        if (starControl.StarSettingsNumber == settings.StarSettingsNumber && !starControl.IsReset)
                                        {
                                            // A control listing two non-reset entries with the
                                            // same settings number would make Add throw on the
                                            // duplicate key.
                                            timesTakenControls[settings.StarSettingsNumber][false].Add(control, null);
                                            timesTakenControls[settings.StarSettingsNumber][true].Add(control, null);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                public override bool IsInvalid(SplitWorking split)
                {
                    bool invalid = false;
                    // A control may carry several star entries, and each is checked against its
                    // own settings. Reset entries are skipped here. The split is invalid if any
                    // failing entry has PunchWithoutResetInvalid set.
                    if (split.CourseControl.ComplexScoringConfig.StarControl != null)
                    {
                        foreach (ComplexScoringConfig.StarControl starControl in split.CourseControl.ComplexScoringConfig.StarControl)
                        {
                            // A settings number that is missing from the course's StarSettings
                            // throws KeyNotFoundException.
                            ComplexScoringConfig.StarSettings settings = starSettings[starControl.StarSettingsNumber];
                            if (!starControl.IsReset)
                            {
                                
                                bool notReset = false;
                                // Without PerCard, the shared count decides. With PerCard, one
                                // punching competitor at the limit is enough to fail.
                                if (!settings.PerCard)
                                {
                                    notReset = entryCountSinceLastReset[starControl.StarSettingsNumber] >= settings.ControlsBetweenResets;
                                }
                                else
                                {
                                    foreach (PunchCompetitor punchComp in split.PunchCompetitors)
                                    {
                                        if (compCountSinceLastReset[starControl.StarSettingsNumber][punchComp] >= settings.ControlsBetweenResets)
                                        {
                                            notReset = true;
                                        }
                                    }
                                }
                                // The split time is passed to StoreSplitTime only when the reset
                                // rule is met.
                                if (!notReset)
                                {
                                    StoreSplitTime(starControl.StarSettingsNumber, split.CourseControl, split.PunchTime(null));
                                }
                                else
                                {
                                    split.AddNote(settings.NotResetLegend);
                                    if (settings.PunchWithoutResetInvalid)
                                        invalid = true;
                                    // The per-punch penalty applies on every failing punch. The
                                    // one-off penalty applies only on the first failure for each
                                    // settings number. With a 1 minute per-punch and 5 minute
                                    // one-off penalty, two failures add 6 minutes and then 1
                                    // minute.
                                    if (settings.PunchWithoutResetPenalty != null)
                                        new ResultDetail(split, null).AddPenaltyTime(settings.PunchWithoutResetPenalty.Value);
                                    if (settings.PunchWithoutResetOneOffPenalty != null && !oneOffPenaltyApplied[starControl.StarSettingsNumber])
                                    {
                                        new ResultDetail(split, null).AddPenaltyTime(settings.PunchWithoutResetOneOffPenalty.Value);
                                        oneOffPenaltyApplied[starControl.StarSettingsNumber] = true;
                                    }
                                }
                            }
                        }
                    }
                    return invalid;
                }
            }
		}
	}
}
