/*
 * Shared base for single-leg result pages, which adjusts the standard individual column set before
 * it is used.
 */
namespace GaldaVio.SiTimingBase
{
	using GaldaVio.Base;

	public partial class HTMLExport
	{
		private abstract class HTMLFileSingleLegBase : HTMLFileIndividual
		{
			public HTMLFileSingleLegBase(
					HTMLExport coordinator,
					Event eventObj,
					string filenameNoPath,
					HTMLExportConfig.HTMLExportLinkTo backToPage,
					HtmlPageTitle title)
						: base(
								coordinator,
								eventObj,
								filenameNoPath,
								false,
								backToPage,
								title,
								HTMLExport.CreateMetaTags(eventObj))
			{
			}

			/// <summary>
			/// Passes a null bib label when LapSectionHelper hides the bib column. When the event
			/// can show competitor representation on splits, it turns off the competitor-names
			/// column and sets a single Competitor column in the General details set instead.
			/// </summary>
			protected HTMLFile.ColumnInformation[] CreateColumnInformation(
					HTMLFileSingleLegBaseColumns columns,
					string bibNumberTypeLabelBasic,
					bool showCompetitorNamesBasic,
					EligibilityConfig.EligibilityField[] eligibilityFields,
					CustomFieldsConfig.CustomFieldEvent[] customFields)
			{
				string btn = bibNumberTypeLabelBasic;
				if (!LapSectionHelper.ShowBibNumberColumn(this.eventObj))
				{
					btn = null;
				}

				bool sctn = showCompetitorNamesBasic;
				if (this.eventObj.CanShowCompetitorRepresentationOnSplit)
				{
					sctn = false;
				}

				var retval = base.CreateColumnInformation(columns, btn, sctn, eligibilityFields, customFields);

				if (this.eventObj.CanShowCompetitorRepresentationOnSplit)
				{
					retval[columns.Competitor.Number] = new ColumnInformation(
						Alignment.Left,
						new TitleInfo("Competitor", 1),
						this.DetailsSetGeneral);
				}

				return retval;
			}

			/// <summary>
			/// Adds the Competitor column slot, which only subclasses can assign.
			/// </summary>
			protected class HTMLFileSingleLegBaseColumns : HTMLFileIndividualColumns
			{
				public HTMLFileSingleLegBaseColumns()
				{
				}

				public Column Competitor
				{
					get;
					protected set;
				}
			}
		}
	}
}
