/*
 * Restores database records from a backup in one of three ways: a single .zip or .xml file, every
 * .zip under a folder, or a document downloaded from a web service. OpenViewShowData fills the
 * source list from AllowedSources, and Configure then shows and requires only the input for the
 * chosen source. ReadFile validates the view and asks for confirmation. It then runs the restore
 * in the background: each path deserialises a ReplicationCollection, checks its application
 * version and passes its records to DataTable.Restore. The completion callback counts the restored
 * top-level records per table name, logs the counts and invokes afterRestore. A backup newer than
 * the running application is rejected unless the user ticks a checkbox, which only appears after
 * such a rejection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.Data.Replication;

namespace GaldaVio.WinBase
{
	public class RestoreView <T1, T2, T3> : View <T1, T2, T3>, IReadFileView
			where T1 : WinDataApplication<T2>
			where T2 : Database
			where T3 : View.DataTableCacheGetBase
	{
		public delegate void AfterRestoreDelegate (DataTable [] topLevelRecordsRestored);

		private AfterRestoreDelegate afterRestore;
		/// <summary>
		/// Set when a newer-version backup was rejected. It makes the checkbox visible, and only
		/// while it is set does the checkbox's value bypass the version check.
		/// </summary>
		private bool showIgnoreBackupVersion;

		private DropDownList <RestoreSource> source;
		private TextBoxBrowseFile filename;
		private TextBoxText serviceURL;
		private TextBoxBrowseDirectory folder;
		private CheckBox ignoreBackupVersion;

		private LogWindow logWindow;

		public RestoreView (T1 application, View parentView, AfterRestoreDelegate afterRestore = null)
			: base (application, parentView, false)
		{
			this.afterRestore = afterRestore;
		}

		protected override void DelayedBuild ()
		{
			source = new DropDownList <RestoreSource> (this);
			source.BlankMode = DropDownListBlankMode.PickFirstOnClear;
			source.Label = "Restore Source";
			source.ChangeDelegate = new TextBoxBrowse.ChangeValueDelegate (ChangeSource);

			filename = new TextBoxBrowseFile (this, true);
			filename.Label = "Filename";
			filename.SetFileExtension (".zip", ".xml");

			serviceURL = new TextBoxText (this);
			serviceURL.Label = "Backup Download Service URL";

			folder = new TextBoxBrowseDirectory (this);
			folder.Label = "Folder";

			// Subclass hook, called after the source inputs and before the version checkbox and
			// read button are created.
			CreateExtraReadControls ();

			ignoreBackupVersion = new CheckBox (this);
			ignoreBackupVersion.Text = "Ignore errors because backup file has been made in a newer version of " + Application.Name + "?";

			Button readFile = new Button (this);
			readFile.SetAction (WinAction.ReadFile);

			logWindow = new LogWindow (this, false);
		}

		public override string GetName ()
		{
			return "Restore Backup";
		}

		private void ChangeSource ()
		{
			Configure ();
		}

		protected RestoreSource? Source {
			get {
				// Null when nothing is selected in the drop-down.
				if (source.ValueSelected)
					return source.Value;
				return null;
			}
		}

		protected override void OpenViewShowData ()
		{
			base.OpenViewShowData ();

			RestoreSource [] availSources = AllowedSources ();

			// With exactly one allowed source there is nothing to choose, so the drop-down is
			// hidden.
			source.Visible = availSources.Length != 1;

			source.SetDataDirect (availSources);

			serviceURL.Value = DefaultServiceURL;

			Configure ();

			// Each time the view opens, the checkbox is hidden again until a new newer-version
			// failure occurs.
			showIgnoreBackupVersion = false;
			ConfigureIgnoreBackupVersion ();
		}

		public void ReadFile ()
		{
			if (ValidateView ()) {
				logWindow.Clear ();

				// Filled by the background delegate and read by the completion delegate.
				List <DataTable> topLevelRecordsRestored = new List<DataTable> ();

				Application.ShowQuestion ("Restore backup?", delegate () {
					Application.BackgroundProcess ("Restoring",
						delegate () {
							switch (source.Value) {
								case RestoreSource.File:
									topLevelRecordsRestored.AddRange (RestoreFromFile (filename.Value));
									break;
								case RestoreSource.WebServiceDownload:
									NameValueCollection nvc = GetWebServiceParameters ();

									ReplicationCollection collection = null;

									// The response is deserialised inside the callback, so
									// collection stays null if the callback never runs.
									WebServiceResult result = WebServiceResult.CallGaldaVioWebService (serviceURL.Value, 20, nvc, (ICredentials)null, null,
										                          delegate (StreamReader responseStream) {
											collection = XmlSerialisationHelper.Deserialise<ReplicationCollection> (responseStream);
										});

									// Service messages are logged whether or not the call
									// succeeded.
									foreach (string m in result.Messages)
										logWindow.LogMessage (m);

									if (result.Success && (collection != null)) {
										CheckBackupVersion (collection);

										topLevelRecordsRestored.AddRange (
											DataTable.Restore (Application.Database, GetCollections (), collection.ReplicationRecord,
											LogException, InsertCopy, FindRecordTopLevel));
									}
									break;
								case RestoreSource.Folder:

									// Searches subfolders too, but only for .zip files. Each file
									// is wrapped in its own try block, so one failing file is
									// logged and the rest are still restored.
									foreach (string singleFilename in Directory.GetFiles (folder.Value, "*.zip", SearchOption.AllDirectories)) {
										try {
											topLevelRecordsRestored.AddRange (RestoreFromFile (singleFilename));
										} catch (Exception e) {
											LogException (e);
										}
									}
									break;
							}
						},
						delegate () {
							// Shows the checkbox if CheckBackupVersion set the flag while the
							// background work ran.
							ConfigureIgnoreBackupVersion ();

							// For example, three records whose ReadableTableName is "Entry" plus
							// one "Course" log "3 Entry restored." and "1 Course restored.".
							if ((topLevelRecordsRestored != null) && (topLevelRecordsRestored.Count > 0)) {
								Dictionary <string, int> countsPerRecordName = new Dictionary<string, int> ();

								foreach (DataTable dt in topLevelRecordsRestored) {
									if (!countsPerRecordName.ContainsKey (dt.ReadableTableName))
										countsPerRecordName.Add (dt.ReadableTableName, 0);

									countsPerRecordName [dt.ReadableTableName]++;
								}

								foreach (string key in countsPerRecordName.Keys)
									logWindow.LogMessage (countsPerRecordName [key].ToString () + " " + key + " restored.");

								if (afterRestore != null)
									afterRestore (topLevelRecordsRestored.ToArray ());
							}

						}, delegate (Exception e) {
							// The failure path also refreshes the checkbox, so a newer-version
							// exception leaves it visible for a retry.
							ConfigureIgnoreBackupVersion ();

							Application.LogException (e);
						});
				}, null);
			}
		}

		/// <summary>
		/// Reads the file (zipped or not) and deserialises it. It throws if no collection results,
		/// and the version check can also throw before anything is restored.
		/// </summary>
		private DataTable [] RestoreFromFile (string filename)
		{
			ReplicationCollection collection = null;

			XmlSerialisationHelper.ReadTextFileWhichMightBeZipped (filename,
				delegate (TextReader textReader) {
				collection = XmlSerialisationHelper.Deserialise<ReplicationCollection> (textReader);
			});

			if (collection == null)
				throw new ApplicationException ("Couldn't deserialise backup in " + filename);

			CheckBackupVersion (collection);

			return DataTable.Restore (Application.Database, GetCollections (), collection.ReplicationRecord,
				LogException, InsertCopy, FindRecordTopLevel);
		}

		private void CheckBackupVersion (ReplicationCollection collection)
		{
			// The check is skipped only when the checkbox is both visible and ticked. For example,
			// a first attempt with a newer backup throws and sets the flag; the user ticks the
			// box, and the second attempt restores.
			if ((!showIgnoreBackupVersion) || (!ignoreBackupVersion.Value)) {
				if (!string.IsNullOrEmpty (collection.ApplicationVersion)) {
					// For example, a backup version "2.1" against an application version of 2.0.5
					// compares as newer and is rejected; a string that System.Version cannot parse
					// throws here.
					Version backupVersion = new Version (collection.ApplicationVersion);

					if (backupVersion > Application.Version) {
						showIgnoreBackupVersion = true;

						throw new InvalidOperationException ("Backup is from version " + collection.ApplicationVersion +
						" of " + Application.Name + " which is newer.");
					}
				}
			}
		}

		/// <summary>
		/// Passed to DataTable.Restore as its error callback and used for failing folder files. The
		/// exception is logged without a prompt and its message is shown in the view's log.
		/// </summary>
		private void LogException (Exception e)
		{
			Application.LogExceptionNonVocal (e);

			logWindow.LogMessage (Application.ExceptionMessage (e));
		}

		protected virtual RestoreSource [] AllowedSources ()
		{
			// By default only File and Folder are offered; the web download needs an override
			// together with DefaultServiceURL and GetWebServiceParameters.
			return new RestoreSource [] { RestoreSource.File, RestoreSource.Folder};
		}

		protected virtual void Configure ()
		{
			filename.Visible = source.ValueSelected && (source.Value == RestoreSource.File);
			serviceURL.Visible = source.ValueSelected && (source.Value == RestoreSource.WebServiceDownload);
			folder.Visible = source.ValueSelected && (source.Value == RestoreSource.Folder);

			// Required follows Visible, so only the chosen source's input is demanded.
			filename.Required = filename.Visible;
			serviceURL.Required = serviceURL.Visible;
			folder.Required = folder.Visible;
		}

		private void ConfigureIgnoreBackupVersion ()
		{
			ignoreBackupVersion.Visible = showIgnoreBackupVersion;
		}

		protected virtual bool InsertCopy {
			get {
				return false;
			}
		}

		protected enum RestoreSource
		{
			File,
			WebServiceDownload,
			Folder
		};

		protected virtual DataTable.DataCollection [] GetCollections ()
		{
			return Application.Database.Collections;
		}

		/// <summary>
		/// Passed to DataTable.Restore; the default answers true for every existing record.
		/// </summary>
		protected virtual bool FindRecordTopLevel (DataTable existingRecord, Database.TransactionFailDelegate transactionFail)
		{
			return true;
		}

		protected virtual string DefaultServiceURL {
			get { return string.Empty; }
		}

		protected virtual NameValueCollection GetWebServiceParameters ()
		{
			return new NameValueCollection ();
		}

		protected virtual void CreateExtraReadControls ()
		{
		}
	}
}
