/*
 * Sets up a UDP socket for multicast use on top of NetServer. Open creates the socket and applies
 * the multicast time-to-live, and Close closes it under the instance lock.
 */
using System.Net;
using System.Net.Sockets;

namespace GaldaVio
{
    internal sealed class UdpServer : NetServer
    {
        /// <summary>
        /// Read only inside Open, so it must be set before Open is called. Left unset, it is 0,
        /// which keeps multicast traffic on the local host.
        /// </summary>
        public int Ttl { get; set; }

        public UdpServer() : base() { }

        public UdpServer(IPEndPoint endPoint) : this() => EndPoint = endPoint;

        public override void Open()
        {
            if (EndPoint == null)
            {
                throw new System.Exception("EndPoint not initialized.");
            }

            if (Socket != null)
            {
                throw new System.Exception("Already open.");
            }

            // The socket is created but not bound or connected here.
            Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            Socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, Ttl);
        }

        public override void Close()
        {
            lock (this)
            {
                if (Socket != null)
                {
                    Socket.Close();
                }
            }
        }
    }
}
