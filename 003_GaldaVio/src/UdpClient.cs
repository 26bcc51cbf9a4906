/*
 * Open starts a background worker that joins the multicast group in RemoteHost and loops on
 * blocking receives until it is cancelled. Close sets the cancel flag and closes the socket, so
 * the pending receive fails and the worker ends. Because _cancel is already set at that point, the
 * completion handler does not report that failure. Connected is true only while the worker is
 * inside its receive loop.
 */
namespace GaldaVio
{
    using System.ComponentModel;
    using System.Net;
    using System.Net.Sockets;
    using System;
    using System.Text;
    using System.Linq;
    using GaldaVio.Common;

    /// <summary>
    /// Receives UDP multicast datagrams on a background worker and raises DataReceived for each
    /// non-empty one, and ErrorOccured when the worker fails other than by Close.
    /// </summary>
    public class UdpClient
    {
        private BackgroundWorker _udpWorker;

        bool _cancel;

        private Socket _socket;

        public IPEndPoint RemoteHost { get; }

        public bool Connected { get; private set; }

        public event UdpClientDataReceivedEventHandler DataReceived;
        public event FileLoggerEventHandler ErrorOccured;
        private void OnDataReceived(byte[] data) => DataReceived?.Invoke(this, new UdpClientDataReceivedEventArgs(data));

        public UdpClient(IPEndPoint remoteHost)
        {
            Connected = false;

            _udpWorker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            _udpWorker.DoWork += _udpWorker_DoWork;
            // Any exception thrown in DoWork arrives here as e.Error. Invalid arguments and socket
            // errors are raised as ErrorOccured unless Close caused them.
            _udpWorker.RunWorkerCompleted += (sender, e) => { if (e.Error != null && !_cancel) ErrorOccured?.Invoke(this, new FileLoggerEventArgs("UDP client failed", e.Error)); };

            RemoteHost = remoteHost;
        }

        private void _udpWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Argument == null)
            {
                throw new ArgumentOutOfRangeException("e.Argument", "Es wurde kein Remotehost angegeben, zu dem verbunden werden soll.");
            }

            IPEndPoint remoteHost = null;

            try
            {
                remoteHost = (IPEndPoint)e.Argument;
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, "e.Argument");
            }

            // Ports below 1024 are rejected. For example, port 80 throws here and surfaces through
            // ErrorOccured.
            if (remoteHost.Port < 1024 || remoteHost.Port > 65535)
            {
                throw new ArgumentOutOfRangeException("Port", "Die Portnummer liegt außerhalb des gültigen Bereiches [1024, 65535].");
            }

            Socket socket = null;

            try
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                _socket = socket;
                // ReuseAddress lets other sockets on the host bind the same port and join the same
                // group.
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);

                // Binds to every local address on the group's port, then joins the group on the
                // default interface.
                IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Any, remoteHost.Port);

                socket.Bind(localEndPoint);
                socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(remoteHost.Address, IPAddress.Any));

                EndPoint ep = new IPEndPoint(IPAddress.Any, 0);
                int nBytes = 0;
                
                // Set only after bind and join succeed, so Open can still be called again if setup
                // fails.
                Connected = true;

                do
                {
                    byte[] receivedData = new byte[1025];

                    // At most 1024 bytes are read into a 1025-byte array.
                    nBytes = socket.ReceiveFrom(receivedData, 0, 1024, SocketFlags.None, ref ep);

                    if (string.IsNullOrEmpty(Encoding.Default.GetString(receivedData, 0, nBytes)) == false)
                    {
                        // The handler receives the whole 1025-byte array, not just the nBytes that
                        // were filled, so the bytes after the datagram are zero. A zero-length
                        // datagram decodes to empty text and is skipped.
                        OnDataReceived(receivedData);
                    }
                }
                while (_cancel == false);
            }
            catch (SocketException)
            {
                Connected = false;
                throw;
            }
            catch (Exception)
            {
                Connected = false;
                throw;
            }

            Connected = false;
        }

        public void Open()
        {
            if (Connected)
            {
                throw new InvalidOperationException("The connection is already open.");
            }

            if (_udpWorker == null)
            {
                _udpWorker = new BackgroundWorker();
            }

            _cancel = false;
            // RemoteHost becomes e.Argument in DoWork, which validates it there.
            _udpWorker.RunWorkerAsync(RemoteHost);
        }

        public void Close()
        {
            // Throws whenever the receive loop is not running, which includes the moment right
            // after Open before the worker reaches it.
            if (!Connected)
            {
                throw new InvalidOperationException("The connection is already closed.");
            }

            if (_udpWorker == null)
            {
                return;
            }

            if (!_udpWorker.IsBusy)
            {
                return;
            }

            // Close requests a stop and closes the socket so a pending receive ends at once.
            _cancel = true;
            _socket?.Close();
        }
    }

    public sealed class UdpClientDataReceivedEventArgs : EventArgs
    {
        public byte[] Data { get; }

        /// <summary>
        /// Decodes the whole array with the system default encoding, including any trailing zero
        /// bytes.
        /// </summary>
        public string DataString => Encoding.Default.GetString(Data, 0, Data.Length);

        public UdpClientDataReceivedEventArgs(byte[] data)
        {
            Data = data;
        }
    }
}
