/*
 * Scores two kinds of complex-scoring controls on a course: estimate races and portfolio trading.
 * For estimate races, each punch may declare a competitor's discipline, and start, transition and
 * finish controls then track which race each competitor is in and record per-discipline start and
 * finish times. At a valid finish, the elapsed time is compared with the time level the team
 * estimated, giving a bonus or a banded penalty. For portfolio controls, IsInvalid classifies each
 * punch as a buy, a repeated buy, a sell or none, and checks it against group, count, role and
 * timing limits in the settings. InitaliseStorage must run before any split is checked, because
 * every check reads the collections it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            /// <summary>
            /// class for calculation estimate races result.
            /// </summary>
            private partial class EstimateRaceResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Looks up the discipline declared for a competitor. The dictionary indexer throws
                /// if the competitor is not a key, so callers rely on every punch competitor having
                /// been added as a key, even if its value is still null.
                /// </summary>
                private ComplexScoringConfig.Discipline GetDiscipline(PunchCompetitor comp)
                {
                    return disciplinesPerComp[comp];
                }

                /// <summary>
                /// True as soon as any competitor's declared discipline is still null. With no
                /// competitors it returns false. It feeds the "Non Declaration" export column.
                /// </summary>
                private bool AnyCompNotDeclared
                {
                    get
                    {
                        foreach (var comp in disciplinesPerComp.Keys)
                        {
                            if (disciplinesPerComp[comp] == null)
                            {
                                return true;
                            }
                        }

                        return false;
                    }
                }

                /// <summary>
                /// Marks the given competitors as being inside the numbered race. Passing null
                /// clears it once a discipline leg or the race has finished, so a later finish or
                /// transition punch for the same race fails CheckCurrentRace.
                /// </summary>
                private void SetCurrentRace(PunchCompetitor[] comps, int? raceNumber)
                {
                    foreach (var comp in comps)
                    {
                        currentRacePerComp[comp] = raceNumber;
                    }
                }

                /// <summary>
                /// Succeeds only if every competitor's current race equals this race's number. A
                /// competitor with no current race fails the check. An empty array passes, because
                /// the loop never runs.
                /// </summary>
                private bool CheckCurrentRace(PunchCompetitor[] comps, ComplexScoringConfig.EstimateRace race)
                {
                    foreach (var comp in comps)
                    {
                        if (currentRacePerComp[comp] == null || currentRacePerComp[comp].Value != race.Number)
                        {
                            return false;
                        }
                    }

                    return true;
                }

                /// <summary>
                /// Holds per-race scoring state: the declared estimate, one start and one finish
                /// slot per discipline, a Complete flag that stops a race being scored twice, and
                /// the bonus details added when it finishes.
                /// </summary>
                private class EstimateRacesResultRace
                {
                    private string estimate = string.Empty;
                    private EstimateRace race;
                    public bool Complete;
                    public TimeSpan?[] DisciplineStartTimes;
                    public TimeSpan?[] DisciplineFinishTimes;
                    public List<ResultDetail> TotalBonus = new List<ResultDetail>();

                    /// <summary>
                    /// A null manual value leaves the estimate as an empty string. That string then
                    /// matches no level name at the finish, so the expected time stays zero and no
                    /// estimate bonus applies.
                    /// </summary>
                    public EstimateRacesResultRace(EstimateRace race, ManualValueString estimate)
                    {
                        this.race = race;
                        if (estimate != null)
                        {
                            this.estimate = estimate.Value;
                        }

                        // Both arrays are indexed by discipline position in race.Discipline, so
                        // index 0 is the first leg and Length - 1 is the last leg.
                        DisciplineStartTimes = new TimeSpan?[race.Discipline.Length];
                        DisciplineFinishTimes = new TimeSpan?[race.Discipline.Length];

                        for (int i = 0; i < race.Discipline.Length; i++)
                        {
                            DisciplineStartTimes[i] = null;
                            DisciplineFinishTimes[i] = null;
                        }
                    }

                    public string Estimate
                    {
                        get
                        {
                            return estimate;
                        }
                    }
                }

                /// <summary>
                /// Linear search of the configured races by number. It returns null when none
                /// matches.
                /// </summary>
                private EstimateRace FindRace(int raceNumber)
                {
                    foreach (var race in Result.CourseVariant.Course.ComplexScoringConfig.EstimateRaceSettings.EstimateRace)
                    {
                        if (raceNumber == race.Number)
                        {
                            return race;
                        }
                    }

                    return null;
                }

                /// <summary>
                /// This processor never rejects a split itself. ProcessPunch still skips splits
                /// whose Invalid flag is already set.
                /// </summary>
                public override bool IsInvalid(CalculatedResult.SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                /// Runs in two independent stages on one split. First, a declaration control
                /// records the competitors' discipline. Then, if the control is also a race control
                /// with at least one punch time, it is handled as a start, transition or finish for
                /// that race.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid && split.CourseControl.ComplexScoringConfig.EstimateRaceDeclaration != null)
                    {
                        DeclareDiscipline(split.PunchCompetitors, split.CourseControl.ComplexScoringConfig.EstimateRaceDeclaration.Discipline);
                    }

                    if (!split.Invalid && split.CourseControl.ComplexScoringConfig.EstimateRaceControl != null && split.AnyNonNullPunchTimes)
                    {
                        var race = FindRace(split.CourseControl.ComplexScoringConfig.EstimateRaceControl.RaceNumber);
                        switch (split.CourseControl.ComplexScoringConfig.EstimateRaceControl.ControlType)
                        {
                            case EstimateRaceControlType.Start:
                                // At a start, every punching competitor must be declared for the
                                // race's first discipline. Otherwise the processor-wide
                                // incorrect-discipline flag is set and nothing is recorded.
                                if (!CheckDiscipline(split.PunchCompetitors, race.Discipline[0]))
                                {
                                    hadIncorrectDiscipline = true;
                                    split.AddNote("Incorrect discipline");
                                }
                                else
                                {
                                    SetCurrentRace(split.PunchCompetitors, race.Number);
                                    // The earliest punch time among the competitors becomes the
                                    // start of discipline 0. The finish step later measures
                                    // elapsed time from this value.
                                    races[race.Number].DisciplineStartTimes[0] = split.PunchTime(MinOrMax.Min, null);
                                }

                                break;

                            case EstimateRaceControlType.Transition:
                                // A transition punch is split up by discipline. For each leg, it
                                // collects the competitors declared for that leg who punched here.
                                // Competitors in leg 0 are finishing the first leg, and
                                // competitors in any later leg are starting that leg.
                                for (int i = 0; i < race.Discipline.Length; i++)
                                {
                                    List<TimeSpan> times = new List<TimeSpan>();
                                    List<PunchCompetitor> comps = new List<PunchCompetitor>();
                                    for (int j = 0; j < Result.PunchCompetitors.Length; j++)
                                    {
                                        TimeSpan? time = split.PunchTime(null, Result.PunchCompetitors[j]);
                                        if (time.HasValue 
                                            && GetDiscipline(Result.PunchCompetitors[j]) != null 
                                            && GetDiscipline(Result.PunchCompetitors[j]).Name == race.Discipline[i].Name)
                                        {
                                            times.Add(time.Value);
                                            comps.Add(Result.PunchCompetitors[j]);
                                        }
                                    }

                                    if (times.Count > 0)
                                    {
                                        // When the control needs a minimum number of competitors,
                                        // a leg with fewer punches is noted and skipped. The other
                                        // legs are still processed. For example, if NumberToPunch
                                        // is 2 and only one competitor in leg 1 punched, leg 1
                                        // gets no start time.
                                        if (split.CourseControl.NumberToPunch != null && times.Count < split.CourseControl.NumberToPunch.Value)
                                        {
                                            split.AddNote(split.CourseControl.NumberToPunch.ToString() + " to dip");
                                            continue;
                                        }

                                        if (i == 0)
                                        {
                                            if (!CheckCurrentRace(comps.ToArray(), race))
                                            {
                                                split.AddNote("Not current race");
                                            }
                                            else
                                            {
                                                // The latest punch of the finishing group closes leg
                                                // 0, so the whole group must be through before the
                                                // leg counts as finished. Their current race is then
                                                // cleared.
                                                races[race.Number].DisciplineFinishTimes[i] = TimeFunctions.MaxTime(times.ToArray());
                                                SetCurrentRace(comps.ToArray(), null);
                                            }
                                        }
                                        else
                                        {
                                            // The earliest punch of the group starting leg i opens
                                            // that leg, and those competitors become part of this
                                            // race again.
                                            races[race.Number].DisciplineStartTimes[i] = TimeFunctions.MinTime(times.ToArray());
                                            SetCurrentRace(comps.ToArray(), race.Number);
                                        }
                                    }
                                }

                                break;

                            case EstimateRaceControlType.Finish:
                                // At the finish, every competitor must be declared for the race's
                                // last discipline and must currently be in this race. The second
                                // check stops a finish being accepted for a team that never
                                // started the race or had already finished a leg.
                                if (!CheckDiscipline(split.PunchCompetitors, race.Discipline[race.Discipline.Length - 1]))
                                {
                                    hadIncorrectDiscipline = true;
                                    split.AddNote("Incorrect discipline");
                                }
                                else if (!CheckCurrentRace(split.PunchCompetitors, race))
                                {
                                    split.AddNote("Not current race");
                                }
                                else
                                {
                                    // The latest punch marks the end of the last leg, and the
                                    // team's current race is cleared.
                                    races[race.Number].DisciplineFinishTimes[race.Discipline.Length - 1] = split.PunchTime(MinOrMax.Max, null);
                                    SetCurrentRace(split.PunchCompetitors, null);

                                    bool valid = true;
                                    // Each later leg's start must be recorded, and the previous
                                    // leg's finish must be recorded. The start must also be no
                                    // earlier than that finish. For example, a leg-1 start of
                                    // 10:05 after a leg-0 finish of 10:07 gives "Negative
                                    // transition", and the race is not scored.
                                    for (int i = 1; i < race.Discipline.Length; i++)
                                    {
                                        if (races[race.Number].DisciplineStartTimes[i] == null || races[race.Number].DisciplineFinishTimes[i - 1] == null)
                                        {
                                            split.AddNote("No transition");
                                            valid = false;
                                            break;
                                        }

                                        if (races[race.Number].DisciplineStartTimes[i].Value < races[race.Number].DisciplineFinishTimes[i - 1].Value)
                                        {
                                            split.AddNote("Negative transition");
                                            valid = false;
                                            break;
                                        }
                                    }

                                    if (valid)
                                    {
                                        // Complete is set on the first valid finish. A second
                                        // valid finish for the same race only adds a note, so the
                                        // bonus is never counted twice.
                                        if (races[race.Number].Complete)
                                        {
                                            split.AddNote("Already complete");
                                        }
                                        else
                                        {
                                            races[race.Number].Complete = true;

                                            // Elapsed time runs from the start of leg 0 to the
                                            // earliest punch at this finish control.
                                            TimeSpan elapsed = split.PunchTime(MinOrMax.Min, null).Value - races[race.Number].DisciplineStartTimes[0].Value;
                                            TimeSpan expected = TimeSpan.Zero;
                                            TimeSpan?       estimateBonus = null;
                                            TimeSpan?       minBonus = null;
                                            // One pass over the levels finds two things. It finds
                                            // the smallest bonus across all levels, kept as a
                                            // fallback for overrunning, and the time and bonus of
                                            // the level whose name equals the declared estimate.
                                            // If the names match no level, expected stays zero.
                                            foreach (var level in race.EstimateRaceLevel)
                                            {
                                                if (minBonus == null || level.Bonus < minBonus)
                                                {
                                                    minBonus = level.Bonus;
                                                }

                                                if (level.Name == races[race.Number].Estimate)
                                                {
                                                    expected = level.Time;
                                                    estimateBonus = level.Bonus;
                                                }
                                            }
                                            ResultDetail bonus = new ResultDetail(split, null);
                                            if (elapsed > expected)
                                            {
                                                // Penalty
                                                TimeSpan delta = elapsed - expected;
                                                // The overrun is charged in whole bands, rounded up.
                                                // For example, with a 60 s band and a 1 min amount,
                                                // 120 s over gives 2 bands and a 2 min penalty,
                                                // while 121 s over gives 3 bands and a 3 min
                                                // penalty.
                                                int penaltyBands = (int)Math.Ceiling(delta.TotalSeconds / Result.CourseVariant.Course.ComplexScoringConfig.EstimateRaceSettings.PenaltyBand.TotalSeconds);
                                                TimeSpan penalty = TimeSpan.FromMinutes(penaltyBands * Result.CourseVariant.Course.ComplexScoringConfig.EstimateRaceSettings.PenaltyAmount.TotalMinutes);
                                                bonus.AddPenaltyTime(penalty);

                                                // Smallest bonus?
                                                if (minBonus != null)
                                                {
                                                    // An overrunning team still gets the lowest level
                                                    // bonus as well as the penalty, so it can never
                                                    // receive more than the smallest bonus.
                                                    bonus.AddBonusTime(minBonus.Value);
                                                }
                                            }
                                            else
                                            {
                                                if (estimateBonus != null)
                                                {
                                                    // Finishing within the estimate earns that level's
                                                    // own bonus. Nothing is added when the estimate
                                                    // matched no level.
                                                    bonus.AddBonusTime(estimateBonus.Value);
                                                }
                                            }

                                            // The note shows the elapsed time, formatted by the
                                            // event's display rules, next to the declared
                                            // estimate, so the outcome can be checked by hand.
                                            split.AddNote(Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, elapsed) + " Declared: " + races[race.Number].Estimate);

                                            races[race.Number].TotalBonus.Add(bonus);
                                        }
                                    }
                                }

                                break;
                        }
                    }
                }

                /// <summary>
                /// Adds two columns to the base columns: whether any incorrect discipline was seen,
                /// and whether any competitor was never declared. Both are written with
                /// bool.ToString, giving "True" or "False". It then adds one group of result-detail
                /// columns per configured race, labelled with the race name, totalling that race's
                /// bonus and penalty details.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, CalculatedResult.SplitTotal splitTotal)
                {
                    List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
                    columns.Add(new ExportColumnString(entry, hadIncorrectDiscipline.ToString(), "Incorrect Discipline"));
                    columns.Add(new ExportColumnString(entry, AnyCompNotDeclared.ToString(), "Non Declaration"));

                    foreach (var race in Result.CourseVariant.Course.ComplexScoringConfig.EstimateRaceSettings.EstimateRace)
                    {
                        columns.AddRange(CalculatedResult.ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, new ResultDetailTotal(Result, races[race.Number].TotalBonus.ToArray()), race.Name, false));
                    }

                    return columns.ToArray();
                }
            }

            /// <summary>
            /// Processes course controls which represents visiting shops to buy shears, shares can be bought, sold and future shares can be bought using portfolio roles.
            /// </summary>
            private partial class PortfolioResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// The two components are created fresh in InitaliseStorage. The role component is
                /// given the result's punch competitors.
                /// </summary>
                private OpenBandResultComponent openBandResultComponent;
                private RoleResultComponent roleResultComponent;
                /// <summary>
                /// Configured companies keyed by name. Every company name on a portfolio control
                /// must be present here, or the punch is invalid.
                /// </summary>
                private Dictionary<string, PortfolioCompany> companies;
                private string lastPurchase;
                /// <summary>
                /// Names of every company bought at any time, kept even after a sale. It is used
                /// for the buy-once rule and for counting group purchases.
                /// </summary>
                private List<string> companiesPurchasedAtSomePoint;
                /// <summary>
                /// Current holdings keyed by company name. Its count is checked against the
                /// maximum-at-once limit and the one-group-at-a-time rule, and each entry's last
                /// purchase time is used for multi-dip detection.
                /// </summary>
                private Dictionary<string, PortfolioPurchaseDetails> portfolioPurchases;
                private Dictionary<string, decimal> portfolioProfits;
                private List<PortfolioImprovementControl> improvements;
                private decimal portfolioCompaniesInvestedInMultiplierBonus;
                private decimal portfolioRolePurchasesMadeMultiplierBonus;
                private decimal minNumDippedBonus = decimal.Zero;
                private string portfolioRoleSelected = null;
                private List<int> groupPurchaseOrder;
                private List<string> portfolioRolePurchases;
                /// <summary>
                /// Group numbers already sold. They block buying into that group again when
                /// CannotPurchaseGroupOnceSold is set.
                /// </summary>
                private List<int> groupsSold;
                private int? minNumberDipped = null;
                private List<PunchCompetitor> distinctPunchCompetitorsDipped;
                /// <summary>
                /// Time each role multiplier was last used. It is compared against
                /// PortfolioRoleMultiplierPurchaseCannotReuseWithin.
                /// </summary>
                private Dictionary<PortfolioRoleMultiplier, TimeSpan> portfolioRoleMultiplierLastUsed;

                public PortfolioResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                /// <summary>
                /// The processor takes part only when the course has portfolio settings. Every
                /// other member reads PortfolioSettings without a null check.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings != null;
                    }
                }

                /// <summary>
                /// Resets all per-result state so that one processor instance can score a result
                /// from scratch. It then fills companies from the settings. Dictionary.Add throws
                /// if two configured companies share a name.
                /// </summary>
                public override void InitaliseStorage()
                {
                    openBandResultComponent = new OpenBandResultComponent();
                    roleResultComponent = new RoleResultComponent(Result.PunchCompetitors);

                    companies = new Dictionary<string, PortfolioCompany>();
                    lastPurchase = null;
                    companiesPurchasedAtSomePoint = new List<string>();
                    portfolioPurchases = new Dictionary<string, PortfolioPurchaseDetails>();
                    portfolioProfits = new Dictionary<string, decimal>();
                    improvements = new List<PortfolioImprovementControl>();
                    portfolioCompaniesInvestedInMultiplierBonus = decimal.Zero;
                    portfolioRolePurchasesMadeMultiplierBonus = decimal.Zero;
                    minNumDippedBonus = decimal.Zero;
                    portfolioRoleSelected = null;
                    groupPurchaseOrder = new List<int>();
                    portfolioRolePurchases = new List<string>();
                    groupsSold = new List<int>();
                    minNumberDipped = null;
                    distinctPunchCompetitorsDipped = new List<PunchCompetitor>();
                    portfolioRoleMultiplierLastUsed = new Dictionary<PortfolioRoleMultiplier, TimeSpan>();

                    // The company list is loaded last, after every collection exists, so nothing
                    // below can see half-built state.
                    foreach (var company in Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PortfolioCompany)
                    {
                        companies.Add(company.Name, company);
                    }
                }

                /// <summary>
                /// Runs three separate checks, one for each kind of portfolio control on the split.
                /// It keeps going after a failure, so one punch can collect several notes while the
                /// result stays invalid.
                /// </summary>
                public override bool IsInvalid(CalculatedResult.SplitWorking split)
                {
                    bool invalid = false;

                    if (split.CourseControl.ComplexScoringConfig.PortfolioControl != null)
                    {
                        if (!split.AnyNonNullPunchTimes)
                        {
                            split.AddNote("No punch time");
                            invalid = true;
                        }
                        else if (!companies.ContainsKey(split.CourseControl.ComplexScoringConfig.PortfolioControl.CompanyName))
                        {
                            split.AddNote("Cannot find company!");
                            invalid = true;
                        }
                        else if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.FailedPurchasePunchInvalid)
                        {
                            PortfolioControlPunchType type = GetPunchType(split);
                            // Every type except Sell goes through PurchaseInvalid, including None.
                            // PurchaseInvalid reports None as already purchased.
                            if (type != PortfolioControlPunchType.Sell)
                            {
                                // buying
                                if (PurchaseInvalid(split, type))
                                {
                                    invalid = true;
                                }
                            }
                        }
                    }

                    if (split.CourseControl.ComplexScoringConfig.PortfolioImprovementControl != null)
                    {
                        if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings == null)
                        {
                            // Missing improvement settings only add a note. The punch is not made
                            // invalid, and the improvement checks are skipped.
                            split.AddNote("No improvement settings!");
                        }
                        else
                        {
                            // An improvement with a type can be held only once. An improvement
                            // with an empty type skips this duplicate check.
                            if (!string.IsNullOrEmpty(split.CourseControl.ComplexScoringConfig.PortfolioImprovementControl.Type))
                            {
                                foreach (var imp in improvements)
                                {
                                    if (imp.Type == split.CourseControl.ComplexScoringConfig.PortfolioImprovementControl.Type)
                                    {
                                        split.AddNote("Already have this improvement");
                                        invalid = true;
                                        break;
                                    }
                                }
                            }

                            // The cap counts every improvement held, whatever its type. For
                            // example, with MaximumImprovements set to 1, any second improvement
                            // punch is rejected.
                            if (improvements.Count >= Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings.MaximumImprovements)
                            {
                                split.AddNote("Already improved");
                                invalid = true;
                            }

                            // When required, at least one of the improvement's listed companies
                            // must be held now. Companies bought and later sold do not count.
                            if (split.CourseControl.ComplexScoringConfig.PortfolioImprovementControl.NeedPurchaseApplicableCompanyFirst)
                            {
                                int count = 0;
                                foreach (var comp in split.CourseControl.ComplexScoringConfig.PortfolioImprovementControl.Company)
                                {
                                    if (portfolioPurchases.ContainsKey(comp.Name))
                                    {
                                        count++;
                                    }
                                }

                                if (count == 0)
                                {
                                    split.AddNote("Not applicable");
                                    invalid = true;
                                }
                            }
                        }
                    }

                    // A sell-all control is only checked for a punch time. There are no holding
                    // checks here.
                    if (split.CourseControl.ComplexScoringConfig.PortfolioSellAllControl != null)
                    {
                        if (!split.AnyNonNullPunchTimes)
                        {
                            split.AddNote("No punch time");
                            invalid = true;
                        }
                    }

                    return invalid;
                }

                /// <summary>
                /// Classifies a portfolio punch. A control that can buy, through a buy percentage
                /// or a role purchase, gives Buy when the company is not held. If the company is
                /// held, it gives MultiDipBuy when the punch falls within the same-purchase window
                /// of the last purchase. In every other case, the control's Sell flag decides
                /// between Sell and None.
                /// </summary>
                private PortfolioControlPunchType GetPunchType(CalculatedResult.SplitWorking split)
                {
                    PortfolioControlPunchType punch = PortfolioControlPunchType.None;

                    if (split.CourseControl.ComplexScoringConfig.PortfolioControl.BuyPercentage > 0 || split.CourseControl.ComplexScoringConfig.PortfolioControl.PortfolioRolePurchase != null)
                    {
                        if (!portfolioPurchases.ContainsKey(split.CourseControl.ComplexScoringConfig.PortfolioControl.CompanyName))
                        {
                            punch = PortfolioControlPunchType.Buy;
                        }
                        else
                        {
                            // We may need to multidip
                            if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.TimeBetweenPurchasesToBeSamePurchase != null)
                            {
                                // For example, with a 10 s window and a last purchase at 10:00:00,
                                // a punch at 10:00:08 differs by 8 s and counts as part of the
                                // same purchase. A punch at 10:00:15 falls through to the Sell
                                // check.
                                TimeSpan diff = split.PunchTime(null).Value - portfolioPurchases[split.CourseControl.ComplexScoringConfig.PortfolioControl.CompanyName].LastPurchaseTime;
                                if (diff <= Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.TimeBetweenPurchasesToBeSamePurchase.Value)
                                {
                                    punch = PortfolioControlPunchType.MultiDipBuy;
                                }
                            }
                        }
                    }

                    if (punch == PortfolioControlPunchType.None)
                    {
                        if (split.CourseControl.ComplexScoringConfig.PortfolioControl.Sell)
                        {
                            punch = PortfolioControlPunchType.Sell;
                        }
                    }

                    return punch;
                }

                /// <summary>
                /// Returns whether a buy breaks any configured rule, adding a note for each rule
                /// broken. A multi-dip buy is always checked further. A plain buy is checked
                /// further only if repeat buying is allowed or the company was never bought before.
                /// Anything else, None included, is reported as already purchased.
                /// </summary>
                private bool PurchaseInvalid(CalculatedResult.SplitWorking split, PortfolioControlPunchType punchType)
                {
                    bool invalid = false;

                    if (punchType == PortfolioControlPunchType.MultiDipBuy ||
                        (punchType != PortfolioControlPunchType.None &&
                         (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.AllowPurchaseMoreThanOnce ||
                          !companiesPurchasedAtSomePoint.Contains(split.CourseControl.ComplexScoringConfig.PortfolioControl.CompanyName))))
                    {
                        // A role purchase is judged by role rules only. The group, count and
                        // multiplier checks in the other branch do not apply to it.
                        if (split.CourseControl.ComplexScoringConfig.PortfolioControl.PortfolioRolePurchase != null && Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PortfolioRoleSettings != null)
                        {
                            // We have a portfolio role, need to check the name
                            bool foundPR = false;
                            // The role in use must appear among the control's roles. Any other
                            // listed role that has already been bought breaks the rule against
                            // buying the same role twice, when that rule is configured.
                            foreach (var pr in split.CourseControl.ComplexScoringConfig.PortfolioControl.PortfolioRolePurchase.PortfolioRoleToBuyPercentage)
                            {
                                if (pr.PortfolioRole == this.PortfolioRoleToUse)
                                {
                                    foundPR = true;
                                }
                                else if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PortfolioRoleSettings.DisallowMultiplePurchasesSamePortfolioRole != null &&
                                    portfolioRolePurchases.Contains(pr.PortfolioRole))
                                {
                                    split.AddNote(Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PortfolioRoleSettings.DisallowMultiplePurchasesSamePortfolioRole.Error);
                                    invalid = true;
                                }
                            }

                            if (!foundPR)
                            {
                                split.AddNote(Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PortfolioRoleSettings.ErrorPurchaseIncorrectRole);
                                invalid = true;
                            }

                            if (split.CourseControl.ComplexScoringConfig.PortfolioControl.PortfolioRolePurchase.JVCoordinationNumber != null)
                            {
                                // Registers the punch time with the joint venture coordinator.
                                // This happens whether or not the role checks above failed.
                                JointVentureResultComponent.AddToJointVentureCoordinator(Result, split.CourseControl.ComplexScoringConfig.PortfolioControl.PortfolioRolePurchase.JVCoordinationNumber.Value, split.TimeOfDay);
                            }
                        }
                        else
                        {
                            // Might be a group
                            if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.GroupSettings != null &&
                                companies[split.CourseControl.ComplexScoringConfig.PortfolioControl.CompanyName].Group != null)
                            {
                                // Counts, for each group number, how many configured companies it
                                // holds and how many of them were ever bought. For example, groups
                                // {1: A, B} and {2: C}, with only A bought, give sizes {1:2, 2:1}
                                // and purchased {1:1, 2:0}.
                                Dictionary<int, int> groupSize = new Dictionary<int, int>();
                                Dictionary<int, int> groupPurchased = new Dictionary<int, int>();
                                foreach (var company in companies.Values)
                                {
                                    if (company.Group != null)
                                    {
                                        if (!groupSize.ContainsKey(company.Group.Value))
                                        {
                                            groupSize.Add(company.Group.Value, 0);
                                            groupPurchased.Add(company.Group.Value, 0);
                                        }

                                        groupSize[company.Group.Value] = groupSize[company.Group.Value] + 1;

                                        if (companiesPurchasedAtSomePoint.Contains(company.Name))
                                        {
                                            groupPurchased[company.Group.Value] = groupPurchased[company.Group.Value] + 1;
                                        }
                                    }
                                }

                                if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.GroupSettings.CannotPurchaseGroupOnceSold)
                                {
                                    if (groupsSold.Contains(companies[split.CourseControl.ComplexScoringConfig.PortfolioControl.CompanyName].Group.Value))
                                    {
                                        split.AddNote(Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.GroupSettings.GroupLabel + " already sold");
                                        invalid = true;
                                    }
                                }
                                
                                // The order rules below apply only to the first purchase in the
                                // target's group. Later buys within a group already started skip
                                // them.
                                if (groupPurchased[companies[split.CourseControl.ComplexScoringConfig.PortfolioControl.CompanyName].Group.Value] == 0)
                                {
                                    if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.GroupSettings.MustPurchaseWholeGroupBeforeNext)
                                    {
                                        foreach (var grp in groupSize.Keys)
                                        {
                                            // Any group that is started but not finished blocks
                                            // starting a new one. With the example counts above,
                                            // buying C is rejected because group 1 has 1 of 2
                                            // bought.
                                            if (groupPurchased[grp] > 0 && groupPurchased[grp] != groupSize[grp])
                                            {
                                                // Making second or more purchase and the group isn't purchased
                                                split.AddNote("Incorrect " + Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.GroupSettings.GroupLabel);
                                                invalid = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.GroupSettings.MustPurchaseGroupsInNumericalOrder)
                                    {
                                        foreach (var grp in groupSize.Keys)
                                        {
                                            // Any lower-numbered group with nothing bought blocks
                                            // this one. For example, buying from group 3 while
                                            // group 2 is untouched is rejected.
                                            if (grp < companies[split.CourseControl.ComplexScoringConfig.PortfolioControl.CompanyName].Group &&
                                                companies[split.CourseControl.ComplexScoringConfig.PortfolioControl.CompanyName].Group != null &&
                                                groupPurchased[grp] == 0)
                                            {
                                                split.AddNote("Incorrect " + Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.GroupSettings.GroupLabel);
                                                invalid = true;
                                                break;
                                            }
                                        }
                                    }

                                    // Starting a new group while holding any company is rejected,
                                    // whatever group that company is in.
                                    if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.GroupSettings.OnlyOwnOneGroupAtATime && portfolioPurchases.Count > 0)
                                    {
                                        split.AddNote("Incorrect " + Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.GroupSettings.GroupLabel);
                                        invalid = true;
                                    }
                                }
                            }

                            // Current holdings are compared with the limit before this purchase is
                            // added. So a limit of 3 rejects the fourth buy while three are held.
                            if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.MaxNumberCompaniesAtAnyTime != null &&
                                portfolioPurchases.Count >= Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.MaxNumberCompaniesAtAnyTime.Number)
                            {
                                split.AddNote("Already got " + Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.MaxNumberCompaniesAtAnyTime.Number.ToString());
                                invalid = true;
                            }

                            if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.OwnedByFirstPunchComp != null &&
                                Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.OwnedByFirstPunchComp.MaxNumberCompaniesPerComp != null)
                            {
                                // Counts holdings whose first punching competitor is the same as
                                // this split's first competitor, so each competitor can be capped
                                // separately.
                                int count = 0;
                                foreach (var company in portfolioPurchases.Keys)
                                {
                                    if (portfolioPurchases[company].FirstPunchComp == split.PunchCompetitors[0])
                                    {
                                        count++;
                                    }
                                }

                                if (count >= Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.OwnedByFirstPunchComp.MaxNumberCompaniesPerComp.Value)
                                {
                                    split.AddNote("Already got " + Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.OwnedByFirstPunchComp.MaxNumberCompaniesPerComp.Value.ToString());
                                    invalid = true;
                                }
                            }

                            if (split.CourseControl.ComplexScoringConfig.PortfolioControl.PortfolioRoleMultiplier != null &&
                                Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PortfolioRoleMultiplierPurchaseCannotReuseWithin != null)
                            {
                                foreach (PortfolioRoleMultiplier mult in RoleMultiplierFilter(split.CourseControl.ComplexScoringConfig.PortfolioControl.PortfolioRoleMultiplier, split.PunchCompetitors))
                                {
                                    if (portfolioRoleMultiplierLastUsed.ContainsKey(mult))
                                    {
                                        // A multiplier used within the reuse window is rejected.
                                        // For example, with a 5 min window, a use at 10:00 blocks
                                        // the same multiplier until 10:05.
                                        if ((split.PunchTime(null).Value - portfolioRoleMultiplierLastUsed[mult]) < Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PortfolioRoleMultiplierPurchaseCannotReuseWithin.Value)
                                        {
                                            split.AddNote("Too soon");
                                            invalid = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A configured note replaces the default "Already purchased" text. Either
                        // way, the punch is invalid.
                        if (!string.IsNullOrEmpty(Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.AlreadyPurchasedNote))
                        {
                            split.AddNote(Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.AlreadyPurchasedNote);
                        }
                        else
                        {
                            split.AddNote("Already purchased");
                        }

                        invalid = true;
                    }

                    return invalid;
                }

                /// <summary>
                /// The role chosen for this result, or the course's default role when none has been
                /// selected. Role purchases are checked against it.
                /// </summary>
                private string PortfolioRoleToUse
                {
                    get
                    {
                        if (!string.IsNullOrEmpty(portfolioRoleSelected))
                        {
                            return portfolioRoleSelected;
                        }
                        else
                        {
                            return Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.DefaultPortfolioRole;
                        }
                    }
                }
            }
        }
    }
}
