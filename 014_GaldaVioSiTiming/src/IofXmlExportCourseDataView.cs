/*
 * Exports course data as IOF XML through the shared export screen. It adds a checkbox whose value
 * is passed to ExportCourseData as the routegadget flag, together with the chosen version and
 * combined-event option.
 */
namespace GaldaVio.SiTiming
{
	using GaldaVio.SiTimingBase;
	using GaldaVio.WinBase;

	public class IofXmlExportCourseDataView : IofXmlExportViewBase
	{
		private CheckBox routegadgetVersion;

		public IofXmlExportCourseDataView(SiTiming application, View parentView) : base(application, parentView, false)
		{
		}
		
		protected override void BuildExtraControls()
		{
			routegadgetVersion = new CheckBox(this);
			routegadgetVersion.Text = "File Destination is Routegadget?";
		}
		
		protected override string ExportName
		{
			get { return "Courses"; }
		}

		protected override IofXmlImportExport.XmlWithProcessingResult Export(IofXmlImportExport.Version version, bool includeCombinedEventDetails)
		{
			return IofXmlImportExport.ExportCourseData(Application, DataTableCacheGet.Event, version, routegadgetVersion.Value, includeCombinedEventDetails);
		}
	}
}
