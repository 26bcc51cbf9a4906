using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace GaldaVio
{
    /// <summary>
    /// Base of TcpServer and UdpServer: the end point, the socket and the accept loop that keeps
    /// the accepted connections. Sends go to the end point unless a server overrides them.
    /// </summary>
    internal abstract class NetServer
    {
        public IPEndPoint EndPoint { get; set; }

        public Socket Socket { get; protected set; }

        public int ListenBackLog { get; set; }

        public List<TcpConnectionState> Connections { get; } = new List<TcpConnectionState>();

        public abstract void Open();

        public abstract void Close();

        protected virtual void Send(byte[] buffer, int offset, int size)
        {
            Socket.SendTo(buffer, offset, size, SocketFlags.None, EndPoint);
        }

        public virtual void Send(string data)
        {
            byte[] dataByte = Encoding.ASCII.GetBytes(data);
            Send(dataByte, 0, dataByte.Length);
        }

        protected void _acceptConnection(IAsyncResult result)
        {
            lock (this)
            {
                // The listening socket is gone after Close; the pending accept then ends here.
                if (Socket == null)
                    return;

                Connections.Add(new TcpConnectionState(Socket.EndAccept(result), this));
                Socket.BeginAccept(_acceptConnection, null);
            }
        }
    }
}
