/*
 * Prices company holdings, checks and records sales, and builds the portfolio export columns and
 * price-graph data file. Sell asks GetCompanyPriceAt for a sale price, which picks a pricing model
 * from the company's configured item type, then applies improvements, the share held, role
 * multipliers and rounding. Sell then credits profit points and updates portfolioProfits,
 * groupsSold and lastPurchase. SaleInvalid checks the sale rules against portfolioPurchases and
 * improvements. Sell reads portfolioPurchases[companyName] directly, and indexing a missing key
 * throws KeyNotFoundException. ExportColumns reports the totals gathered in this shared state
 * after punches are processed.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.GPS;
using GaldaVio.SiTimingBase.ComplexScoringConfig;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// These are the results for all the entries.
    /// </summary>
    public static partial class CalculatedResult
    {
        /// <summary>
        /// Uses special rules to determine which results to calculate
        /// </summary>
        private static partial class ResultProcessorContainerComplex
        {
            private partial class PortfolioResultProcessor : ResultProcessorBase
            {
                private enum PortfolioControlPunchType
                {
                    None,
                    Buy,
                    MultiDipBuy,
                    Sell,
                }

                /// <summary>
                /// One company's holding. The price given at construction stays fixed and is the
                /// cost that Sell subtracts. Repeated purchases only add to the percentage and move
                /// the last purchase time.
                /// </summary>
                private class PortfolioPurchaseDetails
                {
                    #region Storage Variables
                    private String companyName;
                    private decimal price;
                    private PunchCompetitor firstPunchComp;
                    private decimal percentage;
                    /// <summary>
                    /// Starts at zero, so the first AddPurchaseAmount with a non-negative time
                    /// takes that time as the latest purchase.
                    /// </summary>
                    private TimeSpan lastPurchase = TimeSpan.Zero;
                    #endregion
                    #region Constructor
                    public PortfolioPurchaseDetails(String companyName, decimal price, PunchCompetitor firstPunchComp)
                    {
                        this.companyName = companyName;
                        this.price = price;
                        this.firstPunchComp = firstPunchComp;
                    }
                    #endregion
                    #region Public Functions
                    /// <summary>
                    /// Percentages add up, so buying 50 and then 50 gives a TotalPercentage of 100.
                    /// The stored time becomes the later of the old and new times, whatever order
                    /// the calls come in.
                    /// </summary>
                    public void AddPurchaseAmount(decimal percentage, TimeSpan time)
                    {
                        this.percentage += percentage;
                        lastPurchase = TimeFunctions.MaxTime(lastPurchase, time);
                    }
                    #endregion
                    #region Accessors
                    public decimal Price { get { return price; } }
                    public PunchCompetitor FirstPunchComp { get { return firstPunchComp; } }
                    public decimal TotalPercentage { get { return percentage; } }
                    public TimeSpan LastPurchaseTime { get { return lastPurchase; } }
                    #endregion
                }
                #region Public Functions

                /// <summary>
                /// Returns the extra columns this processor requires.
                /// </summary>
                /// <param name="entry">Entry</param>
                /// <param name="splitTotal">Split Total</param>
                /// <returns>Export Columns</returns>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    // Base columns come first and the portfolio columns are appended after them.
                    List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
                    // An entry with no role gets an empty Role cell instead of a null value.
                    columns.Add(new ExportColumnString(entry, PortfolioRoleToUse ?? String.Empty, "Role"));

                    // Counts configured companies that have an entry in portfolioProfits. Sell
                    // creates that entry on a company's first sale.
                    int count = 0;
                    foreach (PortfolioCompany company in Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PortfolioCompany)
                    {
                        // Stays null for a company with no profit entry, so an unsold company
                        // exports as empty rather than as zero.
                        decimal? profit = null;
                        if (portfolioProfits.ContainsKey(company.Name))
                        {
                            count++;
                            profit = portfolioProfits[company.Name];
                        }
                        // Adds one column per configured company, in config order, whether or not
                        // it was sold, so every entry exports the same column set.
                        columns.Add(new ExportColumnPoints(Result.CourseVariant.Course, entry, Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit, profit, company.Name));
                    }
                    columns.Add(new ExportColumnInt(entry, count, "Company Count"));

                    // Each optional bonus column appears only when its config section exists. The
                    // values come from fields filled during processing.
                    if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PortfolioCompaniesInvestedInMultipliers != null)
                        columns.Add(new ExportColumnPoints(Result.CourseVariant.Course, entry, Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit, portfolioCompaniesInvestedInMultiplierBonus, Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PortfolioCompaniesInvestedInMultipliers.PortfolioMultipliers.Description));
                    if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PortfolioRoleSettings != null && Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PortfolioRoleSettings.PortfolioMultipliers != null)
                    {
                        columns.Add(new ExportColumnPoints(Result.CourseVariant.Course, entry, Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit, portfolioRolePurchasesMadeMultiplierBonus, Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PortfolioRoleSettings.PortfolioMultipliers.Description + "Bonus"));
                        columns.Add(new ExportColumnInt(entry, portfolioRolePurchases.Count, Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PortfolioRoleSettings.PortfolioMultipliers.Description + "Count"));
                    }

                    // A minimum-dipped rule adds both the bonus and the count of distinct
                    // competitors that dipped.
                    if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.MinNumberDipped != null)
                    {
                        columns.Add(new ExportColumnPoints(Result.CourseVariant.Course, entry, Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit, minNumDippedBonus, "Min Num Dipped Bonus"));
                        columns.Add(new ExportColumnInt(entry, distinctPunchCompetitorsDipped.Count, "Num Distinct Competitors"));
                    }

                    return columns.ToArray();
                }

                /// <summary>
                /// Processes & returns the processed data file.
                /// </summary>
                /// <returns>Processsed Data</returns>
                public override ComplexScoringProcessedDataFile[] GetProcessedData()
                {
                    // Keeps the base processor's files and appends the portfolio price-graph file
                    // when it applies.
                    List<ComplexScoringProcessedDataFile> files = new List<ComplexScoringProcessedDataFile>(base.GetProcessedData());
                    // The graph is sampled minute by minute up to the course time limit, so it
                    // needs both the market settings and the time-limit settings.
                    if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.MarketAndSectorSettings != null && Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings != null)
                    {
                        bool output=false;
                        List<string> titles = new List<string>();
                        titles.Add("Time Mins");
                        List<string[]> datalines = new List<string[]>();
                        foreach (PortfolioSettingsMarketAndSectorSettingsMarket market in Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.MarketAndSectorSettings.Market)
                        {
                            foreach (PortfolioSettingsMarketAndSectorSettingsMarketSector sector in market.Sector)
                            {
                                // Only sectors whose first item is a group-order price graph are
                                // charted. Time-band sectors add no columns.
                                if ((sector.Items[0] is PortfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrder))
                                {
                                    // Adds one column per graph in the sector, titled with the
                                    // market, the sector and a 1-based index, for example "North
                                    // Tech 2".
                                    for (int count = 0; count < sector.Items.Length; count++)
                                    {
                                        output = true;
                                        titles.Add(market.Name + " " + sector.Name + " " + (count + 1));

                                        List<string> dataline = new List<string>();
                                        // Samples from minute 0 to the limit, inclusive. An int is
                                        // compared with a double, so a 90-minute limit and a
                                        // 90.5-minute limit both give 91 samples (0..90).
                                        for (int min = 0; min <= Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimit.TotalMinutes; min++)
                                        {
                                            dataline.Add(MarketSectorPrice(sector.Items[count] as PortfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrder, TimeSpan.FromMinutes(min)).ToString());
                                        }
                                        datalines.Add(dataline.ToArray());
                                    }
                                }
                            }
                        }
                        // Output is set only when at least one graph was added, so datalines[0]
                        // exists below.
                        if (output)
                        {
                            // Sized for the minute column plus one column per graph.
                            CSV csv = new CSV(1 + datalines.Count);
                            csv.Titles = titles.ToArray();

                            // All datalines were sampled over the same range, so they have equal
                            // length. Each CSV row is one minute: the minute number, then each
                            // graph's price at that minute.
                            for (int line = 0; line < datalines[0].Length; line++)
                            {
                                List<string> data = new List<string>();
                                data.Add(line.ToString());

                                foreach (string[] dataline in datalines)
                                {
                                    data.Add(dataline[line]);
                                }

                                csv.AddLine(data.ToArray());
                            }

                            files.Add(new ComplexScoringProcessedDataFile(csv, this));
                        }
                    }

                    return files.ToArray();
                }

                #endregion
                #region Private Functions
                /// <summary>
                /// Returns a buy or sell value for the given share of a company at a time. The
                /// pricing branch is chosen by the exact runtime type of the company's item:
                /// linear, time bands or market sector. Any other type leaves the base price at 0.
                /// Sale prices then get improvements. Every price is scaled by percentage/100,
                /// multiplied by the role multipliers that match and rounded. Sell calls this with
                /// isSellPrice true.
                /// </summary>
                private decimal GetCompanyPriceAt(SplitWorking split, string companyName, TimeSpan at, decimal percentage, PortfolioRoleMultiplier[] roleMultipliers, bool isSellPrice)
                {
                    decimal price = 0;
                    if (companies[companyName].Item.GetType() == typeof(PortfolioCompanyPortfolioLinearPrice))
                    {
                        PortfolioCompanyPortfolioLinearPrice linearPrice = companies[companyName].Item as PortfolioCompanyPortfolioLinearPrice;
                        // The linear gain grows with elapsed whole seconds against the time limit.
                        // For example, a gain of 100 at 30 of 60 minutes gives 100*1800/3600 = 50.
                        // A buy price is this gain alone, and a sale also adds StartingValue.
                        price = linearPrice.GainForFullTimeLimit * TimeFunctions.TotalWholeSeconds(at) / TimeFunctions.TotalWholeSeconds(Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimit);
                        if (isSellPrice)
                            price += linearPrice.StartingValue;
                    }
                    else if (companies[companyName].Item.GetType() == typeof(PortfolioCompanyPortfolioTimeBands))
                    {
                        // The first band whose inclusive From..To range holds the time wins, so at
                        // a shared boundary the band listed earlier is used. With no matching band
                        // the price stays 0.
                        foreach (PortfolioCompanyPortfolioTimeBandsPortfolioTimeBand bands in (companies[companyName].Item as PortfolioCompanyPortfolioTimeBands).PortfolioTimeBand)
                            if (bands.From <= at && bands.To >= at)
                            {
                                if (isSellPrice)
                                {
                                    // A sale takes Value, optionally cut by SellPercentage. For
                                    // example, Value 80 at 75% gives 60. A buy uses BuyValue when
                                    // it is set, otherwise Value.
                                    price = bands.Value;
                                    if (bands.SellPercentage.HasValue)
                                        price = price * bands.SellPercentage.Value / 100;
                                }
                                else
                                {
                                    if (bands.BuyValue.HasValue)
                                        price = bands.BuyValue.Value;
                                    else
                                        price = bands.Value;
                                }
                                break;
                            }
                    }
                    else if (companies[companyName].Item.GetType() == typeof(PortfolioCompanyPortfolioSector))
                    {
                        // Sector pricing needs a role. The market is the one named after the role,
                        // and within it the sector named like the company's sector. With no role
                        // or no match the price stays 0.
                        if (!String.IsNullOrEmpty(PortfolioRoleToUse) && Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.MarketAndSectorSettings != null)
                        {
                            foreach (PortfolioSettingsMarketAndSectorSettingsMarket market in Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.MarketAndSectorSettings.Market)
                            {
                                if (market.Name == PortfolioRoleToUse)
                                {
                                    foreach (PortfolioSettingsMarketAndSectorSettingsMarketSector sector in market.Sector)
                                    {
                                        if (sector.Name == (companies[companyName].Item as PortfolioCompanyPortfolioSector).Name)
                                        {
                                            // When the graph starts at purchase, a buy reads the
                                            // graph at zero and a sale reads it at the time held
                                            // since the last purchase. For example, a last buy at
                                            // 20 min and a sale at 50 min read the graph at 30
                                            // min. With no purchase record the sale time is used
                                            // unchanged.
                                            TimeSpan timeToUse = at;
                                            if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.MarketAndSectorSettings.PriceGraphStartsAtPurchase)
                                            {
                                                if (!isSellPrice)
                                                    timeToUse = TimeSpan.Zero;
                                                else
                                                {
                                                    if (portfolioPurchases.ContainsKey(companyName))
                                                    {
                                                        timeToUse -= portfolioPurchases[companyName].LastPurchaseTime;
                                                        split.AddNote("Held for " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, timeToUse));
                                                    }
                                                }
                                            }

                                            // The graph is picked by the position of the company's
                                            // group in groupPurchaseOrder, and a group not yet
                                            // listed gets the next position. With order [3,1],
                                            // group 1 uses graph 1 and group 5 uses graph 2. A
                                            // company without a group, or a position past the last
                                            // graph, keeps price 0.
                                            if (sector.Items[0] is PortfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrder)
                                            {
                                                if (companies[companyName].Group != null)
                                                {
                                                    int order;
                                                    if (groupPurchaseOrder.Contains(companies[companyName].Group.Value ))
                                                        order = groupPurchaseOrder.FindIndex(value => value == companies[companyName].Group.Value);
                                                    else
                                                        order = groupPurchaseOrder.Count;

                                                    if (sector.Items.Length > order)
                                                        price = MarketSectorPrice(sector.Items[order] as PortfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrder, timeToUse);
                                                }
                                            }
                                            else if (sector.Items[0] is PortfolioSettingsMarketAndSectorSettingsMarketSectorTimeBand)
                                            {
                                                // For time-band sectors, the first band that
                                                // openBandResultComponent reports open at the graph
                                                // time gives the price.
                                                foreach (PortfolioSettingsMarketAndSectorSettingsMarketSectorTimeBand bands in sector.Items)
                                                {
                                                    if (openBandResultComponent.IsOpen(bands.OpenBand, timeToUse, timeToUse))
                                                    {
                                                        price = bands.Value;
                                                        break;
                                                    }
                                                }
                                            }

                                            // Stops at the first sector with a matching name.
                                            break;
                                        }
                                    }
                                    // Stops after the market named for the role, whether or not a
                                    // sector matched.
                                    break;
                                }
                            }
                        }
                    }

                    // Improvements raise only sale prices, never buy prices.
                    if (isSellPrice)
                    {
                        //Apply improvements
                        if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings != null)
                        {
                            // The per-position improvement percentages come from the group config
                            // whose Number equals the company's group. They stay null when the
                            // company has no group or no group matches.
                            PortfolioSettingsGroupSettingsGroupImprovement[] improvementSettings = null;
                            if (companies[companyName].Group != null && Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.GroupSettings != null && Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.GroupSettings.Group != null)
                                foreach (PortfolioSettingsGroupSettingsGroup group in Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.GroupSettings.Group)
                                    if (group.Number == companies[companyName].Group.Value)
                                    {
                                        improvementSettings = group.Improvement;
                                        break;
                                    }

                            // Walks the improvement controls in list order. Every entry naming the
                            // company adds its own Percentage to a running total, and each control
                            // naming it counts as the next improvement. With price 100, a direct
                            // value 10 and a first-position setting of 20%, the price becomes 110,
                            // then 110+(110+10)*20/100 = 134.
                            decimal additionalPricePercentage = 0;
                            int companiesIncluded = 0;
                            foreach (PortfolioImprovementControl control in improvements)
                            {
                                bool containsCompany = false;
                                foreach (PortfolioImprovementControlCompany improvementCompany in control.Company)
                                    if (improvementCompany.Name == companyName)
                                    {
                                        containsCompany = true;
                                        if (improvementCompany.Percentage != null)
                                            additionalPricePercentage += improvementCompany.Percentage.Value;
                                    }
                                if (containsCompany)
                                {
                                    companiesIncluded ++;
                                    if (control.Value != null)
                                    {
                                        if (control.ApplyValueDirectlySalePrice)
                                            price += control.Value.Value;
                                        if (improvementSettings != null && improvementSettings.Length >= companiesIncluded)
                                            price += (price + control.Value.Value) * improvementSettings[companiesIncluded - 1].Percentage / 100;
                                    }
                                }
                            }
                            // The accumulated company percentage is applied once, to the improved
                            // price. For example, 134 with 10% gives 147.4.
                            price += price * additionalPricePercentage / 100;
                        }
                    }

                    // Scales by the share held, where 100 means the whole company, so 50 halves
                    // the price.
                    price = price * percentage / 100;

                    // Multipliers compound, so matching multipliers of 2 and 1.5 give ×3.
                    if (roleMultipliers != null)
                    {
                        foreach (PortfolioRoleMultiplier roleMultiplier in RoleMultiplierFilter(roleMultipliers, split.PunchCompetitors))
                            price *= roleMultiplier.Multiplier;
                    }

                    // Rounding is the last step, so intermediate values keep full precision.
                    return ApplyRounding(price);
                }

                /// <summary>
                /// Keeps a multiplier only if each of its roles is held by at least one of the
                /// competitors checked. A multiplier with no roles is always kept. OnlyOwnerRoles
                /// narrows the check to the first competitor when ownership by the first punching
                /// competitor is configured.
                /// </summary>
                private PortfolioRoleMultiplier[] RoleMultiplierFilter(PortfolioRoleMultiplier[] roleMultipliers, PunchCompetitor[] punchCompetitors)
                {
                    List<PortfolioRoleMultiplier> multipliers = new List<PortfolioRoleMultiplier>();
                    foreach (PortfolioRoleMultiplier multiplier in roleMultipliers)
                    {
                        PunchCompetitor[] punchComps = punchCompetitors;
                        if (multiplier.OnlyOwnerRoles && Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.OwnedByFirstPunchComp != null)
                            punchComps = new PunchCompetitor[] { punchCompetitors[0] };

                        bool use = true;
                        foreach (Role role in multiplier.Role)
                        {
                            bool userOk = false;
                            foreach (PunchCompetitor comp in punchComps)
                            {
                                if (roleResultComponent.CompetitorIsRole(comp, role))
                                {
                                    userOk = true;
                                    break;
                                }
                            }
                            if (!userOk)
                            {
                                use = false;
                                break;
                            }
                        }
                        if (use)
                        {
                            multipliers.Add(multiplier);
                        }
                    }

                    return multipliers.ToArray();
                }

                /// <summary>
                /// Applies the portfolio's configured rounding type and precision.
                /// </summary>
                private decimal ApplyRounding(decimal input)
                {
                    return CommonFunctions.ApplyRounding(input, Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.RoundingType, Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.RoundingPrecision);
                }

                private decimal MarketSectorPrice(PortfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrder graph, TimeSpan timeToUse)
                {
                    decimal price = graph.StartingValue;
                    foreach (PortfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrderGraphLine line in graph.GraphLine)
                    {
                        if (line.From < timeToUse)
                        {
                            TimeSpan toUse;
                            if (timeToUse > line.To)
                                toUse = line.To;
                            else
                                toUse = timeToUse;

                            price += Convert.ToDecimal((toUse - line.From).TotalMinutes) * line.RatePerMinute;
                        }
                    }

                    return price;
                }

                /// <summary>
                /// Checks the rules in order, and the first failure adds one note and returns true.
                /// The rules are: the company was never bought (the configured note, or "Not
                /// purchased"), it was the last purchase while immediate resale is prohibited, or
                /// too few improvement controls name it. For that last check each control counts
                /// once, however many entries match.
                /// </summary>
                private bool SaleInvalid(SplitWorking split, string companyName, bool includeCompanyNameInNote = false)
                {
                    bool invalid = false;
                    if (!portfolioPurchases.ContainsKey(companyName))
                    {
                        string note = Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.NotPurchasedNote;
                        if (String.IsNullOrEmpty(note))
                            note = "Not purchased";
                        AddSaleNote(split, companyName, note, includeCompanyNameInNote);
                        invalid = true;
                    }
                    else if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.ProhibitSaleImmediatelyAfterPurchase && !String.IsNullOrEmpty(lastPurchase) && lastPurchase == companyName)
                    {
                        AddSaleNote(split, companyName, "Just acquired", includeCompanyNameInNote);
                        invalid = true;
                    }
                    else if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings != null && Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings.MinimumImprovements > 0)
                    {
                        int count = 0;
                        foreach (PortfolioImprovementControl control in improvements)
                            foreach (PortfolioImprovementControlCompany improvementCompany in control.Company)
                                if (improvementCompany.Name == companyName)
                                {
                                    count++;
                                    break;
                                }
                        if (count < Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings.MinimumImprovements)
                        {
                            AddSaleNote(split, companyName, "Not improved", includeCompanyNameInNote);
                            invalid = true;
                        }
                    }
                    return invalid;
                }

                /// <summary>
                /// The share sold is the total percentage held, optionally scaled. For example, 50
                /// held with multiplier 2 sells as 100. Points credited are either the full sale
                /// price or the profit. Profit is the sale price minus the purchase price minus the
                /// Value of each improvement control naming the company. A sale of 134 on a price
                /// of 60 with one 10-value improvement gives 64.
                /// </summary>
                private void Sell(SplitWorking split, string companyName, TimeSpan saleTime, PortfolioRoleMultiplier[] roleMultipliers, bool includeCompanyNameInNote = false, decimal? multiplier = null)
                {
                    decimal percentage = portfolioPurchases[companyName].TotalPercentage;
                    if (multiplier != null)
                        percentage *= multiplier.Value;
                    decimal salePrice = GetCompanyPriceAt(split, companyName, saleTime, percentage, roleMultipliers, true);
                    if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.ReportSalePrices)
                        AddSaleNote(split, companyName, "Price:" + Result.CourseVariant.Course.FormatPoints(salePrice, true, Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit), includeCompanyNameInNote);

                    // Creating the entry at zero lets the += below work. It also makes the company
                    // count in ExportColumns.
                    if (!portfolioProfits.ContainsKey(companyName))
                        portfolioProfits.Add(companyName, 0);

                    // Each group is recorded once in groupsSold, however many of its companies are
                    // sold.
                    if (companies[companyName].Group != null)
                    {
                        if (!groupsSold.Contains(companies[companyName].Group.Value))
                            groupsSold.Add(companies[companyName].Group.Value);
                    }

                    if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.AddFullSalePriceNotJustProfit)
                    {
                        new ResultDetail(split, null).AddPoints(Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit, salePrice);
                        portfolioProfits[companyName] += salePrice;
                    }
                    else
                    {
                        decimal companyProfit = salePrice - portfolioPurchases[companyName].Price;
                        foreach (PortfolioImprovementControl control in improvements)
                            if (control.Value != null)
                                foreach (PortfolioImprovementControlCompany improvementCompany in control.Company)
                                    if (improvementCompany.Name == companyName)
                                    {
                                        companyProfit -= control.Value.Value;
                                        break;
                                    }

                        new ResultDetail(split, null).AddPoints(Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit, companyProfit);
                        portfolioProfits[companyName] += companyProfit;
                        if (Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.ReportSalePrices)
                            AddSaleNote(split, companyName, "Profit:" + Result.CourseVariant.Course.FormatPoints(companyProfit, true, Result.CourseVariant.Course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit), includeCompanyNameInNote);
                    }

                    // Clearing the last purchase means ProhibitSaleImmediatelyAfterPurchase no
                    // longer blocks selling that company afterwards.
                    lastPurchase = null;
                }

                /// <summary>
                /// Optionally prefixes the company name, for example when several companies' notes
                /// share one split.
                /// </summary>
                private void AddSaleNote(SplitWorking split, string companyName, string note, bool includeCompanyNameInNote)
                {
                    if (includeCompanyNameInNote)
                        note = companyName + " " + note;
                    split.AddNote(note);
                }

                #endregion
            }
        }
    }
}
