using GaldaVio.Base;
using GaldaVio.SiTiming;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// Summary description for ExportCsvEntriesView.
	/// </summary>
	public class ExportCsvEntriesView: View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView
	{
		CsvControl csvControl;

		/// <summary>
		/// Initializes a new instance of ExportCsvEntriesView.
		/// </summary>
		/// <param name="application">The WinApplication that is ultimately responsible for this view.</param>
		/// <param name="parentView">The View that called this View.</param>
		public ExportCsvEntriesView(SiTiming application, View parentView) : base(application, parentView, false)
		{
		}

		/// <summary>
		/// Called after the constructor to allow the view to initialise any expensive resources
		/// </summary>
		protected override void DelayedBuild()
		{
			csvControl = new CsvControl(this, false);
			csvControl.Label = "File";

			Button back = new Button(this);
			back.SetAction(WinAction.Up);
		}

		/// <summary>
		/// Returns the short name describing this view that is displayed in view history.
		/// </summary>
		/// <returns>The short name describing this view that is displayed in view history.</returns>
		public override string GetName()
		{
			return "Export CSV Entries";
		}

		/// <summary>
		/// Returns whether the view is in a state to be opened.
		/// </summary>
		/// <returns>Whether the view is in a state to be opened.</returns>
		protected override bool CanShowView()
		{
			bool result = base.CanShowView();

			// Relay events are excluded here; their results go through the relay CSV view instead.
			if (DataTableCacheGet.Event.IsRelay)
			{
				result = false;
			}

			return result;
		}

		/// <summary>
		/// CsvControl uses this to write data to the user's chosen file.
		/// </summary>
		public void WriteFile()
		{
			// The CSV is built before the try block, so an error while building it is not caught
			// and logged here.
			CSV csv = ImportExportCSVEntries.ExportEntries(DataTableCacheGet.Event);

			// Save failures are logged rather than shown as success; the success message appears
			// only after Save returns.
			try
			{
				csvControl.Save(csv);
				Application.ShowMessage("Export successful.");
			}
			catch (Exception exception)
			{
				Application.LogException(exception);
			}
		}
	}
}
