/*
 * A form for creating or editing one stored database connection entry. When ConnectionParameters
 * is set before the view opens, the form edits that entry; otherwise it adds a new one.
 * DelayedBuild creates the text boxes, and OpenViewShowData fills them from defaults or from the
 * parsed connection string. Save rebuilds a connection string, rejects a duplicate of any other
 * entry and writes the result under the entry's number. Delete removes the entry by that number
 * and closes the view.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;

namespace GaldaVio.WinBase
{
	public class AddModifyDatabaseConnectionView<T1, T2, T3> : View<T1, T2, T3>, ISaveView, IDeleteView, INoDatabaseConnectionRequiredView
		where T1 : WinDataApplication<T2>
		where T2 : Data.Database
		where T3 : View.DataTableCacheGetBase

	{
		public AddModifyDatabaseConnectionView(T1 application, View parentView)
			: base(application, parentView)
		{
		}

		/// <summary>
		/// Null means add mode. GetName, OpenViewShowData, Save and Delete all branch on this
		/// value, so it must be assigned before the view opens.
		/// </summary>
		DatabaseConnectionParameters connectionParameters;
		public DatabaseConnectionParameters ConnectionParameters
		{
			set
			{
				connectionParameters = value;
			}
		}

		TextBoxText server;
		TextBoxInteger port;
		TextBoxText database;
		TextBoxText username;
		TextBoxText password;
		TextBoxText description;

		protected override void DelayedBuild()
		{
			server = new TextBoxText(this);
			server.Label = "Server";
			port = new TextBoxInteger(this);
			port.Label = "Port";
			database = new TextBoxText(this);
			database.Label = "Database";
			username = new TextBoxText(this);
			username.Label = "Username";
			password = new TextBoxText(this);
			password.Label = "Password";
			description = new TextBoxText(this);
			description.Label = "Description";
			// Every other box keeps its default requirement, so only the description may be left
			// empty.
			description.Required = false;
		}

		public override string GetName()
		{
			if (connectionParameters != null)
				return "Modify Database Connection";
			return "Add Database Connection";
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			if (connectionParameters == null)
			{
				server.Value = "localhost";
				port.Value = 1433;
				database.Value = "events4";
				username.Value = "sa";
				password.Value = Application.SQLServerInstalledPassword;
			}
			else
			{
				// The server value may carry the port after a comma. For example, "db1,1500" puts
				// "db1" in Server and 1500 in Port. A port part that does not parse as an integer
				// leaves Port unchanged.
				if (connectionParameters.ConnectionString.ContainsKey("server"))
				{
					string sServer = connectionParameters.ConnectionString.GetValue("server");
					if (!sServer.Contains(","))
						server.Value = sServer;
					else
					{
						string[] vsServer = sServer.Split(",".ToCharArray());
						server.Value = vsServer[0];
						int iPort;
						if (vsServer.Length > 1 && Int32.TryParse(vsServer[1], out iPort))
							port.Value = iPort;
					}
				}
				if (connectionParameters.ConnectionString.ContainsKey("database"))
					database.Value = connectionParameters.ConnectionString.GetValue("database");
				if (connectionParameters.ConnectionString.ContainsKey("uid"))
					username.Value = connectionParameters.ConnectionString.GetValue("uid");
				if (connectionParameters.ConnectionString.ContainsKey("pwd"))
					password.Value = connectionParameters.ConnectionString.GetValue("pwd");
				description.Value = connectionParameters.Description;
			}
		}

		#region save view
		public void Save()
		{
			// Editing keeps the existing number so the write replaces that entry. Adding takes
			// whatever number GetNextIniNumber returns.
			int iniNumber;
			if (connectionParameters != null)
				iniNumber = connectionParameters.IniFileNumber;
			else
				iniNumber = DatabaseConnectionParameters.GetNextIniNumber(Application);
			ConnectionString connectionString = new ConnectionString();
			// Server and port are joined back into the same "server,port" form that
			// OpenViewShowData splits apart.
			connectionString.Add("server", server.Value + "," + port.Value.Value.ToString());
			connectionString.Add("database", database.Value);
			// A password is stored only when a username is also given.
			if (!string.IsNullOrEmpty(username.Value))
			{
				connectionString.Add("uid", username.Value);
				if (!string.IsNullOrEmpty(password.Value))
					connectionString.Add("pwd", password.Value);
			}
			bool notFailed = true;
			foreach (DatabaseConnectionParameters item in DatabaseConnectionParameters.GetAll(Application))
			{
				// The entry being edited is skipped by its number, so saving unchanged values is
				// not reported as a duplicate. The check compares whole serialized connection
				// strings.
				if (item.IniFileNumber != iniNumber && item.ConnectionString.ToString() == connectionString.ToString())
				{
					Application.ShowError("This database connection already exists.");
					notFailed = false;
					break;
				}
			}
			if (notFailed)
			{
				DatabaseConnectionParameters.WriteToIniFile(Application, new DatabaseConnectionParameters(iniNumber, connectionString, description.Value));
				// The saved connection string is handed to the start view as the one to use on its
				// next open.
				if (Application.StartView is StartViewBase<T1, T2, T3>)
					(Application.StartView as StartViewBase<T1, T2, T3>).ConnectionStringForNextOpen = connectionString;
				Application.CloseView();
			}
		}
		#endregion

		#region delete View
		public override MultipleQuestion[] DeleteQuestions
		{
			get
			{
				// The warning is appended after whatever questions the base view already asks
				// before deleting.
				return new List<MultipleQuestion>(base.DeleteQuestions) { 
				new MultipleQuestion("Note this only deletes the connection, not the database. Continue with delete?", true, null, null)}.ToArray();
			}
		}

		public void Delete()
		{
			// In add mode there is no stored entry, so Delete only closes the view.
			if (connectionParameters != null)
				DatabaseConnectionParameters.DeleteFromIniFile(Application, connectionParameters.IniFileNumber);
			Application.CloseView();
		}
		#endregion
	}
}
