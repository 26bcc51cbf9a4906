namespace GaldaVio.Communication
{
    #region Using declarations

	using System;
	using System.Collections.Generic;
    using System.Threading;
    using GaldaVio.Common;
	
	#endregion Using declarations

	/// <summary>
	/// Provides means for communicating with a device over USB or serial port.</summary>
	public partial class Communication
	{
        #region Timer event routines

        /// <summary>
        /// Method used for forcing the baudrate to 38400.</summary>
        /// <param name="stateInfo">unused</param>
        /// <returns></returns>
        private void _onCancelBaudrateResetTimerTick(object stateInfo)
        {
            // stop resetter timer
            _stopOnCancelBaudrateResetTimer();

            // A closed port is reopened at the high-speed rate first, because the SetBaud action
            // below can only go out while the port is open.
            if (!IsOpen)
            {
                _setDeviceBaudrate(DeviceBaudrate.HighSpeed);
                _deviceOpen();
            }

            // Any queued actions are dropped, so the baud-rate reset runs alone and no earlier
            // command is sent after it.
            _actions.Clear();
            _actions.Enqueue(new ActionItem(Command.SetBaud, new Instruction(C_SET_BAUD, new byte[] { 0 }), 2000) { Description = "SetBaudrate" });

            // This puts a SetMsMode action ahead of SetBaud, so the mode is set before the
            // baud-rate command is sent.
            _prepareCurrentAction();
        }

        /// <summary>
        /// Method. Flushes the current receive cycles to prevent lockout</summary>
        /// <param name="stateInfo">unused</param>
        private void _receiveFlushTimerTick(object stateInfo)
        {
            // This fires 500 ms after the last received chunk and discards a half-built frame, so
            // a lost ETX cannot block every later frame.
            // The receive thread holds the lock while it parses; a flush that cannot get it in
            // time is skipped, as that thread is busy with a frame anyway.
            if (!Monitor.TryEnter(_thisLock, 500))
                return;
            try
            {
                _resetCounters(0);
                _initValues(0);
            }
            finally
            {
                Monitor.Exit(_thisLock);
            }
        }

        private void _startReceiveFlushTimer()
        {
            // The timer is created only once, so calling this twice does not add a second periodic
            // callback.
            if (_receiveFlushTimer != null)
            {
                // timer already started
                return;
            }

            try
            {
                // The timer is periodic (500 ms due time and period) and runs until it is stopped.
                TimerCallback tcb = _receiveFlushTimerTick;

                // start timer
                _receiveFlushTimer = new System.Threading.Timer(tcb, null, 500, 500);
            }
            catch (Exception ex)
            {
                OnLogEventAsync("_startReceiveFlushTimer() :: Failed to create receive timeout flush timer", ex);
            }
        }

        private void _stopReceiveFlushTimer()
        {
            if (_receiveFlushTimer == null)
            {
                // timer already stopped
                return;
            }

            // stop timer
            _receiveFlushTimer.Dispose();
            _receiveFlushTimer = null;
        }

        private void _startOnCancelBaudrateResetTimer(int waitTime)
        {
            // If a reset timer already exists, the new waitTime is ignored.
            if (_onCancelBaudrateResetTimer != null)
            {
                // timer already started
                return;
            }

            try
            {
                TimerCallback tcb = _onCancelBaudrateResetTimerTick;

                // start timer
                _onCancelBaudrateResetTimer = new System.Threading.Timer(tcb, null, waitTime, waitTime);
            }
            catch (Exception ex)
            {
                OnLogEventAsync("_startReceiveFlushTimer() :: Failed to create receive timeout flush timer", ex);
            }
        }

        private void _stopOnCancelBaudrateResetTimer()
        {
            if (_onCancelBaudrateResetTimer == null)
            {
                // timer already stopped
                return;
            }

            // stop timer
            _onCancelBaudrateResetTimer.Dispose();
            _onCancelBaudrateResetTimer = null;
        }

        private void _startInstructionTimeOutTimer()
        {
            // The timeout timer takes _currentTimeoutMs when it is created, so callers must set
            // that value before starting it.
            if (_timeOutTimer != null)
            {
                // timer already started
                return;
            }

            try
            {
                TimerCallback tcb = _timeOutTimerTick;

                // start timer
                _timeOutTimer = new System.Threading.Timer(tcb, null, _currentTimeoutMs, _currentTimeoutMs);
            }
            catch (Exception ex)
            {
                OnLogEventAsync("_startInstructionTimeOutTimer() :: Failed to create timeout timer", ex);
            }
        }

        private void _stopInstructionTimeOutTimer()
        {
            if (_timeOutTimer == null)
            {
                // timer already stopped
                return;
            }

            // stop timer
            _timeOutTimer.Dispose();
            _timeOutTimer = null;
        }

        private void _prepareCurrentAction()
        {
            // Any pending timeout from the previous action is stopped first, so it cannot fire
            // against the newly inserted action.
            _stopInstructionTimeOutTimer();

            // An unset target is treated as Remote from here on, and the property stays changed.
            if (TargetDevice == TargetDevice.NotSet)
            {
                TargetDevice = TargetDevice.Remote;
            }

            switch (TargetDevice)
            {
                case TargetDevice.Direct:
                    // In Direct mode the mode switch may be tried up to 3 times, while the Remote
                    // entry keeps the ActionItem default.
                    _actions.InsertAt(0, new ActionItem(Command.SetMsMode, new Instruction(C_SET_MS, new byte[] { C_CFG_MSMODE_MASTER }), 800) { Description = "SetMsMode", MaxRetryCount = 3 });
                    break;

                case TargetDevice.Remote:
                    _actions.InsertAt(0, new ActionItem(Command.SetMsMode, new Instruction(C_SET_MS, new byte[] { C_CFG_MSMODE_SLAVE }), 800) { Description = "SetMsMode" });
                    break;

                default:
                    break;
            }
           
            // The retry count restarts here and goes up after each send, so the first transmission
            // already counts as one try.
            _actionRetryCount = 0;

            _sendCurrentInstruction();
        }

        private void _sendCurrentInstruction()
        {
            // Nothing is sent and no timeout starts while the port is closed, so the action stays
            // queued.
            if (!IsOpen)
            {
                return;
            }

            if (_actions?.CurrentAction == null)
            {
                return;
            }

            // If _device is null the comparison is false and the delay is skipped.
            if (_device?.FirmwareVersionValue < 658)
            {
                if (_actions?.CurrentAction?.Instruction.CommandByte == C_WRITE_CARDX_WORD)
                {
                    if (_currentCard?.CardType == CardType.ActiveCard)
                    {
                        OnLogEventAsync("Sleeping 50 ms before writing card word.", LogLevel.Finest);
                        Thread.Sleep(50);
                    }
                }
            }

            DeviceState = UsbDevice.DeviceState.D5Busy;
            _currentTimeoutMs = _actions.CurrentAction.TimeoutMs;
            // A timeout of zero or less means the action waits for a reply with no timer.
            _useTimeOut = _currentTimeoutMs > 0;

            _sendDataToDevice(_actions.CurrentAction);
            _actionRetryCount++;

            if (_useTimeOut)
            {
                _startInstructionTimeOutTimer();
            }
            else if (_actions.CurrentAction.Instruction.CommandByte == C_BEEP_CARD)
            {
                // the acknowledge gets no reply: the next action follows at once
                _actions.RemoveCurrent();
                _actionRetryCount = 0;
                _sendNextOrFinish();
            }
        }

        private void _sendDataToDevice(ActionItem actionToSend)
        {
            if (actionToSend == null)
            {
                return;
            }

            var instructionData = actionToSend.Instruction.GetCompleteInstruction(true);
            
            // Only the Android USB-serial connection is written to directly here; other
            // connections rely on the OnSerialDataSent handler to send the bytes.
            if (_deviceConnection.DeviceType == UsbDevice.DeviceType.AndroidUSBSerial)
                SerialDataTranslator.Write(instructionData, 200);

            OnLogEventAsync(string.Format("Serial data send ({3}, timeout: {0} ms, maxTries: {1}, isContinuable: {2})", _currentTimeoutMs, _actions.CurrentAction.MaxRetryCount, _actions.CurrentAction.AllowResume, _actions.CurrentAction.Description), LogLevel.Finest);
            string logString = _formatLogHexDump(actionToSend.Instruction.CommandByte, instructionData);
            OnLogEventAsync($"OUT ::: {logString}", LogLevel.Finest);
                
            OnSerialDataSent(this, 0, instructionData);
        }

        /// <summary>
        /// Serial event. Occurs when new data is received from the SI device
        /// through the serial port
        /// 
        /// parameters:
        /// sender: the event sender
        /// e: a DataEventArgs object that has the data that were taken
        /// from serial port. All the work of analyzing these data,
        /// making instructions out of them and notifying the apllication
        /// are done in this event</summary>
        private void _serialDataReceived(object sender, byte deviceIndex, DataEventArgs e)
        {
            // Restarting the flush timer on every chunk gives a 500 ms idle window measured from
            // the latest received data.
            _usbInBuffer[deviceIndex].AddRange(e.Data);
            _stopReceiveFlushTimer();
            _startReceiveFlushTimer();

            //Loop while there are new items in the in-buffer (that are not processed yet)
            while (true)
            {
                if (_usbInBuffer == null || _usbInBuffer[deviceIndex].Count <= 0)
                {
                    break;
                }

                var item = _usbInBuffer[deviceIndex][0]; // Doesn't remove!
                // Each byte is taken off the head of the buffer, so the loop ends once every
                // received byte has been handled.
                _usbInBuffer[deviceIndex].RemoveAt(0);
                // The byte after a DLE is always stored as data, even if it equals STX, ETX, DLE
                // or NAK.
                if (_usbIsDlEread[deviceIndex])
                {
                    _usbIsDlEread[deviceIndex] = false;
                    _usbIsData[deviceIndex] = true;
                }
                else
                {
                    _usbIsData[deviceIndex] = false;
                    switch (item)
                    {
                        // XOFF message
                        case C_FF:
                            {
                                _usbIsData[deviceIndex] = true;
                                break;
                            }

                        // STx
                        case C_STX:
                            {
                                // Need to be able to analyse a command in the format of:
                                // STX DLE SPF CMD DESC (ACK)
                                // Problem: We don't explitly know what the response is to the command, so it must be deducted, which means that the device needs a timeout to stop receiving data*/
                                if (_usbIsStXread[deviceIndex])
                                {
                                    // A second STX inside an open frame is taken as a data byte,
                                    // not as the start of a new frame.
                                    _usbIsData[deviceIndex] = true;
                                    break;
                                }

                                _initValues(deviceIndex);
                                _usbIsStXread[deviceIndex] = true;
                                // Reset the NAK count as we have a new item.
                                _usbNakReadCount[deviceIndex] = 0;

                                // Possible problem: What if we expect an ACK, but get a STx, ETx containg some otherwise corrupted data? Then the ActionSequence might fail.
                                // Can we avoid that to happen? Possible solution: keep information about the last command/message send, then block, if we got the same command back.
                                // alternatively, if, after building an instruction, we are not missing any information, we do not need to wait for the ETx.

                                _usbIsNewCommand[deviceIndex] = false;
                                break;
                            }

                        // ETx
                        case C_ETX:
                            {
                                // STx EOT SPF CMD DESC (ACK)
                                if ((_usbInstructionLen[deviceIndex] == 0 || _usbRealInByteCount[deviceIndex] >= _usbInstructionLen[deviceIndex]) 
                                    && (!_usbIsNewCommand[deviceIndex] || _usbRealInByteCount[deviceIndex] > 1))
                                {
                                    _usbIsEtXread[deviceIndex] = true;
                                }
                                else
                                {
                                    _usbIsData[deviceIndex] = true;
                                }

                                break;
                            }

                        // DLE
                        case C_DLE:
                            {
                                // Inside a new-format frame DLE is plain data, because the length
                                // byte already gives the frame size.
                                if (_usbIsNewCommand[deviceIndex])
                                {
                                    _usbIsData[deviceIndex] = true;
                                }
                                else
                                {
                                    _usbIsDlEread[deviceIndex] = true;
                                }

                                break;
                            }

                        // NAK
                        case C_NAK:
                            {
                                // A NAK inside an open new-format frame is data. Elsewhere it is
                                // reported at once as a standalone NAK instruction, and the frame
                                // state is cleared.
                                if (_usbIsNewCommand[deviceIndex] && _usbIsStXread[deviceIndex])
                                {
                                    // this is data related to ACK for SetMsMode or something else. Wait for more data!
                                    _usbIsData[deviceIndex] = true;
                                }
                                else
                                {
                                    var nakResponse = new Instruction(C_NAK);
                                    OnInstructionComplete(string.Empty, nakResponse);
                                    _initValues(deviceIndex);
                                    // flush for bounced up NAKs
                                }

                                break;
                            }

                        default:
                            {
                                _usbIsData[deviceIndex] = true;
                                break;
                            }
                    }
                }

                if (_usbIsData[deviceIndex])
                {
                    // If an STx has been read, update the command byte accordingly.
                    switch (_usbRealInByteCount[deviceIndex])
                    {
                        case 0:
                            {
                                // Assume that it's a command to start with - an instruction byte up to 12 bytes is next.
                                _usbCommandByte[deviceIndex] = item;
                                // The first byte decides the format. 0x02 or any value 0x80 and
                                // above, except 0xC4, is a new-format frame with a length byte.
                                // Every other value is a legacy frame without one.
                                _usbIsNewCommand[deviceIndex] = item == 0x02 || (item >= 0x80 && item != 0xC4);
                                break;
                            }

                        case 1:
                            {
                                _usbCodeNumber[deviceIndex] = (ushort)item;
                                _usbInstructionByte[deviceIndex] = item;
                                if (_usbIsNewCommand[deviceIndex] && _usbInstructionByte[deviceIndex] < 0xFC)
                                {
                                    // The expected size is the length byte plus 4 (command,
                                    // length, two CRC bytes). For example, length 5 gives 9 bytes
                                    // in total. Length values 0xFC and above set no size limit.
                                    _usbInstructionLen[deviceIndex] = (byte)(_usbInstructionByte[deviceIndex] + 4);
                                }

                                break;
                            }

                        default:
                            {
                                if (_usbIsNewCommand[deviceIndex] && (_usbRealInByteCount[deviceIndex] < 4) && (_usbRealInByteCount[deviceIndex] >= 2))
                                {
                                    if (_usbRealInByteCount[deviceIndex] == 2)
                                    {
                                        if (item <= 3)
                                        {
                                            // Bytes 2 and 3 form the code number. For example,
                                            // 0x01 then 0x2C gives 0x012C = 300. A first byte
                                            // above 3 turns the high part into 0x300, and the
                                            // second byte is then added to it.
                                            _usbCodeNumber[deviceIndex] = (UInt16)(item << 8);
                                        }
                                        else
                                        {
                                            _usbCodeNumber[deviceIndex] = 0x300;
                                        }
                                    }
                                    else if (_usbRealInByteCount[deviceIndex] == 3)
                                    {
                                        _usbCodeNumber[deviceIndex] += item;
                                    }
                                }

                                break;
                            }
                    }

                    _usbInBytes[deviceIndex].Add(item);
                    _usbRealInByteCount[deviceIndex]++;
                }

                //End of instruction - process it, reset counters, etc.
                if (_usbIsStXread[deviceIndex])
                {
                    if (_usbIsEtXread[deviceIndex])
                    {
                        byte[] crc = null;
                        if (_usbIsNewCommand[deviceIndex])
                        {
                            var len = _usbInBytes[deviceIndex].ToArray().Length;
                            var arr = new byte[len-2 <= 0 ? 0 : len - 2];
                            Array.ConstrainedCopy(_usbInBytes[deviceIndex].ToArray(), 0, arr, 0, arr.Length);
                            crc = new byte[2];
                            crc[0] = _usbInBytes[deviceIndex][len - 2];
                            crc[1] = _usbInBytes[deviceIndex][len - 1];
                        }

                        byte[] instructionData = null;
                        var instruction = new Instruction(_usbCommandByte[deviceIndex]);
                        if (_usbIsNewCommand[deviceIndex] && _usbInBytes[deviceIndex] != null)
                        {
                            var len = _usbInBytes[deviceIndex].ToArray().Length;
                            // The data is the bytes between the length byte and the two trailing
                            // CRC bytes. With fewer than 5 bytes, the array is empty.
                            instructionData = new byte[len - 4 <= 0 ? 0 : len - 4];
                            Array.ConstrainedCopy(_usbInBytes[deviceIndex].ToArray(), 2, instructionData, 0, instructionData.Length);
                            instruction = new Instruction(_usbCommandByte[deviceIndex], _usbInstructionByte[deviceIndex], instructionData, crc);
                        }
                        else if (_usbInBytes[deviceIndex] != null)
                        {
                            var len = _usbInBytes[deviceIndex].ToArray().Length;
                            if (len >= 2)
                            {
                                // In legacy frames everything after the command byte is data. A
                                // frame with only the command byte keeps null data.
                                instructionData = new byte[len - 1];
                                Array.ConstrainedCopy(_usbInBytes[deviceIndex].ToArray(), 1, instructionData, 0, instructionData.Length);
                            }

                            instruction = new Instruction(_usbCommandByte[deviceIndex], instructionData);
                        }

                        instruction.CodeNumber = _usbCodeNumber[deviceIndex];
                        // Frame state is cleared and the flush timer stopped before the event is
                        // raised, so a handler that sends the next command starts from a clean
                        // receive state.
                        _resetCounters(deviceIndex);
                        _initValues(deviceIndex);
                        _stopReceiveFlushTimer();
                        OnInstructionComplete(string.Empty, instruction);
                    }
                }
            }
        }

        #endregion Timer event routines

        private static void _getBsBatteryUsage(ref GaldavioDevice currDevice)
        {
            // A zero capacity would divide by zero, so the device is left unchanged when the
            // capacity is unknown or the consumption is negative.
            if (currDevice.BatteryCapacity <= 0 || currDevice.BatteryCapacityConsumed < 0)
                return;

            double usedPercentage = -1;
            double remainingPercentage = -1;
            // For example, 600 consumed of a 1000 capacity gives 60 % used, 40 % remaining, and a
            // Medium status.
            usedPercentage = (currDevice.BatteryCapacityConsumed / currDevice.BatteryCapacity) * 100;
            remainingPercentage = 100 - usedPercentage;

            //Extra safety. This would be the case if we os (significantly :) ) lose precision in conversions from short, or erroneous data is computed.
            if (remainingPercentage < 0)
                remainingPercentage = 0;

            currDevice.BatteryUsedPercent = usedPercentage;
            currDevice.BatteryRemainingPercent = remainingPercentage;

            // The bands are inclusive at the top: exactly 10 % is Critical, 20 % is Low and 50 %
            // is Medium.
            if (remainingPercentage <= 10)
                currDevice.BatteryRemainingStatus = BatteryHealthStatus.Critical;
            else if (remainingPercentage <= 20)
                currDevice.BatteryRemainingStatus = BatteryHealthStatus.Low;
            else if (remainingPercentage <= 50)
                currDevice.BatteryRemainingStatus = BatteryHealthStatus.Medium;
            else
                currDevice.BatteryRemainingStatus = BatteryHealthStatus.Ok;
        }

    }
}
