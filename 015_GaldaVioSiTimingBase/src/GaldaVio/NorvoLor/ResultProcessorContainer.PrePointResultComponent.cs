/*
 * Tracks pre-point tags that a team or individual cards have earned, with optional expiry times,
 * and checks later punches against them. Tags are stored by name, either once for the whole team
 * or separately for each card. Each tag maps to an expiry time, where null means it never expires.
 * RegsiterPrePoint adds or refreshes tags. InvalidPrePointRequired and ProcessPrePointRequired
 * check which tags a punch requires, and InvalidPrePointProhibited checks which tags it must not
 * carry. WouldBeOverLimits checks how many tags may be held, and ClearPrePoint and ClearAll remove
 * tags. Penalties from unmet requirements and prohibited tags build up in one list across all
 * calls and are summed by TotalPenalties.
 */
using GaldaVio.NorvoLor.ComplexScoringConfig;
using System;
using System.Collections.Generic;
using GaldaVio.Base;

namespace GaldaVio.NorvoLor
{
    /// <summary>
    /// Complex scoring system result
    /// </summary>
    public partial class ComplexScoringResult
    {
        /// <summary>
        /// Result processors
        /// </summary>
        static partial class ResultProcessorContainer
        {
            /// <summary>
            /// Pre points result component.
            /// </summary>
            private class PrePointResultComponent : ResultComponentBase
            {
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                private TimeControlResultComponent timeControlComponent = new TimeControlResultComponent();
                private PointsControlResultComponent pointsControlComponent = new PointsControlResultComponent();
                private OpenBandResultComponent openBandResultComponent = new OpenBandResultComponent();
                private TimeBandControlResultCompenent timeBandControlResultCompenent = new TimeBandControlResultCompenent();
                /// <summary>
                /// Team-wide tags: tag name to expiry time, where a null expiry never expires.
                /// </summary>
                private Dictionary<string, TimeSpan?> prePointsVisitedTeam = new Dictionary<string, TimeSpan?>();
                /// <summary>
                /// Per-card tags, keyed first by card. Every card passed to later calls must be one
                /// given to the constructor, because lookups index this dictionary directly.
                /// </summary>
                private Dictionary<CardNumber, Dictionary<string, TimeSpan?>> prePointsVisitedCard = new Dictionary<CardNumber, Dictionary<string, TimeSpan?>>();
                /// <summary>
                /// Nothing in this class removes entries from this list, not even ClearAll, so each
                /// penalty added stays in the total.
                /// </summary>
                List<ResultDetailBase> penalties = new List<ResultDetailBase>();

                /// <summary>
                /// Seeds an empty tag dictionary for each card so that per-card lookups find an
                /// entry.
                /// </summary>
                public PrePointResultComponent (CardNumber[] allCards)
                {
                    foreach (CardNumber card in allCards)
                        prePointsVisitedCard.Add(card, new Dictionary<string, TimeSpan?>());
                }

                /// <summary>
                /// For per-card tags, isAnyCardsPunched selects the mode. In "any" mode one punched
                /// card holding an unexpired tag is enough. Otherwise every punched card must hold
                /// it. With no cards punched, "any" mode gives false and "all" mode gives true. For
                /// team tags, the tag must be present and unexpired.
                /// </summary>
                private bool GotPrePoint(PrePointControl ppc, CardNumber[] cardsPunched, TimeSpan? timeAt, bool isAnyCardsPunched)
                {
                    bool ret;
                    if (ppc.PerCard)
                    {
                        if (isAnyCardsPunched)
                        {
                            ret = false;
                            foreach (CardNumber card in cardsPunched)
                            {
                                if (prePointsVisitedCard[card].ContainsKey(ppc.PrePointName) && PrePointNotExpired(prePointsVisitedCard[card][ppc.PrePointName], timeAt))
                                {
                                    ret = true;
                                    break;
                                }
                            }
                        } else
                        {
                            ret = true;
                            foreach (CardNumber card in cardsPunched)
                            {
                                if (!prePointsVisitedCard[card].ContainsKey(ppc.PrePointName) || !PrePointNotExpired(prePointsVisitedCard[card][ppc.PrePointName], timeAt))
                                {
                                    ret = false;
                                    break;
                                }
                            }
                        }
                    } else
                    {
                        ret = true;
                        if (!prePointsVisitedTeam.ContainsKey(ppc.PrePointName) || !PrePointNotExpired(prePointsVisitedTeam[ppc.PrePointName], timeAt))
                            ret = false;
                    }
                    return ret;
                }

                /// <summary>
                /// A null expiry never expires, while a known expiry tested against an unknown time
                /// counts as expired. Example: expiry 1:00:00 passes at 0:59:00 and at exactly
                /// 1:00:00, but fails at 1:00:01.
                /// </summary>
                private bool PrePointNotExpired(TimeSpan? timeExpiry, TimeSpan? timeTested)
                {
                    if (timeExpiry == null)
                        return true;
                    if (timeTested == null)
                        return false;
                    return timeExpiry.Value >= timeTested.Value; //i.e. never expires within the range
                }

                /// <summary>
                /// Return null if not complete, otherwise return the pre point required set which is complete.
                /// </summary>
                /// <param name="prePointReq">Pre point required.</param>
                /// <param name="cardsPunched">Cards punched.</param>
                /// <param name="timeAt">Time at.</param>
                /// <returns>The complete pre point set, or null.</returns>
                private PrePointRequiredPrePointSet PrePointRequiredSetComplete(PrePointRequired prePointReq, CardNumber[] cardsPunched, TimeSpan? timeAt)
                {
                    // Sets are tried in order and the first one whose controls are all held,
                    // checked in "all cards" mode, wins. A set with no controls counts as
                    // complete.
                    PrePointRequiredPrePointSet complete = null;
                    foreach (PrePointRequiredPrePointSet prePointSet in prePointReq.PrePointSet)
                    {
                        bool allGot = true;
                        foreach (PrePointControl pp in prePointSet.PrePointControl)
                            if (!GotPrePoint(pp, cardsPunched, timeAt, false))
                            {
                                allGot = false;
                                break;
                            }
                        if (allGot)
                        {
                            complete = prePointSet;
                            break;
                        }
                    }
                    return complete;
                }

                /// <summary>
                /// Each unmet requirement adds its note and penalties. The result is invalid if any
                /// unmet requirement has PunchInvalid set.
                /// </summary>
                public bool InvalidPrePointRequired(ComplexScoringResult result, ResultLine line, PrePointRequired [] requireds, CardNumber[] cardsPunched, TimeSpan? timeAt)
                {
                    bool isInvalid = false;
                    foreach (PrePointRequired required in requireds)
                    {
                        if (PrePointRequiredSetComplete(required, cardsPunched, timeAt) == null)
                        {
                            if (!string.IsNullOrEmpty(required.LabelForNoPrePointVisit))
                                line.AddNote(required.LabelForNoPrePointVisit);
                            if (required.Penalty != null)
                            {
                                // Finds the first course control that registers the tag named by
                                // the first control of the first required set, so that a time
                                // penalty can be tied to that control. If none matches, cc stays
                                // null.
                                CourseControl cc = null;
                                foreach (CourseControl c in result.course.OnlyVariant.Controls)
                                {
                                    if (c.ComplexScoringConfig.PrePointRegister != null)
                                        foreach (PrePointRegister pr in c.ComplexScoringConfig.PrePointRegister)
                                        {
                                            if (pr.PrePointControl.PrePointName == required.PrePointSet[0].PrePointControl[0].PrePointName)
                                            {
                                                cc = c;
                                                break;
                                            }
                                        }
                                    if (cc != null)
                                        break;
                                }
                                if (required.Penalty.TimeControl != null)
                                    penalties.Add(timeControlComponent.ProcessPunch(result, line, cc, required.Penalty.TimeControl));
                                if (required.Penalty.PointsControl != null)
                                    penalties.Add(pointsControlComponent.ProcessPunch(result, line, required.Penalty.PointsControl));
                            }
                            // Notes and penalties are added for every unmet requirement, even
                            // after the result is already known to be invalid.
                            if (required.PunchInvalid)
                                isInvalid = true;
                        }
                    }
                    return isInvalid;
                }

                /// <summary>
                /// Runs only for requirements that have a complete set. The time band is applied
                /// only when the punch is valid and the time is known.
                /// </summary>
                public void ProcessPrePointRequired(ComplexScoringResult result, ResultLine line, bool punchInvalid, PrePointRequired[] requireds, CardNumber[] cardsPunched, TimeSpan? timeAt)
                {
                    foreach (PrePointRequired required in requireds)
                    {
                        PrePointRequiredPrePointSet complete = PrePointRequiredSetComplete(required, cardsPunched, timeAt);
                        if (complete != null)
                        {
                            if (!punchInvalid && required.TimeBandControl != null && timeAt != null)
                                timeBandControlResultCompenent.ProcessPunch(result, line, timeAt.Value, required.TimeBandControl);
                            bool clear;
                            // An undefined enum value throws instead of silently keeping or
                            // clearing the tags.
                            switch (required.ClearPrePointVisit)
                            {
                                case PrePointRequiredClearType.Never:
                                    clear = false;
                                    break;
                                case PrePointRequiredClearType.Always:
                                    clear = true;
                                    break;
                                case PrePointRequiredClearType.IfValid:
                                    clear = !punchInvalid;
                                    break;
                                default:
                                    throw new ApplicationException("Unkown ClearPrePointVisit: " + required.ClearPrePointVisit.ToString());
                            }
                            if (clear)
                            {
                                // Only the controls of the set that was matched are cleared. Tags
                                // belonging to other sets of the same requirement remain.
                                foreach (PrePointControl pp in complete.PrePointControl)
                                    ClearPrePoint(pp, cardsPunched);
                            }
                        }
                    }
                }

                public bool InvalidPrePointProhibited(ComplexScoringResult result, ResultLine line, PrePointProhibited[] prohibiteds, CardNumber[] cardsPunched, TimeSpan? minTime, TimeSpan? maxTime)
                {
                    bool isInvalid = false;
                    foreach (PrePointProhibited prohibited in prohibiteds)
                    {
                        // Testing at TimeSpan.Zero makes any stored expiry of zero or later pass,
                        // so expired tags still count as present.
                        TimeSpan? timeChecked = minTime;
                        if (prohibited.IgnoreExpiryTime)
                            timeChecked = TimeSpan.Zero; //i.e. treat expired tags as valid
                        // Uses "any card" mode, so one punched card carrying the tag is enough to
                        // trigger the prohibition.
                        if (GotPrePoint(prohibited.PrePointControl, cardsPunched, timeChecked, true))
                        {
                            if (!string.IsNullOrEmpty(prohibited.LabelForProhibited))
                                line.AddNote(prohibited.LabelForProhibited);
                            if (prohibited.BonusPenaltyTimeOrPoints != null)
                                penalties.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(result, line, null, prohibited.BonusPenaltyTimeOrPoints, null));
                            if (prohibited.PunchInvalid)
                                isInvalid = true;
                            // A triggered prohibition can register a tag of its own, using the
                            // punch's min and max times.
                            if (prohibited.PrePointRegister != null)
                                RegsiterPrePoint(prohibited.PrePointRegister, cardsPunched, minTime, maxTime);
                        }
                    }

                    return isInvalid;
                }

                /// <summary>
                /// Without time limits the tag is registered with a null expiry, so it never
                /// expires. With limits it is registered only when both min and max times are known
                /// and a limit has no band or a band open over that range. The first such limit
                /// sets the expiry to min time plus its TimeLimit. Example: min 0:20:00 with a
                /// limit of 0:15:00 gives an expiry of 0:35:00. If no limit qualifies, nothing is
                /// registered.
                /// </summary>
                public void RegsiterPrePoint(PrePointRegister prepoint, CardNumber[] cardsPunched, TimeSpan? minTime, TimeSpan? maxTime)
                {
                    TimeSpan? expiry = null;
                    bool register = true;
                    if (prepoint.PrePointTimeLimit != null && prepoint.PrePointTimeLimit.Length > 0)
                    {
                        register = false;
                        if (minTime.HasValue && maxTime.HasValue)
                            foreach (PrePointRegisterPrePointTimeLimit prepointLimit in prepoint.PrePointTimeLimit)
                            {
                                if (prepointLimit.OpenBand == null || openBandResultComponent.IsOpen(prepointLimit.OpenBand, minTime.Value, maxTime.Value))
                                {
                                    register = true;
                                    expiry = minTime + prepointLimit.TimeLimit;
                                    break;
                                }
                            }
                    }
                    if (register)
                        RegsiterPrePoint(prepoint.PrePointControl.PrePointName, prepoint.PrePointControl.PerCard, cardsPunched, expiry);
                }

                /// <summary>
                /// Adds the tag or overwrites its expiry, so registering again refreshes the expiry
                /// rather than creating a duplicate.
                /// </summary>
                public void RegsiterPrePoint(string prePointName, bool perCard, CardNumber[] cardsPunched, TimeSpan? expiry)
                {
                    if (perCard)
                    {
                        foreach (CardNumber card in cardsPunched)
                        {
                            if (!prePointsVisitedCard[card].ContainsKey(prePointName))
                                prePointsVisitedCard[card].Add(prePointName, expiry);
                            else
                                prePointsVisitedCard[card][prePointName] = expiry;
                        }
                    }
                    else
                    {
                        if (!prePointsVisitedTeam.ContainsKey(prePointName))
                            prePointsVisitedTeam.Add(prePointName, expiry);
                        else
                            prePointsVisitedTeam[prePointName] = expiry;
                    }
                }

                /// <summary>
                /// Each pending registration counts against the team and card limits whether it is
                /// per-card or not. Example: TeamLimit 3, with 2 tags held and 2 wanting to
                /// register, gives 4 &gt; 3, so the result is true.
                /// </summary>
                public bool WouldBeOverLimits(PrePointLimit limits, PrePointRegister [] pointsWantingToRegister, CardNumber[] cardsPunched)
                {
                    if (limits.TeamLimit != null)
                        if (prePointsVisitedTeam.Count + pointsWantingToRegister.Length > limits.TeamLimit.Value)
                            return true;
                    if (limits.CardLimit != null)
                        foreach (CardNumber card in cardsPunched)
                            if (prePointsVisitedCard[card].Count + pointsWantingToRegister.Length > limits.CardLimit.Value)
                                return true;
                    // A per-card total limit applies only when a pending registration is the same
                    // per-card tag. All cards holding that tag name are then counted, expired or
                    // not. Example: Limit 2 and two cards already holding it gives true.
                    if (limits.PerCardTotalLimit != null)
                    {
                        foreach (PrePointLimitPerCardTotalLimit pct in limits.PerCardTotalLimit)
                        {
                            bool gotClash = false;
                            foreach (PrePointRegister ppr in pointsWantingToRegister)
                                if (ppr.PrePointControl.PrePointName == pct.PrePointName && ppr.PrePointControl.PerCard)
                                {
                                    gotClash = true;
                                    break;
                                }
                            if (gotClash)
                            {
                                int count = 0;
                                foreach (CardNumber card in prePointsVisitedCard.Keys)
                                    foreach (string prep in prePointsVisitedCard[card].Keys)
                                    {
                                        if (prep == pct.PrePointName)
                                            count++;
                                    }
                                if (count >= pct.Limit)
                                    return true;
                            }
                        }
                    }
                    return false;
                }

                /// <summary>
                /// Removing a team tag that is absent has no effect. Per-card removal affects only
                /// the cards punched.
                /// </summary>
                public void ClearPrePoint(PrePointControl prepoint, CardNumber[] cardsPunched)
                {
                    if (prepoint.PerCard)
                    {
                        foreach (CardNumber card in cardsPunched)
                            if (prePointsVisitedCard[card].ContainsKey(prepoint.PrePointName))
                                prePointsVisitedCard[card].Remove(prepoint.PrePointName);
                    }
                    else
                        prePointsVisitedTeam.Remove(prepoint.PrePointName);
                }

                /// <summary>
                /// Empties each card's tags but keeps the card keys, so later per-card lookups
                /// still work.
                /// </summary>
                public void ClearAll ()
                {
                    foreach(CardNumber card in prePointsVisitedCard.Keys)
                        prePointsVisitedCard[card].Clear();
                    prePointsVisitedTeam.Clear();
                }

                /// <summary>
                /// Wraps every penalty collected so far in a ResultDetailTotal.
                /// </summary>
                public ResultDetailTotal TotalPenalties(ComplexScoringResult result)
                {
                    return new ResultDetailTotal(result, penalties.ToArray());
                }
            }
        }
    }
}
