namespace GaldaVio.SiTimingBase.NameStyleConfig
{
    // The parts of NameStyleConfig.xsd that NameStyleConfig.cs names, used by
    // NameStyleType and EventTemplateHelper.

    /// <summary>
    /// How an entry's name is made: typed in, or generated from its competitors' names. The
    /// settings view (014) names the same two styles IndividualName and FromCompetitorName; those
    /// names share the values, and the XML keeps the first names.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public enum EntryNameStyleType
    {
        FreeFormat,
        AutomaticallyGenerateFromCompetitorNames,
        IndividualName = FreeFormat,
        FromCompetitorName = AutomaticallyGenerateFromCompetitorNames
    }

    /// <summary>
    /// A forename or surname setting of a competitor name style.
    /// </summary>
    public interface ICompetitorNamePart
    {
        bool CapsLock { get; set; }
        bool InitialOnly { get; set; }
    }
}
