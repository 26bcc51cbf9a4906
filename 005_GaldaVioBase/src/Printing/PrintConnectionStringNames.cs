namespace GaldaVio.Base
{
    /// <summary>
    /// Keys of a printer connection string. Type and PrinterName are the keys older settings use
    /// for PrintType and DestinationID.
    /// </summary>
    public enum PrintConnectionStringNames
    {
        PrintType,
        DestinationID,
        DripFeed,
        WindowsIndirectPercentageFontSize,
        Type,
        PrinterName
    }
}
