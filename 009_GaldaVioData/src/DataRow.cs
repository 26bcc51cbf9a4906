/*
 * Turns query results into in-memory rows and reads typed values back out by column name.
 * GetDataSet runs the SQL through the database's DataClient and builds one DataRow per returned
 * record. Each row keeps a column-name list and a value list in step, with null stored for any
 * field flagged IsNull. Each getter finds the column by a case-insensitive name, returns null for
 * a stored null and otherwise casts the boxed value to its type. A name that is not found throws
 * ApplicationException.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Constants;
using Date = GaldaVio.Constants.Date;

namespace GaldaVio.Data
{
    public class DataRow
    {
        /// <summary>
        /// Kept from the creating database but not read by any getter in this class.
        /// </summary>
        private readonly DataClient _objDataClient;

        /// <summary>
        /// Returns one row per record the client yields, so an empty result gives an empty array
        /// rather than null.
        /// </summary>
        public static DataRow[] GetDataSet(Database database, string sql, params DataParameter[] parameters)
        {
            var objDataSet = new List<DataRow>();
            foreach (var objData in database.DataClient.GetData(sql, parameters))
            {
                var objDataRow = new DataRow(database.DataClient);
                foreach (var objField in objData.Fields)
                {
                    // The name and the value are appended for the same field in the same pass, so
                    // index i in both lists refers to one column; ColumnIndex depends on this.
                    objDataRow._objColumnNames.Add(objField.FieldName);
                    if (objField.IsNull)
                        objDataRow._objValues.Add(null);
                    else
                        objDataRow._objValues.Add(objField.FieldValue);
                }
                objDataSet.Add(objDataRow);
            }
            return objDataSet.ToArray();
        }

        private readonly List<string> _objColumnNames = new List<string>();
        private readonly List<object> _objValues = new List<object>();

        private DataRow(DataClient dataClient)
        {
            _objDataClient = dataClient;
        }

        /// <summary>
        /// Linear scan comparing lowercased names, so "Name" matches "NAME". The first match wins
        /// when names repeat, null stored names are skipped, and -1 means not found.
        /// </summary>
        private int ColumnIndex(string columnName)
        {
            for (var intIndex = 0; intIndex < _objColumnNames.Count; intIndex++)
            {
                if (_objColumnNames[intIndex] != null &&
                    _objColumnNames[intIndex].ToLower() == columnName.ToLower())
                    return intIndex;
            }
            return -1;
        }

        public Guid? GetGuid(string columnName)
        {
            var index = ColumnIndex(columnName);
            if (index > -1)
            {
                if (_objValues[index] == null)
                    return null;
                return (Guid?) _objValues[index];
            }
            throw new ApplicationException($"Invalid column name \"{columnName}\".");
        }

        public string GetString(string columnName)
        {
            var index = ColumnIndex(columnName);
            if (index > -1)
            {
                if (_objValues[index] == null)
                    return null;
                // Leading and trailing whitespace is removed, so a stored "ab  " comes back as
                // "ab".
                return ((string) _objValues[index]).Trim();
            }
            throw new ApplicationException($"Invalid column name \"{columnName}\".");
        }

        public int? GetInteger(string columnName)
        {
            var index = ColumnIndex(columnName);
            if (index > -1)
            {
                if (_objValues[index] == null)
                    return null;
                // An unboxing cast needs the stored object to be exactly an int; a boxed long or
                // short throws InvalidCastException.
                return (int) _objValues[index];
            }
            throw new ApplicationException($"Invalid column name \"{columnName}\".");
        }

        public DateTime? GetDateTime(string columnName)
        {
            var index = ColumnIndex(columnName);
            if (index > -1)
            {
                if (_objValues[index] == null)
                    return null;
                return (DateTime?) _objValues[index];
            }
            throw new ApplicationException($"Invalid column name \"{columnName}\".");
        }

        public Date? GetDate(string columnName)
        {
            // An unknown column still throws, because the lookup happens inside GetDateTime.
            var dt = GetDateTime(columnName);
            if (dt != null)
                return new Date(dt.Value);
            return null;
        }

        public TimeSpan? GetTime(string columnName)
        {
            var dt = GetDateTime(columnName);
            // Time values are stored as DateTime on a fixed base date. Subtracting that base gives
            // the time of day, so base plus 2h30m yields 02:30:00.
            if (dt != null)
                return dt.Value - DataFieldDateTimeBase.DateValueForTimeField;
            return null;
        }

        public bool? GetBoolean(string columnName)
        {
            var index = ColumnIndex(columnName);
            if (index > -1)
            {
                if (_objValues[index] == null)
                    return null;
                return (bool) _objValues[index];
            }
            throw new ApplicationException($"Invalid column name \"{columnName}\".");
        }

        public double? GetDouble(string columnName)
        {
            var index = ColumnIndex(columnName);
            if (index > -1)
            {
                if (_objValues[index] == null)
                    return null;
                return (double?)_objValues[index];
            }
            throw new ApplicationException($"Invalid column name \"{columnName}\".");
        }

        public byte[] GetByteArray(string columnName)
        {
            var index = ColumnIndex(columnName);
            if (index > -1)
            {
                if (_objValues[index] == null)
                    return null;
                // The cast returns the same array object the row holds, so changes made by the
                // caller show in later reads.
                return (byte[]) _objValues[index];
            }
            throw new ApplicationException($"Invalid column name \"{columnName}\".");
        }
    }
}
