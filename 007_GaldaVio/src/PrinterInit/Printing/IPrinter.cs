using System;
using System.Drawing.Printing;

namespace PrinterInit.Printing {
    /// <summary>
    /// Contract for printers that take raw bytes, not rendered pages.
    /// </summary>
    interface IPrinter {
        /// <summary>
        /// Print raw data.
        /// </summary>
        void Print(Byte[] data);
    }
}
