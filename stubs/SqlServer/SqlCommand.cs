// SQL Server stand-in (part of stubs/SqlServer, not Microsoft's code): SqlCommand. Its T-SQL is
// rewritten for PostgreSQL (TSqlTranslator) and run through Npgsql on the command's connection and
// transaction; what comes back is read through SqlDataReader, so the values have the CLR types
// SqlClient gives.
using System.Data.Common;
using Npgsql;

namespace System.Data.SqlClient
{
	internal sealed class SqlCommand : DbCommand
	{
		private string commandText = string.Empty;
		private SqlConnection connection;
		private SqlTransaction transaction;
		private readonly SqlParameterCollection parameters = new SqlParameterCollection();
		private NpgsqlCommand running;

		public SqlCommand()
		{
		}

		public SqlCommand(string commandText)
		{
			CommandText = commandText;
		}

		public SqlCommand(string commandText, SqlConnection connection)
		{
			CommandText = commandText;
			this.connection = connection;
		}

		public SqlCommand(string commandText, SqlConnection connection, SqlTransaction transaction)
			: this(commandText, connection)
		{
			this.transaction = transaction;
		}

		public override string CommandText
		{
			get { return commandText; }
			set { commandText = value ?? string.Empty; }
		}

		public override int CommandTimeout { get; set; } = 30;

		/// <summary>
		/// Not read by this stub: the text always runs as T-SQL, where SqlClient calls a stored
		/// procedure by name when this is StoredProcedure.
		/// </summary>
		public override CommandType CommandType { get; set; } = CommandType.Text;

		public override bool DesignTimeVisible { get; set; }

		public override UpdateRowSource UpdatedRowSource { get; set; }

		public new SqlConnection Connection
		{
			get { return connection; }
			set { connection = value; }
		}

		protected override DbConnection DbConnection
		{
			get { return connection; }
			set { connection = (SqlConnection)value; }
		}

		public new SqlParameterCollection Parameters
		{
			get { return parameters; }
		}

		protected override DbParameterCollection DbParameterCollection
		{
			get { return parameters; }
		}

		public new SqlTransaction Transaction
		{
			get { return transaction; }
			set { transaction = value; }
		}

		protected override DbTransaction DbTransaction
		{
			get { return transaction; }
			set { transaction = (SqlTransaction)value; }
		}

		public override void Cancel()
		{
			NpgsqlCommand command = running;
			if (command != null)
				command.Cancel();
		}

		public new SqlParameter CreateParameter()
		{
			return new SqlParameter();
		}

		protected override DbParameter CreateDbParameter()
		{
			return CreateParameter();
		}

		/// <summary>
		/// Does nothing in this stub; SqlClient prepares the statement on the server and throws
		/// when a variable-length parameter has no Size set.
		/// </summary>
		public override void Prepare()
		{
		}

		public override int ExecuteNonQuery()
		{
			NpgsqlCommand command = Translate();
			if (command == null)
				return -1;
			try
			{
				return command.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				throw SqlException.From(e, connection.Database, false, command.CommandText);
			}
			finally
			{
				Finished(command);
			}
		}

		public override object ExecuteScalar()
		{
			using (SqlDataReader reader = ExecuteReader())
			{
				if (reader.Read() && reader.FieldCount > 0)
					return reader.GetValue(0);
				return null;
			}
		}

		public new SqlDataReader ExecuteReader()
		{
			return ExecuteReader(CommandBehavior.Default);
		}

		public new SqlDataReader ExecuteReader(CommandBehavior behavior)
		{
			NpgsqlCommand command = Translate();
			if (command == null)
				command = new NpgsqlCommand("SELECT 1 WHERE false", connection.Connection);
			try
			{
				return new SqlDataReader(this, command, command.ExecuteReader(behavior));
			}
			catch (Exception e)
			{
				Finished(command);
				throw SqlException.From(e, connection.Database, false, command.CommandText);
			}
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return ExecuteReader(behavior);
		}

		internal Exception Failed(Exception e, NpgsqlCommand command)
		{
			return SqlException.From(e, connection.Database, false, command.CommandText);
		}

		internal void Finished(NpgsqlCommand command)
		{
			if (running == command)
				running = null;
			command.Dispose();
		}

		/// <summary>The PostgreSQL command for this T-SQL, or null when the T-SQL has nothing to do here.</summary>
		private NpgsqlCommand Translate()
		{
			if (connection == null)
				throw new InvalidOperationException("ExecuteReader: Connection property has not been initialized.");
			NpgsqlConnection npgsql = connection.Connection;

			TSqlTranslation translation = TSqlTranslator.Translate(commandText, connection.ServerMajorVersion);
			if (translation.NotSupported != null)
				throw new SqlException(translation.NotSupported, 50000, null);
			if (translation.Sql == null)
				return null;
			if (translation.DropsDatabase)
				NpgsqlConnection.ClearAllPools(); // idle pooled connections would hold the database open
			if (translation.DropsDatabase || translation.Sql.StartsWith("CREATE DATABASE", StringComparison.Ordinal))
				PostgresCatalog.Forget();

			NpgsqlCommand command = new NpgsqlCommand(translation.Sql, npgsql);
			if (transaction != null)
				command.Transaction = transaction.Transaction;
			command.CommandTimeout = CommandTimeout;
			foreach (SqlParameter parameter in parameters.Parameters)
				command.Parameters.Add(parameter.ToNpgsql(translation.LikeParameters.Contains(parameter.Name)));
			running = command;
			return command;
		}
	}
}
