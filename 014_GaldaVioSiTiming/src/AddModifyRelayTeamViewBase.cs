/*
 * Provides a form for adding or modifying one relay team of the cached event. It holds team-level
 * fields and a growing list of nested panels: one per entry master, and inside each, one per leg
 * and parallel slot. Picking a relay class activates or deactivates those panels; the shown code
 * only creates panels and never removes them. Validation, save questions and saving cascade from
 * the view down through the active panels. Save runs in a database transaction in a fixed order:
 * SI-card reassignment, then the team row, then leg entries for a new team, then each panel's
 * entry data.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Data;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Constants;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// Subclasses supply the column headers and the concrete panel types. The isModify flag fixes
	/// add or modify mode for the whole lifetime of the view.
	/// </summary>
	public abstract class AddModifyRelayTeamViewBase : View<SiTiming>, ISaveView
	{
		protected readonly bool isModify;
		
		public AddModifyRelayTeamViewBase(SiTiming application, View parentView, bool isModify) : base(application, parentView, false)
		{
			this.isModify = isModify;
		}
		
		/// <summary>
		/// Class and team number are disabled when modifying, because together they identify the
		/// team and are the key of the duplicate check. The panel list starts empty;
		/// ConfigureLegNumberControls creates panels on demand.
		/// </summary>
		protected sealed override void DelayedBuild()
		{
			relayClass = new DropDownList<RelayClass>(this);
			relayClass.Label = "Class";
			relayClass.Enabled = !isModify;
			relayClass.ChangeDelegate = ChangeRelayClass;
			
			teamNumber = new TextBoxInteger(this);
			teamNumber.Label = "Team Number";
			
			teamName = new TextBoxText(this);
			teamName.Label = "Team Name";
			
			teamNumber.Enabled = !isModify;
			
			teamName.Length = 50;

			categoryControl = new CategoryControl(this);

			clubControl = new ClubControl(this, this);
			
			country = new TextBoxText(this);
			country.Label = "Country Code";
			country.Length = 3;
			country.CapsLock = true;
			
			nonComp = new GaldaVio.WinBase.CheckBox(this);
			nonComp.Text = "Non-Competitive?";
			
			CreateEntryMasterControlHeaders();
			
			entryMasterControls = new List<RelayEntryMasterControlBase>();
		}

		protected abstract void CreateEntryMasterControlHeaders();
		protected abstract RelayEntryMasterControlBase CreateEntryMasterControl();
			
		/// <summary>
		/// The view can only be shown when the cached event is a relay event.
		/// </summary>
		protected override bool CanShowView()
		{
			bool result = base.CanShowView();
			
			if (!DataTableCacheGet<Event>().IsRelay)
				result = false;
			
			return result;
		}
		
		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			
			Event cntEvent = DataTableCacheGet<Event>();
			
			// The country code is shown, and required, only when the combined event uses
			// countries.
			country.Visible = cntEvent.CombinedEvent.UseCountry;
			country.Required = cntEvent.CombinedEvent.UseCountry;
			
			List<DropDownList<RelayClass>.DropDownListData> data = new List<DropDownList<RelayClass>.DropDownListData>();
			foreach (RelayClass cntClass in RelayClass.GetClassesForEvent(cntEvent))
			{
				data.Add(new DropDownList<RelayClass>.DropDownListData(cntClass.Name, cntClass));
			}
			
			relayClass.Data = data.ToArray();
			
			categoryControl.Configure(cntEvent.RelayCategoryType);
			
			clubControl.Configure(cntEvent.CombinedEvent.ClubType);
			
			// With no class selected yet, this deactivates any existing panels.
			ConfigureLegNumberControls();
			
			if (isModify)
			{
				RelayTeam cntTeam = DataTableCacheGet<RelayTeam>();
				
				relayClass.Value = cntTeam.RelayClass;
				// Runs again once the team's class is assigned, so that enough panels exist and
				// are active before ShowEntryMaster reads them below.
				ConfigureLegNumberControls();
				teamNumber.Value = cntTeam.TeamNumber;
				teamName.Value = cntTeam.TeamName;
				categoryControl.Value = cntTeam.Category;
				clubControl.Value = cntTeam.Club;
				country.Value = cntTeam.Country;
				nonComp.Value = cntTeam.NonCompetitive;
				
				// ShowEntryMaster does nothing for inactive panels, so only the slots of the
				// team's class get loaded.
				foreach (RelayEntryMasterControlBase cntEntryMasterControl in entryMasterControls)
				{
					cntEntryMasterControl.ShowEntryMaster();
				}
			}
		}

		void ChangeRelayClass()
		{
			ConfigureLegNumberControls();
		}

		/// <summary>
		/// Relies on each panel's constructor adding itself to entryMasterControls, which is why
		/// the return value of CreateEntryMasterControl is ignored. Example: with 2 panels and a
		/// class needing 3, the loop creates one when i reaches 2 and then activates index 2.
		/// Switching back to a class needing 2 deactivates index 2 but keeps it.
		/// </summary>
		void ConfigureLegNumberControls()
		{
			RedrawSmoothly(() =>
			{
				if (RelayClass == null)
				{
					foreach (RelayEntryMasterControlBase cntControl in entryMasterControls)
					{
						cntControl.Active = false;
					}
				}
				else
				{
					for (int i=0; i<RelayClass.NumEntryMasters; i++)
					{
						if (i == entryMasterControls.Count)
						{
							CreateEntryMasterControl();
						}
						
						entryMasterControls[i].Active = true;
					}
					
					for (int i=RelayClass.NumEntryMasters; i<entryMasterControls.Count; i++)
					{
						entryMasterControls[i].Active = false;
					}
				}
			});
		}
		
		/// <summary>
		/// The duplicate-number check runs only when adding, with a class chosen and a number that
		/// parsed without error, so it never overwrites the control's own error. Every panel is
		/// validated, even after a failure, so all errors are shown at once.
		/// </summary>
		protected override bool ExtraValidation()
		{
			bool result = base.ExtraValidation();
			
			if (!isModify)
			{
				if (relayClass.Value != null)
				{
					if (teamNumber.Value.HasValue && String.IsNullOrEmpty(teamNumber.ValidationError))
					{
						RelayTeam cntDuplicateTeam = RelayTeam.GetTeamByClassAndTeamNumber(relayClass.Value, teamNumber.Value.Value);
						if (cntDuplicateTeam != null)
						{
							teamNumber.ValidationError = "This team number already exists in this class.";
							result = false;
						}
					}
				}
			}
			
			foreach (RelayEntryMasterControlBase cntControl in entryMasterControls)
			{
				if (!cntControl.Validate())
				{
					result = false;
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Collects the base questions, a confirmation when the team is non-competitive, and each
		/// panel's SI-card reassignment questions; inactive panels return none.
		/// </summary>
		public override MultipleQuestion[] SaveQuestions
		{
			get
			{
				List<MultipleQuestion> result = new List<MultipleQuestion>(base.SaveQuestions);
				
				if (nonComp.Value)
				{
					result.Add(new MultipleQuestion("Are you sure you want to mark this team as non-competitve?", true, null, null));
				}
				
				foreach (RelayEntryMasterControlBase cntControl in entryMasterControls)
				{
					result.AddRange(cntControl.SaveQuestions);
				}
				
				return result.ToArray();
			}
		}

		/// <summary>
		/// PreSave reassigns SI-cards before the team is written. For a new team,
		/// CreateOrRemoveEntriesForNumLegs runs after the first save so that the entries fetched by
		/// each panel's Save exist. teamNumber.Value.Value assumes validation already passed.
		/// </summary>
		public void Save()
		{
			Application.Database.RunTransactionWithRetries(
				(DataTransaction transaction) =>
				{
					foreach (RelayEntryMasterControlBase cntControl in entryMasterControls)
					{
						cntControl.PreSave(transaction);
					}
					
					RelayTeam cntSaveTeam;
					if (isModify)
					{
						cntSaveTeam = DataTableCacheGet<RelayTeam>();
					}
					else
					{
						cntSaveTeam = new RelayTeam(relayClass.Value);
						cntSaveTeam.TeamNumber = teamNumber.Value.Value;
					}
					
					cntSaveTeam.TeamName = teamName.Value;
					cntSaveTeam.Category = categoryControl.Value;
					cntSaveTeam.Club = clubControl.Value;
					cntSaveTeam.Country = country.Value;
					cntSaveTeam.NonCompetitive = nonComp.Value;
					
					cntSaveTeam.Save(transaction, false, false);

					if (!isModify)
					{
						cntSaveTeam.CreateOrRemoveEntriesForNumLegs(transaction);
					}
					
					foreach (RelayEntryMasterControlBase cntControl in entryMasterControls)
					{
						cntControl.Save(transaction, cntSaveTeam);
					}
				},
				DataTableCacheRefresh,
				() =>
				{
					if (isModify)
					{
						Application.CloseView();
					}
					else
					{
						ClearView();
					}
				},
				Application.LogException);
		}
		
		/// <summary>
		/// The current class selection, or null when none is chosen; the nested panels read it
		/// through this property.
		/// </summary>
		protected RelayClass RelayClass { get { return relayClass.Value; } }
		
		private DropDownList<RelayClass> relayClass;
		private TextBoxInteger teamNumber;
		private TextBoxText teamName;
		private CategoryControl categoryControl;
		private ClubControl clubControl;
		private TextBoxText country;
		private GaldaVio.WinBase.CheckBox nonComp;
		
		/// <summary>
		/// Filled only by panel constructors, so index i holds the panel for entry number i + 1.
		/// </summary>
		private List<RelayEntryMasterControlBase> entryMasterControls;
		
		/// <summary>
		/// One bordered panel per entry master of the team. It owns the event panels for that entry
		/// master's legs and parallel slots.
		/// </summary>
		protected abstract class RelayEntryMasterControlBase : LayoutPanel
		{
			private readonly AddModifyRelayTeamViewBase view;
			private readonly int entryNumber;
			
			public RelayEntryMasterControlBase(AddModifyRelayTeamViewBase view) : base(view, false)
			{
				this.view = view;
				
				// The panel registers itself and then takes the list count as its number, so entry
				// numbers are 1-based: the first panel gets 1.
				this.view.entryMasterControls.Add(this);
				this.entryNumber = this.view.entryMasterControls.Count;
				
				this.Border = true;
				
				this.title = new Label(this);
				this.title.SetFont(Label.FontType.Title);
				
				// Parented to the view rather than to this panel, so it spaces panels apart; its
				// visibility follows Active.
				this.blankLine = new Label(this.view);
				
				this.entryEventControls = new List<RelayEntryEventControlBase>();
			}
			
			/// <summary>
			/// Deactivating clears the slot on every event panel. Activating asks the class for
			/// this entry's slots and titles the panel "Entry n" when the class allows several legs
			/// per entry master or this entry has not exactly one slot; otherwise it titles it
			/// "Leg" plus that slot's legend. Event panels are grown and trimmed like the
			/// entry-master panels, and Configure runs last, after the children are set.
			/// </summary>
			public bool Active
			{
				set
				{
					this.active = value;
					
					title.Visible = value;
					blankLine.Visible = value;
					
					if (!value)
					{
						foreach (RelayEntryEventControlBase cntEventControl in entryEventControls)
						{
							cntEventControl.LegAndParallelNumber = null;
						}
					}
					else
					{
						// Needs a non-null class; ConfigureLegNumberControls only activates panels
						// when one is selected.
						RelayClass.LegAndParallelNumber[] legAndParallelNumbers = this.view.RelayClass.LegAndParallelNumbersForEntryMaster(entryNumber);
						
						if (view.RelayClass.MaxLegsPerEntryMaster > 1 || legAndParallelNumbers.Length != 1)
						{
							title.Text = "Entry " + entryNumber;
						}
						else
						{
							title.Text = "Leg " + legAndParallelNumbers[0].Legend(this.view.RelayClass);
						}
						
						for (int i=0; i<legAndParallelNumbers.Length; i++)
						{
							if (i == entryEventControls.Count)
							{
								CreateEntryEventControl();
							}
							
							entryEventControls[i].LegAndParallelNumber = legAndParallelNumbers[i];
						}
						
						for (int i=legAndParallelNumbers.Length; i<entryEventControls.Count; i++)
						{
							entryEventControls[i].LegAndParallelNumber = null;
						}
					}
					
					Configure(value);
				}
			}
			
			/// <summary>
			/// Loads the team's entry master for this number into the subclass fields, then each
			/// event panel's entry event.
			/// </summary>
			public void ShowEntryMaster()
			{
				if (active)
				{
					ShowEntryMaster(view.DataTableCacheGet<RelayTeam>().GetEntryMaster(entryNumber));
					foreach (RelayEntryEventControlBase cntEventControl in entryEventControls)
					{
						cntEventControl.ShowEntryEvent();
					}
				}
			}
			
			/// <summary>
			/// Runs every event panel check and ExtraValidate without stopping early; inactive
			/// panels always pass.
			/// </summary>
			public bool Validate()
			{
				bool result = true;
				
				if (active)
				{
					foreach (RelayEntryEventControlBase cntEventControl in entryEventControls)
					{
						if (!cntEventControl.Validate())
						{
							result = false;
						}
					}
					
					if (!ExtraValidate())
					{
						result = false;
					}
				}
				
				return result;
			}
			
			public MultipleQuestion[] SaveQuestions
			{
				get
				{
					List<MultipleQuestion> result = new List<MultipleQuestion>();
					
					if (active)
					{
						foreach (RelayEntryEventControlBase cntEventControl in entryEventControls)
						{
							result.AddRange(cntEventControl.SaveQuestions);
						}
						
						result.AddRange(ExtraSaveQuestions);
					}
					
					return result.ToArray();
				}
			}
			
			public void PreSave(DataTransaction transaction)
			{
				if (active)
				{
					foreach (RelayEntryEventControlBase cntEventControl in entryEventControls)
					{
						cntEventControl.PreSave(transaction);
					}
				}
			}
			
			/// <summary>
			/// The entry master is looked up by the same 1-based number assigned in the
			/// constructor.
			/// </summary>
			public void Save(DataTransaction transaction, RelayTeam relayTeam)
			{
				if (active)
				{
					UpdateEntryMaster(transaction, relayTeam.GetEntryMaster(entryNumber));
					
					foreach (RelayEntryEventControlBase cntEventControl in entryEventControls)
					{
						cntEventControl.Save(transaction, relayTeam);
					}
				}
			}
			
			protected abstract RelayEntryEventControlBase CreateEntryEventControl();
			
			protected abstract void Configure(bool active);
			
			protected abstract void ShowEntryMaster(Entry entryMaster);
			
			protected abstract bool ExtraValidate();
			
			protected abstract MultipleQuestion[] ExtraSaveQuestions { get; }
			
			protected abstract void UpdateEntryMaster(DataTransaction transaction, Entry entryMaster);
			
			/// <summary>
			/// One panel per leg and parallel slot. A null slot means the panel is inactive and is
			/// skipped by loading, validation, questions and saving.
			/// </summary>
			protected abstract class RelayEntryEventControlBase : LayoutPanel
			{
				private RelayEntryMasterControlBase entryMasterControl;
				private int entryOrder;
				/// <summary>
				/// Card numbers already marked as returned on the loaded entry event. They are left
				/// out of duplicate checks and reassignment, and ShowEntryEvent refills the list on
				/// each load.
				/// </summary>
				private readonly List<int> siCardsReturned = new List<int>();
				private RelayClass.LegAndParallelNumber legAndParallelNumber;
				
				private Label title;
				
				public RelayEntryEventControlBase(RelayEntryMasterControlBase entryMasterControl) : base(entryMasterControl, false)
				{
					this.entryMasterControl = entryMasterControl;
					this.entryMasterControl.entryEventControls.Add(this);
					// The 1-based position inside the entry-master panel, passed to
					// SiCardUsesHelper when adding a team.
					entryOrder = this.entryMasterControl.entryEventControls.Count;
					
					this.title = new Label(this);
					title.SetFont(Label.FontType.Title);
				}
				
				public RelayClass.LegAndParallelNumber LegAndParallelNumber
				{
					set
					{
						legAndParallelNumber = value;
						
						// The leg title is shown only when an entry master can hold several legs;
						// otherwise the master's title already names the leg.
						title.Visible = value != null && entryMasterControl.view.RelayClass.MaxLegsPerEntryMaster > 1;
						
						if (value != null)
						{							
							title.Text = "Leg " + value.Legend(entryMasterControl.view.RelayClass);
						}
						
						Configure(value != null);
					}
				}
				
				public void ShowEntryEvent()
				{
					siCardsReturned.Clear();
					
					if (legAndParallelNumber != null)
					{
						EntryEvent cntEntryEvent = entryMasterControl.view.DataTableCacheGet<RelayTeam>().GetEntryEvent(legAndParallelNumber);
						ShowEntryEvent(cntEntryEvent);
						foreach (SiCard cntSiCard in cntEntryEvent.SiCards)
						{
							if (cntSiCard.ReturnedTime.HasValue)
							{
								siCardsReturned.Add(cntSiCard.CardNumber);
							}
						}
					}
				}
				
				/// <summary>
				/// A card control takes part only if it is enabled and has a value that is not a
				/// returned card. Example: if card 500 was returned on the loaded entry event, a
				/// control holding 500 is ignored.
				/// </summary>
				private bool IncludeCardNumberControlInDuplicateChecks(TextBoxCardNumber tbcn)
				{
					if (tbcn.Enabled && tbcn.Value.HasValue)
					{
						return !siCardsReturned.Contains(tbcn.Value.Value);
					}
					
					return false;
				}
				
				/// <summary>
				/// When modifying, the helper starts from the team's existing entry event for this
				/// slot, which needs a non-null slot; every caller checks this first. When adding
				/// there is no entry event yet, so the event and entryOrder are passed instead.
				/// </summary>
				private SiCardUsesHelper GetSiCardUsesHelper(int cardNumber)
				{
					if (entryMasterControl.view.isModify)
					{
						return new SiCardUsesHelper(entryMasterControl.view.DataTableCacheGet<RelayTeam>().GetEntryEvent(legAndParallelNumber), cardNumber, false, true);
					}
					else
					{
						return new SiCardUsesHelper(null, entryMasterControl.view.DataTableCacheGet<Event>(), entryOrder, cardNumber);
					}
				}
				
				/// <summary>
				/// The helper's error takes priority. Otherwise, each included card is compared
				/// with every included card control across the team.
				/// </summary>
				public bool Validate()
				{
					bool result = true;
					
					if (legAndParallelNumber != null)
					{
						foreach (TextBoxCardNumber tbcn in CardNumberControlsInUse)
						{
							if (IncludeCardNumberControlInDuplicateChecks(tbcn))
							{
								SiCardUsesHelper siCardUsesHelper = GetSiCardUsesHelper(tbcn.Value.Value);
								
								if (!String.IsNullOrEmpty(siCardUsesHelper.Error))
								{
									tbcn.ValidationError = siCardUsesHelper.Error;
									result = false;
								}
								else
								{
									foreach (RelayEntryMasterControlBase cntEntryMasterControl in entryMasterControl.view.entryMasterControls)
									{
										foreach (RelayEntryEventControlBase cntEntryEventControl in cntEntryMasterControl.entryEventControls)
										{
											foreach (TextBoxCardNumber cntTbcn in cntEntryEventControl.CardNumberControlsInUse)
											{
												if (cntEntryEventControl.IncludeCardNumberControlInDuplicateChecks(cntTbcn))
												{
													// Controls in other entry masters are compared, as
													// are other controls within this same event panel.
													// Other event panels of the same entry master are
													// skipped, so one entry master may reuse a card
													// across its own legs.
													if (cntEntryMasterControl != entryMasterControl || cntEntryEventControl == this)
													{
														// Keeps a control from matching itself.
														if (cntTbcn != tbcn)
														{
															if (cntTbcn.Value.Value == tbcn.Value.Value)
															{
																tbcn.ValidationError = "SI-Card exists twice on this team.";
																result = false;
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
					
					return result;
				}

				/// <summary>
				/// Adds one confirmation question for each included card that the helper reports
				/// could be reassigned from elsewhere.
				/// </summary>
				public MultipleQuestion[] SaveQuestions
				{
					get
					{
						List<MultipleQuestion> result = new List<MultipleQuestion>();
						
						if (legAndParallelNumber != null)
						{
							foreach (TextBoxCardNumber tbcn in CardNumberControlsInUse)
							{
								if (IncludeCardNumberControlInDuplicateChecks(tbcn))
								{
									SiCardUsesHelper siCardUsesHelper = GetSiCardUsesHelper(tbcn.Value.Value);
									
									if (siCardUsesHelper.GotSiCardCouldBeReassigned)
									{
										result.Add(new MultipleQuestion(siCardUsesHelper.ReassignSiCardQuestion, true, null, null));
									}
								}
							}
						}
						
						return result.ToArray();
					}
				}

				/// <summary>
				/// Runs before the team is saved, so reassigned cards are moved within the same
				/// transaction.
				/// </summary>
				public void PreSave(DataTransaction transaction)
				{
					if (legAndParallelNumber != null)
					{
						foreach (TextBoxCardNumber tbcn in CardNumberControlsInUse)
						{
							if (IncludeCardNumberControlInDuplicateChecks(tbcn))
							{
								SiCardUsesHelper siCardUsesHelper = GetSiCardUsesHelper(tbcn.Value.Value);
								
								if (siCardUsesHelper.GotSiCardCouldBeReassigned)
								{
									siCardUsesHelper.ReassignSiCards(transaction);
								}
							}
						}
					}
				}
				
				public void Save(DataTransaction transaction, RelayTeam relayTeam)
				{
					if (legAndParallelNumber != null)
					{					
						UpdateEntryEvent(transaction, relayTeam.GetEntryEvent(legAndParallelNumber));
					}
				}
				
				protected abstract void Configure(bool active);
				
				protected abstract void ShowEntryEvent(EntryEvent entryEvent);
				
				protected abstract TextBoxCardNumber[] CardNumberControlsInUse { get; }
				
				protected abstract void UpdateEntryEvent(DataTransaction transaction, EntryEvent entryEvent);
				
				/// <summary>
				/// For subclasses: goes through every entry event of the team and, skipping those
				/// of the same entry and those whose cards are protected, deletes each card with
				/// this number through DeleteAndReassignDownloadsAndPunches.
				/// </summary>
				protected static void RemoveCardNumberFromOtherEntriesInTeam(DataTransaction transaction, EntryEvent entryEvent, int cardNumber)
				{
					foreach (EntryEvent cntEntryEvent in entryEvent.RelayTeam.AllEntryEvents)
					{
						if (cntEntryEvent.Entry != entryEvent.Entry && !cntEntryEvent.SiCardsShouldBeProtected)
						{
							foreach (SiCard cntSiCard in cntEntryEvent.SiCards)
							{
								if (cntSiCard.CardNumber == cardNumber)
								{
									cntSiCard.DeleteAndReassignDownloadsAndPunches(transaction, false);
								}
							}
						}
					}
				}
			}
			
			private readonly List<RelayEntryEventControlBase> entryEventControls;
			
			/// <summary>
			/// Gates ShowEntryMaster, Validate, SaveQuestions, PreSave and Save; it is set only
			/// through Active.
			/// </summary>
			private bool active;
			
			private Label title;
			private Label blankLine;
		}
	}
}
