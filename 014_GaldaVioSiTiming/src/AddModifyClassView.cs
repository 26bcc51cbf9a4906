/*
 * Provides the form for adding a class to an event or modifying an existing one. The constructor
 * builds the delete sub-view, which is offered through IDeleteSubView only in modify mode.
 * OpenViewShowData fills the course list from the cached event's courses, fixes the course when it
 * may not be changed, sets the mass-start time format and loads the cached Class when modifying.
 * ExtraValidation blocks a name used by another class at the event, SaveQuestions warns about a
 * mass start on a default-named class, and Save writes every field inside a database transaction.
 */
using System.Collections.Generic;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;
using System;
using ClassRequirementsConfig = GaldaVio.SiTimingBase.ClassRequirementsConfig;

namespace GaldaVio.SiTiming
{
    public class AddModifyClassView : View<SiTiming>, ISaveView, IDeleteSubView
    {
        #region Private Fields

        /// <summary>
        /// Created once in the constructor in Class mode and handed out unchanged through
        /// DeleteView.
        /// </summary>
        private DeleteCourseOrClassView deleteView;

        private bool isModify;
        /// <summary>
        /// When false, the course list is disabled and preset to the cached Course.
        /// </summary>
        private bool modifyCourseAllowed;

        private DropDownList<Course> course;
        private TextBoxText className;
        private TextBoxTime massStartTime;
        private XmlEditor<ClassRequirementsConfig.ClassRequirements> requirements;

        #endregion

        #region Constructor

        public AddModifyClassView( SiTiming application, View parentView, bool isModify, bool modifyCourseAllowed )
            : base( application, parentView, false )
        {
            this.isModify = isModify;
            this.modifyCourseAllowed = modifyCourseAllowed;

            this.deleteView = new DeleteCourseOrClassView( application, this, DeleteCourseOrClassView.Mode.Class );
        }

        #endregion

        #region Build

        override protected void DelayedBuild()
        {
            this.course = new DropDownList<Course>( this );
            this.course.Label = "Course";
            this.course.Enabled = this.modifyCourseAllowed;

            this.className = new TextBoxText( this );
            this.className.Label = "Class Name";
            this.className.Length = 30;

            this.massStartTime = new TextBoxTime( this );
            this.massStartTime.Label = "Mass Start Time";
            this.massStartTime.Required = false;

            // The editor is given the schema file name, and its value is read from and written to
            // Class.RequirementsRaw as raw text.
            this.requirements = new XmlEditor<ClassRequirementsConfig.ClassRequirements>( this, "ClassRequirementsConfig.xsd" );
            this.requirements.Label = "Gender/Age Requirements";
        }

        #endregion

        #region View Overrides

        public override string GetName()
        {
            if ( !isModify )
            {
                return "Add Class";
            }

            return "Modify Class";
        }

        override protected Type OpenViewCheckDataNotDeletedType
        {
            get
            {
                return typeof( Class );
            }
        }

        override protected void OpenViewShowData()
        {
            base.OpenViewShowData();

            Event eventObject = DataTableCacheGet<Event>();

            List<DropDownList<Course>.DropDownListData> data = new List<DropDownList<Course>.DropDownListData>();
            // Each drop-down entry shows the course name and carries the Course object as its
            // value.
            foreach ( Course course in Course.GetCoursesForEvent( eventObject ) )
            {
                data.Add( new DropDownList<Course>.DropDownListData( course.Name, course ) );
            }
            this.course.Data = data.ToArray();

            if ( !this.modifyCourseAllowed )
            {
                // In modify mode this is overwritten below by the class's own course, which
                // normally points to the same course when changes are not allowed.
                this.course.Value = DataTableCacheGet<Course>();
            }

            // Mass start times are shown and entered in the combined event's time-of-day format,
            // using the FiveSecond format type.
            this.massStartTime.TimeFormat = eventObject.CombinedEvent.TimeFormatTimeOfDay( TimeFormatType.FiveSecond );

            if ( isModify )
            {
                Class o = DataTableCacheGet<Class>();
                this.course.Value = o.Course;
                this.className.Value = o.Name;
                this.massStartTime.Value = o.MassStartTime;
                this.requirements.Value = o.RequirementsRaw;
            }
        }

        override protected bool ExtraValidation()
        {
            bool ok = base.ExtraValidation();

            // An empty name skips the check. A match counts as a clash unless it is the class
            // being edited. For example, saving class A under its own name passes, but renaming it
            // to B's name fails.
            if ( !string.IsNullOrEmpty( this.className.Value ) )
            {
                Class classByName = Class.GetByName( DataTableCacheGet<Event>(), this.className.Value );
                if ( classByName != null )
                {
                    if ( !this.isModify || DataTableCacheGet<Class>() != classByName )
                    {
                        this.className.ValidationError = "This class already exists at this event.";
                        ok = false;
                    }
                }
            }

            return ok;
        }

        #endregion

        #region Save

        public override WinBase.MultipleQuestion[] SaveQuestions
        {
            get
            {
                List<MultipleQuestion> questions = new List<MultipleQuestion>( base.SaveQuestions );

                // The warning appears only when a mass start time is entered and
                // IsDefaultClassName is true for the chosen course and name.
                if ( this.massStartTime.Value != null &&
                    Class.IsDefaultClassName( this.course.Value, this.className.Value ) )
                {
                    questions.Add( new WinBase.MultipleQuestion( "This Course will only produce Course level results, but you have entered a mass start time against the Class. It is recommened to set the mass start time against the Course. Continue anyway?", true, null, null ) );
                }

                return questions.ToArray();
            }
        }

        /// <summary>
        /// All writes happen inside the delegate given to RunTransaction, which supplies the
        /// transaction used by classForSave.Save.
        /// </summary>
        public void Save()
        {
            Class classForSave = null;
            Course oldCourse = null;
            TimeSpan? oldMassStartTime = null;

            Application.Database.RunTransaction( delegate ( DataTransaction transaction )
            {
                if ( !this.isModify )
                {
                    // A new class is bound to the cached event; in modify mode the cached Class is
                    // reused instead.
                    classForSave = new Class( DataTableCacheGet<Event>() );
                }
                else
                {
                    classForSave = DataTableCacheGet<Class>();
                    oldCourse = classForSave.Course;
                    oldMassStartTime = classForSave.MassStartTime;
                }
                // Every field is overwritten from the form, so clearing the mass start time saves
                // null.
                classForSave.Course = this.course.Value;
                classForSave.Name = this.className.Value;
                classForSave.MassStartTime = this.massStartTime.Value;
                classForSave.RequirementsRaw = this.requirements.Value;
                classForSave.Save( transaction, false, false );
            }, null, Application.LogException );
        }

        #endregion

        #region IDeleteSubView

        /// <summary>
        /// Delete is offered only when an existing class is open.
        /// </summary>
        public override bool DeleteEnabled
        {
            get
            {
                return this.isModify;
            }
        }

        public View DeleteView
        {
            get
            {
                return this.deleteView;
            }
        }

        #endregion
    }
}
