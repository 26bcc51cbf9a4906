// ReSharper disable InconsistentNaming

using System.Linq;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        #region Nested Types

        private static partial class ResultProcessorContainerComplex
        {

            private partial class ClassBasedBonusResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Passes the result straight to the base class and does no setup of its own;
                /// per-run storage is created in InitaliseStorage instead.
                /// </summary>
                public ClassBasedBonusResultProcessor(SplitWorking.ResultWorking result) : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        // The processor applies as soon as at least one control on the course
                        // variant has a class-based bonus configured; a variant with no controls
                        // never qualifies.
                        return Result.CourseVariant.Controls.Any(control => control.ComplexScoringConfig.ClassBasedBonus != null);
                    }
                }

                /// <summary>
                /// Each call replaces the component with a new, empty instance, so nothing from an
                /// earlier run is carried forward.
                /// </summary>
                public override void InitaliseStorage()
                {
                    bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                }

                public override bool IsInvalid(SplitWorking split)
                {
                    // A split is never reported as invalid by this processor, whatever its
                    // contents.
                    return false;
                }

                #region Checking / Marker Component

                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;

                #endregion
            }
        }
        #endregion Nested Types
    }
}
