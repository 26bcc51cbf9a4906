/*
 * Shared fixed values for the timing code: display labels, matching and entry thresholds, default
 * control codes, text sizes and a replication action name.
 */
using System.Drawing;
using System.Xml.Serialization;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public static class SiTimingConstants
    {
        public const string HireCardText = "Hire";
        public const string EntryEventNoClassText = "[Entry]";
        public const int MinimumMatchPercent = 85;
        public const string PunchingStartLegend = "Punching";
        public const string ExtraSplitSequence = "*";
        public const string BlankClubForStartMatrix = "IND";
        public const int DefaultSafetyControlCode = 251;
        public const string DefaultRegistrationControlMasterCode = "REG";
        public const int MaxEntriesWithoutMajorEventLicence = 1500;
        public const int ReportMajorEventLicenceNeededRecentDays = 30;
        public const int FinishLynxFirstClassNumber = 101;

        public const string CityCustomFieldName = "City";

        /// <summary>
        /// This is a static readonly field rather than a const, because Color is a struct and C#
        /// allows const only for primitive, string and enum types.
        /// </summary>
        public static readonly Color RegistrationNotesColour = Color.Magenta;

        /// <summary>
        /// This is a single non-ASCII dagger character, so the source file must keep a
        /// Unicode-capable encoding.
        /// </summary>
        public const string MultiplePunchesSymbol = "†";

        public const int ClubSize = 50;
        
        public const int CountrySize = 3;

        public const int CourseClassStageNameSize = 30;

        public const int EventNameSize = 50;

        public const string ReplicationActionFindSiCard = "FindSiCard";
    }
}
