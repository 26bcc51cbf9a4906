/*
 * Looks up the stored SIAC battery readings for one card number and shows them in a grid, one row
 * per record returned by CombinedEvent.GetSiacBatteryHistory. A single static Columns instance
 * defines the column layout. DelayedBuild asks ColumnTitle and ColumnWidth for each column to set
 * up the grid, and Search fills it by calling ColumnValue for every cell. All three lookup methods
 * compare the column number with each Column's Number in turn, so a new column needs a property in
 * Columns and a branch in each method. The view declares that it needs the Siac licence product.
 */
using System.Web;
using System.Collections.Generic;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;
using GaldaVio.Constants;

namespace GaldaVio.SiTiming
{
    public class SiacBatteryHistoryView : View<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>, ISearchView,
        ILicenceRestrictedView
    {
        /// <summary>
        /// Static, so one Columns layout is built once and shared by every instance of this view.
        /// </summary>
        private static Columns columns = new Columns();

        private TextBoxCardNumber cardNumber;
        private GridNoData punches;

        public SiacBatteryHistoryView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            cardNumber = new TextBoxCardNumber(this);
            cardNumber.Label = "SI-Card Number";
            // The card box accepts only SIAC card numbers.
            cardNumber.CardTypesAllowed = CardType.SIAC;

            // The grid is sized to the column count defined in Columns.
            punches = new GridNoData(this, columns.NumberColumns);

            string[] titles = new string[columns.NumberColumns];
            int[] widths = new int[columns.NumberColumns];
            for (int i = 0; i < columns.NumberColumns; i++)
            {
                titles[i] = ColumnTitle(i);
                widths[i] = ColumnWidth(i);
            }
            punches.Titles = titles;
            punches.setColumnWidths(widths);
        }

        public override string GetName()
        {
            return "SIAC Battery History";
        }

        public LicenceDetails.Products LicenceProductRequired()
        {
            return LicenceDetails.Products.Siac;
        }

        public void Search()
        {
            // If validation fails, nothing is searched and the grid keeps its previous contents.
            if (ValidateView())
            {
                List<GridNoData.GridNoDataRow> rows = new List<GridNoData.GridNoDataRow>();

                // Rows are added in the order the history lookup returns them; the view does no
                // sorting of its own.
                foreach (PunchBaseToSiCard punch in CombinedEvent.GetSiacBatteryHistory(Application.Database, cardNumber.Value.Value))
                {
                    string[] values = new string[columns.NumberColumns];
                    for (int i = 0; i < columns.NumberColumns; i++)
                    {
                        values[i] = ColumnValue(punch, i);
                    }
                    rows.Add(new GridNoData.GridNoDataRow(values));
                }

                // This replaces the whole grid, so an empty history leaves the grid empty.
                punches.SetData(rows.ToArray());
            }
        }

        /// <summary>
        /// Column numbers that match no known column get an empty title.
        /// </summary>
        private string ColumnTitle(int colNo)
        {
            if (colNo == columns.EventDate.Number)
                return "Event Date";
            if (colNo == columns.EventName.Number)
                return "Event Name";
            if (colNo == columns.DownloadPunch.Number)
                return "Download?";
            if (colNo == columns.BatteryDate.Number)
                return "Battery Date";
            if (colNo == columns.BatteryVoltage.Number)
                return "Voltage";
            if (colNo == columns.ClearCount.Number)
                return "Clear Count";
            if (colNo == columns.BatteryStatus.Number)
                return "Status";

            return string.Empty;
        }

        /// <summary>
        /// Widths follow the same matching as the titles. An unmatched column gets width 0.
        /// </summary>
        private int ColumnWidth(int colNo)
        {
            if (colNo == columns.EventDate.Number)
                return 80;
            if (colNo == columns.EventName.Number)
                return 400;
            if (colNo == columns.DownloadPunch.Number)
                return 50;
            if (colNo == columns.BatteryDate.Number)
                return 80;
            if (colNo == columns.BatteryVoltage.Number)
                return 50;
            if (colNo == columns.ClearCount.Number)
                return 50;
            if (colNo == columns.BatteryStatus.Number)
                return 50;

            return 0;
        }

        private string ColumnValue(PunchBaseToSiCard punch, int colNo)
        {
            // The date comes from the event of the entry the SI-Card belongs to.
            if (colNo == columns.EventDate.Number)
                return punch.SiCard.EntryEvent.Event.Date.ToSmartString();
            if (colNo == columns.EventName.Number)
            {
                // For a single event only the combined event name is shown. Otherwise the event
                // name is appended, for example "Weekend Champs - Day 2".
                if (punch.SiCard.EntryEvent.Event.CombinedEvent.IsSingleEvent)
                    return punch.SiCard.EntryEvent.Event.CombinedEvent.Name;
                else
                    return punch.SiCard.EntryEvent.Event.CombinedEvent.Name + " - " + punch.SiCard.EntryEvent.Event.Name;
            }
            if (colNo == columns.DownloadPunch.Number)
            {
                // "Y" marks readings that came from a DownloadPunch; all other punch types show
                // blank.
                if (punch.Punch is DownloadPunch)
                    return "Y";
                else
                    return string.Empty;
            }
            if (colNo == columns.BatteryDate.Number)
            {
                // Battery date, voltage and clear count are nullable, and a missing value shows as
                // a blank cell.
                if (punch.Punch.SiacBatteryDate != null)
                    return punch.Punch.SiacBatteryDate.Value.ToShortString();
                else
                    return string.Empty;
            }
            if (colNo == columns.BatteryVoltage.Number)
            {
                if (punch.Punch.SiacVoltage != null)
                    return punch.Punch.SiacVoltage.Value.ToString();
                else
                    return string.Empty;
            }
            if (colNo == columns.ClearCount.Number)
            {
                if (punch.Punch.SiacClearCount != null)
                    return punch.Punch.SiacClearCount.Value.ToString();
                else
                    return string.Empty;
            }
            if (colNo == columns.BatteryStatus.Number)
            {
                // The status is worked out from the punch and the event date. When
                // GetBatteryStatus returns null the cell is blank; otherwise the enum name is
                // formatted for display.
                CardBatteryLevel.BatteryStatus? batteryStatus = CardBatteryLevel.GetBatteryStatus(punch.Punch, punch.SiCard.EntryEvent.Event.Date);
                if (batteryStatus != null)
                    return CommonFunctions.FormatEnumName(batteryStatus.Value.ToString());
                else
                    return string.Empty;
            }

            // A column number that matches nothing gives an empty cell.
            return string.Empty;
        }


        /// <summary>
        /// Defines the seven grid columns. The lookup methods match on each Column's Number.
        /// </summary>
        private class Columns : ColumnsBase
        {
            public Columns()
                : base(false)
			{
                EventDate = new Column(columns);
                EventName = new Column(columns);
                DownloadPunch = new Column(columns);
                BatteryDate = new Column(columns);
                BatteryVoltage = new Column(columns);
                ClearCount = new Column(columns);
                BatteryStatus = new Column(columns);
			}

            public Column EventDate { get; private set; }

            public Column EventName { get; private set; }

            public Column DownloadPunch { get; private set; }

            public Column BatteryDate { get; private set; }

            public Column BatteryVoltage { get; private set; }

            public Column ClearCount { get; private set; }

            public Column BatteryStatus { get; private set; }
        }
    }
}
