/*
 * Restores backup data into the application's database from one zip or xml file, from every zip
 * file under a folder, or from a web service download. DelayedBuild creates the controls, and
 * OpenViewShowData fills the source list and calls Configure so only the chosen source's input is
 * shown. ReadFile asks for confirmation and then runs the restore as a background process. Each
 * path deserialises a ReplicationCollection, runs CheckBackupVersion and passes the records to
 * DataTable.Restore. The success callback counts the restored top-level records per table and
 * hands them to afterRestore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.Data.Replication;

namespace GaldaVio.WinBase
{
    public class RestoreView<T1, T2> : View<T1>, IReadFileView
        where T1 : WinDataApplication<T2>
        where T2 : Database
    {
        /// <summary>
        /// Receives the restored top-level records; ReadFile only invokes it when at least one
        /// record was restored.
        /// </summary>
        public delegate void AfterRestoreDelegate(DataTable[] topLevelRecordsRestored);

        protected enum RestoreSource : int
        {
            File,
            WebServiceDownload,
            Folder,
        }

        private AfterRestoreDelegate afterRestore;

        private DropDownList<RestoreSource> source;
        private TextBoxBrowseFile filename;
        private TextBoxBrowseDirectory folder;
        private TextBoxText serviceURL;
        private CheckBox ignoreBackupVersion;
        /// <summary>
        /// Set true by CheckBackupVersion when it rejects a newer backup. It controls whether the
        /// checkbox is shown and whether its value is honoured, and it is reset to false each time
        /// the view opens.
        /// </summary>
        private bool showIgnoreBackupVersion;
        private LogWindow logWindow;

        /// <summary>Constructor</summary>
        /// <param name="afterRestore">If not null, called after a successful restore</param>
        public RestoreView(T1 application, View parentView, AfterRestoreDelegate afterRestore = null)
            : base(application, parentView, false)
        {
            this.afterRestore = afterRestore;
        }

        protected override void DelayedBuild()
        {
            this.source = new DropDownList<RestoreSource>(this);
            this.source.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            this.source.Label = "Restore Source";
            // Changing the source re-runs Configure, so the visible and required inputs follow the
            // selection.
            this.source.ChangeDelegate = ChangeSource;
            this.filename = new TextBoxBrowseFile(this, true);
            this.filename.Label = "Filename";
            // Either extension is accepted because RestoreFromFile reads the file whether or not
            // it is zipped.
            this.filename.SetFileExtension(new string[] { ".zip", ".xml" });
            this.serviceURL = new TextBoxText(this);
            this.serviceURL.Label = "Backup Download Service URL";
            this.folder = new TextBoxBrowseDirectory(this);
            this.folder.Label = "Folder";

            // Subclass controls are created after the source inputs and before the checkbox,
            // button and log window.
            CreateExtraReadControls();

            this.ignoreBackupVersion = new CheckBox(this);
            this.ignoreBackupVersion.Text = "Ignore errors because backup file has been made in a newer version of " + Application.Name + "?";

            Button restore = new Button(this);
            // The view implements IReadFileView, whose ReadFile method below performs the restore.
            restore.SetAction(WinAction.ReadFile);

            this.logWindow = new LogWindow(this, false);
        }

        public override string GetName()
        {
            return "Restore Backup";
        }

        private void ChangeSource()
        {
            Configure();
        }
        
        /// <summary>
        /// Null when nothing is selected in the drop-down.
        /// </summary>
        protected RestoreSource? Source => this.source.ValueSelected ? this.source.Value : (RestoreSource?)null;

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            RestoreSource[] sources = AllowedSources();
            // With a single allowed source there is nothing to choose, so the drop-down is hidden;
            // the default two sources keep it visible.
            this.source.Visible = sources.Length != 1;
            this.source.SetDataDirect(sources);
            this.serviceURL.Value = DefaultServiceURL;
            Configure();

            this.showIgnoreBackupVersion = false;
            ConfigureIgnoreBackupVersion();
        }

        public void ReadFile()
        {
            // Validation relies on the Required flags that Configure sets for the visible input.
            if (!ValidateView())
                return;

            this.logWindow.Clear();

            // Captured by both the worker and the success delegate: it is filled in the background
            // and read only after the worker succeeds.
            var topLevelRecordsRestored = new List<DataTable>();

            Application.ShowQuestion("Restore backup?", delegate
            {
                Application.BackgroundProcess("Restoring", delegate // WorkerDelegate()
                {
                    switch (this.source.Value)
                    {
                        case RestoreSource.File:
                            topLevelRecordsRestored.AddRange(RestoreFromFile(this.filename.Value));
                            break;

                        case RestoreSource.WebServiceDownload:
                            ReplicationCollection collection = null;
                            GaldaVio.Base.WebServiceResult results = GaldaVio.Base.WebServiceResult.CallGaldaVioWebService(this.serviceURL.Value,
                                20, GetWebServiceParameters(), null, null,
                                delegate(StreamReader responseStream) // ResponseStreamReadDelegate()
                                {
                                    collection = XmlSerialisationHelper.Deserialise<ReplicationCollection>(responseStream);
                                });
                            // Service messages are logged whether or not the call succeeded.
                            foreach (string message in results.Messages)
                            {
                                this.logWindow.LogMessage(message);
                            }
                            // A failed call or a null deserialisation restores nothing and raises
                            // no exception; only the messages appear.
                            if (results.Success && collection != null)
                            {
                                CheckBackupVersion(collection);
                                topLevelRecordsRestored.AddRange(DataTable.Restore(Application.Database, GetCollections(), collection.ReplicationRecord,
                                    transactionFail: LogException,
                                    insertCopy: InsertCopy,
                                    topLevel: FindRecordTopLevel));
                            }
                            break;

                        case RestoreSource.Folder:
                            // The search is recursive and matches only .zip, so .xml files in the
                            // folder are skipped.
                            foreach (string filename in Directory.GetFiles(this.folder.Value, "*.zip", SearchOption.AllDirectories))
                            {
                                // A per-file catch lets one bad file, including one rejected by
                                // the version check, be logged without stopping the remaining
                                // files.
                                try
                                {
                                    topLevelRecordsRestored.AddRange(RestoreFromFile(filename));
                                }
                                catch(Exception e)
                                {
                                    LogException(e);
                                }
                            }
                            break;
                    }
                },
                delegate // WorkerSuccessDelegate()
                {
                    // CheckBackupVersion may have set the flag during the worker, so the checkbox
                    // visibility is refreshed here.
                    ConfigureIgnoreBackupVersion();
                    if (topLevelRecordsRestored != null && topLevelRecordsRestored.Count > 0)
                    {
                        // Counts records per readable table name. For example, three records of
                        // table A and one of B log "3 A restored." and "1 B restored."
                        Dictionary<string, int> log = new Dictionary<string, int>();
                        foreach (DataTable record in topLevelRecordsRestored)
                        {
                            if (!log.ContainsKey(record.ReadableTableName))
                                log.Add(record.ReadableTableName, 0);
                            log[record.ReadableTableName]++;
                        }
                        foreach (string message in log.Keys)
                        {
                            this.logWindow.LogMessage(log[message] + " " + message + " restored.");
                        }

                        if (this.afterRestore != null)
                            this.afterRestore(topLevelRecordsRestored.ToArray());
                    }
                },
                delegate(Exception e) // WorkerFailedDelegate()
                {
                    // Exceptions that escape the worker, such as a file or version error in the
                    // File case, end up here.
                    ConfigureIgnoreBackupVersion();
                    Application.LogException(e);
                });
            }, null);
        }

        /// <summary>
        /// Deserialises the file whether or not it is zipped and returns the top-level records that
        /// Restore reports. It throws ApplicationException when nothing could be deserialised.
        /// </summary>
        private DataTable[] RestoreFromFile(string filename)
        {
            ReplicationCollection collection = null;

            XmlSerialisationHelper.ReadTextFileWhichMightBeZipped(filename, delegate(TextReader textReader) // ReadTextFileDelegate()
            {
                collection = XmlSerialisationHelper.Deserialise<ReplicationCollection>(textReader);
            });
            if (collection != null)
            {
                CheckBackupVersion(collection);
                return DataTable.Restore(Application.Database, GetCollections(), collection.ReplicationRecord,
                    transactionFail: LogException,
                    insertCopy: InsertCopy, 
                    topLevel: FindRecordTopLevel);
            }
            else
                throw new ApplicationException("Couldn't deserialise backup in " + filename);
        }

        /// <summary>
        /// The check is skipped only when the checkbox is shown and ticked. For example, a backup
        /// with version "2.1" against an application at 2.0 throws and sets the flag, and after the
        /// user ticks the box a retry passes. An empty version never throws.
        /// </summary>
        private void CheckBackupVersion(ReplicationCollection collection)
        {
            if (!this.showIgnoreBackupVersion || !this.ignoreBackupVersion.Value)
            {
                if (!String.IsNullOrEmpty(collection.ApplicationVersion) && new Version(collection.ApplicationVersion) > Application.Version)
                {
                    this.showIgnoreBackupVersion = true;
                    throw new InvalidOperationException("Backup is from version " + collection.ApplicationVersion + " of " + Application.Name + " which is newer.");
                }
            }
        }

        /// <summary>
        /// Logs without user-facing alerts and echoes the message to the log window. It is also
        /// passed to Restore as the transactionFail callback.
        /// </summary>
        private void LogException(Exception e)
        {
            Application.LogExceptionNonVocal(e);
            this.logWindow.LogMessage(Application.ExceptionMessage(e));
        }

        /// <summary>
        /// The web service source is available only when a subclass overrides this method.
        /// </summary>
        protected virtual RestoreSource[] AllowedSources()
        {
            return new RestoreSource[] { RestoreSource.File, RestoreSource.Folder };
        }

        /// <summary>
        /// Only the selected source's input is visible and required; with no selection, every input
        /// is hidden and none is required.
        /// </summary>
        protected virtual void Configure()
        {
            this.filename.Visible = (this.source.ValueSelected && this.source.Value == RestoreSource.File);
            this.serviceURL.Visible = (this.source.ValueSelected && this.source.Value == RestoreSource.WebServiceDownload);
            this.folder.Visible = (this.source.ValueSelected && this.source.Value == RestoreSource.Folder);
            this.filename.Required = this.filename.Visible;
            this.serviceURL.Required = this.serviceURL.Visible;
            this.folder.Required = this.folder.Visible;
        }

        private void ConfigureIgnoreBackupVersion()
        {
            this.ignoreBackupVersion.Visible = this.showIgnoreBackupVersion;
        }

        /// <summary>
        /// Passed to DataTable.Restore as insertCopy on every restore path.
        /// </summary>
        protected virtual bool InsertCopy => false;
        
        protected virtual DataTable.DataCollection[] GetCollections()
        {
            return Application.Database.Collections;
        }

        /// <summary>
        /// Passed to DataTable.Restore as the topLevel callback; the default returns true for every
        /// record.
        /// </summary>
        protected virtual bool FindRecordTopLevel(DataTable existingRecord, Database.TransactionFailDelegate transactionFail)
        {
            return true;
        }

        /// <summary>
        /// Copied into the URL box each time the view opens.
        /// </summary>
        protected virtual string DefaultServiceURL => String.Empty;

        /// <summary>
        /// Sent with the web service call; empty by default.
        /// </summary>
        protected virtual System.Collections.Specialized.NameValueCollection GetWebServiceParameters()
        {
            return new System.Collections.Specialized.NameValueCollection();
        }

        /// <summary>
        /// Hook for subclass controls, called during DelayedBuild; it does nothing by default.
        /// </summary>
        protected virtual void CreateExtraReadControls()
        {
        }
    }
}
