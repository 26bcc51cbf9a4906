// SQL Server stand-in (part of stubs/SqlServer, not Microsoft's code): SqlTransaction over a
// PostgreSQL transaction. A rollback after the commit throws InvalidOperationException, as
// SqlClient's does.
using System.Data.Common;
using Npgsql;

namespace System.Data.SqlClient
{
	internal sealed class SqlTransaction : DbTransaction
	{
		private readonly SqlConnection connection;
		private readonly NpgsqlTransaction transaction;

		internal SqlTransaction(SqlConnection connection, NpgsqlTransaction transaction)
		{
			this.connection = connection;
			this.transaction = transaction;
		}

		internal NpgsqlTransaction Transaction
		{
			get { return transaction; }
		}

		/// <summary>
		/// Stays set after commit or rollback; SqlClient's gives null then.
		/// </summary>
		public new SqlConnection Connection
		{
			get { return connection; }
		}

		protected override DbConnection DbConnection
		{
			get { return connection; }
		}

		public override IsolationLevel IsolationLevel
		{
			get { return transaction.IsolationLevel; }
		}

		public override void Commit()
		{
			try
			{
				transaction.Commit();
			}
			catch (Exception e)
			{
				throw SqlException.From(e, connection.Database, false);
			}
		}

		public override void Rollback()
		{
			try
			{
				transaction.Rollback();
			}
			catch (Exception e)
			{
				throw SqlException.From(e, connection.Database, false);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				transaction.Dispose();
			base.Dispose(disposing);
		}
	}
}
