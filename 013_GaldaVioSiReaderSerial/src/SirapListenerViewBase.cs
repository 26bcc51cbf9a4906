/*
 * Receives SIRAP punch messages over TCP on a chosen local IPv4 address and port, and hands each
 * decoded punch to a subclass through SavePunch. A background thread started by Start accepts one
 * connection at a time. It reads each connection to end of stream and queues the bytes as one
 * message. The UI thread drains that queue on a timer and decodes at most one message per tick.
 * The two threads share the running flag, the listener and the data and exception queues, and Stop
 * clears the flag and closes the listening socket.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using GaldaVio.Base;
using GaldaVio.SiReader;
using GaldaVio.WinBase;

namespace GaldaVio.SiReaderSerial
{
	/// <summary>
	/// Abstract base class for views that listen to a local IP port for SIRAP messages.
	/// Subclasses are responsible to implement what happens with the incoming data.
	/// </summary>
	public abstract class SirapListenerViewBase<T> : View<T>
		where T : WinApplication
	{
		/// <summary>
		/// Delay between UI polls of the incoming queue; with one message decoded per poll, this
		/// limits processing to about 20 messages per second.
		/// </summary>
		protected const int ScreenRefreshMillis = 50;
		
		/// <summary>
		/// SIRAP types currently supported (ROC adapted only)
		/// </summary>
		private enum SirapType { Ola, Roc, Raw, Oe2010 }
			
		private ComboBox2<string> ipAddress;
		private TextBoxInteger port;
		private Button startStop;
		private LogWindow log;
		
		/// <summary>
		/// Indicates whether Start command was executed, and thus collection of data running.
		/// </summary>
		private volatile bool running;
		/// <summary>
		/// Complete messages, one per TCP connection, filled by the listener thread and emptied by
		/// the UI thread under a lock on the queue itself.
		/// </summary>
		private Queue<byte[]> dataRead = new Queue<byte[]>();
		/// <summary>
		/// Errors raised on the listener thread, kept for the UI thread to log in DoCheckForData.
		/// </summary>
		private Queue<Exception> exceptions = new Queue<Exception>();
		
		private TcpListener listener;
		private HardwareReader reader;
		
		/// <summary>
		/// The reader is only used to turn Raw and ROC payload bytes into PunchData.
		/// </summary>
		public SirapListenerViewBase(T application, View parentView)
			: base(application, parentView)
		{
			// We only need a reader which can process bytes and extract punch data. Passing dummy values here.
			reader = new HardwareReader(SiacStatusPunches.All, false);
		}
		
		protected override void DelayedBuild()
		{
			ipAddress = new ComboBox2<string>(this);
			ipAddress.Label = "Local IP Address";
			ipAddress.BlankMode = ComboBoxBlankMode.None;
			port = new TextBoxInteger(this);
			port.Label = "Local Port Number";
			startStop = new Button(this);
			startStop.ClickDelegate = new Button.ButtonClickDelegate(StartStop);
			log = new LogWindow(this, false);
		}
		
		protected override void OpenView(bool closingChildView)
		{
			base.OpenView(closingChildView);
			ClearView();
			RefreshIPAddresses();
			// Each opening resets state: listening is marked stopped, queued data and errors are
			// dropped, and the port defaults to 10000.
			port.Value = 10000;
			
			running = false;
			dataRead.Clear();
			exceptions.Clear();
			AdjustControlsForRunning();
		}
		
		public override string GetName()
		{
			return "SIRAP Listener";
		}
		
		protected override string CloseViewQuestion
		{
			get
			{
				if (running)
					return "Stop collecting data?";
				else
					return base.CloseViewQuestion;
			}
		}
		
		protected override void CloseView()
		{
			base.CloseView();
			Stop();
		}
		
		private void RefreshIPAddresses()
		{
			List<string> ips = new List<string>();
			foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces()) {
				if (networkInterface.OperationalStatus == OperationalStatus.Up) {
					foreach (UnicastIPAddressInformation uniCastIpAddressInformarionItem in networkInterface.GetIPProperties().UnicastAddresses) {
						// Keeps IPv4 addresses only (four address bytes) and drops loopback.
						if (uniCastIpAddressInformarionItem.Address.GetAddressBytes().Length == 4 && uniCastIpAddressInformarionItem.Address.ToString() != "127.0.0.1")
						{
							ips.Add(uniCastIpAddressInformarionItem.Address.ToString());
						}
					}
				}
			}
			ipAddress.SetDataDirect(ips.ToArray());
			// A single candidate is preselected; otherwise the user must choose one.
			if (ips.Count == 1)
				ipAddress.Value = ips[0];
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
				// Listening runs on its own thread because AcceptTcpClient and Read block.
				Thread thread = new Thread(new ThreadStart(Listen));
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();
				running = true;
				AdjustControlsForRunning();
				PollForData();
			}
		}
		
		private void Stop()
		{
			running = false;
			if (listener != null) {
				try {
					// Closing the socket makes the blocked AcceptTcpClient in Listen fail with
					// SocketError.Interrupted, which ends its loop; errors from closing are
					// ignored.
					listener.Server.Close();
				} catch (Exception) {
				}
			}
			AdjustControlsForRunning();
		}
		
		private void AdjustControlsForRunning()
		{
			if (!Application.IsExiting()) {
				startStop.Label = this.running ? "Stop" : "Start";
				ipAddress.Enabled = !running;
				port.Enabled = !running;
			}
		}
		
		/// <summary>
		/// Starts screen timer to check for incoming data.
		/// </summary>
		private void PollForData()
		{
			TimerExec(ScreenRefreshMillis, new WinApplication.WorkerDelegate(DoCheckForData));
		}
		
		/// <summary>
		/// Screen timer calls this to check for incoming data.
		/// If found, it is rendered to the screen; while running, another screen timer is scheduled.
		/// </summary>
		private void DoCheckForData()
		{
			// Drained before the running check, so errors queued before Stop are still logged on
			// this tick.
			while (exceptions.Count > 0)
			{
				Application.LogException(exceptions.Dequeue());
			}

			if (this.running)
			{
				if (dataRead.Count > 0)
				{
					byte[] input;
					lock (dataRead)
						input = dataRead.Dequeue();
					PunchData punchData = null;
					try
					{
						punchData = ProcessInput(input);
					}
					catch (Exception ex)
					{
						Application.LogException(ex);
					}
					// Only ordinary punches reach the log and SavePunch; PunchData with any other
					// SiacStatusPunch value is dropped without notice.
					if (punchData != null && punchData.SiacStatusPunch == SiacStatusPunches.None)
					{
						log.LogMessage(punchData.ToString());
						SavePunch(punchData);
					}
				}

				// Rescheduling only while running forms the polling loop; after Stop the chain
				// ends at the next tick.
				PollForData();
			}
		}
		
		protected abstract void SavePunch(PunchData punchData);
		
		private PunchData ProcessInput(byte[] data)
		{
			// Byte 0 selects the protocol; with the enum's default numbering only 0 to 3 (Ola,
			// Roc, Raw, Oe2010) pass.
			if (data.Length == 0 || !Enum.IsDefined(typeof(SirapType), (int) data[0]))
				throw new ApplicationException("Unknown SIRAP type.");

			PunchData punchData = null;
			SirapType type = (SirapType) data[0];
			switch (type)
			{
				case SirapType.Roc:
					List<byte> rocAsRaw = new List<byte>();
					bool leadingZeroesCompleted = false;
					// Scans from the end down to byte 16, skipping trailing zero bytes and
					// collecting the rest, so after reversing it holds bytes 16 onward without
					// trailing zeros; bytes 16..19 = [5, 7, 0, 0] give [5, 7].
					for (int i=data.Length-1; i >= 16; i--)
					{
						if (data[i] != 0)
							leadingZeroesCompleted = true;
						if (leadingZeroesCompleted)
							rocAsRaw.Add(data[i]);
					}
					byte[] rocAsRawBytes = rocAsRaw.ToArray();
					Array.Reverse(rocAsRawBytes);
					if (rocAsRawBytes.Length > 0)
						punchData = ProcessData(rocAsRawBytes);
					break;
				case SirapType.Raw:
					punchData = ProcessData(data);
					break;
			}
			
			// In case protocol code is correct, but data not complete, we provide a simple fallback.
			if (punchData == null)
			{
				int index;
				// index shifts every field offset, so the message must be at least 15 + index
				// bytes long: 15 for OLA, 16 for ROC, 36 for OE2010.
				switch (type)
				{
					case SirapType.Ola:
						index = 0;
						break;
					case SirapType.Oe2010:
						index = 21;
						break;
					case SirapType.Roc:
						index = 1;
						break;
					default:
						// Raw data the reader could not turn into a punch ends here, since Raw has
						// no fixed offsets.
						throw new ApplicationException("Unknown SIRAP type.");
				}
				if (data.Length < 15 + index)
					throw new ApplicationException("Incomplete SIRAP data.");
				// ControlCode
				punchData = new PunchData();
				// Fields are little-endian: bytes 0x2A and 0x01 give control code 42 + 256 = 298;
				// the card number takes its three bytes in reverse order.
				punchData.ControlCode = data[1+index] + 256 * data[2+index];
				// CardNumber
				punchData.CardNumber = new CardNumber(data[5+index], data[4+index], data[3+index]);
				// PunchTime
				int ticks = data[11+index] + 256 * data[12+index] + 65536 * data[13+index] + 16777216 * data[14+index];
				// Ticks become milliseconds: ROC is unscaled, OE2010 is multiplied by 10 and OLA
				// by 100, so 1234 OLA ticks mean 123,400 ms.
				switch (type)
				{
					case SirapType.Ola:
						ticks *= 100;
						break;
					case SirapType.Oe2010:
						ticks *= 10;
						break;
				}
				// The decoded time of day is combined with today's date.
				punchData.PunchDateTime = new PunchDateTime(TimeSpan.FromMilliseconds(ticks), DateTime.Today);
			}

			return punchData;
		}

		private PunchData ProcessData(byte[] data)
		{
			reader.ProcessInput(data);
			// Only the next punch the reader yields is returned for this message.
			PunchData punchData = reader.GetNextPunch();
			return punchData;
		}
		
		private void Listen()
		{
			try
			{
				listener = new TcpListener(IPAddress.Parse(ipAddress.Value), port.Value.Value);
				listener.Start();
				byte[] data = new byte[256];
				while(true)
				{
					TcpClient tcpClient = listener.AcceptTcpClient();
					NetworkStream stream = tcpClient.GetStream();
					
					List<byte> dataStream = new List<byte>();
					int length;
					try
					{
						// Reads until the client closes its side (Read returns 0), so each
						// connection becomes one queued message of any length.
						while((length = stream.Read(data, 0, data.Length)) != 0)
						{
							for (int i = 0; i < length; i++)
							{
								dataStream.Add(data[i]);
							}
						}
					}
					catch (IOException)
					{
						// A broken connection discards what was read and goes back to accepting.
						tcpClient.Close();
						continue;
					}
					tcpClient.Close();
					lock (dataRead)
						dataRead.Enqueue(dataStream.ToArray());
				}
			}
			catch (Exception ex)
			{
				// Interrupted is the expected result of Stop closing the socket, so it is not
				// reported.
				if (!(ex is SocketException && (ex as SocketException).SocketErrorCode == SocketError.Interrupted))
					exceptions.Enqueue(ex);
			}
			finally
			{
				if (listener != null)
					listener.Stop();
			}
		}
	}
}
