namespace GaldaVio.UpdateCheck {

	/// <summary>
	///		Specifies which button was clicked on an update dialog form 
	/// </summary>
	public enum UpdateDialogResult {
		/// <summary>
		///		The user closes the form using "Close" or clicking the [X] in the upper right corner of the window
		/// </summary>
		DialogClosed = 0,
		/// <summary>
		///		The user pressed the button of the same name, which is used for standard dialogs
		/// </summary>
		RemindLater = 1,
		/// <summary>
		///		The user wants to skip this version. The version number will be saved in the user settings
		/// </summary>
		SkipThisVersion = 2,
		/// <summary>
		///		The user wants to read the provided changelog of the version available
		/// </summary>
		ShowChangelog = 3,
		/// <summary>
		///		The user decided to download the update and run the specifed command
		/// </summary>
		DownloadAndInstall = 4,
		/// <summary>
		///		The user decided to download the update only. By default, the downloader will open a folder containing the setup
		/// </summary>
		Download = 5,
		// Names of the configuration and reader programs for the buttons above.
		DownloadComplete = Download, DownloadInstall = DownloadAndInstall, IgnoreVersion = SkipThisVersion, Ignored = SkipThisVersion,
		InstallNow = DownloadAndInstall, Postponed = RemindLater, VisitChangelog = ShowChangelog, VisitDownloadsPage = Download,
		VisitHistoryPage = ShowChangelog
	}
}
