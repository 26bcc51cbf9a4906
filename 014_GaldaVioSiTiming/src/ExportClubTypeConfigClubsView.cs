/*
 * Writes the fixed club list to a CSV file with two columns, the club name and its ID. The view is
 * only shown when the club type has a fixed list. The button's WriteFile action hands the
 * CsvControl a callback, and that callback builds the CSV from the current event data when the
 * file is written.
 */
using System;
using System.Collections.Generic;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;

namespace GaldaVio.SiTiming
{
    public class ExportClubTypeConfigClubsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCombinedEvent>, IWriteFileView
    {
        private CsvControl filename;

        public ExportClubTypeConfigClubsView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            this.filename = new CsvControl(this, false);
            this.filename.Label = "Filename";

            Button button = new Button(this);
            button.SetAction(WinAction.WriteFile);
        }

        public override String GetName()
        {
            return "Export Clubs";
        }

        /// <summary>
        /// Hidden when clubs are off or have no fixed list, because the export below reads ClubList
        /// without a null check.
        /// </summary>
        protected override bool CanShowView()
        {
            bool result = base.CanShowView();
            CombinedEvent eventr = this.DataTableCacheGet.CombinedEvent;
            if (eventr.ClubType == null || eventr.ClubType.ClubList == null)
            {
                result = false;
            }
            return result;
        }

        public void WriteFile()
        {
            this.filename.WriteFile("Club List", delegate
            {
                CombinedEvent eventr = this.DataTableCacheGet.CombinedEvent;
                // Two columns per row, name then ID, which is the layout
                // ImportClubTypeConfigClubsView reads back.
                CSV exportCSV = new CSV(2);
                // A list that is configured but has no clubs yields a CSV with no lines.
                if (eventr.ClubType.ClubList.Club != null)
                {
                    foreach (GaldaVio.SiTimingBase.ClubTypeConfig.Club club in eventr.ClubType.ClubList.Club)
                    {
                        exportCSV.AddLine(club.Name,
                            club.ID);
                    }
                }
                return exportCSV;
            });
        }
    }
}
