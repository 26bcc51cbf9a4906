/*
 * Scores the food-level variant of complex scoring for one result, and only runs when the course
 * has FoodLevelSettings. InitaliseStorage builds per-restaurant and per-food lookups from those
 * settings. Each restaurant gets a supply list seeded with its opening food. BeforeAllPunches
 * notes each opening balance in its own adjustment split, and BeforePunch passes elapsed time on
 * to CheckMonitoring. IsInvalid reads the shared state in restaurantsClosed,
 * supplierPointsLastPeriodVisited and periodNumber to reject punches at closed restaurants and at
 * suppliers revisited too soon.
 */
using GaldaVio.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        static partial class ResultProcessorContainerComplex
        {
			private partial class FoodLevelResultProcessor : ResultProcessorBase
			{
				private ResultProcessorContainerComplex.BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;
				private ResultProcessorContainerComplex.BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
				private int periodNumber;
				private List<int> restaurantsClosed;
				/// <summary>
				/// Keyed by restaurant Number; filled by InitaliseStorage, which throws on a
				/// duplicate Number because it uses Dictionary.Add.
				/// </summary>
				private Dictionary<int, ComplexScoringConfig.FoodLevelSettingsRestaurant> restaurantLookup;
				/// <summary>
				/// Supply bundles held per restaurant number, starting with one bundle made from
				/// the restaurant's Food and Opening values.
				/// </summary>
				private Dictionary<int, List<SuppliesBundle>> restaurantSupplies;
				private Dictionary<string, ComplexScoringConfig.FoodLevelSettingsFood> foodTypeLookup;
				private List<SuppliesBundle> currentlyBeingCarried;
				/// <summary>
				/// Period in which each supplier control was last visited; IsInvalid compares it
				/// with periodNumber.
				/// </summary>
				private Dictionary<CourseControl, int> supplierPointsLastPeriodVisited;
				private Dictionary<int, List<MonitorResult>> monitorResults;
				public FoodLevelResultProcessor(SplitWorking.ResultWorking result)
					: base(result)
				{ }

				/// <summary>
				/// The other members read FoodLevelSettings without a null check, so they depend on
				/// this gate being true.
				/// </summary>
				public override bool ProcessorApplies
				{
					get
					{
						return (Result.CourseVariant.Course.ComplexScoringConfig.FoodLevelSettings != null);
					}
				}
				public override void InitaliseStorage()
				{
					bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();
					bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
					periodNumber = 0;
					restaurantsClosed = new List<int>();
					restaurantLookup = new Dictionary<int, ComplexScoringConfig.FoodLevelSettingsRestaurant>();
					restaurantSupplies = new Dictionary<int, List<SuppliesBundle>>();
					foodTypeLookup = new Dictionary<string, ComplexScoringConfig.FoodLevelSettingsFood>();
					currentlyBeingCarried = new List<SuppliesBundle>();
					supplierPointsLastPeriodVisited = new Dictionary<CourseControl, int>();
					monitorResults = new Dictionary<int, List<MonitorResult>>();
					// One pass per configured restaurant; all four per-restaurant collections
					// share the same Number key, so later lookups by a restaurant number find an
					// entry in each.
					foreach (ComplexScoringConfig.FoodLevelSettingsRestaurant restaurant in Result.CourseVariant.Course.ComplexScoringConfig.FoodLevelSettings.Restaurant)
					{
						restaurantLookup.Add(restaurant.Number, restaurant);
						restaurantSupplies.Add(restaurant.Number, new List<SuppliesBundle>());
						restaurantSupplies[restaurant.Number].Add(new SuppliesBundle(this, restaurant.Food, restaurant.Opening, int.MaxValue));
						monitorResults.Add(restaurant.Number, new List<MonitorResult>());
					}
					foreach (ComplexScoringConfig.FoodLevelSettingsFood food in Result.CourseVariant.Course.ComplexScoringConfig.FoodLevelSettings.Food)
					{
						// A food Type listed twice makes Add throw.
						foodTypeLookup.Add(food.Type, food);
					}
				}
				public override void BeforeAllPunches(CreateSplitForAdjustmentDelegate createSplitForAdjustment)
				{
					base.BeforeAllPunches(createSplitForAdjustment);
					foreach (var restaurant in Result.CourseVariant.Course.ComplexScoringConfig.FoodLevelSettings.Restaurant)
					{
						// Each foreach iteration has its own restaurant variable in C#, so each
						// delegate notes its own restaurant's opening balance.
						createSplitForAdjustment(Result, restaurant.Name, false, delegate(SplitWorking split)
						{
							split.AddNote("Opening Balance " + restaurant.Opening.ToString());
						});
					}
				}

				public override void BeforePunch(TimeSpan? elapsedAllowForExcluded, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
				{
					base.BeforePunch(elapsedAllowForExcluded, createSplitForAdjustment);

					// With no elapsed time available, no monitoring check runs before this punch.
					if (elapsedAllowForExcluded.HasValue)
					{
						CheckMonitoring(elapsedAllowForExcluded.Value, createSplitForAdjustment);
					}
				}
				public override bool IsInvalid(SplitWorking split)
				{
					bool invalid = false;
					// Both checks below always run, so one split can get both the "Closed" and the
					// "Not restocked" note.
					if ((split.CourseControl.ComplexScoringConfig.FoodLevelRestaurantControl != null) && restaurantsClosed.Contains(split.CourseControl.ComplexScoringConfig.FoodLevelRestaurantControl.Number))
					{
						split.AddNote("Closed");
						invalid = true;
					}
					if (split.CourseControl.ComplexScoringConfig.FoodLevelSupplierControl != null)
					{
						// A supplier that was never visited keeps int.MinValue here, so the sum in
						// the check below stays far below any ordinary periodNumber and the punch
						// is not rejected.
						int periodOfLastRevisit = int.MinValue;
						if (supplierPointsLastPeriodVisited.ContainsKey(split.CourseControl))
						{
							periodOfLastRevisit = supplierPointsLastPeriodVisited[split.CourseControl];
						}
						// Example: NoRevisitSupplierForNumberPeriods 2, last visit in period 3:
						// periods 4 and 5 give 4 <= 5 and 5 <= 5 and are rejected, while period 6
						// is accepted.
						if (periodNumber <= periodOfLastRevisit + Result.CourseVariant.Course.ComplexScoringConfig.FoodLevelSettings.NoRevisitSupplierForNumberPeriods)
						{
							split.AddNote("Not restocked");
							invalid = true;
						}
					}
					return invalid;
				}

			}
		}
	}
}
