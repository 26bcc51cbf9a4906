/*
 * Reads a membership XML document into an array of member records, one for each Member element
 * found inside each Unit element. ParseFile is the only way to create an instance, so it fills
 * every record field by field, and the properties only read those fields afterwards. An unknown
 * sex code or a card number that does not parse is reported through a ProcessingResultWithCount,
 * and the member is still returned. A year of birth that int.Parse rejects throws and ends the
 * whole import.
 */
using System.Collections.Generic;
using System.Xml;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public class BritishOrienteeringMemberInfo
    {
        private string memberNumber;
        private string name;
        private Gender? gender;
        private int yearOfBirth;
        private string club;
        private int rankingPoints;
        private List<int> cardNumbers = new List<int>();

        /// <summary>
        /// Private so that only ParseFile builds instances and sets the fields directly.
        /// </summary>
        private BritishOrienteeringMemberInfo()
        { }

        public string MemberNumber
        {
            get
            {
                return this.memberNumber;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
        }

        public Gender? Gender
        {
            get
            {
                return this.gender;
            }
        }

        public int YearOfBirth
        {
            get
            {
                return this.yearOfBirth;
            }
        }

        public string Club
        {
            get
            {
                return this.club;
            }
        }

        public int RankingPoints
        {
            get
            {
                return this.rankingPoints;
            }
        }

        /// <summary>
        /// List.ToArray builds a new array on every read, so callers can change it without touching
        /// the stored card numbers.
        /// </summary>
        public int[] SiCards
        {
            get
            {
                return cardNumbers.ToArray();
            }
        }

        public static BritishOrienteeringMemberInfo[] ParseFile(Application application, XmlDocument xml)
        {
            // Counts one Other item for each member added, including members that also had errors
            // reported.
            ProcessingResultWithCount processingResult = new ProcessingResultWithCount(application, "Import British Orienteering membership file", new ProcessingResultWithCount.CountType[] { ProcessingResultWithCount.CountType.Other });
            List<BritishOrienteeringMemberInfo> BOMemberInfoList = new List<BritishOrienteeringMemberInfo>();
            foreach (XmlElement unitElement in xml.GetElementsByTagName("Unit"))
            {
                foreach (XmlElement memberElement in unitElement.GetElementsByTagName("Member"))
                {
                    BritishOrienteeringMemberInfo memberInfo = new BritishOrienteeringMemberInfo();
                    memberInfo.memberNumber = XML.getNodeValue(memberElement, "BOFNo");
                    // Read from the enclosing Unit rather than from the member, so every member in
                    // one unit gets the same club.
                    memberInfo.club = XML.getNodeValue(unitElement, "Club");
                    // Only non-empty parts are joined, so a member with just a surname gets no
                    // leading space, and one with neither part gets an empty name.
                    List<string> names = new List<string>();
                    if (!string.IsNullOrEmpty(XML.getNodeValue(memberElement, "Forename")))
                    {
                        names.Add(XML.getNodeValue(memberElement, "Forename"));
                    }
                    if (!string.IsNullOrEmpty(XML.getNodeValue(memberElement, "Surname")))
                    {
                        names.Add(XML.getNodeValue(memberElement, "Surname"));
                    }
                    memberInfo.name = string.Join(" ", names.ToArray());
                    switch (XML.getNodeValue(memberElement, "Sex"))
                    {
                        case "M":
                            memberInfo.gender = global::GaldaVio.SiTimingBase.Gender.Male;
                            break;
                        case "F":
                            memberInfo.gender = global::GaldaVio.SiTimingBase.Gender.Female;
                            break;
                        // Any code other than M or F, including an empty one, leaves gender null;
                        // the error is recorded but the member is still added.
                        default:
                            processingResult.AddError("Unkown gender: " + XML.getNodeValue(memberElement, "Sex"));
                            break;
                    }
                    // The year of birth must parse as an integer; int.Parse throws otherwise,
                    // which ends the whole parse instead of recording an error.
                    memberInfo.yearOfBirth = int.Parse(XML.getNodeValue(memberElement, "YOB"));
                    // An empty value leaves rankingPoints at its default of 0.
                    if (!string.IsNullOrEmpty(XML.getNodeValue(memberElement, "RankingPoints")))
                    {
                        memberInfo.rankingPoints = int.Parse(XML.getNodeValue(memberElement, "RankingPoints"));
                    }
                    // The cards are looked up under the member, so each member gets only their own
                    // type "S" cards.
                    foreach (XmlElement ecardElement in memberElement.GetElementsByTagName("MemberEcard"))
                    {
                        if (XML.getNodeValue(ecardElement, "CardType") == "S")
                        {
                            string siCard = XML.getNodeValue(ecardElement, "CardNumber");
                            // Empty card numbers are skipped without a report; only ones that fail
                            // CardNumber.TryParse are recorded as errors.
                            if (!string.IsNullOrEmpty(siCard))
                            {
                                int parsedCard;
                                if (CardNumber.TryParse(siCard, out parsedCard))
                                {
                                    memberInfo.cardNumbers.Add(parsedCard);
                                }
                                else
                                {
                                    processingResult.AddError("SI-Card not a valid number: " + siCard);
                                }
                            }
                        }
                    }
                    BOMemberInfoList.Add(memberInfo);
                    processingResult.AddProcessed(ProcessingResultWithCount.CountType.Other);
                }
            }
            return BOMemberInfoList.ToArray();
        }
    }
}
