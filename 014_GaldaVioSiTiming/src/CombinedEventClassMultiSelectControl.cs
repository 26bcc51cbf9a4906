/*
 * Shows one check-box list of combined event classes or courses per panel, with every list fed
 * from one shared selection helper. CreatePanel adds a list for each panel and copies the first
 * panel's items into any later one. RefreshCourseClassList, which also runs on DoConfigure,
 * rebuilds the items from courses or classes according to CourseBased and clears every tick. Value
 * reads the first panel only, Values and UniqueValues read the visible panels, and AllSelected
 * tests whether every visible panel is fully ticked.
 */
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// MultiSelect control for a combined event class, typically as used when only
	/// valid selections are for a combined event class, but not of which type they are.
	/// 
	/// Also a base class for other "shoebox" controls where the combined event class
	/// is part of a selection with other fields...
	/// </summary>
	public class CombinedEventClassMultiSelectControl : MultiSelectControl
	{
		private CombinedEventClassSelectionHelper<DataTableCacheGetEvent> combinedEventClassSelectionHelper;
		/// <summary>
		/// One list per CreatePanel call, in call order, so a panel number passed to
		/// SetCourseClassPanelVisible or SetCourseClassPanelLabel is used directly as an index
		/// here.
		/// </summary>
		private List<WinBase.CheckBoxList<SiTimingBase.CombinedEventClass>> courseClasses = new List<WinBase.CheckBoxList<SiTimingBase.CombinedEventClass>>();
		/// <summary>
		/// The classes or courses from the last refresh, in the same order as the check-box items
		/// built from them.
		/// </summary>
		private SiTimingBase.CombinedEventClass[] currentClassList;

		public CombinedEventClassMultiSelectControl(
			WinBase.View<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetEvent> view,
			CombinedEventClassSelectionHelper<DataTableCacheGetEvent> combinedEventClassSelectionHelper,
			bool isResults)
			: base(view, isResults)
		{
			this.combinedEventClassSelectionHelper = combinedEventClassSelectionHelper;
		}

		protected override void DoConfigure()
		{
			base.DoConfigure();
			RefreshCourseClassList();
		}

		public override void CreatePanel()
		{
			base.CreatePanel();
			WinBase.CheckBoxList<SiTimingBase.CombinedEventClass> classList = new WinBase.CheckBoxList<SiTimingBase.CombinedEventClass>(SelectorRow, WinBase.CheckBoxListStyle.SelectAllExpanded);
			classList.ChangeDelegate = InternalChangeCourseClasses;
			classList.MaxHeight = 250;
			if (courseClasses.Count > 0)
			{
				// First one will have already been built
				classList.Data = courseClasses[0].Data;
			}
			courseClasses.Add(classList);
		}

		protected override bool ShowCourseBased
		{
			get
			{
				// The course-based option is offered only when AnyTrueClasses reports a match
				// among the helper's classes.
				return SiTimingBase.CombinedEventClass.AnyTrueClasses(combinedEventClassSelectionHelper.AllClasses);
			}
		}

		public override void RefreshCourseClassList()
		{
			List<SiTimingBase.CombinedEventClass> classList = new List<SiTimingBase.CombinedEventClass>();
			UpdateLabels();
			if (CourseBased)
				classList.AddRange(combinedEventClassSelectionHelper.AllCourses);
			else
				classList.AddRange(combinedEventClassSelectionHelper.AllClasses);
			currentClassList = classList.ToArray();
			// Every item is labelled with its Name and starts unticked, and one array is shared by
			// all panels so their item sets stay identical.
			WinBase.CheckBoxList<SiTimingBase.CombinedEventClass>.CheckBoxListData[] classLists = new WinBase.CheckBoxList<SiTimingBase.CombinedEventClass>.CheckBoxListData[currentClassList.Length];
			for (int i = 0; i < classLists.Length; i++)
				classLists[i] = new WinBase.CheckBoxList<SiTimingBase.CombinedEventClass>.CheckBoxListData(currentClassList[i].Name, currentClassList[i], false);
			foreach (WinBase.CheckBoxList<SiTimingBase.CombinedEventClass> courseClass in courseClasses)
			{
				courseClass.Data = classLists;
				// Clearing the ticks stops selections made under the previous item set surviving a
				// switch between courses and classes.
				courseClass.SetAllValues(false);
			}
		}

		protected override void SetCourseClassPanelVisible(int panelNo, bool visible)
		{
			courseClasses[panelNo].Visible = visible;
		}

		protected override void SetCourseClassPanelLabel(int panelNo, string label)
		{
			courseClasses[panelNo].Label = label;
		}

		/// <summary>
		/// Value for first panel only
		/// </summary>
		public SiTimingBase.CombinedEventClass[] Value
		{
			get
			{
				// The List indexer throws if no panel has been created yet.
				return courseClasses[0].Value;
			}
		}

		/// <summary>
		/// Value for all visible panels
		/// </summary>
		public SiTimingBase.CombinedEventClass[][] Values
		{
			get
			{
				List<SiTimingBase.CombinedEventClass[]> results = new List<SiTimingBase.CombinedEventClass[]>();
				// Hidden panels are skipped, so a position in the result is not the panel number
				// once any earlier panel is hidden.
				for (int i = 0; i < PanelCount; ++i)
				{
					if (PanelVisible(i))
						results.Add(courseClasses[i].Value);
				}
				return results.ToArray();
			}
		}

		/// <summary>
		/// Unique values for all visible panels
		/// </summary>
		public SiTimingBase.CombinedEventClass[] UniqueValues
		{
			get
			{
				List<SiTimingBase.CombinedEventClass> result = new List<SiTimingBase.CombinedEventClass>();
				// Keeps first-seen order and uses Contains for duplicates; panels ticked {A,B} and
				// {B,C} give {A,B,C}.
				foreach (SiTimingBase.CombinedEventClass[] clazzes in Values)
				{
					foreach (SiTimingBase.CombinedEventClass clazz in clazzes)
						if (!result.Contains(clazz))
							result.Add(clazz);
				}
				return result.ToArray();
			}
		}

		public bool AllSelected
		{
			get
			{
				foreach (WinBase.CheckBoxList<SiTimingBase.CombinedEventClass> courseClass in courseClasses)
				{
					// A visible panel counts as all selected when its ticked count equals its item
					// count, so an empty visible panel passes, and with no visible panels the
					// result is true.
					if (courseClass.Visible && courseClass.Value.Length != courseClass.Count)
						return false;
				}
				return true;
			}
		}
	}
}
