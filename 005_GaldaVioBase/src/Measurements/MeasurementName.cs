using System.Xml.Serialization;

namespace GaldaVio.Base.Measurements
{
    /// <summary>
    /// A measurement under its name (such as a course's "Distance" or "Climb").
    /// </summary>
    public class MeasurementName
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlElement("Measurement")]
        public Measurement Measurement { get; set; }
    }
}
