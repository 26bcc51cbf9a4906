/*
 * Exports the cached event's course data as a CSV file to a path the user picks. WriteFile is
 * triggered by the export button. It gives CsvControl a title and a delegate that builds the
 * content through ImportExportCSVCourses.Export when invoked.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ExportCsvCourseDataView : View<SiTiming>, IWriteFileView
    {
        private CsvControl filename;

        public ExportCsvCourseDataView( SiTiming application, View parentView )
            : base( application, parentView, false )
        {
        }

        protected override void DelayedBuild()
        {
            filename = new CsvControl( this, false, null );
            filename.Label = "Filename";
            Button export = new Button( this );
            export.SetAction( GaldaVio.WinBase.WinAction.WriteFile );
        }

        public override string GetName()
        {
            return "Export SiTiming Course Data";
        }

        public void WriteFile()
        {
            filename.WriteFile( "SiTiming Course Data", delegate() {
                return ImportExportCSVCourses.Export( DataTableCacheGet<Event>() );
            } );
        }
    }
}
