/*
 * Maps a TimeSpan field to an integer column holding milliseconds. SetFieldValue turns the stored
 * int into a TimeSpan, for example 5400000 becomes 1h30m. SqlValue and XmlValue turn the TimeSpan
 * back through ConvertTimeSpanToInt. Changed compares the current value with the snapshot taken by
 * SetOldValue or ApplyDefaultValue. The non-nullable class can take an optional default and
 * rejects a missing value in Validate. The nullable class starts empty and treats an empty XML
 * string as null.
 */
using System;
using GaldaVio.Base;

namespace GaldaVio.Data
{
	public class DataFieldTime : DataFieldTimeBase
	{
		public DataFieldTime(DataTable table, string name, TimeSpan? defaultValue = null, bool calculatedField = false) : base(table, name, false, calculatedField)
		{
			this.defaultValue = defaultValue;
			// Without a default, both value and oldValue start null, so Value and OldValue throw
			// until a value is loaded or assigned.
			ApplyDefaultValue();
		}

		private TimeSpan? defaultValue;
		private TimeSpan? value;
		private TimeSpan? oldValue;

		public bool IsInitialised => value.HasValue;
		
		public TimeSpan Value
		{
			// This reads Nullable.Value, so it throws InvalidOperationException while
			// IsInitialised is false.
			get => value.Value;
			set => this.value = value;
		}

		public TimeSpan OldValue => oldValue.Value;
		
		internal override bool GotDefaultValue() => defaultValue.HasValue;

		internal override void ApplyDefaultValue()
		{
			value = defaultValue;
			oldValue = defaultValue;
		}

		internal override void SetFieldValue(object value)
		{
			if(value==null){this.value = null;return;}
			// Unboxing with (int) needs a boxed Int32. A boxed long or decimal throws
			// InvalidCastException.
			this.value = TimeSpan.FromMilliseconds((int)value);
		}

		internal override void SetOldValue()
		{
			oldValue = value;
		}

		public override bool Changed => value != oldValue;

		/// <summary>
		/// This throws if no value is set, so the null check in Validate matters before saving.
		/// </summary>
		internal override object SqlValue() => ConvertTimeSpanToInt(value.Value);

		internal override string XmlValue
		{
			get => ConvertTimeSpanToInt(Value).ToString();
			// int.Parse throws on an empty or non-numeric string, unlike the nullable variant,
			// which maps empty to null.
			set => Value = TimeSpan.FromMilliseconds(int.Parse(value));
		}

		public override void Validate()
		{
			base.Validate();
			if(!value.HasValue)throw new InvalidOperationException(Name + " cannot be null.");
		}
	}
	
	public class DataFieldTimeNullable : DataFieldTimeBase
	{
		public DataFieldTimeNullable(DataTable table, string name, bool calculatedField = false) : base(table, name, true, calculatedField)
		{
			ApplyDefaultValue();
		}

		private TimeSpan? value;
		private TimeSpan? oldValue;
		
		public TimeSpan? Value
		{
			get => value;
			set => this.value = value;
		}

		public TimeSpan? OldValue => oldValue;
		
		internal override bool GotDefaultValue() => false;

		internal override void ApplyDefaultValue()
		{
			value = null;
			oldValue = null;
		}

		internal override void SetFieldValue(object value)
		{
			if(value == null){this.value = null;return;}
			this.value = TimeSpan.FromMilliseconds((int)value);
		}

		internal override void SetOldValue()
		{
			oldValue = value;
		}

		public override bool Changed => value != oldValue;

		/// <summary>
		/// A null value passes through as null. Any other value is converted to milliseconds.
		/// </summary>
		internal override object SqlValue() => value.HasValue ? ConvertTimeSpanToInt(value.Value) : (object)null;

		internal override string XmlValue
		{
			get => Value == null ? null : ConvertTimeSpanToInt(Value.Value).ToString();
			set => Value = string.IsNullOrEmpty(value) ? (TimeSpan?)null : TimeSpan.FromMilliseconds(int.Parse(value));
		}
	}
}
