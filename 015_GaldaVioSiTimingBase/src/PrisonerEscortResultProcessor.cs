/*
 * Sets up the state for scoring a prisoner-escort course, and only when the course has prisoner
 * escort settings. The constructor gives each card number its own reset flag, route list, officer
 * escort points and first-dip route number. It takes the configured prisoner total as the starting
 * remaining count and adds an opening result line that carries the initial prisoner count.
 */
using System;
using System.Collections.Generic;
using GaldaVio.SiTimingBase.ComplexScoringConfig;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private partial class PrisonerEscortResultProcessor : ResultProcessorBaseOld
            {
                private ElectronicEstimateResultComponent estimateComponent = new ElectronicEstimateResultComponent();
                private OpenBandResultComponent openBandComponent = new OpenBandResultComponent();
                private PointsControlResultComponent pointsControlComponent = new PointsControlResultComponent();
                private Dictionary<GaldaVio.Base.CardNumber, bool> siCardIsReset = new Dictionary<GaldaVio.Base.CardNumber, bool>();
                private Dictionary<GaldaVio.Base.CardNumber, List<int>> currentRouteSiCard = new Dictionary<GaldaVio.Base.CardNumber, List<int>>();
                private Dictionary<GaldaVio.Base.CardNumber, decimal> officerEscortPointsSiCard = new Dictionary<GaldaVio.Base.CardNumber, decimal>();
                private Dictionary<GaldaVio.Base.CardNumber, decimal> firstDipMadeRouteNoSiCard = new Dictionary<GaldaVio.Base.CardNumber, decimal>();
                private Dictionary<int, TimeSpan> firstArrivalDestination = new Dictionary<int, TimeSpan>();
                private List<int> routesComplete = new List<int>();
                private int prisonersRemaining;

                public PrisonerEscortResultProcessor(ComplexScoringResult result) : base(result)
                {
                    // ProcessorApplies reads Result, which the base constructor has already set
                    // from the argument.
                    if (ProcessorApplies)
                    {
                        // Dictionary.Add throws on a repeated key, so each card number in the list
                        // must be distinct.
                        foreach (GaldaVio.Base.CardNumber cardNumber in result.cardNumbers)
                        {
                            // Every card starts marked as reset, with an empty route and zero
                            // points.
                            siCardIsReset.Add(cardNumber, true);
                            currentRouteSiCard.Add(cardNumber, new List<int>());
                            officerEscortPointsSiCard.Add(cardNumber, 0m);
                            firstDipMadeRouteNoSiCard.Add(cardNumber, 0m);
                        }
                        prisonersRemaining = Result.course.ComplexScoringConfig.PrisonerEscortSettings.PrisonerTotal;

                        // No punch is attached to this line, so DescriptionForNoPunch supplies its
                        // text.
                        ResultLine prisonerCountResultLine = new ResultLine(result, null, false);
                        prisonerCountResultLine.DescriptionForNoPunch = "Initial Prisoner Count";
                        AddPrisonerTotalNote(prisonerCountResultLine);

                        Result.AddLine(prisonerCountResultLine);
                    }
                }

                public override bool ProcessorApplies
                {
                    // Only the presence of prisoner escort settings matters; none of their values
                    // are checked here.
                    get { return Result.course.ComplexScoringConfig.PrisonerEscortSettings != null; }
                }
            }
        }
    }
}
