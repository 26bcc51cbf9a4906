/*
 * Imports entries for an event from an IOF XML entry list file the user picks, built on the shared
 * entry-import base, which calls ImportEvent with the event and the import mode. The view is
 * offered only when the IOF XML helper allows it for the combined event, and it adds the
 * application's XML schema actions to the base actions.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming {
    /// <summary>
    /// Imports entries from an IOF XML Entry List
    /// </summary>
    public class IofXmlImportEntryListView : ImportEntriesViewBase {

        private TextBoxBrowseFile filename;

        public IofXmlImportEntryListView(SiTiming application, View parentView) : base(application, parentView) { }

        protected override void DelayedBuild() {
            filename = new TextBoxBrowseFile(this, true);
            filename.Label = "Filename";
            // Accepts .xml or .zip. The path is passed unchanged to ImportEntryList.
            filename.SetFileExtension(".xml", ".zip");
            
            base.DelayedBuild();
        }

        protected override Action[] Actions {
            get {
                // Base actions come first, followed by the schema actions.
                List<Action> actions = new List<Action>(base.Actions);
                actions.AddRange(Application.IofXmlSchemaActions);
                return actions.ToArray();
            }
        }


        protected override bool CanShowView() {
            bool canShow = base.CanShowView();

            if (!IofXmlImportExport.CanShowIofXmlView(DataTableCacheGet<CombinedEvent>())) { canShow = false; }

            return canShow;
        }

        public override string GetName() {
            return "Import XML Entries";
        }

        protected override ProcessingResultWithCount ImportEvent(Event eventObj, EntriesImportModeExtended modeExtended) {
            return IofXmlImportExport.ImportEntryList(Application, eventObj, filename.Value, modeExtended);
        }
    }
}
