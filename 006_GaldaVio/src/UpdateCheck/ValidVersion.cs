using System;
using System.Linq;

namespace GaldaVio.UpdateCheck
{
    /// <summary>
    /// A version pattern such as "2.1.*" or "2.1" from an update file or the list of ignored
    /// versions. Parts that are "*" or left out match any value.
    /// </summary>
    [Serializable]
    public class ValidVersion
    {
        /// <summary>
        /// The pattern text, e.g. "2.1.*".
        /// </summary>
        public string Pattern { get; set; }

        public ValidVersion()
        {
        }

        /// <summary>
        /// Returns the pattern, or null when the text is empty or a part is neither a number nor
        /// "*".
        /// </summary>
        public static ValidVersion Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;

            var parts = text.Trim().Split('.');
            if (parts.Length > 4 || parts.Any(p => p != "*" && !int.TryParse(p, out _)))
                return null;

            return new ValidVersion { Pattern = text.Trim() };
        }

        public static ValidVersion FromVersion(Version version)
        {
            return version == null ? null : new ValidVersion { Pattern = version.ToString() };
        }

        /// <summary>
        /// True when the version matches the pattern.
        /// </summary>
        public bool CompareTo(Version version)
        {
            if (version == null || string.IsNullOrEmpty(Pattern))
                return false;

            var parts = Pattern.Split('.');
            var values = new[] { version.Major, version.Minor, version.Build, version.Revision };
            for (var i = 0; i < parts.Length; i++)
            {
                if (parts[i] == "*")
                    continue;
                if (!int.TryParse(parts[i], out var value) || value != Math.Max(values[i], 0))
                    return false;
            }

            return true;
        }

        public override string ToString()
        {
            return Pattern;
        }
    }
}
