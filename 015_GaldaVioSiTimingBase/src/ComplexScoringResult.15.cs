/*
 * Holds three of ComplexScoringResult's nested result processors, each keeping per-entry state
 * while punches are processed and adding result lines, points and export columns. The portfolio
 * processor prices a company for purchase or sale from its configured pricing kind (linear gain,
 * time bands, or a market sector graph chosen by the entry's role), adjusts sale prices for
 * recorded improvements, scales by the share held and rounds. Sell needs a purchase record for the
 * company, which SaleInvalid checks for, and books either profit or the full sale price as points.
 * The chess processor counts survived rounds and tracks a draw or win, then writes one summary
 * line after all punches. The Cluedo processor builds per-murder tables in InitaliseStorage, which
 * must run before its other methods, and decides whether a clue punch is accepted, starting a
 * murder when allowed.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.GPS;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using System;
using System.Collections.Generic;
using System.Linq;


namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private partial class PortfolioResultProcessor : ComplexScoringResult.ResultProcessorBaseNew
            {
                /// <summary>
                /// Returns the company's buy or sell price at elapsed time `at`, scaled by
                /// `percentage` (100 means one whole holding) and rounded. The pricing kind is
                /// picked by exact runtime type of the company item, so a subclass of any of the
                /// three config types matches none of them. When no kind matches, no time band
                /// covers `at`, or no sector graph applies, the price stays zero before
                /// improvements, scaling and rounding.
                /// </summary>
                private decimal GetCompanyPriceAt(ComplexScoringResult.ResultLine line, string companyName, TimeSpan at, decimal percentage, bool isSellPrice)
                {
                    decimal companyPriceAt = new decimal();
                    if (this.companies[companyName].Item.GetType() == typeof(ComplexScoringConfig.PortfolioCompanyPortfolioLinearPrice))
                    {
                        ComplexScoringConfig.PortfolioCompanyPortfolioLinearPrice item = this.companies[companyName].Item as ComplexScoringConfig.PortfolioCompanyPortfolioLinearPrice;
                        // Linear gain grows in proportion to elapsed whole seconds over the course
                        // time limit. Example: gain 100, limit 3600 s, `at` 900 s gives 100 * 900
                        // / 3600 = 25.
                        companyPriceAt = item.GainForFullTimeLimit * (decimal)TimeFunctions.TotalWholeSeconds(at) / (decimal)TimeFunctions.TotalWholeSeconds(this.Result.course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimit);
                        if (isSellPrice)
                        {
                            // Only the sell price includes the starting value; with a starting
                            // value of 50 the example gives a buy price of 25 and a sell price of
                            // 75.
                            companyPriceAt += item.StartingValue;
                        }
                    }
                    else if (this.companies[companyName].Item.GetType() == typeof(ComplexScoringConfig.PortfolioCompanyPortfolioTimeBands))
                    {
                        // Bands are tested in config order with both ends inclusive, so where
                        // bands overlap or touch the first one listed wins, and the break below
                        // stops the search.
                        foreach (ComplexScoringConfig.PortfolioCompanyPortfolioTimeBandsPortfolioTimeBand current in (this.companies[companyName].Item as ComplexScoringConfig.PortfolioCompanyPortfolioTimeBands).PortfolioTimeBand)
                        {
                            if (current.From <= at && current.To >= at)
                            {
                                if (isSellPrice)
                                {
                                    companyPriceAt = current.Value;
                                    if (current.SellPercentage.HasValue)
                                    {
                                        // The sell percentage scales the band value: Value 80 with
                                        // SellPercentage 75 gives a sell price of 60.
                                        companyPriceAt = companyPriceAt * current.SellPercentage.Value / new decimal(100);
                                    }
                                }
                                else if (current.BuyValue.HasValue)
                                {
                                    // The buy price uses BuyValue when the band sets one and falls
                                    // back to Value otherwise.
                                    companyPriceAt = current.BuyValue.Value;
                                }
                                else
                                {
                                    companyPriceAt = current.Value;
                                }
                                break;
                            }
                        }
                    }
                    else if (this.companies[companyName].Item.GetType() == typeof(ComplexScoringConfig.PortfolioCompanyPortfolioSector) && !string.IsNullOrEmpty(this.PortfolioRoleToUse) && this.Result.course.ComplexScoringConfig.PortfolioSettings.MarketAndSectorSettings != null)
                    {
                        // Sector pricing runs only when the entry has a role and market settings
                        // exist; the market whose Name equals PortfolioRoleToUse is searched for
                        // the sector named by the company item.
                        foreach (ComplexScoringConfig.PortfolioSettingsMarketAndSectorSettingsMarket market in this.Result.course.ComplexScoringConfig.PortfolioSettings.MarketAndSectorSettings.Market)
                        {
                            // Only the first market with a matching name is used; the break at the
                            // end of this block stops the outer loop even when none of its sectors
                            // matched.
                            if (market.Name == this.PortfolioRoleToUse)
                            {
                                foreach (ComplexScoringConfig.PortfolioSettingsMarketAndSectorSettingsMarketSector item2 in market.Sector)
                                {
                                    if (item2.Name == (this.companies[companyName].Item as ComplexScoringConfig.PortfolioCompanyPortfolioSector).Name)
                                    {
                                        // `empty` is the time read off the price graph; it starts
                                        // as the elapsed time and is changed only when the graph
                                        // starts at purchase.
                                        TimeSpan empty = at;
                                        // When the graph starts at purchase, buying reads the
                                        // graph at zero and selling reads it at the time held
                                        // since the last purchase. Example: last purchase at 20
                                        // min, sale at 50 min gives 30 min. A company with no
                                        // purchase record keeps the elapsed time.
                                        if (this.Result.course.ComplexScoringConfig.PortfolioSettings.MarketAndSectorSettings.PriceGraphStartsAtPurchase)
                                        {
                                            if (!isSellPrice)
                                            {
                                                empty = TimeSpan.Zero;
                                            }
                                            else if (this.portfolioPurchases.ContainsKey(companyName))
                                            {
                                                empty -= this.portfolioPurchases[companyName].LastPurchaseTime;
                                                line.AddNote("Held for " + this.Result.course.Event.CombinedEvent.FormatTimespanElapsed(empty));
                                            }
                                        }
                                        // The sector's kind is taken from its first item only, so
                                        // Items must be non-empty; an empty array throws
                                        // IndexOutOfRangeException here.
                                        if (item2.Items[0] is ComplexScoringConfig.PortfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrder)
                                        {
                                            // A company with no group gets no graph and keeps a
                                            // zero price.
                                            if (this.companies[companyName].Group.HasValue)
                                            {
                                                int num;
                                                // The graph index is the position of the company's
                                                // group in the order groups were bought; a group not
                                                // yet in the list gets the next free index, the one
                                                // it would take if bought now. Example: order [3, 1]
                                                // gives group 1 index 1 and group 5 index 2.
                                                if (!this.groupPurchaseOrder.Contains(this.companies[companyName].Group.Value))
                                                {
                                                    num = this.groupPurchaseOrder.Count;
                                                }
                                                else
                                                {
                                                    List<int> list = this.groupPurchaseOrder;
                                                    Predicate<int> predicate = (int value) => value == this.companies[companyName].Group.Value;
                                                    num = list.FindIndex(predicate);
                                                }
                                                // When more groups have been bought than the sector
                                                // has graphs, the index is out of range and the
                                                // price stays zero.
                                                if (item2.Items.Length > num)
                                                {
                                                    companyPriceAt = this.MarketSectorPrice(item2.Items[num] as ComplexScoringConfig.PortfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrder, empty);
                                                }
                                            }
                                            break;
                                        }
                                        else
                                        {
                                            // A sector whose first item is neither a group-order
                                            // graph nor a time band leaves the price at zero.
                                            if (!(item2.Items[0] is ComplexScoringConfig.PortfolioSettingsMarketAndSectorSettingsMarketSectorTimeBand))
                                            {
                                                break;
                                            }
                                            // Every item is cast to a time band by the foreach, so
                                            // a sector that mixes item kinds throws
                                            // InvalidCastException once a non-band item is
                                            // reached.
                                            foreach (ComplexScoringConfig.PortfolioSettingsMarketAndSectorSettingsMarketSectorTimeBand portfolioSettingsMarketAndSectorSettingsMarketSectorTimeBand in item2.Items)
                                            {
                                                // The first band whose open check passes at the
                                                // graph time sets the price; the same time is passed
                                                // as both arguments.
                                                if (this.openBandResultComponent.IsOpen(portfolioSettingsMarketAndSectorSettingsMarketSectorTimeBand.OpenBand, empty, empty))
                                                {
                                                    companyPriceAt = portfolioSettingsMarketAndSectorSettingsMarketSectorTimeBand.Value;
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    }
                                }
                                break;
                            }
                        }
                    }
                    // Improvement adjustments apply to sale prices only and only when improvement
                    // settings exist.
                    if (isSellPrice && this.Result.course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings != null)
                    {
                        // This local holds the per-improvement percentages of the company's group;
                        // it is separate from the processor's improvements field, which lists the
                        // improvements recorded so far.
                        ComplexScoringConfig.PortfolioSettingsGroupSettingsGroupImprovement[] improvements = null;
                        if (this.companies[companyName].Group.HasValue && this.Result.course.ComplexScoringConfig.PortfolioSettings.GroupSettings != null && this.Result.course.ComplexScoringConfig.PortfolioSettings.GroupSettings.Group != null)
                        {
                            ComplexScoringConfig.PortfolioSettingsGroupSettingsGroup[] group = this.Result.course.ComplexScoringConfig.PortfolioSettings.GroupSettings.Group;
                            ComplexScoringConfig.PortfolioSettingsGroupSettingsGroup[] array = group;
                            for (int i = 0; i < array.Length; i++)
                            {
                                ComplexScoringConfig.PortfolioSettingsGroupSettingsGroup portfolioSettingsGroupSettingsGroup = array[i];
                                // The first group whose Number equals the company's group supplies
                                // the percentages; with no match `improvements` stays null and
                                // group percentages are skipped.
                                if (portfolioSettingsGroupSettingsGroup.Number == this.companies[companyName].Group.Value)
                                {
                                    improvements = portfolioSettingsGroupSettingsGroup.Improvement;
                                    break;
                                }
                            }
                        }
                        // `d` sums the company's own percentages across all recorded improvements,
                        // and `num2` counts the recorded improvements that list this company,
                        // giving each one its ordinal for the group percentage lookup.
                        decimal d = new decimal();
                        int num2 = 0;
                        foreach (ComplexScoringConfig.PortfolioImprovementControl improvement in this.improvements)
                        {
                            bool flag = false;
                            ComplexScoringConfig.PortfolioImprovementControlCompany[] company = improvement.Company;
                            for (int i = 0; i < company.Length; i++)
                            {
                                ComplexScoringConfig.PortfolioImprovementControlCompany portfolioImprovementControlCompany = company[i];
                                if (portfolioImprovementControlCompany.Name == companyName)
                                {
                                    // A company listed twice in one improvement adds both
                                    // percentages to `d` but counts that improvement only once in
                                    // `num2`.
                                    flag = true;
                                    if (portfolioImprovementControlCompany.Percentage.HasValue)
                                    {
                                        d += portfolioImprovementControlCompany.Percentage.Value;
                                    }
                                }
                            }
                            if (!flag)
                            {
                                continue;
                            }
                            // The ordinal is counted before the Value check, so an improvement
                            // without a value still uses up a position in the group's percentage
                            // list.
                            num2++;
                            if (!improvement.Value.HasValue)
                            {
                                continue;
                            }
                            if (improvement.ApplyValueDirectlySalePrice)
                            {
                                // A directly applied value is added to the running price before
                                // the group percentage below is worked out.
                                companyPriceAt += improvement.Value.Value;
                            }
                            if (improvements != null && improvements.Length >= num2)
                            {
                                // The group's n-th percentage, for the n-th improvement of this
                                // company, applies to the running price plus the improvement
                                // value. Example: price 100, value 10, 20 % adds 22 giving 122;
                                // with the value already added directly it is 110 + (110 + 10) *
                                // 20 / 100 = 134.
                                companyPriceAt += (companyPriceAt + improvement.Value.Value) * improvements[num2 - 1].Percentage / new decimal(100);
                            }
                        }
                        // The summed company percentages apply once, on the total after all
                        // improvements: 122 with `d` = 10 becomes 134.2.
                        companyPriceAt += companyPriceAt * d / new decimal(100);
                    }
                    // The price is scaled by the share held: 134.2 at 50 becomes 67.1.
                    companyPriceAt = companyPriceAt * percentage / new decimal(100);
                    return this.ApplyRounding(companyPriceAt);
                }

                /// <summary>
                /// Rounds to a multiple of RoundingPrecision by dividing, rounding the quotient and
                /// multiplying back. Example: precision 5 and input 67.1 give 13.42, so Floor and
                /// Round return 65 and Ceiling returns 70. A rounding type not listed in the switch
                /// leaves the quotient as it is, so the input comes back unchanged; a zero
                /// precision makes the decimal division throw DivideByZeroException.
                /// </summary>
                private decimal ApplyRounding(decimal input)
                {
                    decimal val = input / this.Result.course.ComplexScoringConfig.PortfolioSettings.RoundingPrecision;
                    switch (this.Result.course.ComplexScoringConfig.PortfolioSettings.RoundingType)
                    {
                        case ComplexScoringConfig.RoundingType.Floor:
                            val = Math.Floor(val);
                            break;
                        case ComplexScoringConfig.RoundingType.Round:
                            // AwayFromZero rounds a quotient of 12.5 up to 13, where the default
                            // midpoint rounding would give 12.
                            val = Math.Round(val, MidpointRounding.AwayFromZero);
                            break;
                        case ComplexScoringConfig.RoundingType.Ceiling:
                            val = Math.Ceiling(val);
                            break;
                    }
                    return val * this.Result.course.ComplexScoringConfig.PortfolioSettings.RoundingPrecision;
                }

                private decimal MarketSectorPrice(ComplexScoringConfig.PortfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrder graph, TimeSpan timeToUse)
                {
                    decimal num = graph.StartingValue;
                    ComplexScoringConfig.PortfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrderGraphLine[] graphLine = graph.GraphLine;
                    for (int i = 0; i < graphLine.Length; i++)
                    {
                        ComplexScoringConfig.PortfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrderGraphLine portfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrderGraphLine = graphLine[i];
                        if (portfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrderGraphLine.From < timeToUse)
                        {
                            TimeSpan timeSpan = timeToUse > portfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrderGraphLine.To ? portfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrderGraphLine.To : timeToUse;
                            // TotalMinutes keeps fractional minutes, so 90 seconds into a line
                            // counts as 1.5 minutes of its rate.
                            num += Convert.ToDecimal((timeSpan - portfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrderGraphLine.From).TotalMinutes) * portfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrderGraphLine.RatePerMinute;
                        }
                    }
                    return num;
                }

                /// <summary>
                /// Checks the sale reasons in order and stops at the first that fails, adding its
                /// note to the line and returning true; false means the sale may go ahead.
                /// </summary>
                private bool SaleInvalid(ComplexScoringResult.ResultLine line, string companyName, bool includeCompanyNameInNote = false)
                {
                    bool result = false;
                    if (!this.portfolioPurchases.ContainsKey(companyName))
                    {
                        // The configured not-purchased note is used when set, with a fixed text
                        // when it is null or empty.
                        string text = this.Result.course.ComplexScoringConfig.PortfolioSettings.NotPurchasedNote;
                        if (string.IsNullOrEmpty(text))
                        {
                            text = "Not purchased";
                        }
                        this.AddSaleNote(line, companyName, text, includeCompanyNameInNote);
                        result = true;
                    }
                    else if (this.Result.course.ComplexScoringConfig.PortfolioSettings.ProhibitSaleImmediatelyAfterPurchase && !string.IsNullOrEmpty(this.lastPurchase) && this.lastPurchase == companyName)
                    {
                        // With immediate resale prohibited, a sale is refused while the company is
                        // still the most recent purchase; Sell clears that record, so this can
                        // only block the first sale after a purchase.
                        this.AddSaleNote(line, companyName, "Just acquired", includeCompanyNameInNote);
                        result = true;
                    }
                    else if (this.Result.course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings != null && this.Result.course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings.MinimumImprovements > 0)
                    {
                        // Counts recorded improvements that list the company, at most once per
                        // improvement because of the break. Example: minimum 2 with one listing
                        // gives "Not improved".
                        int num = 0;
                        foreach (ComplexScoringConfig.PortfolioImprovementControl improvement in this.improvements)
                        {
                            ComplexScoringConfig.PortfolioImprovementControlCompany[] company = improvement.Company;
                            for (int i = 0; i < company.Length; i++)
                            {
                                if (company[i].Name == companyName)
                                {
                                    num++;
                                    break;
                                }
                            }
                        }
                        if (num < this.Result.course.ComplexScoringConfig.PortfolioSettings.ImprovementSettings.MinimumImprovements)
                        {
                            this.AddSaleNote(line, companyName, "Not improved", includeCompanyNameInNote);
                            result = true;
                        }
                    }
                    return result;
                }

                /// <summary>
                /// Books a sale of the company at saleTime. The company must have a purchase
                /// record, since the lookup below throws KeyNotFoundException otherwise. The share
                /// sold is the total purchased percentage, optionally multiplied: 150 held with
                /// multiplier 0.5 sells at 75.
                /// </summary>
                private void Sell(ComplexScoringResult.ResultLine line, string companyName, TimeSpan saleTime, bool includeCompanyNameInNote = false, decimal? multiplier = null)
                {
                    decimal num = this.portfolioPurchases[companyName].TotalPercentage;
                    if (multiplier.HasValue)
                    {
                        num *= multiplier.Value;
                    }
                    decimal companyPriceAt = this.GetCompanyPriceAt(line, companyName, saleTime, num, true);
                    if (this.Result.course.ComplexScoringConfig.PortfolioSettings.ReportSalePrices)
                    {
                        this.AddSaleNote(line, companyName, "Price:" + this.Result.course.FormatPoints(companyPriceAt, true, new int?(this.Result.course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit)), includeCompanyNameInNote);
                    }
                    // Creates the profit entry on first sale so the += below has a value to add
                    // to; the entry also makes the company count as invested in the export
                    // columns.
                    if (!this.portfolioProfits.ContainsKey(companyName))
                    {
                        this.portfolioProfits.Add(companyName, decimal.Zero);
                    }
                    // Each group is recorded once as sold, however many of its companies are sold.
                    if (this.companies[companyName].Group.HasValue && !this.groupsSold.Contains(this.companies[companyName].Group.Value))
                    {
                        this.groupsSold.Add(this.companies[companyName].Group.Value);
                    }
                    // Either the whole sale price is booked as points, or only the profit over the
                    // recorded purchase price, less improvement values.
                    if (this.Result.course.ComplexScoringConfig.PortfolioSettings.AddFullSalePriceNotJustProfit)
                    {
                        new ResultDetail(this.Result, line).AddPoints(this.Result.course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit, companyPriceAt);
                        this.portfolioProfits[companyName] += companyPriceAt;
                    }
                    else
                    {
                        // Profit is sale price minus the price stored when the purchase record was
                        // created. Example: sale 134, purchase 60 and one listing improvement with
                        // value 10 give 134 - 60 - 10 = 64.
                        decimal num3 = companyPriceAt - this.portfolioPurchases[companyName].Price;
                        // Each improvement that has a value and lists the company reduces the
                        // profit once, even if the company is listed more than once in it.
                        ComplexScoringConfig.PortfolioImprovementControl[] improvements = this.improvements.ToArray();
                        ComplexScoringConfig.PortfolioImprovementControl[] array = improvements;
                        for (int i = 0; i < array.Length; i++)
                        {
                            ComplexScoringConfig.PortfolioImprovementControl portfolioImprovementControl = array[i];
                            if (portfolioImprovementControl.Value.HasValue)
                            {
                                ComplexScoringConfig.PortfolioImprovementControlCompany[] company = portfolioImprovementControl.Company;
                                for (int j = 0; j < company.Length; j++)
                                {
                                    if (company[j].Name == companyName)
                                    {
                                        num3 -= portfolioImprovementControl.Value.Value;
                                        break;
                                    }
                                }
                            }
                        }
                        new ResultDetail(this.Result, line).AddPoints(this.Result.course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit, num3);
                        this.portfolioProfits[companyName] += num3;
                        if (this.Result.course.ComplexScoringConfig.PortfolioSettings.ReportSalePrices)
                        {
                            this.AddSaleNote(line, companyName, "Profit:" + this.Result.course.FormatPoints(num3, true, new int?(this.Result.course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit)), includeCompanyNameInNote);
                        }
                    }
                    // Clearing the last purchase lets SaleInvalid's just-acquired check pass for
                    // the next sale.
                    this.lastPurchase = null;
                }

                /// <summary>
                /// Adds the note to the line, prefixed with the company name and a space when
                /// asked, so notes from several companies on one line stay distinguishable.
                /// </summary>
                private void AddSaleNote(ComplexScoringResult.ResultLine line, string companyName, string note, bool includeCompanyNameInNote)
                {
                    if (includeCompanyNameInNote)
                    {
                        note = companyName + " " + note;
                    }
                    line.AddNote(note);
                }

                /// <summary>
                /// Appends to the base columns the role, one profit column per configured company
                /// in config order, a count of companies with a profit entry, and bonus columns for
                /// whichever optional settings exist. A company never sold gets a null profit and
                /// is left out of the count.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> list = new List<ExportColumn>(base.ExportColumns);
                        list.Add(new ExportColumnString(this.Result.entryConcrete, this.PortfolioRoleToUse ?? string.Empty, "Role"));
                        int num = 0;
                        ComplexScoringConfig.PortfolioCompany[] portfolioCompany = this.Result.course.ComplexScoringConfig.PortfolioSettings.PortfolioCompany;
                        ComplexScoringConfig.PortfolioCompany[] array = portfolioCompany;
                        for (int i = 0; i < array.Length; i++)
                        {
                            ComplexScoringConfig.PortfolioCompany portfolioCompany2 = array[i];
                            decimal? profit = null;
                            if (this.portfolioProfits.ContainsKey(portfolioCompany2.Name))
                            {
                                num++;
                                profit = this.portfolioProfits[portfolioCompany2.Name];
                            }
                            list.Add(new ExportColumnPoints(this.Result.course, this.Result.entryConcrete, this.Result.course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit, profit, portfolioCompany2.Name));
                        }
                        list.Add(new ExportColumnInt(this.Result.entryConcrete, new int?(num), "Company Count"));
                        if (this.Result.course.ComplexScoringConfig.PortfolioSettings.PortfolioCompaniesInvestedInMultipliers != null)
                        {
                            list.Add(new ExportColumnPoints(this.Result.course, this.Result.entryConcrete, this.Result.course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit, new decimal?(this.portfolioCompaniesInvestedInMultiplierBonus), this.Result.course.ComplexScoringConfig.PortfolioSettings.PortfolioCompaniesInvestedInMultipliers.PortfolioMultipliers.Description));
                        }
                        if (this.Result.course.ComplexScoringConfig.PortfolioSettings.SpecialistPurchaseSettings != null && this.Result.course.ComplexScoringConfig.PortfolioSettings.SpecialistPurchaseSettings.PortfolioMultipliers != null)
                        {
                            list.Add(new ExportColumnPoints(this.Result.course, this.Result.entryConcrete, this.Result.course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit, new decimal?(this.specialistPurchasesMadeMultiplierBonus), this.Result.course.ComplexScoringConfig.PortfolioSettings.SpecialistPurchaseSettings.PortfolioMultipliers.Description));
                        }
                        if (this.Result.course.ComplexScoringConfig.PortfolioSettings.MinNumberDipped != null)
                        {
                            list.Add(new ExportColumnPoints(this.Result.course, this.Result.entryConcrete, this.Result.course.ComplexScoringConfig.PortfolioSettings.PointsSetNumberProfit, new decimal?(this.minNumDippedBonus), "Min Num Dipped Bonus"));
                            list.Add(new ExportColumnInt(this.Result.entryConcrete, new int?(this.distinctCardNumbersDipped.Count), "Num Distinct Cards"));
                        }
                        return list.ToArray();
                    }
                }

                /// <summary>
                /// Outside real scoring, builds a table of every group-order sector graph's price
                /// at each whole minute of the course time limit, one column per graph after a time
                /// column. It falls back to the base dump when market or time limit settings are
                /// missing or no sector uses group-order graphs.
                /// </summary>
                public override CSV TestingDataDump()
                {
                    if (this.Result.course.ComplexScoringConfig.PortfolioSettings.MarketAndSectorSettings == null || this.Result.course.ComplexScoringConfig.CourseTimeLimitSettings == null)
                    {
                        return base.TestingDataDump();
                    }
                    bool flag = false;
                    List<string> list = new List<string>();
                    list.Add("Time Mins");
                    List<string[]> list2 = new List<string[]>();
                    ComplexScoringConfig.PortfolioSettingsMarketAndSectorSettingsMarket[] market = this.Result.course.ComplexScoringConfig.PortfolioSettings.MarketAndSectorSettings.Market;
                    ComplexScoringConfig.PortfolioSettingsMarketAndSectorSettingsMarket[] array = market;
                    for (int i = 0; i < array.Length; i++)
                    {
                        ComplexScoringConfig.PortfolioSettingsMarketAndSectorSettingsMarket portfolioSettingsMarketAndSectorSettingsMarket = array[i];
                        ComplexScoringConfig.PortfolioSettingsMarketAndSectorSettingsMarketSector[] sector = portfolioSettingsMarketAndSectorSettingsMarket.Sector;
                        foreach (ComplexScoringConfig.PortfolioSettingsMarketAndSectorSettingsMarketSector portfolioSettingsMarketAndSectorSettingsMarketSector in sector)
                        {
                            // As in pricing, the first item decides the sector's kind, so a sector
                            // needs at least one item.
                            if (portfolioSettingsMarketAndSectorSettingsMarketSector.Items[0] is ComplexScoringConfig.PortfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrder)
                            {
                                for (int k = 0; k < portfolioSettingsMarketAndSectorSettingsMarketSector.Items.Length; k++)
                                {
                                    flag = true;
                                    // Column titles join market, sector and the graph's 1-based
                                    // position, matching the group purchase order index plus one.
                                    list.Add(portfolioSettingsMarketAndSectorSettingsMarket.Name + " " + portfolioSettingsMarketAndSectorSettingsMarketSector.Name + " " + (k + 1).ToString());
                                    List<string> list3 = new List<string>();
                                    int num = 0;
                                    // Minutes run from 0 up to the limit's whole minutes
                                    // inclusive, so a 90.5-minute limit gives 91 rows, minutes 0
                                    // to 90.
                                    while ((double)num <= this.Result.course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimit.TotalMinutes)
                                    {
                                        List<string> list4 = list3;
                                        ComplexScoringConfig.PortfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrder groupOrder = portfolioSettingsMarketAndSectorSettingsMarketSector.Items[k] as ComplexScoringConfig.PortfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrder;
                                        TimeSpan timeToUse = TimeSpan.FromMinutes((double)num);
                                        decimal num2 = this.MarketSectorPrice(groupOrder, timeToUse);
                                        list4.Add(num2.ToString());
                                        num++;
                                    }
                                    list2.Add(list3.ToArray());
                                }
                            }
                        }
                    }
                    if (!flag)
                    {
                        return base.TestingDataDump();
                    }
                    // The width is one time column plus one column per graph.
                    CSV cSV = new CSV(1 + list2.Count);
                    cSV.Titles = list.ToArray();
                    // Every graph column has the same row count because each loop uses the same
                    // time limit, so the first column sets the number of rows.
                    for (int l = 0; l < list2[0].Length; l++)
                    {
                        List<string> list5 = new List<string>();
                        // The row index is also the minute the prices were read at.
                        list5.Add(l.ToString());
                        foreach (string[] item in list2)
                        {
                            list5.Add(item[l]);
                        }
                        cSV.AddLine(list5.ToArray());
                    }
                    return cSV;
                }

                /// <summary>
                /// Per-company purchase record: the price is fixed when the record is made, while
                /// later purchases add to the held percentage and update the last purchase time.
                /// </summary>
                private class PortfolioPurchaseDetails
                {
                    private string companyName;
                    private decimal price;
                    private decimal percentage;
                    /// <summary>
                    /// Starts at zero so the first purchase time is combined with a defined value.
                    /// </summary>
                    private TimeSpan lastPurchase = TimeSpan.Zero;

                    public PortfolioPurchaseDetails(string companyName, decimal price)
                    {
                        this.companyName = companyName;
                        this.price = price;
                    }

                    public void AddPurchaseAmount(decimal percentage, TimeSpan time)
                    {
                        // Purchases accumulate: 50 and then 50 more leave 100 held, which Sell
                        // uses as the share sold.
                        this.percentage += percentage;
                        this.lastPurchase = TimeFunctions.MaxTime(new TimeSpan[]
						{
							this.lastPurchase,
							time
						});
                    }

                    public decimal Price
                    {
                        get
                        {
                            return this.price;
                        }
                    }

                    public decimal TotalPercentage
                    {
                        get
                        {
                            return this.percentage;
                        }
                    }

                    public TimeSpan LastPurchaseTime
                    {
                        get
                        {
                            return this.lastPurchase;
                        }
                    }
                }

                private enum PortfolioControlPunchType
                {
                    None,
                    Buy,
                    MultiDipBuy,
                    Sell
                }
            }

            /// <summary>
            /// Scores a chess-style course from its chess controls, counting survived rounds,
            /// keeping the last draw or win, and writing one summary line after all punches.
            /// </summary>
            private class ChessResultProcessor : ComplexScoringResult.ResultProcessorBaseOld
            {
                private int survivedRounds;
                /// <summary>
                /// Defaults to Lost, the first enum member, until a draw or win punch is seen.
                /// </summary>
                private ComplexScoringResult.ResultProcessorContainer.ChessResultProcessor.ResultStatus status;
                private TimeSpan lastPunchTime = TimeSpan.Zero;

                public ChessResultProcessor(ComplexScoringResult result) : base(result)
                {
                }

                /// <summary>
                /// Applies when any control on the course's only variant has chess settings.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        CourseControl[] controls = this.Result.course.OnlyVariant.Controls;
                        for (int i = 0; i < controls.Length; i++)
                        {
                            CourseControl courseControl = controls[i];
                            if (courseControl.ComplexScoringConfig.ChessControl != null)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }

                /// <summary>
                /// Ignores already-invalid punches and controls without chess settings. Status is
                /// overwritten by each draw or win punch, so the later of the two decides: win then
                /// draw ends Drawn. The last punch time is taken from the most recent chess punch
                /// processed, not the greatest seen.
                /// </summary>
                public override bool ProcessPunch(ComplexScoringResult.ResultLine line, ComplexScoringResult.TeamPunch punch, bool alreadyInvalid)
                {
                    if (!alreadyInvalid && punch.Control.ComplexScoringConfig.ChessControl != null)
                    {
                        this.lastPunchTime = this.MaxPunchTime(punch, false);
                        switch (punch.Control.ComplexScoringConfig.ChessControl.Type)
                        {
                            case ComplexScoringConfig.ChessControlType.Survived:
                                this.survivedRounds++;
                                break;
                            case ComplexScoringConfig.ChessControlType.Draw:
                                this.status = ResultProcessorContainer.ChessResultProcessor.ResultStatus.Drawn;
                                break;
                            case ComplexScoringConfig.ChessControlType.Win:
                                this.status = ResultProcessorContainer.ChessResultProcessor.ResultStatus.Won;
                                break;
                        }
                    }
                    return false;
                }

                /// <summary>
                /// Adds a line with no punch whose description joins the formatted status name and
                /// survived round count, and uses the last chess punch time as finish time only
                /// when no finish time is set yet.
                /// </summary>
                public override void AfterAllPunches()
                {
                    ComplexScoringResult.ResultLine resultLine = new ComplexScoringResult.ResultLine(this.Result, null, false);
                    resultLine.DescriptionForNoPunch = CommonFunctions.FormatEnumName(this.status.ToString()) + " game after " + this.survivedRounds.ToString() + " rounds";
                    this.Result.AddLine(resultLine);
                    if (!this.Result.finishTime.HasValue)
                    {
                        this.Result.finishTime = new TimeSpan?(this.lastPunchTime);
                    }
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> list = new List<ExportColumn>(base.ExportColumns);
                        list.Add(new ExportColumnInt(this.Result.entryConcrete, new int?(this.survivedRounds), "Rounds"));
                        list.Add(new ExportColumnString(this.Result.entryConcrete, this.status.ToString(), "Result"));
                        return list.ToArray();
                    }
                }

                private enum ResultStatus
                {
                    Lost,
                    Drawn,
                    Won
                }
            }

            private partial class CluedoResultProcessor : ComplexScoringResult.ResultProcessorBaseNew
            {
                /// <summary>
                /// Per-entry Cluedo state; every dictionary below is keyed by murder number 1 to
                /// NumMurders and all of it is created in InitaliseStorage.
                /// </summary>
                private ResultProcessorContainer.BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                private ResultProcessorContainer.BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;
                private ResultProcessorContainer.SpeedBonusComponent speedBonusComponent;
                private CardNumber chiefInspectorCardNo;
                /// <summary>
                /// Murder numbers currently under investigation; its size is checked against
                /// MaxConcurrentMurders.
                /// </summary>
                private List<int> currentMurders;
                private Dictionary<int, TimeSpan?> murdersStartTimes;
                /// <summary>
                /// Number of course controls assigned to each murder, counted once from the course
                /// controls.
                /// </summary>
                private Dictionary<int, int> controlPerMurderLookup;
                private bool chiefInspectorReset;
                private Dictionary<int, int> murderAttemptCounts;
                private Dictionary<int, ResultProcessorContainer.CluedoResultProcessor.MurderStatus> murderStatuses;
                private Dictionary<int, List<CourseControl>> murderControlsVisited;
                private Dictionary<int, List<ComplexScoringResult.ResultDetailBase>> murderBonus;
                private Dictionary<int, ComplexScoringResult.ResultDetailBase> murderSpeedBonus;
                private List<ComplexScoringResult.ResultDetailBase> penalties;

                public CluedoResultProcessor(ComplexScoringResult result) : base(result)
                {
                }

                /// <summary>
                /// Applies whenever the course has Cluedo settings.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        return this.Result.course.ComplexScoringConfig.CluedoSettings != null;
                    }
                }

                /// <summary>
                /// Resets every component and table for a new entry and creates one entry per
                /// murder, numbered from 1 to NumMurders. With NumMurders of zero or less the
                /// tables stay empty.
                /// </summary>
                public override void InitaliseStorage()
                {
                    this.bonusPenaltyTimeOrPointsResultComponent = new ResultProcessorContainer.BonusPenaltyTimeOrPointsResultComponent();
                    this.bonusPenaltyRangeResultComponent = new ResultProcessorContainer.BonusPenaltyRangeResultComponent();
                    this.speedBonusComponent = new ResultProcessorContainer.SpeedBonusComponent();
                    this.chiefInspectorCardNo = null;
                    this.currentMurders = new List<int>();
                    this.murdersStartTimes = new Dictionary<int, TimeSpan?>();
                    this.controlPerMurderLookup = new Dictionary<int, int>();
                    this.chiefInspectorReset = true;
                    this.murderAttemptCounts = new Dictionary<int, int>();
                    this.murderStatuses = new Dictionary<int, ResultProcessorContainer.CluedoResultProcessor.MurderStatus>();
                    this.murderControlsVisited = new Dictionary<int, List<CourseControl>>();
                    this.murderBonus = new Dictionary<int, List<ComplexScoringResult.ResultDetailBase>>();
                    this.murderSpeedBonus = new Dictionary<int, ComplexScoringResult.ResultDetailBase>();
                    this.penalties = new List<ComplexScoringResult.ResultDetailBase>();
                    // Each murder starts not started, with no start time, no attempts, no visited
                    // controls and no bonuses.
                    for (int i = 1; i <= this.Result.course.ComplexScoringConfig.CluedoSettings.NumMurders; i++)
                    {
                        this.murdersStartTimes.Add(i, default(TimeSpan?));
                        this.murderAttemptCounts.Add(i, 0);
                        this.murderStatuses.Add(i, ResultProcessorContainer.CluedoResultProcessor.MurderStatus.NotStarted);
                        this.murderControlsVisited.Add(i, new List<CourseControl>());
                        this.murderBonus.Add(i, new List<ComplexScoringResult.ResultDetailBase>());
                        this.murderSpeedBonus.Add(i, null);
                        this.controlPerMurderLookup.Add(i, 0);
                    }
                    CourseControl[] controls = this.Result.course.OnlyVariant.Controls;
                    for (int j = 0; j < controls.Length; j++)
                    {
                        CourseControl courseControl = controls[j];
                        if (courseControl.ComplexScoringConfig.CluedoControl != null)
                        {
                            // Counts controls per murder; a control naming a murder number outside
                            // 1 to NumMurders has no entry, so the indexer throws
                            // KeyNotFoundException.
                            this.controlPerMurderLookup[courseControl.ComplexScoringConfig.CluedoControl.MurderNumber]++;
                        }
                    }
                }

                /// <summary>
                /// With the chief inspector role off, any card is accepted. Otherwise the first
                /// card passed claims the role and later calls return whether their card is that
                /// same one, compared with ==.
                /// </summary>
                private bool SetChiefInspectorCardNo(CardNumber cardNo)
                {
                    if (!this.Result.course.ComplexScoringConfig.CluedoSettings.UseChiefInspectorRole)
                    {
                        return true;
                    }
                    if (this.chiefInspectorCardNo == null)
                    {
                        this.chiefInspectorCardNo = cardNo;
                        return true;
                    }
                    return this.chiefInspectorCardNo == cardNo;
                }

                /// <summary>
                /// With the role off every punch counts as the chief inspector's; with the role on
                /// but unclaimed none does; otherwise true when any of the punch's cards matches
                /// the claimed card.
                /// </summary>
                private bool IsChiefInsepctor(CardNumber[] cardNumbers)
                {
                    if (!this.Result.course.ComplexScoringConfig.CluedoSettings.UseChiefInspectorRole)
                    {
                        return true;
                    }
                    if (this.chiefInspectorCardNo == null)
                    {
                        return false;
                    }
                    CardNumber[] array = cardNumbers;
                    for (int i = 0; i < array.Length; i++)
                    {
                        CardNumber cardNumber = array[i];
                        if (this.chiefInspectorCardNo == cardNumber)
                        {
                            return true;
                        }
                    }
                    return false;
                }

                /// <summary>
                /// Counts the punch's cards other than the chief inspector's. Example: three cards,
                /// one of them the chief's, gives 2. When no chief is claimed, which in the code
                /// shown is always so with the role off, every card counts.
                /// </summary>
                private int PunchCountNotChiefInspector(CardNumber[] cardNumbers)
                {
                    if (this.chiefInspectorCardNo == null)
                    {
                        return cardNumbers.Length;
                    }
                    int num = 0;
                    CardNumber[] array = cardNumbers;
                    for (int i = 0; i < array.Length; i++)
                    {
                        CardNumber cardNumber = array[i];
                        if (this.chiefInspectorCardNo != cardNumber)
                        {
                            num++;
                        }
                    }
                    return num;
                }

                /// <summary>
                /// Decides whether a punch at a clue control is accepted, and starts the control's
                /// murder as a side effect when allowed. A control of a current murder is OK. A
                /// non-starting control is refused as no murder started or wrong murder. A starting
                /// control is refused when at the concurrent limit, or when its murder is anything
                /// but not started; otherwise the murder is started. Example: limit 2, current [1,
                /// 3], starting control for murder 2 gives TooManyMurders.
                /// </summary>
                private ResultProcessorContainer.CluedoResultProcessor.ClueCollectionStatus GetClueCollectionStatus(ComplexScoringResult.TeamPunch punch)
                {
                    if (this.currentMurders.Contains(punch.Control.ComplexScoringConfig.CluedoControl.MurderNumber))
                    {
                        return ResultProcessorContainer.CluedoResultProcessor.ClueCollectionStatus.OK;
                    }
                    if (!punch.Control.ComplexScoringConfig.CluedoControl.CanStartMurder)
                    {
                        if (this.currentMurders.Count == 0)
                        {
                            return ResultProcessorContainer.CluedoResultProcessor.ClueCollectionStatus.NotStartedAnyMurders;
                        }
                        return ResultProcessorContainer.CluedoResultProcessor.ClueCollectionStatus.IncorrectMurder;
                    }
                    else
                    {
                        if (this.currentMurders.Count >= this.Result.course.ComplexScoringConfig.CluedoSettings.MaxConcurrentMurders)
                        {
                            if (this.Result.course.ComplexScoringConfig.CluedoSettings.MaxConcurrentMurders > 1)
                            {
                                return ResultProcessorContainer.CluedoResultProcessor.ClueCollectionStatus.TooManyMurders;
                            }
                            // With a limit of one, trying to start another murder is reported as
                            // the wrong murder rather than too many.
                            return ResultProcessorContainer.CluedoResultProcessor.ClueCollectionStatus.IncorrectMurder;
                        }
                        else
                        {
                            if (this.murderStatuses[punch.Control.ComplexScoringConfig.CluedoControl.MurderNumber] != ResultProcessorContainer.CluedoResultProcessor.MurderStatus.NotStarted)
                            {
                                return ResultProcessorContainer.CluedoResultProcessor.ClueCollectionStatus.PreviouslyStartedMurder;
                            }
                            this.currentMurders.Add(punch.Control.ComplexScoringConfig.CluedoControl.MurderNumber);
                            // The start time comes from DefaultPunchTime and the status moves to
                            // Started, so this murder can never be started again through this
                            // path.
                            this.murdersStartTimes[punch.Control.ComplexScoringConfig.CluedoControl.MurderNumber] = new TimeSpan?(this.DefaultPunchTime(punch, false));
                            this.murderStatuses[punch.Control.ComplexScoringConfig.CluedoControl.MurderNumber] = ResultProcessorContainer.CluedoResultProcessor.MurderStatus.Started;
                            return ResultProcessorContainer.CluedoResultProcessor.ClueCollectionStatus.OK;
                        }
                    }
                }
            }
        }
    }
}
