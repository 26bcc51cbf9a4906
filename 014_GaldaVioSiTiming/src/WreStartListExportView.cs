/*
 * Writes a start list for chosen courses or classes to an XML file through the IofXmlImportExport
 * Version30 exporter. CanShowView offers the view only when the event uses allocated start times
 * and its combined event contains the WelshRogaineAssociation membership type. OpenView clears the
 * form and loads the event's courses into the multi-select. WriteFile validates the form, builds
 * the XML in a background process and saves it in a second delegate that shares the captured
 * document.
 */
using GaldaVio.SiTimingBase;
using System;
using System.Collections.Generic;
using System.Xml;

namespace GaldaVio.SiTiming
{
    public class WreStartListExportView : WinBase.View<SiTiming>, WinBase.IWriteFileView
    {
        private CourseClassSelectionHelper courseClassSelectionHelper;
        private CourseClassMultiSelectControl courseClasses;
        private WinBase.TextBoxBrowseFile filename;

        public WreStartListExportView(SiTiming application, WinBase.View parentView)
            : base(application, parentView)
        { }

        protected override void DelayedBuild()
        {
            // The selection helper must exist before the multi-select control, which is built on
            // it.
            this.courseClassSelectionHelper = new CourseClassSelectionHelper();
            this.courseClasses = new CourseClassMultiSelectControl(this, this.courseClassSelectionHelper);

            this.filename = new WinBase.TextBoxBrowseFile(this, false);
            this.filename.Label = "Filename";
            this.filename.SetFileExtension(".xml");

            new WinBase.Button(this).SetAction(WinBase.WinAction.WriteFile);
        }

        public override string GetName()
        {
            return "WRE Start List Export";
        }

        protected override bool CanShowView()
        {
            bool can = base.CanShowView();

            var events = this.DataTableCacheGet<SiTimingBase.Event>();
            
            // A start list needs allocated start times, so an event without them hides the view.
            if (!events.UseAllocatedStartTimes)
            {
                can = false;
            }
            
            // Either failed condition alone is enough to hide the view; both checks run
            // regardless.
            if (!events.CombinedEvent.ContainsMembershipType(MembershipType.MembershipTypeEnum.WelshRogaineAssociation))
            {
                can = false;
            }

            return can;
        }

        protected override void OpenView(bool closingChildView)
        {
            base.OpenView(closingChildView);
            
            ClearView();

            // Courses are loaded before Configure so the control lists the current event's
            // courses.
            this.courseClassSelectionHelper.GetCourses(this.DataTableCacheGet<SiTimingBase.Event>());
            this.courseClasses.Configure();
        }

        public void WriteFile()
        {
            if (ValidateView())
            {
                // Assigned in the export delegate and read in the save delegate.
                XmlDocument xml = null;
                Application.BackgroundProcess("Exporting", delegate
                {
                    xml = IofXmlImportExport.Version30.ExportStartList(this.Application, this.DataTableCacheGet<SiTimingBase.Event>(), true, this.courseClasses.Value);
                }, delegate
                {
                    // Errors from saving are logged; Application.LogException is also passed as
                    // the background process's own error handler.
                    try
                    {
                        xml.Save(this.filename.Value);
                        Application.ShowMessage("File exported.");
                    }
                    catch (Exception ex)
                    {
                        Application.LogException(ex);
                    }
                }, Application.LogException);
            }
        }
    }
}
