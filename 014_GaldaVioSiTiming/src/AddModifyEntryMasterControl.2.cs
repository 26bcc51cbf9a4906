/*
 * Provides the entry editing section of a form: one entry master's bib, name, category, club,
 * country, envelope, eligibility and manual values, plus one sub-panel per competitor. Configure
 * first lays out every field for the cached CombinedEvent and deactivates all competitor panels;
 * RefreshData then loads an Entry, or blank slots for a new one, and activates the panels it
 * needs. When MaxNumberCompetitors is 1 a single fixed panel is used; otherwise a growing list of
 * panels is reused, switched between active and inactive, and matched by position to the entry's
 * Competitors. Any competitor edit, addition or removal sends the active competitors'
 * representations to the supplied delegate. Validate, SaveQuestions and Save read the controls
 * back and write them to the entry inside a transaction.
 */
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
	public class AddModifyEntryMasterControl
	{
		/// <summary>
		/// Receives one representation string per active competitor, in list order, plus the number
		/// the removed competitor held before renumbering when a removal caused the call; null
		/// otherwise.
		/// </summary>
		public delegate void ChangeCompetitorsDelegate(string[] competitorRepresentations, int? previousCompetitorNoRemoved);

		/// <summary>
		/// Narrow view of a competitor panel handed to callers through
		/// GetActiveCompetitorControlForCompetitorNo, so archive data can be shown and membership
		/// numbers and names read without exposing the panel type.
		/// </summary>
		public interface ICompetitorControl
		{
			void DisplayArchive(ICardArchive cardArchive);
			string GetMembershipNumber(int memTypePtr);
			ForenameSurname Name { get; }
		}

		/// <summary>
		/// Shared fields and logic for one competitor's panel. Subclasses must call CreateControls
		/// from their constructor. Exiting or changing the bib, name, gender or date of birth field
		/// reports back to the owning control through ChangeCompetitors, so the delegate always
		/// sees current values.
		/// </summary>
		private abstract class CompetitorControlBase : LayoutPanel, ICompetitorControl
		{
			protected readonly AddModifyEntryMasterControl addModifyEntryMasterControl;
			/// <summary>
			/// Competitor loaded by SetCompetitor, null for a new slot; it is passed with the
			/// entered bib to bib validation.
			/// </summary>
			private BibNumberTable competitor;
			private BibNumberControl bibNumber;
			private LayoutPanel membershipNumbersPanel;
			/// <summary>
			/// One box per membership type of the combined event, with the index matching
			/// MembershipTypes. The Active setter adds boxes as needed and never removes them;
			/// surplus boxes are hidden and disabled instead.
			/// </summary>
			private List<TextBoxText> membershipNumbers;
			private ForenameSurnameControl name;
			private DropDownList<Gender?> gender;
			private TextBoxDate dateOfBirth;
			private bool active;

			public abstract int CompetitorNo { get; }

			public CompetitorControlBase(AddModifyEntryMasterControl addModifyEntryMasterControl, LayoutBase layoutBase)
				: base(layoutBase, false)
			{
				this.addModifyEntryMasterControl = addModifyEntryMasterControl;
			}
			/// <summary>
			/// Called from subclass constructors rather than from the base constructor, so a
			/// subclass can add its own controls, such as the remove button, before these are
			/// created.
			/// </summary>
			protected void CreateControls()
			{
				this.bibNumber = new BibNumberControl(this);
				this.bibNumber.ExitDelegate = this.ExitBib;
				this.membershipNumbersPanel = new LayoutPanel(this, false);
				this.membershipNumbers = new List<TextBoxText>();
				this.name = new ForenameSurnameControl(this);
				this.name.ExitDelegate = this.ExitName;
				// Gender and date of birth share one container, and the single label "Gender/Date
				// of Birth" set on the gender list covers both fields.
				LayoutPanel lineContainer = new LayoutPanel(this, true);
				this.gender = new DropDownList<Gender?>(lineContainer);
				this.gender.Label = "Gender/Date of Birth";
				this.gender.Required = false;
				// Not required, and a blank option is added, so the gender can stay null.
				this.gender.BlankMode = DropDownListBlankMode.AddBlankOption;
				this.gender.ChangeDelegate = this.ChangeGender;
				this.gender.Data = this.addModifyEntryMasterControl.view.Application.GetStandardGenderData();
				this.dateOfBirth = new TextBoxDate(lineContainer);
				this.dateOfBirth.Required = false;
				this.dateOfBirth.ExitDelegate = this.ExitDateOfBirth;
			}
			/// <summary>
			/// Like the three handlers below, this ignores which field fired and just makes the
			/// owner rebuild and send the representation list with no removed number.
			/// </summary>
			private void ExitBib(TextBox textBox)
			{
				addModifyEntryMasterControl.ChangeCompetitors();
			}
			private void ExitName(TextBox textBox)
			{
				addModifyEntryMasterControl.ChangeCompetitors();
			}
			private void ChangeGender()
			{
				addModifyEntryMasterControl.ChangeCompetitors();
			}
			private void ExitDateOfBirth(TextBox textBox)
			{
				addModifyEntryMasterControl.ChangeCompetitors();
			}
			/// <summary>
			/// The setter shows or hides fields according to the cached CombinedEvent. The name
			/// shows only when competitor names are used and is required only when shown and the
			/// event is not a relay. The bib is configured with the competitor bib type, or null
			/// when inactive.
			/// </summary>
			public virtual bool Active
			{
				get
				{
					return this.active;
				}
				set
				{
					this.active = value;
					CombinedEvent combinedEvent = this.addModifyEntryMasterControl.view.DataTableCacheGet<CombinedEvent>();
					this.name.Visible = value && combinedEvent.NameStyleType.UseCompetitorNames;
					this.name.Required = this.name.Visible && !combinedEvent.IsRelay;
					this.gender.Visible = value && combinedEvent.UseGenderDOB;
					this.dateOfBirth.Visible = this.gender.Visible;
					this.bibNumber.Configure(value ? combinedEvent.BibNumberTypeCompetitor : null);
					// When inactive, each membership box is hidden, disabled and made optional, so
					// hidden boxes cannot block validation.
					if (!this.active)
					{
						foreach (TextBoxText membershipNumber in this.membershipNumbers)
						{
							membershipNumber.Visible = false;
							membershipNumber.Enabled = false;
							membershipNumber.Required = false;
						}
					}
					else
					{
						// Grows the box list up to the number of membership types and relabels
						// each box. Example: with 2 types and no boxes, two boxes are created. A
						// later event with 1 type reuses box 0, and the next loop hides box 1.
						for (int memberTypePtr = 0; memberTypePtr < combinedEvent.MembershipTypes.Length; ++memberTypePtr)
						{
							if (this.membershipNumbers.Count == memberTypePtr)
							{
								TextBoxText txt = new TextBoxText(this.membershipNumbersPanel);
								txt.Required = false;
								txt.CapsLock = true;
								txt.Length = 15;
								this.membershipNumbers.Add(txt);
							}
							this.membershipNumbers[memberTypePtr].Label = combinedEvent.MembershipTypes[memberTypePtr].MembershipNumberName();
							this.membershipNumbers[memberTypePtr].Visible = true;
							this.membershipNumbers[memberTypePtr].Enabled = true;
						}
						for (int memberTypePtr = combinedEvent.MembershipTypes.Length; memberTypePtr < this.membershipNumbers.Count; ++memberTypePtr)
						{
							this.membershipNumbers[memberTypePtr].Visible = false;
							this.membershipNumbers[memberTypePtr].Enabled = false;
						}
					}
				}
			}
			/// <summary>
			/// Null clears every field for a new competitor. Otherwise the loop reads the
			/// competitor's own event membership types and indexes the boxes by them, so Active
			/// must have been set to true first to create those boxes; RefreshData does it in that
			/// order.
			/// </summary>
			public virtual void SetCompetitor(Competitor competitor)
			{
				this.competitor = competitor;
				if (this.competitor == null)
				{
					bibNumber.Value = BibNumberAndColour.NoBib;
					foreach (TextBoxText membershipNumberValue in this.membershipNumbers)
					{
						membershipNumberValue.Value = null;
					}
					name.Value = null;
					this.gender.Value = null;
					this.dateOfBirth.Value = null;
				}
				else
				{
					this.bibNumber.Value = this.competitor.BibNumberAndColour;
					for (int memberTypePtr = 0; memberTypePtr < competitor.Entry.CombinedEvent.MembershipTypes.Length; ++memberTypePtr)
					{
						this.membershipNumbers[memberTypePtr].Value = competitor.GetMembershipNumber(competitor.Entry.CombinedEvent.MembershipTypes[memberTypePtr]);
					}
					this.name.Value = competitor.ForenameSurname;
					this.gender.Value = competitor.Gender;
					this.dateOfBirth.Value = competitor.DateOfBirth;
				}
			}
			/// <summary>
			/// Copies only non-empty archive values, so blanks in the archive keep what the user
			/// typed. The membership loop uses the cached event's types.
			/// </summary>
			public void DisplayArchive(ICardArchive cardArchive)
			{
				CombinedEvent combinedEvent = this.addModifyEntryMasterControl.view.DataTableCacheGet<CombinedEvent>();
				for (int memberTypePtr = 0; memberTypePtr < combinedEvent.MembershipTypes.Length; ++memberTypePtr)
				{
					string membershipNumberValue = cardArchive.GetMembershipNumber(combinedEvent.MembershipTypes[memberTypePtr]);
					if (!string.IsNullOrEmpty(membershipNumberValue))
					{
						this.membershipNumbers[memberTypePtr].Value = membershipNumberValue;
					}
				}
				if (!ForenameSurname.IsNullOrEmpty(cardArchive.ForenameSurname))
				{
					name.Value = cardArchive.ForenameSurname;
					// The representation includes the name, so a new name is reported straight
					// away.
					addModifyEntryMasterControl.ChangeCompetitors();
				}
				if (cardArchive.Gender != null)
				{
					gender.Value = cardArchive.Gender.Value;
				}
				if (cardArchive.DateOfBirth != null)
				{
					dateOfBirth.Value = cardArchive.DateOfBirth.Value;
				}
			}
			/// <summary>
			/// Built from the current name, bib and CompetitorNo, so it reflects unsaved edits.
			/// </summary>
			public string CompetitorRepresentation
			{
				get
				{
					return Competitor.CompetitorRepresentation(this.addModifyEntryMasterControl.view.DataTableCacheGet<CombinedEvent>(), name.Value, bibNumber.Value, CompetitorNo, false);
				}
			}
			/// <summary>
			/// memTypePtr indexes the box list directly and must be below the number of boxes
			/// already created.
			/// </summary>
			public string GetMembershipNumber(int memTypePtr)
			{
				return this.membershipNumbers[memTypePtr].Value;
			}
			public ForenameSurname Name
			{
				get
				{
					return name.Value;
				}
			}
			public GenderDateOfBirth GenderDateOfBirth
			{
				get
				{
					return new GenderDateOfBirth(this.gender.Value, this.dateOfBirth.Value);
				}
			}
			/// <summary>
			/// Gathers the confirmations to show before saving. Name questions are added only when
			/// competitor names are used. Each membership type marked RequiredField.Need whose box
			/// is empty adds one question, for example "&lt;type name&gt; has been left blank.
			/// Continue?".
			/// </summary>
			public MultipleQuestion[] SaveQuestions
			{
				get
				{
					List<MultipleQuestion> multipleQuestions = new List<MultipleQuestion>();
					CombinedEvent combinedEvent = this.addModifyEntryMasterControl.view.DataTableCacheGet<CombinedEvent>();
					if (combinedEvent.NameStyleType.UseCompetitorNames)
					{
						multipleQuestions.AddRange(this.name.SaveQuestions);
					}
					for (int memberTypePtr = 0; memberTypePtr < combinedEvent.MembershipTypes.Length; ++memberTypePtr)
					{
						if ((combinedEvent.MembershipTypes[memberTypePtr].MembershipNumberRequired == RequiredField.Need) &&
							string.IsNullOrEmpty(this.membershipNumbers[memberTypePtr].Value))
						{
							multipleQuestions.Add(new MultipleQuestion(combinedEvent.MembershipTypes[memberTypePtr].MembershipNumberName() + " has been left blank. Continue?"));
						}
					}
					return multipleQuestions.ToArray();
				}
			}
			/// <summary>
			/// Runs every check without stopping at the first failure, so each invalid field gets
			/// its own error. Membership numbers are checked even when empty, and the type's
			/// Validate decides whether blank passes.
			/// </summary>
			public bool Validate()
			{
				bool ok = true;
				CombinedEvent combinedEvent = this.addModifyEntryMasterControl.view.DataTableCacheGet<CombinedEvent>();
				if (!name.Validate())
				{
					ok = false;
				}
				if (!bibNumber.Validate(new Entry.BibNumberTypeValidatorCompetitor(combinedEvent), competitor))
				{
					ok = false;
				}
				for (int memTypePtr = 0; memTypePtr < combinedEvent.MembershipTypes.Length; memTypePtr++)
				{
					if (!combinedEvent.MembershipTypes[memTypePtr].Validate(this.membershipNumbers[memTypePtr].Value))
					{
						this.membershipNumbers[memTypePtr].ValidationError = combinedEvent.MembershipTypes[memTypePtr].MembershipNumberName() + " is invalid. Enter a valid " + combinedEvent.MembershipTypes[memTypePtr].MembershipNumberName() + " or leave blank.";
						ok = false;
					}
				}
				return ok;
			}
			/// <summary>
			/// Writes into the competitor passed in, which Save on the owner may have just created.
			/// Gender and date of birth are cleared when the event does not use them, so values
			/// left in hidden fields are not stored.
			/// </summary>
			public void Save(DataTransaction transaction, Competitor competitor)
			{
				competitor.BibNumberAndColour = bibNumber.Value;
				for (int memberTypePtr = 0; memberTypePtr < competitor.Entry.CombinedEvent.MembershipTypes.Length; ++memberTypePtr)
				{
					competitor.SetMembershipNumber(competitor.Entry.CombinedEvent.MembershipTypes[memberTypePtr], membershipNumbers[memberTypePtr].Value);
				}
				competitor.ForenameSurname = name.Value;
				if (competitor.Entry.CombinedEvent.UseGenderDOB)
				{
					competitor.Gender = gender.Value;
					competitor.DateOfBirth = dateOfBirth.Value;
				}
				else
				{
					competitor.Gender = null;
					competitor.DateOfBirth = null;
				}
				competitor.Save(transaction, false, false);
			}
		}
		/// <summary>
		/// Panel used when the event allows exactly one competitor; its number is fixed at 1.
		/// </summary>
		private class CompetitorControlSingle : CompetitorControlBase
		{
			public CompetitorControlSingle(AddModifyEntryMasterControl addModifyEntryMasterControl, LayoutBase layoutBase) :
				base(addModifyEntryMasterControl, layoutBase)
			{
				this.CreateControls();
			}
			public override int CompetitorNo
			{
				get
				{
					return 1;
				}
			}
		}
		/// <summary>
		/// One bordered panel per competitor slot in competitorControlsMultiplePanel, with a remove
		/// button and a blank label after it as a spacer. competitorNo is set from outside by
		/// SetCompetitorNo.
		/// </summary>
		private class CompetitorControlMultiple : CompetitorControlBase
		{
			private Button removeCompetitor;
			private Label blankLine;
			private int competitorNo;
			/// <summary>
			/// True when the slot was filled from a saved competitor. AddCompetitor skips such
			/// slots so a removed saved competitor keeps its position, which Save uses to delete
			/// it.
			/// </summary>
			private bool existingCompetitor;

			public CompetitorControlMultiple(AddModifyEntryMasterControl addModifyEntryMasterControl) :
				base(addModifyEntryMasterControl, addModifyEntryMasterControl.competitorControlsMultiplePanel)
			{
				this.Border = true;
				removeCompetitor = new Button(this);
				removeCompetitor.SetImage("Minus.gif");
				removeCompetitor.Text = "Remove Competitor";
				removeCompetitor.ClickDelegate = this.Remove;
				CreateControls();
				// Added to the shared outer panel, not to this panel, so the blank line sits
				// outside the border.
				this.blankLine = new Label(addModifyEntryMasterControl.competitorControlsMultiplePanel);
			}
			private void Remove()
			{
				addModifyEntryMasterControl.RemoveCompetitor(this);
			}
			/// <summary>
			/// Only the setter is overridden; the getter comes from the base. The remove button is
			/// disabled while result data prohibits changing the competitor count.
			/// </summary>
			public override bool Active
			{
				set
				{
					base.Active = value;
					this.removeCompetitor.Visible = value;
					this.removeCompetitor.Enabled = this.removeCompetitor.Visible && !this.addModifyEntryMasterControl.gotResultDataProhibitingNumCompetitorsChange;
					this.blankLine.Visible = value;
				}
			}
			public override void SetCompetitor(Competitor competitor)
			{
				base.SetCompetitor(competitor);
				this.existingCompetitor = (competitor != null);
			}
			public override int CompetitorNo
			{
				get
				{
					return this.competitorNo;
				}
			}
			/// <summary>
			/// The remove button's label shows the number, for example "Competitor 2".
			/// </summary>
			public void SetCompetitorNo(int value)
			{
				this.competitorNo = value;
				this.removeCompetitor.Label = "Competitor " + this.competitorNo;
			}
			public bool ExistingCompetitor
			{
				get
				{
					return this.existingCompetitor;
				}
				set
				{
					this.existingCompetitor = value;
				}
			}
		}

		private View<SiTiming> view;
		/// <summary>
		/// isModifyEntryMaster enables the SI-Card warning in SaveQuestions. isEditEventEntry stops
		/// result data in the currently cached event from locking the competitor count.
		/// </summary>
		private bool isModifyEntryMaster, isEditEventEntry;
		/// <summary>
		/// May be null, in which case ChangeCompetitors does nothing.
		/// </summary>
		private ChangeCompetitorsDelegate changeCompetitorsDelegate;

		private BibNumberControl bibNumber;
		private CompetitorControlSingle competitorControlSingle;
		private TextBoxText entryName;
		private CategoryControl categoryControl;
		private TextBoxInteger handicap;
		private ClubControl clubControl;
		private TextBoxText country;
		private TextBoxInteger envelopeNumber;
		private CheckBoxList<int> eligibility;
		private LayoutPanel manualValuePanel;
		private List<ModifyManualValueControl> manualValues;
		private LayoutPanel competitorControlsMultiplePanel;
		/// <summary>
		/// After RefreshData, slot i pairs with entryMaster.Competitors[i]. Save relies on this
		/// positional pairing to update, delete or create competitors.
		/// </summary>
		private List<CompetitorControlMultiple> competitorControlsMultiple;
		private Button calculateCategory;
		private Button addCompetitor;

		/// <summary>
		/// The entry last passed to RefreshData, null for a new entry. Bib validation and the
		/// SI-Card warning read it.
		/// </summary>
		private Entry entryMaster;
		/// <summary>
		/// Set by RefreshData. When true, competitors cannot be removed and the add button is
		/// disabled.
		/// </summary>
		private bool gotResultDataProhibitingNumCompetitorsChange;

		/// <summary>
		/// Creates every field in layout order on layoutBase. Visibility and data are not set until
		/// Configure is called.
		/// </summary>
		public AddModifyEntryMasterControl(View<SiTiming> view, LayoutBase layoutBase, bool isModifyEntryMaster, bool isEditEventEntry, ChangeCompetitorsDelegate changeCompetitorsDelegate)
		{
			this.view = view;
			this.isModifyEntryMaster = isModifyEntryMaster;
			this.isEditEventEntry = isEditEventEntry;
			this.changeCompetitorsDelegate = changeCompetitorsDelegate;

			this.bibNumber = new BibNumberControl(layoutBase);
			this.competitorControlSingle = new CompetitorControlSingle(this, layoutBase);
			this.entryName = new TextBoxText(layoutBase);
			this.entryName.Label = "Entry Name";
			this.categoryControl = new CategoryControl(layoutBase);
			this.handicap = new TextBoxInteger(layoutBase);
			this.handicap.Label = "Handicap";
			this.handicap.Required = false;
			this.clubControl = new ClubControl(view, layoutBase);
			this.country = new TextBoxText(layoutBase);
			this.country.Required = false;
			this.country.Length = 3;
			this.country.CapsLock = true;
			this.country.Label = "Country Code";
			this.envelopeNumber = new TextBoxInteger(layoutBase);
			this.envelopeNumber.Label = "Envelope Number";
			this.envelopeNumber.Required = false;
			this.eligibility = new CheckBoxList<int>(layoutBase, CheckBoxListStyle.Vertical);
			this.eligibility.Label = "Eligibility";
			this.manualValuePanel = new LayoutPanel(layoutBase, false);
			this.manualValues = new List<ModifyManualValueControl>();
			competitorControlsMultiplePanel = new LayoutPanel(layoutBase, false);
			competitorControlsMultiple = new List<CompetitorControlMultiple>();
			LayoutPanel pnl = new LayoutPanel(layoutBase, true);
			this.calculateCategory = new Button(pnl);
			this.calculateCategory.ClickDelegate = this.CalculateCategory;
			this.addCompetitor = new Button(pnl);
			this.addCompetitor.SetImage("Plus.gif");
			this.addCompetitor.Text = "Add Competitor";
			this.addCompetitor.ClickDelegate = this.AddCompetitor;
		}
		private void AddCompetitorControlMultiple()
		{
			competitorControlsMultiple.Add(new CompetitorControlMultiple(this));
		}
		/// <summary>
		/// Ignored while the count is locked. The panel is deactivated, then the remaining active
		/// panels are renumbered 1..n in list order. Example: numbers 1,2,3 with 2 removed become
		/// 1,2, and the delegate receives 2 as the previous number.
		/// </summary>
		private void RemoveCompetitor(CompetitorControlMultiple controlToRemove)
		{
			if (!this.gotResultDataProhibitingNumCompetitorsChange)
			{
				int previousCompetitorNoRemoved = controlToRemove.CompetitorNo;
				controlToRemove.Active = false;
				int compNo = 1;
				foreach (CompetitorControlMultiple multi in competitorControlsMultiple)
				{
					if (multi.Active)
					{
						multi.SetCompetitorNo(compNo++);
					}
				}
				ConfigureControlsBasedOnNumberCompetitors();
				ChangeCompetitors(previousCompetitorNoRemoved);
			}
		}
		/// <summary>
		/// 1 in single mode; otherwise the count of active panels, whatever their stored numbers
		/// are.
		/// </summary>
		public int NumberCompetitors
		{
			get
			{
				if (this.CompetitorControlUseSingle)
				{
					return 1;
				}
				int cnt = 0;
				foreach (CompetitorControlMultiple multi in competitorControlsMultiple)
				{
					if (multi.Active)
					{
						cnt++;
					}
				}
				return cnt;
			}
		}
		/// <summary>
		/// Without a delegate nothing is built. Inactive panels are left out, so the array length
		/// equals NumberCompetitors.
		/// </summary>
		private void ChangeCompetitors(int? previousCompetitorNoRemoved = null)
		{
			if (this.changeCompetitorsDelegate != null)
			{
				string[] competitorRepresentations;
				if (this.CompetitorControlUseSingle)
				{
					competitorRepresentations = new string[1] { this.competitorControlSingle.CompetitorRepresentation };
				}
				else
				{
					List<string> competitorRepresentationList = new List<string>();
					foreach (CompetitorControlMultiple multi in this.competitorControlsMultiple)
					{
						if (multi.Active)
						{
							competitorRepresentationList.Add(multi.CompetitorRepresentation);
						}
					}
					competitorRepresentations = competitorRepresentationList.ToArray();
				}
				this.changeCompetitorsDelegate.Invoke(competitorRepresentations, previousCompetitorNoRemoved);
			}
		}
		/// <summary>
		/// Does nothing once the event maximum is reached. The loop picks the first free slot that
		/// comes after the last active or saved slot. Example: [active, free, saved-but-removed,
		/// free] chooses index 3, and a new panel is appended if there is no such slot. The new
		/// panel's number is the active count after activation.
		/// </summary>
		private void AddCompetitor()
		{
			if (this.NumberCompetitors < this.view.DataTableCacheGet<CombinedEvent>().MaxNumberCompetitors)
			{
				this.view.RedrawSmoothly(delegate ()
				{
					CompetitorControlMultiple add = null;
					foreach (CompetitorControlMultiple multi in competitorControlsMultiple)
					{
						if (multi.Active || multi.ExistingCompetitor)
						{
							add = null;
						}
						if (add == null && !multi.Active && !multi.ExistingCompetitor)
						{
							add = multi;
						}
					}
					if (add == null)
					{
						this.AddCompetitorControlMultiple();
						add = competitorControlsMultiple[competitorControlsMultiple.Count - 1];
					}
					add.Active = true;
					add.SetCompetitorNo(this.NumberCompetitors);
					this.ConfigureControlsBasedOnNumberCompetitors();
					ChangeCompetitors();
				});
			}
		}
		public string GetCategory()
		{
			return this.categoryControl.Value;
		}
		/// <summary>
		/// One GenderDateOfBirth per active competitor, in list order, read from the unsaved field
		/// values.
		/// </summary>
		public GenderDateOfBirth[] GetGenderDateOfBirths()
		{
			List<GenderDateOfBirth> ret = new List<GenderDateOfBirth>();
			if (this.CompetitorControlUseSingle)
			{
				ret.Add(this.competitorControlSingle.GenderDateOfBirth);
			}
			else
			{
				foreach (CompetitorControlMultiple multi in competitorControlsMultiple)
				{
					if (multi.Active)
					{
						ret.Add(multi.GenderDateOfBirth);
					}
				}
			}
			return ret.ToArray();
		}
		/// <summary>
		/// Sets the category from the current competitors' genders and dates of birth, using the
		/// event's date for age. The button is only visible when a category type exists and gender
		/// and date of birth are used.
		/// </summary>
		private void CalculateCategory()
		{
			CombinedEvent combinedEvent = this.view.DataTableCacheGet<CombinedEvent>();
			this.categoryControl.Value = combinedEvent.CategoryType.CategoryFromGenderDateOfBirths(combinedEvent.DateForAge, this.GetGenderDateOfBirths());
		}
		/// <summary>
		/// Recomputes the parts that depend on the count: the add button is enabled only if
		/// visible, below the maximum and not locked. The entry name is shown only when the name
		/// style uses entry names for this count, and required unless the event is a relay.
		/// </summary>
		private void ConfigureControlsBasedOnNumberCompetitors()
		{
			CombinedEvent combinedEvent = this.view.DataTableCacheGet<CombinedEvent>();
			this.addCompetitor.Enabled = this.addCompetitor.Visible && (this.NumberCompetitors < combinedEvent.MaxNumberCompetitors) && !this.gotResultDataProhibitingNumCompetitorsChange;
			this.entryName.Visible = combinedEvent.NameStyleType.UseEntryNames(this.NumberCompetitors);
			this.entryName.Required = this.entryName.Visible && !combinedEvent.IsRelay;
		}
		/// <summary>
		/// The choice follows the cached event's maximum, not the loaded entry, so switching events
		/// can switch modes.
		/// </summary>
		private bool CompetitorControlUseSingle
		{
			get
			{
				return (this.view.DataTableCacheGet<CombinedEvent>().MaxNumberCompetitors == 1);
			}
		}
		/// <summary>
		/// compNo is zero-based here, unlike CompetitorNo: 0 gives the first active panel. Returns
		/// null when there are not that many active panels.
		/// </summary>
		public ICompetitorControl GetActiveCompetitorControlForCompetitorNo(int compNo)
		{
			if (this.CompetitorControlUseSingle)
			{
				return this.competitorControlSingle;
			}
			int cnt = 0;
			foreach (CompetitorControlMultiple multi in competitorControlsMultiple)
			{
				if (multi.Active)
				{
					if (cnt == compNo)
					{
						return multi;
					}
					cnt++;
				}
			}
			return null;
		}
		/// <summary>
		/// Resets the layout for the cached event. Every competitor panel is made inactive, and
		/// RefreshData must activate the needed ones afterwards. Passing false hides or
		/// unconfigures the fields.
		/// </summary>
		public void Configure(bool active = true)
		{
			CombinedEvent combinedEvent = this.view.DataTableCacheGet<CombinedEvent>();
			this.bibNumber.Configure(active ? combinedEvent.BibNumberTypeEntry : null);
			this.competitorControlSingle.Active = false;
			foreach (CompetitorControlMultiple multi in this.competitorControlsMultiple)
			{
				multi.Active = false;
			}
			this.entryName.Visible = false;
			this.entryName.Required = false;
			this.calculateCategory.Visible = active && (combinedEvent.CategoryType != null) && combinedEvent.UseGenderDOB;
			this.addCompetitor.Visible = active && (combinedEvent.MaxNumberCompetitors > 1);
			this.categoryControl.Configure(active ? combinedEvent.CategoryType : null);
			if (combinedEvent.CategoryType != null)
			{
				calculateCategory.Text = "Calculate " + combinedEvent.CategoryType.Label;
			}
			this.handicap.Visible = active && combinedEvent.AnyGotHandicapTypeConfig;
			this.clubControl.Configure(active && !combinedEvent.IsRelay ? combinedEvent.ClubType : null);
			this.country.Visible = active && combinedEvent.UseCountry && !combinedEvent.IsRelay;
			this.envelopeNumber.Visible = active && combinedEvent.AnyUseAllocatedStartTimes;
			this.eligibility.Visible = active && (combinedEvent.Eligibility.Length > 0);

			{
				List<CheckBoxList<int>.CheckBoxListData> eligibility = new List<CheckBoxList<int>.CheckBoxListData>();
				foreach (EligibilityConfig.EligibilityField field in combinedEvent.Eligibility)
				{
					eligibility.Add(new CheckBoxList<int>.CheckBoxListData(field.Name, field.Number, false));
				}
				this.eligibility.Data = eligibility.ToArray();
			}
			// Every manual value control first loses its prototype. Controls beyond the event's
			// prototype count keep null, and Validate, RefreshData and Save skip them.
			for (int manualValueIndex = 0; manualValueIndex < this.manualValues.Count; manualValueIndex++)
			{
				this.manualValues[manualValueIndex].Prototype = null;
			}
			if (active)
			{
				ManualValuePrototype[] manualValuePrototypes = ManualValueHelper.GetManualValuePrototypes(combinedEvent);
				for (int manualValueIndex = 0; manualValueIndex < manualValuePrototypes.Length; manualValueIndex++)
				{
					if (this.manualValues.Count == manualValueIndex)
					{
						this.manualValues.Add(new ModifyManualValueControl(this.view, this.manualValuePanel, true, false));
					}
					this.manualValues[manualValueIndex].Prototype = manualValuePrototypes[manualValueIndex];
				}
			}
		}
		/// <summary>
		/// Null sets up a new entry: the single panel cleared, or the first MinNumberCompetitors
		/// panels activated and numbered 1..min (min 2 with no panels creates two), with the rest
		/// deactivated and cleared. Otherwise the entry's values and competitors are loaded.
		/// </summary>
		public void RefreshData(Entry entryMaster, EntryEvent[] entryEvents)
		{
			this.entryMaster = entryMaster;
			CombinedEvent combinedEvent = this.view.DataTableCacheGet<CombinedEvent>();
			if (entryMaster == null)
			{
				if (this.CompetitorControlUseSingle)
				{
					this.competitorControlSingle.Active = true;
					this.competitorControlSingle.SetCompetitor(null);
				}
				else
				{
					for (int competitorPtr = 0; competitorPtr < combinedEvent.MinNumberCompetitors; ++competitorPtr)
					{
						if (this.competitorControlsMultiple.Count == competitorPtr)
						{
							AddCompetitorControlMultiple();
						}
						competitorControlsMultiple[competitorPtr].Active = true;
						competitorControlsMultiple[competitorPtr].SetCompetitorNo(competitorPtr + 1);
						competitorControlsMultiple[competitorPtr].SetCompetitor(null);
					}
					for (int competitorPtr = combinedEvent.MinNumberCompetitors; competitorPtr < competitorControlsMultiple.Count; ++competitorPtr)
					{
						competitorControlsMultiple[competitorPtr].Active = false;
						competitorControlsMultiple[competitorPtr].SetCompetitor(null);
					}
				}
			}
			else
			{
				this.gotResultDataProhibitingNumCompetitorsChange = false;
				// The count lock is only considered when cards are not allocated per entry. It is
				// set by the first entry event with result data, unless that event is the one
				// being edited in edit-event-entry mode.
				if (!this.view.DataTableCacheGet<CombinedEvent>().CardAllocation.PerEntry)
				{
					foreach (EntryEvent ee in entryEvents)
					{
						if (ee.GotResultData)
						{
							if (!(this.isEditEventEntry && (this.view.DataTableCacheGet<Event>() == ee.Event)))
							{
								this.gotResultDataProhibitingNumCompetitorsChange = true;
								break;
							}
						}
					}
				}
				this.bibNumber.Value = entryMaster.BibNumberAndColour;
				this.entryName.Value = entryMaster.EntryName;
				this.categoryControl.Value = entryMaster.Category;
				this.handicap.Value = entryMaster.Handicap;
				this.clubControl.Value = entryMaster.Club;
				this.country.Value = entryMaster.Country;
				this.envelopeNumber.Value = entryMaster.EnvelopeNumber;
				{
					List<int> eligibility = new List<int>();
					foreach (EligibilityConfig.EligibilityField eligConfig in combinedEvent.Eligibility)
					{
						if (entryMaster.GetEligibility(eligConfig))
						{
							eligibility.Add((int)eligConfig.Number);
						}
					}
					this.eligibility.Value = eligibility.ToArray();
				}
				// Each control with a prototype gets the entry's manual value with the same name,
				// or stays null when none matches.
				foreach (ModifyManualValueControl manualValue in this.manualValues)
				{
					manualValue.ManualValue = null;
					if (manualValue.Prototype != null)
					{
						foreach (ManualValue.IManualValue manualValueValue in entryMaster.ManualValues)
						{
							if (manualValueValue.Name == manualValue.Prototype.Name)
							{
								manualValue.ManualValue = manualValueValue;
								break;
							}
						}
					}
				}
				if (this.CompetitorControlUseSingle)
				{
					this.competitorControlSingle.Active = true;
					this.competitorControlSingle.SetCompetitor(entryMaster.Competitors[0]);
				}
				else
				{
					// Activation comes before SetCompetitor so the membership boxes exist. Slots
					// past the entry's competitor count are deactivated and cleared, which also
					// resets their saved flag.
					for (int competitorPtr = 0; competitorPtr < entryMaster.Competitors.Length; ++competitorPtr)
					{
						if (competitorControlsMultiple.Count == competitorPtr)
						{
							AddCompetitorControlMultiple();
						}
						competitorControlsMultiple[competitorPtr].Active = true;
						competitorControlsMultiple[competitorPtr].SetCompetitorNo(competitorPtr + 1);
						competitorControlsMultiple[competitorPtr].SetCompetitor(entryMaster.Competitors[competitorPtr]);
					}
					for (int competitorPtr = entryMaster.Competitors.Length; competitorPtr < competitorControlsMultiple.Count; ++competitorPtr)
					{
						competitorControlsMultiple[competitorPtr].Active = false;
						competitorControlsMultiple[competitorPtr].SetCompetitor(null);
					}
				}
			}
			// Run last so the add button and entry name reflect the loaded count.
			this.ConfigureControlsBasedOnNumberCompetitors();
		}
		/// <summary>
		/// Fills from one archive record using the cached Event's combined event. Competitor fields
		/// go only to the first active panel, if there is one.
		/// </summary>
		public void SetArchiveData(ICardArchive cardArchive)
		{
			Event evt = this.view.DataTableCacheGet<Event>();
			this.categoryControl.Value = cardArchive.GetCategory(evt.CombinedEvent.DateForAge, evt.CombinedEvent.CategoryType);
			this.clubControl.Value = cardArchive.GetClub(evt.CombinedEvent.MembershipTypes, evt.CombinedEvent.ClubType);
			if (evt.CombinedEvent.UseCountry)
			{
				this.country.Value = cardArchive.Country;
			}
			ICompetitorControl competitorControl = this.GetActiveCompetitorControlForCompetitorNo(0);
			if (competitorControl != null)
			{
				competitorControl.DisplayArchive(cardArchive);
			}
		}
		/// <summary>
		/// Merges several archives, skipping null ones. For club, membership types are tried in
		/// order, and for each type the archives in order; the first club that the club type
		/// validates wins. Country takes the first non-empty value. Category is computed from all
		/// non-null archives together and applied only if not empty.
		/// </summary>
		public void DisplayArchive(CardArchive[] cardArchives)
		{
			CombinedEvent combinedEvent = this.view.DataTableCacheGet<CombinedEvent>();
			if (combinedEvent.ClubType != null)
			{
				bool assigned = false;
				foreach (MembershipTypeConfig.MembershipTypeConfig memType in combinedEvent.MembershipTypes)
				{
					foreach (CardArchive cardArchive in cardArchives)
					{
						if (cardArchive != null)
						{
							string club = cardArchive.GetClub(memType);
							if (!string.IsNullOrEmpty(club))
							{
								if (combinedEvent.ClubType.ValidateClub(club))
								{
									this.clubControl.Value = club;
									assigned = true;
									break;
								}
							}
						}
					}
					if (assigned)
					{
						break;
					}
				}
			}
			if (combinedEvent.UseCountry)
			{
				foreach (CardArchive cardArchive in cardArchives)
				{
					if (cardArchive != null)
					{
						if (!string.IsNullOrEmpty(cardArchive.Country))
						{
							this.country.Value = cardArchive.Country;
							break;
						}
					}
				}
			}
			if (combinedEvent.CategoryType != null)
			{
				List<GenderDateOfBirth> genderDateOfBirths = new List<GenderDateOfBirth>();
				foreach (CardArchive cardArchive in cardArchives)
				{
					if (cardArchive != null)
					{
						genderDateOfBirths.Add(new GenderDateOfBirth(cardArchive.Gender, cardArchive.DateOfBirth));
					}
				}
				if (genderDateOfBirths.Count > 0)
				{
					string category = combinedEvent.CategoryType.CategoryFromGenderDateOfBirths(combinedEvent.DateForAge, genderDateOfBirths.ToArray());
					if (!string.IsNullOrEmpty(category))
					{
						this.categoryControl.Value = category;
					}
				}
			}
		}
		/// <summary>
		/// Collects every failure rather than stopping at the first. Only manual value controls
		/// with a prototype are validated.
		/// </summary>
		public bool Validate()
		{
			bool ok = true;
			CombinedEvent combinedEvent = this.view.DataTableCacheGet<CombinedEvent>();
			if (!bibNumber.Validate(new Entry.BibNumberTypeValidatorEntry(combinedEvent), this.entryMaster))
			{
				ok = false;
			}
			if (!this.categoryControl.Validate())
			{
				ok = false;
			}
			foreach (ModifyManualValueControl manualValue in this.manualValues)
			{
				if (manualValue.Prototype != null)
				{
					if (!manualValue.Validate())
					{
						ok = false;
					}
				}
			}
			if (this.CompetitorControlUseSingle)
			{
				if (!this.competitorControlSingle.Validate())
				{
					ok = false;
				}
			}
			else
			{
				// Count limits apply only in multi mode. Both errors go to the add button, so if
				// both failed the maximum message would replace the minimum one.
				if (this.NumberCompetitors < combinedEvent.MinNumberCompetitors)
				{
					this.addCompetitor.ValidationError = "Minimum number of competitors is " + combinedEvent.MinNumberCompetitors + ".";
					ok = false;
				}
				if (this.NumberCompetitors > combinedEvent.MaxNumberCompetitors)
				{
					this.addCompetitor.ValidationError = "Maximum number of competitors is " + combinedEvent.MaxNumberCompetitors + ".";
					ok = false;
				}
				foreach (CompetitorControlMultiple ccControl in this.competitorControlsMultiple)
				{
					if (ccControl.Active)
					{
						if (!ccControl.Validate())
						{
							ok = false;
						}
					}
				}
			}
			return ok;
		}
		public void SetCompetitorValidationError(string error)
		{
			this.addCompetitor.ValidationError = error;
		}
		/// <summary>
		/// Entry name questions are asked only when entry names are used for the current count. The
		/// country question is asked when country is used and left blank.
		/// </summary>
		public MultipleQuestion[] SaveQuestions()
		{
			List<MultipleQuestion> multipleQuestions = new List<MultipleQuestion>();
			CombinedEvent combinedEvent = this.view.DataTableCacheGet<CombinedEvent>();
			if (combinedEvent.NameStyleType.UseEntryNames(this.NumberCompetitors))
			{
				multipleQuestions.AddRange(WinApplication.ProperCaseQuestion(this.entryName));
			}
			multipleQuestions.AddRange(this.categoryControl.SaveQuestions);
			multipleQuestions.AddRange(this.clubControl.SaveQuestions);
			if (combinedEvent.UseCountry)
			{
				if (string.IsNullOrEmpty(this.country.Value))
				{
					multipleQuestions.Add(new MultipleQuestion("Country has been left blank. Continue?"));
				}
			}
			if (this.CompetitorControlUseSingle)
			{
				multipleQuestions.AddRange(this.competitorControlSingle.SaveQuestions);
			}
			else
			{
				foreach (CompetitorControlMultiple competitorMultiple in this.competitorControlsMultiple)
				{
					if (competitorMultiple.Active)
					{
						multipleQuestions.AddRange(competitorMultiple.SaveQuestions);
					}
				}
			}
			// In modify mode with per-competitor card allocation, each originally saved competitor
			// whose slot is now inactive is checked for any SiCard in any of the event's entry
			// events. The nested breaks stop at the first match and add one warning.
			if ((this.isModifyEntryMaster) && combinedEvent.CardAllocation.SpecificCompetitor && !this.CompetitorControlUseSingle)
			{
				bool gotSICardToDelete = false;
				for (int competitorPtr = 0; competitorPtr < entryMaster.Competitors.Length; ++competitorPtr)
				{
					if (!competitorControlsMultiple[competitorPtr].Active)
					{
						foreach (Event ev in combinedEvent.Events)
						{
							foreach (EntryEvent ee in EntryEvent.GetForEntryMaster(this.entryMaster, ev))
							{
								foreach (SiCard siCard in ee.SiCards)
								{
									if (siCard.Competitor == entryMaster.Competitors[competitorPtr])
									{
										gotSICardToDelete = true;
										break;
									}
								}
								if (gotSICardToDelete)
								{
									break;
								}
							}
							if (gotSICardToDelete)
							{
								break;
							}
						}
					}
					if (gotSICardToDelete)
					{
						break;
					}
				}
				if (gotSICardToDelete)
				{
					multipleQuestions.Add(new MultipleQuestion("One or more competitors being removed will result in an SI-Card being deleted or reassigned. Continue?"));
				}
			}
			return multipleQuestions.ToArray();
		}
		/// <summary>
		/// The entry is saved before its competitors. Manual values are replaced wholesale: all
		/// existing ones are removed, then one is added per prototyped control with a non-null
		/// value.
		/// </summary>
		public void Save(DataTransaction transaction, Entry entryMaster)
		{
			CombinedEvent combinedEvent = this.view.DataTableCacheGet<CombinedEvent>();
			entryMaster.BibNumberAndColour = this.bibNumber.Value;
			if (combinedEvent.NameStyleType.UseEntryNames(this.NumberCompetitors))
			{
				entryMaster.EntryName = this.entryName.Value;
			}
			else
			{
				entryMaster.EntryName = null;
			}
			entryMaster.Category = this.categoryControl.Value;
			entryMaster.Handicap = this.handicap.Value;
			entryMaster.Club = this.clubControl.Value;
			entryMaster.Country = this.country.Value;
			entryMaster.EnvelopeNumber = this.envelopeNumber.Value;
			{
				List<int> elig = new List<int>(eligibility.Value);
				foreach (EligibilityConfig.EligibilityField field in combinedEvent.Eligibility)
				{
					entryMaster.SetEligibility(field, elig.Contains((int)field.Number));
				}
			}
			foreach (ManualValue.IManualValue manualValue in entryMaster.ManualValues)
			{
				entryMaster.RemoveManualValue(manualValue);
			}
			foreach (ModifyManualValueControl manualValue in this.manualValues)
			{
				if (manualValue.Prototype != null)
				{
					ManualValue.IManualValue value = manualValue.ManualValue;
					if (value != null)
					{
						entryMaster.AddManualValue(value);
					}
				}
			}
			entryMaster.Save(transaction, false, false);
			if (this.CompetitorControlUseSingle)
			{
				// The new Competitor is not kept in a variable; the next line reads it back as
				// Competitors[0].
				if (entryMaster.Competitors.Length == 0)
				{
					new Competitor(entryMaster, 1);
				}
				competitorControlSingle.Save(transaction, entryMaster.Competitors[0]);
			}
			else
			{
				// The competitors array is read once, before any deletes, so slot i keeps pairing
				// with the competitor it was loaded from.
				Competitor[] competitors = entryMaster.Competitors;
				for (int competitorPtr = 0; competitorPtr < competitorControlsMultiple.Count; ++competitorPtr)
				{
					CompetitorControlMultiple ccMultiple = competitorControlsMultiple[competitorPtr];
					Competitor comp = null;
					if (competitorPtr < competitors.Length)
					{
						comp = competitors[competitorPtr];
					}
					if (comp != null)
					{
						if (!ccMultiple.Active)
						{
							// With per-competitor card allocation, the competitor's cards are
							// deleted and their downloads and punches reassigned before the
							// competitor itself is deleted.
							if (combinedEvent.CardAllocation.SpecificCompetitor)
							{
								foreach (Event ev in combinedEvent.Events)
								{
									foreach (EntryEvent ee in EntryEvent.GetForEntryMaster(entryMaster, ev))
									{
										foreach (SiCard siCard in ee.SiCards)
										{
											if (siCard.Competitor == comp)
											{
												siCard.DeleteAndReassignDownloadsAndPunches(transaction, false);
											}
										}
									}
								}
							}
							comp.Delete(transaction, false);
						}
					}
					if (ccMultiple.Active)
					{
						if (comp == null)
						{
							// An active slot with no saved competitor creates one numbered with
							// the panel's current CompetitorNo.
							comp = new Competitor(entryMaster, ccMultiple.CompetitorNo);
						}
						ccMultiple.Save(transaction, comp);
					}
				}
			}
		}
	}
}
