/*
 * Holds a required bigint column as a nullable long with an optional default. It tracks the value
 * at the last SetOldValue and whether a value was ever assigned.
 */
using System;

namespace GaldaVio.Data
{
	public class DataFieldLong : DataField
	{
		private long? value;
		private long? oldValue;
		/// <summary>
		/// Set by the Value setter or by loading a non-null value; no code here clears it.
		/// </summary>
		private bool hasBeenSet;
		private long? defaultValue = null;

		public DataFieldLong(DataTable table, string name, long? defaultValue = null, bool calculatedField = false)
			: base(table, name, "bigint", false, calculatedField)
		{
			this.defaultValue = defaultValue;
			ApplyDefaultValue();
		}

		public bool IsInitialised
		{
			get { return value != null; }
		}
		public bool HasBeenSet
		{
			get { return hasBeenSet; }
		}
		public long Value
		{
			// Throws when no value is set, so check IsInitialised first.
			get { return value.Value; }
			set { this.value = value;
				hasBeenSet = true;
			}
		}
		public long OldValue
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
			oldValue = defaultValue;
		}
		internal override void SetFieldValue(object value)
		{
			if (value == null)
				this.value = null;
			else
			{
				this.value = (long)value;
				hasBeenSet = true;
			}
		}
		internal override void SetOldValue()
		{
			oldValue = value;
		}
		public override bool Changed
		{
			// A lifted nullable comparison, so null against a number counts as a change.
			get { return (value != oldValue); }
		}
		internal override object SqlValue()
		{
			return value.Value;
		}

		internal override string XmlValue
		{
			get { return Value.ToString(); }
			set { Value = long.Parse(value); }
		}

		public override void Validate()
		{
			base.Validate();
			// Throws ApplicationException, while the date field throws InvalidOperationException.
			if (value == null)
				throw new ApplicationException(Name + " cannot be null.");
		}
	}
}
