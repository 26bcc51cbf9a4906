/*
 * Download views that print each downloaded SI-Card to a splits printer chosen among the
 * connection controls. The base class adds the printer control and calls the subclass's Print from
 * SaveDownload. CardDataDumpView prints against the current event and allows SIAC cards only if
 * that event does. TrainingSetDownloadView needs no database connection, always allows SIAC and
 * prints training-set splits.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
    public abstract class CardDataDumpViewBase<T> : DownloadViewBase<SiTiming, SiTimingDatabase, T> where T : View.DataTableCacheGetBase
    {
        /// <summary>
        /// Created in CreateExtraConnectControls and read on every SaveDownload, so the connection
        /// controls must exist before a download is saved.
        /// </summary>
        private TextBoxBrowsePrinter splitsPrinter;

        public CardDataDumpViewBase(SiTiming application, View parentView)
            : base(application, parentView, true, false, false)
        {
        }

        protected override SerialPortConnectionControl[] CreateExtraConnectControls()
        {
            // Keeps the base controls and appends the printer.
            List<SerialPortConnectionControl> connectControls = new List<SerialPortConnectionControl>(base.CreateExtraConnectControls());

            splitsPrinter = new TextBoxBrowsePrinter(this, "SplitsPrinter");
            splitsPrinter.Label = "Splits Printer";
            // The printer control is AlwaysEnabled.
            connectControls.Add(new SerialPortConnectionControl(splitsPrinter, SerialPortConnectionControlEnabledType.AlwaysEnabled));

            return connectControls.ToArray();
        }

        protected override void SaveDownload(DownloadData downloadData)
        {
            // An ExpectedException from printing is logged and not rethrown, so SaveDownload
            // returns normally. Any other exception propagates.
            try
            {
                Print(downloadData, splitsPrinter.Value);
            }
            catch (ExpectedException e)
            {
                Application.LogException(e);
            }
        }

        protected override StationConfigCourse[] GetAllowedStationConfig()
        {
            return GetAllowedDownloadConfig(false);
        }

        protected abstract void Print(DownloadData downloadData, ConnectionString splitsPrinter);
    }

    public class CardDataDumpView : CardDataDumpViewBase<DataTableCacheGetEvent>
    {
        public CardDataDumpView(SiTiming application, View parentView) : base (application, parentView) { }

        public override string GetName()
        {
            return "SI-Card Data Dump";
        }

        protected override bool CardTypeSiacAllowed
        {
            get
            {
                // CardTypesAllowed is a set of flags. SIAC is allowed only while the event's flags
                // include SiacSeries.
                return DataTableCacheGet.Event.CardTypesAllowed.HasFlag(CardType.SiacSeries);
            }
        }

        protected override void Print(DownloadData downloadData, ConnectionString splitsPrinter)
        {
            new PrintCardDataDump(Application, splitsPrinter, DataTableCacheGet.Event, downloadData).Print();
        }
    }

    public class TrainingSetDownloadView : CardDataDumpViewBase<DataTableCacheGetNoDatabase>, INoDatabaseConnectionRequiredView
    {
        public TrainingSetDownloadView(SiTiming application, View parentView) : base(application, parentView) { }

        public override string GetName()
        {
            return "Training Set Download";
        }

        protected override bool CardTypeSiacAllowed
        {
            get
            {
                return true;
            }
        }

        protected override void Print(DownloadData downloadData, ConnectionString splitsPrinter)
        {
            new PrintTrainingSetSplits(Application, splitsPrinter, Application.Database, downloadData).Print();
        }
    }
}
