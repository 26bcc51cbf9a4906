/*
 * Shows the combined event's category type, plus read-only extras: the category results type and
 * the category splits print options. The constructor adds raw and question-based modify views to
 * the navigation panel. BuildExtraControls is called from the base DelayedBuild, between the "not
 * configured" label and the grid. ShowData extends the base display, and Delete clears the
 * category type config and saves the combined event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
	public class ViewCategoryTypeView : ViewCategoryTypeViewBase<DataTableCacheGetCombinedEvent>, IDeleteView
	{
		private TextBoxText	category_ResultsType;
		private CheckBoxList<SplitsPrintOptions> splitsPrintOptions;

		#region Constructors

		public ViewCategoryTypeView(SiTiming application, View parentView)
			: base(application, parentView)
		{
			AddToNavigationPanel(new ModifyCategoryTypeConfigRawView(application, this));
			AddToNavigationPanel(new ModifyCategoryTypeConfigQuestionsView(application, this));
		}

		#endregion
		#region Specialisation of Overrides

		protected override void BuildExtraControls()
		{
			base.BuildExtraControls();
			category_ResultsType = new TextBoxText(this);
			category_ResultsType.Label = "Category Results";
			// Read-only display; changes go through the modify views.
			category_ResultsType.Enabled = false;
			splitsPrintOptions = new CheckBoxList<SplitsPrintOptions>(this, CheckBoxListStyle.Vertical);
			splitsPrintOptions.Label = "Category Splits Print Options";
			splitsPrintOptions.Enabled = false;
		}

		#endregion
		#region Specialisation of View

		public override string GetName()
		{
			return "Category Type";
		}

		#endregion

		protected override CategoryType GetCategoryType()
		{
			return DataTableCacheGet.CombinedEvent.CategoryType;
		}

		protected override void ShowData()
		{
			base.ShowData();

			CombinedEvent e = DataTableCacheGet.CombinedEvent;

			// The value is filled in even when the box is hidden.
			category_ResultsType.Visible = (e.CategoryType != null);
			category_ResultsType.Value   = CategoryResultsTypeHelper.CategoryResultsTypeToString(e.CategoryResultsType);

			// Splits options are shown only for a single event that has a category type; otherwise
			// the list is emptied and hidden, so stale choices do not remain.
			if(e.CategoryType == null || !e.IsSingleEvent)
			{
				splitsPrintOptions.Data = new CheckBoxList<SplitsPrintOptions>.CheckBoxListData[0];
				splitsPrintOptions.Visible = false;
			}
			else
			{
				var choices = new List<CheckBoxList<SplitsPrintOptions>.CheckBoxListData>();
				// Only the first event is used; this branch is reached only when IsSingleEvent is
				// true.
				foreach (SplitsPrintOptions splitsPrintOption in SplitsPrintOptionsConstants.StandardOrder(e.Events[0]))
				{
					SplitsPrintOptionPosition posn = SplitsPrintOptionPosition.FromSplitsPrintOption(e.Events[0], splitsPrintOption);
					// Keeps only options that have a position, are category-level and apply to
					// this event, listed in standard order.
					if (posn != null && posn.IsCategory && SplitsPrintOptionsConstants.Applies(e.Events[0], splitsPrintOption))
						choices.Add(new CheckBoxList<SplitsPrintOptions>.CheckBoxListData(SplitsPrintOptionsConstants.ToString(e.Events[0], splitsPrintOption), splitsPrintOption));
				}
				splitsPrintOptions.Data = choices.ToArray();
				// When no option qualifies, the list is hidden rather than shown empty.
				splitsPrintOptions.Visible = choices.Count > 0;

				// Ticks the boxes from the event's combined option flags.
				splitsPrintOptions.ValueFlags = e.Events[0].AllSplitsPrintOptions;
			}
		}

		public void Delete()
		{
			RunTransactionShowError(delegate(DataTransaction transaction)
			                        {
			                        	CombinedEvent e = DataTableCacheGet.CombinedEvent;
			                        	e.CategoryTypeConfig = null;
			                        	e.Save(transaction);
			                        },
			                        ShowData);
		}
	}
}
