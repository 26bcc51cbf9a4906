/*
 * Prints certificates in one batch for the course classes of an event whose certificate layout is
 * not for combined events. A course-class selection helper and a multi-select control are created
 * together and filled in OpenViewShowData. PrintBatch turns the selected classes into result sets,
 * collects the entries of each set and sends them all to one event certificate print.
 */
using System.Collections.Generic;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class PrintCertificateBatchViewEvent : PrintCertificateBatchViewBase
    {
        private CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper;
        private CourseClassResultsMultiSelectControl courseClasses;

        public PrintCertificateBatchViewEvent(SiTiming application, View parentView)
            : base(application, parentView)
        { }

        protected override void CreateSelectionControls()
        {
            courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(this);
            courseClasses = new CourseClassResultsMultiSelectControl(this, courseClassSelectionHelper);
        }

        protected override bool CanShowView()
        {
            bool show = base.CanShowView();
            Event eventObj = DataTableCacheGet.Event;
            // The view shows only when a certificate layout exists and is not for combined events,
            // which is the reverse of the combined-event batch view's test.
            if (eventObj.CertificateLayout == null
                || eventObj.CertificateLayout.CombinedEvent)
                show = false;
            return show;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            courseClassSelectionHelper.GetCourses();
            courseClasses.Configure();
        }

        protected override void PrintBatch()
        {
            List<EntryEvent> entryEventResults = new List<EntryEvent>();
            // GetResultsSets receives the category-results flag. Each set's course class and
            // categories feed one results query, and the entries are appended in set order.
            foreach (CourseClassResultsSet set in CourseClassResultsSet.GetResultsSets(courseClasses.Value, 
                courseClasses.Selections.CategoryResults))
                entryEventResults.AddRange(EntryEvent.GetResults(set.CourseClass, set.Categories, 
                    courseClasses.Selections.Eligibility, TopN, 
                    courseClasses.Selections.HandicapResults).ReturnValue);
            PrintCertificateEvent.PrintBatch(Application, Printer, DataTableCacheGet.Event, 
                entryEventResults.ToArray());
        }
    }
}
