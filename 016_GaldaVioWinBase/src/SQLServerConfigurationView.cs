/*
 * Shows the SQL Server version, collation, user language and data and log file sizes, and lets the
 * user enter larger file sizes. DelayedBuild creates the controls. RefreshView fills them from the
 * SQLServerClient when the view opens and again after a successful increase. The two FileRow
 * objects are keyed by IsLog. IncreaseSize validates the view before asking each row to grow its
 * file.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GaldaVio.Data;
using static GaldaVio.Data.DataClient;

namespace GaldaVio.WinBase {
    public class SQLServerConfigurationView<T1, T2> : View<T1> where T1 : WinDataApplication<T2> where T2 : Database {

        public const string Name = "Database Health/Configuration";

        private DataLabel version;
        private DataLabel versionWarning;

        /// <summary>
        /// Keyed by SQLServerFileInfo.IsLog: false holds the data file row and true holds the log
        /// row.
        /// </summary>
        private Dictionary<bool, FileRow> fileRows = new Dictionary<bool,FileRow>();

        private TextBoxText dbCollation;
        private TextBoxText userLanguage;

        private Button increase;

        public SQLServerConfigurationView(T1 application, View parentView)
            : base(application, parentView, false) {
        }

        protected override void DelayedBuild() {
            LayoutPanel p = new LayoutPanel(this, true);
            version = new DataLabel(p);
            versionWarning = new DataLabel(p); versionWarning.ForeColour = System.Drawing.Color.Red;

            new Label(this);

            dbCollation = new TextBoxText(this); dbCollation.Label = "Database Collation"; dbCollation.Enabled = false; dbCollation.Required = false;
            userLanguage = new TextBoxText(this); userLanguage.Label = "User Language"; userLanguage.Enabled = false; userLanguage.Required = false;

            new Label(this);

            // The five header labels line up with the five controls each FileRow places in its own
            // panel: type, size, used, new size and the warning label.
            LayoutPanel h = new LayoutPanel(this, true);
            new Label(h).Text = "File Type";
            new Label(h).Text = "Size (MB)";
            new Label(h).Text = "Used (MB)";
            new Label(h).Text = "New Size (MB)";
            new Label(h);
            fileRows.Add(false, new FileRow(this));
            fileRows.Add(true, new FileRow(this));

            increase = new Button(this);
            increase.Text = "Increase Size";
            increase.ClickDelegate = IncreaseSize;
        }

        public override string GetName() {
            return Name;
        }

        protected override void OpenViewShowData() {
            base.OpenViewShowData();

            RefreshView();
        }

        private void RefreshView() {
            // Further down, the version warning and nearly-full labels are only ever set, never
            // reset. They rely on this clear to drop text from an earlier refresh.
            ClearView();

            SQLServerClient sqlServer = this.Application.Database.DataClient as SQLServerClient;
            // Loads the values that the properties read below.
            sqlServer.ReadDatabaseInformation();

            version.Text = sqlServer.VersionText;
            if (sqlServer.VersionUnsupported) {
                versionWarning.Text = "This version of SQL Server is no longer supported by GaldaVio";
            }

            dbCollation.Value = sqlServer.DbCollation;
            userLanguage.Value = sqlServer.UserLanguage;

            var fileInfo = sqlServer.FileInfo;
            // The table expects exactly two files, data first and log second. Example: two data
            // files and one log give length 3, so both rows are blanked and Increase Size is
            // disabled.
            if (fileInfo == null || fileInfo.Length != 2 || fileInfo[0].IsLog || !fileInfo[1].IsLog) {
                this.Application.ShowError("Unexpected file strucutre! Cannot show or modify the file sizes.");
                foreach (var row in fileRows.Values) {
                    row.FileInfo = null;
                }
                this.increase.Enabled = false;
            } else {
                foreach (var file in fileInfo) {
                    // Each file goes to the row keyed by its own IsLog flag.
                    fileRows[file.IsLog].FileInfo = file;
                }
                this.increase.Enabled = true;
            }
        }

        protected override bool ExtraValidation() {
            var result = base.ExtraValidation();

            // Every row is checked even after one fails, so each invalid row gets its own error.
            foreach (var row in fileRows.Values) {
                if (!row.Validate()) {
                    result = false;
                }
            }

            return result;
        }

        private void IncreaseSize() {
            if (this.ValidateView()) { 
                try { 
                    int changes = 0;

                    // Rows left blank return false and are not counted. Example: entering only a
                    // new log size gives changes = 1, so the view reloads and shows the grown
                    // file.
                    foreach (var row in fileRows.Values) {
                        if (row.IncreaseSize()) {
                            changes++;
                        }
                    }

                    if (changes == 0) {
                        Application.ShowError("No new sizes entered.");
                    }
                    else {
                        // Reloads the sizes so the increased values replace the entered ones.
                        RefreshView();
                        Application.RefreshNavigationPanelAndToolbar();
                        Application.ShowMessage("Size(s) increased.");
                    }
                }
                catch (Exception exc) {
                    // Rows resized before an exception stay resized, and in that case the view is
                    // not refreshed.
                    this.Application.LogException(exc);
                }
            }
        }

        /// <summary>
        /// One line of the file table: read-only type, size and used boxes, an integer box for the
        /// requested size in MB, and a red warning label.
        /// </summary>
        private class FileRow {

            private SQLServerClient.SQLServerFileInfo fileInfo;

            private TextBoxText type;
            private TextBoxText size;
            private TextBoxText used;
            private TextBoxInteger newSize;
            private DataLabel nearlyFull;

            private SQLServerConfigurationView<T1, T2> view;

            public FileRow(SQLServerConfigurationView<T1, T2> view) {
                this.view = view;

                LayoutPanel row = new LayoutPanel(view, true);
                type = new TextBoxText(row); type.Enabled = false;
                size = new TextBoxText(row); size.Enabled = false;
                used = new TextBoxText(row); used.Enabled = false;
                newSize = new TextBoxInteger(row); newSize.Required = false;
                nearlyFull = new DataLabel(row); nearlyFull.ForeColour = System.Drawing.Color.Red;
            }

            public SQLServerClient.SQLServerFileInfo FileInfo {
                set {
                    fileInfo = value;
                    // A null file only disables the new-size box; the text boxes keep what they
                    // showed.
                    newSize.Enabled = fileInfo != null;
                    if (fileInfo != null) {
                        type.Value = fileInfo.IsLog ? "Log" : "Data";
                        size.Value = fileInfo.FileSizeMB.ToString();
                        used.Value = fileInfo.SpaceUsedMB.ToString();

                        if (fileInfo.NearlyFullWarning) {
                            nearlyFull.Text = "Nearly full!";
                        }
                    }
                }
            }

            public bool Validate() {
                bool valid = true;

                // An empty entry is valid because the row is then left alone. Example: a current
                // size of 500 MB rejects 500 and accepts 501.
                if (newSize.Value.HasValue) {
                    if (newSize.Value.Value <= fileInfo.FileSizeMB) {
                        newSize.ValidationError = "New size must be larger than existing.";
                        valid = false;
                    }
                }

                return valid;
            }

            public bool IncreaseSize() {
                // Returns false for an empty entry so the caller counts only real resize requests.
                if (!newSize.Value.HasValue) {
                    return false;
                }

                fileInfo.IncreaseSizeTo(newSize.Value.Value);

                return true;
            }

        }

    }
}
