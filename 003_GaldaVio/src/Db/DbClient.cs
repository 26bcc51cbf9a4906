/*
 * Stores card readouts and their stamps in MySQL, SQL Server, SQLite or Access. The database is
 * chosen at construction. Each operation fills an SQL template from a resource set with
 * string.Format and runs it on the matching connection. Connect opens that connection, may compare
 * the live schema with the expected tables and fields, and starts a timer that Disconnect stops.
 * Insert_StampToCard creates a card row on a card number's first stamp and tracks the card in a
 * pending list, which it shares with the timer callback under _pendingCardsLock. A card leaves the
 * list as complete or, after idling, as forced-incomplete, each raising an event. Query failures
 * mostly go to ConnectionError and LastException rather than being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Threading;
using MySql.Data.MySqlClient;
using GaldaVio.Common;
using GaldaVio.Communication;

namespace GaldaVio.Db
{
    /// <summary>
    /// All state is per instance: one connection object per provider type, of which only the one
    /// for _dbType is ever opened, plus the connection settings and the pending-card list. Settings
    /// can only change while no connection is open, because every validating setter checks
    /// IsConnected first.
    /// </summary>
    internal sealed class DbClient
    {
        #region Database Event Handling

        /// <summary>
        /// Raised by CheckTables and CheckTableStructure with the issues each found; one integrity
        /// check can raise it several times, once per table whose fields differ and once more for
        /// the table-level issues.
        /// </summary>
        internal event DatabaseIntegrityFailureEventHandler DatabaseIntegrityFailure;
        /// <summary>
        /// Forwards the collected issues unchanged inside DatabaseIntegrityFailureEventArgs; with
        /// no subscriber the issues are dropped.
        /// </summary>
        private void OnDatabaseIntegrityFailure(IEnumerable<DbIntegrityIssue> items)
        {
            if (DatabaseIntegrityFailure != null)
                DatabaseIntegrityFailure(this,
                    new DatabaseIntegrityFailureEventArgs(items));
        }

        #endregion

        #region Database Client Event Handling

        /// <summary>
        /// Raised only after a successful Connect (Closed to Open) and a successful Disconnect
        /// (Open to Closed); both states are passed as fixed values, not read back from the
        /// provider.
        /// </summary>
        internal event DbConnectStateChangedEventHandler ConnectStateChanged;
        /// <summary>
        /// Carries a message and the caught exception for almost every failed open, close or query;
        /// most methods report through this event and then return false or nothing instead of
        /// throwing.
        /// </summary>
        internal event DbConnectionErrorEventHandler ConnectionError;
        /// <summary>
        /// Receives the SQL text of each query, the connect and disconnect lines with passwords
        /// shown as ***, and the card completion and expiry messages.
        /// </summary>
        internal event FileLoggerEventHandler LogEvent;
        /// <summary>
        /// Raised from _updatePendingCard when a stamp arrives and the pending card then reports
        /// itself complete.
        /// </summary>
        internal event DataReadCompletedEventHandler RadioReadoutCardCompleted;
        /// <summary>
        /// Raised from the timer callback when a card stayed incomplete and idle for three expiry
        /// spans and is dropped from the pending list.
        /// </summary>
        internal event DataReadCompletedEventHandler RadioReadoutCardIncomplete;

        /// <summary>
        /// Wraps the text and level in FileLoggerEventArgs; with no subscriber the message is
        /// simply discarded.
        /// </summary>
        private void OnLogEvent(string text, LogLevel level)
        {
            if (LogEvent != null)
                LogEvent(this, new FileLoggerEventArgs(text, level));
        }

        /// <summary>
        /// Stores the exception in LastException before raising the event, so a caller without a
        /// handler can still inspect the latest failure after a method returns false.
        /// </summary>
        private void OnConnectionError(string message, Exception exception)
        {
            LastException = exception;
            if (ConnectionError != null)
                ConnectionError(this, new DbConnectionErrorEventArgs(message, exception));
        }

        /// <summary>
        /// Passes the two states through unchanged; callers supply fixed values rather than the
        /// provider's actual state.
        /// </summary>
        private void OnConnectionStateChanged(ConnectionState previousState, ConnectionState currentState)
        {
            if (ConnectStateChanged != null)
                ConnectStateChanged(this,
                    new DbConnectionStateEventArgs(previousState, currentState));
        }

        /// <summary>
        /// Builds a synthetic punch that carries only the card number and the time the card was
        /// last active, marked as coming from the database and tagged rrdo=1, and sends it as a
        /// one-element array with the current time as the event time.
        /// </summary>
        private void OnRadioReadoutCardCompleted(string cardNumber, DateTime lastModified)
        {
            CardPunchData punch = new CardPunchData(0, OperatingMode.ExtractionMode, cardNumber, lastModified)
            {
                Source = StampSource.Database,
                Tag = "rrdo=1",
            };

            if (RadioReadoutCardCompleted != null)
                RadioReadoutCardCompleted(this,
                    new GaldavioDataEventArgs(new[] { punch }, DateTime.Now, ""));
        }

        /// <summary>
        /// Differs from OnRadioReadoutCardCompleted only in the rrdo=0 tag and in which event is
        /// raised, so handlers can tell the two outcomes apart from the punch alone.
        /// </summary>
        private void OnRadioReadoutCardIncomplete(string cardNumber, DateTime lastModified)
        {
            CardPunchData punch = new CardPunchData(0, OperatingMode.ExtractionMode, cardNumber, lastModified)
            {
                Source = StampSource.Database,
                Tag = "rrdo=0",
            };

            if (RadioReadoutCardIncomplete != null)
                RadioReadoutCardIncomplete(this,
                    new GaldavioDataEventArgs(new[] { punch }, DateTime.Now, ""));
        }
        #endregion

        #region Card Write

        /// <summary>
        /// Created anew on each Connect with due time and period both equal to
        /// PendingCardExpireTimeMs, and disposed in Disconnect.
        /// </summary>
        private Timer _cardTimer;
        /// <summary>
        /// Idle time after which a pending card is due; compared with each item's LastModified on
        /// every timer tick.
        /// </summary>
        private TimeSpan _cardTimeSpan;
        /// <summary>
        /// Cards whose stamps are still arriving, at most one entry per card number. It is read and
        /// changed from caller threads and from the timer thread, so every access must hold
        /// _pendingCardsLock, including through the helper methods that do not lock themselves.
        /// </summary>
        private List<DbPendingCardItem> _pendingCards = new List<DbPendingCardItem>();
        private readonly object _pendingCardsLock = new object();

        /// <summary>
        /// Changing this after Connect affects the expiry comparison at once, but not the timer
        /// period, which was fixed when the timer was created.
        /// </summary>
        internal int PendingCardExpireTimeMs
        {
            get { return (int)_cardTimeSpan.TotalMilliseconds; }
            set
            {
                // Builds the span from milliseconds only; 1500 gives one and a half seconds. A
                // negative value gives a negative span, so every pending card is already due on
                // the next tick.
                _cardTimeSpan = new TimeSpan(0, 0, 0, 0, value);
            }
        }

        /// <summary>
        /// Holds the callback handed to the timer; reassigned on each Connect.
        /// </summary>
        private TimerCallback _cardTimerDelegate;
        /// <summary>
        /// Runs on a thread-pool thread every expiry period. After each removal it rescans the list
        /// from the start, because removing from a List inside foreach invalidates the enumerator;
        /// the loop ends once a full pass removes nothing. Example with a 500 ms span: an
        /// incomplete card idle 600 ms gets CardReadComplete set and written but stays listed; idle
        /// 1500 ms or more it is logged, reported incomplete and removed. A card already complete
        /// is removed as soon as it has been idle 500 ms.
        /// </summary>
        private void _cardTimer_Fired(object stateInfo)
        {
            lock (_pendingCardsLock)
            {
                // Nothing to do before the first stamp arrives or after every card has been
                // dropped.
                if (_pendingCards == null || _pendingCards.Count == 0)
                    return;

                bool checkPendings = true;
                while (checkPendings)
                {
                    checkPendings = false;
                    foreach (DbPendingCardItem item in _pendingCards)
                    {
                        // A card is due once its last activity plus the span is not in the future;
                        // later stamps push LastModified forward and postpone this.
                        if (item.LastModified.Add(_cardTimeSpan) <= DateTime.Now)
                        {
                            // Only cards that are not yet complete get their parameters forced
                            // here; complete cards were already written by _updatePendingCard when
                            // their last record arrived.
                            if (!item.IsCardComplete)
                            {
                                // CardParameters is changed on the item itself, so the flag stays
                                // set on later ticks and for the write below.
                                item.CardParameters.CardReadComplete = DbBool.True;
                                // A database failure is reported and does not stop the sweep, so
                                // the card can still be given up and removed further down.
                                try
                                {
                                    Update_CardParameters(item.IdCard, item.CardParameters);
                                }
                                catch (Exception ex)
                                {
                                    OnConnectionError("Failed to update pending card parameters.", ex);
                                }
                                // Between one and three spans of idle time the card stays listed,
                                // so this parameter write is repeated on each tick in that window;
                                // continue moves on to the next item without restarting the scan.
                                if (item.LastModified.Add(
                                      new TimeSpan(0, 0, 0, 0, (int)(_cardTimeSpan.TotalMilliseconds * 3))) > DateTime.Now)
                                    continue;
                                // Past three spans the card is given up; the warning shows the
                                // last activity time down to ten-thousandths of a second.
                                OnLogEvent(
                                  string.Format(
                                    "Card #{0}, last active at {1:HH:mm:ss.ffff} has been forcefully completed because readout time span has expired!",
                                    item.CardNumber,
                                    item.LastModified),
                                  LogLevel.Warning);
                                // Reported with the card's last activity time rather than the
                                // current time.
                                OnRadioReadoutCardIncomplete(item.CardNumber, item.LastModified);
                            }
                            // Both complete cards and force-completed ones are removed here;
                            // _removePendingCard takes no lock of its own and relies on the one
                            // held by this method.
                            _removePendingCard(item.CardNumber);
                            // Restart the scan with a fresh enumerator, since the list has just
                            // changed.
                            checkPendings = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Convenience overload used by Insert_Card when insertAsPending is set; it does not set
        /// ReceivedRecords, so later stamps have no record slots to mark on such an item.
        /// </summary>
        private void _addPendingCard(string cardNumber, long idCard, DateTime lastModified, DbCardParameters cardParameters)
        {
            _addPendingCard(new DbPendingCardItem()
            {
                CardNumber = cardNumber,
                IdCard = idCard,
                LastModified = lastModified,
                CardParameters = cardParameters,
            });
        }

        /// <summary>
        /// Replaces any entry with the same card number, so a card is never listed twice. The list
        /// then receives a new DbPendingCardItem constructed from the argument, not the argument
        /// object itself.
        /// </summary>
        private void _addPendingCard(DbPendingCardItem item)
        {
            lock (_pendingCardsLock)
            {
                // Recreates the list if it has ever been set to null, so the Add below always has
                // a target.
                if (_pendingCards == null)
                    _pendingCards = new List<DbPendingCardItem>();
                foreach (DbPendingCardItem testItem in _pendingCards)
                {
                    // Break right after Remove, since continuing the foreach over the changed list
                    // would throw.
                    if (testItem.CardNumber == item.CardNumber)
                    {
                        _pendingCards.Remove(testItem);
                        break;
                    }
                }
                _pendingCards.Add(new DbPendingCardItem(item));
            }
        }

        /// <summary>
        /// Refreshes the idle clock of the card's entry, postponing its expiry; an unknown card
        /// number is ignored. It takes the lock itself, which also works when Insert_StampToCard
        /// already holds it, because Monitor locks are re-entrant on the same thread.
        /// </summary>
        private void _updatePendingCard(string cardNumber, DateTime lastModification)
        {
            lock (_pendingCardsLock)
            {
                if (_pendingCards == null || _pendingCards.Count == 0)
                    return;

                // Returning inside the loop stops after the single match that _addPendingCard
                // allows per card number.
                foreach (var t in _pendingCards.Where(t => t.CardNumber == cardNumber))
                {
                    t.LastModified = lastModification;
                    return;
                }
            }
        }

        /// <summary>
        /// Marks one record slot of the card as received and, when the item then reports itself
        /// complete, writes CardReadComplete, logs and raises RadioReadoutCardCompleted. It takes
        /// no lock; its caller Insert_StampToCard holds _pendingCardsLock. The entry is not removed
        /// here; the timer drops it once it has been idle for one span.
        /// </summary>
        private void _updatePendingCard(string cardNumber, int receivedRecordIndex, DateTime lastModification)
        {
            if (_pendingCards == null || _pendingCards.Count == 0)
                return;

            foreach (DbPendingCardItem t in _pendingCards)
            {
                if (t.CardNumber != cardNumber)
                    continue;

                // Out-of-range indexes are ignored and do not touch LastModified. Example: with
                // SiacRecordCount 3 the array has slots 0 to 2, so index 2 is stored while index 3
                // only falls through to the completion test.
                if (t.ReceivedRecords != null && receivedRecordIndex >= 0 && (t.ReceivedRecords.Length > receivedRecordIndex))
                {
                    t.ReceivedRecords[receivedRecordIndex] = true;
                    t.LastModified = lastModification;
                }

                // An incomplete card stops here; only one entry per card number exists, so break
                // ends the search.
                if (!t.IsCardComplete)
                    break;

                // Update_CardParameters throws when the connection is gone, and that exception
                // reaches Insert_StampToCard's caller. Each further stamp for a card that is
                // already complete repeats this write and the event until the timer removes the
                // entry.
                t.CardParameters.CardReadComplete = DbBool.True;
                Update_CardParameters(t.IdCard, t.CardParameters);

                OnLogEvent(
                    string.Format(
                      "Card #{0}, last active at {1:HH:mm:ss.ffff} has been received completely!",
                      t.CardNumber,
                      t.LastModified),
                    LogLevel.Informational);
                OnRadioReadoutCardCompleted(t.CardNumber, t.LastModified);

                break;
            }
        }
        /// <summary>
        /// Removes the first entry with the card number and returns at once, so the enumerator is
        /// never advanced after the change. It has no lock of its own; the timer callback calls it
        /// while holding _pendingCardsLock.
        /// </summary>
        private void _removePendingCard(string cardNumber)
        {
            if (_pendingCards == null || _pendingCards.Count == 0)
                return;
            foreach (DbPendingCardItem t in _pendingCards)
            {
                if (t.CardNumber != cardNumber)
                    continue;

                _pendingCards.Remove(t);
                return;
            }
        }

        /// <summary>
        /// Linear search that returns the list position; itemIndex is -1 whenever false is
        /// returned. The index is only meaningful while the caller keeps holding the lock, since
        /// the timer may remove entries at any other time.
        /// </summary>
        private bool _findPendingCard(string cardNumber, out int itemIndex)
        {
            itemIndex = -1;
            if (_pendingCards == null || _pendingCards.Count == 0)
                return false;

            for (int i = 0; i < _pendingCards.Count; i++)
            {
                if (_pendingCards[i].CardNumber != cardNumber)
                    continue;
                itemIndex = i;
                return true;
            }
            return false;
        }

        #endregion


        #region Operational Logic

        /// <summary>
        /// Shared setup for the public constructor: an empty pending list, a 500 ms expiry and the
        /// resource set named GaldaVio.DbQueries in this assembly, which supplies every connection
        /// string and SQL template read by key below.
        /// </summary>
        private DbClient()
        {
            _pendingCards = new List<DbPendingCardItem>();
            PendingCardExpireTimeMs = 500;

            // No handler can be attached while the constructor is still running, so a failure here
            // only ends up in LastException and leaves _resManager null.
            try
            {
                _resManager = new ResourceManager("GaldaVio.DbQueries", System.Reflection.Assembly.GetExecutingAssembly());
            }
            catch (Exception ex)
            {
                OnConnectionError("Could not connect to resource manager.", ex);
            }
        }
        /// <summary>
        /// Assigns through the validating property setters, so construction throws for an empty
        /// host name, an empty schema name or a port outside 1 to 32768. This applies even to the
        /// file-based SQLite and Access types, where the host name is the database file path.
        /// _dbType is readonly and fixed from here on.
        /// </summary>
        public DbClient(DatabaseType type, string hostName, int serverPort, string userName, string password, string schemaName) 
          : this()
        {
            _dbType = type;
            Hostname = hostName;
            Port = serverPort;
            Username = userName;
            Password = password;
            Database = schemaName;
        }

        /// <summary>
        /// Always returns true, so the second guard in GetAllEvents never throws.
        /// </summary>
        private static bool _isDefaultDatabase()
        {
          return true;
        }

        /// <summary>
        /// Set by OnConnectionError and never cleared in this class, so after later calls succeed
        /// it may still describe an older failure.
        /// </summary>
        public Exception LastException { get; private set; }

        #endregion

        #region Database Instance Handling

        public DatabaseType DatabaseType
        {
            get { return _dbType; }
        }

        /// <summary>
        /// Shows the provider name plus the server version of the connection for _dbType, as in
        /// MySQL v followed by the reported version; it is empty when that connection object is
        /// null.
        /// </summary>
        public string ServerInstanceInfo
        {
            get
            {
                switch (_dbType)
                {
                    case DatabaseType.MySql:
                        return _mySqlConn != null ? string.Format("{0} v{1}", "MySQL", _mySqlConn.ServerVersion) : string.Empty;
                    case DatabaseType.MsSql:
                        return _msSqlConn != null ? string.Format("{0} v{1}", "Microsoft SQL", _msSqlConn.ServerVersion) : string.Empty;
                    case DatabaseType.SqLite:
                        return _sqLiteConn != null ? string.Format("{0} v{1}", "SQLite", _sqLiteConn.ServerVersion) : string.Empty;
                    case DatabaseType.MsAccess:
                        return _accessConn != null ? string.Format("{0} v{1}", "MSAccess", _accessConn.ServerVersion) : string.Empty;
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// A null connection object counts as Closed, which is also what Disconnect and
        /// _destroyAllInstances leave behind by clearing the reference.
        /// </summary>
        public ConnectionState ConnectionState
        {
            get
            {
                switch (_dbType)
                {
                    case DatabaseType.MySql:
                        return _mySqlConn?.State ?? ConnectionState.Closed;
                    case DatabaseType.MsSql:
                        return _msSqlConn?.State ?? ConnectionState.Closed;
                    case DatabaseType.SqLite:
                        return _sqLiteConn?.State ?? ConnectionState.Closed;
                    case DatabaseType.MsAccess:
                        return _accessConn?.State ?? ConnectionState.Closed;
                    default:
                        return ConnectionState.Closed;
                }
            }
        }

        /// <summary>
        /// When non-empty, Connect uses it verbatim instead of the resource templates and logs it
        /// with password values masked. Unlike the other settings it can be changed while
        /// connected, but only the next Connect reads it.
        /// </summary>
        internal string CustomConnectionString { get; set; }

        /// <summary>
        /// For MySQL and SQL Server this is the server name; for SQLite and Access it is the
        /// database file path that Connect checks with File.Exists before opening.
        /// </summary>
        internal string Hostname
        {
            get { return _hostName; }
            set
            {
                if (IsConnected)
                    throw new InvalidOperationException("Cannot change this value while a database connection is established.");
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentException("Hostname must not be null or empty.");
                _hostName = value;
            }
        }

        /// <summary>
        /// Accepted range is 1 to 32768 inclusive. Only the MySQL connection templates receive the
        /// port; the SQL Server templates are filled without it.
        /// </summary>
        internal int Port
        {
            get { return _port; }
            set
            {
                if (IsConnected)
                    throw new InvalidOperationException("Cannot change this value while a database connection is established.");
                if (value < 1 || value > 32768)
                    throw new ArgumentOutOfRangeException("value", "Invalid port value. The port value must be [1, 32768].");
                _port = value;
            }
        }

        /// <summary>
        /// May be empty or null; it is passed unchecked into the MySQL and SQL Server connection
        /// templates.
        /// </summary>
        internal string Username
        {
            get { return _userName; }
            set
            {
                if (IsConnected)
                    throw new InvalidOperationException("Cannot change this value while a database connection is established.");
                _userName = value;
            }
        }

        /// <summary>
        /// Not validated; an empty or null password makes Connect choose the template variant
        /// without a password.
        /// </summary>
        internal string Password
        {
            get { return _password; }
            set
            {
                if (IsConnected)
                    throw new InvalidOperationException("Cannot change this value while a database connection is established.");
                _password = value;
            }
        }

        /// <summary>
        /// Schema or catalog name passed to the MySQL and SQL Server connection templates and to
        /// their table queries; the SQLite and Access paths never use it.
        /// </summary>
        internal string Database
        {
            get { return _database; }
            set
            {
                if (IsConnected)
                    throw new InvalidOperationException("Cannot change this value while a database connection is established.");
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentException("Database must not be null or empty.");
                _database = value;
            }
        }

        /// <summary>
        /// Only the connection for _dbType is consulted. Open, Executing and Fetching count as
        /// connected; Connecting, Broken and Closed do not. A failure while reading State is
        /// reported and treated as disconnected, so the setters and the guards below then see
        /// false.
        /// </summary>
        internal bool IsConnected
        {
            get
            {
                switch (_dbType)
                {
                    case DatabaseType.MySql:
                        if (_mySqlConn == null)
                            return false;
                        try
                        {
                            switch (_mySqlConn.State)
                            {
                                case ConnectionState.Open:
                                case ConnectionState.Executing:
                                case ConnectionState.Fetching:
                                    return true;
                                default:
                                    return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            OnConnectionError("Failed to query connection state for MySQL connection instance.", ex);
                            return false;
                        }
                    case DatabaseType.MsSql:
                        if (_msSqlConn == null)
                            return false;
                        try
                        {
                            switch (_msSqlConn.State)
                            {
                                case ConnectionState.Open:
                                case ConnectionState.Executing:
                                case ConnectionState.Fetching:
                                    return true;
                                default:
                                    return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            OnConnectionError("Failed to query connection state for SQL connection instance.", ex);
                            return false;
                        }
                    case DatabaseType.SqLite:
                        if (_sqLiteConn == null)
                            return false;
                        try
                        {
                            switch (_sqLiteConn.State)
                            {
                                case ConnectionState.Open:
                                case ConnectionState.Executing:
                                case ConnectionState.Fetching:
                                    return true;
                                default:
                                    return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            OnConnectionError("Failed to query connection state for SQLite connection instance.", ex);
                            return false;
                        }
                    case DatabaseType.MsAccess:
                        if (_accessConn == null)
                            return false;
                        try
                        {
                            switch (_accessConn.State)
                            {
                                case ConnectionState.Open:
                                case ConnectionState.Executing:
                                case ConnectionState.Fetching:
                                    return true;
                                default:
                                    return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            OnConnectionError("Failed to query connection state for MsAccess connection instance.", ex);
                            return false;
                        }
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Closes and discards every provider connection, ignoring errors, so Connect starts from a
        /// single fresh object. It neither raises ConnectStateChanged nor stops the timer.
        /// </summary>
        private void _destroyAllInstances()
        {
            if (_mySqlConn != null)
            {
                try
                {
                    _mySqlConn.Close();
                }
                catch (Exception) { }
                finally
                {
                    _mySqlConn = null;
                }
            }
            if (_msSqlConn != null)
            {
                try
                {
                    _msSqlConn.Close();
                }
                catch (Exception) { }
                finally
                {
                    _msSqlConn = null;
                }
            }
            if (_sqLiteConn != null)
            {
                try
                {
                    _sqLiteConn.Close();
                }
                catch (Exception) { }
                finally
                {
                    _sqLiteConn = null;
                }
            }
            // The early return for a null Access connection ends the method, which is fine because
            // Access is the last type checked.
            if (_accessConn == null) return;
            {
                try
                {
                    _accessConn.Close();
                }
                catch (Exception) { }
                finally
                {
                    _accessConn = null;
                }
            }
        }
        #endregion

        #region Escaping Sequences

        /// <summary>
        /// Prepares a value for embedding between single quotes in the templates. Characters below
        /// code 32 (tab, CR, LF and other control characters) are dropped. Quotes are then doubled
        /// for SQLite, SQL Server and Access, while MySQL gets backslash escapes, with backslashes
        /// replaced first so the newly added ones are not doubled again. Example: it's a\b gives
        /// it''s a\b, or it\'s a\\b for MySQL. Null or empty input gives an empty string.
        /// </summary>
        private string _escapeDbString(string value, DatabaseType dbType = DatabaseType.MySql)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            StringBuilder cleanString = new StringBuilder();
            // The parameter is overwritten, so escaping always follows the connection's own type,
            // whatever value the caller passes.
            dbType = _dbType;
            foreach (var c in value.Where(c => c >= 32))
            {
                cleanString.Append(c);
            }
            string escapedString = cleanString.ToString();
            switch (dbType)
            {
                case DatabaseType.SqLite:
                case DatabaseType.MsSql:
                case DatabaseType.MsAccess:
                    escapedString = escapedString.Replace("'", "''");
                    break;
                default:
                    escapedString = escapedString.Replace(@"\", @"\\").Replace("'", @"\'");
                    break;
            }

            return escapedString;
        }

        /// <summary>
        /// Parses the string with DbConnectionStringBuilder, whose keys are case-insensitive, and
        /// replaces any password or pwd value with ***; server=h;pwd=x becomes server=h;pwd=***.
        /// Other keys are kept. A string the builder cannot parse is logged as *** in full, so
        /// nothing of it leaks.
        /// </summary>
        private static string _maskConnectionString(string connectionString)
        {
            try
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                foreach (string key in new[] { "password", "pwd" })
                    if (builder.ContainsKey(key))
                        builder[key] = "***";
                return builder.ConnectionString;
            }
            catch (ArgumentException)
            {
                return "***";
            }
        }

        #endregion

        #region Database Update Methods

        /// <summary>
        /// When true, Connect calls CheckTables right after opening, before ConnectStateChanged is
        /// raised and before the connect line is logged.
        /// </summary>
        private bool _checkIntegrity;
        public bool CheckIntegrity
        {
            get { return _checkIntegrity; }
            set { _checkIntegrity = value; }
        }

        /// <summary>
        /// Returns false with ConnectionError raised when the provider cannot open. It returns
        /// false without an event for an empty host name or an unknown type. It throws when already
        /// connected or, for SQLite and Access, when the file named by Hostname does not exist. On
        /// success it may run CheckTables, raises Closed to Open, logs a masked connect line and
        /// starts a new pending-card timer.
        /// </summary>
        public bool Connect()
        {
            if (IsConnected)
                throw new InvalidOperationException("The specified connection is already open.");

            if (string.IsNullOrEmpty(_hostName)) return false;

            string connectionString = string.Empty;
            
            // Every old connection object is dropped first, so a connection of another provider
            // type cannot stay open alongside the new one.
            _destroyAllInstances();

            switch (_dbType)
            {
                case DatabaseType.MySql:
                    // No need to have additional path info here; 
                    // The MySQL connection resource has the database specified already
                    if (!string.IsNullOrEmpty(CustomConnectionString))
                    {
                        connectionString = CustomConnectionString;
                    }
                    else
                    {
                        // Template arguments without a password are {0} host, {1} user, {2} port,
                        // {3} schema. With a password they shift to {0} host, {1} user, {2}
                        // password, {3} port, {4} schema. The resource text decides where each one
                        // lands.
                        connectionString = string.IsNullOrEmpty(_password)
                                             ? string.Format
                                                 ((string)_resManager.GetObject("mysql_connect"),
                                                     _hostName, _userName, _port, _database)
                                             : string.Format
                                                 ((string)_resManager.GetObject("mysql_connect_pwd"),
                                                     _hostName, _userName, _password, _port, _database);
                    }
                    // If Open throws, _mySqlConn stays assigned but closed, so IsConnected reports
                    // false and a later Connect is still allowed.
                    _mySqlConn = new MySqlConnection(connectionString);
                    try
                    {
                        _mySqlConn.Open();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to connect to MySQL server.", ex);
                        return false;
                    }
                    break;
                case DatabaseType.MsSql:
                    // No need to have additional path info here; 
                    // The SQL connection resource has the catalog specified already
                    if (!string.IsNullOrEmpty(CustomConnectionString))
                    {
                        connectionString = CustomConnectionString;
                    }
                    else
                    {
                        // SQL Server templates get {0} host, {1} user, {2} schema, or {0} host,
                        // {1} user, {2} password, {3} schema when a password is set; the port is
                        // not passed.
                        connectionString = string.IsNullOrEmpty(_password)
                                             ? string.Format
                                                 ((string)_resManager.GetObject("mssql_connect"),
                                                     _hostName, _userName, _database)
                                             : string.Format
                                                 ((string)_resManager.GetObject("mssql_connect_pwd"),
                                                     _hostName, _userName, _password, _database);
                    }
                    _msSqlConn = new SqlConnection(connectionString);
                    try
                    {
                        _msSqlConn.Open();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to connect to SQL server.", ex);
                        return false;
                    }
                    break;
                case DatabaseType.SqLite:
                    // Here Hostname is a file path; a missing file is an exception rather than a
                    // false return, unlike a provider that fails to open.
                    if (!File.Exists(_hostName))
                        throw new ArgumentException("The database file specified in the HostName property does not exist.");
                    // No need to have additional path info here; 
                    // The SQLite connection resource works on file bases
                    if (!string.IsNullOrEmpty(CustomConnectionString))
                    {
                        connectionString = CustomConnectionString;
                    }
                    else
                    {
                        // The SQLite template gets only the file path as {0}; no user name or
                        // password is passed.
                        connectionString = string.Format(
                          (string)_resManager.GetObject("sqlite_connect"), _hostName);
                    }
                    _sqLiteConn = new SQLiteConnection(connectionString);
                    try
                    {
                        _sqLiteConn.Open();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to connect to SQLite.", ex);
                        return false;
                    }
                    break;
                case DatabaseType.MsAccess:
                    // Same file check as for SQLite; Access also needs the file to exist before
                    // the provider is asked to open it.
                    if (!File.Exists(_hostName))
                        throw new ArgumentException("The database file specified in the HostName property does not exist.");

                    if (!string.IsNullOrEmpty(CustomConnectionString))
                    {
                        connectionString = CustomConnectionString;
                    }
                    else
                    {
                        // Access templates get {0} file path and, when a password is set, {1}
                        // password.
                        connectionString = string.IsNullOrEmpty(_password)
                                             ? string.Format
                                                 ((string)_resManager.GetObject("access_connect"),
                                                     _hostName)
                                             : string.Format
                                                 ((string)_resManager.GetObject("access_connect_pwd"),
                                                     _hostName, _password);
                    }
                    _accessConn = new OleDbConnection(connectionString);
                    try
                    {
                        _accessConn.Open();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to connect to MsAccess server.", ex);
                        return false;
                    }
                    break;
                default:
                    return false;
            }

            // Runs while the connection is already open, so the schema check can use it; any
            // issues go out through DatabaseIntegrityFailure and never make Connect fail.
            if (_checkIntegrity)
                CheckTables();

            // Raised only after the integrity check, so handlers of this event run after any
            // integrity events from the same Connect.
            OnConnectionStateChanged(ConnectionState.Closed, ConnectionState.Open);
            // A custom string is logged through _maskConnectionString. The templated cases log a
            // line built from the settings with the password always shown as ***, and the SQL
            // Server line includes the port even though its template does not receive it.
            if (!string.IsNullOrEmpty(CustomConnectionString))
            {
                OnLogEvent(
                  string.Format("CONNECT :: {0}", _maskConnectionString(CustomConnectionString)),
                  LogLevel.Notice);
            }
            else
            {
                switch (_dbType)
                {
                    case DatabaseType.MySql:
                    case DatabaseType.MsSql:
                        OnLogEvent(
                          string.Format("CONNECT :: server={0};port={2};uid={1};pwd=***;", _hostName, _userName, _port),
                          LogLevel.Notice);
                        break;
                    case DatabaseType.SqLite:
                    case DatabaseType.MsAccess:
                        OnLogEvent(
                          string.Format("CONNECT :: file={0};pwd=***;", _hostName),
                          LogLevel.Notice);
                        break;
                }
            }
            // Each Connect creates a fresh timer whose first tick and every following tick come
            // PendingCardExpireTimeMs apart; changing that property later does not change the
            // period.
            _cardTimerDelegate = _cardTimer_Fired;
            _cardTimer = new Timer(_cardTimerDelegate, null, PendingCardExpireTimeMs, PendingCardExpireTimeMs);
            return true;
        }

        /// <summary>
        /// Closes only the connection for _dbType and throws when none is open. If Close throws,
        /// the error is reported and finally still clears the reference. The method then returns
        /// before logging, before raising ConnectStateChanged and before disposing the timer.
        /// </summary>
        public void Disconnect()
        {
            if (!IsConnected)
                throw new InvalidOperationException("The specified connection is already open.");
             
            switch (_dbType)
            {
                case DatabaseType.MySql:
                    if (_mySqlConn == null)
                        return;
                    try
                    {
                        _mySqlConn.Close();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to disconnect from MySQL server.", ex);
                        return;
                    }
                    finally
                    {
                        _mySqlConn = null;
                    }
                    break;
                case DatabaseType.MsSql:
                    if (_msSqlConn == null)
                        return;
                    try
                    {
                        _msSqlConn.Close();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to disconnect from SQL server.", ex);
                        return;
                    }
                    finally
                    {
                        _msSqlConn = null;
                    }
                    break;
                case DatabaseType.SqLite:
                    if (_sqLiteConn == null)
                        return;
                    try
                    {
                        _sqLiteConn.Close();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to disconnect from SQLite.", ex);
                        return;
                    }
                    finally
                    {
                        _sqLiteConn = null;
                    }
                    break;
                case DatabaseType.MsAccess:
                    if (_accessConn == null)
                        return;
                    try
                    {
                        _accessConn.Close();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to disconnect from SQLite.", ex);
                        return;
                    }
                    finally
                    {
                        _accessConn = null;
                    }
                    break;
                default:
                    return;
            }

            // With a custom connection string the logged line is built from the host, user and
            // port settings, not from the custom string.
            if (!string.IsNullOrEmpty(CustomConnectionString))
            {
                OnLogEvent(
                  string.Format("DISCONNECT :: server={0};port={2};uid={1};pwd=***;", _hostName, _userName, _port),
                  LogLevel.Notice);
            }
            else
            {
                switch (_dbType)
                {
                    case DatabaseType.MySql:
                    case DatabaseType.MsSql:
                        OnLogEvent(
                          string.Format("DISCONNECT :: server={0};port={2};uid={1};pwd=***;", _hostName, _userName, _port),
                          LogLevel.Notice);
                        break;
                    case DatabaseType.SqLite:
                    case DatabaseType.MsAccess:
                        OnLogEvent(
                          string.Format("DISCONNECT :: file={0};pwd=***;", _hostName),
                          LogLevel.Notice);
                        break;
                }
            }
            OnConnectionStateChanged(ConnectionState.Open, ConnectionState.Closed);
            // Disposing the timer stops further sweeps; pending entries stay in the list and are
            // checked again by the timer of the next Connect.
            _cardTimer.Dispose();
        }

        /// <summary>
        /// Stores one stamp received for a card and creates the card row on the first stamp of an
        /// unknown card number. The whole sequence runs under _pendingCardsLock, so the timer
        /// cannot complete or remove the card between the lookup, the inserts and the record
        /// update. Because the lock is held during database I/O, the timer waits meanwhile.
        /// Validation problems throw; database failures are only reported.
        /// </summary>
        public void Insert_StampToCard(ulong eventId, CardPunchData punchData, System.DateTime readoutDateTime)
        {
            if (!IsConnected)
                throw new InvalidOperationException("No connection to a database established.");
            // eventId is unsigned, so this check only rejects 0.
            if (eventId < 1)
                throw new ArgumentException("EventId must not be 0 or negative.");
            if (punchData == null)
                throw new ArgumentException("PunchData must not be null or empty.");
            if (string.IsNullOrEmpty(punchData.Siid))
                throw new ArgumentException("GaldaVioId must not be empty.");

            long idCard = 0;
            long idStamp = 0;

            lock (_pendingCardsLock)
            {
                int itemIndex = 0;
                // A card that is still pending reuses its row id, so all stamps of one readout are
                // linked to the same card row.
                if (_findPendingCard(punchData.Siid, out itemIndex))
                {
                    idCard = _pendingCards[itemIndex].IdCard;
                }
                else
                {
                    // The card row is created with only the card number and CardReadComplete
                    // false. If that insert fails, idCard stays 0 and the pending entry is still
                    // added with that id.
                    Insert_Card(new GaldavioCard()
                    {
                        Siid = punchData.Siid
                    }, eventId, readoutDateTime, out idCard, new DbCardParameters() { CardReadComplete = DbBool.False });
                    // ReceivedRecords gets one slot per record the punch announces;
                    // SiacRecordCount 4 gives slots 0 to 3. LastModified starts at the readout
                    // time, which starts the idle clock.
                    _addPendingCard(new DbPendingCardItem()
                    {
                        CardNumber = punchData.Siid,
                        IdCard = idCard,
                        CardParameters = new DbCardParameters() { CardReadComplete = DbBool.False },
                        LastModified = readoutDateTime,
                        ReceivedRecords = new bool[punchData.SiacRecordCount],
                    });
                }

                // The link is written only when the stamp insert succeeded; Insert_Stamp also
                // refreshes this card's LastModified to the current time.
                if (Insert_Stamp(eventId, punchData, readoutDateTime, out idStamp))
                    Link_CardToStamp(idCard, idStamp);

                // Marks SiacRecordNo as received, replacing the current time just set by
                // Insert_Stamp with the readout time when the index is in range, and finishes the
                // card if that was the last missing slot.
                _updatePendingCard(punchData.Siid, punchData.SiacRecordNo, readoutDateTime);
            }
        }

        /// <summary>
        /// Inserts one stamp row and returns the new id through idStamp, 0 when none is obtained.
        /// It returns false with ConnectionError raised when the insert fails or the MySQL or SQL
        /// Server connection object is missing. A missing SQLite or Access connection object, or an
        /// unknown type, returns false without an event. On success it also refreshes the idle
        /// clock of the card's pending entry, if there is one.
        /// </summary>
        public bool Insert_Stamp(ulong eventId, CardPunchData punchData, System.DateTime readoutDateTime,
          out long idStamp)
        {
            if (!IsConnected)
                throw new InvalidOperationException("No connection to a database established.");
            if (eventId < 1)
                throw new ArgumentException("EventId must not be 0 or negative.");
            if (punchData == null)
                throw new ArgumentException("PunchData must not be null or empty.");
            if (string.IsNullOrEmpty(punchData.Siid))
                throw new ArgumentException("GaldaVioId must not be empty.");

            StringBuilder sbQuery = new StringBuilder();
            StringBuilder sbQueryInsertID = new StringBuilder();
            object queryResult;

            // The value 2 is stored in these four columns unless the branch below takes them from
            // the punch.
            int siacIsLowBattery = 2;
            int siacIsCardFull = 2;
            int siacBeaconTimingModeCode = 2;
            int siacIsGateMode = 2;
            // Punch flags are used only for stamps from simulation or from the database, and only
            // for card types Auto, page and pCard. Example: a database-sourced pCard stamp with
            // SiacIsLowBattery true stores 1, while the same stamp from any other source stores 2.
            if ((punchData.Source == StampSource.Simulation) || (punchData.Source == StampSource.Database))
            {
                CardType siacType = GaldaVio.Common.Helper.GetCardTypeFromSiid(punchData.Siid);
                switch (siacType)
                {
                    case CardType.Auto:
                    case CardType.page:
                    case CardType.pCard:
                        siacIsLowBattery = punchData.SiacIsLowBattery ? 1 : 0;
                        siacIsCardFull = punchData.SiacIsCardFull ? 1 : 0;
                        siacBeaconTimingModeCode = (int)punchData.BeaconTimingMode;
                        // A beacon mode whose integer value is -1 is stored as 2, the same value
                        // used when the flags are not taken at all.
                        if (siacBeaconTimingModeCode == -1)
                            siacBeaconTimingModeCode = 2;
                        siacIsGateMode = punchData.SiacIsGateMode ? 1 : 0;
                        break;
                }
            }

            // Cleared before any return below, so a false result always leaves idStamp at 0.
            idStamp = 0;

            // A missing or non-numeric SourceDevice is stored as 0, because TryParse writes 0 when
            // parsing fails.
            int sourceDevice = 0;
            if (!string.IsNullOrEmpty(punchData.SourceDevice))
                int.TryParse(punchData.SourceDevice, out sourceDevice);

            switch (_dbType)
            {
                case DatabaseType.MySql:
                    if (_mySqlConn == null)
                    {
                        OnConnectionError("Failed to execute MySQL query.", new NullReferenceException("The instance object of the database connection is null."));
                        return false;
                    }
                    // INSERT new stamp
                    sbQuery.AppendFormat(
                      (string)_resManager.GetObject("mysql_insert_stamp"),
                      eventId,
                      _escapeDbString(punchData.Siid),
                      punchData.CodeNumber,
                      (int)punchData.OperatingMode,
                      sourceDevice,
                      punchData.MemoryPointer,
                      (int)punchData.Source,
                      readoutDateTime,
                      punchData.TimeSI.Value,
                      punchData.PunchDateTime,
                      (int)punchData.DayOfWeek,
                       punchData.PunchDateTimeValidMs ? 1 : 0,
                      punchData.SiacRecordNo,
                      punchData.SiacRecordCount,
                       (int)punchData.SrRadioFlags,
                       siacIsLowBattery,
                       siacIsCardFull,
                       siacBeaconTimingModeCode,
                       siacIsGateMode);
                    // Every provider's stamp template receives 19 arguments in this order: {0}
                    // event id, {1} escaped card number, {2} code number, {3} operating mode, {4}
                    // source device, {5} memory pointer, {6} source, {7} readout time, {8} TimeSI
                    // value, {9} punch time, {10} day of week, {11} valid-ms flag as 1 or 0, {12}
                    // record number, {13} record count, {14} radio flags, and {15} to {18} the
                    // four values computed above. Only the card number is escaped.
                    OnLogEvent(sbQuery.ToString(), LogLevel.Notice);
                    MySqlCommand mysqlCmd = new MySqlCommand(sbQuery.ToString(), _mySqlConn);
                    try
                    {
                        mysqlCmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to execute MySQL query.", ex);
                        return false;
                    }
                    // LastInsertedId of the command that just ran gives the auto-increment id of
                    // the new row.
                    idStamp = mysqlCmd.LastInsertedId;
                    break;
                case DatabaseType.MsSql:
                    if (_msSqlConn == null)
                    {
                        OnConnectionError("Failed to execute MsSQL query.", new NullReferenceException("The instance object of the database connection is null."));
                        return false;
                    }
                    // INSERT new stamp
                    sbQuery.AppendFormat(
                      (string)_resManager.GetObject("mssql_insert_stamp"),
                      eventId,
                      _escapeDbString(punchData.Siid),
                      punchData.CodeNumber,
                      (int)punchData.OperatingMode,
                      sourceDevice,
                      punchData.MemoryPointer,
                      (int)punchData.Source,
                      readoutDateTime,
                      punchData.TimeSI.Value,
                      punchData.PunchDateTime,
                      (int)punchData.DayOfWeek,
                       punchData.PunchDateTimeValidMs ? 1 : 0,
                      punchData.SiacRecordNo,
                      punchData.SiacRecordCount,
                       (int)punchData.SrRadioFlags,
                       siacIsLowBattery,
                       siacIsCardFull,
                       siacBeaconTimingModeCode,
                       siacIsGateMode);
                    // Logged before the identity select is appended, so the log shows only the
                    // insert; SCOPE_IDENTITY then returns the id created by that insert in the
                    // same batch, read back with ExecuteScalar.
                    OnLogEvent(sbQuery.ToString(), LogLevel.Notice);
                    sbQuery.Append(";SELECT SCOPE_IDENTITY();");
                    SqlCommand msSqlCmd = new SqlCommand(sbQuery.ToString(), _msSqlConn);
                    try
                    {
                        // A null scalar leaves the id at 0 rather than failing the call.
                        queryResult = msSqlCmd.ExecuteScalar();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to execute Access query.", ex);
                        return false;
                    }
                    // Get last inserted ID from the query result object
                    idStamp = queryResult == null ? 0 : Convert.ToInt64(queryResult);
                    break;
                case DatabaseType.SqLite:
                    if (_sqLiteConn == null)
                        return false;
                    // INSERT new stamp
                    sbQuery.AppendFormat(
                      (string)_resManager.GetObject("sqlite_insert_stamp"),
                      eventId,
                      _escapeDbString(punchData.Siid),
                      punchData.CodeNumber,
                      (int)punchData.OperatingMode,
                      sourceDevice,
                      punchData.MemoryPointer,
                      (int)punchData.Source,
                      readoutDateTime,
                      punchData.TimeSI.Value,
                      punchData.PunchDateTime,
                      (int)punchData.DayOfWeek,
                       punchData.PunchDateTimeValidMs ? 1 : 0,
                      punchData.SiacRecordNo,
                      punchData.SiacRecordCount,
                       (int)punchData.SrRadioFlags,
                       siacIsLowBattery,
                       siacIsCardFull,
                       siacBeaconTimingModeCode,
                       siacIsGateMode);
                    OnLogEvent(sbQuery.ToString(), LogLevel.Notice);
                    // last_insert_rowid returns the rowid of the insert just run on this
                    // connection, read back with ExecuteScalar in the same command.
                    sbQuery.Append(";SELECT last_insert_rowid();");
                    SQLiteCommand sqLiteCmd = new SQLiteCommand(sbQuery.ToString(), _sqLiteConn);
                    try
                    {
                        queryResult = sqLiteCmd.ExecuteScalar();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to execute Access query.", ex);
                        return false;
                    }
                    // Get last inserted ID from the query result object
                    idStamp = queryResult == null ? 0 : Convert.ToInt64(queryResult);
                    break;
                case DatabaseType.MsAccess:
                    if (_accessConn == null)
                        return false;
                    // INSERT new stamp
                    sbQuery.AppendFormat(
                      (string)_resManager.GetObject("access_insert_stamp"),
                      eventId,
                      _escapeDbString(punchData.Siid),
                      punchData.CodeNumber,
                      (int)punchData.OperatingMode,
                      sourceDevice,
                      punchData.MemoryPointer,
                      (int)punchData.Source,
                      readoutDateTime,
                      punchData.TimeSI.Value,
                      punchData.PunchDateTime,
                      (int)punchData.DayOfWeek,
                       punchData.PunchDateTimeValidMs ? 1 : 0,
                      punchData.SiacRecordNo,
                      punchData.SiacRecordCount,
                       (int)punchData.SrRadioFlags,
                       siacIsLowBattery,
                       siacIsCardFull,
                       siacBeaconTimingModeCode,
                       siacIsGateMode);
                    // SELECT new stamp id
                    sbQueryInsertID.AppendFormat(
                      (string)_resManager.GetObject("access_get_stamp_insert_id"),
                      eventId,
                      _escapeDbString(punchData.Siid),
                      punchData.CodeNumber,
                      (int)punchData.OperatingMode,
                      sourceDevice,
                      punchData.MemoryPointer,
                      (int)punchData.Source,
                      readoutDateTime,
                      punchData.TimeSI.Value,
                      punchData.PunchDateTime,
                      (int)punchData.DayOfWeek);
                    OnLogEvent(sbQuery.ToString(), LogLevel.Notice);
                    OleDbCommand accessCmd = new OleDbCommand(sbQuery.ToString(), _accessConn);
                    try
                    {
                        accessCmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to execute Access query.", ex);
                        return false;
                    }
                    // Access runs the insert and then a separate select. The select template
                    // receives the first eleven insert values, {0} to {10}, to find the new row.
                    // When several rows match, the last one read supplies idStamp.
                    OnLogEvent(sbQueryInsertID.ToString(), LogLevel.Notice);
                    OleDbCommand accessCmdID = new OleDbCommand(sbQueryInsertID.ToString(), _accessConn);
                    OleDbDataReader accessReader = null;
                    try
                    {
                        accessReader = accessCmdID.ExecuteReader();
                    }
                    catch (Exception ex)
                    {
                        if (accessReader != null)
                            accessReader.Close();
                        OnConnectionError("Failed to execute MsAccess query.", ex);
                        return false;
                    }
                    if (accessReader == null)
                    {
                        OnConnectionError("Failed to execute MsAccess query.", new ArgumentNullException("accessReader", "The instance of the reader object is NULL."));
                        return false;
                    }
                    // Loop trough last inserted instance and retrieve its ID
                    while (accessReader.Read())
                        idStamp = TypeHelper.ToInteger(accessReader["id_stamp"]);
                    accessReader.Close();
                    break;
                default:
                    return false;
            }

            // Uses the current time, not the readout time, to postpone expiry. The lock taken
            // inside is re-entrant when Insert_StampToCard already holds it.
            _updatePendingCard(punchData.Siid, System.DateTime.Now);
            return true;
        }
      
        /// <summary>
        /// Fills the link template with {0} card id and {1} stamp id and runs it. Failures are
        /// reported but not returned, and an unknown type does nothing. Ids of 0 left by a failed
        /// insert are passed through unchanged.
        /// </summary>
        public void Link_CardToStamp(long idCard, long idStamp)
        {
            if (!IsConnected)
                throw new InvalidOperationException("No connection to a database established.");

            StringBuilder sbQuery = new StringBuilder();
            switch (_dbType)
            {
                case DatabaseType.MySql:
                    if (_mySqlConn == null)
                    {
                        OnConnectionError("Failed to execute MySQL query.", new NullReferenceException("The instance object of the database connection is null."));
                        return;
                    }
                    sbQuery.AppendFormat(
                      (string)_resManager.GetObject("mysql_stamp_link_card"),
                      idCard, idStamp);
                    OnLogEvent(sbQuery.ToString(), LogLevel.Notice);
                    MySqlCommand mysqlCmd = new MySqlCommand(sbQuery.ToString(), _mySqlConn);
                    try
                    {
                        mysqlCmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to execute MySQL query.", ex);
                    }
                    break;
                case DatabaseType.MsSql:
                    if (_msSqlConn == null)
                    {
                        OnConnectionError("Failed to execute MsSQL query.", new NullReferenceException("The instance object of the database connection is null."));
                        return;
                    }
                    sbQuery.AppendFormat(
                      (string)_resManager.GetObject("mssql_stamp_link_card"),
                      idCard, idStamp);
                    OnLogEvent(sbQuery.ToString(), LogLevel.Notice);
                    SqlCommand sqlCmd = new SqlCommand(sbQuery.ToString(), _msSqlConn);
                    try
                    {
                        sqlCmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to execute MsSQL query.", ex);
                    }
                    break;
                case DatabaseType.SqLite:
                    if (_sqLiteConn == null) return;
                    sbQuery.AppendFormat(
                      (string)_resManager.GetObject("sqlite_stamp_link_card"),
                      idCard, idStamp);
                    OnLogEvent(sbQuery.ToString(), LogLevel.Notice);
                    SQLiteCommand sqliteCmd = new SQLiteCommand(sbQuery.ToString(), _sqLiteConn);
                    try
                    {
                        sqliteCmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to execute SQLite query.", ex);
                    }
                    break;
                case DatabaseType.MsAccess:
                    if (_accessConn == null)
                        return;
                    sbQuery.AppendFormat(
                      (string)_resManager.GetObject("access_stamp_link_card"),
                      idCard, idStamp);
                    OnLogEvent(sbQuery.ToString(), LogLevel.Notice);
                    OleDbCommand accessCmd = new OleDbCommand(sbQuery.ToString(), _accessConn);
                    try
                    {
                        accessCmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to execute Access query.", ex);
                    }
                    break;
            }
        }

        /// <summary>
        /// Inserts a card row and returns its id through idCard. Unlike the other writers it does
        /// not check IsConnected; a null connection object is reported and returns false. For an
        /// unknown database type it returns true with idCard 0, since the switch has no default.
        /// With insertAsPending, a successful insert also puts the card in the pending list with
        /// the given parameters.
        /// </summary>
        public bool Insert_Card(GaldavioCard card, ulong eventId, System.DateTime cardReadout, out long idCard,
          DbCardParameters parameters, bool insertAsPending = false)
        {
            StringBuilder sbQuery = new StringBuilder();
            StringBuilder sbQueryInsertID = new StringBuilder();
            object queryResult;
            string sbCardParamsString = string.Empty;
            int voltage = -1;
            // Feedback string built from the whole card by the communication layer, escaped once
            // here and passed as the last template argument for every provider.
            string hwCardData = _escapeDbString(GaldaVio.Communication.Communication.GetCardFeedbackString(card));

            // Null parameters are stored as an empty string; otherwise their ToString text is
            // stored, escaped like the other text values.
            if (parameters != null)
                sbCardParamsString = parameters.ToString();
            // Battery voltage is stored as whole thousandths, truncated, so 2.5 becomes 2500; a
            // negative voltage is stored as -1.
            if (card.BatteryVoltage >= 0)
                voltage = (int)(card.BatteryVoltage * 1000);

            idCard = 0;
            switch (_dbType)
            {
                case DatabaseType.MySql:
                    if (_mySqlConn == null)
                    {
                        OnConnectionError("Failed to execute MySQL query.", new NullReferenceException("The instance object of the database connection is null."));
                        return false;
                    }
                    // INSERT new card
                    sbQuery.AppendFormat(
                      (string)_resManager.GetObject("mysql_insert_card"),
                      eventId,
                      _escapeDbString(card.Siid),
                      cardReadout,
                      _escapeDbString(card.PersonalData.StartNo),
                      _escapeDbString(card.PersonalData.FirstName),
                      _escapeDbString(card.PersonalData.LastName),
                      _escapeDbString(card.PersonalData.Club),
                      _escapeDbString(card.PersonalData.Country),
                      _escapeDbString(card.PersonalData.Sex),
                      _escapeDbString(card.PersonalData.DateOfBirth),
                      _escapeDbString(card.PersonalData.Email),
                      _escapeDbString(card.PersonalData.Phone),
                      _escapeDbString(card.PersonalData.Phone),
                      _escapeDbString(card.PersonalData.Street),
                      _escapeDbString(card.PersonalData.ZipCode),
                      _escapeDbString(card.PersonalData.City),
                      _escapeDbString(sbCardParamsString),
                      _escapeDbString(card.HardwareVersion.ToString()),
                      _escapeDbString(card.SoftwareVersion.ToString()),
                      _escapeDbString(card.BatteryDate.ToString("yyyy-MM-dd")),
                      voltage,
                      card.ClearCounter,
                      card.CharacterSet,
                      hwCardData);
                    // Card template arguments are {0} event id, {1} card number, {2} readout time,
                    // and {3} to {15} personal data (start number, first and last name, club,
                    // country, sex, birth date, e-mail, the phone value twice, street, zip code,
                    // city). Then come {16} parameter text, {17} hardware and {18} software
                    // version, {19} battery date as yyyy-MM-dd, {20} voltage, {21} clear counter,
                    // {22} character set and {23} feedback string. Numbers and the readout time
                    // are formatted with the current culture.
                    OnLogEvent(sbQuery.ToString(), LogLevel.Notice);
                    MySqlCommand mysqlCmd = new MySqlCommand(sbQuery.ToString(), _mySqlConn);
                    try
                    {
                        mysqlCmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to execute MySQL query.", ex);
                        return false;
                    }
                    // The id is read before the pending entry is added, so a pending item always
                    // refers to the row just inserted.
                    idCard = mysqlCmd.LastInsertedId;
                    if (insertAsPending)
                    {
                        // _addPendingCard takes the lock itself, so this path works from threads
                        // that do not already hold it.
                        _addPendingCard(card.Siid, idCard, cardReadout, parameters);
                    }
                    break;
                case DatabaseType.MsSql:
                    if (_msSqlConn == null)
                    {
                        OnConnectionError("Failed to execute MsSQL query.", new NullReferenceException("The instance object of the database connection is null."));
                        return false;
                    }
                    // INSERT new card
                    sbQuery.AppendFormat(
                      (string)_resManager.GetObject("mssql_insert_card"),
                      eventId,
                      _escapeDbString(card.Siid),
                      cardReadout,
                      _escapeDbString(card.PersonalData.StartNo),
                      _escapeDbString(card.PersonalData.FirstName),
                      _escapeDbString(card.PersonalData.LastName),
                      _escapeDbString(card.PersonalData.Club),
                      _escapeDbString(card.PersonalData.Country),
                      _escapeDbString(card.PersonalData.Sex),
                      _escapeDbString(card.PersonalData.DateOfBirth),
                      _escapeDbString(card.PersonalData.Email),
                      _escapeDbString(card.PersonalData.Phone),
                      _escapeDbString(card.PersonalData.Phone),
                      _escapeDbString(card.PersonalData.Street),
                      _escapeDbString(card.PersonalData.ZipCode),
                      _escapeDbString(card.PersonalData.City),
                      _escapeDbString(sbCardParamsString),
                      _escapeDbString(card.HardwareVersion.ToString()),
                      _escapeDbString(card.SoftwareVersion.ToString()),
                      _escapeDbString(card.BatteryDate.ToString("yyyy-MM-dd")),
                      voltage,
                      card.ClearCounter,
                      card.CharacterSet,
                      hwCardData);
                    OnLogEvent(sbQuery.ToString(), LogLevel.Notice);
                    // As for stamps, the identity select is appended after logging so the id of
                    // this insert comes back through ExecuteScalar.
                    sbQuery.Append(";SELECT SCOPE_IDENTITY();");
                    SqlCommand msSqlCmd = new SqlCommand(sbQuery.ToString(), _msSqlConn);
                    try
                    {
                        queryResult = msSqlCmd.ExecuteScalar();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to execute Access query.", ex);
                        return false;
                    }
                    // Get last inserted ID from the query result object
                    idCard = queryResult == null ? 0 : Convert.ToInt64(queryResult);
                    if (insertAsPending)
                    {
                        _addPendingCard(card.Siid, idCard, cardReadout, parameters);
                    }
                    break;
                case DatabaseType.SqLite:
                    if (_sqLiteConn == null)
                    {
                        OnConnectionError("Failed to execute SQLite query.", new NullReferenceException("The instance object of the database connection is null."));
                        return false;
                    }
                    // INSERT new card
                    sbQuery.AppendFormat(
                      (string)_resManager.GetObject("sqlite_insert_card"),
                      eventId,
                      _escapeDbString(card.Siid),
                      cardReadout,
                      _escapeDbString(card.PersonalData.StartNo),
                      _escapeDbString(card.PersonalData.FirstName),
                      _escapeDbString(card.PersonalData.LastName),
                      _escapeDbString(card.PersonalData.Club),
                      _escapeDbString(card.PersonalData.Country),
                      _escapeDbString(card.PersonalData.Sex),
                      _escapeDbString(card.PersonalData.DateOfBirth),
                      _escapeDbString(card.PersonalData.Email),
                      _escapeDbString(card.PersonalData.Phone),
                      _escapeDbString(card.PersonalData.Phone),
                      _escapeDbString(card.PersonalData.Street),
                      _escapeDbString(card.PersonalData.ZipCode),
                      _escapeDbString(card.PersonalData.City),
                      _escapeDbString(sbCardParamsString),
                      _escapeDbString(card.HardwareVersion.ToString()),
                      _escapeDbString(card.SoftwareVersion.ToString()),
                      _escapeDbString(card.BatteryDate.ToString("yyyy-MM-dd")),
                      voltage,
                      card.ClearCounter,
                      card.CharacterSet,
                      hwCardData);
                    OnLogEvent(sbQuery.ToString(), LogLevel.Notice);
                    sbQuery.Append(";SELECT last_insert_rowid();");
                    SQLiteCommand sqLiteCmd = new SQLiteCommand(sbQuery.ToString(), _sqLiteConn);
                    try
                    {
                        queryResult = sqLiteCmd.ExecuteScalar();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to execute Access query.", ex);
                        return false;
                    }
                    // Get last inserted ID from the query result object
                    idCard = queryResult == null ? 0 : Convert.ToInt64(queryResult);
                    if (insertAsPending)
                    {
                        _addPendingCard(card.Siid, idCard, cardReadout, parameters);
                    }
                    break;
                case DatabaseType.MsAccess:
                    if (_accessConn == null)
                    {
                        OnConnectionError("Failed to execute Access query.", new NullReferenceException("The instance object of the database connection is null."));
                        return false;
                    }
                    // INSERT new card
                    sbQuery.AppendFormat(
                      (string)_resManager.GetObject("access_insert_card"),
                      eventId,
                      _escapeDbString(card.Siid),
                      cardReadout,
                      _escapeDbString(card.PersonalData.StartNo),
                      _escapeDbString(card.PersonalData.FirstName),
                      _escapeDbString(card.PersonalData.LastName),
                      _escapeDbString(card.PersonalData.Club),
                      _escapeDbString(card.PersonalData.Country),
                      _escapeDbString(card.PersonalData.Sex),
                      _escapeDbString(card.PersonalData.DateOfBirth),
                      _escapeDbString(card.PersonalData.Email),
                      _escapeDbString(card.PersonalData.Phone),
                      _escapeDbString(card.PersonalData.Phone),
                      _escapeDbString(card.PersonalData.Street),
                      _escapeDbString(card.PersonalData.ZipCode),
                      _escapeDbString(card.PersonalData.City),
                      _escapeDbString(sbCardParamsString),
                      _escapeDbString(card.HardwareVersion.ToString()),
                      _escapeDbString(card.SoftwareVersion.ToString()),
                      _escapeDbString(card.BatteryDate.ToString("yyyy-MM-dd")),
                      voltage,
                      card.ClearCounter,
                      card.CharacterSet,
                      hwCardData);
                    // SELECT new card id
                    sbQueryInsertID.AppendFormat(
                      (string)_resManager.GetObject("access_get_card_insert_id"),
                      eventId,
                      _escapeDbString(card.Siid),
                      cardReadout,
                      _escapeDbString(card.PersonalData.StartNo),
                      _escapeDbString(card.PersonalData.FirstName),
                      _escapeDbString(card.PersonalData.LastName),
                      _escapeDbString(card.PersonalData.Club),
                      _escapeDbString(card.PersonalData.Country),
                      _escapeDbString(card.PersonalData.Sex),
                      _escapeDbString(card.PersonalData.DateOfBirth),
                      _escapeDbString(card.PersonalData.Email),
                      _escapeDbString(card.PersonalData.Phone),
                      _escapeDbString(card.PersonalData.Phone),
                      _escapeDbString(card.PersonalData.Street),
                      _escapeDbString(card.PersonalData.ZipCode),
                      _escapeDbString(card.PersonalData.City),
                      _escapeDbString(sbCardParamsString));
                    OnLogEvent(sbQuery.ToString(), LogLevel.Notice);
                    OleDbCommand accessCmd = new OleDbCommand(sbQuery.ToString(), _accessConn);
                    try
                    {
                        accessCmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to execute Access query.", ex);
                        return false;
                    }
                    // The Access id lookup template reuses the first seventeen insert values, {0}
                    // to {16}, and idCard is taken from id_card of the last matching row read.
                    OnLogEvent(sbQueryInsertID.ToString(), LogLevel.Notice);
                    OleDbCommand accessCmdID = new OleDbCommand(sbQueryInsertID.ToString(), _accessConn);
                    OleDbDataReader accessReader = null;
                    try
                    {
                        accessReader = accessCmdID.ExecuteReader();
                    }
                    catch (Exception ex)
                    {
                        if (accessReader != null)
                            accessReader.Close();
                        OnConnectionError("Failed to execute MsAccess query.", ex);
                        return false;
                    }
                    if (accessReader == null)
                    {
                        OnConnectionError("Failed to execute MsAccess query.", new ArgumentNullException("accessReader", "The instance of the reader object is NULL."));
                        return false;
                    }
                    // Loop trough last inserted instance and retrieve its ID
                    while (accessReader.Read())
                        idCard = TypeHelper.ToInteger(accessReader["id_card"]);
                    accessReader.Close();

                    if (insertAsPending)
                    {
                        _addPendingCard(card.Siid, idCard, cardReadout, parameters);
                    }
                    break;
            }
            // Also reached when _dbType matches no case, with idCard still 0.
            return true;
        }

        /// <summary>
        /// Writes a full card readout. The card row comes first with an empty parameter set. Then
        /// each present punch follows in the order clear, check, start, reserve start, controls in
        /// list order, finish, reserve finish, each linked to the card. The given parameters are
        /// written last. It returns false only when the card row fails; a failed stamp is reported
        /// and skipped, and the result is still true.
        /// </summary>
        public bool Insert_CardAndStamps(GaldavioCard card, ulong eventId, System.DateTime cardReadout,
          DbCardParameters parameters)
        {
            if (!IsConnected)
                throw new InvalidOperationException("No connection to a database established.");
            if (card == null)
                throw new ArgumentException("Card must not be null or empty.");
            if (string.IsNullOrEmpty(card.Siid))
                throw new ArgumentException("Card.CardNumber must not be empty.");

            long idCard = 0;
            long idStamp = 0;

            // The card is not put in the pending list here, and the caller's parameters are held
            // back until every stamp has been attempted.
            if (!Insert_Card(card, eventId, cardReadout, out idCard, new DbCardParameters()))
                return false;

            // Each Insert_Stamp also refreshes the pending entry for this card number, if the live
            // stamp path created one.
            if (!card.ClearPunch.IsMissingOrEmpty)
                if (Insert_Stamp(eventId, card.ClearPunch, cardReadout, out idStamp))
                    Link_CardToStamp(idCard, idStamp);
            if (!card.CheckPunch.IsMissingOrEmpty)
                if (Insert_Stamp(eventId, card.CheckPunch, cardReadout, out idStamp))
                    Link_CardToStamp(idCard, idStamp);
            if (!card.StartPunch.IsMissingOrEmpty)
                if (Insert_Stamp(eventId, card.StartPunch, cardReadout, out idStamp))
                    Link_CardToStamp(idCard, idStamp);
            if (!card.StartPunchReserve.IsMissingOrEmpty)
                if (Insert_Stamp(eventId, card.StartPunchReserve, cardReadout, out idStamp))
                    Link_CardToStamp(idCard, idStamp);
            foreach (CardPunchData punch in card.ControlPunchList)
            {
                if (!punch.IsMissingOrEmpty)
                    if (Insert_Stamp(eventId, punch, cardReadout, out idStamp))
                        Link_CardToStamp(idCard, idStamp);
            }
            if (!card.FinishPunch.IsMissingOrEmpty)
                if (Insert_Stamp(eventId, card.FinishPunch, cardReadout, out idStamp))
                    Link_CardToStamp(idCard, idStamp);
            if (!card.FinishPunchReserve.IsMissingOrEmpty)
                if (Insert_Stamp(eventId, card.FinishPunchReserve, cardReadout, out idStamp))
                    Link_CardToStamp(idCard, idStamp);

            // Writing the parameters last means the row only carries the caller's parameters once
            // all stamp inserts are done.
            Update_CardParameters(idCard, parameters);
            return true;
        }

        /// <summary>
        /// Rewrites the parameter text of one card row; the template gets {0} the parameter text
        /// and {1} the card id. It throws when not connected, while query failures are only
        /// reported. It is also called from the timer thread, where that throw is caught and
        /// reported by the callback.
        /// </summary>
        public void Update_CardParameters(long idCard, DbCardParameters parameters)
        {
            if (!IsConnected)
                throw new InvalidOperationException("No connection to a database established.");

            StringBuilder sbUpdateCardParams = new StringBuilder();
            string sbCardParamsString = string.Empty;
            if (parameters != null)
                sbCardParamsString = parameters.ToString();

            // Pauses an attached debugger when asked to update card id 0, the value left behind by
            // a failed card insert; without a debugger execution simply continues.
            if (idCard == 0 && System.Diagnostics.Debugger.IsAttached)
                System.Diagnostics.Debugger.Break();

            switch (_dbType)
            {
                case DatabaseType.MySql:
                    if (_mySqlConn == null)
                    {
                        OnConnectionError("Failed to execute MySQL query.", new NullReferenceException("The instance object of the database connection is null."));
                        return;
                    }
                    sbUpdateCardParams.AppendFormat(
                      (string)_resManager.GetObject("mysql_update_card_params"),
                      sbCardParamsString, idCard);
                    OnLogEvent(sbUpdateCardParams.ToString(), LogLevel.Notice);
                    MySqlCommand mysqlCmd = new MySqlCommand(sbUpdateCardParams.ToString(), _mySqlConn);
                    try
                    {
                        mysqlCmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to execute MySQL query.", ex);
                    }
                    break;
                case DatabaseType.MsSql:
                    if (_msSqlConn == null)
                    {
                        OnConnectionError("Failed to execute MsSQL query.", new NullReferenceException("The instance object of the database connection is null."));
                        return;
                    }
                    sbUpdateCardParams.AppendFormat(
                      (string)_resManager.GetObject("mssql_update_card_params"),
                      sbCardParamsString, idCard);
                    OnLogEvent(sbUpdateCardParams.ToString(), LogLevel.Notice);
                    SqlCommand sqlCmd = new SqlCommand(sbUpdateCardParams.ToString(), _msSqlConn);
                    try
                    {
                        sqlCmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to execute MsSQL query.", ex);
                    }
                    break;
                case DatabaseType.SqLite:
                    if (_sqLiteConn == null)
                    {
                        OnConnectionError("Failed to execute SQLite query.", new NullReferenceException("The instance object of the database connection is null."));
                        return;
                    }
                    sbUpdateCardParams.AppendFormat(
                      (string)_resManager.GetObject("sqlite_update_card_params"),
                      sbCardParamsString, idCard);
                    OnLogEvent(sbUpdateCardParams.ToString(), LogLevel.Notice);
                    SQLiteCommand sqliteCmd = new SQLiteCommand(sbUpdateCardParams.ToString(), _sqLiteConn);
                    try
                    {
                        sqliteCmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to execute SQLite query.", ex);
                    }
                    break;
                case DatabaseType.MsAccess:
                    if (_accessConn == null)
                    {
                        OnConnectionError("Failed to execute Access query.", new NullReferenceException("The instance object of the database connection is null."));
                        return;
                    }
                    sbUpdateCardParams.AppendFormat(
                      (string)_resManager.GetObject("access_update_card_params"),
                      sbCardParamsString, idCard);
                    OnLogEvent(sbUpdateCardParams.ToString(), LogLevel.Notice);
                    OleDbCommand accessCmd = new OleDbCommand(sbUpdateCardParams.ToString(), _accessConn);
                    try
                    {
                        accessCmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        OnConnectionError("Failed to execute Access query.", ex);
                    }
                    break;
            }
        }

        #endregion

        #region Database Query Methods

        /// <summary>
        /// Reads every row returned by the provider's events query into eventList, which is a new
        /// list whenever the method returns. It returns Failed when the connection object is
        /// missing, the query throws or the type is unknown. It returns Empty when no row was read
        /// and Successful otherwise.
        /// </summary>
        public QueryResult GetAllEvents(DateTime minDate, DateTime maxDate, 
          out List<DbEvent> eventList)
        {
            if (!IsConnected)
                throw new InvalidOperationException("No connection to a database established.");
            else if (!_isDefaultDatabase())
                throw new InvalidOperationException("Not connected to a database or wrong database selected.");
            // Date bounds are normalised first: MaxValue as minimum and MinValue as maximum both
            // mean open. Afterwards both bounds must be open or both given; an open minimum with a
            // real maximum throws, and so does the reverse.
            if (minDate == DateTime.MaxValue)
                minDate = DateTime.MinValue;
            if (maxDate == DateTime.MinValue)
                maxDate = DateTime.MaxValue;
            if (minDate == DateTime.MinValue && maxDate != DateTime.MaxValue)
                throw new ArgumentException("If MinDate is specified, MaxDate must not be DateTime.MaxValue.");
            else if (maxDate == DateTime.MaxValue && minDate != DateTime.MinValue)
                throw new ArgumentException("If MaxDate is specified, MinDate must not be DateTime.MinValue.");

            // Prepare query
            StringBuilder sbQuery = new StringBuilder();
            // Prepare items output
            eventList = new List<DbEvent>();
            DbEvent dbEvent;

            switch (_dbType)
            {
                case DatabaseType.MySql:
                    if (_mySqlConn == null)
                        return QueryResult.Failed;
                    // QUERY events

                    MySqlDataReader mysqlReader = null;

                    sbQuery = new StringBuilder();
                    // The events template is formatted without arguments, so its text must contain
                    // no placeholders or AppendFormat throws.
                    sbQuery.AppendFormat(
                      (string)_resManager.GetObject("mysql_query_events"));
                    OnLogEvent(sbQuery.ToString(), LogLevel.Notice);
                    MySqlCommand mysqlCmd = new MySqlCommand(sbQuery.ToString(), _mySqlConn);
                    try
                    {
                        mysqlReader = mysqlCmd.ExecuteReader();
                    }
                    catch (Exception ex)
                    {
                        if (mysqlReader != null)
                            mysqlReader.Close();
                        OnConnectionError("Failed to execute MySQL query.", ex);
                        return QueryResult.Failed;
                    }
                    
                    // Each column is converted through TypeHelper. MySQL builds the event with id
                    // and name through the constructor, while the other providers set them as
                    // properties.
                    while (mysqlReader.Read())
                    {
                        dbEvent = new DbEvent(
                          TypeHelper.ToInteger(mysqlReader["id_event"]), 
                          TypeHelper.ToString(mysqlReader["event_name"]))
                        {
                            IdCountry = TypeHelper.ToInteger(mysqlReader["id_country"]),
                            EventForeignId = TypeHelper.ToString(mysqlReader["event_foreign_id"]),
                            EventBegin = TypeHelper.ToDateTime(mysqlReader["event_begin"]),
                            EventEnd = TypeHelper.ToDateTime(mysqlReader["event_end"]),
                            EventDiscipline = TypeHelper.ToString(mysqlReader["event_discipline"]),
                            EventForm = TypeHelper.ToString(mysqlReader["event_form"]),
                            EventOrganiser = TypeHelper.ToString(mysqlReader["event_organiser"]),
                            EventPicture = TypeHelper.ToString(mysqlReader["event_picture"]),
                            EventUrl = TypeHelper.ToString(mysqlReader["event_url"]),
                            EventLocation = TypeHelper.ToString(mysqlReader["event_location"]),
                            LastModification = TypeHelper.ToString(mysqlReader["last_modification"])
                        };
                        eventList.Add(dbEvent);
                    }
                    mysqlReader.Close();
                    break;
                case DatabaseType.MsSql:
                    if (_msSqlConn == null)
                        return QueryResult.Failed;
                    // QUERY events

                    SqlDataReader sqlReader = null;

                    sbQuery = new StringBuilder();
                    sbQuery.AppendFormat(
                      (string)_resManager.GetObject("mssql_query_events"));
                    OnLogEvent(sbQuery.ToString(), LogLevel.Notice);
                    SqlCommand sqlCmd = new SqlCommand(sbQuery.ToString(), _msSqlConn);
                    try
                    {
                        sqlReader = sqlCmd.ExecuteReader();
                    }
                    catch (Exception ex)
                    {
                        if (sqlReader != null)
                            sqlReader.Close();
                        OnConnectionError("Failed to execute SQL query.", ex);
                        return QueryResult.Failed;
                    }

                    while (sqlReader.Read())
                    {
                        dbEvent = new DbEvent
                        {
                            IdEvent = TypeHelper.ToInteger(sqlReader["id_event"]), 
                            IdCountry = TypeHelper.ToInteger(sqlReader["id_country"]),
                            EventForeignId = TypeHelper.ToString(sqlReader["event_foreign_id"]),
                            EventName = TypeHelper.ToString(sqlReader["event_name"]),
                            EventBegin = TypeHelper.ToDateTime(sqlReader["event_begin"]),
                            EventEnd = TypeHelper.ToDateTime(sqlReader["event_end"]),
                            EventDiscipline = TypeHelper.ToString(sqlReader["event_discipline"]),
                            EventForm = TypeHelper.ToString(sqlReader["event_form"]),
                            EventOrganiser = TypeHelper.ToString(sqlReader["event_organiser"]),
                            EventPicture = TypeHelper.ToString(sqlReader["event_picture"]),
                            EventUrl = TypeHelper.ToString(sqlReader["event_url"]),
                            EventLocation = TypeHelper.ToString(sqlReader["event_location"]),
                            LastModification = TypeHelper.ToString(sqlReader["last_modification"])
                        };
                        eventList.Add(dbEvent);
                    }
                    sqlReader.Close();
                    break;
                case DatabaseType.SqLite:
                    if (_sqLiteConn == null)
                        return QueryResult.Failed;
                    // QUERY events

                    SQLiteDataReader sqliteReader = null;

                    sbQuery = new StringBuilder();
                    sbQuery.AppendFormat(
                      (string)_resManager.GetObject("sqlite_query_events"));
                    OnLogEvent(sbQuery.ToString(), LogLevel.Notice);
                    SQLiteCommand sqliteCmd = new SQLiteCommand(sbQuery.ToString(), _sqLiteConn);
                    try
                    {
                        sqliteReader = sqliteCmd.ExecuteReader();
                    }
                    catch (Exception ex)
                    {
                        if (sqliteReader != null)
                            sqliteReader.Close();
                        OnConnectionError("Failed to execute SQLite query.", ex);
                        return QueryResult.Failed;
                    }

                    while (sqliteReader.Read())
                    {
                        dbEvent = new DbEvent
                        {
                            IdEvent = TypeHelper.ToInteger(sqliteReader["id_event"]),
                            IdCountry = TypeHelper.ToInteger(sqliteReader["id_country"]),
                            EventForeignId = TypeHelper.ToString(sqliteReader["event_foreign_id"]),
                            EventName = TypeHelper.ToString(sqliteReader["event_name"]),
                            EventBegin = TypeHelper.ToDateTime(sqliteReader["event_begin"]),
                            EventEnd = TypeHelper.ToDateTime(sqliteReader["event_end"]),
                            EventDiscipline = TypeHelper.ToString(sqliteReader["event_discipline"]),
                            EventForm = TypeHelper.ToString(sqliteReader["event_form"]),
                            EventOrganiser = TypeHelper.ToString(sqliteReader["event_organiser"]),
                            EventPicture = TypeHelper.ToString(sqliteReader["event_picture"]),
                            EventUrl = TypeHelper.ToString(sqliteReader["event_url"]),
                            EventLocation = TypeHelper.ToString(sqliteReader["event_location"]),
                            LastModification = TypeHelper.ToString(sqliteReader["last_modification"])
                        };
                        eventList.Add(dbEvent);
                    }
                    sqliteReader.Close();
                    break;
                case DatabaseType.MsAccess:
                    if (_accessConn == null)
                        return QueryResult.Failed;
                    // QUERY events
                    OleDbDataReader accessReader = null;
                    sbQuery = new StringBuilder();
                    // Access appends the template directly instead of formatting it, so braces in
                    // its text are kept as they are.
                    sbQuery.Append((string)_resManager.GetObject("access_query_events"));
                    OnLogEvent(sbQuery.ToString(), LogLevel.Notice);
                    OleDbCommand accessCmd = new OleDbCommand(sbQuery.ToString(), _accessConn);
                    try
                    {
                        accessReader = accessCmd.ExecuteReader();
                    }
                    catch (Exception ex)
                    {
                        if (accessReader != null)
                            accessReader.Close();
                        OnConnectionError("Failed to execute MsAccess query.", ex);
                        return QueryResult.Failed;
                    }
                    if (accessReader == null)
                    {
                        OnConnectionError("Failed to execute MsAccess query.", new ArgumentNullException("accessReader", "The instance of the reader object is NULL."));
                  return QueryResult.Failed;
                }
                    while (accessReader.Read())
                    {
                        dbEvent = new DbEvent
                        {
                            IdEvent = TypeHelper.ToInteger(accessReader["id_event"]),
                            IdCountry = TypeHelper.ToInteger(accessReader["id_country"]),
                            EventForeignId = TypeHelper.ToString(accessReader["event_foreign_id"]),
                            EventName = TypeHelper.ToString(accessReader["event_name"]),
                            EventBegin = TypeHelper.ToDateTime(accessReader["event_begin"]),
                            EventEnd = TypeHelper.ToDateTime(accessReader["event_end"]),
                            EventDiscipline = TypeHelper.ToString(accessReader["event_discipline"]),
                            EventForm = TypeHelper.ToString(accessReader["event_form"]),
                            EventOrganiser = TypeHelper.ToString(accessReader["event_organiser"]),
                            EventPicture = TypeHelper.ToString(accessReader["event_picture"]),
                            EventUrl = TypeHelper.ToString(accessReader["event_url"]),
                            EventLocation = TypeHelper.ToString(accessReader["event_location"]),
                            LastModification = TypeHelper.ToString(accessReader["last_modification"])
                        };
                        eventList.Add(dbEvent);
                    }
                    accessReader.Close();
                    break;
                default:
                    return QueryResult.Failed;
            }

            // A query that ran but returned no rows is reported as Empty, distinct from Failed.
            if (eventList.Count == 0)
                return QueryResult.Empty;

            return QueryResult.Successful;
        }

        #endregion

        #region Database Checksum Methods

        /// <summary>
        /// Compares the tables in the live database with the expected list from the resource
        /// all_tables_result, names lowercased on both sides. Each unexpected table becomes
        /// UnknownTable, and each expected table not found becomes MissingTable. Each found table
        /// is handed to CheckTableStructure, which reports its own issues. Table-level issues are
        /// raised together at the end, through one event.
        /// </summary>
        public void CheckTables()
        {
            if (!IsConnected)
                throw new InvalidOperationException("No connection to a database established.");

            StringBuilder sbQuery = new StringBuilder();
            string tableName = string.Empty;
            Dictionary<string, bool> tableList = new Dictionary<string, bool>();
            List<DbIntegrityIssue> integrityIssueList = new List<DbIntegrityIssue>();

            string queryResultRows = (string)_resManager.GetObject("all_tables_result");
            // Without at least one semicolon the whole check is skipped, so a list naming a single
            // table needs a trailing semicolon.
            if (string.IsNullOrEmpty(queryResultRows) || !queryResultRows.Contains(";")) return;
            // Empty parts are dropped and duplicates, compared in lower case, are kept once;
            // A;b;a; gives a and b, both marked as not yet found.
            string[] rowParts = queryResultRows.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string t in rowParts)
                if (!tableList.ContainsKey(t.ToLower()))
                    tableList.Add(t.ToLower(), false);

          switch (_dbType)
            {
                case DatabaseType.MySql:
                    if (_mySqlConn == null)
                        return;
                    // GET Records data from DB
                    MySqlDataReader mysqlReader = null;
                    sbQuery = new StringBuilder();
                    // The MySQL and SQL Server listing templates receive the schema name as {0};
                    // the SQLite one is formatted without arguments.
                    sbQuery.AppendFormat((string)_resManager.GetObject("mysql_show_tables"),
                      _database);
                    MySqlCommand mysqlCmd = new MySqlCommand(sbQuery.ToString(), _mySqlConn);
                    try
                    {
                        mysqlReader = mysqlCmd.ExecuteReader();
                    }
                    catch (Exception ex)
                    {
                        if (mysqlReader != null)
                            mysqlReader.Close();
                        OnConnectionError("Failed to execute MySQL query.", ex);
                        return;
                    }
                    OnLogEvent(sbQuery.ToString(), LogLevel.Notice);

                    while (mysqlReader.Read())
                    {
                      // Only the first column of each returned row is read as the table name.
                      tableName = TypeHelper.ToString(mysqlReader[0]);
                      if (tableList.ContainsKey(tableName.ToLower()))
                            tableList[tableName.ToLower()] = true;
                        else
                            integrityIssueList.Add(new DbIntegrityIssue(FailureType.UnknownTable, tableName.ToLower()));
                    }
                    mysqlReader.Close();
                    break;
                case DatabaseType.MsSql:
                    if (_msSqlConn == null)
                        return;
                    // GET Records data from DB
                    SqlDataReader sqlReader = null;
                    sbQuery = new StringBuilder();
                    sbQuery.AppendFormat((string)_resManager.GetObject("mssql_show_tables"),
                      _database);
                    SqlCommand sqlCmd = new SqlCommand(sbQuery.ToString(), _msSqlConn);
                    try
                    {
                        sqlReader = sqlCmd.ExecuteReader();
                    }
                    catch (Exception ex)
                    {
                        if (sqlReader != null)
                            sqlReader.Close();
                        OnConnectionError("Failed to execute SQL query.", ex);
                        return;
                    }
                    OnLogEvent(sbQuery.ToString(), LogLevel.Notice);

                    while (sqlReader.Read())
                    {
                        tableName = TypeHelper.ToString(sqlReader[0]);
                        if (tableList.ContainsKey(tableName.ToLower()))
                            tableList[tableName.ToLower()] = true;
                        else
                            integrityIssueList.Add(new DbIntegrityIssue(FailureType.UnknownTable, tableName.ToLower()));
                    }
                    sqlReader.Close();
                    break;
                case DatabaseType.SqLite:
                    if (_sqLiteConn == null)
                        return;
                    // GET Records data from DB
                    SQLiteDataReader sqliteReader = null;
                    sbQuery = new StringBuilder();
                    sbQuery.AppendFormat((string)_resManager.GetObject("sqlite_show_tables"));
                    SQLiteCommand sqliteCmd = new SQLiteCommand(sbQuery.ToString(), _sqLiteConn);
                    try
                    {
                        sqliteReader = sqliteCmd.ExecuteReader();
                    }
                    catch (Exception ex)
                    {
                        if (sqliteReader != null)
                            sqliteReader.Close();
                        OnConnectionError("Failed to execute SQLite query.", ex);
                        return;
                    }
                    OnLogEvent(sbQuery.ToString(), LogLevel.Notice);

                    while (sqliteReader.Read())
                    {
                        tableName = TypeHelper.ToString(sqliteReader[0]).ToLower();
                        // A SQLite table is skipped when its name occurs anywhere inside the text
                        // sqliteadmin_queries;sqlite_sequence. Besides those two tables, any name
                        // that is a substring of that text, such as sqlite, is also not reported.
                        if (tableList.ContainsKey(tableName.ToLower()))
                            tableList[tableName] = true;
                        else if (!"sqliteadmin_queries;sqlite_sequence".Contains(tableName))
                            integrityIssueList.Add(new DbIntegrityIssue(FailureType.UnknownTable, tableName.ToLower()));
                    }
                    sqliteReader.Close();
                    break;
                case DatabaseType.MsAccess:
                    if (_accessConn == null)
                        return;
                    //get the connection schema
                    var rows = _accessConn.GetSchema("Tables",
                      new string[] { null, null, null, "Table" });
                    for (int i = 0; i < rows.Rows.Count; i++)
                    {
                        tableName = rows.Rows[i][2].ToString().ToLower();
                        if (tableList.ContainsKey(tableName.ToLower()))
                            tableList[tableName.ToLower()] = true;
                        else
                            integrityIssueList.Add(new DbIntegrityIssue(FailureType.UnknownTable, tableName.ToLower()));
                    }

                    break;
                default:
                    return;
            }

            // The structure check of each found table runs before the table-level event is raised,
            // so field issues reach subscribers first.
            foreach (KeyValuePair<string, bool> item in tableList)
            {
                if (!item.Value)
                {
                    integrityIssueList.Add(new DbIntegrityIssue(FailureType.MissingTable, item.Key));
                    continue;
                }
                CheckTableStructure(item.Key);
            }

            if (integrityIssueList.Count != 0)
                OnDatabaseIntegrityFailure(integrityIssueList);
        }

        /// <summary>
        /// Compares the columns of one table with an expected list from a resource named by
        /// provider prefix and table, such as mysql_cards_rows_result for table cards. That list
        /// holds rows of name:type:nullability separated by semicolons. Matching compares the exact
        /// lowercase text of all three parts. Issues of kind UnknownField, MissingField and
        /// WrongType are raised through a separate DatabaseIntegrityFailure for this table.
        /// </summary>
        private void CheckTableStructure(string table)
        {
            if (!IsConnected)
                throw new InvalidOperationException("No connection to a database established.");

            StringBuilder sbQuery = new StringBuilder();
            string fieldName = string.Empty;
            string typeName = string.Empty;
            string nullable = string.Empty;
            Dictionary<string, DbFieldCompareArgs> fieldDictionary = new Dictionary<string, DbFieldCompareArgs>();
            List<DbIntegrityIssue> integrityIssueList = new List<DbIntegrityIssue>();

            // Enumerate expected data structure
            string queryResultRows = string.Empty;
            switch (_dbType)
            {
                case DatabaseType.MySql:
                    queryResultRows = (string)_resManager.GetObject(
                      string.Format("mysql_{0}_rows_result", table.ToLower()));
                    break;
                case DatabaseType.MsSql:
                    queryResultRows = (string)_resManager.GetObject(
                      string.Format("mssql_{0}_rows_result", table.ToLower()));
                    break;
                case DatabaseType.SqLite:
                    queryResultRows = (string)_resManager.GetObject(
                      string.Format("sqlite_{0}_rows_result", table.ToLower()));
                    break;
                // Access reads no resource, so its text stays empty and the early return below is
                // always taken for it; a missing resource, or one without a semicolon, does the
                // same for the other types.
                case DatabaseType.MsAccess:
                    break;
            }
            if (string.IsNullOrEmpty(queryResultRows) || !queryResultRows.Contains(";"))
            {
                integrityIssueList.Add(new DbIntegrityIssue(
                  FailureType.UnknownTable, 
                  string.Format("{0}", table)));
                return;
            }
            // Parts without a colon or with fewer than three colon-separated values are skipped,
            // as are repeated names; id_card:integer:not null expects type integer and nullability
            // not null.
            string[] rowParts = queryResultRows.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string t in rowParts)
            {
                if (!t.Contains(":")) continue;
                string[] fieldParts = t.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                if (fieldParts.Length < 3 || fieldDictionary.ContainsKey(fieldParts[0])) continue;
                fieldDictionary.Add(
                  fieldParts[0].ToLower(), new DbFieldCompareArgs()
                                             {
                                               FieldNameExpected = fieldParts[0].ToLower(),
                                               DataTypeExpected = fieldParts[1].ToLower(),
                                               NullableExpected = fieldParts[2].ToLower(),
                                               FieldOk = false,
                                             });
            }

            // Describe actual table data structure
            switch (_dbType)
            {
                case DatabaseType.MySql:
                    if (_mySqlConn == null)
                        return;
                    // GET Records data from DB
                    MySqlDataReader mysqlReader = null;
                    sbQuery = new StringBuilder();
                    // Describe templates receive {0} schema and {1} table; the SQLite call passes
                    // an empty schema.
                    sbQuery.AppendFormat((string)_resManager.GetObject("mysql_describe_table"),
                      _database, table);
                    MySqlCommand mysqlCmd = new MySqlCommand(sbQuery.ToString(), _mySqlConn);
                    try
                    {
                        mysqlReader = mysqlCmd.ExecuteReader();
                    }
                    catch (Exception ex)
                    {
                        if (mysqlReader != null)
                            mysqlReader.Close();
                        OnConnectionError("Failed to execute MySQL query.", ex);
                        return;
                    }
                    OnLogEvent(sbQuery.ToString(), LogLevel.Notice);

                    while (mysqlReader.Read())
                    {
                        // For MySQL, columns 0, 1 and 2 of each row are taken as field name, type
                        // text and nullability text.
                        fieldName = TypeHelper.ToString(mysqlReader[0]).ToLower();
                        typeName = TypeHelper.ToString(mysqlReader[1]).ToLower();
                        nullable = TypeHelper.ToString(mysqlReader[2]).ToLower();
                        if (fieldDictionary.ContainsKey(fieldName))
                        {
                            DbFieldCompareArgs testField = fieldDictionary[fieldName];
                            testField.FieldNameFound = fieldName;
                            testField.DataTypeFound = typeName;
                            testField.NullableFound = nullable;
                            // All three expected values must equal the found text exactly; any
                            // difference in type length or in the spelling of nullability counts
                            // as WrongType.
                            if (testField.FieldNameExpected == testField.FieldNameFound
                                && testField.DataTypeExpected == testField.DataTypeFound
                                && testField.NullableExpected == testField.NullableFound)
                            {
                                testField.FieldOk = true;
                            }
                            fieldDictionary[fieldName] = testField;
                        }
                        else
                            integrityIssueList.Add(new DbIntegrityIssue(FailureType.UnknownField, 
                                string.Format("{0}.{1}", table, fieldName.ToLower())));
                    }
                    mysqlReader.Close();
                    break;
                case DatabaseType.MsSql:
                    if (_msSqlConn == null)
                        return;
                    // GET Records data from DB
                    SqlDataReader sqlReader = null;
                    sbQuery = new StringBuilder();
                    sbQuery.AppendFormat((string)_resManager.GetObject("mssql_describe_table"),
                      _database, table);
                    SqlCommand sqlCmd = new SqlCommand(sbQuery.ToString(), _msSqlConn);
                    try
                    {
                        sqlReader = sqlCmd.ExecuteReader();
                    }
                    catch (Exception ex)
                    {
                        if (sqlReader != null)
                            sqlReader.Close();
                        OnConnectionError("Failed to execute SQL query.", ex);
                        return;
                    }
                    OnLogEvent(sbQuery.ToString(), LogLevel.Notice);
                    while (sqlReader.Read())
                    {
                        // For SQL Server the name, type and nullability are read from columns 3, 5
                        // and 10 of each row.
                        fieldName = TypeHelper.ToString(sqlReader[3]).ToLower();
                        typeName = TypeHelper.ToString(sqlReader[5]).ToLower();
                        nullable = TypeHelper.ToString(sqlReader[10]).ToLower();
                        if (fieldDictionary.ContainsKey(fieldName))
                        {
                            DbFieldCompareArgs testField = fieldDictionary[fieldName];
                            testField.FieldNameFound = fieldName;
                            testField.DataTypeFound = typeName;
                            testField.NullableFound = nullable;
                            if (testField.FieldNameExpected == testField.FieldNameFound
                                && testField.DataTypeExpected == testField.DataTypeFound
                                && testField.NullableExpected == testField.NullableFound)
                            {
                                testField.FieldOk = true;
                            }
                            fieldDictionary[fieldName] = testField;
                        }
                        else
                            integrityIssueList.Add(new DbIntegrityIssue(FailureType.UnknownField,
                                string.Format("{0}.{1}", table, fieldName.ToLower())));
                    }
                    sqlReader.Close();
                    break;
                case DatabaseType.SqLite:
                    if (_sqLiteConn == null)
                        return;
                    // GET Records data from DB
                    SQLiteDataReader sqliteReader = null;
                    sbQuery = new StringBuilder();
                    sbQuery.AppendFormat((string)_resManager.GetObject("sqlite_describe_table"),
                      string.Empty, table);
                    SQLiteCommand sqliteCmd = new SQLiteCommand(sbQuery.ToString(), _sqLiteConn);
                    try
                    {
                        sqliteReader = sqliteCmd.ExecuteReader();
                    }
                    catch (Exception ex)
                    {
                        if (sqliteReader != null)
                            sqliteReader.Close();
                        OnConnectionError("Failed to execute SQLite query.", ex);
                        return;
                    }
                    OnLogEvent(sbQuery.ToString(), LogLevel.Notice);
                    string createSql = string.Empty;
                    while (sqliteReader.Read())
                    {
                        // SQLite returns the table's CREATE text in column 0. It is lowercased and
                        // split into lines, and only lines starting with [ are parsed as field
                        // definitions, so the check relies on one bracketed field per line.
                        createSql = TypeHelper.ToString(sqliteReader[0]).ToLower();
                        // 1: Find line containing a field definition
                        string[] rowFieldDefinitions = createSql.Split(new[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string rowFieldDefinition in rowFieldDefinitions)
                        {
                            if (!rowFieldDefinition.StartsWith("[")) continue;
                            // 2: Extract data from [field] [datatype] [not null|null],
                            int partsIndex = -1;
                            try
                            {
                                // Example: for [id_card] integer not null, the first space is at
                                // 9, so the name is Substring(1, 7), which is id_card. The type
                                // runs to the next space, giving integer, and the remaining text
                                // contains not null, so nullability is not null; any other
                                // remainder gives null. A line with fewer than two spaces makes
                                // Substring throw; the exception is swallowed, and the comparison
                                // below uses whatever the three variables hold at that point.
                                partsIndex = rowFieldDefinition.IndexOf(" ", partsIndex + 1, StringComparison.Ordinal);
                                fieldName = rowFieldDefinition.Substring(1, partsIndex - 2).ToLower();
                                typeName = rowFieldDefinition.Substring(partsIndex + 1,
                                                                      rowFieldDefinition.IndexOf(" ", partsIndex + 1, StringComparison.Ordinal) - partsIndex - 1).ToLower();
                                partsIndex = rowFieldDefinition.IndexOf(" ", partsIndex + 1, StringComparison.Ordinal);
                                nullable = rowFieldDefinition.Substring(partsIndex, 
                                    rowFieldDefinition.Length - partsIndex).ToLower().Contains("not null") ? "not null" : "null";
                            }
                            catch (Exception)
                            {
                            }
                            // 3: Compare data with expected
                            if (fieldDictionary.ContainsKey(fieldName))
                            {
                                DbFieldCompareArgs testField = fieldDictionary[fieldName];
                                testField.FieldNameFound = fieldName;
                                testField.DataTypeFound = typeName;
                                testField.NullableFound = nullable;
                                if (testField.FieldNameExpected == testField.FieldNameFound
                                    && testField.DataTypeExpected == testField.DataTypeFound
                                    && testField.NullableExpected == testField.NullableFound)
                                {
                                    testField.FieldOk = true;
                                }
                                fieldDictionary[fieldName] = testField;
                            }
                            else
                                integrityIssueList.Add(new DbIntegrityIssue(FailureType.UnknownField,
                                    string.Format("{0}.{1}", table, fieldName.ToLower())));
                        }
                    }
                    sqliteReader.Close();
                    break;
                case DatabaseType.MsAccess:
                    if (_accessConn == null)
                        return;
                    // noch kein Access Support
                    break;
                default:
                    return;
            }

            // Every expected field left unmatched is reported. A field never seen is MissingField;
            // a field seen with different text is WrongType. Both carry the expected and found
            // values as text of the form type, nullable: value.
            foreach (KeyValuePair<string, DbFieldCompareArgs> item in fieldDictionary.Where(item => !item.Value.FieldOk))
            {
                if (item.Value.FieldNameFound == null)
                    integrityIssueList.Add(new DbIntegrityIssue(FailureType.MissingField,
                        string.Format("{0}.{1}", table, item.Key),
                        string.Format("{0}, nullable: {1}", item.Value.DataTypeExpected, item.Value.NullableExpected),
                        string.Format("{0}, nullable: {1}", item.Value.DataTypeFound, item.Value.NullableFound)));
                
                else
                    integrityIssueList.Add(new DbIntegrityIssue(FailureType.WrongType,
                        string.Format("{0}.{1}", table, item.Key), 
                        string.Format("{0}, nullable: {1}", item.Value.DataTypeExpected, item.Value.NullableExpected),
                        string.Format("{0}, nullable: {1}", item.Value.DataTypeFound, item.Value.NullableFound)));
            }

            if (integrityIssueList.Count != 0)
                OnDatabaseIntegrityFailure(integrityIssueList);
        }
        #endregion

        #region Database Instance Connection Properties
        /// <summary>
        /// Null if the resource set could not be created in the constructor; every connection
        /// string and SQL template in this class is read from it by key.
        /// </summary>
        private readonly ResourceManager _resManager;
        /// <summary>
        /// One connection field per provider; Connect creates only the one matching _dbType, and
        /// the others stay null after _destroyAllInstances.
        /// </summary>
        private MySqlConnection _mySqlConn;
        private SQLiteConnection _sqLiteConn;
        private SqlConnection _msSqlConn;
        private OleDbConnection _accessConn;
        #endregion

        /// <summary>
        /// Fixed by the public constructor; it selects the branch taken in every provider switch
        /// above.
        /// </summary>
        private readonly DatabaseType _dbType;
        /// <summary>
        /// Backing fields for the settings properties; they change only through the setters, which
        /// refuse changes while a connection is open.
        /// </summary>
        private string _hostName;
        private int _port;
        private string _userName;
        private string _password;
        private string _database;
    }
}
