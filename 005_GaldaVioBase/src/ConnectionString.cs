using System;
using System.Collections.Generic;
using System.Text;

namespace GaldaVio.Base
{
    /// <summary>
    /// A bag of key=value settings written as "key=value;key=value" (database connections such as
    /// "server=host,port;database=…;uid=…;pwd=…", printers, services). Keys compare without case
    /// and keep their order; a value runs to the next ";" and may hold "=".
    /// </summary>
    public class ConnectionString
    {
        private readonly List<string> keys = new List<string>();
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ConnectionString()
        {
        }

        public ConnectionString(string connectionString)
        {
            foreach (KeyValuePair<string, string> pair in Split(connectionString))
            {
                if (pair.Key.Length > 0) { Add(pair.Key, pair.Value); }
            }
        }

        /// <summary>
        /// The key=value pairs of the text in their order, without checking them: a key or value
        /// may be empty (no "=" gives an empty value).
        /// </summary>
        public static KeyValuePair<string, string>[] Split(string connectionString)
        {
            List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
            if (string.IsNullOrEmpty(connectionString)) { return pairs.ToArray(); }
            foreach (string part in connectionString.Split(';'))
            {
                if (part.Trim().Length == 0) { continue; }
                int equals = part.IndexOf('=');
                pairs.Add(equals < 0
                    ? new KeyValuePair<string, string>(part.Trim(), string.Empty)
                    : new KeyValuePair<string, string>(part.Substring(0, equals).Trim(), part.Substring(equals + 1)));
            }
            return pairs.ToArray();
        }

        /// <summary>
        /// Sets the key's value; a key already held keeps its place.
        /// </summary>
        public void Add(string key, string value)
        {
            if (!values.ContainsKey(key)) { keys.Add(key); }
            values[key] = value;
        }

        /// <summary>
        /// The key's value, or null when the key isn't held.
        /// </summary>
        public string GetValue(string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : null;
        }

        public bool ContainsKey(string key)
        {
            return values.ContainsKey(key);
        }

        public void Remove(string key)
        {
            if (values.Remove(key))
            {
                keys.RemoveAll(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// True when at least one setting is held.
        /// </summary>
        public bool IsSet
        {
            get { return keys.Count > 0; }
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            foreach (string key in keys)
            {
                if (result.Length > 0) { result.Append(';'); }
                result.Append(key).Append('=').Append(values[key]);
            }
            return result.ToString();
        }
    }
}
