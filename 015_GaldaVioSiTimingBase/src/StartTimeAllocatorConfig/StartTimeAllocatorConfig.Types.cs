namespace GaldaVio.SiTimingBase.StartTimeAllocatorConfig
{
    // Types of StartTimeAllocatorConfig.xsd that StartTimeAllocatorConfig.cs and
    // StartTimeAllocatorHelper name.

    [System.SerializableAttribute()]
    public enum AllocationAction
    {
        Allocate,
        Ignore
    }

    [System.SerializableAttribute()]
    public enum MinimumSeparationType
    {
        Anybody,
        Class,
        ClubEnvelope,
        SameEntryOtherEvent,
        Seeded,
        Surname
    }

    /// <summary>
    /// Classes of a course that are allocated start times together.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class CourseClassGrouping
    {
        [System.Xml.Serialization.XmlElementAttribute("Class")]
        public Class[] Class { get; set; }
    }
}
