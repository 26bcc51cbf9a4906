using System;

namespace GaldaVio.ConfigPlus
{
    /// <summary>
    /// Tests of [Flags] enum values.
    /// </summary>
    internal static class FlagsHelper
    {
        /// <summary>
        /// True when every bit of flag is set in value.
        /// </summary>
        public static bool IsSet<T>(T value, T flag) where T : struct, IConvertible
        {
            var flagBits = Convert.ToUInt64(flag);
            return (Convert.ToUInt64(value) & flagBits) == flagBits;
        }
    }
}
