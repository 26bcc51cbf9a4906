/*
 * Application class for a windowed data program: it supplies the start view, decides whether a
 * view may be shown or opened, and builds the status-bar warning from licence, database and
 * version state. It runs a background update check against an admin web service. Automatic checks
 * also send a usage report, and the latest version returned is stored in a database singleton that
 * the warning logic reads back through the open view. After each database opens, the flag that
 * limits automatic checks to one decision per database is cleared. The remaining helpers build
 * drop-down data, keep per-view scoreboard settings as base64 binary serialisation inside the
 * event config, and format labels and grid cells.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.Constants;
using GaldaVio.Data;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using GaldaVio.SiTimingBase.EventConfig;
using PdfSharp.Drawing;
using static GaldaVio.SiTimingBase.SafetyCard;
using System.Reflection;

namespace GaldaVio.SiTiming {
	public class SiTiming : WinDataApplication<SiTimingDatabase> {

		/// <summary>
		/// Ini setting keys. Only the admin URL override and the "DoMetaDataCheckAlways" flag are
		/// read by this class, and only in development versions.
		/// </summary>
		public const string SplitsPrinterIniFileSetting = "SplitsPrinter";
		public const string CertificatePrinterIniFileSetting = "CertificatePrinter";
		public const string ViewRestrictionIniFileSetting = "ViewRestriction";
		public const string AdminBaseUrlOverrideIniFileSetting = "AdminBaseUrlOverride";
		public const string GaldavioBaseUrlOverrideIniFileSetting = "GaldavioBaseUrlOverride";
		public const string DoNewVersionCheckAlwaysIniFileSetting = "DoMetaDataCheckAlways";
		public const string MapBackgroundLayerLicencesIniFileSetting = "MapBackgroundLayerLicences";

		public const int LastEventValidDays = 5;

		public delegate void AfterCheckForUpdatesDelegate();

		[STAThread]
		public static void Main() {
			new SiTiming().InitialiseApplication();
		}

		public enum LastEventIniFileName {
			LastEventLabel,
			LastEventDatabaseConnectionString,
			LastEventCombinedEventId,
			LastEventEventId,
			LastEventLastUsedDate
		}

		/// <summary>
		/// Set by the first automatic CheckForUpdates call after a database opens and cleared in
		/// OpenedDatabase, so each opened database gets one automatic check decision; manual checks
		/// ignore it.
		/// </summary>
		private bool doneUpgradeCheckOnOpen;

		/// <summary>
		/// The start view needs this instance, so it can only be built in the constructor body,
		/// after the base has received the database object.
		/// </summary>
		private SiTiming() : base( new SiTimingDatabase(false) ) {
			startView = new StartView(this);
		}

		//this is the main name of the application
		public override string Name {
			get { return "SiTiming"; }
		}

		//this is the first view displayed by the application
		private StartView startView;
		public override View StartView {
			get { return startView; }
		}

		/// <summary>
		/// Each test can only turn the result false. Views marked as needing no database or no
		/// licence skip the licence tests. A course-type restricted view needs at least one allowed
		/// course in its event's course cache, so an empty cache also blocks it. The base check
		/// runs only if everything so far has passed.
		/// </summary>
		public override bool CheckViewForShowOrOpen( View view, bool isOpen ) {

			bool result = true;
			if( !(view is INoDatabaseConnectionRequiredView) && !(view is INoLicenceRequiredView) ) {
				if( Database.ActiveLicence == null || !Database.ActiveLicence.LicenceDetails.IsValidLicence ) {
					result = false;
				} else if( view is ILicenceRestrictedView && !Database.ActiveLicence.LicenceDetails.LicensedProduct( ((ILicenceRestrictedView)view).LicenceProductRequired() ) ) {
					result = false;
				}
			}

			if( view is ICourseTypeRestrictedView ) {
				ICourseTypeRestrictedView courseTypeRestrictedView = (ICourseTypeRestrictedView)view;
				bool anyCourseAllowed = false;
				foreach( Course course in courseTypeRestrictedView.DataTableCacheGet.Event.CourseCache ) {
					if( courseTypeRestrictedView.CourseAllowed( course ) ) {
						anyCourseAllowed = true;
						break;
					}
				}
				if( !anyCourseAllowed ) {
					result = false;
				}
			}

			if( result ) {
				result = base.CheckViewForShowOrOpen( view, isOpen );
			}

			// This applies only when opening an event-in-progress view. A missing expiry is
			// treated like a past one, so a licence that expired yesterday shows the message and
			// blocks the open.
			if( view is IEventInProgressView && isOpen && result && ( Database.ActiveLicence.LicenceDetails.Expiry == null || Database.ActiveLicence.LicenceDetails.Expiry.Value < Constants.Date.Today ) ) {
				ShowMessage("Your licence has expired - GaldaVio data changes are not permitted.");
				result = false;
			}

			return result;
		}

		protected override WinApplication.WarningMessage GetWarningMessage() {

			// The version data lives in a singleton that is reachable only through the open view.
			// Reflection takes the first public property typed as DataTableCacheGetSingleton, or a
			// subclass of it.
			Singleton globalGetSingleton = null;
			if( CurrentOpenView != null && !(CurrentOpenView is INoDatabaseConnectionRequiredView) ) {
				foreach( PropertyInfo propertyInfo in CurrentOpenView.GetType().GetProperties() ) {
					if( propertyInfo.PropertyType == typeof( DataTableCacheGetSingleton ) || propertyInfo.PropertyType.IsSubclassOf( typeof( DataTableCacheGetSingleton ) ) ) {
						DataTableCacheGetSingleton dataTableCacheGet = (DataTableCacheGetSingleton)propertyInfo.GetValue( CurrentOpenView );
						globalGetSingleton = dataTableCacheGet.Singleton;
						break;
					}
				}
			}

			// The first matching branch wins, so the order sets priority. For example, a licence
			// in its renewal period with a newer version available shows the new-version error,
			// not the expiry warning.
			if ( Database.IsOpen && Database.ActiveLicence == null) {
				return WarningMessage.Error("Database not licensed yet!");
			} else if (Database.IsOpen && Database.ActiveLicence != null && Database.ActiveLicence.LicenceDetails.Expired) {
				return WarningMessage.Error("Your licence has expired!");
			} else if( Database.IsOpen && Database.DatabaseInformation.NearlyFull ) {
				return WarningMessage.Error( "Your database is nearly full!" );
			} else if( Database.IsOpen && Database.DatabaseInformation.VersionUnsupported ) {
				return WarningMessage.Error("Your database version is no longer supported!");
			} else if (globalGetSingleton != null && globalGetSingleton.LatestVersion != null && globalGetSingleton.LatestVersion > Version) {
				return WarningMessage.Error("There is a new version of " + Name + " available!");
			} else if (Database.IsOpen && Database.ActiveLicence != null && Database.ActiveLicence.LicenceDetails.InRenewalPeriod ) {
				return WarningMessage.Warning("Your licence expires on " + Database.ActiveLicence.LicenceDetails.Expiry.Value.ToShortString() );
			} else if (globalGetSingleton != null && !IsDevelopmentVersion ) {
				if( globalGetSingleton.LatestVersion == null || globalGetSingleton.NewVersionCheckOverdue ) {
					return WarningMessage.Warning("Failed to check for new versions automatically.");
				}
			}

			return base.GetWarningMessage();
		}

		protected override void OpenedDatabase() {
			// The base runs first so the database is open and usable before its singleton is read
			// for the start view's cache setter.
			base.OpenedDatabase();
			new DataTableCacheSetSingleton(startView, Singleton.GetSingleton( Database ) );

			doneUpgradeCheckOnOpen = false;
		}

		public string AdminBaseUrl {
			get {
				// In development the ini override is returned as it is. It may be empty, and
				// CheckForUpdates treats an empty value as no URL.
				if( IsDevelopmentVersion ) {
					return GetIniSetting(AdminBaseUrlOverrideIniFileSetting);
				}
				return "https://admin.timing.example/";
			}
		}

		/// <summary>
		/// A manual check always contacts the service. An automatic check is considered only on its
		/// first call per opened database. It runs when the development ini flag is "true" in any
		/// letter case, or when the singleton reports a check is due. Otherwise only the toolbar is
		/// refreshed. The callback runs exactly once on every path, including errors.
		/// </summary>
		public void CheckForUpdates<T>( View<SiTiming, SiTimingDatabase, T> view, bool manualCheck, AfterCheckForUpdatesDelegate afterCheckForUpdates = null ) where T : DataTableCacheGetSingleton {

			bool doCheck = false;
			if( manualCheck ) {
				doCheck = true;
			} else if( !doneUpgradeCheckOnOpen ) {
				doneUpgradeCheckOnOpen = true;
				if( IsDevelopmentVersion && GetIniSetting( DoNewVersionCheckAlwaysIniFileSetting ).ToLower() == "true" ) {
					doCheck = true;
				}
				T dataTableCacheGetAnyView = view.DataTableCacheGet;
				if( dataTableCacheGetAnyView.Singleton.NewVersionCheckDue ) {
					doCheck = true;
				}
				if( !doCheck ) {
					CheckLocalUpToDate();
				}
			}

			if( !doCheck ) {
				if( afterCheckForUpdates != null ) {
					afterCheckForUpdates();
				}
			} else {
				string serviceUrl = AdminBaseUrl;
				if( string.IsNullOrEmpty( serviceUrl ) ) {
					// A missing URL is reported only for manual checks, so automatic checks fail
					// quietly.
					if( manualCheck ) {
						ShowError( "No admin URL set!" );
					}
					if( afterCheckForUpdates != null ) {
						afterCheckForUpdates();
					}
				} else {
					// The service name is appended directly, so the base URL must end with a
					// slash.
					serviceUrl = serviceUrl + "newversioncheck.service";
					WebServiceResult result = null;
					// The first delegate runs in the background, the second after it succeeds, and
					// the third if it throws. The result variable is shared by the first two.
					view.Application.BackgroundProcess( 
						"Checking for updates",
						delegate() {
							System.Collections.Specialized.NameValueCollection parameters = new System.Collections.Specialized.NameValueCollection();
							parameters.Add("club", Database.ActiveLicence.LicenceDetails.Club);
							parameters.Add("key", Database.ActiveLicence.LicenceDetails.Key);
							parameters.Add("application", Name);
							parameters.Add("softwareversion", Version.ToString());
							WebServiceResult.RequestStreamWriteDelegate requestStream = null;
							// Only automatic checks attach a plain-text usage report as the
							// request body and set the message type; manual checks send just the
							// licence and version parameters.
							if( !manualCheck ) {
								AdminMessageType messageType = AdminMessageType.UsageReport;
								StringBuilder usageMessage = new StringBuilder();
								usageMessage.Append( Name );
								usageMessage.Append(" v" );
								usageMessage.Append(Version.ToString());
								usageMessage.Append(" Database ID: " );
								usageMessage.AppendLine(view.DataTableCacheGet.Singleton.DatabaseId.ToString());
								// Each combined event adds one line: its name, its date range, a
								// "Combined" marker when it has more than one event, and its entry
								// counts joined by semicolons.
								foreach(ICombinedEventForEventsList combinedEvent in CombinedEvent.GetEventList(Database)) {
									usageMessage.Append(combinedEvent.Name);
									usageMessage.Append(" - ");
									usageMessage.Append(CommonFunctions.GenericJoin(" - ", Event.DateRange(combinedEvent.EventsForEventsList), date => date.ToSmartString()));
									if(!combinedEvent.IsSingleEvent) {
										usageMessage.Append(" - Combined");
									}
									usageMessage.Append(" Entries:");
									usageMessage.Append(CommonFunctions.GenericJoin(";", combinedEvent.EventsForEventsList, eventObj => eventObj.EntryCountForEventsList.ToString() ));
									usageMessage.AppendLine();
									// Without the ProfessionalPlus product, any event where Today
									// minus its date is under 30 and that has more than 1500
									// entries marks the report as a licence violation. For
									// example, 1600 entries on an event 10 days back qualifies,
									// and so does a future-dated event, because its difference is
									// negative.
									if (!Database.ActiveLicence.LicenceDetails.LicensedProduct( LicenceDetails.Products.ProfessionalPlus ) ) {
										foreach( Event eventObj in combinedEvent.EventsForEventsList ) {
											if( Date.Today - eventObj.Date < 30 && eventObj.EntryCountForEventsList > 1500 ) {
												messageType = AdminMessageType.LicenceViolation;
											}
										}
									}
								}
								parameters.Add("messagetype", messageType.ToString());
								// The delegate writes the report into the request stream and
								// returns its content type. Disposing the writer flushes the text
								// before the request is sent.
								requestStream = delegate ( System.IO.Stream writeStream ) {
									using (TextWriter writer = new StreamWriter(writeStream)) {
										writer.Write( usageMessage.ToString() );
									}
									return "text/plain";
								};
							}
							List<string> versionLines = new List<string>();
							// The response is read fully, line by line, but only the first line is
							// used, as the latest version.
							result = WebServiceResult.CallGaldaVioWebService( serviceUrl, 1, parameters, null, requestStream, delegate( StreamReader responseStream ) {
								while( !responseStream.EndOfStream ) {
									versionLines.Add(responseStream.ReadLine());
								}
							} );
							if( result.Success ) {
								Version version = null;
								// An empty response or a blank first line stores null, meaning no
								// version is known. An unparseable line throws, so the exception
								// delegate handles it instead.
								if( versionLines.Count == 0 || string.IsNullOrEmpty(versionLines[0]) ) {
									version = null;
								} else if ( !Version.TryParse( versionLines[0], out version ) ) {
									throw new ApplicationException("Cannot parse latest version: " + versionLines[0] );
								}
								// The version is saved in a transaction on the view's singleton,
								// where GetWarningMessage reads it back.
								view.RunTransactionShowError(delegate(DataTransaction transaction) {
									T dataTableCacheGetAnyView = view.DataTableCacheGet;
									dataTableCacheGetAnyView.Singleton.NewVersion( transaction, version );
								}, null);
							}
						},
						delegate() {
							// On success the toolbar is refreshed so the new-version warning can
							// show. On failure, each message returned by the service is shown.
							if( result.Success ) {
								CheckLocalUpToDate();
							} else {
								foreach( string message in result.Messages ) {
									ShowError( message );
								}
							}

							if( afterCheckForUpdates != null ) {
								afterCheckForUpdates();
							}
						},
						delegate( Exception e ) {
							// Manual checks log the exception visibly. Automatic ones log it
							// without disturbing the user.
							if( manualCheck ) {
								LogException( e );
							} else {
								LogExceptionNonVocal( e );
							}
							CheckLocalUpToDate();

							if( afterCheckForUpdates != null ) {
								afterCheckForUpdates();
							}
						} );
				}
			}
		}

		private void CheckLocalUpToDate() {
			// The warning banner depends on the stored version and licence state, so refreshing
			// the navigation panel and toolbar re-evaluates GetWarningMessage.
			RefreshNavigationPanelAndToolbar();
		}

		/// <summary>
		/// Each option carries an ordered sort-key array, and grouping orders add PunchTime as a
		/// tie-breaker. The bib number option appears only when bib numbers apply and uses the
		/// event's own label. The class option appears only when there are true classes, and the
		/// leg option only for relays.
		/// </summary>
		public DropDownList<SafetyCard.SortOrder[]>.DropDownListData[] GetStandardSafetyCheckSortOrderData( Event eventObj ) {

			List<DropDownList<SafetyCard.SortOrder[]>.DropDownListData> dropDownListDataList=new List<DropDownList<SafetyCard.SortOrder[]>.DropDownListData>();

			dropDownListDataList.Add(CreateSortOrderData("Punch Time", SafetyCard.SortOrder.PunchTime));
			dropDownListDataList.Add(CreateSortOrderData("SI-Card Number", SafetyCard.SortOrder.CardNumber));
			if (eventObj.BibNumberApplies(false)) {
				dropDownListDataList.Add(CreateSortOrderData(SiCard.BibNumberTypeLabel(eventObj, false), SafetyCard.SortOrder.BibNumber));
			}
			dropDownListDataList.Add(CreateSortOrderData("Name", SafetyCard.SortOrder.Name));
			dropDownListDataList.Add(CreateSortOrderData("Age", SafetyCard.SortOrder.Age, SafetyCard.SortOrder.PunchTime));
			dropDownListDataList.Add(CreateSortOrderData("Course", SafetyCard.SortOrder.Course, SafetyCard.SortOrder.PunchTime));
			if (Class.AreAnyTrueClasses(eventObj.ClassCache))  {
				dropDownListDataList.Add(CreateSortOrderData("Class", SafetyCard.SortOrder.Class, SafetyCard.SortOrder.PunchTime));
			}
			dropDownListDataList.Add(CreateSortOrderData("Control", SafetyCard.SortOrder.Control, SafetyCard.SortOrder.PunchTime));

			if( eventObj.IsRelay ) {
				dropDownListDataList.Add(CreateSortOrderData("Leg", SafetyCard.SortOrder.RelayLeg, SafetyCard.SortOrder.PunchTime));
			}

			return dropDownListDataList.ToArray();
		}

		private DropDownList<SafetyCard.SortOrder[]>.DropDownListData CreateSortOrderData( string text, params SafetyCard.SortOrder[] data ) {
			return new DropDownList<SafetyCard.SortOrder[]>.DropDownListData(text, data );
		}

		/// <summary>
		/// NONE is included as a third, selectable choice alongside the two genders.
		/// </summary>
		public DropDownList<Gender?>.DropDownListData[] GetStandardGenderData() {
			return new List<DropDownList<Gender?>.DropDownListData> {
				new DropDownList<Gender?>.DropDownListData(Gender.Male),
				new DropDownList<Gender?>.DropDownListData(Gender.Female),
				new DropDownList<Gender?>.DropDownListData(Gender.NONE)
			}.ToArray();
		}

		/// <summary>
		/// Only the manual value named "RegistrationNotes" is removed and the entry saved. If there
		/// is none, nothing is saved. Errors go to LogException.
		/// </summary>
		public void MarkRegistrationNotesAsDone( Entry entry ) {
			Database.RunTransaction( delegate( DataTransaction transaction ) {
				GaldaVio.SiTimingBase.ManualValue.IManualValue manualValue = entry.GetManualValue( "RegistrationNotes" );
				if( manualValue != null ) {
					entry.RemoveManualValue( manualValue );
					entry.Save( transaction, false, false );
				}
			},
			null,
			base.LogException );
		}

		/// <summary>
		/// One entry per IOF data standard file, each paired with a label naming its version and
		/// form.
		/// </summary>
		public View.Action[] IofXmlSchemaActions {
			get {
				return new List<View.Action>() {
					SaveSampleFile("IOF.xsd", "3.0 schema"),
					SaveSampleFile("IOFdata.dtd", "2.0.3 DTD"),
					SaveSampleFile("IOFData.xsd", "2.0.3 DTD converted to schema"),
					SaveSampleFile("IOFdata_OCAD.dtd", "Extended OCAD 2.0.3 DTD")
				}.ToArray();
			}
		}

		/// <summary>
		/// One static formatter is shared by LoadScoreboardConfiguration and
		/// SaveScoreboardConfiguration.
		/// </summary>
		private static BinaryFormatter scoreboardConfigFormatter = new BinaryFormatter();
		/// <summary>
		/// Settings are keyed by the view's runtime type name, so each scoreboard view class has
		/// its own entry. Null is returned when the event has no scoreboard settings or none for
		/// this view type.
		/// </summary>
		public ScoreboardConfig LoadScoreboardConfiguration( View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view ) {
			Event eventObj = view.DataTableCacheGet.Event;
			if( eventObj.Config.ScoreboardConfig == null ) {
				return null;
			}
			EventConfigScoreboardConfig eventConfigScoreboardConfig = Array.Find( eventObj.Config.ScoreboardConfig, findConfig => findConfig.Type == view.GetType().ToString() );
			if( eventConfigScoreboardConfig == null ) {
				return null;
			}
			// The stored text is base64 of the formatter's binary output. It is copied into a
			// stream and rewound to the start before it is deserialised.
			Byte[] serialisedScoreboardConfig = Convert.FromBase64String( eventConfigScoreboardConfig.ConfigSerialised );
			ScoreboardConfig scoreboardConfig;
			using (MemoryStream memoryStream=new MemoryStream()) {
				memoryStream.Write( serialisedScoreboardConfig, 0, serialisedScoreboardConfig.Length );
				memoryStream.Position = 0;
				scoreboardConfig = (ScoreboardConfig)scoreboardConfigFormatter.Deserialize( memoryStream );
			}
			return scoreboardConfig;
		}

		public void SaveScoreboardConfiguration( View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view, ScoreboardConfig config ) {
			// The event config array is rebuilt without any entry for this view type, and the new
			// one is appended. Saving replaces rather than duplicates an entry, and the replaced
			// entry moves to the end.
			Database.RunTransaction( delegate( DataTransaction transaction ) {
				Event eventObj = view.DataTableCacheGet.Event;
				List<EventConfigScoreboardConfig> newConfigs = new List<EventConfigScoreboardConfig>();
				if( eventObj.Config.ScoreboardConfig != null ) {
					foreach( EventConfigScoreboardConfig scoreboardConfig in eventObj.Config.ScoreboardConfig ) {
						if( scoreboardConfig.Type != view.GetType().ToString() ) {
							newConfigs.Add( scoreboardConfig );
						}
					}
				}

				Byte[] serialisedScoreboardConfig;
				using( MemoryStream memoryStream = new MemoryStream() ) {
					scoreboardConfigFormatter.Serialize( memoryStream, config );
					serialisedScoreboardConfig = memoryStream.ToArray();
				}

				EventConfigScoreboardConfig newConfig = new EventConfigScoreboardConfig();
				newConfig.Type = view.GetType().ToString();
				newConfig.ConfigSerialised = Convert.ToBase64String( serialisedScoreboardConfig );
				newConfigs.Add( newConfig );
				eventObj.Config.ScoreboardConfig = newConfigs.ToArray();
				eventObj.Save( transaction, false, false );
			},
			null, 
			LogException );
		}

		/// <summary>
		/// Produces a red title-font label naming the month and year of the change. The "example
		/// file" mention appears only when one exists.
		/// </summary>
		public Label CreateFileFormatChangedWarning( GaldaVio.WinBase.View view, GaldaVio.Constants.Date changeDate, bool exampleFileAvailable ) {

			StringBuilder warningSb = new StringBuilder();
			warningSb.Append("NOTE: The format of the columns CSV file has changed as of ");
			warningSb.Append(changeDate.ToString("MMMM yyyy"));
			warningSb.Append(". Please check ");
				
			if( exampleFileAvailable ) {
				warningSb.Append( "the example file and " );
			}
			warningSb.Append("the help.");
			Label label = new Label( view );
			label.SetFont( Label.FontType.Title, System.Drawing.Color.Red );
			label.Text = warningSb.ToString();
			return label;
		}

		/// <summary>
		/// Final results show in blue and provisional ones in red. The hint about Modify Event is
		/// left out when the label is on that screen.
		/// </summary>
		public void ShowResultsStatusMessage( Event eventObj, DataLabel label, bool isModifyEvent = false ) {
			StringBuilder sb = new StringBuilder();
			sb.Append("Results are \"" );
			if( eventObj.FinalForResults ) {
				sb.Append("Final");
			} else {
				sb.Append( "Provisional" );
			}
			sb.Append( "\"." );
			if( !isModifyEvent ) {
				sb.Append(" This can be changed in \"Modify Event\".");
			}
			label.SetText( sb.ToString(), eventObj.FinalForResults ? System.Drawing.Color.Blue: System.Drawing.Color.Red );
		}

		public void TextBoxStatusDisplayBibNumber( TextBoxStatus textBoxStatus, BibNumberAndColour bibNumber ) {
			textBoxStatus.SetValue( bibNumber.Number, bibNumber.Colour );
		}

		/// <summary>
		/// The bib colour goes into the cell's status colour, so the caller's fore and back colours
		/// stay independent of it.
		/// </summary>
		public GridCell GridCellDisplayBibNumber( BibNumberAndColour bibNumber, System.Drawing.Color? foreColour = null, System.Drawing.Color? backColour = null ) {
			return new GridCell( bibNumber.Number, foreColour: foreColour, backColour: backColour, statusColour: bibNumber.Colour );
		}

		/// <summary>
		/// Returns an entry event only when the event allows one course per entry and the entry has
		/// exactly one entry event. In every other case it returns null.
		/// </summary>
		public EntryEvent GetEntryEventSingle<T>( View<SiTiming, SiTimingDatabase, T> view ) where T: DataTableCacheGetEventAndEntry {
			EntryEvent entryEvent = null;
			T dataTableCacheGet = view.DataTableCacheGet;
			Event eventObj = dataTableCacheGet.Event;
			if( eventObj.MaximumCoursesPerEntryToUse == 1 ) {
				T dataTableCacheGetAnyView = view.DataTableCacheGet;
				EntryEvent[] entryEvents = EntryEvent.GetForEntryMaster( dataTableCacheGetAnyView.Entry, eventObj );
				if( entryEvents.Length == 1 ) {
					entryEvent = entryEvents[0];
				}
			}
			return entryEvent;
		}
	}
}
