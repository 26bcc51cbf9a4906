/*
 * Listens on a chosen local IPv4 address and TCP port for SIRAP punch messages and turns each
 * message into punch data that a subclass saves. Start runs Listen on its own thread. Listen
 * accepts one client at a time, reads until that client closes, and queues the whole message;
 * exceptions from that thread are queued separately. PollForData logs the queued exceptions,
 * decodes at most one message per call, and passes only card-and-punch results to SavePunch. Stop
 * clears the running flag and closes the listener socket, which makes the blocked accept fail and
 * ends the thread.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace GaldaVio.WinBase
{
    public abstract class SirapListenerViewBase<T1, T2> : ViewPollForData<T1, T2>
        where T1 : WinApplication
        where T2 : View.DataTableCacheGetBase
    {
        /// <summary>
        /// The values match the first byte of a message; ProcessInput rejects any other first byte
        /// before it casts.
        /// </summary>
        private enum SirapType
        {
            Ola = 0,
            Roc = 1,
            Raw = 2,
            Oe2010 = 3
        }

        private DropDownList<string> ipAddress;
        private TextBoxInteger port;
        private Button startStop;
        private LogWindow log;

        /// <summary>
        /// Drives the button text, whether address and port can be edited, the close question, and
        /// whether PollForData consumes messages.
        /// </summary>
        private volatile bool running;
        /// <summary>
        /// Filled by the listener thread and drained by PollForData; both sides lock on the queue
        /// itself.
        /// </summary>
        private Queue<byte[]> dataRead = new Queue<byte[]>();
        /// <summary>
        /// Exceptions from the listener thread wait here until PollForData logs them.
        /// </summary>
        private Queue<Exception> exceptions = new Queue<Exception>();
        /// <summary>
        /// Created in Listen on the listener thread and closed from Stop on the view's side.
        /// </summary>
        private TcpListener listener;
        private HardwareReader reader;

        public SirapListenerViewBase(T1 application, View parentView)
            : base(application, parentView, false)
        {
            // A single reader is kept for all messages; ProcessData feeds it bytes and takes the
            // next punch it yields.
            reader = new HardwareReader(SiacStatusPunches.All);
        }

        protected override void DelayedBuild()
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

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            RefreshIPAddresses();
            port.Value = 10000;

            // Each opening starts stopped, with both queues emptied and the port reset to 10000.
            running = false;
            dataRead.Clear();
            exceptions.Clear();
            AdjustControlsForRunning();
        }

        public override string GetName()
        {
            return "SIRAP Listener";
        }

        protected internal override string CloseViewQuestion
        {
            get
            {
                // Asks before closing only while listening.
                return running ? "Stop collecting data?" : base.CloseViewQuestion;
            }
        }

        protected override void CloseView()
        {
            base.CloseView();
            // Stopping after the base close makes the listener thread end along with the view.
            Stop();
        }

        private void RefreshIPAddresses()
        {
            List<string> ipAddresses = new List<string>();
            foreach (NetworkInterface interf in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (interf.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (UnicastIPAddressInformation ipAddress in interf.GetIPProperties().UnicastAddresses)
                    {
                        // Keeps only 4-byte (IPv4) addresses on interfaces that are up, and drops
                        // loopback 127.0.0.1.
                        if (ipAddress.Address.GetAddressBytes().Length == 4 && ipAddress.Address.ToString() != "127.0.0.1")
                        {
                            ipAddresses.Add(ipAddress.Address.ToString());
                        }
                    }
                }
            }
            this.ipAddress.SetDataDirect(ipAddresses.ToArray());
            // A single candidate is selected automatically; with several, the user must choose.
            if (ipAddresses.Count == 1)
            {
                this.ipAddress.Value = ipAddresses[0];
            }
        }

        private void StartStop()
        {
            if (!running)
                Start();
            else
                Stop();
        }

        private void Start()
        {
            if (ValidateView())
            {
                log.Clear();

                // Listen blocks on accepts and reads, so it runs off the view's thread.
                Thread listenThread = new Thread(Listen);
                listenThread.SetApartmentState(ApartmentState.STA);
                listenThread.Start();

                running = true;
                AdjustControlsForRunning();
                PollForData();
            }
        }

        private void Stop()
        {
            running = false;
            if (listener != null)
            {
                try
                {
                    // Closing the underlying socket makes AcceptTcpClient in Listen throw; any
                    // error from the close itself is ignored.
                    listener.Server.Close();
                }
                catch (Exception)
                {
                }
            }
            AdjustControlsForRunning();
        }

        protected abstract void SavePunch(PunchData punchData);

        private void AdjustControlsForRunning()
        {
            // Controls are left alone once the application is exiting, because Stop also runs from
            // CloseView.
            if (!Application.IsExiting())
            {
                startStop.Text = running ? "Stop" : "Start";
                ipAddress.Enabled = !running;
                port.Enabled = !running;
            }
        }

        protected override void PollForData()
        {
            // Every pending listener exception is logged on each call, even when stopped.
            while (exceptions.Count > 0)
                Application.LogException(exceptions.Dequeue());

            // Only one message is decoded per call; messages left while stopped are discarded by
            // the next OpenViewShowData.
            if (running && dataRead.Count > 0)
            {
                byte[] input;
                lock (dataRead)
                    input = dataRead.Dequeue();
                PunchData punchData = null;
                try
                {
                    punchData = ProcessInput(input);
                }
                catch (Exception e)
                {
                    Application.LogException(e);
                }
                // Only CardAndPunch results are logged and saved; null results and other statuses
                // are dropped.
                if (punchData != null && punchData.SiacStatusPunch == SiacStatusPunches.CardAndPunch)
                {
                    log.LogMessage(punchData.ToString());
                    SavePunch(punchData);
                }
            }
        }

        private PunchData ProcessInput(byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;

            // The byte is widened to int because IsDefined needs a value of the enum's underlying
            // type.
            if (!Enum.IsDefined(typeof(SirapType), (int)data[0]))
            {
                Application.ShowError("Unknown SIRAP type: " + data[0].ToString("X"));
                return null;
            }

            PunchData punchData = null;
            SirapType sirapType = (SirapType)data[0];
            switch (sirapType)
            {
                // Scans back from the end to index 16, skipping trailing zero bytes, then restores
                // the order. For example, a 24-byte message ending in three zeros yields bytes 16
                // to 20; zeros between non-zero bytes are kept.
                case SirapType.Roc:
                    List<byte> dataList = new List<byte>();
                    bool startReading = false;
                    for (int i = data.Length - 1; i >= 16; i--)
                    {
                        if (data[i] != 0)
                            startReading = true;
                        if (startReading)
                            dataList.Add(data[i]);
                    }
                    byte[] reversedData = dataList.ToArray();
                    Array.Reverse(reversedData);
                    // A message of 16 bytes or fewer, or one that is all zero from index 16 on,
                    // stays null and falls through to the fixed layout.
                    if (reversedData.Length > 0)
                    {
                        punchData = ProcessData(reversedData);
                    }
                    break;
                case SirapType.Raw:
                    punchData = ProcessData(data);
                    break;
            }
            // Ola and Oe2010 always reach this point, and Roc does when the hardware reader
            // returns no punch. A Raw message with no punch reaches the default case and throws,
            // and PollForData logs that exception.
            if (punchData == null)
            {
                // Values may be incorrect but at least there is data.
                int o;
                switch (sirapType)
                {
                    case SirapType.Ola:
                        o = 0;
                        break;
                    case SirapType.Oe2010:
                        o = 21;
                        break;
                    case SirapType.Roc:
                        o = 1;
                        break;
                    default:
                        throw new ApplicationException("Unknown SIRAP type.");
                }

                // The highest index read is 14 + o, so 15 + o bytes are needed; Oe2010 (o = 21),
                // for example, needs 36.
                if (data.Length < 15 + o)
                {
                    Application.ShowError("SIRAP message too short: " + data.Length + " bytes.");
                    return null;
                }

                punchData = new PunchData();
                // Little-endian 16-bit value: bytes 0x2C then 0x01 give 44 + 256 = 300.
                punchData.ControlCode = data[1 + o] + data[2 + o] * 256;
                // The three card bytes are passed highest offset first.
                punchData.CardNumber = CardNumber.FromBytes(data[5 + o], data[4 + o], data[3 + o]);
                // Little-endian 32-bit value; in the default unchecked context, a top byte of 128
                // or more wraps to a negative number.
                int punchMilliseconds = data[11 + o] + data[12 + o] * 256 + data[13 + o] * 256 * 256 + data[14 + o] * 256 * 256 * 256;
                // Ola counts tenths of a second and Oe2010 hundredths, while Roc is taken as
                // milliseconds; an Ola value of 36000 becomes 3,600,000 ms, one hour.
                switch (sirapType)
                {
                    case SirapType.Ola:
                        punchMilliseconds *= 100;
                        break;
                    case SirapType.Oe2010:
                        punchMilliseconds *= 10;
                        break;
                }
                // The decoded time of day is paired with today's date.
                punchData.PunchDateTime = new PunchDateTime(TimeSpan.FromMilliseconds(punchMilliseconds), Constants.Date.Today);
            }
            return punchData;
        }

        private PunchData ProcessData(byte[] data)
        {
            // The result may be null when these bytes complete no punch.
            reader.ProcessInput(data);
            return reader.GetNextPunch();
        }

        private void Listen()
        {
            try
            {
                // The address and port are read from the controls on the listener thread.
                listener = new TcpListener(IPAddress.Parse(ipAddress.Value), port.Value.Value);
                listener.Start();
                // The 256-byte buffer is reused; each client's bytes are accumulated until Read
                // returns 0, which happens when the client stops sending.
                Byte[] bytes = new Byte[256];
                while (true)
                {
                    // Loop to receive all the data sent by the client.
                    TcpClient client = listener.AcceptTcpClient();
                    NetworkStream stream = client.GetStream();

                    List<byte> listenedBytes = new List<byte>();
                    int i;
                    try
                    {
                        while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
                        {
                            for (int j = 0; j < i; j++)
                                listenedBytes.Add(bytes[j]);
                        }
                    }
                    catch (System.IO.IOException)
                    {
                        // An IO error drops that client's partial data, and the loop waits for the
                        // next client.
                        client.Close();
                        continue;
                    }
                    client.Close();

                    lock (dataRead)
                        dataRead.Enqueue(listenedBytes.ToArray());
                }
            }
            catch (Exception e)
            {
                // The Interrupted error caused by Stop closing the socket counts as a normal end
                // and is not reported.
                if (!(e is SocketException) || (e as SocketException).SocketErrorCode != SocketError.Interrupted)
                    exceptions.Enqueue(e);
            }
            finally
            {
                // Runs on every exit from the loop, including the one Stop triggers.
                if (listener != null)
                    listener.Stop();
            }
        }
    }
}
