/*
 * Prints a splits slip for a card read against a training set, working from the database rather
 * than an event. The data is built with check and clear punches suppressed and with no event, so
 * no split has a control master and every cell comes from the punch and its computed times. Narrow
 * paper gets a logo banner, the header appends card number rows to the base header, the titles are
 * blank and the job time is left out. A timed Start switches the time columns from time of day to
 * leg and elapsed. These are formatted with fixed patterns, not event settings.
 */
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
    public class PrintTrainingSetSplits : SiTimingPrintJob
    {
        public PrintTrainingSetSplits(GaldaVio.Base.Application application, ConnectionString printer, SiTimingDatabase database, IDownloadData download)
            : base(application, new PrintJobParameters(printer, "SI-Card " + download.CardNumber, PrintOrientation.Landscape, 1, 100), database)
        {
            // With a null event, Master is null for every split.
            this.data = new PrintCardDumpData(download, null, true);
        }

        private PrintCardDumpData data;

        protected override System.Drawing.Image ImageHeaderBanner
        {
            get
            {
                // Only narrow paper gets the logo image; on other paper this returns null.
                if (NarrowPaper)
                {
                    return System.Drawing.Image.FromStream(GaldaVio.Base.Application.GetResourceStream("SplitsPrintLogo.png"));
                }

                return null;
            }
        }

        protected override PrintJobBase.Item[][] Header
        {
            get
            {
                List<PrintJobBase.Item[]> items = new List<PrintJobBase.Item[]>(base.Header);
                // Uses the overload that takes only the download, since this job has no event.
                foreach (string row in PrintSplitsHeaderHelper.SiCardNumberRows(data.Download))
                {
                    items.Add(PrintJobBase.Item.CreateFullWidthText(GridFont, row, Alignment.Left, true));
                }
                return items.ToArray();
            }
        }

        protected override string[] Titles
        {
            get
            {
                // Three empty strings take the place of the base class's titles.
                return new string[] { string.Empty, string.Empty, string.Empty };
            }
        }

        protected override PrintReportBase.Group[] Groups
        {
            get {
                return new PrintReportBase.Group[] { new PrintTrainingSetSplitsGroup(this) };
            }
        }
        protected override bool IncludeJobTime
        {
            get
            {
                return false;
            }
        }

        private class PrintTrainingSetSplitsGroup : StandardFormatPrintJob.StandardFormatGroup<PrintTrainingSetSplits>
        {
            public PrintTrainingSetSplitsGroup(PrintTrainingSetSplits printJob)
                : base(printJob, null)
            {
                Number = new Column(this.columns);
                Code = new Column(this.columns);
                TimeOfDay = new Column(this.columns);
                Leg = new Column(this.columns);
                Elapsed = new Column(this.columns);
            }

            private Column Number { get; set; }
            private Column Code { get; set; }
            private Column TimeOfDay { get; set; }
            private Column Leg { get; set; }
            private Column Elapsed { get; set; }

            protected override PrintReportBase.Group.GroupRow[] Rows
            {
                get
                {
                    List<PrintTrainingSetSplitsGroupRow> rows = new List<PrintTrainingSetSplitsGroupRow>();
                    foreach (PrintCardDumpData.Split split in this.PrintJob.data.Splits)
                    {
                        rows.Add(new PrintTrainingSetSplitsGroupRow(this, split));
                    }
                    return rows.ToArray();
                }
            }

            protected override bool ColumnApplies(int columnNo)
            {
                // Same rule as the unidentified slip: time of day without a timed start, leg and
                // elapsed with one.
                if (columnNo == TimeOfDay.Number) return !PrintJob.data.GotStartTime;
                if (columnNo == Leg.Number || columnNo == Elapsed.Number) return PrintJob.data.GotStartTime;
                return true;
            }
            protected override string ColumnTitle(int colNo)
            {
                return null;
            }
            protected override Alignment ColumnAlign(int colNo)
            {
                // All columns except the number column are right-aligned.
                if (colNo == Code.Number || colNo == TimeOfDay.Number || colNo == Leg.Number || colNo == Elapsed.Number)
                {
                    return Alignment.Right;
                }
                return Alignment.Left;
            }

            private class PrintTrainingSetSplitsGroupRow : GroupRow<PrintTrainingSetSplitsGroup>
            {
                private PrintCardDumpData.Split split;

                public PrintTrainingSetSplitsGroupRow(PrintTrainingSetSplitsGroup group, PrintCardDumpData.Split split)
                    : base(group)
                {
                    this.split = split;
                }

                public override string ColumnValue(int columnNo)
                {
                    if (columnNo == Group.Number.Number)
                    {
                        // Control punches show their running number. Other modes show their short
                        // mode label in the same cell, so Start and similar rows are still
                        // labelled.
                        if (split.ControlNumber != null)
                        {
                            return split.ControlNumber.Value.ToString();
                        }
                        if (split.Punch.PunchStationMode != null)
                        {
                            return StationModeConstants.GetStationModeShort(split.Punch.PunchStationMode.Value);
                        }
                        return string.Empty;
                    }
                    if (columnNo == Group.Code.Number)
                    {
                        // The code is read from the punch for every mode, so a non-Control punch
                        // that carries a code shows it too.
                        if (split.Punch.ControlCode != null)
                        {
                            return split.Punch.ControlCode.Value.ToString();
                        }
                        return string.Empty;
                    }
                    if (columnNo == Group.TimeOfDay.Number)
                    {
                        // An untimed punch shows dashes; otherwise only the time-of-day part is
                        // formatted.
                        return split.Punch.PunchDateTime == null ? "-----" : TimeFunctions.TimeSpanToTime(split.Punch.PunchDateTime.TimeOfDay, "HH:MM:SS", false);
                    }

                    if (columnNo == Group.Leg.Number)
                    {
                        // Leg and elapsed share one minutes-and-seconds pattern, and their
                        // nullable values are passed straight to TimeFunctions.
                        return TimeFunctions.TimeSpanToTime(split.Leg, "MMM:SS", false);
                    }
                    if (columnNo == Group.Elapsed.Number)
                    {
                        return TimeFunctions.TimeSpanToTime(split.Elapsed, "MMM:SS", false);
                    }

                    return string.Empty;
                }
            }
        }
    }
}
