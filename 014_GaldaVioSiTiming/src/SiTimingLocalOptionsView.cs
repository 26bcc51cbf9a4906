/*
 * Adds application-specific options to the shared local options view. Three of them are kept in
 * the ini file and are shown only when the ExtendedLocalSettings ini value is "true"; they can be
 * edited only in a development build. The fourth changes ServicePointManager.Expect100Continue for
 * the running process and is not written to the ini file. OpenView loads every value from the ini
 * file or the process setting, and Save writes back only what the user could see and edit, then
 * hands on to the base Save.
 */
using System.Net;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class SiTimingLocalOptionsView : LocalOptionsView<SiTiming>, IViewRestrictionView
    {
        private CheckBox2 adminBaseUrlOverrideOn;
        private TextBoxText adminBaseUrlOverride;
        private CheckBox2 doNewVersionCheckAlways;
        private CheckBox2 printBordersOverride;
        private CheckBox2 disableExpect100Continue;

        public SiTimingLocalOptionsView(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            LayoutRow row = new LayoutRow(this);
            adminBaseUrlOverrideOn = new CheckBox2(row);
            adminBaseUrlOverrideOn.Label = "Admin Base URL Override";
            adminBaseUrlOverrideOn.ChangeDelegate = ChangeAdminBaseUrlOverrideOn;
            adminBaseUrlOverride = new TextBoxText(row);

            doNewVersionCheckAlways = new CheckBox2(this);
            doNewVersionCheckAlways.Label = "Do New Version Check Always?";

            printBordersOverride = new CheckBox2(this);
            printBordersOverride.Label = "Print Borders Override?";

            // An empty label placed between the ini-backed options and the session-only checkbox.
            new Label(this);

            disableExpect100Continue = new CheckBox2(this);
            disableExpect100Continue.Label = "Disable \"Expect100Continue\"? (FOR THIS SESSION ONLY)";
        }

        public bool ViewRestrictionAllowed(ViewRestriction viewRestrictionSet)
        {
            return true;
        }

        protected override void OpenView(bool closingChildView)
        {
            base.OpenView(closingChildView);

            // The comparison ignores case, so "True" or "TRUE" also turns the extended options on.
            bool displayExtended = Application.GetIniSetting("ExtendedLocalSettings").ToLower() == "true";

            adminBaseUrlOverrideOn.Visible = displayExtended;
            adminBaseUrlOverride.Visible = displayExtended;
            adminBaseUrlOverrideOn.Enabled = Application.IsDevelopmentVersion;
            // A non-empty main key means the override is on. Otherwise the text box is filled from
            // the key with a leading apostrophe, where Save keeps the URL while the override is
            // off.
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
            ConfigureAdminBaseUrlOverride();

            doNewVersionCheckAlways.Visible = displayExtended;
            doNewVersionCheckAlways.Enabled = Application.IsDevelopmentVersion;
            doNewVersionCheckAlways.Value = Application.GetIniSetting("DoMetaDataCheckAlways").ToLower() == "true";

            printBordersOverride.Visible = displayExtended;
            printBordersOverride.Enabled = Application.IsDevelopmentVersion;
            printBordersOverride.Value = Application.GetIniSetting("PrintBordersOverride").ToLower() == "true";

            // The checkbox shows the inverse of the process-wide setting, so it matches the
            // current session rather than anything saved.
            disableExpect100Continue.Value = !ServicePointManager.Expect100Continue;
        }

        private void ChangeAdminBaseUrlOverrideOn()
        {
            ConfigureAdminBaseUrlOverride();
        }

        /// <summary>
        /// The URL box is editable, and therefore required, only when the checkbox is both ticked
        /// and enabled; outside development builds it stays read-only and optional.
        /// </summary>
        private void ConfigureAdminBaseUrlOverride()
        {
            adminBaseUrlOverride.Enabled = adminBaseUrlOverrideOn.Value && adminBaseUrlOverrideOn.Enabled;
            adminBaseUrlOverride.Required = adminBaseUrlOverride.Enabled;
        }

        public override void Save()
        {
            // Writes only options that were visible and enabled, so settings hidden or locked in
            // this session are left as they are in the ini file.
            if (adminBaseUrlOverrideOn.Visible && adminBaseUrlOverrideOn.Enabled)
            {
                // Turning the override on moves the URL to the main key and clears the apostrophe
                // key; turning it off does the reverse, so the URL is kept for next time without
                // being applied.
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

            if (doNewVersionCheckAlways.Visible && doNewVersionCheckAlways.Enabled)
            {
                Application.WriteIniSetting("DoMetaDataCheckAlways", doNewVersionCheckAlways.Value.ToString().ToLower());
            }

            if (printBordersOverride.Visible && printBordersOverride.Enabled)
            {
                Application.WriteIniSetting("PrintBordersOverride", printBordersOverride.Value.ToString().ToLower());
            }

            // Applied directly to ServicePointManager, so it affects web requests made by this
            // process for the rest of the session and is lost on restart.
            ServicePointManager.Expect100Continue = !disableExpect100Continue.Value;
            base.Save();
        }
    }
}
