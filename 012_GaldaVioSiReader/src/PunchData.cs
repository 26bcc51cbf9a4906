using System;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiReader;

namespace GaldaVio.Base
{
    /// <summary>
    /// Various information provide by a SIAC card.
    /// </summary>
    public class SiacRadioInfo
    {
        /// <summary>
        /// Creates a new instance of <see cref="SiacRadioInfo"/>.
        /// </summary>
        /// <param name="punchNumber">The radio packet punch number.</param>
        /// <param name="totalPunches">The total counted punches in a radio packet.</param>
        public SiacRadioInfo(int punchNumber, int totalPunches)
        {
            this.punchNumber = punchNumber;
            this.totalPunches = totalPunches;
        }

        /// <summary>
        /// The punch number of the radio packet this punch is from.
        /// </summary>
        public int PunchNumber
        {
            get { return punchNumber; }
        }

        /// <summary>
        /// The total punches in the radio packet used to make up the punchesReceived.
        /// </summary>
        public int TotalPunches
        {
            get { return totalPunches; }
        }

        private int punchNumber;
        private int totalPunches;
    }

    /// <summary>
    /// Various helpers for <see cref="IPunchData"/>.
    /// </summary>
    public static class PunchDataHelper
    {
        /// <summary>
        /// Gets the colour associated with a punch splitter list status.
        /// </summary>
        /// <param name="status">The punch status.</param>
        /// <returns>The colour to use.</returns>
        public static Color StatusColour(this PunchDataStatus status)
        {
            // Any status not listed falls through to the electronic colour, black.
            switch (status)
            {
                default:
                case PunchDataStatus.Electronic:
                    return Color.Black;
                case PunchDataStatus.Deleted:
                    return Color.Gray;
                case PunchDataStatus.Manual:
                    return Color.Magenta;
            }
        }

        /// <summary>
        /// The status's own name. The callers' other names for a status share its value, so
        /// ToString may give any of them; this gives the name of the status itself.
        /// </summary>
        public static string StatusName(PunchDataStatus status)
        {
            switch (status)
            {
                case PunchDataStatus.Electronic: return nameof(PunchDataStatus.Electronic);
                case PunchDataStatus.Deleted: return nameof(PunchDataStatus.Deleted);
                case PunchDataStatus.Manual: return nameof(PunchDataStatus.Manual);
                default: return status.ToString();
            }
        }

        /// <summary>
        /// Gets the colour for split text.
        /// </summary>
        /// <param name="disq">True if the competitor is disqualified.</param>
        /// <param name="punchStatus">The punch status, may be null.</param>
        /// <returns>The colour to use.</returns>
        public static Color SplitTextColour(bool disq, PunchDataStatus? punchStatus)
        {
            // Disqualification overrides the punch status colour.
            if (disq)
            {
                return Color.Red;
            }
            // A punch without a status uses the electronic colour.
            if (!punchStatus.HasValue)
            {
                return Color.Black;
            }
            return StatusColour(punchStatus.Value);
        }

        /// <summary>
        /// A compare function for sorting an IEnumerable{IPunchData} as they would be on a card.
        /// </summary>
        /// <param name="x">One of the objects to compare.</param>
        /// <param name="y">Then other object to compare.</param>
        /// <returns>See IComparer{T} for details.</returns>
        public static int CompareCardOrder(IPunchData x, IPunchData y)
        {
            return DoCompare(x, y, false);
        }

        /// <summary>
        /// A compare function for sorting an IEnumerable{IPunchData} in control order.
        /// </summary>
        /// <param name="x">One of the objects to compare.</param>
        /// <param name="y">Then other object to compare.</param>
        /// <returns>See IComparer{T} for details.</returns>
        public static int CompareControlOrder(IPunchData x, IPunchData y)
        {
            return DoCompare(x, y, true);
        }

        private static int DoCompare(IPunchData x, IPunchData y, bool sortByControlCode)
        {
            int ret = 0;
            // Station-mode ordering only applies when both punches have a mode. Otherwise the
            // comparison falls straight to the card or control order below.
            if (x.PunchStationMode != null && y.PunchStationMode != null)
            {
                ret = StationModeIndexMetric(x.PunchStationMode.Value, x.ControlCode)
                    .CompareTo(StationModeIndexMetric(y.PunchStationMode.Value, y.ControlCode));
            }
            if (ret == 0)
            {
                if (sortByControlCode)
                {
                    // In control order a null control code sorts first. A null memory slot then
                    // sorts last as a tie-break.
                    if (x.ControlCode == null && y.ControlCode == null)
                    {
                        ret = 0;
                    }
                    else if (x.ControlCode != null && y.ControlCode == null)
                    {
                        ret = 1;
                    }
                    else if (x.ControlCode == null && y.ControlCode != null)
                    {
                        ret = -1;
                    }
                    else
                    {
                        ret = x.ControlCode.Value.CompareTo(y.ControlCode.Value);
                    }
                    if (ret == 0)
                    {
                        if (x.MemorySlot == null && y.MemorySlot == null)
                        {
                            ret = 0;
                        }
                        else if (x.MemorySlot == null && y.MemorySlot != null)
                        {
                            ret = 1;
                        }
                        else if (x.MemorySlot != null && y.MemorySlot == null)
                        {
                            ret = -1;
                        }
                        else
                        {
                            ret = x.MemorySlot.Value.CompareTo(y.MemorySlot.Value);
                        }
                    }
                }
                else
                {
                    // Punches with a VisitedOrder sort before those without it.
                    if (x.VisitedOrder != null && y.VisitedOrder == null)
                    {
                        ret = -1;
                    }
                    else if (x.VisitedOrder == null && y.VisitedOrder != null)
                    {
                        ret = 1;
                    }
                    else if (x.VisitedOrder != null && y.VisitedOrder != null)
                    {
                        ret = x.VisitedOrder.Value.CompareTo(y.VisitedOrder.Value);
                    }
                    if (ret == 0)
                    {
                        // For VisitedOrder2 the null case is reversed: a punch without it sorts
                        // first.
                        if (x.VisitedOrder2 != null && y.VisitedOrder2 == null)
                        {
                            ret = 1;
                        }
                        else if (x.VisitedOrder2 == null && y.VisitedOrder2 != null)
                        {
                            ret = -1;
                        }
                        else if (x.VisitedOrder2 != null && y.VisitedOrder2 != null)
                        {
                            ret = x.VisitedOrder2.Value.CompareTo(y.VisitedOrder2.Value);
                        }
                    }
                    if (ret == 0)
                    {
                        // Negated so that a reserve punch sorts before a non-reserve one when
                        // everything else ties (bool orders false before true).
                        ret = -x.Reserve.CompareTo(y.Reserve);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// A rough metric for the ordering of the punches on the card.
        /// </summary>
        /// <param name="mode">The station mode.</param>
        /// <param name="controlCode">The control code, if an SIAC punch.</param>
        /// <returns>The rough ordering.</returns>
        private static int StationModeIndexMetric(StationMode mode, int? controlCode)
        {
            // The values set the rough order on the card, from -1 up to 8. SIAC punches with these
            // particular control codes are slotted between the station modes. Any other SIAC code,
            // a SIAC punch without a code, and any unlisted mode get -1, which places them before
            // Clear.
            switch (mode)
            {
                default:
                    return -1;
                case StationMode.Siac:
                    if (controlCode == null)
                        return -1;
                    else
                    {
                        switch (controlCode.Value)
                        {
                            default:
                                return -1;
                            case 123:
                                return 1;
                            case 124:
                                return 3;
                            case 127:
                                return 7;
                            case 125:
                                return 8;
                        }
                    }
                case StationMode.Clear:
                    return 0;
                case StationMode.Check:
                    return 2;
                case StationMode.Start:
                case StationMode.StartTrigger:
                    return 4;
                case StationMode.Control:
                    return 5;
                case StationMode.Finish:
                case StationMode.FinishTrigger:
                    return 6;
                // ReadSiCards and Printout share rank 7 with one SIAC code, so their order among
                // themselves falls to the later keys.
                case StationMode.ReadSiCards:
                case StationMode.Printout:
                    return 7;
            }
        }

        /// <summary>
        /// A safety grace period of fifteen seconds.
        /// </summary>
        public static readonly TimeSpan SafetyGracePeriod = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Resolves the punch time of a punch.
        /// </summary>
        /// <param name="punchData">The punch data</param>
        /// <param name="config">The configuration read from the control unit when the records were read.</param>
        /// <returns><see cref="PunchData.PunchDateTime"/> converted into a usable time format.</returns>
        public static TimeSpan? ResolvedPunchTimeSpan(IPunchData punchData, IPunchDataConfig config)
        {
            // Public resolution always applies the zeroing rules.
            return ResolvedPunchTimeSpanInternal(punchData, config, true);
        }

        /// <summary>
        /// Resolves the punch time of a punch without the more advanced options, used for start and finish downloads.
        /// </summary>
        /// <param name="punchDateTime">The punch data</param>
        /// <param name="config">The configuration read from the control unit when the records were read.</param>
        /// <returns><see cref="PunchData.PunchDateTime"/> converted into a usable time format.</returns>
        public static TimeSpan ResolvedPunchTimeSpanBasic(PunchDateTime punchDateTime, IPunchDataConfig config)
        {
            // Basic resolution treats the time as non-download. There is no AdjustPunchTime, no
            // rollover counting and no zeroing. On Rolling12 this needs Day or Date.
            TimeSpan ret = ResolvedPunchDateTime(punchDateTime, config, false);
            ret = ResolvePunchTimeSpanAllowForEarliestPunch(config, false, ret);

            return ret;
        }

        /// <summary>
        /// Common logic to convert between PunchDateTime to TimeSpan.
        /// </summary>
        /// <param name="punchDateTime">The current punch time being processed.</param>
        /// <param name="config">The event configuration.</param>
        /// <param name="isDownloadPunch">True if isDownloadPunch punch, False for start/finish numbers.</param>
        /// <returns>Converted time since start of event in event days.</returns>
        private static TimeSpan ResolvedPunchDateTime(PunchDateTime punchDateTime, IPunchDataConfig config, bool isDownloadPunch)
        {
            // Every resolving path goes through here, so infinite events always throw.
            if (config.MaxDuration == MaxDuration.Infinite)
            {
                throw new ApplicationException("Cannot get punch time span for infinite events.");
            }
            // A 12-hour-only resolution has no AM/PM or day information, so it is accepted only on
            // 12-hour and Rolling12 events.
            if (config.MaxDuration != MaxDuration.Hour12 && config.MaxDuration != MaxDuration.Rolling12 && punchDateTime.Resolution == PunchDataResolution.TwelveHr)
            {
                throw new ApplicationException("Cannot use Card 5's on events greater than 12 hours.");
            }

            TimeSpan ret = punchDateTime.TimeOfDay;
            if (config.MaxDuration == MaxDuration.Hour12 ||
                (config.MaxDuration == MaxDuration.Rolling12 && isDownloadPunch))
            {
                // Ensure punch time earlier in the day appears as earlier than PM punches
                if (ret >= TimeSpan.FromHours(12))
                {
                    ret = ret.Subtract(TimeSpan.FromHours(12));
                }
            }
            // Rolling12 punches that are not from a download go through weekday arithmetic, so
            // they need Day or Date. The later correction then uses 24-hour steps for them.
            if (config.MaxDuration == MaxDuration.Week ||
                config.MaxDuration == MaxDuration.Hour72 ||
                (config.MaxDuration == MaxDuration.Rolling12 && !isDownloadPunch))
            {
                DayOfWeek day;
                if (punchDateTime.Day != null)
                {
                    day = punchDateTime.Day.Value;
                }
                else if (punchDateTime.Date != null)
                {
                    day = punchDateTime.Date.Value.DayOfWeek;
                }
                else
                {
                    throw new ApplicationException("Punch does not have day or date when expected. The usual cause is accessing a download punch as if not from download when on Rolling 12.");
                }

                // The amount added on here is the number of days from the event start to the punch
                int daysFromStart = (int)day - (int)config.Date.DayOfWeek;
                // Example: event on Friday (5), punch on Monday (1) gives 1 - 5 = -4, plus 7 = 3
                // days. A 10:00 punch becomes 3 days 10:00. A punch on the event's weekday gets 0
                // days, never 7.
                if (daysFromStart < 0)
                {
                    daysFromStart += 7; // Advance into next week
                }
                ret = ret.Add(TimeSpan.FromDays(daysFromStart));
            }
            return ret;
        }

        /// <summary>
        /// Adds 1 day to times that would otherwise be before the earliest punch (and hence interpreted erroneously).
        /// </summary>
        /// <param name="config">Event configuration.</param>
        /// <param name="isDownloadPunch">True for download punches, False for start/finish punches.</param>
        /// <param name="input">The time to work with.</param>
        /// <returns>Corrected time.</returns>
        private static TimeSpan ResolvePunchTimeSpanAllowForEarliestPunch(IPunchDataConfig config, bool isDownloadPunch, TimeSpan input)
        {
            TimeSpan ret = input;
            // Adds whole 12- or 24-hour periods until the time is not before the earliest punch
            // time. Several periods are added when the gap is larger than one. Example: earliest
            // 09:00 on a 12-hour event turns 02:30 into 14:30.
            if (config.MaxDuration == MaxDuration.Hour12 || (config.MaxDuration == MaxDuration.Rolling12 && isDownloadPunch))
            {
                while (ret < PunchDataConfigHelper.EarliestPunchTimeCorrectedForDuration(config, isDownloadPunch))
                {
                    ret = ret.Add(TimeSpan.FromHours(12));
                }
            }
            else
            {
                while (ret < PunchDataConfigHelper.EarliestPunchTimeCorrectedForDuration(config, isDownloadPunch))
                {
                    ret = ret.Add(TimeSpan.FromHours(24));
                }
            }
            return ret;
        }

        /// <summary>
        /// Resolves the punch time of a punch. 
        /// </summary>
        /// <param name="punchData">Punch data to resolve.</param>
        /// <param name="config">Event configuration.</param>
        /// <param name="zeroTimes">
        /// When true any missing punches that are set to zero because of safety rules will fail outside of the control time.
        /// When false, no zeroing will be performed.
        /// </param>
        /// <returns>The resolved time, or null if the punch has no time.</returns>
        private static TimeSpan? ResolvedPunchTimeSpanInternal(IPunchData punchData, IPunchDataConfig config, bool zeroTimes)
        {
            if (punchData.PunchDateTime == null)
            {
                return null;
            }

            // Download status decides the Rolling12 handling and the earliest-punch correction, so
            // DownloadData must be set before resolving.
            TimeSpan ret = ResolvedPunchDateTime(punchData.PunchDateTime, config, punchData.DownloadData != null);
            // AdjustPunchTime runs before the earliest-punch correction and before any rollover is
            // added.
            ret = config.AdjustPunchTime(ret, punchData);
            ret = ResolvePunchTimeSpanAllowForEarliestPunch(config, punchData.DownloadData != null, ret);
            if (config.MaxDuration == MaxDuration.Rolling12 && punchData.DownloadData != null)
            {
                // Determine which punch was the lowest, and thus should be the 12mod0 one.
                TimeSpan lowestSoFar = TimeSpan.Zero;
                int differenceLowestSoFar = 0;
                // Walks the card's punches in AllPunches order up to this punch. Deleted, Clear
                // and Check punches are skipped. Each time a punch's 12-hour time is lower than
                // the previous counted punch, one 12-hour rollover is counted. The first
                // comparison is against zero, so the first punch never counts.
                foreach (IPunchData punchCompare in punchData.DownloadData.AllPunches)
                {
                    // Only compare the proper punches.
                    if (punchCompare.PunchStatus == PunchDataStatus.Deleted ||
                        (punchCompare.PunchStationMode != null && punchCompare.PunchStationMode.Value == StationMode.Clear) ||
                        (punchCompare.PunchStationMode != null && punchCompare.PunchStationMode.Value == StationMode.Check))
                    {
                        continue;
                    }

                    if (punchCompare.PunchDateTime != null)
                    {
                        // TimeOfDay12Hr is lifted by 12 hours until it is not before the earliest
                        // punch time, matching the correction applied to ret above.
                        TimeSpan thisOne = punchCompare.PunchDateTime.TimeOfDay12Hr;
                        while (thisOne < PunchDataConfigHelper.EarliestPunchTimeCorrectedForDuration(config, punchData.DownloadData != null))
                        {
                            thisOne = thisOne.Add(TimeSpan.FromHours(12));
                        }
                        // Example: punches at 11:00, 01:30 and 03:00 on the 12-hour clock give one
                        // drop (11:00 to 01:30). So both the 01:30 and the 03:00 punches get 12
                        // hours added.
                        if (thisOne < lowestSoFar)
                        {
                            differenceLowestSoFar++;
                        }
                        lowestSoFar = thisOne;
                    }
                    if (punchCompare == punchData)
                    {
                        // Adds the rollovers counted up to and including this punch, then stops,
                        // so later punches do not affect it.
                        ret += TimeSpan.FromHours(12 * differenceLowestSoFar);
                        break;
                    }
                }
            }
            else if (config.MaxDuration == MaxDuration.RollingWeek)
            {
                // RollingWeek adds the raw DayOfWeek value (Sunday = 0), not days relative to the
                // event date. If Day is absent, Date must be present, or Nullable.Value throws.
                int daysFromStart;
                if (punchData.PunchDateTime.Day != null)
                {
                    daysFromStart = (int)punchData.PunchDateTime.Day.Value;
                }
                else
                {
                    daysFromStart = (int)punchData.PunchDateTime.Date.Value.DayOfWeek;
                }
                ret += TimeSpan.FromDays(daysFromStart);
                if (punchData.DownloadData != null)
                {
                    int lowestSoFar = 0;
                    int weeksForward = 0;
                    // Same rollover idea as Rolling12, counted in days: each drop in day-of-week
                    // from the previous counted punch adds one week. Check punches are counted
                    // here, unlike in the Rolling12 loop. Example: Saturday (6) then Monday (1)
                    // gives Monday 1 + 7 = 8 days.
                    foreach (IPunchData punchCompare in punchData.DownloadData.AllPunches)
                    {
                        if (punchCompare.PunchStatus == PunchDataStatus.Deleted ||
                            (punchCompare.PunchStationMode != null && punchCompare.PunchStationMode.Value == StationMode.Clear))
                        {
                            continue;
                        }
                        if (punchCompare.PunchDateTime != null)
                        {
                            int thisOne;
                            if (punchCompare.PunchDateTime.Day != null)
                            {
                                thisOne = (int)punchCompare.PunchDateTime.Day.Value;
                            }
                            else
                            {
                                thisOne = (int)punchCompare.PunchDateTime.Date.Value.DayOfWeek;
                            }
                            if (thisOne < lowestSoFar)
                            {
                                weeksForward++;
                            }
                            lowestSoFar = thisOne;
                        }
                        if (punchCompare == punchData)
                        {
                            ret += TimeSpan.FromDays(7 * weeksForward);
                            break;
                        }
                    }
                }
            }
            // End of RollingWeek logic.
            ret = TimeFunctions.FloorToLevelRequired(ret, config.TimeFormatPunchData);
            // Manual punches are never zeroed. Deleted punches are still subject to the rules
            // below.
            if (zeroTimes && punchData.PunchStatus != PunchDataStatus.Manual)
            {
                if (punchData.DownloadData == null)
                {
                    // Non-download punches are rebuilt as an absolute DateTime and zeroed when
                    // outside the configured window. With neither Date nor Day, time stays null
                    // and the punch is kept.
                    DateTime? time = null;
                    if (punchData.PunchDateTime.Date != null)
                    {
                        time = punchData.PunchDateTime.Date.Value + punchData.PunchDateTime.TimeOfDay;
                    }
                    else if (punchData.PunchDateTime.Day != null)
                    {
                        // A Day-only punch is placed on the first date on or after the event date
                        // with that weekday, which is 0 to 6 days later.
                        time = config.Date.ToDateTime();
                        while (((DateTime)time).DayOfWeek != punchData.PunchDateTime.Day.Value)
                        {
                            time = time + TimeSpan.FromDays(1);
                        }
                        time = time + punchData.PunchDateTime.TimeOfDay;
                    }
                    // The window bounds are computed for a non-download punch, since DownloadData
                    // is null in this branch.
                    if (time != null && (((DateTime)time) < PunchDataConfigHelper.StartOfWindow(config, punchData.DownloadData != null) ||
                                         ((DateTime)time) > PunchDataConfigHelper.EndOfWindow(config, punchData.DownloadData != null)))
                    {
                        ret = TimeSpan.Zero;
                    }
                }
                else if (IsRDOPunch(punchData))
                {
                    // RDO punches are only clamped when they carry a full Date. Day-only RDO
                    // punches, and RollingWeek events, keep their resolved time.
                    if (config.MaxDuration != MaxDuration.RollingWeek &&
                        punchData.PunchDateTime != null)
                    {
                        if (punchData.PunchDateTime.Date != null)
                        {
                            DateTime endOfWindow = PunchDataConfigHelper.EndOfWindow(config, true);
                            if ((punchData.PunchDateTime.Date.Value + punchData.PunchDateTime.TimeOfDay) > endOfWindow)
                            {
                                // All RDO punches after the control time end up what the control time is,
                                // since that's the most important bit.
                                ret = endOfWindow - config.Date;
                            }
                        }
                    }
                }
                else if (ret != TimeSpan.Zero)
                {
                    bool zero = false;
                    if (config.MaxDuration != MaxDuration.RollingWeek)
                    {
                        // Determine the control time
                        TimeSpan? controlTime = null;
                        // The control time comes from the first non-deleted RDO punch. That punch
                        // takes the IsRDOPunch branch, so ResolvedPunchTimeSpan does not come back
                        // into this loop for it. Without an RDO punch nothing is zeroed by this
                        // rule.
                        foreach (IPunchData punchStop in punchData.DownloadData.AllPunches)
                        {
                            if (IsRDOPunch(punchStop) && punchStop.PunchStatus != PunchDataStatus.Deleted)
                            {
                                controlTime = ResolvedPunchTimeSpan(punchStop, config);
                                break;
                            }
                        }
                        if (controlTime != null)
                        {
                            // Work out whether this is after the control time originally or whether it's a previous punch being incorrectly folded out.
                            bool controlTimeFound = false;
                            bool foundBefore = false;
                            // Finds the first non-manual, non-RDO punch in AllPunches order whose
                            // resolved time is at or before the control time. controlTimeFound is
                            // set only if this punch is passed before that point. The time check
                            // runs before the identity check, so a punch that is itself at or
                            // before the control time leaves controlTimeFound false and keeps its
                            // time.
                            foreach (IPunchData punchCheck in punchData.DownloadData.AllPunches)
                            {
                                if (punchCheck.PunchStatus == PunchDataStatus.Manual)
                                {
                                    continue;
                                }
                                if (IsRDOPunch(punchCheck))
                                {
                                    continue;
                                }

                                // zeroTimes is false here so that resolving the other punches does
                                // not re-enter this zeroing block for each of them.
                                TimeSpan? resolved = ResolvedPunchTimeSpanInternal(punchCheck, config, false);
                                if (resolved != null && resolved.Value <= controlTime.Value)
                                {
                                    foundBefore = true;
                                    break;
                                }

                                if (punchCheck == punchData)
                                {
                                    controlTimeFound = true;
                                }
                            }
                            // When foundBefore is set, zero becomes true even if this punch's time
                            // is kept. That skips the Clear/Check/Start check below.
                            if (foundBefore)
                            {
                                zero = true;
                                if (controlTimeFound)
                                {
                                    // Zero control time punches before control times.
                                    ret = TimeSpan.Zero;
                                }
                            }
                        }
                    }
                    if (!zero)
                    {
                        // Clear, Check and Start punches are zeroed when they resolve later than
                        // any Control punch on the same card. Other modes and a null mode are left
                        // unchanged.
                        switch (punchData.PunchStationMode)
                        {
                            case StationMode.Clear:
                            case StationMode.Check:
                            case StationMode.Start:
                                foreach (IPunchData punchStop in punchData.DownloadData.AllPunches)
                                {
                                    if (punchStop.PunchStationMode != null && punchStop.PunchStationMode.Value == StationMode.Control)
                                    {
                                        // Uses the zeroing resolver. A Control punch cannot reach
                                        // this switch, so this does not recurse back into the same
                                        // case.
                                        TimeSpan? resolved = ResolvedPunchTimeSpan(punchStop, config);
                                        if (resolved != null && ret > resolved.Value)
                                        {
                                            ret = TimeSpan.Zero;
                                            break;
                                        }
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// True if punchData is from a SIAC Start/Finish.
        /// </summary>
        /// <param name="punchData">The punch to test.</param>
        /// <returns>True if a start/finish punch, false otherwise.</returns>
        public static bool IsRDOPunch(IPunchData punchData)
        {
            if (punchData.PunchStationMode != null)
            {
                return punchData.PunchStationMode.Value == StationMode.ReadSiCards ||
                       punchData.PunchStationMode.Value == StationMode.Printout;
            }
            return false;
        }

		/// <summary>
		/// Provides a human-readable interpretation of the punch.
		/// </summary>
		/// <param name="punchData">The punch to convert.</param>
		/// <returns>A human-readable interpretation of the punch.</returns>
		public static string ToString(IPunchData punchData)
		{
			 string ret = "";
			
			 // The trigger card number is left out of the text.
			 if (punchData.CardNumber != CardNumber.TriggerCardNumber.AsInt)
			 {
				  ret += punchData.CardNumber.ToString() + " ";
			 }
			 // A null mode shows as the control code. A null control code adds nothing, because a
			 // null Nullable formats as an empty string.
			 if (punchData.PunchStationMode == null || punchData.PunchStationMode.Value == StationMode.Control)
			 {
				  ret += punchData.ControlCode.ToString();
			 }
			 else
			 {
				  ret += StationModeConstants.GetStationModeName(punchData.PunchStationMode.Value);
			 }
			 if (punchData.PunchDateTime != null)
			 {
				  ret += " " + punchData.PunchDateTime.ToString();
			 }
			 if (punchData.ErrorCode != null)
			 {
				  ret += " Err" + punchData.ErrorCode;
			 }
			 // Only non-electronic statuses are written out, in brackets.
			 if (punchData.PunchStatus != PunchDataStatus.Electronic)
			 {
				  ret += " (" + StatusName(punchData.PunchStatus) + ")";
			 }
			
			 return ret;
		}
		
        /// <summary>
        /// Copies the punch fields listed below. DownloadData, TotalPunches and SiacStatusPunch are
        /// not copied, so the target keeps its own values for them.
        /// </summary>
        public static void CopyPunch(IPunchData punchFrom, IPunchData punchTo)
        {
            punchTo.CardNumber = punchFrom.CardNumber;
            punchTo.ControlCode = punchFrom.ControlCode;
            punchTo.PunchDateTime = punchFrom.PunchDateTime;
            punchTo.ErrorCode = punchFrom.ErrorCode;
            punchTo.SerialNumber = punchFrom.SerialNumber;
            punchTo.VisitedOrder = punchFrom.VisitedOrder;
            punchTo.VisitedOrder2 = punchFrom.VisitedOrder2;
            punchTo.PunchStationMode = punchFrom.PunchStationMode;
            punchTo.PunchStatus = punchFrom.PunchStatus;
            punchTo.MemorySlot = punchFrom.MemorySlot;
            punchTo.Reserve = punchFrom.Reserve;
            punchTo.SiacVoltage = punchFrom.SiacVoltage;
            punchTo.SiacLowBattery = punchFrom.SiacLowBattery;
            punchTo.SiacHardwareVersion = punchFrom.SiacHardwareVersion;
            punchTo.SiacSoftwareVersion = punchFrom.SiacSoftwareVersion;
            punchTo.SiacBatteryDate = punchFrom.SiacBatteryDate;
            punchTo.SiacClearCount = punchFrom.SiacClearCount;
        }

        /// <summary>
        /// Returns a Control Code/Station Mode pair from a piece of punch data.
        /// </summary>
        /// <param name="punchData">Punch data.</param>
        /// <returns>StationConfigCourse or null if the punch data fields are null.</returns>
        public static StationConfigCourse GetStationConfigCourse(IPunchData punchData)
        {
            // Prefers the mode and code pair, then mode alone, then code alone. Returns null when
            // both are null.
            if (punchData.PunchStationMode != null && punchData.ControlCode != null)
            {
                return new StationConfigCourse(punchData.PunchStationMode.Value, punchData.ControlCode.Value);
            }
            if (punchData.PunchStationMode != null)
            {
                return new StationConfigCourse(punchData.PunchStationMode.Value);
            }
            if (punchData.ControlCode != null)
            {
                return new StationConfigCourse(punchData.ControlCode.Value);
            }
            return null;
        }
    }

    /// <summary>
    /// Holds one punch record. Fields not set by the chosen constructor keep their defaults (null,
    /// false, or the first enum value).
    /// </summary>
    public class PunchData : IPunchData
    {
        /// <summary>
        /// Creates a new instance of <see cref="PunchData"/>.
        /// </summary>
        public PunchData() { }

        /// <summary>
        /// Creates a new instance of <see cref="PunchData"/>.
        /// </summary>
        /// <param name="cardNumber"><see cref="CardNumber"/></param>
        /// <param name="punchTime"><see cref="PunchDateTime"/></param>
        public PunchData(int cardNumber, PunchDateTime punchTime)
        {
            this.cardNumber = cardNumber;
            this.punchDateTime = punchTime;
        }

        /// <summary>
        /// Creates a new instance of <see cref="PunchData"/>.
        /// </summary>
        /// <param name="cardNumber"><see cref="CardNumber"/></param>
        /// <param name="punchTime"><see cref="PunchDateTime"/></param>
        /// <param name="controlCode"><see cref="ControlCode"/></param>
        /// <param name="config"><see cref="SerialNumber"/><see cref="PunchStationMode"/></param>
        public PunchData(int cardNumber, PunchDateTime punchTime, int controlCode, ConfigBase config)
        {
            this.cardNumber = cardNumber;
            this.punchDateTime = punchTime;
            this.controlCode = controlCode;
            // With a null config, the serial number and station mode stay null. The mode is only
            // taken when the config is a StationConfigBase.
            if (config != null)
            {
                serialNumber = config.SerialNumber;
                if (config is StationConfigBase)
                {
                    punchStationMode = (config as StationConfigBase).StationMode.StationMode;
                }
            }
        }

        /// <summary>
        /// Creates a new instance of <see cref="PunchData"/>.
        /// </summary>
        /// <param name="cardNumber"><see cref="CardNumber"/></param>
        /// <param name="punchTime"><see cref="PunchDateTime"/></param>
        /// <param name="controlCode"><see cref="ControlCode"/></param>
        /// <param name="config"><see cref="SerialNumber"/><see cref="PunchStationMode"/></param>
        /// <param name="memorySlot">The memory slot of the control unit that the punch was pulled from.</param>
        public PunchData(int cardNumber, PunchDateTime punchTime, int controlCode, ConfigBase config, int memorySlot)
        {
            this.cardNumber = cardNumber;
            this.punchDateTime = punchTime;
            this.controlCode = controlCode;
            this.memorySlot = memorySlot;
            if (config != null)
            {
                serialNumber = config.SerialNumber;
                if (config is StationConfigBase)
                {
                    punchStationMode = (config as StationConfigBase).StationMode.StationMode;
                }
            }
        }

        /// <summary>
        /// Creates a new instance of <see cref="PunchData"/>.
        /// </summary>
        /// <param name="cardNumber"><see cref="CardNumber"/></param>
        /// <param name="punchTime"><see cref="PunchDateTime"/></param>
        /// <param name="stationMode"><see cref="PunchStationMode"/></param>
        public PunchData(int cardNumber, PunchDateTime punchTime, StationMode? stationMode)
        {
            this.cardNumber = cardNumber;
            this.punchDateTime = punchTime;
            this.punchStationMode = stationMode;
        }

        /// <summary>
        /// Creates a new instance of <see cref="PunchData"/>.
        /// </summary>
        /// <param name="cardNumber"><see cref="CardNumber"/></param>
        /// <param name="punchTime"><see cref="PunchDateTime"/></param>
        /// <param name="controlCode"><see cref="ControlCode"/></param>
        /// <param name="stationMode"><see cref="PunchStationMode"/></param>
        public PunchData(int cardNumber, PunchDateTime punchTime, int? controlCode, StationMode? stationMode = null)
        {
            this.cardNumber = cardNumber;
            this.punchDateTime = punchTime;
            this.controlCode = controlCode;
            this.punchStationMode = stationMode;
        }

        /// <summary>
        /// Creates a new instance of <see cref="PunchData"/>.
        /// </summary>
        /// <param name="cardNumber"><see cref="CardNumber"/></param>
        /// <param name="punchTime"><see cref="PunchDateTime"/></param>
        /// <param name="controlCode"><see cref="ControlCode"/></param>
        /// <param name="stationMode"><see cref="PunchStationMode"/></param>
        /// <param name="visitedOrder"><see cref="VisitedOrder"/></param>
        public PunchData(int cardNumber, PunchDateTime punchTime, int? controlCode, StationMode? stationMode, int visitedOrder)
        {
            this.cardNumber = cardNumber;
            this.punchDateTime = punchTime;
            this.controlCode = controlCode;
            this.punchStationMode = stationMode;
            this.visitedOrder = visitedOrder;
        }

        public PunchData(int cardNumber, PunchDateTime punchTime, int? controlCode, StationMode? stationMode, int visitedOrder, int? serialNumber)
        {
            // This constructor sets its values through the properties rather than the fields.
            CardNumber = cardNumber;
            PunchDateTime = punchTime;
            ControlCode = controlCode;
            PunchStationMode = stationMode;
            VisitedOrder = visitedOrder;
            SerialNumber = serialNumber;
        }

        /// <summary>
        /// Creates a new instance of <see cref="PunchData"/>.
        /// </summary>
        /// <param name="cardNumber"><see cref="CardNumber"/></param>
        /// <param name="punchTime"><see cref="PunchDateTime"/></param>
        /// <param name="controlCode"><see cref="ControlCode"/></param>
        /// <param name="stationMode"><see cref="PunchStationMode"/></param>
        /// <param name="siacRadioInfo">Information about the radio packet the punch was obtained from.</param>
        public PunchData(int cardNumber, PunchDateTime punchTime, int? controlCode, StationMode? stationMode, SiacRadioInfo siacRadioInfo)
        {
            this.cardNumber = cardNumber;
            this.punchDateTime = punchTime;
            this.controlCode = controlCode;
            this.punchStationMode = stationMode;
            // The radio packet punch number is stored as VisitedOrder, so it drives card ordering.
            // siacRadioInfo must not be null here.
            this.visitedOrder = siacRadioInfo.PunchNumber;
            this.totalPunches = siacRadioInfo.TotalPunches;
        }

        /// <summary>
        /// Creates a new instance of <see cref="PunchData"/>.
        /// </summary>
        /// <param name="cardNumber"><see cref="CardNumber"/></param>
        /// <param name="status">Status information.</param>
        /// <param name="siacRadioInfo">Radio information.</param>
        public PunchData(int cardNumber, SiacStatusPunches status, SiacRadioInfo siacRadioInfo)
        {
            this.cardNumber = cardNumber;
            this.siacStatusPunch = status;
            // Unlike the constructor above, a null siacRadioInfo is allowed here and leaves
            // VisitedOrder and TotalPunches null.
            if (siacRadioInfo != null)
            {
                this.visitedOrder = siacRadioInfo.PunchNumber;
                this.totalPunches = siacRadioInfo.TotalPunches;
            }
        }

        /// <summary>
        /// Creates a new instance of <see cref="PunchData"/>.
        /// </summary>
        /// <param name="cardNumber"><see cref="CardNumber"/></param>
        /// <param name="punchTime"><see cref="PunchDateTime"/></param>
        /// <param name="config"><see cref="ControlCode"/><see cref="SerialNumber"/><see cref="PunchStationMode"/></param>
        /// <param name="memorySlot">The memory slot of the control unit that the punch was pulled from.</param>
        /// <param name="errorCode"><see cref="ErrorCode"/></param>
        public PunchData(int cardNumber, PunchDateTime punchTime, StationConfigBase config, int memorySlot, string errorCode)
        {
            Init(cardNumber, punchTime, config, memorySlot, errorCode);
        }

        /// <summary>
        /// config must not be null. The control code, station mode and serial number are all read
        /// from it.
        /// </summary>
        private void Init(int cardNumber, PunchDateTime punchTime, StationConfigBase config, int memorySlot, string errorCode)
        {
            this.cardNumber = cardNumber;
            this.punchDateTime = punchTime;
            controlCode = config.ControlCode;
            punchStationMode = config.StationMode.StationMode;
            serialNumber = config.SerialNumber;
            this.memorySlot = memorySlot;
            this.errorCode = errorCode;
        }

        public int CardNumber
        {
            get { return cardNumber; }
            set { cardNumber = value; }
        }

        public int? ControlCode
        {
            get { return controlCode; }
            set { controlCode = value; }
        }

        public PunchDateTime PunchDateTime
        {
            get { return punchDateTime; }
            set { punchDateTime = value; }
        }

        public string ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; }
        }

        public int? SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }

        public int? VisitedOrder
        {
            get { return visitedOrder; }
            set { visitedOrder = value; }
        }

        public int? VisitedOrder2
        {
            get { return visitedOrder2; }
            set { visitedOrder2 = value; }
        }

        public StationMode? PunchStationMode
        {
            get { return punchStationMode; }
            set { punchStationMode = value; }
        }

        public PunchDataStatus PunchStatus
        {
            get { return punchStatus; }
            set { punchStatus = value; }
        }

        public int? MemorySlot
        {
            get { return memorySlot; }
            set { memorySlot = value; }
        }

        public bool Reserve
        {
            get { return reserve; }
            set { reserve = value; }
        }

        public IDownloadData DownloadData
        {
            get { return downloadData; }
            set { downloadData = value; }
        }

        public int? TotalPunches
        {
            get { return totalPunches; }
            set { totalPunches = value; }
        }

        /// <summary>
        /// A beacon check's reception: the punch number of its radio packet out of the punches that packet counted.
        /// </summary>
        public string SignalStrength
        {
            get { return visitedOrder + " / " + totalPunches; }
        }

        public SiacStatusPunches SiacStatusPunch
        {
            get { return siacStatusPunch; }
            set { siacStatusPunch = value; }
        }

        public double? SiacVoltage
        {
            get { return this.siacVoltage; }
            set { this.siacVoltage = value; }
        }

        public bool SiacLowBattery
        {
            get { return this.siacLowBattery; }
            set { this.siacLowBattery = value; }
        }

        public string SiacHardwareVersion
        {
            get { return this.siacHardwareVersion; }
            set { this.siacHardwareVersion = value; }
        }

        public string SiacSoftwareVersion
        {
            get { return this.siacSoftwareVersion; }
            set { this.siacSoftwareVersion = value; }
        }

        public Date? SiacBatteryDate
        {
            get { return this.siacBatteryDate; }
            set { this.siacBatteryDate = value; }
        }

        public int? SiacClearCount
        {
            get { return this.siacClearCount; }
            set { this.siacClearCount = value; }
        }

        public override string ToString()
        {
            return PunchDataHelper.ToString(this);
        }

        private int cardNumber;
        private int? controlCode;
        private PunchDateTime punchDateTime;
        private string errorCode;
        private int? serialNumber;
        private int? visitedOrder;
        private int? visitedOrder2;
        private StationMode? punchStationMode;
        private PunchDataStatus punchStatus;
        private int? memorySlot;
        private bool reserve;
        private IDownloadData downloadData;
        private int? totalPunches;
        private SiacStatusPunches siacStatusPunch;
        private double? siacVoltage;
        private bool siacLowBattery;
        private string siacHardwareVersion;
        private string siacSoftwareVersion;
        private Date? siacBatteryDate;
        private int? siacClearCount;
    }
}
