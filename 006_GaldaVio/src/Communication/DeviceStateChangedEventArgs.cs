/*
 * Event data pairing a DeviceInfo with its previous and current DeviceState; the values are set
 * only through a constructor.
 */
using System;
using GaldaVio.Communication.UsbDevice;

namespace GaldaVio.Communication
{
	public sealed class DeviceStateChangedEventArgs : EventArgs
	{
		public DeviceInfo Device { get; private set; }

		public DeviceState PreviousState { get; private set; }

		public DeviceState CurrentState { get; private set; }

		/// <summary>
		/// Copies the three values from an existing instance; a null item throws
		/// NullReferenceException.
		/// </summary>
		public DeviceStateChangedEventArgs(DeviceStateChangedEventArgs item)
		{
			Device = item.Device;
			PreviousState = item.PreviousState;
			CurrentState = item.CurrentState;
		}

		public DeviceStateChangedEventArgs(DeviceInfo device, DeviceState oldDeviceState, DeviceState newDeviceState)
		{
			Device = device;
			PreviousState = oldDeviceState;
			CurrentState = newDeviceState;
		}
	}
}
