namespace plgSerialOut
{
	/// <summary>
	/// Enum type for serial protocol format
	/// </summary>
	public enum ProtocolFormat
	{
		/// <summary>
		/// -1 is never written to the file; it is only replaced by the default.
		/// </summary>
		Unknown = -1,
		AirPlusProtocol = 0,
		/// <summary>
		/// Stored as its integer value in the settings file.
		/// </summary>
		CompatibleProtocol = 1,
	}
}
