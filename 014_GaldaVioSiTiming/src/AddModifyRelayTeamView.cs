/*
 * The view loads the current event's classes, then builds a relay master control for the
 * team-level entry and one leg control per event entry. The master control wraps an
 * AddModifyEntryMasterControl, whose competitor-change callback is re-raised through a private
 * event that every leg control subscribes to in its constructor, so competitor lists reach each
 * leg's card control. On save the master delegates to the wrapped control. Each leg clears its
 * card numbers from the team's other entries, then saves cards, class, the entry event and finally
 * each SiCard.
 */
using System.Collections.Generic;
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.Constants;

namespace GaldaVio.SiTiming
{
	public class AddModifyRelayTeamView : AddModifyRelayTeamViewBase
	{
		private Class[] classes;

		public AddModifyRelayTeamView(SiTiming application, View parentView, bool isModify)
			: base(application, parentView, isModify)
		{
			
		}

		public override string GetName()
		{
			if(isModify) return "Modify Relay Team";
			return "Add Relay Team";
		}

		protected override void OpenViewShowData()
		{
			// Loaded before base.OpenViewShowData so that the classes array is set by the time leg
			// controls read it in Configure to fill their drop-down.
			classes = Class.GetClassesForEvent(DataTableCacheGet<Event>());

			base.OpenViewShowData();
		}

		protected override void CreateEntryMasterControlHeaders()
		{
			//Nothing
		}

		protected override AddModifyRelayTeamViewBase.RelayEntryMasterControlBase CreateEntryMasterControl()
		{
			return new RelayEntryMasterControl(this);
		}

		private class RelayEntryMasterControl : RelayEntryMasterControlBase
		{
			private readonly AddModifyRelayTeamView view;
			
			private AddModifyEntryMasterControl entryMasterControl;

			public RelayEntryMasterControl(AddModifyRelayTeamView view)
				: base(view)
			{
				this.view = view;

				// ChangeCompetitors is handed in as the callback, so competitor changes made in
				// the master control flow into the changeCompetitors event below.
				entryMasterControl = new AddModifyEntryMasterControl(view, this, view.isModify, true, ChangeCompetitors);
			}
			
			/// <summary>
			/// The event is private to the master control, but the nested leg control can still
			/// subscribe to it. It is raised without a null check, so it relies on at least one leg
			/// control having subscribed first.
			/// </summary>
			private event AddModifyEntryMasterControl.ChangeCompetitorsDelegate changeCompetitors;

			private void ChangeCompetitors(string[] competitorRepresentations, int? previousCompetitorNoRemoved)
			{
				changeCompetitors(competitorRepresentations, previousCompetitorNoRemoved);
			}

			protected override RelayEntryMasterControlBase.RelayEntryEventControlBase CreateEntryEventControl()
			{
				return new RelayEntryEventControl(this);
			}
			
			protected override void Configure(bool active)
			{
				entryMasterControl.Configure(active);
				// Activation starts the master control with no entry and no entry events;
				// ShowEntryMaster later supplies the real ones when an existing team is shown.
				if (active) entryMasterControl.RefreshData(null, null);
			}

			protected override void ShowEntryMaster(Entry entryMaster)
			{
				List<EntryEvent> entryEntryEvents = new List<EntryEvent>();
				// Keeps only the cached relay team's entry events whose Entry is this entry
				// master, compared with ==, and passes them on as an array.
				foreach(EntryEvent entryEvent in view.DataTableCacheGet<RelayTeam>().AllEntryEvents) if(entryEvent.Entry == entryMaster) entryEntryEvents.Add(entryEvent);

				entryMasterControl.RefreshData(entryMaster, entryEntryEvents.ToArray());
			}

			protected override bool ExtraValidate()
			{
				bool ok = true;

				if(!entryMasterControl.Validate()) ok = false;

				return ok;
			}

			protected override MultipleQuestion[] ExtraSaveQuestions
			{
				get
				{
					List<MultipleQuestion> questions = new List<MultipleQuestion>();
                    questions.AddRange(entryMasterControl.SaveQuestions());
					
					return questions.ToArray();
				}
			}

			protected override void UpdateEntryMaster(DataTransaction transaction, Entry entryMaster)
			{
                entryMasterControl.Save(transaction, entryMaster);
			}

			private class RelayEntryEventControl : RelayEntryEventControlBase
			{
				private readonly RelayEntryMasterControl entryMasterControl;
				private ModifyEntryEventSiCardsControl cardsMultiple;
				private DropDownList<Class> classObj;

				public RelayEntryEventControl(RelayEntryMasterControl entryMasterControl) : base(entryMasterControl)
				{
					this.entryMasterControl = entryMasterControl;

					// Subscribing here means every leg created for the team receives the same
					// competitor list whenever the master control changes it.
					this.entryMasterControl.changeCompetitors += ChangeCompetitors;

					cardsMultiple = new ModifyEntryEventSiCardsControl(entryMasterControl.view, this, null);

					classObj = new DropDownList<Class>(this);
					classObj.BlankMode = DropDownListBlankMode.AddBlankOption;
					classObj.Required = false;

				}


				protected override void Configure(bool active)
				{
					// Deactivating detaches the card control from the event. Activating attaches
					// it to the cached event, enables it and clears any previously shown entry.
					if(!active) cardsMultiple.SetEvent(null);
					else
					{
						cardsMultiple.SetEvent(entryMasterControl.view.DataTableCacheGet<Event>());
						cardsMultiple.Enabled = true;
						cardsMultiple.SetEntry(null, null);
						
					}

					// The label reads "Class" only when Class.AreAnyTrueClasses reports a true
					// class among the event's classes, and "Course" otherwise.
					classObj.Label = Class.AreAnyTrueClasses(entryMasterControl.view.classes)?"Class":"Course";

					List<DropDownList<Class>.DropDownListData> data = new List<DropDownList<Class>.DropDownListData>();
					foreach(Class class2 in entryMasterControl.view.classes) data.Add(new DropDownList<Class>.DropDownListData(class2.Name, class2));

					classObj.Data = data.ToArray();
					
					classObj.Visible = active;

				}	
												
				private void ChangeCompetitors(string[] competitorRepresentations, int? previousCompetitorNoRemoved)
				{
					cardsMultiple.SetCompetitors(competitorRepresentations, previousCompetitorNoRemoved);
				}

				protected override void ShowEntryEvent(global::GaldaVio.SiTimingBase.EntryEvent entryEvent)
				{
					cardsMultiple.SetEntry(entryEvent.Entry, entryEvent);
					// Cards stay visible but cannot be edited when the entry event reports that
					// its SiCards should be protected.
					cardsMultiple.Enabled = !entryEvent.SiCardsShouldBeProtected;
					
					classObj.Value = entryEvent.Class;
				}

				protected override TextBoxCardNumber[] CardNumberControlsInUse
				{
					get { return cardsMultiple.CardNumberControlsInUse; }
				}

				protected override void UpdateEntryEvent(DataTransaction transaction, global::GaldaVio.SiTimingBase.EntryEvent entryEvent)
				{
					// Before this leg's cards are saved, each visible non-null card number is
					// passed to RemoveCardNumberFromOtherEntriesInTeam within the same
					// transaction.
					foreach(int siCardNumber in cardsMultiple.AllVisibleNonNullCards)
					{
						RemoveCardNumberFromOtherEntriesInTeam(transaction, entryEvent, siCardNumber);
					}

					cardsMultiple.Save(transaction, entryEvent);
					
					entryEvent.Class = classObj.Value;

					entryEvent.Save(transaction);

					foreach (SiCard siCard in entryEvent.SiCards)
					{
						// IsNewRecord is captured before Save so that FindDownloads runs only for
						// cards that did not exist before this save.
						bool newRecord = siCard.IsNewRecord;
						
						siCard.Save(transaction);

						if (newRecord) siCard.FindDownloads(transaction);
					}

				}
			}
		}
	}
}
