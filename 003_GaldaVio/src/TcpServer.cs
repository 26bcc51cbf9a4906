/*
 * Serves data over TCP. Open binds a listening socket to EndPoint and starts accepting connections
 * asynchronously through the base class. Send writes the same bytes to every accepted connection,
 * and a lock on the instance keeps Send and Close from running at the same time.
 * TcpConnectionState pairs an accepted socket with its server and refuses all access once it has
 * been closed.
 */
using System.Net;
using System.Text;
using System.Net.Sockets;

namespace GaldaVio
{
    internal sealed class TcpServer : NetServer
    {
        /// <summary>
        /// Up to 100 pending connections may queue before they are accepted.
        /// </summary>
        public TcpServer() => ListenBackLog = 100;

        public TcpServer(IPEndPoint endPoint) : this() => EndPoint = endPoint;

        /// <summary>
        /// Requires EndPoint to be set and no socket to be open. Close clears Socket, which allows
        /// Open to run again.
        /// </summary>
        public override void Open()
        {
            if (EndPoint == null)
            {
                throw new System.Exception("EndPoint not initialized.");
            }

            if (Socket != null)
            {
                throw new System.Exception("Already listening.");
            }

            Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            Socket.Bind(EndPoint);
            Socket.Listen(ListenBackLog);
            Socket.BeginAccept(_acceptConnection, null);
        }

        public override void Close()
        {
            lock (this)
            {
                Socket.Close();
                Socket = null;
            }
        }

        protected override void Send(byte[] buffer, int offset, int size)
        {
            // The listening socket carries no data; each accepted connection is sent the bytes.
            lock (this)
            {
                foreach (TcpConnectionState connection in Connections)
                    connection.Connection.Send(buffer, offset, size, SocketFlags.None);
            }
        }

        public override void Send(string data)
        {
            // ASCII encoding turns any character above 127 into '?'.
            byte[] dataByte = new ASCIIEncoding().GetBytes(data);
            Send(dataByte, 0, dataByte.Length);
        }
    }

    internal sealed class TcpConnectionState
    {
        Socket _connection;

        NetServer _server;

        /// <summary>
        /// Both accessors throw once Close has cleared _server, so a closed state cannot be used by
        /// mistake.
        /// </summary>
        public NetServer Server
        {
            get
            {
                if (_server == null)
                {
                    throw new System.Exception("Connection is closed.");
                }

                return _server;
            }
        }

        public Socket Connection
        {
            get
            {
                if (_server == null)
                {
                    throw new System.Exception("Connection is closed.");
                }

                return _connection;
            }
        }

        public TcpConnectionState(Socket connection, NetServer server)
        {
            _connection = connection;
            _server = server;
        }

        /// <summary>
        /// Shuts down both directions before closing the socket. A second Close throws instead of
        /// doing nothing.
        /// </summary>
        public void Close()
        {
            if (_server == null)
            {
                throw new System.Exception("Connection already is closed.");
            }

            _connection.Shutdown(SocketShutdown.Both);
            _connection.Close();

            _connection = null;
            _server = null;
        }
    }
}
