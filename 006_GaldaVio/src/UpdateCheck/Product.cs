/*
 * Describes a released product by name, version and release date in a form the XML serializer can
 * read and write. System.Version has no settable parts, so it is kept out of the XML and exchanged
 * through the VersionXml surrogate, whose four integer attributes are turned back into a Version
 * on read.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace GaldaVio.UpdateCheck
{
    [Serializable]
    public class Product
    {
        public class SerialisableVersion
        {
            [XmlAttribute("major")]
            public int Major { get; set; }
            [XmlAttribute("minor")]
            public int Minor { get; set; }
            [XmlAttribute("build")]
            public int Build { get; set; }
            [XmlAttribute("revision")]
            public int Revision { get; set; }
        }

        [XmlElement("product")]
        public string Name { get; set; }

        [XmlIgnore]
        public System.Version Version { get; set; }
        [XmlElement("version")]
        public SerialisableVersion VersionXml
        {
            // Builds a new copy on each read, so changing the returned object does not change
            // Version.
            get
            {
                return new SerialisableVersion
                {
                    Major = Version.Major,
                    Minor = Version.Minor,
                    Build = Version.Build,
                    Revision = Version.Revision
                };
            }
            set
            {
                // System.Version reports -1 for a part it was not given, and the getter copies
                // those -1 values out, so the setter picks the matching constructor to round-trip
                // them; for example, 1.2 is written with build -1 and is rebuilt as Version(1, 2).
                if (value.Build < 0)
                    Version = new System.Version(value.Major, value.Minor);
                else if (value.Revision < 0)
                    Version = new System.Version(value.Major, value.Minor, value.Build);
                else
                    Version = new System.Version(value.Major, value.Minor, value.Build, value.Revision);
            }
        }

        [XmlElement("date")]
        public DateTime ReleaseDate { get; set; }

        /// <summary>
        /// The serializer needs this parameterless constructor and fills the properties from the
        /// XML afterwards.
        /// </summary>
        public Product()
        {
            Name = string.Empty;
            Version = null;
            ReleaseDate = DateTime.MinValue;
        }

        public Product(string name, System.Version version, DateTime releaseDate)
        {
            Name = name;
            Version = version;
            ReleaseDate = releaseDate;
        }
    }
}
