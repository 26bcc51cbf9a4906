/*
 * Holds the logo editing views. ViewLogoView shows, replaces or deletes the single EventLogo
 * selected in the cache, and saving with no image deletes it. AddLogoViewBase offers checkboxes
 * for specific uses and, for combined events, for the split events. It validates those choices and
 * saves one new EventLogo per selected event and use pair. AddLogoView picks the type from a
 * drop-down and refreshes the allowed uses on each change. AddHtmlSkinLogoView fixes the type to
 * HtmlSkin.
 */
using System;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using System.Collections.Generic;
using Image = System.Drawing.Image;

namespace GaldaVio.SiTiming
{
    public class ViewLogoView : ViewLogoViewBase<DataTableCacheGetEventLogo>
    {
        public ViewLogoView(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

        protected override string ImageName
        {
            get
            {
                EventLogo logo = DataTableCacheGet.EventLogo;
                // The name is the type formatted by FormatEnumName plus " Logo", followed by the
                // formatted specific use when one is set.
                string name = CommonFunctions.FormatEnumName(logo.Type.ToString()) + " Logo";
                if (logo.SpecificUse.HasValue)
                    name += " " + CommonFunctions.FormatEnumName(logo.SpecificUse.Value.ToString());
                return name;
            }
        }

        protected override Image GetImage()
        {
            return DataTableCacheGet.EventLogo.Image;
        }

        protected override void SaveImage(DataTransaction transaction, string filename, Image image)
        {
            EventLogo logo = DataTableCacheGet.EventLogo;
            // A null image means removal, so the logo is deleted in the transaction instead of
            // saved.
            if (image == null)
            {
                logo.Delete(transaction);
                return;
            }

            logo.FilenameNoPath = filename;
            logo.Image = image;
            logo.Save(transaction);
        }

        protected override void DataTableCacheDeleted()
        {
            // Tells the cache that the logo it holds has been deleted.
            DataTableCacheGet.EventLogoDeleted();
        }
    }

    public abstract class AddLogoViewBase : AddModifyLogoViewBase<DataTableCacheGetEvent>
    {
        private CheckBoxList<EventLogo.LogoSpecificUse?> specificUses;
        private CheckBoxList<Event> events;

        /// <summary>
        /// Null while no type is chosen; RefreshSpecificUses then offers only "General".
        /// </summary>
        protected abstract EventLogo.LogoType? LogoType
        {
            get;
        }

        public AddLogoViewBase(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

        protected override void DelayedBuild()
        {
            specificUses = new CheckBoxList<EventLogo.LogoSpecificUse?>(this, CheckBoxListStyle.Vertical);
            specificUses.Label = "Uses";

            events = new CheckBoxList<Event>(this, CheckBoxListStyle.SelectAllExpanded);
            events.Label = "Events";

            // Creates this class's controls before calling the base build, and AddLogoView creates
            // its drop-down before this method runs.
            base.DelayedBuild();
        }

        public override string GetName()
        {
            return "Add Logo";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // Rebuilds the use list for the current type, and then all uses are ticked on every
            // open.
            RefreshSpecificUses();
            
            specificUses.SetAllValues(true);

            // The event selector is used only when the combined event is not a single event, and
            // it defaults to the current event alone.
            events.Visible = UseEventsSelector;
            if (UseEventsSelector)
            {
                List<CheckBoxList<Event>.CheckBoxListData> data = new List<CheckBoxList<Event>.CheckBoxListData>();
                foreach (Event splitEvent in DataTableCacheGet.Event.CombinedEvent.Events)
                    data.Add(new CheckBoxList<Event>.CheckBoxListData(splitEvent.Name, splitEvent));
                events.Data = data.ToArray();
                events.Value = new Event[] { DataTableCacheGet.Event };
            }
        }

        protected void RefreshSpecificUses()
        {
            Event @event = DataTableCacheGet.Event;
            List<CheckBoxList<EventLogo.LogoSpecificUse?>.CheckBoxListData> data = new List<CheckBoxList<EventLogo.LogoSpecificUse?>.CheckBoxListData>();
            // "General" carries null data, standing for a logo with no specific use; it is offered
            // for every type.
            data.Add(new CheckBoxList<EventLogo.LogoSpecificUse?>.CheckBoxListData("General", null));
            foreach (EventLogo.LogoSpecificUse lsu in Enum.GetValues(typeof(EventLogo.LogoSpecificUse)))
                if (LogoType.HasValue && EventLogo.SpecificUseAllowed(@event.CombinedEvent, LogoType.Value, lsu))
                    data.Add(new CheckBoxList<EventLogo.LogoSpecificUse?>.CheckBoxListData(lsu));

            // Earlier ticks are kept only for uses still in the new list. For example, if General
            // and one use were ticked and the new type no longer allows that use, only General
            // stays ticked.
            EventLogo.LogoSpecificUse?[] originalValue = specificUses.Value;
            specificUses.Data = data.ToArray();
            List<EventLogo.LogoSpecificUse?> valueToUse = new List<EventLogo.LogoSpecificUse?>();
            foreach (CheckBoxList<EventLogo.LogoSpecificUse?>.CheckBoxListData checkbox in data)
            {
                bool found = false;
                foreach (EventLogo.LogoSpecificUse? value in originalValue)
                    if (value == checkbox.Data)
                    {
                        found = true;
                        break;
                    }
                if (found)
                    valueToUse.Add(checkbox.Data);
            }
            specificUses.Value = valueToUse.ToArray();
        }

        private bool UseEventsSelector
        {
            get
            {
                return !DataTableCacheGet.Event.CombinedEvent.IsSingleEvent;
            }
        }

        protected Event[] EventsToSaveTo
        {
            get
            {
                // For a single event the hidden selector is ignored and only the current event is
                // used.
                if (!UseEventsSelector)
                    return new Event[] { DataTableCacheGet.Event };

                return events.Value;
            }
        }

        protected override bool ExtraValidation()
        {
            bool success = base.ExtraValidation();
            if (UseEventsSelector && events.Value.Length == 0)
            {
                events.ValidationError = "Please select at least one event.";
                success = false;
            }
            if (specificUses.Value.Length == 0)
            {
                specificUses.ValidationError = "Please select at least on use.";
                success = false;
            }
            // The duplicate check runs only for types where LogoTypeMultipleAllowed is false.
            if (LogoType != null)
            {
                if (!EventLogo.LogoTypeMultipleAllowed(LogoType.Value))
                {
                    bool currentExists = false;
                    // Every event and use pair is looked up, so 2 events and 2 uses make 4
                    // lookups, and any existing logo fails the whole validation.
                    foreach (Event @event in EventsToSaveTo)
                        foreach (EventLogo.LogoSpecificUse? use in specificUses.Value)
                            if (EventLogo.GetLogo(@event, LogoType.Value, use) != null)
                                currentExists = true;
                    if (currentExists)
                    {
                        specificUses.ValidationError = "The selections you have made would cause at least one duplicate logo.";
                        success = false;
                    }
                }
            }
            return success;
        }

        protected override void SaveImage(DataTransaction transaction, string filename, Image image)
        {
            // Creates one logo per pair with the same file name and image. For example, 2 events
            // and 3 uses save 6 logos.
            foreach (Event @event in EventsToSaveTo)
                foreach (EventLogo.LogoSpecificUse? use in specificUses.Value)
                {
                    EventLogo logo = new EventLogo(@event, LogoType.Value, use);
                    logo.FilenameNoPath = filename;
                    logo.Image = image;
                    logo.Save(transaction);
                }
        }
    }

    public class AddLogoView : AddLogoViewBase
    {
        private DropDownList<EventLogo.LogoType> logoType;

        public AddLogoView(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

        protected override void DelayedBuild()
        {
            logoType = new DropDownList<EventLogo.LogoType>(this);
            logoType.Label = "Logo Type";
            // The blank option means no type is selected at first, so LogoType returns null until
            // the user chooses one.
            logoType.BlankMode = DropDownListBlankMode.AddBlankOption;
            logoType.ChangeDelegate = ChangeLogoType;
            List<EventLogo.LogoType> data = new List<EventLogo.LogoType>();
            // Only types for which LogoTypeMultipleAllowed is false are offered.
            foreach (EventLogo.LogoType type in Enum.GetValues(typeof(EventLogo.LogoType)))
                if (!EventLogo.LogoTypeMultipleAllowed(type))
                    data.Add(type);
            logoType.SetDataDirect(data.ToArray());

            base.DelayedBuild();
        }

        private void ChangeLogoType()
        {
            // The allowed uses depend on the type, so they are rebuilt while the matching ticks
            // are kept.
            RefreshSpecificUses();
        }

        protected override EventLogo.LogoType? LogoType
        {
            get
            {
                if (!logoType.ValueSelected)
                    return null;
                return logoType.Value;
            }
        }
    }

    /// <summary>
    /// The type is fixed to HtmlSkin, so its uses are offered as soon as the view opens.
    /// </summary>
    public class AddHtmlSkinLogoView : AddLogoViewBase
    {
        public AddHtmlSkinLogoView(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

        protected override EventLogo.LogoType? LogoType
        {
            get
            {
                return EventLogo.LogoType.HtmlSkin;
            }
        }
    }
}
