using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// This is the View to configure the database
    /// </summary>
    public class DatabaseSettingsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>, INoLicenceRequiredView
    {
        private DataLabel licence;
        private DataLabel version;
        private DataLabel database;

        /// <summary>
        /// Create a new DatabaseSettingsView using super View code.
        /// </summary>
        /// <param name="application">The application hosting the View.</param>
        /// <param name="parentView">The View that opened this View. This View's ActionPanel and MenuPanel entries will forward to the one below it in the current TabControl, if applicable.</param>
        public DatabaseSettingsView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            // Add sub-navigation panel items
            AddToNavigationPanel(new LicenceView(application, this));
            // Child views are added in this order, which sets the order they appear in the
            // navigation panel.
            AddToNavigationPanel(new VersionCheckView(application, this));
            AddToNavigationPanel(new DatabaseConfigurationView(application, this));
        }

        /// <summary>
        /// Build the contents on the first open (but after constructor and after OpenStartup).
        /// </summary>
        /// <remarks>
        /// Although this code is called on IWin.OpenStartup and IWin.OpenMenu, it is only called once in the parent View's life as IWin.OpenEnd calls this if necessary.
        /// This method is only called if the View's the first to open. Consider caching object values in here if they are reused and may be slow to fetch.
        /// </remarks>
        protected override void DelayedBuild()
        {
            // Each label is created once here, and OpenViewShowData writes to them on every later
            // open, so they must exist before any data is shown.
            licence = new DataLabel(this);
            licence.SetFont(WinBase.Label.FontType.Title);
            version = new DataLabel(this);
            version.SetFont(WinBase.Label.FontType.Title);
            database = new DataLabel(this);
            database.SetFont(WinBase.Label.FontType.Title);
        }

        /// <summary>
        /// This gets the actions that appear in the Action Panel for this View.
        /// </summary>
        /// <remarks>
        /// This may sometimes be called when the View is closed (IWin instances are disposed at shutdown).
        /// Don't assume IWin.DelayedBuild has been called so sure you check for null View child controls.
        /// </remarks>
        protected override View.Action[] Actions
        {
            get
            {
                // Copy base Actions and Add View actions
                return new List<View.Action>(base.Actions)
                {
                    new View.Action("View Software Agreement", "Help.gif", () =>
                    {
                        // Any failure opening the agreement file, for example the file being
                        // absent or no program being registered for it, is logged rather than
                        // thrown, so the action button cannot break the View.
                        try
                        {
                            System.Diagnostics.Process.Start("Licence.rtf");
                        }
                        catch (Exception ex)
                        {
                            Application.LogException(ex);
                        }
                    })
                }.ToArray();
            }
        }

        /// <summary>
        /// Get the name of this View, used for TabPage text.
        /// </summary>
        /// <returns>The name of this View.</returns>
        public override string GetName()
        {
            return "Database Settings";
        }

        /// <summary>
        /// This controls whether the OpenView needs data reshown despite knowing data hasn't been saved if a panel is opened.
        /// </summary>
        protected override bool OpenViewFromChildReshowData
        {
            get
            {
                // Returning true makes the status labels refresh each time the View is reopened
                // from a child, so licence, version or database changes made there show
                // immediately.
                return true;
            }
        }

        /// <summary>
        /// This shows data when the View is opened the second time.
        /// </summary>
        /// <remarks>
        /// This should be event-independent ie. it occurs when a view is selected, even if the event changes.
        /// This occurrs only when View is opened a second time, so child Views may be open.
        /// This presumes activeCombinedEvent and activeEvent are non-null.
        /// The IWin will try to avoid calling this when there are pending changes, but this may not always be avoided.
        /// </remarks>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // Show licence details
            if (Application.Database.ActiveLicence == null)
                licence.SetText("Database not licensed yet", Color.Red);
            else if (Application.Database.ActiveLicence.LicenceDetails.Expired)
                licence.SetText("Licence expired", Color.Red);
            else if (Application.Database.ActiveLicence.LicenceDetails.InRenewalPeriod)
                licence.SetText("Licence expires on " + Application.Database.ActiveLicence.LicenceDetails.Expiry.Value.ToShortString(), Color.Orange);
            else
                licence.SetText("Licensed to " + Application.Database.ActiveLicence.LicenceDetails.Club, Color.Black);

            // Show version details
            var versionRecord = this.DataTableCacheGet.Singleton;

            // The checks run in priority order, so a missing check result outranks a newer
            // version, which outranks an overdue check; only the first matching message is shown.
            if (versionRecord.LatestVersion == null)
                version.SetText("Never checked for new versions", Color.Red);
            else if (versionRecord.LatestVersion > Application.Version)
                version.SetText("There is a new version available", Color.Red);
            else if (versionRecord.NewVersionCheckOverdue)
                version.SetText("Not checked for new versions since " + versionRecord.LastCheck.ToShortString(), Color.Orange);
            else
                version.SetText("Version is up to date", Color.Black);

            // Show database details
            if (Application.Database.DatabaseInformation.NearlyFull)
                database.SetText("Your database is nearly full", Color.Red);
            else if (Application.Database.DatabaseInformation.VersionUnsupported)
                database.SetText("Your database version is no longer supported", Color.Red);
            else
                database.SetText("Database health OK", Color.Black);
        }
    }
}
