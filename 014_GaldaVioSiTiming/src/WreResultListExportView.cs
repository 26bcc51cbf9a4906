/*
 * Writes results for chosen courses or classes to an XML file through the IofXmlImportExport
 * Version30 exporter. CanShowView offers the view only when the combined event contains the
 * WelshRogaineAssociation membership type. OpenView clears the form and loads the event's courses
 * into the multi-select. WriteFile validates the form, then builds the XML in a background
 * process. A second delegate, given the same captured document, saves it to the chosen filename.
 */
using GaldaVio.SiTimingBase;
using System;
using System.Xml;

namespace GaldaVio.SiTiming
{
    public class WreResultListExportView : WinBase.View<SiTiming>, WinBase.IWriteFileView
    {
        private CourseClassSelectionHelper courseClassSelectionHelper;
        private CourseClassMultiSelectControl courseClasses;
        private WinBase.TextBoxBrowseFile filename;

        public WreResultListExportView(SiTiming application, WinBase.View parentView)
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
            return "WRE Results Export";
        }

        protected override bool CanShowView()
        {
            bool can = base.CanShowView();
            
            // Hides the view unless the combined event includes this membership type, whatever the
            // base check returned.
            if (!this.DataTableCacheGet<CombinedEvent>().ContainsMembershipType(MembershipType.MembershipTypeEnum.WelshRogaineAssociation))
            {
                can = false;
            }

            return can;
        }

        protected override void OpenView(bool closingChildView)
        {
            base.OpenView(closingChildView);
            
            ClearView();

            // Courses are loaded into the helper before Configure so the control shows the current
            // event's list.
            this.courseClassSelectionHelper.GetCourses(this.DataTableCacheGet<SiTimingBase.Event>());
            this.courseClasses.Configure();
        }

        public void WriteFile()
        {
            if (ValidateView())
            {
                // Shared between the export delegate, which assigns it, and the save delegate,
                // which writes it out.
                XmlDocument xml = null;
                Application.BackgroundProcess("Exporting", delegate
                {
                    xml = IofXmlImportExport.Version30.ExportResultList(
                        this.Application,
                        this.DataTableCacheGet<SiTimingBase.Event>(),
                        CompetitiveFlags.SplitTimes, // helper does not differentiate between OK & competitive, but we still want results not start lists.
                        false,
                        IofXmlImportExport.Version30.ResultsExportType.Stage,
                        this.courseClasses.Value);
                }, delegate
                {
                    // Errors from saving, such as a bad path, are logged here;
                    // Application.LogException is also passed as the background process's own
                    // error handler.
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
