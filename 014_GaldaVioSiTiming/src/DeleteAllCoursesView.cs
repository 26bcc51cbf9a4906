/*
 * Deletes every course of the current event, and optionally its control masters, after the user
 * confirms. DelayedBuild relabels the inherited checkboxes and shows the RDO option. Delete runs
 * its work in a background process. For each course, it registers the course in the view's cache,
 * deletes it through a fresh getter, then removes it from the cache. Control masters are then
 * handled the same way, filtered by the two checkbox values.
 */
using System.Windows.Forms;

using GaldaVio.Data;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;


namespace GaldaVio.SiTiming
{
    public class DeleteAllCoursesView : DeleteCourseViewBase<DataTableCacheGetEvent>
    {
        public DeleteAllCoursesView(SiTiming application, GaldaVio.WinBase.View parentView) : base(application, parentView)
        {
        }


        #region Main Display

        protected override void DelayedBuild()
        {
            base.DelayedBuild();
            deleteEntries.Text = DeleteEntriesText("All Courses");
            deleteControlMasters.Text = "Delete all Control Masters?";
            // The RDO checkbox is shown because Delete reads its value when filtering control
            // masters.
            deleteRDO.Visible = true;
            
        }

        #endregion


        public override string GetName()
        {
            return "Delete All Courses";
        }

        protected override bool IsDeleteAll
        {
            get { return true; }
        }

  
        #region Delete Course


        protected override void Delete()
        {
            Application.ShowQuestion(DeleteQuestion("All Courses", "to any Course"),
                delegate()
                {
                    BackgroundProcess(delegate() 
                    {
                        Event theEvent = DataTableCacheGet.Event;

                        foreach (Course course in Course.GetCoursesForEvent(theEvent))
                        {
                            // The setter is created before the getter and removed after the
                            // delete, so each pass works on only the current course.
                            DataTableCacheSetCourse dtCsetCourse = new DataTableCacheSetCourse(this, course);

                            DeleteCourse(new DataTableCacheGetCourse(this), null);

                            dtCsetCourse.RemoveFromCache();
                        }

                        DataTableCacheSetBase dtcSetBase;
                        if (deleteControlMasters.Value)
                        {
                            foreach (ControlMaster master in theEvent.ControlMasters)
                            {
                                // Masters flagged IncludingRdoMaster are deleted only when the RDO
                                // box is ticked; all other masters are deleted whenever control
                                // masters are selected.
                                if (deleteRDO.Value || !master.IncludingRdoMaster)
                                {
                                    dtcSetBase = new DataTableCacheSetControlMaster<DataTableCacheGetEvent>(this, master);

                                    DeleteControlMaster(new DataTableCacheGetControlMaster(this));

                                    dtcSetBase.RemoveFromCache();
                                }
                            }
                        }
                    });
                }
               ); 
        }

        /// <summary>
        /// Deletes one control master inside a transaction, passing the getter's
        /// ControlMasterDeleted method as RunTransaction's second argument.
        /// </summary>
        void DeleteControlMaster(DataTableCacheGetControlMaster getControlMaster)
        {
            RunTransaction(delegate(DataTransaction transaction)
                {
                    getControlMaster.ControlMaster.Delete(transaction, false);
                },
                getControlMaster.ControlMasterDeleted
            );

        }
        
        protected override void FinishedDeleting()
        {
            base.FinishedDeleting();
        }


        #endregion


    }
}
