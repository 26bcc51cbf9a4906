/*
 * Splits each combined class into the result sets that are shown: one set per class, or one per
 * category group that CategoryResultsCategories.GetCategories returns for it. Each set carries its
 * class and optional categories, and its title, equality and hashing derive from both, with the
 * class part compared by name and course basis through CombinedEventClass equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTimingBase {
    public class CombinedEventClassResultsSet {
        public static bool operator ==(CombinedEventClassResultsSet x, CombinedEventClassResultsSet y) {
            // If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(x, y))
                return true;

            // If one is null, but not both, return false.
            if (((object)x == null) || ((object)y == null))
                return false;


            return x.Equals(y);
        }

        public static bool operator !=(CombinedEventClassResultsSet x, CombinedEventClassResultsSet y) {
            return !(x == y);
        }


        /// <summary>
        /// With categoryResults, a class yields as many sets as GetCategories returns, so none if
        /// it returns an empty list; sets keep the order of the classes.
        /// </summary>
        public static CombinedEventClassResultsSet[] GetResultsSets(CombinedEventClass[] combinedEventClasses, bool categoryResults) {
            List<CombinedEventClassResultsSet> rVal = new List<CombinedEventClassResultsSet>();

            foreach (var combinedEventClass in combinedEventClasses) {
                if (!categoryResults) {
                    rVal.Add(new CombinedEventClassResultsSet(combinedEventClass));
                } else {
                    foreach (CategoryResultsCategories categories in CategoryResultsCategories.GetCategories(combinedEventClass)) {
                        rVal.Add(new CombinedEventClassResultsSet(combinedEventClass, categories));
                    }
                }
            }

            return rVal.ToArray();
        }

        private CombinedEventClassResultsSet(CombinedEventClass combinedEventClass, CategoryResultsCategories categories = null) {
            this.combinedEventClass = combinedEventClass;
            this.categories = categories;
        }

        public CombinedEventClass CombinedEventClass { get { return this.combinedEventClass; } }
        public CategoryResultsCategories Categories { get { return this.categories; } }

        /// <summary>
        /// The label is appended only when categories exist and are not empty: class Men Open with
        /// label Veterans gives Men Open - Veterans.
        /// </summary>
        public string Title { get {
            string rVal = combinedEventClass.Name;
            if (this.categories != null && this.categories.Categories.Length > 0) {
                rVal += " - " + categories.Label;
            }
            return rVal;
        } }

        private CombinedEventClass combinedEventClass;
        private CategoryResultsCategories categories;



        public override bool Equals(object obj) {
            if (obj is CombinedEventClassResultsSet) {
                return this.Equals(obj as CombinedEventClassResultsSet);
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Uses the == operators, so class equality follows Name and CourseBased.
        /// </summary>
        public bool Equals(CombinedEventClassResultsSet other) {
            return combinedEventClass == other.combinedEventClass && this.Categories == other.Categories;
        }

        /// <summary>
        /// A null Categories hashes as the class alone, matching sets built without category
        /// results.
        /// </summary>
        public override int GetHashCode() {
            if (this.Categories == null) return combinedEventClass.GetHashCode();
            return this.combinedEventClass.GetHashCode() ^ this.Categories.GetHashCode();
        }
    }
}
