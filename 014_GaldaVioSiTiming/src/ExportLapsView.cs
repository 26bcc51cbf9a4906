using OfficeOpenXml;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTiming;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// Summary description for ExportLapsView.
	/// </summary>
	public class ExportLapsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView, ILicenceRestrictedView, ICourseTypeRestrictedView
	{
		CsvControl file;
		CheckBox includeCustomFields;
		CheckBox includeCompNames;

		/// <summary>
		/// Initializes a new instance of ExportLapsView.
		/// </summary>
		/// <param name="application">The WinApplication that is ultimately responsible for this view.</param>
		/// <param name="parentView">The View that called this View.</param>
		public ExportLapsView(SiTiming application, View parentView) : base(application, parentView, false)
		{
		}

		/// <summary>
		/// Called after the constructor to allow the view to initialise any expensive resources
		/// </summary>
		protected override void DelayedBuild()
		{
			// Shows a warning that the lap file format changed; the date marks that change.
			Application.CreateFileFormatChangedWarning(this, new Date(2025, 7, 1), false);
			file = new CsvControl(this, false);
			file.Label = "Filename";

			includeCustomFields = new CheckBox(this);
			includeCustomFields.Text = "Include custom fields?";

			includeCompNames = new CheckBox(this);
			includeCompNames.Text = "Include Competitor names against each lap?";

			Button back = new Button(this);
			back.SetAction(WinAction.Up);
		}

		/// <summary>
		/// Returns the short name describing this view that is displayed in view history.
		/// </summary>
		/// <returns>The short name describing this view that is displayed in view history.</returns>
		public override string GetName()
		{
			return "Export Lap CSV Results";
		}

		#region ILicenceRestrictedView members

		/// <summary>
		/// Returns the Product required to view this screen.
		/// </summary>
		/// <returns>The Product required to view this screen.</returns>
		public LicenceDetails.Products LicenceProductRequired()
		{
			return LicenceDetails.Products.Timing;
		}

		#endregion

		#region ICourseTypeRestrictedView Members
		/// <summary>
		/// Only courses whose result method is SplitTimes are allowed here.
		/// </summary>
		public bool CourseAllowed(Course course)
		{
			return course.ResultMethod == ResultMethod.Time;
		}

		DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
		{
			get
			{
				return DataTableCacheGet;
			}
		}
		#endregion

		/// <summary>
		/// Called to allow the view to open after being preloaded.
		/// </summary>
		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			includeCustomFields.Visible = CanIncludeCustomFields;

			// Names on each lap are ticked by default whenever the event can show them, and locked
			// off when it cannot.
			includeCompNames.Enabled = CanIncludeCompNames;
			includeCompNames.Value = includeCompNames.Enabled;
		}

		private bool CanIncludeCustomFields
		{
			get
			{
				return DataTableCacheGet.Event.CombinedEvent.CustomFields.Length > 0;
			}
		}

		private bool CanIncludeCompNames
		{
			get
			{
				return DataTableCacheGet.Event.CanShowCompetitorRepresentationOnSplit;
			}
		}

		/// <summary>
		/// CsvControl uses this to write data to the user's chosen file.
		/// </summary>
		public void WriteFile()
		{
			// Each flag is ANDed with its availability check, so unavailable options are never
			// exported even if they were ticked before.
			file.WriteFile
			(
				"Lap Results",
				() => ImportExportCSVEntries.ExportLaps
				(
					DataTableCacheGet.Event,
					CanIncludeCustomFields && includeCustomFields.Value,
					CanIncludeCompNames && includeCompNames.Value
				)
			);
		}
	}
}
