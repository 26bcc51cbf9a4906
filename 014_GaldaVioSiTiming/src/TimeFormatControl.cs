/*
 * Edits a time display format string through check boxes for hours, minutes and seconds and a
 * drop-down for decimal places of seconds, with a label that previews the result. The Value getter
 * builds the string from the controls, and the setter parses one back into them. Every change goes
 * through ConfigureTimeFormat, which refreshes the preview and enables decimals only when seconds
 * are ticked. Configure loads the decimal choices, up to two or up to three with thousandths.
 * Validate checks the part selection and optional minimum and maximum formats.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class TimeFormatControl
    {
        public TimeFormatControl(View view)
        {
            var panel = new LayoutPanel(view, true);

            preview = new DataLabel(panel);
            preview.Label = DefaultLabel;

            // One check box per TimeFormatParts value, labelled HH, MM and SS and unticked at
            // first; ValueFlags combines the ticked ones.
            hoursMinutesSeconds = new CheckBoxList<TimeFormatParts>(panel, CheckBoxListStyle.Horizontal);
            hoursMinutesSeconds.EachCheckBoxWidth = 50;
            hoursMinutesSeconds.ChangeDelegate = ChangeHoursMinutesSeconds;
            var data = new List<CheckBoxList<TimeFormatParts>.CheckBoxListData>();
            foreach (TimeFormatParts part in Enum.GetValues(typeof(TimeFormatParts)))
                data.Add(new CheckBoxList<TimeFormatParts>.CheckBoxListData(TimeFormatPartToString(part), part, false));
            hoursMinutesSeconds.Data = data.ToArray();

            subSecond = new DropDownList<int>(panel);
            subSecond.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            subSecond.ChangeDelegate = ChangeSubSecond;
        }

        public const string DefaultLabel = "Time Format";

        private static string TimeFormatPartToString(TimeFormatParts part)
        {
            switch (part)
            {
                case TimeFormatParts.Hours:
                    return "HH";

                case TimeFormatParts.Minutes:
                    return "MM";

                case TimeFormatParts.Seconds:
                    return "SS";

                default:
                    return part.ToString().FormatEnumName();
            }
        }

        /// <summary>
        /// Builds the decimal suffix: 1 gives ".F", 2 ".FF", 3 ".FFF". For 0 it gives nothing in a
        /// format and a caption in the list.
        /// </summary>
        private static string TimeFormatNumberDecimalPlacesToString(int numDecimalPlaces, bool forDropDownList)
        {
            if (numDecimalPlaces == 0)
            {
                if (forDropDownList)
                    return "<No Millseconds>";
                return string.Empty;
            }

            var format = ".F";
            for (var i = 2; i <= numDecimalPlaces; i++)
                format += "F";
            return format;
        }

        public void Configure(bool allowThousandths)
        {
            var subSecondData = new List<DropDownList<int>.DropDownListData>();
            // Entries 0 to 3 when thousandths are allowed, else 0 to 2, each valued by its count
            // of decimal places.
            for (var i = 0; i <= (allowThousandths ? 3 : 2); i++)
                subSecondData.Add(new DropDownList<int>.DropDownListData(TimeFormatNumberDecimalPlacesToString(i, true), i));
            subSecond.Data = subSecondData.ToArray();

            // Refreshes the preview and enabled state against the new list.
            ConfigureTimeFormat();
        }

        private void ChangeHoursMinutesSeconds() => ConfigureTimeFormat();
        private void ChangeSubSecond() => ConfigureTimeFormat();
        private void ConfigureTimeFormat()
        {
            // Decimal places apply only to seconds, so the list is enabled just when SS is ticked.
            subSecond.Enabled = (hoursMinutesSeconds.ValueFlags & TimeFormatParts.Seconds) > 0;

            preview.Text = this.Value;
        }

        public string Label
        {
            set { preview.Label = value; }
        }

        public string Value
        {
            get
            {
                // Examples: all three parts with two decimals give "HH:MM:SS.FF"; minutes and
                // seconds give "MMM:SS"; seconds alone with one decimal give "SSS.F".
                var flags = hoursMinutesSeconds.ValueFlags;
                var format = string.Empty;

                if ((flags & TimeFormatParts.Hours) > 0) format += TimeFormatPartToString(TimeFormatParts.Hours);
                if ((flags & TimeFormatParts.Minutes) > 0)
                {
                    // Need <separator>MM, but <separator> = ":" if HH is present or "M" if not
                    if ((flags & TimeFormatParts.Hours) > 0)
                        format += ":";
                    else
                        format += "M";
                    format += TimeFormatPartToString(TimeFormatParts.Minutes);
                }
                if ((flags & TimeFormatParts.Seconds) > 0)
                {
                    // Need <separator>SS, but <separator> = ":" if MM is present or "S" if not
                    if ((flags & TimeFormatParts.Minutes) > 0)
                        format += ":";
                    else
                        format += "S";
                    format += TimeFormatPartToString(TimeFormatParts.Seconds);
                    // Decimals are appended only after seconds.
                    format += TimeFormatNumberDecimalPlacesToString(subSecond.Value, false);
                }
                return format;
            }
            set
            {
                // Parsing only checks for the letters H, M and S, so "MMM:SS" ticks minutes and
                // seconds; the decimal count is read from the string separately.
                var flags = default(TimeFormatParts);
                if (value.Contains("H")) flags |= TimeFormatParts.Hours;
                if (value.Contains("M")) flags |= TimeFormatParts.Minutes;
                if (value.Contains("S")) flags |= TimeFormatParts.Seconds;
                hoursMinutesSeconds.ValueFlags = flags;

                subSecond.Value = TimeFunctions.NumberDecimalPlacesMilliseconds(value);

                // Brings the preview and the decimal list's enabled state in line with the new
                // value.
                ConfigureTimeFormat();
            }
        }

        /// <summary>
        /// Each part is a distinct bit, so any set of parts fits in one value.
        /// </summary>
        [Flags]
        private enum TimeFormatParts
        {
            Hours = 1,
            Minutes = 2,
            Seconds = 4
        }

        public bool Validate(string minTimeFormat = null, string maxTimeFormat = null)
        {
            var result = true;

            // At least one part must be ticked.
            if (!(
                    hoursMinutesSeconds.ValueFlags.HasFlag(TimeFormatParts.Hours) ||
                    hoursMinutesSeconds.ValueFlags.HasFlag(TimeFormatParts.Minutes) ||
                    hoursMinutesSeconds.ValueFlags.HasFlag(TimeFormatParts.Seconds)
                ))
            {
                hoursMinutesSeconds.ValidationError = "You must select at least one of " +
                    TimeFormatPartToString(TimeFormatParts.Hours) + ", " +
                    TimeFormatPartToString(TimeFormatParts.Minutes) + " or " +
                    TimeFormatPartToString(TimeFormatParts.Seconds) + ".";
                result = false;
            }
            else if ((hoursMinutesSeconds.ValueFlags.HasFlag(TimeFormatParts.Hours)) &&
                     (!hoursMinutesSeconds.ValueFlags.HasFlag(TimeFormatParts.Minutes)) &&
                     (hoursMinutesSeconds.ValueFlags.HasFlag(TimeFormatParts.Seconds)) 
                     )
            {
                hoursMinutesSeconds.ValidationError = "You must select " +
                    TimeFormatPartToString(TimeFormatParts.Minutes) + " if you have selected " +
                    TimeFormatPartToString(TimeFormatParts.Hours) + " and " + TimeFormatPartToString(TimeFormatParts.Seconds) + ".";
                result = false;
            }
            else if (!string.IsNullOrEmpty(minTimeFormat) && (this.CompareFormat(minTimeFormat) < 0))
            {
                subSecond.ValidationError = "Minimum is " + minTimeFormat;
                result = false;
            }
            else if (!string.IsNullOrEmpty(maxTimeFormat) && (this.CompareFormat(maxTimeFormat) > 0))
            {
                subSecond.ValidationError = "Maximum is " + maxTimeFormat;
                result = false;
            }

            return result;
        }

        private int CompareFormat(string formatForCompare)
        {
            // Every field of this span is non-zero, so the parts a format keeps or drops show in
            // the floored values being compared; a negative result means this control's format
            // ranks below the given one.
            var referenceDateTime = new TimeSpan(1, 1, 1, 1, 111);
            var timeFormatted = TimeFunctions.FloorToLevelRequired(referenceDateTime, this.Value);
            var compareFormatted = TimeFunctions.FloorToLevelRequired(referenceDateTime, formatForCompare);
            return timeFormatted.CompareTo(compareFormatted);
        }

        public bool Visible
        {
            set
            {
                preview.Visible = value;
                hoursMinutesSeconds.Visible = value;
                subSecond.Visible = value;
            }
        }

        /// <summary>
        /// Sets both lists together; a later ConfigureTimeFormat call makes the decimal list follow
        /// the seconds box again.
        /// </summary>
        public bool Enabled
        {
            set
            {
                hoursMinutesSeconds.Enabled = value;
                subSecond.Enabled = value;
            }
        }

        private DataLabel preview;
        private CheckBoxList<TimeFormatParts> hoursMinutesSeconds;
        private DropDownList<int> subSecond;
    }
}
