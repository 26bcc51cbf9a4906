/*
 * Receives telemetry pushed over a WebSocket for one device and shows live collection figures; a
 * second view lists every telemetry device for the event. Start launches a BackgroundWorker that
 * connects through OpenSocket again and again, decoding each complete text message into a receipt.
 * Once a connection has succeeded in a run, the worker reconnects after failures. The worker never
 * touches controls: it puts errors, receipts and Stats snapshots into three queues, each guarded
 * by a lock on itself, and PollForData empties them on the view's side. The volatile running flag
 * is the only stop signal; clearing it cancels the socket within about one check interval and ends
 * the worker loop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Shown only when the cached device is a push device of the type given to the constructor and
    /// is not disabled; see CanShowView.
    /// </summary>
    public class TelemetryReceiverPushView : ViewPollForData<SiTiming, SiTimingDatabase, DataTableCacheGetTelemetryDevice>, IEventInProgressView
    {
        /// <summary>
        /// The receiver control holds the connect and log controls, the ini settings and the
        /// decoder that turns pushed bytes into receipts; this view passes it the device type that
        /// CanShowView filters on.
        /// </summary>
        public TelemetryReceiverPushView(SiTiming application, View parentView, TelemetryDevice.DeviceType deviceType) : base(application, parentView, false) =>
            telemetryDeviceReceiver = new TelemetryDeviceRecevierControl<DataTableCacheGetTelemetryDevice>(this, deviceType, true);

        protected override void DelayedBuild()
        {
            // The queues are created here, before OpenViewShowData enqueues the first Stats. They
            // are shared with the worker thread, so every access takes a lock on the queue itself.
            errorsTogLog = new Queue<string>();
            receiptsToLog = new Queue<TelemetryPacketProcessingResultWithCount>();
            statsToShow = new Queue<Stats>();

            telemetryDeviceReceiver.CreateConnectControls();

            deviceDescription = new DataLabel(this);
            deviceDescription.SetFont(Label.FontType.Default, System.Drawing.Color.Red);

            startStop = new Button(this);
            startStop.ClickDelegate = StartStop;
            lastSentPunch = new TextBoxText(this);
            lastSentPunch.Label = "Last Collection Time Punch";
            lastSentPunch.Required = false;
            // The figure boxes are disabled because they only display values that PollForData
            // copies in.
            lastSentPunch.Enabled = false;
            lastSentStatus = new TextBoxText(this);
            lastSentStatus.Label = "Last Collection Time Status";
            lastSentStatus.Required = false;
            lastSentStatus.Enabled = false;
            lastBattery = new TextBoxText(this);
            lastBattery.Label = "Last Battery";
            lastBattery.Required = false;
            lastBattery.Enabled = false;
            numPackets = new TextBoxInteger(this);
            numPackets.Label = "Num Punches";
            numPackets.Required = false;
            numPackets.Enabled = false;
            numErrors = new TextBoxInteger(this);
            numErrors.Label = "Num Errors";
            numErrors.Required = false;
            numErrors.Enabled = false;

            telemetryDeviceReceiver.CreateLogControls();
        }

        public override string GetName() => telemetryDeviceReceiver.GetName();

        protected override bool CanShowView()
        {
            var valid = base.CanShowView();

            var device = DataTableCacheGet.TelemetryDevice();

            if (!device.Push) valid = false;
            if (device.Type != telemetryDeviceReceiver.DeviceType) valid = false;
            if (device.Disabled) valid = false;

            return valid;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            telemetryDeviceReceiver.OpenViewShowData();

            // The status and battery boxes appear only for device types that report those records.
            lastSentStatus.Visible = TelemetryDevice.GetStatusRecords(telemetryDeviceReceiver.DeviceType);
            lastBattery.Visible = TelemetryDevice.GetBatteryInfo(telemetryDeviceReceiver.DeviceType);

            // Each time the view opens, running is reset to false and the button to Start.
            EnableControlsStartStop(false);

            // Queues an initial snapshot so the figures fill on the first poll, before any message
            // arrives.
            lock (statsToShow) statsToShow.Enqueue(new Stats(DataTableCacheGet.TelemetryDevice()));
        }

        protected override string CloseViewQuestion => this.running ? "Stop collecting data?" : base.CloseViewQuestion;

        protected override void CloseView()
        {
            base.CloseView();

            // Clearing the flag makes the worker cancel its socket within about
            // CheckForStoppedPauseMillis and then leave its loop.
            this.running = false;
        }

        private void StartStop()
        {
            // Stopping only clears running through EnableControlsStartStop; the worker sees the
            // flag, cancels the socket and finishes on its own.
            if (running)
            {
                EnableControlsStartStop(false);
                return;
            }

            if (!ValidateView()) return;

            // The body runs only if the start questions are accepted.
            Application.MultipleQuestions(telemetryDeviceReceiver.StartQuestions(), () =>
            {
                telemetryDeviceReceiver.WriteToIni();
                EnableControlsStartStop(true);
                // Until a connect succeeds in this run, any failure stops the run instead of
                // retrying, so a connection that cannot be made is reported once.
                exceptionShouldReconnect = false;

                Exception exceptionStopping = null;

                var worker = new BackgroundWorker();
                worker.DoWork += (sender, e) =>
                {
                    // Each pass is one connection: refresh the cache, check the device, run
                    // OpenSocket until it ends, then decide whether to go round again.
                    do
                    {
                        Exception exception = null;

                        DataTableCacheRefresh();
                        // A device that becomes disabled while running stops the run with this
                        // error and is never retried.
                        if (DataTableCacheGet.TelemetryDevice().Disabled)
                        {
                            exception = new InvalidOperationException("This device has now been flagged as disabled!");
                            exceptionShouldReconnect = false;
                        }
                        else
                        {
                            try
                            {
                                var cancelSource = new CancellationTokenSource();
                                var task = OpenSocket(cancelSource);
                                var taskAwaiter = task.GetAwaiter();
                                // The worker thread blocks here, waking every 100 ms. Once running
                                // is false it cancels the token, which ends a pending ConnectAsync
                                // or ReceiveAsync.
                                do
                                {
                                    Thread.Sleep(CheckForStoppedPauseMillis);
                                    if (!running)
                                        cancelSource.Cancel();
                                } while (!taskAwaiter.IsCompleted);
                                // A cancelled task ends as Canceled, not Faulted, so a requested
                                // stop records no exception; a fault yields the AggregateException
                                // that wraps the error.
                                if (task.IsFaulted)
                                    exception = task.Exception;
                            }
                            catch (Exception e2)
                            {
                                exception = e2;
                            }
                        }

                        // A pass with no exception, such as one ended by a remote close, loops
                        // straight into a new connection while running holds.
                        if (exception != null)
                        {
                            // Once any connect in this run has succeeded the flag stays true, so
                            // later failures are logged, queued for display and retried after 2000
                            // ms; before that, the first failure ends the loop.
                            if (!exceptionShouldReconnect)
                            {
                                exceptionStopping = exception;
                            }
                            else
                            {
                                Application.LogExceptionNonVocal(exception);
                                lock (this.errorsTogLog) this.errorsTogLog.Enqueue("Local Exception: " + Application.ExceptionMessage(exception));
                                Thread.Sleep(WaitForReconnectPauseMillis);
                            }
                        }
                    } while (running && exceptionStopping == null);
                };
                worker.RunWorkerCompleted +=
                    (sender, e) =>
                    {
                        // BackgroundWorker raises this on the synchronization context captured by
                        // RunWorkerAsync, so resetting the controls and reporting the error happen
                        // there.
                        if (exceptionStopping != null)
                        {
                            EnableControlsStartStop(false);
                            Application.LogException(exceptionStopping);
                        }
                    };
                worker.RunWorkerAsync();
            });
        }

        private void EnableControlsStartStop(bool nowRunning)
        {
            this.running = nowRunning;
            telemetryDeviceReceiver.EnableControlsStartStop(nowRunning);
            startStop.Text = nowRunning ? "Stop" : "Start";
            startStop.SetImage(nowRunning ? "Stop.gif" : "Start.gif");
        }

        private async Task OpenSocket(CancellationTokenSource cancelSource)
        {
            // The push information supplies the URL to connect to and the DataReceived decoder
            // used for each message.
            var pushInformation = telemetryDeviceReceiver.Push(
                new TelemetryReceipt.TelemetryDeviceDecoderBase.GetDevice(DataTableCacheGet.TelemetryDevice));
            var socket = new System.Net.WebSockets.ClientWebSocket();
            await socket.ConnectAsync(new Uri(pushInformation.Url), cancelSource.Token);
            // Set only after the connect succeeds; from here on, failures in this run lead to
            // reconnection.
            this.exceptionShouldReconnect = true;

            // Frames are read 1024 bytes at a time and gathered in message until EndOfMessage, so
            // a 3000-byte message takes at least three receives.
            var receiveBuffer = new ArraySegment<byte>(new byte[1024]);
            var message = new List<byte>();
            while (this.running && socket.State == WebSocketState.Open)
            {
                WebSocketReceiveResult result = await socket.ReceiveAsync(receiveBuffer, cancelSource.Token);
                // Copies from index 0 because the segment spans the whole array.
                for (int i = 0; i < result.Count; i++)
                    message.Add(receiveBuffer.Array[i]);
                if (result.EndOfMessage)
                {
                    switch (result.MessageType)
                    {
                        case WebSocketMessageType.Text:
                            // Each complete text message is decoded into a receipt, and a fresh
                            // Stats snapshot is taken so the counters include it.
                            var receipt = pushInformation.DataReceived(message.ToArray());
                            lock (this.receiptsToLog) this.receiptsToLog.Enqueue(receipt);
                            var newStats = new Stats(DataTableCacheGet.TelemetryDevice());
                            lock (this.statsToShow) this.statsToShow.Enqueue(newStats);
                            break;

                        case WebSocketMessageType.Binary:
                            lock (this.errorsTogLog) this.errorsTogLog.Enqueue("Received unexpected binary message: " + CommonFunctions.BytesToString(message.ToArray()));
                            break;

                        case WebSocketMessageType.Close:
                            // Completes the close handshake with no token so a stop request cannot
                            // cut it short; the socket then leaves the Open state and the loop
                            // ends.
                            await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                            lock (this.errorsTogLog) this.errorsTogLog.Enqueue("Remote Close: " + result.CloseStatusDescription);
                            break;
                    }

                    // Cleared after every complete message of any type so the next one starts
                    // empty.
                    message.Clear();
                }
            }
        }

        protected override void PollForData()
        {
            // Errors and receipts are passed on in arrival order, each queue under its own lock.
            lock (errorsTogLog)
                while (errorsTogLog.Count > 0)
                    telemetryDeviceReceiver.LogError(errorsTogLog.Dequeue());

            lock (receiptsToLog)
                while (receiptsToLog.Count > 0)
                    telemetryDeviceReceiver.LogReceipt(receiptsToLog.Dequeue());

            // The lock is held only to dequeue, so updating controls never blocks the worker; when
            // several snapshots wait, each is applied in turn and the newest wins.
            while (true)
            {
                Stats stats;
                lock (statsToShow)
                {
                    if (statsToShow.Count == 0) break;
                    stats = statsToShow.Dequeue();
                }
                deviceDescription.Text = stats.DeviceDescription;
                lastSentPunch.Value = stats.LastSentPunch;
                lastSentStatus.Value = stats.LastSentStatus;
                lastBattery.Value = stats.BatteryInfo;
                numPackets.Value = stats.NumPackets;
                numErrors.Value = stats.NumErrors;
                // The error count is hidden while it is zero.
                numErrors.Visible = numErrors.Value.Value != 0;
            }
        }

        /// <summary>
        /// 100 ms between stop checks; 2000 ms before reconnecting after a logged failure.
        /// </summary>
        private const int CheckForStoppedPauseMillis = 100;
        private const int WaitForReconnectPauseMillis = 2000;

        /// <summary>
        /// Both flags are written and read by the view and worker threads, hence volatile.
        /// </summary>
        private volatile bool running;
        private volatile bool exceptionShouldReconnect;

        private Queue<string> errorsTogLog;
        private Queue<TelemetryPacketProcessingResultWithCount> receiptsToLog;
        private Queue<Stats> statsToShow;

        /// <summary>
        /// Snapshot of the device's figures, read from the device record when built, so PollForData
        /// only copies strings and numbers into controls.
        /// </summary>
        private class Stats
        {
            public Stats(TelemetryDevice device)
            {
                this.DeviceDescription = device.RecordRepresentation;

                var info = TelemetryReceipt.GetReceiptInfo(device);
                this.LastSentPunch = info.LastSentPunch;
                this.LastSentStatus = info.LastSentStatus;
                this.BatteryInfo = info.BatteryInfo;

                this.NumPackets = TelemetryReceipt.ReceiptCount(device, false, false);
                this.NumErrors = TelemetryReceipt.ReceiptCount(device, false, true);
            }

            public string DeviceDescription { get; private set; }
            public string LastSentPunch { get; private set; }
            public string LastSentStatus { get; private set; }
            public string BatteryInfo { get; private set; }
            public int NumPackets { get; private set; }
            public int NumErrors { get; private set; }
        }

        private TelemetryDeviceRecevierControl<DataTableCacheGetTelemetryDevice> telemetryDeviceReceiver;

        private DataLabel deviceDescription;
        private Button startStop;
        private TextBoxText lastSentPunch;
        private TextBoxText lastSentStatus;
        private TextBoxText lastBattery;
        private TextBoxInteger numPackets;
        private TextBoxInteger numErrors;
    }

    /// <summary>
    /// Lists every telemetry device for the current event in a grid that an AutoRefreshController
    /// refreshes.
    /// </summary>
    public class TelemetryDeviceStatusView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        public TelemetryDeviceStatusView(SiTiming application, View parentView) : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            refreshController = new AutoRefreshController(this, false, false);
            refreshController.SetRange(30, 2, 120, 2);
            refreshController.Refresh = RefreshGrid;

            devices = new TelemetryDeviceStatusGrid(this, false);
        }

        public override string GetName() => "Telemetry Device Status";

        protected override bool CanShowView()
        {
            var valid = base.CanShowView();

            var types = new List<TelemetryDevice.DeviceType>();
            var numPushing = 0;
            var numNotPushing = 0;
            foreach (TelemetryDevice device in TelemetryDevice.GetForEvent(DataTableCacheGet.Event))
            {
                if (!types.Contains(device.Type)) types.Add(device.Type);
                if (device.Push)
                    numPushing++;
                else
                    numNotPushing++;
            }
            // Hidden only when fewer than two devices push, all devices share one type (or there
            // are none), and they are not a mix of pushing and non-pushing. One type with one
            // pushing and one non-pushing device gives 1 and 1, so the view shows; two non-pushing
            // devices of one type hide it.
            if (numPushing < 2 && types.Count < 2 &&
                (numPushing == 0 || numNotPushing == 0))
                valid = false;

            return valid;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // Fills the grid at once rather than waiting for the first timer refresh.
            this.RefreshGrid(false);
        }

        private bool RefreshGrid(bool fromTimer)
        {
            devices.ShowData(TelemetryDevice.GetForEvent(DataTableCacheGet.Event));
            return false;
        }

        private AutoRefreshController refreshController;
        private TelemetryDeviceStatusGrid devices;
    }
}
