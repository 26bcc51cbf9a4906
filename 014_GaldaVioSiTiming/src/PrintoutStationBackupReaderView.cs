/*
 * Takes the records downloaded from a station and writes them, with any mass start time, to an XML
 * file. The base class runs the download and calls SaveDownloads, which stores the data, shows a
 * summary and reveals the file controls. WriteFile serialises the stored data to the chosen file.
 * The save controls are hidden on open, before connecting, before slaving and after a successful
 * save.
 */
using GaldaVio.Base;
using GaldaVio.Base.SiData;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.IO;
using System.Text;

namespace GaldaVio.SiTiming
{
    public class PrintoutStationBackupReaderView : DownloadStationViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetNoDatabase>, IWriteFileView, INoDatabaseConnectionRequiredView
    {
        private DataLabel stationContents;
        private TextBoxBrowseFile filename;
        private Button write;

        /// <summary>
        /// Set by SaveDownloads and cleared on open; WriteFile serialises whatever is held here.
        /// </summary>
        private DownloadData[] downloads;
        private PunchDateTime massStartTime;

        public PrintoutStationBackupReaderView(SiTiming application, View parentView, bool slave)
            : base(application, parentView, slave)
        {
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            stationContents = new DataLabel(this);

            filename = new TextBoxBrowseFile(this, false);
            filename.Label = "File";
            filename.SetFileExtension(new string[] { ".xml" });

            write = new Button(this);
            write.SetAction(WinAction.WriteFile);
        }

        public override string GetName()
        {
            // The name shows whether the view runs as slave or master, following the flag given to
            // the constructor.
            return "Printout Station Reader (" + (Slave ? "Slave" : "Master") + ")";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // Clears data from any earlier download so a reopened view cannot write old records.
            this.massStartTime = null;
            this.downloads = null;

            ShowFileSaveControls(false);
        }

        protected override void PreConnect()
        {
            ShowFileSaveControls(false);
            base.PreConnect();
        }

        protected override void PreSlave()
        {
            ShowFileSaveControls(false);
            base.PreSlave();
        }

        private void ShowFileSaveControls(bool show)
        {
            stationContents.Visible = show;
            filename.Visible = show;
            // The file name is required only while the controls are shown, so validation before a
            // download does not ask for a file.
            filename.Required = show;
            write.Visible = show;
        }

        protected override void SaveDownloads(BS789Config stationConfig, PunchDateTime massStartTime, DownloadData[] downloads)
        {
            this.massStartTime = massStartTime;
            this.downloads = downloads;

            // Builds a summary such as 12 downloads, followed by the mass start time of day when
            // one was passed in.
            this.stationContents.Text = downloads.Length.ToString() + " downloads";

            if (massStartTime != null)
            {
                this.stationContents.Text += " Mass Start Time " + massStartTime.TimeOfDay.ToString();
            }

            ShowFileSaveControls(true);
        }

        public void WriteFile()
        {
            // Nothing is written unless the view validates, which includes the required file name.
            if (ValidateView())
            {
                try
                {
                    // Overwrites any existing file, since append is false, and writes UTF-8 text.
                    using (TextWriter w = new StreamWriter(this.filename.Value, false, Encoding.UTF8))
                    {
                        XDownloadData.SerialisePrintoutStationBackup(w, this.massStartTime, this.downloads);
                    }

                    Application.ShowMessage("File saved.");

                    // A successful save hides the controls until the next download.
                    ShowFileSaveControls(false);
                }
                catch (Exception ex)
                {
                    // A failed write is logged and skips the hide, leaving the controls and the
                    // stored downloads in place for another try.
                    Application.LogException(ex);
                }
            }
        }
    }
}
