using GaldaVio.Communication;

namespace GaldaVio.ConfigPlus
{
    /// <summary>
    /// What an export writes and where: the file, its format, the CSV separator and delimiter,
    /// and what happens after the file is written.
    /// </summary>
    public class ExportSettings
    {
        public string FileName { get; set; }

        public ExportFormat Format { get; set; }

        public ExportAfterAction Action { get; set; }

        public string FieldSeparator { get; set; } = ";";

        public string FieldDelimiter { get; set; } = string.Empty;

        /// <summary>
        /// The mass start time of a printout station, used for cards without a start punch.
        /// </summary>
        public CardPunchData PrintoutMassStartTime { get; set; }
    }
}
