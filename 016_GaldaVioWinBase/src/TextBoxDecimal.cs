/*
 * Edits a nullable decimal as text: Value parses the text on each read and gives null for empty or
 * unreadable text, ValueAsDouble converts through Value, and Validate rejects text that
 * decimal.Parse cannot read.
 */
using System;
using System.Windows.Forms;

namespace GaldaVio.WinBase
{
	/// <summary>
	/// A text box for a decimal (floating point) value.
	/// </summary>
	/// <remarks>Example value: -45.88</remarks>
	public class TextBoxDecimal : TextBox
	{
		/// <summary>
		/// Creates a new text box for a value of type float, without a range.
		/// </summary>
		public TextBoxDecimal(LayoutBase layoutBase)
			: base(layoutBase)
		{

		}

		override protected void DoClear()
		{
			this.Value = null;
		}

		protected internal override bool Validate()
		{
			// Only non-empty text is parsed; overflow is caught as well, since text such as a
			// 30-digit number is well-formed but too large for decimal.
			if (GetTextBoxValue() != "")
			{
				try
				{
					decimal.Parse(GetTextBoxValue());
				}
				catch (System.FormatException)
				{
					this.ValidationError = "Please enter a valid decimal number.";
					return false;
				}
				catch (System.OverflowException)
				{
					this.ValidationError = "Please enter a valid decimal number.";
					return false;
				}
			}

			if (this.Required)
			{
				if (Value == null)
				{
					ValidationError = "Please enter a value.";
					return false;
				}
			}

			return true;
		}

		public decimal? Value
		{
			get
			{
				decimal? value;
				if (String.IsNullOrEmpty(this.GetTextBoxValue()))
				{
					value = null;
				}
				else
				{
					try
					{
						value = decimal.Parse(GetTextBoxValue());
					}
					catch (FormatException)
					{
						value = null;
					}
				}
				return value;
			}
			
			set
			{
				if (value == null)
				{
					this.SetTextBoxValue("");
				}
				else
				{
					// Formatting uses the current culture, as decimal.Parse does, so a value
					// written here reads back the same.
					this.SetTextBoxValue(value.Value.ToString());
				}
			}
		}

		public double? ValueAsDouble
		{
			get
			{
				decimal? returnValue = Value;
				return returnValue.HasValue ? Convert.ToDouble(returnValue.Value) : (double?)null;
			}
			set
			{
				// Convert.ToDecimal throws OverflowException for a double outside decimal's range,
				// such as 1e30.
				Value = value.HasValue ? Convert.ToDecimal(value.Value) : (decimal?)null;
			}
		}
	}
}
