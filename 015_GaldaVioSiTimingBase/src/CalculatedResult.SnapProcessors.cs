/*
 * Scores snap-style complex scoring rules for one result and writes their export columns. Each
 * processor switches itself on through ProcessorApplies, which checks the course's
 * ComplexScoringConfig. It resets its state in InitaliseStorage, can flag a split in IsInvalid,
 * and updates state in ProcessPunch, which ignores splits already marked Invalid. In the snap
 * processor, dictionaries keyed by the name from GroupNameToUse collect accepted controls,
 * competitors and first and last times until a group reaches NumberWithinGroup;
 * SnapResultComponent then decides the snap, and AfterAllPunches adds range bonuses and penalties
 * for groups not snapped. The sector processor pairs punches from different sectors, and the item
 * delivery processor checks collections against what competitors already carry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GaldaVio.Base;
using GaldaVio.GPS;

namespace GaldaVio.SiTimingBase
{
	public static partial class CalculatedResult
	{
		private static partial class ResultProcessorContainerComplex
		{
			private partial class SequenceResultProcessor : ResultProcessorBase
			{
				/// <summary>
				/// Appends, for each configured sequence set, the completed count, a flag and bonus
				/// per sequence, a not-complete flag and penalty per compulsory sequence, an
				/// optional range bonus, a net total and optional per-sequence times. Each column
				/// is added whether or not a value exists, so every entry gets the same column
				/// layout for a given configuration.
				/// </summary>
				public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
				{
					// The base columns come first, and the sequence columns follow in
					// configuration order.
					var columns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

					foreach (var sequenceSettings in this.Result.CourseVariant.Course.ComplexScoringConfig.SequenceSettings)
					{
						columns.Add(new ExportColumnInt(entry, this.sequencesComplete[sequenceSettings.SequenceSetNumber].Count, "Sequences Complete"));
						// Collects every non-null bonus, penalty and range bonus of this set, so
						// the "Sequences Total" column is their net sum.
						var bonuses = new List<ResultDetailBase>();

						foreach (var sequence in sequenceSettings.Sequence)
						{
							// An empty string rather than a skipped column keeps the layout fixed
							// when a sequence earned no bonus.
							columns.Add(new ExportColumnString(entry, this.sequenceBonuses.ContainsKey(sequence) ? "True" : String.Empty, "Sequence " + sequence.SequenceName));
						}

						foreach (var sequence in sequenceSettings.Sequence)
						{
							// A null bonus is still passed on, so the detail columns are written
							// empty instead of being left out.
							ResultDetailBase bonus = null;
							if (this.sequenceBonuses.ContainsKey(sequence))
							{
								bonus = this.sequenceBonuses[sequence];
							}
							columns.AddRange(ExportColumnResultDetail.CreateExportColumns(this.Result.CourseVariant.Course, entry, bonus, "Sequence Bonus " + sequence.SequenceName));
							if (bonus != null)
								bonuses.Add(bonus);
						}

						foreach (var sequence in sequenceSettings.Sequence)
						{
							// Only compulsory sequences can carry a not-completed penalty, so the
							// others get no columns here.
							if (sequence.CompulsorySequence != null)
							{
								// "False" marks a sequence that has a penalty recorded, meaning it
								// was not completed.
								columns.Add(new ExportColumnString(entry, this.sequencesNotCompletedPenalties.ContainsKey(sequence) ? "False" : String.Empty, "SequenceNotComplete " + sequence.SequenceName));
							}
						}

						foreach (var sequence in sequenceSettings.Sequence)
						{
							if (sequence.CompulsorySequence != null)
							{
								ResultDetailBase penalty = null;
								if (this.sequencesNotCompletedPenalties.ContainsKey(sequence))
								{
									penalty = this.sequencesNotCompletedPenalties[sequence];
								}
								columns.AddRange(ExportColumnResultDetail.CreateExportColumns(this.Result.CourseVariant.Course, entry, penalty, "SequenceNotCompletePenalty " + sequence.SequenceName));
								// Penalties go into the same list as bonuses, so the set total
								// nets them off.
								if (penalty != null)
									bonuses.Add(penalty);
							}
						}

						// The range bonus is keyed by set number rather than by sequence, because
						// it depends on how many sequences in the set were completed.
						if (sequenceSettings.SequenceBonusPenaltyRanges != null)
						{
							ResultDetailTotal rangeBonus = null;
							if (this.sequencesBonusPenaltyRangesBonuses.ContainsKey(sequenceSettings.SequenceSetNumber))
							{
								rangeBonus = this.sequencesBonusPenaltyRangesBonuses[sequenceSettings.SequenceSetNumber];
								bonuses.Add(rangeBonus);
							}
							columns.AddRange(ExportColumnResultDetail.CreateExportColumns(this.Result.CourseVariant.Course, entry, rangeBonus, "Sequences Complete Bonus"));
						}
						// With no bonuses or penalties, the total is built from an empty array.
						columns.AddRange(ExportColumnResultDetail.CreateExportColumns(this.Result.CourseVariant.Course, entry, new ResultDetailTotal(this.Result, bonuses.ToArray()), "Sequences Total"));

						// Per-sequence time columns are written only when PerComp is false for
						// this set; a sequence with no recorded time exports null.
						if (!this.PerComp(sequenceSettings))
						{
							foreach (var sequence in sequenceSettings.Sequence)
							{
								columns.Add(new ExportColumnElapsedTime(this.Result.CourseVariant.Course, entry, this.sequenceTimeTakensPerEntry[sequenceSettings.SequenceSetNumber].ContainsKey(sequence.SequenceName) ? (TimeSpan?)this.sequenceTimeTakensPerEntry[sequenceSettings.SequenceSetNumber][sequence.SequenceName] : null, "Sequence Time Taken " + sequence.SequenceName));
							}
						}
					}
					return columns.ToArray();
				}

				/// <summary>
				/// An immutable pairing of a course control with its optional punch time.
				/// </summary>
				private class SequencePunch
				{
					private CourseControl courseControl;
					private TimeSpan? punchTime;

					public SequencePunch(CourseControl courseControl, TimeSpan? punchTime)
					{
						this.courseControl = courseControl;
						this.punchTime = punchTime;
					}

					public CourseControl Control { get { return this.courseControl; } }
					public TimeSpan? PunchTime { get { return this.punchTime; } }
				}
			}

			/// <summary>
			/// Awards a snap when every control in a group has been punched within the group's time
			/// band. Each distinct control counts once, and the span runs from the earliest to the
			/// latest recorded time.
			/// </summary>
			private class SnapResultProcessor : ResultProcessorBase
			{
				private SnapResultComponent snapResultComponent;
				private OpenBandResultComponent openBandComponent;
				private BonusPenaltyRangeResultComponent bonusPenaltyRangeComponent;
				private MultiplierControlComponent multiplierControlComponent;
				private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;

				/// <summary>
				/// Prefix for group names when PrependRoundNumberToGroupName is set; a round start
				/// control replaces it.
				/// </summary>
				private String currentRoundName;
				private Dictionary<String, GaldaVio.SiTimingBase.ComplexScoringConfig.SnapGroup> groupNameToGroup;
				/// <summary>
				/// Earliest and latest TimeToUse values accepted per group; null until the group's
				/// first accepted punch.
				/// </summary>
				private Dictionary<String, TimeSpan?> groupsToFirstPunch;
				private Dictionary<String, TimeSpan?> groupsToLastPunch;
				/// <summary>
				/// Number of distinct controls accepted per group, compared with NumberWithinGroup
				/// to detect completion.
				/// </summary>
				private Dictionary<String, Int32> groupsToSetsOfPunches;
				/// <summary>
				/// Competitors who have punched any accepted control of a group, used by the
				/// same-pair check in IsInvalid.
				/// </summary>
				private Dictionary<String, List<PunchCompetitor>> groupsToCompsPunched;
				private Dictionary<String, List<CourseControl>> groupsToControlsDipped;
				/// <summary>
				/// Per competitor, the last time used as the start when TimeIsSinceLastSnap is set.
				/// </summary>
				private Dictionary<PunchCompetitor, TimeSpan> compToLastSnapTime;

				public SnapResultProcessor(SplitWorking.ResultWorking result) : base(result) { }

				public override bool ProcessorApplies
				{
					// Every other member dereferences SnapSettings, so they rely on this check
					// having passed.
					get { return this.Result.CourseVariant.Course.ComplexScoringConfig.SnapSettings != null; }
				}

				/// <summary>
				/// Rebuilds all state for a fresh result. Dictionary.Add throws on a repeated
				/// GroupName or punch competitor, so these must be unique.
				/// </summary>
				public override void InitaliseStorage()
				{
					this.snapResultComponent = new SnapResultComponent(this.Result.CourseVariant.Course.ComplexScoringConfig.SnapSettings.SnapWord);
					this.openBandComponent = new OpenBandResultComponent();
					this.bonusPenaltyRangeComponent = new BonusPenaltyRangeResultComponent();
					this.multiplierControlComponent = new MultiplierControlComponent(this.Result);
					this.bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
					// Empty until a round start control is punched, so prefixing has no effect
					// before then.
					this.currentRoundName = String.Empty;

					this.groupNameToGroup = new Dictionary<String, SiTimingBase.ComplexScoringConfig.SnapGroup>();
					this.groupsToFirstPunch = new Dictionary<String, TimeSpan?>();
					this.groupsToLastPunch = new Dictionary<String, TimeSpan?>();
					this.groupsToSetsOfPunches = new Dictionary<String, Int32>();
					this.groupsToCompsPunched = new Dictionary<String, List<PunchCompetitor>>();
					this.groupsToControlsDipped = new Dictionary<String, List<CourseControl>>();
					this.compToLastSnapTime = new Dictionary<PunchCompetitor, TimeSpan>();

					foreach (var snapGroup in this.Result.CourseVariant.Course.ComplexScoringConfig.SnapSettings.SnapGroup)
					{
						groupNameToGroup.Add(snapGroup.GroupName, snapGroup);
						groupsToFirstPunch.Add(snapGroup.GroupName, null);
						groupsToLastPunch.Add(snapGroup.GroupName, null);
						groupsToSetsOfPunches.Add(snapGroup.GroupName, 0);
						groupsToCompsPunched.Add(snapGroup.GroupName, new List<PunchCompetitor>());
						groupsToControlsDipped.Add(snapGroup.GroupName, new List<CourseControl>());
					}

					foreach (var punchComp in this.Result.PunchCompetitors)
					{
						// A zero start means the first time since last snap runs from time zero.
						compToLastSnapTime.Add(punchComp, TimeSpan.Zero);
					}
				}

				/// <summary>
				/// A control with no open bands is always open. Otherwise it is open if any single
				/// band accepts the split's earliest and latest punch times.
				/// </summary>
				private Boolean IsOpen(SplitWorking split, SiTimingBase.ComplexScoringConfig.SnapControl snapControl)
				{
					var open = true;
					if (snapControl.OpenBand != null && snapControl.OpenBand.Length > 0)
					{
						open = false;
						foreach (var openBand in snapControl.OpenBand)
						{
							if (this.openBandComponent.IsOpen(openBand, split.PunchTime(MinOrMax.Min), split.PunchTime(MinOrMax.Max)))
							{
								open = true;
								break;
							}
						}
					}
					return open;
				}

				/// <summary>
				/// Joins the round name and group name with no separator: round "R2" and group "A"
				/// give "R2A".
				/// </summary>
				private String GroupNameToUse(SiTimingBase.ComplexScoringConfig.ControlGroupControl controlGroupControl)
				{
					var groupName = controlGroupControl.GroupName;

					if (controlGroupControl.SnapControl.PrependRoundNumberToGroupName)
					{
						groupName = this.currentRoundName + controlGroupControl.GroupName;
					}

					return groupName;
				}

				/// <summary>
				/// With TimeIsSinceLastSnap, the result is the split's latest punch minus the
				/// latest last-snap time among its competitors: last snaps at 10:00 and 12:00 with
				/// a latest punch at 15:00 give 3:00. Otherwise a group's first control uses the
				/// earliest punch and later controls use the latest, so the measured span is never
				/// shortened. Callers reach this only after AnyNonNullPunchTimes, since the
				/// nullable casts throw on null.
				/// </summary>
				private TimeSpan TimeToUse(SplitWorking split, SiTimingBase.ComplexScoringConfig.ControlGroupControl controlGroupControl)
				{
					if (this.Result.CourseVariant.Course.ComplexScoringConfig.SnapSettings.TimeIsSinceLastSnap)
					{
						var start = TimeSpan.Zero;
						foreach (var punchComp in split.PunchCompetitors)
						{
							start = TimeFunctions.MaxTime(start, this.compToLastSnapTime[punchComp]);
						}
						return (TimeSpan)split.PunchTime(MinOrMax.Max) - start;
					}
					else
					{
						var firstPunch = this.groupsToFirstPunch[this.GroupNameToUse(controlGroupControl)];
						if (firstPunch == null)
						{
							return (TimeSpan)split.PunchTime(MinOrMax.Min);
						}
						else
						{
							return (TimeSpan)split.PunchTime(MinOrMax.Max);
						}
					}
				}

				/// <summary>
				/// Checks only controls that are open, have a punch and are not already dipped in
				/// their group, so repeat visits are left for ProcessPunch to note.
				/// </summary>
				public override Boolean IsInvalid(SplitWorking split)
				{
					var invalid = false;
					if (split.CourseControl.ComplexScoringConfig.ControlGroupControl != null && split.CourseControl.ComplexScoringConfig.ControlGroupControl.Length > 0)
					{
						foreach (var controlGroupControl in split.CourseControl.ComplexScoringConfig.ControlGroupControl)
						{
							if (controlGroupControl.SnapControl != null && split.AnyNonNullPunchTimes && this.IsOpen(split, controlGroupControl.SnapControl) && !this.groupsToControlsDipped[this.GroupNameToUse(controlGroupControl)].Contains(split.CourseControl))
							{
								// When SamePairSnap is off, a punch is rejected if it brings too
								// few new competitors to a group that one of them has already
								// punched.
								if (!this.Result.CourseVariant.Course.ComplexScoringConfig.SnapSettings.SamePairSnap)
								{
									var found = false;
									// Despite its name, sameCount counts the split's competitors
									// who have not yet punched this group.
									var sameCount = 0;
									foreach (var punchComp in split.PunchCompetitors)
									{
										if (this.groupsToCompsPunched[this.GroupNameToUse(controlGroupControl)].Contains(punchComp))
										{
											found = true;
										}
										else
										{
											sameCount++;
										}
									}

									if (found)
									{
										// With NumberToPunch 2, a pair A and C arriving after A
										// already punched gives a count of 1, below 2, so the
										// punch is "Same pair". Without NumberToPunch, at least
										// one new competitor is needed.
										if (split.CourseControl.NumberToPunch != null)
										{
											if (sameCount < split.CourseControl.NumberToPunch.Value)
											{
												split.AddNote("Same pair");
												invalid = true;
											}
										}
										else
										{
											if (sameCount < 1)
											{
												split.AddNote("Same person");
												invalid = true;
											}
										}
									}
								}

								if (controlGroupControl.SnapControl.PunchInvalidIfTooLate)
								{
									// Only the punch that would complete the group is checked:
									// with NumberWithinGroup 3, that is when two sets are already
									// recorded.
									if (this.groupsToSetsOfPunches[this.GroupNameToUse(controlGroupControl)] == this.groupNameToGroup[this.GroupNameToUse(controlGroupControl)].NumberWithinGroup - 1)
									{
										// The first punch is known to be set here, because two or
										// more sets being recorded means one was stored in
										// ProcessPunch. When NumberWithinGroup is 1 it is not set,
										// and the time taken is zero, as in ProcessPunch.
										var firstPunchTime = this.groupsToFirstPunch[this.GroupNameToUse(controlGroupControl)];
										var timeTaken = firstPunchTime == null ? TimeSpan.Zero : this.TimeToUse(split, controlGroupControl) - (TimeSpan)firstPunchTime;

										// Rejects the completing punch if its span from the
										// group's first punch would fall outside the group's snap
										// band.
										if (!this.snapResultComponent.WouldSnap(this.groupNameToGroup[this.GroupNameToUse(controlGroupControl)].SnapGroupBand, timeTaken))
										{
											split.AddNote("Not in time");
											invalid = true;
										}
									}
								}
							}
						}
					}

					return invalid;
				}

				public override void ProcessPunch(SplitWorking split)
				{
					// Invalid splits change no state, so a rejected punch neither starts nor
					// completes a group.
					if (!split.Invalid)
					{
						// Multiplier controls are tracked for every valid split, whether or not it
						// belongs to a snap group.
						this.multiplierControlComponent.ProcessPunch(split, split.PunchTime());

						// A round start sets the round name, with null treated as empty. It also
						// resets every competitor in the result, not only those on this split, so
						// times since last snap run from this punch.
						if (split.CourseControl.ComplexScoringConfig.SnapRoundStartControl != null)
						{
							this.currentRoundName = split.CourseControl.ComplexScoringConfig.SnapRoundStartControl.RoundName ?? String.Empty;
							if (split.AnyNonNullPunchTimes)
							{
								foreach (var punchComp in this.Result.PunchCompetitors)
								{
									this.compToLastSnapTime[punchComp] = (TimeSpan)split.PunchTime(MinOrMax.Max);
								}
							}
						}

						if (split.CourseControl.ComplexScoringConfig.ControlGroupControl != null && split.CourseControl.ComplexScoringConfig.ControlGroupControl.Length > 0)
						{
							var handled = false;
							foreach (var controlGroupControl in split.CourseControl.ComplexScoringConfig.ControlGroupControl)
							{
								if (controlGroupControl.SnapControl != null)
								{
									// Set for any snap control, even when the time is null or the
									// control is closed, so last-snap times are still updated
									// below.
									handled = true;
									if (!split.AnyNonNullPunchTimes)
									{
										split.AddNote("Cannot " + this.Result.CourseVariant.Course.ComplexScoringConfig.SnapSettings.SnapWord + " with null time!");
									}
									else
									{
										if (this.IsOpen(split, controlGroupControl.SnapControl))
										{
											// A control counts once per group; a repeat visit only
											// adds a note.
											if (this.groupsToControlsDipped[this.GroupNameToUse(controlGroupControl)].Contains(split.CourseControl))
											{
												split.AddNote("Already visited");
											}
											else
											{
												this.groupsToControlsDipped[this.GroupNameToUse(controlGroupControl)].Add(split.CourseControl);
												foreach (var punchComp in split.PunchCompetitors)
												{
													if (!this.groupsToCompsPunched[this.GroupNameToUse(controlGroupControl)].Contains(punchComp))
													{
														this.groupsToCompsPunched[this.GroupNameToUse(controlGroupControl)].Add(punchComp);
													}
												}

												var timeToUse = this.TimeToUse(split, controlGroupControl);

												// Keeps the minimum as the group's first time and,
												// below, the maximum as its last, whatever order the
												// controls arrive in.
												if (this.groupsToFirstPunch[this.GroupNameToUse(controlGroupControl)] == null || this.groupsToFirstPunch[this.GroupNameToUse(controlGroupControl)] > timeToUse)
													this.groupsToFirstPunch[this.GroupNameToUse(controlGroupControl)] = timeToUse;

												if (this.groupsToLastPunch[this.GroupNameToUse(controlGroupControl)] == null || this.groupsToLastPunch[this.GroupNameToUse(controlGroupControl)] < timeToUse)
													this.groupsToLastPunch[this.GroupNameToUse(controlGroupControl)] = timeToUse;

												this.groupsToSetsOfPunches[this.GroupNameToUse(controlGroupControl)] = this.groupsToSetsOfPunches[this.GroupNameToUse(controlGroupControl)] + 1;

												// Equality means completion fires once, on exactly
												// the NumberWithinGroup-th distinct control; later
												// controls in the group increment the count without
												// snapping again.
												if (this.groupsToSetsOfPunches[this.GroupNameToUse(controlGroupControl)] == this.groupNameToGroup[this.GroupNameToUse(controlGroupControl)].NumberWithinGroup)
												{
													// For example, a first time of 10:00 and a last of
													// 14:30 give 4:30, which is shown as a note and
													// judged against the band.
													var timeTakenForGroup = (TimeSpan)this.groupsToLastPunch[this.GroupNameToUse(controlGroupControl)] - (TimeSpan)this.groupsToFirstPunch[this.GroupNameToUse(controlGroupControl)];
													split.AddNote(this.Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, timeTakenForGroup));
													decimal? numberOfPoints = null;
													// A group with a MultiplierNumber scores the
													// multiplier's current value as its points;
													// otherwise null is passed.
													if (this.groupNameToGroup[this.GroupNameToUse(controlGroupControl)].MultiplierNumber != null)
													{
														numberOfPoints = this.multiplierControlComponent.GetMultiplier(this.groupNameToGroup[this.GroupNameToUse(controlGroupControl)].MultiplierNumber.Value);
													}
													var fullTimeSnap = this.snapResultComponent.Snap(split, this.GroupNameToUse(controlGroupControl), this.groupNameToGroup[this.GroupNameToUse(controlGroupControl)].SnapGroupBand, timeTakenForGroup, numberOfPoints);
													if (!fullTimeSnap)
													{
														split.AddNote("Not in time");
													}
													else if (this.groupNameToGroup[this.GroupNameToUse(controlGroupControl)].ManualValuePointsBonus != null)
													{
														// The cast yields null when the value is not a
														// ManualValueDecimal, which is reported as not
														// present.
														var manVal = this.Result.Entry.GetManualValue(this.groupNameToGroup[this.GroupNameToUse(controlGroupControl)].ManualValuePointsBonus.ManualValueName) as SiTimingBase.ManualValue.ManualValueDecimal;
														if (manVal == null)
														{
															split.AddNote(this.groupNameToGroup[this.GroupNameToUse(controlGroupControl)].ManualValuePointsBonus.Label + " value not present");
														}
														else
														{
															split.AddNote(this.groupNameToGroup[this.GroupNameToUse(controlGroupControl)].ManualValuePointsBonus.Label + " " + manVal.StringValue(TimeFormatType.Display, this.Result.CourseVariant.Course.Event, false));
															var resultDetail = new ResultDetail(split);
															// Awards the manual value as points in the
															// configured points set.
															resultDetail.AddPoints(this.groupNameToGroup[this.GroupNameToUse(controlGroupControl)].ManualValuePointsBonus.PointsSetNumber, manVal.Value);
														}
													}
												}
											}
										}
									}
								}
							}

							// After any snap control, each competitor's own punch time becomes
							// their last-snap time, even if the control was closed or already
							// visited. A competitor with a null time keeps their previous value.
							if (handled)
							{
								foreach (var punchComp in split.PunchCompetitors)
								{
									var timeValue = split.PunchTime(null, punchComp);
									if (timeValue != null)
									{
										this.compToLastSnapTime[punchComp] = timeValue.Value;
									}
								}
							}
						}
					}
				}

				/// <summary>
				/// Runs the base step, then adds range bonuses based on the final snap count. Each
				/// configured group that never snapped and has NotSnap settings gets an adjustment
				/// split noted "Incomplete" and carrying its penalty.
				/// </summary>
				public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
				{
					base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

					if (this.Result.CourseVariant.Course.ComplexScoringConfig.SnapSettings.BonusPenaltyRange != null && this.Result.CourseVariant.Course.ComplexScoringConfig.SnapSettings.BonusPenaltyRange.Length > 0)
					{
						this.bonusPenaltyRangeComponent.AddRangeSplits(this.Result, createSplitForAdjustment, this.Result.CourseVariant.Course.ComplexScoringConfig.SnapSettings.BonusPenaltyRange, this.snapResultComponent.NumberSnaps, "Number " + this.Result.CourseVariant.Course.ComplexScoringConfig.SnapSettings.SnapWord);
					}

					foreach (var groupName in this.groupNameToGroup.Keys)
					{
						if (!this.snapResultComponent.GroupSnapped(groupName) && this.groupNameToGroup[groupName].NotSnap != null)
						{
							createSplitForAdjustment(this.Result, groupName, false, split =>
							{
								split.AddNote("Incomplete");
								this.bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, this.groupNameToGroup[groupName].NotSnap.BonusPenaltyTimeOrPoints, null);
							});
						}
					}
				}

				/// <summary>
				/// Writes the snap count, then a flag column for every group, then the bonus detail
				/// columns for every group, so all flags come before all bonuses.
				/// </summary>
				public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
				{
					var columns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

					columns.Add(new ExportColumnInt(entry, this.snapResultComponent.NumberSnaps, "Number " + this.Result.CourseVariant.Course.ComplexScoringConfig.SnapSettings.SnapWord));

					foreach (var groupName in this.groupNameToGroup.Keys)
					{
						columns.Add(new ExportColumnString(entry, this.snapResultComponent.GroupBonus(groupName) != null ? "true" : String.Empty, groupName));
					}

					foreach (var groupName in this.groupNameToGroup.Keys)
					{
						columns.AddRange(ExportColumnResultDetail.CreateExportColumns(this.Result.CourseVariant.Course, entry, this.snapResultComponent.GroupBonus(groupName), groupName + " Bonus"));
					}

					return columns.ToArray();
				}
			}

			/// <summary>
			/// Pairs each sector punch with an earlier unmatched punch from a different sector and
			/// snaps the time between them.
			/// </summary>
			private class SnapSectorResultProcessor : ResultProcessorBase
			{
				private SnapResultComponent snapResultComponent;
				private List<PendingSnap> pendingSnaps;

				public SnapSectorResultProcessor(SplitWorking.ResultWorking result) : base(result) { }

				public override bool ProcessorApplies
				{
					get { return this.Result.CourseVariant.Course.ComplexScoringConfig.SnapSectorSettings != null; }
				}

				public override void InitaliseStorage()
				{
					// No snap word is passed here; notes take the word from SnapSectorSettings
					// instead.
					this.snapResultComponent = new SnapResultComponent(null);
					this.pendingSnaps = new List<PendingSnap>();
				}

				/// <summary>
				/// This processor never rejects a punch; mismatches show only in notes.
				/// </summary>
				public override Boolean IsInvalid(SplitWorking split)
				{
					return false;
				}

				public override void ProcessPunch(SplitWorking split)
				{
					if (!split.Invalid && split.CourseControl.ComplexScoringConfig.SnapSectorControl != null)
					{
						PendingSnap pendingSnap = null;

						// Takes the oldest pending punch from another sector. A punch in the same
						// sector adds another pending entry: sector A at 5:00, A again, then B at
						// 9:00 closes the 5:00 entry with a time of 4:00.
						foreach (var pendingSnapCheck in this.pendingSnaps)
						{
							if (pendingSnapCheck.Sector != split.CourseControl.ComplexScoringConfig.SnapSectorControl.Sector)
							{
								pendingSnap = pendingSnapCheck;
								break;
							}
						}

						if (pendingSnap == null)
						{
							this.pendingSnaps.Add(new PendingSnap(split.CourseControl.ComplexScoringConfig.SnapSectorControl.Sector, split.PunchTime(MinOrMax.Min)));
						}
						else
						{
							this.pendingSnaps.Remove(pendingSnap);
							// The name joins the opening sector with the closing control's name,
							// for example "A - <control name>".
							var groupName = pendingSnap.Sector + " - " + split.CourseControl.ComplexScoringConfig.SnapSectorControl.Name;
							var maxTime = split.PunchTime(MinOrMax.Max);

							var inTime = false;
							// If either time is null no snap is attempted, and the note reports
							// "not in time".
							if (pendingSnap.MinTime != null && maxTime != null)
							{
								var timeTaken = (TimeSpan)maxTime - (TimeSpan)pendingSnap.MinTime;
								split.AddNote(this.Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, timeTaken));
								inTime = this.snapResultComponent.Snap(split, groupName, this.Result.CourseVariant.Course.ComplexScoringConfig.SnapSectorSettings.SnapGroupBand, timeTaken, null);
							}

							var sb = new StringBuilder();
							sb.Append(this.Result.CourseVariant.Course.ComplexScoringConfig.SnapSectorSettings.SnapWord);
							sb.Append(" ");
							sb.Append(groupName);
							if (!inTime)
							{
								sb.Append(" not in time");
							}
							split.AddNote(sb.ToString());
						}
					}
				}

				/// <summary>
				/// Immutable record of an unmatched sector punch and its earliest punch time.
				/// </summary>
				private class PendingSnap
				{
					private String sector;
					private TimeSpan? minTime;

					public PendingSnap(String sector, TimeSpan? minTime)
					{
						this.sector = sector;
						this.minTime = minTime;
					}

					public String Sector { get { return this.sector; } }
					public TimeSpan? MinTime { get { return this.minTime; } }
				}
			}

			private partial class CoordinatedItemDeliveryProcessor : ResultProcessorBase
			{
				/// <summary>
				/// Names of items already collected, used to reject a second collection of the same
				/// item.
				/// </summary>
				private List<String> itemsPreviouslyPickedUp;
				/// <summary>
				/// The item each competitor holds; null or empty means they are carrying nothing.
				/// </summary>
				private Dictionary<PunchCompetitor, String> carryingItems;
				private List<Delivery> deliveries;
				private SnapResultComponent snapResultComponent;

				public CoordinatedItemDeliveryProcessor(SplitWorking.ResultWorking result) : base(result) { }

				public override bool ProcessorApplies
				{
					get { return this.Result.CourseVariant.Course.ComplexScoringConfig.CoordinatedItemDeliverySettings != null; }
				}

				/// <summary>
				/// Every punch competitor starts empty-handed, so the carrying lookup in IsInvalid
				/// finds a key for each of them.
				/// </summary>
				public override void InitaliseStorage()
				{
					this.itemsPreviouslyPickedUp = new List<String>();
					this.carryingItems = new Dictionary<PunchCompetitor, String>();
					this.deliveries = new List<Delivery>();
					this.snapResultComponent = new SnapResultComponent(this.Result.CourseVariant.Course.ComplexScoringConfig.CoordinatedItemDeliverySettings.SnapWord);

					foreach (var punchComp in this.Result.PunchCompetitors)
					{
						this.carryingItems.Add(punchComp, null);
					}
				}

				/// <summary>
				/// A collect control is invalid if its item was collected before or if any
				/// competitor on the split already carries something. The carrying note is added
				/// once for each such competitor.
				/// </summary>
				public override Boolean IsInvalid(SplitWorking split)
				{
					var invalid = false;
					if (split.CourseControl.ComplexScoringConfig.CoordinatedItemCollectControl != null)
					{
						if (this.itemsPreviouslyPickedUp.Contains(split.CourseControl.ComplexScoringConfig.CoordinatedItemCollectControl.ItemName))
						{
							split.AddNote("Previously collected");
							invalid = true;
						}

						foreach (var punchComp in split.PunchCompetitors)
						{
							if (!String.IsNullOrEmpty(this.carryingItems[punchComp]))
							{
								split.AddNote("Already carrying");
								invalid = true;
							}
						}
					}
					return invalid;
				}
			}
		}
	}
}
