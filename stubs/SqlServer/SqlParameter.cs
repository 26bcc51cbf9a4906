// SQL Server stand-in (part of stubs/SqlServer, not Microsoft's code): SqlParameter, handed on to
// PostgreSQL with the value as SQL Server would take it: an enum as its number, a bool as the 0/1 of
// a bit column, a string with its type left to the server (so it compares as the column's
// case-insensitive citext), null as DBNull, and a LIKE pattern as the regular expression the
// statement now matches with.
using System.Data.Common;
using Npgsql;
using NpgsqlTypes;

namespace System.Data.SqlClient
{
	internal sealed class SqlParameter : DbParameter
	{
		private string parameterName = string.Empty;
		private object value;
		private DbType? dbType;

		public SqlParameter()
		{
		}

		public SqlParameter(string parameterName, object value)
		{
			ParameterName = parameterName;
			Value = value;
		}

		public override DbType DbType
		{
			get { return dbType ?? DbType.Object; }
			set { dbType = value; }
		}

		public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

		public override bool IsNullable { get; set; }

		public override string ParameterName
		{
			get { return parameterName; }
			set { parameterName = value ?? string.Empty; }
		}

		/// <summary>The name without its "@".</summary>
		internal string Name
		{
			get { return parameterName.TrimStart('@'); }
		}

		public override int Size { get; set; }

		public override string SourceColumn { get; set; } = string.Empty;

		public override bool SourceColumnNullMapping { get; set; }

		public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;

		public override object Value
		{
			get { return value; }
			set { this.value = value; }
		}

		public override void ResetDbType()
		{
			dbType = null;
		}

		internal NpgsqlParameter ToNpgsql(bool isLikePattern)
		{
			NpgsqlParameter parameter = new NpgsqlParameter();
			parameter.ParameterName = Name;
			parameter.Direction = Direction;
			object given = value;

			if (given == null || given is DBNull)
			{
				parameter.Value = DBNull.Value;
				parameter.NpgsqlDbType = NpgsqlDbType.Unknown;
			}
			else if (isLikePattern)
			{
				parameter.Value = TSqlTranslator.LikePatternToRegex(Convert.ToString(given));
				parameter.NpgsqlDbType = NpgsqlDbType.Text;
			}
			else if (given is Enum)
				parameter.Value = Convert.ChangeType(given, Enum.GetUnderlyingType(given.GetType()));
			else if (given is bool)
			{
				parameter.Value = (short)((bool)given ? 1 : 0);
				parameter.NpgsqlDbType = NpgsqlDbType.Smallint;
			}
			else if (given is string || given is char)
			{
				parameter.Value = given.ToString();
				parameter.NpgsqlDbType = NpgsqlDbType.Unknown;
			}
			else if (given is DateTime)
			{
				parameter.Value = given;
				parameter.NpgsqlDbType = NpgsqlDbType.Timestamp;
			}
			else if (given is byte || given is sbyte || given is ushort)
				parameter.Value = Convert.ToInt32(given);
			else
				parameter.Value = given;
			return parameter;
		}
	}
}
