/*
 * Receives SIRAP punch messages over TCP on a chosen local IPv4 address and port, decodes them
 * into PunchData and passes good punches to the subclass's SavePunch. A separate thread (Listen)
 * accepts one connection at a time, reads until the sender closes, and queues the whole message.
 * Failures on that thread go to their own queue. Each PollForData call logs the queued failures
 * and decodes at most one message. Stop clears the running flag and closes the listener socket,
 * which breaks Listen out of its accept loop.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;

namespace GaldaVio.WinBase
{
    public abstract class SirapListenerViewBase<T1, T2, T3> : ViewPollForData<T1, T2, T3> where T1 : WinDataApplication<T2> where T2 : Database where T3 : View.DataTableCacheGetBase
    {

        private DropDownList<string> ipAddress;

        private TextBoxInteger port;

        private Button startStop;

        private LogWindow log;

        /// <summary>
        /// Marks whether listening is active. It drives the button text, the close question, which
        /// controls are enabled, and whether PollForData handles queued messages.
        /// </summary>
        private volatile bool running;

        /// <summary>
        /// Listen fills this queue and PollForData drains it. Both Enqueue and Dequeue lock on the
        /// queue itself.
        /// </summary>
        private Queue<Byte[]> dataRead = new Queue<Byte[]>();

        /// <summary>
        /// Failures on the listener thread are queued here instead of reported there, so
        /// PollForData can log them.
        /// </summary>
        private Queue<Exception> exceptions = new Queue<Exception>();

        private TcpListener listener;

        private HardwareReader reader;

        public SirapListenerViewBase (T1 application, View parentView) : base(application, parentView, false)
        {
            // One reader serves the whole view, so every message that goes through ProcessData
            // uses the same instance.
            reader = new HardwareReader(SiacStatusPunches.NoCard);
        }

        protected override void DelayedBuild ()
        {
            ipAddress = new DropDownList<string>(this);
            ipAddress.Label = "Local IP Address";
            ipAddress.BlankMode = DropDownListBlankMode.ClearButNoBlankOption;

            port = new TextBoxInteger(this);
            port.Label = "Local Port Number";

            startStop = new Button(this);
            startStop.ClickDelegate = StartStop;

            log = new LogWindow(this, false);
        }

        protected override void OpenViewShowData ()
        {
            base.OpenViewShowData();

            RefreshIPAddresses();

            // Resets to port 10000 every time the view opens.
            port.Value = 10000;

            // A reopened view starts stopped, with no leftover messages or failures from an
            // earlier session.
            running = false;
            dataRead.Clear();
            exceptions.Clear();

            AdjustControlsForRunning();
        }

        public override string GetName ()
        {
            return"SIRAP Listener";
        }

        protected internal override string CloseViewQuestion {
            get {
                if (running) return "Stop collecting data?";
                else return base.CloseViewQuestion;
            }
        }

        protected override void CloseView ()
        {
            base.CloseView();

            // Closing the view also shuts the listener socket, so the background thread ends
            // rather than outliving the view.
            Stop();
        }

        private void RefreshIPAddresses ()
        {
            List<String> ipAddresses = new List<string>();

            foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces()) {
                if (adapter.OperationalStatus == OperationalStatus.Up) {
                    foreach (var address in adapter.GetIPProperties().UnicastAddresses) {
                        // Keeps only 4-byte (IPv4) addresses and drops the loopback address.
                        if (address.Address.GetAddressBytes().Length == 4 && address.Address.ToString() != "127.0.0.1") {
                            ipAddresses.Add(address.Address.ToString());
                        }
                    }
                }
            }

            ipAddress.SetDataDirect(ipAddresses.ToArray());
            // Selects the address automatically only when there is exactly one. Otherwise the user
            // picks one.
            if (ipAddresses.Count == 1) {
                ipAddress.Value = ipAddresses[0];
            }
        }

        private void StartStop ()
        {
            if (!running) Start();
            else Stop();
        }

        private void Start ()
        {
            if (ValidateView()) {
                log.Clear();
                // The listener thread is separate from the view, and Start then calls PollForData
                // once directly.
                Thread listenThread = new Thread(Listen);
                listenThread.SetApartmentState(ApartmentState.STA);
                listenThread.Start();
                running = true;
                AdjustControlsForRunning();

                PollForData();
            }
        }

        private void Stop ()
        {
            running = false;

            if (listener != null) {
                try {
                    // Closing the socket under a blocked AcceptTcpClient makes it throw a
                    // SocketException with Interrupted, which Listen treats as a normal stop.
                    listener.Server.Close();
                }
                catch (Exception) {
                    // ignore exceptions on closing.
                }
            }

            AdjustControlsForRunning();
        }

        private void AdjustControlsForRunning ()
        {
            // The controls are left untouched while the application is exiting.
            if (!Application.IsExiting()) {
                startStop.Text = running ? "Stop" : "Start";
                ipAddress.Enabled = !running;
                port.Enabled = !running;
            }
        }

        protected override void PollForData ()
        {
            // Every pending failure is logged on each call, even when not running.
            while (exceptions.Count > 0) {
                Application.LogException(exceptions.Dequeue());
            }

            // Only one message is handled per call, and messages wait in the queue while stopped.
            if (running && dataRead.Count > 0) {
                byte[] input;
                lock (dataRead) input = dataRead.Dequeue();
                PunchData punchData = null;
                try {
                    punchData = ProcessInput(input);
                }
                catch (Exception exception) {
                    Application.LogException(exception);
                }
                // A punch is logged and saved only if decoding succeeded and its status is Ok.
                // Null results and any other status are dropped silently.
                if (punchData != null && punchData.SiacStatusPunch == SiacStatusPunches.Ok) {
                    log.LogMessage(punchData.ToString());

                    SavePunch(punchData);
                }
            }
        }

        private PunchData ProcessInput (byte[] data)
        {
            if (data == null || data.Length == 0) {
                return null;
            }

            // The first byte picks the format through the enum's implicit values: 0 Ola, 1 Roc, 2
            // Raw, 3 Oe2010. Any other value is shown in hex and the message is dropped.
            if (!Enum.IsDefined(typeof(SirapType), (int)data[0])) {
                Application.ShowError("Unknown SIRAP type: " + data[0].ToString("X"));
                return null;
            }

            PunchData punchData = null;
            SirapType sirapType = (SirapType)data[0];
            switch (sirapType) {
                case SirapType.Oe2010:
                    List<byte> sirapBytes = new List<byte>();
                    bool notZero = false;
                    // Oe2010 keeps bytes from index 16 on and trims trailing zeros by scanning
                    // backwards. Example: bytes 16–19 of A B 0 0 collect as [B, A], which the
                    // reverse turns back into [A, B].
                    for (int index = data.Length - 1; index >= 16; index--) {
                        if (data[index] != 0) notZero = true;
                        if (notZero) sirapBytes.Add(data[index]);
                    }

                    byte[] siDataBytes = sirapBytes.ToArray();
                    Array.Reverse(siDataBytes);

                    if (siDataBytes.Length > 0) {
                        punchData = ProcessData(siDataBytes);
                    }
                    break;
                case SirapType.Raw:
                    // The whole message, type byte included, goes to the hardware reader.
                    punchData = ProcessData(data);
                    break;
            }

            // Falls back to fixed positions when the reader yields no punch, and is always used
            // for Ola and Roc. additionalIndex shifts every field's position.
            if (punchData == null) {
                int additionalIndex;
                switch (sirapType) {
                    case SirapType.Ola:
                        additionalIndex = 0;
                        break;
                    case SirapType.Roc:
                        additionalIndex = 1;
                        break;
                    case SirapType.Raw:
                    case SirapType.Oe2010:
                        additionalIndex = 21;
                        break;
                    default:
                        throw new ApplicationException("Unknown SIRAP type.");
                }

                // The highest index read is 14 + additionalIndex, so Roc needs at least 16 bytes
                // and Raw or Oe2010 at least 36.
                if (data.Length < 15 + additionalIndex) {
                    Application.ShowError("Incomplete SIRAP data received.");
                    return null;
                }

                punchData = new PunchData();
                // Little-endian 16-bit control code: bytes 0x1F then 0x00 give 31. The three card
                // bytes are passed to FromBytes in reverse order.
                punchData.ControlCode = data[1 + additionalIndex] + (data[2 + additionalIndex] * 256);
                punchData.CardNumber = CardNumber.FromBytes(data[5 + additionalIndex], data[4 + additionalIndex], data[3 + additionalIndex]);

                // Little-endian 32-bit time of day taken from the four bytes at 11–14 past the
                // offset.
                int SrrEvtTime = data[11 + additionalIndex] + (data[12 + additionalIndex] * 256) + (data[13 + additionalIndex] * 65536) + (data[14 + additionalIndex] * 16777216);
                // Converts the value to milliseconds. Ola counts tenths of a second (×100) and
                // Oe2010 hundredths (×10), while Roc and Raw are already in milliseconds. Example:
                // Oe2010 360000 becomes 3,600,000 ms, which is one hour.
                switch (sirapType) {
                    case SirapType.Ola:
                        SrrEvtTime *= 100;
                        break;
                    case SirapType.Roc:
                        break;
                    case SirapType.Raw:
                        break;
                    case SirapType.Oe2010:
                        SrrEvtTime *= 10; // in 0.01 secs
                        break;
                }

                // The time of day is paired with today's date, so the message carries no date of
                // its own.
                punchData.PunchDateTime = new PunchDateTime(TimeSpan.FromMilliseconds(SrrEvtTime), Date.Today);
            }

            return punchData;
        }

        private enum SirapType
        {
            Ola,
            Roc,
            Raw,
            Oe2010
        }

        private PunchData ProcessData(byte[] data)
        {
            // Feeds the bytes to the shared reader and returns whatever punch it yields next,
            // which may be null.
            reader.ProcessInput(data);
            return reader.GetNextPunch();
        }

        private void Listen ()
        {
            try {
                const int BUFSIZE = 256;
                Byte[] buf = new Byte[BUFSIZE];

                // Relies on Start's ValidateView for the address and port. A parse failure is
                // caught below and queued.
                listener = new TcpListener(IPAddress.Parse(ipAddress.Value), port.Value.Value);
                listener.Start();
                // Each accepted connection is treated as exactly one message, and clients are
                // served one after another.
                while (true) {
                    TcpClient client = listener.AcceptTcpClient();
                    NetworkStream stream = client.GetStream();

                    List<byte> data = new List<byte>();

                    try {
                        while (true) {
                            int bytesReceived = stream.Read(buf, 0, buf.Length);
                            // Read returns 0 once the peer closes, which ends the message.
                            if (bytesReceived == 0) break;
                            for (int index = 0; index < bytesReceived; index++) {
                                data.Add(buf[index]);
                            }
                        }
                    }
                    catch (System.IO.IOException) {
                        client.Close();
                        continue;
                    }
                    client.Close();

                    lock (dataRead) dataRead.Enqueue(data.ToArray());
                }
            }
            catch (Exception exception) {
                // An Interrupted SocketException is the expected result of Stop. Every other
                // failure is queued for PollForData.
                if (!(exception is SocketException) || (exception as SocketException).SocketErrorCode != SocketError.Interrupted) {
                    exceptions.Enqueue(exception);
                }
            }
            finally {
                // Stopping the listener in finally frees the port however the loop ends.
                if (listener != null) listener.Stop();
            }
        }

        /// <summary>
        /// Receives only punches that decoded with Ok status, one per PollForData call.
        /// </summary>
        protected abstract void SavePunch (PunchData punchData);
    }
}
