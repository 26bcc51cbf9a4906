using System;
using GaldaVio.Common;

namespace GaldaVio;

/// <summary>
///     <para>Provide access to the GaldaVioTime-Value used by the stations and the cards.</para>
/// </summary>
/// <remarks>
///     <para>
///         The Galdavio-Time-class provides access to the galdavio 2 byte-time format. Since this restricts the time
///         frame to max. 12 hours, you have to specify this because the class does not know about your system time.
///     </para>
///     <para>The time format stores a day-of-week-value and a time value. The time value has a resolution of 1/256th second.</para>
/// </remarks>
[Serializable]
[System.ComponentModel.DefaultProperty("Value")]
[System.Runtime.Serialization.DataContract]
public sealed class GaldavioTime
{
    #region SiTimeStamp
        /// <summary>
        /// <para>indicates an invalid value</para>
        /// </summary>
        public const uint INVALID_VALUE = 0xffffffff;
        /// <summary>
        /// <para>indicates the maximum value for a daily time. Higher values indicate day-of-week and are not legal values.</para>
        /// </summary>
        public const uint MAX_VALUE = 0x93a7fff;

        /// <summary>
        /// <para>Unsafe (public):indicates the minimum calendar value</para>
        /// </summary>
        public static readonly uint MinValue;

        /// <summary>
        /// 0x1518000 = 22,118,400 = 86,400 seconds per day times 256 ticks per second, which is one
        /// weekday step.
        /// </summary>
        private const uint DAY_OF_WEEK_DIVISOR = 0x1518000;
        /// <summary>
        /// 256 ticks per second, so one tick is 1/256 s, about 3.9 ms.
        /// </summary>
        private const uint SECONDS_DIVISOR = 0x100;
        private uint _value = INVALID_VALUE;
        private bool _isSet;

        /// <summary>
        /// Creates an empty GaldavioTime.
        /// </summary>
        public GaldavioTime()
        {
        }

        /// <summary>
        /// Creates a GaldavioTime from the specified value.
        /// </summary>
        /// <param name="value">The galdavio-time-value.</param>
        public GaldavioTime(uint value)
        {
            Value = value;
        }
        
        /// <summary>
        /// Creates a GaldavioTime from the specified DateTime.
        /// </summary>
        /// <param name="value">The DateTime to use.</param>
        public static GaldavioTime FromDateTime(DateTime value)
        {
            uint rt = 0;
            byte ms = 0;
            // The milliseconds are scaled to 1/256 s and capped at 255. For example 500 ms becomes
            // round(128.0) = 128, and 999 ms would round to 256 and is clamped to 255.
            ms = (byte) Math.Min(255.0, Math.Round(value.Millisecond / (1000.0/256.0)));
            var dayOfWeek = (byte) value.DayOfWeek;
            rt = (uint) value.TimeOfDay.TotalSeconds;
            // The value is weekday*22,118,400 + seconds of the day*256 + ticks. For example
            // Tuesday 10:00:00.500 gives 2*22,118,400 + 36,000*256 + 128 = 53,452,928.
            return new GaldavioTime(dayOfWeek * DAY_OF_WEEK_DIVISOR + rt * SECONDS_DIVISOR + ms);
        }
        /// <summary>
        /// Provides the galdavio-time-value as uint.
        /// </summary>
        /// <remarks>Values above MAX_VALUE are ignored.</remarks>
        /// <returns>Returns INVALID_VALUE if the value is not set.</returns>
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public uint Value {
            get {
                if (!_isSet)
                {
                    return INVALID_VALUE;    
                }

                return _value;
            }
            set {
                if (value == INVALID_VALUE)
                {
                    _value = INVALID_VALUE;
                    _isSet = false;
                    return;
                }
                // A value above MAX_VALUE (7*22,118,400 - 1) is dropped silently and the previous
                // value stays in place. INVALID_VALUE is the one large value that is accepted, and
                // it clears the time.
                if (value > MAX_VALUE) return;
                
                _value = value;
                _isSet = true;
            }
        }
    /// <summary>
    /// True when the value is missing or empty.
    /// </summary>
    public bool IsMissingOrEmpty => _value == INVALID_VALUE || !_isSet;

    /// <summary>Conversion of galdavio-time-value to DateTime without a specific base date</summary>
    /// <remarks>Base date is set to now</remarks>
    [Obsolete("The result may be different from the actual punch date / time for specific scenarios, like type 5 card readout. Consider CardPunchData.GetActualPunchDateTime() as an alternative.")]
    public DateTime ToDateTime()
    {
        return ToDateTimeImpl();
    }

    // implementation of ToDateTime() without obsolete marker for internal callers
    internal DateTime ToDateTimeImpl()
    {
        return ToDateTimeImpl(DateTime.Now);
    }

    /// <summary>Conversion of galdavio-time-value to DateTime</summary>
    /// <remarks>
    ///     Galdavio-time-values might not be unique on their own, so the base date has to be made explicit.
    ///     Providing the result date explicit should allow to calculate the base date from the result and base time.
    /// </remarks>
    /// <param name="baseDateTime">The result DateTime will be calculated with the base DateTime.</param>
    [Obsolete("The result may be different from the actual punch date / time for specific scenarios, like type 5 card readout. Consider CardPunchData.GetActualPunchDateTime(DateTime) as an alternative.")]
    public DateTime ToDateTime(DateTime baseDateTime)
    {
        return ToDateTimeImpl(baseDateTime);
    }

    // implementation of ToDateTime(DateTime) without obsolete marker for internal callers
    internal DateTime ToDateTimeImpl(DateTime baseDateTime)
    {
        var lintVal = _value;
        var ret = baseDateTime.Date;
        // The value splits into whole weekdays, then whole seconds, then the 1/256 s ticks left
        // over.
        var days = (byte)(lintVal / DAY_OF_WEEK_DIVISOR);
        var seconds = (lintVal - (days * DAY_OF_WEEK_DIVISOR)) / SECONDS_DIVISOR;
        var ms = (byte)(lintVal - (seconds * SECONDS_DIVISOR) - (days * DAY_OF_WEEK_DIVISOR));
        // This counts how many days back from the base date the stored weekday lies, 0 to 6. With
        // base Monday (1) and stored Tuesday (2) the result is -1, which becomes 6, so the date
        // moves back to the previous Tuesday.
        var dow = (int)baseDateTime.DayOfWeek - days;
        if (dow < 0)
            dow = dow + 7;

        ret = ret.Subtract(new TimeSpan(dow, 0, 0, 0));
        ret = ret.AddSeconds(seconds);
        // The ticks become milliseconds, for example 128 * 1000 / 256 = 500 ms.
        ret = ret.AddMilliseconds((int)(ms * 1000d / SECONDS_DIVISOR));
        return ret;
    }


        #endregion
}
