/*
 * Holds two serializable counters: how many were sent and how many succeeded.
 */
namespace GaldaVio.Communication
{
    [System.Serializable]
    public class ConnectionQuality
    {
        public int Sent;
        public int Succeeded;
    }
}
