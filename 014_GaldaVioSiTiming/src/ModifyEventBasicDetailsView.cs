/*
 * Editing screens for an event's settings: basic details for a combined event, for a single event,
 * and for an event inside a combined event, plus download and splits options. Each view creates
 * its input controls in DelayedBuild, fills them from the cached event or combined event in
 * OpenViewShowData, and writes them back inside a DataTransaction in Save. The three event
 * basic-details views share one base that owns the common fields, the licence-expiry date check
 * and the shared write-back in UpdateEvent; each subclass adds its own fields and decides which
 * name the shared name box holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GaldaVio.Constants;
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;
using EventConfigHireCardOrganisation = GaldaVio.SiTimingBase.EventConfig.EventConfigHireCardOrganisation;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Edits only the name of a combined event, taken from the cached combined event.
    /// </summary>
    public class ModifyCombinedEventBasicDetailsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCombinedEvent>, ISaveView
    {
        TextBoxText name;

        public ModifyCombinedEventBasicDetailsView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            name = new TextBoxText(this) { Label = "Name", Length = 50 };
        }

        public override string GetName()
        {
            return "Basic Details";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            name.Value = DataTableCacheGet.CombinedEvent.Name;
        }

        public void Save()
        {
            // All changes and the Save call run inside one transaction delegate, so the name is
            // only written through that transaction.
            RunTransactionShowErrorOrClose(delegate(DataTransaction transaction)
            {
                CombinedEvent combinedEvent = DataTableCacheGet.CombinedEvent;

                combinedEvent.Name = name.Value;

                combinedEvent.Save(transaction);
            });
        }
    }

    /// <summary>
    /// Shared base for the event basic-details views. The name box is protected and is not filled
    /// here, because each subclass chooses which name to show in it, while UpdateEvent always
    /// writes it to the event's own Name.
    /// </summary>
    public class ModifyEventBasicDetailsViewBase : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        protected TextBoxText name;
        TextBoxDate date;
        CheckBox isRelay;
        TextBoxText seriesName;
        protected TextBoxText eventSecondTitle;

        public ModifyEventBasicDetailsViewBase(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            name = new TextBoxText(this) { Label = "Name", Length = 50 };
            date = new TextBoxDate(this) { Label = "Date" };
            // Disabled and shown only: OpenViewShowData loads it, but UpdateEvent never reads it,
            // so the relay flag cannot be changed here.
            isRelay = new CheckBox(this) { Text = "Relay?", Enabled = false };
            seriesName = new TextBoxText(this) { Label = "Series Name (if applicable)", Required = false, Length = 30 };
            // No label is set here, because the subclasses label it differently after calling this
            // base build.
            eventSecondTitle = new TextBoxText(this) { Required = false };
        }

        public override string GetName()
        {
            return "Basic Details";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            Event devent = DataTableCacheGet.Event;

            date.Value = devent.Date;
            isRelay.Value = devent.IsRelay;
            seriesName.Value = devent.SeriesName;
            eventSecondTitle.Value = devent.Config.EventSecondTitle;
        }

        /// <summary>
        /// Called by subclasses inside their own transaction after they have set their extra
        /// fields, so a single Save call on the event stores everything together. It takes the date
        /// with date.Value.Value, so the date must already hold a value when this runs.
        /// </summary>
        protected void UpdateEvent(DataTransaction transaction)
        {
            Event devent = DataTableCacheGet.Event;

            devent.Name = name.Value;
            devent.Date = date.Value.Value;
            devent.SeriesName = seriesName.Value;
            devent.Config.EventSecondTitle = eventSecondTitle.Value;

            devent.Save(transaction);
        }

        /// <summary>
        /// Rejects an event date later than the active licence's expiry. For example, with an
        /// expiry at the end of one month, a date in the following month sets the error on the date
        /// box and returns false, while a date on the expiry day itself passes because the
        /// comparison is strict.
        /// </summary>
        protected override bool ExtraValidation()
        {
            bool valid = base.ExtraValidation();

            // The null checks let the check be skipped when the control has not been built yet or
            // when the date is empty.
            if (date != null)
            {
                if (date.Value != null)
                {
                    if (date.Value.Value > Application.Database.ActiveLicence.LicenceDetails.Expiry.Value)
                    {
                        date.ValidationError = "You cannot add an event beyond your licence expiry date.";
                        valid = false;
                    }
                }
            }
            return valid;
        }
    }

    /// <summary>
    /// For a standalone event, the name box shows and edits the combined event's name rather than
    /// the event's own name.
    /// </summary>
    public class ModifySingleEventBasicDetailsView : ModifyEventBasicDetailsViewBase, ISaveView
    {
        public ModifySingleEventBasicDetailsView(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();
            eventSecondTitle.Label = "Second Title";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            name.Value = DataTableCacheGet.Event.CombinedEvent.Name;
        }

        public void Save()
        {
            RunTransactionShowError(delegate(DataTransaction transaction)
            {
                Event devent = DataTableCacheGet.Event;

                // The same name is written to the combined event here and to the event through
                // UpdateEvent, so both names match after a save.
                devent.CombinedEvent.Name = name.Value;
                devent.CombinedEvent.Save(transaction);

                UpdateEvent(transaction);
            }, 
            delegate() 
            {
                // Runs after a successful save to return to the event, so views that show its name
                // and date pick up the changes.
                Application.CloseView();
            });
        }
    }

    /// <summary>
    /// For an event that belongs to a combined event: the name box edits the event's own name, and
    /// the event number and combined-results titles can also be edited.
    /// </summary>
    public class ModifyEventInCombinedEventBasicDetailsView : ModifyEventBasicDetailsViewBase, ISaveView
    {
        TextBoxInteger combinedEventOrder;
        TextBoxText combinedEventSecondTitle;
        TextBoxText eventTitleShortForCombinedResults;

        public ModifyEventInCombinedEventBasicDetailsView(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

        protected override void DelayedBuild()
        {
            // Built before calling the base build, so it is created ahead of the shared fields.
            combinedEventOrder = new TextBoxInteger(this) { Label = "Event Number" };

            base.DelayedBuild();

            eventSecondTitle.Label = "Event Second Title";
            combinedEventSecondTitle = new TextBoxText(this) { Label = "Combined Event Second Title", Required = false };
            eventTitleShortForCombinedResults = new TextBoxText(this) { Label = "Event Title Short for Combined Results", Required = false };
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            Event devent = DataTableCacheGet.Event;
            name.Value = devent.Name;
            combinedEventOrder.Value = devent.CombinedEventOrder;
            combinedEventSecondTitle.Value = devent.Config.CombinedEventSecondTitle;
            eventTitleShortForCombinedResults.Value = devent.Config.EventTitleShortForCombinedResults;
        }

        public void Save()
        {
            RunTransactionShowError(delegate(DataTransaction transaction)
            {
                Event devent = DataTableCacheGet.Event;

                // Takes the number with .Value.Value, so the box must hold a value when Save runs.
                // The null second delegate means nothing runs after a successful save.
                devent.CombinedEventOrder = combinedEventOrder.Value.Value;
                devent.Config.CombinedEventSecondTitle = combinedEventSecondTitle.Value;
                devent.Config.EventTitleShortForCombinedResults = eventTitleShortForCombinedResults.Value;

                UpdateEvent(transaction);
            }, null);
        }
    }

    /// <summary>
    /// Edits auto-download matching, splits printing, advertising text, team result sheet card
    /// count and the list of hire-card organisation names. The names are edited as one multi-line
    /// text box and stored as an array of organisation entries.
    /// </summary>
    public class ModifyEventDownloadOptionsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISaveView
    {
        // Choose a separator that probably wont occur in the organisation name.
        // IMHO it is not worth dealing with escaping the separator, but this could be implemented as well.
        private const string HireCardOrganisationListSeparator = "\r\n";

        CheckBox autoDownloadCourseMatch;
        DropDownList<CardMatchMode> autoDownloadCardMatch;
        CheckBoxList<SplitsPrintOptions> splitsPrintOptions;
        TextBoxText splitsAdvertising;
        TextBoxInteger teamResultSheetNumberCards;
        TextBoxText hireCardOrganisationList;

        public ModifyEventDownloadOptionsView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            autoDownloadCourseMatch = new CheckBox(this) { Text = "AutoDownload Course Match?" };
            autoDownloadCardMatch = new DropDownList<CardMatchMode>(this) { Label = "AutoDownload Card Match?" };
            autoDownloadCardMatch.SetDataDirect((CardMatchMode[])Enum.GetValues(typeof(CardMatchMode)));
            splitsPrintOptions = new CheckBoxList<SplitsPrintOptions>(this, CheckBoxListStyle.Horizontal) { Label = "Splits Print Options" };
            splitsAdvertising = new TextBoxText(this) { Length = Int32.MaxValue, Height = 500, Label = "Splits Advertising", Required = false };
            teamResultSheetNumberCards = new TextBoxInteger(this) { Label = "Team Result Sheet Number SI-Cards", Required = false };
            hireCardOrganisationList = new TextBoxText(this) { Label = "Hire Card Organisation Names", Length = Int32.MaxValue, Height = 100, Required = false };
        }

        public override string GetName()
        {
            return "Download Options";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            Event devent = DataTableCacheGet.Event;

            autoDownloadCourseMatch.Value = devent.AutoDownloadCourseMatch;
            autoDownloadCardMatch.Value = devent.AutoDownloadCardMatch;
            List<CheckBoxList<SplitsPrintOptions>.CheckBoxListData> items = new List<CheckBoxList<SplitsPrintOptions>.CheckBoxListData>();
            // Only options that apply to this event are offered, in the standard order, each
            // labelled for this event. The stored flags are then applied to that list.
            foreach (SplitsPrintOptions value in SplitsPrintOptionsConstants.StandardOrder(devent))
            {
                if (SplitsPrintOptionsConstants.Applies(devent, value, null))
                {
                    items.Add(new CheckBoxList<SplitsPrintOptions>.CheckBoxListData(SplitsPrintOptionsConstants.ToString(devent, value), value, false));
                }
            }

            splitsPrintOptions.Data = items.ToArray();
            splitsPrintOptions.ValueFlags = devent.AllSplitsPrintOptions;
            splitsAdvertising.Value = devent.SplitsAdvertising;
            // Shown only with the lazy-punch licence product and lazy punching turned on. The
            // value is still loaded and saved when the box is hidden.
            teamResultSheetNumberCards.Visible = Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.PlusLazyPunch) && devent.LazyPunching;
            teamResultSheetNumberCards.Value = devent.TeamResultSheetNumberCards;

            // When no organisations are stored, the text box is not set.
            if (devent.Config.HireCardOrganisation != null)
            {
                hireCardOrganisationList.Value =
                    CommonFunctions.GenericJoin(
                        HireCardOrganisationListSeparator,
                        devent.Config.HireCardOrganisation,
                        (EventConfigHireCardOrganisation org) => org.Name);
            }
        }

        protected override bool ExtraValidation()
        {
            bool valid = base.ExtraValidation();

            // The chosen card-match mode is checked against the event's other settings, and an
            // impossible choice blocks the save.
            if (!DataTableCacheGet.Event.AutoDownloadCardMatchPossible(autoDownloadCardMatch.Value))
            {
                autoDownloadCardMatch.ValidationError = "This is not possible because of other event settings (Number Competitors, Name Style, Allow Card Re-use).";
                valid = false;
            }
            return valid;
        }

        public void Save()
        {
            RunTransactionShowError(delegate(DataTransaction transaction)
            {
                Event devent = DataTableCacheGet.Event;

                devent.AutoDownloadCourseMatch = autoDownloadCourseMatch.Value;
                devent.AutoDownloadCardMatch = autoDownloadCardMatch.Value;
                devent.AllSplitsPrintOptions = splitsPrintOptions.ValueFlags;
                devent.SplitsAdvertising = splitsAdvertising.Value;
                devent.TeamResultSheetNumberCards = teamResultSheetNumberCards.Value;
                // Empty text clears the list to null rather than storing an empty array.
                if (string.IsNullOrEmpty(hireCardOrganisationList.Value))
                {
                    devent.Config.HireCardOrganisation = null;
                }
                else
                {
                    // Splitting on the characters of the separator breaks on every '\r' and every
                    // '\n' on its own. Empty entries are dropped, so "A\r\nB", "A\nB" and blank
                    // lines all give just "A" and "B".
                    string[] lines = hireCardOrganisationList.Value.Split(HireCardOrganisationListSeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    // Sort this here, because it is more appealing to the user.
                    Array.Sort(lines);
                    List<EventConfigHireCardOrganisation> orgs = new List<EventConfigHireCardOrganisation>();
                    List<string> orgsAdded = new List<string>();
                    foreach (string line in lines)
                    {
                        // Each name is trimmed and then cut to 50 characters before the duplicate
                        // check. For example, " Club " and "Club" both become "Club" and are
                        // stored once.
                        string name = line.Trim();
                        if (name.Length > 50)
                        {
                            name = name.Substring(0, 50);
                        }
                        if (!orgsAdded.Contains(name))
                        {
                            EventConfigHireCardOrganisation org = new EventConfigHireCardOrganisation();
                            org.Name = name;
                            orgs.Add(org);
                            orgsAdded.Add(name);
                        }
                    }
                    devent.Config.HireCardOrganisation = orgs.ToArray();
                }

                devent.Save(transaction);
            }, null);
        }
    }
}
