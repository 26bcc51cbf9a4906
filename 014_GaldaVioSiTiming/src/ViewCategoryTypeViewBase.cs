/*
 * Base view for category-type pages. A subclass supplies the category type through GetCategoryType
 * and may add controls through BuildExtraControls. When no type is configured, ShowData shows a
 * "not configured" label. Otherwise it shows a one-column grid titled with the type's label, with
 * one row per valid category.
 */
using System.Collections.Generic;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public abstract class ViewCategoryTypeViewBase<T> : View<SiTiming, SiTimingDatabase, T> where T : DataTableCacheGetSingleton
	{
		private Label          noCategories;
		private GridNoData     categories;

		protected abstract CategoryType GetCategoryType();

		#region Constructors

		public ViewCategoryTypeViewBase(SiTiming application, View parentView)
			: base(application, parentView, false)
		{
		}

		#endregion
		#region Specialisation of Overrides

		protected sealed override void DelayedBuild()
		{
			noCategories = new Label(this);
			noCategories.SetFont(Label.FontType.Big);
			// The text uses the subclass's GetName, for example "Category Type not configured."
			noCategories.Text = GetName() + @" not configured.";

			BuildExtraControls();

			// Built after BuildExtraControls, so any extra controls are placed before the grid.
			categories  = new GridNoData(this, 1);
		}

		protected override bool OpenViewFromChildReshowData => true;

		#endregion
		#region Specialisation of View

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			ShowData();
		}

		protected virtual void ShowData()
		{
			CategoryType categoryType = GetCategoryType();
			noCategories.Visible = (categoryType == null);

			// Sized from the grid's column count (1); the title stays null when there is no
			// category type, and the grid is then hidden.
			string[] titles = new string[categories.getColumnCount()];

			List<GridNoData.GridNoDataRow> rows = new List<GridNoData.GridNoDataRow>();

			if(categoryType != null)
			{
				titles[0] = categoryType.Label;
				foreach(string category in categoryType.ValidCategories)
				{
					rows.Add(new GridNoData.GridNoDataRow(new string[] { category }));
				}
			}
			categories.SetTitles(titles);
			categories.SetData(rows.ToArray());
			categories.Visible = (categoryType != null);
		}

		/// <summary>
		/// Adds a removal question naming this view to the base delete questions.
		/// </summary>
		public override MultipleQuestion[] DeleteQuestions => (new List<MultipleQuestion>(base.DeleteQuestions)
		{
			new MultipleQuestion(@"Remove " + GetName() + @" configuration?", true)
		}).ToArray();

		#endregion

		protected virtual void BuildExtraControls()
		{
		}
	}
}
