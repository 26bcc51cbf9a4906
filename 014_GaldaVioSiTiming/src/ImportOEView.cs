/*
 * Imports an OE file into the current single event, or an MT file into its combined event, as
 * chosen by the isMT flag fixed at construction. Two optional drop-downs pick which Text1 to Text3
 * column holds the category and which Num1 to Num3 column holds the envelope number. Their int?
 * values, null for None, pass straight to the import function. CanShowView hides the view for
 * relays, for combined events that do not match isMT, and for events whose minimum number of
 * competitors is not one. ReadFile shows the import result in the log window.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ImportOEView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IReadFileView
    {
        /// <summary>
        /// True selects the MT import into the combined event; false selects the OE import into the
        /// single event.
        /// </summary>
        private bool isMT;
        private CsvControl filename;
        private DropDownList<int?> textFieldAgeClassIn;
        private DropDownList<int?> numFieldEnvelopeNumberIn;
        private LogWindowReportable logWindow;

        public ImportOEView(SiTiming application, View parentView, bool isMT) : base(application, parentView, false)
        {
            this.isMT = isMT;
        }

        protected override void DelayedBuild()
        {
            this.filename = new CsvControl(this, true, ";");
            this.filename.Label = "Filename";

            this.textFieldAgeClassIn = new DropDownList<int?>(this);
            this.textFieldAgeClassIn.BlankMode = DropDownListBlankMode.AddBlankOption;
            this.textFieldAgeClassIn.Required = false;
            // The choices are fixed, so they are filled once at build time rather than on each
            // open.
            this.textFieldAgeClassIn.Data = this.GetTextOrNumDropDownListData(false);

            this.numFieldEnvelopeNumberIn = new DropDownList<int?>(this);
            this.numFieldEnvelopeNumberIn.BlankMode = DropDownListBlankMode.AddBlankOption;
            this.numFieldEnvelopeNumberIn.Label = "Envelope Number Field";
            this.numFieldEnvelopeNumberIn.Required = false;
            this.numFieldEnvelopeNumberIn.Data = this.GetTextOrNumDropDownListData(true);

            Button okButton = new Button(this);
            okButton.SetAction(WinAction.ReadFile);
            this.logWindow = new LogWindowReportable(this);
        }

        /// <summary>
        /// Builds a None entry with value null, then three entries numbered 1 to 3; for example,
        /// isNum false gives None/null, Text1/1, Text2/2, Text3/3.
        /// </summary>
        private DropDownList<int?>.DropDownListData[] GetTextOrNumDropDownListData(bool isNum)
        {
            List<DropDownList<int?>.DropDownListData> data = new List<DropDownList<int?>.DropDownListData>();
            data.Add(new DropDownList<int?>.DropDownListData("<None>", null));
            for (int id = 1; id <= 3; id++)
            {
                data.Add(new DropDownList<int?>.DropDownListData((isNum ? "Num" : "Text") + id.ToString(), id));
            }
            return data.ToArray();
        }

        public override string GetName()
        {
            return "Import " + (this.isMT ? "MT" : "OE") + " File";
        }

        protected override bool CanShowView()
        {
            bool ret = base.CanShowView();
            Event e = this.DataTableCacheGet.Event;
            if (e.IsRelay)
            {
                ret = false;
            }
            // OE import (isMT false) is shown only for a single event, and MT import only when the
            // combined event is not single.
            if (e.CombinedEvent.IsSingleEvent == this.isMT)
            {
                ret = false;
            }
            // Only events whose minimum number of competitors is one qualify.
            if (e.CombinedEvent.MinNumberCompetitors != 1)
            {
                ret = false;
            }
            return ret;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            Event e = this.DataTableCacheGet.Event;
            // Without a category type on the combined event the category field is hidden;
            // otherwise its label is taken from that type.
            this.textFieldAgeClassIn.Visible = e.CombinedEvent.CategoryType != null;
            if (e.CombinedEvent.CategoryType != null)
            {
                this.textFieldAgeClassIn.Label = e.CombinedEvent.CategoryType.Label + " Field";
            }
        }

        public void ReadFile()
        {
            if (this.ValidateView())
            {
                ProcessingResultWithCount result;
                if (!this.isMT)
                {
                    // OE import works on the event itself, while MT import below works on the
                    // combined event.
                    result = ImportExportOEFunctions.ImportOE(this.Application, this.DataTableCacheGet.Event, this.filename.Filename, this.filename.FileDetails, this.textFieldAgeClassIn.Value, this.numFieldEnvelopeNumberIn.Value);
                }
                else
                {
                    result = ImportExportOEFunctions.ImportMT(this.Application, this.DataTableCacheGet.Event.CombinedEvent, this.filename.Filename, this.filename.FileDetails, this.textFieldAgeClassIn.Value, this.numFieldEnvelopeNumberIn.Value);
                }

                // Shows the ProcessingResultWithCount returned by whichever import ran.
                this.logWindow.ShowReport(result);
            }
        }
    }
}
