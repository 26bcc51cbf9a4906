/*
 * Text box holding an optional whole number. Value parses the text on every read, and Validate
 * reports empty required input, non-integers and values outside the min and max bounds, which
 * default to the full int range. Clearing writes ClearValue, which is null unless set, back into
 * the text.
 */
using GaldaVio.Base;
using System.Windows.Forms;

namespace GaldaVio.WinBase
{
	public class TextBoxInteger : TextBox
    {
	    
        private int minValue = int.MinValue;
        private int maxValue = int.MaxValue;
        private int? clearValue = null;
	    
	    public TextBoxInteger(LayoutBase layoutBase) : base(layoutBase)
	    {}
	    
        public int? Value
        {
            get
            {
                int? returnValue = null;
                int parseValue;
                // Text such as "12a", or a number beyond the int range, gives null rather than
                // throwing.
                if (!string.IsNullOrEmpty(GetTextBoxValue()) && int.TryParse(GetTextBoxValue(), out parseValue))
                {
                    returnValue = parseValue;
                }
                return returnValue;
            }
            set
            {
                if (value.HasValue)
                {
                    SetTextBoxValue(value.Value.ToString());
                }
                else
                {
                    SetTextBoxValue("");
                }
            }
        }

        protected internal override bool Validate()
        {
            bool ok = true;
            if (string.IsNullOrEmpty(GetTextBoxValue()))
            {
                if (Required)
                {
                    ValidationError = "Please enter a value.";
                    ok = false;
                }
            }
            else
            {
                int val;
                if (!int.TryParse(GetTextBoxValue(), out val))
                {
                    ValidationError = "Please enter a whole number.";
                    ok = false;
                }
                else
                {
                    // Bounds are inclusive: with a maximum of 10, 10 passes and 11 fails.
                    if (val > maxValue)
                    {
                        ValidationError = "Maximum allowed value is " + maxValue.ToString() + ".";
                        return false;
                    }
                    else if (val < minValue)
                    {
                        ValidationError = "Minimum allowed value is " + minValue.ToString() + ".";
                        return false;
                    }
                }
            }
            return ok;
        }
        
        protected override void DoClear()
        {
            Value = clearValue;
        }
        
        /// <summary>
        /// The bounds apply only in Validate; Value still returns numbers outside them.
        /// </summary>
        public void SetMinValue(int value)
        {
            minValue = value;
        }

        public void SetMaxValue(int value)
        {
            maxValue = value;
        }
        
        /// <summary>
        /// Write-only; TopNControl sets 3, so clearing its box restores 3 instead of empty text.
        /// </summary>
        public int? ClearValue
        {
            set
            {
                clearValue = value;
            }
        }
    }
}
