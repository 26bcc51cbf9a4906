/*
 * Builds the screens for adding and modifying a relay team in a relay event. The shared base loads
 * the event's classes each time the view opens. It holds one team-level control and a growing list
 * of per-leg controls, each pairing an entry-master editor with a card editor and a class choice
 * for that leg. The add view lets the user pick a relay class and team number, rebuilds the leg
 * controls whenever the class changes, rejects a number already used in that class, and then
 * creates the team, its entries and every leg in one transaction. The modify view shows the class
 * and number read-only, builds the legs from the team's stored class and fills them, then saves
 * into the existing team. Classes must be loaded before any leg control refreshes its class list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Constants;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public abstract class AddModifyRelayTeamViewBase<T>
		: View<SiTiming, SiTimingDatabase, T>
		where T : DataTableCacheGetEvent
	{
		/// <summary>
		/// Reloaded on every open by OpenViewShowData and null before the first open; leg controls
		/// read it for their class options and to choose their label.
		/// </summary>
		Class[] classes;
		protected AddModifyRelayTeamControl<T> addModifyRelayTeamControl;
		/// <summary>
		/// One control per leg, appended only through CreateEntryMasterControl, so each control's
		/// position in the list matches its entry number.
		/// </summary>
		protected List<RelayEntryMasterControl> entryMasterControls;

		public AddModifyRelayTeamViewBase(SiTiming application, View parentView) : base(application, parentView)
		{
		}

		protected override void DelayedBuild()
		{
			addModifyRelayTeamControl = new AddModifyRelayTeamControl<T>(this, this);
			entryMasterControls = new List<RelayEntryMasterControl>();
		}

		protected override bool CanShowView()
		{
			bool canShowView = base.CanShowView();
			// A non-relay event hides the view even when the base would allow it.
			if (!DataTableCacheGet.Event.IsRelay) canShowView = false;
			return canShowView;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			// Loaded before the team control opens and before subclasses configure legs, so class
			// lists built afterwards offer this event's classes.
			classes = Class.GetClassesForEvent(DataTableCacheGet.Event);
			addModifyRelayTeamControl.OpenViewShowData();
		}

		protected RelayEntryMasterControl CreateEntryMasterControl()
		{
			// Entry numbers are 1-based from the current count: with two legs already present, the
			// new control gets 3.
			RelayEntryMasterControl entryMasterControl = new RelayEntryMasterControl(this, entryMasterControls.Count + 1);
			entryMasterControls.Add(entryMasterControl);
			return entryMasterControl;
		}

		protected class RelayEntryMasterControl : RelayEntryMasterControlBase<T>
		{
			readonly AddModifyRelayTeamViewBase<T> view;
			AddModifyEntryMasterControl<T> entryMasterControl;

			public RelayEntryMasterControl(AddModifyRelayTeamViewBase<T> view, int entryNumber) : base(view, entryNumber)
			{
				this.view = view;
				entryMasterControl = new AddModifyEntryMasterControl<T>(view, this, ChangeCompetitors);
			}

			/// <summary>
			/// Forwards competitor changes from the entry-master editor to the changeCompetitors
			/// subscribers, which are this leg's RelayEntryEventControl instances.
			/// </summary>
			void ChangeCompetitors(string[] competitorRepresentations, Nullable<int> previousCompetitorNoRemoved)
			{
				changeCompetitors(competitorRepresentations, previousCompetitorNoRemoved);
			}

			event AddModifyEntryMasterControl<T>.ChangeCompetitorsDelegate changeCompetitors;

			protected override RelayEntryEventControlBase CreateEntryEventControl()
			{
				return new RelayEntryEventControl(this);
			}

			protected override void Configure(bool active)
			{
				entryMasterControl.Configure(active);
				// On activation the editor is refreshed with no entry, so it starts empty rather
				// than showing earlier data.
				if (active) entryMasterControl.RefreshData(null, false, false);
			}

			protected override void ShowEntryMaster(RelayTeam relayTeam, Entry entryMaster)
			{
				entryMasterControl.RefreshData(entryMaster, false, false);
			}

			protected override bool ExtraValidate(Entry existingEntryMaster)
			{
				bool valid = true;
				if (!entryMasterControl.Validate(existingEntryMaster)) valid = false;
				return valid;
			}

			protected override MultipleQuestion[] ExtraSaveQuestions(Entry existingEntryMaster)
			{
				List<MultipleQuestion> saveQuestions = new List<MultipleQuestion>();
				// Questions come only from the entry-master editor; the list is there so the
				// result is a fresh array.
				saveQuestions.AddRange(entryMasterControl.SaveQuestions(existingEntryMaster));
				return saveQuestions.ToArray();
			}

			protected override void UpdateEntryMaster(DataTransaction transaction, Entry entryMaster)
			{
				entryMasterControl.Save(transaction, entryMaster);
			}

			class RelayEntryEventControl : RelayEntryEventControlBase
			{
				RelayEntryMasterControl entryMasterControl;
				ModifyEntryEventSiCardsControl<T> cardsMultiple;
				DropDownList<Class> classObj;

				public RelayEntryEventControl(RelayEntryMasterControl entryMasterControl) : base(entryMasterControl)
				{
					this.entryMasterControl = entryMasterControl;
					// Subscribing here keeps this leg's card list in step with the competitors
					// chosen in the leg's entry-master editor.
					this.entryMasterControl.changeCompetitors += ChangeCompetitors;
					cardsMultiple = new ModifyEntryEventSiCardsControl<T>(entryMasterControl.view, this, null);
					this.classObj = new DropDownList<Class>(this);
					// With a blank option and no requirement, a leg's class may be left unchosen.
					classObj.BlankMode = DropDownListBlankMode.AddBlankOption;
					classObj.Required = false;
					classObj.GetData = GetClassData;
				}

				protected override void Configure(bool active)
				{
					if (active)
					{
						// An active leg is bound to the current event and reset to no entry; an
						// inactive leg is unbound from any event.
						cardsMultiple.SetEvent(entryMasterControl.view.DataTableCacheGet.Event);
						cardsMultiple.Enabled = true;
						cardsMultiple.SetEntry(null, null);
					}
					else
					{
						cardsMultiple.SetEvent(null);
					}
					// Shows "Class" when any true class exists among the event's classes,
					// otherwise "Course". RefreshData rebuilds the options through GetClassData,
					// which reads view.classes.
					classObj.Label = Class.AreAnyTrueClasses(entryMasterControl.view.classes) ? "Class" : "Course";
					classObj.RefreshData();
					classObj.Visible = active;
				}

				DropDownList<Class>.DropDownListData[] GetClassData()
				{
					List<DropDownList<Class>.DropDownListData> datas = new List<DropDownList<Class>.DropDownListData>();
					// One option per event class, labelled by name, in the order the classes were
					// loaded.
					foreach (Class cl in entryMasterControl.view.classes) datas.Add(new DropDownList<Class>.DropDownListData(cl.Name, cl));
					return datas.ToArray();
				}

				void ChangeCompetitors(string[] competitorRepresentations, Nullable<int> previousCompetitorNoRemoved)
				{
					cardsMultiple.SetCompetitors(competitorRepresentations, previousCompetitorNoRemoved);
				}

				protected override void ShowEntryEvent(EntryEvent entryEvent)
				{
					cardsMultiple.SetEntry(entryEvent.Entry, entryEvent);
					// Cards stay read-only when the entry event says its SI cards should be
					// protected.
					cardsMultiple.Enabled = !entryEvent.SiCardsShouldBeProtected;
					classObj.Value = entryEvent.Class;
				}

				protected override TextBoxCardNumber[] CardNumberControlsInUse
				{
					get
					{
						return cardsMultiple.CardNumberControlsInUse;
					}
				}

				protected override void UpdateEntryEvent(DataTransaction transaction, EntryEvent entryEvent)
				{
					// Each visible non-null card number is first passed to
					// RemoveCardNumberFromOtherEntriesInTeam in the same transaction, before this
					// leg's cards are saved.
					foreach (int visibleNonNullCard in cardsMultiple.AllVisibleNonNullCards) RemoveCardNumberFromOtherEntriesInTeam(transaction, entryEvent, visibleNonNullCard);
					cardsMultiple.Save(transaction, entryEvent);
					// The class is copied just before entryEvent.Save, so it is stored in the same
					// write as the card changes.
					entryEvent.Class = classObj.Value;
					entryEvent.Save(transaction);
					foreach (SiCard siCard in entryEvent.SiCards)
					{
						// The flag is read before Save so that FindDownloads runs only for cards
						// first created in this transaction.
						bool isNewRecord = siCard.IsNewRecord;
						siCard.Save(transaction);
						if (isNewRecord) siCard.FindDownloads(transaction);
					}
				}
			}
		}
	}

	public class AddRelayTeamView
		: AddModifyRelayTeamViewBase<DataTableCacheGetEvent>, ISaveView
	{
		/// <summary>
		/// The chosen relay class decides how many leg controls exist and scopes the team-number
		/// uniqueness check.
		/// </summary>
		DropDownList<RelayClass> relayClass;
		TextBoxInteger teamNumber;

		public AddRelayTeamView(SiTiming application, View parentView) : base(application, parentView)
		{
		}

		protected override void DelayedBuild()
		{
			relayClass = new DropDownList<RelayClass>(this);
			relayClass.Label = "Class";
			relayClass.ChangeDelegate = ChangeRelayClass;
			relayClass.GetData = GetRelayClassData;
			teamNumber = new TextBoxInteger(this);
			teamNumber.Label = "Team Number";
			base.DelayedBuild();
		}

		public override string GetName()
		{
			return "Add Relay Team";
		}

		/// <summary>
		/// The base first loads the event classes and opens the team control, so the leg controls,
		/// built next from the selected relay class, offer the event classes.
		/// </summary>
		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			// Relay class options load first, and the legs are then configured for whatever class
			// is now selected.
			relayClass.RefreshData();
			ConfigureLegNumberControls();
		}

		void ChangeRelayClass()
		{
			ConfigureLegNumberControls();
		}

		DropDownList<RelayClass>.DropDownListData[] GetRelayClassData()
		{
			List<DropDownList<RelayClass>.DropDownListData> datas = new List<DropDownList<RelayClass>.DropDownListData>();
			foreach (RelayClass cl in RelayClass.GetClassesForEvent(DataTableCacheGet.Event)) datas.Add(new DropDownList<RelayClass>.DropDownListData(cl.Name, cl));
			return datas.ToArray();
		}

		void ConfigureLegNumberControls()
		{
			RedrawSmoothly(delegate
			{
				// Receives the current leg controls, the selected class and the factory that adds
				// new legs; RedrawSmoothly wraps the whole rebuild.
				RelayEntryMasterControlBase<DataTableCacheGetEvent>.ConfigureLegControls(entryMasterControls.ToArray(), relayClass.Value, CreateEntryMasterControl);
			});
		}

		protected override bool ExtraValidation()
		{
			bool valid = base.ExtraValidation();
			// The duplicate check runs only when a class is chosen and the number parsed without
			// error; for example, if team 5 already exists in the chosen class, entering 5 fails.
			if (relayClass.Value != null)
			{
				if (teamNumber.Value != null && string.IsNullOrEmpty(teamNumber.ValidationError))
				{
					RelayTeam relayTeamExists = RelayTeam.GetTeamByClassAndTeamNumber(relayClass.Value, teamNumber.Value.Value);
					if (relayTeamExists != null)
					{
						teamNumber.ValidationError = "This team number already exists in this class.";
						valid = false;
					}
				}
			}
			// Each leg is validated against every leg control, with null because no team exists
			// yet.
			foreach (RelayEntryMasterControl entryMasterControl in entryMasterControls) if (!entryMasterControl.Validate(entryMasterControls.ToArray(), null)) valid = false;
			return valid;
		}

		public override MultipleQuestion[] SaveQuestions
		{
			get
			{
				List<MultipleQuestion> saveQuestions = new List<MultipleQuestion>(base.SaveQuestions);
				saveQuestions.AddRange(addModifyRelayTeamControl.SaveQuestions);
				// Null relay team, since the team is only created on save.
				foreach (RelayEntryMasterControl entryMasterControl in entryMasterControls) saveQuestions.AddRange(entryMasterControl.SaveQuestions(null));
				return saveQuestions.ToArray();
			}
		}

		public void Save()
		{
			RunTransactionShowError(
				delegate(DataTransaction transaction)
				{
					// Every leg's PreSave runs before the team is created, all inside the same
					// transaction.
					foreach (RelayEntryMasterControl entryMasterControl in entryMasterControls) entryMasterControl.PreSave(transaction, null);
					RelayTeam relayTeam = new RelayTeam(relayClass.Value);
					// Reads the number without a null check, so this relies on validation having
					// required a value.
					relayTeam.TeamNumber = teamNumber.Value.Value;
					addModifyRelayTeamControl.UpdateRelayTeam(transaction, relayTeam);
					// Entries are created or removed to match the class's leg count before the
					// legs save into the team.
					relayTeam.CreateOrRemoveEntriesForNumLegs(transaction);
					foreach (RelayEntryMasterControl entryMasterControl in entryMasterControls) entryMasterControl.Save(transaction, relayTeam);
				},
				ClearView
			);
		}
	}

	public class ModifyRelayTeamView
		: AddModifyRelayTeamViewBase<DataTableCacheGetRelayTeam>, ISaveView
	{
		/// <summary>
		/// The class is shown as plain disabled text, because an existing team's class and number
		/// are not edited here.
		/// </summary>
		TextBoxText relayClass;
		TextBoxInteger teamNumber;

		public ModifyRelayTeamView(SiTiming application, View parentView) : base(application, parentView)
		{
		}

		protected override void DelayedBuild()
		{
			relayClass = new TextBoxText(this);
			relayClass.Label = "Class";
			relayClass.Enabled = false;
			teamNumber = new TextBoxInteger(this);
			teamNumber.Label = "Team Number";
			teamNumber.Enabled = false;
			base.DelayedBuild();
		}

		public override string GetName()
		{
			return "Modify Relay Team";
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			RelayTeam relayTeam = DataTableCacheGet.RelayTeam;
			relayClass.Value = relayTeam.RelayClass.Name;
			teamNumber.Value = relayTeam.TeamNumber;
			addModifyRelayTeamControl.ShowRelayTeam(relayTeam);
			// Legs are built from the team's stored relay class, then each leg control is filled
			// from the team.
			RelayEntryMasterControlBase<DataTableCacheGetRelayTeam>.ConfigureLegControls(entryMasterControls.ToArray(), relayTeam.RelayClass, CreateEntryMasterControl);
			foreach (RelayEntryMasterControl entryMasterControl in entryMasterControls) entryMasterControl.ShowEntryMaster(relayTeam);
		}

		protected override bool ExtraValidation()
		{
			bool valid = base.ExtraValidation();
			// Legs are validated against the existing team rather than null.
			foreach (RelayEntryMasterControl entryMasterControl in entryMasterControls) if (!entryMasterControl.Validate(entryMasterControls.ToArray(), DataTableCacheGet.RelayTeam)) valid = false;
			return valid;
		}

		public override MultipleQuestion[] SaveQuestions
		{
			get
			{
				List<MultipleQuestion> saveQuestions = new List<MultipleQuestion>(base.SaveQuestions);
				saveQuestions.AddRange(addModifyRelayTeamControl.SaveQuestions);
				foreach (RelayEntryMasterControl entryMasterControl in entryMasterControls) saveQuestions.AddRange(entryMasterControl.SaveQuestions(DataTableCacheGet.RelayTeam));
				return saveQuestions.ToArray();
			}
		}

		public void Save()
		{
			RunTransactionShowErrorOrClose(
				delegate(DataTransaction transaction)
				{
					// Same order as adding (PreSave, team update, leg save), but the team already
					// exists, so no entries are created or removed.
					foreach (RelayEntryMasterControl entryMasterControl in entryMasterControls) entryMasterControl.PreSave(transaction, DataTableCacheGet.RelayTeam);
					addModifyRelayTeamControl.UpdateRelayTeam(transaction, DataTableCacheGet.RelayTeam);
					foreach (RelayEntryMasterControl entryMasterControl in entryMasterControls) entryMasterControl.Save(transaction, DataTableCacheGet.RelayTeam);
				}
			);
		}
	}
}
