/*
 * Carries one download progress report: bytes received so far, total file size and transfer rate,
 * all fixed at construction because the setters are private.
 */
using System;

namespace GaldaVio.UpdateCheck
{
    public sealed class DownloadProgressEventArgs : EventArgs
    {
        public long FileSize { get; private set; }

        public long CurrentPosition { get; private set; }

        public double BytesPerSecond { get; private set; }

        public DownloadProgressEventArgs(long currentPosition, long fileSize, double bytesPerSecond)
        {
            CurrentPosition = currentPosition;
            FileSize = fileSize;
            BytesPerSecond = bytesPerSecond;
        }
    }
}
