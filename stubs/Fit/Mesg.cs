// Stand-in for the FIT decoder (Dynastream.Fit), which is not served by any package registry.
// The decoded messages and the broadcaster that hands record and lap messages on, with the
// members 010's FITReader calls. Scales and offsets are those of the public FIT profile.
using System;
using System.Collections.Generic;

namespace Dynastream.Fit
{
    /// <summary>
    /// A decoded data message: its global message number and the valid field values by field
    /// number.
    /// </summary>
    public class Mesg
    {
        private readonly Dictionary<byte, object> fields = new Dictionary<byte, object>();

        public Mesg(ushort num)
        {
            Num = num;
        }

        protected Mesg(Mesg mesg)
        {
            Num = mesg.Num;
            fields = mesg.fields;
        }

        public ushort Num { get; private set; }

        public bool HasField(byte fieldNum)
        {
            return fields.ContainsKey(fieldNum);
        }

        public object GetFieldValue(byte fieldNum)
        {
            object value;
            return fields.TryGetValue(fieldNum, out value) ? value : null;
        }

        public void SetFieldValue(byte fieldNum, object value)
        {
            fields[fieldNum] = value;
        }

        protected int? GetInt(byte fieldNum)
        {
            object value = GetFieldValue(fieldNum);
            return (value == null || value is byte[]) ? (int?)null : Convert.ToInt32(value);
        }

        protected long? GetLong(byte fieldNum)
        {
            object value = GetFieldValue(fieldNum);
            return (value == null || value is byte[]) ? (long?)null : Convert.ToInt64(value);
        }

        /// <summary>
        /// Raw value divided by scale, minus offset, as the FIT profile defines each field.
        /// </summary>
        protected float? GetScaled(byte fieldNum, double scale, double offset)
        {
            long? raw = GetLong(fieldNum);
            return raw == null ? (float?)null : (float)(raw.Value / scale - offset);
        }

        protected FitDateTime GetDateTimeField(byte fieldNum)
        {
            long? raw = GetLong(fieldNum);
            return raw == null ? null : new FitDateTime((uint)raw.Value);
        }
    }

    /// <summary>
    /// A FIT date_time: seconds since 1989-12-31 00:00:00 UTC.
    /// </summary>
    public class FitDateTime
    {
        private static readonly System.DateTime Epoch = new System.DateTime(1989, 12, 31, 0, 0, 0, DateTimeKind.Utc);

        public FitDateTime(uint timeStamp)
        {
            TimeStamp = timeStamp;
        }

        public uint TimeStamp { get; private set; }

        /// <summary>The time in UTC.</summary>
        public System.DateTime GetDateTime()
        {
            return Epoch.AddSeconds(TimeStamp);
        }

        public override string ToString()
        {
            return GetDateTime().ToString("u");
        }
    }

    /// <summary>Global message 20: one sample of a track.</summary>
    public class RecordMesg : Mesg
    {
        public const ushort MesgNum = 20;

        public RecordMesg(Mesg mesg) : base(mesg) { }

        public FitDateTime GetTimestamp() { return GetDateTimeField(253); }

        /// <summary>Latitude in semicircles (2^31 = 180 degrees).</summary>
        public int? GetPositionLat() { return GetInt(0); }

        /// <summary>Longitude in semicircles (2^31 = 180 degrees).</summary>
        public int? GetPositionLong() { return GetInt(1); }

        /// <summary>Metres; the enhanced altitude (field 78) when present, else field 2.</summary>
        public float? GetAltitude()
        {
            return GetScaled(78, 5, 500) ?? GetScaled(2, 5, 500);
        }

        public byte? GetHeartRate() { return (byte?)GetInt(3); }

        public byte? GetCadence() { return (byte?)GetInt(4); }

        /// <summary>Metres from the start.</summary>
        public float? GetDistance() { return GetScaled(5, 100, 0); }

        /// <summary>Degrees Celsius.</summary>
        public sbyte? GetTemperature() { return (sbyte?)GetInt(13); }
    }

    /// <summary>Global message 19: one lap.</summary>
    public class LapMesg : Mesg
    {
        public const ushort MesgNum = 19;

        public LapMesg(Mesg mesg) : base(mesg) { }

        public FitDateTime GetTimestamp() { return GetDateTimeField(253); }

        public FitDateTime GetStartTime() { return GetDateTimeField(2); }

        /// <summary>Seconds from the lap's start to its end, pauses included.</summary>
        public float? GetTotalElapsedTime() { return GetScaled(7, 1000, 0); }

        /// <summary>Seconds of the lap with the timer running.</summary>
        public float? GetTotalTimerTime() { return GetScaled(8, 1000, 0); }
    }

    /// <summary>
    /// Receives every decoded message and raises the event for its kind with a typed message.
    /// </summary>
    public class MesgBroadcaster
    {
        public event MesgEventHandler RecordMesgEvent;
        public event MesgEventHandler LapMesgEvent;

        public void OnMesg(object sender, MesgEventArgs e)
        {
            switch (e.mesg.Num)
            {
                case RecordMesg.MesgNum:
                    if (RecordMesgEvent != null)
                    {
                        RecordMesgEvent(sender, new MesgEventArgs(new RecordMesg(e.mesg)));
                    }
                    break;
                case LapMesg.MesgNum:
                    if (LapMesgEvent != null)
                    {
                        LapMesgEvent(sender, new MesgEventArgs(new LapMesg(e.mesg)));
                    }
                    break;
            }
        }

        /// <summary>
        /// Definitions only shape the data messages that follow; the decoder has already applied
        /// them, so nothing more is needed here.
        /// </summary>
        public void OnMesgDefinition(object sender, MesgDefinitionEventArgs e)
        {
        }
    }
}
