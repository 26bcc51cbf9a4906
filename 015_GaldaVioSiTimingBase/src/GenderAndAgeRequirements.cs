using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using GaldaVio.Constants;

namespace GaldaVio.SiTimingBase
{
    #region Gender

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GenderRequirement
    {

        private Gender genderField;

        private int minNumberField;

        private int maxNumberField;

        public GenderRequirement()
        {
            this.minNumberField = 1;
            this.maxNumberField = 99;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public Gender Gender
        {
            get
            {
                return this.genderField;
            }
            set
            {
                this.genderField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int MinNumber
        {
            get
            {
                return this.minNumberField;
            }
            set
            {
                this.minNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(99)]
        public int MaxNumber
        {
            get
            {
                return this.maxNumberField;
            }
            set
            {
                this.maxNumberField = value;
            }
        }
    }

    #endregion

    #region Age

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class AgeRequirement
    {

        private int minAgeField;

        private int maxAgeField;

        public AgeRequirement()
        {
            this.minAgeField = 0;
            this.maxAgeField = 99;
        }

        [System.ComponentModel.DefaultValueAttribute(0)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MinAge
        {
            get
            {
                return this.minAgeField;
            }
            set
            {
                this.minAgeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(99)]
        public int MaxAge
        {
            get
            {
                return this.maxAgeField;
            }
            set
            {
                this.maxAgeField = value;
            }
        }
    }

    #endregion

    public static class GenderAndAgeRequirementsHelper
    {
        public static bool GenderRequirementsMet(GenderRequirement[] genderRequirements, GenderDateOfBirth[] genderDobs)
        {
            bool retVal = true;

            Dictionary<Gender, int> getCounts = new Dictionary<Gender, int>();
            foreach (Gender gender in Enum.GetValues(typeof(Gender)))
                getCounts.Add(gender, 0);
            foreach (GenderDateOfBirth genderDob in genderDobs)
            {
                if (genderDob.Gender == null)
                    retVal = false;
                else
                    getCounts[genderDob.Gender.Value]++;
            }

            List<Gender> genderNotHandled = new List<Gender>((Gender[])Enum.GetValues(typeof(Gender)));
            foreach (GenderRequirement genderRequirement in genderRequirements)
            {
                if (getCounts[genderRequirement.Gender] > genderRequirement.MaxNumber)
                    retVal = false;
                if (getCounts[genderRequirement.Gender] < genderRequirement.MinNumber)
                    retVal = false;
                if (genderNotHandled.Contains(genderRequirement.Gender))
                    genderNotHandled.Remove(genderRequirement.Gender);
            }
            foreach (Gender gender in genderNotHandled)
            {
                if (getCounts[gender] > 0)
                    retVal = false;
            }

            return retVal;
        }

        public static bool AgeRequirementsMet(AgeRequirement ageRequirements, GenderDateOfBirth[] genderDobs, Date eventDate, EntryAge entryAge, AgeAt ageAt)
        {
            bool retVal = true;

            int runningSum;
            switch (entryAge)
            {
                case EntryAge.Minimum: runningSum = Int32.MaxValue; break;
                case EntryAge.Maximum: runningSum = Int32.MinValue; break;
                case EntryAge.Average: runningSum = 0; break;
                default: runningSum = Int32.MaxValue; break;
            }
            Date ageAtDate = AgeAtHelper.GetAgeAtDate(eventDate, ageAt);

            foreach (GenderDateOfBirth genderDob in genderDobs)
            {
                if (genderDob.DateOfBirth == null)
                    retVal = false;
                else
                {
                    int age = AgeAtHelper.CalcAgeAt(ageAtDate, genderDob.DateOfBirth.Value);
                    switch (entryAge)
                    {
                        case EntryAge.Minimum: runningSum = Math.Min(age, runningSum); break;
                        case EntryAge.Maximum: runningSum = Math.Max(age, runningSum); break;
                        case EntryAge.Average: runningSum += age; break;
                    }
                }
            }
            if (entryAge == EntryAge.Average)
            {
                if (genderDobs.Length == 0)
                    runningSum = 0;
                else
                    runningSum = runningSum / genderDobs.Length;
            }

            if (runningSum > ageRequirements.MaxAge)
                retVal = false;
            if (runningSum < ageRequirements.MinAge)
                retVal = false;

            return retVal;
        }
    }
}
