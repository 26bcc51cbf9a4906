using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.CertificateLayout
{
    // The certificate items (CertificateLayout.xsd) that CertificateLayout.cs names and the
    // certificate printers read. An item with no
    // settings of its own is an empty element.

    [XmlType(AnonymousType = true)]
    public class CertificateItemName { }

    [XmlType(AnonymousType = true)]
    public class CertificateItemCategory { }

    [XmlType(AnonymousType = true)]
    public class CertificateItemClub { }

    [XmlType(AnonymousType = true)]
    public class CertificateItemCourse { }

    [XmlType(AnonymousType = true)]
    public class CertificateItemClass { }

    [XmlType(AnonymousType = true)]
    public class CertificateItemAwardLevel { }

    [XmlType(AnonymousType = true)]
    public class CertificateItemAverageSpeed { }

    [XmlType(AnonymousType = true)]
    public class CertificateItemScore { }

    [XmlType(AnonymousType = true)]
    public class CertificateItemLaps { }

    [XmlType(AnonymousType = true)]
    public class CertificateItemTime
    {
        /// <summary>
        /// DefaultValue must equal the initializer. XmlSerializer leaves Format out when it holds
        /// the default, and a missing attribute keeps the initializer, so a round trip returns the
        /// same format.
        /// </summary>
        [XmlAttribute]
        [System.ComponentModel.DefaultValue("HH:MM:SS")]
        public string Format = "HH:MM:SS";
    }

    [XmlType(AnonymousType = true)]
    public class CertificateItemEventName
    {
        /// <summary>
        /// False is not written, and reads back as false when absent.
        /// </summary>
        [XmlAttribute]
        [System.ComponentModel.DefaultValue(false)]
        public bool IsCombinedEventName;
    }

    [XmlType(AnonymousType = true)]
    public class CertificateItemEventDate
    {
        /// <summary>
        /// This is null when the attribute is absent, and a null value is not written.
        /// </summary>
        [XmlAttribute]
        public string Format;
    }

    [XmlType(AnonymousType = true)]
    public class CertificateItemFreeText
    {
        [XmlAttribute]
        public string Text;
    }

    [XmlType(AnonymousType = true)]
    public class CertificateItemCompetitorName
    {
        /// <summary>
        /// With no DefaultValue the order is always written, even 0, and reads as 0 when absent.
        /// </summary>
        [XmlAttribute]
        public int CompetitorOrder;
    }

    [XmlType(AnonymousType = true)]
    public class CertificateItemComplexScoringExportColumn
    {
        [XmlAttribute]
        public string ColumnTitle;
    }

    [XmlType(AnonymousType = true)]
    public class CertificateItemRelayClass { }

    [XmlType(AnonymousType = true)]
    public class CertificateItemRelayTeamName { }

    [XmlType(AnonymousType = true)]
    public class CertificateItemRelayTeamNumber { }

    [XmlType(AnonymousType = true)]
    public class CertificateItemRelayLegAndParallelNumber { }

    [XmlType(AnonymousType = true)]
    public class CertificateItemRelayTime
    {
        /// <summary>
        /// The same rule as CertificateItemTime.Format applies: the initializer and DefaultValue
        /// must match.
        /// </summary>
        [XmlAttribute]
        [System.ComponentModel.DefaultValue("HH:MM:SS")]
        public string Format = "HH:MM:SS";
    }
}
