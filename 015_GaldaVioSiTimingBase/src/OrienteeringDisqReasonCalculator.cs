using System.Collections.Generic;

namespace GaldaVio.SiTimingBase {
	/// <summary>
	/// Class for calculating Disq reasons for orienteering/controlled sports.
	/// 
	/// Disqs can be broken into two distinct types, where the specification forbids:
	/// (a) running back into the control
	/// (b) skipping controls.
	/// 
	///	The reasons are stored as:
	///		- wX: control X was run into the wrong way
	///		- mX: control X was missed
	///		- mX-Y: control X through Y, inclusive, were missed
	///		- rtd: the competitor retired
	/// </summary>
	public class OrienteeringDisqReasonCalculator {
		public const string RetiredLegend = "rtd";

		private List<string> reasonsDisplay = new List<string>();

		/// <summary>
		/// Reasons are built once, here, in split order; ReasonsDisplay only copies them out, so
		/// the order of Add calls is the order shown.
		/// </summary>
		public OrienteeringDisqReasonCalculator(CalculatedResult.SplitPublic[] splits) {
			bool disqd = false;

			// We store a list of missed controls to process later in one block.
			var missedControls = new List<CourseControl>();

			for (int i = 0; i < splits.Length; i++) {
				foreach (CalculatedResult.DisqReason item in splits[i].DisqReasons) {
					// Reasons with no control, or on a free-order control, are passed through
					// as their own text and never join or break a run of missed controls.
					if (item.Control == null || (item.Control.ControlType & ControlType.FreeOrder) > 0) {
						reasonsDisplay.Add(item.ReasonString);
					}
					else {
						// Control number 1000 counts as retirement only after at least one miss;
						// otherwise it is handled like any other control below.
						if (item.Control.Number == CourseControl.FinishControlNumber && missedControls.Count > 0) {
							// E&O rule - if the comp has retired before missing any controls, they'll
							// get a standard dsq or a placing - so we don't have to exclude this case.
							// It'll also be highlighted in the control readout so you'll know not to dsq them.
							reasonsDisplay.Add(RetiredLegend);

							// After a retirement nothing after can be a valid disq reason.
							// Although they can still be *ranked*, that's irrelevant for this class
							// which is purely calculating disq reasons.
							disqd = true;
							// This only leaves the inner loop; the disqd check after it stops the
							// outer loop too, and also skips the final flush, so pending misses
							// are dropped and "rtd" is last.
							break;
						}

						// Is the next control wrong?
						bool invalidControl = false;

						// A following split with no course control, not suppressed, and not the
						// same master as this one, marks this control as run into the wrong way.
						// This test is skipped while this control continues a run of misses.
						if ((i < splits.Length - 1) && splits[i + 1].CourseControl == null
							&& !splits[i + 1].SuppressSplit && !LastControlWasMissed(missedControls, item.Control)) {
							// The next split wasn't incorrect because it duplicated this one
							if (splits[i + 1].ControlMaster == null || splits[i + 1].ControlMaster != splits[i].ControlMaster) {
								// The next split was checked but wasn't a course control - so we're dealing
								// with a come-back, or an incorrect code.
								invalidControl = true;
							}
						}

						if (invalidControl) {
							// Any previous missed controls need to be listed first
							AddMissed(missedControls);

							// State what the correct control number should have been
							reasonsDisplay.Add("w" + item.Control.NumberForDisqReason);
						}
						else {
							// A control that doesn't follow on from the last missed number starts
							// a new run, so the old run is written out first, e.g. 3,4 then 7
							// gives "m3-4" before 7 is collected.
							if (!LastControlWasMissed(missedControls, item.Control)) {
								AddMissed(missedControls);
							}
							// Add this into the list of missed controls
							missedControls.Add(item.Control);
						}
					}
				}

				if (disqd) {
					break;
				}
			}

			if (!disqd) {
				// One last check to finish off with (will be relevant if the comp misses the last controls)
				AddMissed(missedControls);
			}
		}
		
		/// <summary>
		/// True only when thisControl's Number is exactly one more than the last missed one, e.g.
		/// last 4, this 5.
		/// </summary>
		bool LastControlWasMissed(List<CourseControl> missedControls, CourseControl thisControl) {
			return missedControls.Count > 0 && (missedControls[missedControls.Count - 1].Number == (thisControl.Number - 1));
		}

		/// <summary>
		/// Given a sequence of missed controls, e.g. 3 4 then this will
		/// add the appropriate code to the reasons list:
		///
		/// * Given the sequence 3 4 -> m3-4
		/// * Given the sequence 3 -> m3
		/// </summary>
		/// <param name="missedControlNos">Sequence of missed controls, can be a single "run" of one control</param>
		void AddMissed(List<CourseControl> missedControlNos) {
			if (missedControlNos.Count > 0) {
				// Only the first and last entries are used, so any gap inside the list would be
				// hidden by the range.
				if (missedControlNos.Count == 1) {
					reasonsDisplay.Add("m" + missedControlNos[0].NumberForDisqReason);
				}
				else {
					reasonsDisplay.Add("m" + missedControlNos[0].NumberForDisqReason + "-" + missedControlNos[missedControlNos.Count - 1].NumberForDisqReason);
				}
				
				// Let the newly-cleared list begin collecting again
				missedControlNos.Clear();
			}
		}

		public string[] ReasonsDisplay {
			get { return reasonsDisplay.ToArray(); }
		}
	}
}
