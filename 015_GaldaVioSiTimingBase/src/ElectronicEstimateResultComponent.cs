/*
 * Adds up the Value of each electronic estimate control a competitor punches, counting each
 * control only once. A repeat visit only adds a note to that punch's line, and the running total
 * is exposed through Estimate.
 */
namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        static partial class ResultProcessorContainer
        {
            private class ElectronicEstimateResultComponent : ResultComponentBase
            {
                private VisitedBeforeComponent visitedBeforeComponent = new VisitedBeforeComponent();
                /// <summary>
                /// Running sum of control values; it starts at 0 and only grows through
                /// ProcessPunch.
                /// </summary>
                private int estimate;

                public void ProcessPunch(ResultLine line, CourseControl control, ComplexScoringConfig.ElectronicEstimateControl electronicEstimateControl)
                {
                    // The visit is recorded only after the value is added, so the first punch of a
                    // control counts and later punches of the same control are noted and skipped.
                    if (visitedBeforeComponent.VisitedBefore(control))
                    {
                        line.AddNote("Already added to estimate");
                        return;
                    }
                    estimate += electronicEstimateControl.Value;
                    visitedBeforeComponent.AddControlVisit(control);
                }

                public int Estimate
                {
                    get { return estimate; }
                }
            }
        }
    }
}
