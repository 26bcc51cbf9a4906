// Microsoft Access stand-in (stubs/OleDb, not Microsoft's code): the System.Data.OleDb connection,
// command and data reader that ReaderUI's Access output (003 DbClient) calls. The Access database
// engine (Jet/ACE) can't be had here, so the "Access file" is an SQLite database file: the
// connection opens the file named as Data Source through Mono's Mono.Data.Sqlite (Debian's
// libsqlite3), and the commands run the Access SQL they are given, with the two Jet words SQLite
// lacks rewritten (a COUNTER column is an INTEGER key that numbers itself, Now() is the local
// time). Provider, Mode and the database password keys are passed over: these files have no
// password, and the engine opens a file without one whatever password is given.
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    internal sealed class OleDbConnection : IDisposable
    {
        internal SqliteConnection Connection { get; }

        /// <summary>"Provider=…;Data Source=FILE[;Jet OLEDB:Database Password=…]", as the Access connection strings read.</summary>
        public OleDbConnection(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            Connection = new SqliteConnection("Data Source=" + builder["Data Source"]);
        }

        public ConnectionState State => Connection.State;

        public string ServerVersion => Connection.ServerVersion;

        public void Open() => Connection.Open();

        public void Close() => Connection.Close();

        /// <summary>The schema collection (e.g. "Tables": TABLE_NAME in column 2, user tables of type "Table").</summary>
        public DataTable GetSchema(string collectionName, string[] restrictionValues) => Connection.GetSchema(collectionName, restrictionValues);

        public void Dispose() => Connection.Dispose();
    }

    internal sealed class OleDbCommand : IDisposable
    {
        private readonly SqliteCommand _command;

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            commandText = Regex.Replace(commandText, @"\bCOUNTER\b", "INTEGER", RegexOptions.IgnoreCase);
            commandText = Regex.Replace(commandText, @"\bNow\(\)", "(datetime('now','localtime'))", RegexOptions.IgnoreCase);
            _command = new SqliteCommand(commandText, connection.Connection);
        }

        public int ExecuteNonQuery() => _command.ExecuteNonQuery();

        public OleDbDataReader ExecuteReader() => new OleDbDataReader(_command.ExecuteReader());

        public void Dispose() => _command.Dispose();
    }

    internal sealed class OleDbDataReader : IDisposable
    {
        private readonly DbDataReader _reader;

        internal OleDbDataReader(DbDataReader reader)
        {
            _reader = reader;
        }

        public object this[string name] => _reader[name];

        public bool Read() => _reader.Read();

        public void Close() => _reader.Close();

        public void Dispose() => _reader.Dispose();
    }
}
