namespace GaldaVio.SiTimingBase.NameStyleConfig
{
    // The parts of NameStyleConfig.xsd that NameStyleConfig.cs names and that were missing; written
    // from their callers (NameStyleType, EventTemplateHelper).

    /// <summary>
    /// How an entry's name is made: typed in, or generated from its competitors' names.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public enum EntryNameStyleType
    {
        FreeFormat,
        AutomaticallyGenerateFromCompetitorNames
    }

    /// <summary>
    /// A forename or surname setting of a competitor name style.
    /// </summary>
    public interface ICompetitorNamePart
    {
        bool CapsLock { get; }
        bool InitialOnly { get; }
    }
}
