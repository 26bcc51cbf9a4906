/*
 * Shared form for adding or modifying a class within an event, with name, mass start time and XML
 * requirements. Subclasses supply the Course and decide whether a class found under the same name
 * is a conflict. ExtraValidation looks up the entered name in the event and asks IsDuplicateClass,
 * and SaveQuestions adds a warning before saving. Subclasses call UpdateClass inside their
 * transaction to copy the fields onto a class object and save it.
 */
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
   public abstract class AddModifyClassViewBase<T> : View<SiTiming, SiTimingDatabase, T>
      where T : DataTableCacheGetEvent {
      protected TextBoxText className;
      protected TextBoxTime massStartTime;
      protected XmlEditor<SiTimingBase.ClassRequirementsConfig.ClassRequirements> requirements;

      public AddModifyClassViewBase(SiTiming application, View parentView) : base(application, parentView, false) { }

      protected override void DelayedBuild() {
         className = new TextBoxText(this) {
            Label = "Class Name",
            Length = 30
         };

         massStartTime = new TextBoxTime(this) {
            Label = "Mass Start Time",
            Required = false
         };

         // The editor is given a schema file name, so the entered XML is tied to that schema.
         requirements = new XmlEditor<SiTimingBase.ClassRequirementsConfig.ClassRequirements>(this, "ClassRequirementsConfig.xsd") {
            Label = "Gender/Age Requirements"
         };
      }

      protected override void OpenViewShowData() {
         base.OpenViewShowData();

         // The mass start time box uses the time-of-day display format of the event's combined
         // event.
         massStartTime.TimeFormat = DataTableCacheGet.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);
      }

      /// <summary>
      /// Builds one drop-down entry per course of the event, labelled with the course name, for
      /// subclasses whose course can be chosen.
      /// </summary>
      protected DropDownList<Course>.DropDownListData[] GetCourseData() {
         List<DropDownList<Course>.DropDownListData> ret = new List<DropDownList<Course>.DropDownListData>();

         foreach(Course course in Course.GetCoursesForEvent(DataTableCacheGet.Event)) {
            ret.Add(new DropDownList<Course>.DropDownListData(course.Name, course));
         }

         return ret.ToArray();
      }

      protected override bool ExtraValidation() {
         bool ret = base.ExtraValidation();

         // A blank name is skipped here and is not looked up.
         if (!string.IsNullOrEmpty(className.Value)) {
            SiTimingBase.Class classObj = SiTimingBase.Class.GetByName(DataTableCacheGet.Event, className.Value);
            // Whether a match counts as a duplicate depends on the subclass; a view that modifies
            // a class can find that class itself under its own name.
            if (classObj != null && IsDuplicateClass(classObj)) {
               className.ValidationError = "This class already exists at this event.";
               ret = false;
            }
         }

         return ret;
      }

      public override MultipleQuestion[] SaveQuestions {
         get {
            List<MultipleQuestion> ret = new List<MultipleQuestion>(base.SaveQuestions);

            // The warning appears only when a time is entered and the name is the course's default
            // class name, where results are produced at course level only.
            if (massStartTime.Value.HasValue && SiTimingBase.Class.IsDefaultClassName(Course, className.Value)) {
               ret.Add(new MultipleQuestion("This Course will only produce Course level results, but you have entered a mass start time against the Class. It is recommened to set the mass start time against the Course. Continue anyway?", true));
            }

            return ret.ToArray();
         }
      }

      protected void UpdateClass(DataTransaction transaction, SiTimingBase.Class classObj) {
         classObj.Course = Course;
         classObj.Name = className.Value;
         classObj.MassStartTime = massStartTime.Value;
         // The requirements are stored as the raw editor text.
         classObj.RequirementsRaw = requirements.Value;
         classObj.Save(transaction);
      }

      protected abstract Course Course { get; }
      protected abstract bool IsDuplicateClass(SiTimingBase.Class duplicateFound);
   }
}
