using System;
using System.Collections.Generic;
using GaldaVio.Constants;
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.MembershipTypeConfig;
// ReSharper disable GrammarMistakeInComment

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Find Membership details in Membership check archive
    /// </summary>
    public class MembershipCheckArchiveView : MembershipCheckViewBase
    {
        private const string UnknownMembershipLevel = "?";

        private ModifyEntryView modifySingleEventView;
        private ModifyCombinedEventEntryView modifyCombinedEventView;
        private DropDownList<MembershipTypeConfig> membershipType;
        private CheckBoxList<Class> classes;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="application">SI Timing application object</param>
        /// <param name="parentView">View to return to when closing this one</param>
        /// <param name="combinedEventVersion">Used in a combined event</param>
        public MembershipCheckArchiveView(SiTiming application, View parentView, bool combinedEventVersion) : base(application, parentView, combinedEventVersion)
        {
            // Only the editing view matching the event version is created; DrillDown picks the
            // branch by which of the two is not null.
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

            // Class filtering is offered only for single-course events.
            if (!combinedEventVersion)
            {
                classes = new CheckBoxList<Class>(this, CheckBoxListStyle.SelectAllCollapsed);
                classes.Label = "Classes";
                // Changing the class selection refreshes the totals straight away.
                classes.ClearAllValues = true;
                classes.ChangeDelegate = ChangeClass;
            }

            // Controls created here are added before the base view builds its own, which decides
            // their order on screen.
            base.DelayedBuild();
        }

        public override string GetName()
        {
            return "Membership Check Archive";
        }

        protected override bool CanShowView()
        {
            var ret = base.CanShowView();

            // Check view version is applicable to this event, independent / combined event
            var evt = DataTableCacheGet.Event;
            // The view is shown only when its version matches the event: the combined version
            // needs more than one course per entry, the single-event version needs exactly one.
            if (combinedEventVersion != !(evt.MaximumCoursesPerEntryToUse == 1))
            {
                ret = false;
            }

            // Needs competitor names
            if (!evt.CombinedEvent.NameStyleType.UseCompetitorNames)
            {
                ret = false;
            }

            // Must have membership types both configured in the event and the card archive, at least one in common
            if (MembershipTypesInEventAndArchive.Length == 0)
            {
                ret = false;
            }

            return ret;
        }

        protected override void OpenViewShowData()
        {
            var data = new List<DropDownList<MembershipTypeConfig>.DropDownListData>();
            foreach (var thisMembershipType in MembershipTypesInEventAndArchive)
            {
                data.Add(new DropDownList<MembershipTypeConfig>.DropDownListData(thisMembershipType.Name, thisMembershipType));
            }

            // With exactly one common membership type the drop-down is hidden and has no blank
            // entry, so that single type is selected without user action; otherwise a blank is
            // offered and nothing is selected until the user picks one.
            membershipType.Visible = data.Count != 1;
            membershipType.BlankMode = data.Count == 1 ? DropDownListBlankMode.PickFirstOnClear : DropDownListBlankMode.AddBlankOption;
            membershipType.Data = data.ToArray();

            // Classes are filled after the base view has shown its data, so the class list
            // reflects the current event.
            base.OpenViewShowData();

            if (classes != null)
            {
                classes.SetDataDirect(SiTimingBase.Class.GetClassesForEvent(DataTableCacheGet.Event));
            }
        }

        /// <summary>
        /// Get membership types in the event and archive, at least one in common
        /// </summary>
        private MembershipTypeConfig[] MembershipTypesInEventAndArchive
        {
            get
            {
                var membershipTypesInArchive = DataTableCacheGet.Singleton.CardArchiveMembershipTypesAll;
                var membershipTypesInBoth = new List<MembershipTypeConfig>();
                foreach (var membershipType in DataTableCacheGet.Event.CombinedEvent.MembershipTypes)
                {
                    // Types are matched by name, so an event type counts as being in the archive
                    // whenever any archive type has the same name; the event's own configuration
                    // object is the one kept.
                    if (Array.Exists(membershipTypesInArchive, findMembershipType => findMembershipType.Name == membershipType.Name))
                    {
                        membershipTypesInBoth.Add(membershipType);
                    }
                }

                return membershipTypesInBoth.ToArray();
            }
        }

        protected override MembershipTypeConfig MembershipType
        {
            get
            {
                if (!membershipType.ValueSelected)
                {
                    // With nothing selected the lookups below are passed a null membership type.
                    return null;
                }
                return membershipType.Value;
            }
        }

        /// <summary>
        /// The archive is the only source of found details, so every detail pointer passed in is 0.
        /// </summary>
        protected override int NumberOfFoundDetails => 1;

        protected override string FoundDetailsTitle(int detailsPtr)
        {
            return "Archive";
        }

        /// <summary>
        /// Class selection changed, needs refreshing
        /// </summary>
        private void ChangeClass()
        {
            Refresh();
        }

        /// <summary>
        /// Is an class to be included in the checking?
        /// </summary>
        /// <param name="classObj">Class</param>
        /// <returns>If include competitors in this class</returns>
        protected override bool IncludeClass(Class classObj)
        {
            // The class list is built only for the single-event version, so this relies on the
            // base view calling it only when classes exist.
            return Array.Find(classes.Value, findClass => findClass == classObj) != null;
        }

        /// <summary>
        /// Is an entry to be included in the checking?
        /// </summary>
        /// <param name="entry">entry</param>
        /// <returns>If include competitors entered in this entry</returns>
        protected override bool IncludeEntry(EntryEvent entry)
        {
            // Every entry is included; filtering here is by class only.
            return true;
        }

        /// <summary>
        /// Find details in the archive, based upon a membership number lookup
        /// </summary>
        /// <param name="detailsPtr">Pointer to which set of details to use (not used)</param>
        /// <param name="membershipNumber">Membership Number from competitor</param>
        /// <returns>Membership details, if found</returns>
        protected override MembershipCheckDetailsBase FindDetailsByNumber(int detailsPtr, string membershipNumber)
        {
            MembershipCheckDetailsBase ret = null;

            var archives = CardArchive.FindByMembershipNumber(Application.Database, MembershipType, membershipNumber);

            // Only the first record is used when several archive records share a membership
            // number.
            if (0 < archives.Length)
            {
                ret = new MembershipCheckDetailsArchive(MembershipType, archives[0]);
            }

            return ret;
        }

        /// <summary>
        /// Find details in the archive, based upon a name lookup
        /// </summary>
        /// <param name="detailsPtr">Pointer to which set of details to use (not used)</param>
        /// <param name="name">Name from competitor</param>
        /// <returns>Membership details, if found</returns>
        protected override MembershipCheckDetailsBase[] FindDetailsByName(int detailsPtr, ForenameSurname name)
        {
            var ret = new List<MembershipCheckDetailsBase>();

            var archives = CardArchive.FindByNameExact(Application.Database, name, MembershipType);

            // Exact name matches are sorted by name so several archive records for the same name
            // show in a stable order.
            Array.Sort(archives, new CardArchive.CardArchiveSorter(CardArchive.SortOrder.Name));

            foreach (var archive in archives)
            {
                ret.Add(new MembershipCheckDetailsArchive(MembershipType, archive));
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Find details in the archive, based upon a date of birth lookup
        /// </summary>
        /// <param name="detailsPtr">Pointer to which set of details to use (not used)</param>
        /// <param name="gender">Gender from competitor</param>
        /// <param name="dateOfBirth">Date of birth from competitor</param>
        /// <returns>Membership details, as many as match</returns>
        protected override MembershipCheckDetailsBase[] FindDetailsByGenderDateOfBirth(int detailsPtr, Gender gender, Date dateOfBirth)
        {
            var ret = new List<MembershipCheckDetailsBase>();

            foreach (var archive in CardArchive.FindByGenderDateOfBirth(Application.Database, gender, dateOfBirth, MembershipType))
            {
                ret.Add(new MembershipCheckDetailsArchive(MembershipType, archive));
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Find legend text for the memberships membership detail totals
        /// </summary>
        /// <param name="details">The specific details</param>
        /// <returns>Legend text</returns>
        protected override string TotallingLegend(MembershipCheckDetails details)
        {
            // Membership types without levels are totalled as members or non-members, split by
            // senior or junior; types with levels are totalled by the level found in the archive.
            if (details.MembershipType.Levels == null)
            {
                // Only one set of found details exists for this view, so index 0 is always the
                // archive match, null when nobody was found.
                if (details.FoundDetails[0] == null)
                {
                    return SeniorOrJunior(details) + "Non-Members";
                }
                return SeniorOrJunior(details) + "Members";
            }

            // Entrants not found in the archive and archive records with an empty level are both
            // totalled under the same unknown level.
            if (details.FoundDetails[0] == null)
            {
                return "\"" + UnknownMembershipLevel + "\"";
            }
            if (!string.IsNullOrEmpty(details.FoundDetails[0].MembershipLevel))
            {
                return "\"" + details.FoundDetails[0].MembershipLevel + "\"";
            }
            return "\"" + UnknownMembershipLevel + "\"";
        }

        /// <summary>
        /// Does the competitors category imply that the competitors is senior or junior?
        /// </summary>
        /// <param name="details">Competitor details</param>
        /// <returns>If junior "Junior ", if senior "Senior ", otherwise ""</returns>
        private string SeniorOrJunior(MembershipCheckDetails details)
        {
            if (details.Competitor.Entry.CombinedEvent.CategoryType == null)
            {
                return string.Empty;
            }

            // A missing or invalid category gives an "Unkown " prefix rather than an empty one, so
            // these entrants are totalled apart from events with no category type.
            if (string.IsNullOrEmpty(details.Competitor.Entry.Category) ||
                !details.Competitor.Entry.CombinedEvent.CategoryType.ValidCategory(details.Competitor.Entry.Category))
            {
                return "Unkown ";
            }

            var gotGenderAndDateOfBirthOfEntrantCategory = details.Competitor.Entry.CombinedEvent.CategoryType.GetGenderDateOfBirthCalculatedFromCategory(DataTableCacheGet.Event.CombinedEvent.DateForAge, details.Competitor.Entry.Category);

            // Only categories of the same gender as the entrant's, that are strict gender open-age
            // categories and that yield a date of birth are used for comparison; the first one
            // found decides the result.
            foreach (var category in details.Competitor.Entry.CombinedEvent.CategoryType.ValidCategories)
            {
                var gotGenderAndDateOfBirthOfComparisonCategory = details.Competitor.Entry.CombinedEvent.CategoryType.GetGenderDateOfBirthCalculatedFromCategory(DataTableCacheGet.Event.CombinedEvent.DateForAge, category);
                if (!CategoryResultsCategories.GendersMatch(gotGenderAndDateOfBirthOfComparisonCategory, gotGenderAndDateOfBirthOfEntrantCategory))
                {
                    continue;
                }
                if (string.IsNullOrEmpty(details.Competitor.Entry.CombinedEvent.CategoryType.StrictGenderOpenAgeCategory(category)))
                {
                    continue;
                }
                // A category giving no date of birth cannot be compared by age, so it is skipped;
                // if none qualifies the legend gets no senior or junior prefix.
                if (gotGenderAndDateOfBirthOfEntrantCategory.DateOfBirth == null || gotGenderAndDateOfBirthOfComparisonCategory.DateOfBirth == null)
                {
                    continue;
                }
                // A later date of birth means younger, so an entrant whose category implies a
                // later birth date than the first matching strict open-age category counts as
                // junior.
                return gotGenderAndDateOfBirthOfEntrantCategory.DateOfBirth > gotGenderAndDateOfBirthOfComparisonCategory.DateOfBirth ? "Junior " : "Senior ";
            }
            return string.Empty;
        }

        /// <summary>
        /// Open the entry that the competitor with the given membership details has just finished
        /// </summary>
        /// <param name="details">Competitor membership details</param>
        protected override void DrillDown(MembershipCheckDetails details)
        {
            if (modifyCombinedEventView != null)
            {
                // A combined event entry is edited as a whole, so only the entry is set; a single
                // event also needs the entry event this competitor finished.
                new DataTableCacheSetEntry<DataTableCacheGetEvent>(this, details.Competitor.Entry);
                Application.OpenView(modifyCombinedEventView);
            }
            else
            {
                DataTableCacheSetEntryAndEntryEvent<DataTableCacheGetEvent>.SetEntryAndEntryEvent(this, details.EntryThisEvent);
                Application.OpenView(modifySingleEventView);
            }
        }

        /// <summary>
        /// Details for the competitor from the archive
        /// </summary>
        private class MembershipCheckDetailsArchive : MembershipCheckDetailsBase
        {
            /// <summary>
            /// Archive
            /// </summary>
            private readonly CardArchive archive;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="membershipType">Membership type</param>
            /// <param name="archive">Archive</param>
            public MembershipCheckDetailsArchive(MembershipTypeConfig membershipType, CardArchive archive) : base(membershipType)
            {
                this.archive = archive;
            }

            /// <summary>
            /// Guid identifying the Archive
            /// </summary>
            public override Guid ID => archive.ID;

            /// <summary>
            /// Membership Number
            /// </summary>
            public override string MembershipNumber => archive.GetMembershipNumber(MembershipType);

            /// <summary>
            /// Forename and Surname
            /// </summary>
            public override ForenameSurname Name => archive.ForenameSurname;

            /// <summary>
            /// Club
            /// </summary>
            public override string Club => archive.GetClub(MembershipType);

            /// <summary>
            /// Country
            /// </summary>
            public override string Country => archive.Country;

            /// <summary>
            /// Gender
            /// </summary>
            public override Gender? Gender => archive.Gender;

            /// <summary>
            /// Date of birth
            /// </summary>
            public override Date? DateOfBirth => archive.DateOfBirth;
        }
    }
}
