/*
 * Imports an IOF XML competitor list from an .xml or .zip file into the database. The view adds
 * the application's IOF XML schema actions to its own. After confirmation, it runs the import
 * within one RunTransaction call. It shows the returned report in the log window on success and
 * passes any exception to LogException.
 */
using System;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class IofXmlImportCompetitorListView : View<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>, IReadFileView
    {
        private TextBoxBrowseFile filename;

        private LogWindowReportable log;

        public IofXmlImportCompetitorListView(SiTiming application, View parentView) : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            this.filename = new TextBoxBrowseFile(this, true);
            this.filename.Label = "Filename";
            this.filename.SetFileExtension(".xml", ".zip");

            Button button = new Button(this);
            button.SetAction(WinAction.ReadFile);

            this.log = new LogWindowReportable(this);
        }

        protected override View.Action[] Actions
        {
            get {
                // The base actions come first and the schema actions are appended after them, each
                // time the property is read.
                System.Collections.Generic.List<Action> actionList = new System.Collections.Generic.List<Action>(base.Actions);
                actionList.AddRange(this.Application.IofXmlSchemaActions);
                return actionList.ToArray();
            }
        }

        public override string GetName() { return "Import XML Competitor List"; }

        public void ReadFile()
        {
            if(!this.ValidateView()) return;

            this.Application.ShowQuestion("Do you want to proceed with the import?", delegate { this.OutputReadFile(); });
        }

        private void OutputReadFile()
        {
            // Assigned inside the transaction delegate and read only in the success callback,
            // which runs after that assignment.
            IReportable result = null;
            this.Application.Database.RunTransaction(
                delegate
                {
                    // The whole file is imported within this single transaction call against the
                    // singleton record, so no per-competitor counting happens here.
                    result = IofXmlImportExport.ImportCompetitorList(this.Application, this.DataTableCacheGet.Singleton, this.filename.Value);
                },
                delegate
                {
                    this.log.ShowReport(result);
                },
                this.Application.LogException
            );
        }
    }
}
