/*
 * Awards bonuses or penalties for reaching particular controls at a set position in the visiting
 * order. The constructor registers every control that has order settings. Each ProcessPunch call
 * counts first visits to those controls. When one of a control's configured orders equals the
 * running count, the result from the bonus/penalty component is stored against that control.
 * Repeat visits get a note but are neither counted nor scored, and ExportColumns reports a
 * same-time flag plus one bonus column per order control.
 */
using System.Collections.Generic;
using GaldaVio.SiTimingBase.ComplexScoringConfig;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private class OrderControlResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// Remembers which order controls have been visited, so a second punch at one is
                /// not counted again.
                /// </summary>
                private VisitedBeforeComponent visitedBeforeComponent = new VisitedBeforeComponent();
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                /// <summary>
                /// Holds one entry per order control. The value stays null unless that control was
                /// reached at a position that has a configured bonus or penalty.
                /// </summary>
                private Dictionary<CourseControl, ResultDetailTotal> controlsAndBonuses = new Dictionary<CourseControl, ResultDetailTotal>();
                /// <summary>
                /// Counts distinct order controls visited so far, across all of them; the first new
                /// visit makes it 1.
                /// </summary>
                private int lastOrder;
                /// <summary>
                /// Set once any counted visit has a punch at the same time as its neighbour, and
                /// never cleared.
                /// </summary>
                private bool sameTime;

                public OrderControlResultProcessor(ComplexScoringResult result) : base(result)
                {
                    foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.OrderControl != null &&
                            control.ComplexScoringConfig.OrderControl.Length > 0)
                        {
                            // Dictionary.Add throws on a repeated key, so each control must appear
                            // only once in the variant.
                            controlsAndBonuses.Add(control, null);
                        }
                    }
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        // Uses the same test as the constructor, so the processor applies exactly
                        // when controlsAndBonuses has at least one key.
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.OrderControl != null &&
                                control.ComplexScoringConfig.OrderControl.Length > 0)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }

                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    if (alreadyInvalid == false && punch.Control.ComplexScoringConfig.OrderControl != null &&
                        punch.Control.ComplexScoringConfig.OrderControl.Length > 0)
                    {
                        // Invalid punches and punches at controls without order settings never
                        // reach here, so they leave lastOrder unchanged.
                        if (visitedBeforeComponent.VisitedBefore(punch.Control))
                        {
                            line.AddNote("Visited before");
                        }
                        else
                        {
                            // Example: order controls X then Y are visited. The punch at Y makes
                            // lastOrder 2, so Y scores only if one of its entries has Order 2.
                            lastOrder++;
                            visitedBeforeComponent.AddControlVisit(punch.Control);
                            if (punch.SameTimeAsNext || punch.SameTimeAsPrevious)
                            {
                                line.AddNote("Same time");
                                sameTime = true;
                            }

                            foreach (GaldaVio.SiTimingBase.ComplexScoringConfig.OrderControl orderControl in punch.Control.ComplexScoringConfig.OrderControl)
                            {
                                // Only the first entry with a matching order is used; the break
                                // skips any later entries for the same position.
                                if (orderControl.Order == lastOrder)
                                {
                                    if (orderControl.BonusPenaltyTimeOrPoints != null)
                                    {
                                        controlsAndBonuses[punch.Control] = bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(Result, line, punch.Control,
                                            orderControl.BonusPenaltyTimeOrPoints, null);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    // Returns false for every punch, whatever was scored.
                    return false;
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns);
                        // Reports true if any counted visit was flagged as a same-time punch.
                        exportColumns.Add(new ExportColumnString(Result.entryConcrete, sameTime.ToString(), "Same Time?"));
                        foreach (CourseControl control in controlsAndBonuses.Keys)
                        {
                            // A null detail means the control was not reached at a position that
                            // carries a bonus or penalty.
                            exportColumns.Add(new ExportColumnResultDetail(Result.course,
                                Result.entryConcrete, controlsAndBonuses[control], Result.course.Event.ControlNamingModel.CourseControlNameShort(control), false));
                        }
                        return exportColumns.ToArray();
                    }
                }
            }
        }
    }
}
