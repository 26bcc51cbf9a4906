/*
 * Views for modifying an existing class, at event level where the course can be changed, or at
 * course level where it is fixed. ModifyClassViewBase loads the class into the form, treats a name
 * match as a duplicate only when it is another class, and owns the delete sub-view. When saving,
 * it keeps the old course and mass start time and, after the class is saved, recalculates every
 * entry in the class if either changed. The event-level view also refuses a course change that
 * would make allocated start times not unique.
 */
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;

namespace GaldaVio.SiTiming
{
   public abstract class ModifyClassViewBase : AddModifyClassViewBase<DataTableCacheGetClass>, ISaveView, IDeleteSubView
   {
      private DeleteClassView deleteView;

// constructors
      public ModifyClassViewBase(SiTiming application, View parentView) : base(application, parentView) {
         // The delete sub-view is created once in the constructor with this view as its parent.
         deleteView = new DeleteClassView(application, this);
      }

// methods overriding View
      public override string GetName() => "Modify Class";

      protected override void OpenViewShowData() {
         base.OpenViewShowData();

         SiTimingBase.Class classObj = DataTableCacheGet.Class;
         className.Value = classObj.Name;
         massStartTime.Value = classObj.MassStartTime;
         requirements.Value = classObj.RequirementsRaw;
      }

// methods overriding AddModifyClassViewBase
      protected override bool IsDuplicateClass(SiTimingBase.Class duplicateFound) {
         // The class being edited may find itself under its own name; only a different class
         // object counts as a duplicate.
         return DataTableCacheGet.Class != duplicateFound;
      }

// methods implementing ISaveView
      public void Save() {
         // The old values are read before the transaction, because UpdateClass writes the new ones
         // onto this same class object.
         Course oldCourse = DataTableCacheGet.Class.Course;
         TimeSpan? oldMassStartTime = DataTableCacheGet.Class.MassStartTime;
         // The recalculation runs after the class is saved in the same transaction, so it sees the
         // new course and start time.
         RunTransactionShowErrorOrClose(transaction => {
            UpdateClass(transaction, DataTableCacheGet.Class);
            // All entries in the class are recalculated, because the course and start time feed their
            // results.
            if (Course != oldCourse || massStartTime.Value != oldMassStartTime) {
               foreach (EntryEvent entryEvent in EntryEvent.GetEntriesByClass(DataTableCacheGet.Class, null)) {
                  entryEvent.Recalc(transaction);
               }
            }
         });
      }

// properties overriding View
      protected override Type OpenViewCheckDataNotDeletedType => typeof(SiTimingBase.Class);

// properties implementing IDeleteSubView
      public View DeleteView => deleteView;
   }

   public class ModifyClassEventView : ModifyClassViewBase, ISaveView, IDeleteSubView
   {
      private DropDownList<Course> course;

// constructors
      public ModifyClassEventView(SiTiming application, View parentView) : base(application, parentView) {
      }

// methods overriding AddModifyClassViewBase
      protected override void DelayedBuild() {
         course = new DropDownList<Course>(this) {
            Label = "Course",
            GetData = GetCourseData
         };

         base.DelayedBuild();
      }

      protected override void OpenViewShowData() {
         base.OpenViewShowData();

         course.RefreshData();
         // The value is set after the refresh, so the list already holds the class's current
         // course.
         course.Value = DataTableCacheGet.Class.Course;
      }

      protected override bool ExtraValidation() {
         bool ret = base.ExtraValidation();

         // The check runs only when a different course with a unique-start control is picked;
         // keeping the same course skips it.
         if (course.ValueSelected && course.Value != DataTableCacheGet.Class.Course && course.Value.GotStartControlWithAllocatedUnique) {
            SiTimingBase.Class classObj = DataTableCacheGet.Class;
            foreach (EntryEvent entryEvent in EntryEvent.GetEntriesByClass(classObj, null)) {
               // Each entry's allocated start time is tested against the new course, and the loop
               // stops at the first clash because one error is enough.
               if (!EntryEvent.ValidateStartTimeUniqueCourse(course.Value, entryEvent.AllocatedStartTime, entryEvent)) {
                  course.ValidationError = "Cannot change the Class to this Course because it would create start time(s) which are not unique.";
                  ret = false;
                  break;
               }
            }
         }

         return ret;
      }

      protected override Course Course => course.Value;
   }

   public class ModifyClassCourseView : ModifyClassViewBase, ISaveView, IDeleteSubView
   {
      private TextBoxText course;

// constructors
      public ModifyClassCourseView(SiTiming application, View parentView) : base(application, parentView) {
      }

// methods overriding AddModifyClassViewBase
      protected override void DelayedBuild() {
         course = new TextBoxText(this) {
            Label = "Course",
            Enabled = false
         };

         base.DelayedBuild();
      }

      protected override void OpenViewShowData() {
         base.OpenViewShowData();

         // Read-only display of the class's current course name.
         course.Value = DataTableCacheGet.Class.Course.Name;
      }

      protected override Course Course => DataTableCacheGet.Class.Course;
   }
}
