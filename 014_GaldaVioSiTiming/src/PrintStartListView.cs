/*
 * Collects start-list options and passes them to a PrintStartList job. DelayedBuild creates the
 * controls, and OpenViewShowData then fills them in a fixed order. The course helper loads courses
 * before the start names are built from them, and the course/class control is configured once the
 * starts are ticked. Changing the ticked starts refreshes the course/class list through
 * CourseClassApplies. Changing the sort order shows or hides the page-break box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public class PrintStartListView : PrintParticipantViewBase
	{
		public PrintStartListView(SiTiming application, View parentView) : base(application, parentView, "Start List")
		{
		}

		private static bool SupportsPageBreaks(PrintStartList.StartListFormat startListFormat)
		{
			// The start-official and enquiries formats never take page breaks; every other format
			// does.
			switch (startListFormat) 
			{
			case PrintStartList.StartListFormat.ForStartOfficial:
			case PrintStartList.StartListFormat.ForEnquiries:
				return false;
			}
			return true;
		}

		private DropDownList<PrintStartList.StartListFormat> sortOrder;
		private TextBoxTime timeFrom;
		private TextBoxTime timeTo;
		private DropDownList<PrintStartList.PunchingStarts> punchingStarts;
		private CheckBox pageBreaks;
		private CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper;
		private CheckBoxList<ControlMaster> starts;
		private CourseClassMultiSelectControl courseClasses;

		protected override void DelayedBuild()
		{
			base.DelayedBuild();
			sortOrder = new DropDownList<PrintStartList.StartListFormat>(this);
			sortOrder.BlankMode = DropDownListBlankMode.PickFirstOnClear;
			sortOrder.Label = "Sort by";
			sortOrder.ChangeDelegate = ChangeSortOrder;
			timeFrom = new TextBoxTime(this);
			timeFrom.Label = "Time From";
			timeFrom.Required = false;
			timeTo = new TextBoxTime(this);
			timeTo.Label = "Time To";
			timeTo.Required = false;
			punchingStarts = new DropDownList<PrintStartList.PunchingStarts>(this);
			punchingStarts.Label = "Punching Starts";
			punchingStarts.SetDataDirect(Enum.GetValues(typeof(PrintStartList.PunchingStarts)) as PrintStartList.PunchingStarts[]);
			pageBreaks = new CheckBox(this);
			pageBreaks.Text = "New Page on change of primary sort?";
			courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(this);
			courseClassSelectionHelper.AppliesDelegate = CourseClassApplies;
			starts = new CheckBoxList<ControlMaster>(this,CheckBoxListStyle.Horizontal);
			starts.Label = "Start Names";
			starts.ChangeDelegate = ChangeStarts;
			courseClasses = new CourseClassMultiSelectControl(this,courseClassSelectionHelper,false);
		}

		protected override bool CanShowView()
		{
			bool result = base.CanShowView();
			if(! DataTableCacheGet.Event.StartListApplies)
			{
				result = false;
			}
			return result;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			// Every time the view opens, this resets to all starters.
			punchingStarts.Value = PrintStartList.PunchingStarts.AllStarters;
			RefreshSortOrders();
			// Must run before RefreshStartNames, which reads the courses loaded here.
			courseClassSelectionHelper.GetCourses();
			RefreshStartNames();
			courseClasses.Configure();
			ConfigurePageBreaks();
		}

		private void RefreshSortOrders()
		{
			Event eventObj = DataTableCacheGet.Event;
			List<DropDownList<PrintStartList.StartListFormat>.DropDownListData> data = new List<DropDownList<PrintStartList.StartListFormat>.DropDownListData>();
			// Each label is the formatted format name, a colon, and its sort orders joined by
			// commas. When the event defines a club type, "Club" is replaced by that type's label.
			foreach(PrintStartList.StartListFormat startListFormat in Enum.GetValues(typeof(PrintStartList.StartListFormat)))
			{
				EntryEvent.SortOrder[] sortOrders = PrintStartList.GetSortOrder(startListFormat);
				List<string> sortOrderList = new List<string>();
				foreach(EntryEvent.SortOrder so in sortOrders)
				{
					sortOrderList.Add(CommonFunctions.FormatEnumName(so.ToString()));
				}
				string x = CommonFunctions.FormatEnumName(startListFormat.ToString()) + ": " + string.Join(", ",sortOrderList.ToArray());
				if(eventObj.CombinedEvent.ClubType != null)
				{
					x = x.Replace("Club",eventObj.CombinedEvent.ClubType.Label);
				}
				data.Add(new DropDownList<PrintStartList.StartListFormat>.DropDownListData(x,startListFormat));
			}
			sortOrder.Data = data.ToArray();
		}

		private void ChangeSortOrder()
		{
			ConfigurePageBreaks();
		}

		/// <summary>
		/// Builds a distinct list of the courses' common start controls, skipping courses with
		/// none, and ticks them all.
		/// </summary>
		private void RefreshStartNames()
		{
			List<ControlMaster> possibles = new List<ControlMaster>();
			foreach(Course course in courseClassSelectionHelper.AllCourses)
			{
				ControlMaster start = course.CommonStartControlAllVariants;
				if(start != null)
				{
					if(! possibles.Contains(start))
					{
						possibles.Add(start);
					}
				}
			}
			starts.SetDataDirect(possibles.ToArray());
			starts.SetAllValues(true);
		}

		private void ConfigurePageBreaks()
		{
			pageBreaks.Visible = PageBreaksVisible();
		}

		private bool PageBreaksVisible()
		{
			// Hidden when nothing is selected or the chosen format cannot take page breaks.
			return sortOrder.ValueSelected && SupportsPageBreaks(sortOrder.Value);
		}

		private bool CourseClassApplies(ICourseClass courseClass)
		{
			ControlMaster start = courseClass.CourseDetails.CommonStartControlAllVariants;
			// Courses without a common start always appear; the others appear only while their
			// start is ticked.
			return start == null || (new List<ControlMaster>(starts.Value).Contains(start));
		}

		private void ChangeStarts()
		{
			courseClasses.RefreshCourseClassList();
		}

		protected override PrintJobBase Print(PrintJobParameters printJobParameters)
		{
			ControlMaster[] startsSelected = starts.Value;
			string startNameTitle = string.Empty;
			// Start names go into the title only when the list holds more than one start.
			if(starts.Count > 1)
			{
				startNameTitle = string.Join(", ",(object[])startsSelected);
			}

			// The page-break flag is only passed when the box is visible, so a tick left on a
			// hidden box has no effect.
			return new PrintStartList(Application,printJobParameters,DataTableCacheGet.Event,PrintFlags,sortOrder.Value,punchingStarts.Value,timeFrom.Value,timeTo.Value,PageBreaksVisible() && pageBreaks.Value,startNameTitle,startsSelected,courseClasses.Value);
		}
	}
}
