/*
 * Connects the code to a serial transport supplied from outside through events: Initialize, Open,
 * Write and Close raise events that a host handles to act on the port, while the host calls
 * PushIncomingData and PushIncomingError to hand received bytes to subscribers. Every event is
 * raised with a null sender, and a call with no subscriber does nothing.
 */
using System;

namespace GaldaVio.Communication
{
    public class TranslatorClass
    {
        /// <summary>
        /// Carries the bytes to write together with the timeout given to Write.
        /// </summary>
        public class SerialDataToSendArgs : EventArgs
        {
            public byte[] Data { get; private set; }
            public int Timeout { get; private set; }
            public SerialDataToSendArgs(byte[] data, int timeout)
            {
                Data = data;
                Timeout = timeout;
            }
        }
        public class SerialDataReceivedArgs : EventArgs
        {
            public SerialDataReceivedArgs(byte[] data)
            {
                this.Data = data;
            }

            public byte[] Data { get; private set; }
        }

        public delegate void WriteSerialEventHandler(object sender, SerialDataToSendArgs e);
        public event EventHandler<EventArgs> HandleInit;
        public event EventHandler<EventArgs> HandleOpen;
        public event WriteSerialEventHandler HandleWrite;
        public event EventHandler<EventArgs> HandleClose;
        public event EventHandler<SerialDataReceivedArgs> DataReceived;
        public event EventHandler<EventArgs> ErrorReceived;

        /// <summary>
        /// HandleInit, HandleOpen and HandleClose pass null as their EventArgs, so their handlers
        /// must not read e.
        /// </summary>
        public void Initialize()
        {
            HandleInit?.Invoke(null, null);
        }
        public void Open()
        {
            HandleOpen?.Invoke(null, null);
        }
        /// <summary>
        /// timeout is 200 when the caller gives none; the writeBytes array is handed on by
        /// reference, not copied.
        /// </summary>
        public void Write(byte[] writeBytes, int timeout = 200)
        {
            HandleWrite?.Invoke(null, new SerialDataToSendArgs(writeBytes, timeout));
        }

        public void Close()
        {
            HandleClose?.Invoke(null, null);
        }

        public void PushIncomingData(byte[] data)
        {
            DataReceived?.Invoke(null, new SerialDataReceivedArgs(data));
        }

        /// <summary>
        /// Error reports reuse SerialDataReceivedArgs, so error handlers also receive raw bytes.
        /// </summary>
        public void PushIncomingError(byte[] data)
        {
            ErrorReceived?.Invoke(null, new SerialDataReceivedArgs(data));
        }
    }
}
