/*
 * Talks to a card-reading station over a byte link as a chain of request and reply. A public
 * method sets currentTask and calls ExecuteTask, which sends a framed command with a CRC through
 * the output delegate. The caller gathers bytes until InputFinished is true and passes the frame
 * to ProcessInput, which strips start-up bytes, resolves DLE escapes and dispatches on the command
 * byte. Each Receive handler updates the shared fields and usually sends the next command. Tasks
 * other than WaitForRadio first settle master or slave mode, and many then read the configuration
 * that later decoding needs. Results are polled through TaskCompleted, the Get methods and
 * GetNextError.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiReader;
using System;
using System.Collections.Generic;
using System.Text;

namespace GaldaVio.Base {
    /// <summary>
    /// All state lives in one instance and every reply is handled against currentTask, so a reader
    /// runs one task at a time. Starting a task wipes the results of the previous one.
    /// </summary>
    public sealed class HardwareReader {
        /// <summary>
        /// The byte sent to set the speed: 0 is 4800 baud (serial), 1 is 38400 baud (USB). The
        /// callers also name them by their speeds; each speed's own name stands where the
        /// runtime's search of the sorted names lands, so that ToString gives it.
        /// </summary>
        public enum BaudRate { Rate_4800 = Serial, Baud4800 = Serial, StandardSpeed = Serial, LowSpeed = Serial,
            Serial = 0, Slow = Serial,
            Rate_38400 = USB, USB = 1, Baud38400 = USB, HighSpeed = USB };
        /// <summary>
        /// Receives each complete outgoing frame from SendCommand, or the lone ACK byte from
        /// RequestAcknowledgeTraditional, to be written to the station.
        /// </summary>
        public delegate void SendOutputToHardwareDelegate(byte[] data);
        /// <summary>
        /// Asked before a SIAC download whether to have the station measure the card's battery
        /// first (the battery level write); false reads the card straight away.
        /// </summary>
        public delegate bool ShouldReadSiacVoltageDelegate();
        /// <summary>
        /// One queued problem. EndedTask is true where the code treats the error as ending the
        /// current task (CRC, framing, protocol mode) and false for per-record or per-card problems
        /// such as a bad sub-second value or an unclear card.
        /// </summary>
        public class HardwareError {
            private Exception exception;
            private string message;
            private bool endedTask;

            public HardwareError(Exception exception, bool endedTask) {
                this.exception = exception;
                this.endedTask = endedTask;
            }

            /// <summary>
            /// A message-only error passes a null exception, and MessageToShow then prints just the
            /// message.
            /// </summary>
            public HardwareError(string message, bool endedTask, Exception exception = null) : this(exception, endedTask) {
                this.message = message;
            }

            public Exception Exception {
                get { return exception; }
            }

            public bool EndedTask {
                get { return endedTask; }
            }

            /// <summary>
            /// Joins the message and the application's text for the exception, with a line break
            /// only when both are present. With neither it returns an empty string.
            /// </summary>
            public string MessageToShow(Application application) {
                StringBuilder sb = new StringBuilder();
                if (!string.IsNullOrEmpty(message)) {
                    sb.Append(message);
                    if (exception != null) {
                        sb.AppendLine();
                    }
                }
                if (exception != null) {
                    sb.Append(application.ExceptionMessage(exception));
                }
                return sb.ToString();
            }
        }

        private delegate bool HardwareReturnedDelegate();
        /// <summary>
        /// The task decides how each reply is handled. WaitForRadio is set only by the listening
        /// constructor and skips the master/slave handshake.
        /// </summary>
        private enum Task { CheckHardwarePresent, WaitForDownload, WaitForCardNumber, WaitForAutosend, WaitForRadio, ReadPunchDataBackup, ReadDownloadDataBackup, SetTime, GetTime, GetStationConfiguration, ClearBackup, TurnOff, SetStationConfiguration, SetSpeed, PollDongle }
        /// <summary>
        /// Decoded by ReadCurrentFeedback from block 3 byte 76 and sent as the first payload byte
        /// by RequestSiacSetup.
        /// </summary>
        private enum SiacFeedback : int { NoFeedback, Short, Default, Long, OpticalFlashingOnly }

        /// <summary>
        /// Each value is sent as the function byte of the 0xea command.
        /// siacMasterStationFunctionRequested keeps the last one so the reply can be routed.
        /// </summary>
        enum SiacMasterStationFunction : int { BatteryLevelWrite = 5, SiacOff = 6, SiacOn = 7 }

        /// <summary>
        /// STX and ETX open and close every frame. ACK, NAK and DLE are single control bytes: a
        /// reply ending in NAK reports a read error, and DLE escapes the byte after it in delimited
        /// frames.
        /// </summary>
        public const int STX = 2;
        public const int ETX = 3;
        private const int ACK = 6;
        private const int NAK = 21;
        private const int DLE = 16;

        /// <summary>
        /// Set when whoever supplies the input has already removed DLE escapes, so ProcessInput
        /// must not resolve them a second time.
        /// </summary>
        private bool dleAlreadyStripped;

        private SendOutputToHardwareDelegate sendOutputToHardwareDelegate;

        /// <summary>
        /// currentTask and currentTaskIsSlave are set together in ExecuteTask(Task, bool) and read
        /// by the Receive handlers to pick the next step.
        /// </summary>
        private Task currentTask;
        private bool currentTaskIsSlave;
        private bool acknowledgeImmediate;
        /// <summary>
        /// These hold the options of the last WaitForDownload or WaitForCardNumber call. They stay
        /// set until the next such call.
        /// </summary>
        private bool waitForDownloadSwitchOffSiac;
        private ShouldReadSiacVoltageDelegate waitForDownloadShouldReadSiacVoltage;
        private CardBatteryLevel.BatteryStatus? waitForCardNumberMinBatteryStatus;
        private bool waitForCardNumberClearCard;
        private bool waitForCardNumberSwitchOnSiac;
        private bool waitForCardNumberCheckClear;
        /// <summary>
        /// Null means the mode is unknown, which forces a master/slave command before the next
        /// task. Otherwise it is the mode the station last confirmed.
        /// </summary>
        private bool? masterStationConnectedToSlave;

        /// <summary>
        /// The exact frame last built by SendCommand, resent unchanged by RetryLastCommand.
        /// </summary>
        private byte[] lastCommandSent;

        /// <summary>
        /// Added only to the time sent by SetTime, never to the time written into configuration
        /// payloads.
        /// </summary>
        private TimeSpan setTimeOffset = TimeSpan.Zero;

        #region Retrieved Data

        /// <summary>
        /// The Receive handlers queue errors instead of throwing them. GetNextError drains them in
        /// arrival order.
        /// </summary>
        private Queue<HardwareError> errors = new Queue<HardwareError>();

        /// <summary>
        /// The type and punch of the card being read live: set on insertion, stamped with the
        /// station time, and then either queued by WaitForCardNumberFinalise or added as the last
        /// punch of a download. Null means no card is in progress.
        /// </summary>
        private CardType rdoCardTypeTemp;
        private PunchData rdoPunchTemp;

        /// <summary>
        /// Blocks of the card download in progress, or null when there is none. The finalisers
        /// clear it, and that is how the block-read loops know to stop asking.
        /// </summary>
        private DownloadTemp downloadTemp;

        private ConfigBase stationConfig;
        /// <summary>
        /// Payloads for the 0x82 write, built from stationConfigToSet and the station's own
        /// configuration and sent one per acknowledged write.
        /// </summary>
        private Queue<byte[]> stationConfigToSetBytes = new Queue<byte[]>();
        private ConfigBase stationConfigToSet;

        private Queue<DownloadData> waitingDownloads = new Queue<DownloadData>();
        private Queue<PunchData> waitingPunches = new Queue<PunchData>();

        /// <summary>
        /// Set at the end of a backup read and handed out once by the Get methods.
        /// </summary>
        private PunchData[] backupPunchData;
        private DownloadData[] backupDownloadData;

        private StationTime timeInStation;
        /// <summary>
        /// lastTimeInStation survives ExecuteTask's reset of timeInStation, so GetLastTime still
        /// returns the latest reading.
        /// </summary>
        private StationTime lastTimeInStation;

        private BaudRate speedToSet;

        private SiacStatusPunches includeSiacStatusPunches;

        private PunchDateTime massStartTime;

        /// <summary>
        /// Progress of a backup read, from 0 to 100, computed in ReceiveBackupMemory.
        /// </summary>
        private int percentageComplete;

        private bool taskCompleted;

        /// <summary>
        /// The previous 128-byte backup record. It is used to skip an identical repeated block when
        /// the station is not in AutoSend.
        /// </summary>
        private byte[] lastDownloadDataBlock;

        /// <summary>
        /// The PC time taken right after a get-time request is sent. It is paired with the
        /// station's answer in StationTime.
        /// </summary>
        private DateTime pcTimeForGetTime;

        #endregion

        /// <summary>
        /// Builds a passive reader for punches arriving by radio. WaitForRadio sends nothing, so no
        /// output delegate is needed, and autosend punch frames queue in any task.
        /// </summary>
        public HardwareReader(SiacStatusPunches includeSiacStatusPunches = SiacStatusPunches.None, bool dleAlreadyStripped = false) {
            this.includeSiacStatusPunches = includeSiacStatusPunches;
            this.dleAlreadyStripped = dleAlreadyStripped;
            ExecuteTask(Task.WaitForRadio, false);
        }
        /// <summary>
        /// Builds a reader for a connected station. No task starts until a public method is called.
        /// </summary>
        public HardwareReader(SendOutputToHardwareDelegate sendOutputToHardwareDelegate) {
            this.sendOutputToHardwareDelegate = sendOutputToHardwareDelegate;
        }

        /// <summary>
        /// Drops the sub-second ticks and turns them into whole milliseconds by integer division.
        /// It passes those through TimeFunctions.RoundSubsecondsSameAsSqlServer and adds back the
        /// ticks it returns. For example, .4567 s is 4567000 ticks, so 456 ms go to the rounding.
        /// </summary>
        private DateTime TimeNow {
            get {
                DateTime timeNow = DateTime.Now;
                long ticksNow = timeNow.Ticks;
                long ticksInSecond = ticksNow % TimeSpan.TicksPerSecond;
                ticksNow -= ticksInSecond;
                ticksNow += TimeFunctions.RoundSubsecondsSameAsSqlServer((float)(ticksInSecond / 10000)).Ticks;
                return new DateTime(ticksNow);
            }
        }



        /// <summary>
        /// Also called by DownloadTemp through its reader reference.
        /// </summary>
        private void AddError(HardwareError error) {
            errors.Enqueue(error);
        }

        /// <summary>
        /// During a download, progress is the share of required card blocks received. A card-number
        /// wait always reports 0, and other tasks report backup-read progress, which ExecuteTask
        /// resets to 0.
        /// </summary>
        public int PercentageComplete {
            get {
                switch (currentTask) {
                    case Task.WaitForDownload:
                        return downloadTemp?.PercentageComplete ?? 0;
                    case Task.WaitForCardNumber:
                        return 0;
                    default:
                        return percentageComplete;
                }
            }
        }

        public bool TaskCompleted {
            get { return taskCompleted; }
        }

        /// <summary>
        /// Returns null when the queue is empty, so callers loop until null.
        /// </summary>
        public HardwareError GetNextError() {
            if (errors.Count == 0) {
                return null;
            } else {
                return errors.Dequeue();
            }
        }

        /// <summary>
        /// Because the mode is forgotten, ExecuteTask always sends the master/slave command first.
        /// TaskCompleted becomes true only when that reply arrives and ExecuteTask runs a second
        /// time.
        /// </summary>
        public void CheckHardwarePresent() {
            masterStationConnectedToSlave = null; //Forget previous state - receiver could have been turned off or unplugged and back on
            ExecuteTask(Task.CheckHardwarePresent, false);
        }

        /// <summary>
        /// After the handshake it only reads the configuration and then waits. Each card insertion
        /// starts its own chain of get-time and block requests.
        /// </summary>
        public void WaitForDownload(bool acknowledgeImmediate, bool switchOffSiac, ShouldReadSiacVoltageDelegate shouldReadSiacVoltage = null) {
            this.acknowledgeImmediate = acknowledgeImmediate;
            waitForDownloadSwitchOffSiac = switchOffSiac;
            waitForDownloadShouldReadSiacVoltage = shouldReadSiacVoltage;
            ExecuteTask(Task.WaitForDownload, false);
        }

        /// <summary>
        /// Downloads collect until they are dequeued here. This returns null when none remain, and
        /// the next task start clears any left over.
        /// </summary>
        public DownloadData GetNextDownload() {
            if (waitingDownloads.Count == 0) {
                return null;
            } else {
                return waitingDownloads.Dequeue();
            }
        }

        /// <summary>
        /// The flags choose optional steps after insertion: clear the card, check that it is empty,
        /// check a SIAC battery against minBatteryStatus, and switch the SIAC on. The punch is
        /// queued for GetNextPunch only when every chosen step passes.
        /// </summary>
        public void WaitForCardNumber(bool acknowledgeImmediate = true, CardBatteryLevel.BatteryStatus? minBatteryStatus = null, bool clearCard = false, bool switchOnSiac = false, bool checkClear = false) {
            this.acknowledgeImmediate = acknowledgeImmediate;
            waitForCardNumberMinBatteryStatus = minBatteryStatus;
            waitForCardNumberClearCard = clearCard;
            waitForCardNumberSwitchOnSiac = switchOnSiac;
            waitForCardNumberCheckClear = checkClear;
            ExecuteTask(Task.WaitForCardNumber, false);
        }

        /// <summary>
        /// The flags choose which SIAC status punches ProcessAutoSendExtended keeps.
        /// </summary>
        public void WaitForAutosend(SiacStatusPunches includeSiacStatusPunches = SiacStatusPunches.None) {
            this.includeSiacStatusPunches = includeSiacStatusPunches;
            ExecuteTask(Task.WaitForAutosend, false);
        }

        public PunchData GetNextPunch() {
            if (waitingPunches.Count == 0) {
                return null;
            } else {
                return waitingPunches.Dequeue();
            }
        }

        /// <summary>
        /// Reads punch records from backup memory. The results come from GetBackupPunchData once
        /// the read ends, and the records also stay in the punch queue.
        /// </summary>
        public void ReadPunchDataBackup(bool slave) {
            ExecuteTask(Task.ReadPunchDataBackup, slave);
        }

        /// <summary>
        /// Hands the array over once, and later calls return null until another read completes. An
        /// empty memory yields an empty array, not null.
        /// </summary>
        public PunchData[] GetBackupPunchData() {
            if (backupPunchData == null) {
                return null;
            } else {
                PunchData[] toReturn = backupPunchData;
                backupPunchData = null;
                return toReturn;
            }
        }

        public void ReadDownloadDataBackup(bool slave) {
            ExecuteTask(Task.ReadDownloadDataBackup, slave);
        }

        public DownloadData[] GetBackupDownloadData() {
            DownloadData[] toReturn = backupDownloadData;
            backupDownloadData = null;
            return toReturn;
        }

        public PunchDateTime MassStartTime {
            get { return massStartTime; }
        }

        /// <summary>
        /// The offset is stored before the task starts, so both the first attempt and
        /// RetryLastCommand apply it. The station's reply triggers a get-time request, and that
        /// answer completes the task.
        /// </summary>
        public void SetTime(bool slave, TimeSpan offset) {
            setTimeOffset = offset;
            ExecuteTask(Task.SetTime, slave);
        }

        public void GetTime(bool slave) {
            ExecuteTask(Task.GetTime, slave);
        }

        public StationTime TimeInStation {
            get { return timeInStation; }
        }

        public StationTime GetLastTime() {
            return lastTimeInStation;
        }

        public void GetStationConfiguration(bool slave) {
            ExecuteTask(Task.GetStationConfiguration, slave);
        }

        public ConfigBase StationConfiguration {
            get { return stationConfig; }
        }

        public void ClearBackup(bool slave) {
            ExecuteTask(Task.ClearBackup, slave);
        }

        public void TurnOff(bool slave) {
            ExecuteTask(Task.TurnOff, slave);
        }

        /// <summary>
        /// The station's current configuration is read first. The payloads are built only once it
        /// arrives, because they depend on its class and firmware.
        /// </summary>
        public void SetStationConfiguration(bool slave, ConfigBase stationConfigToSet) {
            stationConfigToSetBytes.Clear();
            this.stationConfigToSet = stationConfigToSet;
            ExecuteTask(Task.SetStationConfiguration, slave);
        }

        /// <summary>
        /// The byte sent is the BaudRate value itself, 0 or 1.
        /// </summary>
        public void SetStationSpeed(BaudRate speed) {
            speedToSet = speed;
            ExecuteTask(Task.SetSpeed, false);
        }

        /// <summary>
        /// Sends one next-punch request. TaskCompleted is set when an extended autosend frame comes
        /// back.
        /// </summary>
        public void PollDongleHandshakeMode() {
            ExecuteTask(Task.PollDongle, false);
        }

        /// <summary>
        /// A set-time command is rebuilt so the resent frame carries the current PC time rather
        /// than the time of the first attempt. Every other command is resent byte for byte.
        /// </summary>
        public void RetryLastCommand() {
            if (currentTask == Task.SetTime) {
                RequestSetTime();
            } else {
                sendOutputToHardwareDelegate.Invoke(lastCommandSent);
            }
        }

        /// <summary>
        /// Stores the task and mode for the handlers, then starts it.
        /// </summary>
        private void ExecuteTask(Task task, bool slave) {
            currentTask = task;
            currentTaskIsSlave = slave;

            ExecuteTask();
        }

        /// <summary>
        /// Runs twice for most tasks. The first run only sends the master/slave command;
        /// ReceiveMasterSlave then calls it again and it sends the task's own request. Both runs
        /// clear earlier results.
        /// </summary>
        private void ExecuteTask() {
            percentageComplete = 0;
            taskCompleted = false;

            //CLEAR ALL PREVIOUSLY RETURNED DATA
            stationConfig = null;
            waitingDownloads.Clear();
            waitingPunches.Clear();
            backupPunchData = null;
            backupDownloadData = null;
            timeInStation = null;
            massStartTime = null;
            downloadTemp = null;
            lastDownloadDataBlock = null;

            // Example: GetTime(true) on a reader whose mode is unknown sends the slave command
            // first. After its reply the mode matches and the get-time request goes out.
            // WaitForRadio never handshakes.
            if (currentTask != Task.WaitForRadio && (masterStationConnectedToSlave == null || masterStationConnectedToSlave.Value != currentTaskIsSlave)) {
                RequestMasterSlave(currentTaskIsSlave);
            } else {
                switch (currentTask) {
                    case Task.CheckHardwarePresent:
                        taskCompleted = true;
                        break;
                    case Task.WaitForDownload:
                    case Task.WaitForCardNumber:
                    case Task.WaitForAutosend:
                    case Task.ReadPunchDataBackup:
                    case Task.ReadDownloadDataBackup:
                    case Task.GetStationConfiguration:
                    case Task.SetStationConfiguration:
                        // These tasks need stationConfig (record sizes, firmware versions,
                        // AutoSend) before any decoding, so their first step is the configuration
                        // read. ReceiveStationConfiguration continues them.
                        RequestStationConfiguration();
                        break;
                    case Task.SetTime:
                        RequestSetTime();
                        break;
                    case Task.GetTime:
                        RequestGetTime();
                        break;
                    case Task.ClearBackup:
                        RequestClearBackup();
                        break;
                    case Task.TurnOff:
                        RequestTurnOff();
                        break;
                    case Task.SetSpeed:
                        RequestSetSpeed(speedToSet);
                        break;
                    case Task.PollDongle:
                        RequestNextPunch();
                        break;
                }
            }
        }

        /// <summary>
        /// Example: ff 00 02 02 f0 becomes 02 f0. Leading 0x00 and 0xff bytes are dropped, then a
        /// run of leading STX bytes is cut to one. STX bytes later in the frame are kept.
        /// </summary>
        private byte[] StripStartupBytes(byte[] input) {
            List<byte> newInput = new List<byte>(input);

            //First strip 0xff and 0x00 from the start of the input
            while (newInput.Count > 0 && (newInput[0] == 0x00 || newInput[0] == 0xff)) {
                newInput.RemoveAt(0);
            }

            //Now remove initial STX bytes
            while (newInput.Count >= 2 && newInput[0] == STX && newInput[1] == STX) {
                newInput.RemoveAt(0);
            }

            return newInput.ToArray();
        }

        /// <summary>
        /// A DLE is dropped and the byte after it is kept even if it is itself a DLE. So 10 10
        /// becomes a single 10, and 10 03 keeps a data byte 03 that would otherwise look like ETX.
        /// </summary>
        private byte[] ResolveDelimiters(byte[] input) {
            List<byte> output = new List<byte>();
            bool delimiter = false;
            foreach (byte b in StripStartupBytes(input)) {
                if (b == DLE && !delimiter) {
                    delimiter = true;
                } else {
                    output.Add(b);
                    delimiter = false;
                }
            }
            return output.ToArray();
        }

        /// <summary>
        /// Frames whose command byte is below 0x80, and those with 0xC4, are treated as
        /// DLE-escaped; all others carry a length byte. Fewer than two bytes counts as delimited,
        /// so InputFinished then waits for an ETX or NAK.
        /// </summary>
        private bool DelimitedCommand(byte[] input) {
            byte[] newInput = StripStartupBytes(input);

            bool toReturn;
            if (newInput.Length < 2) {
                toReturn = true;
            } else {
                toReturn = newInput[1] < 0x80;
                if (newInput[1] == 0xC4) {
                    toReturn = true;
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Call this on the bytes gathered so far. ProcessInput expects a frame for which it
        /// returned true.
        /// </summary>
        public bool InputFinished(byte[] input) {
            if (DelimitedCommand(input)) {
                return (LastByteEquals(ETX, input) || LastByteEquals(NAK, input));
            } else {
                byte[] newInput = StripStartupBytes(input);
                if (newInput.Length < 3) {
                    return false;
                } else {
                    // A length-prefixed frame is STX, command, length, data, two CRC bytes and
                    // ETX. A length byte of 3 therefore means 9 bytes in all.
                    return (newInput.Length == newInput[2] + 6);
                }
            }
        }

        /// <summary>
        /// In a delimited frame, a final ETX or NAK counts only when an even number of DLE bytes
        /// sits just before it. For example, ... 10 03 has one DLE, so the 03 is escaped data and
        /// the frame is not finished, while ... 10 10 03 ends it.
        /// </summary>
        private bool LastByteEquals(byte valueToEqual, byte[] input) {
            bool toReturn = false;
            if (input[input.Length - 1] == valueToEqual) {
                if (!DelimitedCommand(input)) {
                    toReturn = true;
                } else {
                    int numDLEsPass = 0;
                    for (int i = input.Length - 2; i >= 0 && input[i] == DLE; i--) {
                        numDLEsPass++;
                    }
                    toReturn = (numDLEsPass % 2 == 0);
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Returns a message only for a NAK reply; every other result lands in the queues, fields
        /// and error queue. A frame made only of start-up bytes returns null and does nothing.
        /// </summary>
        public string ProcessInput(byte[] input) {
            string toReturn;

            byte[] newInput = StripStartupBytes(input);

            if (newInput.Length == 0) {
                toReturn = null;
            } else if (LastByteEquals(NAK, input)) {
                toReturn = "GaldaVio read error (NAK)";
                if (currentTask == Task.WaitForDownload || currentTask == Task.WaitForCardNumber) {
                    toReturn += " - take the SI-Card out and try again.";
                }
            } else {
                toReturn = null;

                // Escapes are resolved after stripping, so the CRC checks in the handlers see
                // unescaped bytes.
                if (!dleAlreadyStripped && DelimitedCommand(input)) {
                    newInput = ResolveDelimiters(newInput);
                }

                // After resolving, index 0 must be STX and index 1 is the command byte that
                // selects the handler.
                if (newInput[0] != STX) {
                    AddError(new HardwareError("Communication error - input does not begin STX: " + CommonFunctions.BytesToString(newInput), true));
                } else {
                    switch (newInput[1]) {
                        // Replies to the two BS11 acknowledge commands need no handling.
                        case 0xf9: break;
                        case 0xfb: break;
                        //Legacy Commands
                        case 0x31:
                        case 0x46:
                        case 0x61:
                        case 0x66:
                        case 0x70:
                        case 0x73:
                        case 0x75:
                        case 0x76:
                        case 0x77:
                        case 0x78:
                        case 0xc4:
                            AddError(new HardwareError("Legacy command received - cannot process: " + CommonFunctions.BytesToString(newInput), true));
                            break;
                        case 0x53: ReceiveAutoSendLegacy(newInput); break;
                        case 0x54: ReceiveAutoSendLegacyTrigger(newInput); break;
                        case 0x80: ReceiveMemoryWrite(newInput); break;
                        case 0x81: ReceiveBackupMemory(newInput); break;
                        case 0x82: ReceiveSetStationConfiguration(newInput); break;
                        case 0x83: ReceiveStationConfiguration(newInput); break;
                        case 0x87: ReceiveMassStartTime(newInput); break;
                        case 0xb1: ReceiveCard5Data(newInput); break;
                        case 0xd3: ReceiveAutoSendExtended(newInput); break;
                        case 0xe0: ReceiveClearCard(newInput); break;
                        case 0xe1: ReceiveCard6Data(newInput); break;
                        case 0xe5: ReceiveCard5Inserted(newInput); break;
                        case 0xe6: ReceiveCard6Inserted(newInput); break;
                        case 0xe7: ReceiveCardRemoved(newInput); break;
                        case 0xe8: ReceiveCard8PlusInserted(newInput); break;
                        case 0xe9: ReceiveSiacSetup(newInput); break;
                        case 0xea: ReceiveSiacMasterStationFunction(newInput); break;
                        case 0xef: ReceiveCard8PlusData(newInput); break;
                        case 0xf0: ReceiveMasterSlave(newInput); break;
                        case 0xf5: ReceiveClearBackup(newInput); break;
                        case 0xf6: ReceiveSetTime(newInput); break;
                        case 0xf7: ReceiveGetTime(newInput); break;
                        case 0xf8: ReceiveTurnOff(newInput); break;
                        case 0xfe: ReceiveSetSpeed(newInput); break;
                        default:
                            AddError(new HardwareError("Unknown command received: 0x" + newInput[1].ToString("x"), true));
                            break;
                    }
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Reads the bytes as big-endian 16-bit words. The first word seeds the register, and each
        /// later word is shifted in bit by bit, with 0x8005 XORed in whenever the top bit carries
        /// out. Fewer than 2 bytes give 0, and exactly 2 give the bytes themselves: f7 00 gives
        /// 0xf700.
        /// </summary>
        private ushort CalcCRC(byte[] pucDat) {
            int nBufLen = pucDat.Length;
            short i;
            ushort wCrc, wCrc1, wCrc2;
            uint counter = 0;
            if (nBufLen < 2) { return 0; }
            wCrc1 = pucDat[counter++];
            wCrc1 = (ushort)((wCrc1 << 8) + pucDat[counter++]);
            if (nBufLen == 2) { return wCrc1; }
            // Runs nBufLen/2 rounds. For 5 bytes, round 2 takes bytes 2 and 3 and round 1 takes
            // byte 4 with a zero low byte. For 4 bytes, round 1 shifts in a zero word.
            for (i = (short)(nBufLen >> 1); i > 0; i--) {
                if (i > 1) {
                    wCrc2 = pucDat[counter++];
                    wCrc2 = (ushort)((wCrc2 << 8) + pucDat[counter++]);
                }
                else {
                    if ((nBufLen & 1) > 0) {
                        wCrc2 = pucDat[counter];
                        wCrc2 <<= 8;
                    }
                    else {
                        wCrc2 = 0;
                    }
                }
                for (wCrc = 0; wCrc < 16; wCrc++) {
                    if ((wCrc1 & 32768) > 0) {
                        wCrc1 <<= 1;
                        if ((wCrc2 & 32768) > 0) {
                            wCrc1++;
                        }
                        wCrc1 ^= 0x8005;
                    }
                    else {
                        wCrc1 <<= 1;
                        if ((wCrc2 & 32768) > 0) {
                            wCrc1++;
                        }
                    }
                    wCrc2 <<= 1;
                }
            }
            return wCrc1;
        }

        /// <summary>
        /// Removes ETX, the two CRC bytes, one leading 0xff and all leading STX bytes. What is left
        /// is the command, length and data, exactly what SendCommand fed to CalcCRC. A frame of
        /// three bytes or fewer fails. Every failure queues an error that ends the task and shows
        /// the frame in hex.
        /// </summary>
        private bool CheckCRC(byte[] input, bool isSend = false) {
            bool toReturn;
            if (input.Length <= 3) {
                toReturn = false;
            } else {
                List<byte> nonDLTypeInput = new List<byte>(input);
                nonDLTypeInput.RemoveAt(nonDLTypeInput.Count - 1); //ETX
                nonDLTypeInput.RemoveAt(nonDLTypeInput.Count - 1); //CRC LOW
                nonDLTypeInput.RemoveAt(nonDLTypeInput.Count - 1); //CRC HIGH

                if (nonDLTypeInput.Count > 0 && nonDLTypeInput[0] == 255) {
                    nonDLTypeInput.RemoveAt(0);
                }

                while (nonDLTypeInput.Count > 0 && nonDLTypeInput[0] == STX) {
                    nonDLTypeInput.RemoveAt(0);
                }

                ushort crcTransmitted = (ushort)(input[input.Length - 3] * 256 + input[input.Length - 2]);
                ushort crcCalc = CalcCRC(nonDLTypeInput.ToArray());

                toReturn = (crcCalc == crcTransmitted);
            }
            if (!toReturn) {
                StringBuilder sb = new StringBuilder();
                sb.Append("CRC failed");
                if (isSend) {
                    sb.Append(" on send");
                }
                if (currentTask == Task.WaitForDownload || currentTask == Task.WaitForCardNumber) {
                    sb.Append(" - try reading the SI-Card again");
                }
                sb.Append(": ");
                sb.Append(CommonFunctions.BytesToString(input));
                AddError(new HardwareError(sb.ToString(), true));
            }
            return toReturn;
        }

        /// <summary>
        /// High bytes up to 168 give null, since 168*256 = 43008 is within 12 hours, so these are
        /// normal times. Bytes 169 to 239 give "?", and 240 and above give the hex digit of the
        /// excess, so 0xF3 gives "3".
        /// </summary>
        private string ErrorCode(byte timeHigh) {
            int month = timeHigh * 256;
            string toReturn;
            if (month <= 43200) {
                toReturn = null;
            } else if (timeHigh < 240) {
                toReturn = "?";
            } else {
                toReturn = (timeHigh - 240).ToString("X"); //Error code: 0x01-0x0F
            }
            return toReturn;
        }

        /// <summary>
        /// Applies only to a BS789 station in SIAC mode with control code 123; otherwise it returns
        /// null and leaves the byte alone. The byte's low nibble becomes the voltage, and the byte
        /// is zeroed through ref so the punch gets no sub-second part. Firmware 623 or older first
        /// subtracts 0x30: for example, 0x3A becomes 0x0A, giving 2.8 V.
        /// </summary>
        private double? SiacVoltageFromBatteryTestPunch(ref byte millisByte) {
            double? siacVoltage = null;
            if (stationConfig is BS789Config) {
                BS789Config bsConfig = stationConfig as BS789Config;
                if (bsConfig.StationMode.StationMode == StationMode.Siac) {
                    if (bsConfig.ControlCode == 123) {
                        //Battery test
                        if (bsConfig.SoftwareVersion <= 623) {
                            millisByte -= 0x30;
                        }
                        siacVoltage = SiacVoltage((byte)(millisByte & 0b0000_1111));
                        millisByte = 0;
                    }
                }
            }
            return siacVoltage;
        }

        /// <summary>
        /// In 256ths, the byte becomes milliseconds before rounding, so 64 gives 250 ms. Otherwise
        /// it counts twentieths: 7 gives 0.35 s, and any value above 19 is reported without ending
        /// the task and treated as zero.
        /// </summary>
        private TimeSpan SubSecondValue(byte millis, bool millsAre256ths) {
            if (millsAre256ths) {
                return TimeFunctions.RoundSubsecondsSameAsSqlServer((1000 * (float)millis / (float)256));
            } else {
                if (millis > 19) {
                    AddError(new HardwareError("Invalid sub-second value on punch: " + millis.ToString(), false));
                    return TimeSpan.Zero;
                } else {
                    return TimeSpan.FromSeconds(millis * 0.05);
                }
            }
        }

        /// <summary>
        /// Seconds are high*256+low within one 12-hour half, with no half-day or day. A high byte
        /// above 168 gives null. Example: 0x8C, 0xA0 gives 35840+160 = 36000 s, which is 10:00:00.
        /// </summary>
        private PunchDateTime CreateTwelveHrPunchTime(byte timeHigh, byte timeLow, byte millis) {
            int second = timeHigh * 256 + timeLow;
            PunchDateTime toReturn;
            if (timeHigh * 256 > 43200) {
                toReturn = null;
            } else {
                toReturn = new PunchDateTime(new TimeSpan(0, 0, 0, second) + SubSecondValue(millis, true));
            }
            return toReturn;
        }

        /// <summary>
        /// tdByte packs three fields. Bit 0 is PM, which adds 12 hours, bits 1-3 are the day of
        /// week, and bits 4-5 are a week counter from 0 to 3. Example: 0b0010_0101 gives PM, day
        /// 4/2 = 2 (Tuesday) and week 2.
        /// </summary>
        private PunchDateTime CreateFourWeekPunchTime(byte tdByte, byte timeHigh, byte timeLow, byte millis, bool millsAre256ths) {
            int second = timeHigh * 256 + timeLow;
            PunchDateTime toReturn;
            if (timeHigh * 256 > 43200) {
                toReturn = null;
            } else {
                TimeSpan timeSpan = new TimeSpan(0, 0, 0, second) + SubSecondValue(millis, millsAre256ths);
                if ((tdByte & 0b0000_0001) > 0) {
                    timeSpan = timeSpan.Add(TimeSpan.FromHours(12));
                }
                toReturn = new PunchDateTime(timeSpan, (DayOfWeek)((tdByte & 0b0000_1110) / 2), (tdByte & 0b0011_0000) / 16);
            }
            return toReturn;
        }

        /// <summary>
        /// Year is (date1 &amp; yearFilter)/4 + 2000. Month joins the two low bits of date1 with
        /// the two top bits of date0, day is bits 1-5 of date0, and bit 0 is PM. Example: date1 low
        /// bits 01 and date0 0b1000_1010 give month 1*4+2 = 6 and day 5, AM. An impossible date is
        /// reported and gives null. Sub-seconds here are floored 256ths.
        /// </summary>
        private PunchDateTime CreateFullDatePunchTime(byte yearFilter, byte date1, byte date0, byte timeHigh, byte timeLow, byte millis) {
            int second = timeHigh * 256 + timeLow;
            PunchDateTime toReturn;
            if (timeHigh * 256 > 43200) {
                toReturn = null;
            } else {
                TimeSpan timeSpan = new TimeSpan(0, 0, 0, second, (int)Math.Floor(1000 * millis / (float)256));
                if ((date0 & 0b0000_0001) > 0) {
                    timeSpan = timeSpan.Add(new TimeSpan(12, 0, 0));
                }
                try {
                    DateTime dateTime = new DateTime((date1 & yearFilter) / 4 + 2000, (date1 % 4) * 4 + (date0 / 64), (date0 % 64) / 2);
                    toReturn = new PunchDateTime(timeSpan, dateTime);
                } catch (ArgumentOutOfRangeException ex) {
                    AddError(new HardwareError("Invalid date on punch.", false, ex));
                    toReturn = null;
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Values 0 to 15 map to 1.9 V plus 0.09 V per step, reaching 3.25 V at 15; 16 and above
        /// give 0. Example: 10 gives 2.8.
        /// </summary>
        public static double SiacVoltage(byte voltsByte) {
            double voltage = 0;
            if (voltsByte < 16) {
                voltage = 1.9 + (0.09 * voltsByte);
            }
            return voltage;
        }

        /// <summary>
        /// Byte 3 is the day of week times 2, plus 1 for PM. Bytes 4-5 are the seconds since
        /// midnight or noon. The clock form adds the offset and a seventh byte of milliseconds/4.
        /// Example: 14:30:15 is PM and 9015 s after noon, written as 35 and 55 (35*256 + 55).
        /// </summary>
        private byte[] TimeNowSetTimeFormat(bool forClock) {
            DateTime now = TimeNow;
            if (forClock) {
                now += setTimeOffset;
            }

            byte[] toReturn = new byte[forClock ? 7 : 6];
            toReturn[0] = (byte)(now.Year - 2000);
            toReturn[1] = (byte)now.Month;
            toReturn[2] = (byte)now.Day;
            int temp = now.Hour < 12 ? 0 : 1;
            temp += ((int)now.DayOfWeek * 2);
            toReturn[3] = (byte)temp;
            int noOfSeconds = now.Hour * 3600 + now.Minute * 60 + now.Second;
            if (now.Hour >= 12) {
                noOfSeconds -= 43200;
            }
            temp = noOfSeconds / 256;
            noOfSeconds -= (temp * 256);
            toReturn[4] = (byte)temp;
            toReturn[5] = (byte)(noOfSeconds);
            if (forClock) {
                toReturn[6] = (byte)(now.Millisecond / 4);
            }
            return toReturn;
        }

        /// <summary>
        /// Ignores the day-of-week bits. The seconds are decoded as high*256+low by BitConverter on
        /// little-endian hosts. The sub-second byte counts 4 ms, as TimeNowSetTimeFormat writes it.
        /// An invalid date returns default(DateTime) with no error.
        /// </summary>
        private DateTime CreateGetTimeFormat(byte year, byte month, byte day, byte dayOfWeekAmPm, byte timeHigh, byte timeLow, byte millis = 0) {
            DateTime toReturn = new DateTime();
            try {
                toReturn = new DateTime(2000 + year, month, day);
                if ((dayOfWeekAmPm & 0b0000_0001) > 0) {
                    toReturn += TimeSpan.FromHours(12);
                }
                toReturn += TimeSpan.FromSeconds(BitConverter.ToUInt16(new byte[] { timeLow, timeHigh }, 0));
                toReturn += TimeSpan.FromMilliseconds(millis * 4);
            } catch (Exception) {

            }
            return toReturn;
        }

        /// <summary>
        /// Runs when the current configuration arrives during a SetStationConfiguration task. It
        /// requires the new configuration to be the same class as the current one and otherwise
        /// throws out of ProcessInput. Payloads are queued in order and sent one per acknowledged
        /// write.
        /// </summary>
        private void ConvertStationConfigToSetToBytes() {
            if (stationConfigToSet.GetType() != stationConfig.GetType()) {
                throw new NotSupportedException("Cannot program the station with the configuration of a different station class!");
            } else if (stationConfigToSet is BS789Config) {
                BS789Config bs789ConfigToSet = stationConfigToSet as BS789Config;
                BS789Config bs789ConfigCurrent = stationConfig as BS789Config;
                //Master mode:
                byte[] masterModeData = new byte[] { 0x71, 0x00, 0x00, 0x00, 0x00, 0x16, 0x19, 0x13, 0x00, 0x03, 0x00, 0x00, 0x00, 0x78 };
                masterModeData[1] = bs789ConfigToSet.StationMode.ToByte();
                // Control codes above 255 go into the top two bits of byte 3. Code 300 gives 44 in
                // byte 2 and 55 + 1*64 = 119 in byte 3.
                masterModeData[2] = (byte)(bs789ConfigToSet.ControlCode % 256);
                masterModeData[3] = (byte)(55 + (bs789ConfigToSet.ControlCode / 256) * 64);
                int temp = 0;
                // Bit 0 is extended protocol and bit 1 is AutoSend, the same bits
                // ReceiveStationConfiguration reads from byte 122. Bit 2 is set only for
                // read-SI-cards mode without AutoSend.
                if (bs789ConfigToSet.ExtendedProtocol) {
                    temp |= 0b0000_0001;
                }
                if (bs789ConfigToSet.AutoSend) {
                    temp |= 0b0000_0010;
                }
                if (bs789ConfigToSet.StationMode.StationMode == StationMode.ReadSiCards && !bs789ConfigToSet.AutoSend) {
                    temp |= 0b0000_0100;
                }
                masterModeData[4] = (byte)temp;
                // The current PC time without the SetTime offset fills bytes 5-10.
                byte[] nowTime = TimeNowSetTimeFormat(false);
                for (int i = 0; i < 6; i++) {
                    masterModeData[i + 5] = nowTime[i];
                }
                // Working time is written as seconds plus 2 in three big-endian bytes, the inverse
                // of the minus 2 applied when it is read. 3600 s gives 0, 14, 18, because 3602 =
                // 14*256 + 18.
                long secs = (long)Math.Floor(bs789ConfigToSet.WorkingTime.TotalSeconds + 2);
                masterModeData[11] = (byte)(secs / 0x10000);
                secs %= 0x10000;
                masterModeData[12] = (byte)(secs / 0x100);
                masterModeData[13] = (byte)(secs % 0x100);
                stationConfigToSetBytes.Enqueue(masterModeData);
                //Station modes other than master modes:
                if (bs789ConfigCurrent.Is192Punches != bs789ConfigToSet.Is192Punches) {
                    byte[] modeData = new byte[2];
                    modeData[0] = 0x33;
                    if (bs789ConfigToSet.Is192Punches) {
                        modeData[1] = 0xff;
                    } else {
                        modeData[1] = 0xc1;
                    }
                    stationConfigToSetBytes.Enqueue(modeData);
                }
            } else if (stationConfigToSet is BS11Config) {
                BS11Config bs11ConfigToSet = stationConfigToSet as BS11Config;
                BS11Config bs11ConfigCurrent = stationConfig as BS11Config;
                //Master mode:
                byte[] masterModeData = new byte[] { 0x71, 0x00, 0xff, 0xff };
                masterModeData[1] = bs11ConfigToSet.StationMode.ToByte();
                masterModeData[2] = (byte)(bs11ConfigToSet.ControlCode % 256);
                masterModeData[3] = (byte)(55 + (bs11ConfigToSet.ControlCode / 256) * 64);
                stationConfigToSetBytes.Enqueue(masterModeData);
                byte[] nowTime = new byte[7];
                nowTime[0] = 0x75;
                byte[] nowBytes = TimeNowSetTimeFormat(false);
                for (int i = 0; i < 6; i++) {
                    nowTime[i + 1] = nowBytes[i];
                }
                stationConfigToSetBytes.Enqueue(nowTime);
                byte[] workingTime = new byte[3];
                workingTime[0] = 0x7e;
                // Minutes are truncated. Firmware below 700 stores them high byte first and later
                // firmware low byte first, matching how ReceiveStationConfiguration reads them.
                long mins = (long)Math.Floor(bs11ConfigToSet.WorkingTime.TotalMinutes);
                if (bs11ConfigCurrent.SoftwareVersion < 700) {
                    workingTime[1] = (byte)(mins / 0x100);
                    workingTime[2] = (byte)(mins % 0x100);
                } else {
                    workingTime[1] = (byte)(mins % 0x100);
                    workingTime[2] = (byte)(mins / 0x100);
                }
                stationConfigToSetBytes.Enqueue(workingTime);
            } else if (stationConfigToSet is DongleConfig) {
                // A dongle gets a single payload holding its AutoSend and extended-protocol flags
                // as 0 or 1.
                DongleConfig dongleConfigToSet = stationConfigToSet as DongleConfig;
                byte[] b = new byte[3];
                b[0] = 0x3e;
                b[1] = (byte)(dongleConfigToSet.AutoSend ? 1 : 0);
                b[2] = (byte)(dongleConfigToSet.ExtendedProtocol ? 1 : 0);
                stationConfigToSetBytes.Enqueue(b);
            } else {
                throw new InvalidOperationException("Unknown device type to configure.");
            }
        }

        /// <summary>
        /// Reads battery and version fields from SIAC block 3. Voltage comes from byte 71, the
        /// versions from bytes 64-67 as major.minor, the battery date from bytes 60-62 (an invalid
        /// date is skipped) and the clear count from bytes 72-73. Any byte other than 0xaa at 85
        /// sets SiacLowBattery; nothing here clears it.
        /// </summary>
        private void UpdateRDOPunchForSiacBatteryInfo(PunchData rdoPunch, byte[] block3) {
            rdoPunch.SiacVoltage = SiacVoltage(block3[71]);
            if (block3[85] != 0xaa) {
                rdoPunch.SiacLowBattery = true;
            }
            rdoPunch.SiacHardwareVersion = block3[64].ToString() + "." + block3[65].ToString();
            rdoPunch.SiacSoftwareVersion = block3[66].ToString() + "." + block3[67].ToString();
            try {
                rdoPunch.SiacBatteryDate = new Date(2000 + block3[60], block3[61], block3[62]);
            } catch (Exception) {
                //No date
            }
            rdoPunch.SiacClearCount = block3[72] * 256 + block3[73];
        }

        /// <summary>
        /// Maps block 3 byte 76 to a feedback setting. Values not listed fall back to Default.
        /// </summary>
        private SiacFeedback ReadCurrentFeedback(byte[] block3) {
            switch (block3[76]) {
                case 0x00:
                    return SiacFeedback.NoFeedback;
                case 0x06:
                    return SiacFeedback.Short;
                case 0x18:
                    return SiacFeedback.Default;
                case 0x30:
                    return SiacFeedback.Long;
                case 0x20:
                    return SiacFeedback.OpticalFlashingOnly;
            }
            return SiacFeedback.Default;
        }

        /// <summary>
        /// Station fields are copied only once a configuration has been read. The serial number
        /// comes from any configuration; the control code and mode come only from a
        /// StationConfigBase.
        /// </summary>
        private PunchData CreateRdoPunch(int cardNumber) {
            PunchData rdoPunch = new PunchData();
            rdoPunch.CardNumber = cardNumber;
            if (stationConfig != null) {
                rdoPunch.SerialNumber = stationConfig.SerialNumber;
                StationConfigBase stationConfigBase = this.stationConfig as StationConfigBase;
                if (stationConfigBase != null) {
                    rdoPunch.ControlCode = stationConfigBase.ControlCode;
                    rdoPunch.PunchStationMode = stationConfigBase.StationMode.StationMode;
                }
            }
            return rdoPunch;
        }

        /// <summary>
        /// Used where no station time was read for the card, such as backup-memory records, so the
        /// punch carries the PC's time.
        /// </summary>
        private PunchData CreateRdoPunchBackupMemory(int cardNumber) {
            PunchData rdoPunch = CreateRdoPunch(cardNumber);
            DateTime now = TimeNow;
            rdoPunch.PunchDateTime = new PunchDateTime(now.TimeOfDay, now.Date);
            return rdoPunch;
        }

        /// <summary>
        /// Called when a new card's first block appears in backup memory while the previous card
        /// still lacks blocks. The previous card is finalised with what it has, and
        /// CreateDownloadData flags it incomplete. A failure becomes a non-fatal error.
        /// </summary>
        private void DealWithIncompleteDownload() {
            if (downloadTemp != null) {
                try {
                    switch (downloadTemp.CardType) {
                        case CardType.Card5:
                            FinaliseCard5Download();
                            break;
                        case CardType.Card6:
                        case CardType.Card6star:
                            FinaliseCard6Download();
                            break;
                        default:
                            FinaliseCard8PlusDownload();
                            break;
                    }
                } catch (Exception ex) {
                    AddError(new HardwareError("Failed to process incomplete download.", false, ex));
                }
            }
        }

        /// <summary>
        /// A Card 5 is a single 128-byte block, so it is finalised at once. Byte 23 holds the punch
        /// count plus one, and the card number comes from bytes 6, 4 and 5.
        /// </summary>
        private void ProcessCard5Data(byte[] data) {
            downloadTemp = new DownloadTemp(this, CardNumber.FromBytes(data[6], data[4], data[5]), CardType.Card5, data[23] - 1, stationConfig as BS789Config);
            downloadTemp.AddBlock(0, data);
            FinaliseCard5Download();
            rdoPunchTemp = null;
            downloadTemp = null;
        }

        /// <summary>
        /// Start, finish and check use the 12-hour format with no sub-seconds. A high byte of 238
        /// or more leaves that punch out.
        /// </summary>
        private void FinaliseCard5Download() {
            DownloadData toReturn = downloadTemp.CreateDownloadData();
            byte[] block0 = downloadTemp.GetBlock(0);
            if (block0[0x19] < 238)
                toReturn.AddPunch(new PunchData(downloadTemp.CardNumber, CreateTwelveHrPunchTime(block0[0x19], block0[0x1a], 0), StationMode.Check));
            if (block0[0x13] < 238)
                toReturn.AddPunch(new PunchData(downloadTemp.CardNumber, CreateTwelveHrPunchTime(block0[0x13], block0[0x14], 0), StationMode.Start));
            if (block0[0x15] < 238)
                toReturn.AddPunch(new PunchData(downloadTemp.CardNumber, CreateTwelveHrPunchTime(block0[0x15], block0[0x16], 0), StationMode.Finish));
            // A punch count of 0xfe skips the control punches. The first 30 punches are 3-byte
            // entries (code, time high, time low), with one byte skipped before each group of
            // five. Later punches store only a code, in those skipped bytes 16 apart.
            if (downloadTemp.PunchCount != 0xfe)
                for (int i = 0; i < downloadTemp.PunchCount; i++) {
                    if (i < 30) {
                        int offset = 0x21;
                        offset += i * 3;
                        // Example: punch 7 (i = 6) sits at 0x21 + 18 + 1 = 0x34, with its code at
                        // 0x34 and its time at 0x35-0x36. Punch 31 (i = 30) takes just the code at
                        // 0x20.
                        offset += i / 5;
                        toReturn.AddPunch(new PunchData(downloadTemp.CardNumber, CreateTwelveHrPunchTime(block0[offset + 1], block0[offset + 2], 0), block0[offset], StationMode.Control, i + 1));
                    } else {
                        int offset = 0x20 + (i - 30) * 16;
                        toReturn.AddPunch(new PunchData(downloadTemp.CardNumber, null, block0[offset], StationMode.Control, i + 1));
                    }
                }
            // The RDO punch carries the station-read time when the card was read live, and the PC
            // time otherwise.
            if (rdoPunchTemp != null) {
                toReturn.AddPunch(rdoPunchTemp);
            } else {
                toReturn.AddPunch(CreateRdoPunchBackupMemory(downloadTemp.CardNumber));
            }
            // The download is kept only in the listed tasks. In a card-number wait it becomes an
            // error, and in any other task it is dropped.
            switch (currentTask) {
                case Task.WaitForCardNumber:
                    AddError(new HardwareError("Cannot perform this task in AutoSend RDO!", true));
                    break;
                case Task.WaitForDownload:
                case Task.WaitForAutosend:
                case Task.WaitForRadio:
                case Task.ReadDownloadDataBackup:
                    waitingDownloads.Enqueue(toReturn);
                    break;
            }
        }

        /// <summary>
        /// Block 0 always starts a new download and replaces any unfinished one. Its card number
        /// comes from bytes 11-13 and its punch count from 0x12. A later block with no download in
        /// progress is reported, not stored.
        /// </summary>
        private void ProcessCard6Data(byte[] data, byte block) {
            if (block == 0) {
                int cardNumber = CardNumber.FromBytes(data[11], data[12], data[13]);
                CardType type = CardType.Card6;
                if (CardNumber.CardType(cardNumber).HasValue) {
                    if (CardNumber.CardType(cardNumber).Value == CardType.Card6star) {
                        type = CardType.Card6star;
                    }
                }
                downloadTemp = new DownloadTemp(this, cardNumber, type, data[0x12], stationConfig as BS789Config);
            }

            if (downloadTemp == null) {
                AddError(DownloadTemp.BlockError(CardType.Card6, block, false));
            } else {
                downloadTemp.AddBlock(block, data);
                if (downloadTemp.IsComplete) {
                    FinaliseCard6Download();
                }
            }
        }

        /// <summary>
        /// Builds the punch list from the blocks received, then adds the RDO punch and files the
        /// result as in FinaliseCard5Download.
        /// </summary>
        private void FinaliseCard6Download() {
            DownloadData toReturn = downloadTemp.CreateDownloadData();

            byte[] block0 = downloadTemp.GetBlock(0);

            // For start and finish, bit 7 of the td byte marks the next byte as a sub-second count
            // in 256ths with no control code. Otherwise that byte is the code's low part and bit 6
            // adds 256. Example: td 0x41 with code byte 10 gives code 266, PM.
            if (block0[0x16] < 238) {
                if ((block0[0x14] & (1 << 7)) > 0) {
                    toReturn.AddPunch(new PunchData(downloadTemp.CardNumber, CreateFourWeekPunchTime(block0[0x14], block0[0x16], block0[0x17], block0[0x15], true), StationMode.Finish));
                } else {
                    toReturn.AddPunch(new PunchData(downloadTemp.CardNumber, CreateFourWeekPunchTime(block0[0x14], block0[0x16], block0[0x17], 0, true), block0[0x15] + (((block0[0x14] & (1 << 6))) * 256 / 64), StationMode.Finish));
                }
            }

            if (block0[0x1a] < 238) {
                if ((block0[0x18] & (1 << 7)) > 0) {
                    toReturn.AddPunch(new PunchData(downloadTemp.CardNumber, CreateFourWeekPunchTime(block0[0x18], block0[0x1a], block0[0x1b], block0[0x19], true), StationMode.Start));
                } else {
                    toReturn.AddPunch(new PunchData(downloadTemp.CardNumber, CreateFourWeekPunchTime(block0[0x18], block0[0x1a], block0[0x1b], 0, true), block0[0x19] + (((block0[0x18] & (1 << 6))) * 256 / 64), StationMode.Start));
                }
            }

            // Check and clear take both top bits as code bits, so td 0xC0 adds 768.
            if (block0[0x1e] < 238) {
                toReturn.AddPunch(new PunchData(downloadTemp.CardNumber, CreateFourWeekPunchTime(block0[0x1c], block0[0x1e], block0[0x1f], 0, true), block0[0x1d] + ((block0[0x1c] & 0b1100_0000) * 256 / 64), StationMode.Check));
            }

            if (block0[0x22] < 238) {
                toReturn.AddPunch(new PunchData(downloadTemp.CardNumber, CreateFourWeekPunchTime(block0[0x20], block0[0x22], block0[0x23], block0[0x21], true), block0[0x21] + ((block0[0x20] & 0b1100_0000) * 256 / 64), StationMode.Clear));
            }

            // Blocks 6 and 7 hold punches 1-64 and blocks 2-5 hold punches 65-192. Each block has
            // 32 four-byte entries: td, code low, time high, time low. Example: block 7, entry 3
            // is punch 36.
            for (byte i = 0; i < 6; i++) {
                byte blockToProcess;
                if (i < 2) {
                    blockToProcess = (byte)(i + 6);
                } else {
                    blockToProcess = i;
                }
                // GotBlock only says the block was required. A required block that never arrived
                // is still null, hence the second check.
                if (downloadTemp.GotBlock(blockToProcess)) {
                    byte[] block = downloadTemp.GetBlock(blockToProcess);
                    if (block != null) {
                        for (int punch = 0; punch < 32; punch++) {
                            int punchNo = (32 * i) + punch + 1;
                            if (block[punch * 4 + 2] < 238 && punchNo <= downloadTemp.PunchCount) {
                                toReturn.AddPunch(new PunchData(downloadTemp.CardNumber, CreateFourWeekPunchTime(block[punch * 4], block[punch * 4 + 2], block[punch * 4 + 3], 0, true), block[punch * 4 + 1] + (((block[punch * 4]) & 0b1100_0000) * 256 / 64), StationMode.Control, punchNo));
                            }
                        }
                    }
                }
            }
            if (rdoPunchTemp != null) {
                toReturn.AddPunch(rdoPunchTemp);
            } else {
                toReturn.AddPunch(CreateRdoPunchBackupMemory(downloadTemp.CardNumber));
            }
            switch (currentTask) {
                case Task.WaitForCardNumber:
                    AddError(new HardwareError("Cannot perform this task in AutoSend RDO!", true));
                    break;
                case Task.WaitForDownload:
                case Task.WaitForAutosend:
                case Task.WaitForRadio:
                case Task.ReadDownloadDataBackup:
                    waitingDownloads.Enqueue(toReturn);
                    break;
            }
            downloadTemp = null;
            rdoPunchTemp = null;
        }

        /// <summary>
        /// Block 0 sets the card type from byte 24 and the punch count from byte 22. A tCard count
        /// is halved; its punch entries below are 8 bytes, twice the 4 used by the other types. An
        /// unknown type is reported and block 0 is not stored.
        /// </summary>
        private void ProcessCard8PlusData(byte[] data, byte block) {
            if (block == 0) {
                int cardNumber = CardNumber.FromBytes(data[25], data[26], data[27]);
                CardType? type = GetCard8PlusType(cardNumber, data[24]);
                if (!type.HasValue) {
                    AddError(new HardwareError("Unknown SI-Card type: " + data[24].ToString(), false));
                } else {

                    int punchCount = data[22];
                    if (type.Value == CardType.tCard) {
                        punchCount /= 2;
                    }
                    downloadTemp = new DownloadTemp(this, cardNumber, type.Value, punchCount, stationConfig as BS789Config);
                }
            } else if (downloadTemp == null) {
                AddError(DownloadTemp.BlockError(CardType.Card8, block, false));
            }

            if (downloadTemp != null) {
                downloadTemp.AddBlock(block, data);

                if (downloadTemp.IsComplete) {
                    FinaliseCard8PlusDownload();
                }
            }
        }

        /// <summary>
        /// Builds the punch list of a Card 8-series or SIAC download from block 0, block 1, block 3
        /// and blocks 4-7, then files it as the other finalisers do.
        /// </summary>
        private void FinaliseCard8PlusDownload() {
            DownloadData toReturn = downloadTemp.CreateDownloadData();

            byte[] block0 = downloadTemp.GetBlock(0);
            byte[] block1 = null;
            if (downloadTemp.GotBlock(1)) {
                block1 = downloadTemp.GetBlock(1);
            }
            byte[] block3 = null;
            if (downloadTemp.GotBlock(3)) {
                block3 = downloadTemp.GetBlock(3);
            }

            // After a live read, the RDO punch may already carry SIAC battery data from
            // ReceiveCard8PlusData. Only the PC-time fallback reads that data from block 3 here.
            PunchData rdoPunch = rdoPunchTemp;
            if (rdoPunch == null) {
                rdoPunch = CreateRdoPunchBackupMemory(downloadTemp.CardNumber);
                if (downloadTemp.CardType == CardType.Siac) {
                    if (block3 != null) {
                        UpdateRDOPunchForSiacBatteryInfo(rdoPunch, block3);
                    }
                }
            }
            // True only when the RDO punch's SiacVoltage is exactly zero. The beacon lookup for
            // blocks 4-7 is skipped in that case.
            bool timeFromPCIfZero = rdoPunch.SiacVoltage == 0;
            // Byte 66 of block 3 is the SIAC software major version, as
            // UpdateRDOPunchForSiacBatteryInfo shows. A value of 4 or more enables the beacon
            // fields in block 1 and the 2-byte entries from overall byte 176.
            bool useSiacSoftwareCounter = downloadTemp.CardType == CardType.Siac && block3 != null && block3[66] >= 4;

            // Clear and check sit at 0x08-0x0b. They are skipped for a tCard that has punches.
            if (block0[0x0a] < 238) {
                if (downloadTemp.CardType != CardType.tCard || downloadTemp.PunchCount == 0) {
                    PunchDateTime punchTime = CreateFourWeekPunchTime(block0[0x08], block0[0x0a], block0[0x0b], 0, true);
                    int code = block0[0x09] + ((block0[0x08] & 0b1100_0000) * 256 / 64);
                    PunchData punch0x80As0 = null;
                    if (block3 != null) {
                        // A reserve clear record at 0x38 in block 3 takes the clear's place. When
                        // it is absent, the one record yields both a Clear and a Check punch with
                        // the same time and code.
                        if (block3[0x3a] < 238) {
                            punch0x80As0 = new PunchData(downloadTemp.CardNumber, CreateFourWeekPunchTime(block3[0x38], block3[0x3a], block3[0x3b], 0, true), block3[0x39] + ((block3[0x38] & 0b1100_0000) * 256 / 64), StationMode.Clear);
                        }
                    }
                    if (punch0x80As0 == null) {
                        toReturn.AddPunch(new PunchData(downloadTemp.CardNumber, punchTime, code, StationMode.Clear));
                        toReturn.AddPunch(new PunchData(downloadTemp.CardNumber, punchTime, code, StationMode.Check));
                    } else {
                        toReturn.AddPunch(punch0x80As0);
                        // The check punch is added too unless it matches the reserve clear in code
                        // and in time, compared with PunchDateTime's ==.
                        if ((punch0x80As0.PunchDateTime == punchTime) && punch0x80As0.ControlCode == code) {
                            //Ignore - these are the same
                        } else {
                            toReturn.AddPunch(new PunchData(downloadTemp.CardNumber, punchTime, code, StationMode.Check));
                        }
                    }
                }
            }

            if (block0[0x0e] < 238) {
                PunchData punch;
                // As on Card 6, bit 7 marks a sub-second byte. With newer SIAC software, a beacon
                // mode byte at 0x24 in block 1 makes 0x25 supply the control code.
                if ((block0[0x0c] & (1 << 7)) > 0) {
                    punch = new PunchData(downloadTemp.CardNumber, CreateFourWeekPunchTime(block0[0x0c], block0[0x0e], block0[0x0f], block0[0x0d], true), StationMode.Start);
                    if (useSiacSoftwareCounter && new StationModeAndBeacon(block1[0x24]).IsBeacon) {
                        punch.ControlCode = block1[0x25];
                    }
                } else {
                    punch = new PunchData(downloadTemp.CardNumber, CreateFourWeekPunchTime(block0[0x0c], block0[0x0e], block0[0x0f], 0, true), block0[0x0d] + (((block0[0x0c] & (1 << 6))) * 256 / 64), StationMode.Start);
                }
                // A reserve start at 0x58 in block 3 is marked Reserve and added before the main
                // one, unless the two match in time and code.
                if (block3 != null) {
                    if (block3[0x5a] < 238) {
                        PunchData punch0x82As0;
                        if ((block3[0x58] & (1 << 7)) > 0) {
                            punch0x82As0 = new PunchData(downloadTemp.CardNumber, CreateFourWeekPunchTime(block3[0x58], block3[0x5a], block3[0x5b], block3[0x59], true), StationMode.Start);
                            if (useSiacSoftwareCounter && new StationModeAndBeacon(block1[0x26]).IsBeacon) {
                                punch0x82As0.ControlCode = block1[0x27];
                            }
                        } else {
                            punch0x82As0 = new PunchData(downloadTemp.CardNumber, CreateFourWeekPunchTime(block3[0x58], block3[0x5a], block3[0x5b], 0, true), block3[0x59] + (((block3[0x58] & (1 << 6))) * 256 / 64), StationMode.Start);
                        }
                        punch0x82As0.Reserve = true;
                        if ((punch0x82As0.PunchDateTime == punch.PunchDateTime) && (punch0x82As0.ControlCode == punch.ControlCode)) {
                            //Ignore - these are the same punch
                        } else {
                            toReturn.AddPunch(punch0x82As0);
                        }
                    }
                }
                toReturn.AddPunch(punch);
            }

            // Finish follows the start pattern: block 0 at 0x10, beacon bytes 0x28-0x29 in block
            // 1, and a reserve record at 0x5c in block 3.
            if (block0[0x12] < 238) {
                PunchData punch;
                if ((block0[0x10] & (1 << 7)) > 0) {
                    punch = new PunchData(downloadTemp.CardNumber, CreateFourWeekPunchTime(block0[0x10], block0[0x12], block0[0x13], block0[0x11], true), StationMode.Finish);
                    if (useSiacSoftwareCounter && new StationModeAndBeacon(block1[0x28]).IsBeacon) {
                        punch.ControlCode = block1[0x29];
                    }
                } else {
                    punch = new PunchData(downloadTemp.CardNumber, CreateFourWeekPunchTime(block0[0x10], block0[0x12], block0[0x13], 0, true), block0[0x11] + (((block0[0x10] & (1 << 6))) * 256 / 64), StationMode.Finish);
                }
                if (block3 != null) {
                    if (block3[0x5e] < 238) {
                        PunchData punch0x83As0;
                        if ((block3[0x5c] & (1 << 7)) > 0) {
                            punch0x83As0 = new PunchData(downloadTemp.CardNumber, CreateFourWeekPunchTime(block3[0x5c], block3[0x5e], block3[0x5f], block3[0x5d], true), StationMode.Finish);
                            if (useSiacSoftwareCounter && new StationModeAndBeacon(block1[0x2a]).IsBeacon) {
                                punch0x83As0.ControlCode = block1[0x2b];
                            }
                        } else {
                            punch0x83As0 = new PunchData(downloadTemp.CardNumber, CreateFourWeekPunchTime(block3[0x5c], block3[0x5e], block3[0x5f], 0, true), block3[0x5d] + (((block3[0x5c] & (1 << 6))) * 256 / 64), StationMode.Finish);
                        }
                        punch0x83As0.Reserve = true;
                        if ((punch0x83As0.PunchDateTime == punch.PunchDateTime) && (punch0x83As0.ControlCode == punch.ControlCode)) {
                            //Ignore - these are the same punch
                        } else {
                            toReturn.AddPunch(punch0x83As0);
                        }
                    }
                }
                toReturn.AddPunch(punch);
            }

            switch (downloadTemp.CardType) {
                case CardType.Card9:
                    // Card 9 keeps 18 four-byte punches from 0x38 to the end of block 0, since
                    // 0x38 + 18*4 = 0x80.
                    for (int cardPunchNo = 0; cardPunchNo < 18; cardPunchNo++) {
                        int punchNo = cardPunchNo + 1;
                        if (block0[0x38 + cardPunchNo * 4 + 2] < 238 && punchNo <= downloadTemp.PunchCount) {
                            toReturn.AddPunch(new PunchData(downloadTemp.CardNumber, CreateFourWeekPunchTime(block0[0x38 + cardPunchNo * 4], block0[0x38 + cardPunchNo * 4 + 2], block0[0x38 + cardPunchNo * 4 + 3], 0, true), block0[0x38 + cardPunchNo * 4 + 1] + (((block0[0x38 + cardPunchNo * 4]) & 0b1100_0000) * 256 / 64), StationMode.Control, punchNo));
                        }
                    }
                    break;
                case CardType.tCard:
                    // tCard entries are 8 bytes, and nine fit after 0x38. Byte 0 is the code,
                    // bytes 3-4 the date, 5-6 the time and 7 the sub-second. The last PunchData
                    // argument is byte1*1024 + byte2*4 + the top two bits of byte 3, which year
                    // filter 60 keeps out of the year.
                    for (int cardPunchNo = 0; cardPunchNo < 9; cardPunchNo++) {
                        int punchNo = cardPunchNo + 1;
                        if (block0[0x38 + cardPunchNo * 8 + 5] < 238 && punchNo <= downloadTemp.PunchCount) {
                            toReturn.AddPunch(new PunchData(downloadTemp.CardNumber, CreateFullDatePunchTime(60, block0[0x38 + cardPunchNo * 8 + 3], block0[0x38 + cardPunchNo * 8 + 4], block0[0x38 + cardPunchNo * 8 + 5], block0[0x38 + cardPunchNo * 8 + 6], block0[0x38 + cardPunchNo * 8 + 7]), block0[0x38 + cardPunchNo * 8], StationMode.Control, punchNo, block0[0x38 + cardPunchNo * 8 + 1] * 1024 + block0[0x38 + cardPunchNo * 8 + 2] * 4 + ((block0[0x38 + cardPunchNo * 8 + 3] & 0b1100_0000) / 64)));
                        }
                    }
                    break;
            }

            if (block1 != null) {
                switch (downloadTemp.CardType) {
                    case CardType.Card9:
                        // Card 9 entries in block 1 continue from punch 19, reaching punch 50.
                        for (int cardPunchNo = 0; cardPunchNo < 32; cardPunchNo++) {
                            int punchNo = cardPunchNo + 18 + 1;
                            if (block1[cardPunchNo * 4 + 2] < 238 && punchNo <= downloadTemp.PunchCount) {
                                toReturn.AddPunch(new PunchData(downloadTemp.CardNumber, CreateFourWeekPunchTime(block1[cardPunchNo * 4], block1[cardPunchNo * 4 + 2], block1[cardPunchNo * 4 + 3], 0, true), block1[cardPunchNo * 4 + 1] + (((block1[cardPunchNo * 4]) & 0b1100_0000) * 256 / 64), StationMode.Control, punchNo));
                            }
                        }
                        break;
                    case CardType.Card8:
                        // Card 8 entries 0 and 1 of block 1 hold no punches, so entry 2 is punch 1
                        // and entry 31 is punch 30.
                        for (int cardPunchNo = 2; cardPunchNo < 32; cardPunchNo++) {
                            int punchNo = cardPunchNo - 2 + 1;
                            if (block1[cardPunchNo * 4 + 2] < 238 && punchNo <= downloadTemp.PunchCount) {
                                toReturn.AddPunch(new PunchData(downloadTemp.CardNumber, CreateFourWeekPunchTime(block1[cardPunchNo * 4], block1[cardPunchNo * 4 + 2], block1[cardPunchNo * 4 + 3], 0, true), block1[cardPunchNo * 4 + 1] + (((block1[cardPunchNo * 4]) & 0b1100_0000) * 256 / 64), StationMode.Control, punchNo));
                            }
                        }
                        break;
                    case CardType.pCard:
                        // pCard punches start at entry 12, so entries 12-31 are punches 1-20.
                        for (int cardPunchNo = 12; cardPunchNo < 32; cardPunchNo++) {
                            int punchNo = cardPunchNo - 12 + 1;
                            if (block1[cardPunchNo * 4 + 2] < 238 && punchNo <= downloadTemp.PunchCount) {
                                toReturn.AddPunch(new PunchData(downloadTemp.CardNumber, CreateFourWeekPunchTime(block1[cardPunchNo * 4], block1[cardPunchNo * 4 + 2], block1[cardPunchNo * 4 + 3], 0, true), block1[cardPunchNo * 4 + 1] + (((block1[cardPunchNo * 4]) & 0b1100_0000) * 256 / 64), StationMode.Control, punchNo));
                            }
                        }
                        break;
                    case CardType.tCard:
                        // tCard block 1 holds 16 eight-byte entries, punches 10-25.
                        for (int cardPunchNo = 0; cardPunchNo < 16; cardPunchNo++) {
                            int punchNo = cardPunchNo + 9 + 1;
                            if (block1[cardPunchNo * 8 + 5] < 238 && punchNo <= downloadTemp.PunchCount) {
                                toReturn.AddPunch(new PunchData(downloadTemp.CardNumber, CreateFullDatePunchTime(60, block1[cardPunchNo * 8 + 3], block1[cardPunchNo * 8 + 4], block1[cardPunchNo * 8 + 5], block1[cardPunchNo * 8 + 6], block1[cardPunchNo * 8 + 7]), block1[cardPunchNo * 8], StationMode.Control, punchNo, block1[cardPunchNo * 8 + 1] * 1024 + block1[cardPunchNo * 8 + 2] * 4 + ((block1[cardPunchNo * 8 + 3] & 0b1100_0000) / 64)));
                            }
                        }
                        break;
                }
            }

            // Blocks 4-7 hold 32 punches each for the types that request them. Example: block 6,
            // entry 5 is punch 2*32 + 5 + 1 = 70.
            for (byte i = 0; i < 4; i++) {
                byte block = (byte)(i + 4);
                if (downloadTemp.GotBlock(block)) {
                    byte[] blockData = downloadTemp.GetBlock(block);
                    if (blockData != null) {
                        for (int punch = 0; punch < 32; punch++) {
                            int punchNo = (32 * i) + punch + 1;
                            if (blockData[punch * 4 + 2] < 238 && punchNo <= downloadTemp.PunchCount) {
                                bool isBeacon = false;
                                byte beaconCounter = 0;
                                // SIAC punches default to beacon decoding. With newer software and
                                // a nonzero voltage, the 2-byte entry at overall byte 176 +
                                // 2*(punch - 1) decides. Punch 1 reads block 1 byte 48 and punch
                                // 41 reads block 2 byte 0, matching the SIAC block list, which
                                // adds block 2 above 40 punches.
                                if (downloadTemp.CardType == CardType.Siac) {
                                    isBeacon = true;
                                    if (useSiacSoftwareCounter) {
                                        if (!timeFromPCIfZero) {
                                            //Check to see if the control code is a beacon value:
                                            byte? requestBeaconControlCode = downloadTemp.GetByte((176 + (punchNo - 1) * 2));
                                            if (requestBeaconControlCode.HasValue) {
                                                isBeacon = new StationModeAndBeacon(requestBeaconControlCode.Value).IsBeacon;
                                                if (isBeacon) {
                                                    byte? counter = downloadTemp.GetByte((176 + (punchNo - 1) * 2) + 1);
                                                    if (counter.HasValue) {
                                                        beaconCounter = counter.Value;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // A beacon punch uses only bit 6 as a code bit and carries the
                                // beacon counter as its sub-second byte. So td 0xC0 adds 768
                                // normally but 256 for a beacon.
                                byte tdMask = 0b1100_0000;
                                if (isBeacon) {
                                    tdMask = 0b0100_0000;
                                }
                                toReturn.AddPunch(new PunchData(downloadTemp.CardNumber, CreateFourWeekPunchTime(blockData[punch * 4], blockData[punch * 4 + 2], blockData[punch * 4 + 3], beaconCounter, true), blockData[punch * 4 + 1] + (((blockData[punch * 4]) & tdMask) * 256 / 64), StationMode.Control, punchNo));
                            }
                        }
                    }
                }
            }
            // The RDO punch is always the last punch of the download.
            toReturn.AddPunch(rdoPunch);
            switch (currentTask) {
                case Task.WaitForCardNumber:
                    AddError(new HardwareError("Cannot perform this task in AutoSend RDO!", true));
                    break;
                case Task.WaitForDownload:
                case Task.WaitForAutosend:
                case Task.WaitForRadio:
                case Task.ReadDownloadDataBackup:
                    waitingDownloads.Enqueue(toReturn);
                    break;
            }
            downloadTemp = null;
            rdoPunchTemp = null;
        }

        /// <summary>
        /// Only the low nibble of the type byte counts, so 0x16 gives tCard. Nibble 0xF asks
        /// CardNumber for the type by number and defaults to Card10. Any nibble not listed gives
        /// null.
        /// </summary>
        private CardType? GetCard8PlusType(int cardNumber, byte cardTypeByte) {
            int temp = cardTypeByte & 0b0000_1111;
            switch (temp) {
                case 0b0001:
                    return CardType.Card9;
                case 0b0010:
                    return CardType.Card8;
                case 0b0100:
                    return CardType.pCard;
                case 0b0110:
                    return CardType.tCard;
                case 0b1110:
                    return CardType.fCard;
                case 0b1111:
                    if (CardNumber.CardType(cardNumber).HasValue) {
                        return CardNumber.CardType(cardNumber).Value;
                    } else {
                        return CardType.Card10;
                    }
            }
            return null;
        }

        /// <summary>
        /// Recognises a Card 5 record among backup blocks; every test must pass. Bytes 30-31 must
        /// be 0 and 7, and the last four bytes must not all be 0xee. A byte 6 above 4 is allowed
        /// only for the two listed values when attendance-log cards are allowed. Bytes 17+18+28
        /// must equal byte 29 modulo 256, and the serial from bytes 4-5 must lie in 1-65000.
        /// </summary>
        private bool IsCard5Block(byte[] data) {
            if (data[30] != 0 || data[31] != 0b0000_0111) {
                return false;
            }
            if (data[0x7c] == 0xee && data[0x7d] == 0xee && data[0x7e] == 0xee && data[0x7f] == 0xee) {
                return false;
            }
            if (data[0x06] > 4) {
                //Probably an Attendance Log card
                if (!CardNumber.AttLogCardsAllowed) {
                    return false;
                }
                if (data[6] != 82 && data[6] != 85) {
                    //Not an attendance log card
                    return false;
                }
            }
            if (((data[17] + data[18] + data[28]) & 255) != data[29]) {
                return false;
            }
            int serialNumber = data[4] * 256 + data[5];
            if (serialNumber == 0 || serialNumber > 65000) {
                //These are special card serial numbers
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each 128-byte backup record is either the first block of a card, recognised by marker
        /// bytes, or the next missing block of the card in progress.
        /// </summary>
        private void ProcessBackupDownloadData(byte[] data, int recordNumber) {
            bool sameAsLastBlock = false;

            // A record size of 128 arises only for a BS789Config, so the cast finds one here.
            // Without AutoSend, an exact repeat of the previous block is skipped.
            if (!((stationConfig as BS789Config).AutoSend)) {
                if (lastDownloadDataBlock != null) {
                    sameAsLastBlock = true;
                    for (int j = 0; j < 128; j++) {
                        if (data[j] != lastDownloadDataBlock[j]) {
                            sameAsLastBlock = false;
                            break;
                        }
                    }
                }
            }

            if (!sameAsLastBlock) {
                // Bytes 4-7 all 0xed start a Card 6 and all 0xea start a Card 8-series card. Only
                // after these are the Card 5 tests tried.
                if (data[4] == 0xed && data[5] == 0xed && data[6] == 0xed && data[7] == 0xed) { // Card 6
                    DealWithIncompleteDownload();
                    ProcessCard6Data(data, 0);
                } else if (data[4] == 0xea && data[5] == 0xea && data[6] == 0xea && data[7] == 0xea) { // Card 8 series
                    DealWithIncompleteDownload();
                    ProcessCard8PlusData(data, 0);
                } else if (IsCard5Block(data)) {
                    DealWithIncompleteDownload();
                    ProcessCard5Data(data);
                } else if (downloadTemp != null) {
                    switch (downloadTemp.CardType) {
                        case CardType.Card6:
                        case CardType.Card6star:
                            ProcessCard6Data(data, downloadTemp.NextBlock);
                            break;
                        case CardType.Card8:
                        case CardType.Card9:
                        case CardType.pCard:
                        case CardType.tCard:
                        case CardType.fCard:
                        case CardType.Card10:
                        case CardType.Card11:
                        case CardType.Siac:
                            ProcessCard8PlusData(data, downloadTemp.NextBlock);
                            break;
                        default:
                            AddError(new HardwareError("Unknown card type for next block.", false));
                            break;
                    }
                } else {
                    AddError(new HardwareError("Unknown block in backup memory record " + recordNumber.ToString() + ": " + CommonFunctions.BytesToString(data), false));
                }
            }
            // Stored even for a skipped repeat, so a run of identical blocks is taken once.
            this.lastDownloadDataBlock = data;
        }

        /// <summary>
        /// Builds the frame 0xff, STX, command, length, data, CRC high, CRC low, ETX, with the CRC
        /// over command, length and data only. Example: get-time (0xf7, no data) becomes ff 02 f7
        /// 00 f7 00 03, since CalcCRC returns two bytes unchanged. The length is one byte.
        /// </summary>
        private void SendCommand(byte command, byte[] data) {
            List<byte> commandToSend = new List<byte>();
            commandToSend.Add(command);
            commandToSend.Add((byte)data.Length);
            commandToSend.AddRange(data);
            ushort crc = CalcCRC(commandToSend.ToArray());
            commandToSend.Insert(0, 0x02);
            commandToSend.Insert(0, 0xff);
            commandToSend.Add((byte)(crc / 0x100));
            commandToSend.Add((byte)(crc % 0x100));
            commandToSend.Add((byte)ETX);

            lastCommandSent = commandToSend.ToArray();

            // The frame is checked before sending. On failure an error is queued and nothing is
            // sent, but lastCommandSent already holds the new frame.
            if (CheckCRC(lastCommandSent, true)) {
                sendOutputToHardwareDelegate.Invoke(lastCommandSent);
            }
        }

        /// <summary>
        /// Requires the byte after the command to equal 3, the ETX value. It then records the
        /// confirmed mode and reruns ExecuteTask so the task's own request goes out.
        /// </summary>
        private void ReceiveMasterSlave(byte[] input) {
            if (CheckCRC(input) && input[2] == ETX) {
                masterStationConnectedToSlave = currentTaskIsSlave;
                ExecuteTask();
            }
        }

        /// <summary>
        /// A legacy punch has td at 2, code at 3, card at 4-6, time at 8-9 and a sub-second byte at
        /// 10 read in twentieths.
        /// </summary>
        private void ReceiveAutoSendLegacy(byte[] input) {
            if (CheckCRC(input)) {
                waitingPunches.Enqueue(new PunchData(CardNumber.FromBytes(input[4], input[5], input[6]),
                    CreateFourWeekPunchTime(input[2], input[8], input[9], input[10], false), input[3], stationConfig));
            }
        }

        /// <summary>
        /// Same layout as the legacy punch, but the card number is the fixed trigger number.
        /// </summary>
        private void ReceiveAutoSendLegacyTrigger(byte[] input) {
            if (CheckCRC(input)) {
                waitingPunches.Enqueue(new PunchData(CardNumber.TriggerCardNumber.AsInt,
                    CreateFourWeekPunchTime(input[2], input[8], input[9], input[10], false), input[3], stationConfig));
            }
        }

        /// <summary>
        /// Copies the payload between the 3-byte header (STX, command, length) and the 3-byte
        /// trailer (CRC, ETX). Any task queues the punch; PollDongle also completes.
        /// </summary>
        private void ReceiveAutoSendExtended(byte[] input) {
            if (CheckCRC(input)) {
                byte[] punchOnly = new byte[input.Length - 6];
                for (int i = 0; i < punchOnly.Length; i++) {
                    punchOnly[i] = input[i + 3];
                }
                PunchData newPunch = ProcessAutoSendExtended(punchOnly);
                if (newPunch != null) {
                    waitingPunches.Enqueue(newPunch);
                }
                if (currentTask == Task.PollDongle) {
                    taskCompleted = true;
                }
            }
        }

        /// <summary>
        /// Decodes one extended punch. It returns null for a filtered SIAC status punch or a
        /// payload that is a lone 0x00 byte.
        /// </summary>
        private PunchData ProcessAutoSendExtended(byte[] inputPunchOnly) {
            PunchData toReturn = null;
            // Bit 7 of byte 0 marks the SIAC layout: a 15-bit code in bytes 0-1, the card in 3-5,
            // td in the low nibble of 6, time in 7-8, sub-second in 9, mode in 10 and radio info
            // in 11-12.
            if ((inputPunchOnly[0] & 0b1000_0000) > 0) {
                //SIAC Extended Format (10-byte)
                int code = (inputPunchOnly[0] & 0b0111_1111) * 256 + inputPunchOnly[1];
                StationModeAndBeacon modeAndBeacon = new StationModeAndBeacon(inputPunchOnly[10]);
                // Code 255 in SIAC mode and beacon check punches are status punches. They are kept
                // only when their flag was passed to WaitForAutosend or the listening constructor.
                if (code == 255 && modeAndBeacon.StationMode == StationMode.Siac) {
                    if ((includeSiacStatusPunches & SiacStatusPunches.ModeSiac) > 0) {
                        toReturn = new PunchData(CardNumber.FromBytes(inputPunchOnly[3], inputPunchOnly[4], inputPunchOnly[5]), SiacStatusPunches.ModeSiac, null);
                    }
                } else if (modeAndBeacon.StationMode == StationMode.Check && modeAndBeacon.IsBeacon) {
                    if ((includeSiacStatusPunches & SiacStatusPunches.BeaconCheck) > 0) {
                        toReturn = new PunchData(CardNumber.FromBytes(inputPunchOnly[3], inputPunchOnly[4], inputPunchOnly[5]), SiacStatusPunches.BeaconCheck, new SiacRadioInfo(inputPunchOnly[11], inputPunchOnly[12]));
                    }
                } else {
                    toReturn = new PunchData(CardNumber.FromBytes(inputPunchOnly[3], inputPunchOnly[4], inputPunchOnly[5]), CreateFourWeekPunchTime((byte)(inputPunchOnly[6] & 0b0000_1111), inputPunchOnly[7], inputPunchOnly[8], inputPunchOnly[9], true), code, modeAndBeacon.StationMode, new SiacRadioInfo(inputPunchOnly[11], inputPunchOnly[12]));
                    // Bit 5 of byte 6 reports low battery only on beacon punches.
                    toReturn.SiacLowBattery = (modeAndBeacon.IsBeacon && (inputPunchOnly[6] & 0b0010_0000) > 0);
                }
            } else if (!(inputPunchOnly.Length == 1 && inputPunchOnly[0] == 0x00)) {
                // The memory slot number comes from the 3-byte address in bytes 10-12 as (address
                // - 256)/8 + 1, so 256 gives 1 and 264 gives 2.
                byte millisByte = inputPunchOnly[9];
                double? siacVoltage = SiacVoltageFromBatteryTestPunch(ref millisByte);
                toReturn = new PunchData(CardNumber.FromBytes(inputPunchOnly[3], inputPunchOnly[4], inputPunchOnly[5]), CreateFourWeekPunchTime(inputPunchOnly[6], inputPunchOnly[7], inputPunchOnly[8], millisByte, true), inputPunchOnly[0] * 256 + inputPunchOnly[1], stationConfig, (inputPunchOnly[10] * 0x1_00_00 + inputPunchOnly[11] * 0x100 + inputPunchOnly[12] - 256) / 8 + 1);
                toReturn.SiacVoltage = siacVoltage;
            }
            return toReturn;
        }

        /// <summary>
        /// Insertion matters only while waiting for a card number or a download. Other tasks ignore
        /// it.
        /// </summary>
        private void ReceiveCard5Inserted(byte[] input) {
            if (CheckCRC(input)) {
                switch (currentTask) {
                    case Task.WaitForCardNumber:
                    case Task.WaitForDownload:
                        StartRdoOperation(CardNumber.FromBytes(input[6], input[7], input[8]), CardType.Card5);
                        break;
                }
            }
        }

        private void ReceiveCard6Inserted(byte[] input) {
            if (CheckCRC(input)) {
                switch (currentTask) {
                    case Task.WaitForCardNumber:
                    case Task.WaitForDownload:
                        StartRdoOperation(CardNumber.FromBytes(input[6], input[7], input[8]), CardType.Card6);
                        break;
                }
            }
        }

        private void ReceiveCard8PlusInserted(byte[] input) {
            if (CheckCRC(input)) {
                int cardNumber = CardNumber.FromBytes(input[6], input[7], input[8]);
                switch (currentTask) {
                    case Task.WaitForCardNumber:
                    case Task.WaitForDownload:
                        // A number that CardNumber cannot type is treated as Card10.
                        StartRdoOperation(cardNumber, CardNumber.CardType(cardNumber).HasValue ? CardNumber.CardType(cardNumber).Value : CardType.Card10);
                        break;
                }
            }
        }

        /// <summary>
        /// First step of every live card read: it creates an RDO punch with the station fields and
        /// sends a get-time request. ReceiveGetTime stamps the punch and picks the next step.
        /// </summary>
        private void StartRdoOperation(int cardNumber, CardType cardType) {
            rdoPunchTemp = CreateRdoPunch(cardNumber);
            rdoCardTypeTemp = cardType;
            timeInStation = null;
            RequestGetTime();
        }

        /// <summary>
        /// Without checkClear, the block 0 read is skipped. With it, block 0 is read and the data
        /// reply checks that the card is empty before going on.
        /// </summary>
        private void WaitForCardNumberAfterClear() {
            if (rdoPunchTemp != null) {
                if (!waitForCardNumberCheckClear) {
                    WaitForCardNumberAfterCheck();
                } else {
                    switch (rdoCardTypeTemp) {
                        case CardType.Card5:
                            RequestCard5Read();
                            break;
                        case CardType.Card6:
                            RequestCard6Read(0);
                            break;
                        default: //All Card 8 series
                            RequestCard8PlusRead(0);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// SIAC cards also get a battery-level write. Its reply reads block 3 for the battery
        /// check.
        /// </summary>
        private void WaitForCardNumberAfterCheck() {
            if (rdoPunchTemp != null) {
                if (rdoCardTypeTemp == CardType.Siac) {
                    RequestSiacMasterStationFunction(SiacMasterStationFunction.BatteryLevelWrite);
                } else {
                    WaitForCardNumberFinalise();
                }
            }
        }

        /// <summary>
        /// Queues the punch and clears it, so a late reply finds no punch to queue again. The
        /// acknowledge follows only when it was asked for.
        /// </summary>
        private void WaitForCardNumberFinalise() {
            if (rdoPunchTemp != null) {
                waitingPunches.Enqueue(rdoPunchTemp);
                rdoPunchTemp = null;
                if (acknowledgeImmediate) {
                    RequestAcknowledge();
                }
            }
        }

        /// <summary>
        /// Removal drops any partial download and RDO punch without a CRC check. Replies for that
        /// card that arrive later find no read in progress.
        /// </summary>
        private void ReceiveCardRemoved(byte[] input) {
            downloadTemp = null;
            rdoPunchTemp = null;
        }

        /// <summary>
        /// Card 5 data start at byte 5 of the frame. In a card-number wait the card counts as clear
        /// only when byte 23 is at most 1 and the finish high byte at 0x15 is 0xee or more.
        /// Otherwise an error is queued and the punch is held back.
        /// </summary>
        private void ReceiveCard5Data(byte[] input) {
            if (CheckCRC(input)) {
                byte[] data = new byte[128];
                for (int i = 0; i < 128; i++) {
                    data[i] = input[i + 5];
                }
                switch (currentTask) {
                    case Task.WaitForDownload:
                        ProcessCard5Data(data);
                        if (acknowledgeImmediate) {
                            RequestAcknowledge();
                        }
                        break;
                    case Task.WaitForCardNumber:
                        if (data[23] > 1 || data[0x15] < 0xee) {
                            AddError(new HardwareError(rdoPunchTemp.CardNumber.ToString() + " is not clear.", false));
                        } else {
                            WaitForCardNumberAfterCheck();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The block number is at byte 5 and the data start at byte 6. In a download, each reply
        /// asks for the next missing block until finalising clears downloadTemp, and then the
        /// acknowledge follows if requested.
        /// </summary>
        private void ReceiveCard6Data(byte[] input) {
            if (CheckCRC(input)) {
                byte block = input[5];
                byte[] data = new byte[128];
                for (int i = 0; i < 128; i++) {
                    data[i] = input[i + 6];
                }
                switch (currentTask) {
                    case Task.WaitForDownload:
                        ProcessCard6Data(data, block);
                        if (downloadTemp != null) {
                            RequestCard6Read(downloadTemp.NextBlock);
                        } else if (acknowledgeImmediate) {
                            RequestAcknowledge();
                        }
                        break;
                    case Task.WaitForCardNumber:
                        // A clear Card 6 has a punch count of 0 at byte 18 and a finish high byte
                        // at 0x16 of 0xee or more.
                        if (data[18] > 0 || data[0x16] < 0xee) {
                            AddError(new HardwareError(rdoPunchTemp.CardNumber.ToString() + " is not clear.", false));
                        } else {
                            WaitForCardNumberAfterCheck();
                        }
                        break;
                }
            }
        }

        private void ReceiveCard8PlusData(byte[] input) {
            if (CheckCRC(input)) {
                // Data that arrive with no RDO punch in progress, meaning no insertion was seen,
                // are ignored.
                if (rdoPunchTemp != null) {
                    try {
                        byte block = input[5];
                        byte[] data = new byte[128];
                        for (int i = 0; i < 128; i++) {
                            data[i] = input[i + 6];
                        }
                        // A SIAC block 3 fills the RDO punch's battery fields on every such reply,
                        // before the task decides anything.
                        if (rdoCardTypeTemp == CardType.Siac && block == 3) {
                            UpdateRDOPunchForSiacBatteryInfo(rdoPunchTemp, data);
                        }
                        switch (currentTask) {
                            case Task.WaitForDownload:
                                ProcessCard8PlusData(data, block);
                                if (downloadTemp != null) {
                                    RequestCard8PlusRead(downloadTemp.NextBlock);
                                } else if (acknowledgeImmediate) {
                                    RequestAcknowledge();
                                }
                                break;
                            case Task.WaitForCardNumber:
                                // In a card-number wait, block 0 is the emptiness check (count at
                                // byte 22, finish high byte at 18). Block 3 is the battery check
                                // that follows the battery-level write.
                                switch (block) {
                                    case 0:
                                        if (data[22] > 0 || data[18] < 0xee) {
                                            AddError(new HardwareError(rdoPunchTemp.CardNumber.ToString() + " is not clear.", false));
                                        } else {
                                            WaitForCardNumberAfterCheck();
                                        }
                                        break;
                                    case 3:
                                        CardBatteryLevel.BatteryStatus? batteryStatus = CardBatteryLevel.GetBatteryStatus(rdoPunchTemp);
                                        // An unknown status or no minimum passes the check. A
                                        // failing card gets an error and is not queued.
                                        if (batteryStatus.HasValue && waitForCardNumberMinBatteryStatus.HasValue && batteryStatus.Value < waitForCardNumberMinBatteryStatus.Value) {
                                            AddError(new HardwareError(CardBatteryLevel.BatteryMessage(rdoPunchTemp.CardNumber.ToString(), batteryStatus), false));
                                        } else if (waitForCardNumberSwitchOnSiac) {
                                            RequestSiacMasterStationFunction(SiacMasterStationFunction.SiacOn);
                                        } else {
                                            WaitForCardNumberFinalise();
                                        }
                                        break;
                                }
                                break;
                        }
                    } catch (IndexOutOfRangeException) {
                        //This is an unexpected loopback - continue the task (if it was ever sent)
                        RetryLastCommand();
                    }
                }
            }
        }

        /// <summary>
        /// When byte 6 is 13 or more, the reply is read as a radio dongle's. Otherwise bytes 17-18
        /// give the station type that selects the configuration class.
        /// </summary>
        private void ReceiveStationConfiguration(byte[] input) {
            if (CheckCRC(input)) {
                if (input[6] >= 13) {
                    DongleConfig dongleConfig = new DongleConfig();
                    // The software version is three ASCII digits at bytes 11-13, so "656" becomes
                    // 656. A non-digit makes int.Parse throw out of ProcessInput.
                    dongleConfig.SoftwareVersion = int.Parse(new string(new char[] { (char)input[11], (char)input[12], (char)input[13] }));
                    dongleConfig.ConnectionType = BaudRate.USB;
                    dongleConfig.StationType = StationType.SRRDongle;
                    dongleConfig.SerialNumber = input[8] * 256 + input[9];
                    dongleConfig.AutoSend = input[0x44] > 0;
                    dongleConfig.ExtendedProtocol = input[0x45] > 0;
                    dongleConfig.Channel = (DongleChannel)input[0x3a];
                    stationConfig = dongleConfig;
                } else {
                    StationType configType = (StationType)((input[17] * 256) + input[18]);
                    switch (configType) {
                        case StationType.SIGSMDN:
                            SiGSMConfig sigsmConfig = new SiGSMConfig();
                            sigsmConfig.StationType = configType;
                            sigsmConfig.SoftwareVersion = int.Parse(new string(new char[] { (char)input[11], (char)input[12], (char)input[13] }));
                            // Serial number and backup pointer are four big-endian bytes each.
                            sigsmConfig.SerialNumber = input[6] * 0x1000000 + input[7] * 0x10000 + input[8] * 0x100 + input[9];
                            sigsmConfig.BackupMemoryPointer = input[96] * 0x1000000 + input[97] * 0x10000 + input[98] * 0x100 + input[99];
                            sigsmConfig.ConnectionType = BaudRate.USB;
                            sigsmConfig.FixedMemory = (input[115] == 1);
                            stationConfig = sigsmConfig;
                            break;
                        case StationType.BS8SiMaster:
                        case StationType.BSF8Ostarter:
                        case StationType.BSF7:
                        case StationType.BSF8:
                        case StationType.BSF9:
                        case StationType.BSM7:
                        case StationType.BSM8:
                        case StationType.BS7S:
                        case StationType.BS7P:
                            BS789Config bs789Config = new BS789Config();
                            bs789Config.StationType = configType;
                            FillStationConfigBase(bs789Config, input);
                            bs789Config.AutoSend = ((input[122] & 0b0000_0010) > 0);
                            bs789Config.ExtendedProtocol = ((input[122] & 0b0000_0001) > 0);
                            bs789Config.Is192Punches = (input[0x39] == 0xff);
                            // Working time is stored as seconds plus 2 in three bytes;
                            // ConvertStationConfigToSetToBytes writes the same form back.
                            bs789Config.WorkingTime = TimeSpan.FromSeconds(input[129] * 0x1_00_00 + input[130] * 0x1_00 + input[131] - 2);
                            bs789Config.BatteryVoltage = Math.Round(((double)((input[86] * 256) + input[87])) / 13100, 2);
                            stationConfig = bs789Config;
                            // Without the extended protocol, tasks that decode card data get an
                            // error that ends them.
                            if (!bs789Config.ExtendedProtocol) {
                                switch (currentTask) {
                                    case Task.WaitForDownload:
                                    case Task.WaitForCardNumber:
                                    case Task.ReadDownloadDataBackup:
                                        AddError(new HardwareError("Cannot process downloads in Legacy Protocol!", true));
                                        break;
                                }
                            }
                            break;
                        case StationType.BS11LoopAntenna:
                        case StationType.BS11Large:
                        case StationType.BS11:
                            BS11Config bs11Config = new BS11Config();
                            bs11Config.StationType = configType;
                            FillStationConfigBase(bs11Config, input);
                            if (bs11Config.SoftwareVersion < 700) {
                                bs11Config.WorkingTime = TimeSpan.FromMinutes(input[132] * 0x100 + input[133]);
                            } else {
                                bs11Config.WorkingTime = TimeSpan.FromMinutes(input[133] * 0x100 + input[132]);
                                bs11Config.BatteryVoltage = Math.Round(((double)(input[86] + 256)) / 100, 2);
                            }
                            stationConfig = bs11Config;
                            break;
                        default:
                            // An unknown type throws out of ProcessInput instead of being queued
                            // as an error.
                            throw new ApplicationException("Unknown or unexpected station type: " + configType.ToString());
                    }
                }
                // Wait tasks do nothing more here: they now wait for the station to send card or
                // punch frames.
                switch (currentTask) {
                    case Task.SetTime:
                    case Task.GetTime:
                        break; //dealt with elsewhere
                    case Task.GetStationConfiguration:
                        taskCompleted = true;
                        break;
                    case Task.SetStationConfiguration:
                        ConvertStationConfigToSetToBytes();
                        RequestSetStationConfiguration(stationConfigToSetBytes.Dequeue());
                        break;
                    case Task.ReadDownloadDataBackup:
                        // A BS789 in printout mode reads the mass start time first, and its reply
                        // then starts the backup read.
                        if ((stationConfig is BS789Config) && (((BS789Config)stationConfig).StationMode.StationMode == StationMode.Printout)) {
                            RequestReadMassStartTime();
                        } else {
                            StartReadBackupMemory();
                        }
                        break;
                    case Task.ReadPunchDataBackup:
                        StartReadBackupMemory();
                        break;
                }
            }
        }

        /// <summary>
        /// The backup pointer comes from bytes 34-35 and 39-40, skipping 36-38. The serial number
        /// comes from bytes 6-9, big-endian. The connection is USB when bit 2 of byte 82 is set.
        /// </summary>
        private void FillStationConfigBase(StationConfigBase config, byte[] input) {
            config.SoftwareVersion = int.Parse(new string(new char[] { (char)input[11], (char)input[12], (char)input[13] }));
            config.ControlCode = input[3] * 256 + input[4];
            config.BackupMemoryPointer = input[34] * 16777216 + input[35] * 65536 + input[39] * 256 + input[40];
            config.SetMemoryOverflow(input[67] != 0);
            try {
                config.BatteryDate = new Date(2000 + input[27], input[28], input[29]);
            } catch (Exception) {
                //No date
            }
            config.StationMode = new StationModeAndBeacon(input[119]);
            config.SerialNumber = input[6] * 0x1000000 + input[7] * 0x10000 + input[8] * 0x100 + input[9];
            config.LastModifyDateTime = CreateGetTimeFormat(input[123], input[124], input[125], input[126], input[127], input[128]);
            config.ConnectionType = ((input[82] & 0b0000_0100) > 0) ? BaudRate.USB : BaudRate.Serial;
        }

        /// <summary>
        /// Reads from the oldest record: the write pointer when memory has wrapped, otherwise the
        /// first record address. An empty, unwrapped memory completes at once with an empty array
        /// and no request.
        /// </summary>
        private void StartReadBackupMemory() {
            if (stationConfig is SiGSMConfig && stationConfig.SoftwareVersion < 100) {
                AddError(new HardwareError("SIGSMDN needs firmware upgrade.", true));
            } else if (stationConfig is MemoryConfigBase) {
                MemoryConfigBase configBase = stationConfig as MemoryConfigBase;
                if (configBase.MemoryOverflow || configBase.BackupMemoryPointer != configBase.FirstBackupMemoryAt) {
                    // Each request is whole records up to 128 bytes: 6-byte records give 126,
                    // while 8 and 16 give 128.
                    int maxBytesPerBlock = (128 / BackupMemoryBytesPerRecord) * BackupMemoryBytesPerRecord;
                    if (configBase.MemoryOverflow) {
                        RequestBackupRead(configBase.BackupMemoryPointer, maxBytesPerBlock);
                    } else {
                        RequestBackupRead(configBase.FirstBackupMemoryAt, maxBytesPerBlock);
                    }
                } else {
                    if (currentTask == Task.ReadPunchDataBackup) {
                        backupPunchData = new PunchData[0];
                    } else {
                        backupDownloadData = new DownloadData[0];
                    }
                }
            }
        }

        /// <summary>
        /// Record size follows the configuration. It is 16 for SIGSM, 128-byte card blocks in
        /// read-SI-cards or printout mode, 8 or 6 for other BS789 modes by protocol, and 8 for
        /// BS11; other types throw.
        /// </summary>
        private int BackupMemoryBytesPerRecord {
            get {
                if (stationConfig is SiGSMConfig) {
                    return 16;
                } else if (stationConfig is BS789Config) {
                    BS789Config bs789Config = stationConfig as BS789Config;
                    if (bs789Config.StationMode.StationMode == StationMode.ReadSiCards || bs789Config.StationMode.StationMode == StationMode.Printout) {
                        return 128;
                    } else if (bs789Config.ExtendedProtocol) {
                        return 8;
                    } else {
                        return 6;
                    }
                } else if (stationConfig is BS11Config) {
                    return 8;
                } else {
                    throw new NotSupportedException("Backup memory cannot be read on this device.");
                }
            }
        }

        /// <summary>
        /// Decodes every whole record in one read reply, updates progress and requests the next
        /// chunk until the end address. In an overflowed memory it wraps once to address 0. At the
        /// end the results are copied out for the Get methods.
        /// </summary>
        private void ReceiveBackupMemory(byte[] input) {
            if (CheckCRC(input)) {
                // Address of the first record in this reply, three big-endian bytes at 5-7.
                // Records start at byte 8.
                int address = input[5] * 0x1_00_00 + input[6] * 0x1_00 + input[7];
                int bytesPerRecord = BackupMemoryBytesPerRecord;
                // With no overflow, reading stops at the write pointer. An overflowed memory is
                // read in two passes: from the pointer to the last whole record below
                // BackupMemorySize, then from 0 up to the pointer.
                int end = (stationConfig as MemoryConfigBase).BackupMemoryPointer;
                bool memoryOverflowReadFromStart = false;
                if ((stationConfig as MemoryConfigBase).MemoryOverflow) {
                    if (address < ((stationConfig as MemoryConfigBase).BackupMemoryPointer)) {
                        memoryOverflowReadFromStart = true;
                    } else {
                        end = ((((stationConfig as MemoryConfigBase).BackupMemorySize) - ((stationConfig as MemoryConfigBase).FirstBackupMemoryAt)) / bytesPerRecord) * bytesPerRecord + ((stationConfig as MemoryConfigBase).FirstBackupMemoryAt);
                    }
                }
                int operationCount = 8;
                // Walks the record bytes up to the CRC and ETX trailer, or until the address
                // reaches the end.
                while (operationCount < input.Length - 3) {
                    // Records are numbered from the first record address. Records after the wrap
                    // are numbered after every record of the first pass. Example: with the first
                    // record at 256 and 8-byte records, address 280 is record 4.
                    int recordNumber = (address - ((stationConfig as MemoryConfigBase).FirstBackupMemoryAt)) / bytesPerRecord + 1;
                    if ((stationConfig as MemoryConfigBase).MemoryOverflow && address < ((stationConfig as MemoryConfigBase).BackupMemoryPointer)) {
                        recordNumber += (((stationConfig as MemoryConfigBase).BackupMemorySize) - ((stationConfig as MemoryConfigBase).FirstBackupMemoryAt)) / bytesPerRecord;
                    }

                    try {
                        switch (bytesPerRecord) {
                            case 128:
                                byte[] block = new byte[bytesPerRecord];
                                for (int i = 0; i < bytesPerRecord; i++) {
                                    block[i] = input[operationCount + i];
                                }
                                ProcessBackupDownloadData(block, recordNumber);
                                break;
                            case 8:
                                // BS789 firmware below 555 uses the 6-byte layout plus a
                                // sub-second byte. Later firmware puts the card number first, then
                                // a full date, then a sub-second byte that may carry a SIAC
                                // battery test.
                                if ((stationConfig is BS789Config) && (stationConfig.SoftwareVersion < 555)) {
                                    waitingPunches.Enqueue(new PunchData(CardNumber.FromBytes(input[operationCount + 5], input[operationCount], input[operationCount + 1]),
                                        CreateFourWeekPunchTime(input[operationCount + 4], input[operationCount + 2], input[operationCount + 3], input[operationCount + 6], true), stationConfig as StationConfigBase, recordNumber, ErrorCode(input[operationCount + 2])));
                                } else {
                                    byte millisByte = input[operationCount + 7];
                                    double? siacVoltage = SiacVoltageFromBatteryTestPunch(ref millisByte);
                                    PunchData newPunch = new PunchData(CardNumber.FromBytes(input[operationCount], input[operationCount + 1], input[operationCount + 2]),
                                        CreateFullDatePunchTime(252, input[operationCount + 3], input[operationCount + 4], input[operationCount + 5], input[operationCount + 6], millisByte), stationConfig as StationConfigBase, recordNumber, ErrorCode(input[operationCount + 5]));
                                    newPunch.SiacVoltage = siacVoltage;
                                    waitingPunches.Enqueue(newPunch);
                                }
                                break;
                            case 6:
                                waitingPunches.Enqueue(new PunchData(CardNumber.FromBytes(input[operationCount + 5], input[operationCount], input[operationCount + 1]),
                                    CreateFourWeekPunchTime(input[operationCount + 4], input[operationCount + 2], input[operationCount + 3], 0, true), stationConfig as StationConfigBase, recordNumber, ErrorCode(input[operationCount + 2])));
                                break;
                            case 16:
                                // SIGSM records begin with a length byte. Only records of length
                                // 13 are decoded, as an extended punch.
                                if (input[operationCount] == 13) {
                                    byte[] punchOnly = new byte[input[operationCount]];
                                    for (int i = 0; i < input[operationCount]; i++) {
                                        punchOnly[i] = input[operationCount + 1 + i];
                                    }
                                    PunchData newPunch = ProcessAutoSendExtended(punchOnly);
                                    if (newPunch != null) {
                                        newPunch.MemorySlot = recordNumber;
                                        waitingPunches.Enqueue(newPunch);
                                    }
                                }
                                break;
                        }
                    } catch (Exception ex) {
                        AddError(new HardwareError(ex, false));
                    }

                    address += bytesPerRecord;
                    // Records past the end address are ignored even if the request read beyond it.
                    if (address >= end) {
                        break;
                    }
                    operationCount += bytesPerRecord;
                }
                int numBytesProcessed;
                int numBytesToProcess;
                // Progress example without overflow: first record at 256, pointer at 1280, address
                // now at 768 gives 512*100/1024 = 50.
                if ((stationConfig as MemoryConfigBase).MemoryOverflow) {
                    if (memoryOverflowReadFromStart) {
                        numBytesToProcess = (stationConfig as MemoryConfigBase).BackupMemorySize - (stationConfig as MemoryConfigBase).BackupMemoryPointer + address;
                    } else {
                        numBytesToProcess = address - (stationConfig as MemoryConfigBase).BackupMemoryPointer;
                    }
                    numBytesProcessed = (stationConfig as MemoryConfigBase).BackupMemorySize;
                } else {
                    numBytesToProcess = address - (stationConfig as MemoryConfigBase).FirstBackupMemoryAt;
                    numBytesProcessed = (stationConfig as MemoryConfigBase).BackupMemoryPointer - (stationConfig as MemoryConfigBase).FirstBackupMemoryAt;
                }
                if (numBytesProcessed == 0) {
                    percentageComplete = 100;
                } else {
                    percentageComplete = Math.Min(100, (numBytesToProcess * 100 / numBytesProcessed));
                }

                // The next request asks for as many bytes as this reply carried: the frame minus 8
                // header bytes and 3 trailer bytes.
                int bytesToReadNext = input.Length - 11;
                if (address < end) {
                    RequestBackupRead(address, bytesToReadNext);
                } else {
                    // The first pass of an overflowed memory ends at the top of memory, so the
                    // read continues from address 0.
                    if ((stationConfig as MemoryConfigBase).MemoryOverflow && !memoryOverflowReadFromStart) {
                        RequestBackupRead(0, bytesToReadNext);
                    } else {
                        // ToArray copies the queues, so the records also stay available through
                        // GetNextPunch and GetNextDownload.
                        switch (currentTask) {
                            case Task.ReadPunchDataBackup:
                                backupPunchData = waitingPunches.ToArray();
                                break;
                            case Task.ReadDownloadDataBackup:
                                backupDownloadData = waitingDownloads.ToArray();
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The set time is confirmed by reading it back, and ReceiveGetTime then completes the
        /// task.
        /// </summary>
        private void ReceiveSetTime(byte[] input) {
            if (CheckCRC(input)) {
                RequestGetTime();
            }
        }

        /// <summary>
        /// The station's time in bytes 5-11 is paired with the PC time of the request. A live card
        /// read then takes its punch time from it.
        /// </summary>
        private void ReceiveGetTime(byte[] input) {
            if (CheckCRC(input)) {
                StationTime time = new StationTime(CreateGetTimeFormat(input[5], input[6], input[7], input[8], input[9], input[10], input[11]), pcTimeForGetTime);
                timeInStation = time;
                lastTimeInStation = time;
                PunchDateTime punchTime = new PunchDateTime(time.DateTime.TimeOfDay, time.DateTime.Date);
                switch (currentTask) {
                    case Task.WaitForCardNumber:
                        if (rdoPunchTemp != null) {
                            rdoPunchTemp.PunchDateTime = punchTime;
                            if (waitForCardNumberClearCard) {
                                RequestClearCard();
                            } else {
                                WaitForCardNumberAfterClear();
                            }
                        }
                        break;
                    // Each card type gets its own read command. A SIAC may first be switched off,
                    // and then goes through RequestSiacDownloadRead.
                    case Task.WaitForDownload:
                        if (rdoPunchTemp != null) {
                            rdoPunchTemp.PunchDateTime = punchTime;
                            switch (rdoCardTypeTemp) {
                                case CardType.Card5:
                                    RequestCard5Read();
                                    break;
                                case CardType.Card6:
                                    RequestCard6Read(0);
                                    break;
                                case CardType.Siac:
                                    if (waitForDownloadSwitchOffSiac) {
                                        RequestSiacMasterStationFunction(SiacMasterStationFunction.SiacOff);
                                    } else {
                                        RequestSiacDownloadRead();
                                    }
                                    break;
                                default:
                                    RequestCard8PlusRead(0);
                                    break;
                            }
                        }
                        break;
                    case Task.GetTime:
                    case Task.SetTime:
                        taskCompleted = true;
                        break;
                }
            }
        }

        private void ReceiveClearBackup(byte[] input) {
            if (CheckCRC(input)) {
                taskCompleted = true;
            }
        }

        private void ReceiveTurnOff(byte[] input) {
            if (CheckCRC(input)) {
                taskCompleted = true;
            }
        }

        /// <summary>
        /// The mass start time sits in bytes 9-12; once it is stored, the backup read starts.
        /// </summary>
        private void ReceiveMassStartTime(byte[] input) {
            if (CheckCRC(input)) {
                massStartTime = CreateFourWeekPunchTime(input[9], input[10], input[11], input[12], true);
                StartReadBackupMemory();
            }
        }

        /// <summary>
        /// Each acknowledged write sends the next queued payload, and the task completes when none
        /// remain.
        /// </summary>
        private void ReceiveSetStationConfiguration(byte[] input) {
            if (CheckCRC(input)) {
                if (stationConfigToSetBytes.Count == 0) {
                    taskCompleted = true;
                } else {
                    RequestSetStationConfiguration(stationConfigToSetBytes.Dequeue());
                }
            }
        }

        private void ReceiveSetSpeed(byte[] input) {
            if (CheckCRC(input)) {
                taskCompleted = true;
            }
        }

        /// <summary>
        /// Set by RequestSiacMasterStationFunction so ReceiveSiacMasterStationFunction knows which
        /// function the reply answers.
        /// </summary>
        private SiacMasterStationFunction siacMasterStationFunctionRequested;

        /// <summary>
        /// After the battery write, a download reads block 0 and a card-number wait reads block 3.
        /// After switch-off, a download goes on through RequestSiacDownloadRead. After switch-on,
        /// the card-number wait finishes.
        /// </summary>
        private void ReceiveSiacMasterStationFunction(byte[] input) {
            if (CheckCRC(input)) {
                switch (siacMasterStationFunctionRequested) {
                    case SiacMasterStationFunction.BatteryLevelWrite:
                        switch (currentTask) {
                            case Task.WaitForDownload:
                                RequestCard8PlusRead(0);
                                break;
                            case Task.WaitForCardNumber:
                                RequestCard8PlusRead(3);
                                break;
                        }
                        break;
                    case SiacMasterStationFunction.SiacOff:
                        switch (currentTask) {
                            case Task.WaitForDownload:
                                RequestSiacDownloadRead();
                                break;
                        }
                        break;
                    case SiacMasterStationFunction.SiacOn:
                        switch (currentTask) {
                            case Task.WaitForCardNumber:
                                WaitForCardNumberFinalise();
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// A SIAC download has the station measure the battery first (its reply then starts the
        /// read) unless the caller's delegate says not to, in which case block 0 is read at once.
        /// </summary>
        private void RequestSiacDownloadRead() {
            if (waitForDownloadShouldReadSiacVoltage == null || waitForDownloadShouldReadSiacVoltage()) {
                RequestSiacMasterStationFunction(SiacMasterStationFunction.BatteryLevelWrite);
            } else {
                RequestCard8PlusRead(0);
            }
        }

        private void ReceiveMemoryWrite(byte[] input) {
            if (CheckCRC(input)) {
                long address = input[5] * 0x1_00_00 + input[6] * 0x1_00 + input[7];
            }
        }

        /// <summary>
        /// In a card-number wait, a cleared card goes on to the optional emptiness check.
        /// </summary>
        private void ReceiveClearCard(byte[] input) {
            if (CheckCRC(input)) {
                switch (currentTask) {
                    case Task.WaitForCardNumber:
                        WaitForCardNumberAfterClear();
                        break;
                }
            }
        }

        private void ReceiveSiacSetup(byte[] input) {
            if (CheckCRC(input)) {
                double voltage = SiacVoltage(input[6]);
            }
        }
        #region SendCommands

        /// <summary>
        /// The payload byte selects slave or master mode; ReceiveMasterSlave records the mode that
        /// was asked for.
        /// </summary>
        private void RequestMasterSlave(bool slave) {
            if (slave) {
                SendCommand(0xf0, new byte[] { 0x53 });
            } else {
                SendCommand(0xf0, new byte[] { 0x4d });
            }
        }

        private void RequestCard5Read() {
            SendCommand(0xb1, new byte[0]);
        }

        private void RequestCard6Read(byte block) {
            SendCommand(0xe1, new byte[] { block });
        }

        private void RequestCard8PlusRead(byte block) {
            SendCommand(0xef, new byte[] { block });
        }

        private void RequestStationConfiguration() {
            SendCommand(0x83, new byte[] { 0x00, 0x80 });
        }

        /// <summary>
        /// Sends the address as three big-endian bytes, then a one-byte count. Address 70000 is
        /// sent as 1, 17, 112.
        /// </summary>
        private void RequestBackupRead(long addressStart, int bytesToRead) {
            byte[] data = new byte[4];
            data[0] = (byte)(addressStart / 0x1_00_00);
            long temp = addressStart % 0x1_00_00;
            data[1] = (byte)(temp / 0x1_00);
            data[2] = (byte)(temp % 0x1_00);
            data[3] = (byte)bytesToRead;
            SendCommand(0x81, data);
        }

        /// <summary>
        /// Uses the 7-byte clock form, which includes the SetTime offset and the millisecond byte.
        /// </summary>
        private void RequestSetTime() {
            byte[] toSend = TimeNowSetTimeFormat(true);
            SendCommand(0xf6, toSend);
        }

        /// <summary>
        /// The PC time is taken after the send, to be paired with the station's answer.
        /// </summary>
        private void RequestGetTime() {
            SendCommand(0xf7, new byte[0]);
            pcTimeForGetTime = TimeNow;
        }

        private void RequestClearBackup() {
            SendCommand(0xf5, new byte[] { });
        }

        private void RequestTurnOff() {
            SendCommand(0xf8, new byte[] { 0x60 });
        }

        /// <summary>
        /// A BS789 station gets a single raw ACK byte outside any frame, a BS11 station gets the
        /// framed 0xfb command, and any other type gets an error.
        /// </summary>
        public void RequestAcknowledge() {
            if (stationConfig is BS789Config) {
                RequestAcknowledgeTraditional();
            } else if (stationConfig is BS11Config) {
                RequestAcknowledgeBS11(true);
            } else {
                AddError(new HardwareError("Cannot request acknowledge on this type of device.", false));
            }

        }

        private void RequestAcknowledgeTraditional() {
            sendOutputToHardwareDelegate.Invoke(new byte[] { 0x06 });
        }

        private void RequestAcknowledgeBS11(bool multiple) {
            if (multiple) {
                SendCommand(0xfb, new byte[] { });
            } else {
                SendCommand(0xf9, new byte[] { });
            }
        }

        private void RequestReadMassStartTime() {
            SendCommand(0x87, new byte[] { 0x41 });
        }

        private void RequestSetStationConfiguration(byte[] data) {
            SendCommand(0x82, data);
        }

        private void RequestSetSpeed(BaudRate rate) {
            SendCommand(0xfe, new byte[] { (byte)rate });
        }

        /// <summary>
        /// Records the function before sending. The payload is 0x7e, the function code and three
        /// bytes chosen per function.
        /// </summary>
        private void RequestSiacMasterStationFunction(SiacMasterStationFunction function) {
            siacMasterStationFunctionRequested = function;
            byte[] data = new byte[5];
            data[0] = 0x7e;
            data[1] = (byte)function;
            switch (function) {
                case SiacMasterStationFunction.BatteryLevelWrite:
                    data[2] = 0x05;
                    data[3] = 0x05;
                    data[4] = 0x05;
                    break;
                case SiacMasterStationFunction.SiacOff:
                case SiacMasterStationFunction.SiacOn:
                    data[2] = 0x00;
                    data[3] = 0x00;
                    data[4] = 0x00;
                    break;
            }
            SendCommand(0xea, data);
        }

        private void RequestNextPunch() {
            SendCommand(0xd3, new byte[0]);
        }

        /// <summary>
        /// Sends the address as three big-endian bytes followed by the bytes to write, under
        /// command 0x80.
        /// </summary>
        private void RequestMemoryWrite(long addressStart, byte[] bytesToWrite) {
            List<byte> data = new List<byte>();
            data.Add((byte)(addressStart / 0x1_00_00));
            long temp = addressStart % 0x1_00_00;
            data.Add((byte)(temp / 0x1_00));
            data.Add((byte)(temp % 0x1_00));
            data.AddRange(bytesToWrite);
            SendCommand(0x80, data.ToArray());
        }

        private void RequestClearCard() {
            SendCommand(0xe0, new byte[0]);
        }

        /// <summary>
        /// Sends the feedback value, the minimum battery byte and 1 or 0 for the enable flag.
        /// </summary>
        private void RequestSiacSetup(SiacFeedback feedbackSignal, byte minBatteryLevel, bool enableAir) {
            SendCommand(0xe9, new byte[] { (byte)feedbackSignal, minBatteryLevel, (byte)(enableAir ? 1 : 0) });
        }

        #endregion

        /// <summary>
        /// Collects the 128-byte blocks of one card download. The constructor decides which blocks
        /// are required, and the dictionary maps each one to its data, null until received.
        /// </summary>
        private class DownloadTemp {

            private HardwareReader reader;
            private int cardNumber;
            private CardType cardType;
            private int punchCount;
            private Dictionary<byte, byte[]> data = new Dictionary<byte, byte[]>();
            public static HardwareError BlockError(CardType cardType, byte blockNoReceived, bool inDownload) {
                return new HardwareError("Unexpected block received from card " + cardType.ToString() + " block " + blockNoReceived.ToString() + " " + (inDownload ? "during" : "after") + " download", false);
            }

            /// <summary>
            /// Block 0 is always required. For an AutoSend station the list depends only on card
            /// type and firmware; otherwise it depends on the punch count, so a card with few
            /// punches needs fewer reads. Example without AutoSend: a Card 6 with 70 punches needs
            /// blocks 0, 2, 6 and 7.
            /// </summary>
            public DownloadTemp(HardwareReader reader, int cardNumber, CardType cardType, int punchCount, BS789Config downloadStationConfig) {
                this.reader = reader;
                this.cardNumber = cardNumber;
                this.cardType = cardType;
                this.punchCount = punchCount;

                List<byte> blocksRequired = new List<byte>();
                blocksRequired.Add(0);
                if (downloadStationConfig.AutoSend) {
                    switch (cardType) {
                        case CardType.Card5: //already added
                            break;
                        case CardType.Card6:
                        case CardType.Card6star:
                            // A Card 6 on an AutoSend station needs all eight blocks on a
                            // 192-punch station or for Card 6*, and 0, 6 and 7 otherwise.
                            if (downloadStationConfig.Is192Punches || cardType == CardType.Card6star) {
                                blocksRequired.AddRange(new byte[] { 1, 2, 3, 4, 5 });
                            }
                            blocksRequired.Add(6);
                            blocksRequired.Add(7);
                            break;
                        case CardType.Card8:
                        case CardType.Card9:
                        case CardType.pCard:
                        case CardType.tCard:
                        case CardType.fCard:
                            blocksRequired.Add(1);
                            break;
                        case CardType.Card10:
                        case CardType.Card11:
                        case CardType.Siac:
                            // Firmware below 580 also needs blocks 1-3.
                            if (downloadStationConfig.SoftwareVersion < 580) {
                                blocksRequired.AddRange(new byte[] { 1, 2, 3 });
                            }
                            blocksRequired.AddRange(new byte[] { 4, 5, 6, 7 });
                            break;
                    }
                } else {
                    switch (cardType) {
                        case CardType.Card5: //already added
                            break;
                        case CardType.Card6:
                        case CardType.Card6star:
                            if (punchCount > 64) {
                                blocksRequired.Add(2);
                            }
                            if (punchCount > 96) {
                                blocksRequired.Add(3);
                            }
                            if (punchCount > 128) {
                                blocksRequired.Add(4);
                            }
                            if (punchCount > 160) {
                                blocksRequired.Add(5);
                            }
                            if (punchCount > 0) {
                                blocksRequired.Add(6);
                            }
                            if (punchCount > 32) {
                                blocksRequired.Add(7);
                            }
                            break;
                        case CardType.Card8:
                            if (punchCount > 0) {
                                blocksRequired.Add(1);
                            }
                            break;
                        case CardType.Card9:
                            if (punchCount > 18) {
                                blocksRequired.Add(1);
                            }
                            break;
                        case CardType.pCard:
                            if (punchCount > 0) {
                                blocksRequired.Add(1);
                            }
                            break;
                        case CardType.tCard:
                            if (punchCount > 9) {
                                blocksRequired.Add(1);
                            }
                            break;
                        case CardType.Card10:
                        case CardType.Card11:
                        case CardType.Siac:
                            // Example: a SIAC with 50 punches needs blocks 0, 1, 2, 3, 4 and 5.
                            if (cardType == CardType.Siac) {
                                blocksRequired.Add(1);
                                if (punchCount > 40) {
                                    blocksRequired.Add(2);
                                }
                            }
                            blocksRequired.Add(3);
                            if (punchCount > 0) {
                                blocksRequired.Add(4);
                            }
                            if (punchCount > 32) {
                                blocksRequired.Add(5);
                            }
                            if (punchCount > 64) {
                                blocksRequired.Add(6);
                            }
                            if (punchCount > 96) {
                                blocksRequired.Add(7);
                            }
                            break;
                    }
                }

                foreach (byte block in blocksRequired) {
                    data.Add(block, null);
                }
            }

            public int CardNumber {
                get { return cardNumber; }
            }

            public CardType CardType {
                get { return cardType; }
            }

            public int PunchCount {
                get { return punchCount; }
            }

            /// <summary>
            /// Rejects, each with a non-fatal error, a block that is not required, data that are
            /// not 128 bytes long and a block already received. The first copy is kept.
            /// </summary>
            public void AddBlock(byte blockNo, byte[] data) {
                if (!this.data.ContainsKey(blockNo)) {
                    reader.AddError(new HardwareError("Not expecting block: " + blockNo.ToString(), false));
                } else if (data.Length != 128) {
                    reader.AddError(new HardwareError("Data block must be 128 bytes.", false));
                } else if (this.data[blockNo] != null) {
                    reader.AddError(BlockError(cardType, blockNo, true));
                } else {
                    this.data[blockNo] = data;
                }
            }

            /// <summary>
            /// Returns the first required block still missing, in the dictionary's enumeration
            /// order. It throws once every block is in, so callers check for a null downloadTemp
            /// first.
            /// </summary>
            public byte NextBlock {
                get {
                    foreach (byte n in data.Keys) {
                        if (data[n] == null) {
                            return n;
                        }
                    }
                    throw new InvalidOperationException("No more blocks to read.");
                }
            }

            public bool IsComplete {
                get {
                    foreach (byte n in data.Keys) {
                        if (data[n] == null) {
                            return false;
                        }
                    }
                    return true;
                }
            }

            public byte[] GetBlock(byte blockNo) {
                return data[blockNo];
            }

            /// <summary>
            /// Treats the required blocks as one byte range of 128 per block, so byte 300 is block
            /// 2, offset 44. Returns null when that block is not required.
            /// </summary>
            public byte? GetByte(int byteNoOverall) {
                int block = byteNoOverall / 128;
                if (!GotBlock((byte)block)) {
                    return null;
                } else {
                    int byteInSequence = byteNoOverall % 128;
                    return data[(byte)block][byteInSequence];
                }
            }

            /// <summary>
            /// True for any required block, even one whose data have not arrived.
            /// </summary>
            public bool GotBlock(byte blockNo) {
                return data.ContainsKey(blockNo);
            }

            /// <summary>
            /// Received blocks over required blocks: 3 of 4 gives 75.
            /// </summary>
            public int PercentageComplete {
                get {
                    try {
                        int blocks = 0;
                        foreach (byte block in this.data.Keys) {
                            if (this.data[block] != null) {
                                blocks++;
                            }
                        }
                        int toReturn = (blocks * 100) / this.data.Count;
                        return Math.Min(toReturn, 100);
                    } catch (Exception) {
                        return 0;
                    }
                }
            }

            /// <summary>
            /// The download is flagged incomplete when any required block is missing, as when
            /// DealWithIncompleteDownload finalises it early.
            /// </summary>
            public DownloadData CreateDownloadData() {
                return new DownloadData(CardNumber, PunchDataStatus.Electronic, !IsComplete);
            }
        }
    }
}
