/*
 * Base for datetime-column fields that also accepts Date and TimeSpan values, storing a time of
 * day on the fixed date 1900-01-01.
 */
namespace GaldaVio.Data
{
	public abstract class DataFieldDateTimeBase: DataField
	{
		public static readonly System.DateTime DateValueForTimeField = new System.DateTime(1900, 1, 1);
	
		public DataFieldDateTimeBase(DataTable table, string name, bool nullable, bool calculatedField)
			: base(table, name, "datetime", nullable, calculatedField, null, false)
		{ }

		internal override object ConvertValueForSqlBuilder(object valueIn)
		{
			object ret = base.ConvertValueForSqlBuilder(valueIn);
			if (ret is GaldaVio.Constants.Date)
				ret = ((GaldaVio.Constants.Date)ret).ToDateTime();
			// After the base conversion and Date handling, a TimeSpan of 13:30 becomes 1900-01-01
			// 13:30.
			if (ret is System.TimeSpan)
				ret = DateValueForTimeField + (System.TimeSpan)ret;

			return ret;
		}
	}
}
