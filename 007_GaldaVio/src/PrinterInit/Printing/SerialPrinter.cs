/*
 * Sends raw bytes to a device over a serial port. For each Print call it opens the port with 8
 * data bits, one stop bit, no parity and no handshake, and closes it afterwards. After each write
 * it waits briefly and keeps any bytes the device sent back in LastResponse. ToString builds a
 * display label such as "COM3 @ 4800 baud (after initialization)".
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace PrinterInit.Printing
{
    internal class SerialPrinter : IPrinter
    {
        public SerialPrinter(string portName, int baudRate)
        {

            PortName = portName;
            BaudRate = baudRate;
        }

        public string PortName { get; }
        public int BaudRate { get; }
        public byte[] LastResponse { get; private set; }

        /// <summary>
        /// These labels match the speeds GaldavioPrinter can switch the device to.
        /// </summary>
        public override string ToString()
        {
            var postFix = string.Empty;
            switch (BaudRate)
            {
                case 4800:
                    postFix = " (after initialization)";
                    break;
                case 115200:
                    postFix = " (factory default)";
                    break;
            }

            return $"{PortName} @ {BaudRate} baud{postFix}";
        }

        public static string[] GetSerialPortNames()
        {
            return SerialPort.GetPortNames();
        }

        public void Print(byte[] data)
        {
            // Cleared first so that a call that fails or gets no reply leaves null, not a reply
            // from an earlier call.
            LastResponse = null;
            // Locks on the port name string object, so concurrent calls holding that same object
            // run one at a time.
            lock (PortName)
            {
                var serialPort = OpenComPort(PortName, BaudRate);
                try
                {
                    serialPort.Write(data, 0, data.Length);
                    // Gives the device 200 ms to answer; only bytes already buffered by then are
                    // read.
                    Thread.Sleep(200);
                    if (serialPort.BytesToRead > 0)
                    {
                        LastResponse = new byte[serialPort.BytesToRead];
                        serialPort.Read(LastResponse, 0, serialPort.BytesToRead);
                    }
                }
                catch (Exception ex)
                {
                  throw ex;
                }
                finally
                {
                    // Runs on success and on failure, so the port is released before the next call
                    // opens it again.
                    CloseComPort(serialPort);
                }
            }
        }

        private static SerialPort OpenComPort(string portName, int baudRate,
            int dataBits = 8, StopBits stopBits = StopBits.One, Parity parity = Parity.None, Handshake handshake = Handshake.None)
        {
            var comPort = new SerialPort
            {
                PortName = portName,
                BaudRate = baudRate,
                DataBits = dataBits,
                StopBits = stopBits,
                Parity = parity,
                Handshake = handshake
            };
            comPort.Open();
            return comPort;
        }

        private static void CloseComPort(SerialPort comPort)
        {
            try
            {
                // Errors while closing are swallowed so they cannot replace an exception thrown by
                // the write while the finally block runs.
                if (!comPort.IsOpen) return;
                comPort.Close();
            }
            catch (Exception )
            {
                // ignored
            }
        }
    }
}
