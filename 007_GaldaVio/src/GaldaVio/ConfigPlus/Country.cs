/*
 * Plain data holder for one country: a numeric identifier, a display name, several standard
 * country codes and optional small and large flag images.
 */
using System.Drawing;

using YAXLib;

namespace GaldaVio.ConfigPlus
{
    public class Country
    {
        public uint Identifier { get; set; }
        public string Name { get; set; }
        public uint IsoNumericCode { get; set; }
        public string IsoAlphaCode { get; set; }
        public string IocAlphaCode { get; set; }
        public string ItuCode { get; set; }
        public Image FlagSmall { get; set; }
        public Image FlagLarge { get; set; }
        /// <summary>
        /// True only when both flag images are set; the non-short-circuit &amp; evaluates both null
        /// checks.
        /// </summary>
        public bool HasFlag => (FlagSmall != null) & (FlagLarge != null);

        public Country(uint identifier, string name, uint isoNumericCode, string isoAlphaCode, string iocAlphaCode, string ituCode)
        {
            Identifier = identifier;
            Name = name;
            IsoNumericCode = isoNumericCode;
            IsoAlphaCode = isoAlphaCode;
            IocAlphaCode = iocAlphaCode;
            ItuCode = ituCode;
        }
        /// <summary>
        /// Chains to the code-only constructor, then attaches the flags; the shorter overload
        /// leaves both images null, so HasFlag is false.
        /// </summary>
        public Country(uint identifier, string name, uint isoNumericCode, string isoAlphaCode, string iocAlphaCode, string ituCode, Image flagSmall, Image flagLarge)
            :this(identifier, name, isoNumericCode, isoAlphaCode, iocAlphaCode, ituCode)
        {
            FlagSmall=flagSmall;
            FlagLarge=flagLarge;
        }
    }
}
