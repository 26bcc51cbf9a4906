using System;
using System.Collections.Generic;
using GaldaVio.Common;
using GaldaVio.Communication;
using YAXLib;

namespace GaldaVio.ConfigPlus
{
	/// <summary>
	/// Stores all application specific setting. This class is serialized between application restarts.
	/// </summary>
	public class ApplicationSettings
	{
		#region construction
		/// <summary>
		/// Initializes a new instance of the <see cref="T:GaldaVio.ConfigPlus.ApplicationSettings" />
		/// class.
		/// </summary>
		public ApplicationSettings()
		{
			// These defaults only apply to a fresh instance, which is what Deserialize falls back
			// to when loading fails.
			UiLanguageCode = "en-GB";
			LogLevel = LogLevel.Info;
			this.UpdateChannel = "release";
			this.UpdateCheckFreqDays = 7;
			// MinValue stands for "no check recorded yet".
			this.UpdateLastCheck = DateTime.MinValue;

			this.FwUpdateChannel = "release";
			this.FwUpdateCheckFreqDays = 7;
			this.FwUpdateLastCheck = DateTime.MinValue;

			// Collections start empty rather than null so a fresh instance can be used without
			// null checks on these two.
			CardReadViews = new Dictionary<string, string>();
			this.RecentDeviceLogFiles = new List<string>();
			// These two match the true DefaultValue on their YAXErrorIfMissed attributes, so a
			// fresh instance and a file lacking the element agree.
			this.ShowQuickTips = true;
			this.CardReadShowDetailsPanel = true;
		}
		#endregion


		/// <summary>
		/// last known version of this program
		/// </summary>
		public Version ProgramVersion
		{
			get;
			set;
		}

		/// <summary>
		/// location for divider in SplitPanel on Read page.
		/// </summary>
		public int ReadCardSplitPanelPosition
		{
			get;
			set;
		}

		/// <summary>
		/// Indiciator for the update process. True if an update request has been made, but the update has not completed yet.
		/// </summary>
		public bool UpdateInstalling
		{
			get;
			set;
		}

		/// <summary>
		/// location for divider in SplitPanel on Config page.
		/// </summary>
		public int ConfigCardSplitPanelPosition
		{
			get;
			set;
		}

		/// <summary>
		/// Defines which of the data views was shown last on the card read page.
		/// </summary>
		public string CardReadLastView
		{
			get;
			set;
		}

		/// <summary>
		/// Defines if some tipps are shown to the user
		/// </summary>
		[YAXErrorIfMissed(YAXExceptionTypes.Warning, DefaultValue = true)]
		public bool ShowQuickTips
		{
			// If the element is absent from the file, YAXLib records a warning and uses true
			// instead of failing the load.
			get;
			set;
		}

		/// <summary>
		/// battery parameters for new battery type
		/// </summary>
		[YAXDontSerialize]
		public NewBatteryParameters BatteryParameters
		{
			// Not written to the settings file, so this value is lost on every restart.
			get;
			set;
		}

		/// <summary>
		/// Defines if a message box be shown next time a specific type of message box wants to pop up.
		/// </summary>
		public MessageBoxMask MessageMask
		{
			get;
			set;
		}

		/// <summary>
		/// Show default settings commands in the menu
		/// </summary>
		public bool ShowDefaultSettingsCommands
		{
			get;
			set;
		}

		/// <summary>
		/// Defines if the details panel will be shown on card read page
		/// </summary>
		[YAXErrorIfMissed(YAXExceptionTypes.Warning, DefaultValue = true)]
		public bool CardReadShowDetailsPanel
		{
			get;
			set;
		}

		/// <summary>
		/// Define if duplicate punches (punches with equal information but different punch times) shall be skipped in the final print out view
		/// </summary>
		public bool CardReadAllowDuplicates
		{
			get;
			set;
		}

		/// <summary>
		/// Define if subsecond accutaries for punch times are allowed (SI10 device and SIAC card only)
		/// </summary>
		public bool CardReadAllowSubseconds
		{
			get;
			set;
		}

		/// <summary>
		/// Defines if all devices reported from external DLL are shown or if only the known ones are shown (default = false)
		/// </summary>
		public bool ShowAllAvailableDevices
		{
			get;
			set;
		}

		/// <summary>
		/// Defines if user want's to see the advanced device options
		/// </summary>
		public bool ShowAdvancedSettings
		{
			get;
			set;
		}

		/// <summary>
		/// Defines if card number shall be incremented after written (auto increment)
		/// </summary>
		public bool IncrementAfterWrite
		{
			get;
			set;
		}

		/// <summary>
		/// List of saved log files for the connected device.
		/// </summary>
		public List<string> RecentDeviceLogFiles
		{
			get;
			set;
		}

		/// <summary>
		/// define where the application shall store working files
		/// </summary>
		[YAXDontSerialize]
		public string ApplicationDataPath
		{
			// This and the other YAXDontSerialize paths are never read from the file and must be
			// set again after each load.
			get;
			set;
		}

		/// <summary>
		/// full path to settings file
		/// </summary>
		[YAXDontSerialize]
		public string SettingsFilePath
		{
			get;
			set;
		}

		/// <summary>
		/// path to file with saved screenshots
		/// </summary>
		[YAXDontSerialize]
		public string ReportFilesPath
		{
			get;
			set;
		}

		/// <summary>
		/// last path used for any export operation
		/// </summary>
		public string ExportLastPath
		{
			get;
			set;
		}

		/// <summary>
		/// last action after export
		/// </summary>
		public ExportAfterAction ExportLastAfterAction
		{
			get;
			set;
		}

		/// <summary>
		/// Application log file output verboseness.
		/// </summary>
		[YAXComment("Defines the details of the log file")]
		public LogLevel LogLevel
		{
			get;
			set;
		}

		/// <summary>
		/// Manual path where any connected SI device should save its log files.
		/// </summary>
		public string DeviceLogFilePath
		{
			get;
			set;
		}

		/// <summary>
		/// If true, the path to the device log file was set manually
		/// </summary>
		public bool DeviceLogManualPath
		{
			get;
			set;
		}

		/// <summary>
		/// Full path to built-in SI device log file (this property does not serialize)
		/// </summary>
		[YAXDontSerialize]
		public string CurrentDeviceLogFilePath
		{
			get;
			set;
		}

		/// <summary>
		/// last update check
		/// </summary>
		public DateTime UpdateLastCheck
		{
			get;
			set;
		}

		/// <summary>
		/// Defines the frequency of update checks in days (default = 7)
		/// </summary>
		[YAXErrorIfMissed(YAXExceptionTypes.Warning, DefaultValue = 1)]
		public int UpdateCheckFreqDays
		{
			// When the element is missing from the file the attribute supplies 1, not the
			// constructor's 7, because the loaded value replaces the constructed one.
			get;
			set;
		}

		/// <summary>
		/// Defines the update channel that will be checked for new releases (default = release)
		/// </summary>
		[YAXErrorIfMissed(YAXExceptionTypes.Warning, DefaultValue = "release")]
		public string UpdateChannel
		{
			get;
			set;
		}

		/// <summary>
		/// hold a list of version strings which a user wants to ignore
		/// </summary>
		public List<UpdateCheck.ValidVersion> UpdateIgnoreVersion
		{
			get;
			set;
		}

		/// <summary>
		/// true if a new version is available
		/// </summary>
		public bool UpdateNewVersionAvailable
		{
			get;
			set;
		}

		/// <summary>
		/// last firmware update check
		/// </summary>
		public DateTime FwUpdateLastCheck
		{
			get;
			set;
		}

		/// <summary>
		/// Defines the frequency of firmware update checks in days (default = 7)
		/// </summary>
		[YAXErrorIfMissed(YAXExceptionTypes.Warning, DefaultValue = 1)]
		public int FwUpdateCheckFreqDays
		{
			get;
			set;
		}

		/// <summary>
		/// Defines the firmware update channel that will be checked for new releases (default = release)
		/// </summary>
		[YAXErrorIfMissed(YAXExceptionTypes.Warning, DefaultValue = "release")]
		public string FwUpdateChannel
		{
			get;
			set;
		}

		/// <summary>
		/// Defines the path where firmware update files can be found
		/// </summary>
		public string FwUpdateSourceDirectory
		{
			get;
			set;
		}

		/// <summary>
		/// last selected view for each card type
		/// </summary>
		public Dictionary<string, string> CardReadViews
		{
			get;
			set;
		}

		/// <summary>
		/// the language to be used for UI
		/// </summary>
		public string UiLanguageCode
		{
			get;
			set;
		}

		/// <summary>
		/// Location where to restore the main window on start of application.
		/// </summary>
		public System.Drawing.Point MainLocation
		{
			get;
			set;
		}

		/// <summary>
		/// Size of the main screen when restored at OS boot
		/// </summary>
		public System.Drawing.Size MainWindowSize
		{
			get;
			set;
		}

		/// <summary>
		/// Location where to restore the debug window on start of application.
		/// </summary>
		public System.Drawing.Point DebugLocation
		{
			get;
			set;
		}

		/// <summary>
		/// Size of the debug screen when restored at OS boot
		/// </summary>
		public System.Drawing.Size DebugWindowSize
		{
			get;
			set;
		}

		/// <summary>
		/// Location where to restore the session Log window on start of application.
		/// </summary>
		public System.Drawing.Point SessionLogLocation
		{
			get;
			set;
		}

		/// <summary>
		/// Size of the session log screen when restored at OS boot
		/// </summary>
		public System.Drawing.Size SessionLogSize
		{
			get;
			set;
		}

		/// <summary>
		/// Text zoom-in in debug window (5 steps allowed)
		/// </summary>
		public int DebugWindowTextZoom
		{
			get;
			set;
		}

		/// <summary>
		/// switch connected device off after a writing session
		/// </summary>
		public Boolean SwitchDeviceOffAfterWrite
		{
			get;
			set;
		}

		/// <summary>
		/// true if the main window is maximized and shall be restored on application restart in maximized state.
		/// </summary>
		public Boolean MainIsFullScreen
		{
			get;
			set;
		}

		/// <summary>
		/// true if the debug window is maximized and shall be restored on application restart in maximized state.
		/// </summary>
		public Boolean DebugIsFullScreen
		{
			get;
			set;
		}

		/// <summary>
		/// true if the session log window is maximized and shall be restored on application restart in maximized state.
		/// </summary>
		public Boolean SessionLogIsFullScreen
		{
			get;
			set;
		}

		/// <summary>
		/// Stores the current state of the data view presented on the Session tab.
		/// </summary>
		public string SessionViewState
		{
			get;
			set;
		}

		/// <summary>
		/// Stores the friendly name of the last BS device connected.
		/// </summary>
		public string LastDeviceName
		{
			get;
			set;
		}

		/// <summary>
		/// Stores the serial number of the last BS device connected.
		/// </summary>
		public string LastDeviceSerial
		{
			get;
			set;
		}

		/// <summary>
		/// Define if the log file retention policy (deletion of old log files) is enabled
		/// </summary>
		[YAXComment("If true enables the retention policy for application log files (not device log files) and automatically deleted log files older than 30 days.")]
		[YAXErrorIfMissed(YAXExceptionTypes.Warning, DefaultValue = true)]
		public bool LogFileRetentionPolicyEnabled
		{
			get;
			set;
		}

		#region filehandling
		/// <summary>
		/// de-serialize settings from file
		/// </summary>
		/// <param name="filename">filename, full path</param>
		/// <param name="instance">instance to deserialize into</param>
		public static void Deserialize(string filename, out ApplicationSettings instance)
		{
			// ThrowErrorsOnly with Warning as the default type means minor problems end up in
			// ParsingErrors instead of being thrown.
			var serializer = new YAXSerializer(typeof
				(ApplicationSettings), YAXExceptionHandlingPolicies.ThrowErrorsOnly, YAXExceptionTypes.Warning);
			try
			{
				// Any exception here is logged and replaced by defaults, so a corrupt or missing
				// file never stops the application.
				instance = (ApplicationSettings)serializer.DeserializeFromFile(filename);
			}
			catch(Exception ex)
			{
				Program.OnLogEvent("Failed to deserialize (load) settings.", ex);
				instance = new ApplicationSettings();
			}

			// Covers a load that returns null without throwing; after this check the out instance
			// is never null.
			if(instance == null)
			{
				Program.OnLogEvent("Failed to deserialize (load) settings (no exception information available)", LogLevel.Error);
				instance = new ApplicationSettings();
			}

			// Errors are logged even after a fallback to defaults, and in that case they describe
			// the failed attempt.
			if(serializer.ParsingErrors != null && serializer.ParsingErrors.Count > 0)
			{
				for (var index = 0; index < serializer.ParsingErrors.Count; index++)
				{
					var parsingError = serializer.ParsingErrors[index];
					// Arguments are swapped on purpose so the type comes first, e.g. "ParsingError
					// of type 'Warning' occured while loading settings: <message>".
					Program.OnLogEvent(string.Format("ParsingError of type '{1}' occured while loading settings: {0}", parsingError.Key.Message, parsingError.Value), LogLevel.Warn);
				}
			}
		}

		/// <summary>
		/// serialize settings to file
		/// </summary>
		/// <param name="filename">filename, full path</param>
		/// <param name="instance">instance to de-serialize from</param>
		public static void Serialize(string filename, ApplicationSettings instance)
		{
			// Saving uses Error as the default type, while loading uses Warning.
			var serializer = new YAXSerializer(typeof
				(ApplicationSettings), YAXExceptionHandlingPolicies.ThrowErrorsOnly, YAXExceptionTypes.Error);
			try
			{
				// A failed save is only logged; the caller gets no signal and the settings on disk
				// are not updated.
				serializer.SerializeToFile(instance, filename);
			}
			catch(Exception ex)
			{
				Program.OnLogEvent("Failed to serialize (save) settings.", ex);
			}

			if (serializer.ParsingErrors != null && serializer.ParsingErrors.Count > 0)
			{
				for (var index = 0; index < serializer.ParsingErrors.Count; index++)
				{
					var parsingError = serializer.ParsingErrors[index];
					Program.OnLogEvent(string.Format("ParsingError of type '{1}' occured while saving settings: {0}", parsingError.Key.Message, parsingError.Value), LogLevel.Warn);
				}
			}
		}
		#endregion
	}
}
