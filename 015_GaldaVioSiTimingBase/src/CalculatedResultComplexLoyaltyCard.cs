/*
 * Ends loyalty-card scoring for one result. Most of the work is passed to the league-level
 * component: the total, the footer lines and the export columns all come from it. After the
 * punches are processed, the component's AfterAllPunches runs first. Then the current tier's
 * CollectibleBonus, if there is one, is turned into range splits based on the number of
 * collectibles got. That number and the resulting bonus are added to the export.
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
			private partial class LoyaltyCardResultProcessor : ResultProcessorBase
			{
				public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
				{
					base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);
					leagueLevelResultComponent.AfterAllPunches(Result, getSplitTotal, createSplitForAdjustment);

					// The tier is picked through CurrentLeaguePointer, which is read only after
					// the league component's AfterAllPunches call above, so that call must come
					// first.
					if (Result.CourseVariant.Course.ComplexScoringConfig.LoyaltyCardSettings.Tier[leagueLevelResultComponent.CurrentLeaguePointer].CollectibleBonus != null)
					{
						collectiblesBonus = bonusPenaltyRangeResultComponent.AddRangeSplits(Result, createSplitForAdjustment, Result.CourseVariant.Course.ComplexScoringConfig.LoyaltyCardSettings.Tier[leagueLevelResultComponent.CurrentLeaguePointer].CollectibleBonus, collectiblesGot.Count, "Collectible Bonus");
					}
				}

				/// <summary>
				/// The total comes entirely from the league component; the base class is not
				/// consulted.
				/// </summary>
				public override ModifyTime CalculateTotal(SplitFinal splitFinal)
				{
					return leagueLevelResultComponent.CalculateTotal(splitFinal);
				}
				public override FooterLine[] PrintFooter(SplitTotal splitTotal)
				{
					List<FooterLine> footerLines = new List<FooterLine>(base.PrintFooter(splitTotal));
					footerLines.AddRange(leagueLevelResultComponent.PrintFooter(Result, splitTotal));

					return footerLines.ToArray();
				}

				public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
				{
					List<ExportColumn> result = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
					result.AddRange(leagueLevelResultComponent.ExportColumns(Result, entry, splitTotal));
					// The column holds the count of collectibles got, not their bonus value; the
					// bonus follows in its own columns.
					result.Add(new ExportColumnInt(entry, collectiblesGot.Count, "Collectibles"));
					result.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, collectiblesBonus, "Collectible Bonus", false));
					return result.ToArray();
				}
			}
		}
	}
}
