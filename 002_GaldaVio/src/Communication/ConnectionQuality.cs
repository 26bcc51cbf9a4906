/*
 * Serializable pair of counters, Sent and Succeeded, both starting at zero.
 */
using System;

namespace GaldaVio.Communication
{
    [Serializable]
    public class ConnectionQuality
    {
        public int Sent = 0;
        public int Succeeded = 0;
    }
}
