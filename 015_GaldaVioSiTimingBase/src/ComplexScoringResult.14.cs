/*
 * Scores a course where control punches buy, top up or sell holdings in configured companies, and
 * also handle role selection, improvements, dip counts and "sell all" controls. It also holds a
 * small per-race record for estimate races. InitaliseStorage resets the per-result state and must
 * run before any punch. Punches then flow through IsInvalid and ProcessPunch in order, and both
 * read the holdings, improvements and purchase history built by earlier punches. AfterAllPunches
 * can sell what is still held at a fixed time, then adds multiplier bonus lines that scale the
 * profit total reached by then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private partial class EstimateRaceResultProcessor : ResultProcessorBaseOld
            {
                private partial class EstimateRacesResultRace
                {
                    /// <summary>
                    /// Holds the estimate's Value, or stays empty when the constructor receives no
                    /// estimate, so the Estimate getter never returns null.
                    /// </summary>
                    private string estimate = string.Empty;

                    /// <summary>
                    /// Bonus details gathered for this race; the shown code only creates the list.
                    /// </summary>
                    public List<ResultDetail> TotalBonus = new List<ResultDetail>();

                    public EstimateRacesResultRace(ComplexScoringConfig.EstimateRace race, ManualValue.ManualValueString estimate)
                    {
                        this.race = race;
                        if (estimate != null)
                        {
                            this.estimate = estimate.Value;
                        }

                        // Both arrays get one slot per discipline of the race, so a discipline
                        // index can be used directly in either array.
                        DisciplineStartTimes = new TimeSpan?[race.Discipline.Length];
                        DisciplineFinishTimes = new TimeSpan?[race.Discipline.Length];
                        // Every slot is set to null explicitly, so each discipline starts with
                        // neither a start time nor a finish time.
                        for (int d = 0; d < race.Discipline.Length; d++)
                        {
                            DisciplineStartTimes[d] = null;
                            DisciplineFinishTimes[d] = null;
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
            }

            private partial class PortfolioResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Created fresh by InitaliseStorage; it is not read anywhere else in the shown
                /// code.
                /// </summary>
                private OpenBandResultComponent openBandResultComponent;

                /// <summary>
                /// Company configuration keyed by company name, filled once from the course
                /// settings in InitaliseStorage; purchase and group rules look companies up here by
                /// the name given on a control.
                /// </summary>
                private Dictionary<string, ComplexScoringConfig.PortfolioCompany> companies;

                /// <summary>
                /// Name of the company in the most recent successful purchase; null until the first
                /// one.
                /// </summary>
                private string lastPurchase;
                /// <summary>
                /// Every company bought at any point, in first-purchase order and without repeats.
                /// Entries stay after a sale, so this drives the "purchase more than once" rule and
                /// the per-group purchase totals.
                /// </summary>
                private List<string> companiesPurchasedAtSomePoint;
                /// <summary>
                /// Companies currently held, keyed by name. A sale removes the entry, and the "own
                /// one group at a time", applicable-company and maximum-holdings checks all count
                /// this dictionary.
                /// </summary>
                private Dictionary<string, PortfolioPurchaseDetails> portfolioPurchases;

                private Dictionary<string, decimal> portfolioProfits;

                /// <summary>
                /// Improvements currently in force. A slot-based improvement replaces any earlier
                /// one in the same slot, and the list can be cleared on sale.
                /// </summary>
                private List<ComplexScoringConfig.PortfolioImprovementControl> improvements;

                /// <summary>
                /// The three bonuses below are worked out in AfterAllPunches from
                /// ApplyPortfolioMultipliers and stay 0 when their setting is absent.
                /// </summary>
                private decimal portfolioCompaniesInvestedInMultiplierBonus;
                private decimal specialistPurchasesMadeMultiplierBonus;
                private decimal minNumDippedBonus;

                /// <summary>
                /// The first role chosen at a role-selection control; later selections are refused
                /// with a note and do not change it.
                /// </summary>
                private string portfolioRoleSelected;

                /// <summary>
                /// Group numbers in the order their first company was bought, each listed once.
                /// </summary>
                private List<int> groupPurchaseOrder;

                /// <summary>
                /// Portfolio roles of specialist purchases made, each listed once; used to refuse
                /// repeat roles and to count specialist purchases for the bonus.
                /// </summary>
                private List<string> specialistPurchases;

                /// <summary>
                /// Groups checked by the CannotPurchaseGroupOnceSold rule in PurchaseInvalid.
                /// </summary>
                private List<int> groupsSold;

                /// <summary>
                /// Smallest PunchCount seen at any num-dipped control, or null when no such control
                /// was punched; the min-dipped bonus is only worked out when it has a value.
                /// </summary>
                private int? minNumberDipped;

                /// <summary>
                /// Each card number that punched a num-dipped control, stored once.
                /// </summary>
                private List<CardNumber> distinctCardNumbersDipped;

                public PortfolioResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                }

                /// <summary>
                /// The processor only takes part when the course has portfolio settings. Every
                /// other member reads PortfolioSettings without a null check, so they rely on this
                /// being true.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.course.ComplexScoringConfig.PortfolioSettings != null;
                    }
                }

                /// <summary>
                /// Resets every piece of per-result state, so the processor carries nothing over
                /// from an earlier result. It must run before the first IsInvalid or ProcessPunch
                /// call.
                /// </summary>
                public override void InitaliseStorage()
                {
                    openBandResultComponent = new OpenBandResultComponent();

                    companies = new Dictionary<string, ComplexScoringConfig.PortfolioCompany>();

                    lastPurchase = null;
                    companiesPurchasedAtSomePoint = new List<string>();

                    portfolioPurchases = new Dictionary<string, PortfolioPurchaseDetails>();

                    portfolioProfits = new Dictionary<string, decimal>();

                    improvements = new List<ComplexScoringConfig.PortfolioImprovementControl>();

                    portfolioCompaniesInvestedInMultiplierBonus = 0;
                    specialistPurchasesMadeMultiplierBonus = 0;
                    minNumDippedBonus = 0;

                    portfolioRoleSelected = null;

                    groupPurchaseOrder = new List<int>();

                    specialistPurchases = new List<string>();

                    groupsSold = new List<int>();

                    minNumberDipped = null;

                    distinctCardNumbersDipped = new List<CardNumber>();

                    // Dictionary.Add throws if two configured companies share a name, so company
                    // names must be unique in the settings.
                    foreach (ComplexScoringConfig.PortfolioCompany portfolioCompany in Result.course.ComplexScoringConfig.PortfolioSettings.PortfolioCompany)
                    {
                        companies.Add(portfolioCompany.Name, portfolioCompany);
                    }
                }

                /// <summary>
                /// Decides whether a punch counts, adding a note for each reason it fails. Several
                /// checks can fail at once, and each adds its own note. The answer depends on the
                /// holdings and improvements left by the punches already processed, so punches must
                /// arrive in order.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    bool invalid = false;

                    // A company control needs a punch time, because later code takes .Value of the
                    // punch time. It also needs a company that exists in the settings, because the
                    // purchase code indexes companies by that name.
                    if (punch.Control.ComplexScoringConfig.PortfolioControl != null)
                    {
                        if (!punch.AnyNonNullPunchTimes)
                        {
                            line.AddNote("No punch time");
                            invalid = true;
                        }
                        else if (!companies.ContainsKey(punch.Control.ComplexScoringConfig.PortfolioControl.CompanyName))
                        {
                            line.AddNote("Cannot find company!");
                            invalid = true;
                        }
                        else if (Result.course.ComplexScoringConfig.PortfolioSettings.FailedPurchasePunchInvalid)
                        {
                            PortfolioControlPunchType punchType = GetPunchType(punch);
                            if (punchType != PortfolioControlPunchType.Sell && PurchaseInvalid(line, punchType, punch.Control.ComplexScoringConfig.PortfolioControl))
                            {
                                invalid = true;
                            }
                        }
                    }

                    if (punch.Control.ComplexScoringConfig.PortfolioImprovementControl != null)
                    {
                        // Missing improvement settings only add a note and do not make the punch
                        // invalid.
                        if (Result.course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings == null)
                        {
                            line.AddNote("No improvement settings!");
                        }
                        else
                        {
                            // A typed improvement is refused when one of the same Type is already
                            // in force. An empty Type skips this check.
                            if (!string.IsNullOrEmpty(punch.Control.ComplexScoringConfig.PortfolioImprovementControl.Type))
                            {
                                foreach (ComplexScoringConfig.PortfolioImprovementControl portfolioImprovementControl in improvements)
                                {
                                    if (portfolioImprovementControl.Type == punch.Control.ComplexScoringConfig.PortfolioImprovementControl.Type)
                                    {
                                        line.AddNote("Already have this improvement");
                                        invalid = true;
                                        break;
                                    }
                                }
                            }

                            // Counts the improvements in force before this punch. For example,
                            // with MaximumImprovements 2 and two held, a third is refused, even
                            // one that would replace a slot.
                            if (improvements.Count >= Result.course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings.MaximumImprovements)
                            {
                                line.AddNote("Already improved");
                                invalid = true;
                            }

                            // At least one of the improvement's listed companies must be held
                            // right now. Companies bought earlier and sold no longer count.
                            if (punch.Control.ComplexScoringConfig.PortfolioImprovementControl.NeedPurchaseApplicableCompanyFirst)
                            {
                                int numApplicable = 0;

                                foreach (ComplexScoringConfig.PortfolioImprovementControlCompany portfolioImprovementControlCompany in punch.Control.ComplexScoringConfig.PortfolioImprovementControl.Company)
                                {
                                    if (portfolioPurchases.ContainsKey(portfolioImprovementControlCompany.Name))
                                    {
                                        numApplicable++;
                                    }
                                }

                                if (numApplicable == 0)
                                {
                                    line.AddNote("Not applicable");
                                    invalid = true;
                                }
                            }
                        }
                    }

                    // A "sell all" control is only invalid without a punch time, since
                    // ProcessPunch uses that time for every sale.
                    if (punch.Control.ComplexScoringConfig.PortfolioSellAllControl != null)
                    {
                        if (!punch.AnyNonNullPunchTimes)
                        {
                            line.AddNote("No punch time");
                            invalid = true;
                        }
                    }

                    return invalid;
                }

                /// <summary>
                /// Classifies a company-control punch from the current holdings. A control that can
                /// buy gives Buy when the company is not held. It gives MultiDipBuy when the
                /// company is held and this punch is within TimeBetweenPurchasesToBeSamePurchase of
                /// the last purchase. Otherwise the result stays None, and a Sell flag turns None
                /// into Sell.
                /// </summary>
                private PortfolioControlPunchType GetPunchType(TeamPunch punch)
                {
                    PortfolioControlPunchType punchType = PortfolioControlPunchType.None;

                    if (punch.Control.ComplexScoringConfig.PortfolioControl.BuyPercentage > 0 ||
                        punch.Control.ComplexScoringConfig.PortfolioControl.SpecialistPurchase != null)
                    {
                        if (!portfolioPurchases.ContainsKey(punch.Control.ComplexScoringConfig.PortfolioControl.CompanyName))
                        {
                            punchType = PortfolioControlPunchType.Buy;
                        }
                        else if (Result.course.ComplexScoringConfig.PortfolioSettings.TimeBetweenPurchasesToBeSamePurchase.HasValue)
                        {
                            // For example, with a 2-minute window and the last purchase at
                            // 10:00:00, a punch at 10:01:30 gives 1:30, which is within the
                            // window, so it is MultiDipBuy. A punch at 10:03:00 falls outside the
                            // window and goes on to the Sell check.
                            TimeSpan timeSinceLastPurchase = MinPunchTime(punch, false).Value - portfolioPurchases[punch.Control.ComplexScoringConfig.PortfolioControl.CompanyName].LastPurchaseTime;

                            if (timeSinceLastPurchase <= Result.course.ComplexScoringConfig.PortfolioSettings.TimeBetweenPurchasesToBeSamePurchase.Value)
                            {
                                punchType = PortfolioControlPunchType.MultiDipBuy;
                            }
                        }
                    }
                    // A control with both buy and sell settings therefore sells on a later punch
                    // at a held company outside the window. When no window is set, it sells on any
                    // punch while the company is held.
                    if (punchType == PortfolioControlPunchType.None && punch.Control.ComplexScoringConfig.PortfolioControl.Sell)
                    {
                        punchType = PortfolioControlPunchType.Sell;
                    }

                    return punchType;
                }

                /// <summary>
                /// Applies the configured purchase rules for one buy attempt, adding a note for
                /// each rule that fails. It reads state only and changes nothing, so IsInvalid and
                /// ProcessPunch can both call it.
                /// </summary>
                private bool PurchaseInvalid(ResultLine line, PortfolioControlPunchType punchType, ComplexScoringConfig.PortfolioControl portfolioControl)
                {
                    bool invalid = false;

                    string notPurchaseNote = Result.course.ComplexScoringConfig.PortfolioSettings.NotPurchasedNote;
                    if (string.IsNullOrEmpty(notPurchaseNote))
                    {
                        notPurchaseNote = "Not purchased";
                    }

                    // None reaches here when a buy-only control is punched again at a held company
                    // outside the window, and it is reported as already purchased. A non-multi-dip
                    // buy of any company ever bought is refused unless repeat purchases are
                    // allowed. A multi-dip top-up is exempt.
                    if (punchType == PortfolioControlPunchType.None ||
                        (punchType != PortfolioControlPunchType.MultiDipBuy &&
                        !Result.course.ComplexScoringConfig.PortfolioSettings.AllowPurchaseMoreThanOnce &&
                        companiesPurchasedAtSomePoint.Contains(portfolioControl.CompanyName))
                        )
                    {
                        if (!string.IsNullOrEmpty(Result.course.ComplexScoringConfig.PortfolioSettings.AlreadyPurchasedNote))
                        {
                            line.AddNote(Result.course.ComplexScoringConfig.PortfolioSettings.AlreadyPurchasedNote);
                        }
                        else
                        {
                            line.AddNote("Already purchased");
                        }
                        invalid = true;
                    }
                    else if (portfolioControl.SpecialistPurchase != null &&
                        Result.course.ComplexScoringConfig.PortfolioSettings.SpecialistPurchaseSettings != null &&
                        !Result.course.ComplexScoringConfig.PortfolioSettings.SpecialistPurchaseSettings.AllowMultiplePurchasesSamePortfolioRole &&
                        specialistPurchases.Contains(portfolioControl.SpecialistPurchase.PortfolioRole))
                    {
                        if (!string.IsNullOrEmpty(Result.course.ComplexScoringConfig.PortfolioSettings.SpecialistPurchaseSettings.ErrorMultiplePurchases))
                        {
                            line.AddNote(Result.course.ComplexScoringConfig.PortfolioSettings.SpecialistPurchaseSettings.ErrorMultiplePurchases);
                        }
                        else
                        {
                            line.AddNote("Already purchased");
                        }

                        invalid = true;
                    }
                    else
                    {
                        // group checks

                        if (Result.course.ComplexScoringConfig.PortfolioSettings.GroupSettings != null)
                        {
                            // Companies without a group skip every group rule. The totals below
                            // count purchases from the full purchase history, not from current
                            // holdings.
                            if (companies[portfolioControl.CompanyName].Group.HasValue)
                            {
                                Dictionary<int, int> groupSizes = new Dictionary<int, int>();
                                Dictionary<int, int> groupPurchaseTotals = new Dictionary<int, int>();

                                foreach (ComplexScoringConfig.PortfolioCompany portfolioCompany in companies.Values)
                                {
                                    if (portfolioCompany.Group.HasValue)
                                    {
                                        // Each group first seen gets a size of 0 and a purchase
                                        // total of 0. The totals are then raised for every company
                                        // in the group and for every company ever bought.
                                        if (!groupSizes.ContainsKey(portfolioCompany.Group.Value))
                                        {
                                            groupSizes.Add(portfolioCompany.Group.Value, 0);
                                            groupPurchaseTotals.Add(portfolioCompany.Group.Value, 0);
                                        }

                                        groupSizes[portfolioCompany.Group.Value]++;

                                        if (companiesPurchasedAtSomePoint.Contains(portfolioCompany.Name))
                                        {
                                            groupPurchaseTotals[portfolioCompany.Group.Value]++;
                                        }
                                    }
                                }

                                // This check runs for any purchase in the group, even when the
                                // group already has purchases.
                                if (Result.course.ComplexScoringConfig.PortfolioSettings.GroupSettings.CannotPurchaseGroupOnceSold)
                                {
                                    if (groupsSold.Contains(companies[portfolioControl.CompanyName].Group.Value))
                                    {
                                        line.AddNote(Result.course.ComplexScoringConfig.PortfolioSettings.GroupSettings.GroupLabel + " already sold");
                                        invalid = true;
                                    }
                                }

                                // The remaining group rules only apply when this purchase would
                                // start a group with no purchases yet.
                                if (groupPurchaseTotals[companies[portfolioControl.CompanyName].Group.Value] == 0)
                                {
                                    if (Result.course.ComplexScoringConfig.PortfolioSettings.GroupSettings.MustPurchaseWholeGroupBeforeNext)
                                    {
                                        foreach (int groupKey in groupSizes.Keys)
                                        {
                                            // A group is partly bought when its total is above 0
                                            // but below its size. For example, if group 1 has 3
                                            // companies and 2 were bought, starting group 2 is
                                            // refused.
                                            if (groupPurchaseTotals[groupKey] > 0 && groupPurchaseTotals[groupKey] != groupSizes[groupKey])
                                            {
                                                line.AddNote("Incorrect " + Result.course.ComplexScoringConfig.PortfolioSettings.GroupSettings.GroupLabel);
                                                invalid = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (Result.course.ComplexScoringConfig.PortfolioSettings.GroupSettings.MustPurchaseGroupsInNumericalOrder)
                                    {
                                        foreach (int groupKey in groupSizes.Keys)
                                        {
                                            // Every lower-numbered group needs at least one
                                            // purchase. For example, starting group 3 while group
                                            // 2 has none is refused.
                                            if (groupKey < companies[portfolioControl.CompanyName].Group)
                                            {
                                                if (groupPurchaseTotals[groupKey] == 0)
                                                {
                                                    line.AddNote("Incorrect " + Result.course.ComplexScoringConfig.PortfolioSettings.GroupSettings.GroupLabel);
                                                    invalid = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    if (Result.course.ComplexScoringConfig.PortfolioSettings.GroupSettings.OnlyOwnOneGroupAtATime)
                                    {
                                        // Starting a new group is refused while any company is
                                        // still held, whatever its group.
                                        if (portfolioPurchases.Count > 0)
                                        {
                                            line.AddNote("Incorrect " + Result.course.ComplexScoringConfig.PortfolioSettings.GroupSettings.GroupLabel);
                                            invalid = true;
                                        }
                                    }
                                }
                            }
                        }

                        // max number of portfolios owned
                        if (Result.course.ComplexScoringConfig.PortfolioSettings.MaxNumberCompaniesAtAnyTime != null)
                        {
                            // Counts current holdings, including the company being bought when
                            // this is a top-up. For example, with Number 3 and three companies
                            // held, both a new purchase and a multi-dip top-up of a held company
                            // are refused.
                            if (portfolioPurchases.Count >= Result.course.ComplexScoringConfig.PortfolioSettings.MaxNumberCompaniesAtAnyTime.Number)
                            {
                                line.AddNote("Already got " + Result.course.ComplexScoringConfig.PortfolioSettings.MaxNumberCompaniesAtAnyTime.Number);
                                invalid = true;
                            }
                        }
                    }
                    return invalid;
                }

                /// <summary>
                /// The selected role when one exists, otherwise the configured default. Specialist
                /// purchases compare their role against this.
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
                            return Result.course.ComplexScoringConfig.PortfolioSettings.DefaultPortfolioRole;
                        }
                    }
                }

                /// <summary>
                /// Applies a valid punch to the state. Role selection, company buy or sell,
                /// improvement, num-dipped and sell-all settings are each handled in turn, so one
                /// control carrying several of them is handled by each part. Invalid punches change
                /// nothing.
                /// </summary>
                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (!invalid)
                    {
                        // Only the first role selection is kept. Later ones get the configured
                        // note, or a default note when none is configured.
                        if (punch.Control.ComplexScoringConfig.PortfolioRoleSelectionControl != null)
                        {
                            if (string.IsNullOrEmpty(portfolioRoleSelected))
                            {
                                portfolioRoleSelected = punch.Control.ComplexScoringConfig.PortfolioRoleSelectionControl.Name;
                            }
                            else if (!string.IsNullOrEmpty(Result.course.ComplexScoringConfig.PortfolioSettings.AlreadyGotRoleNote))
                            {
                                line.AddNote(Result.course.ComplexScoringConfig.PortfolioSettings.AlreadyGotRoleNote);
                            }
                            else
                            {
                                line.AddNote("Already selected!");
                            }
                        }

                        if (punch.Control.ComplexScoringConfig.PortfolioControl != null)
                        {
                            string companyName = punch.Control.ComplexScoringConfig.PortfolioControl.CompanyName;
                            PortfolioControlPunchType punchType = GetPunchType(punch);

                            // A sale is only made when SaleInvalid passes. The holding is dropped
                            // when the sale succeeds, or also on failure when
                            // FailedSaleRemovesAnyway is set, and improvements may be cleared in
                            // either case.
                            if (punchType == PortfolioControlPunchType.Sell)
                            {
                                bool saleInvalid = SaleInvalid(line, companyName, false);
                                if (!saleInvalid)
                                {
                                    Sell(line, companyName, MinPunchTime(punch, false).Value, false, null);
                                }

                                if (!saleInvalid || Result.course.ComplexScoringConfig.PortfolioSettings.FailedSaleRemovesAnyway)
                                {
                                    portfolioPurchases.Remove(companyName);

                                    if (Result.course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings != null &&
                                        Result.course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings.ClearImprovementsOnSale)
                                    {
                                        improvements.Clear();
                                    }
                                }
                            }
                            else if (Result.course.ComplexScoringConfig.PortfolioSettings.FailedPurchasePunchInvalid ||
                                !PurchaseInvalid(line, punchType, punch.Control.ComplexScoringConfig.PortfolioControl))
                            {
                                decimal buyPercentage;
                                if (punch.Control.ComplexScoringConfig.PortfolioControl.SpecialistPurchase == null)
                                {
                                    buyPercentage = punch.Control.ComplexScoringConfig.PortfolioControl.BuyPercentage;
                                }
                                else
                                {
                                    // A specialist purchase uses the specialist percentage when
                                    // its role matches the role in use, and the non-specialist
                                    // percentage otherwise. For example, with rates of 50 and 20,
                                    // a matching role gives 50 and the note "50%".
                                    if (punch.Control.ComplexScoringConfig.PortfolioControl.SpecialistPurchase.PortfolioRole == PortfolioRoleToUse)
                                    {
                                        buyPercentage = punch.Control.ComplexScoringConfig.PortfolioControl.SpecialistPurchase.SpecialistBuyPercentage;
                                    }
                                    else
                                    {
                                        buyPercentage = punch.Control.ComplexScoringConfig.PortfolioControl.SpecialistPurchase.NonSpecialistBuyPercentage;
                                    }
                                    line.AddNote(buyPercentage.ToString() + "%");
                                }

                                // The price comes from GetCompanyPriceAt for this company, punch
                                // time and percentage. It is used for the token check, the token
                                // deduction and, on a first purchase, the stored purchase entry.
                                decimal price = GetCompanyPriceAt(line, companyName, MinPunchTime(punch, false).Value, buyPercentage, false);

                                if (Result.course.ComplexScoringConfig.PortfolioSettings.ReportPurchasePrices)
                                {
                                    line.AddNote("Price:" + Result.course.FormatPoints(price, true, Result.course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit));
                                }

                                bool insufficientFunds = false;

                                if (Result.course.ComplexScoringConfig.PortfolioSettings.TokenSettings != null &&
                                    Result.course.ComplexScoringConfig.PortfolioSettings.TokenSettings.CheckTokensOnPurchase)
                                {
                                    // A missing token total is read as 0. When the balance is
                                    // below the price, the purchase fails. For example, a balance
                                    // of 15 against a price of 20 adds the note and deducts all 15
                                    // tokens.
                                    decimal tokensAvailable = Result.ResultDetailTotals.GetPointsTotal(Result.course.ComplexScoringConfig.PortfolioSettings.TokenSettings.PointsSetNumberTokens).GetValueOrDefault();
                                    if (tokensAvailable < price)
                                    {
                                        insufficientFunds = true;
                                        line.AddNote("Insufficient funds");

                                        if (tokensAvailable != 0)
                                        {
                                            new ResultDetail(Result, line).AddPoints(Result.course.ComplexScoringConfig.PortfolioSettings.TokenSettings.PointsSetNumberTokens, -tokensAvailable);
                                        }
                                    }
                                }

                                // Without token settings no tokens are involved and every purchase
                                // that reaches here goes ahead.
                                if (!insufficientFunds)
                                {
                                    if (Result.course.ComplexScoringConfig.PortfolioSettings.TokenSettings != null)
                                    {
                                        decimal tokensUsed = price;
                                        // With a whole-token value, the charge is rounded up to a
                                        // whole number of tokens. For example, a price of 23 with
                                        // a token value of 10 gives Ceiling(2.3) = 3, so 30 tokens
                                        // are used.
                                        if (Result.course.ComplexScoringConfig.PortfolioSettings.TokenSettings.WholeTokenUsedOnPurchaseValue.HasValue)
                                        {
                                            decimal wholeTokenValue = Result.course.ComplexScoringConfig.PortfolioSettings.TokenSettings.WholeTokenUsedOnPurchaseValue.Value;
                                            tokensUsed = Math.Ceiling(price / wholeTokenValue) * wholeTokenValue;
                                        }
                                        new ResultDetail(Result, line).AddPoints(Result.course.ComplexScoringConfig.PortfolioSettings.TokenSettings.PointsSetNumberTokens, -tokensUsed);
                                    }

                                    // A first purchase creates the entry with its price. A top-up
                                    // of a held company reuses the existing entry and only adds
                                    // its percentage and punch time to it.
                                    PortfolioPurchaseDetails purchaseDetails = null;
                                    if (portfolioPurchases.ContainsKey(companyName))
                                    {
                                        purchaseDetails = portfolioPurchases[companyName];
                                    }
                                    else
                                    {
                                        purchaseDetails = new PortfolioPurchaseDetails(companyName, price);
                                        portfolioPurchases.Add(companyName, purchaseDetails);
                                    }
                                    purchaseDetails.AddPurchaseAmount(buyPercentage, MinPunchTime(punch, false).Value);

                                    lastPurchase = companyName;

                                    if (!companiesPurchasedAtSomePoint.Contains(companyName))
                                    {
                                        companiesPurchasedAtSomePoint.Add(companyName);
                                    }

                                    // Records the order in which groups were first bought. Each
                                    // group is added once, however many of its companies are
                                    // bought.
                                    if (companies[companyName].Group.HasValue)
                                    {
                                        if (!groupPurchaseOrder.Contains(companies[companyName].Group.Value))
                                        {
                                            groupPurchaseOrder.Add(companies[companyName].Group.Value);
                                        }
                                    }

                                    // The role is added once, so the specialist multiplier counts
                                    // distinct roles, not purchases.
                                    if (punch.Control.ComplexScoringConfig.PortfolioControl.SpecialistPurchase != null &&
                                        !specialistPurchases.Contains(punch.Control.ComplexScoringConfig.PortfolioControl.SpecialistPurchase.PortfolioRole))
                                    {
                                        specialistPurchases.Add(punch.Control.ComplexScoringConfig.PortfolioControl.SpecialistPurchase.PortfolioRole);
                                    }
                                }
                            }
                        }

                        if (punch.Control.ComplexScoringConfig.PortfolioImprovementControl != null)
                        {
                            // A slot-based improvement replaces any earlier improvement in the
                            // same slot. The loop runs over a ToArray copy because removing items
                            // from a List while enumerating it directly throws.
                            if (punch.Control.ComplexScoringConfig.PortfolioImprovementControl.Slot.HasValue)
                            {
                                foreach (ComplexScoringConfig.PortfolioImprovementControl existingImprovement in improvements.ToArray())
                                {
                                    if (existingImprovement.Slot.HasValue)
                                    {
                                        if (existingImprovement.Slot.Value == punch.Control.ComplexScoringConfig.PortfolioImprovementControl.Slot.Value)
                                        {
                                            improvements.Remove(existingImprovement);
                                        }
                                    }
                                }
                            }

                            // The improvement is added whether or not it has a slot, so
                            // improvements without a slot build up until cleared.
                            improvements.Add(punch.Control.ComplexScoringConfig.PortfolioImprovementControl);

                            if (Result.course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings != null &&
                                Result.course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings.ReportImprovementValues)
                            {
                                if (punch.Control.ComplexScoringConfig.PortfolioImprovementControl.Value.HasValue)
                                {
                                    line.AddNote(Result.course.FormatPoints(punch.Control.ComplexScoringConfig.PortfolioImprovementControl.Value.Value, true, Result.course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit));
                                }
                            }
                        }

                        if (punch.Control.ComplexScoringConfig.PortfolioNumDippedControl != null)
                        {
                            // Keeps the smallest dip count seen. For example, punches with counts
                            // 3 and then 2 leave 2, and a later 4 leaves it at 2.
                            if (!minNumberDipped.HasValue || punch.PunchCount < minNumberDipped.Value)
                            {
                                minNumberDipped = punch.PunchCount;
                            }

                            foreach (CardNumber cardNumber in punch.CardNumbersPunched)
                            {
                                if (!distinctCardNumbersDipped.Contains(cardNumber))
                                {
                                    distinctCardNumbersDipped.Add(cardNumber);
                                }
                            }
                        }

                        // Sells every held company in one go. It first decides which sales are
                        // valid, then works out the group multipliers from the valid sales, then
                        // makes the sales.
                        if (punch.Control.ComplexScoringConfig.PortfolioSellAllControl != null)
                        {
                            List<string> successfulSales = new List<string>();
                            Dictionary<int, int> groupSaleCounts = new Dictionary<int, int>();

                            foreach (string companyName in portfolioPurchases.Keys)
                            {
                                // Each company is checked with the sell-all flag set to true. Only
                                // passing companies are sold, and they are also counted per group
                                // for the multiplier lookup.
                                if (!SaleInvalid(line, companyName, true))
                                {
                                    successfulSales.Add(companyName);

                                    if (companies[companyName].Group.HasValue)
                                    {
                                        if (!groupSaleCounts.ContainsKey(companies[companyName].Group.Value))
                                        {
                                            groupSaleCounts.Add(companies[companyName].Group.Value, 0);
                                        }

                                        groupSaleCounts[companies[companyName].Group.Value]++;
                                    }
                                }
                            }

                            Dictionary<int, decimal> groupMultipliers = new Dictionary<int, decimal>();

                            // For each group with valid sales, takes the first configured group
                            // with the same number, then the first multiplier whose
                            // CountSuccessfulSale equals the group's sale count. For example,
                            // three valid sales in group 2, with multipliers for 2 and 3, picks
                            // the one for 3. A group with no exact match gets no multiplier.
                            if (punch.Control.ComplexScoringConfig.PortfolioSellAllControl.Group != null && groupSaleCounts.Count > 0)
                            {
                                foreach (int groupNumber in groupSaleCounts.Keys)
                                {
                                    foreach (ComplexScoringConfig.PortfolioSellAllControlGroup sellAllGroup in punch.Control.ComplexScoringConfig.PortfolioSellAllControl.Group)
                                    {
                                        if (sellAllGroup.Number == groupNumber)
                                        {
                                            foreach (ComplexScoringConfig.PortfolioSellAllControlGroupMultiplier groupMultiplier in sellAllGroup.Multiplier)
                                            {
                                                if (groupMultiplier.CountSuccessfulSale == groupSaleCounts[groupNumber])
                                                {
                                                    groupMultipliers.Add(groupNumber, groupMultiplier.Multiplier);
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    }
                                }
                            }

                            // Only valid sales are made, each at this punch's time and with its
                            // group's multiplier if one was found. Each sold company is then
                            // removed from the holdings.
                            foreach (string companyName in successfulSales)
                            {
                                decimal? multiplier = null;
                                if (companies[companyName].Group.HasValue)
                                {
                                    if (groupMultipliers.ContainsKey(companies[companyName].Group.Value))
                                    {
                                        multiplier = groupMultipliers[companies[companyName].Group.Value];
                                    }
                                }

                                Sell(line, companyName, MinPunchTime(punch, false).Value, true, multiplier);
                                portfolioPurchases.Remove(companyName);
                            }

                            // This also drops the companies whose sale failed, so the punch leaves
                            // nothing held.
                            if (Result.course.ComplexScoringConfig.PortfolioSettings.FailedSaleRemovesAnyway)
                            {
                                portfolioPurchases.Clear();
                            }

                            if (Result.course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings != null &&
                                Result.course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings.ClearImprovementsOnSale)
                            {
                                // Improvements are only cleared when something was sold, or when
                                // holdings were dropped anyway.
                                if (successfulSales.Count > 0 || Result.course.ComplexScoringConfig.PortfolioSettings.FailedSaleRemovesAnyway)
                                {
                                    improvements.Clear();
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Runs once after the last punch. It first makes automatic sales at the configured
                /// time, so the profit from those sales is in the total before the multiplier
                /// bonuses are worked out from it.
                /// </summary>
                public override void AfterAllPunches()
                {
                    base.AfterAllPunches();

                    if (Result.course.ComplexScoringConfig.PortfolioSettings.AutomaticallySellAt.HasValue)
                    {
                        // The names are copied into a list first, so the sale loop does not
                        // enumerate the dictionary itself.
                        List<string> companiesToSell = new List<string>();
                        foreach (string companyName in portfolioPurchases.Keys)
                        {
                            companiesToSell.Add(companyName);
                        }

                        foreach (string companyName in companiesToSell.ToArray())
                        {
                            // Each automatic sale gets its own result line, described by the
                            // company name, and the line is added even when SaleInvalid refuses
                            // the sale.
                            ResultLine saleLine = new ResultLine(Result, null, false);
                            saleLine.DescriptionForNoPunch = "Sell " + companyName;

                            if (!SaleInvalid(saleLine, companyName, false))
                            {
                                Sell(saleLine, companyName, Result.course.ComplexScoringConfig.PortfolioSettings.AutomaticallySellAt.Value, false, null);
                            }

                            Result.AddLine(saleLine);
                        }
                    }

                    if (Result.course.ComplexScoringConfig.PortfolioSettings.PortfolioCompaniesInvestedInMultipliers != null)
                    {
                        // The company multiplier counts every company bought at any point, sold or
                        // not. The specialist multiplier counts distinct roles, and the dip
                        // multiplier uses the smallest dip count.
                        portfolioCompaniesInvestedInMultiplierBonus = ApplyPortfolioMultipliers(Result.course.ComplexScoringConfig.PortfolioSettings.PortfolioCompaniesInvestedInMultipliers.PortfolioMultipliers, companiesPurchasedAtSomePoint.Count);
                    }

                    if (Result.course.ComplexScoringConfig.PortfolioSettings.SpecialistPurchaseSettings != null &&
                        Result.course.ComplexScoringConfig.PortfolioSettings.SpecialistPurchaseSettings.PortfolioMultipliers != null)
                    {
                        specialistPurchasesMadeMultiplierBonus = ApplyPortfolioMultipliers(Result.course.ComplexScoringConfig.PortfolioSettings.SpecialistPurchaseSettings.PortfolioMultipliers, specialistPurchases.Count);
                    }

                    if (minNumberDipped.HasValue && Result.course.ComplexScoringConfig.PortfolioSettings.MinNumberDipped != null)
                    {
                        minNumDippedBonus = ApplyPortfolioMultipliers(Result.course.ComplexScoringConfig.PortfolioSettings.MinNumberDipped.PortfolioMultipliers, minNumberDipped.Value);
                    }
                }

                /// <summary>
                /// Adds a line describing the achieved count, then looks for the first configured
                /// multiplier whose Number equals that count exactly. A match adds a percentage of
                /// the current profit total to the profit points and is returned. The line is
                /// always added, and the result is 0 when nothing matches.
                /// </summary>
                private decimal ApplyPortfolioMultipliers(ComplexScoringConfig.PortfolioMultipliers multipliers, int countAchieved)
                {
                    ResultLine multiplierLine = new ResultLine(Result, null, false);
                    multiplierLine.DescriptionForNoPunch = multipliers.Description;

                    if (!string.IsNullOrEmpty(multipliers.Label))
                    {
                        multiplierLine.AddNote(countAchieved.ToString() + " " + multipliers.Label);
                    }
                    else
                    {
                        multiplierLine.AddNote(countAchieved.ToString());
                    }

                    decimal bonus = 0;

                    foreach (ComplexScoringConfig.PortfolioMultiplier portfolioMultiplier in multipliers.PortfolioMultiplier)
                    {
                        if (portfolioMultiplier.Number == countAchieved)
                        {
                            decimal? profitTotal = Result.ResultDetailTotals.GetPointsTotal(Result.course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit);
                            // With no profit total yet there is nothing to scale, so the bonus
                            // stays 0 and no points are added.
                            if (!profitTotal.HasValue)
                            {
                                break;
                            }

                            // For example, a profit total of 200 with MultiplerPercentage 10 gives
                            // 200 * 10 / 100 = 20 before ApplyRounding. This is worked out from
                            // the total at this moment, so it depends on the order of the calls in
                            // AfterAllPunches.
                            bonus = ApplyRounding(profitTotal.Value * portfolioMultiplier.MultiplerPercentage / 100m);
                            new ResultDetail(Result, multiplierLine).AddPoints(Result.course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit, bonus);
                            multiplierLine.AddNote(portfolioMultiplier.MultiplerPercentage.ToString() + "%");
                            break;
                        }
                    }

                    Result.AddLine(multiplierLine);

                    return bonus;
                }
            }
        }
    }
}
