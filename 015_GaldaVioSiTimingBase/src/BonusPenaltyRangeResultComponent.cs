/*
 * Applies the bonus/penalty of every configured range whose inclusive From–To bounds contain an
 * achieved count, and collects the resulting details into one total. Both public entry points
 * route through DoRanges and differ only in the two delegates they pass. One delegate supplies the
 * line to annotate, and the other decides what happens to that line once its range is processed.
 * AddRangeResultLines builds and adds a separate line for each matching range.
 * AddRangeResultToCurrentLine writes every match onto one line that the caller supplies and that
 * the caller must still add.
 */
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        static partial class ResultProcessorContainer
        {
            private class BonusPenaltyRangeResultComponent : ResultComponentBase
            {
                /// <summary>
                /// One shared instance turns each range's BonusPenaltyTimeOrPoints into a detail,
                /// for every range and every repeat.
                /// </summary>
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();

                private delegate ResultLine GetResultLineDelegate();
                private delegate void FinishedWithResultLineDelegate(ResultLine line);

                /// <summary>
                /// Each matching range gets a fresh line labelled with the label and noted with the
                /// achieved count, so two overlapping matching ranges produce two lines.
                /// </summary>
                public ResultDetailTotal AddRangeResultLines(ComplexScoringResult result, ComplexScoringConfig.BonusPenaltyRange[] ranges, decimal numAchieved, string label)
                {
                    return DoRanges(result, ranges, numAchieved, delegate
                    {
                        ResultLine line = new ResultLine(result, null, false);
                        line.DescriptionForNoPunch = label;
                        line.AddNote(numAchieved.ToString());
                        return line;
                    }, delegate(ResultLine line)
                    {
                        result.AddLine(line);
                    });
                }

                /// <summary>
                /// The finished delegate is empty, so the supplied line is annotated but never
                /// added here.
                /// </summary>
                public ResultDetailTotal AddRangeResultToCurrentLine(ComplexScoringResult result, ResultLine line, ComplexScoringConfig.BonusPenaltyRange[] ranges, decimal numAchieved)
                {
                    return DoRanges(result, ranges, numAchieved, delegate
                    {
                        return line;
                    }, delegate(ResultLine lineBack)
                    {

                    });
                }

                /// <summary>
                /// Ranges are checked in array order and more than one may match; an empty array,
                /// or no match, returns a total built from an empty array.
                /// </summary>
                private ResultDetailTotal DoRanges(ComplexScoringResult result, ComplexScoringConfig.BonusPenaltyRange[] ranges, decimal numAchieved, GetResultLineDelegate getResultLineDelegate, FinishedWithResultLineDelegate finishedWithResultLineDelegate)
                {
                    List<ResultDetailBase> list = new List<ResultDetailBase>();
                    foreach (ComplexScoringConfig.BonusPenaltyRange btp in ranges)
                    {
                        // A line is fetched only for a matching range, so a new-line caller adds
                        // nothing for ranges that miss.
                        if (RangeAchieved(btp, numAchieved))
                        {
                            ResultLine line = getResultLineDelegate.Invoke();
                            if (!string.IsNullOrEmpty(btp.Description))
                            {
                                line.AddNote(btp.Description);
                            }
                            if (btp.BonusPenaltyTimeOrPoints != null)
                            {
                                int i;
                                decimal repeatCount;
                                // The repeat count sets how many times the bonus/penalty is
                                // applied: From 3 with 5 achieved under PerPointFromUpward gives
                                // 2, and To 10 with 7 achieved under PerPointToDownward gives 3.
                                switch (btp.PerPoint)
                                {
                                    case ComplexScoringConfig.BonusPenaltyRangeApplication.Once:
                                        repeatCount = decimal.One;
                                        break;
                                    case ComplexScoringConfig.BonusPenaltyRangeApplication.PerPointFromUpward:
                                        repeatCount = numAchieved - btp.From;
                                        break;
                                    case ComplexScoringConfig.BonusPenaltyRangeApplication.PerPointToDownward:
                                        repeatCount = btp.To - numAchieved;
                                        break;
                                    default:
                                        repeatCount = decimal.One;
                                        break;
                                }
                                // The loop compares an int against a decimal, so a count of 0
                                // applies nothing and a fractional count rounds up, for example
                                // 2.5 runs for i = 0, 1 and 2.
                                for (i = 0; i < repeatCount; i++)
                                {
                                    list.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(result, line, null, btp.BonusPenaltyTimeOrPoints, null));
                                }
                            }
                            // This runs for every matching range, including ranges that have no
                            // bonus/penalty and only add a description note.
                            finishedWithResultLineDelegate.Invoke(line);
                        }
                    }
                    return new ResultDetailTotal(result, list.ToArray());
                }

                public bool RangeAchieved(ComplexScoringConfig.BonusPenaltyRange range, decimal numAchieved)
                {
                    // Both bounds are inclusive, so with From 3 and To 5, counts 3, 4 and 5 all
                    // match.
                    return numAchieved >= range.From && numAchieved <= range.To;
                }
            }
        }
    }
}
