/*
 * Edits three live-event message settings of the current event: an SMS on/off flag and an optional
 * prefix and suffix. OpenViewShowData copies the event values into the controls, and Save copies
 * them back and saves the event in one transaction. The view declares SiLiveBasic as the product
 * licence it requires.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;
using GaldaVio.WinBase;


namespace GaldaVio.SiTiming
{
    public class ModifyLiveEventMonitorMessageSettingsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISaveView, ILicenceRestrictedView
    {
        private CheckBox liveEventSms;
        private TextBoxText messagePrefix;
        private TextBoxText messageSuffix;

        public ModifyLiveEventMonitorMessageSettingsView(SiTiming application, View parentView) : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            this.liveEventSms = new CheckBox(this);
            this.liveEventSms.Text = "Live Event SMS?";
            this.messagePrefix = new TextBoxText(this);
            this.messagePrefix.Label = "Message Prefix";
            // The prefix and suffix are each capped at 255 characters and may be left empty.
            this.messagePrefix.Length = 255;
            this.messagePrefix.Required = false;
            this.messageSuffix = new TextBoxText(this);
            this.messageSuffix.Label = "Message Suffix";
            this.messageSuffix.Length = 255;
            this.messageSuffix.Required = false;
        }

        public override string GetName()
        {
            return "Live Event Monitor Messages";
        }

        public LicenceDetails.Products LicenceProductRequired()
        {
            return LicenceDetails.Products.SiLiveBasic;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            Event theEvent = this.DataTableCacheGet.Event;
            // The values are read from the cached event every time the view opens, so edits left
            // unsaved from an earlier opening are replaced.
            this.liveEventSms.Value = theEvent.LiveEventSms;
            this.messagePrefix.Value = theEvent.MessagePrefix;
            this.messageSuffix.Value = theEvent.MessageSuffix;
        }

        public void Save()
        {
            this.RunTransactionShowErrorOrClose(SaveTransaction);
        }

        /// <summary>
        /// All three fields are assigned before the single Save call, so the event is written once
        /// within the transaction.
        /// </summary>
        private void SaveTransaction(DataTransaction transaction)
        {
            Event theEvent = this.DataTableCacheGet.Event;
            theEvent.LiveEventSms = this.liveEventSms.Value;
            theEvent.MessagePrefix = this.messagePrefix.Value;
            theEvent.MessageSuffix = this.messageSuffix.Value;
            theEvent.Save(transaction, false, false);
        }
    }
}
