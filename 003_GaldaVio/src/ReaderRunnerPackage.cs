namespace GaldaVio
{
    using System.Collections.Generic;
    using System;
    using System.Device.Location;
    using System.Text;

    /// <summary>
    /// Plain data records for one runner session package. A session holds start, lap and finish
    /// position records; a position may carry a lap record; and lap and session both hold segment
    /// statistics. Each ToString renders a multi-line text dump, and the nested records print their
    /// own lines inside their parent's output.
    /// </summary>
    public sealed class RunnerPositionItem
    {
        /// <summary>
        /// These four raw fields are kept apart from Coordinate. HasPosition and ToString read only
        /// Coordinate.
        /// </summary>
        public int LatitudeRaw;

        public int LongitudeRaw;

        public int AltitudeRaw;

        public int HdopRaw;

        public string GpsStat1;

        public string GpsStat2;

        public GeoCoordinate Coordinate;

        public TimeSpan TimeStamp;

        public RunnerLapItem LapItem;

        public bool HasPosition => (Coordinate != null);

        public bool HasLapTime => (LapItem != null && LapItem.IsMissingOrEmpty == false);

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(HasLapTime ? LapItem.ToString() : "LAP : (empty)");
            // The inner Format fills in the coordinates first, and its result becomes part of the
            // outer format string, which then fills in the time. "##.#######" prints no leading
            // zero, so a latitude of 0.5 shows as ".5". hdop is printed from HorizontalAccuracy.
            sb.AppendLine(HasPosition ? string.Format("      Position: Time {0:00}:{1:00}:{2:00}.{3:000} :: " + string.Format("Lat: {0:##.#######} :: Lon: {1:##.#######} :: Alt: {2:##.#######} :: hdop: {3:#.#######}", Coordinate.Latitude, Coordinate.Longitude, Coordinate.Altitude, Coordinate.HorizontalAccuracy), TimeStamp.Hours, TimeStamp.Minutes, TimeStamp.Seconds, TimeStamp.Milliseconds) : "      Position: (empty)");

            if (string.IsNullOrEmpty(GpsStat1) == false)
            {
                sb.AppendLine("      Position: GPS stat: " + (GpsStat1 ?? string.Empty));
            }

            if (string.IsNullOrEmpty(GpsStat2) == false)
            {
                sb.AppendLine("      Position: GLO stat: " + (GpsStat2 ?? string.Empty));
            }

            return sb.ToString();
        }
    }

    public sealed class RunnerSegmentItem
    {
        /// <summary>
        /// Printed with the "###,##0" pattern and the current culture's group separator, so 12345
        /// shows as "12,345" under en-US.
        /// </summary>
        public uint Distance;

        public uint AverageSpeed;
        
        public uint MaximumSpeed;
        
        public short Ascent;
        
        public short Descent;
        
        public override string ToString()
            => string.Format("Distance: {0:###,##0} m :: Average speed {1:###,##0} m/s :: Maximum speed {2:###,##0} m/s :: Ascent {3} :: Descent {4}", Distance, AverageSpeed, MaximumSpeed, Ascent, Descent);
    }

    public sealed class RunnerLapItem
    {
        public LapOperatingMode OperatingMode;
        
        public BeaconTimingMode BeaconMode;
        
        public AirPlusRadioMode RadioMode;
        
        public LapTriggerSource TriggerSource;
        
        public TimeSpan SiTime;
        
        public ushort CodeNumber;
        
        public bool IsPm;
        
        public DayOfWeek DayOfWeek;
        
        public uint WeekCounter;
        
        public bool IsGateMode;

        public RunnerSegmentItem LapStatistic;

        /// <summary>
        /// CodeNumber is unsigned, so "&lt;= 0" means exactly 0. A lap counts as missing if either
        /// the code or the time is zero.
        /// </summary>
        public bool IsMissingOrEmpty => (CodeNumber <= 0 || SiTime == TimeSpan.Zero);

        /// <summary>
        /// Statistics count only when the distance is positive and the average speed is nonzero. A
        /// zero average therefore prints as "not available".
        /// </summary>
        public bool HasLapStatistic => (LapStatistic != null && LapStatistic.Distance > 0 && LapStatistic.AverageSpeed != 0);

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // This treats a lap as empty only when both the code and the time are zero. That is
            // stricter than IsMissingOrEmpty, so a lap with code 5 and zero time still prints in
            // full here.
            if (CodeNumber == 0 && SiTime == TimeSpan.Zero)
            {
                sb.AppendLine("LAP : (empty)");
            }
            else
            {
                sb.AppendLine(string.Format("LAP : Mode {0} :: Code number {1} :: Time {2:00}:{3:00}:{4:00}.{5:000} :: ", OperatingMode, CodeNumber, SiTime.Hours, SiTime.Minutes, SiTime.Seconds, SiTime.Milliseconds) + string.Format("Trigger {0} :: Beacon mode {1} :: Radio mode {2} :: Day of week {3} :: Is PM {4} :: Week counter {5} :: Is gate mode {6}", TriggerSource, BeaconMode, RadioMode, DayOfWeek, IsPm, WeekCounter, IsGateMode));
                sb.AppendLine(HasLapStatistic == false ? "      Statistic: (not available)" : "      Statistic: " + LapStatistic);
            }

            return sb.ToString();
        }
    }

    public sealed class RunnerSessionItem
    {
        public int Node;
        
        public int CurrentSequenceCounter;
        
        public uint PreviousSessionAddress;
        
        public uint CurrentSessionAddress;
        
        public DateTime DateTimeStampUtc;
        
        public short TimeOffsetMin;
        
        public string Siid;

        public string SiidPartner;

        public RunnerPositionItem Start { get; set; }

        /// <summary>
        /// Starts as an empty list. The property can still be set to null, which is why ToString
        /// checks it.
        /// </summary>
        public List<RunnerPositionItem> Laps { get; set; } = new List<RunnerPositionItem>();

        public RunnerPositionItem Finish { get; set; }

        public RunnerSegmentItem SessionStatistics { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("SI-Runner package");
            // X8 prints eight hex digits. A negative int appears in two's-complement form, for
            // example -1 as FFFFFFFF.
            sb.AppendLine(string.Format("Node id: 0x{0:X8}", Node));
            sb.AppendLine("SIID: " + Siid);
            sb.AppendLine("SIID Partner: " + SiidPartner);
            sb.AppendLine(string.Format("DateTime UTC: {0:yyyy-MM-dd HH:mm:ss.fff}", DateTimeStampUtc));
            sb.AppendLine(string.Format("Time offset [minutes]: {0}", TimeOffsetMin));
            sb.AppendLine(string.Format("Current sequence: 0x{0:X8}", CurrentSequenceCounter));
            sb.AppendLine(string.Format("Previous memory address: 0x{0:X8}", PreviousSessionAddress));
            sb.AppendLine(string.Format("Current memory address: 0x{0:X8}", CurrentSessionAddress));
            sb.AppendLine();

            sb.AppendLine(Start == null ? "Start record is empty." : Start.ToString());

            if (Laps != null)
            {
                // Each position's text already ends with a newline, so AppendLine leaves a blank
                // line between records.
                foreach (RunnerPositionItem r in Laps)
                {
                    sb.AppendLine(r.ToString());
                }
            }

            sb.AppendLine(Finish == null ? "Finish record is empty." : Finish.ToString());
            // A null SessionStatistics is formatted as nothing after the colon.
            sb.AppendLine(string.Format("Session statistic: {0}", SessionStatistics));

            return sb.ToString();
        }
    }
}
