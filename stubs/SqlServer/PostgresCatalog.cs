// SQL Server stand-in (part of stubs/SqlServer, not Microsoft's code): what a PostgreSQL database
// needs to answer the data layer's T-SQL, set up once per database on the first connection: the
// citext type (strings compare and sort ignoring case, as SQL Server's default collation does) and a
// schema "sys" whose views and functions answer SQL Server's catalog questions from PostgreSQL's own
// catalog: sys.objects (tables, views and constraints of the database), sys.databases (with the
// database's collation), sys.sql_logins (login roles, with the server's message language),
// SERVERPROPERTY (the server's version…), sys.database_files with FILEPROPERTY's SpaceUsed (the data
// file: the database's size on disk, its own tables and indexes as the space used; the log file: the
// write-ahead log PostgreSQL keeps between checkpoints, the log written since the last one as used;
// in 8 KB pages, the type a one-byte "char" that the reader hands on as SQL Server's tinyint), and
// INFORMATION_SCHEMA.COLUMNS (sys.information_schema_columns) with SQL Server's names for the types
// that the stand-in's tables are made of.
using System.Collections.Generic;
using Npgsql;

namespace System.Data.SqlClient
{
	internal static class PostgresCatalog
	{
		private const string Marker = "GaldaVio SQL Server stand-in catalog 2";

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
DROP VIEW IF EXISTS sys.database_files;
CREATE VIEW sys.database_files AS
  SELECT current_database()::citext AS name, 0::""char"" AS type, (pg_database_size(current_database()) / 8192)::integer AS size
  UNION ALL
  SELECT (current_database() || '_log')::citext, 1::""char"", (pg_size_bytes(current_setting('max_wal_size')) / 8192)::integer;
CREATE OR REPLACE FUNCTION sys.fileproperty(file_name text, property text) RETURNS integer
  LANGUAGE sql STABLE AS $$
  SELECT CASE
    WHEN lower(property) <> 'spaceused' THEN NULL
    WHEN file_name = current_database() THEN
      (SELECT (COALESCE(sum(pg_total_relation_size(c.oid)), 0) / 8192)::integer FROM pg_class c
        WHERE c.relnamespace = 'public'::regnamespace AND c.relkind IN ('r', 'm'))
    WHEN file_name = current_database() || '_log' THEN
      (pg_wal_lsn_diff(pg_current_wal_lsn(), (pg_control_checkpoint()).redo_lsn) / 8192)::integer
  END $$;
CREATE OR REPLACE VIEW sys.information_schema_columns AS
  SELECT c.table_catalog::text AS table_catalog, CASE c.table_schema WHEN 'public' THEN 'dbo' ELSE c.table_schema::text END AS table_schema,
         c.table_name::text AS table_name, c.column_name::text AS column_name, c.ordinal_position::integer AS ordinal_position,
         CASE c.data_type
           WHEN 'integer' THEN 'int' WHEN 'smallint' THEN 'bit' WHEN 'double precision' THEN 'float' WHEN 'numeric' THEN 'decimal'
           WHEN 'timestamp without time zone' THEN 'datetime' WHEN 'timestamp with time zone' THEN 'datetimeoffset'
           WHEN 'time without time zone' THEN 'time' WHEN 'bytea' THEN 'varbinary' WHEN 'uuid' THEN 'uniqueidentifier'
           WHEN 'USER-DEFINED' THEN CASE c.udt_name WHEN 'citext' THEN 'nvarchar' ELSE c.udt_name::text END
           ELSE c.data_type::text END AS data_type,
         c.character_maximum_length::integer AS character_maximum_length, c.numeric_precision::integer AS numeric_precision,
         c.numeric_scale::integer AS numeric_scale, c.datetime_precision::integer AS datetime_precision, c.is_nullable::text AS is_nullable
    FROM information_schema.columns c
   WHERE c.table_schema NOT IN ('pg_catalog', 'information_schema', 'sys');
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
