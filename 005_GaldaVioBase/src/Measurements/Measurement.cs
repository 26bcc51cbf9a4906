using System.Xml.Serialization;

namespace GaldaVio.Base.Measurements
{
    /// <summary>
    /// A value with its unit, if one is given (stored as XML, see Measurements.xsd).
    /// </summary>
    public class Measurement
    {
        [XmlAttribute("Value")]
        public decimal Value { get; set; }

        [XmlIgnore]
        public UnitOfMeasure? Units { get; set; }

        /// <summary>
        /// Units as stored: the attribute is left out when no unit is given.
        /// </summary>
        [XmlAttribute("Units")]
        public UnitOfMeasure UnitsStored
        {
            get { return Units ?? default(UnitOfMeasure); }
            set { Units = value; }
        }

        [XmlIgnore]
        public bool UnitsStoredSpecified
        {
            get { return Units.HasValue; }
            set { if (!value) { Units = null; } }
        }
    }
}
