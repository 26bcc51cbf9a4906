/*
 * Lets the user create a combined event made of several dated sub-events, building on the shared
 * add-event form in AddEventViewBase. The base class builds the name box and then calls
 * BuildControlsAfterName, which adds the Add/Remove Event buttons and an empty panel for event
 * rows. Later the base class's Save calls CreateEvent with the template details it has collected.
 * The counter numberEventsToAdd is read by ConfigureEvents, ExtraValidation and CreateEvent alike.
 * Rows are created on demand and are never removed, only hidden, and opening the view resets the
 * count to two.
 */
namespace GaldaVio.SiTiming
{
    using System.Collections.Generic;
    using GaldaVio.Constants;
    using GaldaVio.Data;
    using GaldaVio.Base;
    using GaldaVio.SiTimingBase;
    using GaldaVio.WinBase;

    public class AddCombinedEventView : AddEventViewBase<DataTableCacheGetSingleton>
    {
        private Button removeEvent;
        private LayoutPanel eventDetailsPanel;
        /// <summary>
        /// This list only grows. Rows beyond numberEventsToAdd stay in it but are hidden, and
        /// ExtraValidation and CreateEvent skip them.
        /// </summary>
        private List<EventDetailsControl> eventDetails;
        private int numberEventsToAdd;

        protected override void BuildControlsAfterName()
        {
            LayoutPanel events = new LayoutPanel(this, true);
            Button addEvent = new Button(events);
            addEvent.Text = "Add Event";
            addEvent.SetImage("Plus.gif");
            addEvent.ClickDelegate = AddEvent;
            removeEvent = new Button(events);
            removeEvent.Text = "Remove Event";
            removeEvent.SetImage("Minus.gif");
            removeEvent.ClickDelegate = RemoveEvent;

            eventDetailsPanel = new LayoutPanel(this, false);
            eventDetails = new List<EventDetailsControl>();
        }

        private class EventDetailsControl
        {
            private AddCombinedEventView view;
            private TextBoxText name;
            private TextBoxDate date;

            public EventDetailsControl(AddCombinedEventView view)
            {
                this.view = view;
                // The row registers itself before reading Count, so Count is its 1-based number:
                // the first row created is labelled "Event 1 Name/Date".
                this.view.eventDetails.Add(this);

                int eventNumber = this.view.eventDetails.Count;
                LayoutPanel panel = new LayoutPanel(this.view.eventDetailsPanel, true);
                name = new TextBoxText(panel);
                name.Label = "Event " + eventNumber + " Name/Date";
                name.Length = 50;
                date = new TextBoxDate(panel);
            }

            public bool Visible
            {
                set
                {
                    // Required is tied to Visible, so only rows that are shown demand a name and
                    // date.
                    name.Visible = value;
                    name.Required = value;
                    date.Visible = value;
                    date.Required = value;
                }
            }

            public EventTemplateHelper.EventDetails EventDetails
            {
                get
                {
                    // date.Value.Value throws if no date was entered. CreateEvent only reads rows
                    // within numberEventsToAdd, and those are the visible, Required ones.
                    return new EventTemplateHelper.EventDetails(name.Value, date.Value.Value, null);
                }
            }

            public bool Validate()
            {
                bool valid = true;
                // A missing date is not reported here; only a date later than the active licence's
                // expiry fails.
                if (date.Value != null)
                {
                    if (date.Value.Value > view.Application.Database.ActiveLicence.LicenceDetails.Expiry.Value)
                    {
                        date.ValidationError = "You cannot add an event beyond your licence expiry date.";
                        valid = false;
                    }
                }
                return valid;
            }
        }

        public AddCombinedEventView(SiTiming application, View parentView, RestoreView<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>.AfterRestoreDelegate afterAddDelegate)
            :
                base(application, parentView, afterAddDelegate)
        {
        }

        public override string GetName()
        {
            return "Add Combined Event";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // This is reset on every open, so the form starts with two event rows however many
            // were shown last time.
            numberEventsToAdd = 2;
            ConfigureEvents();
        }

        private void AddEvent()
        {
            numberEventsToAdd++;
            ConfigureEvents();
        }

        private void RemoveEvent()
        {
            numberEventsToAdd--;
            ConfigureEvents();
        }

        private void ConfigureEvents()
        {
            // The panel exists only after BuildControlsAfterName has run, so a call before the
            // delayed build does nothing.
            if (eventDetailsPanel != null)
            {
                RedrawSmoothlyDelegate smoothDelegate = delegate
                {
                    // With the count at 1 the Remove button is disabled, so the buttons cannot
                    // take the count below one row.
                    removeEvent.Enabled = numberEventsToAdd > 1;
                    for (int loop = 0; loop < numberEventsToAdd; loop++)
                    {
                        // Rows are created lazily: when loop equals the list length, the
                        // constructor appends one. Going from 2 to 3 creates the third row, while
                        // dropping back to 2 and rising to 3 again reuses it.
                        if (eventDetails.Count == loop)
                        {
                            new EventDetailsControl(this);
                        }

                        eventDetails[loop].Visible = true;
                    }

                    // Rows past the count are hidden rather than discarded, which also clears
                    // their Required flag.
                    for (int loop = numberEventsToAdd; loop < eventDetails.Count; loop++)
                    {
                        eventDetails[loop].Visible = false;
                    }
                };
                RedrawSmoothly(smoothDelegate);
            }
        }

        protected override bool ExtraValidation()
        {
            bool valid = base.ExtraValidation();
            for (int loop = 0; loop < numberEventsToAdd; loop++)
            {
                if (!eventDetails[loop].Validate())
                {
                    valid = false;
                }
            }
            return valid;
        }

        protected override void CreateEvent(EventTemplateHelper.TemplateDetails templateDetails)
        {
            // The array is sized from the counter, not the list, so hidden extra rows are left
            // out.
            EventTemplateHelper.EventDetails[] events = new EventTemplateHelper.EventDetails[this.numberEventsToAdd];
            for (int loop = 0; loop < numberEventsToAdd; loop++)
            {
                events[loop] = eventDetails[loop].EventDetails;
            }

            // Here name is the base class's combined-event name box, not a row's.
            // AfterCreateCombinedEvent runs on completion and passes the new combined event on to
            // the add delegate.
            EventTemplateHelper.CreateCombinedEvent(Application.Database, name.Value, false, events, templateDetails, AfterCreateCombinedEvent, Application.LogException);
        }
    }
}
