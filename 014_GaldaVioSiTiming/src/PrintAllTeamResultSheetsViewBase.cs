/*
 * Forms the shared base for views that print or write team result sheets. It requires the Mail
 * licence and allows only courses with TeamResultSheetApplies. It supplies the current event's
 * entries sorted by name and the test for which entries get a sheet. StartPrintSheets runs the
 * subclass's PrintSheets as a background process named after the view, and shows a finish message
 * when it ends.
 */
using System;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public abstract partial class PrintAllTeamResultSheetsViewBase : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ILicenceRestrictedView, ICourseTypeRestrictedView
    {
        public PrintAllTeamResultSheetsViewBase(SiTiming application, View parentView)
          : base(application, parentView, false)
        {
        }

        protected abstract void PrintSheets();

        /// <summary>
        /// Prints the sheets in the background; a message follows once all are done.
        /// </summary>
        protected void StartPrintSheets()
        {
            // The completion delegate ignores its argument and passes null to PrintSheetsFinished.
            // Exceptions are handed to the application's LogException.
            this.Application.BackgroundProcess(GetName(), PrintSheets, delegate { PrintSheetsFinished(null); }, this.Application.LogException);
        }

        public LicenceDetails.Products LicenceProductRequired()
        {
            return LicenceDetails.Products.Mail;
        }

        public bool CourseAllowed(Course course)
        {
            return course.TeamResultSheetApplies;
        }

        protected EntryEvent[] GetEntriesThisEvent()
        {
            // Entries are sorted by name only, which fixes the order in which sheets are printed
            // or added.
            EntryEvent[] entryArray = EntryEvent.GetAllEntriesOnEventSiCardJoin(this.DataTableCacheGet.Event);
            Array.Sort<EntryEvent>(entryArray, new EntryEvent.EntryEventSorter(this.DataTableCacheGet.Event, new EntryEvent.SortOrder[1]
            {
        EntryEvent.SortOrder.Name
            }));
            return entryArray;
        }

        /// <summary>
        /// An entry qualifies only if it has a class whose course has TeamResultSheetApplies, and
        /// CanPrintSplits then makes the final decision. An entry with no class gives false.
        /// </summary>
        protected bool CanPrintTRS(EntryEvent entry)
        {
            if (entry.Class != null && entry.Class.Course.TeamResultSheetApplies)
                return entry.CanPrintSplits();
            return false;
        }

        /// <summary>
        /// The explicit interface member exposes the same event cache that the view itself uses.
        /// </summary>
        DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
        {
            get
            {
                return this.DataTableCacheGet;
            }
        }
        private void PrintSheetsFinished(object obj)
        {
            this.Application.ShowMessage("All Team Sheets printed.");
        }
    }

}
