/*
 * Edits the combined event's course/class sort options as a flags value. Each enum member except
 * None becomes a vertical checkbox. Opening the view loads the saved flags into the boxes. Save
 * writes the ticked combination back inside a database transaction, closes the view on success and
 * logs any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using GaldaVio.Data;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public class ModifyCourseClassSortOptionsView : View<SiTiming>, ISaveView
	{
		private CheckBoxList<CourseClassSortHelper.CourseClassSortOptions> sortOptions;

		public ModifyCourseClassSortOptionsView(SiTiming application, GaldaVio.WinBase.View parentView)
			: base(application, parentView)
		{
		}

		protected override void DelayedBuild()
		{
			sortOptions = new CheckBoxList<CourseClassSortHelper.CourseClassSortOptions>(this, CheckBoxListStyle.Vertical);
			List<CheckBoxList<CourseClassSortHelper.CourseClassSortOptions>.CheckBoxListData> checkBoxData = new List<CheckBoxList<CourseClassSortHelper.CourseClassSortOptions>.CheckBoxListData>();
			// Enum.GetValues yields members in ascending value order, so the checkboxes follow
			// that order.
			foreach (CourseClassSortHelper.CourseClassSortOptions option in Enum.GetValues(typeof(CourseClassSortHelper.CourseClassSortOptions)))
			{
				// None gets no checkbox of its own.
				if (option != CourseClassSortHelper.CourseClassSortOptions.None)
					checkBoxData.Add(new CheckBoxList<CourseClassSortHelper.CourseClassSortOptions>.CheckBoxListData(option));
			}
			sortOptions.Data = checkBoxData.ToArray();
		}

		public override string GetName()
		{
			return "Course/Class Sort Options";
		}

		protected override void OpenView(bool closingChildView)
		{
			base.OpenView(closingChildView);
			ClearView();
			// ClearView runs first, so the stored flags are what end up ticked rather than
			// leftovers from a previous opening.
			sortOptions.ValueFlags = DataTableCacheGet<CombinedEvent>().CourseClassSortOptions;
		}

		public void Save()
		{
			// Closing the view is passed as the success delegate, so the view stays open when the
			// save fails.
			Application.Database.RunTransaction(SaveSortOptions, Application.CloseView, Application.LogException);
		}

		private void SaveSortOptions(DataTransaction transaction)
		{
			CombinedEvent cev = DataTableCacheGet<CombinedEvent>();
			cev.CourseClassSortOptions = sortOptions.ValueFlags;
			cev.Save(transaction, false, false);
		}
	}
}
