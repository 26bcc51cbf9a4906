/*
 * Groups the course controls that take their time from a mini mass start, keyed by control and
 * start time, and finds the entrants timed from each group. GetMiniMassStarts scans an event's
 * course configuration to build and sort the groups. WaveNames and GetStarters then read back
 * through a group's course controls to collect wave names and matching result splits. Each
 * MiniMassStartEntry ties one entrant to a group and can mark or remove that entrant's punches at
 * the group's control.
 */
using System;
using System.Collections.Generic;

using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase {

	public class MiniMassStart {

		public static MiniMassStart[] GetMiniMassStarts(Event eventObj) {

			List<MiniMassStart> retVal = new List<MiniMassStart>();

			foreach (Course course in Course.GetCoursesForEvent(eventObj)) {

				foreach (CourseVariant courseVariant in course.Variants) {

					foreach (CourseControl courseControl in courseVariant.Controls) {

						foreach (CourseControlConfig.CourseControlTimePrecedence courseControlTimePrecedence in courseControl.TimePrecedence) {

							if (courseControlTimePrecedence.Source == TimePrecedence.MiniMass && courseControlTimePrecedence.MiniMassStart != null) {

								// Each start entry with a time joins the group whose ControlMaster
								// and MassStartTime both match, found by a linear search of the
								// groups built so far. A new group is made when none matches.
								foreach (CourseControlConfig.CourseControlTimePrecedenceMiniMassStart courseControlTimePrecedenceMiniMassStart in courseControlTimePrecedence.MiniMassStart) { 
								
									if (courseControlTimePrecedenceMiniMassStart.MassStartTime != null) {

										MiniMassStart miniMassStart = null;

										foreach (MiniMassStart existingMiniMassStart in retVal) {

											if (existingMiniMassStart.ControlMaster == courseControl.ControlMaster) { 
											
												if (existingMiniMassStart.MassStartTime == courseControlTimePrecedenceMiniMassStart.MassStartTime.Value) {

													miniMassStart = existingMiniMassStart; 
													break; 
												}
											}
										}

										if (miniMassStart == null) {

											miniMassStart = new MiniMassStart(courseControl.ControlMaster, courseControlTimePrecedenceMiniMassStart.MassStartTime.Value);

											retVal.Add(miniMassStart);
										}

										// A group collects controls from every course and variant
										// that share the control and start time.
										miniMassStart.courseControls.Add(courseControl);
									}
								}
							}
						}
					}
				}
			}

			MiniMassStart[] retValArray = retVal.ToArray();

			// Groups are sorted by ControlMaster, then by start time within the same control.
			Array.Sort<MiniMassStart>(retValArray, delegate(MiniMassStart x, MiniMassStart y) { 
			
				int retVal2 = ControlMaster.Compare(x.ControlMaster, y.ControlMaster); 
				
				if (retVal2 == 0) { 
					
					retVal2 = x.MassStartTime.CompareTo(y.MassStartTime); 
				} 
					
				return retVal2; });

			return retValArray;
		}

		private ControlMaster controlMaster;

		private TimeSpan massStartTime;

		/// <summary>
		/// Filled only by GetMiniMassStarts; WaveNames and GetStarters read it.
		/// </summary>
		private List<CourseControl> courseControls = new List<CourseControl>();

		private MiniMassStart(ControlMaster controlMaster, TimeSpan massStartTime) {

			this.controlMaster = controlMaster;
			this.massStartTime = massStartTime;

			return;
		}

		public ControlMaster ControlMaster {
			get {
				return this.controlMaster;
			}
		}
		public TimeSpan MassStartTime {
			get {
				return this.massStartTime;
			}
		}

		/// <summary>
		/// For each control, only the first MiniMass precedence that has a start list is examined.
		/// Within it, only the first start entry whose time equals this group's is used, and its
		/// non-empty wave name is added once. Controls with no wave name add nothing, so the array
		/// may be empty.
		/// </summary>
		public string[] WaveNames {
			get {

				List<string> retVal = new List<string>();

				foreach (CourseControl courseControl in this.courseControls) {

					foreach (CourseControlConfig.CourseControlTimePrecedence courseControlTimePrecedence in courseControl.TimePrecedence) {

						if (courseControlTimePrecedence.Source == TimePrecedence.MiniMass && courseControlTimePrecedence.MiniMassStart != null) {

							foreach (CourseControlConfig.CourseControlTimePrecedenceMiniMassStart courseControlTimePrecedenceMiniMassStart in courseControlTimePrecedence.MiniMassStart) {

								if (courseControlTimePrecedenceMiniMassStart.MassStartTime != null && courseControlTimePrecedenceMiniMassStart.MassStartTime.Value == this.massStartTime) {

									if (!String.IsNullOrEmpty(courseControlTimePrecedenceMiniMassStart.WaveName)) {

										if (!retVal.Contains(courseControlTimePrecedenceMiniMassStart.WaveName)) {
									
											retVal.Add(courseControlTimePrecedenceMiniMassStart.WaveName);
										}
									}

									break;
								}
							}

							break;
						}
					}
				}

				return retVal.ToArray();
			}
		}

		public MiniMassStartEntry[] GetStarters() {

			List<MiniMassStartEntry> retVal = new List<MiniMassStartEntry>();

			foreach (CourseControl courseControl in this.courseControls) {

				// Entries are taken from the whole course, then narrowed to those whose result was
				// recorded on this control's variant.
				foreach (EntryEvent entryEvent in courseControl.CourseVariant.Course.GetEntries(null)) {

					if (entryEvent.GotResultData && entryEvent.Result.VariantName == courseControl.CourseVariant.VariantName) { 
					
						foreach (StoredSplit split in entryEvent.Result.Splits) {
					
							// Only the first split on this control number is checked, and within
							// it only the first MiniMass time source. The entrant counts as a
							// starter if that source was found with a time equal to the group's.
							if (split.CourseControlNumber != null && split.CourseControlNumber.Value == courseControl.Number) {

								foreach (StoredTimeSource timeSource in split.TimeSources) {
							
									if (timeSource.Source == TimePrecedence.MiniMass) {

										if (timeSource.Found && timeSource.Time != null && timeSource.Time.Value == this.massStartTime) {

											// A split with no stored punch status is reported as
											// Original.
											retVal.Add(new MiniMassStartEntry(this, courseControl, entryEvent, split.PunchStatus != null ? split.PunchStatus.Value : PunchDataStatus.Original));
										}

										break;
									}
								}
							
								break;
							}
						}
					}
				}
			}

			return retVal.ToArray();
		}
	}

	/// <summary>
	/// One starter in a mini mass start: the entrant, the course control that timed them and the
	/// punch status of that split.
	/// </summary>
	public class MiniMassStartEntry {

		private MiniMassStart miniMassStart;

		private CourseControl courseControl;

		private EntryEvent entryEvent;

		private PunchDataStatus punchStatus;

		public MiniMassStartEntry(MiniMassStart miniMassStart, CourseControl courseControl, EntryEvent entryEvent, PunchDataStatus punchStatus) {

			this.miniMassStart = miniMassStart;
			this.courseControl = courseControl;
			this.entryEvent = entryEvent;
			this.punchStatus = punchStatus; 

			return;
		}

		public EntryEvent EntryEvent {
			get {
				return this.entryEvent;
			}
		}

		public PunchDataStatus PunchStatus {
			get {
				return this.punchStatus;
			}
		}
	
		/// <summary>
		/// Recalculates the entrant's result to find the punches used for this course control, then
		/// locates each one on the entrant's cards by card number. Punches with status Extra are
		/// deleted; any other punch is kept but set to Deleted. Every change is written in the
		/// caller's transaction.
		/// </summary>
		public void DeletePunches(DataTransaction transaction) {

			CalculatedResult.ResultPublic calculatedResult = SiTimingBase.CalculatedResult.CalculateResult(this.EntryEvent, null);

			foreach (CalculatedResult.SplitPublic splitPublic in calculatedResult.Splits) {

				if (splitPublic.CourseControl != null && splitPublic.CourseControl == this.courseControl && splitPublic.Punch != null) {

					foreach (PunchBase punch in splitPublic.Punch.Punches) {

						foreach (SiCard card in this.EntryEvent.SiCards) {

							if (card.CardNumber == punch.CardNumber) {

								if (punch.DownloadData == null) {

									// A punch without download data is matched through the card's
									// non-download links. For an Extra punch, the link row is
									// deleted before the punch itself.
									foreach (SiCardNonDownloadPunch cardNonDownloadPunch in card.PunchesNonDownload(true)) { 
									
										if (cardNonDownloadPunch.NonDownloadPunch == punch) {

											if (punch.PunchStatus == PunchDataStatus.Extra) {
								
												cardNonDownloadPunch.Delete(transaction);
												punch.Delete(transaction);
											}
											else {

												// Mark the punch as inactive

												punch.PunchStatus = PunchDataStatus.Deleted;

												punch.Save(transaction);

												cardNonDownloadPunch.Save(transaction);
											}
										}
									}
								}
								else { 

									// A downloaded punch is matched by reference among all punches
									// of the card's downloads, and that download is saved after
									// either change.
									foreach (SiCardDownload cardDownload in card.Downloads(true)) {

										foreach (DownloadPunch downloadPunch in cardDownload.Download.AllPunchesAsPunch) { 
										
											if (downloadPunch == punch) {

												if (punch.PunchStatus == PunchDataStatus.Extra) {
								
													punch.Delete(transaction);
												}
												else {

													// Mark the punch as inactive

													punch.PunchStatus = PunchDataStatus.Deleted;

													punch.Save(transaction);
												}

												cardDownload.Save(transaction);
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
