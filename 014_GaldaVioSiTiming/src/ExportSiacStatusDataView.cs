/*
 * Exports SIAC status data for the current event to a CSV file. The view requires the SiAC licence
 * product and is hidden unless the event allows SiAC cards. WriteFile passes the view name and a
 * callback to the filename control, and the callback gets the data from ImportExportCSVArchive.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public partial class ExportSiacStatusDataView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView, ILicenceRestrictedView
    {
        CsvControl filename;
        Button write;

        public ExportSiacStatusDataView(SiTiming application, View parentView) : base(application, parentView, false)
        {
        }


        protected override void DelayedBuild()
        {
            filename = new CsvControl(this, false);
            filename.Label = "Filename";

            write = new Button(this);
            write.SetAction(WinAction.WriteFile);
        }


        public override string GetName()
        {
            return "Export SIAC Status Data";
        }

        public void WriteFile()
        {
            // The callback is handed to the filename control, which produces the file from its
            // result.
            filename.WriteFile(GetName(), delegate
            {
                return ImportExportCSVArchive.ExportSiacStatusData(DataTableCacheGet.Event);
            });
        }

        public LicenceDetails.Products LicenceProductRequired()
        {
            return LicenceDetails.Products.SiAC;
        }

        protected override bool CanShowView()
        {
            bool result = base.CanShowView();
            if (!DataTableCacheGet.Event.CardTypesAllowed.HasFlag(CardType.SiAC)) { result = false; }
            return result;
        }
    }
}
