using System;

using GaldaVio.Common;

namespace GaldaVio.Common
{
	/// <summary>
	/// This is the object that is passed around with every logged event.
	/// </summary>
	/// <remarks>It contains all the useful information about what 
	/// happened in the program.
	///</remarks>
	public class FileLoggerEventArgs : EventArgs
	{
		/// <summary>
		/// All fields are readonly, so an instance never changes after construction; fields that a
		/// constructor does not set stay null.
		/// </summary>
		private readonly DateTime _timeGenerated;
		private readonly string _message;
		private readonly Exception _thrownException;
		private readonly LogLevel _level;


		private readonly object _source;

		/// <summary>
		/// Did the logged event result from an exception? 
		/// </summary>
		/// <returns>True is an exception caused this event.</returns>
		public bool IsException
		{
			// Follows the exception alone, not the level: every exception constructor sets Severe,
			// but text-only entries never count as exceptions, whatever their level.
			get { return (_thrownException != null); }
		}

		/// <summary>
		/// If the event was due to an exception, that exception.
		/// </summary>
		/// <returns>The exception that caused this event.</returns>
		public Exception ThrownException
		{
			get { return _thrownException; }
		}
		/// <summary>
		/// Get when the event was raised.
		/// </summary>
		/// <remarks> It is raised when the event object is instantiated.</remarks>
		public DateTime TimeGenerated
		{
			get { return _timeGenerated; }
		}

		/// <summary>
		/// Get the timestamp as a string. We provide it because sometimes we want to output this seperately. FileLogger.
		/// </summary>
		/// 
		/// <returns>TimeGenerated as a string.</returns>
		public string TimeStampString
		{
			// 24-hour clock with four fractional digits of seconds.
			get { return (string.Format("{0:yyyy-MM-dd HH:mm:ss.ffff}", _timeGenerated)); }
		}

		/// <summary>
		/// Get the object that instantiated the event.
		/// </summary>
		/// <remarks>This is nice thing about being object oriented. We can pass this around
		/// and when we get the event we can be certain of what object generated the event.
		/// </remarks>
		public object Source
		{
			get { return _source; }
		}

		/// <summary>
		/// Get any event message that may have accompanied the fired event.
		/// </summary>
		public string Message
		{
			get { return _message; }
		}

		/// <summary>
		/// Get the seriousness of the event.
		/// </summary>
		public LogLevel Level
		{
			get { return _level; }
		}

		/// <summary>
		/// Overloaded New which factories an instance based on the passed event.
		/// </summary>
		/// <param name="Object">A LogEventArgs object.</param>
		public FileLoggerEventArgs(FileLoggerEventArgs Object)
		{
			// Copies time, message, exception and level only; Source is not copied and stays null.
			// A null argument throws NullReferenceException.
			_timeGenerated = Object.TimeGenerated;
			_message = Object.Message;
			_thrownException = Object.ThrownException;
			_level = Object.Level;
		}

		/// <summary>
		/// Overloaded New which factories an instance based on the passed message and event
		/// type.
		/// </summary>
		/// <param name="Text">A string value which may represent a message to accompany an 
		/// event.</param>
		/// <param name="Type">Any one of <see cref="LogLevel">severity levels</see>.</param>
		public FileLoggerEventArgs(string text, LogLevel type)
		{
			_message = text;
			_level = type;
			// Local time at construction, not UTC.
			_timeGenerated = System.DateTime.Now;
		}

		/// <summary>
		/// Overloaded New which factories an instance based on the passed message,
		/// event type and source.
		/// </summary>
		/// <param name="Text">A string value which may represent a message to accompany an 
		/// event.</param>
		/// <param name="Type">Any one of <see cref="LogLevel">severity levels</see>.</param>
		/// <param name="Source">theender of the event, of Type Object.</param>
		public FileLoggerEventArgs(string text, LogLevel type, object source)
		{
			_message = text;
			_level = type;
			_timeGenerated = System.DateTime.Now;
			_source = source;
		}

		/// <summary>
		/// Overloaded New which factories an instance based on the passed message,
		/// event type, source and time stamp.
		/// </summary>
		/// <param name="Text">A string value which may represent a message to accompany an 
		/// event.</param>
		/// <param name="Type">Any one of <see cref="LogLevel">severity levels</see>.</param>
		/// <param name="Source">The ender of the event, of Type Object.</param>
		/// <param name="TimeStamp">The date and time of event creation, of type DateTime.</param>
		public FileLoggerEventArgs(string text, LogLevel type, object source, DateTime timeStamp)
		{
			// The caller's timestamp is kept as given, so TimeGenerated may differ from the moment
			// of construction.
			_message = text;
			_level = type;
			_source = source;
			_timeGenerated = timeStamp;
		}

		/// <summary>
		/// Overloaded New which factories and instance based on the passed exception.
		/// </summary>
		/// <param name="ThrownException">The exception that generated this event.</param>
		public FileLoggerEventArgs(Exception thrownException)
		{
			// Exception-only constructors leave Message null and always use LogLevel.Severe; a
			// null exception still gives Severe while IsException reads false.
			_timeGenerated = System.DateTime.Now;
			_thrownException = thrownException;
			_level = LogLevel.Severe;
		}

		/// <summary>
		/// Overloaded New which factories an instance based on the passed message,
		/// and exception.
		/// </summary>
		/// <param name="Text">A string value which may represent a message to accompany an 
		/// event.</param>
		/// <param name="ThrownException">The exception that generated this event.</param>
		public FileLoggerEventArgs(string text, Exception thrownException)
		{
			_message = text;
			_thrownException = thrownException;
			_level = LogLevel.Severe;
			_timeGenerated = System.DateTime.Now;
		}

		/// <summary>
		/// Overloaded New which factories an instance based on the passed message,
		/// exception and source.
		/// </summary>
		/// <param name="Text">A string value which may represent a message to accompany an 
		/// event.</param>
		/// <param name="ThrownException">The exception that generated this event.</param>
		/// <param name="Source">The sender of the event, of Type Object.</param>
		public FileLoggerEventArgs(string text, Exception thrownException, object source)
		{
			_message = text;
			_thrownException = thrownException;
			_level = LogLevel.Severe;
			_timeGenerated = System.DateTime.Now;
			_source = source;
		}

		/// <summary>
		/// Overloaded New which factories an instance based on the passed message,
		/// exception, source and time stamp.
		/// </summary>
		/// <param name="ThrownException">The exception that generated this event.</param>
		/// <param name="TimeStamp">The date and time of event creation, of type DateTime.</param>
		public FileLoggerEventArgs(Exception thrownException, DateTime timeStamp)
		{
			_thrownException = thrownException;
			_level = LogLevel.Severe;
			_timeGenerated = timeStamp;
		}

		/// <summary>
		/// Overloaded New which factories an instance based on the passed message,
		/// exception and source.
		/// </summary>
		/// <param name="ThrownException">The exception that generated this event.</param>
		/// <param name="Source">The sender of the event, of Type Object.</param>
		/// <param name="TimeStamp">The date and time of event creation, of type DateTime.</param>
		public FileLoggerEventArgs(Exception thrownException, DateTime timeStamp, object source)
		{
			_thrownException = thrownException;
			_level = LogLevel.Severe;
			_timeGenerated = timeStamp;
			_source = source;
		}
	}
}
