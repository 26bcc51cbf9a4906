/*
 * Scores complex-scoring rules punch by punch through nested processors: key-and-chest sequences,
 * pre-points, pending points that are collected and later delivered, group visit limits,
 * no-immediate-revisit groups and skills, plus the time-limit processor's state. Each processor
 * reports through ProcessorApplies whether the course or any course control carries its settings,
 * keeps per-result state in its own fields and writes notes on the ResultLine. The key-chest
 * processor decides validity and updates state in one ProcessPunch call. The others split
 * IsInvalid, which may itself add notes, from ProcessPunch, which takes an invalid flag. Their
 * storage is built in InitaliseStorage, which must run before either.
 */
using System;
using System.Collections.Generic;

using GaldaVio.Base;
using GaldaVio.Data;
using Base = GaldaVio.Base;

using GaldaVio.SiTimingBase.ManualValue;

using GaldaVio.SiTimingBase.ComplexScoringConfig;


namespace GaldaVio.SiTimingBase {
public partial class ComplexScoringResult{


	private static partial class ResultProcessorContainer{

		private partial class KeyChestResultProcessor:ResultProcessorBaseOld{
			public KeyChestResultProcessor(ComplexScoringResult result): base(result){

			}

			/// <summary>
			/// Active only when the course defines a key sequence; the length of that sequence is
			/// the number of keys the chest compares.
			/// </summary>
			public override bool ProcessorApplies {
				get {
					return Result.course.ComplexScoringConfig.KeyChestSettings!=null;
				}
			}

			/// <summary>
			/// Keys from every key control punched while the punch was not already invalid, in
			/// punch order; it is never cleared, so a chest punch compares against the most recent
			/// keys.
			/// </summary>
			private List<int> keyPoints=new List<int>();

			/// <summary>
			/// Keys are recorded before the chest check, so a control that is both a key and a
			/// chest counts its own key. Punches that arrive already invalid are ignored entirely
			/// and return false; otherwise the only way this returns true is an unlock-required
			/// control reached before the chest was opened.
			/// </summary>
			public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid){

				bool invalid=false;

				if(!alreadyInvalid){
					if(punch.Control.ComplexScoringConfig.KeyChestKey!=null){
						keyPoints.Add(punch.Control.ComplexScoringConfig.KeyChestKey.Key);
					}

					if(punch.Control.ComplexScoringConfig.KeyChestChest!=null){
						bool chestMatches=false;

						// Compares the last N keys collected with the N configured keys, in order.
						// Example: settings 3,1,4 and keyPoints 2,3,1,4 give start 1, so 3,1,4 is
						// compared with 3,1,4 and the chest opens. Fewer than N keys leaves
						// chestMatches false.
						if(keyPoints.Count>=Result.course.ComplexScoringConfig.KeyChestSettings.Length){
							chestMatches=true;
							int start=keyPoints.Count - Result.course.ComplexScoringConfig.KeyChestSettings.Length;
							for(int i=0; i < Result.course.ComplexScoringConfig.KeyChestSettings.Length; i++){
								if(Result.course.ComplexScoringConfig.KeyChestSettings[i].Key!=keyPoints[i+start]){
									chestMatches=false;
								}
							}
						}

						if(chestMatches){
							line.AddNote("Chest unlocked");
							// Once set, the flag is not reset here, so a later wrong chest punch
							// only adds a note.
							chestOpened=true;
						}else{
							// The note is built from every key collected so far, not only the
							// compared tail.
							line.AddNote("Incorrect Keys: "+CommonFunctions.IntJoin("", keyPoints.ToArray()));
						}
					}

					// Checked after the chest step, so a control that is both a chest and
					// unlock-required stays valid when that same punch opens the chest.
					if(punch.Control.ComplexScoringConfig.KeyChestUnlockRequired!=null && !chestOpened){
						line.AddNote(punch.Control.ComplexScoringConfig.KeyChestUnlockRequired.LabelForNotUnlocked);
						invalid=true;
					}
				}

				return invalid;
			}

			/// <summary>
			/// Appends a Chest column holding the flag's bool text, True or False, after the base
			/// columns.
			/// </summary>
			public override ExportColumn[] ExportColumns{
				get{
					List<ExportColumn> cols = new List<ExportColumn>(base.ExportColumns);
					cols.Add(new ExportColumnString(Result.entryConcrete, chestOpened.ToString(), "Chest"));

					return cols.ToArray();
				}
			}
		}

		private class PrePointResultProcessor:ResultProcessorBaseNew{
			public PrePointResultProcessor(ComplexScoringResult result): base(result){

			}

			/// <summary>
			/// Applies when the course has preset pre-points or any control registers, requires or
			/// prohibits a pre-point.
			/// </summary>
			public override bool ProcessorApplies {
				get {
					if(Result.course.ComplexScoringConfig.PrePointPreSetValues!=null){
						return true;
					}

					foreach(CourseControl cc in Result.course.OnlyVariant.Controls){
						if(cc.ComplexScoringConfig.PrePointRegister!=null || cc.ComplexScoringConfig.PrePointRequired!=null || cc.ComplexScoringConfig.PrePointProhibited!=null){
							return true;
						}
					}
					return false;
				}
			}

			/// <summary>
			/// Both components are created in InitaliseStorage and stay null until it runs.
			/// </summary>
			private PrePointResultComponent prePointComponent;
			private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;


			/// <summary>
			/// Seeds the pre-point component before any punch from up to three course-level
			/// sources: named pre-point controls (registered for all team cards, per card when
			/// PerCard is set), string manual values on the entry, and a delimited manual value
			/// used by the automatic prohibition.
			/// </summary>
			public override void InitaliseStorage() {
				prePointComponent=new PrePointResultComponent(Result.cardNumbers);
				bonusPenaltyTimeOrPointsResultComponent=new BonusPenaltyTimeOrPointsResultComponent();

				if(Result.course.ComplexScoringConfig.PrePointPreSetValues!=null){
					if(Result.course.ComplexScoringConfig.PrePointPreSetValues.PrePointControl!=null){
						foreach(PrePointControl pp in Result.course.ComplexScoringConfig.PrePointPreSetValues.PrePointControl){
							prePointComponent.RegsiterPrePoint(pp.PrePointName, pp.PerCard, Result.cardNumbers, null);
						}
					}
					if(Result.course.ComplexScoringConfig.PrePointPreSetValues.ManualValueFieldName!=null){
						foreach(string mvName in Result.course.ComplexScoringConfig.PrePointPreSetValues.ManualValueFieldName){
							// A manual value that is missing or not a string gives null from the
							// as-cast and is skipped.
							ManualValueString mvString=Result.entry.GetManualValue(mvName) as ManualValueString;
							if(mvString!=null){
								prePointComponent.RegsiterPrePoint(mvString.Value, false, null, null);
							}
						}
					}
					if(Result.course.ComplexScoringConfig.PrePointPreSetValues.AutomaticPrePointProhibited!=null){
						ManualValue.ManualValueString mv=Result.entry.GetManualValue(Result.course.ComplexScoringConfig.PrePointPreSetValues.AutomaticPrePointProhibited.ManualValueFieldName) as ManualValueString;
						if(mv!=null){
							// ToCharArray makes every character of Delimiter a separator, and
							// empty pieces are dropped. Example: value "12,,15" with delimiter ","
							// registers "12" and "15".
							string[] prePoints=mv.Value.Split(Result.course.ComplexScoringConfig.PrePointPreSetValues.AutomaticPrePointProhibited.Delimiter.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
							foreach(string s in prePoints){
								prePointComponent.RegsiterPrePoint(s, false, null, null);
							}
						}
					}
				}
			}

			/// <summary>
			/// Besides deciding validity, this writes notes and can apply a bonus or penalty for
			/// going over the pre-point limit, so it has effects even when it returns false.
			/// </summary>
			public override bool IsInvalid(ResultLine line, TeamPunch punch) {
				bool invalid=false;

				if(punch.Control.ComplexScoringConfig.PrePointRequired!=null && prePointComponent.InvalidPrePointRequired(Result, line, punch.Control.ComplexScoringConfig.PrePointRequired, punch.CardNumbersPunched, MinPunchTime(punch, false))){
					invalid=true;
				}

				// Only one prohibited list is checked, chosen in priority order: the control's own
				// list, then an automatic rule built from the control's published code, then the
				// course finish list at a finish control.
				PrePointProhibited[] prohibited=null;
				CardNumber[] cardsToCheck=punch.CardNumbersPunched;
				if(punch.Control.ComplexScoringConfig.PrePointProhibited!=null && punch.Control.ComplexScoringConfig.PrePointProhibited.Length>0){
					prohibited=punch.Control.ComplexScoringConfig.PrePointProhibited;
				}else if(Result.course.ComplexScoringConfig.PrePointPreSetValues!=null && Result.course.ComplexScoringConfig.PrePointPreSetValues.AutomaticPrePointProhibited!=null){
					// The automatic rule names the control's own published code as the prohibited
					// pre-point, which lines up with codes registered from the delimited manual
					// value in InitaliseStorage.
					PrePointProhibited automaticProhibited=new PrePointProhibited();
					automaticProhibited.LabelForProhibited=Result.course.ComplexScoringConfig.PrePointPreSetValues.AutomaticPrePointProhibited.LabelForProhibited;
					automaticProhibited.PunchInvalid=Result.course.ComplexScoringConfig.PrePointPreSetValues.AutomaticPrePointProhibited.PunchInvalid;
					automaticProhibited.PrePointControl=new PrePointControl();
					automaticProhibited.PrePointControl.PrePointName=punch.Control.ControlMaster.PublishedCode;
					prohibited=new PrePointProhibited[]{automaticProhibited};
				}else if(punch.Control.ComplexScoringConfig.FinishControl!=null && Result.course.ComplexScoringConfig.PrePointFinish!=null){
					prohibited=Result.course.ComplexScoringConfig.PrePointFinish;
					// At the finish, the course list is checked against every card of the team,
					// not just the cards that punched.
					cardsToCheck=Result.cardNumbers;
				}

				if(prohibited!=null && prohibited.Length>0 && prePointComponent.InvalidPrePointProhibited(Result, line, prohibited, cardsToCheck, MinPunchTime(punch, false), MaxPunchTime(punch, false))){
					invalid=true;
				}

				// Runs only for controls that would register a pre-point and asks whether
				// registering would exceed the course limit; the Too many note is added even when
				// the punch stays valid.
				if(punch.Control.ComplexScoringConfig.PrePointRegister!=null && Result.course.ComplexScoringConfig.PrePointLimit!=null){
					if(prePointComponent.WouldBeOverLimits(Result.course.ComplexScoringConfig.PrePointLimit, punch.Control.ComplexScoringConfig.PrePointRegister, punch.CardNumbersPunched)){
						line.AddNote("Too many");
						if(Result.course.ComplexScoringConfig.PrePointLimit.PunchInvalid){
							invalid=true;
						}
						if(Result.course.ComplexScoringConfig.PrePointLimit.BonusPenaltyTimeOrPoints!=null){
							bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(Result, line, null, Result.course.ComplexScoringConfig.PrePointLimit.BonusPenaltyTimeOrPoints, null);
						}
					}
				}

				return invalid;
			}

			/// <summary>
			/// Clears run before registration, so a control that both clears and registers ends up
			/// holding its new pre-points. Registration needs a valid punch, whereas clears still
			/// run on invalid punches when StillClearIfInvalid is set.
			/// </summary>
			public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid) {
				if(punch.Control.ComplexScoringConfig.PrePointRequired!=null){
					// The required rule is processed for invalid punches too, with the flag passed
					// on.
					prePointComponent.ProcessPrePointRequired(Result, line, invalid, punch.Control.ComplexScoringConfig.PrePointRequired, punch.CardNumbersPunched, MinPunchTime(punch, false));
				}
				if(punch.Control.ComplexScoringConfig.PrePointClear!=null){
					foreach(GaldaVio.SiTimingBase.ComplexScoringConfig.PrePointClear clr in punch.Control.ComplexScoringConfig.PrePointClear){
						if(!invalid || clr.StillClearIfInvalid){
							foreach(PrePointControl pp in clr.PrePointControl){
								prePointComponent.ClearPrePoint(pp,  punch.CardNumbersPunched);
							}
						}
					}
				}
				if(punch.Control.ComplexScoringConfig.PrePointClearAll!=null){
					if(!invalid || punch.Control.ComplexScoringConfig.PrePointClearAll.StillClearIfInvalid){
						prePointComponent.ClearAll();
					}
				}
				if(!invalid && punch.Control.ComplexScoringConfig.PrePointRegister!=null){
					foreach(GaldaVio.SiTimingBase.ComplexScoringConfig.PrePointRegister reg in punch.Control.ComplexScoringConfig.PrePointRegister){
						prePointComponent.RegsiterPrePoint(reg, punch.CardNumbersPunched, MinPunchTime(punch, false), MaxPunchTime(punch, false));
					}
				}
			}

			/// <summary>
			/// Adds a PrePoint Penalties column from the component's penalty total for this result.
			/// </summary>
			public override ExportColumn[] ExportColumns{
				get{
					List<ExportColumn> cols=new List<ExportColumn>(base.ExportColumns);
					cols.Add(new ExportColumnResultDetail(
						Result.course,
						Result.entryConcrete,
						prePointComponent.TotalPenalties(Result),
						"PrePoint Penalties",
						false));
					return cols.ToArray();
				}
			}
		}

		private class PendingPointsResultProcessor:ResultProcessorBaseNew{
			public PendingPointsResultProcessor(ComplexScoringResult result): base(result){

			}

			/// <summary>
			/// Applies when any control collects or delivers pending points.
			/// </summary>
			public override bool ProcessorApplies {
				get {
					foreach(CourseControl cc in Result.course.OnlyVariant.Controls){
						if(cc.ComplexScoringConfig.PendingPointsCollectionControl!=null || cc.ComplexScoringConfig.PendingPointsDeliveryControl!=null){
							return true;
						}
					}
					return false;
				}
			}

			/// <summary>
			/// Pending collections keyed by collection name: the cards that punched the collection
			/// and the points it carries. Both dictionaries gain and lose the same keys together.
			/// </summary>
			private Dictionary<string, CardNumber[]> pendingCards;
			private Dictionary<string, decimal> pendingPoints;
			/// <summary>
			/// Every collection name taken so far; names are never removed, so each collection can
			/// be taken only once per result, even after delivery or clearing.
			/// </summary>
			private List<string> collectionsMadePreviously;


			public override void InitaliseStorage() {
				pendingCards=new Dictionary<string, CardNumber[]>();
				pendingPoints=new Dictionary<string, decimal>();
				collectionsMadePreviously=new List<string>();
			}

			/// <summary>
			/// At a collection control, the smallest MaxPendingPointsTeam among its collections is
			/// compared with the points already pending, before this punch adds any. Example: limit
			/// 10 with 6 and 5 pending gives 11, so the punch is invalid; exactly 10 is allowed.
			/// With no limit set, max stays decimal.MaxValue and nothing is over.
			/// </summary>
			public override bool IsInvalid(ResultLine line, TeamPunch punch) {
				bool invalid=false;

				if(punch.Control.ComplexScoringConfig.PendingPointsCollectionControl!=null){
					decimal max=decimal.MaxValue;
					foreach(PendingPointsCollectionControl p in punch.Control.ComplexScoringConfig.PendingPointsCollectionControl){
						if(p.MaxPendingPointsTeam.HasValue){
							max=Math.Min(max, p.MaxPendingPointsTeam.Value);
						}
					}
					decimal total=0;
					foreach(decimal d in pendingPoints.Values){
						total+=d;
					}
					if(total>max){
						line.AddNote("Over limit");
						invalid=true;
					}

				}

				return invalid;
			}

			public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid) {
				// Invalid punches leave all pending state untouched.
				if(!invalid){
					// A clear control drops every pending collection whose cards share at least
					// one card with this punch. The ids are gathered first because the
					// dictionaries cannot be changed while their keys are being enumerated.
					if(punch.Control.ComplexScoringConfig.PendingPointsClearControl!=null){
						List<CardNumber> thisCards=new List<CardNumber>(punch.CardNumbersPunched);
						
						List<string> pendingToRemove=new List<string>();

						foreach(string id in pendingCards.Keys){
							bool candidateForRemove=false;
							foreach(CardNumber c in pendingCards[id]){
								if(thisCards.Contains(c)){
									candidateForRemove=true;
									break;
								}
							}
							if(candidateForRemove){
								pendingToRemove.Add(id);
							}
						}

						foreach(string id in pendingToRemove){
							pendingCards.Remove(id);
							pendingPoints.Remove(id);
						}
					}

					if(punch.Control.ComplexScoringConfig.PendingPointsCollectionControl!=null){
						List<decimal> pointsNotesToAdd=new List<decimal>();

						foreach(PendingPointsCollectionControl p in punch.Control.ComplexScoringConfig.PendingPointsCollectionControl){
							// A name taken before gives a Visited before note and no points;
							// otherwise its cards and points go pending.
							if(collectionsMadePreviously.Contains(p.Name)){
								line.AddNote("Visited before");
							}else{
								collectionsMadePreviously.Add(p.Name);
								if(pendingCards.ContainsKey(p.Name)){
									line.AddNote("Already got "+p.Name);
								}else{
									pendingCards.Add(p.Name, punch.CardNumbersPunched);
									pendingPoints.Add(p.Name, p.Points);
									// Each point value is noted once. Example: two collections
									// worth 5 at one control give a single note 5.
									if(!pointsNotesToAdd.Contains(p.Points)){
										pointsNotesToAdd.Add(p.Points);
									}
								}
							}
						}

						foreach(decimal d in pointsNotesToAdd){
							line.AddNote(d.ToString());
						}

					}

					if(punch.Control.ComplexScoringConfig.PendingPointsDeliveryControl!=null){
						int nCol=0;
						decimal pendingDelivered=0;

						// Collection names that are not pending are skipped without a note.
						foreach(string name in punch.Control.ComplexScoringConfig.PendingPointsDeliveryControl.CollectionName){
							if(pendingCards.ContainsKey(name)){
								// Without RequireExactCards both flags stay true, so every pending
								// named collection is delivered and cleared.
								bool addPointsToCol=true;
								bool addPointsToTotal=true;
								// With RequireExactCards and a non-empty card set: if all
								// collecting cards are present, the points are delivered and the
								// collection cleared; if only some are, it is cleared with no
								// points and a Missing punch(es) note; if none are, it stays
								// pending. Example: collected by cards A and B, delivered by A
								// alone, the points are lost.
								if(punch.Control.ComplexScoringConfig.PendingPointsDeliveryControl.RequireExactCards){
									addPointsToCol=false;
									addPointsToTotal=true;
									List<CardNumber> thisCards=new List<CardNumber>(punch.CardNumbersPunched);
									foreach(CardNumber c in pendingCards[name]){
										if(thisCards.Contains(c)){
											addPointsToCol=true;
										}else{
											addPointsToTotal=false;
										}
									}
								}

								if(addPointsToTotal){
									pendingDelivered+=pendingPoints[name];
								}

								if(addPointsToCol){
									if(!addPointsToTotal){
										line.AddNote("Missing punch(es)");
									}
									pendingCards.Remove(name);
									pendingPoints.Remove(name);

									nCol++;
								}
							}
						}
						// Moves the whole points total of the given set into this delivery: it is
						// subtracted from that set, counted as a collection, and that set's note
						// is suppressed on this line. A null or zero total is left alone.
						if(punch.Control.ComplexScoringConfig.PendingPointsDeliveryControl.CollectPointsSetNumber!=null){
							decimal? points=Result.ResultDetailTotals.GetPointsTotal(punch.Control.ComplexScoringConfig.PendingPointsDeliveryControl.CollectPointsSetNumber.Value);
							if(points.HasValue && points.Value!=0){
								pendingDelivered+=points.Value;
								ResultDetail rd=new ResultDetail(Result, line);
								rd.SubtractPoints(punch.Control.ComplexScoringConfig.PendingPointsDeliveryControl.CollectPointsSetNumber.Value, points.Value);
								line.SetPointsSuppressNote(punch.Control.ComplexScoringConfig.PendingPointsDeliveryControl.CollectPointsSetNumber.Value);
								nCol++;
							}
						}
						{
							// The excess over the delivery limit is discarded. Example: 25
							// delivered with limit 20 notes Over limit lost 5 and adds 20.
							if(punch.Control.ComplexScoringConfig.PendingPointsDeliveryControl.PointsDeliveryLimit!=null && pendingDelivered>punch.Control.ComplexScoringConfig.PendingPointsDeliveryControl.PointsDeliveryLimit){
								decimal lost=pendingDelivered - punch.Control.ComplexScoringConfig.PendingPointsDeliveryControl.PointsDeliveryLimit.Value;
								line.AddNote("Over limit lost "+lost.ToString());
								pendingDelivered -= lost;
							}
							ResultDetail rd=new ResultDetail(Result, line);

							// Points are added to the delivery set even when the amount is zero.
							rd.AddPoints(punch.Control.ComplexScoringConfig.PendingPointsDeliveryControl.PointsSetNumber, pendingDelivered);
							// The nothing-pending note appears only when no collection was cleared
							// and no set total was moved.
							if(nCol==0 && !string.IsNullOrEmpty(punch.Control.ComplexScoringConfig.PendingPointsDeliveryControl.NothingPendingNote)){
								line.AddNote(punch.Control.ComplexScoringConfig.PendingPointsDeliveryControl.NothingPendingNote);
							}
						}
					}
				}
			}
		}

		private class ControlGroupLimitVisitsResultProcessor:ResultProcessorBaseNew{
			public ControlGroupLimitVisitsResultProcessor(ComplexScoringResult result):base(result){

			}

			/// <summary>
			/// Applies when any control has a group with a visit limit.
			/// </summary>
			public override bool ProcessorApplies {
				get {
					foreach(CourseControl cc in Result.course.OnlyVariant.Controls){
						if(cc.ComplexScoringConfig.ControlGroupControl!=null){
							foreach(ControlGroupControl grp in cc.ComplexScoringConfig.ControlGroupControl){
								if(grp.ControlGroupLimitVisits!=null){
									return true;
								}
							}
						}
					}
					return false;
				}
			}

			/// <summary>
			/// Visit counts per group name, shared by every control and card that names the same
			/// group.
			/// </summary>
			private Dictionary<string, int> groupVisitCounts;

			/// <summary>
			/// Every limited group starts at zero. IsInvalid and ProcessPunch index the dictionary
			/// directly, so a group name missing from it would throw KeyNotFoundException.
			/// </summary>
			public override void InitaliseStorage() {
				groupVisitCounts=new Dictionary<string, int>();
				foreach(CourseControl cc in Result.course.OnlyVariant.Controls){
					if(cc.ComplexScoringConfig.ControlGroupControl!=null){
						foreach(ControlGroupControl grp in cc.ComplexScoringConfig.ControlGroupControl){
							if(grp.ControlGroupLimitVisits!=null){
								if(!groupVisitCounts.ContainsKey(grp.GroupName)){
									groupVisitCounts.Add(grp.GroupName, 0);
								}
							}
						}
					}
				}
			}

			/// <summary>
			/// A visit is invalid once the count has already reached MaxVisits. Example: MaxVisits
			/// 2 makes the third counted visit invalid with note Already had 2 visits, unless
			/// TooManyVisitsNote gives other text.
			/// </summary>
			public override bool IsInvalid(ResultLine line, TeamPunch punch) {
				bool invalid=false;

				if(punch.Control.ComplexScoringConfig.ControlGroupControl!=null){
					foreach(ControlGroupControl grp in punch.Control.ComplexScoringConfig.ControlGroupControl){
						if(grp.ControlGroupLimitVisits!=null){
							if(groupVisitCounts[grp.GroupName] >= grp.ControlGroupLimitVisits.MaxVisits){
								invalid=true;
								if(!string.IsNullOrEmpty(grp.ControlGroupLimitVisits.TooManyVisitsNote)){
									line.AddNote(grp.ControlGroupLimitVisits.TooManyVisitsNote);
								}else if(grp.ControlGroupLimitVisits.MaxVisits==1){
									line.AddNote("Already visited");
								}else{
									line.AddNote("Already had "+grp.ControlGroupLimitVisits.MaxVisits.ToString()+" visits");
								}
							}
						}
					}
				}

				return invalid;
			}

			public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid) {
				if(punch.Control.ComplexScoringConfig.ControlGroupControl!=null){
					foreach(ControlGroupControl grp in punch.Control.ComplexScoringConfig.ControlGroupControl){
						if(grp.ControlGroupLimitVisits!=null){
							// Invalid visits count only with CountInvalidVisits, so by default a
							// rejected visit does not use up an allowance.
							if(!invalid || grp.ControlGroupLimitVisits.CountInvalidVisits){
								groupVisitCounts[grp.GroupName]++;
							}
						}
					}
				}
			}
		}

		private class ControlGroupNoImmediateRevisitResultProcessor:ResultProcessorBaseNew{
			public ControlGroupNoImmediateRevisitResultProcessor(ComplexScoringResult result): base(result){

			}

			/// <summary>
			/// Every card starts with an empty last-visited set, so the first punch is never a
			/// revisit. The Any fields follow every punch; the Valid fields follow only valid
			/// punches.
			/// </summary>
			public override void InitaliseStorage() {
				groupsLastVisitedPerTeamAny=new string[0];
				groupsLastVisitedPerCardAny=new Dictionary<CardNumber, string[]>();
				foreach(CardNumber c in Result.cardNumbers){
					groupsLastVisitedPerCardAny.Add(c, new string[0]);
				}

				groupsLastVisitedPerTeamValid=new string[0];
				groupsLastVisitedPerCardValid=new Dictionary<CardNumber, string[]>();
				foreach(CardNumber c in Result.cardNumbers){
					groupsLastVisitedPerCardValid.Add(c, new string[0]);
				}
			}

			/// <summary>
			/// Applies when any control has a group with the no-immediate-revisit rule.
			/// </summary>
			public override bool ProcessorApplies {
				get {
					foreach(CourseControl cc in Result.course.OnlyVariant.Controls){
						if(cc.ComplexScoringConfig.ControlGroupControl!=null){
							foreach(ControlGroupControl grp in cc.ComplexScoringConfig.ControlGroupControl){
								if(grp.ControlGroupNoImmediateRevisit!=null){
									return true;
								}
							}
						}
					}
					return false;
				}
			}

			/// <summary>
			/// Group names of the most recently punched control, for the team and for each card.
			/// </summary>
			private string[] groupsLastVisitedPerTeamAny;
			private Dictionary<CardNumber, string[]> groupsLastVisitedPerCardAny;

			private string[] groupsLastVisitedPerTeamValid;
			private Dictionary<CardNumber, string[]> groupsLastVisitedPerCardValid;

			/// <summary>
			/// A punch is a revisit when one of this control's groups is in the last-visited set:
			/// team-wide with PerTeam, for any punching card with PerCard, or both.
			/// InvalidVisitsDontReset reads the Valid sets, so an invalid punch in between does not
			/// clear the memory. Example: group G at 31, an invalid punch at 40 with no groups,
			/// then 31 again: the Any set is empty, so it is allowed, but the Valid set still holds
			/// G, so it is not.
			/// </summary>
			public override bool IsInvalid(ResultLine line, TeamPunch punch) {
				bool invalid=false;

				if(punch.Control.ComplexScoringConfig.ControlGroupControl!=null){
					foreach(ControlGroupControl grp in punch.Control.ComplexScoringConfig.ControlGroupControl){
						if(grp.ControlGroupNoImmediateRevisit!=null){
							bool invalidRevist=false;

							if(grp.ControlGroupNoImmediateRevisit.PerTeam){
								foreach(string group in (grp.ControlGroupNoImmediateRevisit.InvalidVisitsDontReset?groupsLastVisitedPerTeamValid:groupsLastVisitedPerTeamAny)){
									if(group==grp.GroupName){
										invalidRevist=true;
									}
								}
							}

							if(grp.ControlGroupNoImmediateRevisit.PerCard){
								foreach(CardNumber cardNumber in punch.CardNumbersPunched){
									// Indexing by a punched card requires that card to be among
									// Result.cardNumbers; otherwise the indexer throws.
									foreach(string group in (grp.ControlGroupNoImmediateRevisit.InvalidVisitsDontReset?groupsLastVisitedPerCardValid[cardNumber]:groupsLastVisitedPerCardAny[cardNumber])){
										if(group==grp.GroupName){
											invalidRevist=true;
										}
									}
								}
							}

							if(invalidRevist){
								invalid=true;
								line.AddNote("Last visit "+grp.GroupName);
							}
						}
					}
				}

				return invalid;
			}

			public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid) {
				// Records every group of this control, including groups without the revisit rule,
				// since only the group name is compared.
				List<string> groupsToBeVisited=new List<string>();
				if(punch.Control.ComplexScoringConfig.ControlGroupControl!=null){
					foreach(ControlGroupControl grp in punch.Control.ComplexScoringConfig.ControlGroupControl){
						groupsToBeVisited.Add(grp.GroupName);
					}
				}

				// One array is shared by the team field and the card entries; it is only ever
				// replaced, never modified, so sharing carries no changes between them.
				groupsLastVisitedPerTeamAny=groupsToBeVisited.ToArray();
				foreach(CardNumber cardNumber in punch.CardNumbersPunched){
					groupsLastVisitedPerCardAny[cardNumber]=groupsLastVisitedPerTeamAny;
				}

				if(!invalid){
					
					// Only valid punches move the Valid sets forward.
					groupsLastVisitedPerTeamValid=groupsLastVisitedPerTeamAny;
					foreach(CardNumber cardNumber in punch.CardNumbersPunched){
						groupsLastVisitedPerCardValid[cardNumber]=groupsLastVisitedPerTeamAny;
					}
				}

				// A valid reset punch empties both memories for the team and every card after
				// recording, so the next punch cannot count as a revisit.
				if(punch.Control.ComplexScoringConfig.NoImmediateRevisitResetAll!=null && !invalid){
					groupsLastVisitedPerTeamAny=new string[0];
					foreach(CardNumber cardNumber in Result.cardNumbers){
						groupsLastVisitedPerCardAny[cardNumber]=new string[0];
					}

					groupsLastVisitedPerTeamValid=new string[0];
					foreach(CardNumber cardNumber in Result.cardNumbers){
						groupsLastVisitedPerCardValid[cardNumber]=new string[0];
					}
				}
			}
		}

		private class SkillsResultProcessor:ResultProcessorBaseNew{
			public SkillsResultProcessor(ComplexScoringResult result): base(result){

			}

			/// <summary>
			/// Applies when any control awards skills or checks them.
			/// </summary>
			public override bool ProcessorApplies {
				get {
					foreach(CourseControl cc in Result.course.OnlyVariant.Controls){
						if(cc.ComplexScoringConfig.SkillsControl!=null || cc.ComplexScoringConfig.SkillsCheck!=null){
							return true;
						}
					}
					return false;
				}
			}

			private SkillsResultComponent skillsResultComponent;

			public override void InitaliseStorage() {
				skillsResultComponent=new SkillsResultComponent(Result);
			}

			/// <summary>
			/// The || short-circuits, so when the skills control is already invalid the skills
			/// check is not evaluated and adds no notes.
			/// </summary>
			public override bool IsInvalid(ResultLine line, TeamPunch punch) {
				bool invalid=false;

				if(punch.Control.ComplexScoringConfig.SkillsControl!=null){
					invalid = invalid || skillsResultComponent.SkillsControlIsInvalid(line, punch.Control, punch.Control.ComplexScoringConfig.SkillsControl);
				}
				if(punch.Control.ComplexScoringConfig.SkillsCheck!=null){
					invalid = invalid || skillsResultComponent.SkillsCheckIsInvalid(Result, line, punch.Control, punch.Control.ComplexScoringConfig.SkillsCheck);
				}

				return invalid;
			}

			/// <summary>
			/// Skills are collected only on valid punches, while a skills check is always processed
			/// and told whether the punch was invalid; a consumption reset needs a valid punch.
			/// </summary>
			public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid) {
				if(!invalid){
					skillsResultComponent.ProcessPunch(line, punch.Control, MinPunchTime(punch, false));
				}
				if(punch.Control.ComplexScoringConfig.SkillsCheck!=null){
					skillsResultComponent.ProcessSkillsCheck(Result, line, punch.Control, punch.Control.ComplexScoringConfig.SkillsCheck, invalid);
				}
				if(!invalid && punch.Control.ComplexScoringConfig.SkillsLevelConsumptionReset!=null){
					skillsResultComponent.ProcessSkillsLevelConsumptionReset(punch.Control.ComplexScoringConfig.SkillsLevelConsumptionReset);
				}
			}
		}

		private partial class TimeLimitResultProcessor:ResultProcessorBaseNew{
			public TimeLimitResultProcessor(ComplexScoringResult result): base(result){

			}

			/// <summary>
			/// Applies when any control starts or finishes a time limit.
			/// </summary>
			public override bool ProcessorApplies {
				get {
					foreach(CourseControl cc in Result.course.OnlyVariant.Controls){
						if(cc.ComplexScoringConfig.TimeLimitStartControl!=null){
							return true;
						}
						if(cc.ComplexScoringConfig.TimeLimitFinishControl!=null){
							return true;
						}
					}
					return false;
				}
			}

			private TimeLimitBonusOrPenaltyResultComponent timeLimitPenaltyComponent;
			private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;

			/// <summary>
			/// Per-result time-limit state; every dictionary here is keyed by an int.
			/// </summary>
			private Dictionary<int, TimeSpan> startTimes;
			private Dictionary<int, Dictionary<int, decimal>> bonusAccruedDuringTimeLimit;
			private Dictionary<int, Dictionary<int, decimal>> penaltyAccruedDuringTimeLimit;
			private Dictionary<int, TimeSpan> timesTaken;
			private Dictionary<int, TimeLimitFinishControlRanking> rankingsPending;
			private Dictionary<int, RankingTimeResultComponent> rankingTimeResultComponents;
			private Dictionary<int, List<ResultDetailBase>> timeLimitBonusOrPenalties;
			private Dictionary<int, List<CourseControl>> timeLimitDuringControls;
			private List<TimeLimitAdjustmentControl> timeLimitAdjustmentsVisited;
			private Dictionary<int, SlowestResultComponent> slowestResultComponent;
			private RankingTimeResultComponent totalRankingTimeResultComponent;
		}
	}
}
}
