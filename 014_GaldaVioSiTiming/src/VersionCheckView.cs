/*
 * Shows the running program version next to the latest version stored in the singleton, with
 * warnings when no check was ever made or the last check is overdue, and a notice when a newer
 * version exists. Check Now asks the application to check for updates and calls RefreshVersions
 * when it is done. Download opens the download page built from a base URL and a relative page
 * path. The view itself opens without a licence, but the check needs one.
 */
using System;
using System.Diagnostics;
using System.Drawing;

using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class VersionCheckView : View<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>, INoLicenceRequiredView
    {
        private const string DownloadNewVersionPage = "software/sitiming/sitiming_download.php";

        private TextBoxText lastCheck;
        private DataLabel lastCheckMessage;
        private TextBoxText versionCurrent;
        private TextBoxText versionLatest;
        private DataLabel versionLatestMessage;

        public VersionCheckView(SiTiming application, View parentView) : base (application, parentView, false)
        { }

        protected override void DelayedBuild()
        {
            // The view has four rows: last check with its warning, current version, latest version
            // with its notice, and the two buttons. The empty Label takes the second place in the
            // current-version row, where the other rows have a message label.
            LayoutPanel panel1 = new LayoutPanel(this, true);
            this.lastCheck = new TextBoxText(panel1);
            this.lastCheck.Enabled = false;
            this.lastCheck.Required = false;
            this.lastCheck.Label = "Last Check";
            this.lastCheckMessage = new DataLabel(panel1);
            this.lastCheckMessage.ForeColour = Color.Red;
            LayoutPanel panel2 = new LayoutPanel(this, true);
            this.versionCurrent = new TextBoxText(panel2);
            this.versionCurrent.Label = "Current";
            this.versionCurrent.Enabled = false;
            this.versionCurrent.Required = false;
            new Label(panel2);
            LayoutPanel panel3 = new LayoutPanel(this, true);
            this.versionLatest = new TextBoxText(panel3);
            this.versionLatest.Label = "Latest";
            this.versionLatest.Enabled = false;
            this.versionLatest.Required = false;
            this.versionLatestMessage = new DataLabel(panel3);
            this.versionLatestMessage.ForeColour = Color.Red;
            LayoutPanel panel4 = new LayoutPanel(this, true);
            Button checkButton = new Button(panel4);
            checkButton.Text = "Check Now";
            checkButton.ClickDelegate = CheckForNewVersion;
            Button downloadButton = new Button(panel4);
            downloadButton.Text = "Download";
            downloadButton.ClickDelegate = DownloadNewVersion;
        }

        public override string GetName()
        {
            return "Version Check";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            this.RefreshVersions();
        }

        private void RefreshVersions()
        {
            Singleton singleton = base.DataTableCacheGet.Singleton;
            // Every field is cleared first, so messages from an earlier refresh do not stay on
            // screen after a new check.
            this.lastCheck.Clear();
            this.versionCurrent.Value = this.Application.Version.ToString();
            this.lastCheckMessage.Clear();
            this.versionLatest.Clear();
            this.versionLatestMessage.Clear();
            // A null LatestVersion means no check result is stored, so the method returns after
            // the warning and leaves last check and latest version empty.
            if (singleton.LatestVersion == null)
            {
                this.lastCheckMessage.Text = "Never checked for new versions - please ensure your computer is on the internet when starting " + this.Application.Name + ".";
                return;
            }
            this.lastCheck.Value = singleton.LastCheck.ToString();
            this.versionLatest.Value = singleton.LatestVersion.ToString();
            // The overdue warning and the new-version notice are checked separately, so both can
            // show at once.
            if (singleton.NewVersionCheckOverdue )
            {
                this.lastCheckMessage.Text = "Not checked for new versions since " + singleton.LastCheck.ToShortString() + " - please ensure your computer is on the internet when starting " + this.Application.Name + ".";
            }
            if (singleton.LatestVersion > this.Application.Version)
            {
                this.versionLatestMessage.Text = "There is a new version available";
            }
        }

        private void CheckForNewVersion()
        {

            // Without an active licence on the database, the check is refused with an error and
            // nothing is refreshed.
            if (base.Application.Database.ActiveLicence == null)
            {
                this.Application.ShowError("You must license the database before checking for new versions.");
                return;
            }
            // RefreshVersions is passed as the callback so the fields update once the check
            // finishes.
            this.Application.CheckForUpdates(this, true, this.RefreshVersions);
        }

        private void DownloadNewVersion()
        {
            string galdavioUrl = null;
            // Only development builds read a base URL override from the ini settings; a missing or
            // empty setting falls back to the built-in base.
            if (this.Application.IsDevelopmentVersion)
            {
                galdavioUrl = this.Application.GetIniSetting("GaldavioBaseUrlOverride");
            }
            if (String.IsNullOrEmpty(galdavioUrl))
            {
                galdavioUrl = "https://www.vendor.example";
            }
            // A slash is added when the base lacks one, so the relative page path is joined as its
            // own path segment rather than run onto the host name.
            if (!galdavioUrl.EndsWith("/"))
            {
                galdavioUrl += "/";
            }
            galdavioUrl += DownloadNewVersionPage;
            Process.Start(galdavioUrl);
        }

    }
}
