/*
 * Converts a station's mode byte to and from its parts: the low four bits hold the station mode,
 * bit 0x10 marks a beacon, bit 0x20 clear means timing mode, and the top two bits hold the
 * back-channel radio.
 */
namespace GaldaVio.Base
{
    public class StationModeAndBeacon
    {
        public StationModeAndBeacon(byte raw)
        {
            stationMode = (StationMode)(raw & 0x0F);
            isBeacon = ((raw & 0x10) > 0);
            timingMode = ((raw & 0x20) == 0);
            // Dividing by 0x40 moves the top two bits down, so raw 0x90 gives radio value 2.
            radio = (BackChannelRadio)((raw & 0xC0) / 0x40);
        }

        public StationModeAndBeacon(StationMode mode, bool isBeacon = false, bool timingMode = false, BackChannelRadio radio = BackChannelRadio.None)
        {
            stationMode = mode;
            this.isBeacon = isBeacon;
            this.timingMode = timingMode;
            this.radio = radio;
        }

        private StationMode stationMode;
        public StationMode StationMode { get { return stationMode; } }

        private bool isBeacon;
        public bool IsBeacon { get { return isBeacon; } }

        private bool timingMode;
        public bool TimingMode { get { return timingMode; } }

        private BackChannelRadio radio;
        public BackChannelRadio Radio { get { return radio; } }

        public byte ToByte()
        {
            byte result = (byte)StationMode;

            // Timing and radio bits are written only for beacons, so they are dropped from
            // non-beacon bytes.
            if (IsBeacon)
            {
                result += 0x10;
                if (!TimingMode)
                    result += 0x20;
                result += (byte)((int)Radio * 0x40);
            }

            return result;
        }
    }
}
