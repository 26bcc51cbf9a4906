/*
 * Sets up per-result storage for buy/sell scoring. The storage is sized and keyed from the
 * course's BuySellSettings: each configured item gets a purchase queue, a purchase total and a
 * profit entry, and each sale type gets per-period sold quantities and a profit entry. The
 * processor only applies when that settings block exists, and a punch sequence never invalidates
 * it. InitaliseStorage must run before any of these collections are read, because it replaces all
 * of them with new instances.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            private partial class BuySellResultProcessor : ResultProcessorBase
            {
                private int numberJVs;
                private List<BuySellImprovementControl> improvements;
                /// <summary>
                /// Keyed by ItemName; this map, itemCurrentHeld, itemTotalPurchaseQuantity and
                /// profitByItem always share the same key set, because they are filled in the same
                /// loop.
                /// </summary>
                private Dictionary<string, BuySellSettingsItem> itemToConfig;
                ///<summary>a Queue is a first in, first out collection</summary>
                private Dictionary<string, Queue<PurchaseDetails>> itemCurrentHeld;
                private Dictionary<string, int> itemTotalPurchaseQuantity;
                private Dictionary<string, decimal> profitByItem;
                /// <summary>
                /// For each sale type name there is an array with one slot per configured period,
                /// in Period order. Each slot maps every item name to the quantity sold, starting
                /// at zero.
                /// </summary>
                private Dictionary<string, Dictionary<string, int>[]> saleTypeToPeriodPtrToItemSoldToQuantity;
                private Dictionary<string, decimal> profitBySaleType;
                private decimal[] profitByPeriod;

                public BuySellResultProcessor(SplitWorking.ResultWorking result) : base(result) { }

                /// <summary>
                /// Rebuilds every collection from configuration, so earlier contents are discarded.
                /// Dictionary.Add throws if two items or two sale types share a name. For example,
                /// 2 sale types, 3 periods and 4 items give 2 arrays of 3 dictionaries, each
                /// holding 4 zero entries.
                /// </summary>
                public override void InitaliseStorage()
                {
                    numberJVs = 0;
                    improvements = new List<BuySellImprovementControl>();
                    itemToConfig = new Dictionary<string, BuySellSettingsItem>();
                    itemCurrentHeld = new Dictionary<string, Queue<PurchaseDetails>>();
                    itemTotalPurchaseQuantity = new Dictionary<string, int>();
                    profitByItem = new Dictionary<string, decimal>();
                    foreach (BuySellSettingsItem item in Result.CourseVariant.Course.ComplexScoringConfig.BuySellSettings.Item)
                    {
                        itemToConfig.Add(item.ItemName, item);
                        itemCurrentHeld.Add(item.ItemName, new Queue<PurchaseDetails>());
                        itemTotalPurchaseQuantity.Add(item.ItemName, 0);
                        profitByItem.Add(item.ItemName, 0.0M);
                    }
                    saleTypeToPeriodPtrToItemSoldToQuantity = new Dictionary<string, Dictionary<string, int>[]>();
                    profitBySaleType = new Dictionary<string, decimal>();
                    foreach (BuySellSettingsSaleType sale in Result.CourseVariant.Course.ComplexScoringConfig.BuySellSettings.SaleType)
                    {
                        // The array length follows Period.Length, so period pointers into it must
                        // lie in the range 0 to Period.Length - 1.
                        saleTypeToPeriodPtrToItemSoldToQuantity.Add(sale.Name, new Dictionary<string, int>[Result.CourseVariant.Course.ComplexScoringConfig.BuySellSettings.Period.Length]);
                        profitBySaleType.Add(sale.Name, 0.0M);
                        for (int i = 0; i < Result.CourseVariant.Course.ComplexScoringConfig.BuySellSettings.Period.Length; ++i)
                        {
                            saleTypeToPeriodPtrToItemSoldToQuantity[sale.Name][i] = new Dictionary<string, int>();
                            foreach (BuySellSettingsItem item in Result.CourseVariant.Course.ComplexScoringConfig.BuySellSettings.Item)
                            {
                                saleTypeToPeriodPtrToItemSoldToQuantity[sale.Name][i].Add(item.ItemName, 0);
                            }
                        }
                    }
                    // The array has one profit total per period, in the same index order as the
                    // per-sale-type arrays.
                    profitByPeriod = new decimal[Result.CourseVariant.Course.ComplexScoringConfig.BuySellSettings.Period.Length];
                    for (int i = 0; i < Result.CourseVariant.Course.ComplexScoringConfig.BuySellSettings.Period.Length; ++i)
                    {
                        profitByPeriod[i] = 0.0M;
                    }
                }

                /// <summary>
                /// Processing runs only when the course's ComplexScoringConfig has a
                /// BuySellSettings block.
                /// </summary>
                public override bool ProcessorApplies { get { return Result.CourseVariant.Course.ComplexScoringConfig.BuySellSettings != null; } }

                public override bool IsInvalid(SplitWorking split)
                {
                    return false; //BuySell race is never invalid from punching an incorrect sequence of controls
                }
            }
        }
    }
}
