#if REVO || RCORE || READER || SDK || MOBILE || CENTRAL || REPORTS || TIMER || LITE || PRO
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Diagnostics;
using System.Data;
using System.Data.Common;
using System.Drawing;
using GaldaVio.Constants;
using System.Threading;

namespace GaldaVio.Data
{
  #region Database class

  public abstract class Database
  {
    #region Declarations

    protected internal const string DBPatchTableName = "DBPatch";

    public delegate void TransactionDataChangesDelegate(DataTransaction transaction);
    public delegate void TransactionSuccessDelegate();
    public delegate void TransactionFailDelegate(Exception e);
    public delegate void TransactionReloadDataDelegate();
    public delegate void LogDatabaseExceptionDelegate(Exception e);
    public delegate bool ShouldRetryDelegate(Exception e);
    private delegate void ExecuteDatabaseCommandDelegate(int attempt);
    private static readonly Exception ForceRetryExceptionMessage = new InvalidOperationException("Testing Retry");
    private const int NumberForceRetries = 0;

    private static int DefaultTimeout = 300;
    private static int PatchingTimeout = 1200;

    public class Patch : IComparable<Patch>
    {
      public delegate void DelegatePatchDelegate(DataTransaction transaction);
      public delegate string SqlPatch();

      DataTable table = null;
      int patchNumber = 0;
      SqlPatch sql = null;
      DelegatePatchDelegate delegatePatchDelegate = null;

      internal Patch(DataTable table, int patchNumber)
      {
        this.table = table;
        this.patchNumber = patchNumber;
      }

      internal Patch(DataTable table, int patchNumber, SqlPatch sql) : this(table, patchNumber)
      {
        this.sql = sql;
      }

      internal Patch(DataTable table, int patchNumber, DelegatePatchDelegate delegatePatchDelegate) : this(table, patchNumber)
      {
        this.delegatePatchDelegate = delegatePatchDelegate;
      }

      internal DataTable Table
      {
        get { return table; }
      }

      internal int PatchNumber
      {
        get { return patchNumber; }
      }

      #region IComparable<Patch> Members

      public int CompareTo(Patch other)
      {
        return patchNumber.CompareTo(other.patchNumber);
      }

      #endregion
      internal void RunPatch(Database database, DataTransaction transaction)
      {
        if (sql != null)
          database.ExecuteSQL(transaction, sql(), new DataParameter[0]);

        if (delegatePatchDelegate != null)
          delegatePatchDelegate(transaction);
      }
    }

    private GaldaVio.Base.ConnectionString connectionString;
    private int timeout;

    private LogDatabaseExceptionDelegate logDatabaseException = null;
    private ShouldRetryDelegate shouldRetryDelegate = null;

    private SqlConnection connection;
    private DataClient dataClient;
    private SqlServerInfo sqlServerInfo;
    private DataTransaction currentTransaction;

    private List<string> objectsCreatedThisSession = new List<string>();
    private bool databaseExists = false;
    private bool isCreatingWholeDatabase = false;
    private bool isPatching = false;
    private int dbPatchNumber;
    private bool noReplicate = false;

    public class OpenDatabaseReturnValue
    {
      private Exception exception;
      private bool wasDbNotExistException;
      private bool hasOpened;

      public static OpenDatabaseReturnValue HadException(Exception e, bool wasDbNotExistException)
      {
        return new OpenDatabaseReturnValue() {exception = e, wasDbNotExistException = wasDbNotExistException};
      }

      public static OpenDatabaseReturnValue Opened()
      {
        return new OpenDatabaseReturnValue() {hasOpened = true};
      }

      public static OpenDatabaseReturnValue NotOpened()
      {
        return new OpenDatabaseReturnValue();
      }

      private OpenDatabaseReturnValue() {}

      public Exception Exception
      {
        get { return exception; }
      }

      public bool WasDbNotExistException
      {
        get { return wasDbNotExistException; }
      }

      public bool HasOpened
      {
        get { return hasOpened; }
      }
    }

    #endregion Declarations

    #region Database related functions

    public static string ConnectionLegend(GaldaVio.Base.ConnectionString connectionString, bool followEventName)
    {
      string connectionLegend = string.Empty;

      if (connectionString.ContainsKey("server"))
      {
        connectionLegend = connectionString.GetValue("server");
        if (connectionLegend.Contains(","))
          connectionLegend = connectionLegend.Substring(0, connectionLegend.IndexOf(","));

        if (connectionString.ContainsKey("database"))
          connectionLegend += @"\" + connectionString.GetValue("database");

        if (followEventName)
          connectionLegend = " in " + connectionLegend;
      }

      return connectionLegend;
    }

    private static string QuoteName(string name)
    {
      if (name == null)
        return null;

      return "[" + name.Replace("]", "]]") + "]";
    }

    private static string QuoteLiteral(string value)
    {
      if (value == null)
        return null;

      return value.Replace("'", "''");
    }

    /// <summary>
    /// Creates a database, as per connectionString.
    /// </summary>
    /// <param name="connectionString"></param>
    /// <returns></returns>
    public static Exception CreateDatabase(GaldaVio.Base.ConnectionString connectionString)
    {
      string databaseName = QuoteName(connectionString.GetValue("database"));

      return ConnectNoDBAndRunCommands(connectionString, null,
                                       new string[]
                                         {
                                           "CREATE DATABASE " + databaseName,
                                           "ALTER DATABASE " + databaseName + " SET RECOVERY SIMPLE"
                                         });
    }

    /// <summary>
    /// Restores a database, as per connectionString.
    /// </summary>
    /// <param name="connectionString"></param>
    /// <param name="backupFilePath"></param>
    /// <returns></returns>
    public static Exception RestoreDatabase(GaldaVio.Base.ConnectionString connectionString, string backupFilePath)
    {
      string databaseName = QuoteName(connectionString.GetValue("database"));

      return ConnectNoDBAndRunCommands(connectionString, 1000, new string[]
                                                                 {
                                                                   "RESTORE DATABASE " + databaseName + " FROM DISK = N'" +
                                                                   QuoteLiteral(backupFilePath) + @"' WITH FILE = 1"
                                                                 });
    }

    /// <summary>
    /// Drops a database, as per connectionString.
    /// </summary>
    /// <param name="connectionString"></param>
    /// <returns></returns>
    public static Exception DropDatabase(GaldaVio.Base.ConnectionString connectionString)
    {
      string databaseName = QuoteName(connectionString.GetValue("database"));

      return ConnectNoDBAndRunCommands(connectionString, null,
                                       new string[]
                                         {
                                           "DROP DATABASE " + databaseName
                                         });
    }

    private static Exception ConnectNoDBAndRunCommands(GaldaVio.Base.ConnectionString connectionString, int? commandTimeout, params string[] sqls)
    {
      SqlConnection conn = null;
      try
      {
        GaldaVio.Base.ConnectionString useConnectionString = new GaldaVio.Base.ConnectionString(connectionString.ToString());
        useConnectionString.Remove("database");

        conn = new SqlConnection(useConnectionString.ToString());
        conn.Open();

        foreach (string sql in sqls)
        {
          SqlCommand databaseCommand = conn.CreateCommand();
          databaseCommand.CommandText = sql;

          if (commandTimeout != null)
            databaseCommand.CommandTimeout = commandTimeout.Value;

          databaseCommand.ExecuteNonQuery();
        }

        return null;
      }
      catch (Exception e)
      {
        return e;
      }
      finally
      {
        if (conn != null)
          conn.Close();
      }
    }

    #region Open and close related functions

    public OpenDatabaseReturnValue Open(GaldaVio.Base.ConnectionString connectionString, LogDatabaseExceptionDelegate logDatabaseException = null, ShouldRetryDelegate shouldRetryDelegate = null)
    {
      if (connection != null)
        throw new InvalidOperationException("Database already has a data client.");

      this.connectionString = connectionString;
      this.shouldRetryDelegate = shouldRetryDelegate;
      this.logDatabaseException = logDatabaseException;
      timeout = DefaultTimeout;

      OpenDatabaseReturnValue returnValue;
      if (!this.connectionString.IsSet)
        returnValue = OpenDatabaseReturnValue.NotOpened();
      else
      {
        try
        {
          connection = new SqlConnection(this.connectionString.ToString());
          connection.Open();
          RereadDatabaseInformation();

          returnValue = OpenDatabaseReturnValue.Opened();
        }
        catch (Exception ex)
        {
          bool dbNotExistException = false;

          for (Exception e = ex; e != null; e = e.InnerException)
          {
            if (e is SqlException)
            {
              dbNotExistException = e.InnerException == null && ((SqlException)e).Number == 4060;
              break;
            }
          }

          returnValue = OpenDatabaseReturnValue.HadException(ex, dbNotExistException);
        }
      }

      if (returnValue.HasOpened)
      {
        DataTable.DataCollection[] collections = Collections;
        if (collections == null || collections.Length == 0)
          databaseExists = true;
        else
          databaseExists = CheckTableExists(DatabaseExistsTableName);
        
        if (databaseExists)
          AfterOpen();
      }
      else
      {
        if (connection != null)
        {
          connection.Close();
          connection = null;
          sqlServerInfo = null;
        }
        OpenedOrClosed(false);
      }

      return returnValue;
    }

    public GaldaVio.Base.ConnectionString ConnectionString
    {
      get { return connectionString; }
    }

    /// <summary>
    /// The provider-neutral client on this database's connection string, opened when first asked for and closed with the database.
    /// </summary>
    public DataClient DataClient
    {
      get
      {
        if (dataClient == null && connection != null)
        {
          DataClient client = new DataClient.SQLServerClient(connectionString);
          DataClient.OpenDataClientReturnValue opened = client.Open(timeout, e => shouldRetryDelegate != null && shouldRetryDelegate(e), e => logDatabaseException?.Invoke(e));
          if (opened.Exception != null)
            throw opened.Exception;
          dataClient = client;
        }
        return dataClient;
      }
    }

    private void AfterOpen()
    {
      dbPatchNumber = MinimumRequirementPatchNumber;

      if (CheckTableExists(DBPatchTableName))
      {
        dbPatchNumber = DBPatch.MaxPatchNumber(this);
      }

      OpenedOrClosed(true);
    }

    public void Close()
    {
      if (connection == null)
        throw new InvalidOperationException("Database isn't open.");

      connection.Close();
      connection = null;
      sqlServerInfo = null;
      if (dataClient != null)
        dataClient.Close();
      dataClient = null;

      OpenedOrClosed(false);
    }

    public bool IsOpen
    {
      get { return connection != null; }
    }

    #endregion

    /// <summary>
    /// Call this to get an updated DatabaseInformation.
    /// </summary>
    public void RereadDatabaseInformation()
    {
      sqlServerInfo = new SqlServerInfo(this);
    }

    /// <summary>
    /// Use RereadDatabaseInformation to get an update
    /// </summary>
    public SqlServerInfo DatabaseInformation
    {
      get { return sqlServerInfo; }
    }

    internal bool ObjectAlreadyCreatedThisSession(DataTable table, string objectName)
    {
      if (string.IsNullOrEmpty(objectName))
        return objectsCreatedThisSession.Contains(table.TableName);

      return objectsCreatedThisSession.Contains(table.TableName + "." + objectName);
    }

    internal void AddObjectCreatedThisSession(DataTable table, string objectName)
    {
      if (string.IsNullOrEmpty(objectName))
        objectsCreatedThisSession.Add(table.TableName);
      else
        objectsCreatedThisSession.Add(table.TableName + "." + objectName);
    }

    internal void AddObjectDroppedThisSession(DataTable table, string objectName)
    {
      if (string.IsNullOrEmpty(objectName))
        objectsCreatedThisSession.Remove(table.TableName);
      else
        objectsCreatedThisSession.Remove(table.TableName + "." + objectName);
    }

    public bool DatabaseNeedsUpdating()
    {
      GetAllPatches();

      if (!databaseExists)
        return true;

      return dbPatchNumber < Version;
    }

    /// <summary>
    /// Creates and/or patches the database, as necesssary.
    /// </summary>
    public void MakeDatabaseUpToDate(DataTransaction transaction)
    {
      objectsCreatedThisSession.Clear();

      bool builtWholeDatabase = false;

      if (!databaseExists)
      {
        isCreatingWholeDatabase = true;
        List<DataTable.DataCollection> dataCollections = new List<DataTable.DataCollection>();
        dataCollections.AddRange(Collections);
        dataCollections.Add(new DataTable.DataCollection(() => new DBPatch(this), () => DBPatch.GetAll(this), id => DBPatch.GetById(this, id)));

        CreateTablesInCollections(transaction, dataCollections.ToArray());
        CreateFKsInCollections(transaction, dataCollections.ToArray());
        isCreatingWholeDatabase = false;
        builtWholeDatabase = true;
        databaseExists = true;

        for (int p = 1; p <= MinimumRequirementPatchNumber; p++)
          DBPatch.AddPatch(this, transaction, p);
        dbPatchNumber = MinimumRequirementPatchNumber;
      }

      Patch[] patches = GetAllPatches();
      foreach (Patch patch in patches)
      {
        isPatching = true;
        timeout = PatchingTimeout;
        
        try
        {
          if (!DBPatch.DonePatch(this, patch.PatchNumber))
          {
            if (!builtWholeDatabase)
              patch.RunPatch(this, transaction);

            DBPatch.AddPatch(this, transaction, patch.PatchNumber);
            dbPatchNumber = patch.PatchNumber;
          }
        }
        catch (Exception x)
        {
          throw new InvalidOperationException("Database patch " + patch.PatchNumber + " on " + patch.Table.TableName + " failed with message:\r\n\r\n", x);
        }
        finally
        {
          timeout = DefaultTimeout;
        }

        isPatching = false;
      }

      AfterOpen();
    }

    private void CreateTablesInCollections(DataTransaction transaction, DataTable.DataCollection[] collections)
    {
      if (collections != null && collections.Length > 0)
      {
        foreach (DataTable.DataCollection collection in collections)
        {
          DataTable table = collection.Prototype;
          if (!table.Retired)
          {
            table.CreateTable(transaction);
            CreateTablesInCollections(transaction, table.Collections);
          }
        }
      }
    }

    private void CreateFKsInCollections(DataTransaction transaction, DataTable.DataCollection[] collections)
    {
      if (collections != null && collections.Length > 0)
      {
        foreach (DataTable.DataCollection collection in collections)
        {
          DataTable table = collection.Prototype;
          if (!table.Retired)
          {
            table.CreateFKs(transaction);
            CreateFKsInCollections(transaction, table.Collections);
          }
        }
      }
    }

    /// <summary>
    /// Change this function to get a different (especially one when migrating a database) table name from the default (first) table name.
    /// </summary>
    protected virtual string DatabaseExistsTableName
    {
      get { return Collections[0].Prototype.TableName; }
    }

    private Patch[] GetAllPatches()
    {
      Patch[] patches = GetPatchesForCollections(Collections, new List<string>());

      Array.Sort(patches);

      int patchNumber = MinimumRequirementPatchNumber;
      foreach (Patch patch in patches)
      {
        if (patch.PatchNumber < patchNumber)
          throw new InvalidOperationException("Patch number below minimum specified: " + patch.PatchNumber);
        if (patch.PatchNumber == patchNumber)
          throw new InvalidOperationException("Duplicate patch number: " + patch.PatchNumber);
        if (patch.PatchNumber > patchNumber + 1)
          throw new InvalidOperationException("Missing patch number: " + (patchNumber + 1));
        
        patchNumber = patch.PatchNumber;
      }
      if (patchNumber != Version)
        throw new InvalidOperationException("Patch numbers do not match Version.");

      if (dbPatchNumber > Version)
        throw new InvalidOperationException("Database is version " + dbPatchNumber + " and application is version " + Version + " - you should update the software on this computer.");

      if (databaseExists && dbPatchNumber < MinimumRequirementPatchNumber)
        throw new InvalidOperationException("Cannot upgrade database as it is only version " + dbPatchNumber + " and the minimum requirement is version " + MinimumRequirementPatchNumber + ".");

      return patches;
    }

    private Patch[] GetPatchesForCollections(DataTable.DataCollection[] collections, List<string> tablesAddedSoFar)
    {
      List<Patch> list = new List<Patch>();

      if (collections != null && collections.Length > 0)
      {
        foreach (DataTable.DataCollection collection in collections)
        {
          DataTable table = collection.Prototype;

          if (!tablesAddedSoFar.Contains(table.TableName))
          {
            tablesAddedSoFar.Add(table.TableName);
            list.AddRange(table.GetPatches());
          }

          list.AddRange(GetPatchesForCollections(table.Collections, tablesAddedSoFar));
        }
      }

      return list.ToArray();
    }

    public int DatabasePatchNumber
    {
      get { return dbPatchNumber; }
    }

    /// <summary>
    /// If an offline database is too old to be upgraded as it now is, override this function to tell it what it should upgrade from first. You!!! must remember to set this
    /// back to zero once the change is made.
    /// </summary>
    public virtual int MinimumRequirementPatchNumber
    {
      get { return 0; }
    }

    internal bool IsCreatingWholeDatabase
    {
      get { return isCreatingWholeDatabase; }
    }

    internal bool IsPatching
    {
      get { return isPatching; }
    }

    /// <summary>
    /// Call this function to run a transaction, with data changes in a delegate performing the real work, a success delegate for when the transaction
    /// succeeds and a fail delegate for when it doesn't.
    /// </summary>
    /// <param name="dataChangesDelegate"></param>
    /// <param name="successDelegate"></param>
    /// <param name="failDelegate"></param>
    public void RunTransaction(TransactionDataChangesDelegate dataChangesDelegate, TransactionSuccessDelegate successDelegate, TransactionFailDelegate failDelegate)
    {
      RunTransactionInternal(this, dataChangesDelegate, null, successDelegate, failDelegate, false, NumberForceRetries);
    }

    /// <summary>
    /// Call this function to run a transaction, with data changes in a delegate performing the real work, a success delegate for when the transaction
    /// succeeds and a fail delegate for when it doesn't. This differs from RunTransaction in that if some errors happen (eg deadlock) there will be
    /// some retries before letting the thing go to the fail delegate. The function also takes a reload delegate that should reload any in-memory data
    /// for the database. It will be run after each failed attempt.
    /// </summary>
    /// <param name="dataChangesDelegate"></param>
    /// <param name="reloadDataDelegate"></param>
    /// <param name="successDelegate"></param>
    /// <param name="failDelegate"></param>
    public void RunTransactionWithRetries(TransactionDataChangesDelegate dataChangesDelegate, TransactionReloadDataDelegate reloadDataDelegate, TransactionSuccessDelegate successDelegate, TransactionFailDelegate failDelegate)
    {
      RunTransactionInternal(this, dataChangesDelegate, reloadDataDelegate, successDelegate, failDelegate, true, NumberForceRetries);
    }

    private void RunTransactionInternal(Database database, TransactionDataChangesDelegate dataChangesDelegate, TransactionReloadDataDelegate reloadDataDelegate, TransactionSuccessDelegate successDelegate, TransactionFailDelegate failDelegate, bool doRetries, int numberForceRetries)
    {
      Exception e = null;

      try
      {
        SqlTransactionRunner sqlTransactionRunner = new SqlTransactionRunner(database, dataChangesDelegate, numberForceRetries);
        ExecuteDatabaseCommand(sqlTransactionRunner.Execute, doRetries, reloadDataDelegate);
      }
      catch (Exception x)
      {
        e = x;
      }

      if (e == null)
      {
        if (successDelegate != null)
          successDelegate();
      }
      else
      {
        if (failDelegate != null)
          failDelegate(e);
      }
    }

    public void RebuildIndexes(DataTransaction transaction)
    {
      RebuildIndexesForCollections(transaction, Collections, new List<string>());
    }

    private void RebuildIndexesForCollections(DataTransaction transaction, DataTable.DataCollection[] collections, List<string> tablesAddedSoFar)
    {
      if (collections != null && collections.Length > 0)
      {
        foreach (DataTable.DataCollection collection in collections)
        {
          DataTable table = collection.Prototype;

          if (!table.Retired && !tablesAddedSoFar.Contains(table.TableName))
          {
            tablesAddedSoFar.Add(table.TableName);
            table.RebuildIndexes(transaction);
          }

          RebuildIndexesForCollections(transaction, table.Collections, tablesAddedSoFar);
        }
      }
    }

    private bool GotTableInCollection(Type type)
    {
      if (Collections != null)
      {
        foreach (DataTable.DataCollection collection in Collections)
        {
          if (collection.Prototype.GetType() == type)
            return true;
        }
      }

      return false;
    }

    public bool IsAdminLoginDatabase<T>() where T : Database
    {
      return GotTableInCollection(typeof(AdminUser<T>));
    }

    #endregion

    #region Low-level data related functions

    private SqlCommand GetCommand()
    {
      SqlCommand databaseCommand;

      if (currentTransaction != null)
        databaseCommand = currentTransaction.CreateCommand();
      else
        databaseCommand = connection.CreateCommand();

      databaseCommand.CommandTimeout = timeout;

      return databaseCommand;
    }

    internal string Parameter(string parameterName)
    {
      return "@" + parameterName;
    }

    private void ExecuteDatabaseCommand(ExecuteDatabaseCommandDelegate executeDatabaseCommandDelegate, bool doRetries, TransactionReloadDataDelegate reloadDataDelegate)
    {
      StackTrace stackTrace = new StackTrace(true);

      int attempt = 0;
      bool finished = false;

      do
      {
        attempt++;
        try
        {
          if (connection.State == ConnectionState.Broken || connection.State == ConnectionState.Closed)
            connection.Open();

          executeDatabaseCommandDelegate(attempt);

          finished = true;
        }
        catch (Exception e)
        {
          DatabaseCommandExceptionRetryType retryType = DatabaseCommandExceptionRetryType.None;
          if (doRetries)
          {
            retryType = IsExceptionThatShouldRetry(e);
            if (retryType == DatabaseCommandExceptionRetryType.User)
            {
              retryType = DatabaseCommandExceptionRetryType.None;
              if (attempt < 5)
                retryType = DatabaseCommandExceptionRetryType.Auto;
              else if (shouldRetryDelegate != null && shouldRetryDelegate(e))
                retryType = DatabaseCommandExceptionRetryType.User;
            }
          }

          if (logDatabaseException != null)
            logDatabaseException(e);

          if (reloadDataDelegate != null)
            reloadDataDelegate();

          if (retryType == DatabaseCommandExceptionRetryType.Auto)
            Thread.Sleep(500);

          if (DatabaseCommandExceptionRetryType.None == retryType)
            throw;
        }
      } while (!finished);
    }

    internal int ExecuteSQL(DataTransaction transaction, DataTable.SqlBuilder sql)
    {
      return ExecuteSQL(sql.Sql, sql.Parameters);
    }

    internal int ExecuteSQL(DataTransaction transaction, string sql, params DataParameter[] parameters)
    {
      return ExecuteSQL(sql, parameters);
    }

    private int ExecuteSQL(string sql, params DataParameter[] parameters)
    {
      SqlExecutor sqlExecutor = new SqlExecutor(this, sql, parameters);
      ExecuteDatabaseCommand(sqlExecutor.Execute, currentTransaction == null, null);

      return sqlExecutor.RowsAffected;
    }

    internal ReadData[] GetData(string sql, params DataParameter[] parameters)
    {
      SqlDataGetter sqlDataGetter = new SqlDataGetter(this, sql, parameters);
      ExecuteDatabaseCommand(sqlDataGetter.Execute, currentTransaction == null, null);

      return sqlDataGetter.Data;
    }

    private DatabaseCommandExceptionRetryType IsExceptionThatShouldRetry(Exception e)
    {
      if (e == ForceRetryExceptionMessage)
        return DatabaseCommandExceptionRetryType.Auto;

      for (Exception exception = e; exception != null; exception = exception.InnerException)
      {
        SqlException sqlException = exception as SqlException;
        if (sqlException != null)
        {
          if (sqlException.InnerException == null)
          {
            int number = sqlException.Number;
            switch (number)
            {
              case 1205: // deadlock
                return DatabaseCommandExceptionRetryType.Auto;
              default:
                break;
            }
          }
          if (sqlException.InnerException != null && sqlException.InnerException is Win32Exception)
          {
            switch ((sqlException.InnerException as Win32Exception).NativeErrorCode)
            {
              case 121: // semaphore timeout
              case 258: // wait timeout
              case 1225: // remote host refused an attempted connection
              case 1232: // network location cannot be reached
              case 10054: // connection reset by peer
              case 11001: // host not found
                return DatabaseCommandExceptionRetryType.User;
              default:
                break;
            }
          }

          if (sqlException.Message.ToLower().Contains("a transport-level error"))
            return DatabaseCommandExceptionRetryType.User;
          if (sqlException.Message.ToLower().Contains("executereader requires an open"))
            return DatabaseCommandExceptionRetryType.User;
          if (sqlException.Message.ToLower().Contains("timeout expired"))
            return DatabaseCommandExceptionRetryType.User;
          if (sqlException.Message.ToLower().Contains("a network-related or instance-specific error"))
            return DatabaseCommandExceptionRetryType.User;
          if (sqlException.Message.ToLower().Contains("the connection is closed"))
            return DatabaseCommandExceptionRetryType.User;
        }
      }

      return DatabaseCommandExceptionRetryType.None;
    }
    private enum DatabaseCommandExceptionRetryType
    {
      None,
      Auto,
      User
    }

    protected bool CheckTableExists(string tableName)
    {
      return GetData("SELECT * from sys.objects WHERE name = " + Parameter("name") + " AND type = " + Parameter("type"), new DataParameter("name", tableName), new DataParameter("type", "U")).Length > 0;
    }

    public class ReadData
    {
      public class ReadDataField
      {
        private string fieldName;
        private Type fieldType;
        private object fieldValue;

        internal ReadDataField(string fieldName, Type fieldType, object fieldValue)
        {
          this.fieldName = fieldName.ToLower();
          this.fieldType = fieldType;
          this.fieldValue = fieldValue;
        }

        public string FieldName
        {
          get { return fieldName; }
        }

        public Type FieldType
        {
          get { return fieldType; }
        }

        public object FieldValue
        {
          get { return fieldValue; }
        }

        public bool IsNull
        {
          get { return fieldValue == null; }
        }
      }

      List<ReadDataField> fields = new List<ReadDataField>();

      internal ReadData()
      {
      }

      public void Add(ReadDataField field)
      {
        fields.Add(field);
      }

      public ReadDataField[] Fields
      {
        get { return fields.ToArray(); }
      }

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

    private class SqlExecutor
    {
      private Database database;
      private string sql;
      private DataParameter[] parameters;

      private int rowsAffected = int.MinValue;

      public SqlExecutor(Database database, string sql, DataParameter[] parameters)
      {
        this.database = database;
        this.sql = sql;
        this.parameters = parameters;
      }

      public void Execute(int attempt)
      {
        SqlCommand databaseCommand = database.GetCommand();
        databaseCommand.CommandText = sql;

        foreach (DataParameter parameter in parameters)
          databaseCommand.Parameters.Add(new SqlParameter(parameter.Name, parameter.Value));

        rowsAffected = databaseCommand.ExecuteNonQuery();
      }

      public int RowsAffected
      {
        get { return rowsAffected; }
      }
    }

    private class SqlTransactionRunner
    {
      private Database database;
      private TransactionDataChangesDelegate dataChangesDelegate;
      private int numberForceRetries;

      public SqlTransactionRunner(Database database, TransactionDataChangesDelegate dataChangesDelegate, int numberForceRetries)
      {
        this.database = database;
        this.dataChangesDelegate = dataChangesDelegate;
        this.numberForceRetries = numberForceRetries;
      }

      public void Execute(int attempt)
      {
        database.currentTransaction = new DataTransaction(database.connection);
        try
        {
          dataChangesDelegate(database.currentTransaction);

          if (attempt <= numberForceRetries)
            throw ForceRetryExceptionMessage;

          if (database.currentTransaction.IsManualAbort)
            database.currentTransaction.Abort();
          else
          {
            database.currentTransaction.WriteToReplicationQueue(database);

            database.currentTransaction.Commit();
          }
        }
        catch (Exception)
        {
          database.currentTransaction.Abort();
          throw;
        }
        finally
        {
          database.currentTransaction = null;
        }
      }
    }

    private class SqlDataGetter
    {
      private Database database;
      private string sql;
      private DataParameter[] parameters;
      private ReadData[] data;

      public SqlDataGetter(Database database, string sql, DataParameter[] parameters)
      {
        this.database = database;
        this.sql = sql;
        this.parameters = parameters;
      }

      public void Execute(int attempt)
      {
        List<ReadData> list = new List<ReadData>();

        SqlCommand databaseCommand = database.GetCommand();
        databaseCommand.CommandText = sql;

        foreach (DataParameter parameter in parameters)
          databaseCommand.Parameters.Add(new SqlParameter(parameter.Name, parameter.Value));

        using (SqlDataReader reader = databaseCommand.ExecuteReader())
        {
          while (reader.Read())
          {
            ReadData readData = new ReadData();
            for (int i = 0; i < reader.VisibleFieldCount; i++)
            {
              object v = null;
              if (!reader.IsDBNull(i)) v = reader.GetValue(i);
              readData.Add(new ReadData.ReadDataField(reader.GetName(i), reader.GetFieldType(i), v));

            }
            list.Add(readData);
          }
        }

        data = list.ToArray();
      }

      public ReadData[] Data
      {
        get { return data; }
      }
    }
    #endregion Low-level data related functions

    #region Database information functions
    /// <summary>
    /// For sending to GaldaVio when there's a problem with the database software.
    /// </summary>
    public class SqlServerInfo
    {
      /// <summary>
      /// It is too time-intensive to get the collation and version information so this information will be available after construction.
      /// </summary>
      /// <param name="database"></param>
      public SqlServerInfo(Database database)
      {
        version = null;
        versionText = string.Empty;
        versionUnsupported = false;

        try
        {
          ReadData[] data = database.GetData("SELECT SERVERPROPERTY('productversion')");
          if (data.Length == 1 && data[0].Fields.Length == 1)
          {
            version = new Version((string)data[0].Fields[0].FieldValue);

            versionText = "Version: " + version.ToString();

            if (version != null)
            {
              if (version.Major == 17 && version.Minor == 0)
                versionText += " (SQL Server 2025)";
              else if (version.Major == 16 && version.Minor == 0)
                versionText += " (SQL Server 2022)";
              else if (version.Major == 15 && version.Minor == 0)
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
        catch (Exception) {}

        nearlyFull = false;
        fileInfo = null;

        try
        {
          List<SqlServerFileInfo> list = new List<SqlServerFileInfo>();

          foreach (ReadData data in database.GetData("SELECT Name, Type, Size, FILEPROPERTY(Name, 'SpaceUsed') FROM sys.database_files ORDER BY Type"))
          {
            bool? isLog;
            switch ((byte)data.Fields[1].FieldValue)
            {
              case 0:
                isLog = false;
                break;
              case 1:
                isLog = true;
                break;
              default:
                isLog = null;
                break;
            }

            if (isLog != null)
            {
              SqlServerFileInfo info = new SqlServerFileInfo(database, (string)data.Fields[0].FieldValue, (bool)isLog, (int)data.Fields[2].FieldValue, (int)data.Fields[3].FieldValue);
              list.Add(info);

              if (info.NearlyFullWarning)
                nearlyFull = true;
            }
          }

          fileInfo = list.ToArray();
        }
        catch (Exception) {}

        dbCollation = string.Empty;

        try
        {
          ReadData[] data = database.GetData("SELECT collation_name FROM sys.databases WHERE name = " + database.Parameter("name"), new DataParameter("name", database.connectionString.GetValue("database")));
          if (data.Length == 1 && data[0].Fields.Length == 1)
            dbCollation = (string) data[0].Fields[0].FieldValue;
        }
        catch (Exception) {}

        userLanguage = string.Empty;

        try
        {
          ReadData[] data = database.GetData("SELECT default_language_name FROM sys.sql_logins WHERE name = SYSTEM_USER");
          if (data.Length == 1 && data[0].Fields.Length == 1)
            userLanguage = (string)data[0].Fields[0].FieldValue;
        }
        catch (Exception) {}
      }

      #region Information

      private Version version;

      public Version Version
      {
        get { return version; }
      }

      private string versionText = string.Empty;

      public string VersionText
      {
        get { return versionText; }
      }

      private bool versionUnsupported;

      public bool VersionUnsupported
      {
        get { return versionUnsupported; }
      }

      private bool nearlyFull;

      public bool NearlyFull
      {
        get { return nearlyFull; }
      }

      public class SqlServerFileInfo
      {
        private Database database;

        private string name;
        private bool isLog;
        private int fileSize;
        private int spaceUsed;

        public SqlServerFileInfo(Database database, string name, bool isLog, int fileSize, int spaceUsed)
        {
          this.database = database;
          this.name = name;
          this.isLog = isLog;
          this.fileSize = fileSize;
          this.spaceUsed = spaceUsed;
        }

        public bool IsLog
        {
          get { return isLog; }
        }

        public double FileSizeMB
        {
          get { return (fileSize * 8) / 1024F; }
        }

        public double SpaceUsedMB
        {
          get { return (spaceUsed * 8) / 1024F; }
        }

        public bool NearlyFullWarning
        {
          get
          {
            double spaceUsedPercentage = SpaceUsedMB / FileSizeMB;
            return spaceUsedPercentage >= 0.9;
          }
        }

        public void IncreaseSizeTo(int sizeMB)
        {
          string databaseName = QuoteName(database.connectionString.GetValue("database"));
          database.ExecuteSQL(null,
                              "ALTER DATABASE " + databaseName + " MODIFY FILE ( NAME = N'" + QuoteLiteral(name) + "', SIZE = " + sizeMB + "MB )");
        }
      }

      private SqlServerFileInfo[] fileInfo;

      public SqlServerFileInfo[] FileInfo
      {
        get { return fileInfo; }
      }

      private string dbCollation = string.Empty;

      public string DbCollation
      {
        get { return dbCollation; }
      }

      private string userLanguage = string.Empty;

      public string UserLanguage
      {
        get { return userLanguage; }
      }

      #endregion
    }
    #endregion Database information functions

    #region Overrideable functions

    public abstract DataTable.DataCollection[] Collections { get; }
    public abstract int Version { get; }

    public virtual void CheckDatabaseIsNotForWrongSoftware()
    {
    }

    public virtual string CantFindCollectionForRestoreMessage(string tableName)
    {
      return "Cannot find collection " + tableName + ".";
    }

    protected virtual void OpenedOrClosed(bool nowOpen)
    {
    }

    public virtual Guid DatabaseId
    {
      get { throw new NotSupportedException(); }
    }

    #endregion Overrideable functions

    #region Replication related functions.

    internal bool NoReplicate
    {
      get { return noReplicate; }
      set { noReplicate = value; }
    }

    #endregion Replication related functions
  }

  #endregion Database class
}
#endif
