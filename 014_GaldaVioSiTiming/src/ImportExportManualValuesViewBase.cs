/*
 * Base view for choosing which manual values to import or export: a course drop-down, a checkbox
 * list of manual value prototypes and a checkbox for description columns. Opening the view fills
 * the course list from the event's courses and then builds the prototype list, which is built
 * again whenever the course changes. The prototype list always starts with the combined event's
 * prototypes, then adds either the event's own or the selected course's. Relay events never show
 * this view. The nested Columns class lays out one key column followed by a repeating group per
 * field.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;
using ComplexScoringConfig = GaldaVio.SiTimingBase.ComplexScoringConfig;
namespace GaldaVio.SiTiming
{
    public abstract class ImportExportManualValuesViewBase : View<SiTiming>
    {
        protected const string NameCommon = "Additional Values";
        protected DropDownList<Course> course;
        protected CheckBoxList<ManualValuePrototype> manualValuePrototype;
        protected CheckBox descriptions;
        public ImportExportManualValuesViewBase(SiTiming application, View parentView) : base(application, parentView, false) { }
        protected override void DelayedBuild()
        {
            course = new DropDownList<Course>(this);
            course.Label = "Course";
            course.BlankMode = DropDownListBlankMode.AddBlankOption;
            course.ChangeDelegate = ChangeCourse;
            course.Required = false;
            manualValuePrototype = new CheckBoxList<ManualValuePrototype>(this, CheckBoxListStyle.Vertical);
            manualValuePrototype.Label = NameCommon;
            manualValuePrototype.ChangeDelegate = ChangeManualValue;
            descriptions = new CheckBox(this);
            descriptions.Label = "Include Description Column(s)";
        }
        protected override bool CanShowView()
        {
            bool result = base.CanShowView();
            // Relay events hide the view even when the base check allows it.
            if (DataTableCacheGet<Event>().IsRelay) result = false;
            return result;
        }
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            Event e = DataTableCacheGet<Event>();
            List<DropDownList<Course>.DropDownListData> ddld = new List<DropDownList<Course>.DropDownListData>();
            foreach (Course c in Course.GetCoursesForEvent(e)) ddld.Add(new DropDownList<Course>.DropDownListData(c.Name, c));
            course.Data = ddld.ToArray();
            // The course list starts on its blank option, so the first build uses event-level
            // prototypes.
            RefreshManualValues();
        }
        void ChangeCourse()
        {
            RefreshManualValues();
        }
        void RefreshManualValues()
        {
            Event e = DataTableCacheGet<Event>();
            Course c = null;
            // The blank option counts as no course and selects the event-level branch below.
            if (course.ValueSelected) c = course.Value;
            List<ManualValuePrototype> mvps = new List<ManualValuePrototype>();
            List<ManualValuePrototype> mvp_filed = new List<ManualValuePrototype>();
            mvps.AddRange(ManualValueHelper.GetManualValuePrototypes(e.CombinedEvent));
            if (c == null)
            {
                mvps.AddRange(ManualValueHelper.GetManualValuePrototypes(e));
            }
            else
            {
                foreach (ManualValuePrototype mvp in ManualValueHelper.GetManualValuePrototypes(c))
                {
                    mvps.Add(mvp);
                    // Only complex-scoring courses with configured fields preselect prototypes;
                    // the first field whose name matches decides, and one flagged
                    // DoNotImportOnFile leaves the prototype unchecked.
                    if (c.ComplexScoring && c.ComplexScoringConfig.ManualValueField != null) //Complex Scoring
                    {
                        foreach (ComplexScoringConfig.ManualValueField m in c.ComplexScoringConfig.ManualValueField)
                        {
                            if (m.Name == mvp.Name)
                            {
                                if (m.DoNotImportOnFile) break;
                                mvp_filed.Add(mvp);
                                break;
                            }
                        }
                    }
                }
            }
            List<CheckBoxList<ManualValuePrototype>.CheckBoxListData> ccbl = new List<CheckBoxList<ManualValuePrototype>.CheckBoxListData>();
            // Entries are created unchecked; the selection is set separately below.
            foreach (ManualValuePrototype mvp in mvps) ccbl.Add(new CheckBoxList<ManualValuePrototype>.CheckBoxListData(mvp.DisplayNameToUse, mvp, false));
            manualValuePrototype.Data = ccbl.ToArray();
            // Replacing the selection here means boxes ticked by hand are lost on every course
            // change.
            manualValuePrototype.Value = mvp_filed.ToArray();
        }
        /// <summary>
        /// Empty hook for subclasses; it runs when the ticked values change.
        /// </summary>
        protected virtual void ChangeManualValue()
        {

        }
        protected class Columns : ColumnsBase
        {
            public Columns(int numFields, bool descriptions) : base(false)
            {
                Key = new Column(columns);
                // The pattern repeats numFields times, two columns wide with descriptions and one
                // wide without.
                Fields = new RepeatingColumnPattern(columns, numFields, descriptions ? 2 : 1);
            }
            public Column Key { get; private set; }
            public RepeatingColumnPattern Fields { get; private set; }
            public int[] KeyColumnsForErrors
            {
                get
                {
                    // A new one-element array holding only the key column's number is returned on
                    // each read.
                    int[] a = { Key.Number };
                    return a;
                }
            }
        }
    }
}
