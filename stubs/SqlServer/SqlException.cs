// SQL Server stand-in (part of stubs/SqlServer, not Microsoft's code): the SqlException the data
// layer catches, made from what PostgreSQL (through Npgsql) reports. Server errors carry the SQL
// Server error number the code checks (3D000 database missing -> 4060, 40P01 deadlock -> 1205, …)
// and no inner exception; network trouble carries a Win32Exception with the socket error and the
// SQL Server wording the retry logic looks for ("a network-related…", "a transport-level error",
// "timeout expired").
using System.ComponentModel;
using System.Data.Common;
using System.IO;
using System.Net.Sockets;
using Npgsql;

namespace System.Data.SqlClient
{
	internal sealed class SqlException : DbException
	{
		private readonly int number;

		internal SqlException(string message, int number, Exception innerException)
			: base(message, innerException)
		{
			this.number = number;
		}

		/// <summary>
		/// The one detail this stub keeps; SqlClient takes Number from the first entry of Errors
		/// and also gives Class, State and Server, which are absent here.
		/// </summary>
		public int Number
		{
			get { return number; }
		}

		/// <summary>Exceptions that come from the server or the line to it, as SqlException; others as they are.</summary>
		internal static Exception From(Exception e, string database, bool opening, string sql = null)
		{
			if (e is SqlException || !(e is NpgsqlException || e is IOException || e is SocketException || e is TimeoutException))
				return e;

			SqlException result = Map(e, database, opening);
			if (sql != null)
				result.Data["PostgreSQL"] = sql;
			return result;
		}

		private static SqlException Map(Exception e, string database, bool opening)
		{
			PostgresException server = e as PostgresException;
			if (server != null)
			{
				string detail = " (PostgreSQL " + server.SqlState + ": " + server.MessageText + ")";
				switch (server.SqlState)
				{
					case "3D000":
						if (!opening)
							return new SqlException("Cannot drop or use the database, because it does not exist or you do not have permission." + detail, 3701, null);
						return new SqlException("Cannot open database \"" + database + "\" requested by the login. The login failed." + detail, 4060, null);
					case "40P01":
					case "40001":
						return new SqlException("Transaction was deadlocked on lock resources with another process and has been chosen as the deadlock victim. Rerun the transaction." + detail, 1205, null);
					case "28P01":
					case "28000":
						return new SqlException("Login failed." + detail, 18456, null);
					case "23505":
						return new SqlException("Violation of UNIQUE KEY constraint. Cannot insert duplicate key." + detail, 2627, null);
					case "23503":
						return new SqlException("The statement conflicted with the FOREIGN KEY constraint." + detail, 547, null);
					case "23502":
						return new SqlException("Cannot insert the value NULL into a column that does not allow nulls." + detail, 515, null);
					case "22001":
						return new SqlException("String or binary data would be truncated." + detail, 8152, null);
					case "42P01":
						return new SqlException("Invalid object name." + detail, 208, null);
					case "42703":
						return new SqlException("Invalid column name." + detail, 207, null);
					case "42601":
						return new SqlException("Incorrect syntax." + detail, 102, null);
					case "42P04":
						return new SqlException("The database already exists. Choose a different database name." + detail, 1801, null);
					case "42P07":
					case "42710":
						return new SqlException("There is already an object with this name in the database." + detail, 2714, null);
					case "55006":
						return new SqlException("Cannot drop the database because it is currently in use." + detail, 3702, null);
					case "42501":
						return new SqlException("Permission denied." + detail, 262, null);
					case "22012":
						return new SqlException("Divide by zero error encountered." + detail, 8134, null);
					case "22003":
						return new SqlException("Arithmetic overflow error." + detail, 8115, null);
					case "57014":
						return Timeout(e);
					case "57P01":
					case "57P02":
					case "57P03":
						return new SqlException("A transport-level error has occurred when receiving results from the server." + detail, 10054, new Win32Exception(10054));
					default:
						return new SqlException(server.MessageText + detail, 50000, null);
				}
			}

			for (Exception inner = e; inner != null; inner = inner.InnerException)
				if (inner is TimeoutException)
					return Timeout(e);

			for (Exception inner = e; inner != null; inner = inner.InnerException)
			{
				SocketException socket = inner as SocketException;
				if (socket != null)
				{
					int code = (int)socket.SocketErrorCode;
					if (opening)
						return new SqlException("A network-related or instance-specific error occurred while establishing a connection to SQL Server. The server was not found or was not accessible. (" + socket.Message + ")", code, new Win32Exception(code));
					return new SqlException("A transport-level error has occurred when receiving results from the server. (" + socket.Message + ")", code, new Win32Exception(code));
				}
			}

			for (Exception inner = e; inner != null; inner = inner.InnerException)
				if (inner is IOException || inner is EndOfStreamException)
				{
					if (opening)
						return new SqlException("A network-related or instance-specific error occurred while establishing a connection to SQL Server. (" + inner.Message + ")", 10054, new Win32Exception(10054));
					return new SqlException("A transport-level error has occurred when receiving results from the server. (" + inner.Message + ")", 10054, new Win32Exception(10054));
				}

			return new SqlException(e.Message, 50000, e);
		}

		private static SqlException Timeout(Exception e)
		{
			return new SqlException("Timeout expired.  The timeout period elapsed prior to completion of the operation or the server is not responding.", -2, new Win32Exception(258));
		}
	}
}
