/*
 * Holds one FileLoggerEventArgs entry, set in the constructor and read-only to callers.
 */
namespace GaldaVio.Common {
    public class FileLoggerEntryFailedEventArgs {
        public FileLoggerEventArgs Entry { get; private set; }

        public FileLoggerEntryFailedEventArgs(FileLoggerEventArgs entry) {
            this.Entry = entry;
        }
    }
}
