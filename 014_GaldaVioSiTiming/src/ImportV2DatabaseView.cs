/*
 * Copies events from another database into the current one. The operator fills in a source form,
 * and the read action builds a connection string and runs the import in the background. Ticking
 * "The same server" hides the server, port, username and password fields and drops their required
 * flags. In that case only the database name is taken, and it is swapped into a copy of the
 * application's own connection string. Each import clears the log first, so the log shows only
 * that run. On success the number of imported events goes to the callback given by the caller.
 */
using System;
using System.Collections.Generic;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
  public class ImportV2DatabaseView : View<SiTiming>, IReadFileView
  {

    /// <summary>
    /// May be null; the success handler checks for that before calling it.
    /// </summary>
    private RestoreView<SiTiming, SiTimingDatabase>.AfterRestoreDelegate afterImportDelegate;

    private CheckBox sameServer;
    private TextBoxText serverFrom;
    private TextBoxInteger portFrom;
    private TextBoxText databaseFrom;
    private TextBoxText userNameFrom;
    private TextBoxText passwordFrom;
    private Button read;
    private LogWindow log;

    public ImportV2DatabaseView(SiTiming application, View parentView, RestoreView<SiTiming, SiTimingDatabase>.AfterRestoreDelegate afterImportDelegate)
      : base(application, parentView, false)
    {
      this.afterImportDelegate = afterImportDelegate;
    }

    protected override void DelayedBuild()
    {
      Label label = new Label(this);
      label.Text = "Copy Events FROM:";
      label.SetFont(Label.FontType.Title);
      sameServer = new CheckBox(this);
      sameServer.Text = "The same server";
      sameServer.ChangeDelegate = ChangeSameServer;
      serverFrom = new TextBoxText(this);
      serverFrom.Label = "Server";
      portFrom = new TextBoxInteger(this);
      portFrom.Label = "Port";
      databaseFrom = new TextBoxText(this);
      databaseFrom.Label = "Database";
      userNameFrom = new TextBoxText(this);
      userNameFrom.Label = "Username";
      passwordFrom = new TextBoxText(this);
      passwordFrom.Label = "Password";
      read = new Button(this);
      read.SetAction(WinAction.ReadFile);
      // Receives the importer's messages through log.LogMessage during the background run.
      log = new LogWindow(this, false);
    }

    public override string GetName()
    {
      return "Import AutoDownload Database";
    }

    protected override void OpenViewShowData()
    {
      base.OpenViewShowData();
      // Sets field visibility from the checkbox before the read button is enabled.
      this.Configure();
      read.Enabled = true;
    }

    private void ChangeSameServer()
    {
      this.Configure();
    }

    /// <summary>
    /// The database field is never hidden, because both connection paths use it.
    /// </summary>
    private void Configure()
    {
      serverFrom.Visible = !sameServer.Value;
      serverFrom.Required = !sameServer.Value;
      portFrom.Visible = !sameServer.Value;
      portFrom.Required = !sameServer.Value;
      userNameFrom.Visible = !sameServer.Value;
      userNameFrom.Required = !sameServer.Value;
      passwordFrom.Visible = !sameServer.Value;
      passwordFrom.Required = !sameServer.Value;
    }

    /// <summary>
    /// Runs only when validation passes and the user confirms. Validation covers only the fields
    /// that Configure left visible.
    /// </summary>
    public void ReadFile()
    {
      // ALL DISPLAY CONTROLS NOT HIDDEN MUST CONTAIN THE CORRECT VALUES

      if (this.ValidateView())
      {
        Application.ShowQuestion("Continue?", () =>
        {

          // Construct the connection string
          ConnectionString conn;
          if (sameServer.Value == true)
          {
            // Starts from the application's own connection so that server and credentials carry
            // over unchanged.
            conn = new ConnectionString(Database.ConnectionString.ToString());
            // Replace the database name in the copy of the main connection
            conn.Remove("database");
            conn.Add("database", databaseFrom.Value);
          }
          else
          {
            conn = new GaldaVio.Base.ConnectionString();
            // Joins host and port with a comma, so server "db1" and port 1433 give "db1,1433".
            // Reading .Value.Value assumes validation already required the port.
            conn.Add("server", serverFrom.Value + "," + portFrom.Value.Value.ToString());
            conn.Add("database", databaseFrom.Value);
            // With no username, no uid or pwd keys are added. A password is added only when a
            // username is present.
            if (String.IsNullOrEmpty(userNameFrom.Value) == false)
            {
              conn.Add("uid", userNameFrom.Value);
              if (String.IsNullOrEmpty(passwordFrom.Value) == false)
              {
                conn.Add("pwd", passwordFrom.Value);
              }
            }

          }

          // Clear the log and start the import
          log.Clear();
          ImportV2Database importer = new ImportV2Database(Application, Application.Database, conn,log.LogMessage);
          // Failures go to Application.LogException, and the callback is then not reached through
          // this success path.
          Application.BackgroundProcess("Importing", importer.Import,
            () =>
            {
              if (afterImportDelegate != null)
                afterImportDelegate(importer.EventsImported);
            },
            Application.LogException);

        });
      }
    }

  }
}
