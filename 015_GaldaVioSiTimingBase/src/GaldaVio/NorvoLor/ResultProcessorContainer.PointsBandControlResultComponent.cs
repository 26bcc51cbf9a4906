/*
 * Applies points-band controls to a punch, using only the bands that an OpenBandResultComponent
 * reports as open at the punch time. Each of the three methods walks every band in turn, skips
 * bands that are closed or have no points controls, and acts on each points control in the
 * remaining bands. IsInvalid asks a shared PointsControlResultComponent whether any of those
 * controls makes the punch invalid. ProcessPunch lets that component process each control, and
 * PointsValue adds up their points for one points set. The offset set through SetOffSet is held by
 * the open-band component and is also used by ProcessPunch for elapsed-time notes.
 */
using GaldaVio.NorvoLor.ComplexScoringConfig;
using System;

namespace GaldaVio.NorvoLor
{
    /// <summary>
    /// Complex scoring system result
    /// </summary>
    public partial class ComplexScoringResult
    {
        /// <summary>
        /// Result processors
        /// </summary>
        static partial class ResultProcessorContainer
        {
            /// <summary>
            /// Points band controls result component.
            /// </summary>
            private class PointsBandControlResultComponent : ResultComponentBase
            {
                /// <summary>
                /// Holds the offset and answers whether a band is open. Each band test passes the
                /// punch time as both time arguments.
                /// </summary>
                private OpenBandResultComponent openBandComponent = new OpenBandResultComponent();
                private PointsControlResultComponent pointsControlComponent = new PointsControlResultComponent();

                /// <summary>
                /// Must be called before ProcessPunch when the bands require an offset, otherwise
                /// the line is only marked "Not started".
                /// </summary>
                public void SetOffSet(TimeSpan offset)
                {
                    openBandComponent.SetOffset(offset);
                }

                /// <summary>
                /// Determines whether the punch is invalid.
                /// </summary>
                /// <param name="line">Line.</param>
                /// <param name="punchTime">Punch time.</param>
                /// <param name="pointsBandControls">Points band controls.</param>
                public bool IsInvalid(ResultLine line, TimeSpan punchTime, PointsBandControls pointsBandControls)
                {
                    // The flag is set rather than returned at once, so every open control is still
                    // checked even after an invalid one is found.
                    bool inValid = false;
                    foreach (PointsBandControl pointsBandControl in pointsBandControls.PointsBandControl)
                    {
                        if (openBandComponent.IsOpen(pointsBandControl.OpenBand, punchTime, punchTime))
                        {
                            if (pointsBandControl.PointsControl != null && pointsBandControl.PointsControl.Length > 0)
                            {
                                foreach (PointsControl pointsControl in pointsBandControl.PointsControl)
                                {
                                    if (pointsControlComponent.IsInvalid(line, pointsControl))
                                        inValid = true;
                                }
                            }
                        }
                    }
                    return inValid;
                }

                public void ProcessPunch(ComplexScoringResult result, ResultLine line, TimeSpan punchTime, PointsBandControls pointsBandControls)
                {
                    // When an offset is required but has not been set, only the note is added and
                    // no points controls are processed.
                    if (pointsBandControls.RequireOffset)
                        if (openBandComponent.Offset == null)
                        {
                            line.AddNote("Not started");
                            return;
                        }
                    // Adds the punch time minus the offset, formatted as elapsed time by the
                    // event, as a note.
                    if (pointsBandControls.RequireOffset)
                        line.AddNote(result.course.Event.CombinedEvent.FormatTimespanElapsed(punchTime - openBandComponent.Offset.Value));
                    foreach (PointsBandControl pointsBandControl in pointsBandControls.PointsBandControl)
                    {
                        if (openBandComponent.IsOpen(pointsBandControl.OpenBand, punchTime, punchTime))
                        {
                            if (pointsBandControl.PointsControl != null && pointsBandControl.PointsControl.Length > 0)
                            {
                                foreach (PointsControl pointsControl in pointsBandControl.PointsControl)
                                {
                                    pointsControlComponent.ProcessPunch(result, line, pointsControl);
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Sums the Points of controls in open bands whose PointsSetNumber matches.
                /// Example: open bands hold set-1 controls worth 5 and 3 and a set-2 control worth
                /// 10, so set 1 gives 8. The result is 0 when nothing matches.
                /// </summary>
                public decimal PointsValue(ComplexScoringResult result, TimeSpan punchTime, PointsBandControls pointsBandControls, int pointsSetNumber)
                {
                    decimal total = 0;
                    foreach (PointsBandControl pointsBandControl in pointsBandControls.PointsBandControl)
                    {
                        if (openBandComponent.IsOpen(pointsBandControl.OpenBand, punchTime, punchTime))
                        {
                            if (pointsBandControl.PointsControl != null && pointsBandControl.PointsControl.Length > 0)
                            {
                                foreach (PointsControl pointsControl in pointsBandControl.PointsControl)
                                {
                                    if (pointsControl.PointsSetNumber == pointsSetNumber)
                                        total += pointsControl.Points;
                                }
                            }
                        }
                    }
                    return total;
                }
            }
        }
    }
}
