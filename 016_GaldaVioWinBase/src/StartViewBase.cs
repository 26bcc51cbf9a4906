/*
 * Provides the start screen where the user picks a stored database connection and opens it, before
 * any database is open. Each time the view is shown, OpenViewShowData closes any open database and
 * rebuilds the connection list. It picks a default, preferring a string passed through
 * ConnectionStringForNextOpen over the connection just closed. Connect validates, runs the
 * PreConnect hook, then calls OpenDatabase, which offers to create a missing database, rejects
 * databases for other software and asks before structure updates. FinishedOpeningDatabase then
 * hands over to the subclass's DatabaseStartView, while the add and modify connection views are
 * built with this instance as their parent.
 */
using System;
using System.Diagnostics;
using GaldaVio.Base;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using GaldaVio.Data;

namespace GaldaVio.WinBase
{
    /// <summary>
    /// Generic over the application, database and cache types so it can build matching connection
    /// and install views; subclasses supply only the view opened after a successful connect.
    /// </summary>
    public abstract class StartViewBase<T1, T2, T3> : View<T1, T2, T3>, INoDatabaseConnectionRequiredView
        where T1 : WinDataApplication<T2>
        where T2 : Database
        where T3 : View.DataTableCacheGetBase
    {

        /// <summary>
        /// addView is registered in the navigation panel and also opened by the
        /// add-initial-connection button; modifyView is never added to the panel and is reached
        /// only through ModifyConnection.
        /// </summary>
        private AddModifyDatabaseConnectionView<T1, T2, T3> addView;
        private AddModifyDatabaseConnectionView<T1, T2, T3> modifyView;
        private DropDownList<DatabaseConnectionParameters> databaseList;
        private DataLabel databaseListDisabled;
        private LayoutPanel buttonRow;
        private Button connect;
        private Button modify;
        private Button addInitialConnection;
        /// <summary>
        /// Read and reset to null by the next OpenViewShowData, so a value set here affects exactly
        /// one showing of the view.
        /// </summary>
        private ConnectionString connectionStringForNextOpen = null;

        /// <summary>
        /// View opened once the database is open and, if needed, its structure has been brought up
        /// to date.
        /// </summary>
        protected abstract View DatabaseStartView { get; }

        public StartViewBase(T1 application)
            : base(application, null, false)
        {
            this.modifyView = new AddModifyDatabaseConnectionView<T1, T2, T3>(application, this);
            AddToNavigationPanel(this.addView = new AddModifyDatabaseConnectionView<T1, T2, T3>(application, this));
            AddToNavigationPanel(new InstallSQLServerView<T1, T2, T3>(application, this));
        }

        /// <summary>
        /// Controls are built here rather than in the constructor; the add button borrows addView's
        /// name so the button and the navigation entry show the same caption.
        /// </summary>
        protected override void DelayedBuild()
        {
            this.databaseList = new DropDownList<DatabaseConnectionParameters>(this);
            this.databaseList.Label = "Select Database";
            this.databaseList.BlankMode = DropDownListBlankMode.ClearButNoBlankOption;
            this.databaseListDisabled = new DataLabel(this);
            this.databaseListDisabled.Label = "Selected Database";
            this.buttonRow = new LayoutPanel(this, true);
            this.connect = new Button(this.buttonRow);
            this.connect.Text = "Connect";
            this.connect.SetImage("database_go.png");
            this.connect.ClickDelegate = Connect;
            this.modify = new Button(this.buttonRow);
            this.modify.Text = "Modify Connection";
            this.modify.SetImage("database_edit.png");
            this.modify.ClickDelegate = ModifyConnection;
            this.addInitialConnection = new Button(this.buttonRow);
            this.addInitialConnection.Text = this.addView.GetName();
            this.addInitialConnection.SetImage("database_add.png");
            this.addInitialConnection.ClickDelegate = AddInitialConnection;
        }

        protected LayoutPanel ButtonRow
        {
            get
            {
                return this.buttonRow;
            }
        }

        public override string GetName()
        {
            return "Database Connection";
        }

        protected internal override bool ShowBreadcrumb
        {
            get
            {
                return false;
            }
        }

        protected override bool OpenViewFromChildReshowData
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Runs on every showing, including on return from a child view because
        /// OpenViewFromChildReshowData is true, so the list reflects connections just added or
        /// modified.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // close Database on opening view, just in case of a reconnect
            ConnectionString defaultConnectionString = null;
            bool connectionJustCreated = false;
            if (Application.Database.IsOpen)
            {
                // Remembered so the connection that was just closed is reselected in the list
                // below.
                defaultConnectionString = Application.Database.ConnectionString;
                Application.Database.Close();
                Application.RefreshNavigationPanelAndToolbar();
            }
            // A string handed in for the next open overrides the one just closed and marks the
            // selection as fixed, which shows the read-only label instead of the drop-down.
            if (this.connectionStringForNextOpen != null)
            {
                defaultConnectionString = this.connectionStringForNextOpen;
                connectionJustCreated = true;
                this.connectionStringForNextOpen = null;
            }

            DatabaseConnectionParameters defaultConnectionParameters = null;
            List<DropDownList<DatabaseConnectionParameters>.DropDownListData> data = new List<DropDownList<DatabaseConnectionParameters>.DropDownListData>();
            foreach (DatabaseConnectionParameters connectionParameters in DatabaseConnectionParameters.GetAll(Application))
            {
                data.Add(new DropDownList<DatabaseConnectionParameters>.DropDownListData(DatabaseConnectionParametersToString(connectionParameters), connectionParameters));
                // Matched by comparing ToString() forms; for example, with two stored connections
                // where only the second has the same string as the default, the second becomes the
                // selection.
                if (defaultConnectionString != null && connectionParameters.ConnectionString.ToString() == defaultConnectionString.ToString())
                {
                    defaultConnectionParameters = connectionParameters;
                }
                // After the loop this holds the last listed connection; ModifyConnection
                // overwrites it with the current selection before opening the modify view.
                this.modifyView.ConnectionParameters = connectionParameters;
            }
            this.databaseList.Data = data.ToArray();
            if (data.Count == 1)
            {
                // if there's only one, select it
                this.databaseList.Value = data[0].Data;
                // A single connection is also treated as just created, so it is shown as fixed
                // text rather than a one-item drop-down.
                connectionJustCreated = true;
            }
            else if (defaultConnectionParameters != null)
            {
                this.databaseList.Value = defaultConnectionParameters;
            }
            if (connectionJustCreated)
            {
                this.databaseListDisabled.Text = DatabaseConnectionParametersToString(this.databaseList.Value);
            }
            // The drop-down and the read-only label are never both visible; the add button shows
            // only when there are no connections, and Modify also needs the application to allow
            // opening modifyView.
            bool haveConnections = ConnectionCount > 0;
            this.databaseList.Visible = haveConnections && (!connectionJustCreated);
            this.databaseListDisabled.Visible = haveConnections && connectionJustCreated;
            this.connect.Visible = haveConnections;
            this.modify.Visible = haveConnections && Application.CheckViewForShowOrOpen(this.modifyView, false);
            this.addInitialConnection.Visible = (!haveConnections);
        }

        /// <summary>
        /// Builds the caption as "Description - Legend", or just the legend when the description is
        /// null or empty.
        /// </summary>
        private string DatabaseConnectionParametersToString(DatabaseConnectionParameters conParams)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(conParams.Description))
            {
                sb.Append(conParams.Description);
                sb.Append(" - ");
            }
            sb.Append(conParams.ConnectionLegend);
            return sb.ToString();
        }

        /// <summary>
        /// Checks the local SQL Server service when the view opens; a null status skips all checks.
        /// If it is not installed, a message appears only when the SQLServerInstalledPassword ini
        /// setting is non-empty. If it is installed but stopped, the user is offered a start and
        /// then, unless it is already both auto and delayed start, a switch to delayed automatic
        /// start.
        /// </summary>
        protected override void OpenViewStartAction()
        {
            base.OpenViewStartAction();
            WinDataApplication<T2>.SqlServerServiceStatus sqlServerStatus = WinDataApplication<T2>.SqlServerServiceStatus.GetStatus(this.Application);
            if (sqlServerStatus != null)
            {
                if (!sqlServerStatus.Installed)
                {
                    if (!string.IsNullOrEmpty(Application.GetIniSetting("SQLServerInstalledPassword")))
                    {
                        Application.ShowMessage("SQL Server not installed!");
                    }
                    return;
                }
                else if (!sqlServerStatus.Running)
                {
                    Application.ShowQuestion("SQL Server is not running - start it? (This will probably ask for adminstrator permissions)",
                        delegate
                        {
                            try
                            {
                                RunServiceControl("start MSSQLSERVER");
                                if (!sqlServerStatus.AutoStart || !sqlServerStatus.DelayedStart)
                                {
                                    Application.ShowQuestion("It may help in future to set SQL Server to Delayed Start. Would you like to make this change?", delegate
                                    {
                                        RunServiceControl("config MSSQLSERVER start= delayed-auto");
                                    }, null);
                                }
                            }
                            catch (Exception e)
                            {
                                // Exceptions raised in the try block, including those from
                                // starting the sc process, are logged instead of propagating out
                                // of the question callback.
                                Application.LogException(e);
                            }
                        }, null);
                }
            }
        }

        /// <summary>
        /// Runs the Windows sc tool through the runas verb, which needs UseShellExecute, so it asks
        /// for elevation; the call blocks until sc exits.
        /// </summary>
        private void RunServiceControl(string parameters)
        {
            ProcessStartInfo procInfo = new ProcessStartInfo("sc", parameters);
            procInfo.UseShellExecute = true;
            procInfo.Verb = "runas";
            Process proc = Process.Start(procInfo);
            proc.WaitForExit();
        }

        /// <summary>
        /// PreConnect runs only after the view validates and before any database is opened.
        /// </summary>
        private void Connect()
        {
            if (ValidateView())
            {
                PreConnect();
                OpenDatabase(this.databaseList.Value.ConnectionString);
            }
        }

        /// <summary>
        /// Entry point for subclasses; it always passes justCreatedDB as false, so any needed
        /// structure update is confirmed with the user first.
        /// </summary>
        protected void OpenDatabase(ConnectionString connectionString)
        {
            OpenDatabase(connectionString, false);
        }

        private void OpenDatabase(ConnectionString connectionString, bool justCreatedDB)
        {
            // if the current database is open, close it
            if (Application.Database.IsOpen)
            {
                Application.Database.Close();
            }

            string connectionLegend = GaldaVio.Data.Database.ConnectionLegend(connectionString, false);
            // Connection errors go to DatabaseRetryQuestion, which lets the user choose between
            // retrying and aborting.
            GaldaVio.Data.Database.OpenDatabaseReturnValue val = Application.Database.Open(connectionString, Application.LogExceptionNonVocal, DatabaseRetryQuestion);
            if (val.Exception != null)
            {
                // A missing database can be created on request; after a two-second wait the method
                // calls itself with justCreatedDB true, so the new database is upgraded without a
                // further question.
                if (val.WasDbNotExistException)
                {
                    Application.ShowQuestion("Cannot find database " + connectionLegend + ". Do you want to create it?", () =>
                    {
                        Exception exception = GaldaVio.Data.Database.CreateDatabase(connectionString);
                        if (exception != null)
                        {
                            Application.LogException(exception);
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(2000);
                            this.OpenDatabase(connectionString, true);
                        }
                    }, null);
                }
                else
                {
                    Application.LogException(val.Exception);
                }
                return;
            }
            // An open that reported no exception but still did not open is shown as an error and
            // stops here.
            if (!val.HasOpened)
            {
                Application.ShowError("Connection to database has not been established.");
                return;
            }
            // Gates the update step so a database rejected by the software check is closed and
            // never upgraded.
            bool checkAndCloseDatabaseFailed = false;
            try
            {
                Application.Database.CheckDatabaseIsNotForWrongSoftware();
            }
            catch (Exception e)
            {
                checkAndCloseDatabaseFailed = true;
                Application.LogException(e);
                // close DB again
                Application.Database.Close();
            }
            if (!checkAndCloseDatabaseFailed)
            {
                // otherwise, check need to upgrade
                try
                {
                    if (Application.Database.DatabaseNeedsUpdating())
                    {
                        if (justCreatedDB)
                        {
                            // if just created don't bother asking
                            UpdateDatabaseStructure(this);
                        }
                        else
                        {
                            Application.ShowQuestion("The database \"" + connectionLegend + "\" needs its structure updating. Continue (no undo possible)?\r\n\r\nThis may take some time, please be patient.", delegate
                            {
                                UpdateDatabaseStructure(this);
                            }, Application.Database.Close);
                        }
                    }
                    else
                    {
                        FinishedOpeningDatabase();
                    }
                }
                catch (Exception e)
                {
                    Application.LogException(e);
                    // close DB again
                    Application.Database.Close();
                }
            }
        }

        /// <summary>
        /// A blocking message box; returning true tells Open to retry the connection, false to
        /// abort.
        /// </summary>
        private bool DatabaseRetryQuestion(Exception e)
        {
            return MessageBox.Show("The error below has occurred connecting to the database - first check your network connection.\r\nClick \"Yes\" to retry, or \"No\" to abort (you will lose any data that is currently being saved or is queued to be saved).\r\n\r\n" + Application.ExceptionMessage(e), Application.Name, MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes;
        }

        /// <summary>
        /// Runs MakeDatabaseUpToDate inside a transaction as a background process. The
        /// transaction's error handler stores its exception in the captured local, which the
        /// completion delegate then reads: on success the open is finished, otherwise the error is
        /// logged and the database closed. The last delegate treats failures of the background
        /// process itself in the same way.
        /// </summary>
        private void UpdateDatabaseStructure(View view)
        {
            Exception exception = null;
            view.Application.BackgroundProcess("Updating database structure", delegate
            {
                Application.Database.RunTransaction(Application.Database.MakeDatabaseUpToDate, null, delegate(Exception e)
                {
                    exception = e;
                });
            }, delegate
            {
                if (exception == null)
                {
                    FinishedOpeningDatabase();
                }
                else
                {
                    Application.LogException(exception);
                    Application.Database.Close();
                }
            }, delegate(Exception e)
            {
                Application.LogException(e);
                Application.Database.Close();
            });
        }

        /// <summary>
        /// The application is told the database is open before the view switches, so the new view
        /// starts with that state in place.
        /// </summary>
        private void FinishedOpeningDatabase()
        {
            Application.OpenedDatabase();
            // get new view
            Application.OpenView(DatabaseStartView);
        }

        /// <summary>
        /// Re-reads every stored connection on each access rather than caching a count.
        /// </summary>
        protected int ConnectionCount
        {
            get
            {
                return DatabaseConnectionParameters.GetAll(Application).Length;
            }
        }

        /// <summary>
        /// Points the shared modify view at the selected connection before opening it.
        /// </summary>
        private void ModifyConnection()
        {
            if (ValidateView())
            {
                this.modifyView.ConnectionParameters = this.databaseList.Value;
                Application.OpenView(this.modifyView);
            }
        }

        private void AddInitialConnection()
        {
            Application.OpenView(this.addView);
        }

        /// <summary>
        /// Write-only; the next showing of this view uses the value once as a fixed selection, then
        /// discards it.
        /// </summary>
        public ConnectionString ConnectionStringForNextOpen
        {
            set
            {
                this.connectionStringForNextOpen = value;
            }
        }

        /// <summary>
        /// Hook called by Connect after validation and before opening; the default does nothing.
        /// </summary>
        protected virtual void PreConnect() { }

    }
}
