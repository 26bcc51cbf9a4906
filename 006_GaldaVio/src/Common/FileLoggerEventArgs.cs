/*
 * Carries one log entry in get-only properties: message, level, source, timestamp and an optional
 * exception. Every constructor that takes an exception sets the level to Severe. Constructors
 * without a timestamp use DateTime.Now at creation.
 */
using System;

namespace GaldaVio.Common {
    public class FileLoggerEventArgs : EventArgs {
        /// <summary>
        /// True whenever an exception was supplied, even if a message was given as well.
        /// </summary>
        public bool IsException { get { return ThrownException != null; } }
        public Exception ThrownException { get; }
        /// <summary>
        /// Local time from DateTime.Now, unless a constructor receives an explicit timestamp.
        /// </summary>
        public DateTime TimeGenerated { get; }
        /// <summary>
        /// Fractional seconds use four digits, so 7.25 seconds prints as 07.2500.
        /// </summary>
        public string TimeGeneratedString { get { return string.Format("{0:yyyy-MM-dd HH:mm:ss.ffff}", TimeGenerated); } }
        /// <summary>
        /// Alias of TimeGeneratedString, so both return the same text.
        /// </summary>
        public string TimeStampString { get { return TimeGeneratedString; } }
        public object Source { get; }
        public string Message { get; }
        public LogLevel Level { get; }

        /// <summary>
        /// Copies the time, message, exception and level but not Source, which stays null in the
        /// copy.
        /// </summary>
        public FileLoggerEventArgs(FileLoggerEventArgs Object) {
            TimeGenerated = Object.TimeGenerated;
            Message = Object.Message;
            ThrownException = Object.ThrownException;
            Level = Object.Level;
        }

        public FileLoggerEventArgs(string text, LogLevel type) {
            Message = text;
            Level = type;
            TimeGenerated = DateTime.Now;
        }

        public FileLoggerEventArgs(string text, LogLevel type, object source) {
            Message = text;
            Level = type;
            TimeGenerated = DateTime.Now;
            Source = source;
        }

        public FileLoggerEventArgs(string text, LogLevel type, object source, DateTime timeStamp) {
            Message = text;
            Level = type;
            Source = source;
            TimeGenerated = timeStamp;
        }

        /// <summary>
        /// Message is left null here, as it is in both constructors that take an exception and a
        /// timestamp.
        /// </summary>
        public FileLoggerEventArgs(Exception thrownException) {
            TimeGenerated = DateTime.Now;
            ThrownException = thrownException;
            Level = LogLevel.Severe;
        }

        public FileLoggerEventArgs(string text, Exception thrownException) {
            Message = text;
            ThrownException = thrownException;
            Level = LogLevel.Severe;
            TimeGenerated = DateTime.Now;
        }

        public FileLoggerEventArgs(string text, Exception thrownException, object source) {
            Message = text;
            ThrownException = thrownException;
            Level = LogLevel.Severe;
            TimeGenerated = DateTime.Now;
            Source = source;
        }

        /// <summary>
        /// Source stays null here; the overload below also sets it.
        /// </summary>
        public FileLoggerEventArgs(Exception thrownException, DateTime timeStamp) {
            ThrownException = thrownException;
            Level = LogLevel.Severe;
            TimeGenerated = timeStamp;
        }

        public FileLoggerEventArgs(Exception thrownException, DateTime timeStamp, object source) {
            ThrownException = thrownException;
            Level = LogLevel.Severe;
            TimeGenerated = timeStamp;
            Source = source;
        }
    }
}
