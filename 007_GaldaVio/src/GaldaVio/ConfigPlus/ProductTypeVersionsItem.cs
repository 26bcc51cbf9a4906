using System.Collections.Generic;
using System.Linq;
using GaldaVio.Communication;

namespace GaldaVio.ConfigPlus
{
    /// <summary>
    /// The firmware versions offered for one product type, as listed in
    /// updates\firmware\firmware_update.xml.
    /// </summary>
    public class ProductTypeVersionsItem
    {
        public ProductType ProductType { get; set; }

        /// <summary>
        /// The product identifier (configuration) the versions are for, e.g. 0x8198.
        /// </summary>
        public int ProductIdentifier { get; set; }

        public List<VersionImageItem> VersionsImages { get; } = new List<VersionImageItem>();

        /// <summary>
        /// The highest version, or null when there is none.
        /// </summary>
        public VersionImageItem GetLatestVersion()
        {
            return VersionsImages.OrderByDescending(item => item.Version).FirstOrDefault();
        }
    }

    /// <summary>
    /// A firmware version number (e.g. 656) and the image file that holds it.
    /// </summary>
    public class VersionImageItem
    {
        public VersionImageItem(int version, string imagePath)
        {
            Version = version;
            ImagePath = imagePath;
        }

        public int Version { get; }

        public string ImagePath { get; }
    }
}
