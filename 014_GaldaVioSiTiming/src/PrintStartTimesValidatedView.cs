/*
 * Prints the validated start times of the chosen course as a three-column table of start time,
 * entry and rules. The view adds a printer selector and a Print action to the shared course
 * drop-down. It requires a course before printing. DoPrint validates the view and runs a nested
 * print job. That job titles the page with the course legend and builds one group whose rows come
 * from the allocator's slots for the course. Each cell is filled by the view's shared ColumnValue
 * method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.Base;

namespace GaldaVio.SiTiming
{
	public class PrintStartTimesValidatedView
		: StartTimesValidatedViewBase, IPrintView
	{
		//Controls
		private TextBoxBrowsePrinter printer;
		
		public PrintStartTimesValidatedView(SiTiming application, View parentView)
			: base(application, parentView)
		{ }
		
		protected override void DelayedBuild()
		{
			printer = new TextBoxBrowsePrinter(this, "DefaultPrinter");
			printer.Label = "Printer";
			
			Button printButton = new Button(this);
			printButton.SetAction(WinAction.Print);

			// The base build creates the course drop-down, so the Required flag can only be set
			// after it.
			base.DelayedBuild();

			//A little hack for this one - must be required here
			course.Required = true;
		}

		public override string GetName()
		{
			return "Print Start Times Validated";
		}

		public void DoPrint()
		{
			if (ValidateView())
			{
				try
				{
					new PrintStartTimesValidated(Application, new PrintJobParameters(printer.Value, GetName(), PrintOrientation.Portrait), this).Print();
				}
				catch (Exception e)
				{
					// Printing errors are logged instead of being passed to the caller.
					Application.LogException(e);
				}
			}
		}

		protected override StartTimeAllocatorHelper.Mode AllocatorMode
		{ get { return StartTimeAllocatorHelper.Mode.Validate; } }

		protected override string EntryLegend(EntryEvent entryEvent)
		{
			return entryEvent.FormatForStartMatrixFullDetailsNoPref();
		}

		private class PrintStartTimesValidated :
			SiTimingPrintJobEvent
		{
			private PrintStartTimesValidatedView view;

			public PrintStartTimesValidated(Application application, PrintJobParameters printJobParameters, PrintStartTimesValidatedView view)
				: base(application, printJobParameters, view.DataTableCacheGet.Event)
			{
				this.view = view;
			}

			/// <summary>
			/// Adds a title built from the drop-down text of the selected course, for example
			/// "Start Times - Long (M21, W21)", after the base titles.
			/// </summary>
			protected override string[] Titles
			{ get { return new List<string>(base.Titles) { "Start Times - " + Array.Find<DropDownList<Course>.DropDownListData>(view.course.Data, delegate (DropDownList<Course>.DropDownListData findCourse) { return findCourse.Data == view.course.Value; }).Text }.ToArray(); } }

			protected override Group[] Groups
			{ get { return new Group[] { new PrintStartTimesValidatedGroup(this) }; } }

			private class PrintStartTimesValidatedGroup
				: StandardFormatGroup<PrintStartTimesValidated>
			{
				/// <summary>
				/// Three columns, matching the column numbers 0 to 2 that ColumnValue handles.
				/// </summary>
				public PrintStartTimesValidatedGroup(PrintStartTimesValidated printJob)
					: base(printJob)
				{
					new Column(this.columns);
					new Column(this.columns);
					new Column(this.columns);
				}
				
				protected override GroupRow[] Rows
				{
					get
					{
						List<GroupRow> rows = new List<GroupRow>();

						// One row per allocator slot on the selected course, in the order the
						// allocator returns them.
						foreach (StartTimeAllocatorHelper.StartTimeAllocatorStartTimeBase startTime in PrintJob.view.allocator.GetStartTimesForCourse(PrintJob.view.course.Value))
							rows.Add(new PrintStartTimesValidatedGroupRow(this, startTime));

						return rows.ToArray();
					}
				}

				protected override bool ColumnApplies(int columnNo)
				{ return true; }

				protected override string ColumnTitle(int columnNo)
				{
					if (columnNo == 0)
						return "Start Time";
					else if (columnNo == 1)
						return "Entry";
					else if (columnNo == 2)
						return "Rules";

					return string.Empty;
				}

				protected override Base.Alignment ColumnAlign(int columnNo)
				{ return Base.Alignment.Left; }

				protected override PrintJobBase.Borders ColumnBordersCell(int columnNo)
				{
					return PrintJobBase.Borders.All;
				}
				
				private class PrintStartTimesValidatedGroupRow
					: GroupRow<PrintStartTimesValidatedGroup>
				{
					private StartTimeAllocatorHelper.StartTimeAllocatorStartTimeBase startTime;
					
					public PrintStartTimesValidatedGroupRow(PrintStartTimesValidatedGroup group, StartTimeAllocatorHelper.StartTimeAllocatorStartTimeBase startTime)
						: base(group)
					{
						this.startTime = startTime;
					}

					public override string ColumnValue(int columnNo)
					{
						// Uses the same text as the on-screen grid, with this view's legend
						// without preferences.
						return Group.PrintJob.view.ColumnValue(startTime, columnNo);
					}
				}
			}
		}
	}
}
