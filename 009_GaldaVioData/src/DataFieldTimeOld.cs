/*
 * Legacy time fields store a TimeSpan in a SQL datetime column as an offset from 1900-01-01, the
 * date SQL Server treats as datetime zero. The base class shifts TimeSpan arguments onto that date
 * for SqlBuilder comparisons. It also generates the UPDATE statement that copies each datetime
 * into a millisecond integer column of a DataFieldTimeBase field. The constructor stores the given
 * patch number in PatchNumberRetired. The non-nullable variant exposes Value read-only. The
 * nullable variant converts in both directions.
 */
using System;
using GaldaVio.Base;

namespace GaldaVio.Data
{
	public abstract class DataFieldTimeOldBase : DataField
	{
		public DataFieldTimeOldBase(DataTable table, string name, int patchNumberRetired, bool nullable, bool calculatedField) : base(table, name, "datetime", nullable, calculatedField)
		{
			PatchNumberRetired = patchNumberRetired;
		}

		protected static readonly DateTime DateValueForTimeField = new DateTime(1900,1,1);
		
		internal override object ConvertValueForSqlBuilder(object valueIn)
		{
			object o = base.ConvertValueForSqlBuilder(valueIn);
			// A TimeSpan of 2h30m becomes 1900-01-01 02:30:00. Other values pass through
			// unchanged.
			if(o is TimeSpan)o = DateValueForTimeField + (TimeSpan)o;
			return o;
		}

		public string SqlToNewTimeField(DataFieldTimeBase newField)
		{
			// DATEDIFF in seconds from day zero, times 1000, plus the three millisecond digits
			// from style 121 (yyyy-mm-dd hh:mi:ss.mmm). For example, 1900-01-01 01:00:00.250 gives
			// 3600*1000 + 250 = 3600250. The statement has no WHERE clause, so it updates every
			// row of the table.
			return "UPDATE " + Table.TableName + " SET " + newField.SqlName + " = (DATEDIFF(s, 0, " + SqlName + ") * 1000) + CONVERT(int, RIGHT(CONVERT(varchar(25), " + SqlName + ", 121) , 3))";
		}
	}
	
	public class DataFieldTimeOld : DataFieldTimeOldBase
	{
		public DataFieldTimeOld(DataTable table, string name, int patchNumberRetired) : base(table, name, patchNumberRetired, false, false)
		{
		}

		private DateTime? value;
		private DateTime? oldValue;
		
		public bool IsInitialised => value.HasValue;
		
		/// <summary>
		/// Subtracting the base date recovers the TimeSpan, for example 1900-01-01 02:30 gives
		/// 2h30m. This throws if no value has been loaded.
		/// </summary>
		public TimeSpan Value => value.Value - DateValueForTimeField;

		internal override bool GotDefaultValue() => false;

		/// <summary>
		/// This has no body and the constructor does not call it. The fields start null by default.
		/// </summary>
		internal override void ApplyDefaultValue()
		{
		}

		internal override void SetFieldValue(object value)
		{
			if(value==null){this.value = null;return;}
			this.value = (DateTime)value;
		}

		internal override void SetOldValue()
		{
			oldValue = value;
		}

		public override bool Changed => value != oldValue;

		/// <summary>
		/// This throws InvalidOperationException when the value is null.
		/// </summary>
		internal override object SqlValue() => value.Value;

		internal override string XmlValue
		{
			get => CommonFunctions.DateTimeToXmlString(value.Value, true);
			set => this.value = CommonFunctions.DateTimeFromXmlString(value);
		}
	}
	
	public class DataFieldTimeOldNullable : DataFieldTimeOldBase
	{
		public DataFieldTimeOldNullable(DataTable table, string name, int patchNumberRetired, bool calculatedField = false) : base(table, name, patchNumberRetired, true, calculatedField)
		{
			ApplyDefaultValue();
		}

		private DateTime? value;
		private DateTime? oldValue;
		
		public TimeSpan? Value
		{
			get => value.HasValue ? this.value - DateValueForTimeField : (TimeSpan?)null;
			// A TimeSpan is stored as the base date plus the span, and null stays null.
			set => this.value = !value.HasValue ? (DateTime?)null : DateValueForTimeField + value.Value;
		}

		internal override bool GotDefaultValue() => false;

		internal override void ApplyDefaultValue()
		{
			value = null;
			oldValue = null;
		}

		internal override void SetFieldValue(object value)
		{
			if(value==null){this.value = null;return;}
			this.value = (DateTime)value;
		}

		internal override void SetOldValue()
		{
			oldValue = value;
		}

		public override bool Changed => value != oldValue;

		internal override object SqlValue() => value;

		internal override string XmlValue
		{
			get => this.value == null ? null : CommonFunctions.DateTimeToXmlString(value.Value, true);
			set => this.value = string.IsNullOrEmpty(value) ? (DateTime?)null : CommonFunctions.DateTimeFromXmlString(value);
		}
	}
}
