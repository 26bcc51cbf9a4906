// Stand-in for System.Data.SQLite (its package needs a native part that is not served here): the
// connection, command and data reader that ReaderUI's database output (003 DbClient) calls, each
// handing its work on to Mono's Mono.Data.Sqlite, which runs it on Debian's libsqlite3.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
    public sealed class SQLiteConnection : IDisposable
    {
        internal SqliteConnection Connection { get; }

        /// <summary>"Data Source=FILE[; Password=…]", as the SQLite connection strings read.</summary>
        public SQLiteConnection(string connectionString)
        {
            Connection = new SqliteConnection(connectionString);
        }

        public string ConnectionString => Connection.ConnectionString;

        public ConnectionState State => Connection.State;

        public string ServerVersion => Connection.ServerVersion;

        public void Open() => Connection.Open();

        public void Close() => Connection.Close();

        public void Dispose() => Connection.Dispose();
    }

    public sealed class SQLiteCommand : IDisposable
    {
        private readonly SqliteCommand _command;

        public SQLiteCommand(string commandText, SQLiteConnection connection)
        {
            _command = new SqliteCommand(commandText, connection.Connection);
        }

        public string CommandText
        {
            get => _command.CommandText;
            set => _command.CommandText = value;
        }

        public int ExecuteNonQuery() => _command.ExecuteNonQuery();

        /// <summary>First column of the first row the statements return (statements without rows are passed over).</summary>
        public object ExecuteScalar() => _command.ExecuteScalar();

        public SQLiteDataReader ExecuteReader() => new SQLiteDataReader(_command.ExecuteReader());

        public void Dispose() => _command.Dispose();
    }

    public sealed class SQLiteDataReader : IDisposable
    {
        private readonly DbDataReader _reader;

        internal SQLiteDataReader(DbDataReader reader)
        {
            _reader = reader;
        }

        public object this[int ordinal] => _reader[ordinal];

        public object this[string name] => _reader[name];

        public int FieldCount => _reader.FieldCount;

        public bool Read() => _reader.Read();

        public void Close() => _reader.Close();

        public void Dispose() => _reader.Dispose();
    }
}
