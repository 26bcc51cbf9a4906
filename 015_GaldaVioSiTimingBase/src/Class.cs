using System;
using System.Collections.Generic;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.ClassRequirementsConfig;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// A class of an event: entries are put into classes, and each class runs one course. A class
    /// named as its course is the course's default class, which gives course level results only.
    /// </summary>
    public class Class : DataTable<SiTimingDatabase>, ICourseClass, ISortIndex, INamedItem
    {
        public const int NameLength = 30;

        #region Statics

        public static Class GetById(Event eventObj, Guid id)
        {
            return GetRowById(eventObj.Database, id, delegate { return new Class(eventObj); });
        }

        /// <summary>
        /// Null when no class (or more than one) has this name at the event.
        /// </summary>
        public static Class GetByName(Event eventObj, string name)
        {
            SqlBuilder sql = new SqlBuilder();
            Class selectHelper = new Class(eventObj);
            sql.AddSimpleSelect(selectHelper);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(selectHelper.eventId, eventObj.ID);
            sql.Append(" AND ");
            sql.AddWhereEquals(selectHelper.name, name);

            Class[] results = GetDataSet<Class>(eventObj.Database, sql, delegate { return new Class(eventObj); });

            // Both no match and several matches give null, so a caller cannot tell a missing name
            // from a clash.
            if (results.Length == 1)
                return results[0];
            else
                return null;
        }

        public static Class[] GetClassesForEvent(Event eventObj)
        {
            return GetClassesForEventFast(eventObj, Course.GetCoursesForEvent(eventObj));
        }

        /// <summary>
        /// One query for all the event's classes; each class is given its course from the courses
        /// passed in, so no course is read again.
        /// </summary>
        public static Class[] GetClassesForEventFast(Event eventObj, Course[] courses)
        {
            // The indexer is used rather than Add, so a course ID repeated in the array keeps the
            // last course instead of throwing.
            Dictionary<Guid, Course> courseLookup = new Dictionary<Guid, Course>();
            foreach (Course course in courses)
                courseLookup[course.ID] = course;

            SqlBuilder sql = new SqlBuilder();
            Class selectHelper = new Class(eventObj);
            sql.AddSimpleSelect(selectHelper);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(selectHelper.eventId, eventObj.ID);

            Class[] classes = GetDataSet<Class>(eventObj.Database, sql, delegate { return new Class(eventObj); }, null,
                delegate(Class classObj)
                {
                    Course course;
                    // A class whose course is not among those passed keeps a null course, and the
                    // Course getter loads it on first use.
                    if (courseLookup.TryGetValue(classObj.courseId.Value, out course))
                        classObj.course = course;
                });

            Sort(eventObj, classes);
            return classes;
        }

        public static Class[] GetClassesForCourse(Course course)
        {
            SqlBuilder sql = new SqlBuilder();
            Class selectHelper = new Class(course.Event);
            sql.AddSimpleSelect(selectHelper);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(selectHelper.courseId, course.ID);

            // Each class gets the course it was queried by, so reading Course does not query it
            // again.
            Class[] classes = GetDataSet<Class>(course.Database, sql, delegate { return new Class(course.Event) { course = course }; });

            Sort(course.Event, classes);
            return classes;
        }

        public static int ClassCount(Course course)
        {
            SqlBuilder sql = new SqlBuilder();
            Class selectHelper = new Class(course.Event);
            sql.AddCount(selectHelper);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(selectHelper.courseId, course.ID);
            return CountQuery(course.Database, sql);
        }

        private static void Sort(Event eventObj, Class[] classes)
        {
            // Whether any true class exists is worked out over the whole array before sorting and
            // handed to the sorter.
            Array.Sort(classes, new CourseClassSortHelper.ClassSorter(eventObj, AreAnyTrueClasses(classes)));
        }

        /// <summary>
        /// A class named as its course stands for the course itself.
        /// </summary>
        public static bool IsDefaultClassName(Course course, string className)
        {
            // String equality here is ordinal and case-sensitive, unlike the case-insensitive
            // rename test in SaveValidate. A null course is never a default class.
            return course != null && course.Name == className;
        }

        public static Class CreateDefaultClass(Course course)
        {
            Class classObj = new Class(course.Event);
            classObj.Course = course;
            // Giving the class the course name is what makes it the default class. Renaming either
            // the class or the course later turns it into a true class.
            classObj.Name = course.Name;
            return classObj;
        }

        /// <summary>
        /// True when any class is more than its course's default class.
        /// </summary>
        public static bool AreAnyTrueClasses(Class[] classes)
        {
            foreach (Class classObj in classes)
            {
                // The loop stops at the first true class. An empty array gives false.
                if (classObj.ShouldPrintClassName)
                    return true;
            }

            return false;
        }

        public static bool CanCheckClassRequirements(CombinedEvent combinedEvent)
        {
            // Requirements can only be checked when the combined event records gender and date of
            // birth.
            return combinedEvent.UseGenderDOB;
        }

        public static bool AnyClassesWithRequirements(Class[] classes)
        {
            foreach (Class classObj in classes)
            {
                // The loop stops at the first class with requirements. An empty array gives false.
                if (classObj.Requirements != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// "Course/Class" for a true class, the course name for a default class, blank for none.
        /// </summary>
        public static string CourseClassFormat(Class classObj)
        {
            if (classObj == null)
                return string.Empty;

            if (classObj.ShouldPrintClassName)
                return classObj.Course.Name + "/" + classObj.Name;

            return classObj.Course.Name;
        }

        #endregion

        #region Fields

        private Event eventObj;
        private Course course;

        private DataFieldGuid eventId;
        private DataFieldGuid courseId;
        private DataFieldString name;
        private DataFieldTimeNullable massStartTime;
        private DataFieldXml<ClassRequirements> requirements;
        private DataFieldInt sortIndex;
        private DataFieldIntNullable colourCourseTypeOverride;
        private DataFieldIntNullable badgeClassTypeOverride;

        private DataIndex index1;
        private DataIndex index2;

        #endregion

        public Class(Event eventObj)
            : base(eventObj.Database, "Class", true)
        {
            this.eventObj = eventObj;

            eventId = new DataFieldGuid(this, "EventID", eventObj);
            // The event ID is set at construction, so every instance, select helpers included, is
            // tied to its event.
            eventId.Value = eventObj.ID;
            courseId = new DataFieldGuid(this, "CourseID", new Course(eventObj));
            name = new DataFieldString(this, "Name", NameLength, false);
            massStartTime = new DataFieldTimeNullable(this, "MassStartTime", false);
            requirements = new DataFieldXml<ClassRequirements>(this, "Requirements", "ClassRequirementsConfig.xsd");
            sortIndex = new DataFieldInt(this, "SortIndex", 0, false);
            colourCourseTypeOverride = new DataFieldIntNullable(this, "ColourCourseTypeOverride", false);
            badgeClassTypeOverride = new DataFieldIntNullable(this, "BadgeClassTypeOverride", false);

            // Class names are unique per event.
            index1 = new DataIndex(this, 1, true, eventId, name);
            // This index is not unique because many classes may share one course. It covers the
            // by-course lookups in GetClassesForCourse and ClassCount.
            index2 = new DataIndex(this, 2, false, courseId);
        }

        public override DataCollection[] Collections
        {
            get { return null; }
        }

        /// <summary>
        /// The patches of these numbers are lost (they altered tables whose code was missing, such
        /// as this one and Entry). A new database builds its tables whole from their fields, so
        /// here they only keep the database's patch sequence unbroken.
        /// </summary>
        protected override Database.Patch[] GetPatches()
        {
            // The base table's patches come first and these numbers are appended after them in
            // ascending order.
            List<Database.Patch> patches = new List<Database.Patch>(base.GetPatches());
            foreach (int patchNumber in new int[] { 249, 250, 257, 258, 259, 260, 285, 288, 289, 290, 297, 350, 356, 357, 358 })
                patches.Add(CreatePatch(patchNumber));
            return patches.ToArray();
        }

        protected override DataTable ParentObject
        {
            get { return eventObj; }
        }

        public override string RecordRepresentation
        {
            get { return Name; }
        }

        public Event Event
        {
            get { return eventObj; }
        }

        public string Name
        {
            get { return name.Value; }
            set { name.Value = value; }
        }

        public Course Course
        {
            get
            {
                // The course is loaded once and cached. It stays null while courseId has not been
                // set.
                if (course == null && courseId.IsInitialised)
                    course = Course.GetById(eventObj, courseId.Value);

                return course;
            }
            set
            {
                // The cached course and courseId are set together so they always name the same
                // course. A null value throws when its ID is read.
                course = value;
                courseId.Value = value.ID;
            }
        }

        public TimeSpan? MassStartTime
        {
            get { return massStartTime.Value; }
            set { massStartTime.Value = value; }
        }

        public ClassRequirements Requirements
        {
            get { return requirements.Value; }
            set { requirements.Value = value; }
        }

        public string RequirementsRaw
        {
            get { return requirements.RawValue; }
            set { requirements.RawValue = value; }
        }

        public string[] RequirementsErrors
        {
            get { return requirements.DeserialiseErrors; }
        }

        public int SortIndex
        {
            get { return sortIndex.Value; }
            set { sortIndex.Value = value; }
        }

        public ColourCalcHelper.CourseClassType? ColourCourseClassTypeOverride
        {
            // The stored int is cast straight back to the enum with no range check, so an integer
            // with no named member still comes back as a value.
            get { return colourCourseTypeOverride.Value == null ? null : (ColourCalcHelper.CourseClassType?) colourCourseTypeOverride.Value.Value; }
            set { colourCourseTypeOverride.Value = value.HasValue ? (int?) (int) value.Value : null; }
        }

        public BadgeCalcHelper.ClassType? BadgeClassTypeOverride
        {
            get { return badgeClassTypeOverride.Value == null ? null : (BadgeCalcHelper.ClassType?) badgeClassTypeOverride.Value.Value; }
            set { badgeClassTypeOverride.Value = value.HasValue ? (int?) (int) value.Value : null; }
        }

        /// <summary>
        /// The class name is shown beside the course only for a true class.
        /// </summary>
        public bool ShouldPrintClassName
        {
            // This may load the course. With no course it is true, because IsDefaultClassName is
            // false for a null course.
            get { return !IsDefaultClassName(Course, Name); }
        }

        /// <summary>
        /// Without requirements every set of competitors is allowed.
        /// </summary>
        public bool RequirementsMet(GenderDateOfBirth[] genderDobs)
        {
            ClassRequirements classRequirements = Requirements;
            if (classRequirements == null)
                return true;

            // Gender is checked before age. Each check is skipped when its section or its
            // requirement is absent, so a partly filled config only tests what it holds.
            if (classRequirements.ClassRequirementGender != null && classRequirements.ClassRequirementGender.GenderRequirement != null &&
                !GenderAndAgeRequirementsHelper.GenderRequirementsMet(classRequirements.ClassRequirementGender.GenderRequirement, genderDobs))
                return false;

            ClassRequirementsClassRequirementAge age = classRequirements.ClassRequirementAge;
            // Age is judged against the combined event's DateForAge, together with this class's
            // EntryAge and AgeAt settings.
            if (age != null && age.AgeRequirement != null &&
                !GenderAndAgeRequirementsHelper.AgeRequirementsMet(age.AgeRequirement, genderDobs, Event.CombinedEvent.DateForAge, age.EntryAge, age.AgeAt))
                return false;

            return true;
        }

        #region ICourseClass

        public Course CourseDetails
        {
            get { return Course; }
        }

        public bool MatchesEntry(EntryEvent entry)
        {
            return entry.Class == this;
        }

        public EntryEvent[] GetEntries(Dictionary<Guid, StoredResultCacheItem> storedResultCache = null)
        {
            return EntryEvent.GetEntriesByClass(this, storedResultCache);
        }

        public string[] GetCategories()
        {
            return EntryEvent.GetCategories(this);
        }

        Guid ICourseClass.ID { get { return ID; } }
        Database ICourseClass.Database { get { return Database; } }

        #endregion

        /// <summary>
        /// Each entry is recalculated in its own transaction; a failure goes to failDelegate and
        /// the others carry on.
        /// </summary>
        public void Recalc(Database.TransactionFailDelegate failDelegate)
        {
            foreach (EntryEvent entryEvent in GetEntries())
            {
                Database.RunTransaction(entryEvent.Recalc, null, failDelegate);
            }
        }

        protected override void SaveValidate()
        {
            base.SaveValidate();

            // IsNewRecord is tested first, so OldValue is never read for an unsaved record. A
            // rename that only changes letter case skips the duplicate lookup.
            if (IsNewRecord || Name.ToLower() != name.OldValue.ToLower())
            {
                Class otherClass = GetByName(Event, Name);

                // The lookup can find this record under its own name, so only a different class
                // counts as a duplicate.
                if (otherClass != null && otherClass != this)
                    throw new InvalidOperationException("Cannot have duplicate class names!");
            }
        }

        internal class ClassPrototype
        {
            private Class proto;

            public ClassPrototype(Event eventObj)
            {
                proto = new Class(eventObj);
            }

            public Class Prototype
            {
                get { return proto; }
            }

            public DataField Id
            {
                get { return proto.IDField; }
            }

            public DataField CourseId
            {
                get { return proto.courseId; }
            }

            public DataField Name
            {
                get { return proto.name; }
            }
        }
    }
}
