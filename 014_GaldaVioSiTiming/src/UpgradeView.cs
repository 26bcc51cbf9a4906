/*
 * Displays the last update check time, the running version and the latest known version, and lets
 * the user run a new check. OpenView clears the fields and then fills them from the database
 * singleton and the application. Check Now runs the application's update check, and its callback
 * refreshes the navigation panel and the displayed values. The Download button only shows a
 * message telling the user to upgrade by hand.
 */
using System;

namespace GaldaVio.SiTiming
{
    public class UpgradeView : WinBase.View<SiTiming>, INoLicenceRequiredView
    {
        public const string Name = "Version Upgrade";

        private WinBase.TextBoxText lastCheck;
        private WinBase.TextBoxText currentVersion;
        private WinBase.TextBoxText latestVersion;

        public UpgradeView(SiTiming application, WinBase.View parentView) : base(application, parentView)
        { }

        protected override void DelayedBuild()
        {
            WinBase.LayoutPanel checkPanel = new WinBase.LayoutPanel(this, true);
            lastCheck = new WinBase.TextBoxText(checkPanel);
            // The text boxes are disabled because they only display values.
            lastCheck.Enabled = false;
            lastCheck.Label = "Last Check";

            WinBase.Button checkButton = new WinBase.Button(checkPanel);
            checkButton.Text = "Check Now";
            checkButton.ClickDelegate = CheckForUpdates;

            WinBase.LayoutPanel currentPanel = new WinBase.LayoutPanel(this, true);
            currentVersion = new WinBase.TextBoxText(currentPanel);
            currentVersion.Label = "Current";
            currentVersion.Enabled = false;
            // An empty label sits where the other panels have a button.
            new WinBase.Label(currentPanel);

            WinBase.LayoutPanel latestPanel = new WinBase.LayoutPanel(this, true);
            latestVersion = new WinBase.TextBoxText(latestPanel);
            latestVersion.Label = "Latest";
            latestVersion.Enabled = false;
            
            WinBase.Button downloadButton = new WinBase.Button(latestPanel);
            downloadButton.Text = "Download";
            downloadButton.ClickDelegate = () =>
                Application.ShowMessage("No automatic download currently possible, please visit www.galdavio.co.uk to upgrade.");
        }

        public override string GetName()
        {
            return Name;
        }

        protected override void OpenView(bool closingChildView)
        {
            base.OpenView(closingChildView);
            
            // Clears the fields first, so a null latest version leaves its box empty instead of
            // showing a stale value.
            ClearView();

            RefreshValues();
        }

        private void RefreshValues()
        {
            lastCheck.Value = Application.Database.Singleton.LastCheck.ToString();
            currentVersion.Value = Application.Version.ToString();
            // With no latest version recorded, the box keeps whatever it already shows.
            if (Application.Database.Singleton.LatestVersion != null)
            {
                latestVersion.Value = Application.Database.Singleton.LatestVersion.ToString();
            }
        }

        private void CheckForUpdates()
        {
            // The callback refreshes the navigation panel and the displayed values once the check
            // reports back.
            Application.CheckForUpdates(this, true, null, () =>
            {
                RefreshNavigationPanel();
                RefreshValues();
            });
        }
    }
}
