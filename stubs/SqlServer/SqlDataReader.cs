// SQL Server stand-in (part of stubs/SqlServer, not Microsoft's code): SqlDataReader over what
// PostgreSQL returns, with the CLR types SqlClient gives: int, bigint, float (double), datetime
// (DateTime), uniqueidentifier (Guid), varbinary (byte[]), nvarchar (string) come through as they
// are, a bit column (a smallint here) reads as bool and a tinyint (PostgreSQL's one-byte "char") as byte.
using System.Collections;
using System.Data.Common;
using Npgsql;

namespace System.Data.SqlClient
{
	internal sealed class SqlDataReader : DbDataReader
	{
		private readonly SqlCommand command;
		private readonly NpgsqlCommand npgsqlCommand;
		private readonly NpgsqlDataReader reader;
		private bool closed;

		internal SqlDataReader(SqlCommand command, NpgsqlCommand npgsqlCommand, NpgsqlDataReader reader)
		{
			this.command = command;
			this.npgsqlCommand = npgsqlCommand;
			this.reader = reader;
		}

		private bool IsBit(int ordinal)
		{
			return reader.GetFieldType(ordinal) == typeof(short);
		}

		public override object this[int ordinal]
		{
			get { return GetValue(ordinal); }
		}

		public override object this[string name]
		{
			get { return GetValue(GetOrdinal(name)); }
		}

		public override int Depth
		{
			get { return reader.Depth; }
		}

		public override int FieldCount
		{
			get { return reader.FieldCount; }
		}

		public override bool HasRows
		{
			get { return reader.HasRows; }
		}

		public override bool IsClosed
		{
			get { return closed; }
		}

		public override int RecordsAffected
		{
			get { return reader.RecordsAffected; }
		}

		public override bool Read()
		{
			try
			{
				return reader.Read();
			}
			catch (Exception e)
			{
				throw command.Failed(e, npgsqlCommand);
			}
		}

		public override bool NextResult()
		{
			try
			{
				return reader.NextResult();
			}
			catch (Exception e)
			{
				throw command.Failed(e, npgsqlCommand);
			}
		}

		public override void Close()
		{
			if (!closed)
			{
				closed = true;
				try
				{
					reader.Close();
				}
				finally
				{
					command.Finished(npgsqlCommand);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Close();
			base.Dispose(disposing);
		}

		public override DataTable GetSchemaTable()
		{
			return reader.GetSchemaTable();
		}

		public override string GetName(int ordinal)
		{
			return reader.GetName(ordinal);
		}

		public override int GetOrdinal(string name)
		{
			return reader.GetOrdinal(name);
		}

		public override string GetDataTypeName(int ordinal)
		{
			return IsBit(ordinal) ? "bit" : reader.GetDataTypeName(ordinal);
		}

		public override Type GetFieldType(int ordinal)
		{
			Type type = reader.GetFieldType(ordinal);
			return IsBit(ordinal) ? typeof(bool) : type == typeof(char) ? typeof(byte) : type;
		}

		public override bool IsDBNull(int ordinal)
		{
			return reader.IsDBNull(ordinal);
		}

		public override object GetValue(int ordinal)
		{
			object value = reader.GetValue(ordinal);
			if (value is short)
				return (short)value != 0;
			if (value is char)
				return (byte)(char)value;
			return value;
		}

		public override int GetValues(object[] values)
		{
			int count = Math.Min(values.Length, FieldCount);
			for (int i = 0; i < count; i++)
				values[i] = GetValue(i);
			return count;
		}

		public override bool GetBoolean(int ordinal)
		{
			return IsBit(ordinal) ? reader.GetInt16(ordinal) != 0 : reader.GetBoolean(ordinal);
		}

		public override byte GetByte(int ordinal)
		{
			// Converts whatever the column holds, so an int reads too (OverflowException when too
			// big), where SqlClient does no conversion and throws InvalidCastException.
			return Convert.ToByte(reader.GetValue(ordinal));
		}

		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
		{
			return reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
		}

		public override char GetChar(int ordinal)
		{
			return reader.GetChar(ordinal);
		}

		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
		{
			return reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
		}

		public override DateTime GetDateTime(int ordinal)
		{
			return reader.GetDateTime(ordinal);
		}

		public override decimal GetDecimal(int ordinal)
		{
			return reader.GetDecimal(ordinal);
		}

		public override double GetDouble(int ordinal)
		{
			return reader.GetDouble(ordinal);
		}

		public override float GetFloat(int ordinal)
		{
			return reader.GetFloat(ordinal);
		}

		public override Guid GetGuid(int ordinal)
		{
			return reader.GetGuid(ordinal);
		}

		public override short GetInt16(int ordinal)
		{
			// Converts like GetByte, unlike SqlClient.
			return Convert.ToInt16(reader.GetValue(ordinal));
		}

		public override int GetInt32(int ordinal)
		{
			return reader.GetInt32(ordinal);
		}

		public override long GetInt64(int ordinal)
		{
			return reader.GetInt64(ordinal);
		}

		public override string GetString(int ordinal)
		{
			return reader.GetString(ordinal);
		}

		public override IEnumerator GetEnumerator()
		{
			return new DbEnumerator(this, false);
		}
	}
}
