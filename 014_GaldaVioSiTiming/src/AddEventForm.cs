/*
 * Forms for adding events, built on AddEventViewBase. The shared generic base adds a date field
 * and an optional splits-advertising text field, and rejects any date later than the active
 * licence's expiry. Each subclass turns the entered name, date and text into an
 * EventTemplateHelper.EventDetails. AddSingleEventView creates a new combined event that holds
 * only that one event, flagged as relay or not. AddEventInCombinedEventView adds the event to the
 * combined event already held by its data cache.
 */
#pragma warning disable 1573
namespace GaldaVio.SiTiming {
    using GaldaVio.SiTimingBase;
    using GaldaVio.Constants;
    using GaldaVio.Data;
    using GaldaVio.WinBase;

    public abstract class AddSingleEventViewBase<T> : AddEventViewBase<T>
    where T : DataTableCacheGetSingleton {

        protected TextBoxDate date;
        protected TextBoxText splitsAdvertising;

        public AddSingleEventViewBase(SiTiming application, View parentView, RestoreView<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>.AfterRestoreDelegate afterAddDelegate)
        : base(application, parentView, afterAddDelegate) {
        }

        /// <summary>
        /// Build hook used by the base view; only the date control is created here, while the
        /// splits text waits for the delayed build.
        /// </summary>
        protected override void BuildControlsAfterName() {
            this.date = new TextBoxDate(this);
            this.date.Label = "Date";
        }

        protected override void DelayedBuild() {
            base.DelayedBuild();
            this.splitsAdvertising = new TextBoxText(this);
            // The int.MaxValue length sets no practical cap on the advertising text, the large
            // height gives room for long text, and the field may be left empty.
            this.splitsAdvertising.Length = int.MaxValue;
            this.splitsAdvertising.Height = 500;
            this.splitsAdvertising.Label = "Splits Advertising";
            this.splitsAdvertising.Required = false;
        }

        /// <summary>
        /// Keeps any failure from the base validation and adds a licence check. A date later than
        /// the active licence's expiry puts an error on the date control and fails the form. A date
        /// equal to the expiry passes because the comparison is strict. A null date skips the
        /// check.
        /// </summary>
        protected override bool ExtraValidation() {
            bool result = base.ExtraValidation();
            if(this.date.Value != null) {
                if(this.date.Value.Value > this.Application.Database.ActiveLicence.LicenceDetails.Expiry.Value) {
                    this.date.ValidationError = "You cannot add an event beyond your licence expiry date.";
                    result = false;
                }
            }
            return result;
        }
    }

    public class AddSingleEventView : AddSingleEventViewBase<DataTableCacheGetSingleton> {

        /// <summary>
        /// Fixed at construction; it chooses the form title and is passed to CreateCombinedEvent as
        /// the relay flag.
        /// </summary>
        private bool isRelay;

        public AddSingleEventView(SiTiming application, View parentView, bool isRelay, RestoreView<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>.AfterRestoreDelegate afterAddDelegate)
        : base(application, parentView, afterAddDelegate) {
            this.isRelay = isRelay;
        }

        public override string GetName() {
            return this.isRelay ? "Add Relay Event" : "Add Single Event";
        }

        /// <summary>
        /// Wraps the one event in a single-element array, so CreateCombinedEvent builds a combined
        /// event named after it. Completion goes to AfterCreateCombinedEvent and exceptions go to
        /// the application's logger. Reading date.Value.Value relies on the date holding a value.
        /// </summary>
        protected override void CreateEvent(EventTemplateHelper.TemplateDetails templateDetails) {
            EventTemplateHelper.EventDetails eventDetails = new EventTemplateHelper.EventDetails(this.name.Value, this.date.Value.Value, this.splitsAdvertising.Value);
            EventTemplateHelper.CreateCombinedEvent(this.Application.Database, this.name.Value, this.isRelay, new EventTemplateHelper.EventDetails[] { eventDetails }, templateDetails, this.AfterCreateCombinedEvent, this.Application.LogException);
        }
    }

    public class AddEventInCombinedEventView : AddSingleEventViewBase<DataTableCacheGetCombinedEvent> {

        /// <summary>
        /// Passes null as the after-add delegate; completion is reported through AfterCreateEvent
        /// instead.
        /// </summary>
        public AddEventInCombinedEventView(SiTiming application, View parentView)
        : base(application, parentView, null) {
        }

        public override string GetName() {
            return "Add Event";
        }

        /// <summary>
        /// Adds the event to the combined event already in the cache instead of creating a new
        /// combined event.
        /// </summary>
        protected override void CreateEvent(EventTemplateHelper.TemplateDetails templateDetails) {
            EventTemplateHelper.EventDetails eventDetails = new EventTemplateHelper.EventDetails(this.name.Value, this.date.Value.Value, this.splitsAdvertising.Value);
            EventTemplateHelper.CreateEventInCombinedEvent(this.DataTableCacheGet.CombinedEvent, eventDetails, templateDetails, this.AfterCreateEvent, this.Application.LogException);
        }
    }
}
