/*
 * Pairs a string with an optional foreground colour, background colour and font style; each is
 * null when omitted, so an unset style stays distinct from any real value.
 */
using System.Drawing;

namespace GaldaVio.Base
{
    public class ColouredText
    {
        private string text;
        private Color? foreColour;
        private Color? backColour;
        private FontStyle? fontStyle;

        public ColouredText(string text, Color? foreColour = null, Color? backColour = null, FontStyle? fontStyle = null)
        {
            this.text = text;
            this.foreColour = foreColour;
            this.backColour = backColour;
            this.fontStyle = fontStyle;
        }

        public string Text { get { return this.text; } }
        public Color? ForeColour { get { return this.foreColour; } }
        public Color? BackColour { get { return this.backColour; } }
        public FontStyle? FontStyle { get { return this.fontStyle; } }

        /// <summary>
        /// One shared unstyled instance with empty text; the fields have no setters, so it cannot
        /// be altered through this class.
        /// </summary>
        public static readonly ColouredText Empty = new ColouredText(string.Empty);

    }
}
