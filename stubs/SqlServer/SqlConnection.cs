// SQL Server stand-in (part of stubs/SqlServer, not Microsoft's code): SqlConnection over a
// PostgreSQL connection (Npgsql). It reads the SQL Server connection string SiTiming stores
// (server=host,port;database=…;uid=…;pwd=…, or Data Source / Initial Catalog / User ID / Password /
// Integrated Security) and connects to PostgreSQL: "(local)", "." and "(localdb)" are this machine,
// an instance name is dropped, and SQL Server's default port 1433 (or no port) means PostgreSQL's
// default port 5432. With no database it connects to PostgreSQL's maintenance database "postgres",
// as SQL Server uses the login's default database; with no user name it logs in as the user running
// the program (Integrated Security).
using System.Data.Common;
using Npgsql;

namespace System.Data.SqlClient
{
	internal sealed class SqlConnection : DbConnection
	{
		private const int SqlServerDefaultPort = 1433;
		private const int PostgreSqlDefaultPort = 5432;
		internal const string MaintenanceDatabase = "postgres";

		private string connectionString = string.Empty;
		private string database = string.Empty;
		private string dataSource = string.Empty;
		private NpgsqlConnection connection;

		public SqlConnection()
		{
		}

		public SqlConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public override string ConnectionString
		{
			get { return connectionString; }
			set
			{
				connectionString = value ?? string.Empty;
				ToNpgsql(connectionString, out database, out dataSource);
			}
		}

		public override string Database
		{
			// Gives "postgres" when the connection string names no database, where SqlClient gives
			// an empty string until the server reports one.
			get { return string.IsNullOrEmpty(database) ? MaintenanceDatabase : database; }
		}

		public override string DataSource
		{
			get { return dataSource; }
		}

		/// <summary>
		/// The PostgreSQL server's version text, not SqlClient's "##.##.####" SQL Server version.
		/// </summary>
		public override string ServerVersion
		{
			get
			{
				if (connection == null)
					throw new InvalidOperationException("Invalid operation. The connection is closed.");
				return connection.ServerVersion;
			}
		}

		public override ConnectionState State
		{
			get
			{
				if (connection == null)
					return ConnectionState.Closed;
				if (connection.FullState.HasFlag(ConnectionState.Broken))
					return ConnectionState.Broken;
				return connection.State;
			}
		}

		internal NpgsqlConnection Connection
		{
			get
			{
				if (connection == null || State != ConnectionState.Open)
					throw new InvalidOperationException("The connection's current state is closed: it requires an open and available Connection.");
				return connection;
			}
		}

		internal int ServerMajorVersion
		{
			get { return Connection.PostgreSqlVersion.Major; }
		}

		public override void Open()
		{
			if (connection != null && State == ConnectionState.Open)
				throw new InvalidOperationException("The connection was not closed. The connection's current state is open.");
			Close();

			NpgsqlConnection opening = new NpgsqlConnection(ToNpgsql(connectionString, out database, out dataSource));
			try
			{
				opening.Open();
				if (!string.IsNullOrEmpty(database))
					PostgresCatalog.Ensure(opening);
			}
			catch (Exception e)
			{
				opening.Dispose();
				throw SqlException.From(e, database, true);
			}
			connection = opening;
		}

		public override void Close()
		{
			if (connection != null)
			{
				connection.Dispose();
				connection = null;
			}
		}

		public override void ChangeDatabase(string databaseName)
		{
			try
			{
				Connection.ChangeDatabase(databaseName);
				database = databaseName;
				PostgresCatalog.Ensure(connection);
			}
			catch (Exception e)
			{
				throw SqlException.From(e, databaseName, true);
			}
		}

		public new SqlTransaction BeginTransaction()
		{
			return (SqlTransaction)BeginDbTransaction(IsolationLevel.Unspecified);
		}

		public new SqlTransaction BeginTransaction(IsolationLevel isolationLevel)
		{
			return (SqlTransaction)BeginDbTransaction(isolationLevel);
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			try
			{
				return new SqlTransaction(this, Connection.BeginTransaction(isolationLevel == IsolationLevel.Unspecified ? IsolationLevel.ReadCommitted : isolationLevel));
			}
			catch (Exception e)
			{
				throw SqlException.From(e, database, false);
			}
		}

		public new SqlCommand CreateCommand()
		{
			return new SqlCommand(null, this);
		}

		protected override DbCommand CreateDbCommand()
		{
			return CreateCommand();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Close();
			base.Dispose(disposing);
		}

		/// <summary>The PostgreSQL connection string for a SQL Server one.</summary>
		internal static string ToNpgsql(string sqlServerConnectionString, out string database, out string server)
		{
			DbConnectionStringBuilder given = new DbConnectionStringBuilder();
			given.ConnectionString = sqlServerConnectionString;

			server = Value(given, "server", "data source", "address", "addr", "network address") ?? string.Empty;
			database = Value(given, "database", "initial catalog") ?? string.Empty;
			string user = Value(given, "uid", "user id", "user", "username");
			string password = Value(given, "pwd", "password");

			string host = server.Trim();
			int colon = host.IndexOf(':');
			if (colon >= 0 && colon <= 3)
				host = host.Substring(colon + 1); // tcp:, np:, lpc: prefixes
			int port = PostgreSqlDefaultPort;
			int comma = host.IndexOf(',');
			if (comma >= 0)
			{
				int givenPort;
				if (int.TryParse(host.Substring(comma + 1).Trim(), out givenPort) && givenPort != SqlServerDefaultPort)
					port = givenPort;
				host = host.Substring(0, comma);
			}
			int backslash = host.IndexOf('\\');
			if (backslash >= 0)
				host = host.Substring(0, backslash); // instance name
			host = host.Trim();
			if (host.Length == 0 || host == "." || host.Equals("(local)", StringComparison.OrdinalIgnoreCase) || host.Equals("(localdb)", StringComparison.OrdinalIgnoreCase))
				host = "127.0.0.1";

			NpgsqlConnectionStringBuilder npgsql = new NpgsqlConnectionStringBuilder();
			npgsql.Host = host;
			npgsql.Port = port;
			npgsql.Database = database.Length == 0 ? MaintenanceDatabase : database;
			npgsql.Username = string.IsNullOrEmpty(user) ? Environment.UserName : user;
			if (!string.IsNullOrEmpty(password))
				npgsql.Password = password;
			npgsql.Enlist = false;

			int number;
			if (int.TryParse(Value(given, "connect timeout", "connection timeout", "timeout"), out number))
				npgsql.Timeout = Math.Max(1, Math.Min(number, 1024));
			bool flag;
			if (bool.TryParse(Value(given, "pooling"), out flag))
				npgsql.Pooling = flag;
			if (int.TryParse(Value(given, "max pool size"), out number))
				npgsql.MaxPoolSize = number;
			string application = Value(given, "application name", "app");
			if (!string.IsNullOrEmpty(application))
				npgsql.ApplicationName = application;

			return npgsql.ConnectionString;
		}

		private static string Value(DbConnectionStringBuilder builder, params string[] keys)
		{
			foreach (string key in keys)
			{
				object value;
				if (builder.TryGetValue(key, out value) && value != null)
					return value.ToString();
			}
			return null;
		}
	}
}
