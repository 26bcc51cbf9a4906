/*
 * Edits a nullable Date in a ten-character text box, parsing the text on every read of Value;
 * Validate reports the first rule that fails: unreadable text, a missing required value, or a date
 * before 1 January 1900.
 */
using System;
using System.Globalization;
using GaldaVio.Constants;
namespace GaldaVio.WinBase
{
	/// <summary>
	/// Text box containing a date, in the format as specified by ISO 8601.
	/// </summary>
	public class TextBoxDate : TextBox
	{
		static readonly Date MinDateAllowed = new Date(1900, 1, 1);

		/// <summary>
		/// Creates a new text box for a value of type DateTime.
		/// </summary>
		public TextBoxDate(LayoutBase layoutBase)
			: base(layoutBase)
		{
			SetTextBoxLength(10);
		}

		protected internal override bool Validate()
		{
			if (!String.IsNullOrEmpty(GetTextBoxValue()))
			{
				Date? value = Value;
				if (value == null)
				{
					ValidationError = "Please enter a valid date in the format: " + TypeHelper();
					return false;
				}
			}
			
			// Reached only when the text is empty or parsed, so a null Value here means the box is
			// empty.
			if(this.Required)
			{
				Date? value = Value;
				if (value == null)
				{
					ValidationError = "Please enter a value.";
					return false;
				}
			}

			Date? dateValue = Value;
			if (dateValue != null)
			{
				if (Value.Value < MinDateAllowed)
				{
					ValidationError = "Unlikely date!";
					return false;
				}
			}

			return true;
		}

		public Date? Value
		{
			get
			{	
				Date d;
				if (Date.TryParse(GetTextBoxValue(), out d))
					return d;

				return null;
			}
			set
			{
				if (value == null)
					this.SetTextBoxValue("");
				else
					this.SetTextBoxValue(value.Value.ToShortString());
			}
		}

		protected override string TypeHelper()
		{
			// The hint in the error message is the current culture's short date pattern in upper
			// case, so dd/MM/yyyy is shown as DD/MM/YYYY.
			return System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.ToUpper();
		}

		override protected void DoClear()
		{
			this.Value = null;
		}

	}
}
