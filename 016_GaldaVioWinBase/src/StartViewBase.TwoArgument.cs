/*
 * Provides the opening view where the user picks a saved database connection, connects, and is
 * then sent to a subclass's DatabaseStartView. Each time it shows data it closes any open database
 * and reloads the saved connections into the drop-down. It preselects the connection just used, or
 * the only one available, and shows either the connect and modify buttons or an add-connection
 * button. On start it checks the local SQL Server service and can offer to start it through an
 * elevated sc command. Connecting opens the database, offers to create it if missing, rejects a
 * database made for other software, and updates its structure in the background before finishing.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace GaldaVio.WinBase
{
    public abstract class StartViewBase<T1, T2> : View<T1>, INoDatabaseConnectionRequiredView
        where T1 : WinDataApplication<T2>
        where T2 : Database
    {
        /// <summary>
        /// addView is reachable from the navigation panel and from the add button; modifyView is
        /// opened only by the modify button.
        /// </summary>
        private AddModifyDatabaseConnectionView<T1, T2> addView;
        private AddModifyDatabaseConnectionView<T1, T2> modifyView;

        private DropDownList<DatabaseConnectionParameters> databaseList;
        private DataLabel databaseListDisabled;
        private LayoutPanel buttonRow;
        private Button connect;
        private Button modify;
        private Button addInitialConnection;

        /// <summary>
        /// Set through ConnectionStringForNextOpen and consumed by the next OpenViewShowData, which
        /// then shows the selection as a fixed label.
        /// </summary>
        private ConnectionString connectionStringForNextOpen;

        public StartViewBase(T1 application)
            : base(application, null, false)
        {
            modifyView = new AddModifyDatabaseConnectionView<T1, T2>(application, this);
            AddToNavigationPanel(addView = new AddModifyDatabaseConnectionView<T1, T2>(application, this));
            AddToNavigationPanel(new InstallSQLServerView<T1, T2>(application, this));
        }

        protected override void DelayedBuild()
        {
            databaseList = new DropDownList<DatabaseConnectionParameters>(this);
            databaseList.Label = "Select Database";
            databaseList.BlankMode = DropDownListBlankMode.ClearButNoBlankOption;

            databaseListDisabled = new DataLabel(this);
            databaseListDisabled.Label = "Selected Database";

            buttonRow = new LayoutPanel(this, true);

            connect = new Button(buttonRow);
            connect.Text = "Connect";
            connect.SetImage("database_go.png");
            connect.ClickDelegate = Connect;

            modify = new Button(buttonRow);
            modify.Text = "Modify Connection";
            modify.SetImage("database_edit.png");
            modify.ClickDelegate = ModifyConnection;

            addInitialConnection = new Button(buttonRow);
            // The add button reuses the add view's own name as its text.
            addInitialConnection.Text = addView.GetName();
            addInitialConnection.SetImage("database_add.png");
            addInitialConnection.ClickDelegate = AddInitialConnection;
        }

        /// <summary>
        /// Lets subclasses place extra buttons beside connect and modify.
        /// </summary>
        protected LayoutPanel ButtonRow { get { return buttonRow; } }

        public override string GetName()
        {
            return "Database Connection";
        }

        protected internal override bool ShowBreadcrumb
        {
            get { return false; }
        }

        protected abstract View DatabaseStartView { get; }

        protected override bool OpenViewFromChildReshowData
        {
            get { return true; }
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            ConnectionString currentlyConnectedTo = null;
            bool useSelectedOneDatabase = false;
            // Showing this view always disconnects: an open database is closed, and its connection
            // string is kept so the same entry can be reselected.
            if (Application.Database.IsOpen)
            {
                currentlyConnectedTo = Application.Database.ConnectionString;
                Application.Database.Close();
                Application.RefreshNavigationPanelAndToolbar();
            }
            // A string set through ConnectionStringForNextOpen overrides the one just closed and
            // is cleared after one use.
            if (connectionStringForNextOpen != null)
            {
                currentlyConnectedTo = connectionStringForNextOpen;
                useSelectedOneDatabase = true;
                connectionStringForNextOpen = null;
            }
            DatabaseConnectionParameters foundConnectionToSelect = null;
            List<DropDownList<DatabaseConnectionParameters>.DropDownListData> data = new List<DropDownList<DatabaseConnectionParameters>.DropDownListData>();
            foreach (DatabaseConnectionParameters conParam in DatabaseConnectionParameters.GetAll(Application))
            {
                data.Add(new DropDownList<DatabaseConnectionParameters>.DropDownListData(DatabaseConnectionParametersToString(conParam), conParam));
                // Connection strings are matched by their text form.
                if (currentlyConnectedTo != null && conParam.ConnectionString.ToString() == currentlyConnectedTo.ToString())
                    foundConnectionToSelect = conParam;
                // After the loop, modifyView holds the last listed connection when
                // CheckViewForShowOrOpen is asked about it below; ModifyConnection replaces this
                // with the selected one.
                modifyView.ConnectionParameters = conParam;
            }
            databaseList.Data = data.ToArray();
            // With exactly one connection, it is selected and shown as a fixed label. With three
            // connections and one matching the closed database, the list stays visible with the
            // match selected.
            if (data.Count == 1)
            {
                databaseList.Value = data[0].Data;
                useSelectedOneDatabase = true;
            }
            else if (foundConnectionToSelect != null)
                databaseList.Value = foundConnectionToSelect;
            if (useSelectedOneDatabase)
                databaseListDisabled.Text = DatabaseConnectionParametersToString(databaseList.Value);
            // With no saved connections, only the add button is visible; otherwise either the list
            // or the label shows, next to connect and modify.
            databaseList.Visible = GotConnection && !useSelectedOneDatabase;
            databaseListDisabled.Visible = GotConnection && useSelectedOneDatabase;
            connect.Visible = GotConnection;
            modify.Visible = GotConnection && Application.CheckViewForShowOrOpen(modifyView, false);
            addInitialConnection.Visible = !GotConnection;
        }

        private string DatabaseConnectionParametersToString(DatabaseConnectionParameters conParams)
        {
            StringBuilder legend = new StringBuilder();
            // Gives "Description - legend", or just the legend when the description is empty.
            if (!String.IsNullOrEmpty(conParams.Description))
            {
                legend.Append(conParams.Description);
                legend.Append(" - ");
            }
            legend.Append(conParams.ConnectionLegend);
            return legend.ToString();
        }

        protected override void OpenViewStartAction()
        {
            base.OpenViewStartAction();
            WinDataApplication<T2>.SqlServerServiceStatus sqlServerStatus = WinDataApplication<T2>.SqlServerServiceStatus.GetStatus(Application);
            // A null status skips all service checks.
            if (sqlServerStatus != null)
            {
                if (!sqlServerStatus.Installed)
                {
                    // A missing SQL Server is reported only when the SQLServerInstalledPassword
                    // ini setting is non-empty.
                    if (!String.IsNullOrEmpty(Application.GetIniSetting("SQLServerInstalledPassword")))
                    {
                        Application.ShowMessage("SQL Server not installed!");
                    }
                }
                else if (!sqlServerStatus.Running)
                {
                    Application.ShowQuestion("SQL Server is not running - start it? (This will probably ask for adminstrator permissions)", () =>
                    {
                        try
                        {
                            RunServiceControl("start MSSQLSERVER");
                            // Offers delayed automatic start unless the service is already both
                            // auto-start and delayed.
                            if (!sqlServerStatus.AutoStart || !sqlServerStatus.DelayedStart)
                            {
                                Application.ShowQuestion("It may help in future to set SQL Server to Delayed Start. Would you like to make this change?", () =>
                                {
                                    // sc requires the space after "start=" in this syntax.
                                    RunServiceControl("config MSSQLSERVER start= delayed-auto");
                                }, null);
                            }
                        }
                        catch (Exception e) { Application.LogException(e); }
                    }, null);
                }
            }
        }

        private void RunServiceControl(string parameters)
        {
            // The runas verb with shell execute requests elevation, and WaitForExit blocks the
            // caller until sc finishes.
            System.Diagnostics.ProcessStartInfo procStartInfo = new System.Diagnostics.ProcessStartInfo("sc", parameters);
            procStartInfo.UseShellExecute = true;
            procStartInfo.Verb = "runas";
            System.Diagnostics.Process proc = System.Diagnostics.Process.Start(procStartInfo);
            proc.WaitForExit();
        }

        private void Connect()
        {
            if (ValidateView())
            {
                // The subclass hook runs before any database is opened.
                PreConnect();
                OpenDatabase(databaseList.Value.ConnectionString);
            }
        }

        protected void OpenDatabase(ConnectionString connectionString)
        {
            OpenDatabase(connectionString, false);
        }

        private void OpenDatabase(ConnectionString connectionString, bool justCreatedDB)
        {
            // Any open database is closed first, so a retry or reconnect starts clean.
            if (Application.Database.IsOpen)
                Application.Database.Close();
            String connectionLegend = Database.ConnectionLegend(connectionString, false);
            // The retry callback decides whether to retry a failed connection attempt.
            Database.OpenDatabaseReturnValue result = Application.Database.Open(connectionString, Application.LogExceptionNonVocal, DatabaseRetryQuestion);
            if (result.Exception != null)
            {
                // Only a missing database offers creation; any other failure is logged.
                if (result.WasDbNotExistException)
                {
                    Application.ShowQuestion("Cannot find database " + connectionLegend + ". Do you want to create it?", () =>
                    {
                        Exception createException = Database.CreateDatabase(connectionString);
                        if (createException != null)
                        {
                            Application.LogException(createException);
                        }
                        else
                        {
                            // Need to give time for it to be recognised before trying again.
                            System.Threading.Thread.Sleep(2000);
                            // Passing true lets the structure update run without asking, since the
                            // database was just created.
                            OpenDatabase(connectionString, true);
                        }
                    }, null);
                }
                else
                    Application.LogException(result.Exception);
            }
            else if (!result.HasOpened)
                Application.ShowError("Connection to database has not been established.");
            else
            {
                bool wrongSoftware = false;
                // A database belonging to other software is logged and closed, and opening stops
                // there.
                try { Application.Database.CheckDatabaseIsNotForWrongSoftware(); }
                catch (Exception e)
                {
                    wrongSoftware = true;
                    Application.LogException(e);
                    Application.Database.Close();
                }
                if (!wrongSoftware)
                {
                    try
                    {
                        // An up-to-date database finishes at once, a new one is updated silently,
                        // and otherwise the user is asked; answering no closes the database.
                        if (!Application.Database.DatabaseNeedsUpdating())
                            FinishedOpeningDatabase();
                        else if (justCreatedDB)
                            UpdateDatabaseStructure(this);
                        else
                        {
                            Application.ShowQuestion("The database \"" + connectionLegend + "\" needs its structure updating. Continue (no undo possible)?\r\n\r\nThis may take some time, please be patient.",
                                () =>
                                {
                                    UpdateDatabaseStructure(this);
                                }
                                , Application.Database.Close);
                        }
                    }
                    catch (Exception e)
                    {
                        Application.LogException(e);
                        Application.Database.Close();
                    }
                }
            }
        }

        private bool DatabaseRetryQuestion(Exception e)
        {
            // Answering Yes returns true, which asks Open to retry.
            return MessageBox.Show("The error below has occurred connecting to the database - first check your network connection.\r\nClick \"Yes\" to retry, or \"No\" to abort (you will lose any data that is currently being saved or is queued to be saved).\r\n\r\n" + e.Message, Application.Name, MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes;
        }

        private void UpdateDatabaseStructure(View view)
        {
            // Captures a failure from inside the transaction so the completion step can handle it.
            Exception exception = null;
            view.Application.BackgroundProcess("Updating database structure", () =>
            {
                Application.Database.RunTransaction(
                    Application.Database.MakeDatabaseUpToDate
                    , null
                    , (Exception e) =>
                    {
                        exception = e;
                    });
            }
                , () =>
                {
                    // Both a transaction failure and a background-process exception are logged and
                    // close the database, so no half-updated connection stays open.
                    if (exception == null)
                        FinishedOpeningDatabase();
                    else
                    {
                        Application.LogException(exception);
                        Application.Database.Close();
                    }
                }
                , (Exception e) =>
                {
                    Application.LogException(e);
                    Application.Database.Close();
                });
        }

        private void FinishedOpeningDatabase()
        {
            // The application is told about the open database before the subclass's start view is
            // shown.
            Application.OpenedDatabase();
            Application.OpenView(DatabaseStartView);
        }

        protected bool GotConnection
        {
            // True when at least one saved connection exists; the list is fetched again on every
            // access.
            get { return DatabaseConnectionParameters.GetAll(Application).Length != 0; }
        }

        private void ModifyConnection()
        {
            if (ValidateView())
            {
                // Points the modify view at the currently selected connection just before opening
                // it.
                modifyView.ConnectionParameters = databaseList.Value;
                Application.OpenView(modifyView);
            }
        }

        private void AddInitialConnection()
        {
            Application.OpenView(addView);
        }

        /// <summary>
        /// Write-only; the next OpenViewShowData consumes the value once.
        /// </summary>
        public ConnectionString ConnectionStringForNextOpen { set { connectionStringForNextOpen = value; } }

        /// <summary>
        /// Does nothing by default; Connect calls it after validation and before opening.
        /// </summary>
        protected virtual void PreConnect()
        { }
    }
}
