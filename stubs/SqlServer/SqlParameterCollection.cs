// SQL Server stand-in (part of stubs/SqlServer, not Microsoft's code): the parameters of a
// SqlCommand.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace System.Data.SqlClient
{
	internal sealed class SqlParameterCollection : DbParameterCollection
	{
		private readonly List<SqlParameter> parameters = new List<SqlParameter>();

		internal IEnumerable<SqlParameter> Parameters
		{
			get { return parameters; }
		}

		/// <summary>
		/// Adds with no check: null, or a parameter this collection already holds, goes in, where
		/// SqlClient throws ArgumentNullException or ArgumentException.
		/// </summary>
		public SqlParameter Add(SqlParameter parameter)
		{
			parameters.Add(parameter);
			return parameter;
		}

		public SqlParameter AddWithValue(string parameterName, object value)
		{
			return Add(new SqlParameter(parameterName, value));
		}

		public new SqlParameter this[int index]
		{
			get { return parameters[index]; }
			set { parameters[index] = value; }
		}

		public new SqlParameter this[string parameterName]
		{
			get { return (SqlParameter)GetParameter(parameterName); }
			set { SetParameter(parameterName, value); }
		}

		public override int Count
		{
			get { return parameters.Count; }
		}

		public override object SyncRoot
		{
			get { return ((ICollection)parameters).SyncRoot; }
		}

		public override bool IsFixedSize
		{
			get { return false; }
		}

		public override bool IsReadOnly
		{
			get { return false; }
		}

		public override bool IsSynchronized
		{
			get { return false; }
		}

		public override int Add(object value)
		{
			parameters.Add((SqlParameter)value);
			return parameters.Count - 1;
		}

		public override void AddRange(Array values)
		{
			foreach (object value in values)
				Add(value);
		}

		public override void Clear()
		{
			parameters.Clear();
		}

		public override bool Contains(object value)
		{
			return parameters.Contains(value as SqlParameter);
		}

		public override bool Contains(string value)
		{
			return IndexOf(value) >= 0;
		}

		public override void CopyTo(Array array, int index)
		{
			((ICollection)parameters).CopyTo(array, index);
		}

		public override IEnumerator GetEnumerator()
		{
			return parameters.GetEnumerator();
		}

		protected override DbParameter GetParameter(int index)
		{
			return parameters[index];
		}

		protected override DbParameter GetParameter(string parameterName)
		{
			int index = IndexOf(parameterName);
			if (index < 0)
				throw new IndexOutOfRangeException("An SqlParameter with ParameterName '" + parameterName + "' is not contained by this SqlParameterCollection.");
			return parameters[index];
		}

		public override int IndexOf(object value)
		{
			return parameters.IndexOf(value as SqlParameter);
		}

		public override int IndexOf(string parameterName)
		{
			string name = (parameterName ?? string.Empty).TrimStart('@');
			return parameters.FindIndex(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		public override void Insert(int index, object value)
		{
			parameters.Insert(index, (SqlParameter)value);
		}

		public override void Remove(object value)
		{
			parameters.Remove(value as SqlParameter);
		}

		public override void RemoveAt(int index)
		{
			parameters.RemoveAt(index);
		}

		public override void RemoveAt(string parameterName)
		{
			RemoveAt(IndexOf(parameterName));
		}

		protected override void SetParameter(int index, DbParameter value)
		{
			parameters[index] = (SqlParameter)value;
		}

		protected override void SetParameter(string parameterName, DbParameter value)
		{
			int index = IndexOf(parameterName);
			if (index < 0)
				parameters.Add((SqlParameter)value);
			else
				parameters[index] = (SqlParameter)value;
		}
	}
}
