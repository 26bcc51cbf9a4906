/*
 * Two small wrappers that each carry one FileLoggerEventArgs entry, set once in the constructor;
 * the private setter keeps it fixed afterward.
 */
using GaldaVio.Common;

namespace GaldaVio.Common
{
	public class FileLoggerEntryFailedEventArgs
	{
		public FileLoggerEventArgs Entry { get; private set; }

		public FileLoggerEntryFailedEventArgs(FileLoggerEventArgs entry)
		{
			this.Entry = entry;
		}
	}

	public class FileLoggerEntryWrittenEventArgs
	{
		public FileLoggerEventArgs Entry { get; private set; }

		public FileLoggerEntryWrittenEventArgs(FileLoggerEventArgs entry)
		{
			this.Entry = entry;
		}
	}
}
