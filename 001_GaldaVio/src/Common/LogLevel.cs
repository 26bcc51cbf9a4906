// Log levels, log file split modes and the log event delegates that FileLogger, Communication and
// their callers use. Levels are ordered by weight: FileLogger drops an entry whose level is below
// its own.
using System;

namespace GaldaVio.Common
{
    /// <summary>
    /// Weight of a log entry; a higher value is more important.
    /// </summary>
    public enum LogLevel
    {
        Unknown = -1,
        All = 0,
        Finest = 100,
        Trace = 200,
        Debug = 300,
        ComDebug = 310,
        Communication = 320,
        Verbose = 330,
        LogEntryVerbose = 340,
        Config = 400,
        Info = 500,
        Information = 510,
        Informational = 520,
        Normal = 530,
        NormalSuccess = 540,
        LogEntryMessage = 550,
        Notice = 600,
        SpecialEvent = 650,
        Warning = 700,
        Warn = 710,
        Error = 800,
        LogEntryError = 810,
        OperationFailed = 820,
        Exception = 850,
        Severe = 900,
        LogEntryFatalError = 910,
        Logger = 950,
        LogFileOnly = 960,
        Force = 1000,
        Always = 1010,
        Off = 2000,
        None = 2010,
        Quiet = 2020,
    }

    /// <summary>
    /// How FileLogger splits its log into files.
    /// </summary>
    public enum SplitMode
    {
        None = 0,
        Date = 1,
        DateAndSize = 2,
        Daily = 3,
    }

    /// <summary>
    /// Fractions of a second a punch time's fraction byte counts in.
    /// </summary>
    public enum FractionType
    {
        Centi = 100,
    }

    public delegate void FileLoggerEventHandler(object sender, FileLoggerEventArgs e);

    public delegate void FileLoggerEntryFailedEventHandler(object sender, FileLoggerEntryFailedEventArgs e);

    public delegate void FileLoggerEntryWrittenEventHandler(object sender, FileLoggerEntryWrittenEventArgs e);
}
