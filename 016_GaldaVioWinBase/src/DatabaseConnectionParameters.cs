/*
 * Keeps saved database connections in the application's ini settings, in numbered slots 0 to 61.
 * Each slot is a connection-string key and a description key, both suffixed by the slot's
 * one-character code. GetAll scans every slot and sorts the filled ones, and GetNextIniNumber
 * returns the lowest empty slot. Write and delete overwrite both keys of one slot. Objects compare
 * equal by slot number alone, but they sort by description and then by connection legend.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.WinBase
{
    public class DatabaseConnectionParameters : IComparable<DatabaseConnectionParameters>
    {
        /// <summary>
        /// There are 62 slots: ten digits, 26 upper-case letters and 26 lower-case letters, so each
        /// suffix is one character.
        /// </summary>
        private const int MaxInUseNumber = 62;

        public static bool operator ==(DatabaseConnectionParameters x, DatabaseConnectionParameters y)
        {
            // Same reference, including both null, is equal. The object casts make the null test a
            // reference check instead of a call back into this operator.
            if (ReferenceEquals(x, y))
                return true;
            else if ((object)x == null || (object)y == null)
                return false;
            else
                return x.Equals(y);
        }

        public static bool operator !=(DatabaseConnectionParameters x, DatabaseConnectionParameters y)
        {
            return !(x == y);
        }

        public static DatabaseConnectionParameters[] GetAll(WinApplication application)
        {
            List<DatabaseConnectionParameters> results = new List<DatabaseConnectionParameters>();
            int inUseNumber;
            // Empty slots are skipped, so gaps between filled slots are allowed.
            for (inUseNumber = 0; inUseNumber < MaxInUseNumber; inUseNumber++)
            {
                DatabaseConnectionParameters thisParams = GetFromIniFile(application, inUseNumber);
                if (thisParams != null)
                    results.Add(thisParams);
            }
            DatabaseConnectionParameters[] sortedResults = results.ToArray();
            Array.Sort(sortedResults);
            return sortedResults;
        }

        private const string IniSettingConnectionString = "DataClientConnectionString";
        private const string IniSettingDescription = "DataClientDescription";

        public static DatabaseConnectionParameters GetFromIniFile(WinApplication application, int iniFileNumber)
        {
            string connectionString = application.GetIniSetting(IniSettingConnectionString + InUseNumberToString(iniFileNumber));
            string description = application.GetIniSetting(IniSettingDescription + InUseNumberToString(iniFileNumber));
            // A slot counts only when its connection string is non-empty; the description may be
            // blank.
            if (string.IsNullOrEmpty(connectionString))
                return null;
            else
                return new DatabaseConnectionParameters(iniFileNumber, new ConnectionString(connectionString), description);
        }

        public static int GetNextIniNumber(WinApplication application)
        {
            // Slots freed by DeleteFromIniFile are reused first. Once all 62 hold a connection
            // string, this throws.
            for (int i = 0; i < MaxInUseNumber; i++)
            {
                if (GetFromIniFile(application, i) == null)
                    return i;
            }
            throw new ApplicationException("Too many database settings already.");
        }

        public static void WriteToIniFile(WinApplication application, DatabaseConnectionParameters connectionParameters)
        {
            WriteToIniFile(application, connectionParameters.IniFileNumber, connectionParameters.ConnectionString.ToString(), connectionParameters.Description);
        }

        public static void DeleteFromIniFile(WinApplication application, int iniFileNumber)
        {
            // Writes null to both keys of the slot.
            WriteToIniFile(application, iniFileNumber, null, null);
        }

        private static void WriteToIniFile(WinApplication application, int iniFileNumber, string connectionString, string description)
        {
            application.WriteIniSetting(IniSettingConnectionString + InUseNumberToString(iniFileNumber), connectionString);
            application.WriteIniSetting(IniSettingDescription + InUseNumberToString(iniFileNumber), description);
        }

        /// <summary>
        /// Maps a slot to its key suffix: 5 gives "5", 10 gives "A", 35 gives "Z", 36 gives "a" and
        /// 61 gives "z". Slot 10's connection key is therefore "DataClientConnectionStringA".
        /// </summary>
        private static string InUseNumberToString(int inUseNumber)
        {
            if (inUseNumber < 10)
                return inUseNumber.ToString();
            else if (inUseNumber < 36)
                return Encoding.ASCII.GetString(new byte[] { (byte)(inUseNumber - 10 + (byte)'A') }, 0, 1);
            else
                return Encoding.ASCII.GetString(new byte[] { (byte)(inUseNumber - 36 + (byte)'a') }, 0, 1);
        }

        /// <summary>
        /// This is the reverse of InUseNumberToString and reads only the first character. For
        /// example, '7' gives 7, 'B' gives 11 and 'a' gives 36.
        /// </summary>
        private static int InUseNumberParse(string inUseNumber)
        {
            int result = inUseNumber[0];
            if (result >= 'a')
                result = result - 'a' + 10 + 26;
            else if (result >= 'A')
                result = result - 'A' + 10;
            else
                result -= '0';
            return result;
        }

        private int iniFileNumber;
        private ConnectionString connectionString;
        private string description;

        public DatabaseConnectionParameters(int iniFileNumber, ConnectionString connectionString, string description)
        {
            this.iniFileNumber = iniFileNumber;
            this.connectionString = connectionString;
            this.description = description;
        }

        public int IniFileNumber { get { return iniFileNumber; } }
        public ConnectionString ConnectionString { get { return connectionString; } }
        public string ConnectionLegend { get { return Database.ConnectionLegend(ConnectionString, false); } }
        public string Description { get { return description; } }

        public override bool Equals(object obj)
        {
            // Objects of other types fall back to the base object comparison.
            if (obj is DatabaseConnectionParameters)
                return Equals((DatabaseConnectionParameters)obj);
            else
                return base.Equals(obj);
        }

        public bool Equals(DatabaseConnectionParameters other)
        {
            // Only the slot is compared, so two objects for one slot with different strings count
            // as equal. GetHashCode matches this.
            return (iniFileNumber == other.iniFileNumber);
        }

        public override int GetHashCode()
        {
            return iniFileNumber.GetHashCode();
        }

        /// <summary>
        /// Entries with a description sort before those without, and descriptions are compared as
        /// strings. Ties, including two blank descriptions, fall back to the connection legend. For
        /// example, "Live" comes before "Test", which comes before an entry with no description.
        /// </summary>
        public int CompareTo(DatabaseConnectionParameters other)
        {
            int result = 0;
            if (string.IsNullOrEmpty(Description) && string.IsNullOrEmpty(other.Description))
                result = 0;
            else if (!string.IsNullOrEmpty(Description) && string.IsNullOrEmpty(other.Description))
                result = -1;
            else if (string.IsNullOrEmpty(Description) && !string.IsNullOrEmpty(other.Description))
                result = 1;
            else
                result = Description.CompareTo(other.Description);
            if (result == 0)
                result = ConnectionLegend.CompareTo(other.ConnectionLegend);
            return result;
        }
    }
}
