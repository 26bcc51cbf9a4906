/*
 * Imports relay gaffles from a CSV or Excel file chosen in the view and reports the outcome in a
 * log window. The view is offered only for relay events, and its actions include a link to a
 * sample file. ReadFile validates the view and asks for confirmation. It then passes the event and
 * the selected file to the import routine and shows the returned result.
 */
namespace GaldaVio.SiTiming
{
	using System;

	public class RelayGafflesImportView : WinBase.View<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetEvent>, WinBase.IReadFileView
	{
		private WinBase.ReadCsvOrExcelControl readCsvOrExcelControl;
		private WinBase.LogWindowReportable log;

		public RelayGafflesImportView(SiTiming application, WinBase.View parentView) :
			base(application, parentView)
		{
		}

		protected override void DelayedBuild()
		{
			this.readCsvOrExcelControl = new WinBase.ReadCsvOrExcelControl(this);

			WinBase.Button button = new WinBase.Button(this);
			button.SetAction(WinBase.WinAction.ReadFile);

			this.log = new WinBase.LogWindowReportable(this);
		}

		protected override WinBase.View.Action[] Actions
		{
			get
			{
				return new System.Collections.Generic.List<WinBase.View.Action>(base.Actions) {
					Application.ShowSampleFile("RelayGafflesList.csv", "Sample File")
				}.ToArray();
			}
		}

		public override string GetName()
		{
			return "Relay Gaffles Import";
		}

		protected override bool CanShowView()
		{
			bool ok = base.CanShowView();

			// A non-relay event hides the view even when the base checks pass.
			if (!this.DataTableCacheGet.Event.IsRelay) ok = false;

			return ok;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			this.readCsvOrExcelControl.Configure();
		}

		public void ReadFile()
		{
			// The import runs only if validation succeeds and the user confirms.
			if (this.ValidateView()) Application.ShowQuestion("Import relay gaffles?", delegate() {
				Base.ProcessingResultWithCount result = SiTimingBase.ImportExportCSVMiscellaneous.ImportRelayGaffles(
					this.Application,
					this.DataTableCacheGet.Event,
					this.readCsvOrExcelControl.Value);

				this.log.ShowReport(result);
			}, null);
		}
	}
}
