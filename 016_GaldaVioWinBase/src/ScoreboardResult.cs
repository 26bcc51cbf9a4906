/*
 * One scoreboard cell: text with optional style and colours, where null colours and style leave
 * the panel's row defaults in place. When a ticking-time delegate is given, Text calls it on every
 * read and ignores the stored text. The cell therefore shows a freshly computed value each time a
 * panel redraws.
 */
using System;
using System.Drawing;

namespace GaldaVio.WinBase
{
    public class ScoreboardResult
    {
        public delegate String TickingTimeDelegate();

        private String text;
        private FontStyle? style;
        private Color? foreColour;
        private Color? backColour;
        private TickingTimeDelegate tickingTime;

        /// <summary>
        /// Only the text is required; the other values default to null.
        /// </summary>
        public ScoreboardResult(
            String text,
            FontStyle? style = null,
            Color? foreColour = null,
            Color? backColour = null,
            TickingTimeDelegate tickingTime = null)
        {
            this.text = text;
            this.style = style;
            this.foreColour = foreColour;
            this.backColour = backColour;
            this.tickingTime = tickingTime;
        }

        public String Text
        {
            get
            {
                if (this.tickingTime != null)
                {
                    return this.tickingTime();
                }
                else
                {
                    return this.text;
                }
            }
        }

        public FontStyle? Style
        {
            get
            {
                return this.style;
            }
        }

        public Color? ForeColour
        {
            get
            {
                return this.foreColour;
            }
        }

        public Color? BackColour
        {
            get
            {
                return this.backColour;
            }
        }
    }
}
