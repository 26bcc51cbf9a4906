namespace GaldaVio.UpdateCheck {

	/// <summary>
	///		Indicates a process's current status
	///		or the result of an update checking process
	/// </summary>
	public enum UpdateCheckResult {
		/// <summary>
		/// 	An unknown error has occured
		/// </summary>
		ErrorUnknownError = -1,
		/// <summary>
		///		Update check was not executed due to a lost connection
		/// </summary>
		ErrorNoConnection = -2,
		/// <summary>
		///		Update check timed out and couldn't obtain the update data
		/// </summary>
		ErrorNoResponse = -3,
		/// <summary>
		///		Update check was aborted by the user
		/// </summary>
		ErrorUserBreak = -4,
		/// <summary>
		///		Update check encountered a failure in the server data base
		/// </summary>
		ErrorServerFailure = -5,
		/// <summary>
		///		Update check found no required data to proceed the check
		/// </summary>
		ErrorDataMissing = -6,
		/// <summary>
		///		Update check encountered improper XML tags or comprised data
		/// </summary>
		ErrorWrongData = -7,
		/// <summary>
		///		Update check determined no later version available
		/// </summary>
		NoNewVersionFound = 0,
		/// <summary>
		///		Update check determined newer version available
		/// </summary>
		NewVersionFound = 1,
		/// <summary>
		///		Update check determined that there is an experimental version available
		/// </summary>
		ExperimentalVersionFound = 2,
		ErrorConvertDataToXml = -8,
		// Names of the configuration and reader programs for the results above.
		Current = NoNewVersionFound, Experimental = ExperimentalVersionFound, FailedErrorOnWeb = ErrorServerFailure, FailedErrorParsingData = ErrorWrongData,
		FailedErrorProcessingData = ErrorConvertDataToXml, FailedNoDataFoundOnWeb = ErrorDataMissing, FailedNoInternetConnection = ErrorNoConnection,
		FailedNotDownloadAbleOnWeb = ErrorNoResponse, FailedWinhttpLibraryFailed = ErrorUnknownError, NewAvailable = NewVersionFound,
		NoUpdateFound = NoNewVersionFound, NoUpdateNecessary = NoNewVersionFound, Successful = NoNewVersionFound, UpdateAvailable = NewVersionFound,
		UpdateFound = NewVersionFound,
		// ConfigPlus's own firmware comparisons, which the engine doesn't make.
		InstalledVersionNewer = 25, UpdateCouldNotBeChecked = 31
	}
}
