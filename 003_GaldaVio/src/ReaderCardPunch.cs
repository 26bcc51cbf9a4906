/*
 * Formats a single card punch as one text line in a chosen list layout, and turns loosely typed
 * values back into CardPunchData. ToString first decides whether the time shows milliseconds, then
 * lays out the fields for the requested ListFormat. Layouts it does not handle fall back to the
 * base ToString.
 */
namespace GaldaVio
{
    using System;
    using System.Globalization;

    [Serializable]
    public class ReaderCardPunch : CardPunchData
    {
        public string ToString(ListFormat format = ListFormat.SiReader)
        {
            string timeFormat = "HH:mm:ss.fff";

            if (Source == StampSource.Control || Source == StampSource.AFControl)
            {
                // Milliseconds can be dropped only for Control or AFControl punches whose mode is
                // none of these four. Every other punch keeps the default "HH:mm:ss.fff".
                if (OperatingMode != OperatingMode.Automatic && OperatingMode != OperatingMode.Gate && OperatingMode != OperatingMode.StartTimeTrigger && OperatingMode != OperatingMode.FinishTimeTrigger)
                {
                    try
                    {
                        // A Siid below 6,000,000 gives seconds only. For example, "500000" /
                        // 6000000 ≈ 0.08 drops ".fff", while "8000000" ≈ 1.33 keeps it. A Siid
                        // that does not parse also gives seconds only.
                        float siid = float.Parse(Siid);
                        if (siid / 6000000d < 1)
                        {
                            timeFormat = "HH:mm:ss";
                        }
                    }
                    catch (Exception)
                    {
                        timeFormat = "HH:mm:ss";
                    }
                }
            }

            switch (format)
            {
                case ListFormat.SiReader:
                    // Argument 6 (DayOfWeek) is printed fifth, before the date and time. A
                    // CodeNumber of 0 leaves its field empty, so Siid 123 with code 0 starts
                    // "123;;".
                    return string.Format("{0};{1};{2};{3};{6}; {4:yyyy-MM-dd}; {5}", Siid, CodeNumber == 0 ? string.Empty : CodeNumber.ToString(CultureInfo.InvariantCulture), Get3CharOperationMode(OperatingMode), Get3CharStampSource(Source), PunchDateTime, PunchDateTime.ToString(timeFormat), DayOfWeek);

                case ListFormat.SiConfigControl:
                    // Starts with the constant 1, then Siid, date and time. The ",fff" suffix is
                    // added only when milliseconds were kept above.
                    return string.Format(timeFormat == "HH:mm:ss" ? "{0};{1};{2:dd.MM.yyyy};{2:HH:mm:ss}" : "{0};{1};{2:dd.MM.yyyy};{2:HH:mm:ss},{2:fff}", 1, Siid, PunchDateTime);

                case ListFormat.SiConfigReadout:
                case ListFormat.SiTiming:
                    return base.ToString();

                default:
                    return base.ToString();
            }
        }

        public static CardPunchData Parse(object value) => (CardPunchData)value;

        public static bool TryParse(object value, out CardPunchData result)
        {
            result = null;
            try
            {
                // A null value casts without error, so TryParse then returns true with a null
                // result. Any object that is not a CardPunchData throws here and yields false.
                result = (CardPunchData)value;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
