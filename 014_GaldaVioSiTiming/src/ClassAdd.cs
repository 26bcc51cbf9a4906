/*
 * Views for adding a class, either at event level with a course picked from a drop-down or at
 * course level with the course fixed. AddClassViewBase treats any existing class with the entered
 * name as a duplicate and saves by creating a new class for the event. The two subclasses differ
 * only in how the course is shown and where Course comes from.
 */
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
   public abstract class AddClassViewBase<T> : AddModifyClassViewBase<T>, ISaveView
      where T : DataTableCacheGetEvent
   {
// constructors
      public AddClassViewBase(SiTiming application, View parentView) : base(application, parentView) {
      }

// methods overriding View
      public override string GetName() => "Add Class";

// methods overriding AddModifyClassViewBase
      protected override bool IsDuplicateClass(SiTimingBase.Class duplicateFound) {
         // A new class has no record yet, so any class found under the same name is a conflict.
         return true;
      }

// methods implementing ISaveView
      public void Save() {
         // The new class is created for the cached event and then filled and saved by UpdateClass
         // inside the transaction.
         RunTransactionShowErrorOrClose(transaction => UpdateClass(transaction, new SiTimingBase.Class(DataTableCacheGet.Event)));
      }
   }

   public class AddClassEventView : AddClassViewBase<DataTableCacheGetEvent>, ISaveView
   {
      private DropDownList<Course> course;

// constructors
      public AddClassEventView(SiTiming application, View parentView) : base(application, parentView) {
      }

// methods overriding AddModifyClassViewBase
      protected override void DelayedBuild() {
         // The course field is created before the base fields are built.
         course = new DropDownList<Course>(this) {
            Label = "Course",
            GetData = GetCourseData
         };

         base.DelayedBuild();
      }

      protected override void OpenViewShowData() {
         base.OpenViewShowData();

         // The list is refreshed after the base has opened, so it reflects the courses of the
         // event loaded then.
         course.RefreshData();
      }

      protected override Course Course => course.Value;
   }

   public class AddClassCourseView : AddClassViewBase<DataTableCacheGetCourse>, ISaveView
   {
      private TextBoxText course;

// constructors
      public AddClassCourseView(SiTiming application, View parentView) : base(application, parentView) {
      }

// methods overriding AddModifyClassViewBase
      protected override void DelayedBuild() {
         // Shown only for information; it cannot be edited because the course comes from the
         // cache.
         course = new TextBoxText(this) {
            Label = "Course",
            Enabled = false
         };

         base.DelayedBuild();
      }

      protected override void OpenViewShowData() {
         base.OpenViewShowData();

         course.Value = DataTableCacheGet.Course.Name;
      }

      protected override Course Course => DataTableCacheGet.Course;
   }
}
