/*
 * Holds a header of integer fields and a date, plus a list of position items, and renders them as
 * a plain-text report. ToString writes one line per header value, with the integers as eight-digit
 * hex. It then writes one tab-separated line per item, or a placeholder when there are no items.
 * The fields are public and set directly, so nothing needs to be called in any order.
 */
using System.Collections.Generic;
using System.Text;

namespace GaldaVio
{
    public sealed class RunnerPositionItemList
    {
        public List<RunnerPositionItem> Items { get; set; }

        public int Node;
        public int CurrentSequenceCounter;
        public int PrevMemAddress;
        public int CurrMemAddress;
        public int DiffMin;
        public int DiffMax;

        public System.DateTime DateStamp;

        public override string ToString()
        {
            var   sb = new StringBuilder();
            sb.AppendLine("SI-Runner package");
            // X8 pads to eight uppercase hex digits, and a negative int prints its
            // two's-complement bits, e.g. -1 gives FFFFFFFF.
            sb.AppendLine(string.Format("Node id: 0x{0:X8}", Node));
            // Only the date part is printed, so the time of day is dropped.
            sb.AppendLine(string.Format("Date: {0:yyyy-MM-dd}", DateStamp));
            sb.AppendLine(string.Format("Current sequence: 0x{0:X8}", CurrentSequenceCounter));
            sb.AppendLine(string.Format("Previous memory address: 0x{0:X8}", PrevMemAddress));
            sb.AppendLine(string.Format("Present memory address: 0x{0:X8}", CurrMemAddress));
            sb.AppendLine(string.Format("Difference minimum: 0x{0:X8}", DiffMin));
            sb.AppendLine(string.Format("Difference maximum: 0x{0:X8}", DiffMax));
            sb.AppendLine();

            // A null or empty list returns early with the placeholder, so the loop below never
            // runs on null.
            if (Items == null || Items.Count < 1) {
                sb.AppendLine("(no positions)");
                return sb.ToString();
            }

            foreach (var it in Items) {
                // Only hours, minutes and whole seconds of the timestamp are shown. The "#.000000"
                // format keeps six decimals but drops a leading zero, e.g. 0.5 prints as .500000.
                sb.AppendLine(string.Format("{0:X8}\t{1:00}:{2:00}:{3:00}\t{4:#.000000}\t{5:#.000000}\t{6:X8}\t{7:X8}\t{8:X8}",
                        it.Sequence,
                        it.TimeStampUtc.Hours,
                        it.TimeStampUtc.Minutes,
                        it.TimeStampUtc.Seconds,
                        it.Latitude,
                        it.Longitude,
                        it.DateTimeRaw,
                        it.LatitudeRaw,
                        it.LongitudeRaw
                        ));
            }

            return sb.ToString();
        }
    }

}
