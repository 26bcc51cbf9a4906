namespace GaldaVio.UpdateCheck {

	/// <summary>
	///		Indicates how <see cref="UpdateCheck"/> gets a connection to check for updates
	/// </summary>
	public enum UpdateCheckConnectionType {
		/// <summary>
		///		Check directly for available updates without obtaining an internet connectoin
		/// </summary>
		Direct = 0,
		/// <summary>
		///		Automatic configuration with predefined settings, like defaults for <see cref="ManualConnectionSettings"/>
		/// </summary>
		Automatic = 1,
		/// <summary>
		///		Manual configuration, like proxy port, credentials, and response timeout
		///		are specified by <see cref="ManualConnectionSettings"/>
		/// </summary>
		Manual = 2,
		InternetExplorer = 3,
		SystemProxy = 4
	}
}
