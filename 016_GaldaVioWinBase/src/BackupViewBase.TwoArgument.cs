namespace GaldaVio.WinBase
{
    using System;
    using System.Collections.Specialized;
    using System.IO;
    using GaldaVio.Base;
    using GaldaVio.Data;
    using GaldaVio.Data.Replication;

    /// <summary>
    /// The view used to write content from the database to a text file.
    /// </summary>
    /// <typeparam name="T1">A type derived from <see cref="WinDataApplication{T2}"/>.</typeparam>
    /// <typeparam name="T2">A type derived from <see cref="Database"/> for use with the <see cref="WinDataApplication{T2}"/>.</typeparam>
    public abstract class BackupViewBase<T1, T2> : View<T1>, IWriteFileView
        where T1 : WinDataApplication<T2>
        where T2 : Database
    {
        private DropDownList<bool> loadOnline;
        private DropDownList<bool> isTimer;
        private TextBoxBrowseFile filename;
        private TextBoxBrowseDirectory directory;
        private TextBoxText serviceURL;
        private Button writeButton;
        private AutoRefreshController writeController;
        private LogWindow log;

        /// <summary>
        /// Initializes a new instance of the <see cref="BackupViewBase{T1, T2}" /> class.
        /// </summary>
        /// <param name="application">The application.</param>
        /// <param name="parentView">The parent view.</param>
        public BackupViewBase(T1 application, View parentView)
            : base(application, parentView, false)
        {
        }

        /// <summary>
        /// Gets the <see cref="DataTable"/> objects to be backed up.
        /// </summary>
        protected abstract DataTable[] BackupItems { get; }

        /// <summary>
        /// Gets the type of the objects being backed up.
        /// </summary>
        protected abstract string BackupItemName { get; }

        /// <summary>
        /// Gets a value indicating whether to write the file once or to write the file on a timer.
        /// </summary>
        protected bool IsTimer
        {
            get
            {
                return this.isTimer.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to write the file locally or to show the file online.
        /// </summary>
        protected bool IsLoadOnline
        {
            get
            {
                return this.loadOnline.Value;
            }
        }

        /// <summary>
        /// Everything should call this before closing the current view.
        /// If they return something then put up a message box so the user can validate whether to continue.
        /// </summary>
        protected internal override string CloseViewQuestion
        {
            get
            {
                // While the timer is running, leaving the screen stops it, so the user is asked
                // first.
                if (this.writeController.Running)
                {
                    return "Leaving this screen will stop the backup on timer.\r\n\r\nAre you sure?";
                }

                return base.CloseViewQuestion;
            }
        }

        /// <summary>
        /// Does part of the building of this view which should be delayed until after the view is displayed.
        /// If just using primitive controls then don't need to override this.
        /// </summary>
        protected override void DelayedBuild()
        {
            // Create controls
            this.loadOnline = new DropDownList<bool>(this);
            this.loadOnline.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            this.loadOnline.Label = "Backup Destination";
            this.loadOnline.ChangeDelegate = this.ChangeLoadOnline;

            this.isTimer = new DropDownList<bool>(this);
            this.isTimer.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            this.isTimer.Label = "Backup Type";
            this.isTimer.ChangeDelegate = this.ChangeIsTimer;
            this.isTimer.Data = new DropDownList<bool>.DropDownListData[]
            {
                new DropDownList<bool>.DropDownListData("Write a one-off backup", false),
                new DropDownList<bool>.DropDownListData("Write files regularly on a timer or an ad-hoc basis", true),
            };

            this.filename = new TextBoxBrowseFile(this, false);
            this.filename.Label = "Filename";
            this.filename.SetFileExtension(new string[] { ".zip", ".xml" });
            this.directory = new TextBoxBrowseDirectory(this);
            this.directory.Label = "Directory";

            this.serviceURL = new TextBoxText(this);
            this.serviceURL.Label = "Backup Upload Service URL";

            // Subclass controls are created here so they sit above the write button and log
            // window.
            this.CreateExtraControls();

            this.writeButton = new Button(this);
            this.writeButton.SetAction(WinAction.WriteFile);
            this.writeController = new AutoRefreshController(this, true, false);
            this.writeController.RefreshName = "Write Now";
            this.writeController.RefreshImage = "Write.gif";
            // Passed as 15, 1, 60, 1 to the refresh controller's range setting.
            this.writeController.SetRange(15, 1, 60, 1);
            this.writeController.Refresh = this.DoBackupTimer;
            this.writeController.StartStop = this.StartStopTimer;

            this.log = new LogWindow(this, true);
        }

        /// <summary>
        /// Gets the name of the view.
        /// </summary>
        /// <returns>The name of the view.</returns>
        public override string GetName()
        {
            return "Backup " + this.BackupItemName;
        }

        /// <summary>
        /// Actually opens the view after singlechecking, checking exclusivity and opening its parent view, and putting it in the view list now it has been opened.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // When online upload is not allowed, Local is the only option and the selector is
            // hidden; PickFirstOnClear then keeps it on Local.
            var localOption = new DropDownList<bool>.DropDownListData("Local", false);
            if (!this.LoadOnlineAllowed)
            {
                this.loadOnline.Data = new DropDownList<bool>.DropDownListData[]
                {
                    localOption,
                };
                this.loadOnline.Visible = false;
            }
            else
            {
                this.loadOnline.Data = new DropDownList<bool>.DropDownListData[]
                {
                    localOption,
                    new DropDownList<bool>.DropDownListData("Online", true),
                };
                this.loadOnline.Visible = true;
            }

            this.serviceURL.Value = this.DefaultServiceURL;

            this.Configure();
        }

        /// <summary>
        /// Called when the load online switches.
        /// </summary>
        private void ChangeLoadOnline()
        {
            this.Configure();
        }

        /// <summary>
        /// Called when the backup item timer switches.
        /// </summary>
        private void ChangeIsTimer()
        {
            this.Configure();
        }

        #region IWriteFileView Members
        /// <summary>
        /// Writes the file.
        /// </summary>
        public void WriteFile()
        {
            if (this.ValidateView())
            {
                this.DoBackup();
            }
        }
        #endregion

        /// <summary>
        /// Starts or stops the timer.
        /// </summary>
        /// <param name="running">True to have started the timer.</param>
        private void StartStopTimer(bool running)
        {
            // Inputs are locked while the timer runs so the destination cannot change between
            // scheduled writes.
            this.RedrawSmoothly(delegate
            {
                this.EnableControls(running);
            });
        }

        /// <summary>
        /// Enables or disables the input controls.
        /// </summary>
        /// <param name="running">True if running.</param>
        protected virtual void EnableControls(bool running)
        {
            this.loadOnline.Enabled = !running;
            this.isTimer.Enabled = !running;
            this.filename.Enabled = !running;
            this.directory.Enabled = !running;
            this.serviceURL.Enabled = !running;
            this.writeButton.Enabled = !running;
        }

        /// <summary>
        /// Called when the timer requires a backup.
        /// </summary>
        /// <param name="fromTimer">Must match with the running state, otherwise this is out of sync.</param>
        /// <returns>An indication of whether the async timer has to be stopped because there are too many errors.</returns>
        private bool DoBackupTimer(bool fromTimer)
        {
            this.DoBackup();
            // Always returns true, so errors logged by the backup do not stop the timer from this
            // method.
            return true;
        }

        /// <summary>
        /// Does a backup.
        /// </summary>
        private void DoBackup()
        {
            ReplicationRecord[] records = null;
            string backupFilename = null;
            WebServiceResult result = null;

            this.Application.BackgroundProcess("Backing up", delegate
            {
                records = ReplicationHelper.DoBackup(this.BackupItems);

                // With no records nothing is written or uploaded; the completion delegate then
                // logs "Nothing to backup.".
                if (records.Length > 0)
                {
                    if (!this.loadOnline.Value)
                    {
                        if (!this.isTimer.Value)
                        {
                            backupFilename = this.filename.Value;
                        }
                        else
                        {
                            // Timer backups build a fresh name each run from the first record's ID
                            // and the local time, for example "dir\42_20240101093000.zip", so
                            // earlier files are not overwritten while seconds differ.
                            backupFilename = this.directory.Value + Path.DirectorySeparatorChar + records[0].ID + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";
                        }

                        // A blank file name skips writing, yet the completion message still
                        // reports success.
                        if (!string.IsNullOrEmpty(backupFilename))
                        {
                            XmlSerialisationHelper.WriteTextFileWhichMightBeZipped(
                                backupFilename,
                                ".xml",
                                delegate(TextWriter textWriter)
                                {
                                    ReplicationHelper.SerialiseRecords(
                                        textWriter,
                                        this.Application.Version.ToString(),
                                        records);
                                });
                        }
                    }
                    else
                    {
                        NameValueCollection postdata = this.GetWebServiceParameters();

                        ReplicationCollection collection = new ReplicationCollection();
                        collection.ApplicationVersion = this.Application.Version.ToString();
                        collection.ReplicationRecord = records;

                        // The upload uses a timeout value of 20 and streams the records as XML;
                        // the writer is disposed inside the callback, which also closes the
                        // request stream.
                        result = WebServiceResult.CallGaldaVioWebService(
                            this.serviceURL.Value,
                            20,
                            postdata,
                            null,
                            delegate(System.IO.Stream requestStream)
                            {
                                using (TextWriter textWriter = new StreamWriter(requestStream))
                                {
                                    XmlSerialisationHelper.Serialise(textWriter, collection);
                                }

                                return "text/xml";
                            },
                            null);
                    }
                }
            },
            delegate
            {
                string message;

                if (records.Length == 0)
                {
                    message = "Nothing to backup.";
                }
                else
                {
                    message = "Backup complete.";
                    if (!string.IsNullOrEmpty(backupFilename))
                    {
                        message += " " + backupFilename;
                    }
                    
                    // A result exists only for online backups; a failed upload replaces the
                    // success message with the service's error list.
                    if (result != null)
                    {
                        if (!result.Success)
                        {
                            message = "The following errors occurred:\r\n\r\n" + string.Join("\r\n", result.Messages);
                        }
                        else
                        {
                            this.SuccessfulLoadOnline();
                        }
                    }
                }

                this.log.LogMessage(message);

                // On a timer the refresh controller must be told the asynchronous run ended, on
                // both success and failure, or the next tick cannot proceed.
                if (this.isTimer.Value)
                {
                    this.writeController.EndAsyncronousRefresh();
                }
            },
            delegate(Exception exception)
            {
                this.Application.LogExceptionNonVocal(exception);
                this.log.LogMessage(this.Application.ExceptionMessage(exception));

                // Same release as on success so an exception does not leave the timer waiting.
                if (this.isTimer.Value)
                {
                    this.writeController.EndAsyncronousRefresh();
                }
            });
        }

        /// <summary>
        /// Configures the sub view after switching between load online or
        /// load the file locally.
        /// </summary>
        protected virtual void Configure()
        {
            // Exactly one destination input is shown: a file for one-off local, a directory for
            // timed local, or the URL for online. Required follows visibility so hidden fields do
            // not block validation.
            this.filename.Visible = !this.loadOnline.Value && !this.isTimer.Value;
            this.directory.Visible = !this.loadOnline.Value && this.isTimer.Value;
            this.serviceURL.Visible = this.loadOnline.Value;
            // One-off mode uses the write button; timer mode uses the refresh controller, which
            // also offers "Write Now".
            this.writeButton.Visible = !this.isTimer.Value;
            this.writeController.Visible = this.isTimer.Value;

            this.filename.Required = this.filename.Visible;
            this.directory.Required = this.directory.Visible;
            this.serviceURL.Required = this.serviceURL.Visible;
        }

        /// <summary>
        /// Gets a value indicating whether load online is allowed.
        /// </summary>
        protected virtual bool LoadOnlineAllowed
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Create input controls from subviews before the log window.
        /// </summary>
        protected virtual void CreateExtraControls()
        {
        }
        
        /// <summary>
        /// Gets a value of the service URL.
        /// </summary>
        protected virtual string DefaultServiceURL
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets parameters to pass in addition to the webservice and datatables.
        /// </summary>
        /// <returns>Any parameters.</returns>
        protected virtual NameValueCollection GetWebServiceParameters()
        {
            return new NameValueCollection();
        }

        /// <summary>
        /// Called when load online successfully finished.
        /// </summary>
        protected virtual void SuccessfulLoadOnline()
        {
        }
    }
}
