/*
 * Writes the cached course's complex scoring configuration to an XML file the user chooses. The
 * view appears only for courses with ComplexScoring set and declares IdapProcessing as its
 * required licensed product. Its Actions add a save of the configuration schema sample file to the
 * base actions. WriteFile, which the button triggers through WinAction.WriteFile, runs only after
 * validation passes and logs any exception instead of rethrowing it.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ComplexScoringConfigExportView : View<SiTiming>, IWriteFileView, ILicenceRestrictedView
    {
        private TextBoxBrowseFile filename;

        public ComplexScoringConfigExportView( SiTiming application, View parentView )
            : base( application, parentView, false )
        {
        }

        protected override void DelayedBuild()
        {
            filename = new TextBoxBrowseFile( this, false );
            filename.Label = "Config File";
            // The file browser is limited to the .xml extension.
            filename.SetFileExtension( new string[] { ".xml" } );

            Button export = new Button( this );
            export.SetAction( GaldaVio.WinBase.WinAction.WriteFile );
        }

        protected override Action[] Actions
        {
            get
            {
                List<Action> actions = new List<Action>( base.Actions );
                actions.Add( Application.SaveSampleFile( "ComplexScoringConfig.xsd", "Schema" ) );
                return actions.ToArray();
            }
        }

        public override string GetName()
        {
            return "Export Complex Scoring Config";
        }

        public LicenceDetails.Products LicenceProductRequired()
        {
            return LicenceDetails.Products.IdapProcessing;
        }

        protected override bool CanShowView()
        {
            bool show = base.CanShowView();
            if( !DataTableCacheGet<Course>().ComplexScoring )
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
                    DataTableCacheGet<Course>().ComplexScoringConfigExport( filename.Value );
                    // The confirmation message appears only if the export returns without
                    // throwing.
                    Application.ShowMessage( "Config file written." );
                }
                catch( System.Exception e )
                {
                    Application.LogException( e );
                }
            }
        }
    }
}
