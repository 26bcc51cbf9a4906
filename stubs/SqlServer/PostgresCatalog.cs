// SQL Server stand-in (part of stubs/SqlServer, not Microsoft's code): what a PostgreSQL database
// needs to answer the data layer's T-SQL, set up once per database on the first connection: the
// citext type (strings compare and sort ignoring case, as SQL Server's default collation does) and a
// schema "sys" whose views and functions answer SQL Server's catalog questions from PostgreSQL's own
// catalog: sys.objects (tables, views and constraints of the database), sys.databases (with the
// database's collation), sys.sql_logins (login roles, with the server's message language),
// SERVERPROPERTY (the server's version…) and sys.database_files, which lists no files, as PostgreSQL
// has no fixed-size data and log files to report or resize.
using System.Collections.Generic;
using Npgsql;

namespace System.Data.SqlClient
{
	internal static class PostgresCatalog
	{
		private const string Marker = "GaldaVio SQL Server stand-in catalog 1";

		private static readonly HashSet<string> ready = new HashSet<string>();

		internal static void Ensure(NpgsqlConnection connection)
		{
			string key = connection.Host + ":" + connection.Port + "/" + connection.Database;
			lock (ready)
			{
				if (ready.Contains(key))
					return;
			}

			using (NpgsqlCommand check = new NpgsqlCommand("SELECT obj_description(oid, 'pg_namespace') FROM pg_namespace WHERE nspname = 'sys'", connection))
			{
				if (check.ExecuteScalar() as string != Marker)
				{
					using (NpgsqlTransaction transaction = connection.BeginTransaction())
					{
						using (NpgsqlCommand setUp = new NpgsqlCommand(Script(connection.PostgreSqlVersion.Major), connection, transaction))
							setUp.ExecuteNonQuery();
						transaction.Commit();
					}
					connection.ReloadTypes(); // citext may be new to this database
				}
			}

			lock (ready)
				ready.Add(key);
		}

		/// <summary>After a database is created or dropped, a database of that name has to be set up again.</summary>
		internal static void Forget()
		{
			lock (ready)
				ready.Clear();
		}

		private static string Script(int major)
		{
			string collation = major >= 17 ? "COALESCE(d.datlocale, d.datcollate)" : major >= 15 ? "COALESCE(d.daticulocale, d.datcollate)" : "d.datcollate";
			return @"
SELECT pg_advisory_xact_lock(hashtext('" + Marker + @"'));
CREATE EXTENSION IF NOT EXISTS citext;
CREATE SCHEMA IF NOT EXISTS sys;
CREATE OR REPLACE VIEW sys.objects AS
  SELECT c.relname::citext AS name, c.oid::bigint AS object_id,
         CAST(CASE c.relkind WHEN 'v' THEN 'V' WHEN 'm' THEN 'V' WHEN 'S' THEN 'SO' ELSE 'U' END AS citext) AS type
    FROM pg_class c
   WHERE c.relnamespace = 'public'::regnamespace AND c.relkind IN ('r', 'p', 'v', 'm', 'S')
  UNION ALL
  SELECT k.conname::citext, k.oid::bigint,
         CAST(CASE k.contype WHEN 'p' THEN 'PK' WHEN 'f' THEN 'F' WHEN 'u' THEN 'UQ' WHEN 'c' THEN 'C' ELSE 'D' END AS citext)
    FROM pg_constraint k
   WHERE k.connamespace = 'public'::regnamespace;
CREATE OR REPLACE VIEW sys.databases AS
  SELECT d.datname::citext AS name, d.oid::bigint AS database_id, (" + collation + @")::text AS collation_name
    FROM pg_database d;
CREATE OR REPLACE VIEW sys.sql_logins AS
  SELECT r.rolname::citext AS name, current_setting('lc_messages')::text AS default_language_name
    FROM pg_roles r
   WHERE r.rolcanlogin;
CREATE OR REPLACE VIEW sys.database_files AS
  SELECT NULL::citext AS name, NULL::integer AS type, NULL::integer AS size
   WHERE false;
CREATE OR REPLACE FUNCTION sys.fileproperty(file_name text, property text) RETURNS integer
  LANGUAGE sql STABLE AS $$ SELECT NULL::integer $$;
CREATE OR REPLACE FUNCTION sys.db_name() RETURNS text
  LANGUAGE sql STABLE AS $$ SELECT current_database()::text $$;
CREATE OR REPLACE FUNCTION sys.serverproperty(property text) RETURNS text
  LANGUAGE sql STABLE AS $$
  SELECT CASE lower(property)
    WHEN 'productversion' THEN split_part(current_setting('server_version'), ' ', 1)
    WHEN 'edition' THEN 'PostgreSQL'
    WHEN 'servername' THEN COALESCE(host(inet_server_addr()), 'localhost') || ',' || current_setting('port')
    WHEN 'machinename' THEN COALESCE(host(inet_server_addr()), 'localhost')
    WHEN 'collation' THEN (SELECT d.collation_name FROM sys.databases d WHERE d.name = current_database()::text)
  END $$;
COMMENT ON SCHEMA sys IS '" + Marker + @"';";
		}
	}
}
