/*
 * Pairs an SI card with the split it punched, or with null, as the row item of the live event
 * monitoring lists built by ControlVisitsControlMaster and OutstandingAndDueNext. The nested
 * Columns class declares thirteen columns for those lists. ColumnTitle and ColumnApplies turn a
 * column number into its header text and into whether that column is shown for the event's
 * settings. Both test the columns in the same order and fall back to an empty title or false for a
 * number that matches none.
 */
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public class LiveEventMonitoringParticipantVisit
    {
        /// <summary>
        /// split is null when OutstandingAndDueNext finds no punched course control for the card;
        /// ControlVisitsControlMaster always passes one.
        /// </summary>
        public LiveEventMonitoringParticipantVisit(SiCard siCard, StoredSplit? split)
        {
            this.SiCard = siCard;
            this.Split = split;
        }

        public SiCard SiCard { get; private set; }

        public StoredSplit? Split { get; private set; }

        /// <summary>
        /// Each Column is created against this.columns in constructor order, and callers identify
        /// it by its Number; a new column needs a branch in both ColumnTitle and ColumnApplies, or
        /// it gets an empty title and is never shown.
        /// </summary>
        public class Columns : ColumnsBase
        {
            public Columns() : base(false)
            {
                this.Name = new Column(this.columns);
                this.SiCard = new Column(this.columns);
                this.CompetitorName = new Column(this.columns);
                this.BibNumber = new Column(this.columns);
                this.Club = new Column(this.columns);
                this.Country = new Column(this.columns);
                this.Category = new Column(this.columns);
                this.CourseClass = new Column(this.columns);
                this.LastLocation = new Column(this.columns);
                this.TimeOfDay = new Column(this.columns);
                this.EtaLower = new Column(this.columns);
                this.EtaUpper = new Column(this.columns);
                this.Notes = new Column(this.columns);
            }

            public Column Name { get; private set; }
            public Column SiCard { get; private set; }
            public Column CompetitorName { get; private set; }
            public Column BibNumber { get; private set; }
            public Column Club { get; private set; }
            public Column Country { get; private set; }
            public Column Category { get; private set; }
            public Column CourseClass { get; private set; }
            public Column LastLocation { get; private set; }
            public Column TimeOfDay { get; private set; }
            public Column EtaLower { get; private set; }
            public Column EtaUpper { get; private set; }
            public Column Notes { get; private set; }
        }

        /// <summary>
        /// ETAs are shown only while isStopped is false and at least one course has ETAs; an empty
        /// course array gives false.
        /// </summary>
        public static bool ShowEtas(Course[] allCourses, bool isStopped)
        {
            if (!isStopped)
            {
                foreach (var course in allCourses)
                {
                    if (course.GotETAs)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static string ColumnTitle(Event eventObj, Columns columns, int columnNo)
        {
            if (columnNo == columns.Name.Number)
            {
                return "Name";
            }
            else if (columnNo == columns.SiCard.Number)
            {
                return "SI-Card";
            }
            else if (columnNo == columns.CompetitorName.Number)
            {
                return "Competitor";
            }
            else if (columnNo == columns.BibNumber.Number)
            {
                return SiCard.BibNumberTypeLabel(eventObj, false);
            }
            else if (columnNo == columns.Club.Number)
            {
                // Club and category headers use the event's configured type labels and are empty
                // when none is set, and ColumnApplies hides those same columns in that case.
                return eventObj.CombinedEvent.ClubType != null ? eventObj.CombinedEvent.ClubType.Label : string.Empty;
            }
            else if (columnNo == columns.Country.Number)
            {
                return "Country";
            }
            else if (columnNo == columns.Category.Number)
            {
                return eventObj.CombinedEvent.CategoryType != null ? eventObj.CombinedEvent.CategoryType.Label : string.Empty;
            }
            else if (columnNo == columns.CourseClass.Number)
            {
                return "Course/Class";
            }
            else if (columnNo == columns.LastLocation.Number)
            {
                return "Last Location";
            }
            else if (columnNo == columns.TimeOfDay.Number)
            {
                return "Time of Day";
            }
            else if (columnNo == columns.EtaLower.Number)
            {
                return "ETA Lower";
            }
            else if (columnNo == columns.EtaUpper.Number)
            {
                return "ETA Upper";
            }
            else if (columnNo == columns.Notes.Number)
            {
                return "Notes";
            }

            return string.Empty;
        }

        /// <summary>
        /// Name, SI-Card, Time of Day and Notes always apply; allClasses matters only for
        /// Course/Class, shown when there is more than one class, and allCourses only for the two
        /// ETA columns.
        /// </summary>
        public static bool ColumnApplies(Event eventObj, Course[] allCourses, Class[] allClasses,
                                         bool isStopped, Columns columns, int columnNo)
        {
            if (columnNo == columns.Name.Number)
            {
                return true;
            }
            else if (columnNo == columns.SiCard.Number)
            {
                return true;
            }
            else if (columnNo == columns.CompetitorName.Number)
            {
                // The competitor column needs cards allocated to specific competitors, a name
                // style that uses competitor names and a maximum above one competitor, so a
                // single-competitor event hides it.
                return eventObj.CombinedEvent.CardAllocation.SpecificCompetitor && eventObj.CombinedEvent.NameStyleType.UseCompetitorNames && eventObj.CombinedEvent.MaxNumberCompetitors > 1;
            }
            else if (columnNo == columns.BibNumber.Number)
            {
                // Unlike ShowBibNumberColumn in LapSectionHelper, the bib column here depends only
                // on BibNumberApplies, called with false.
                return eventObj.BibNumberApplies(false);
            }
            else if (columnNo == columns.Club.Number)
            {
                return eventObj.CombinedEvent.ClubType != null;
            }
            else if (columnNo == columns.Country.Number)
            {
                return eventObj.CombinedEvent.UseCountry;
            }
            else if (columnNo == columns.Category.Number)
            {
                return eventObj.CombinedEvent.CategoryType != null;
            }
            else if (columnNo == columns.CourseClass.Number)
            {
                return allClasses.Length > 1;
            }
            else if (columnNo == columns.LastLocation.Number)
            {
                // Last Location is dropped once isStopped is true, like the ETA columns.
                return !isStopped;
            }
            else if (columnNo == columns.TimeOfDay.Number)
            {
                return true;
            }
            else if (columnNo == columns.EtaLower.Number)
            {
                return ShowEtas(allCourses, isStopped);
            }
            else if (columnNo == columns.EtaUpper.Number)
            {
                return ShowEtas(allCourses, isStopped);
            }
            else if (columnNo == columns.Notes.Number)
            {
                return true;
            }

            return false;
        }
    }
}
