/*
 * Keeps a table of applied patch numbers, one row per number. It can list the rows in patch order,
 * fetch one by id, read the highest number, test whether a given number is present, and add a
 * number inside a caller's transaction. Each query builds its SQL from a throwaway DBPatch
 * instance, because that instance supplies the table and column names. After the table is created,
 * a primary key on the patch number makes the database reject any duplicate.
 */
using System;

namespace GaldaVio.Data
{
	internal class DBPatch : DataTable
	{
		private DataFieldInt patchNumber;

		public static DBPatch[] GetAll(Database database)
		{
			SqlBuilder sql = new SqlBuilder();
			DBPatch t = new DBPatch(database);
			sql.AddSimpleSelect(t);
			sql.Append(" ORDER BY ");
			sql.Append(t.patchNumber.SqlName);
			return GetDataSet<DBPatch>(database, sql, () => new DBPatch(database));
		}

		public static DBPatch GetById(Database database, Guid id) => GetRowById(database, id, () => new DBPatch(database));

		public static int MaxPatchNumber(Database database)
		{
			SqlBuilder sql = new SqlBuilder();
			DBPatch t = new DBPatch(database);
			// The result column is aliased to the field's plain Name rather than its SqlName, and
			// that field is then handed to SingleRowSingleFieldQuery to read the value.
			sql.Append("SELECT Max(" + t.patchNumber.SqlName + ") AS " + t.patchNumber.Name + " FROM " + t.TableName);
			return SingleRowSingleFieldQuery(database, sql, t.patchNumber, f => f.Value);
		}
		
		/// <summary>
		/// The object initializer sets the patch number on a new row, which is then saved in the
		/// caller's transaction. If that number is already recorded, the primary key makes the
		/// insert fail.
		/// </summary>
		public static void AddPatch(Database database, DataTransaction transaction, int number) => new DBPatch(database){patchNumber = { Value = number }}.Save(transaction);

		public static bool DonePatch(Database database, int number)
		{
			SqlBuilder sql = new SqlBuilder();
			DBPatch t = new DBPatch(database);
			sql.AddCount(t);
			sql.Append(" WHERE ");
			sql.AddWhereEquals(t.patchNumber, number);
			// A count above zero means the patch number is recorded. A primary key allows at most
			// one such row.
			return CountQuery(database,sql) > 0;
		}

		public DBPatch(Database database) : base(database, "DBPatch", false)
		{
			patchNumber = new DataFieldInt(this, "PatchNumber");
		}

		protected override void AfterTableCreation(DataTransaction transaction)
		{
			base.AfterTableCreation(transaction);
			Database.ExecuteSQL(transaction, "ALTER TABLE " + TableName + " ADD CONSTRAINT PKPatch PRIMARY KEY (" + patchNumber.Name + ")");
		}

		public override DataCollection[] Collections => null;

		protected internal override DataTable ParentObject => null;

		public override string RecordRepresentation => null;
	}
}
