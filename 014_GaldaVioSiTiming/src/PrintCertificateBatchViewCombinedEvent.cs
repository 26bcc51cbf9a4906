/*
 * Prints certificates in one batch for the classes of a combined event. CreateSelectionControls
 * builds a class selection helper and a multi-select control that shares it. OpenViewShowData then
 * loads courses into the helper and configures the control, so both steps must run before
 * PrintBatch reads the selections. PrintBatch gathers results for each selected class, either per
 * category or for the whole class, and hands them all to one combined-event certificate print.
 */
using System.Collections.Generic;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class PrintCertificateBatchViewCombinedEvent : PrintCertificateBatchViewBase
    {
        /// <summary>
        /// Shared with courseClasses, which reads the courses this helper loads in
        /// OpenViewShowData.
        /// </summary>
        private CombinedEventClassSelectionHelper<DataTableCacheGetEvent> combinedEventClassSelectionHelper;
        private CombinedEventClassResultsMultiSelectControl courseClasses;

        public PrintCertificateBatchViewCombinedEvent(SiTiming application, View parentView)
            : base(application, parentView)
        { }

        protected override void CreateSelectionControls()
        {
            combinedEventClassSelectionHelper = 
                new CombinedEventClassSelectionHelper<DataTableCacheGetEvent>(this);
            courseClasses = new CombinedEventClassResultsMultiSelectControl(this, 
                combinedEventClassSelectionHelper);
            // Set right after construction and before Configure runs in OpenViewShowData;
            // GetResults still passes the control's OnlyCompetedAllEvents value on.
            courseClasses.NeverShowOnlyCompetedAllEvents = true;
        }

        protected override bool CanShowView()
        {
            bool show = base.CanShowView();
            Event eventObj = DataTableCacheGet.Event;
            // The view shows only when the event has a certificate layout marked for combined
            // events. The event-level batch view makes the opposite test, so for any layout at
            // most one of the two views passes.
            if (eventObj.CertificateLayout == null
                || eventObj.CertificateLayout.CombinedEvent == false)
                show = false;
            return show;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            combinedEventClassSelectionHelper.GetCourses();
            courseClasses.Configure();
        }

        protected override void PrintBatch()
        {
            List<CombinedEventResult> entryEventResults = new List<CombinedEventResult>();
            // Results are appended class by class in selection order, and within a class category
            // by category; that is the order handed to the printer.
            foreach (CombinedEventClass classObj in courseClasses.Value)
            {
                // When category results are chosen, each category of the class is calculated
                // separately. Otherwise the whole class is calculated once, with null categories.
                if (courseClasses.Selections.CategoryResults)
                {
                    foreach (CategoryResultsCategories categories
                        in CategoryResultsCategories.GetCategories(classObj))
                        entryEventResults.AddRange(GetResults(classObj, categories));
                }
                else
                    entryEventResults.AddRange(GetResults(classObj, null));
            }
            PrintCertificateCombinedEvent.PrintBatch(Application, Printer, DataTableCacheGet.Event,
                entryEventResults.ToArray());
        }

        private CombinedEventResult[] GetResults(CombinedEventClass classObj, 
            CategoryResultsCategories categories)
        {
            // Only the ReturnValue of the calculation is kept; TopN comes from the base view.
            return CombinedEventResult.CalcResults(classObj, categories, 
                courseClasses.Selections.Eligibility, courseClasses.OnlyCompetedAllEvents, 
                courseClasses.Selections.HandicapResults, TopN, false, false).ReturnValue;
        }
    }
}
