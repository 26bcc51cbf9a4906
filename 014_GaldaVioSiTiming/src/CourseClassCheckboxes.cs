using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using ClassGroupConfig = GaldaVio.SiTimingBase.ClassGroupConfig;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// Holds one or more check box lists of courses or classes, one per panel. All panels always
	/// share the same data, and the first panel is created by the constructor, so index 0 always
	/// exists.
	/// </summary>
	public class CourseClassCheckboxes
	{
		private MultiSelectControl multiSelectControl;
		private CourseClassSelectionHelper courseClassSelectionHelper;
		private LayoutPanel classGroupsRow;
		private SiTimingBase.ICourseClass[] allCoursesClasses;
		private List<CheckBoxList<SiTimingBase.ICourseClass>> courseClasses;

		public CourseClassCheckboxes(MultiSelectControl multiSelectControl,
			CourseClassSelectionHelper courseClassSelectionHelper, LayoutPanel classGroupsRow)
		{
			this.multiSelectControl = multiSelectControl;
			this.courseClassSelectionHelper = courseClassSelectionHelper;
			this.classGroupsRow = classGroupsRow;
			this.courseClasses = new List<CheckBoxList<SiTimingBase.ICourseClass>>();
			this.CreatePanel();
		}

		public void CreatePanel()
		{
			CheckBoxList<SiTimingBase.ICourseClass> cb =
				new CheckBoxList<SiTimingBase.ICourseClass>(this.classGroupsRow, CheckBoxListStyle.Vertical);
			cb.ChangeDelegate = multiSelectControl.InternalChangeCourseClasses;
			cb.Height = 250;
			// A panel added later copies the data of the first one. This lets extra class group
			// panels appear without a fresh refresh.
			if (this.courseClasses.Count > 0)
			{
				cb.Data = this.courseClasses[0].Data;
			}
			this.courseClasses.Add(cb);
		}

		/// <summary>
		/// Refresh the data in all the course/class lists based on the current limits
		/// </summary>
		public void RefreshCourseClassList()
		{
			List<SiTimingBase.ICourseClass> d = new List<SiTimingBase.ICourseClass>();
			if (this.multiSelectControl.CourseBased)
			{
				d.AddRange(this.courseClassSelectionHelper.ApplicableCourses);
			}
			else
			{
				d.AddRange(this.courseClassSelectionHelper.ApplicableClasses);
			}
			// Kept so that GetValue can match class groups against every applicable course or
			// class, not just the ticked ones.
			this.allCoursesClasses = d.ToArray();

			CheckBoxList<SiTimingBase.ICourseClass>.CheckBoxListData[] data =
				new CheckBoxList<SiTimingBase.ICourseClass>.CheckBoxListData[this.allCoursesClasses.Length];
			for (int i = 0; i < data.Length; i++)
			{
				data[i] = new CheckBoxList<SiTimingBase.ICourseClass>.CheckBoxListData(
					this.allCoursesClasses[i].Name, this.allCoursesClasses[i], false);
			}

			foreach (CheckBoxList<SiTimingBase.ICourseClass> courseClass in this.courseClasses)
			{
				// Every panel gets the same data array. Refreshing also clears all ticks, so
				// selections do not survive a change of limits.
				courseClass.Data = data;

				courseClass.SetAllValues(false);
			}
		}

		/// <summary>
		/// Makes a panel of classes visible or hidden so as to show the number of separate panels as required by the
		/// class group config.
		/// </summary>
		/// <param name="panelNo">The panel in question, starting at 0.</param>
		/// <param name="visible">If true then this is to be shown, hidden if false.</param>
		public void SetCourseClassPanelVisible(int panelNo, bool visible)
		{
			// panelNo must be below the number of panels created so far, otherwise the list
			// indexer throws.
			this.courseClasses[panelNo].Visible = visible;
		}

		public void SetCourseClassPanelLabel(int panelNo, string label)
		{
			this.courseClasses[panelNo].Label = label;
		}

		public SiTimingBase.ICourseClass[] GetValue(int panelNo)
		{
			// With class groups the result comes from the group config for this panel, not from
			// the ticks. Each course or class is added at most once, because the inner loop breaks
			// on the first matching group.
			if(!this.multiSelectControl.UsingClassGroups)
			{
				// No class groups, straight forward.
				return courseClasses[panelNo].Value;
			}

			// The selected course classes may be in 0 to N panels, so this needs to select any that are in the
			// class groups for this panel.
			List<ICourseClass> applicable = new List<ICourseClass>();
			foreach (ICourseClass cc in this.allCoursesClasses)
			{
				foreach (ClassGroupConfig.ClassGroup grp in this.multiSelectControl.GetClassGroupsSelected(panelNo))
				{
					if (ClassGroupHelper.ClassGroupCourseClassNameMatches(grp, cc.Name))
					{
						applicable.Add(cc);
						break;
					}
				}
			}
			return applicable.ToArray();
		}

		public bool AllSelected
		{
			get
			{
				foreach (CheckBoxList<SiTimingBase.ICourseClass> cbl in this.courseClasses)
				{
					// Hidden panels are ignored, so unused class group panels never stop this from
					// reporting true.
					if(cbl.Visible && cbl.Value.Length != cbl.Count)
					{
						return false;
					}
				}
				return true;
			}
		}

		public bool Enabled
		{
			set
			{
				foreach (CheckBoxList<ICourseClass> cb in this.courseClasses)
				{
					cb.Enabled = value;
				}
			}
		}
	}
}
