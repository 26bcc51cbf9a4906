/*
 * Typed base for tables whose Database property returns the concrete database type T, got by
 * casting the base class's database.
 */
using System;

namespace GaldaVio.Data
{
	public abstract class DataTable<T> : DataTable where T : Database
	{
		public DataTable(Database database, string tableName, bool autoIdField = true)
			: base(database, tableName, autoIdField)
		{
		}

		public DataTable(Database database, string tableName, Guid id)
			: base(database, tableName, id)
		{
		}

		public new T Database
		{
			get { return (T)base.Database; }
		}
	}
}
