/*
 * Event data for a reader whose device state changed. It holds the device together with its state
 * before and after the change. The copy constructor copies these three references from another
 * instance.
 */
namespace GaldaVio
{
    using GaldaVio.Communication.UsbDevice;
    using System;

    public sealed class ReaderDeviceStateChangedEventArgs : EventArgs
    {
        public ReaderDeviceInfo Device { get; }

        public DeviceState PreviousState { get; }

        public DeviceState CurrentState { get; }

        public ReaderDeviceStateChangedEventArgs(ReaderDeviceStateChangedEventArgs item)
        {
            Device = item.Device;
            PreviousState = item.PreviousState;
            CurrentState = item.CurrentState;
        }

        public ReaderDeviceStateChangedEventArgs(ReaderDeviceInfo device, DeviceState oldDeviceState, DeviceState newDeviceState)
        {
            Device = device;
            PreviousState = oldDeviceState;
            CurrentState = newDeviceState;
        }
    }

}
