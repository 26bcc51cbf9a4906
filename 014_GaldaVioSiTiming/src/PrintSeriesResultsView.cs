/*
 * Shows the print options for series scores. The view is offered only when the event can do series
 * results. Opening creates a SeriesResultCalculator, and any config errors stop the view with its
 * message. Its classes fill an unticked checklist. Print refreshes the calculation, shows its
 * processing report in the log window, and then builds a PrintSeriesResults job.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public class PrintSeriesResultsView : PrintResultsViewBase
	{
		public PrintSeriesResultsView(SiTiming application, View parentView)
			: base(application, parentView, "Series Scores") { }

		private SeriesResultCalculator seriesCalculator;
		private CheckBoxList<ISeriesResultCalculatorClass> seriesClasses;
		private LogWindowReportable log;

		protected override void DelayedBuild()
		{
			base.DelayedBuild();

			seriesClasses = new CheckBoxList<ISeriesResultCalculatorClass>(this, CheckBoxListStyle.Vertical);
			seriesClasses.Label = "Series Classes";

			log = new LogWindowReportable(this);
		}

		protected override bool CanShowView()
		{
			bool result = base.CanShowView();

			//Licence check
			if (!DataTableCacheGet.Event.CanDoSeriesResults) { result = false; }

			return result;
		}

		protected override string CanOpenViewError()
		{
			string error = base.CanOpenViewError();

			// A new calculator is created each time the view is opened. OpenViewShowData and Print
			// read it.
			seriesCalculator = new SeriesResultCalculator(Application, DataTableCacheGet.Event);

			if (seriesCalculator.ConfigErrors.Length > 0)
			{
				error = seriesCalculator.ConfigErrorsMessage;
			}

			return error;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			List<CheckBoxList<ISeriesResultCalculatorClass>.CheckBoxListData> newData = new List<CheckBoxList<ISeriesResultCalculatorClass>.CheckBoxListData>();

			foreach (ISeriesResultCalculatorClass course in seriesCalculator.Classes)
			{
				// Series classes start unticked, so the user picks which to print.
				newData.Add(new CheckBoxList<ISeriesResultCalculatorClass>.CheckBoxListData(course.Name, course, false));
			}

			seriesClasses.Data = newData.ToArray();
		}

		protected override PrintJobBase Print(PrintJobParameters printJobParameters)
		{
			// The log is cleared first, so it shows only this print's processing report.
			log.Clear();
			seriesCalculator.RefreshResults();
			log.ShowReport(seriesCalculator.ProcessingResult);

			return new PrintSeriesResults
			(
				Application,
				printJobParameters,
				DataTableCacheGet.Event,
				PrintFlags,
				newPagePerCourse.Value,
				TopN,
				seriesCalculator,
				seriesClasses.Value
			);
		}
	}
}
