using System;
using System.Globalization;

namespace GaldaVio.Base
{
    /// <summary>
    /// Reads a printer connection string (keys from PrintConnectionStringNames) and describes it
    /// for the user.
    /// </summary>
    public static class PrinterConnectionStringConstants
    {
        /// <summary>
        /// For example "PDF: C:\Prints", "Windows: Office Printer" or "Serial: COM3 (drip feed)".
        /// </summary>
        public static string ToString(ConnectionString printer)
        {
            if (printer == null)
                return string.Empty;
            PrintType printType = GetPrintType(printer);
            string destination = GetDestination(printer, printType) ?? string.Empty;
            switch (printType)
            {
                case PrintType.PDF:
                    return "PDF: " + (destination.Length > 0 ? destination : "temporary folder");
                case PrintType.WindowsDirect:
                    return "Windows (fast): " + destination;
                case PrintType.Serial:
                    return "Serial: " + destination + (GetDripFeed(printer) ? " (drip feed)" : string.Empty);
                default:
                    return "Windows: " + destination;
            }
        }

        internal static PrintType GetPrintType(ConnectionString printer)
        {
            string value = Get(printer, PrintConnectionStringNames.PrintType) ?? Get(printer, PrintConnectionStringNames.Type);
            return string.IsNullOrEmpty(value) ? PrintType.WindowsIndirect : (PrintType)Enum.Parse(typeof(PrintType), value);
        }

        /// <summary>
        /// The printer or port; for a PDF, the folder (a printer name is no folder).
        /// </summary>
        internal static string GetDestination(ConnectionString printer, PrintType printType)
        {
            string destination = Get(printer, PrintConnectionStringNames.DestinationID);
            return destination != null || printType == PrintType.PDF ? destination : Get(printer, PrintConnectionStringNames.PrinterName);
        }

        internal static bool GetDripFeed(ConnectionString printer)
        {
            return Get(printer, PrintConnectionStringNames.DripFeed) == true.ToString();
        }

        /// <summary>
        /// The scale the user chose for the printer, 100 when none is stored.
        /// </summary>
        internal static double GetPercentageFontSize(ConnectionString printer)
        {
            double value;
            string text = Get(printer, PrintConnectionStringNames.WindowsIndirectPercentageFontSize);
            if (text != null && (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value) || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) && value > 0)
                return value;
            return 100;
        }

        private static string Get(ConnectionString printer, PrintConnectionStringNames name)
        {
            string value = printer.ContainsKey(name.ToString()) ? printer.GetValue(name.ToString()) : null;
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
