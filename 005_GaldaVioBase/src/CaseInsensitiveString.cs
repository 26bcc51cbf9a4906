using System;

namespace GaldaVio.Base
{
    /// <summary>
    /// A string that compares, sorts and hashes ignoring case, for use as a key. A null value
    /// counts as empty; Value keeps the text as given.
    /// </summary>
    public class CaseInsensitiveString : IComparable<CaseInsensitiveString>, IComparable, IEquatable<CaseInsensitiveString>
    {
        private static readonly StringComparer Comparer = StringComparer.InvariantCultureIgnoreCase;

        private readonly string value;

        public CaseInsensitiveString(string value)
        {
            this.value = value;
        }

        public string Value
        {
            get { return this.value; }
        }

        private string Key
        {
            // Null and empty compare equal and hash alike.
            get { return this.value ?? string.Empty; }
        }

        public int CompareTo(CaseInsensitiveString other)
        {
            // Every instance sorts after null.
            return other == null ? 1 : Comparer.Compare(this.Key, other.Key);
        }

        public int CompareTo(object obj)
        {
            // An object of another type counts as null, so this instance sorts after it.
            return CompareTo(obj as CaseInsensitiveString);
        }

        public bool Equals(CaseInsensitiveString other)
        {
            return !ReferenceEquals(other, null) && Comparer.Equals(this.Key, other.Key);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CaseInsensitiveString);
        }

        public override int GetHashCode()
        {
            // This uses the same comparer as Equals, so values that differ only in case hash
            // alike, as dictionary keys require.
            return Comparer.GetHashCode(this.Key);
        }

        public override string ToString()
        {
            // This returns the text as given, so it may be null.
            return this.value;
        }

        public static bool operator ==(CaseInsensitiveString x, CaseInsensitiveString y)
        {
            // Two nulls are equal. A null reference never equals an instance, even one whose value
            // is null.
            return ReferenceEquals(x, null) ? ReferenceEquals(y, null) : x.Equals(y);
        }

        public static bool operator !=(CaseInsensitiveString x, CaseInsensitiveString y)
        {
            return !(x == y);
        }
    }
}
