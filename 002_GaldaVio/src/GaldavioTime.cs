using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Linq;

namespace GaldaVio
{
    /// <summary>
    /// Class represents point of time for GaldaVio systems
    /// </summary>
    [Serializable, DataContract, DefaultProperty("Value")]
    public sealed class GaldavioTime
    {
        /// <summary>
        /// Value representing unset/missing time value in GaldaVio system.
        /// </summary>
        public const uint INVALID_VALUE = 0xFFFFFFFF;
        /// <summary>
        /// Maximum allowed value for GaldaVio time.
        /// </summary>
        public const uint MAX_VALUE = 154828799;
        /// <summary>
        /// Minimal possible value for GaldaVio time.
        /// </summary>
        public readonly static uint MinValue = 0;

        /// <summary>
        /// Value for encoding/decoding days of the week.
        /// </summary>
        private const uint DAY_OF_WEEK_DIVISOR = 22118400;
        /// <summary>
        /// Value for encoding/decoding seconds of the day.
        /// </summary>
        private const uint SECONDS_DIVISOR = 256;

        /// <summary>
        /// Variable representing backing field for Value property.
        /// </summary>
        private uint _value = INVALID_VALUE;

        /// <summary>
        /// Variable representing whether Value contains reasonable value or not.
        /// </summary>
        private bool _isSet = false;

        /// <summary>
        /// Constructor of the class
        /// </summary>
        public GaldavioTime()
        {

        }
        /// <summary>
        /// Constructor of the class
        /// </summary>
        /// <param name="value">Initial value of the object</param>
        public GaldavioTime(uint value)
        {
            this.Value = value;
        }

        /// <summary>
        /// Converts DateTime objet to SporitdentTime object
        /// </summary>
        /// <param name="value">Value to be converted</param>
        /// <returns>New GaldavioTime object</returns>
        public static GaldavioTime FromDateTime(DateTime value)
        {
            // Encodes the time as day-of-week times 22118400, plus seconds of the day times 256,
            // plus 1/256-second fractions. For example, Monday 00:00:01.500 gives 1*22118400 +
            // 1*256 + 128 = 22118784. The date itself is lost.
            uint timeAsUInt = 0;
            byte precisionAsByte = 0;

            //calculate 1/256 second precision (3.90625ms/pt)
            precisionAsByte = (byte)Math.Min(255.0, Math.Round(value.Millisecond / 3.90625, 0));

            var dayOfWeekAsByte = (byte)value.DayOfWeek;
            timeAsUInt = (uint)value.TimeOfDay.TotalSeconds;

            // Sunday is 0, so MAX_VALUE 154828799 = 7*22118400 - 1 covers the whole week.
            return new GaldavioTime((uint)(((uint)dayOfWeekAsByte * DAY_OF_WEEK_DIVISOR) + (uint)((uint)timeAsUInt * SECONDS_DIVISOR) + (uint)precisionAsByte));
        }

        /// <summary>
        /// Value of GaldaVio time
        /// </summary>
        [DataMember(IsRequired = false)]
        public uint Value
        {
            get
            {
                //Do not allow to read non-valid value of the object
                if (!_isSet)
                    return INVALID_VALUE;
                return _value;
            }
            // Values above MAX_VALUE other than INVALID_VALUE are ignored silently, and the
            // previous value is kept.
            set
            {
                //in case of invalid value unset object internally
                if (value == INVALID_VALUE)
                {
                    _value = INVALID_VALUE;
                    _isSet = false;
                    return;
                }

                //only store valid time values
                if (value <= MAX_VALUE)
                {
                    _value = value;
                    _isSet = true;
                }
            }
        }
        
        /// <summary>
        /// Indicates whether property Value contains missing or inappropriate data.
        /// </summary>
        public bool IsMissingOrEmpty { get { return (_value == INVALID_VALUE) || !_isSet; } }

        /// <summary>
        /// Converts object to DateTime object based on current local time.
        /// </summary>
        /// <returns>Converted DateTime object.</returns>
        public DateTime ToDateTime()
        {
            return ToDateTime(DateTime.Now);
        }
        /// <summary>
        /// Converts object to DateTime object based on given base time.
        /// </summary>
        /// <param name="baseDateTime">Base time for conversion.</param>
        /// <returns>Converted DateTime object.</returns>
        public DateTime ToDateTime(DateTime baseDateTime)
        {
            // Reads the backing field directly, so an unset time is decoded from 0xFFFFFFFF rather
            // than rejected. Check IsMissingOrEmpty first.
            var thisTime = this._value;

            DateTime returnTime = baseDateTime.Date;

            byte dayOfWeek = 0;
            uint seconds = 0;
            byte precision = 0;

            //calculate indexes
            dayOfWeek = (byte)(((uint)thisTime) / DAY_OF_WEEK_DIVISOR);
            int ti = (int)thisTime - (int)dayOfWeek * 22118400;

            seconds = (uint)ti / SECONDS_DIVISOR;
            precision = (byte)(((uint)ti) - (uint)((uint)seconds * 256));

            //move the returnTime to appropriate week day
            int daysToSubtract = ((int)baseDateTime.DayOfWeek) - dayOfWeek;
            if (daysToSubtract < 0)
                daysToSubtract = daysToSubtract + 7;
            returnTime = returnTime.Subtract(new TimeSpan(daysToSubtract, 0, 0, 0));
            returnTime = returnTime.AddSeconds(seconds);
            returnTime = returnTime.AddMilliseconds((int)((precision * 1000.0) / 256.0));

            return returnTime;
        }                    
    }
}
