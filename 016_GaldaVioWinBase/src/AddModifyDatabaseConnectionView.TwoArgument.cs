namespace GaldaVio.WinBase
{
    using System;
    using System.Collections.Generic;
    using GaldaVio.Base;
    using GaldaVio.Data;

    /// <summary>
    /// The view used to add or modify an extra database connection.
    /// </summary>
    /// <typeparam name="T1">A type derived from <see cref="WinDataApplication{T2}"/>.</typeparam>
    /// <typeparam name="T2">A type derived from <see cref="Database"/> for use with the <see cref="WinDataApplication{T2}"/>.</typeparam>
    public class AddModifyDatabaseConnectionView<T1, T2> : View<T1>, ISaveView, IDeleteView, INoDatabaseConnectionRequiredView
        where T1 : WinDataApplication<T2>
        where T2 : Database
    {
        private DatabaseConnectionParameters connectionParameters;
        private TextBoxText server;
        private TextBoxInteger port;
        private TextBoxText database;
        private TextBoxText username;
        private TextBoxText password;
        private TextBoxText description;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddModifyDatabaseConnectionView{T1, T2}" /> class.
        /// </summary>
        /// <param name="application">The application.</param>
        /// <param name="parentView">The parent view.</param>
        public AddModifyDatabaseConnectionView(T1 application, View parentView)
            : base(application, parentView, false)
        {
        }

        /// <summary>
        /// Sets the connection parameters.
        /// </summary>
        /// <value>
        /// The connection parameters.
        /// </value>
        public DatabaseConnectionParameters ConnectionParameters
        {
            set
            {
                this.connectionParameters = value;
            }
        }

        /// <summary>
        /// Does part of the building of this view which should be delayed until after the view is displayed.
        /// If just using primitive controls then don't need to override this.
        /// </summary>
        protected override void DelayedBuild()
        {
            // Create controls
            this.server = new TextBoxText(this);
            this.server.Label = "Server";
            this.port = new TextBoxInteger(this);
            this.port.Label = "Port";
            this.database = new TextBoxText(this);
            this.database.Label = "Database";
            this.username = new TextBoxText(this);
            this.username.Label = "Username";
            this.password = new TextBoxText(this);
            this.password.Label = "Password";
            this.description = new TextBoxText(this);
            this.description.Label = "Description";
            this.description.Required = false;
        }

        /// <summary>
        /// Gets the name of the view.
        /// </summary>
        /// <returns>The name of the view.</returns>
        public override string GetName()
        {
            // A null parameter set means a new connection is being added; any value means an
            // existing one is being modified.
            if (this.connectionParameters != null)
            {
                return "Modify Database Connection";
            }

            return "Add Database Connection";
        }

        /// <summary>
        /// Actually opens the view after singlechecking, checking exclusivity and opening its parent view, and putting it in the view list now it has been opened.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // With no parameters set the view is in add mode and is filled with defaults, the
            // password coming from the ini setting.
            if (this.connectionParameters == null)
            {
                this.server.Value = "localhost";
                this.port.Value = 1433;
                this.database.Value = "events4";
                this.username.Value = "sa";
                this.password.Value = this.Application.SQLServerInstalledPassword;
            }
            else
            {
                if (this.connectionParameters.ConnectionString.ContainsKey("server"))
                {
                    string longServer = this.connectionParameters.ConnectionString.GetValue("server");
                    // A server entry without a comma leaves the port field empty.
                    if (!longServer.Contains(","))
                    {
                        this.server.Value = longServer;
                    }
                    else
                    {
                        // Only the first two comma-separated parts are used: "srv,1433" gives
                        // server "srv" and port 1433. A port part that does not parse leaves the
                        // port field empty.
                        string[] parts = longServer.Split(",".ToCharArray());
                        this.server.Value = parts[0];
                        int p;
                        if (parts.Length > 1 && int.TryParse(parts[1], out p))
                        {
                            this.port.Value = p;
                        }
                    }
                }

                if (this.connectionParameters.ConnectionString.ContainsKey("database"))
                {
                    this.database.Value = this.connectionParameters.ConnectionString.GetValue("database");
                }

                if (this.connectionParameters.ConnectionString.ContainsKey("uid"))
                {
                    this.username.Value = this.connectionParameters.ConnectionString.GetValue("uid");
                }

                if (this.connectionParameters.ConnectionString.ContainsKey("pwd"))
                {
                    this.password.Value = this.connectionParameters.ConnectionString.GetValue("pwd");
                }

                this.description.Value = this.connectionParameters.Description;
            }
        }

        #region ISaveView Members

        /// <summary>
        /// Perform the save as required by the interface.
        /// </summary>
        public void Save()
        {
            int iniFileNumber;
            // An existing connection keeps its ini slot so it is overwritten; a new one takes the
            // next free number.
            if (this.connectionParameters != null)
            {
                iniFileNumber = this.connectionParameters.IniFileNumber;
            }
            else
            {
                iniFileNumber = DatabaseConnectionParameters.GetNextIniNumber(this.Application);
            }

            ConnectionString connectionString = new ConnectionString();
            // The port is always appended, so a saved server value reads "host,port", for example
            // "localhost,1433"; the edit path splits it back on the comma. Port is a required
            // field, so its value is assumed present here.
            connectionString.Add("server", this.server.Value + "," + this.port.Value.Value.ToString());
            connectionString.Add("database", this.database.Value);
            // The password is written only when a username is present, so a password without a
            // username is dropped.
            if (!string.IsNullOrEmpty(this.username.Value))
            {
                connectionString.Add("uid", this.username.Value);
                if (!string.IsNullOrEmpty(this.password.Value))
                {
                    connectionString.Add("pwd", this.password.Value);
                }
            }

            // Duplicates are checked by comparing whole connection strings as text, skipping the
            // entry being edited, so re-saving an unchanged connection is allowed.
            bool cannotWrite = false;
            foreach (DatabaseConnectionParameters cp in DatabaseConnectionParameters.GetAll(this.Application))
            {
                // Matching on the ini file number excludes this connection itself from the
                // duplicate test.
                if (cp.IniFileNumber != iniFileNumber)
                {
                    if (cp.ConnectionString.ToString() == connectionString.ToString())
                    {
                        this.Application.ShowError("This database connection already exists.");
                        cannotWrite = true;
                        break;
                    }
                }
            }

            if (!cannotWrite)
            {
                DatabaseConnectionParameters.WriteToIniFile(this.Application, new DatabaseConnectionParameters(iniFileNumber, connectionString, this.description.Value));

                // Tells the start view which connection to open next, so the one just saved
                // becomes the current choice.
                if (this.Application.StartView is StartViewBase<T1, T2>)
                {
                    (this.Application.StartView as StartViewBase<T1, T2>).ConnectionStringForNextOpen = connectionString;
                }

                this.Application.CloseView();
            }
        }
        #endregion

        #region IDeleteView Members
        /// <summary>
        /// Gets the delete questions for the current object.
        /// </summary>
        public override MultipleQuestion[] DeleteQuestions
        {
            get
            {
                List<MultipleQuestion> deleteQuestions = new List<MultipleQuestion>(base.DeleteQuestions);

                // Appended after the base questions so the user confirms that the database itself
                // stays untouched.
                deleteQuestions.Add(new MultipleQuestion("Note this only deletes the connection, not the database. Continue with delete?", true));

                return deleteQuestions.ToArray();
            }
        }

        /// <summary>
        /// Perform the delete as required by the interface.
        /// </summary>
        public void Delete()
        {
            // In add mode there is nothing stored yet, so deleting just closes the view.
            if (this.connectionParameters != null)
            {
                DatabaseConnectionParameters.DeleteFromIniFile(this.Application, this.connectionParameters.IniFileNumber);
            }

            this.Application.CloseView();
        }
        #endregion
    }
}
