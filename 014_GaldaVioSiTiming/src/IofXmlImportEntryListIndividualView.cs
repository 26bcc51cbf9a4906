/*
 * Imports an individual IOF XML entry list, from a .xml or .zip file, into one or more events. It
 * extends ImportEntriesViewBase with a filename box and the IOF XML schema actions. It is hidden
 * unless CanShowIofXmlView accepts the combined event. For each event key that the base chooses,
 * ImportEvent passes the key, the file and the import mode to ImportEntryListIndividual.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using static GaldaVio.SiTimingBase.IofXmlImportExport;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class IofXmlImportEntryListIndividualView : ImportEntriesViewBase
    {
        private TextBoxBrowseFile filename;
        
        public IofXmlImportEntryListIndividualView(SiTiming application, View parentView) : base(application, parentView)
        {
        }
            
        protected override void DelayedBuild()
        {
            // Created before base.DelayedBuild so the filename box comes ahead of the base's
            // import controls.
            this.filename = new TextBoxBrowseFile(this, true);
            this.filename.Label = "Filename";
            this.filename.SetFileExtension(".xml", ".zip");
            base.DelayedBuild();
        }

        protected override Action[] Actions
        {
            get
            {
                // Copies the base actions first and then appends the application's schema actions.
                List<Action> actions = new List<Action>(base.Actions);
                actions.AddRange(Application.IofXmlSchemaActions);
                return actions.ToArray();
            }
        }

        protected override bool CanShowView()
        {
            bool result = base.CanShowView();
            if (!IofXmlImportExport.CanShowIofXmlView(DataTableCacheGet.Event.CombinedEvent))
            {
                result = false;
            }
            return result;
        }
        public override string GetName()
        {
            return "Import XML Entries";
        }

        protected override ProcessingResultWithCount ImportEvent(EntryEventKey entryEventKey, EntriesImportModeExtended modeExtended)
        {
            // The same file is read again for each selected event key.
            return IofXmlImportExport.ImportEntryListIndividual(Application, entryEventKey, this.filename.Value, modeExtended);
        }
    }
}
