using System;
using System.Collections.Generic;
using GaldaVio.Constants;
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.MembershipTypeConfig;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Find Membership details among the entries of the other events of the series
    /// </summary>
    public class MembershipCheckSeriesView : MembershipCheckViewBase
    {
        private ModifyEntryView modifySingleEventView;
        private ModifyCombinedEventEntryView modifyCombinedEventView;
        private DropDownList<MembershipTypeConfig> membershipType;

        /// <summary>
        /// The series events that the details are looked up in, one set of found details each;
        /// fixed when the view opens, as the base builds its columns from their number.
        /// </summary>
        private Event[] seriesEvents = new Event[0];

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="application">SI Timing application object</param>
        /// <param name="parentView">View to return to when closing this one</param>
        /// <param name="combinedEventVersion">Used in a combined event</param>
        public MembershipCheckSeriesView(SiTiming application, View parentView, bool combinedEventVersion) : base(application, parentView, combinedEventVersion)
        {
            // Only the editing view matching the event version is created, as in the archive check.
            if (combinedEventVersion)
            {
                modifyCombinedEventView = new ModifyCombinedEventEntryView(application, this);
            }
            else
            {
                modifySingleEventView = new ModifyEntryView(application, this);
            }
        }

        protected override void DelayedBuild()
        {
            membershipType = new DropDownList<MembershipTypeConfig>(this);
            membershipType.Label = "Membership Type";
            membershipType.ChangeDelegate = ChangeMembershipType;

            base.DelayedBuild();
        }

        public override string GetName()
        {
            return "Membership Check Series";
        }

        protected override bool CanShowView()
        {
            var ret = base.CanShowView();

            var evt = DataTableCacheGet.Event;
            // Independent / combined event version, as the archive check
            if (combinedEventVersion != !(evt.MaximumCoursesPerEntryToUse == 1))
            {
                ret = false;
            }

            // Needs competitor names
            if (!evt.CombinedEvent.NameStyleType.UseCompetitorNames)
            {
                ret = false;
            }

            // Needs a membership type and another event in the series to look in
            if (evt.CombinedEvent.MembershipTypes.Length == 0 || OtherSeriesEvents(evt).Length == 0)
            {
                ret = false;
            }

            return ret;
        }

        protected override void OpenViewShowData()
        {
            seriesEvents = OtherSeriesEvents(DataTableCacheGet.Event);

            var data = new List<DropDownList<MembershipTypeConfig>.DropDownListData>();
            foreach (var thisMembershipType in DataTableCacheGet.Event.CombinedEvent.MembershipTypes)
            {
                data.Add(new DropDownList<MembershipTypeConfig>.DropDownListData(thisMembershipType.Name, thisMembershipType));
            }

            // A single membership type is chosen without user action, as in the archive check.
            membershipType.Visible = data.Count != 1;
            membershipType.BlankMode = data.Count == 1 ? DropDownListBlankMode.PickFirstOnClear : DropDownListBlankMode.AddBlankOption;
            membershipType.Data = data.ToArray();

            base.OpenViewShowData();
        }

        /// <summary>
        /// The events of the series held in other combined events; those of this combined event
        /// share its entries, so there is nothing to compare there.
        /// </summary>
        private static Event[] OtherSeriesEvents(Event eventObj)
        {
            if (string.IsNullOrEmpty(eventObj.SeriesName))
            {
                return new Event[0];
            }
            return Array.FindAll(CombinedEvent.GetSeries(eventObj), seriesEvent => seriesEvent.CombinedEvent != eventObj.CombinedEvent);
        }

        protected override MembershipTypeConfig MembershipType
        {
            get
            {
                if (!membershipType.ValueSelected)
                {
                    return null;
                }
                return membershipType.Value;
            }
        }

        protected override int NumberOfFoundDetails => seriesEvents.Length;

        protected override string FoundDetailsTitle(int detailsPtr)
        {
            return seriesEvents[detailsPtr].Name;
        }

        /// <summary>
        /// Every class is checked.
        /// </summary>
        protected override bool IncludeClass(Class classObj)
        {
            return true;
        }

        protected override bool IncludeEntry(EntryEvent entry)
        {
            return true;
        }

        /// <summary>
        /// Membership numbers are stored by membership type name, so this event's type finds the
        /// numbers of the same type in the other event.
        /// </summary>
        protected override MembershipCheckDetailsBase FindDetailsByNumber(int detailsPtr, string membershipNumber)
        {
            var competitors = Competitor.GetByMembershipNumber(seriesEvents[detailsPtr].CombinedEvent, MembershipType, membershipNumber);

            // Only the first competitor is used when several share a membership number.
            if (0 < competitors.Length)
            {
                return new MembershipCheckDetailsCompetitor(MembershipType, competitors[0]);
            }

            return null;
        }

        protected override MembershipCheckDetailsBase[] FindDetailsByName(int detailsPtr, ForenameSurname name)
        {
            var ret = new List<MembershipCheckDetailsBase>();

            foreach (var competitor in Entry.GetByCompetitorNameExact(seriesEvents[detailsPtr].CombinedEvent, name))
            {
                ret.Add(new MembershipCheckDetailsCompetitor(MembershipType, competitor));
            }

            return ret.ToArray();
        }

        protected override MembershipCheckDetailsBase[] FindDetailsByGenderDateOfBirth(int detailsPtr, Gender gender, Date dateOfBirth)
        {
            var ret = new List<MembershipCheckDetailsBase>();

            foreach (var entry in Entry.GetAllEntriesOnCombinedEvent(seriesEvents[detailsPtr].CombinedEvent))
            {
                foreach (var competitor in entry.Competitors)
                {
                    if (competitor.Gender == gender && competitor.DateOfBirth == dateOfBirth)
                    {
                        ret.Add(new MembershipCheckDetailsCompetitor(MembershipType, competitor));
                    }
                }
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Totals by the number of other series events the competitor was found in.
        /// </summary>
        protected override string TotallingLegend(MembershipCheckDetails details)
        {
            var found = 0;
            foreach (var foundDetails in details.FoundDetails)
            {
                if (foundDetails != null)
                {
                    found++;
                }
            }
            return "Found in " + found + " of " + seriesEvents.Length + " Series Events";
        }

        /// <summary>
        /// Open the entry that the competitor with the given membership details has in this event
        /// </summary>
        protected override void DrillDown(MembershipCheckDetails details)
        {
            if (modifyCombinedEventView != null)
            {
                new DataTableCacheSetEntry<DataTableCacheGetEvent>(this, details.Competitor.Entry);
                Application.OpenView(modifyCombinedEventView);
            }
            else
            {
                DataTableCacheSetEntryAndEntryEvent<DataTableCacheGetEvent>.SetEntryAndEntryEvent(this, details.EntryThisEvent);
                Application.OpenView(modifySingleEventView);
            }
        }
    }
}
