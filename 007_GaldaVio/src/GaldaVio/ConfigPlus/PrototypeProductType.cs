using GaldaVio.Communication;

namespace GaldaVio.ConfigPlus
{
    /// <summary>
    /// Product types of stations built in small numbers, which have no name in ProductType.
    /// </summary>
    internal static class PrototypeProductType
    {
        /// <summary>
        /// The printout station (a BSF7-based station that prints read cards).
        /// </summary>
        public const ProductType PrintStation = (ProductType)0xB197;
    }
}
