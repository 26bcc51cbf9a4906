/*
 * Base for time fields stored as an int column of milliseconds; TimeSpan arguments passed to the
 * SQL builder are converted the same way.
 */
using System;

namespace GaldaVio.Data
{
	public abstract class DataFieldTimeBase : DataField
	{
		protected static int ConvertTimeSpanToInt(TimeSpan timeSpan)
		{
			// For example, 90 seconds gives 90000; Math.Round rounds a midpoint to the even
			// neighbour.
			return (int)Math.Round(timeSpan.TotalMilliseconds);
		}

		public DataFieldTimeBase(DataTable table, string name, bool nullable, bool calculatedField)
			: base(table, name, "int", nullable, calculatedField)
		{
		}

		internal override object ConvertValueForSqlBuilder(object valueIn)
		{
			object result = base.ConvertValueForSqlBuilder(valueIn);
			if (result is TimeSpan)
				result = ConvertTimeSpanToInt((TimeSpan)result);
			return result;
		}
	}
}
