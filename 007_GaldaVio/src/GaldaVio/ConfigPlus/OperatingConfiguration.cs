namespace GaldaVio.ConfigPlus {
    /// <summary>
    /// Represents the struct containing code number and operating mode.
    /// </summary>
    public struct OperatingConfiguration {
        /// <summary>
        /// Gets or sets the code number
        /// </summary>
        public int CodeNo;

        /// <summary>
        /// Gets or sets the operating.
        /// </summary>
        /// <value>
        /// The mode.
        /// </value>
        public OperatingMode Mode;
    }
}
