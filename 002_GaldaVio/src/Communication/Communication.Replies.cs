using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GaldaVio.Common;
using GaldaVio.Communication.UsbDevice;

namespace GaldaVio.Communication
{
    /// <summary>
    /// Handles the station's replies: each reply to the current action of the queue is taken
    /// apart and the next action follows; cards put in, taken out and live punches come unasked.
    /// </summary>
    public partial class Communication
    {
        private int _backupWrapAddress = -1;
        private int _sendCount;
        private int _currentCardBlocksRead;

        #region Replies

        private void _onInstructionComplete(object sender, InstructionEventArgs e)
        {
            var instruction = e?.Instruction;
            if (instruction == null)
                return;

            // Listeners and the log see every incoming instruction, including NAKs and bad
            // checksums, before any of the checks below.
            OnInstructionCompleteAsync(this, e);
            OnLogEventAsync(string.Format("IN ::: {0}", _formatLogHexDump(instruction.CommandByte, instruction.Data)), LogLevel.Finest);

            var action = _actions.CurrentAction;
            // A NAK leaves the action at the head of the queue and sends it again. Without a
            // current action it is ignored.
            if (instruction.CommandByte == C_NAK)
            {
                if (action != null)
                    _retryCurrentInstruction();
                return;
            }

            // Only a new instruction with a bad checksum is rejected. It is retried only when its
            // command byte matches the current action; an unasked frame with a bad checksum is
            // just dropped.
            if (instruction.NewInstruction && !instruction.CrcOk)
            {
                OnLogEventAsync(string.Format("Instruction 0x{0:X2} received with a wrong checksum.", instruction.CommandByte), LogLevel.Warning);
                if (action != null && action.Instruction.CommandByte == instruction.CommandByte)
                    _retryCurrentInstruction();
                return;
            }

            // Card in, card out and trigger punches come unasked. They are handled before the
            // match against the current action, so they never consume it or stop its timer.
            switch (instruction.CommandByte)
            {
                case C_CARD5_IN:
                case C_CARD6_IN:
                case C_CARD_CARD_X_IN:
                    _onSiCardIn(instruction);
                    return;
                case C_CARD_OUT:
                    _onSiCardOut(instruction);
                    return;
                case C_PUNCH_TRIGGER:
                    _onTriggerPunch(instruction);
                    return;
            }

            // A reply to some other command leaves the current action queued with its timer
            // running, so a timeout can still retry it.
            if (action == null || action.Instruction == null || action.Instruction.CommandByte != instruction.CommandByte)
            {
                OnLogEventAsync(string.Format("Unexpected instruction 0x{0:X2} ignored.", instruction.CommandByte), LogLevel.Finest);
                return;
            }

            // The timer is stopped and the action taken off the queue before the reply is
            // processed. Follow-up actions that _processReply inserts at index 0 then become the
            // current action and go out next.
            _stopInstructionTimeOutTimer();
            _actions.RemoveCurrent();
            // The try count is kept so that a reply that cannot be used counts as one more try of
            // the same action, not a fresh start.
            var tries = _actionRetryCount;
            _actionRetryCount = 0;

            // _sendNextOrFinish runs only when _sendCount is the same after processing as before
            // it. A handler that already sent the next command changes the count, and a second
            // send would put two commands on the line.
            var sendCount = _sendCount;
            bool done;
            try
            {
                done = _processReply(action, instruction);
            }
            catch (Exception ex)
            {
                OnLogEventAsync(string.Format("Failed to process the reply to '{0}'", action.Description), ex);
                // InsertAt(0) puts the action back ahead of any follow-up that processing queued
                // before it threw, so the same command is sent again first.
                _actions.InsertAt(0, action);
                _actionRetryCount = tries;
                _retryCurrentInstruction();
                return;
            }

            if (!done)
            {
                // the reply was not usable: the action is tried again
                _actions.InsertAt(0, action);
                _actionRetryCount = tries;
                _retryCurrentInstruction();
                return;
            }

            // a handler of the events above may have started the next command already
            if (sendCount == _sendCount)
                _sendNextOrFinish();
        }

        /// <summary>
        /// Sends the next queued action, or, with none left, reports the station as idle.
        /// </summary>
        private void _sendNextOrFinish()
        {
            if (_actions.CurrentAction != null)
            {
                _sendCurrentInstruction();
                return;
            }

            DeviceState = DeviceState.D0Online;
            OnProgressCompleted();
        }

        /// <summary>
        /// Takes the reply to the action apart; false when it cannot be used.
        /// </summary>
        private bool _processReply(ActionItem action, Instruction instruction)
        {
            // Null data becomes an empty array, so the length checks in the handlers reject it
            // instead of throwing.
            var data = instruction.Data ?? new byte[0];
            switch (action.Command)
            {
                case Command.SetMsMode:
                case Command.GetMsMode:
                    // A reply too short for the mode byte still counts as done; the master mode
                    // keeps its earlier value.
                    if (data.Length >= 3)
                        _device.MasterMode = data[2];
                    return true;

                case Command.GetSystemData:
                    // A GetSystemData action may carry a GET_STDDATA instruction to restore
                    // defaults. The reply's command byte decides which parser runs.
                    if (instruction.CommandByte == C_GET_STDDATA)
                        return _onDefaultSystemData(data);
                    return _onSystemData(data);

                case Command.GetMassStartTime:
                    // Bytes 6-9 form a four-byte punch record. A byte 7 of 0xEE or above means no
                    // mass start time is stored, and an empty punch is kept instead.
                    if (data.Length >= 10 && data[7] < 0xEE)
                        _device.MassStartTime = _cardPunch(data, 6, OperatingMode.Start, string.Empty, true);
                    else
                        _device.MassStartTime = new CardPunchData();
                    // Both branches end the system data read, so the configuration is reported
                    // whether or not a mass start time exists.
                    _finishSystemDataRead();
                    return true;

                case Command.GetTime:
                case Command.SetTime:
                    return _onTime(action, data);

                case Command.SetBaud:
                    if (data.Length < 3)
                        return false;
                    // A byte 2 of zero means low speed; any other value means high speed.
                    CurrentBaudRate = data[2] == 0 ? DeviceBaudrate.LowSpeed : DeviceBaudrate.HighSpeed;
                    OnLogEventAsync(string.Format("Changing baudrate to {0}", CurrentBaudRate), LogLevel.Info);
                    // The reply came at the old rate, so the port is closed, switched and reopened
                    // in that order before anything else is sent.
                    _deviceClose(true);
                    _setDeviceBaudrate(CurrentBaudRate);
                    _deviceOpen();
                    return true;

                case Command.GetBackupMemory:
                    return _onBackupMemory(action, data);

                case Command.GetSiCardData:
                    return _onSiCardData(instruction);

                case Command.WriteSiCardData:
                    _cardConfigInstructionIndex++;
                    // Acknowledged writes as a percentage: 3 of 12 gives 25. A count of 0 gives
                    // 100 rather than dividing by zero.
                    OnSiCardWriteProgressChanged(_cardConfigInstructionCount > 0 ? _cardConfigInstructionIndex * 100 / _cardConfigInstructionCount : 100);
                    // After RemoveCurrent the current action is the next one queued. Completion is
                    // reported once that is no longer a card write, that is after the last write
                    // of the batch.
                    if (_actions.CurrentAction == null || _actions.CurrentAction.Command != Command.WriteSiCardData)
                        OnSiCardWriteCompleted(_currentCard);
                    return true;

                default:
                    // writes, clear, switch off and reset are only acknowledged
                    return true;
            }
        }

        #endregion

        #region System data

        private void _enqueueGetSystemData()
        {
            _actions.Enqueue(new ActionItem(Command.GetSystemData, new Instruction(C_GET_SYSDATA, new byte[] { 0x00, 0x80 }), 2000) { Description = "GetSystemData" });
        }

        /// <summary>
        /// One chunk of system data: address, bytes. Further chunks are asked for until the
        /// product's system data is complete.
        /// </summary>
        private bool _onSystemData(byte[] data)
        {
            // At least one data byte must follow the two header bytes and the address.
            if (data.Length < 4)
                return false;

            var address = data[2];
            var chunk = new byte[data.Length - 3];
            Array.Copy(data, 3, chunk, 0, chunk.Length);
            // A chunk at address 0 starts a new read, so system data gathered before is dropped.
            if (address == 0)
                _systemData = null;

            // The range is inclusive: 128 bytes from address 0 cover 0..127.
            _parseSystemData(0, ref _device, chunk, address, address + chunk.Length - 1);

            var end = address + chunk.Length;
            var length = _systemDataReadLength;
            // These products are read to 256 bytes instead of the usual length.
            if (_device.Product.ProductType == ProductType.GsmDn || _device.Product.ProductType == ProductType.Galnera || _device.Product.ProductType == ProductType.GalneraDn)
                length = 256;

            if (end < length)
            {
                // The next chunk starts where this one ended and asks for at most 128 bytes. For a
                // length of 256 after a first chunk of 128, it asks for (128, 128). Since end
                // stays below length, it fits the address byte. InsertAt(0) reads it before
                // anything else queued.
                _actions.InsertAt(0, new ActionItem(Command.GetSystemData, new Instruction(C_GET_SYSDATA, new byte[] { (byte)end, (byte)Math.Min(0x80, length - end) }), 2000) { Description = "GetSystemData" });
                return true;
            }

            OnProgressChanged(50);
            // In printout mode the mass start time is read next, and the read is finished in that
            // reply's handler instead of here.
            if (_device.OperatingMode == OperatingMode.Printout)
            {
                _actions.InsertAt(0, new ActionItem(Command.GetMassStartTime, new Instruction(C_GET_STDDATA, new byte[] { 0x41 }), 2000) { Description = "GetMassStartTime" });
                return true;
            }

            _finishSystemDataRead();
            return true;
        }

        private void _finishSystemDataRead()
        {
            _getBsBatteryUsage(ref _device);
            // The read length goes back to 128, so a longer read set up for one pass does not
            // carry over to the next.
            _systemDataReadLength = 128;
            var after = _afterSystemDataRead;
            // The callback is cleared before it runs, so it fires once, and a callback that starts
            // another read can set a new one.
            _afterSystemDataRead = null;
            if (after != null)
                after();
            else
                OnStationConfigRead(_device, _isDefaultConfig);
        }

        /// <summary>
        /// The default settings kept in the station (address, bytes) are written back as its
        /// settings.
        /// </summary>
        private bool _onDefaultSystemData(byte[] data)
        {
            if (data.Length < 4)
                return false;
            // The copy starts at byte 2, so the address stays in front as SET_SYSDATA takes it.
            // InsertAt(0) writes the defaults before anything else queued.
            var values = new byte[data.Length - 2];
            Array.Copy(data, 2, values, 0, values.Length);
            _actions.InsertAt(0, new ActionItem(Command.SetSystemData, new Instruction(C_SET_SYSDATA, values), 2000) { Description = "RestoreDefaultSettings" });
            return true;
        }

        /// <summary>
        /// The system data bytes 113..127 (mode, code number, protocol flags, last change, working
        /// time) for the configuration, with the address in front as SET_SYSDATA takes them; for
        /// an SRR dongle the bytes 52..63 (channel, telegram mode, handshake mode, Air+ protocol).
        /// </summary>
        private byte[] _buildSystemDataToWrite(GaldavioDevice configuration)
        {
            // Without a full 128-byte read, 128 zero bytes stand in, so every bit kept "as read"
            // below becomes 0.
            var current = _device.CurrentSystemData != null && _device.CurrentSystemData.Length >= 128
                ? _device.CurrentSystemData
                : Helper.CreateInitializedByteArray(128, 0x00);
            var boardVersion = _device.Product.BoardVersion;

            if (_device.Product.ProductFamily == ProductFamily.SimSrr)
            {
                // Where and from which firmware the read side takes each setting; the bytes
                // between, and those the firmware does not take, are written back as read.
                var dongle = new byte[13];
                dongle[0] = 52;
                // Index n of this array holds system data byte 51+n: index 1 is byte 52 and index
                // 10 is byte 61.
                Array.Copy(current, 52, dongle, 1, 12);
                dongle[1] = (byte)configuration.SimSrrChannel;
                if (_device.FirmwareVersionValue >= 450)
                    dongle[10] = configuration.SimSrrTelegramMode;
                if (_device.FirmwareVersionValue >= 402)
                    dongle[11] = configuration.SimSrrHandshakeMode;
                if (_device.FirmwareVersionValue >= 312)
                    dongle[12] = configuration.SimSrrUseModD3Protocol;
                return dongle;
            }

            // The low five bits hold the operating mode, bit 5 the beacon mode and bits 6-7 the
            // radio mode. Any other radio setting leaves bits 6-7 at 0.
            var mode = (int)configuration.OperatingMode & 0x1F;
            if (configuration.BeaconModeFlags == BeaconTimingMode.On)
                mode |= 0x20;
            switch (configuration.SrRadioFlags)
            {
                case AirPlusRadioMode.SrRadioSendLast:
                    mode |= 0x40;
                    break;
                case AirPlusRadioMode.SrRadioSendAll:
                    mode |= 0x80;
                    break;
                case AirPlusRadioMode.SrRadioSendAllNew:
                    mode |= 0xC0;
                    break;
            }

            // Boards from version 10 on take one high code bit, older boards two. Code 300 (0x12C)
            // gives high 1 and low 0x2C. Code 600 (0x258) on a version 10 board keeps high 0 and
            // is stored as 88.
            var codeHigh = (configuration.CodeNumber >> 8) & (boardVersion >= 10 ? 0x01 : 0x03);
            // Bits 7, 6, 2 and 0 of byte 115 are cleared before being set from the configuration;
            // the other bits keep their read value.
            var byte115 = current[SYSADR_SM_CNH] & ~(0xC0 | 0x05);
            byte115 |= codeHigh << 6;
            if (configuration.SignalMaskFlags.AcousticSignal)
                byte115 |= 0x04;
            if (configuration.SignalMaskFlags.OpticalSignal)
                byte115 |= 0x01;

            // Bits 0-3 and 5 are set from the configuration; bits 4, 6 and 7 keep their read
            // value. Bit 0 is inverted: it is set when legacy mode is off.
            var flags = current[SYSADR_CPC] & ~(0x01 | 0x02 | 0x04 | 0x08 | 0x20);
            if (!configuration.LegacyProtocolMode)
                flags |= 0x01;
            if (configuration.AutoSendMode)
                flags |= 0x02;
            if (configuration.CommunicationMode)
                flags |= 0x04;
            if (configuration.SprintMode)
                flags |= 0x08;
            if (configuration.StopIfBackupFull)
                flags |= 0x20;

            var now = DateTime.Now;
            // The clock is written as the PM flag and seconds of the half day. 15:30:00 is 55800
            // s, giving flag 1 and 12600 = 0x3138, so the bytes are 0x31 and 0x38.
            var seconds = (int)now.TimeOfDay.TotalSeconds;
            // The working time is limited to 2..5759 minutes: 0 becomes 2. It is written high byte
            // first.
            var minutes = (int)Math.Max(2, Math.Min(5759, configuration.OperatingTime.TotalMinutes));
            var data = new byte[]
            {
                SYSADR_MO,
                (byte)mode,
                (byte)(configuration.CodeNumber & 0xFF),
                (byte)byte115,
                (byte)flags,
                (byte)(now.Year % 100), (byte)now.Month, (byte)now.Day,
                (byte)(seconds >= 43200 ? 1 : 0),
                (byte)((seconds % 43200) >> 8), (byte)(seconds % 43200),
                current[SYSADR_TOT_DOW], current[SYSADR_TOT_TIMH], current[SYSADR_TOT_TIML],
                (byte)(minutes >> 8), (byte)minutes,
            };
            // Firmware 700 and later store the working time low byte first: 300 minutes (0x012C)
            // becomes 0x2C, 0x01.
            if (_device.FirmwareVersionValue >= 700)
            {
                data[14] = (byte)minutes;
                data[15] = (byte)(minutes >> 8);
            }
            return data;
        }

        /// <summary>
        /// Decodes the system data layout of BS stations with firmware 700 and later: the working
        /// time is stored low byte first and the battery voltage in one byte at offset 80.
        /// </summary>
        private void _parseBsFw700SystemData(int moduleIndex, ref GaldavioDevice currDevice, byte from)
        {
            var array = _systemData[moduleIndex].ToArray();
            if (array.Length < 128)
                return;

            var family = currDevice.Product.ProductFamily;
            var isBs11 = family == ProductFamily.Bs11LoopAntenna || family == ProductFamily.Bs11Large || family == ProductFamily.Bs11Small;

            currDevice.BatteryDate = _getDate(array[SYSADR_BATT_YEAR], array[SYSADR_BATT_MONTH], array[SYSADR_BATT_DAY]);
            // BitConverter uses the machine's byte order. On a little-endian host the reversed
            // order makes byte 24 the most significant. The value is divided by 3600.
            currDevice.BatteryCapacity = BitConverter.ToUInt32(new[] { array[27], array[26], array[25], array[24] }, 0) / 3600.0;
            // Values of 100000 or more are shown as 0. All four bytes at 0xFF would give about
            // 1193046.
            if (currDevice.BatteryCapacity >= 100000)
                currDevice.BatteryCapacity = 0;
            // 0xFF in byte 52 marks the consumption as unknown and yields -1.
            currDevice.BatteryCapacityConsumed = array[52] == 0xFF ? -1 : BitConverter.ToUInt32(new[] { array[55], array[54], array[53], array[52] }, 0) / 3600.0;
            // BS11 stations report 256 as the pointer. For the others the mask keeps 20 bits, at
            // most 0xFFFFF.
            currDevice.BackupMemoryPointer = isBs11 ? 256 : BitConverter.ToInt32(new[] { array[34], array[33], array[29], array[28] }, 0) & 0xFFFFF;
            currDevice.BackupMemoryFull = array[SYSADR_BCKF] & 0x7F;
            currDevice.EwdCounter = array[SYSADR_EWD];
            currDevice.Card6With192Records = array[SYSADR_CARD_BLOCKS] == 0xFF;

            // One byte plus 256, in hundredths of a volt: 94 gives 3.50 V (Medium), 95 gives 3.51
            // V (Ok), 79 gives 3.35 V (Critical).
            currDevice.BatteryVoltage = (array[SYSADR_ADCV_BAT1] + 256) / 100.0;
            currDevice.BatteryVoltageStatus = currDevice.BatteryVoltage < 2.5 ? BatteryHealthStatus.NotSet
                : currDevice.BatteryVoltage <= 3.35 ? BatteryHealthStatus.Critical
                : currDevice.BatteryVoltage <= 3.5 ? BatteryHealthStatus.Medium
                : BatteryHealthStatus.Ok;

            currDevice.BootVersion = Encoding.GetEncoding("iso8859-1").GetString(array, SYSADR_BOOT_V3, 4);
            // The eight bytes are reversed, so on a little-endian host byte 100 is the most
            // significant.
            currDevice.AllowedFunctionModes = BitConverter.ToUInt64(new[] { array[107], array[106], array[105], array[104], array[103], array[102], array[101], array[100] }, 0);

            // Bit 6 of byte 115 becomes code bit 8: with the bit set and a low byte of 0x2C, the
            // code is 300.
            currDevice.CodeNumber = ((array[SYSADR_SM_CNH] & 0x40) << 2) + array[SYSADR_CNL];
            var opMode = array[SYSADR_MO] & 0x1F;
            currDevice.OperatingMode = Enum.IsDefined(typeof(OperatingMode), opMode) ? (OperatingMode)opMode : OperatingMode.Unknown;
            currDevice.SignalMaskFlags.AcousticSignal = (array[SYSADR_SM_CNH] & 0x04) == 0x04;
            currDevice.SignalMaskFlags.OpticalSignal = (array[SYSADR_SM_CNH] & 0x01) == 0x01;
            currDevice.SrRadioFlags = AirPlusRadioMode.NotSetOrDisabled;
            // The radio bits are decoded only for operating modes above 16; lower modes always
            // read as not set.
            if (opMode > 16)
            {
                switch (array[SYSADR_MO] & 0xC0)
                {
                    case 0x40:
                        currDevice.SrRadioFlags = AirPlusRadioMode.SrRadioSendLast;
                        break;
                    case 0x80:
                        currDevice.SrRadioFlags = AirPlusRadioMode.SrRadioSendAll;
                        break;
                    case 0xC0:
                        currDevice.SrRadioFlags = AirPlusRadioMode.SrRadioSendAllNew;
                        break;
                }
            }
            currDevice.BeaconModeFlags = (array[SYSADR_MO] & 0x20) == 0x20 ? BeaconTimingMode.On : BeaconTimingMode.Off;
            // In DControl mode the code number doubles as the special mode when it is a defined
            // value.
            currDevice.OperatingModeAirPlusSpecialMode = currDevice.OperatingMode == OperatingMode.DControl && Enum.IsDefined(typeof(AirPlusSpecialMode), currDevice.CodeNumber)
                ? (AirPlusSpecialMode)currDevice.CodeNumber
                : AirPlusSpecialMode.NotSetOrDisabled;

            // Bit 0 is inverted compared with the flags below: clear means legacy protocol.
            currDevice.LegacyProtocolMode = (array[SYSADR_CPC] & 0x01) != 0x01;
            currDevice.AutoSendMode = (array[SYSADR_CPC] & 0x02) == 0x02;
            currDevice.CommunicationMode = (array[SYSADR_CPC] & 0x04) == 0x04;
            currDevice.SprintMode = (array[SYSADR_CPC] & 0x08) == 0x08;
            currDevice.StopIfBackupFull = (array[SYSADR_CPC] & 0x20) == 0x20;

            var modified = _getDate(array[SYSADR_POT_YY], array[SYSADR_POT_MM], array[SYSADR_POT_DD]);
            var halfDaySeconds = array[SYSADR_POT_TIMH] * 256 + array[SYSADR_POT_TIML];
            if (modified != DateTime.MinValue && halfDaySeconds < 43200)
                modified = modified.AddSeconds(halfDaySeconds + 43200 * (array[SYSADR_POT_DOW] % 2));
            currDevice.LastConfigModification = modified;

            // This layout stores the working time low byte first, so the VALH byte is the low one.
            // It is limited to 2..5759 minutes like the write side.
            var operatingMinutes = array[SYSADR_OFF_VALH] + 256 * array[SYSADR_OFF_VALL];
            currDevice.OperatingTime = TimeSpan.FromMinutes(Math.Max(2, Math.Min(5759, operatingMinutes)));
        }

        /// <summary>
        /// Two-digit year, month and day as the station stores dates; MinValue when invalid.
        /// </summary>
        private static DateTime _getDate(byte year, byte month, byte day)
        {
            try
            {
                // Out-of-range values, such as month 0 or the 0xEE of an unset field, end in
                // MinValue through the catch. Year 0xFF gives 2255 and is accepted.
                return new DateTime(2000 + year, month, day);
            }
            catch (ArgumentOutOfRangeException)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Names and identifies the product from the product bytes (system data 11 and 12) and
        /// the configuration byte 4 (board version, bit 7: SRR module attached).
        /// </summary>
        private Product _getProduct(byte productLow, byte productHigh, byte configuration, out bool attachedSrrModule)
        {
            var product = new Product();
            var value = (productHigh << 8) | productLow;
            // A configuration byte of 0xFF means no configuration: no SRR module and board version
            // 0.
            attachedSrrModule = configuration != 0xFF && (configuration & 0x80) == 0x80;

            product.ProductConfiguration = (ushort)value;
            product.ProductType = Enum.IsDefined(typeof(ProductType), value) ? (ProductType)value : ProductType.NotSet;
            // The family comes from the low product byte alone, while the type uses both bytes
            // (high 0x12 and low 0x34 give 0x1234).
            product.ProductFamily = Enum.IsDefined(typeof(ProductFamily), (int)productLow) ? (ProductFamily)productLow : ProductFamily.NotSet;
            product.BoardVersion = configuration == 0xFF ? (byte)0 : (byte)(configuration & 0x7F);

            switch (product.ProductType)
            {
                case ProductType.Bsm7:
                case ProductType.Bsm8:
                case ProductType.Bsm9:
                    product.ProductInterface = ProductInterface.UsbVcp;
                    break;
                case ProductType.NotSet:
                    product.ProductInterface = ProductInterface.NotSet;
                    break;
                default:
                    product.ProductInterface = ProductInterface.Rs232;
                    break;
            }
            // A USB HID connection overrides the interface implied by the product type.
            if (_deviceConnection != null && _deviceConnection.DeviceType == DeviceType.UsbHid)
                product.ProductInterface = ProductInterface.UsbHid;

            switch (product.ProductType)
            {
                case ProductType.SimSrr: product.ProductString = "SRR dongle"; break;
                case ProductType.GsmDn: product.ProductString = "SI-GSM data node"; break;
                case ProductType.Bs8SiMaster: product.ProductString = "BS8-SI-Master"; break;
                case ProductType.Bsf8Ostarter: product.ProductString = "BSF8-o-Starter"; break;
                case ProductType.Bsf7: product.ProductString = "BSF7"; break;
                case ProductType.Bsf8: product.ProductString = "BSF8"; break;
                case ProductType.Bsf9: product.ProductString = "BSF9"; break;
                case ProductType.Bs11LoopAntenna: product.ProductString = "BS11 loop antenna"; break;
                case ProductType.Galnera: product.ProductString = "Galnera"; break;
                case ProductType.GalneraDn: product.ProductString = "Galnera data node"; break;
                case ProductType.Bsm7: product.ProductString = "BSM7"; break;
                case ProductType.Bsm8: product.ProductString = "BSM8"; break;
                case ProductType.Bsm9: product.ProductString = "BSM9"; break;
                case ProductType.Bs7S: product.ProductString = "BS7-S"; break;
                case ProductType.Bs11Large: product.ProductString = "BS11 large"; break;
                case ProductType.Bs7P: product.ProductString = "BS7-P"; break;
                case ProductType.Bs11Small: product.ProductString = "BS11 small"; break;
                default: product.ProductString = string.Format("Unknown (0x{0:X4})", value); break;
            }

            return product;
        }

        #endregion

        #region Time

        private void _enqueueSetTime()
        {
            // SetTime starts with a GET_TIME, so the round trip is measured before the time is
            // written.
            _actions.Enqueue(new ActionItem(Command.SetTime, new Instruction(C_GET_TIME), 2000) { Description = "Get SetSystemTime", RetryWaitTimeMs = 500 });
        }

        /// <summary>
        /// The station's clock: year-2000, month, day, day of week and half day, seconds of the
        /// half day (high, low), 1/256 s, after the code number.
        /// </summary>
        private bool _onTime(ActionItem action, byte[] data)
        {
            // The action's own command byte tells the reply to SET_TIME apart from the GET_TIME
            // that SetTime sends first.
            if (action.Instruction.CommandByte == C_SET_TIME)
            {
                // the time was set; it is read back to report the station's new clock
                _actions.InsertAt(0, new ActionItem(Command.GetTime, new Instruction(C_GET_TIME), 2000) { Description = "GetTimeAfterSet", RetryWaitTimeMs = 500 });
                return true;
            }

            if (data.Length < 8)
                return false;

            var received = DateTime.Now;
            var stationTime = _getDate(data[2], data[3], data[4]);
            if (stationTime == DateTime.MinValue)
                return false;
            // The PM bit adds 43200 s: bit 0 set and 0x31, 0x38 give 55800 s, that is 15:30:00.
            // The other bits of byte 5 are not used here.
            stationTime = stationTime.AddSeconds((data[6] << 8) + data[7] + 43200 * (data[5] & 0x01));
            if (data.Length >= 9)
                stationTime = stationTime.AddMilliseconds(data[8] * 1000 / 256);

            // Without a recorded send time, the send time is taken to equal the receive time, so
            // the round trip is 0.
            var sent = _device.DeviceTime.PcGetTimeSend == DateTime.MinValue ? received : _device.DeviceTime.PcGetTimeSend;
            _device.DeviceTime.PcGetTimeReceived = received;
            _device.DeviceTime.StationGetTimeReceived = stationTime;
            _device.DeviceTime.RoundTripTimeMs = (int)(received - sent).TotalMilliseconds;
            // The station time is compared with the midpoint of the round trip. Sent at
            // 10:00:00.000 and received at .080 gives a round trip of 80 ms and a midpoint of
            // .040.
            _device.DeviceTime.StationToPcTimeDiff = stationTime - sent.AddMilliseconds(_device.DeviceTime.RoundTripTimeMs / 2.0);

            if (action.Command == Command.SetTime)
            {
                // the round trip is known now: the time is set with half of it added
                var secs = _device.DeviceTime.RoundTripTimeMs / 2;
                // The retry limit of the first step carries over to the set.
                _actions.InsertAt(0, new ActionItem(Command.SetTime, new Instruction(C_SET_TIME, _getSystemTime(secs)), 2000) { Description = "Get SetSystemTime", MaxRetryCount = action.MaxRetryCount, RetryWaitTimeMs = 500 });
                return true;
            }

            // The description tells the read-back after a set apart from a plain time read.
            if (action.Description == "GetTimeAfterSet")
                OnDeviceTimeSet(_device.DeviceTime);
            else
                OnDeviceTimeReceived(_device.DeviceTime);
            return true;
        }

        #endregion

        #region Backup memory

        /// <summary>
        /// Plans the backup read from the system data just read: records from address 256 up to
        /// the backup pointer, or, once the memory has run over, from the pointer to the end and
        /// then from 256 to the pointer.
        /// </summary>
        private void _startBackupRead()
        {
            _backupMemory = new List<byte>();
            _backupPunchRecords = new List<CardPunchData>();
            _backupCards = new List<GaldavioCard>();
            _backupCurrCard = null;
            _backupCompleteCard();

            // Readout and printout stations keep whole cards as 128-byte records. Other modes keep
            // punch records of 8 bytes, or 6 in legacy mode.
            _backupContainsCompleteCards = _device.OperatingMode == OperatingMode.Readout || _device.OperatingMode == OperatingMode.Printout;
            _backupRecordSize = _backupContainsCompleteCards ? 128 : (_device.LegacyProtocolMode ? 6 : 8);
            // The largest multiple of the record size up to 128, so a read never splits a record.
            // 6-byte records give 126 bytes (21 records); 8- and 128-byte records give 128.
            _backupBlockSize = (byte)(128 / _backupRecordSize * _backupRecordSize);
            _backupStartAddress = 0x100;
            // The size is in KB: 64 gives 65536. A size of 0 or 0xFF falls back to 0x20000 (128
            // KB).
            _backupMemorySize = _device.BackupMemorySize > 0 && _device.BackupMemorySize != 0xFF ? _device.BackupMemorySize * 1024 : 0x20000;
            // The pointer is held between 0x100 and the memory size.
            var pointer = Math.Max(_backupStartAddress, Math.Min(_device.BackupMemoryPointer, _backupMemorySize));

            if (_device.BackupMemoryFull != 0)
            {
                _backupCurrentAddress = pointer;
                // The end is rounded down to whole records. With 6-byte records and 0x20000 bytes,
                // 130816 bytes hold 21802 records, so the end is 131068.
                _backupEndAddress = _backupStartAddress + (_backupMemorySize - _backupStartAddress) / _backupRecordSize * _backupRecordSize;
                _backupWrapAddress = pointer;
            }
            else
            {
                _backupCurrentAddress = _backupStartAddress;
                _backupEndAddress = pointer;
                _backupWrapAddress = -1;
            }

            // Not wrapped with pointer 0x500: 1024 bytes, which is 8 blocks of 128 and 128 records
            // of 8 bytes. Blocks are rounded up and records rounded down.
            var total = (_backupEndAddress - _backupCurrentAddress) + (_backupWrapAddress > 0 ? _backupWrapAddress - _backupStartAddress : 0);
            _backupBlocksCount = (total + _backupBlockSize - 1) / _backupBlockSize;
            _backupRecordsCount = total / _backupRecordSize;
            _backupCurrRecordAddress = 0;

            // With the pointer at 256 nothing is read, and the empty result is reported at once.
            if (total <= 0)
            {
                _finishBackupRead();
                return;
            }

            _enqueueBackupRead();
        }

        private void _enqueueBackupRead()
        {
            // The last chunk can be shorter than a block. The count fits a byte because a block is
            // at most 128.
            var count = Math.Min(_backupBlockSize, _backupEndAddress - _backupCurrentAddress);
            var address = _backupCurrentAddress;
            // The address goes high byte first in three bytes: 0x012340 becomes 0x01, 0x23, 0x40.
            _actions.InsertAt(0, new ActionItem(Command.GetBackupMemory, new Instruction(C_READ_BACKUP, new byte[] { (byte)(address >> 16), (byte)(address >> 8), (byte)address, (byte)count }), 3000)
            {
                Description = "GetBackupMemory",
                AllowResume = true,
            });
        }

        /// <summary>
        /// One chunk of backup memory: three address bytes, then the bytes.
        /// </summary>
        private bool _onBackupMemory(ActionItem action, byte[] data)
        {
            if (data.Length < 5)
                return false;
            var address = (data[2] << 16) | (data[3] << 8) | data[4];
            var chunk = new byte[data.Length - 5];
            Array.Copy(data, 5, chunk, 0, chunk.Length);

            // Galnera course data skips the address checks. Chunks are gathered until the next
            // queued action is no longer one of them.
            if (action.Description == "GalneraReadCourses")
            {
                _backupMemory.AddRange(chunk);
                if (_actions.CurrentAction == null || _actions.CurrentAction.Description != "GalneraReadCourses")
                {
                    _device.CurrentBackupMemory = _backupMemory.ToArray();
                    OnStationConfigRead(_device, false);
                }
                return true;
            }

            // A chunk for another address, or an empty one, fails the action, so the same address
            // is asked again and chunks stay in order.
            if (address != _backupCurrentAddress || chunk.Length == 0)
                return false;

            _backupMemory.AddRange(chunk);
            // Only whole records are parsed; trailing bytes are still kept in _backupMemory.
            for (var offset = 0; offset + _backupRecordSize <= chunk.Length; offset += _backupRecordSize)
            {
                var record = new byte[_backupRecordSize];
                Array.Copy(chunk, offset, record, 0, _backupRecordSize);
                // This counts records read and is compared with _backupRecordsCount for progress.
                _backupCurrRecordAddress++;

                if (_backupContainsCompleteCards)
                {
                    _backupParseCardMemoryBlock(record);
                    OnBackupMemoryBlockReceived(record);
                }
                else if (_parsePunchMemoryRecord(record, out var punch))
                {
                    punch.Source = StampSource.Backup;
                    punch.MemoryPointer = (uint)(address + offset);
                    // Ids are 1-based in read order and count only records that parsed as punches.
                    punch.Id = _backupPunchRecords.Count + 1;
                    _backupPunchRecords.Add(punch);
                }
            }

            _backupCurrentAddress += chunk.Length;
            // Blocks are derived from the bytes gathered and rounded up: 300 bytes of 128-byte
            // blocks count as 3.
            var blocksRead = (_backupMemory.Count + _backupBlockSize - 1) / _backupBlockSize;
            OnBackupReadProgressChanged(blocksRead, _backupBlocksCount, _backupCurrRecordAddress, _backupRecordsCount, _backupBlocksCount > 0 ? blocksRead * 100 / _backupBlocksCount : 100);

            // After the part from the pointer to the end, a wrapped memory is read from 256 up to
            // the pointer. Clearing the wrap address makes this happen only once.
            if (_backupCurrentAddress >= _backupEndAddress && _backupWrapAddress > 0)
            {
                _backupCurrentAddress = _backupStartAddress;
                _backupEndAddress = _backupWrapAddress;
                _backupWrapAddress = -1;
            }

            if (_backupCurrentAddress < _backupEndAddress)
            {
                _enqueueBackupRead();
                return true;
            }

            // The read is complete, so there is no resumable action left.
            _actions.LastResumeableAction = null;
            _finishBackupRead();
            return true;
        }

        private void _finishBackupRead()
        {
            _device.CurrentBackupMemory = _backupMemory.ToArray();
            if (_backupContainsCompleteCards)
            {
                _backupCompleteCard();
                OnBackupMemoryReadCompletedAsync(_backupCards.ToArray());
            }
            else
            {
                OnBackupMemoryReadCompletedAsync(_backupPunchRecords.ToArray());
            }
        }

        #endregion

        #region Cards in the station and live punches

        private void _onSiCardIn(Instruction instruction)
        {
            var data = instruction.Data;
            // The card number is in bytes 2-5.
            if (data == null || data.Length < 6)
                return;

            CurrentSiid = Helper.GetSiidFromBytes(new[] { data[2], data[3], data[4], data[5] });
            _currentCard = new GaldavioCard { Siid = CurrentSiid, ReadoutDateTime = DateTime.Now };
            _currentCard.CardSeries = data[2];
            IsSiCardPresent = true;
            OnLogEventAsync(string.Format("SI-Card #{0} ({1}) inserted", CurrentSiid, _currentCard.CardType), LogLevel.Info);
            OnSiCardIn(_currentCard);

            // With the Never or CardDetect flag, or the mode Off, the card is only reported and
            // not read.
            if ((CardsReadMode & (CardsReadMode.Never | CardsReadMode.CardDetect)) != 0 || CardsReadMode == CardsReadMode.Off)
                return;

            _initReadSiCard(CardsReadMode, 0, true);
        }

        private void _onSiCardOut(Instruction instruction)
        {
            IsSiCardPresent = false;
            // The card is taken before the queue is cleared, so listeners still get the card that
            // was read.
            var card = _currentCard;
            OnLogEventAsync(string.Format("SI-Card #{0} removed", CurrentSiid), LogLevel.Info);

            // a read of the card that was taken out cannot go on
            if (_actions.CurrentAction != null && (_actions.CurrentAction.Command == Command.GetSiCardData || _actions.CurrentAction.Command == Command.WriteSiCardData))
            {
                _stopInstructionTimeOutTimer();
                // Everything queued is dropped, not only the card read or write.
                _actions.Clear();
                DeviceState = DeviceState.D0Online;
            }

            OnSiCardOut(card);
        }

        /// <summary>
        /// A punch the station sends on its own (auto send): code number, card number, time and
        /// memory address.
        /// </summary>
        private void _onTriggerPunch(Instruction instruction)
        {
            var data = instruction.Data;
            // The first 13 bytes, header included, are handed to the record parser; any later
            // bytes are ignored.
            if (data == null || data.Length < 13)
                return;
            var record = new byte[13];
            Array.Copy(data, 0, record, 0, 13);
            if (!_parsePunchMemoryRecord(record, out var punch))
                return;
            punch.Source = StampSource.Online;
            OnTriggerPunchReceivedAsync(punch);
        }

        /// <summary>
        /// Queues the read of the first block of the card in the station.
        /// </summary>
        private void _cmdGetSiCardData()
        {
            _currentCardReadStart = DateTime.Now;
            _currentCardBlocksRead = 0;
            // Eight slots for blocks 0-7; higher block numbers are refused in _onSiCardData.
            _currentCard.BlockData = new byte[8][];
            _currentCard.ControlPunchList = new List<CardPunchData>();
            // -1 gives the most blocks the card type can hold, because the punch count is not
            // known until block 0 is read.
            _currentCardMaxBlock = (byte)_cardMaxBlock(_currentCard.CardType, -1);
            _actions.Enqueue(_cardReadAction(0));
            _startActions();
        }

        private ActionItem _cardReadAction(byte block)
        {
            Instruction instruction;
            switch (_currentCard.CardType)
            {
                case CardType.Card5:
                case CardType.Card_5R:
                case CardType.Card_5U:
                    instruction = new Instruction(C_CARD5_DATA);
                    break;
                case CardType.Card6:
                    instruction = new Instruction(C_CARD6_DATA, new[] { block });
                    break;
                default:
                    instruction = new Instruction(C_READ_CARDX_BLOCK, new[] { block });
                    break;
            }
            return new ActionItem(Command.GetSiCardData, instruction, 2000) { Description = "GetSiCardData", MaxRetryCount = CARD_BLOCK_READ_TRIES };
        }

        /// <summary>
        /// The last block that holds data of a card of the type with the given punch count (a
        /// count below 0 for the most a card of the type can hold).
        /// </summary>
        private static int _cardMaxBlock(CardType cardType, int punchCount)
        {
            switch (cardType)
            {
                case CardType.Card5:
                case CardType.Card_5R:
                case CardType.Card_5U:
                    return 0;
                case CardType.Card8:
                case CardType.Card9:
                case CardType.PCard:
                case CardType.TCard:
                case CardType.ComCardUp:
                    return 1;
                case CardType.Card6:
                    // Card 6 with up to 64 punches reads up to block 7. Beyond that: 65 or 96
                    // punches give block 2, 97 gives 3 and 192 gives 5.
                    return punchCount < 0 ? 7 : punchCount <= 64 ? 7 : 2 + (punchCount - 65) / 32;
                default:
                    // The result is at least 3, plus one block per 32 punches, rounded up: 0
                    // punches give 3, 1 or 32 give 4, 33 give 5 and 128 give 7.
                    return punchCount < 0 ? 7 : Math.Max(3, 3 + (punchCount + 31) / 32);
            }
        }

        /// <summary>
        /// The block read after the given one, or -1 when the card is complete. Card 6 keeps
        /// punches 1-64 in blocks 6 and 7 and the next ones in blocks 2 to 5.
        /// </summary>
        private int _cardNextBlock(int block)
        {
            // The punch count comes from block 0, so block 0 must be parsed before this is called.
            var count = _currentCard.ControlPunchPointer;
            switch (_currentCard.CardType)
            {
                case CardType.Card5:
                case CardType.Card_5R:
                case CardType.Card_5U:
                    return -1;
                case CardType.Card8:
                case CardType.Card9:
                case CardType.PCard:
                case CardType.TCard:
                case CardType.ComCardUp:
                    return block == 0 ? 1 : -1;
                case CardType.Card6:
                    switch (block)
                    {
                        case 0: return 1;
                        case 1: return count > 0 ? 6 : -1;
                        case 6: return count > 32 ? 7 : -1;
                        // Card 6 reads 0, 1, 6, 7, 2, 3, 4, 5. With 70 punches it stops after
                        // block 2, because 70 is not above 96.
                        case 7: return count > 64 ? 2 : -1;
                        case 5: return -1;
                        default: return count > 64 + (block - 1) * 32 ? block + 1 : -1;
                    }
                default:
                    if (block < 3)
                        return block + 1;
                    if (block == 3)
                        return count > 0 ? 4 : -1;
                    // Blocks 0-3 are always read. Block 4 follows if there are any punches, 5 if
                    // more than 32, 6 if more than 64 and 7 if more than 96.
                    return block < 7 && count > (block - 3) * 32 ? block + 1 : -1;
            }
        }

        /// <summary>
        /// One block of the card in the station: block number (not for card 5), 128 bytes.
        /// </summary>
        private bool _onSiCardData(Instruction instruction)
        {
            var data = instruction.Data ?? new byte[0];
            // A card 5 reply has no block number, so its data starts at byte 2; other replies
            // carry the block number in byte 2 and data from byte 3.
            var offset = instruction.CommandByte == C_CARD5_DATA ? 2 : 3;
            if (data.Length < offset + 128)
                return false;
            var block = instruction.CommandByte == C_CARD5_DATA ? 0 : data[2];
            var blockData = new byte[128];
            Array.Copy(data, offset, blockData, 0, 128);
            // The block number comes from the reply. A number above 7 fails the action and the
            // block is read again.
            if (block > 7)
                return false;

            _currentCard.BlockData[block] = blockData;
            // The block is parsed before the next block is chosen, because that choice depends on
            // the punch count parsed here.
            _cardParseBlock(block, blockData, ref _currentCard);
            _currentCardBlocksRead++;

            var next = _cardNextBlock(block);
            // In blocks mode the read stops after CardReadBlocks blocks, with at least one block
            // read.
            if ((CardsReadMode & CardsReadMode.CardReadBlocksMode) != 0 && _currentCardBlocksRead >= Math.Max((byte)1, CardReadBlocks))
                next = -1;

            // The last block is narrowed once the punch count is known, and is never below the
            // block just read. Progress stays at 99 or below until the read ends: a card 10 with
            // 40 punches has last block 5, so 3 blocks read give 3*100/6 = 50.
            _currentCardMaxBlock = (byte)Math.Max(block, _cardMaxBlock(_currentCard.CardType, _currentCard.ControlPunchPointer));
            OnSiCardReadProgressChanged(block, _currentCardMaxBlock, next < 0 ? 100 : Math.Min(99, _currentCardBlocksRead * 100 / (_currentCardMaxBlock + 1)));

            if (next >= 0)
            {
                // InsertAt(0) reads the next block before anything else queued.
                _actions.InsertAt(0, _cardReadAction((byte)next));
                return true;
            }

            _completeSiCardRead();
            return true;
        }

        private void _cardParseBlock(int block, byte[] data, ref GaldavioCard card)
        {
            switch (card.CardType)
            {
                case CardType.Card5:
                case CardType.Card_5R:
                case CardType.Card_5U:
                    _cardParseCard5Block0(data, ref card);
                    break;
                case CardType.Card6:
                    if (block == 0)
                        _cardParseCard6Block0(data, ref card);
                    else if (block == 1)
                        _cardParseCard6Block1(data, ref card);
                    else
                        _cardParseCard6Block2To7(data, block, ref card);
                    break;
                case CardType.Card8:
                case CardType.Card9:
                case CardType.PCard:
                case CardType.ComCardUp:
                    if (block == 0)
                        _cardParseHtagsBlock0(data, ref card);
                    else
                        _cardParseHtagsBlock1(data, ref card);
                    break;
                case CardType.TCard:
                    if (block == 0)
                        _cardParseTcardBlock0(data, ref card);
                    else
                        _cardParseTcardBlock1(data, ref card);
                    break;
                default:
                    switch (block)
                    {
                        case 0: _cardParseSiacBlock0(data, ref card); break;
                        case 1: _cardParseSiacBlock1(data, ref card); break;
                        case 2: _cardParseSiacBlock2(data, ref card); break;
                        case 3: _cardParseSiacBlock3(data, ref card); break;
                        default: _cardParseSiacBlock4To7(data, block, ref card); break;
                    }
                    break;
            }
        }

        private void _completeSiCardRead()
        {
            _currentCard.ReadoutDateTime = DateTime.Now;
            // Each card number is listed only once.
            if (!string.IsNullOrEmpty(_currentCard.Siid) && !_cardReadList.Contains(_currentCard.Siid))
                _cardReadList.Add(_currentCard.Siid);
            _connectionKeepAlive = false;

            OnLogEventAsync(string.Format("SI-Card #{0} read in {1:0} ms", _currentCard.Siid, (DateTime.Now - _currentCardReadStart).TotalMilliseconds), LogLevel.Info);
            OnSiCardReadCompleted(_currentCard);

            var readsCards = (CardsReadMode & (CardsReadMode.ReadCards | CardsReadMode.Full | CardsReadMode.ReadCard | CardsReadMode.ReadOutput | CardsReadMode.CardReadBlocksMode)) != 0;
            // Applying personal data and feedback on card in replaces the beep. Otherwise the beep
            // is queued after whatever is already waiting.
            if (_cardConfigAfterRead != null && _cardConfigAfterRead.AutoApplyOnCardIn)
                SetSiCardPersonalDataAndFeedback(_cardConfigAfterRead);
            else if (readsCards || DoSingleBeepWhenCardConfigReadComplete)
                _actions.Enqueue(new ActionItem(Command.BeepIfCardReady, new Instruction(C_BEEP_CARD)) { Description = "BeepIfCardReady" });
        }

        #endregion

        #region Card blocks

        /// <summary>
        /// A four-byte punch record of a card: TD (bit 0 half day, bits 1-3 day of week, bits 6-7
        /// code bits 8 and 9), code number, seconds of the half day (high, low). With ticksInCode
        /// (start and finish), TD bit 7 turns the code byte into 1/256 s.
        /// </summary>
        private CardPunchData _cardPunch(byte[] data, int offset, OperatingMode mode, string siid, bool ticksInCode, bool siacCode = false)
        {
            // The record needs four bytes. A high seconds byte of 0xEE or above marks an empty
            // slot.
            if (offset + 4 > data.Length || data[offset + 2] >= 0xEE)
                return new CardPunchData();

            var td = data[offset];
            var seconds = (data[offset + 2] << 8) + data[offset + 3];
            // Seconds must be within a half day; the PM bit then adds 43200.
            if (seconds >= 43200)
                return new CardPunchData();
            seconds += 43200 * (td & 0x01);

            uint code;
            var ticks = 0;
            var hasTicks = false;
            if (ticksInCode && (td & 0x80) == 0x80)
            {
                code = 0;
                ticks = data[offset + 1];
                hasTicks = true;
            }
            else
            {
                // TD bits 6-7 become code bits 8-9; SIAC codes use bit 6 only. TD 0x40 with a code
                // byte of 0x2C gives 300.
                code = (uint)(data[offset + 1] + ((td & (siacCode ? 0x40 : 0xC0)) << 2));
            }

            var dayOfWeek = (td >> 1) & 0x07;
            // A day of week of 7 is invalid and is replaced with today's.
            if (dayOfWeek > 6)
                dayOfWeek = (int)DateTime.Now.DayOfWeek;
            // The time is counted in 1/256 s from the start of the week: day 1 at 3600 s gives
            // (86400+3600)*256 = 23040000. The largest value, 604799*256+255, fits a uint.
            var punch = new CardPunchData(code, mode, siid, (uint)(dayOfWeek * 86400 * 0x100 + seconds * 0x100 + ticks))
            {
                PunchDateTimeValidMs = hasTicks,
                Source = StampSource.Readout,
                ReadoutDateTime = DateTime.Now,
            };
            return punch;
        }

        private static void _setControlPunch(ref GaldavioCard card, int index, CardPunchData punch)
        {
            // Indexes at or beyond the punch count are dropped. Gaps are filled with empty
            // punches, so list index = punch number - 1.
            if (index < 0 || index >= card.ControlPunchPointer)
                return;
            while (card.ControlPunchList.Count <= index)
                card.ControlPunchList.Add(new CardPunchData());
            card.ControlPunchList[index] = punch;
        }

        /// <summary>
        /// Personal data kept as text fields separated by ';' and ended by 0xEE.
        /// </summary>
        private CardPersonalData _cardParsePersonalDataText(byte[] bytes)
        {
            var length = 0;
            // The text ends at the first 0xEE or 0x00 byte. Missing fields become empty, in the
            // order the write side joins them.
            while (length < bytes.Length && bytes[length] != 0xEE && bytes[length] != 0x00)
                length++;
            var raw = new byte[length];
            Array.Copy(bytes, raw, length);
            var text = Encoding.GetEncoding("iso8859-1").GetString(CardPersonalData.ReplacePrinterCharsetBytes(raw, DefaultSiCardCharacterSet, true));
            var fields = text.Split(';');
            string Field(int i) => i < fields.Length ? fields[i] : string.Empty;
            return new CardPersonalData
            {
                FirstName = Field(0),
                LastName = Field(1),
                Sex = Field(2),
                DateOfBirth = Field(3),
                Club = Field(4),
                Email = Field(5),
                Phone = Field(6),
                City = Field(7),
                Street = Field(8),
                ZipCode = Field(9),
                Country = Field(10),
            };
        }

        private string _cardParseText(byte[] data, int offset, int length)
        {
            var end = offset;
            // The text ends at 0xEE, 0x00 or the field length, whichever comes first, and is
            // trimmed.
            while (end < offset + length && data[end] != 0xEE && data[end] != 0x00)
                end++;
            var raw = new byte[end - offset];
            Array.Copy(data, offset, raw, 0, raw.Length);
            return Encoding.GetEncoding("iso8859-1").GetString(CardPersonalData.ReplacePrinterCharsetBytes(raw, DefaultSiCardCharacterSet, true)).Trim();
        }

        /// <summary>
        /// Card 5 keeps everything in one block: number at 4-6, punch count + 1 at 23, start,
        /// finish and check as half-day seconds at 19, 21 and 25, then 30 punches of three bytes
        /// from 33 (a byte skipped after every fifth) and the codes of punches 31-36.
        /// </summary>
        private void _cardParseCard5Block0(byte[] data, ref GaldavioCard card)
        {
            card.Siid = Helper.GetSiidFromBytes(new byte[] { 0, data[6], data[4], data[5] });
            card.CardSeries = data[6];
            card.BlockData[0] = data;
            var siid = card.Siid;
            // The stored value is one more than the punch count; 0 is held at 0.
            var count = Math.Max(0, data[0x17] - 1);
            card.ControlPunchPointer = count;
            card.ControlPunchList = new List<CardPunchData>();

            CardPunchData Card5Punch(int at, uint code, OperatingMode mode)
            {
                if (data[at] >= 0xEE)
                    return new CardPunchData();
                var seconds = (data[at] << 8) + data[at + 1];
                // Card 5 times are half-day seconds placed on today's date, with no day of week.
                var punch = new CardPunchData(code, mode, siid, DateTime.Today.AddSeconds(seconds)) { Source = StampSource.Readout, ReadoutDateTime = DateTime.Now };
                punch.DayOfWeek = DayOfWeek.NotSetOrInvalid;
                return punch;
            }

            card.StartPunch = Card5Punch(0x13, 0, OperatingMode.Start);
            card.FinishPunch = Card5Punch(0x15, 0, OperatingMode.Finish);
            card.CheckPunch = Card5Punch(0x19, 0, OperatingMode.Check);
            for (var i = 0; i < count && i < 36; i++)
            {
                if (i < 30)
                {
                    // Groups of five three-byte punches start 16 bytes apart: punch 5 is at 33,
                    // punch 6 at 49. The code comes first, then the time.
                    var at = 0x21 + i * 3 + i / 5;
                    _setControlPunch(ref card, i, Card5Punch(at + 1, data[at], OperatingMode.Control));
                }
                else
                {
                    // The byte skipped before each group, 0x20 + 16*k, holds the code of punch
                    // 31+k; these punches have no time.
                    _setControlPunch(ref card, i, new CardPunchData { CodeNumber = data[0x20 + (i - 30) * 16], OperatingMode = OperatingMode.Control, Siid = siid });
                }
            }
        }

        /// <summary>
        /// Card 6 block 0: identifier 0xED at 4-7, number at 10-13, punch count at 18, finish,
        /// start, check and clear at 20, 24, 28 and 32, name, country and club from 48.
        /// </summary>
        private int _cardParseCard6Block0(byte[] data, ref GaldavioCard card)
        {
            card.Siid = Helper.GetSiidFromBytes(new[] { data[10], data[11], data[12], data[13] });
            card.BlockData[0] = data;
            var siid = card.Siid;
            card.ControlPunchPointer = data[0x12];
            card.ControlPunchList = new List<CardPunchData>();
            card.FinishPunch = _cardPunch(data, 0x14, OperatingMode.Finish, siid, true);
            card.StartPunch = _cardPunch(data, 0x18, OperatingMode.Start, siid, true);
            card.CheckPunch = _cardPunch(data, 0x1C, OperatingMode.Check, siid, false);
            card.ClearPunch = _cardPunch(data, 0x20, OperatingMode.Clear, siid, false);

            card.PersonalData.FirstName = _cardParseText(data, 0x30, 20);
            card.PersonalData.LastName = _cardParseText(data, 0x44, 20);
            card.PersonalData.Country = _cardParseText(data, 0x58, 4);
            card.PersonalData.Club = _cardParseText(data, 0x5C, 36);

            return card.ControlPunchPointer > 0 ? 6 : CARD_COMPLETE;
        }

        /// <summary>
        /// Card 6 block 1: the rest of the personal data.
        /// </summary>
        private int _cardParseCard6Block1(byte[] data, ref GaldavioCard card)
        {
            card.BlockData[1] = data;
            card.PersonalData.Street = _cardParseText(data, 0, 20);
            card.PersonalData.City = _cardParseText(data, 20, 16);
            card.PersonalData.Phone = _cardParseText(data, 36, 16);
            card.PersonalData.Email = _cardParseText(data, 52, 36);
            card.PersonalData.ZipCode = _cardParseText(data, 88, 8);
            card.PersonalData.Sex = _cardParseText(data, 96, 4);
            card.PersonalData.DateOfBirth = _cardParseText(data, 100, 10);
            return card.ControlPunchPointer > 0 ? 6 : CARD_COMPLETE;
        }

        /// <summary>
        /// Card 6 punch blocks, 32 punches each: 6 and 7 hold punches 1-64, 2 to 5 punches 65-192.
        /// </summary>
        private int _cardParseCard6Block2To7(byte[] data, int blockNr, ref GaldavioCard card)
        {
            if (blockNr < 2 || blockNr > 7)
                return CARD_COMPLETE;
            card.BlockData[blockNr] = data;
            // Block 6 holds punches 0-31, block 7 holds 32-63, block 2 holds 64-95, and so on up
            // to block 5 (160-191).
            var first = blockNr >= 6 ? (blockNr - 6) * 32 : 64 + (blockNr - 2) * 32;
            for (var i = 0; i < 32 && first + i < card.ControlPunchPointer; i++)
                _setControlPunch(ref card, first + i, _cardPunch(data, i * 4, OperatingMode.Control, card.Siid, false));

            var next = blockNr == 6 ? 7 : blockNr == 7 ? 2 : blockNr + 1;
            var nextFirst = next >= 6 ? (next - 6) * 32 : 64 + (next - 2) * 32;
            return blockNr != 5 && card.ControlPunchPointer > nextFirst ? next : CARD_COMPLETE;
        }

        /// <summary>
        /// Block 0 of cards 8, 9, p and ComCard Up: identifier 0xEA at 4-7, check (also the clear)
        /// at 8, start at 12, finish at 16, punch count at 22, number at 24-27, personal data
        /// from 32; card 9 keeps its first 18 punches from 56.
        /// </summary>
        private int _cardParseHtagsBlock0(byte[] data, ref GaldavioCard card)
        {
            // Personal data covers bytes 32-55, because card 9 punches start at 56. Eighteen
            // four-byte punches fill 56-127.
            _cardParseCardXBlock0(data, ref card, 0x38 - 0x20);
            if (card.CardType == CardType.Card9)
            {
                for (var i = 0; i < 18; i++)
                    _setControlPunch(ref card, i, _cardPunch(data, 0x38 + i * 4, OperatingMode.Control, card.Siid, false));
                return card.ControlPunchPointer > 18 ? 1 : CARD_COMPLETE;
            }
            return card.ControlPunchPointer > 0 ? 1 : CARD_COMPLETE;
        }

        private void _cardParseCardXBlock0(byte[] data, ref GaldavioCard card, int personalDataLength)
        {
            card.Siid = Helper.GetSiidFromBytes(new[] { data[24], data[25], data[26], data[27] });
            // The card series is the low nibble of byte 24.
            card.CardSeries = (byte)(data[24] & 0x0F);
            card.BlockData[0] = data;
            var siid = card.Siid;
            card.ControlPunchPointer = data[0x16];
            card.ControlPunchList = new List<CardPunchData>();
            card.CheckPunch = _cardPunch(data, 0x08, OperatingMode.Check, siid, false);
            // Check and clear come from the same record at byte 8.
            card.ClearPunch = _cardPunch(data, 0x08, OperatingMode.Clear, siid, false);
            card.StartPunch = _cardPunch(data, 0x0C, OperatingMode.Start, siid, true);
            card.FinishPunch = _cardPunch(data, 0x10, OperatingMode.Finish, siid, true);

            var personal = new byte[personalDataLength];
            Array.Copy(data, 0x20, personal, 0, personalDataLength);
            card.PersonalData = _cardParsePersonalDataText(personal);
        }

        /// <summary>
        /// Block 1 of cards 8, 9, p and ComCard Up: card 9 punches 19-50, card 8 punches from slot
        /// 2, p-card punches from slot 12.
        /// </summary>
        private void _cardParseHtagsBlock1(byte[] data, ref GaldavioCard card)
        {
            card.BlockData[1] = data;
            int firstSlot, firstPunch;
            switch (card.CardType)
            {
                case CardType.Card9:
                    firstSlot = 0;
                    firstPunch = 18;
                    break;
                case CardType.PCard:
                    firstSlot = 12;
                    firstPunch = 0;
                    break;
                default:
                    firstSlot = 2;
                    firstPunch = 0;
                    break;
            }
            // Card 9 slots 0-31 hold punches 18-49, card 8 slots 2-31 hold punches 0-29, and
            // p-card slots 12-31 hold punches 0-19.
            for (var slot = firstSlot; slot < 32; slot++)
                _setControlPunch(ref card, firstPunch + slot - firstSlot, _cardPunch(data, slot * 4, OperatingMode.Control, card.Siid, false));
        }

        /// <summary>
        /// t-card block 0: eight-byte punch records (code, three bytes, date, time, 1/256 s) from
        /// 56; the punch count byte counts half records.
        /// </summary>
        private int _cardParseTcardBlock0(byte[] data, ref GaldavioCard card)
        {
            _cardParseCardXBlock0(data, ref card, 0x38 - 0x20);
            // The count byte counts half records, so 20 means 10 punches.
            card.ControlPunchPointer = data[0x16] / 2;
            for (var i = 0; i < 9; i++)
                _setControlPunch(ref card, i, _cardTcardPunch(data, 0x38 + i * 8, card.Siid));
            return card.ControlPunchPointer > 9 ? 1 : CARD_COMPLETE;
        }

        private void _cardParseTcardBlock1(byte[] data, ref GaldavioCard card)
        {
            card.BlockData[1] = data;
            // Block 1 holds sixteen eight-byte records, punches 9-24.
            for (var i = 0; i < 16; i++)
                _setControlPunch(ref card, 9 + i, _cardTcardPunch(data, i * 8, card.Siid));
        }

        private static CardPunchData _cardTcardPunch(byte[] data, int offset, string siid)
        {
            if (data[offset + 5] >= 0xEE)
                return new CardPunchData();
            var date1 = data[offset + 3];
            var date0 = data[offset + 4];
            try
            {
                // Date1 bits 2-5 hold the year from 2000. The month is date1 bits 0-1 times 4 plus
                // date0 bits 6-7, the day is date0 bits 1-5, and bit 0 is PM. Date1 26 and date0
                // 223 give 15.11.2006 PM. A day or month of 0 ends in an empty punch.
                var date = new DateTime((date1 & 60) / 4 + 2000, (date1 % 4) * 4 + date0 / 64, (date0 % 64) / 2);
                var time = date.AddSeconds((data[offset + 5] << 8) + data[offset + 6] + 43200 * (date0 & 0x01)).AddMilliseconds(Math.Floor(data[offset + 7] * 1000 / 256.0));
                return new CardPunchData(data[offset], OperatingMode.Control, siid, time) { PunchDateTimeValidMs = true, Source = StampSource.Readout };
            }
            catch (ArgumentOutOfRangeException)
            {
                return new CardPunchData();
            }
        }

        /// <summary>
        /// Block 0 of cards 10, 11 and SIAC: like card 8, with personal data from 32 on to the
        /// end of the block (continued in block 1).
        /// </summary>
        private void _cardParseSiacBlock0(byte[] data, ref GaldavioCard card)
        {
            // Personal data covers bytes 32-127 here and goes on in block 1.
            _cardParseCardXBlock0(data, ref card, 128 - 0x20);
        }

        /// <summary>
        /// Block 1 of cards 10, 11 and SIAC: the last 20 bytes of the personal data.
        /// </summary>
        private int _cardParseSiacBlock1(byte[] data, ref GaldavioCard card)
        {
            card.BlockData[1] = data;
            // The 96 bytes from block 0 and the first 20 of block 1 form one 116-byte text, so
            // block 0 must be read first.
            if (card.BlockData[0] != null)
            {
                var personal = new byte[96 + 20];
                Array.Copy(card.BlockData[0], 0x20, personal, 0, 96);
                Array.Copy(data, 0, personal, 96, 20);
                card.PersonalData = _cardParsePersonalDataText(personal);
            }
            return card.ControlPunchPointer > 40 ? 2 : 3;
        }

        private int _cardParseSiacBlock2(byte[] data, ref GaldavioCard card)
        {
            card.BlockData[2] = data;
            return 3;
        }

        /// <summary>
        /// Block 3 of cards 10, 11 and SIAC: reserve clear, start and finish punches, battery
        /// date, hardware and software version, battery voltage, clear counter, feedback signal
        /// and battery state.
        /// </summary>
        private void _cardParseSiacBlock3(byte[] data, ref GaldavioCard card)
        {
            card.BlockData[3] = data;
            var siid = card.Siid;
            card.ClearPunchReserve = _cardPunch(data, 0x38, OperatingMode.Clear, siid, false);
            card.StartPunchReserve = _cardPunch(data, 0x58, OperatingMode.Start, siid, true);
            card.FinishPunchReserve = _cardPunch(data, 0x5C, OperatingMode.Finish, siid, true);

            card.BatteryDate = _getDate(data[60], data[61], data[62]);
            // The versions are set only when both major bytes are below 0xEE.
            if (data[64] < 0xEE && data[66] < 0xEE)
            {
                card.HardwareVersion = new Version(data[64], data[65]);
                card.SoftwareVersion = new Version(data[66], data[67]);
            }
            card.BatteryVoltage = _calculateVoltage((byte)(data[71] & 0x0F));
            // 0xEE means no counter (-1); otherwise bytes 72-73 are read high byte first.
            card.ClearCounter = data[72] == 0xEE ? -1 : (data[72] << 8) + data[73];
            card.FeedbackSel = new[] { data[76], data[77], data[78], data[79] };
            card.BatteryLowThreshold = _calculateVoltage((byte)(data[84] & 0x0F));
            // Anything but 0xAA in byte 85 reads as low battery.
            card.SiacIsLowBattery = data[85] != 0xAA;
        }

        /// <summary>
        /// Punch blocks 4-7 of cards 10, 11 and SIAC, 32 punches each.
        /// </summary>
        private void _cardParseSiacBlock4To7(byte[] data, int blockNr, ref GaldavioCard card)
        {
            if (blockNr < 4 || blockNr > 7)
                return;
            card.BlockData[blockNr] = data;
            var siac = card.CardType == CardType.ActiveCard || card.CardType == CardType.ComCardAir;
            for (var i = 0; i < 32; i++)
                _setControlPunch(ref card, (blockNr - 4) * 32 + i, _cardPunch(data, i * 4, OperatingMode.Control, card.Siid, false, siac));
        }

        /// <summary>
        /// The writes that put the personal data and feedback signal of settings on a card: card
        /// 6 words (WRITE_CARD6_WORD) or card 8 and later words (WRITE_CARDX_WORD), each a word
        /// address and four bytes.
        /// </summary>
        private List<Instruction> _buildCardWriteInstructions(CardType cardType, CardConfigSettings settings)
        {
            var instructions = new List<Instruction>();
            var personal = settings.PersonalData;
            var charset = settings.CharacterSet == SiCardCharacterSet.Unknown ? DefaultSiCardCharacterSet : settings.CharacterSet;

            byte[] Field(string text, int length)
            {
                // Fields are padded with 0xEE and cut at their length.
                var bytes = Helper.CreateInitializedByteArray(length, 0xEE);
                var raw = CardPersonalData.GetRawBytes(text ?? string.Empty, charset);
                Array.Copy(raw, bytes, Math.Min(raw.Length, length));
                return bytes;
            }

            void Words(byte command, int startWord, byte[] bytes)
            {
                // One write per four bytes, with word address start + i/4; a trailing partial word
                // is not written.
                for (var i = 0; i + 4 <= bytes.Length; i += 4)
                    instructions.Add(new Instruction(command, new[] { (byte)(startWord + i / 4), bytes[i], bytes[i + 1], bytes[i + 2], bytes[i + 3] }));
            }

            if (personal != null)
            {
                switch (cardType)
                {
                    case CardType.Card6:
                        // Word 12 is byte 48. The 80 bytes fill words 12-31, the layout block 0 is
                        // read with.
                        Words(C_WRITE_CARD6_WORD, 0x30 / 4, Field(personal.FirstName, 20).Concat(Field(personal.LastName, 20)).Concat(Field(personal.Country, 4)).Concat(Field(personal.Club, 36)).ToArray());
                        // 112 bytes from word 32, the start of block 1, fill words 32-59.
                        Words(C_WRITE_CARD6_WORD, 32, Field(personal.Street, 20).Concat(Field(personal.City, 16)).Concat(Field(personal.Phone, 16)).Concat(Field(personal.Email, 36))
                            .Concat(Field(personal.ZipCode, 8)).Concat(Field(personal.Sex, 4)).Concat(Field(personal.DateOfBirth, 12)).ToArray());
                        break;
                    case CardType.NotSet:
                    case CardType.Card5:
                    case CardType.Card_5R:
                    case CardType.Card_5U:
                        break;
                    default:
                        var fields = new[] { personal.FirstName, personal.LastName, personal.Sex, personal.DateOfBirth, personal.Club, personal.Email, personal.Phone, personal.City, personal.Street, personal.ZipCode, personal.Country };
                        // The limit for the whole text is the one given for FirstName.
                        var max = CardPersonalData.GetFieldMaxLength(cardType, PersonalDataField.FirstName);
                        var used = fields.Select(f => f ?? string.Empty).ToList();
                        // Trailing empty fields are dropped, but the first two are always kept.
                        while (used.Count > 2 && string.IsNullOrEmpty(used[used.Count - 1]))
                            used.RemoveAt(used.Count - 1);
                        var text = Field(string.Join(";", used) + ";", max + 1);
                        // Text plus terminator is rounded up to whole words: a limit of 30 gives
                        // 31 bytes, padded to 32, which is 8 words from byte 32.
                        var length = (max + 1 + 3) / 4 * 4;
                        var padded = Helper.CreateInitializedByteArray(length, 0xEE);
                        Array.Copy(text, padded, text.Length);
                        Words(C_WRITE_CARDX_WORD, 0x20 / 4, padded);
                        break;
                }
            }

            byte[] feedback = null;
            switch (settings.FeedbackSignal)
            {
                case FeedbackSignal.Short:
                    feedback = cardType == CardType.Card11 ? FeedbackShortCard11 : FeedbackShortSiac;
                    break;
                case FeedbackSignal.Default:
                    feedback = cardType == CardType.Card11 ? FeedbackDefaultCard11 : FeedbackDefaultSiac;
                    break;
                case FeedbackSignal.Long:
                    feedback = cardType == CardType.Card11 ? FeedbackLongCard11 : FeedbackLongSiac;
                    break;
                case FeedbackSignal.BlinkOnly:
                    // Card 11 has no blink-only pattern, so nothing is written for it.
                    feedback = cardType == CardType.Card11 ? null : FeedbackBlinkOnlySiac;
                    break;
            }
            // Only cards 11, SIAC and ComCard Air get a feedback word.
            if (feedback != null && (cardType == CardType.Card11 || cardType == CardType.ActiveCard || cardType == CardType.ComCardAir))
                Words(C_WRITE_CARDX_WORD, C_ACTIVECARD_ADDR_SEL_FEEDBACK, feedback);

            return instructions;
        }

        #endregion
    }
}
