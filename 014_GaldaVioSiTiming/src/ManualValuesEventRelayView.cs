/*
 * Lists the additional values of a relay event in the shared grid, filtered by relay class and
 * leg. InitaliseSelectors registers each prototype against every (class, leg) pair it applies to.
 * The two refresh methods then offer only the classes and legs that pass FilterApplies for the
 * chosen prototype. GetEntries narrows teams by class, then entries by leg, then applies the same
 * filter. The two OnRefresh flags make the change handlers ignore changes fired while the
 * drop-downs are being repopulated, which avoids nested grid refreshes.
 */
namespace GaldaVio.SiTiming {
	using System;
	using System.Collections.Generic;
	using GaldaVio.SiTimingBase;
	using GaldaVio.WinBase;

	public class ManualValuesEventRelayView : ManualValuesEventViewBase<KeyValuePair<RelayClass, int>> {

		/// <summary>
		/// Classes of the current event, loaded in InitaliseSelectors; RefreshRelayClasses iterates
		/// over them, so it needs InitaliseSelectors to have run first.
		/// </summary>
		private RelayClass[] relayClasses;

		private DropDownList<RelayClass> relayClass;
		private DropDownList<int> legNumber;

		/// <summary>
		/// Set only for the duration of RefreshRelayClasses and RefreshLegs, so that ChangeClass
		/// and ChangeLegNumber can tell a refill from a user choice.
		/// </summary>
		private bool settingClassOnRefresh;
		private bool settingLegsOnRefresh;

		public ManualValuesEventRelayView(SiTiming application, View parentView) : base(application, parentView) {
		}

		protected override void CreateSelectors() {
			this.relayClass = new DropDownList<RelayClass>(this);
			this.relayClass.Label = "Class";
			this.relayClass.ChangeDelegate = this.ChangeClass;

			this.legNumber = new DropDownList<int>(this);
			// The blank option lets the leg stay unselected; GetEntries then takes every leg of
			// each team.
			this.legNumber.BlankMode = DropDownListBlankMode.AddBlankOption;
			this.legNumber.Label = "Leg Number";
			this.legNumber.ChangeDelegate = this.ChangeLegNumber;
		}

		protected override bool CanShowView() {
			bool ret = base.CanShowView();
			// Relay events only; ManualValuesEventView applies the opposite test, so at most one
			// of the two views is shown for an event.
			if(this.DataTableCacheGet.Event.IsRelay == false) {
				ret = false;
			}
			return ret;
		}

		protected override void InitaliseSelectors() {
			this.relayClasses = RelayClass.GetClassesForEvent(this.DataTableCacheGet.Event);

			foreach(RelayClass relayClass in this.relayClasses) {
				// Legs run from 1 to NumLegs inclusive, so a 3-leg class registers the pairs
				// (class,1), (class,2) and (class,3).
				for(int leg=1; leg<=relayClass.NumLegs; leg++) {
					ManualValuePrototype[] manualValuePrototypesClass = ManualValuePrototype.GetManualValuePrototypes(relayClass, leg);
					foreach(ManualValuePrototype manualValuePrototype in manualValuePrototypesClass) {
						// The pair is the filter object; the later List.Contains in FilterApplies
						// compares these structs field by field.
						this.AddManualValue(manualValuePrototype, new KeyValuePair<RelayClass, int>(relayClass, leg));
					}
				}
			}
		}

		protected override void RefreshSelectors() {
			this.RefreshRelayClasses();
			// Classes are refreshed first because RefreshLegs reads the class value that this step
			// may have restored.
			this.RefreshLegs();
		}

		private void RefreshRelayClasses() {
			this.settingClassOnRefresh = true;
			RelayClass selectClass = null;

			List<DropDownList<RelayClass>.DropDownListData> classData = new List<DropDownList<RelayClass>.DropDownListData>();
			foreach(RelayClass relayClass in this.relayClasses) {
				// A class is offered if at least one of its legs passes the filter.
				bool applies = false;
				for(int leg=1; leg<=relayClass.NumLegs; leg++) {
					if(this.FilterApplies(new KeyValuePair<RelayClass, int>(relayClass, leg))) {
						applies = true;
					}
				}
				if(applies) {
					classData.Add(new DropDownList<RelayClass>.DropDownListData(relayClass.Name, relayClass));
					// Remembers the previous class so it can be reselected after the options are
					// replaced, but only if it is still offered.
					if(this.relayClass.ValueSelected && this.relayClass.Value == relayClass) {
						selectClass = relayClass;
					}
				}
			}
			this.relayClass.Data = classData.ToArray();
			if(selectClass != null) {
				this.relayClass.Value = selectClass;
			}
			this.settingClassOnRefresh = false;
		}

		private void RefreshLegs() {
			this.settingLegsOnRefresh = true;
			int? selectLeg = null;

			List<DropDownList<int>.DropDownListData> legData = new List<DropDownList<int>.DropDownListData>();
			// With no class chosen the leg list is left empty.
			if(this.relayClass.Value != null) {
				for(int leg=1; leg<=this.relayClass.Value.NumLegs; leg++) {
					if(this.FilterApplies(new KeyValuePair<RelayClass, int>(this.relayClass.Value, leg))) {
						legData.Add(new DropDownList<int>.DropDownListData("Leg "+leg, leg));
						if(this.legNumber.ValueSelected && this.legNumber.Value == leg) {
							selectLeg = leg;
						}
					}
				}
			}
			this.legNumber.Data = legData.ToArray();
			if(selectLeg != null) {
				this.legNumber.Value = (int)selectLeg;
			}
			this.settingLegsOnRefresh = false;
		}

		/// <summary>
		/// A new class changes which legs exist, so the legs are rebuilt before the grid.
		/// </summary>
		private void ChangeClass() {
			if(!this.settingClassOnRefresh) {
				this.RefreshLegs();
				this.RefreshGrid();
			}
		}

		private void ChangeLegNumber() {
			if(!this.settingLegsOnRefresh) {
				this.RefreshGrid();
			}
		}

		protected override EntryEvent[] GetEntries() {
			//Entry
			RelayTeam[] relayTeams;
			// With a class chosen only its teams are read; otherwise every team of the event is
			// read.
			if(this.relayClass.ValueSelected) {
				relayTeams = RelayTeam.GetTeamsInClass(this.relayClass.Value);
			} else {
				relayTeams = RelayTeam.GetAllTeams(this.DataTableCacheGet.Event);
			}
			List<EntryEvent> entriesEvent = new List<EntryEvent>();
			foreach(RelayTeam relayTeam in relayTeams) {
				if(this.legNumber.ValueSelected) {
					entriesEvent.AddRange(relayTeam.GetAllEntryEventsForLegNumber(this.legNumber.Value));
				} else {
					entriesEvent.AddRange(relayTeam.AllEntryEvents);
				}
			}
			
			EntryEvent[] entriesEventSelected = entriesEvent.ToArray();
			// The final filter uses each entry's own class and leg. Even with both selectors
			// blank, an entry is dropped when the chosen prototype was not registered for its
			// pair.
			entriesEventSelected = Array.FindAll(entriesEventSelected, delegate(EntryEvent findEntry) {
				return this.FilterApplies(new KeyValuePair<RelayClass, int>(findEntry.RelayTeam.RelayClass, findEntry.RelayLegAndParallelNumber.LegNumber));
			});

			return entriesEventSelected;
		}
	}
}
