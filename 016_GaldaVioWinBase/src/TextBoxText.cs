/*
 * A single-value text box with optional required and maximum-length checks, an optional fixed
 * height, and a configurable value to restore on clear.
 */
using System;
using System.Windows.Forms;

namespace GaldaVio.WinBase
{
    public class TextBoxText : TextBox
    {
        private int length;
        /// <summary>
        /// 0 means no maximum length enforced.
        /// </summary>
        public int Length
        {
            get
            {
                return length;
            }
            set
            {
                length = value;
                // Kept for Validate and also passed down to the text box.
                SetTextBoxLength(value);
            }
        }

        private string clearValue;
        /// <summary>
        /// Null means the layout's DefaultHeight is used.
        /// </summary>
        private int? height = null;

        public TextBoxText(LayoutBase layoutBase)
            : base(layoutBase)
        {
        }

        public int Height
        {
            set
            {
                height = value;
            }
        }

        protected override int GetHeight()
        {
            if (height != null)
            {
                return height.Value;
            }
            else
            {
                return DefaultHeight;
            }
        }

        public string Value
        {
            get
            {
                return GetTextBoxValue();
            }
            set
            {
                SetTextBoxValue(value);
            }
        }

        /// <summary>
        /// A required value must contain something other than whitespace. The length check applies
        /// only when Length is positive: with Length 5, "abcdef" fails with "Maximum 5
        /// characters.".
        /// </summary>
        protected internal override bool Validate()
        {
            if (Required)
            {
                if (String.IsNullOrEmpty(Value) || Value.Trim().Length == 0)
                {
                    ValidationError = "Please enter a value.";
                    return false;
                }
            }

            if (length > 0 && Value != null && Value.Length > length)
            {
                ValidationError = "Maximum " + length.ToString() + " characters.";
                return false;
            }

            return true;
        }

        protected override void DoClear()
        {
            // Restores clearValue, which stays null until ClearValue is set.
            Value = clearValue;
        }

        public bool CapsLock
        {
            set
            {
                SetCapsLock(value);
            }
        }

        public string ClearValue
        {
            set
            {
                clearValue = value;
            }
        }
    }
}
