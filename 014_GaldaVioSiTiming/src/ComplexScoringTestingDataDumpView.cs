/*
 * Writes complex scoring processed data for the cached entry into a folder the user chooses, then
 * reports how many files were written. The view is offered only when the entry can calculate a
 * result and its class's course uses complex scoring. WriteFile is triggered by the export button,
 * runs only after validation passes, and logs any exception instead of showing a count.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ComplexScoringTestingDataDumpView : View<SiTiming>, IWriteFileView
    {
        private TextBoxBrowseDirectory folder;

        public ComplexScoringTestingDataDumpView( SiTiming application, View parentView )
            : base( application, parentView, false )
        {
        }

        protected override void DelayedBuild()
        {
            folder = new TextBoxBrowseDirectory( this );
            folder.Label = "Folder";

            Button export = new Button( this );
            export.SetAction( GaldaVio.WinBase.WinAction.WriteFile );
        }

        public override string GetName()
        {
            return "Complex Scoring Processed Data";
        }

        protected override bool CanShowView()
        {
            bool show = base.CanShowView();
            EntryEvent entryEvent = DataTableCacheGet<EntryEvent>();
            // Failing either check hides the view, whatever the base check decided.
            if( !entryEvent.CanCalcResult( true ) || !entryEvent.Class.Course.ComplexScoring )
            {
                show = false;
            }
            return show;
        }

        public void WriteFile()
        {
            if( ValidateView() )
            {
                try
                {
                    int filesWritten = CalculatedResult.ComplexScoringTestingDataDump( DataTableCacheGet<EntryEvent>(), folder.Value );
                    // The count shown is the number ComplexScoringTestingDataDump returns.
                    Application.ShowMessage( filesWritten + " files written." );
                }
                catch( System.Exception e )
                {
                    Application.LogException( e );
                }
            }
        }
    }
}
