/*
 * Lets the user write processed complex scoring data for one chosen class into a folder.
 * CanShowView hides the view unless at least one class in the event cache is on a course with
 * complex scoring. OpenViewShowData fills the class list with the same filter through
 * IncludeClass, so the list and the visibility check agree. WriteFile passes the chosen class and
 * folder to CalculatedResult.ComplexScoringProcessedData and reports the number of files it
 * returns.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
    public class ComplexScoringProcessedDataView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView
    {
        private DropDownList<Class> classObj;
        private TextBoxBrowseDirectory folder;

        /// <summary>
        /// The one filter shared by CanShowView and OpenViewShowData: a class qualifies only when
        /// its course uses complex scoring.
        /// </summary>
        private static bool IncludeClass(Class classObj)
        {
            return classObj.Course.ComplexScoring;
        }

        public ComplexScoringProcessedDataView(SiTiming application, View parentView) : base(application, parentView)
        {
        }

        protected override void DelayedBuild()
        {
            classObj = new DropDownList<Class>(this);
            folder = new TextBoxBrowseDirectory(this);
            folder.Label = "Folder";

            new WinBase.Button(this).SetAction(WinAction.WriteFile);
        }

        public override string GetName()
        {
            return "Complex Scoring Processed Data";
        }

        protected override bool CanShowView()
        {
            var result = base.CanShowView();

            var anyClassIncluded = false;
            // One qualifying class is enough; the loop keeps going but the flag never turns back
            // to false.
            foreach (Class classLoop in DataTableCacheGet.Event.ClassCache)
            {
                if (IncludeClass(classLoop))
                {
                    anyClassIncluded = true;
                }
            }

            if (!anyClassIncluded)
            {
                result = false;
            }

            return result;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            var classData = new List<DropDownList<Class>.DropDownListData>();
            foreach (var classObj in Class.GetClassesForEvent(DataTableCacheGet.Event))
            {
                if (IncludeClass(classObj))
                {
                    classData.Add(new DropDownList<Class>.DropDownListData(classObj.Name, classObj));
                }
            }

            // With exactly one qualifying class, the list picks it when cleared and is hidden,
            // leaving only the folder to enter; with zero or several, a blank option is added
            // instead.
            this.classObj.BlankMode = classData.Count == 1 ? DropDownListBlankMode.PickFirstOnClear : DropDownListBlankMode.AddBlankOption;
            this.classObj.Visible = classData.Count != 1;
            this.classObj.Data = classData.ToArray();
        }

        public void WriteFile()
        {
            if (ValidateView())
            {
                // The returned count is shown as is, so a count of 3 gives "3 files written.".
                var count = CalculatedResult.ComplexScoringProcessedData(classObj.Value, folder.Value);

                Application.ShowMessage(count + " files written.");
            }
        }
    }
}
