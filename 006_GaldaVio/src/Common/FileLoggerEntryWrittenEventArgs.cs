/*
 * Holds one FileLoggerEventArgs entry, assigned by the constructor and not changed by public code.
 */
namespace GaldaVio.Common {
    public class FileLoggerEntryWrittenEventArgs {
        public FileLoggerEventArgs Entry { get; private set; }

        public FileLoggerEntryWrittenEventArgs(FileLoggerEventArgs entry) {
            this.Entry = entry;
        }
    }
}
