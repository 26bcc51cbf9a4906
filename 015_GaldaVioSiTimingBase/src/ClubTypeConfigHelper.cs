using System;
using System.Linq;
using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// Helper static class, with methods to, for example, create and validate <see cref="ClubTypeConfig.ClubTypeConfig"/> classes
    /// </summary>
    public static class ClubTypeConfigHelper
    {
        #region Validation

        /// <summary>
        /// Check a given <paramref name="club"/> value from a competitor's entry is valid with a given
        /// <see cref="ClubTypeConfig.ClubTypeConfig"/>.  A club is always valid if the <see cref="ClubTypeConfig.ClubTypeConfig"/> is null
        /// (indicating no club config), or there is no club entered.  If the club list is not set to
        /// <see cref="ClubTypeConfig.ClubTypeConfigClubList.IDLookupOnly"/>, then the lookup list of clubs
        /// in the <see cref="ClubTypeConfig.ClubTypeConfig"/> is used, otherwise clubs are always valid.
        /// </summary>
        /// <param name="config">Config to use</param>
        /// <param name="club">Entered club to validate</param>
        /// <returns>True if valid with the config</returns>
        public static bool ValidateClub(ClubTypeConfig.ClubTypeConfig config, string club)
        {
            // Starts as valid, so a blank club, a null config, a null club list or an
            // ID-lookup-only list all return true without any lookup.
            bool checkMatch = true;
            if (!string.IsNullOrEmpty(club))
            {   //if an empty club, always allow whatever the config, so no change
                // Only a name list that is not ID-lookup-only restricts the club. From here the
                // club is invalid until a listed name matches.
                if (config != null && config.ClubList != null && !config.ClubList.IDLookupOnly) {
                    //must match at least one of the config
                    checkMatch = false;
                    // A list with no Club elements leaves checkMatch false, so every non-blank
                    // club is rejected.
                    if (config.ClubList.Club != null)
                    {
                        foreach (var c in config.ClubList.Club)
                        {
                            // String equality is exact and case-sensitive. "Abc" does not match
                            // "ABC", and surrounding spaces are not trimmed.
                            if (c.Name == club)
                            {
                                checkMatch = true;
                                break;
                            }
                        }
                    }
                }
            }// end of "if(!string.IsNullOrEmpty(club))"
            return checkMatch;
        }

        #endregion

        /// <summary>
        /// Create a club type config, without a list of clubs.
        /// </summary>
        /// <param name="label">Field name for the club field</param>
        /// <param name="capsLock">True if, only for manual entry, entered text is modified to be all caps</param>
        /// <param name="maxLength">Maximum input length for competitors, or null to leave the default of 50</param>
        /// <param name="print">True to allow printing of clubs on split times</param>
        /// <returns>Club type</returns>
        public static ClubTypeConfig.ClubTypeConfig CreateClubTypeConfig(string label, bool capsLock, int? maxLength = null, bool print = true)
        {
            // Only maxLength falls back to 50 here. CapsLock and Print always take the passed
            // values rather than the ClubTypeConfig constructor defaults.
            return new ClubTypeConfig.ClubTypeConfig() { Label = label, CapsLock = capsLock, MaxLength = maxLength ?? 50, Print = print };
        }

        #region Widths

        /// <summary>
        /// Pick an adjustment factor for how wide to allow the club field based on properties of the <see cref="ClubTypeConfig.ClubTypeConfig"/>, to save double
        /// printing of a long text value.
        /// </summary>
        /// <param name="clubType">Config to check, which may be null if none</param>
        /// <returns>0 for a null config, otherwise 0.15 plus 0.85 times the max length (increased by a fifth with caps lock) divided by 50</returns>
        public static float ClubWidthAdjustmentFactor(ClubTypeConfig.ClubTypeConfig clubType)
        {
            if (clubType == null)
            {
                return 0;
            }
            // A fifty-character field gives a factor of exactly 1. For example, MaxLength 50
            // without caps gives 0.15 + 0.85 * 50 / 50 = 1.0.
            float factor = clubType.MaxLength;
            if (clubType.CapsLock)
            {
                // Capitals print wider, so the length is counted 20% larger. For example,
                // MaxLength 7 with caps gives 8.4, and 0.15 + 0.85 * 8.4 / 50 ≈ 0.293.
                factor *= 1.2F;
            }
            // The 0.15 floor keeps a zero-length field at a non-zero width.
            return 0.15F + 0.85F * factor / 50;
        }

        #endregion

        #region Converting from old Club/Country types

        /// <summary>
        /// Create a <see cref="ClubTypeConfig.ClubTypeConfig"/> from a setting stored with the event, to convert
        /// a stored setting for the "competitor_club_type" to a new <see cref="ClubTypeConfig.ClubTypeConfig"/> file.
        /// </summary>
        /// <param name="clubCountryType">
        /// Integer value of the "competitor_club_type" enum from SiReaderBasic.  Unknown
        /// values give a <see cref="NotSupportedException"/> as support for future types may be in this
        /// version of the software.
        /// </param>
        /// <returns>Club type config, or null if none</returns>
        internal static ClubTypeConfig.ClubTypeConfig OldClubCountryTypeConvertClub(int clubCountryType)
        {
            // The integers are the stored values of the old "competitor_club_type" setting.
            // Changing a mapping changes how existing events convert.
            switch (clubCountryType) {
                case 0: //NoClub
                    // Null means the event keeps no club field at all.
                    return null;
                case 1:  //AnyClub
                    return ReturnConvertedClubType(CreateClubTypeConfig("Club", false), "Club");
                case 2: //British Orienteering
                    // Capitals and a length of 7 are fixed for this type, unlike the 50-character
                    // default used for the others.
                    return ReturnConvertedClubType(CreateClubTypeConfig("Club", true, 7), "BritishOrienteering");
                case 3: //International Club
                    return ReturnConvertedClubType(CreateClubTypeConfig("Club", false, 20), "InternationalClub");
                case 4: //School
                    return ReturnConvertedClubType(CreateClubTypeConfig("School", false), "School");
                case 5: //Team
                    return ReturnConvertedClubType(CreateClubTypeConfig("Team", false), "Team");
                case 6: //National Team
                    // National Team converts to no club config. OldClubCountryTypeWasUseCountry
                    // still reports it as a country type.
                    return null;
                case 7: //International Team
                    return ReturnConvertedClubType(CreateClubTypeConfig("Team", false), "InternationalTeam");
                default:
                    // Unknown values throw rather than returning null, so a newer stored type is
                    // not silently treated as no club.
                    throw new NotSupportedException("Cannot convert Club Country Type config for type: " + clubCountryType);
            }
        }

        /// <summary>
        /// Called from <see cref="OldClubCountryTypeConvertClub(int)"/>, returns the passed in <see cref="ClubTypeConfig.ClubTypeConfig"/> with
        /// the <see cref="ClubTypeConfig.ClubTypeConfig.AutoConvertedFrom"/> field set.
        /// </summary>
        /// <param name="clubTypeConfig">Converted Club Type Config to return</param>
        /// <param name="oldClubCountryTypeName">Name of the enum in SiReaderBasic, to be processed for the
        /// autoconverted from name</param>
        /// <returns>Passed in config with the field set</returns>
        private static ClubTypeConfig.ClubTypeConfig ReturnConvertedClubType(ClubTypeConfig.ClubTypeConfig clubTypeConfig, string oldClubCountryTypeName)
        {
            // Records the old type name so a converted config can be told apart from a
            // user-created one.
            clubTypeConfig.AutoConvertedFrom = Base.CommonFunctions.FormatEnumName(oldClubCountryTypeName);
            return clubTypeConfig;
        }

        #region Country type Analysis

        /// <summary>
        /// Check if the value of an old competitor club type was "use country" as a prefix
        /// </summary>
        /// <param name="clubCountryType">Integer value of the "competitor_club_type" enum from SiReaderBasic.  Unknown
        /// values return false.</param>
        /// <returns>True if the value is a type that can asssociate with a county</returns>
        internal static bool OldClubCountryTypeWasUseCountry(int clubCountryType)
        {
            // Independent of the club conversion. Type 6 gives a null club config but still counts
            // as country.
            switch (clubCountryType)
            {
                case 3: //International Club
                case 6: //National Team
                case 7: //International Team
                    return true;
                default:
                    return false;
            }
        }

        #endregion

        #endregion
    }
}
