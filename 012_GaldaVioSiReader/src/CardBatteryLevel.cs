/*
 * Grades an SIAC card's battery from one punch record, or from a whole download, into Fail, Poor,
 * Medium or Good, and turns that grade into a colour and a message. The per-punch GetBatteryStatus
 * works from the low-battery flag, the software version, the voltage and the battery's age. The
 * download overload picks the read-out punch, runs it through the per-punch check, and downgrades
 * to Fail when too many control punches repeat. A null status means the battery could not be
 * graded; the colour and message helpers handle that case.
 */
using System;
using System.Drawing;

using GaldaVio.Base;
using GaldaVio.Constants;

namespace GaldaVio.Base
{
    public static class CardBatteryLevel
    {
        /// <summary>
        /// Share of repeated control punches above which a download is graded Fail. The test is
        /// strictly greater than, so exactly half does not fail.
        /// </summary>
        private const float MultiplePunchCountFailRatio = 0.5f;
        /// <summary>
        /// Two punches at the same control count as a repeat when the second is at most this long
        /// after the first.
        /// </summary>
        private static TimeSpan MultiplePunchWindow = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Only the first three entries are compared in GetBatteryStatus; a card reporting any of
        /// them fails outright.
        /// </summary>
        private static readonly string[] SiacSoftwareVersions =
            new string[] {
                "3.1", 
                "3.2",
                "4.0", 
                "4.3", 
                "4.5" };

        public enum BatteryStatus
        {
            Fail,
            Poor,
            Medium,
            Good
        }

        /// <summary>
        /// Always two decimals and a volt suffix, so 2.8 becomes "2.80V".
        /// </summary>
        public static string FormatVoltage(double voltage)
        {
            return voltage.ToString("0.00") + "V";
        }

        /// <summary>
        /// Returns false for every punch, so GetBatteryStatus never fails a card on this check.
        /// </summary>
        public static bool ClearCountBad(IPunchData punch)
        {
            //can't check punch count - old cards, old firmware etc
            return false;
        }

        /// <summary>
        /// Checks run in order and the first match wins. Example: 2.80 V with a 3-year-old battery
        /// gives Fail, 2.80 V at 1 year gives Poor, and 2.90 V at 3 years gives Medium. With no
        /// voltage, the result is null unless an earlier check has already failed the card.
        /// </summary>
        public static BatteryStatus? GetBatteryStatus(
            IPunchData punch, Date? dateForBatteryComparison = null)
        {
            if (punch.SiacLowBattery)
            {
                return BatteryStatus.Fail;
            }

            if (ClearCountBad(punch))
            {
                return BatteryStatus.Fail;
            }

            if (punch.SiacSoftwareVersion == CardBatteryLevel.SiacSoftwareVersions[0] ||
                punch.SiacSoftwareVersion == CardBatteryLevel.SiacSoftwareVersions[1] ||
                punch.SiacSoftwareVersion == CardBatteryLevel.SiacSoftwareVersions[2])
            {
                return BatteryStatus.Fail;
            }
            if (punch.SiacVoltage != null)
            {
                if (punch.SiacVoltage < 2.75f)
                {
                    return BatteryStatus.Fail;
                }

                // Stays 0 when no battery date is known, so only the voltage decides.
                int yearsSinceBatteryDate = 0;
                if (punch.SiacBatteryDate != null)
                {
                    // Floors the date difference divided by 365.25, so a difference of 1095 gives
                    // 2.998 and counts as 2 years.
                    yearsSinceBatteryDate =
                        (int)Math.Floor(
                            ((dateForBatteryComparison ?? Date.Today) - punch.SiacBatteryDate.Value)
                                / 365.25);
                }

                // Between 2.75 and 2.85 V the battery is never better than Poor.
                if (punch.SiacVoltage < 2.85f)
                {
                    if (yearsSinceBatteryDate >= 3)
                    {
                        return BatteryStatus.Fail;
                    }
                    else
                    {
                        return BatteryStatus.Poor;
                    }
                }

                if (yearsSinceBatteryDate >= 4)
                {
                    return BatteryStatus.Poor;
                }
                if (yearsSinceBatteryDate >= 3)
                {
                    return BatteryStatus.Medium;
                }
                return BatteryStatus.Good;
            }

            return null;
        }

        /// <summary>
        /// Grading uses the last non-manual read-out punch in AllPunches order. Returns null when
        /// no such punch exists or that punch cannot be graded; the repeat-punch rule only applies
        /// after that.
        /// </summary>
        public static BatteryStatus? GetBatteryStatus(IDownloadData download,
            Date? dateForBatteryComparison = null)
        {
            IPunchData startPunch = null;
            int lastControlCode = -1;
            TimeSpan? lastControlTimeOfDay = null;
            int multiplePunchCount = 0;
            int controlCount = 0;
            foreach (IPunchData punch in download.AllPunches)
            {
                if (punch.PunchStationMode != null)
                {
                    if (punch.PunchStationMode == GaldaVio.Base.StationMode.ReadSiCards &&
                        punch.PunchStatus != PunchDataStatus.Manual)
                    {
                        startPunch = punch;
                    }

                    if (punch.PunchStationMode == GaldaVio.Base.StationMode.Control)
                    {
                        if (punch.ControlCode != null)
                        {
                            TimeSpan? punchTimeOfDay = null;
                            if (punch.PunchDateTime != null)
                            {
                                punchTimeOfDay = punch.PunchDateTime.TimeOfDay12Hr;
                            }

                            // Only consecutive control punches with the same code and both times
                            // known are compared.
                            if (punch.ControlCode == lastControlCode &&
                                punchTimeOfDay.HasValue &&
                                lastControlTimeOfDay.HasValue)
                            {
                                TimeSpan timeSinceLast = punchTimeOfDay.Value - lastControlTimeOfDay.Value;
                                // Example: 11:59:50 then 12:00:10 on the 12-hour clock gives minus
                                // 11:59:40, plus 12 hours, so 20 seconds, which counts as a
                                // repeat.
                                if (timeSinceLast < TimeSpan.Zero)
                                {
                                    // time of day is resolved to a 12-hour window
                                    timeSinceLast = timeSinceLast.Add(TimeSpan.FromHours(12));
                                }
                                if (timeSinceLast <= MultiplePunchWindow)
                                {
                                    multiplePunchCount++;
                                }
                            }

                            // Updated even when the time is null, so a punch without a time breaks
                            // the pairing for the next one.
                            lastControlCode = punch.ControlCode.Value;
                            lastControlTimeOfDay = punchTimeOfDay;
                            controlCount++;
                        }
                    }
                }
            }

            if (startPunch == null)
            {
                return null;
            }
            var baseStatus = GetBatteryStatus(startPunch, dateForBatteryComparison);
            if (baseStatus == null)
            {
                return null;
            }

            // Example: 6 repeats over 10 control punches is 0.6, so Fail. With no control punches,
            // 0f/0f is NaN, the test is false and the base status stands.
            if ((float)multiplePunchCount / (float)controlCount > MultiplePunchCountFailRatio)
            {
                return BatteryStatus.Fail;
            }

            return baseStatus;
        }

        /// <summary>
        /// Null gives black. Fail and any unlisted value fall through to red.
        /// </summary>
        public static Color BatteryStatusColour(BatteryStatus? status)
        {
            if (status == null)
            {
                return Color.Black;
            }
            if (status != null)
            {
                switch (status)
                {
                    case BatteryStatus.Good: return Color.Green;
                    case BatteryStatus.Medium: return Color.Gold;
                    case BatteryStatus.Poor: return Color.Orange;
                    case BatteryStatus.Fail:
                    default: break;
                }
            }

            return Color.Red;
        }

        /// <summary>
        /// Null status returns the label alone. An empty label gets no leading space.
        /// Non-participant messages and Good carry no advice suffix.
        /// </summary>
        public static string BatteryMessage(string cardNumberLabel, BatteryStatus? status, bool participant = false)
        {
            if (status == null)
            {
                return cardNumberLabel;
            }

            string batteryMessageStart = cardNumberLabel;
            if (!string.IsNullOrEmpty(batteryMessageStart))
            {
                batteryMessageStart += " ";
            }
            batteryMessageStart += "SIAC Battery Status: " + CommonFunctions.FormatEnumName(status.ToString());

            if (!participant)
            {
                return batteryMessageStart;
            }

            if (status != null)
            {
                switch (status)
                {
                    case BatteryStatus.Good:
                        break;

                    case BatteryStatus.Medium:
                        return batteryMessageStart + " - Consider exchanging battery";

                    case BatteryStatus.Poor:
                        return batteryMessageStart + " - Exchange battery soon";

                    case BatteryStatus.Fail:
                        return batteryMessageStart + " - Battery needs exchanging";
                }
            }

            return batteryMessageStart;
        }

        /// <summary>
        /// True for exactly the two statuses whose participant messages tell the holder to exchange
        /// the battery soon or now.
        /// </summary>
        public static bool AddBatteryChangeMessage(BatteryStatus status)
        {
            return status == BatteryStatus.Fail || status == BatteryStatus.Poor;
        }
    }
}
