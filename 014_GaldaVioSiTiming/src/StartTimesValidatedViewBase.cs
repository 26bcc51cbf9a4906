/*
 * Shared base for views that show the start times an allocator assigns on one course of the event.
 * The view can only be shown when the event uses allocated start times, and opens only when an
 * allocator configuration is set. On open it refreshes the cached data, builds a
 * StartTimeAllocatorHelper in the mode the subclass chooses, and fills the course drop-down.
 * ColumnValue turns a slot into the text of one of three columns. Subclasses supply the entry
 * legend and can react to a course change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.Base;

namespace GaldaVio.SiTiming
{
	public abstract class StartTimesValidatedViewBase
		: View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
	{
		//Object
		protected StartTimeAllocatorHelper allocator;

		//Controls
		protected DropDownList<Course> course;
		
		/// <summary>
		/// Chosen by each subclass; the adjust view uses Adjust and the display and print views use
		/// Validate.
		/// </summary>
		protected abstract StartTimeAllocatorHelper.Mode AllocatorMode { get; }

		protected abstract string EntryLegend(EntryEvent entryEvent);
	
		public StartTimesValidatedViewBase(SiTiming application, View parentView)
			: base(application, parentView, false)
		{ }
		
		protected override void DelayedBuild()
		{
			//Start Time Criteria
			course = new DropDownList<Course>(this);
			course.Label = "Course";
			course.ChangeDelegate = ChangeCourse;
			// Not required here, so viewing subclasses can open with no course chosen; the print
			// view makes it required.
			course.Required = false;
		}

		protected override bool CanShowView()
		{
			bool canShowView = base.CanShowView();
			Event thisEvent = DataTableCacheGet.Event;
			if (!thisEvent.UseAllocatedStartTimes)
				canShowView = false;
			return canShowView;
		}

		protected override string CanOpenViewError()
		{
			string canOpenViewError = base.CanOpenViewError();
			if (DataTableCacheGet.Event.StartTimeAllocatorConfig == null)
				canOpenViewError = "You must set Start Time Allocator Config.";
			return canOpenViewError;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			RefreshAllocator();
			RefillCourses();
		}

		protected void RefreshAllocator()
		{
			// The cache is refreshed first, so the allocator is built from current data.
			DataTableCacheRefresh();
			try
			{ allocator = new StartTimeAllocatorHelper(Application.Database, DataTableCacheGet.Event, AllocatorMode); }
			catch (Exception e)
			{ Application.LogException(e); }
		}

		private void RefillCourses()
		{
			List<DropDownList<Course>.DropDownListData> courses = new List<DropDownList<Course>.DropDownListData>();
			foreach (Course courseLocal in Course.GetCoursesForEvent(DataTableCacheGet.Event))
			{
				string courseLegend = courseLocal.Name;
				List<string> classNames = new List<string>();
				foreach (Class classLocal in Class.GetClassesForCourse(courseLocal))
				{
					if (classLocal.ShouldPrintClassName)
						classNames.Add(classLocal.Name);
				}
				// Each legend lists the course's printable class names, for example "Long (M21,
				// W21)"; a course with none gets "Long ()".
				courseLegend += " (" + string.Join(", ", classNames.ToArray()) + ")";
				courses.Add(new DropDownList<Course>.DropDownListData(courseLegend, courseLocal));
			}
			course.Data = courses.ToArray();
		}
		
		protected string ColumnValue(StartTimeAllocatorHelper.StartTimeAllocatorStartTimeBase startTime, int columnNo)
		{
			if (columnNo == 0)
			{
				// Slots with no fixed time are shown as "Punching".
				if (startTime.StartTimeIfNotPunching != null)
					return DataTableCacheGet.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, startTime.StartTimeIfNotPunching.Value, false);
				else
					return "Punching";
			}
			else if (columnNo == 1)
			{
				if (startTime.ConfirmedEntry != null)
					return EntryLegend(startTime.ConfirmedEntry);
				else
					return string.Empty;
			}
			else if (columnNo == 2)
			{
				// The rules column joins, with "; ", the Blocked flag, the allowed-classes legend
				// and the entries on courses allocated together at this slot's time.
				List<string> bits = new List<string>();
				if (startTime.Blocked)
					bits.Add("Blocked");
				string classesAllowedLegend = startTime.ClassesAllowedLegend;
				if (!string.IsNullOrEmpty(classesAllowedLegend))
					bits.Add(classesAllowedLegend);
				if (startTime.StartTimeIfNotPunching != null)
					foreach (EntryEvent entry in allocator.GetEntriesForCoursesToAllocateWith(course.Value, startTime.StartTimeIfNotPunching.Value))
						bits.Add(EntryLegend(entry));
				
				return string.Join("; ", bits.ToArray());
			}
			// Any other column number gives an empty string.
			return string.Empty;
		}
		
		protected virtual void ChangeCourse() { }
	}
}
