using System;

namespace GaldaVio.Communication
{
    /// <summary>
    /// Battery settings to apply to a device, with an option to set the device clock from the PC.
    /// </summary>
    public sealed class NewBatteryParameters
    {
        /// <summary>
        ///     Indicates if a battery is present and will be used.
        /// </summary>
        public Boolean HasBattery { get; set; }

        /// <summary>
        ///     The manufature date of the battery.
        /// </summary>
        public DateTime BatteryDate { get; set; }

        /// <summary>
        ///     The capacity of the battery.
        /// </summary>
        public Double BatteryCapacity { get; set; }

        /// <summary>
        ///     The capacity of the battery that has already been consumed.
        /// </summary>
        public Double BatteryCapacityConsumed { get; set; }

        /// <summary>
        ///     Indicates if the device time should be synchronized with the PC.
        /// </summary>
        public Boolean SyncDeviceTime { get; set; }
    }
}
