using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTiming;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// Summary description for ExportCSVCombinedEventResultsView.
	/// </summary>
	public class ExportCSVCombinedEventResultsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView
	{
		/// <summary>
		/// Writes through CsvControl.WriteFile, which calls back into WriteFile below via
		/// IWriteFileView.
		/// </summary>
		CsvControl filename;
		CombinedEventClassSelectionHelper<DataTableCacheGetEvent> combinedEventClassSelectionHelper;
		CombinedEventClassResultsMultiSelectControl courseClasses;
		CheckBox includeCustomFields;

		/// <summary>
		/// Initializes a new instance of ExportCSVCombinedEventResultsView.
		/// </summary>
		/// <param name="application">The WinApplication that is ultimately responsible for this view.</param>
		/// <param name="parentView">The View that called this View.</param>
		public ExportCSVCombinedEventResultsView(SiTiming application, View parentView) : base(application, parentView, false)
		{
		}

		/// <summary>
		/// Called after the constructor to allow the view to initialise any expensive resources
		/// </summary>
		protected override void DelayedBuild()
		{
			// Shows a warning that this export's file format changed; the date marks that change.
			Application.CreateFileFormatChangedWarning(this, new Date(2025, 8, 1), false);
			filename = new CsvControl(this, false);
			filename.Label = Application.Name + " CSV File";
			combinedEventClassSelectionHelper = new CombinedEventClassSelectionHelper<DataTableCacheGetEvent>(this);
			courseClasses = new CombinedEventClassResultsMultiSelectControl(this, combinedEventClassSelectionHelper);
			includeCustomFields = new CheckBox(this)
			{
				Text = "Include custom fields?"
			};

			Button back = new Button(this);
			back.SetAction(WinAction.Up);
		}

		/// <summary>
		/// Returns the short name describing this view that is displayed in view history.
		/// </summary>
		/// <returns>The short name describing this view that is displayed in view history.</returns>
		public override string GetName()
		{
			return "Processable Combined Event CSV";
		}

		/// <summary>
		/// Returns whether the view is in a state to be opened.
		/// </summary>
		/// <returns>Whether the view is in a state to be opened.</returns>
		protected override bool CanShowView()
		{
			bool result = base.CanShowView();

			// The view stays closed unless combined results exist for the current event, so the
			// export never runs without them.
			if (!CombinedEventClass.CombinedResultsAvailable(DataTableCacheGet.Event))
			{
				result = false;
			}

			return result;
		}

		/// <summary>
		/// Called to allow the view to open after being preloaded.
		/// </summary>
		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			Event eventHere = DataTableCacheGet.Event;

			combinedEventClassSelectionHelper.GetCourses();
			courseClasses.Configure();

			// The checkbox is hidden when the combined event has no custom fields, since there
			// would be nothing to include.
			includeCustomFields.Visible = ShowCustomFields;
		}

		private bool ShowCustomFields
		{
			get
			{
				return DataTableCacheGet.Event.CombinedEvent.CustomFields.Length > 0;
			}
		}

		/// <summary>
		/// CsvControl uses this to write data to the user's chosen file.
		/// </summary>
		public void WriteFile()
		{
			// The export runs inside a lambda so that CsvControl decides when the data is built,
			// after it has handled the file choice.
			filename.WriteFile
			(
				GetName(),
				() => ImportExportCSVEntries.ExportCombinedEventResults
				(
					DataTableCacheGet.Event,
					courseClasses.OnlyCompetedAllEvents,
					CombinedEventClassResultsSet.GetResultsSets(courseClasses.Value, courseClasses.Selections.CategoryResults),
					courseClasses.Selections.Eligibility,
					courseClasses.Selections.HandicapResults,
					ShowCustomFields && includeCustomFields.Value
				)
			);
		}
	}
}
