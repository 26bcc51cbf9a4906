/*
 * Lists the current event's non-download punches in a grid, lets the user filter them by station
 * mode, control code and serial number, and deletes them one at a time or in bulk. The base
 * ManageSiDataViewBase receives the column widths, an icon name and three sort orders, and calls
 * the overrides here. GetAll loads the data, DoRefreshDropDownLists fills the filters from it,
 * IncludeRecord applies the chosen filters, FillRow formats each row and Compare orders the rows.
 * DelayedBuild creates the three drop-down lists before calling the base build, because the
 * refresh and filter overrides read them. Deleting a punch that is linked to an SI-Card also
 * deletes its cross-reference record, in the same transaction.
 */
using System;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
    public class ManagePunchesView : ManageSiDataViewBase<NonDownloadPunch>
    {
        /// <summary>
        /// The eleven widths match the eleven GridTitles and the eleven cells FillRow builds, one
        /// to one, so adding a column means changing all three.
        /// </summary>
        public ManagePunchesView(SiTiming application, View parentView)
            : base(application, parentView, new int[] { 70, 50, 90, 140, 80, 60, 60, 60, 150, 50, 200 }, "Delete.gif",
                new SortOrder[] { SortOrder.Time, SortOrder.SiCard, SortOrder.StationMemoryOrder })
        {
        }

        protected override string SiCardOwnedDataNameSingular { get { return "Punch"; } }
        protected override string SiCardOwnedDataNamePlural { get { return "Punches"; } }
        private DropDownList<StationMode> mode;
        private DropDownList<int> code;
        private DropDownList<int> serialNo;

        /// <summary>
        /// Each list adds a blank option and is not required, so a list can be left blank, and
        /// IncludeRecord filters on it only when ValueSelected is true.
        /// </summary>
        protected override void DelayedBuild()
        {
            this.mode = new DropDownList<StationMode>(this);
            this.mode.BlankMode = DropDownListBlankMode.AddBlankOption;
            this.mode.Label = "Mode";
            this.mode.Required = false;
            this.code = new DropDownList<int>(this);
            this.code.BlankMode = DropDownListBlankMode.AddBlankOption;
            this.code.Label = "Code";
            this.code.Required = false;
            this.serialNo = new DropDownList<int>(this);
            this.serialNo.BlankMode = DropDownListBlankMode.AddBlankOption;
            this.serialNo.Label = "Serial No";
            this.serialNo.Required = false;
            base.DelayedBuild();
        }

        /// <summary>
        /// The first title is empty because column 0 holds the "Delete" text that FillRow puts in
        /// every row.
        /// </summary>
        protected override string[] GridTitles
        {
            get
            {
                return new string[] { string.Empty, "SI-Card", "Time", "Raw", "Mode/Code",
                    "Serial No", "Memory", "Status", "Entry", "SIAC", "Notes" };
            }
        }

        protected override int GetCardNumber(NonDownloadPunch record)
        {
            return ((PunchBase)record).CardNumber;
        }

        protected override SiCard GetSiCard(NonDownloadPunch record)
        {
            // The SI-Card link is held in a separate SiCardNonDownloadPunch record; without one
            // this returns null, FillRow leaves Entry blank and DoDeleteRecords deletes the punch
            // on its own.
            SiCardNonDownloadPunch xref = SiCardNonDownloadPunch.GetForNonDownloadPunch(record);
            if (xref != null)
            {
                return xref.SiCard;
            }
            return null;
        }

        protected override Base.PunchDataStatus GetStatus(NonDownloadPunch record)
        {
            return record.PunchStatus;
        }

        protected override Base.CardBatteryLevel.BatteryStatus? GetBatteryStatus(NonDownloadPunch record)
        {
            // Battery status is worked out against the event's date; FillRow makes the same call
            // for the SIAC column.
            return CardBatteryLevel.GetBatteryStatus(record, record.Event.Date);
        }

        protected override NonDownloadPunch[] GetAll()
        {
            return NonDownloadPunch.GetAllForEvent(DataTableCacheGet.Event);
        }

        /// <summary>
        /// Builds distinct, ascending value lists from the data passed in, so only values that
        /// actually occur can be chosen; for example, serials 300, 120, 300 give the options 120
        /// and 300.
        /// </summary>
        protected override void DoRefreshDropDownLists(NonDownloadPunch[] allData)
        {
            List<StationMode> modes = new List<StationMode>();
            List<int> codes = new List<int>();
            List<int> serials = new List<int>();
            foreach (NonDownloadPunch punch in allData)
            {
                // A punch with no StationConfig, or with a null mode or code, adds nothing to that
                // list.
                if (punch.StationConfig != null && punch.StationConfig.StationMode != null)
                    if (!modes.Contains(punch.StationConfig.StationMode.Value))
                        modes.Add(punch.StationConfig.StationMode.Value);
                if (punch.StationConfig != null && punch.StationConfig.ControlCode != null)
                    if (!codes.Contains(punch.StationConfig.ControlCode.Value))
                        codes.Add(punch.StationConfig.ControlCode.Value);
                if (punch.SerialNumber != null)
                    if (!serials.Contains(punch.SerialNumber.Value))
                        serials.Add(punch.SerialNumber.Value);
            }
            StationMode[] modesToAdd = modes.ToArray();
            Array.Sort<StationMode>(modesToAdd);
            this.mode.SetDataDirect(modesToAdd);
            int[] codesToAdd = codes.ToArray();
            Array.Sort<int>(codesToAdd);
            this.code.SetDataDirect(codesToAdd);
            int[] serialsToAdd = serials.ToArray();
            Array.Sort<int>(serialsToAdd);
            this.serialNo.SetDataDirect(serialsToAdd);
        }

        /// <summary>
        /// Active filters are combined with AND, and a record missing the filtered field fails that
        /// filter; for example, with Code 31 chosen, a punch whose StationConfig is null is
        /// excluded.
        /// </summary>
        protected override bool IncludeRecord(NonDownloadPunch record)
        {
            bool include = true;
            if (this.mode.ValueSelected)
            {
                if (!(record.StationConfig != null && record.StationConfig.StationMode != null &&
                    record.StationConfig.StationMode.Value == this.mode.Value))
                    include = false;
            }
            if (this.code.ValueSelected)
            {
                if (!(record.StationConfig != null && record.StationConfig.ControlCode != null &&
                    record.StationConfig.ControlCode.Value == this.code.Value))
                    include = false;
            }
            if (this.serialNo.ValueSelected)
                if (!(record.SerialNumber != null && record.SerialNumber.Value == this.serialNo.Value))
                    include = false;
            return include;
        }

        /// <summary>
        /// Cells for absent optional values stay null and show as blank; each index matches the
        /// GridTitles entry at the same position.
        /// </summary>
        protected override string[] FillRow(int numColumns, NonDownloadPunch record)
        {
            string[] cols = new string[numColumns];
            cols[0] = "Delete";
            cols[1] = record.CardNumber.ToString();
            // Column 2 shows the calculated time of day, while column 3 shows the raw
            // PunchDateTime as stored.
            cols[2] = record.CalculatedTimeOfDaySafety(TimeFormatType.Display, false);
            if (record.PunchDateTime != null)
                cols[3] = record.PunchDateTime.ToString();
            // Like the other optional fields, StationConfig is shown only when set.
            if (record.StationConfig != null)
                cols[4] = record.StationConfig.ToString(true, false);
            if (record.SerialNumber != null)
                cols[5] = record.SerialNumber.Value.ToString();
            if (record.MemorySlot != null)
                cols[6] = record.MemorySlot.Value.ToString();
            cols[7] = CommonFunctions.FormatEnumName(record.PunchStatus.ToString());
            SiCard siCard = this.GetSiCard(record);
            if (siCard != null)
                cols[8] = SiCardDetailsToString(siCard);
            CardBatteryLevel.BatteryStatus? batteryStatus = CardBatteryLevel.GetBatteryStatus(record, record.Event.Date);
            if (batteryStatus != null)
                cols[9] = CommonFunctions.FormatEnumName(batteryStatus.ToString());
            cols[10] = record.Notes;
            return cols;
        }

        protected override int Compare(NonDownloadPunch x, NonDownloadPunch y, SortOrder sortOrder)
        {
            int compare = 0;
            switch (sortOrder)
            {
                case SortOrder.Time:
                    // Time order is decided first by PunchBase.CompareTimeOrder; the raw
                    // PunchDateTime is used only to break its ties, and a punch that has one sorts
                    // before a punch that has none.
                    compare = PunchBase.CompareTimeOrder(x, y);
                    if (compare == 0)
                    {
                        if (x.PunchDateTime == null && y.PunchDateTime == null)
                        {
                            compare = 0;
                        }
                        else if (x.PunchDateTime != null && y.PunchDateTime == null)
                        {
                            compare = -1;
                        }
                        else if (x.PunchDateTime == null && y.PunchDateTime != null)
                        {
                            compare = 1;
                        }
                        else
                        {
                            // The weekday comes from the explicit Day when it is present, and
                            // otherwise from the DayOfWeek of Date.
                            int? punchDayOfWeekFixedX = null;
                            if (x.PunchDateTime.Day != null)
                            {
                                punchDayOfWeekFixedX = (int)x.PunchDateTime.Day.Value;
                            }
                            else if (x.PunchDateTime.Date != null)
                            {
                                punchDayOfWeekFixedX = (int)x.PunchDateTime.Date.Value.DayOfWeek;
                            }
                            int? punchDayOfWeekFixedY = null;
                            if (y.PunchDateTime.Day != null)
                            {
                                punchDayOfWeekFixedY = (int)y.PunchDateTime.Day.Value;
                            }
                            else if (y.PunchDateTime.Date != null)
                            {
                                punchDayOfWeekFixedY = (int)y.PunchDateTime.Date.Value.DayOfWeek;
                            }
                            // When only one punch has a known weekday, that punch sorts first.
                            if (punchDayOfWeekFixedX == null && punchDayOfWeekFixedY == null)
                            {
                                compare = 0;
                            }
                            else if (punchDayOfWeekFixedX != null && punchDayOfWeekFixedY == null)
                            {
                                compare = -1;
                            }
                            else if (punchDayOfWeekFixedX == null && punchDayOfWeekFixedY != null)
                            {
                                compare = 1;
                            }
                            else
                            {
                                // Shifts each weekday so the event's own weekday becomes 0 and
                                // later days count upward, wrapping modulo 7. For a weekday taken
                                // from Date with an event on Friday (5), a Sunday punch gives 0-5
                                // = -5, plus 7 = 2, so it sorts after a Saturday punch, which
                                // gives 6-5 = 1.
                                punchDayOfWeekFixedX = punchDayOfWeekFixedX.Value - (int)x.Event.Date.DayOfWeek;
                                if (punchDayOfWeekFixedX < 0)
                                    punchDayOfWeekFixedX += 7;
                                punchDayOfWeekFixedY = punchDayOfWeekFixedY.Value - (int)y.Event.Date.DayOfWeek;
                                if (punchDayOfWeekFixedY < 0)
                                    punchDayOfWeekFixedY += 7;
                                // Equal relative days fall back to the time of day.
                                compare = punchDayOfWeekFixedX.Value.CompareTo(punchDayOfWeekFixedY.Value);
                                if (compare == 0)
                                {
                                    compare = x.PunchDateTime.TimeOfDay.CompareTo(y.PunchDateTime.TimeOfDay);
                                }
                            }
                        }
                    }
                    break;
                case SortOrder.SiCard:
                    // Punches on the same card are kept in Time order.
                    compare = x.CardNumber.CompareTo(y.CardNumber);
                    if (compare == 0)
                    {
                        compare = this.Compare(x, y, SortOrder.Time);
                    }
                    break;
                case SortOrder.StationMemoryOrder:
                    // Punches without a memory slot sort after those with one.
                    if (x.MemorySlot == null && y.MemorySlot == null)
                        compare = 0;
                    else if (x.MemorySlot == null && y.MemorySlot != null)
                        compare = 1;
                    else if (x.MemorySlot != null && y.MemorySlot == null)
                        compare = -1;
                    else
                        compare = x.MemorySlot.Value.CompareTo(y.MemorySlot.Value);
                    break;
            }
            return compare;
        }

        protected override void DrillDown(NonDownloadPunch record)
        {
            // The delete runs only if the user confirms; Search then reruns the query so the grid
            // drops the deleted row.
            this.Application.ShowQuestion(CommonFunctions.FullDeleteQuestion("Delete this punch?" + "\r\n\r\n" + record.ToString()), delegate
            {
                this.SingleDelete(record);
                this.Search();
            }, null);
        }

        /// <summary>
        /// Text appended to the base class's delete-all confirmation.
        /// </summary>
        protected override string ExtraDeleteAllQuestion
        {
            get { return " This does not include downloads."; }
        }

        /// <summary>
        /// Unlinked punches are deleted straight away, each in its own transaction. Linked punches
        /// are grouped by their card's EntryEvent and then deleted together with their
        /// cross-reference. Every transaction adds one Processed or one Failed count to the result;
        /// a failure is recorded and logged, and the loop goes on.
        /// </summary>
        protected override void DoDeleteRecords(ProcessingResultWithCount result, NonDownloadPunch[] records)
        {
            Dictionary<EntryEvent, List<NonDownloadPunch>> matched = new Dictionary<EntryEvent, List<NonDownloadPunch>>();
            foreach (NonDownloadPunch punch in records)
            {
                SiCard siCard = this.GetSiCard(punch);
                if (siCard == null)
                {
                    this.Application.Database.RunTransaction(delegate(DataTransaction transaction)
                    {
                        punch.Delete(transaction, false);
                    }, delegate
                    {
                        result.AddProcessed(ProcessingResultWithCount.CountType.Processed);
                    }, delegate(Exception e)
                    {
                        result.AddProcessed(ProcessingResultWithCount.CountType.Failed);
                        result.AddError(e);
                        this.Application.LogExceptionNonVocal(e);
                    });
                }
                else
                {
                    // Groups the linked punches so each entry event's cards are walked once in the
                    // loop below.
                    if (!matched.ContainsKey(siCard.EntryEvent))
                    {
                        matched.Add(siCard.EntryEvent, new List<NonDownloadPunch>());
                    }
                    matched[siCard.EntryEvent].Add(punch);
                }
            }
            foreach (EntryEvent entryEvent in matched.Keys)
            {
                foreach (SiCard siCard in entryEvent.SiCards)
                {
                    foreach (SiCardNonDownloadPunch punch in siCard.PunchesNonDownload(true))
                    {
                        // Only cross-references whose punch is among the selected records are
                        // removed; any other punches on the same card are left alone.
                        if (matched[entryEvent].Contains(punch.NonDownloadPunch))
                        {
                            this.Application.Database.RunTransaction(delegate(DataTransaction transaction)
                            {
                                // The cross-reference and the punch are deleted inside one
                                // transaction, and together they count as a single processed item.
                                punch.Delete(transaction, false);
                                punch.NonDownloadPunch.Delete(transaction, false);
                            }, delegate
                            {
                                result.AddProcessed(ProcessingResultWithCount.CountType.Processed);
                            }, delegate(Exception e)
                            {
                                result.AddProcessed(ProcessingResultWithCount.CountType.Failed);
                                result.AddError(e);
                                this.Application.LogExceptionNonVocal(e);
                            });
                        }
                    }
                }
            }
        }
    }
}
