/*
 * Builds the built-in membership type configurations, turns old integer membership type codes into
 * configurations, and checks membership numbers that may end in a level suffix. GetStandardType is
 * the one source for the built-in configurations. IsStandardType compares a configuration with
 * each of them through AreEqual, which compares serialised XML, and ConvertOldMembershipType
 * reuses GetStandardType for codes that map to a standard. Validation, level removal and level
 * extraction all go through SplitMembershipNumberAndLevel, which cuts the raw value at the last
 * level separator. No state is kept, and every GetStandardType call builds a new configuration
 * object.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using GaldaVio.Base;
using GaldaVio.SiTimingBase.MembershipTypeConfig;

namespace GaldaVio.SiTimingBase
{
    public static class MembershipTypeHelper
    {
        public const int NameSize = 30;
        public const int NumberSize = 15;

        /// <summary>
        /// Pattern used when a membership type has no Format of its own: one or more digits.
        /// Validate also requires the match to be as long as the whole number, so "123" passes,
        /// while "12a" and "a12" fail because the match is only "12".
        /// </summary>
        const string StandardFormat = @"\d+";

        /// <summary>
        /// Holds the two halves of a raw membership number. After SplitMembershipNumberAndLevel
        /// neither field is null.
        /// </summary>
        private  struct MembershipNumberAndLevel
        {
            public string Number;
            public string Level;
        }

        /// <summary>
        /// IsStandardType loops over every value of this enum, so each new value needs a case in
        /// GetStandardType, or IsStandardType will throw from its default branch.
        /// </summary>
        public enum Standard
        {
            BritishOrienteering,
            BMBO,
            IOF,
            OrienteeringAustralia,
            ScottishOrienteering,
        }

        public static MembershipTypeConfig.MembershipTypeConfig GetStandardType(Standard standard)
        {
            switch (standard)
            {
                case Standard.BritishOrienteering:
                    return new MembershipTypeConfig.MembershipTypeConfig
                    {
                        Name = "British Orienteering",
                        IofXmlType = "BOF"
                    };

                // BMBO is the only standard type with levels, so a value such as "MTB123456/F"
                // splits at "/" into a number checked against the MTB format and a level code of
                // F, D, Y or L.
                case Standard.BMBO:
                    return new MembershipTypeConfig.MembershipTypeConfig
                    {
                        Name = "BMBO",
                        MembershipNumberRequired = RequiredField.ShouldHave,
                        Format = @"MTB\d\d\d\d\d\d",
                        Levels = new MembershipTypeConfigLevels
                        {
                            Separator = "/",
                            MembershipLevel = CreateMembershipLevelsFromCodes(new string[] { "F", "D", "Y", "L" })
                        }
                    };

                case Standard.IOF:
                    return new MembershipTypeConfig.MembershipTypeConfig
                    {
                        Name = "IOF World Ranking",
                        IofXmlType = "IOF"
                    };

                case Standard.OrienteeringAustralia:
                    return new MembershipTypeConfig.MembershipTypeConfig
                    {
                        Name = "Orienteering Australia",
                        IofXmlType = "Australia"
                    };

                case Standard.ScottishOrienteering:
                    return new MembershipTypeConfig.MembershipTypeConfig
                    {
                        Name = "Scottish Orienteering",
                        IofXmlType = "SOA",
                        Format = @"\d\d\d\d"
                    };

                // Reached only for a value outside the named members, such as an integer cast to
                // Standard.
                default:
                    throw new InvalidOperationException("Unknown standard membership type: " + standard);
            }
        }

        /// <summary>
        /// Creates one level for each code, in the same order, with only LevelCode set. An empty
        /// array gives an empty result.
        /// </summary>
        public static MembershipLevel[] CreateMembershipLevelsFromCodes(string[] levelCodes)
        {
            var result = new MembershipLevel[levelCodes.Length];
            for (var index = 0; index < levelCodes.Length; index++)
            {
                result[index] = new MembershipLevel { LevelCode = levelCodes[index] };
            }
            return result;
        }

        /// <summary>
        /// Because the comparison is on serialised XML, a configuration counts as standard only
        /// when every serialised property matches one built-in type exactly. Changing even the name
        /// of a standard type makes it a custom type.
        /// </summary>
        public static bool IsStandardType(MembershipTypeConfig.MembershipTypeConfig membershipType)
        {
            foreach (Standard standard in Enum.GetValues(typeof (Standard)))
            {
                if (AreEqual(membershipType, GetStandardType(standard)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares by XML text, not by reference, so two configurations built separately are equal
        /// when they serialise to the same text.
        /// </summary>
        public static bool AreEqual(MembershipTypeConfig.MembershipTypeConfig x, MembershipTypeConfig.MembershipTypeConfig y)
        {
            return XmlSerialisationHelper.Serialise(x) == XmlSerialisationHelper.Serialise(y);
        }

        /// <summary>
        /// Codes 0, 1, 3 and 6 reuse the standard types, while 2, 4, 5 and 7 become plain named
        /// types with only Name set. Any other value gives a type named after the number, so 9
        /// gives Name "9".
        /// </summary>
        public static MembershipTypeConfig.MembershipTypeConfig ConvertOldMembershipType(int membershipTypeEnum)
        {
            switch (membershipTypeEnum)
            {
                case 0:
                    return GetStandardType(Standard.BritishOrienteering);

                case 1:
                    return GetStandardType(Standard.BMBO);

                case 2:
                    return new MembershipTypeConfig.MembershipTypeConfig { Name = "Membership" };

                case 3:
                    return GetStandardType(Standard.IOF);

                case 4:
                    return new MembershipTypeConfig.MembershipTypeConfig { Name = "League" };

                case 5:
                    return new MembershipTypeConfig.MembershipTypeConfig { Name = "FRA" };

                case 6:
                    return GetStandardType(Standard.OrienteeringAustralia);

                case 7:
                    return new MembershipTypeConfig.MembershipTypeConfig { Name = "EWS" };

                default:
                    return new MembershipTypeConfig.MembershipTypeConfig { Name = membershipTypeEnum.ToString() };
            }
        }

        /// <summary>
        /// For example, Name "BMBO" gives "BMBO Number".
        /// </summary>
        public static string MembershipNumberName(MembershipTypeConfig.MembershipTypeConfig membershipType)
        {
            return membershipType.Name + " Number";
        }

        /// <summary>
        /// A null or empty number is valid. Otherwise the level suffix is split off first. The
        /// number part must then be matched in full by the type's Format, or by the digits-only
        /// default, and any given level must equal a configured level code. Both checks always run,
        /// and either can set the result to false. For example, BMBO with "MTB123456/X": the number
        /// matches, but X is not F, D, Y or L, so the result is false.
        /// </summary>
        public static bool Validate(MembershipTypeConfig.MembershipTypeConfig membershipType, string membershipNumber)
        {
            var result = true;
            if (!string.IsNullOrEmpty(membershipNumber))
            {
                var membershipNumberAndLevel = SplitMembershipNumberAndLevel(membershipType, membershipNumber);
                var format = !string.IsNullOrEmpty(membershipType.Format)  ? membershipType.Format : StandardFormat;
                var match = Regex.Match(membershipNumberAndLevel.Number, format);
                if (!match.Success || match.Length != membershipNumberAndLevel.Number.Length)
                {
                    result = false;
                }
                // The split only gives a level when the type has Levels, so this check runs only
                // for such types. A number without a level is accepted even when levels are
                // configured.
                if (membershipType.Levels != null && !string.IsNullOrEmpty(membershipNumberAndLevel.Level))
                {
                    // There are membership levels and one has been specified
                    var levelValid = false;
                    foreach (var level in membershipType.Levels.MembershipLevel)
                    {
                        if (membershipNumberAndLevel.Level == level.LevelCode)
                        {
                            levelValid = true;
                            break;
                        }
                    }
                    if (!levelValid)
                    {
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the same split as Validate. A value with no separator comes back unchanged, and
        /// null becomes an empty string.
        /// </summary>
        public static string RemoveMembershipLevelFromMembershipNumber(MembershipTypeConfig.MembershipTypeConfig membershipType, string membershipNumberRaw)
        {
            return SplitMembershipNumberAndLevel(membershipType, membershipNumberRaw).Number;
        }

        /// <summary>
        /// Returns an empty string when the type has no levels or the value has no separator.
        /// </summary>
        public static string GetMembershipLevelFromMembershipNumber(MembershipTypeConfig.MembershipTypeConfig membershipType, string membershipNumber)
        {
            return SplitMembershipNumberAndLevel(membershipType, membershipNumber).Level;
        }

        /// <summary>
        /// Splits at the last separator only, so with "/" the value "A/B/F" gives number "A/B" and
        /// level "F". When the value is empty, the type has no Levels, or the separator does not
        /// appear, the whole value is the number and the level is empty.
        /// </summary>
        private static MembershipNumberAndLevel SplitMembershipNumberAndLevel(MembershipTypeConfig.MembershipTypeConfig membershipType, string membershipNumber)
        {
            var result = new MembershipNumberAndLevel();
            result.Number = membershipNumber ?? string.Empty;
            result.Level = string.Empty;
            if (!string.IsNullOrEmpty(membershipNumber) && membershipType.Levels != null && membershipNumber.Contains(membershipType.Levels.Separator))
            {
                result.Number = membershipNumber.Substring(0, membershipNumber.LastIndexOf(membershipType.Levels.Separator));
                result.Level = membershipNumber.Substring(membershipNumber.LastIndexOf(membershipType.Levels.Separator) + 1);
            }
            return result;
        }

        /// <summary>
        /// Returns the first non blank membership number.
        /// </summary>
        /// <param name="membershipTypes">The membership types to use on the get.</param>
        /// <param name="competitor">The competitor.</param>
        /// <returns>First non-blank membership number or null if there are none.</returns>
        public static String GetFirstNonBlankMembershipNumber(MembershipTypeConfig.MembershipTypeConfig[] membershipTypes, Competitor competitor)
        {
           // Membership types are tried in array order, so when a competitor has several numbers,
           // that order decides which one is returned.
           foreach (var membershipType in membershipTypes)
           {
             var number = competitor.GetMembershipNumber(membershipType);
             if (!string.IsNullOrEmpty(number))
             {
                 return number;
             }
          }

             return null;
        }
    }
}
