/*
 * Identifies one relay results listing: a relay class, optional leg and interim-control settings,
 * and an optional category. Static factories expand classes, legs, radio controls and categories
 * into arrays of these sets, and the constructor is private, so sets are only created there.
 * Equality and hashing cover all three parts, so two separately built sets with matching parts
 * compare equal.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
    public class RelayClassResultsSet
    {
        private RelayClass relayClass;
        private CategoryResultsCategories categories;
        private RelayInterimResultSettings interimResultSettings;

        /// <summary>
        /// Checks reference equality first, then null with the is pattern, which does not call this
        /// operator again. Only then does it compare the parts.
        /// </summary>
        public static bool operator ==(RelayClassResultsSet x, RelayClassResultsSet y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x is null || y is null)
                return false;

            return x.Equals(y);
        }

        public static bool operator !=(RelayClassResultsSet x, RelayClassResultsSet y)
        {
            return !(x == y);
        }

        /// <summary>
        /// A null or empty legNumbers list counts as one null leg, which means whole-class results
        /// with no interim settings. Requested legs beyond a class's NumLegs are skipped. For
        /// example, with classes of 3 and 4 legs and legNumbers {4}, only the 4-leg class gets a
        /// set.
        /// </summary>
        public static RelayClassResultsSet[] GetResultsSets(RelayClass[] relayClasses, bool categoryResults, int[] legNumbers = null)
        {
            List<RelayClassResultsSet> result = new List<RelayClassResultsSet>();

            List<int?> legNumbersExpanded = new List<int?>();
            if (legNumbers == null || legNumbers.Length == 0)
                legNumbersExpanded.Add(null);
            else
                foreach (int legNumber in legNumbers)
                    legNumbersExpanded.Add(legNumber);

            foreach (RelayClass relayClass in relayClasses)
                foreach (int? legNumber in legNumbersExpanded)
                    if (!legNumber.HasValue || legNumber.Value <= relayClass.NumLegs)
                    {
                        // A chosen leg is given settings with no interim control.
                        RelayInterimResultSettings interimResultSettings = 
                            legNumber.HasValue ? 
                                new RelayInterimResultSettings(legNumber.Value, null, true) : 
                                null;
                        if (!categoryResults)
                            result.Add(new RelayClassResultsSet(relayClass, interimResultSettings));
                        else
                            foreach (CategoryResultsCategories category in CategoryResultsCategories.GetCategories(relayClass))
                                result.Add(new RelayClassResultsSet(relayClass, interimResultSettings, category));
                    }

            return result.ToArray();
        }

        /// <summary>
        /// Without interim controls, each relay class gives one set for each leg from 1 to NumLegs.
        /// With interim controls, each leg gives one set per common radio control returned for it,
        /// so a leg with none produces no set.
        /// </summary>
        public static RelayClassResultsSet[] GetResultsSetsWithLegNumbers(Event eventObj, bool showInterimControls)
        {
            List<RelayClassResultsSet> result = new List<RelayClassResultsSet>();

            Class[] classes = null;
            RelayTeam[] relayTeams = null;
            foreach (RelayClass relayClass in RelayClass.GetClassesForEvent(eventObj))
            {
                // The teams are cleared for each relay class, so every class loads its own teams
                // on the first leg that needs them.
                relayTeams = null;

                for (int legNumber = 1; legNumber <= relayClass.NumLegs; legNumber++)
                {
                    if (!showInterimControls)
                        result.Add(new RelayClassResultsSet(relayClass,
                            new RelayInterimResultSettings(legNumber, null, true)));
                    else
                    {
                        // The class list is loaded once, on first need, and reused for every relay
                        // class.
                        if (classes == null)
                            classes = Class.GetClassesForEventFast(eventObj, Course.GetCoursesForEvent(eventObj));
                        if (relayTeams == null)
                            relayTeams = RelayTeam.GetRelayTeamsWithClassPreloaded(relayClass, classes, null);
                        foreach (ControlMasterInterimResultVisit controlMasterInterimResultVisit in
                            CommentaryData.GetCommonRadioRelayCourse(relayTeams, legNumber))
                            result.Add(new RelayClassResultsSet(relayClass,
                                new RelayInterimResultSettings(legNumber, controlMasterInterimResultVisit, true)));
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// When categoryResults is false, the same array is returned unchanged. Otherwise each set
        /// is replaced by one set per category of its class, keeping its interim settings.
        /// </summary>
        public static RelayClassResultsSet[] ExpandResultsSetsForCategoryResults(RelayClassResultsSet[] existingResultsSets,
            bool categoryResults)
        {
            if (!categoryResults)
                return existingResultsSets;

            List<RelayClassResultsSet> result = new List<RelayClassResultsSet>();
            foreach (RelayClassResultsSet existingResultsSet in existingResultsSets)
                foreach (CategoryResultsCategories category in CategoryResultsCategories.GetCategories(existingResultsSet.RelayClass))
                    result.Add(new RelayClassResultsSet(existingResultsSet.RelayClass, existingResultsSet.InterimResultSettings, category));

            return result.ToArray();
        }

        private RelayClassResultsSet(RelayClass relayClass, RelayInterimResultSettings interimResultSettings, 
            CategoryResultsCategories categories = null)
        {
            this.relayClass = relayClass;
            this.categories = categories;
            this.interimResultSettings = interimResultSettings;
        }

        public RelayClass RelayClass => relayClass;

        public CategoryResultsCategories Categories => categories;

        public RelayInterimResultSettings InterimResultSettings => interimResultSettings;

        /// <summary>
        /// Example: with leg 2 and an interim control, the title is the class name, then " - Leg 2
        /// @ ", then the short control name. A category label is added only when the categories
        /// object holds at least one category.
        /// </summary>
        public string Title
        {
            get
            {
                StringBuilder result = new StringBuilder();
                result.Append(RelayClass.Name);
                if (InterimResultSettings != null)
                {
                    result.Append(" - Leg ");
                    result.Append(InterimResultSettings.LegNumber.ToString());
                    if (InterimResultSettings.Interim != null)
                    {
                        result.Append(" @ ");
                        result.Append(RelayClass.Event.ControlNamingModel.ControlMasterNameShort(InterimResultSettings.Interim.ControlMaster));
                    }
                }
                if (categories != null && categories.Categories.Length > 0)
                {
                    result.Append(" - ");
                    result.Append(categories.Label);
                }

                return result.ToString();
            }
        }

        public override string ToString() =>
            Title;

        /// <summary>
        /// Any other kind of object falls back to the base Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is RelayClassResultsSet)
                return Equals((RelayClassResultsSet)obj);
            else
                return base.Equals(obj);
        }

        public bool Equals(RelayClassResultsSet other) =>
            this.relayClass == other.relayClass && this.interimResultSettings == other.interimResultSettings && this.categories == other.categories;

        /// <summary>
        /// Combines the class hash with the hashes of whichever interim settings and categories are
        /// not null, using XOR.
        /// </summary>
        public override int GetHashCode()
        {
            int result = relayClass.GetHashCode();
            if (this.InterimResultSettings != null)
                result ^= this.InterimResultSettings.GetHashCode();
            if (this.Categories != null)
                result ^= this.Categories.GetHashCode();
            return result;
        }
    }
}
