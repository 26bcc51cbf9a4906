/*
 * Shows a course's name read-only and lets the user rename one of its variations, with a nested
 * child view that deletes that variation. The VariationName setter must be called before the view
 * opens: it stores the name, forwards it to the delete view and passes it to the base class.
 * OpenView reloads the cached course after a child view closes and closes this view when the
 * course or variation is gone or fewer than two variations remain. Renaming and deleting each run
 * inside one database transaction, with a second callback that acts afterwards and exceptions
 * going to Application.LogException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;
using GaldaVio.Data;
using WinForms = System.Windows.Forms;
using View = GaldaVio.WinBase.View;

namespace GaldaVio.SiTiming
{
    public class CourseVariationView : CourseOrVariationViewBase, ISaveView, IDeleteSubView
    {
        /// <summary>
        /// Display only: it is disabled in DelayedBuild, so the variation name box is the only
        /// editable field.
        /// </summary>
        private TextBoxText courseName;
        private TextBoxText variationNameBox;
        /// <summary>
        /// The name the view currently works on; Save looks the variation up by this value before
        /// renaming, and it is replaced only through the VariationName setter.
        /// </summary>
        private string variationName;
        /// <summary>
        /// Created in the constructor, so the VariationName setter can forward names to it at any
        /// time after construction.
        /// </summary>
        private DeleteVariationView deleteView;

        public View DeleteView => deleteView;

        public string VariationName
        {
            set
            {
                variationName = value;
                deleteView.VariationName = value;

                SetVariationNameInternal(value);
            }
        }

        public CourseVariationView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            AddMiscMenuItems();
            deleteView = new DeleteVariationView(application, this);
        }

        protected override void DelayedBuild()
        {
            courseName = new TextBoxText(this);
            courseName.Label = "Course Name";
            courseName.Enabled = false;

            variationNameBox = new TextBoxText(this);
            variationNameBox.Label = "Variation Name";
            variationNameBox.Length = 10;

            base.DelayedBuild();
        }

        public override string GetName()
        {
            return "Course Variation Details";
        }

        protected override void OpenView(bool closingChildView)
        {
            base.OpenView(closingChildView);

            // A child view such as the delete view may have changed the course, so the cached copy
            // is reloaded before it is read.
            if (closingChildView)
                DataTableCacheRefresh();

            Course course = DataTableCacheGet<Course>();
            // The view stays open only while the course exists, still has this variation and has
            // at least two variations; for example, if variations A and B exist and B is deleted,
            // one name is left, 1 < 2, and the view closes.
            if (course == null ||
                course.GetVariationByName(variationName) == null ||
                course.VariationNames.Length < 2
                )
                Application.CloseView();
            else
            {
                ClearView();
                courseName.Value = course.Name;
                variationNameBox.Value = variationName;

                RefreshControls();
            }
        }

        /// <summary>
        /// After a variation is copied this view closes instead of refreshing.
        /// </summary>
        protected override void AfterVariationCopy()
        {
            Application.CloseView();
        }

        public void Save()
        {
            // The first callback renames and saves inside the transaction; the second then pushes
            // the new name through the VariationName setter so this view, the delete view and the
            // base class all use it.
            Application.Database.RunTransaction((transaction) =>
            {
                Course course = DataTableCacheGet<Course>();
                // The variation is found by the old name still held in variationName, then renamed
                // to the text box value.
                CourseControl.SetVariationName(course.GetVariationByName(variationName), variationNameBox.Value);
                course.SaveAndAllControls(transaction);
            }, () =>
            {
                VariationName = variationNameBox.Value;
            }, Application.LogException);
        }

        /// <summary>
        /// Child view that deletes every course control of the named variation and can also delete
        /// control masters left unused by any course.
        /// </summary>
        private class DeleteVariationView : View<SiTiming>
        {
            private string variationName;
            private CheckBox2 deleteControlMasters;

            public string VariationName { set { variationName = value; } }

            public DeleteVariationView(SiTiming application, View parentView)
                : base(application, parentView)
            { }

            protected override void DelayedBuild()
            {
                deleteControlMasters = new CheckBox2(this);
                deleteControlMasters.Label = "Delete unused Control Masters?";

                Button btnDelete = new Button(this);
                btnDelete.Label = "Delete";
                btnDelete.SetImage("Delete.gif");
                btnDelete.ClickDelegate = Delete;
            }

            public override string GetName()
            {
                return "Delete Variation";
            }

            private void Delete()
            {
                Application.Database.RunTransaction((transaction) =>
                {
                    Course course = DataTableCacheGet<Course>();
                    List<ControlMaster> possibleControlMastersToDelete = new List<ControlMaster>();

                    // Each distinct control master is collected before its course controls are
                    // deleted, so it can be checked once they are gone; two controls sharing one
                    // master add it only once.
                    foreach (CourseControl cc in course.GetVariationByName(variationName))
                    {
                        if (!possibleControlMastersToDelete.Contains(cc.ControlMaster))
                            possibleControlMastersToDelete.Add(cc.ControlMaster);
                        cc.Delete(transaction, false);
                    }

                    // If user has chosen to delete control masters
                    if (deleteControlMasters.Value)
                    {
                        // Then for each possible control master that was affected
                        foreach (ControlMaster cm in possibleControlMastersToDelete)
                        {
                            // Check whether that master is used in this or any other courses -
                            // if not, delete it too.
                            if (Course.GetCoursesWithControl(cm).Length == 0)
                                cm.Delete(transaction, false);
                        }
                    }
                }, () =>
                {
                    // Closing returns to the parent view, whose OpenView reloads the course and
                    // closes itself if the variation is gone.
                    Application.CloseView();
                }, Application.LogException);
            }
        }
    }
}
