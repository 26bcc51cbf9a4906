using System;
using GaldaVio.SiReader;
using GaldaVio.WinBase;

namespace GaldaVio.SiReaderSerial
{
	/// <summary>
	/// A text box in which users can enter an SI-Card number. Validates that the number is valid and that it is
	/// entered if required.
	/// </summary>
	public class TextBoxCardNumber : WinBase.TextBox
	{
		public TextBoxCardNumber(WinBase.View view)
			: base(view)
		{
		}

		public TextBoxCardNumber(WinBase.LayoutRow row)
			: base(row)
		{
		}

		public TextBoxCardNumber(WinBase.LayoutColumn col)
			: base(col)
		{
		}

		protected override void DoClear()
		{
			Value = null;
		}

		/// <summary>
		/// Value from the dialog box. Null only if user did not specify a string. Otherwise valid CardNumber.
		/// </summary>
		public CardNumber Value
		{
			get
			{
				CardNumber cardNumber = null;
				// Empty text yields null without an error. Unparsable text sets ValidationError
				// and also yields null.
				if (!string.IsNullOrEmpty(GetTextBoxValue()))
				{
					try
					{
						cardNumber = new CardNumber(GetTextBoxValue());
					}
					catch (Exception)
					{
						ValidationError = "Please enter a valid SI-Card number.";
					}
				}
				return cardNumber;
			}
			set
			{
				if (value == null)
					SetTextBoxValue("");
				else
					SetTextBoxValue(value.ToString());
			}
		}

		protected override bool Validate()
		{
			// Reading Value performs the parse that sets ValidationError, so it must come before
			// the check below.
			CardNumber cardNumber = Value;

			if (!string.IsNullOrEmpty(ValidationError))
				return false;

			if (cardNumber == null && Required) {
				ValidationError = "Please enter an SI-Card number.";
				return false;
			}

			return true;
		}
	}
}
