namespace GaldaVio.Base
{
    /// <summary>
    /// Where a print job goes, as stored in a printer connection string. WindowsIndirect draws the
    /// pages through the printer driver; WindowsDirect ("fast") sends plain text lines to the
    /// printer; Serial sends plain text lines to a serial port; PDF writes a PDF file into the
    /// folder named by DestinationID. EMF, Xps, Fast and Pdf are the names older settings use for
    /// the same destinations.
    /// </summary>
    public enum PrintType
    {
        WindowsIndirect,
        WindowsDirect,
        Serial,
        PDF,
        EMF = WindowsIndirect,
        Xps = WindowsIndirect,
        Fast = WindowsDirect,
        Pdf = PDF
    }
}
