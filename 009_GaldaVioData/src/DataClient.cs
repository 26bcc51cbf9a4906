/*
 * Wraps an ADO.NET connection in a command pipeline that retries on failure, and adds a SQL Server
 * implementation. Open stores the timeout and the two callback delegates, opens the provider
 * connection and reads server details. ExecuteSQL, GetData and RunTransaction each wrap a small
 * runner whose Execute(attempt) method is driven by ExecuteDatabaseCommand. That loop reopens a
 * broken or closed connection, classifies each failure through the overridable
 * IsExceptionThatShouldRetry, logs it as a DatabaseCommandException, and then either retries or
 * throws. The shared currentTransaction field ties these together: while a transaction runs,
 * GetCommand enlists new commands in it and per-command retries are switched off, so only the
 * whole transaction is retried.
 */
using System;
using System.Data.SqlClient;
using System.Data.Common;
using System.Diagnostics;
using System.Collections.Generic;
using System.Management;
using System.ComponentModel;
using System.Threading;
using GaldaVio.Base;
using GaldaVio.Constants;
using System.Data;

namespace GaldaVio.Data
{
	/// <summary>
	/// Subclasses supply the provider connection, parameter objects, placeholder syntax and error
	/// classification; the base owns the retry loop and the transaction state.
	/// </summary>
	public abstract class DataClient
	{
		private ConnectionString connectionString;
		/// <summary>
		/// Command timeout that GetCommand copies onto each new command; Open sets it and
		/// ChangeTimeout swaps it temporarily.
		/// </summary>
		private int timeout;
		/// <summary>
		/// Consulted only after the automatic retries for a retryable failure are used up; a true
		/// result allows another attempt.
		/// </summary>
		private ShouldRetryDelegate shouldRetryDelegate;
		/// <summary>
		/// Receives every wrapped failure, including ones that will be retried, before the retry or
		/// throw happens.
		/// </summary>
		private LogDatabaseExceptionDelegate logDatabaseException;

		private DbConnection connection;
		/// <summary>
		/// Non-null only while SqlTransactionRunner.Execute runs; it routes GetCommand into the
		/// transaction and turns off per-command retries in ExecuteSQL and GetData.
		/// </summary>
		private DataTransaction currentTransaction;

		protected abstract DbConnection CreateConnection(ConnectionString connectionString);
		protected abstract DbParameter GetNewParameter(string name, object value);
		public abstract string Parameter(string parameterName);

		protected abstract bool IsDatabaseNotExistException(Exception e);

		public abstract bool CheckTableExists(string tableName);

		/// <summary>
		/// Walks e and its InnerException chain and returns the first exception assignable to T, or
		/// null when none is, including when e is null.
		/// </summary>
		public static T FindDbException<T>(Exception e) where T : Exception
		{
			Exception ex = e;
			while (ex != null)
			{
				if (ex is T)
					return ex as T;
				ex = ex.InnerException;
			}
			return null;
		}

		protected DataClient(ConnectionString connectionString)
		{
			this.connectionString = connectionString;
		}

		/// <summary>
		/// Returns a result instead of throwing: NotOpened when the connection string is not set,
		/// Opened on success, or HadException carrying the failure and whether the provider reports
		/// a missing database.
		/// </summary>
		internal OpenDataClientReturnValue Open(int timeout, ShouldRetryDelegate shouldRetryDelegate, LogDatabaseExceptionDelegate logDatabaseException)
		{
			OpenDataClientReturnValue returnValue;

			// Stored before connecting because ReadDatabaseInformation runs queries through
			// GetData, which already uses the timeout and both delegates.
			this.timeout = timeout;
			this.shouldRetryDelegate = shouldRetryDelegate;
			this.logDatabaseException = logDatabaseException;
			if (!connectionString.IsSet)
			{
				returnValue = OpenDataClientReturnValue.NotOpened();
			}
			else
			{
				try
				{
					connection = CreateConnection(ConnectionString);
					connection.Open();
					ReadDatabaseInformation();
					returnValue = OpenDataClientReturnValue.Opened();
				}
				catch (Exception e)
				{
					returnValue = OpenDataClientReturnValue.HadException(e, IsDatabaseNotExistException(e));
				}
			}
			// A partially opened connection, for example one whose ReadDatabaseInformation
			// override threw, is closed and dropped so the client is left unopened.
			if (!returnValue.HasOpened && connection != null)
			{
				connection.Close();
				connection = null;
			}

			return returnValue;
		}

		/// <summary>
		/// Does nothing when no connection is held, so it may be called more than once.
		/// </summary>
		internal void Close()
		{
			if (connection != null)
			{
				connection.Close();
				connection = null;
			}
		}

		/// <summary>
		/// Creates a fresh command on each call, enlisted in the running transaction when there is
		/// one, and copies the current timeout onto it; later timeout changes do not reach commands
		/// already created.
		/// </summary>
		private DbCommand GetCommand()
		{
			DbCommand command;
			if (currentTransaction != null)
				command = currentTransaction.CreateCommand();
			else
				command = connection.CreateCommand();
			command.CommandTimeout = timeout;

			return command;
		}

		/// <summary>
		/// The returned object captures the previous timeout before the change, so disposing it,
		/// typically through using, restores that value; nested changes unwind correctly only when
		/// disposed in reverse order.
		/// </summary>
		internal IDisposable ChangeTimeout(int newTimeout)
		{
			TemporaryTimeoutChanger temporaryTimeoutChanger = new TemporaryTimeoutChanger(this);
			timeout = newTimeout;

			return temporaryTimeoutChanger;
		}

		/// <summary>
		/// The attempt number passed in starts at 1 and rises by one on each retry.
		/// </summary>
		private delegate void ExecuteDatabaseCommandDelegate(int attempt);

		/// <summary>
		/// Runs the delegate until it succeeds or a failure is classified as not retryable; in that
		/// case the wrapped exception is thrown.
		/// </summary>
		private void ExecuteDatabaseCommand(ExecuteDatabaseCommandDelegate executeDatabaseCommandDelegate, bool doRetries, Database.TransactionReloadDataDelegate rollbackChangesDelegate)
		{
			// Captured once on entry so every wrapped exception reports the caller's stack rather
			// than the retry loop's.
			StackTrace stackTrace = new StackTrace(true);
			int attempt = 0;
			bool success = false;
			do
			{
				attempt++;
				try
				{
					// Before each attempt, reopens a connection that an earlier failure left
					// broken or closed.
					if (connection.State == ConnectionState.Broken || connection.State == ConnectionState.Closed)
					{
						connection.Open();
					}
					executeDatabaseCommandDelegate(attempt);
					success = true;
				}
				catch (Exception e)
				{
					DatabaseCommandExceptionRetryType retryType = DatabaseCommandExceptionRetryType.None;
					if (doRetries)
					{
						retryType = IsExceptionThatShouldRetry(e);
						// A User result from the classifier becomes an automatic retry for
						// attempts 1 to 4. From attempt 5 on, shouldRetryDelegate decides, and
						// with no delegate the failure is thrown. For example, a timeout on every
						// attempt sleeps and retries four times, then on attempt 5 asks the
						// delegate.
						if (retryType == DatabaseCommandExceptionRetryType.User)
						{
							retryType = DatabaseCommandExceptionRetryType.None;
							if (attempt < 5)
								retryType = DatabaseCommandExceptionRetryType.Auto;
							else if (shouldRetryDelegate != null)
							{
								// Passes the delegate the first exception in the chain that is not
								// a DatabaseCommandException, starting with e itself; if every
								// link is one, e is passed.
								Exception innerMostException = e;
								Exception ex = e;
								while (ex != null)
								{
									if (!(ex is DatabaseCommandException))
									{
										innerMostException = ex;
										break;
									}
									ex = ex.InnerException;
								}

								if (shouldRetryDelegate(innerMostException))
									retryType = DatabaseCommandExceptionRetryType.User;
							}
						}
					}
					// The retry decision goes into the message and RetryType, so the log shows
					// whether this failure will be retried.
					DatabaseCommandException databaseCommandException = new DatabaseCommandException(e, stackTrace, retryType);
					if (logDatabaseException != null)
						logDatabaseException(databaseCommandException);

					// The caller's reload callback runs after every failure, whether or not
					// another attempt follows, so in-memory state can be reset before a retry.
					if (rollbackChangesDelegate != null)
						rollbackChangesDelegate();

					// Only automatic retries pause for 500 ms; a User retry approved by the
					// delegate loops at once. An Auto result that comes straight from the
					// classifier is not limited by the attempt count.
					if (retryType == DatabaseCommandExceptionRetryType.Auto)
						Thread.Sleep(500);

					if (retryType == DatabaseCommandExceptionRetryType.None)
						throw databaseCommandException;
				}
			} while (!success);
		}

		internal void RunTransaction(Database database, Database.TransactionDataChangesDelegate dataChangesDelegate, Database.TransactionReloadDataDelegate rollbackChangesDelegate, Database.TransactionSuccessDelegate successDelegate, Database.TransactionFailDelegate failDelegate, bool doRetries, int numberForceRetries)
		{
			Exception exception = null;
			try
			{
				// numberForceRetries makes the first N attempts throw ForceRetryException after
				// running the changes. With doRetries true these are retried, so for N = 2 the
				// changes run three times and only the third attempt commits.
				SqlTransactionRunner sqlTransactionRunner = new SqlTransactionRunner(database, this, dataChangesDelegate, numberForceRetries);
				ExecuteDatabaseCommand(sqlTransactionRunner.Execute, doRetries, rollbackChangesDelegate);
			}
			catch (Exception e)
			{
				exception = e;
			}
			if (exception == null)
			{
				if (successDelegate != null)
					successDelegate();
			}
			else
			{
				if (failDelegate != null)
					failDelegate(exception);
			}
		}

		internal void ExecuteSQL(DataTransaction transaction, DataTable.SqlBuilder sql)
		{
			ExecuteSQL(sql.Sql, sql.Parameters);
		}

		protected internal void ExecuteSQL(DataTransaction transaction, string sql, params DataParameter[] parameters)
		{
			ExecuteSQL(sql, parameters);
		}

		/// <summary>
		/// Retries per command only outside a transaction; inside one, a failure propagates to the
		/// transaction runner so the whole transaction is retried or failed.
		/// </summary>
		private void ExecuteSQL(string sql, params DataParameter[] parameters)
		{
			SqlExecutor sqlExecutor = new SqlExecutor(this, sql, parameters);
			ExecuteDatabaseCommand(sqlExecutor.Execute, currentTransaction == null, null);
		}

		/// <summary>
		/// Returns the rows from the successful attempt, with each column kept in reader order,
		/// names lowercased and database NULL mapped to null.
		/// </summary>
		internal ReadData[] GetData(string sql, params DataParameter[] parameters)
		{
			SqlDataGetter sqlDataGetter = new SqlDataGetter(this, sql, parameters);
			ExecuteDatabaseCommand(sqlDataGetter.Execute, currentTransaction == null, null);
			return sqlDataGetter.Data;
		}

		public ConnectionString ConnectionString { get { return connectionString; } }

		/// <summary>
		/// Open calls this right after the connection opens; the base does nothing.
		/// </summary>
		public virtual void ReadDatabaseInformation()
		{ }

		/// <summary>
		/// Text placed before an index definition; empty unless a provider overrides it.
		/// </summary>
		internal virtual string IndexTypeQualifier(bool isPK)
		{
			return string.Empty;
		}

		/// <summary>
		/// Checks only e itself, not its inner exceptions: the test-only ForceRetryException is
		/// retried automatically and anything else is not retried.
		/// </summary>
		protected virtual DatabaseCommandExceptionRetryType IsExceptionThatShouldRetry(Exception e)
		{
			if (e is ForceRetryException)
				return DatabaseCommandExceptionRetryType.Auto;
			return DatabaseCommandExceptionRetryType.None;
		}

		/// <summary>
		/// Returns null in the base class.
		/// </summary>
		public virtual string CheckSpaceRemaining()
		{
			return null;
		}

		/// <summary>
		/// Runs one non-query statement; each attempt builds a new command with freshly created
		/// parameters, so a retry does not reuse a failed command.
		/// </summary>
		private class SqlExecutor
		{
			private DataClient dataClient;
			private string sql;
			private DataParameter[] parameters;
			
			public SqlExecutor(DataClient dataClient, string sql, DataParameter[] parameters)
			{
				this.dataClient = dataClient;
				this.sql = sql;
				this.parameters = parameters;
			}

			public void Execute(int attempt)
			{
				DbCommand command = dataClient.GetCommand();

				command.CommandText = sql;
				foreach (DataParameter parameter in parameters)
					command.Parameters.Add(dataClient.GetNewParameter(parameter.Name, parameter.Value));

				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Runs one attempt of a transaction: a new DataTransaction per attempt, the caller's
		/// changes applied inside it, then commit or abort.
		/// </summary>
		private class SqlTransactionRunner
		{
			private Database database;
			private DataClient dataClient;
			private Database.TransactionDataChangesDelegate dataChangesDelegate;
			private int numberForceRetries;

			public SqlTransactionRunner(Database database, DataClient dataClient, Database.TransactionDataChangesDelegate dataChangesDelegate, int numberForceRetries)
			{
				this.database = database;
				this.dataClient = dataClient;
				this.dataChangesDelegate = dataChangesDelegate;
				this.numberForceRetries = numberForceRetries;
			}

			public void Execute(int attempt)
			{
				dataClient.currentTransaction = new DataTransaction(dataClient.connection);
				try
				{
					// The changes delegate receives the transaction; commands it issues through
					// ExecuteSQL or GetData pick it up through currentTransaction.
					dataChangesDelegate(dataClient.currentTransaction);

					if (attempt <= numberForceRetries)
						throw new ForceRetryException();

					// A transaction marked for manual abort is rolled back without error, so
					// RunTransaction still reports success.
					if (dataClient.currentTransaction.IsManualAbort)
					{
						dataClient.currentTransaction.Abort();
					}
					else
					{
						// Replication queue entries are written through the transaction before
						// Commit, and only on the non-abort path.
						dataClient.currentTransaction.WriteToReplicationQueue(database);
						dataClient.currentTransaction.Commit();
					}
				}
				catch (Exception)
				{
					// Any failure, including the forced test retry, rolls back this attempt before
					// rethrowing to the retry loop.
					dataClient.currentTransaction.Abort();
					throw;
				}
				finally
				{
					// Cleared in every case so later commands go back to the bare connection.
					dataClient.currentTransaction = null;
				}
			}
		}

		/// <summary>
		/// One result row, held as an ordered list of lowercased column names, types and values.
		/// </summary>
		public class ReadData
		{
			public class ReadDataField
			{
				private string fieldName;
				private Type fieldType;
				private object fieldValue;

				internal ReadDataField(string fieldName, Type fieldType, object fieldValue)
				{
					// Lowercased so that lookups through GetFieldByName ignore case.
					this.fieldName = fieldName.ToLower();
					this.fieldType = fieldType;
					this.fieldValue = fieldValue;
				}

				public string FieldName { get { return fieldName; } }
				public Type FieldType { get { return fieldType; } }
				public object FieldValue { get { return fieldValue; } }
				/// <summary>
				/// Also true for database NULL, since SqlDataGetter stores DBNull as null.
				/// </summary>
				public bool IsNull { get { return fieldValue == null; } }
			}

			private List<ReadDataField> fields = new List<ReadDataField>();

			internal ReadData()
			{ }
			
			public void Add(ReadDataField field)
			{
				fields.Add(field);
			}

			/// <summary>
			/// Returns a new array copy on every access.
			/// </summary>
			public ReadDataField[] Fields { get { return fields.ToArray(); } }
			/// <summary>
			/// Compares against the lowercased name and returns the first match, so with duplicate
			/// column names the earliest wins, and returns null when the name is absent. For
			/// example, "Name" finds a column read as NAME.
			/// </summary>
			public ReadDataField GetFieldByName(string fieldName)
			{
				foreach (ReadDataField field in Fields)
				{
					if (field.FieldName == fieldName.ToLower())
						return field;
				}
				return null;
			}
		}

		/// <summary>
		/// Reads all rows of a query into ReadData objects; Data is assigned only after the reader
		/// is fully consumed, so a failed attempt leaves the previous value in place.
		/// </summary>
		private class SqlDataGetter
		{
			private DataClient dataClient;
			private string sql;
			private DataParameter[] parameters;
			private ReadData[] data;
			
			public SqlDataGetter(DataClient dataClient, string sql, DataParameter[] parameters)
			{
				this.dataClient = dataClient;
				this.sql = sql;
				this.parameters = parameters;
			}

			public void Execute(int attempt)
			{
				List<ReadData> readData = new List<ReadData>();

				DbCommand command = dataClient.GetCommand();

				command.CommandText = sql;
				foreach (DataParameter parameter in parameters)
					command.Parameters.Add(dataClient.GetNewParameter(parameter.Name, parameter.Value));

				using (DbDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						ReadData readDataRow = new ReadData();
						// VisibleFieldCount leaves out hidden columns that a provider may add to
						// the result.
						for (int i = 0; i < reader.VisibleFieldCount; i++)
						{
							object fieldValue = null;
							if (!reader.IsDBNull(i))
								fieldValue = reader.GetValue(i);

							readDataRow.Add(new ReadData.ReadDataField(reader.GetName(i), reader.GetFieldType(i), fieldValue));
						}
						readData.Add(readDataRow);
					}
				}

				data = readData.ToArray();
			}

			public ReadData[] Data { get { return data; } }
		}

		/// <summary>
		/// Three outcomes: Opened with HasOpened true, NotOpened with no exception, and
		/// HadException with HasOpened false and the failure attached.
		/// </summary>
		public class OpenDataClientReturnValue
		{
			public static OpenDataClientReturnValue HadException(Exception e, bool wasDbNotExistException)
			{
				OpenDataClientReturnValue o = new OpenDataClientReturnValue();
				o.exception = e;
				o.wasDbNotExistException = wasDbNotExistException;
				return o;
			}

			public static OpenDataClientReturnValue Opened()
			{
				OpenDataClientReturnValue o = new OpenDataClientReturnValue();
				o.hasOpened = true;
				return o;
			}

			public static OpenDataClientReturnValue NotOpened()
			{
				return new OpenDataClientReturnValue();
			}

			private OpenDataClientReturnValue()
			{ }
			
			private Exception exception;
			private bool wasDbNotExistException;

			public Exception Exception { get { return this.exception; } }
			public bool WasDbNotExistException { get { return this.wasDbNotExistException; } }

			private bool hasOpened;
			public bool HasOpened { get { return this.hasOpened; } }
		}

		public delegate bool ShouldRetryDelegate(Exception e);

		public delegate void LogDatabaseExceptionDelegate(Exception e);

		/// <summary>
		/// None throws, Auto sleeps and retries, and User retries when the delegate approves; the
		/// loop turns a User classification into Auto for the first four attempts.
		/// </summary>
		public enum DatabaseCommandExceptionRetryType
		{
			None,
			Auto,
			User
		}

		/// <summary>
		/// Wrapper that the retry loop logs or throws; the original exception is its
		/// InnerException.
		/// </summary>
		public class DatabaseCommandException : Exception
		{
			private StackTrace stack;
			private DatabaseCommandExceptionRetryType retryType;

			private static string RetryMessage(DatabaseCommandExceptionRetryType retryType)
			{
				switch (retryType)
				{
					case DatabaseCommandExceptionRetryType.Auto:
						return " [Automatic Retry]";
					case DatabaseCommandExceptionRetryType.User:
						return " [User Retry]";
					default:
						return string.Empty;
				}
			}

			public DatabaseCommandException(Exception e, StackTrace stack, DatabaseCommandExceptionRetryType retryType)
				: base("Database action failed with error:" + RetryMessage(retryType), e)
			{
				this.stack = stack;
				this.retryType = retryType;
			}

			/// <summary>
			/// Reports the stack captured when ExecuteDatabaseCommand was entered, not the point
			/// where this object was thrown.
			/// </summary>
			public override string StackTrace { get { return stack.ToString(); } }
			public DatabaseCommandExceptionRetryType RetryType { get { return retryType; } }
		}

		/// <summary>
		/// Captures the timeout in force at construction; Dispose writes it back.
		/// </summary>
		private class TemporaryTimeoutChanger : IDisposable
		{
			private DataClient dataClient;
			private int oldTimeout;

			public TemporaryTimeoutChanger(DataClient dataClient)
			{
				this.dataClient = dataClient;
				this.oldTimeout = dataClient.timeout;
			}

			public void Dispose()
			{
				dataClient.timeout = oldTimeout;
			}
		}

		/// <summary>
		/// Thrown by SqlTransactionRunner for forced attempts; the base classifier maps it to Auto.
		/// </summary>
		private class ForceRetryException : Exception
		{
			public ForceRetryException() : base("Testing Retry") { }
		}

		/// <summary>
		/// SQL Server implementation over SqlClient, with @-prefixed parameters and server, file
		/// and language details read when the connection opens.
		/// </summary>
		public class SQLServerClient : DataClient
		{
			internal SQLServerClient(ConnectionString connectionString)
				: base(connectionString)
			{ }
			
			protected override DbConnection CreateConnection(ConnectionString connectionString)
			{
				return new SqlConnection(connectionString.ToString());
			}

			private string versionText = string.Empty;
			private Version version;
			private bool versionUnsupported;
			private string dbCollation = string.Empty;
			private string userLanguage = string.Empty;
			private bool nearlyFull;
			private SQLServerFileInfo[] fileInfo;

			/// <summary>
			/// Builds a display label from the server and database keys; for example, server
			/// "host,1433" and database "Sales" give host\Sales. Returns empty when there is no
			/// server key and leaves out the database part when that key is missing.
			/// </summary>
			public static string ConnectionLegend(ConnectionString connectionString)
			{
				string legend = string.Empty;
				if (connectionString.ContainsKey("server"))
				{
					legend = connectionString.GetValue("server");
					if (legend.Contains(",")) // remove any port number
						legend = legend.Substring(0, legend.IndexOf(","));
					if (connectionString.ContainsKey("database"))
						legend += "\\" + connectionString.GetValue("database");
				}
				return legend;
			}

			/// <summary>
			/// Wraps an identifier in brackets and doubles any closing bracket, so a]b becomes
			/// [a]]b]; null becomes [].
			/// </summary>
			private static string QuoteName(string name)
			{
				return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
			}

			/// <summary>
			/// Doubles single quotes but adds no surrounding quotes; callers place the result
			/// inside N'...'.
			/// </summary>
			private static string QuoteLiteral(string value)
			{
				return (value ?? string.Empty).Replace("'", "''");
			}

			public static System.Exception CreateDatabase(ConnectionString connectionString)
			{
				string databaseName = QuoteName(connectionString.GetValue("database"));
				// Creates the database, then switches it to simple recovery; if the first command
				// fails, the second does not run.
				return ConnectNoDBAndRunCommands(connectionString, null, "CREATE DATABASE " + databaseName, "ALTER DATABASE " + databaseName + " SET RECOVERY SIMPLE");
			}

			public static Exception RestoreDatabase(ConnectionString connectionString, string backupFilePath)
			{
				// Uses a 1000-second command timeout for the restore; the backup path is embedded
				// as a literal with its quotes doubled.
				return ConnectNoDBAndRunCommands(connectionString, 1000, "RESTORE DATABASE " + QuoteName(connectionString.GetValue("database")) + " FROM DISK = N'" + QuoteLiteral(backupFilePath) + "' WITH FILE = 1");
			}

			public static System.Exception DropDatabase(ConnectionString connectionString)
			{
				return ConnectNoDBAndRunCommands(connectionString, null, "DROP DATABASE " + QuoteName(connectionString.GetValue("database")));
			}
			
			/// <summary>
			/// Returns the first exception instead of throwing, or null when all commands ran.
			/// Commands run in order and stop at the first failure, and the connection is closed
			/// whenever it was created.
			/// </summary>
			private static System.Exception ConnectNoDBAndRunCommands(ConnectionString connectionString, int? commandTimeout, params string[] sqls)
			{
				SqlConnection connection = null;
				try
				{
					ConnectionString databaseNameConnectionString = new ConnectionString(connectionString.ToString()); // copy so as not to damage current object
					// Connects without the database key, so the target database need not exist or
					// be free for these commands.
					databaseNameConnectionString.Remove("database");
					connection = new SqlConnection(databaseNameConnectionString.ToString());
					
					connection.Open();

					foreach (string sql in sqls)
					{
						DbCommand command = connection.CreateCommand();
						command.CommandText = sql;
						if (commandTimeout.HasValue)
							command.CommandTimeout = commandTimeout.Value;
						command.ExecuteNonQuery();
					}
						
					return null;
				}
				catch (Exception e)
				{
					return e;
				}
				finally
				{
					if (connection != null)
						connection.Close();
				}
			}

			/// <summary>
			/// Each query has its own try, so a failure leaves only that value at its reset
			/// default, and no error here reaches Open.
			/// </summary>
			public override void ReadDatabaseInformation()
			{
				base.ReadDatabaseInformation();

				version = null;
				versionText = string.Empty;
				versionUnsupported = false;
				try
				{
					// Expects a dotted version string; for example, 15.0.2000.5 gives Major 15,
					// Minor 0 and the 2019 label. A null or unparsable value throws and leaves
					// version null.
					ReadData[] sqlServerVersionData = GetData("SELECT SERVERPROPERTY('productversion')");
					if (sqlServerVersionData.Length == 1 && sqlServerVersionData[0].Fields.Length == 1)
					{
						version = new Version((string)sqlServerVersionData[0].Fields[0].FieldValue);
						versionText = "Version: " + version.ToString();
						if (version != null)
						{
							if (version.Major == 15 && version.Minor == 0)
								versionText += " (SQL Server 2019)";
							else if (version.Major == 14 && version.Minor == 0)
								versionText += " (SQL Server 2017)";
							else if (version.Major == 13 && version.Minor == 0)
								versionText += " (SQL Server 2016)";
							else if (version.Major == 12 && version.Minor == 0)
								versionText += " (SQL Server 2014)";
							else if (version.Major == 11 && version.Minor == 0)
								versionText += " (SQL Server 2012)";
							else if (version.Major == 10 && version.Minor == 50)
								versionText += " (SQL Server 2008R2)";
							else if (version.Major == 10 && version.Minor == 0)
								versionText += " (SQL Server 2008)";
							else if (version.Major == 9 && version.Minor == 0)
								versionText += " (SQL Server 2005)";
							else if (version.Major == 8 && version.Minor == 0)
							{
								// Only the recognised releases 8.0 and older set
								// VersionUnsupported; unknown versions do not.
								versionText += " (SQL Server 2000/MSDE)";
								versionUnsupported = true;
							}
							else if (version.Major == 7 && version.Minor == 0)
							{
								versionText += " (SQL Server 7)";
								versionUnsupported = true;
							}
							else if (version.Major == 6 && version.Minor == 50)
							{
								versionText += " (SQL Server 6.5)";
								versionUnsupported = true;
							}
							else if (version.Major == 6 && version.Minor == 0)
							{
								versionText += " (SQL Server 6)";
								versionUnsupported = true;
							}
							else
								versionText += " [Unknown version of SQL Server]";
						}
					}
				}
				catch (Exception)
				{ }

				nearlyFull = false;
				fileInfo = null;
				try
				{
					List<SQLServerFileInfo> tempFileInfo = new List<SQLServerFileInfo>();
					// Rows come ordered by type. The Type column is unboxed as a byte and the two
					// size columns as int, so a value of another type throws and leaves FileInfo
					// null.
					foreach (ReadData readData in GetData("SELECT Name, Type, Size, FILEPROPERTY(Name, 'SpaceUsed') FROM sys.database_files ORDER BY Type"))
					{
						bool? isLogFile;
						switch ((byte)readData.Fields[1].FieldValue) // Type
						{
							case 0:
								isLogFile = false;
								break;
							case 1:
								isLogFile = true;
								break;
							default:
								isLogFile = null;
								break;
						}
						// Files whose type is neither 0 nor 1 are skipped rather than listed.
						if (isLogFile.HasValue)
						{
							SQLServerFileInfo fileInfo = new SQLServerFileInfo(this, (string)readData.Fields[0].FieldValue, isLogFile.Value, (int)readData.Fields[2].FieldValue, (int)readData.Fields[3].FieldValue);
							tempFileInfo.Add(fileInfo);
							// NearyFull becomes true if any listed file reaches 90 percent used.
							if (fileInfo.NearlyFullWarning)
								nearlyFull = true;
						}
					}
					fileInfo = tempFileInfo.ToArray();
				}
				catch (Exception)
				{ }

				dbCollation = string.Empty;
				try
				{
					// Looks up the collation of the database named in the connection string,
					// passing that name as a parameter.
					ReadData[] sqlServerCollationData = GetData("SELECT collation_name FROM sys.databases WHERE name = " + Parameter("name"), new DataParameter("name", connectionString.GetValue("database")));
					if (sqlServerCollationData.Length == 1 && sqlServerCollationData[0].Fields.Length == 1)
						dbCollation = (string)sqlServerCollationData[0].Fields[0].FieldValue;
				}
				catch (Exception)
				{ }

				userLanguage = string.Empty;
				try
				{
					// Reads the login's default language; like the queries above, it sets a value
					// only when exactly one row with one column comes back.
					ReadData[] userLanguageData = GetData("SELECT default_language_name FROM sys.sql_logins WHERE name = SYSTEM_USER");
					if (userLanguageData.Length == 1 && userLanguageData[0].Fields.Length == 1)
						userLanguage = (string)userLanguageData[0].Fields[0].FieldValue;
				}
				catch (Exception)
				{ }
			}

			protected override DbParameter GetNewParameter(string name, object value)
			{
				return new SqlParameter(name, value);
			}

			public override string Parameter(string parameterName)
			{
				return "@" + parameterName;
			}

			public Version Version { get { return version; } }
			public string VersionText { get { return versionText; } }
			public bool VersionUnsupported { get { return versionUnsupported; } }
			public bool NearyFull { get { return nearlyFull; } }
			public SQLServerFileInfo[] FileInfo { get { return fileInfo; } }
			public string DbCollation { get { return dbCollation; } }
			public string UserLanguage { get { return userLanguage; } }

			public class ServiceStatus
			{
				public const string ServiceName = "MSSQLSERVER";
				
				/// <summary>
				/// Enumerates every Win32_Service through WMI and fills the flags from the first
				/// service named MSSQLSERVER. If none matches, all flags stay false; any failure is
				/// logged and null is returned.
				/// </summary>
				public static ServiceStatus GetStatus(Application application)
				{
					try
					{
						ServiceStatus serviceStatus = new ServiceStatus();

						ObjectQuery query = new SelectQuery("SELECT * FROM Win32_Service");
						ManagementObjectCollection collection = new ManagementObjectSearcher(query).Get();

						foreach (ManagementObject obj in collection)
						{
							if (obj.Properties["Name"].Value.ToString() == ServiceName)
							{
								serviceStatus.installed = true;
								// WMI values are compared as lowercased strings.
								serviceStatus.running = obj.Properties["Started"].Value.ToString().ToLower() == "true";
								serviceStatus.autoStart = obj.Properties["StartMode"].Value.ToString().ToLower() == "auto";

								try
								{
									serviceStatus.delayedStart = obj.Properties["DelayedAutoStart"].Value.ToString().ToLower() == "true";
									break;
								}
								catch (ManagementException)
								{
									serviceStatus.delayedStart = true; // force client to start service it if is not running
									break;
								}
							}
						}

						return serviceStatus;
					}
					catch (Exception e)
					{
						application.LogExceptionNonVocal(e);
						return null;
					}
				}

				private ServiceStatus()
				{ }

				private bool installed;
				private bool running;
				private bool autoStart;
				private bool delayedStart;

				public bool Installed { get { return installed; } }
				public bool Running { get { return running; } }
				public bool AutoStart { get { return autoStart; } }
				public bool DelayedStart { get { return delayedStart; } }
			}

			public class SQLServerFileInfo
			{
				public SQLServerFileInfo(SQLServerClient dataClient, string name, bool isLog, int fileSize, int spaceUsed)
				{
					this.dataClient = dataClient;
					this.name = name;
					this.isLog = isLog;
					this.fileSize = fileSize;
					this.spaceUsed = spaceUsed;
				}

				private SQLServerClient dataClient;

				private string name;
				private bool isLog;
				private int fileSize;
				private int spaceUsed;

				public bool IsLog { get { return isLog; } }
				/// <summary>
				/// Multiplies the stored count by 8 and divides by 1024, so 1280 gives 10 MB.
				/// </summary>
				public double FileSizeMB { get { return fileSize * 8 / 1024f; } }
				public double SpaceUsedMB { get { return spaceUsed * 8 / 1024f; } }
				public bool NearlyFullWarning
				{
					get
					{
						// With SpaceUsedMB 9.5 and FileSizeMB 10 the ratio is 0.95, which warns. A
						// zero file size gives infinity and a warning when usage is nonzero, and
						// NaN and no warning when usage is zero.
						double percentageFull = SpaceUsedMB / FileSizeMB;
						return percentageFull >= 0.9;
					}
				}

				/// <summary>
				/// Runs through ExecuteSQL, so outside a transaction it gets the normal retry
				/// handling; the file name is embedded as a quoted literal and sizeMB as a number.
				/// </summary>
				public void IncreaseSizeTo(int sizeMB)
				{
					string databaseName = QuoteName(dataClient.connectionString.GetValue("database"));
					dataClient.ExecuteSQL(null, "ALTER DATABASE " + databaseName + " MODIFY FILE ( NAME = N'" + QuoteLiteral(name) + "', SIZE = " + sizeMB.ToString() + "MB )");
				}
			}

			/// <summary>
			/// Walks the whole exception chain. For each SqlException it checks the error number
			/// when there is no inner exception, otherwise the listed native codes of an inner
			/// Win32Exception, then known message fragments. A deadlock returns Auto directly,
			/// while any other match returns User, which the retry loop turns into up to four
			/// automatic retries. With no match, the base check runs on the outermost exception.
			/// </summary>
			protected override DatabaseCommandExceptionRetryType IsExceptionThatShouldRetry(Exception e)
			{
				Exception ex = e;
				while (ex != null)
				{
					SqlException se = ex as SqlException;
					if (se != null)
					{
						if (se.InnerException == null)
						{
							switch (se.Number)
							{
								case 1205: // Transaction deadlocked
									return DatabaseCommandExceptionRetryType.Auto;
							}
						}
						else
						{
							// look at possible Win32Exception inner exception

							Win32Exception win32Exception = se.InnerException as Win32Exception;
							if (win32Exception != null)
							{
								switch (win32Exception.NativeErrorCode)
								{
									case 121:
									case 258:
									case 1232:
									case 10054:
									case 11001:
										return DatabaseCommandExceptionRetryType.User;
								}
							}
						}

						// or look at the whole message for special commonly known errors

						if (se.Message.ToLower().Contains("a transport-level error"))
							return DatabaseCommandExceptionRetryType.User;
						if (se.Message.ToLower().Contains("executereader requires an open"))
							return DatabaseCommandExceptionRetryType.User;
						if (se.Message.ToLower().Contains("timeout expired"))
							return DatabaseCommandExceptionRetryType.User;
						if (se.Message.ToLower().Contains("a network-related or instance-specific error"))
							return DatabaseCommandExceptionRetryType.User;
						if (se.Message.ToLower().Contains("the connection is closed"))
							return DatabaseCommandExceptionRetryType.User;
					}

					ex = ex.InnerException;
				}

				return base.IsExceptionThatShouldRetry(e);
			}

			/// <summary>
			/// Checks only the first SqlException in the chain, and only when it has no inner
			/// exception.
			/// </summary>
			protected override bool IsDatabaseNotExistException(Exception e)
			{
				SqlException se = FindDbException<SqlException>(e);
				if (se != null)
				{
					if (se.InnerException == null)
					{
						switch (se.Number)
						{
							case 4060: //Database 'databasename' does not exist
								return true;
						}
					}
				}
				return false;
			}

			public override bool CheckTableExists(string tableName)
			{
				// Type U limits the match to user tables; any returned row counts as the table
				// existing.
				ReadData[] data = GetData("SELECT * from sys.objects WHERE name = " + Parameter("name") + " AND type = " + Parameter("type"),
					new DataParameter("name", tableName), new DataParameter("type", "U"));
				return data.Length > 0;
			}

			public override string CheckSpaceRemaining()
			{
				return base.CheckSpaceRemaining();
			}

			/// <summary>
			/// Primary keys are clustered and other indexes nonclustered; the trailing space lets
			/// callers append the rest of the definition directly.
			/// </summary>
			internal override string IndexTypeQualifier(bool isPK)
			{
				return isPK ? "CLUSTERED " : "NONCLUSTERED ";
			}
		}
	}
}
