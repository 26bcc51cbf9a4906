/*
 * Prints a splits slip for a card with no matching entry and tells the runner they will not appear
 * in the results. The data is built with check and clear punches suppressed. The header appends
 * card number rows, a gap and the warning line to the base header. The footer puts advertising
 * ahead of the base footer items. The single group prints one row per split with no column titles.
 * The time columns depend on whether a timed Start punch was read: time of day without one, leg
 * and elapsed with one.
 */
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
    public class PrintSelfServiceUnidentified : PrintSplitsBase
    {
        public PrintSelfServiceUnidentified(GaldaVio.Base.Application application, ConnectionString printer, Event eventObj, IDownloadData download)
            : base(application, new PrintJobParameters(printer, "Splits Unidentified " + download.CardNumber.ToString(), PrintOrientation.Landscape, 1, 100), eventObj)
        {
            // true drops check and clear punches, so they get no rows and take no part in control
            // numbering or leg times.
            this.data = new PrintCardDumpData(download, eventObj, true);
        }

        private PrintCardDumpData data;

        protected override PrintJobBase.Item[][] Header
        {
            get
            {
                List<PrintJobBase.Item[]> items = new List<PrintJobBase.Item[]>(base.Header);
                foreach (string row in PrintSplitsHeaderHelper.SiCardNumberRows(this.eventObj, data.Download))
                {
                    items.Add(PrintJobBase.Item.CreateFullWidthText(GridFont, row, Alignment.Left, true));
                }
                items.Add(Gap);

                // The warning follows the card number rows and the gap.
                items.Add(PrintJobBase.Item.CreateFullWidthText(MinorTitleFont, "NO ENTRY FOUND FOR YOU. YOU WILL NOT APPEAR IN THE RESULTS!", Alignment.Left, true));

                return items.ToArray();
            }
        }

        protected override PrintReportBase.Group[] Groups
        {
            get {
                return new PrintReportBase.Group[] { new PrintSelfServiceUnidentifiedGroup(this) };
            }
        }

        protected override PrintJobBase.Item[][] Footer
        {
            get
            {
                List<PrintJobBase.Item[]> items = new List<PrintJobBase.Item[]>();
                // Advertising items are added before the base footer items.
                AddAdvertising(items);
                items.AddRange(base.Footer);
                return items.ToArray();
            }
        }

        private class PrintSelfServiceUnidentifiedGroup : StandardFormatPrintJob.StandardFormatGroup<PrintSelfServiceUnidentified>
        {
            public PrintSelfServiceUnidentifiedGroup(PrintSelfServiceUnidentified printJob)
                : base(printJob, null)
            {
                Number = new Column(this.columns);
                Control = new Column(this.columns);
                TimeOfDay = new Column(this.columns);
                Leg = new Column(this.columns);
                Elapsed = new Column(this.columns);
            }

            private Column Number { get; set; }
            private Column Control { get; set; }
            private Column TimeOfDay { get; set; }
            private Column Leg { get; set; }
            private Column Elapsed { get; set; }

            protected override PrintReportBase.Group.GroupRow[] Rows
            {
                get
                {
                    List<PrintSelfServiceUnidentifiedGroupRow> rows = new List<PrintSelfServiceUnidentifiedGroupRow>();
                    foreach (PrintCardDumpData.Split split in this.PrintJob.data.Splits)
                    {
                        rows.Add(new PrintSelfServiceUnidentifiedGroupRow(this, split));
                    }
                    return rows.ToArray();
                }
            }

            protected override bool ColumnApplies(int columnNo)
            {
                // Time of day and the leg/elapsed pair never show together. Without a timed start
                // every elapsed value would be null, so the time of day is printed instead.
                if (columnNo == TimeOfDay.Number) return !PrintJob.data.GotStartTime;
                if (columnNo == Leg.Number || columnNo == Elapsed.Number) return PrintJob.data.GotStartTime;
                return true;
            }
            protected override string ColumnTitle(int colNo)
            {
                // No titles are supplied for any column.
                return null;
            }
            protected override Alignment ColumnAlign(int colNo)
            {
                // Leg and elapsed are right-aligned; number, control and time of day are
                // left-aligned.
                if (colNo == Leg.Number || colNo == Elapsed.Number)
                {
                    return Alignment.Right;
                }
                return Alignment.Left;
            }

            private class PrintSelfServiceUnidentifiedGroupRow : GroupRow<PrintSelfServiceUnidentifiedGroup>
            {
                private PrintCardDumpData.Split split;

                public PrintSelfServiceUnidentifiedGroupRow(PrintSelfServiceUnidentifiedGroup group, PrintCardDumpData.Split split)
                    : base(group)
                {
                    this.split = split;
                }

                public override string ColumnValue(int columnNo)
                {
                    // Only Control punches carry a number; every other row leaves this cell blank.
                    if (columnNo == Group.Number.Number)
                    {
                        if (split.ControlNumber != null)
                        {
                            return split.ControlNumber.Value.ToString();
                        }
                        return string.Empty;
                    }
                    if (columnNo == Group.Control.Number)
                    {
                        // The event's long name for the matched control master is preferred; the
                        // raw punch data is used only when no master was found.
                        if (split.Master != null)
                        {
                            return Group.PrintJob.eventObj.ControlNamingModel.ControlMasterNameLong(split.Master);
                        }

                        if (split.Punch.PunchStationMode != null)
                        {
                            // A Control punch with a code shows the code. Any other mode, or a
                            // Control punch without a code, falls through to the short mode label.
                            if (split.Punch.PunchStationMode != null && split.Punch.PunchStationMode.Value == StationMode.Control)
                            {
                                if (split.Punch.ControlCode != null)
                                {
                                    return split.Punch.ControlCode.Value.ToString();
                                }
                            }

                            return StationModeConstants.GetStationModeShort(split.Punch.PunchStationMode.Value);
                        }

                        return string.Empty;
                    }
                    if (columnNo == Group.TimeOfDay.Number)
                    {
                        // The time of day is resolved through PunchDataHelper with the event and
                        // formatted by the event, not read straight from the punch.
                        return Group.PrintJob.eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, PunchDataHelper.ResolvedPunchTimeSpan(split.Punch, Group.PrintJob.eventObj), false);
                    }

                    if (columnNo == Group.Leg.Number)
                    {
                        // Leg and elapsed use the combined event's elapsed format. Null values,
                        // such as the first timed punch's leg, are passed through unchanged.
                        return Group.PrintJob.eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, split.Leg);
                    }
                    if (columnNo == Group.Elapsed.Number)
                    {
                        return Group.PrintJob.eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, split.Elapsed);
                    }

                    return string.Empty;
                }
            }
        }
    }
}
