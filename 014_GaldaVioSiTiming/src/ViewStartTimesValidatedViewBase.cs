using System.Collections.Generic;
using System.Linq;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Drawing;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// Adds a grid of start-time slots, with a panel for extra controls, to the shared course
	/// selection. The grid is rebuilt whenever the course changes. Rows alternate background
	/// colours unless a subclass supplies a colour. With two columns the time and entry are merged
	/// into one cell; with three they stay separate.
	/// </summary>
	public abstract class ViewStartTimesValidatedViewBase
		: StartTimesValidatedViewBase
	{
		//Controls
		protected LayoutPanel extraControlsPanel;
		protected Grid<StartTimeAllocatorHelper.StartTimeAllocatorStartTimeBase> startTimes;
		
		protected abstract int ColumnCount { get; }

		public ViewStartTimesValidatedViewBase(SiTiming application, View parentView)
			: base(application, parentView)
		{ }

		protected override void DelayedBuild()
		{
			base.DelayedBuild();

			extraControlsPanel = new LayoutPanel(this, false);
			
			startTimes = new Grid<StartTimeAllocatorHelper.StartTimeAllocatorStartTimeBase>(this, ColumnCount);
			int[] columnWidths = new int[startTimes.getColumnCount()];
			// Two columns give widths 500 and 500; three give 80, 420 and 500, so the rules column
			// is always 500 wide.
			if (columnWidths.Length == 2)
				columnWidths[0] = 500;
			else
			{
				columnWidths[0] = 80;
				columnWidths[1] = 420;
			}
			columnWidths[columnWidths.Length - 1] = 500;
			startTimes.setColumnWidths(columnWidths);
		}
		
		protected override void ChangeCourse()
		{
			base.ChangeCourse();

			RefreshGrid();
		}

		protected virtual void RefreshGrid()
		{
			List<Grid<StartTimeAllocatorHelper.StartTimeAllocatorStartTimeBase>.GridRow> times = new List<Grid<StartTimeAllocatorHelper.StartTimeAllocatorStartTimeBase>.GridRow>();
			bool lastWasAlt = false;
			// With no course selected the grid is cleared.
			if (course.Value != null)
			{
				//No point otherwise
				foreach (StartTimeAllocatorHelper.StartTimeAllocatorStartTimeBase startTime in allocator.GetStartTimesForCourse(course.Value))
				{
					Color? colour = RowColour(startTime);
					// Every second row gets the disabled background colour; a colour from
					// RowColour replaces the alternating colour for that row.
					if (colour == null)
						if (lastWasAlt)
							colour = WinApplication.BackColourDisabled;
					
					string[] columnValues = new string[startTimes.getColumnCount()];
					if (columnValues.Length == 2)
					{
						//No need for separate column
						columnValues[0] = ColumnValue(startTime, 0) + " " + ColumnValue(startTime, 1);
					}
					else
					{
						columnValues[0] = ColumnValue(startTime, 0);
						columnValues[1] = ColumnValue(startTime, 1);
					}
					columnValues[columnValues.Length - 1] = ColumnValue(startTime, 2);
					
					// The slot is kept on each row, so drill-down handlers receive it.
					times.Add(new Grid<StartTimeAllocatorHelper.StartTimeAllocatorStartTimeBase>.GridRow(columnValues, null, colour, startTime));
					// Alternation toggles on every row, even highlighted ones, so the pattern of
					// the other rows is unchanged.
					lastWasAlt = !lastWasAlt;
				}
			}
			
			startTimes.SetData(times.ToArray());
		}

		protected virtual Color? RowColour(StartTimeAllocatorHelper.StartTimeAllocatorStartTimeBase startTime)
		{ return null; }
	}
}
