/*
 * Shows and edits per-machine settings. It displays the installed .NET Framework 4 version from
 * the registry, lets the user turn on two base URL overrides and two boolean flags kept as INI
 * settings, and toggles the process-wide Expect100Continue flag. DelayedBuild creates the
 * controls, OpenViewShowData fills them from the registry, INI and ServicePointManager, and Save
 * writes them back and closes the view. The ExtendedLocalSettings INI value decides whether the
 * extended controls are visible, and Application.IsDevelopmentVersion decides whether they are
 * enabled; Save writes such a setting only when its checkbox is both visible and enabled. A URL
 * override keeps its text while switched off by storing it under an apostrophe-prefixed INI key.
 */
using System;
using GaldaVio.Constants;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using Microsoft.Win32;
using System.Net;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// The data this view shows comes from the registry, INI settings and ServicePointManager
    /// rather than from a database query.
    /// </summary>
    public class LocalOptionsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetNoDatabase>, ISaveView,
        INoDatabaseConnectionRequiredView
    {
        /// <summary>
        /// Read-only display of the .NET Framework version; it is not set when the registry key or
        /// value is missing.
        /// </summary>
        private TextBoxText netVersion;
        private CheckBox adminBaseUrlOverrideOn;
        private TextBoxText adminBaseUrlOverride;
        private CheckBox galdavioBaseUrlOverrideOn;
        private TextBoxText galdavioBaseUrlOverride;
        private CheckBox doNewVersionCheckAlways;
        private CheckBox printBordersOverride;
		private CheckBox disableExpect100Continue;

        public LocalOptionsView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            netVersion = new TextBoxText(this);
            netVersion.Label = ".NET Version Installed";
            netVersion.Enabled = false;
            netVersion.Required = false;

            LayoutPanel lpAdminBaseUrlOverride = new LayoutPanel(this, true);
            adminBaseUrlOverrideOn = new CheckBox(lpAdminBaseUrlOverride);
            adminBaseUrlOverrideOn.Text = "Admin Base URL Override";
            // Ticking or clearing the checkbox re-runs ConfigureAdminBaseUrlOverride, so the text
            // box's Enabled and Required state follows the checkbox.
            adminBaseUrlOverrideOn.ChangeDelegate = ChangeAdminBaseUrlOverrideOn;
            adminBaseUrlOverride = new TextBoxText(lpAdminBaseUrlOverride);

            LayoutPanel lpGaldavioBaseUrlOverride = new LayoutPanel(this, true);
            galdavioBaseUrlOverrideOn = new CheckBox(lpGaldavioBaseUrlOverride);
            galdavioBaseUrlOverrideOn.Text = "GaldaVio Base URL Override";
            galdavioBaseUrlOverrideOn.ChangeDelegate = ChangeGaldavioBaseUrlOverrideOn;
            galdavioBaseUrlOverride = new TextBoxText(lpGaldavioBaseUrlOverride);

            doNewVersionCheckAlways = new CheckBox(this);
            doNewVersionCheckAlways.Text = "Do New Version Check Always?";

            printBordersOverride = new CheckBox(this);
            printBordersOverride.Text = "Print Borders Override?";

            // A Label with no text set, placed before the session-only checkbox.
            new Label(this);

            disableExpect100Continue = new CheckBox(this);
            disableExpect100Continue.Text = "Disable \"Expect100Continue\"? (FOR THIS SESSION ONLY)";
        }

        public override string GetName()
        {
            return "Local PC Settings";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // Opens the 64-bit registry view explicitly, so on a 64-bit system the same key is
            // read whether the process runs as 32-bit or 64-bit.
            using (RegistryKey norkey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                .OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
            {
                // If the key or its Version value is absent, netVersion is left unchanged.
                if (norkey != null && norkey.GetValue("Version") != null)
                {
                    netVersion.Value = norkey.GetValue("Version").ToString();
                }
            }

            // The comparison ignores case, so "True" or "TRUE" also shows the extended controls;
            // any other value hides them.
            bool extendedLocalSettings = Application.GetIniSetting("ExtendedLocalSettings").ToLower() == "true";
            adminBaseUrlOverrideOn.Visible = extendedLocalSettings;
            adminBaseUrlOverride.Visible = extendedLocalSettings;
            adminBaseUrlOverrideOn.Enabled = Application.IsDevelopmentVersion;
            // A non-empty active key means the override is on. Otherwise the checkbox is cleared
            // and the text box shows the parked value from the apostrophe-prefixed key, so a URL
            // entered earlier is still shown while the override is off.
            if (!string.IsNullOrEmpty(Application.GetIniSetting("AdminBaseUrlOverride")))
            {
                adminBaseUrlOverrideOn.Value = true;
                adminBaseUrlOverride.Value = Application.GetIniSetting("AdminBaseUrlOverride");
            }
            else
            {
                adminBaseUrlOverrideOn.Value = false;
                adminBaseUrlOverride.Value = Application.GetIniSetting("'AdminBaseUrlOverride");
            }
            // Runs after both values are set, so the text box state matches the loaded checkbox
            // value.
            ConfigureAdminBaseUrlOverride();

            galdavioBaseUrlOverrideOn.Visible = extendedLocalSettings;
            galdavioBaseUrlOverride.Visible = extendedLocalSettings;
            galdavioBaseUrlOverrideOn.Enabled = Application.IsDevelopmentVersion;
            if (!string.IsNullOrEmpty(Application.GetIniSetting("GaldavioBaseUrlOverride")))
            {
                galdavioBaseUrlOverrideOn.Value = true;
                galdavioBaseUrlOverride.Value = Application.GetIniSetting("GaldavioBaseUrlOverride");
            }
            else
            {
                galdavioBaseUrlOverrideOn.Value = false;
                galdavioBaseUrlOverride.Value = Application.GetIniSetting("'GaldavioBaseUrlOverride");
            }
            ConfigureGaldavioBaseUrlOverride();

            doNewVersionCheckAlways.Visible = extendedLocalSettings;
            doNewVersionCheckAlways.Enabled = Application.IsDevelopmentVersion;
            // This checkbox is read from and saved to the DoMetaDataCheckAlways key.
            doNewVersionCheckAlways.Value = Application.GetIniSetting("DoMetaDataCheckAlways").ToLower() == "true";

            printBordersOverride.Visible = extendedLocalSettings;
            printBordersOverride.Enabled = Application.IsDevelopmentVersion;
            printBordersOverride.Value = Application.GetIniSetting("PrintBordersOverride").ToLower() == "true";

            // The checkbox shows the inverse of the current process flag and is not read from the
            // INI settings.
            disableExpect100Continue.Value = !ServicePointManager.Expect100Continue;
        }

        private void ChangeAdminBaseUrlOverrideOn()
        {
            ConfigureAdminBaseUrlOverride();
        }

        /// <summary>
        /// The text box is editable only when the checkbox is ticked and itself enabled. In a
        /// non-development build, for example, the checkbox is disabled, so the text box stays
        /// disabled even if an override was loaded. Required is set equal to Enabled.
        /// </summary>
        private void ConfigureAdminBaseUrlOverride()
        {
            adminBaseUrlOverride.Enabled = adminBaseUrlOverrideOn.Value && adminBaseUrlOverrideOn.Enabled;
            adminBaseUrlOverride.Required = adminBaseUrlOverride.Enabled;
        }

        private void ChangeGaldavioBaseUrlOverrideOn()
        {
            ConfigureGaldavioBaseUrlOverride();
        }

        private void ConfigureGaldavioBaseUrlOverride()
        {
            galdavioBaseUrlOverride.Enabled = galdavioBaseUrlOverrideOn.Value && galdavioBaseUrlOverrideOn.Enabled;
            galdavioBaseUrlOverride.Required = galdavioBaseUrlOverride.Enabled;
        }

        public void Save()
        {
            // Skipped unless the checkbox is visible and enabled, so without extended settings, or
            // in a non-development build, the stored values stay as they were.
            if (adminBaseUrlOverrideOn.Visible && adminBaseUrlOverrideOn.Enabled)
            {
                // When the override is on, the URL goes to the active key and null to the
                // apostrophe-prefixed key. When it is off, the order is reversed.
                if (adminBaseUrlOverrideOn.Value)
                {
                    Application.WriteIniSetting("AdminBaseUrlOverride", adminBaseUrlOverride.Value);
                    Application.WriteIniSetting("'AdminBaseUrlOverride", null);
                }
                else
                {
                    Application.WriteIniSetting("AdminBaseUrlOverride", null);
                    Application.WriteIniSetting("'AdminBaseUrlOverride", adminBaseUrlOverride.Value);
                }
            }

            if (galdavioBaseUrlOverrideOn.Visible && galdavioBaseUrlOverrideOn.Enabled)
            {
                if (galdavioBaseUrlOverrideOn.Value)
                {
                    Application.WriteIniSetting("GaldavioBaseUrlOverride", galdavioBaseUrlOverride.Value);
                    Application.WriteIniSetting("'GaldavioBaseUrlOverride", null);
                }
                else
                {
                    Application.WriteIniSetting("GaldavioBaseUrlOverride", null);
                    Application.WriteIniSetting("'GaldavioBaseUrlOverride", galdavioBaseUrlOverride.Value);
                }
            }

            // Booleans are written as lowercase "true" or "false", which matches the lowercase
            // comparison used when they are read.
            if (doNewVersionCheckAlways.Visible && doNewVersionCheckAlways.Enabled)
            {
                Application.WriteIniSetting("DoMetaDataCheckAlways", doNewVersionCheckAlways.Value.ToString().ToLower());
            }

            if (printBordersOverride.Visible && printBordersOverride.Enabled)
            {
                Application.WriteIniSetting("PrintBordersOverride", printBordersOverride.Value.ToString().ToLower());
            }

            // The value is set on the running process and not written to the INI settings, so it
            // lasts only for the current session.
            ServicePointManager.Expect100Continue = !disableExpect100Continue.Value;

			// Closes the view once every setting has been written.
			Application.CloseView();
        }

    }
}
