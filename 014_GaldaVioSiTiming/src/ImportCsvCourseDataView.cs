/*
 * Lets the user pick a CSV or Excel file and import course data into the cached event, asking for
 * confirmation first if the event has already started. The import runs in the background;
 * afterwards its report is shown in the log window and the event's results are recalculated.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	#region ImportCsvCourseDataView
	public class ImportCsvCourseDataView : View<SiTiming>, IReadFileView
	{
		public ImportCsvCourseDataView(SiTiming application, View parentView)
			: base(application, parentView, false)
		{
		}

		protected override void DelayedBuild()
		{
			this.filename = new ReadCsvOrExcelControl( this );
			var buttonImport = new Button(this);
			buttonImport.SetAction(WinAction.ReadFile);
			this.logWindow = new LogWindowReportable(this);
		}

		public override string GetName()
		{
			return "Import SiTiming Course Data";
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			filename.Configure();
		}

		public void ReadFile()
		{
			if (ValidateView())
			{
				List<MultipleQuestion> questions = new List<MultipleQuestion>();
				if (DataTableCacheGet<Event>().EventStarted)
					questions.Add(new MultipleQuestion("The event has started! Continue anyway?", true, null, null));

				Application.MultipleQuestions(questions.ToArray(), delegate
				{
					IReportable report = null;
					// report is captured here, so the completion delegate can show what the
					// background import returned.
					Application.BackgroundProcess("Importing", delegate
					{
						report = ImportExportCSVCourses.Import(Application, DataTableCacheGet<Event>(), filename.Value);
					}, delegate
					{
						this.logWindow.ShowReport(report);

						// Recalculates results only, for the single cached event, passing its
						// started flag.
						Recalculator.RecalcEvent(Application, DataTableCacheGet<Event>().EventStarted, null, Recalculator.RecalcEventType.ResultsOnly, new Event[] { DataTableCacheGet<Event>() });

					}, Application.LogException);

				});
			}
		}

		private ReadCsvOrExcelControl filename;
		private LogWindowReportable logWindow;
	}
	#endregion
}
