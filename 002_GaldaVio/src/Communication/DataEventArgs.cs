using System;

namespace GaldaVio.Communication
{
    /// <summary>
    /// Carries raw bytes sent to or received from a station.
    /// </summary>
    public sealed class DataEventArgs : EventArgs
    {
        public byte[] Data { get; private set; }

        public DataEventArgs(byte[] data)
        {
            Data = data;
        }
    }
}
