using System;
using System.Collections.Generic;
using GaldaVio.Base;

namespace GaldaVio.WinBase
{
  // The poll of the partial SerialPortReaderControl (called every 25 ms by PollForData): reads what
  // the port holds, hands each whole message to the HardwareReader, retries failed commands and ends
  // the task that WaitForHardware waits on, as the two- and one-argument reader views do.
  public abstract partial class SerialPortReaderViewBase<T1, T2, T3>
  {
    private partial class SerialPortReaderControl
    {
      public void PollForData()
      {
        if (this.port == null)
        {
          return;
        }
        // A port that is no longer open is treated as unplugged, and the ports are closed.
        if (!this.port.IsOpen())
        {
          this.view.Application.ShowError("Master Station not responding. Has it been unplugged?");
          this.view.ClosePorts();
          return;
        }

        bool abortTask = false;
        try
        {
          bool endOfBuffer = false;
          // Reads until a read returns fewer bytes than BufferSize. A read that fills the buffer
          // exactly means more may be waiting.
          while (!endOfBuffer)
          {
            byte[] buffer = new byte[BufferSize];
            uint bytesRead = this.port.Read(buffer);
            for (int i = 0; i < bytesRead; i++)
            {
              this.input.Add(buffer[i]);
            }
            endOfBuffer = bytesRead != buffer.Length;
          }

          endOfBuffer = false;
          // Grows a prefix one byte at a time until the reader reports a whole message, then
          // removes and processes it. The loop stops when no complete message is found, and the
          // partial tail stays in input for the next poll.
          while (!endOfBuffer && this.input.Count > 0)
          {
            endOfBuffer = true;
            List<byte> message = new List<byte>();
            for (int i = 0; i < this.input.Count; i++)
            {
              message.Add(this.input[i]);
              if (this.reader.InputFinished(message.ToArray()))
              {
                endOfBuffer = false;
                this.input.RemoveRange(0, message.Count);
                string error = this.reader.ProcessInput(message.ToArray());
                if (string.IsNullOrEmpty(error))
                {
                  this.commandFailureCount = 0;
                  if (this.view.slaveButton != null)
                  {
                    this.view.slaveButton.Text = this.view.slaveFunctionDetails.Label;
                  }
                }
                else
                {
                  // After a failed message the rest of the input is dropped. The last command is
                  // retried after CommandFailWaitCount polls. Once MaxCommandRetryAttempts is
                  // exceeded, the error is shown and the task is aborted.
                  this.input.Clear();
                  this.commandFailureCount++;
                  if (this.commandFailureCount <= MaxCommandRetryAttempts(this.view.onSlaveFunction))
                  {
                    this.commandRetryWaitCount = CommandFailWaitCount(this.view.onSlaveFunction, this.commandFailureCount);
                    if (this.view.onSlaveFunction)
                    {
                      this.view.slaveButton.Text = "Retrying..." + this.commandFailureCount.ToString();
                    }
                  }
                  else
                  {
                    this.view.Application.ShowError(error);
                    this.commandFailureCount = 0;
                    abortTask = true;
                    if (this.view.onSlaveFunction)
                    {
                      this.view.SlaveFunctionFinish();
                    }
                  }
                }
                break;
              }
            }
          }

          // The retry fires on the poll where the countdown reaches zero.
          if (this.commandRetryWaitCount > 0)
          {
            this.commandRetryWaitCount--;
            if (this.commandRetryWaitCount == 0)
            {
              this.reader.RetryLastCommand();
            }
          }

          if (this.waitForHardwareFinished != null)
          {
            if (this.reader.TaskCompleted)
            {
              TaskFinished finished = this.waitForHardwareFinished;
              // The wait is cleared before the callback runs, so the callback can start a new
              // wait.
              this.WaitForHardware(null, null);
              finished(true);
            }
            else
            {
              this.waitForHardwareCount++;
              if (this.commandRetryWaitCount > 0)
              {
                // A pending retry resets the timeout, so waiting for a retry never counts towards
                // WaitForHardwareCount.
                this.waitForHardwareCount = 0;
              }
              if (abortTask || this.waitForHardwareCount >= WaitForHardwareCount)
              {
                TaskFinished finished = this.waitForHardwareFinished;
                string errorFail = this.waitForHardwareErrorFail;
                this.WaitForHardware(null, null);
                if (!string.IsNullOrEmpty(errorFail))
                {
                  this.view.Application.ShowError(errorFail);
                }
                finished(false);
              }
            }
          }
        }
        catch (Exception e)
        {
          this.view.Application.LogException(e);
        }

        // This runs outside the try, so progress and hardware errors are still reported after an
        // exception.
        if (this.view.progress != null)
        {
          this.view.progress.Value = this.reader.PercentageComplete;
        }
        HardwareReader.HardwareError hardwareError;
        while ((hardwareError = this.reader.GetNextError()) != null)
        {
          if (hardwareError.Exception != null)
          {
            this.view.Application.LogExceptionNonVocal(hardwareError.Exception);
          }
          this.view.Application.ShowError(hardwareError.MessageToShow(this.view.Application));
          if (hardwareError.EndedTask && this.view.onSlaveFunction)
          {
            this.view.SlaveFunctionFinish();
          }
        }
      }
    }
  }
}
