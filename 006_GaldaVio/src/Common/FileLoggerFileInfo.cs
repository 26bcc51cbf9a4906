/*
 * Describes a log file by index, last-change time and paths, with two comparers for sorting these
 * records. The index comparer sorts in ascending order. The last-changed comparer sorts the newest
 * first, because it compares the right operand against the left.
 */
using System;
using System.Collections.Generic;

namespace GaldaVio.Common {
    class FileLoggerFileInfo {
        public int Index { get; set; }
        public DateTime LastChanged { get; set; }
        public string FullPath { get; set; }
        public string OriginalFileName { get; set; }

        public Int32 CompareIndexTo(object right) {
            if (!(right is FileLoggerFileInfo))
                throw new ArgumentException("Argument is not a FileLoggerFileInfo instance.", "right");
            FileLoggerFileInfo rightFileInfo = right as FileLoggerFileInfo;

            return this.Index.CompareTo(rightFileInfo.Index);
        }

        public Int32 CompareLastChangedTo(object right) {
            if (!(right is FileLoggerFileInfo))
                throw new ArgumentException("Argument is not a FileLoggerFileInfo instance.", "right");

            // The operands are reversed, so a file that changed earlier than right gives a
            // positive result, which puts newer files first.
            return (right as FileLoggerFileInfo).LastChanged.CompareTo(this.LastChanged);
        }
    }

    class FileLoggerFileInfoLastChangedComparer : IComparer<FileLoggerFileInfo> {
        public int Compare(FileLoggerFileInfo x, FileLoggerFileInfo y) {
            // A null on either side returns 1, so both Compare(null, x) and Compare(x, null)
            // report the left operand as greater.
            int result = 1;
            if (x != null && y != null) {
                result = x.CompareLastChangedTo(y);
            }
            return result;
        }
    }

    class FileLoggerFileInfoIndexComparer : IComparer<FileLoggerFileInfo> {
        public int Compare(FileLoggerFileInfo x, FileLoggerFileInfo y) {
            int result = 1;
            if (x != null && y != null) {
                result = x.CompareIndexTo(y);
            }
            return result;
        }
    }
}
