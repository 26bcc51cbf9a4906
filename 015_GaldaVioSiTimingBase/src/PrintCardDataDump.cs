/*
 * Prints a landscape report of every punch read from one SI card, one row per split in the order
 * PrintCardDumpData holds them. The constructor builds that data with suppression off, so check
 * and clear punches stay in the list. The header appends card number rows and a gap to the base
 * header. The single group defines four columns and turns each split into a row whose cells are
 * chosen by comparing the column number with each column's Number. The description column is
 * dropped when the event's naming model does not use descriptions.
 */
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
    public class PrintCardDataDump : PrintSplitsBase
    {
        public PrintCardDataDump(GaldaVio.Base.Application application, ConnectionString printer, Event eventObj, IDownloadData download)
            : base(application, new PrintJobParameters(printer, "SI-Card Data Dump " + download.CardNumber, PrintOrientation.Landscape, 1, 100), eventObj)
        {
            // false keeps check and clear punches. Leg and elapsed times are computed but none of
            // this report's columns print them.
            this.data = new PrintCardDumpData(download, eventObj, false);
        }

        private PrintCardDumpData data;

        protected override PrintJobBase.Item[][] Header
        {
            get
            {
                // Copies the base header first so the card number rows and the gap follow it.
                List<PrintJobBase.Item[]> items = new List<PrintJobBase.Item[]>(base.Header);
                foreach (string row in PrintSplitsHeaderHelper.SiCardNumberRows(this.eventObj, data.Download))
                {
                    items.Add(PrintJobBase.Item.CreateFullWidthText(GridFont, row, Alignment.Left, true));
                }
                items.Add(Gap);

                return items.ToArray();
            }
        }

        protected override PrintReportBase.Group[] Groups
        {
            get {
                return new PrintReportBase.Group[] { new PrintCardDataDumpGroup(this) };
            }
        }

        private class PrintCardDataDumpGroup : StandardFormatPrintJob.StandardFormatGroup<PrintCardDataDump>
        {
            public PrintCardDataDumpGroup(PrintCardDataDump printJob)
                : base(printJob, null)
            {
                // The overrides below identify columns only through these properties' Number
                // values, so all four must be set here before any of them runs.
                Electronic = new Column(this.columns);
                Published = new Column(this.columns);
                Description = new Column(this.columns);
                Time = new Column(this.columns);
            }

            private Column Electronic { get; set; }
            private Column Published { get; set; }
            private Column Description { get; set; }
            private Column Time { get; set; }

            protected override PrintReportBase.Group.GroupRow[] Rows
            {
                get
                {
                    List<PrintCardDataDumpGroupRow> rows = new List<PrintCardDataDumpGroupRow>();
                    // One row per split with no filtering here; the data class already decided
                    // which punches are kept.
                    foreach (PrintCardDumpData.Split split in this.PrintJob.data.Splits)
                    {
                        rows.Add(new PrintCardDataDumpGroupRow(this, split));
                    }
                    return rows.ToArray();
                }
            }

            protected override bool ColumnApplies(int columnNo)
            {
                // Every column applies except Description, which depends on the event's naming
                // model.
                return columnNo != Description.Number || PrintJob.eventObj.ControlNamingModel.UseDescription;
            }
            protected override string ColumnTitle(int colNo)
            {
                if (colNo == Electronic.Number)
                {
                    return "Elec.";
                }
                if (colNo == Published.Number)
                {
                    return "Publ.";
                }
                if (colNo == Description.Number)
                {
                    return "Description";
                }
                if (colNo == Time.Number)
                {
                    return "Time";
                }
                return string.Empty;
            }
            protected override Alignment ColumnAlign(int colNo)
            {
                // Only the time column is right-aligned; all others are left-aligned.
                if (colNo == Time.Number)
                {
                    return Alignment.Right;
                }
                return Alignment.Left;
            }

            private class PrintCardDataDumpGroupRow : GroupRow<PrintCardDataDumpGroup>
            {
                private PrintCardDumpData.Split split;

                public PrintCardDataDumpGroupRow(PrintCardDataDumpGroup group, PrintCardDumpData.Split split)
                    : base(group)
                {
                    this.split = split;
                }

                public override string ColumnValue(int colNo)
                {
                    // Shows what the station reported. A non-Control mode, such as Start or Check,
                    // shows its short mode label. A Control or unknown mode shows the control
                    // code. The cell is empty if neither gives a value.
                    if (colNo == Group.Electronic.Number)
                    {
                        string stationColText = "";
                        StationConfigCourse stationConfigCourse = PunchDataHelper.GetStationConfigCourse(split.Punch);
                        if (stationConfigCourse.StationMode != null && stationConfigCourse.StationMode.Value != StationMode.Control)
                        {
                            stationColText = StationModeConstants.GetStationModeShort(stationConfigCourse.StationMode.Value);
                        }
                        else if (stationConfigCourse.ControlCode != null)
                        {
                            stationColText = stationConfigCourse.ControlCode.Value.ToString();
                        }

                        return stationColText;
                    }
                    if (colNo == Group.Published.Number)
                    {
                        // Published code and description come from the control master matched to
                        // the station when the data was built; with no match both cells are blank.
                        return split.Master != null ? split.Master.PublishedCode : string.Empty;
                    }
                    if (colNo == Group.Description.Number)
                    {
                        return split.Master != null ? split.Master.Description : string.Empty;
                    }
                    if (colNo == Group.Time.Number)
                    {
                        // A punch without a time prints as dashes; otherwise the value's own
                        // ToString is used.
                        return split.Punch.PunchDateTime == null ? "-----" : split.Punch.PunchDateTime.ToString();
                    }
                    return string.Empty;
                }
            }
        }
    }
}
