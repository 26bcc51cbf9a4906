using System;
using System.Collections.Generic;
using GaldaVio;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// Possible combination of course and category results.
    /// For example you have a course class "open course", mass start race with 5 different time events.
    /// Then you got 5 <see cref="CourseClassResultsSet"/> according to this class with the same <see cref="CourseClass"/>,
    /// <see cref="Categories"/> that are: [] (all categories), [category1], [category2], [category3], [category4]
    /// </summary>
    public class CourseClassResultsSet
    {
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns>True if both are <c>null</c> or <see creg="Equals(x,y)"/> is true.
        /// Otherwise false.</returns>
        public static bool operator == (CourseClassResultsSet x, CourseClassResultsSet y)
        {
            // This also covers both operands being null. The casts below keep the null checks from
            // calling this operator again and recursing without end.
            if (ReferenceEquals (x, y))
                return true;

            if (((object)x == null) || ((object)y == null))
                return false;

            return x.Equals (y);
        }

        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns>False if <c>x==y</c>. Otherwise true;</returns>
        public static bool operator != (CourseClassResultsSet x, CourseClassResultsSet y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Identifies all possible results sets of the list of provided courses. This depends mainly on the <c>MassStart</c> property and available categories.
        /// </summary>
        /// <param name="courseClasses"></param>
        /// <param name="categoryResults">If <c>true</c>, then all available categories will be taken into account.
        /// Otherwise only results based on category-independent results will be returned.</param>
        /// <returns>Set of valid results sets, based on the provided parameters</returns>
        public static CourseClassResultsSet[] GetResultsSets (ICourseClass[] courseClasses, bool categoryResults)
        {
            var list = new List<CourseClassResultsSet> ();

            foreach (var courseClass in courseClasses)
            {
                // Without category results, each class yields exactly one set, with null
                // categories, meaning every category is included.
                if (!categoryResults)
                {
                    list.Add (new CourseClassResultsSet (courseClass));
                }
                else
                {
                    // Each category group becomes its own set. A class with no groups adds no
                    // sets, so it drops out of the category results.
                    var categories = CategoryResultsCategories.GetCategories (courseClass);
                    foreach (var category in categories)
                        list.Add (new CourseClassResultsSet (courseClass, category));
                }
            }

            return list.ToArray ();
        }

        ICourseClass courseClass;
        CategoryResultsCategories categories;

        /// <param name="courseClass"></param>
        /// <param name="categories"></param>
        public CourseClassResultsSet (ICourseClass courseClass, CategoryResultsCategories categories = null)
        {
            this.courseClass = courseClass;
            this.categories = categories;
        }

        /// <summary>
        /// Course class
        /// </summary>
        public ICourseClass CourseClass { get { return this.courseClass; } }
        /// <summary>
        /// Set of categories that provide the appropriate results data.
        /// If <c>Length==0</c>, then all categories are in the results.
        /// </summary>
        public CategoryResultsCategories Categories { get { return this.categories; } }
        /// <summary>
        /// A string with the course class name and the categories title seperated by a '-'.
        /// </summary>
        public string Title
        {
            get
            {
                string t = this.courseClass.Name;
                // A categories object with an empty category list stands for all categories, so
                // the title carries just the class name, the same as when categories are null.
                if ((this.categories != null) && (this.categories.Categories.Length > 0))
                    t += " - " + this.categories.Label;
                return t;
            }
        }

        #region object override

        /// <param name="obj"></param>
        /// <returns><c>true</c> if <c>obj</c> is of type <see cref="CourseClassResultsSet"/> and both refer to the
        /// same <see creg="CourseClass"/> object and same <see creg="Categories"/> object; <c>false</c> otherwise.</returns>
        public override bool Equals (object obj)
        {
            // The typed overload does not check its argument for null. Anything that is not a
            // CourseClassResultsSet, null included, falls back to reference equality and is false.
            if (obj is CourseClassResultsSet)
                return Equals (obj as CourseClassResultsSet);
            return base.Equals (obj);
        }

        /// <param name="other"></param>
        /// <returns><c>true</c> if both refer to the same <see creg="CourseClass"/> object and same <see creg="Categories"/> object</returns>
        public bool Equals (CourseClassResultsSet other)
        {
            // Course classes match only when they are the same object, since no value equality is
            // applied to them. Categories are compared with ==, which is value equality only if
            // CategoryResultsCategories overloads it.
            return object.ReferenceEquals (CourseClass, other.CourseClass)
                && (Categories == other.Categories);
        }

        /// <summary>
        /// Hash consists of <c>CourseClass.GetHashCode ^ Categories.GetHashCode</c>.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode ()
        {
            // A set without categories hashes to the course class hash alone. Two sets whose
            // categories compare equal must also give equal category hashes, or dictionary lookups
            // will miss.
            if (Categories == null)
                return CourseClass.GetHashCode ();
            else
                return CourseClass.GetHashCode () ^ Categories.GetHashCode ();
        }
        #endregion
    }
}
