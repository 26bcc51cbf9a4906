/*
 * Maps a SQL Server datetime column to the Constants Date type, in two variants: a required one
 * with an optional default, and a nullable one. Both write the same fixed-width XML text, a
 * four-digit year, a two-digit month and a two-digit day joined by hyphens. Both also turn Date
 * arguments into DateTime before they reach the SQL builder. Each variant keeps the loaded value
 * and the value at the last SetOldValue, and compares the two to report a change.
 */
using System;
using GaldaVio.Constants;

namespace GaldaVio.Data
{
	public abstract class DataFieldDateBase : DataField
	{
		public DataFieldDateBase(DataTable table, string name, bool nullable, bool calculatedField)
			: base(table, name, "datetime", nullable, calculatedField)
		{
		}

		protected static string ToXmlString(GaldaVio.Constants.Date value)
		{
			var result = new System.Text.StringBuilder();
			result.Append(value.Year.ToString("0000"));
			result.Append("-");
			result.Append(value.Month.ToString("00"));
			result.Append("-");
			result.Append(value.Day.ToString("00"));
			return result.ToString();
		}

		protected static GaldaVio.Constants.Date FromXmlString(string value)
		{
			// Reads fixed positions 0-3, 5-6 and 8-9, so the text must follow the ToXmlString
			// layout exactly.
			return new GaldaVio.Constants.Date(int.Parse(value.Substring(0, 4)), int.Parse(value.Substring(5, 2)), int.Parse(value.Substring(8, 2)));
		}

		internal override object ConvertValueForSqlBuilder(object valueIn)
		{
			object result = base.ConvertValueForSqlBuilder(valueIn);
			// Any other value, DateTime included, passes through unchanged.
			if (result is GaldaVio.Constants.Date)
				result = ((GaldaVio.Constants.Date)result).ToDateTime();
			return result;
		}
	}

	public class DataFieldDate : DataFieldDateBase
	{
		private Date? defaultValue;
		private Date? value;
		private Date? oldValue;

		/// <summary>
		/// The column is declared NOT NULL, and with no default the value stays unset until it is
		/// loaded or assigned.
		/// </summary>
		public DataFieldDate(DataTable table, string name, Date? defaultValue = null, bool calculatedField = false)
			: base(table, name, false, calculatedField)
		{
			this.defaultValue = defaultValue;
			ApplyDefaultValue();
		}

		public bool IsInitialised
		{
			get { return value != null; }
		}
		public Date Value
		{
			// Throws when no value is set, so check IsInitialised first.
			get { return value.Value; }
			set { this.value = value; }
		}
		public Date OldValue
		{
			get { return oldValue.Value; }
		}

		internal override bool GotDefaultValue()
		{
			return defaultValue != null;
		}
		internal override void ApplyDefaultValue()
		{
			value = defaultValue;
			// The old value is reset as well, so a new field that has a default does not report a
			// change.
			oldValue = defaultValue;
		}

		internal override void SetFieldValue(object value)
		{
			if (value == null)
				this.value = null;
			else
				this.value = new Date((DateTime)value);
		}

		internal override void SetOldValue()
		{
			oldValue = value;
		}
		public override bool Changed
		{
			// Reports a change when exactly one side is null, or when both are set and differ.
			get { return ((value == null) && (oldValue != null)) || ((value != null) && ((oldValue == null) || (value.Value != oldValue.Value))); }
		}

		internal override object SqlValue()
		{
			// Throws when the value is unset; Validate reports that case with a clearer message.
			return value.Value.ToDateTime();
		}

		internal override string XmlValue
		{
			get { return ToXmlString(Value); }
			set { Value = FromXmlString(value); }
		}

		public override void Validate()
		{
			base.Validate();
			if (value == null)
				throw new InvalidOperationException(Name + " cannot be null.");
		}
	}

	public class DataFieldDateNullable : DataFieldDateBase
	{
		private Date? value;
		private Date? oldValue;

		/// <summary>
		/// Declared nullable and never given a default.
		/// </summary>
		public DataFieldDateNullable(DataTable table, string name, bool calculatedField = false)
			: base(table, name, true, calculatedField)
		{
			ApplyDefaultValue();
		}

		public Date? Value
		{
			get { return value; }
			set { this.value = value; }
		}
		public Date? OldValue
		{
			get { return oldValue; }
		}

		internal override bool GotDefaultValue()
		{
			return false;
		}
		internal override void ApplyDefaultValue()
		{
			value = null;
			oldValue = null;
		}
		internal override void SetFieldValue(object value)
		{
			if (value == null)
				this.value = null;
			else
				this.value = new Date((DateTime)value);
		}
		internal override void SetOldValue()
		{
			oldValue = value;
		}
		public override bool Changed
		{
			get { return ((value == null) && (oldValue != null)) || ((value != null) && ((oldValue == null) || (value.Value != oldValue.Value))); }
		}
		internal override object SqlValue()
		{
			if (value == null)
				return null;
			return value.Value.ToDateTime();
		}

		internal override string XmlValue
		{
			get
			{
				if (Value == null)
					return null;
				return ToXmlString(Value.Value);
			}
			set
			{
				// Null or empty XML text restores as a null date.
				if (String.IsNullOrEmpty(value))
					Value = null;
				else
					Value = FromXmlString(value);
			}
		}
	}
}
