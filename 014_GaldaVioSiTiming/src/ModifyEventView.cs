/*
 * Builds the event settings editor as a parent view holding a navigation panel of pages. Each page
 * is shaped by one of three edit modes: a combined event, a single event, or one event inside a
 * combined event. The mode is stored on the shared base class at construction and passed to each
 * page. The basic details page uses the mode to pick which controls to build and which records to
 * load. It writes the values back in UpdateCombinedEvent and UpdateEvent, which both take a data
 * transaction.
 */
using System;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public abstract class ModifyEventViewBaseBase : WinBase.View<SiTiming>
    {
        /// <summary>
        /// The edit mode decides which pages the parent view adds and which fields the basic
        /// details page builds.
        /// </summary>
        public enum ModifyEventType
        {
            CombinedEvent,
            SingleEvent,
            EventInCombinedEvent
        }
        protected ModifyEventType modifyEventType;

        public ModifyEventViewBaseBase(SiTiming application, WinBase.View parentView, ModifyEventType modifyEventType)
            : base(application, parentView, false)
        {
            this.modifyEventType = modifyEventType;
        }
    }

    /// <summary>
    /// Base for pages that save. Save simply runs the inherited Update.
    /// </summary>
    public abstract class ModifyEventViewBaseSave : ModifyEventViewBase, WinBase.ISaveView
    {
        public ModifyEventViewBaseSave(SiTiming application, WinBase.View parentView, ModifyEventType modifyEventType)
            : base(application, parentView, modifyEventType)
        {
        }

        public void Save()
        {
            Update();
        }
    }

    /// <summary>
    /// Parent view with no controls of its own; it only gathers the settings pages for the chosen
    /// mode.
    /// </summary>
    public class ModifyEventView : ModifyEventViewBaseBase
    {
        public ModifyEventView(SiTiming application, WinBase.View parentView, ModifyEventType modifyEventType)
            : base(application, parentView, modifyEventType)
        {
            // Pages are added in this order. By the conditions below, a combined event gets 9
            // pages: basic, key details, club types, category types, competitor settings, results
            // options, eligibility, custom fields and replication. A single event gets all 17. An
            // event in a combined event gets 11, dropping the club, competitor, eligibility,
            // custom field and replication pages and the category type page built with false.
            AddToNavigationPanel(new ModifyEventBasicDetailsView(application, this, modifyEventType));
            AddToNavigationPanel(new ModifyEventKeyDetailsView(application, this, modifyEventType));
            if (modifyEventType != ModifyEventType.EventInCombinedEvent)
            {
                AddToNavigationPanel(new ViewClubTypeConfigView(application, this, modifyEventType));
                // The false and true flags give two category type pages; the one built with true
                // is added in every mode except CombinedEvent.
                AddToNavigationPanel(new ViewCategoryTypeView(application, this, modifyEventType, false));
                AddToNavigationPanel(new ModifyEventCompetitorSettingsView(application, this, modifyEventType));
            }
            if (modifyEventType != ModifyEventType.CombinedEvent)
            {
                AddToNavigationPanel(new ViewCategoryTypeView(application, this, modifyEventType, true));
            }
            if (modifyEventType != ModifyEventType.CombinedEvent)
            {
                AddToNavigationPanel(new ModifyEventGaldaVioSettingsView(application, this, modifyEventType));
            }
            AddToNavigationPanel(new ModifyEventResultsOptionsView(application, this, modifyEventType));
            if (modifyEventType != ModifyEventType.CombinedEvent)
            {
                AddToNavigationPanel(new ModifyEventDownloadOptionsView(application, this, modifyEventType));
            }
            if (modifyEventType != ModifyEventType.EventInCombinedEvent)
            {
                AddToNavigationPanel(new ModifyEligibilityView(application, this, modifyEventType));
                AddToNavigationPanel(new ModifyCustomFieldsEventView(application, this, modifyEventType));
            }
            if (modifyEventType != ModifyEventType.CombinedEvent)
            {
                AddToNavigationPanel(new SetLogosView(this.Application, this));
                AddToNavigationPanel(new SetCertificateView(application, this, modifyEventType));
                AddToNavigationPanel(new ViewHtmlSkinView(application, this, modifyEventType));
                AddToNavigationPanel(new ModifyLiveEventMonitorMessageSettingsView(application, this, modifyEventType));
            }
            if (modifyEventType != ModifyEventType.EventInCombinedEvent)
            {
                AddToNavigationPanel(new SetReplicationView(application, this, modifyEventType));
            }
            if (modifyEventType != ModifyEventType.CombinedEvent)
            {
                AddToNavigationPanel(new TimeOffsetsView(application, this, modifyEventType));
            }
        }

        /// <summary>
        /// Nothing to build here; the pages added in the constructor provide the content.
        /// </summary>
        protected override void DelayedBuild()
        {
        }

        /// <summary>
        /// Both event modes share the caption Modify Event, and the combined event mode reads
        /// Modify Combined Event. A value outside the enum, such as one cast from an integer,
        /// throws.
        /// </summary>
        public override string GetName()
        {
            string name;
            switch (modifyEventType)
            {
                case ModifyEventType.CombinedEvent:
                    name = "Combined Event";
                    break;
                case ModifyEventType.SingleEvent:
                    name = "Event";
                    break;
                case ModifyEventType.EventInCombinedEvent:
                    name = "Event";
                    break;
                default:
                    throw new ApplicationException("Unknwown modify event type.");
            }
            return "Modify " + name;
        }

        /// <summary>
        /// Hides the view when its mode does not fit the cached combined event. If IsSingleEvent is
        /// true, only SingleEvent mode shows, because the other two modes give false on the right.
        /// If it is false, SingleEvent mode is hidden and the other two show.
        /// </summary>
        protected override bool CanShowView()
        {
            bool result = base.CanShowView();

            if (DataTableCacheGet<CombinedEvent>().IsSingleEvent != (modifyEventType == ModifyEventType.SingleEvent))
            {
                result = false;
            }

            return result;
        }
    }

    /// <summary>
    /// Page for names, date and titles. Only the controls that fit the mode are created and the
    /// rest stay null, which is how the load, update and validation methods know to skip them.
    /// </summary>
    public class ModifyEventBasicDetailsView : ModifyEventViewBaseSave
    {
        GaldaVio.WinBase.TextBoxInteger combinedEventOrder;
        GaldaVio.WinBase.TextBoxText name;
        GaldaVio.WinBase.TextBoxDate date;
        GaldaVio.WinBase.CheckBox isRelay;
        GaldaVio.WinBase.TextBoxText seriesName;
        GaldaVio.WinBase.TextBoxText eventSecondTitle;
        GaldaVio.WinBase.TextBoxText combinedEventSecondTitle;
        GaldaVio.WinBase.TextBoxText eventTitleShortForCombinedResults;

        public ModifyEventBasicDetailsView(SiTiming application, WinBase.View parentView, ModifyEventType modifyEventType)
            : base(application, parentView, modifyEventType)
        {
        }

        protected override void DelayedBuild()
        {
            // Edits the event's CombinedEventOrder, so this box is built only in the
            // event-in-combined-event mode.
            if (modifyEventType == ModifyEventType.EventInCombinedEvent)
            {
                this.combinedEventOrder = new WinBase.TextBoxInteger(this);
                this.combinedEventOrder.Label = "Event Number";
            }

            name = new WinBase.TextBoxText(this);
            name.Label = "Name";
            name.Length = 50;

            // A combined event edit shows only the name. Both event modes add date, relay flag,
            // series name and a second title, and the event-in-combined-event mode adds two more
            // title boxes.
            if (modifyEventType != ModifyEventType.CombinedEvent)
            {
                date = new GaldaVio.WinBase.TextBoxDate(this);
                date.Label = "Date";

                isRelay = new WinBase.CheckBox(this);
                isRelay.Text = "Relay?";
                // Display only: disabled, so the user cannot change the relay flag here.
                isRelay.Enabled = false;

                seriesName = new WinBase.TextBoxText(this);
                seriesName.Label = "Series Name (if applicable)";
                seriesName.Required = false;
                seriesName.Length = 30;

                eventSecondTitle = new WinBase.TextBoxText(this);
                eventSecondTitle.Required = false;

                if (modifyEventType == ModifyEventType.SingleEvent)
                {
                    eventSecondTitle.Label = "Second Title";
                }
                else
                {
                    eventSecondTitle.Label = "Event Second Title";

                    combinedEventSecondTitle = new WinBase.TextBoxText(this);
                    combinedEventSecondTitle.Label = "Combined Event Second Title";
                    combinedEventSecondTitle.Required = false;

                    eventTitleShortForCombinedResults = new WinBase.TextBoxText(this);
                    eventTitleShortForCombinedResults.Label = "Event Title Short for Combined Results";
                    eventTitleShortForCombinedResults.Required = false;
                }
            }
        }

        public override string GetName()
        {
            return "Basic Details";
        }

        /// <summary>
        /// Loads values from the cache. The name box shows the combined event name in the combined
        /// and single event modes, and the event's own name in the event-in-combined-event mode.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            if (modifyEventType != ModifyEventType.EventInCombinedEvent)
            {
                CombinedEvent combinedEvent = DataTableCacheGet<CombinedEvent>();
                this.name.Value = combinedEvent.Name;
            }

            if (modifyEventType != ModifyEventType.CombinedEvent)
            {
                Event eventObj = DataTableCacheGet<Event>();
                if (this.combinedEventOrder != null)
                {
                    this.combinedEventOrder.Value = eventObj.CombinedEventOrder;
                }
                if (modifyEventType == ModifyEventType.EventInCombinedEvent)
                {
                    this.name.Value = eventObj.Name;
                }
                if (date != null)
                {
                    date.Value = eventObj.Date;
                }
                if (isRelay != null)
                {
                    isRelay.Value = eventObj.IsRelay;
                }
                if (seriesName != null)
                {
                    seriesName.Value = eventObj.SeriesName;
                }
                if (eventSecondTitle != null)
                {
                    eventSecondTitle.Value = eventObj.Config.EventSecondTitle;
                }
                if (combinedEventSecondTitle != null)
                {
                    combinedEventSecondTitle.Value = eventObj.Config.CombinedEventSecondTitle;
                }
                if (eventTitleShortForCombinedResults != null)
                {
                    eventTitleShortForCombinedResults.Value = eventObj.Config.EventTitleShortForCombinedResults;
                }
            }
        }

        /// <summary>
        /// Writes only the name to the combined event and saves it within the caller's transaction.
        /// </summary>
        protected override bool UpdateCombinedEvent(Data.DataTransaction transaction, SiTimingBase.CombinedEvent combinedEvent)
        {
            combinedEvent.Name = name.Value;
            combinedEvent.Save(transaction, false, false);

            return false;
        }

        /// <summary>
        /// Copies each built field onto the event and its Config, then saves in the same
        /// transaction. The order and date boxes must hold values here, because reading Value.Value
        /// on an empty nullable throws.
        /// </summary>
        protected override void UpdateEvent(Data.DataTransaction transaction, SiTimingBase.Event eventObj)
        {
            if (this.combinedEventOrder != null)
            {
                eventObj.CombinedEventOrder = this.combinedEventOrder.Value.Value;
            }
            eventObj.Name = name.Value;
            eventObj.Date = date.Value.Value;

            if (seriesName != null)
            {
                eventObj.SeriesName = seriesName.Value;
            }

            if (eventSecondTitle != null)
            {
                eventObj.Config.EventSecondTitle = eventSecondTitle.Value;
            }
            if (combinedEventSecondTitle != null)
            {
                eventObj.Config.CombinedEventSecondTitle = combinedEventSecondTitle.Value;
            }
            if (eventTitleShortForCombinedResults != null)
            {
                eventObj.Config.EventTitleShortForCombinedResults = eventTitleShortForCombinedResults.Value;
            }

            eventObj.Save(transaction, false, false);
        }

        /// <summary>
        /// Adds a licence check to the base validation: a date later than the active licence expiry
        /// fails. A date one day past expiry is rejected, while the expiry date itself passes. An
        /// empty date skips the check, and so does a combined-event edit, which has no date box.
        /// </summary>
        protected override bool ExtraValidation()
        {
            bool result = base.ExtraValidation();

            if (date != null)
            {
                if (date.Value.HasValue)
                {
                    if (date.Value.Value > Application.Database.ActiveLicence.LicenceDetails.Expiry.Value)
                    {
                        date.ValidationError = "You cannot add an event beyond your licence expiry date.";
                        result = false;
                    }
                }
            }

            return result;
        }
    }
}
