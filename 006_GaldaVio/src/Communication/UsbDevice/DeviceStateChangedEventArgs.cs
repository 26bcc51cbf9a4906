namespace GaldaVio.Communication.UsbDevice
{
    using System;

    /// <summary>
    /// Provides data for the <see cref="UsbHidDevice.DeviceStateChanged"/> and <see cref="UsbHidDevice.DeviceStateChangedSync"/> events.
    /// </summary>
    public sealed class DeviceStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the <see cref="DeviceInfo"/> that is associated with this event.
        /// </summary>
        public DeviceInfo Device { get; }

        /// <summary>
        /// Gets the state of the device before the event occurred.
        /// </summary>
        public DeviceState PreviousState { get; }

        /// <summary>
        /// Gets the state of the device when the event occurred.
        /// </summary>
        public DeviceState CurrentState { get; }
        /// <summary>
        /// Copies all three values. The DeviceInfo reference is shared with the source, not cloned.
        /// </summary>
        public DeviceStateChangedEventArgs(DeviceStateChangedEventArgs Object)
        {
            this.Device = Object.Device;
            this.PreviousState = Object.PreviousState;
            this.CurrentState = Object.CurrentState;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceStateChangedEventArgs"/> class.
        /// </summary>
        /// <param name="device">The <see cref="DeviceInfo"/> that is associated with this event.</param>
        /// <param name="oldDeviceState">The state of the device before the event occurred.</param>
        /// <param name="newDeviceState">The state of the device when the event occurred.</param>
        public DeviceStateChangedEventArgs(DeviceInfo device, DeviceState oldDeviceState, DeviceState newDeviceState)
        {
            // The states are stored as given; no check ties them to the device.
            this.Device = device;
            this.PreviousState = oldDeviceState;
            this.CurrentState = newDeviceState;
        }
    }
}
