/*
 * Assigns each class name in a fixed list to one of an event's courses. The constructor loads the
 * event's courses and, for each name, records a default course and an override course in two
 * dictionaries. The default comes from an event class with the same gender and age and an allowed
 * suffix. The override comes from a course that reports containing the name. Lookups then read
 * only these dictionaries, the override winning over the default, and GetCourseNameForUKOL labels
 * a course with every name it serves.
 */
using System;
using System.Linq;
using System.Collections.Generic;


using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.GPS;
using GaldaVio.Constants;
using static GaldaVio.Data.Database;


namespace GaldaVio.SiTimingBase
{
    public class UKOLHelper
    {
        private Course[] allCourses;
        public Course[] AllCourses { get { return allCourses; } }

        /// <summary>
        /// True when the combined event has the standard membership type requested here and the
        /// event is not a relay.
        /// </summary>
        public static bool EventApplies(Event eventObj)
        {
            return eventObj.CombinedEvent.GetStandardMembershipType(MembershipTypeHelper.Standard.BritishOrienteering) != null && !eventObj.IsRelay;
        }
        
        /// <summary>
        /// For M and then W, the names are 16, 18 and 20, then 21, then 35 to 95 in steps of 5.
        /// That gives 17 names per gender and 34 in all, running from "M16" to "W95".
        /// </summary>
        public static String[] GetClasses()
        {
            List<String> list = new List<String>();
            String[] genderList = new String[] { "M", "W" };
            foreach (String gender in genderList)
            {
                for (int age = 16; age <= 20; age += 2)
                {
                    list.Add(gender + (age).ToString());
                }
                list.Add(gender + 21);
                for (int age = 35; age <= 95; age += 5)
                {
                    list.Add(gender + (age).ToString());
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Both maps are keyed by names from GetClasses and are filled once, in the constructor.
        /// </summary>
        private Dictionary<String, Course> ukolClassDefault = new Dictionary<String, Course>();
        private Dictionary<String, Course> ukolClassOverride = new Dictionary<String, Course>();

        public UKOLHelper(Event eventObj)
        {
            allCourses = Course.GetCoursesForEvent(eventObj);
            Class[] allClasses = null;
            foreach (String ukolClassName in GetClasses())
            {
                CourseClassSortHelper.AgeBased ukolClassAgeBased = CourseClassSortHelper.AgeBased.GetOrienteeringAgeBased(ukolClassName);
                if (ukolClassAgeBased != null)
                {
                    // Event classes are loaded lazily, once, the first time a list name parses as
                    // age-based.
                    if (allClasses == null)
                    {
                        allClasses = Class.GetClassesForEventFast(eventObj, allCourses);
                    }
                    foreach (Class eventObjClass in allClasses)
                    {
                        CourseClassSortHelper.AgeBased eventClassAgeBased = CourseClassSortHelper.AgeBased.GetOrienteeringAgeBased(eventObjClass.Name);
                        if (eventClassAgeBased != null && eventClassAgeBased.Gender == ukolClassAgeBased.Gender && eventClassAgeBased.Age == ukolClassAgeBased.Age)
                        {
                            bool isDefault = false;
                            // Suffix "", "A" or "E" makes the class the default. "L" qualifies
                            // only if the event has no E class of the same age. Any other suffix
                            // never does.
                            switch (eventClassAgeBased.Suffix)
                            {
                                // Nothing or A = Recreational, E = Elite
                                case "E":
                                case "A":
                                case "":
                                    {
                                        isDefault = true;
                                    }
                                    break;

                                // L = Long.  i.e. Can't be E Elite as well.
                                case "L":
                                    isDefault = BadgeCalcHelper.FindClassSameAgeDifferentClassType(allClasses, eventObjClass.Name, BadgeCalcHelper.ClassType.E) == null;
                                    break;
                            }

                            // The first qualifying class in allClasses order wins; the break stops
                            // a second Add for the same name, which would throw.
                            if (isDefault)
                            {
                                ukolClassDefault.Add(ukolClassName, eventObjClass.Course);
                                break;
                            }
                        }
                    }
                }
                // The override is looked up for every name, age-based or not, and independently of
                // any default. The first course in allCourses order that contains the name is
                // taken.
                foreach (Course checkCourse in allCourses)
                {
                    if (checkCourse.ContainsUKOLClass(ukolClassName))
                    {
                        ukolClassOverride.Add(ukolClassName, checkCourse);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The override wins, and the default is used only when no override exists; null when
        /// neither exists.
        /// </summary>
        public Course GetCourseToUse(String ukolClassName)
        {
            Course result = GetCourseOverride(ukolClassName);
            if (result == null)
            {
                result = GetCourseDefault(ukolClassName);
            }
            return result;
        }

        public Course GetCourseDefault(String ukolClassName)
        {
            if (ukolClassDefault.ContainsKey(ukolClassName))
            {
                return ukolClassDefault[ukolClassName];
            }
            else
            {
                return null;
            }
        }

        public Course GetCourseOverride(String ukolClassName)
        {
            if (ukolClassOverride.ContainsKey(ukolClassName))
            {
                return ukolClassOverride[ukolClassName];
            }
            else
            {
                return null;
            }
        }
        
        /// <summary>
        /// Walks all 34 names and collects those whose chosen course is this course, compared with
        /// ==. A course serving M21 and W21 and named Blue becomes "UKOL Blue (M21,W21)", and a
        /// course serving no name keeps its own name.
        /// </summary>
        public String GetCourseNameForUKOL(Course course)
        {
            List<String> assignedTo = new List<String>();
            foreach (String ukolClassName in GetClasses())
            {
                Course assignedCourse = GetCourseToUse(ukolClassName);
                if (assignedCourse != null && assignedCourse == course)
                {
                    assignedTo.Add(ukolClassName);
                }
            }
            if (assignedTo.Count == 0)
            {
                return course.Name;
            }
            else
            {
                return "UKOL " + course.Name + " (" + String.Join(",", assignedTo.ToArray()) + ")";
            }
        }

    }

}
