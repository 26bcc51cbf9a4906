/*
 * Scores a team's punches for four kinds of complex-scoring game: commodities collected at some
 * controls and delivered at others, league fixtures with win points and promotion, loyalty-card
 * tiers with collectibles to buy, and reservoirs whose flow and pump state change minute by
 * minute. Each game is a processor nested in ResultProcessorContainer that derives from
 * ResultProcessorBaseNew and overrides its hooks. The league, loyalty-card and water-level
 * processors create their per-team state in InitaliseStorage, so that method has to run before any
 * punch is handled. ProcessPunch gets an invalid flag and skips most of its scoring when it is
 * set. AfterAllPunches turns totals built up over all punches into extra result lines, and
 * ExportColumns and PrintFooter report the stored state.
 */
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private partial class CommodityCollectionResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Runs three independent checks against the punched control, in this order:
                /// collecting commodities, delivering the commodities held, and the check-not-got
                /// control that can wipe holdings. A single control can carry more than one of
                /// these roles. When it does, commodities collected on this punch are already held
                /// when the delivery check runs.
                /// </summary>
                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (!invalid)
                    {
                        // commodity collection
                        if(punch.Control.ComplexScoringConfig.CommodityCollectionControl != null)
                        {
                            // Every collection control on the punched control is tested on its
                            // own, so one punch can pick up several commodities.
                            foreach(var x in punch.Control.ComplexScoringConfig.CommodityCollectionControl)
                            {
                                // Only collection controls that CommodityCollectionControlOpen
                                // reports as open for this punch are taken. Closed ones add no
                                // note and change no state.
                                if(CommodityCollectionControlOpen(x, punch))
                                {
                                    line.AddNote(x.CommodityName + " " + x.Value);
                                    // Every card that punched gets its own copy of the commodity.
                                    // The team list also gets one, so a delivery can later draw on
                                    // either per-card or per-team holdings.
                                    foreach(var card in punch.CardNumbersPunched)
                                    {
                                        commoditiesHeldPerCard[card].Add(x);
                                    }
                                    commoditiesHeldPerTeam.Add(x);
                                    // The Contains check keeps each control in this list at most
                                    // once, however many commodities it handed out.
                                    if (!controlsVisitedSinceLastDelivery.Contains(punch.Control))
                                    {
                                        controlsVisitedSinceLastDelivery.Add(punch.Control);
                                    }
                                } 
                            }
                        }

                        // check commodity delivered
                        if(punch.Control.ComplexScoringConfig.CommodityDeliveryControl != null)
                        {
                            // Holds one entry per delivery band that this punch counts toward. An
                            // unbanded control gets a single entry with a null band.
                            List<CommodityDeliveryControlRepresentation> cdcRepList = new List<CommodityDeliveryControlRepresentation>();

                            // With no bands, the control always accepts deliveries. Its null-band
                            // entry only matches held commodities whose OpenBand is also null, as
                            // decided by SameBand.
                            if (punch.Control.ComplexScoringConfig.CommodityDeliveryControl.CommodityDeliveryControlBand == null)
                            {
                                cdcRepList.Add(new CommodityDeliveryControlRepresentation(punch.Control, null));
                            }
                            else if(punch.AnyNonNullPunchTimes)
                            {
                                // find all bands this CDC is in right now
                                foreach (var band in punch.Control.ComplexScoringConfig.CommodityDeliveryControl.CommodityDeliveryControlBand)
                                {
                                    // A band is counted when it is open over the span from the
                                    // team's earliest to its latest punch time at this control. If
                                    // several bands pass, the punch delivers into each of them.
                                    if (openBandResultComponent.IsOpen(band.OpenBand, MinPunchTime(punch,false).Value, MaxPunchTime(punch,false).Value))
                                    {
                                        cdcRepList.Add(new CommodityDeliveryControlRepresentation(punch.Control, band));
                                    }
                                }
                            }

                            // The list is empty only when the control has bands and either none is
                            // open or the punch has no times. The holdings are still cleared
                            // further down, so anything carried here is lost.
                            if (cdcRepList.Count == 0)
                            {
                                line.AddNote("Closed");
                            }
                            else
                            {
                                // PerCard decides whether the holdings come from the punching
                                // cards or from the team as a whole.
                                ComplexScoringConfig.CommodityCollectionControl[] heldPerCard = CommodityCollectionControlsHeld(punch.Control.ComplexScoringConfig.CommodityDeliveryControl.PerCard, punch.CardNumbersPunched);

                                // When MaximumGroups is set, only the commodities from the
                                // highest-valued groups are delivered. Commodities without a group
                                // name do not count toward the number of groups.
                                if(punch.Control.ComplexScoringConfig.CommodityDeliveryControl.MaximumGroups.HasValue)
                                {
                                    List<string> distinctGroups = new List<string>();
                                    Dictionary<string, decimal> groupValues = new Dictionary<string, decimal>();
                                    foreach(var held in heldPerCard)
                                    {
                                        if(!string.IsNullOrEmpty(held.GroupName))
                                        {
                                            if (!distinctGroups.Contains(held.GroupName))
                                            {
                                                distinctGroups.Add(held.GroupName);
                                                groupValues.Add(held.GroupName, decimal.Zero);
                                            }
                                            // groupValues ends up holding the summed Value of the
                                            // held commodities in each group, and distinctGroups
                                            // keeps the groups in the order they were first met.
                                            groupValues[held.GroupName] += held.Value;
                                        }
                                    }
                                    // Trimming only happens when there are more groups than
                                    // allowed. Otherwise every held commodity is delivered,
                                    // ungrouped ones included.
                                    if(distinctGroups.Count > punch.Control.ComplexScoringConfig.CommodityDeliveryControl.MaximumGroups.Value)
                                    {
                                        // sort collected groups by their total value
                                        string[] keepAssets = distinctGroups.ToArray();
                                        // Sorting is descending by total group value, so the first
                                        // entries in keepAssets are the highest-valued groups. For
                                        // example, with totals A=5, B=20 and C=10 and a maximum of
                                        // 2, the sorted order is B, C, A, so groups B and C are
                                        // kept and A is dropped.
                                        Array.Sort(keepAssets, (xGroupName, yGroupName) =>
                                        {
                                            // Array.Sort is not a stable sort, so when two groups
                                            // have equal totals it is not defined which one stays
                                            // ahead of the other.
                                            return groupValues[yGroupName].CompareTo(groupValues[xGroupName]);
                                        }
                                        );
                                        // keep only the commodities of the first groups up to the maximum
                                        List<ComplexScoringConfig.CommodityCollectionControl> heldPerCardList = new List<ComplexScoringConfig.CommodityCollectionControl>();
                                        // This branch only runs when distinctGroups has more
                                        // entries than MaximumGroups, so keepAssets[keepFrom] is
                                        // always in range. The rebuilt list is ordered group by
                                        // group from the highest total down. Commodities with no
                                        // group name are not copied, so they are dropped once
                                        // trimming happens.
                                        for(int keepFrom = 0; keepFrom < punch.Control.ComplexScoringConfig.CommodityDeliveryControl.MaximumGroups.Value; keepFrom++)
                                        {
                                            foreach(var held in heldPerCard)
                                            {
                                                if(held.GroupName == keepAssets[keepFrom])
                                                {
                                                    heldPerCardList.Add(held);
                                                }
                                            }
                                        }
                                        heldPerCard = heldPerCardList.ToArray();
                                    }
                                }

                                // A held commodity is delivered at an entry only if its own
                                // OpenBand equals that entry's band by SameBand. Anything
                                // collected in another band is not scored here, but it is still
                                // cleared afterwards.
                                foreach(var cdcRep in cdcRepList)
                                {
                                    foreach(var heldCommodity in heldPerCard)
                                    {
                                        if(SameBand(heldCommodity.OpenBand,cdcRep.OpenBand))
                                        {
                                            commoditiesDelivered.Add(heldCommodity);
                                            // Each delivered commodity adds its Value as points to
                                            // the course's commodity points set, recorded against
                                            // this result line.
                                            new ResultDetail(Result, line).AddPoints(Result.course.ComplexScoringConfig.CommodityCollectionSettings.PointsSetNumber, heldCommodity.Value);
                                            // The count is looked up by value equality on the
                                            // entry (its control and band start). That lets
                                            // AfterAllPunches and ExportColumns find the same
                                            // entry using fresh instances.
                                            countCommoditiesDeliveredPerCDCBand[cdcRep]++;
                                        }
                                    }
                                }
                            }
                            // Holdings are cleared on every valid punch at a delivery control,
                            // whether the control was closed, delivered something or matched
                            // nothing.
                            ClearDownCommoditiesHeld(punch.Control.ComplexScoringConfig.CommodityDeliveryControl.PerCard, punch.CardNumbersPunched);
                        }

                        // check got control
                        if (punch.Control.ComplexScoringConfig.CommodityCheckNotGotControl != null)
                        {
                            // When any held commodity carries the named commodity, the note is
                            // added once and the holdings covered by PerCard are cleared. The
                            // return then stops the scan so this happens only once per punch.
                            foreach(var held in CommodityCollectionControlsHeld(punch.Control.ComplexScoringConfig.CommodityCheckNotGotControl.PerCard, punch.CardNumbersPunched))
                            {
                                if (held.CommodityName == punch.Control.ComplexScoringConfig.CommodityCheckNotGotControl.CommodityName)
                                {
                                    line.AddNote(punch.Control.ComplexScoringConfig.CommodityCheckNotGotControl.CommodityName);
                                    ClearDownCommoditiesHeld(punch.Control.ComplexScoringConfig.CommodityCheckNotGotControl.PerCard, punch.CardNumbersPunched);
                                    return;
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// For every banded delivery control, each band that has a non-empty
                /// BonusPenaltyRange gets its own result line with no punch. That line is scored on
                /// how many commodities were delivered into that control and band. A band with no
                /// deliveries is still looked up in the counts.
                /// </summary>
                public override void AfterAllPunches()
                {
                    // this must be done even if invalid or not punched
                    base.AfterAllPunches();

                    foreach (var control in Result.course.OnlyVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.CommodityDeliveryControl != null &&
                            control.ComplexScoringConfig.CommodityDeliveryControl.CommodityDeliveryControlBand != null)
                        {
                            // bands
                            foreach(var band in control.ComplexScoringConfig.CommodityDeliveryControl.CommodityDeliveryControlBand)
                            {
                                if(band.BonusPenaltyRange != null && band.BonusPenaltyRange.Length > 0)
                                {
                                    // bonuses
                                    ResultLine bonusLine = new ResultLine(Result, null, false);

                                    // The line is labelled with the control's short name plus "
                                    // Count", the same suffix used by the count export columns.
                                    bonusLine.DescriptionForNoPunch = Result.course.Event.ControlNamingModel.CourseControlNameShort(control) + " Count";

                                    // A new representation is built here just to serve as a lookup
                                    // key. It finds the stored count because equality compares the
                                    // control and the band start, not the instance.
                                    bonusPenaltyRangeResultComponent.AddRangeResultToCurrentLine(Result, bonusLine, band.BonusPenaltyRange, countCommoditiesDeliveredPerCDCBand[new CommodityDeliveryControlRepresentation(control, band)]);
                                    Result.AddLine(bonusLine);
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Two null bands are the same and a null band never matches a non-null one.
                /// Otherwise From and To must each be either both missing or both equal. For
                /// example, From 10/To 20 matches From 10/To 20, while From 10/To 20 against From
                /// 10 with no To does not. This compares both ends, while representation equality
                /// compares only the start.
                /// </summary>
                private bool SameBand(ComplexScoringConfig.OpenBand x, ComplexScoringConfig.OpenBand y)
                {
                    bool same = true;
                    if (x == null && y == null)
                    {
                        same = true;
                    }
                    else if (x == null && y != null)
                    {
                        same = false;
                    }
                    else if (x != null && y == null)
                    {
                        same = false;
                    }
                    else
                    {
                        if (x.From.HasValue != y.From.HasValue)
                        {
                            same = false;
                        }
                        if (x.From.HasValue && y.From.HasValue)
                        {
                            if(x.From.Value != y.From.Value)
                            {
                                same = false;
                            }
                        }
                        if (x.To.HasValue != y.To.HasValue)
                        {
                            same = false;
                        }
                        if (x.To.HasValue && y.To.HasValue)
                        {
                            if (x.To.Value != y.To.Value)
                            {
                                same = false;
                            }
                        }
                    }
                    return same;
                }

                /// <summary>
                /// Adds to the base columns one value column per band start and commodity name,
                /// then one count column per delivery control and band that has a stored count.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> exportColumnList = new List<ExportColumn>(base.ExportColumns);

                        foreach(var bandStart in allBandStarts)
                        {
                            string bandSuffix = string.Empty;
                            // A zero band start adds no suffix. So a commodity called Gold gets
                            // the heading "Gold" at start zero and "Gold " plus the formatted
                            // elapsed time for any later start.
                            if(bandStart != TimeSpan.Zero)
                            {
                                bandSuffix = " " + Result.course.Event.CombinedEvent.FormatTimespanElapsed(bandStart);
                            }
                            foreach(var commodity in allCommodities)
                            {
                                decimal sum = 0M;
                                // The sum covers every delivered copy of the commodity whose band
                                // begins at this start, so deliveries from separate controls
                                // sharing a band start are added together.
                                foreach(var delivery in commoditiesDelivered)
                                {
                                    if(delivery.CommodityName == commodity && OpenBandTimeFrom(delivery.OpenBand) == bandStart)
                                    {
                                        sum += delivery.Value;
                                    }
                                }
                                exportColumnList.Add(new ExportColumnString(Result.entryConcrete, sum.ToString(), commodity + bandSuffix));
                            }
                        }

                        foreach(var cdcRep in countCommoditiesDeliveredPerCDCBand.Keys)
                        {
                            string bandSuffix = string.Empty;
                            // The suffix needs both a band and a non-zero start. Unbanded controls
                            // and bands starting at zero are headed with just the control name and
                            // " Count".
                            if(cdcRep.OpenBand != null && cdcRep.BandStart != TimeSpan.Zero)
                            {
                                bandSuffix = " " + Result.course.Event.CombinedEvent.FormatTimespanElapsed(cdcRep.BandStart);
                            }
                            exportColumnList.Add(new ExportColumnInt(Result.entryConcrete, countCommoditiesDeliveredPerCDCBand[cdcRep], Result.course.Event.ControlNamingModel.CourseControlNameShort(cdcRep.Control) + bandSuffix + " Count"));

                        }
                        return exportColumnList.ToArray();
                    }
                }

                /// <summary>
                /// Pairs a delivery control with one of its bands, or with null when the control is
                /// unbanded. Two instances are equal when they hold the same control and their
                /// bands start at the same time. The band's end plays no part, so two bands of one
                /// control with the same start share one count. GetHashCode is built from the same
                /// two values, which keeps it consistent with Equals.
                /// </summary>
                private class CommodityDeliveryControlRepresentation
                {
                    private CourseControl control;
                    private ComplexScoringConfig.CommodityDeliveryControlBand band;

                    /// <summary>
                    /// The null checks come first so that Equals, which reads fields of its
                    /// argument, is never reached with null. Two null references compare as equal.
                    /// </summary>
                    public static bool operator ==(CommodityDeliveryControlRepresentation x, CommodityDeliveryControlRepresentation y)
                    {
                        if (ReferenceEquals(x, y))
                        {
                            return true;
                        }
                        if (ReferenceEquals(x, null))
                        {
                            return false;
                        }
                        if (ReferenceEquals(y, null))
                        {
                            return false;
                        }

                        return x.Equals(y);
                    }

                    public static bool operator !=(CommodityDeliveryControlRepresentation x, CommodityDeliveryControlRepresentation y)
                    {
                        return !(x == y);
                    }


                    public CommodityDeliveryControlRepresentation(CourseControl control, ComplexScoringConfig.CommodityDeliveryControlBand band)
                    {
                        this.control = control;
                        this.band = band;
                    }

                    public CourseControl Control
                    {
                        get { return control; }
                    }

                    /// <summary>
                    /// Returns null for an unbanded control. SameBand then only matches it against
                    /// commodities that have no band.
                    /// </summary>
                    public ComplexScoringConfig.OpenBand OpenBand
                    {
                        get
                        {
                            if(band == null)
                            {
                                return null;
                            }
                            return band.OpenBand;
                        }
                    }

                    /// <summary>
                    /// Derived from OpenBand on each read, so it always follows the stored band and
                    /// needs no field of its own.
                    /// </summary>
                    public TimeSpan BandStart
                    {
                        get
                        {
                            return OpenBandTimeFrom(OpenBand);
                        }
                    }

                    /// <summary>
                    /// Any object that is not a representation, null included, falls through to the
                    /// base comparison, which for a different object gives false.
                    /// </summary>
                    public override bool Equals(object obj)
                    {
                        if (obj is CommodityDeliveryControlRepresentation)
                        {
                            return Equals(obj as CommodityDeliveryControlRepresentation);
                        }
                        return base.Equals(obj);
                    }

                    public bool Equals(CommodityDeliveryControlRepresentation obj)
                    {
                        // control is compared with ==, and the bands are compared only by their
                        // start as given by OpenBandTimeFrom.
                        return control == obj.control && OpenBandTimeFrom(OpenBand) == OpenBandTimeFrom(obj.OpenBand);
                    }

                    public override int GetHashCode()
                    {
                        // Both parts of the hash are the ones Equals compares, so equal instances
                        // always hash alike.
                        return control.GetHashCode() ^ OpenBandTimeFrom(OpenBand).GetHashCode();
                    }
                }
            }

            /// <summary>
            /// Plays a league game. The team's current division, points and promotions are kept by
            /// a LeagueLevelResultComponent. This class records which fixtures were played in each
            /// league and which win points were visited, and it decides whether each fixture counts
            /// as a win or a draw.
            /// </summary>
            private class LeaguesResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Names of win points the team has reached. A name enters the list once; later
                /// visits only add a note.
                /// </summary>
                private List<string> winPointsVisited;

                /// <summary>
                /// For each league, the highest fixture index counted so far. It starts at -1 so
                /// that the first fixture in any league passes the order test for a win.
                /// </summary>
                private int[] leagueCurrentFixturePointer;
                /// <summary>
                /// For each league, the fixture indices already played, so a fixture can score only
                /// once per league.
                /// </summary>
                private List<int>[] fixturesPlayedPerLeague;

                private LeagueLevelResultComponent leagueLevelResultComponent;

                public LeaguesResultProcessor(ComplexScoringResult result) : base(result) { }

                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.course.ComplexScoringConfig.LeagueSettings != null;
                    }
                }

                public override void InitaliseStorage()
                {
                    winPointsVisited = new List<string>();

                    // These arrays and the league levels share the order of LeagueSettings.League,
                    // so the component's CurrentLeaguePointer indexes all of them.
                    leagueCurrentFixturePointer = new int[Result.course.ComplexScoringConfig.LeagueSettings.League.Length];
                    fixturesPlayedPerLeague = new List<int>[Result.course.ComplexScoringConfig.LeagueSettings.League.Length];
                    
                    ComplexScoringConfig.LeagueLevel[] leagueLevels = new ComplexScoringConfig.LeagueLevel[Result.course.ComplexScoringConfig.LeagueSettings.League.Length];

                    for (int i = 0; i < Result.course.ComplexScoringConfig.LeagueSettings.League.Length; i++)
                    {
                        leagueCurrentFixturePointer[i] = -1;
                        fixturesPlayedPerLeague[i] = new List<int>();
                        leagueLevels[i] = Result.course.ComplexScoringConfig.LeagueSettings.League[i].LeagueLevel;
                    }

                    leagueLevelResultComponent = new LeagueLevelResultComponent(leagueLevels);
                }

                /// <summary>
                /// Validity depends only on the league component, which is given the control and
                /// the team's latest punch time at it.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    bool isInvalid = false;
                    
                    if (leagueLevelResultComponent.IsInvalid(Result, line, punch.Control, MaxPunchTime(punch,false)))
                    {
                        isInvalid = true;
                    }
                    return isInvalid;
                }

                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    // The league component sees every punch, including invalid ones, before any
                    // league scoring is done.
                    leagueLevelResultComponent.ProcessPunch(Result, line, punch, invalid);
                    if (!invalid)
                    {

                        // leagues
                        if (punch.Control.ComplexScoringConfig.LeagueControl != null)
                        {
                            // The first LeagueControl whose DivisionName matches the team's
                            // current league is used. A control with no entry for that league only
                            // adds a note.
                            ComplexScoringConfig.LeagueControl usingLeagueControl = null;
                            // get corresponding control
                            foreach (var leagueControl in punch.Control.ComplexScoringConfig.LeagueControl)
                            {
                                if (leagueControl.DivisionName == leagueLevelResultComponent.CurrentLeagueName)
                                {
                                    usingLeagueControl = leagueControl;
                                    break;
                                }
                            }
                            if (usingLeagueControl == null)
                            {
                                line.AddNote("No fixture for " + leagueLevelResultComponent.CurrentLeagueName);
                            }
                            else
                            {
                                line.AddNote(usingLeagueControl.Fixture);
                                // int.MinValue stays as a marker for a fixture name that is not in
                                // the current league's fixture list.
                                int fixtureIndex = int.MinValue;
                                // find the fixture, check for match
                                for (int i = 0; i < Result.course.ComplexScoringConfig.LeagueSettings.League[leagueLevelResultComponent.CurrentLeaguePointer].Fixture.Length; i++)
                                {
                                    if (Result.course.ComplexScoringConfig.LeagueSettings.League[leagueLevelResultComponent.CurrentLeaguePointer].Fixture[i].Name == usingLeagueControl.Fixture)
                                    {
                                        fixtureIndex = i;
                                        break;
                                    }
                                }
                                if (fixtureIndex < 0)
                                {
                                    line.AddNote("Cannot find fixture!");
                                }
                                else
                                {
                                    // A repeated fixture in the same league is noted and scores
                                    // nothing. The same fixture name can still score again after a
                                    // move to another league, since played fixtures are stored per
                                    // league.
                                    if (fixturesPlayedPerLeague[leagueLevelResultComponent.CurrentLeaguePointer].Contains(fixtureIndex))
                                    {
                                        line.AddNote("Already played");
                                    }
                                    else
                                    {
                                        fixturesPlayedPerLeague[leagueLevelResultComponent.CurrentLeaguePointer].Add(fixtureIndex);

                                        // only the latest fixture so far can be a win
                                        bool win = false;
                                        // A fixture can only be a win if its index is not below
                                        // the highest index played so far in this league. For
                                        // example, playing index 3 and then index 1 makes index 1
                                        // a draw. If that test passes, it is also a win only when
                                        // no win point is named or the named win point was already
                                        // visited.
                                        if (fixtureIndex >= leagueCurrentFixturePointer[leagueLevelResultComponent.CurrentLeaguePointer])
                                        {
                                            leagueCurrentFixturePointer[leagueLevelResultComponent.CurrentLeaguePointer] = fixtureIndex;
                                            if (string.IsNullOrEmpty(usingLeagueControl.WinPointName) || winPointsVisited.Contains(usingLeagueControl.WinPointName))
                                            {
                                                win = true;
                                            }
                                        }
                                        line.AddNote(win ? "Win" : "Draw");

                                        // A win adds WinPoints and any other counted fixture adds
                                        // DrawPoints, both through the component so they go to the
                                        // current league.
                                        leagueLevelResultComponent.AddPoints(line, win ? Result.course.ComplexScoringConfig.LeagueSettings.WinPoints : Result.course.ComplexScoringConfig.LeagueSettings.DrawPoints);
                                    }
                                }
                            }
                        }


                        // win points
                        if (punch.Control.ComplexScoringConfig.LeagueWinControl != null)
                        {
                            // The win-point check comes after the fixture check, so a control that
                            // is both a fixture and a win point does not count its own win point
                            // for that fixture.
                            if (winPointsVisited.Contains(punch.Control.ComplexScoringConfig.LeagueWinControl.Name))
                            {
                                line.AddNote("Already visited");
                            }
                            else
                            {
                                winPointsVisited.Add(punch.Control.ComplexScoringConfig.LeagueWinControl.Name);
                            }
                        }

                        // promotion
                        if (punch.Control.ComplexScoringConfig.LeaguePromotionControl != null)
                        {
                            // Promotion comes last in the punch, so any fixture on the same
                            // control is scored in the league the team was in before promotion.
                            leagueLevelResultComponent.AttemptPromotion(line);
                        }
                        
                    }
                }

                public override void AfterAllPunches()
                {
                    base.AfterAllPunches();

                    leagueLevelResultComponent.AfterAllPunches(Result);
                }

                public override void CalcFinalResult()
                {
                    leagueLevelResultComponent.CalcFinalResult(Result);
                }

                public override string[][] PrintFooter
                {
                    get
                    {
                        // Footer rows from the base come first, followed by the league component's
                        // rows.
                        var base_printFooter = new List<string[]>(base.PrintFooter);
                        base_printFooter.AddRange(leagueLevelResultComponent.PrintFooter(Result));

                        return base_printFooter.ToArray();
                    }
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> exportColumnList = new List<ExportColumn>(base.ExportColumns);
                        exportColumnList.AddRange(leagueLevelResultComponent.ExportColumns(Result));

                        return exportColumnList.ToArray();
                    }
                }
            }

            /// <summary>
            /// Plays a loyalty-card game. Its tiers are handled as league levels by a
            /// LeagueLevelResultComponent. Loyalty controls earn tier points once per control and
            /// once per location in each tier, collectibles are bought with the current tier's
            /// points, and a final bonus depends on how many collectibles were bought.
            /// </summary>
            private class LoyaltyCardResultProcessor : ResultProcessorBaseNew
            {
                private VisitedBeforeComponent visitedBeforeComponent;
                private BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;
                private LeagueLevelResultComponent leagueLevelResultComponent;

                /// <summary>
                /// For each tier, in the order of LoyaltyCardSettings.Tier, the locations already
                /// visited, so one location can earn points once in every tier.
                /// </summary>
                private List<int>[] locationsVisitedPerTier;
                /// <summary>
                /// Names of collectibles bought. Their count drives both the bonus and the
                /// Collectibles export column.
                /// </summary>
                private List<string> collectiblesGot;

                /// <summary>
                /// Remains null unless the tier in use at the end has a CollectibleBonus, and it is
                /// exported as it stands.
                /// </summary>
                private ResultDetailTotal collectiblesBonus;

                public LoyaltyCardResultProcessor(ComplexScoringResult result) : base(result) { }

                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.course.ComplexScoringConfig.LoyaltyCardSettings != null;
                    }
                }

                public override void InitaliseStorage()
                {
                    visitedBeforeComponent = new VisitedBeforeComponent();
                    bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();

                    collectiblesGot = new List<string>();
                    collectiblesBonus = null;

                    locationsVisitedPerTier = new List<int>[Result.course.ComplexScoringConfig.LoyaltyCardSettings.Tier.Length];
                    ComplexScoringConfig.LeagueLevel[] leagueLevels = new ComplexScoringConfig.LeagueLevel[Result.course.ComplexScoringConfig.LoyaltyCardSettings.Tier.Length];
                    for (int i = 0; i < Result.course.ComplexScoringConfig.LoyaltyCardSettings.Tier.Length; i++)
                    {
                        locationsVisitedPerTier[i] = new List<int>();
                        leagueLevels[i] = Result.course.ComplexScoringConfig.LoyaltyCardSettings.Tier[i].LeagueLevel;
                    }

                    leagueLevelResultComponent = new LeagueLevelResultComponent(leagueLevels);
                }

                /// <summary>
                /// Every check runs even after an earlier one fails, so one punch can collect
                /// several notes. The loyalty-control checks test the control before its location.
                /// A control visited before is reported as such, and only a fresh control is tested
                /// for its location within the current tier.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    bool isInvalid = false;

                    if (leagueLevelResultComponent.IsInvalid(Result, line, punch.Control, MaxPunchTime(punch,false)))
                    {
                        isInvalid = true;
                    }

                    // loyalty card
                    if (punch.Control.ComplexScoringConfig.LoyaltyCardControl != null)
                    {
                        if (visitedBeforeComponent.VisitedBefore(punch.Control))
                        {
                            line.AddNote("Visited before");
                            isInvalid = true;
                        }
                        else if (locationsVisitedPerTier[leagueLevelResultComponent.CurrentLeaguePointer].Contains(punch.Control.ComplexScoringConfig.LoyaltyCardControl.Location))
                        {
                            line.AddNote("Already visited PP this tier");
                            isInvalid = true;
                        }
                    }

                    // buying collectibles
                    if (punch.Control.ComplexScoringConfig.LoyaltyCardAccuireCollectible != null)
                    {
                        if (collectiblesGot.Contains(punch.Control.ComplexScoringConfig.LoyaltyCardAccuireCollectible.CollectibleName))
                        {
                            line.AddNote("Already acquired");
                            isInvalid = true;
                        }
                        else
                        {
                            // The cost depends on the current tier. A tier with no cost entry
                            // cannot buy the collectible, and a cost above the current points
                            // blocks the purchase. For example, a cost of 30 with 25 points gives
                            // "Not enough points".
                            int? cost = GetCostForCollectible(punch.Control.ComplexScoringConfig.LoyaltyCardAccuireCollectible.CostPerTier);
                            if (cost == null)
                            {
                                line.AddNote("Not available on " + leagueLevelResultComponent.CurrentLeagueName);
                                isInvalid = true;
                            }
                            else if (cost.Value > leagueLevelResultComponent.CurrentLeaguePoints)
                            {
                                line.AddNote("Not enough points");
                                isInvalid = true;
                            }
                        }
                    }

                    return isInvalid;
                }

                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    // The component sees every punch, invalid or not, before this processor's own
                    // scoring.
                    leagueLevelResultComponent.ProcessPunch(Result, line, punch, invalid);

                    if (!invalid)
                    {
                        // loyalty card
                        if (punch.Control.ComplexScoringConfig.LoyaltyCardControl != null)
                        {
                            visitedBeforeComponent.AddControlVisit(punch.Control);
                            // The location is recorded against the tier current before promotion,
                            // because promotion is handled last in this method.
                            locationsVisitedPerTier[leagueLevelResultComponent.CurrentLeaguePointer].Add(punch.Control.ComplexScoringConfig.LoyaltyCardControl.Location);

                            leagueLevelResultComponent.AddPoints(line, punch.Control.ComplexScoringConfig.LoyaltyCardControl.Points);
                        }

                        // collectibles
                        if (punch.Control.ComplexScoringConfig.LoyaltyCardAccuireCollectible != null)
                        {
                            collectiblesGot.Add(punch.Control.ComplexScoringConfig.LoyaltyCardAccuireCollectible.CollectibleName);
                            // The cost is looked up again for the current tier and taken off as
                            // negative points. The purchase is recorded whether or not a cost is
                            // found.
                            int? cost = GetCostForCollectible(punch.Control.ComplexScoringConfig.LoyaltyCardAccuireCollectible.CostPerTier);
                            if (cost != null)
                            {
                                leagueLevelResultComponent.AddPoints(line, -cost.Value);
                            }
                        }

                        // promotion
                        if (punch.Control.ComplexScoringConfig.LeaguePromotionControl != null)
                        {
                            leagueLevelResultComponent.AttemptPromotion(line);
                        }
                    }
                }

                /// <summary>
                /// Returns the cost of the first entry whose TierName equals the current tier name,
                /// or null if no entry matches.
                /// </summary>
                private int? GetCostForCollectible(ComplexScoringConfig.LoyaltyCardAccuireCollectibleCostPerTier[] costs)
                {
                    foreach (var costPerTier in costs)
                    {
                        if (costPerTier.TierName == leagueLevelResultComponent.CurrentLeagueName)
                        {
                            return costPerTier.Cost;
                        }
                    }
                    return null;
                }

                public override void AfterAllPunches()
                {
                    base.AfterAllPunches();
                    leagueLevelResultComponent.AfterAllPunches(Result);

                    // The bonus uses the tier the team is in after the component's
                    // AfterAllPunches, applied to the number of collectibles bought.
                    if (Result.course.ComplexScoringConfig.LoyaltyCardSettings.Tier[leagueLevelResultComponent.CurrentLeaguePointer].CollectibleBonus != null)
                    {
                        collectiblesBonus = bonusPenaltyRangeResultComponent.AddRangeResultLines(Result, Result.course.ComplexScoringConfig.LoyaltyCardSettings.Tier[leagueLevelResultComponent.CurrentLeaguePointer].CollectibleBonus, collectiblesGot.Count, "Collectible Bonus");
                    }
                }

                public override void CalcFinalResult()
                {
                    leagueLevelResultComponent.CalcFinalResult(Result);
                }

                public override string[][] PrintFooter
                {
                    get
                    {
                        var base_printFooter = new List<string[]>(base.PrintFooter);
                        base_printFooter.AddRange(leagueLevelResultComponent.PrintFooter(Result));
                        
                        return base_printFooter.ToArray();
                    }
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> exportColumnList = new List<ExportColumn>(base.ExportColumns);
                        exportColumnList.AddRange(leagueLevelResultComponent.ExportColumns(Result));

                        // Collectibles and Collectible Bonus are always exported, even when the
                        // bonus was never calculated.
                        exportColumnList.Add(new ExportColumnInt(Result.entryConcrete, collectiblesGot.Count, "Collectibles"));
                        exportColumnList.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, collectiblesBonus, "Collectible Bonus", false));

                        return exportColumnList.ToArray();
                    }
                }
            }

            private partial class WaterLevelResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Used for the reservoirs' bonus and penalty ranges.
                /// </summary>
                private BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;

                /// <summary>
                /// all the min flows no not constant, they have to be looked up at the time of the punch.
                /// </summary>
                private Dictionary<int, int> minFlowRates;

                /// <summary>
                /// For each reservoir, the floor of the largest To in its BonusPenaltyRange, with 0
                /// as the lowest value. For example, ranges ending at 4.5 and 12.7 give 12. The
                /// comparison uses the unfloored To, so a To of 0.5 still stores 0.
                /// </summary>
                private Dictionary<int, int> floodLevels;

                /// <summary>
                /// Keyed by reservoir number, then by minute, holding the monitored level at the
                /// end of that minute. Each reservoir starts with minute 0 at 0.
                /// </summary>
                private Dictionary<int, Dictionary<int, int>> reservoirMonitoring;
                /// <summary>
                /// Keyed by reservoir number, then by minute, holding the summed change in flow
                /// rate in that minute. Minute 0 holds the reservoir's StartingFlowRate.
                /// </summary>
                private Dictionary<int, Dictionary<int, int>> changesInFlow;
                /// <summary>
                /// Keyed by reservoir number, then by minute, holding the pump state set in that
                /// minute. Minute 0 holds StartingPumpOn.
                /// </summary>
                private Dictionary<int, Dictionary<int, bool>> pumpOns;

                /// <summary>
                /// One map per reservoir from an int key to a ResultDetailTotal. Each map is
                /// created empty here.
                /// </summary>
                private Dictionary<int, Dictionary<int, ResultDetailTotal>> bonuses;

                public WaterLevelResultProcessor(ComplexScoringResult result) : base(result) { }

                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.course.ComplexScoringConfig.WaterLevelSettings != null;
                    }
                }

                /// <summary>
                /// Each reservoir Number has to be unique, because Dictionary.Add throws on a
                /// duplicate key.
                /// </summary>
                public override void InitaliseStorage()
                {
                    bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();

                    minFlowRates = new Dictionary<int, int>();
                    floodLevels = new Dictionary<int, int>();

                    reservoirMonitoring = new Dictionary<int, Dictionary<int, int>>();
                    changesInFlow = new Dictionary<int, Dictionary<int, int>>();
                    pumpOns = new Dictionary<int, Dictionary<int, bool>>();

                    bonuses = new Dictionary<int, Dictionary<int, ResultDetailTotal>>();

                    // set up initial values
                    foreach (var reservoir in Result.course.ComplexScoringConfig.WaterLevelSettings.Reservoir)
                    {
                        minFlowRates.Add(reservoir.Number, reservoir.MinFlowRateOut);

                        floodLevels.Add(reservoir.Number, 0);
                        foreach (var bpRange in reservoir.BonusPenaltyRange)
                        {
                            if (bpRange.To > floodLevels[reservoir.Number])
                            {
                                floodLevels[reservoir.Number] = (int)Math.Floor(bpRange.To);
                            }
                        }

                        reservoirMonitoring.Add(reservoir.Number, new Dictionary<int, int>());
                        changesInFlow.Add(reservoir.Number, new Dictionary<int, int>());
                        pumpOns.Add(reservoir.Number, new Dictionary<int, bool>());

                        bonuses.Add(reservoir.Number, new Dictionary<int, ResultDetailTotal>());

                        // for reservoir monitoring at END of minute
                        reservoirMonitoring[reservoir.Number].Add(0, 0);
                        changesInFlow[reservoir.Number].Add(0, reservoir.StartingFlowRate);
                        pumpOns[reservoir.Number].Add(0, reservoir.StartingPumpOn);
                    }
                }

                /// <summary>
                /// This processor never marks a punch invalid.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    return false;
                }

                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    // A punch with no times is noted and skipped before monitoring runs, so it
                    // changes nothing.
                    if (!punch.AnyNonNullPunchTimes)
                    {
                        line.AddNote("No punch time");
                        return;
                    }

                    // Monitoring is brought up to the earliest punch time before any change is
                    // stored, and this happens even for invalid punches.
                    CheckMonitoring(MinPunchTime(punch,false).Value);
                    // A change is filed under the minute after the one in which the punch
                    // happened. For example, elapsed times of 3:00 and 3:59 both floor to 3 and
                    // file under minute 4, which matches levels being kept at the end of each
                    // minute.
                    int time = (int)Math.Floor(MinPunchTime(punch,false).Value.TotalMinutes) + 1;


                    if (!invalid)
                    {
                        // water level flow control
                        if (punch.Control.ComplexScoringConfig.WaterLevelFlowControl != null)
                        {
                            // Changes for the same reservoir within one minute are added together.
                            int existingChange;
                            // TryGetValue leaves existingChange at 0 when the minute has no entry
                            // yet. The reservoir number has to be one set up in InitaliseStorage,
                            // otherwise the outer indexer throws KeyNotFoundException.
                            changesInFlow[punch.Control.ComplexScoringConfig.WaterLevelFlowControl.ReservoirNumber].TryGetValue(time, out existingChange);
                            changesInFlow[punch.Control.ComplexScoringConfig.WaterLevelFlowControl.ReservoirNumber][time] = existingChange + punch.Control.ComplexScoringConfig.WaterLevelFlowControl.Change;

                            // The note shows the flow rate at this minute after the change has
                            // been stored, and it marks the case where the pump is off at that
                            // minute.
                            string flowMessage = "Flow rate " + FlowRateOut(punch.Control.ComplexScoringConfig.WaterLevelFlowControl.ReservoirNumber, time);
                            if (!PumpOn(punch.Control.ComplexScoringConfig.WaterLevelFlowControl.ReservoirNumber, time))
                            {
                                flowMessage += " (pump off)";
                            }
                            line.AddNote(flowMessage);
                        }

                        // water level pump control
                        if (punch.Control.ComplexScoringConfig.WaterLevelPumpControl != null)
                        {
                            // Dictionary.Add throws if there is a second pump change for the
                            // same reservoir in the same minute.
                            pumpOns[punch.Control.ComplexScoringConfig.WaterLevelPumpControl.ReservoirNumber].Add(time, punch.Control.ComplexScoringConfig.WaterLevelPumpControl.FlowOn);
                        }
                    }
                }
            }
        }
    }
}
