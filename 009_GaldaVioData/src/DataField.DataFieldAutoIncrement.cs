/*
 * Represents an identity integer column that the server fills: it is declared int IDENTITY(1,1),
 * not nullable and auto-filled, so CreateField adds it with no default-value step.
 */
using System;

namespace GaldaVio.Data
{
	internal class DataFieldAutoIncrement : DataField
	{
		private int? value = null;

		public DataFieldAutoIncrement(DataTable table, string name)
			: base(table, name, "int IDENTITY(1,1)", false, true, null, true)
		{
			ApplyDefaultValue();
		}

		public int Value
		{
			// Throws until a value has been loaded through SetFieldValue.
			get { return value.Value; }
		}

		internal override bool GotDefaultValue()
		{
			return false;
		}
		internal override void ApplyDefaultValue()
		{
		}
		internal override void SetFieldValue(object value)
		{
			if (value == null)
				this.value = null;
			else
				this.value = (int)value;
		}
		internal override void SetOldValue()
		{
		}
		public override bool Changed
		{
			// Reports no change, because the value is only ever loaded and never edited here.
			get { return false; }
		}
		internal override object SqlValue()
		{
			if (value == null)
				return null;
			return value.Value;
		}
		internal override string XmlValue
		{
			get { return Value.ToString(); }
			// Restoring this field from an XML backup throws.
			set { throw new ApplicationException("Cannot set this field via XML backup!"); }
		}
	}
}
