using System.Xml.Serialization;

namespace GaldaVio.Base.Measurements
{
    /// <summary>
    /// The named measurements stored in one XML field (schema Measurements.xsd).
    /// </summary>
    [XmlRoot("Measurements", Namespace = "")]
    public class Measurements
    {
        [XmlElement("MeasurementName")]
        public MeasurementName[] MeasurementName { get; set; }
    }
}
