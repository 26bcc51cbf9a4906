/*
 * Edits a nullable TimeSpan as text laid out by timeFormat, HH:MM:SS by default, converting both
 * ways through TimeFunctions; clearing restores ClearValue, and changing the format asks the
 * containing view to resize.
 */
using System;
using GaldaVio.Base;
namespace GaldaVio.WinBase
{
	/// <summary>
	/// Text box of a time span (also known as duration).
	/// </summary>
	public class TextBoxTime : TextBox
	{
		private string timeFormat = "HH:MM:SS";
		private TimeSpan? clearValue = null;

		/// <summary>
		/// Creates a new text box for a value of type [I]TimeSpan?[/I]. 
		/// </summary>
		public TextBoxTime(LayoutBase layoutBase)
			: base(layoutBase)
		{

		}

		override protected void DoClear()
		{
			// With no ClearValue set, clearing empties the box.
			this.Value = clearValue;
		}

		protected internal override bool Validate()
		{
			// Empty text and the dash placeholder skip the format check and are judged only by the
			// Required rule below.
			if (GetTextBoxValue() != "" && GetTextBoxValue() != "-----")
			{
				TimeSpan? value = Value;
				if (value == null)
				{
					ValidationError = "Please enter a valid time in the format: " + TypeHelper();
					return false;
				}
			}

			if (this.Required)
			{
				TimeSpan? value = Value;
				if (value == null)
				{
					ValidationError = "Please enter a value.";
					return false;
				}
			}

			return true;
		}

		public TimeSpan? Value
		{
			get	{	return GaldaVio.Base.TimeFunctions.ParseTimeSpan(this.GetTextBoxValue(), this.timeFormat);	}
			set
			{
				if (value == null)
				{
					SetTextBoxValue("");
				}
				else
				{
					SetTextBoxValue(GaldaVio.Base.TimeFunctions.TimeSpanToTime(value, this.timeFormat, false));
				}
			}
		}

		protected override string TypeHelper()
		{
			return timeFormat;
		}

		public String TimeFormat
		{
			get { return this.timeFormat; }
			set
			{
				// Only a real change triggers ResizeIfNeeded, so setting the same format again
				// does no layout work.
				if (value != this.timeFormat)
				{
					this.timeFormat = value;
					LayoutBase.ContainingView.ResizeIfNeeded();
				}
			}
		}

		public TimeSpan? ClearValue
		{
			set
			{
				this.clearValue = value;
			}
		}
	}
}
