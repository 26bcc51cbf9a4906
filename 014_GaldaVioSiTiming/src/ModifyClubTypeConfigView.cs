/*
 * Edits the event's club type settings, which are the field label, caps lock, whether a blank club
 * is valid, the maximum length, printing and the fixed-list options. Turning clubs off saves a
 * null club type. Turning them on builds a fresh ClubTypeConfig from the form. The clubs in the
 * fixed list are never edited here; they are carried over from the current config.
 * ConfigureControls keeps the visible fields in step with the two switches after loading and on
 * each change.
 */
using System;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.ClubTypeConfig;

namespace GaldaVio.SiTiming
{
    public class ModifyClubTypeConfigView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCombinedEvent>, ISaveView
    {
        /// <summary>
        /// The master switch, and every other control is hidden while it is off.
        /// </summary>
        private CheckBox useClubs;
        private TextBoxText label;
        private CheckBox capsLock;
        private CheckBox blankOK;
        private TextBoxInteger maxLength;
        private CheckBox print;
        /// <summary>
        /// Use a fixed list of Clubs?
        /// </summary>
        private CheckBox useFixedList;
        /// <summary>
        /// For ID lookup only?
        /// </summary>
        private CheckBox forIdLookupOnly;

        public ModifyClubTypeConfigView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            this.useClubs = new CheckBox(this);
            this.useClubs.Text = "Use Clubs?";
            this.useClubs.ChangeDelegate = this.ChangeUseClubs;

            this.label = new TextBoxText(this);
            this.label.Label = "Club Field Title";

            this.capsLock = new CheckBox(this);
            this.capsLock.Text = "All Capitals?";

            this.blankOK = new CheckBox(this);
            this.blankOK.Text = "Blank Club is considered valid?";

            this.maxLength = new TextBoxInteger(this);
            this.maxLength.Label = "Maximum Number Characters";
            // Allows 1 to 50, and 50 is also the default when no club type is configured yet.
            this.maxLength.SetMinValue(1);
            this.maxLength.SetMaxValue(50);

            this.print = new CheckBox(this);
            this.print.Text = "Add to printed output such as results and start list?";

            LayoutPanel fixedListPanel = new LayoutPanel(this, true);
            this.useFixedList = new CheckBox(fixedListPanel);
            this.useFixedList.Text = "Use a fixed list of Clubs?";
            this.useFixedList.ChangeDelegate = this.ChangeUseFixedList;

            this.forIdLookupOnly = new CheckBox(fixedListPanel);
            this.forIdLookupOnly.Text = "For ID lookup only?";
        }

        public override String GetName()
        {
            return "Modify Club Type";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            CombinedEvent eventr = this.DataTableCacheGet.CombinedEvent;

            this.useClubs.Value = eventr.ClubType != null;
            if (eventr.ClubType == null)
            {
                // Defaults for a club type that has not been set up yet: 50 characters, a blank
                // club allowed, and printing on.
                this.maxLength.Value = 50;
                this.blankOK.Value = true;
                this.print.Value = true;
            }
            else
            {
                this.label.Value = eventr.ClubType.Label;
                this.capsLock.Value = eventr.ClubType.CapsLock;
                this.blankOK.Value = eventr.ClubType.ClubRequired == RequiredField.BlankOK;
                this.maxLength.Value = eventr.ClubType.MaxLength;
                this.print.Value = eventr.ClubType.Print;
                // The box is ticked when a ClubList exists, even when that list has no clubs.
                if (eventr.ClubType.ClubList != null)
                {
                    this.useFixedList.Value = true;
                    this.forIdLookupOnly.Value = eventr.ClubType.ClubList.IDLookupOnly;
                }
            }

            // Runs after the values are loaded so that visibility matches the loaded switches.
            this.ConfigureControls();
        }

        void ChangeUseClubs()
        {
            this.ConfigureControls();
        }

        void ChangeUseFixedList()
        {
            this.ConfigureControls();
        }

        /// <summary>
        /// The label and max length are required only while visible, so they are not demanded when
        /// clubs are off. The ID-lookup option appears only when both clubs and the fixed list are
        /// on.
        /// </summary>
        void ConfigureControls()
        {
            this.label.Visible = this.useClubs.Value;
            this.label.Required = this.label.Visible;
            this.capsLock.Visible = this.useClubs.Value;
            this.blankOK.Visible = this.useClubs.Value;
            this.maxLength.Visible = this.useClubs.Value;
            this.maxLength.Required = this.maxLength.Visible;
            this.print.Visible = this.useClubs.Value;
            this.useFixedList.Visible = this.useClubs.Value;
            this.forIdLookupOnly.Visible = this.useClubs.Value && this.useFixedList.Value;
        }

        public void Save()
        {
            this.RunTransactionShowErrorOrClose(delegate(DataTransaction transaction)
            {
                CombinedEvent eventr = this.DataTableCacheGet.CombinedEvent;
                // Stays null when clubs are off, which removes the whole club type config,
                // including any club list.
                ClubTypeConfig clubTypeConfig = null;
                if (this.useClubs.Value)
                {
                    clubTypeConfig = new ClubTypeConfig();
                    clubTypeConfig.Label = this.label.Value;
                    clubTypeConfig.CapsLock = this.capsLock.Value;
                    // A ticked blankOK maps to BlankOK, and an unticked one maps to ShouldHave.
                    clubTypeConfig.ClubRequired = this.blankOK.Value ? RequiredField.BlankOK : RequiredField.ShouldHave;
                    // Unwraps the nullable value, which the field's Required flag covers while
                    // clubs are on.
                    clubTypeConfig.MaxLength = this.maxLength.Value.Value;
                    clubTypeConfig.Print = this.print.Value;
                    if (this.useFixedList.Value)
                    {
                        // Unticking the fixed list saves no ClubList, which drops its clubs.
                        // Ticking it when no list existed starts an empty list.
                        clubTypeConfig.ClubList = new ClubTypeConfigClubList();
                        clubTypeConfig.ClubList.IDLookupOnly = this.forIdLookupOnly.Value;
                        // re-adds existing club list since we only update from the other club club editing windows
                        if (eventr.ClubType != null && eventr.ClubType.ClubList != null)
                        {
                            clubTypeConfig.ClubList.Club = eventr.ClubType.ClubList.Club;
                        }
                    }
                }
                eventr.ClubType = clubTypeConfig;
                eventr.Save(transaction);
            });
        }
    }    
}
