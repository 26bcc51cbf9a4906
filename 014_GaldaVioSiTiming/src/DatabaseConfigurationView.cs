/*
 * Shows the database server's version, collation and user language, plus the replication database
 * id, all as read-only fields. It also shows a row per database file with its size, its used space
 * and a nearly-full warning, and lets the user enter larger sizes for either file.
 * RefreshSqlServerInfo rereads the server information and fills the rows only when exactly one
 * data file is followed by one log file; otherwise it blanks the rows and disables resizing.
 * SqlServerIncreaseSize validates first, applies each entered size, then rereads so the new sizes
 * show.
 */
namespace GaldaVio.SiTiming {

  using Base;
  using Constants;
  using Data;
  using SiTimingBase;
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using WinBase;
  using static Data.Database;

  public class DatabaseConfigurationView : View<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>, INoLicenceRequiredView {

    private DataLabel sqlServerVersion;
    private DataLabel sqlServerVersionWarning;
    private TextBoxText sqlServerCollation;
    private TextBoxText sqlServerUserLanguage;
    private TextBoxText databaseId;
    private Button sqlServerIncrease;
    /// <summary>
    /// Keyed by the file's IsLog flag: false is the data file row, true is the log file row.
    /// </summary>
    private Dictionary<bool, SqlServerFileRow> sqlServerFileRows = new Dictionary<bool, SqlServerFileRow>();

    public DatabaseConfigurationView(SiTiming application, View parentView) : base(application, parentView, false) {

    }

    protected override void DelayedBuild() {
      LayoutPanel sqlServerLayoutPanel = new LayoutPanel(this, true);
      sqlServerVersion = new DataLabel(sqlServerLayoutPanel);
      sqlServerVersionWarning = new DataLabel(sqlServerLayoutPanel);
      sqlServerVersionWarning.ForeColour = Color.Red;
      sqlServerCollation = new TextBoxText(this);
      sqlServerCollation.Label = "Database Collation";
      sqlServerCollation.Enabled = false;
      sqlServerCollation.Required = false;
      sqlServerUserLanguage = new TextBoxText(this);
      sqlServerUserLanguage.Label = "User Language";
      sqlServerUserLanguage.Enabled = false;
      sqlServerUserLanguage.Required = false;
      databaseId = new TextBoxText(this);
      databaseId.Label = "Replication Database ID";
      databaseId.Enabled = false;
      databaseId.Required = false;
      // Header row of five cells; the last label is blank to sit above each row's nearly-full
      // warning.
      LayoutPanel sqlServerFilePanel = new LayoutPanel(this, true);
      new Label(sqlServerFilePanel).Text = "File Type";
      new Label(sqlServerFilePanel).Text = "Size (MB)";
      new Label(sqlServerFilePanel).Text = "Used (MB)";
      new Label(sqlServerFilePanel).Text = "New Size (MB)";
      new Label(sqlServerFilePanel);
      // The data row is built before the log row, so it lays out first under the headers.
      sqlServerFileRows.Add(false, new SqlServerFileRow(this));
      sqlServerFileRows.Add(true, new SqlServerFileRow(this));
      sqlServerIncrease = new Button(this);
      sqlServerIncrease.Text = "Increase Size";
      sqlServerIncrease.ClickDelegate = SqlServerIncreaseSize;
    }

    public override string GetName() {
      return "Database Health/Configuration";
    }

    protected override void OpenViewShowData() {
      base.OpenViewShowData();
      databaseId.Value = DataTableCacheGet.Singleton.DatabaseId.ToString();
      RefreshSqlServerInfo();
    }

    /// <summary>
    /// Rereads from the server before filling the fields, so the values shown after an increase are
    /// current.
    /// </summary>
    private void RefreshSqlServerInfo() {
      Application.Database.RereadDatabaseInformation();
      sqlServerVersion.Text = Application.Database.DatabaseInformation.VersionText;
      sqlServerVersionWarning.Text = Application.Database.DatabaseInformation.VersionUnsupported ? "This version of SQL Server is no longer supported within " + Application.Name : string.Empty;
      sqlServerCollation.Value = Application.Database.DatabaseInformation.DbCollation;
      sqlServerUserLanguage.Value = Application.Database.DatabaseInformation.UserLanguage;
      SqlServerInfo.SqlServerFileInfo[] fileInfo = Application.Database.DatabaseInformation.FileInfo;
      // Requires exactly two files, data at index 0 and log at index 1; for example, a second data
      // file gives three entries and is rejected.
      if (fileInfo == null || 2 != fileInfo.Length || fileInfo[0].IsLog || !fileInfo[1].IsLog) {
        Application.ShowError("Unexpected file strucutre! Cannot show or modify the file sizes.");
        foreach (SqlServerFileRow ssfr in sqlServerFileRows.Values) {
          ssfr.FileInfo = null;
        }
        sqlServerIncrease.Enabled = false;
      } else {
        foreach (SqlServerInfo.SqlServerFileInfo ssfi in fileInfo) {
          // Each file's IsLog flag selects its row, so the data file fills the false row and the
          // log file the true row.
          sqlServerFileRows[ssfi.IsLog].FileInfo = ssfi;
        }
        sqlServerIncrease.Enabled = true;
      }
    }

    /// <summary>
    /// Nothing changes unless validation passes; rows left blank are skipped, and if every row is
    /// blank an error is shown instead.
    /// </summary>
    private void SqlServerIncreaseSize() {
      if (ValidateView()) {
        try {
          int changed = 0;
          foreach (SqlServerFileRow ssfr in sqlServerFileRows.Values) {
            if (ssfr.IncreaseSize()) {
              changed++;
            }
          }
          if (0 == changed) {
            Application.ShowError("No new sizes entered.");
          } else {
            RefreshSqlServerInfo();
            Application.ShowMessage("Size(s) increased.");
          }
        } catch (Exception e) {
          // If a resize throws, sizes already increased stay increased, and the display is not
          // reread.
          Application.LogException(e);
        }
      }
    }

    /// <summary>
    /// Every row is validated without stopping early, so each row with a bad size shows its own
    /// error.
    /// </summary>
    protected override bool ExtraValidation() {
      bool valid = base.ExtraValidation();
      foreach (SqlServerFileRow ssfr in sqlServerFileRows.Values) {
        if (!ssfr.Validate()) {
          valid = false;
        }
      }
      return valid;
    }

    /// <summary>
    /// One panel of five cells for a single database file: type, size, used space, a new size entry
    /// and a warning label.
    /// </summary>
    class SqlServerFileRow {

      private SqlServerInfo.SqlServerFileInfo fileInfo;
      private TextBoxText type;
      private TextBoxText size;
      private TextBoxText used;
      private TextBoxInteger newSize;
      private DataLabel nearlyFull;

      public SqlServerFileRow(LayoutBase layoutBase) {
        LayoutPanel panel = new LayoutPanel(layoutBase, true);
        type = new TextBoxText(panel);
        type.Enabled = false;
        size = new TextBoxText(panel);
        size.Enabled = false;
        used = new TextBoxText(panel);
        used.Enabled = false;
        newSize = new TextBoxInteger(panel);
        newSize.Required = false;
        nearlyFull = new DataLabel(panel);
        nearlyFull.ForeColour = System.Drawing.Color.Red;
      }

      /// <summary>
      /// Write-only; null clears every cell and disables new-size entry, while a file fills its
      /// type, sizes and warning.
      /// </summary>
      public SqlServerInfo.SqlServerFileInfo FileInfo {
        set {
          fileInfo = value;
          newSize.Enabled = (null != fileInfo);
          type.Clear();
          size.Clear();
          used.Clear();
          newSize.Clear();
          nearlyFull.Clear();
          if (null != fileInfo) {
            type.Value = fileInfo.IsLog ? "Log" : "Data";
            size.Value = fileInfo.FileSizeMB.ToString();
            used.Value = fileInfo.SpaceUsedMB.ToString();
            if (fileInfo.NearlyFullWarning) {
              nearlyFull.Text = "Nearly full!";
            }
          }
        }
      }

      /// <summary>
      /// A blank new size is valid; an entered size must exceed the current one, e.g. for a 100 MB
      /// file, 100 fails and 150 passes.
      /// </summary>
      public bool Validate() {
        bool valid = true;
        if (newSize.Value.HasValue) {
          if (newSize.Value.Value <= fileInfo.FileSizeMB) {
            newSize.ValidationError = "New size must be larger than existing.";
            valid = false;
          }
        }
        return valid;
      }

      public bool IncreaseSize() {
        //return whether any size increases

        if (!newSize.Value.HasValue) {
          return false;
        }

        // The entered value in MB is passed to the file's IncreaseSizeTo.
        fileInfo.IncreaseSizeTo(newSize.Value.Value);
        return true;
      }

    }

  }
}
