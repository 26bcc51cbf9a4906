/*
 * Shared base for the add and modify relay-class forms. It builds the name, mass start time, relay
 * style and per-leg panels, and UpdateRelayClass writes them into a RelayClass and saves it. Each
 * LegControl adds itself to legControls when constructed and takes its leg number from the list
 * count. Legs are never removed from the list, only switched between active and inactive. Changing
 * the relay style or any leg's activity reruns Configure, which sets each leg's visible fields and
 * allows removal only while more than one leg is active. LegConfigs collects the active legs'
 * values after ExtraValidation has checked their entry numbers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

using GaldaVio.Base;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using RelayClassConfig = GaldaVio.SiTimingBase.RelayClassConfig;

namespace GaldaVio.SiTiming
{
	public abstract class AddModifyRelayClassViewBase<T> : View<SiTiming, SiTimingDatabase, T> where T : DataTableCacheGetEvent
	{
		protected enum RelayStyleType { Conventional, LegsInParallel, MultipleLegsPerEntry }

		protected TextBoxText className;
		protected TextBoxTime massStartTime;
		protected DropDownList<RelayStyleType> relayStyle;
		LayoutPanel legControlsPanel;
		protected List<LegControl> legControls;
		Button addLeg;
		Button removeLeg;

		public AddModifyRelayClassViewBase(SiTiming application, View parentView)
			: base(application, parentView, false)
		{
		}

		protected override void DelayedBuild()
		{
			className = new TextBoxText(this);
			className.Label = "Name";
			className.Length = 30;

			massStartTime = new TextBoxTime(this);
			massStartTime.Label = "Mass Start Time";
			massStartTime.Required = false;

			relayStyle = new DropDownList<RelayStyleType>(this);
			relayStyle.BlankMode = DropDownListBlankMode.AddBlankOption;
			relayStyle.Label = "Relay Style";
			relayStyle.ChangeDelegate = ChangeRelayStyle;
			relayStyle.SetDataDirect((RelayStyleType[])Enum.GetValues(typeof(RelayStyleType)));

			legControlsPanel = new LayoutPanel(this, false); // needs a layout flow around it

			legControls = new List<LegControl>();
			LayoutPanel buttonPanel = new LayoutPanel(this, true);
			addLeg = new Button(buttonPanel);
			addLeg.Text = "Add Leg";
			addLeg.SetImage("Plus.gif");
			addLeg.ClickDelegate = AddLeg;
			removeLeg = new Button(buttonPanel);
			removeLeg.Text = "Remove Leg";
			removeLeg.SetImage("Minus.gif");
			removeLeg.ClickDelegate = RemoveLeg;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			massStartTime.TimeFormat = DataTableCacheGet.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);

			Configure();
		}

		void ChangeRelayStyle()
		{
			Configure();
		}

		void Configure()
		{
			// Counts active legs while refreshing each leg's field visibility for the current
			// relay style.
			int active = 0;
			foreach (LegControl lc in legControls)
			{
				lc.Configure();
				if (lc.Active)
					active++;
			}

			removeLeg.Enabled = active > 1; // minimum of 1 leg
		}

		/// <summary>
		/// Reactivating the first inactive leg reuses its panel and keeps whatever values it still
		/// holds. A new LegControl is built only when every leg is active, and its constructor adds
		/// it to legControls, so the unused new expression is enough.
		/// </summary>
		void AddLeg()
		{
			// Try to find inactive leg.
			bool found = false;
			foreach (LegControl lc in legControls)
			{
				if (!lc.Active)
				{
					lc.Active = true;
					found = true;
					break;
				}
			}

			// If not found, create new.
			if (!found)
				new LegControl(this) { Active = true };

			Configure();
		}

		/// <summary>
		/// Scans from the end, and the loop stops before index 0, so leg 1 is never deactivated.
		/// Example: with legs 1–3 active, leg 3 is turned off; with only leg 1 active, nothing
		/// changes.
		/// </summary>
		void RemoveLeg()
		{
			// remove last active one
			for (int i = legControls.Count; i > 1; i--)
				if (legControls[i - 1].Active)
				{
					legControls[i - 1].Active = false;
					break;
				}

			Configure();
		}

		protected override bool ExtraValidation()
		{
			bool ok = base.ExtraValidation();

			// A failure here has already set ValidationError on the offending entry-number field.
			if (!LegControl.ValidateAllControls(this))
				ok = false;

			return ok;
		}

		/// <summary>
		/// Only active legs are included, in list order. Example: legs 1 and 2 active and leg 3
		/// inactive give two configs, with LegNumber 1 and 2.
		/// </summary>
		protected RelayClassConfig.RelayLegConfig[] LegConfigs
		{
			get
			{
				List<RelayClassConfig.RelayLegConfig> ret = new List<RelayClassConfig.RelayLegConfig>();
				foreach (LegControl lc in legControls)
					if (lc.Active)
						ret.Add(lc.Value);

				return ret.ToArray();
			}
		}

		protected void UpdateRelayClass(DataTransaction transaction, RelayClass relayClass)
		{
			relayClass.Name = className.Value;
			relayClass.MassStartTime = massStartTime.Value;
			relayClass.SetLegsConfig(LegConfigs);

			relayClass.Save(transaction, false, false);
		}

		/// <summary>
		/// One leg's panel: colour, parallel count, changeover choice and entry number, with
		/// visibility driven by the owning view's relay style.
		/// </summary>
		protected class LegControl : LayoutPanel
		{
			AddModifyRelayClassViewBase<T> view;
			int legNumber;
			bool active;
			TextBoxBrowseColour colour;
			SpinBox parallel;
			CheckBox changeoverFirstFinisher;
			SpinBox entryNumber;

			/// <summary>
			/// Entry numbers are checked only in MultipleLegsPerEntry style. Across active legs, a
			/// number may repeat or go lower but may rise by at most one over the highest so far.
			/// Example: 1,1,2 passes. 1,3 marks the second leg "Expected 2 or lower." A first leg
			/// of 2 gets "Expected 1". An erroneous value still becomes the new highest.
			/// </summary>
			public static bool ValidateAllControls(AddModifyRelayClassViewBase<T> view)
			{
				bool valid = true;

				int prevEntryNumber = 0;
				foreach (LegControl lc in view.legControls)
				{
					if (lc.Active)
					{
						if (view.relayStyle.Value == RelayStyleType.MultipleLegsPerEntry)
						{
							if (lc.entryNumber.Value > prevEntryNumber)
							{
								if (lc.entryNumber.Value > prevEntryNumber + 1)
								{
									string error = "Expected " + (prevEntryNumber + 1);

									if (prevEntryNumber > 0)
										error += " or lower.";

									lc.entryNumber.ValidationError = error;
									valid = false;
								}

								prevEntryNumber = lc.entryNumber.Value;
							}
						}
					}
				}

				return valid;
			}

			public LegControl(AddModifyRelayClassViewBase<T> view)
				: base(view.legControlsPanel, true)
			{
				this.view = view;

				this.view.legControls.Add(this);
				// The count after adding makes the nth constructed leg leg n; this number is fixed
				// and checked by the Value setter.
				legNumber = this.view.legControls.Count;

				colour = new TextBoxBrowseColour(this);
				colour.Label = "Leg " + legNumber + " Colour";
				colour.Required = false;

				parallel = new SpinBox(this);
				parallel.Text = "Number in Parallel";
				parallel.SetRange(1, 1, 10, 1);
				parallel.ChangeDelegate = ChangeParallel;

				changeoverFirstFinisher = new CheckBox(this);
				changeoverFirstFinisher.Text = "Changeover on First Finisher";

				entryNumber = new SpinBox(this);
				entryNumber.Text = "Entry Number";
				entryNumber.SetRange(1, 1, 30, 1);
			}

			public bool Active
			{
				get { return active; }
				// Reconfigures at once, so the leg's fields appear or hide as soon as activity
				// changes.
				set { active = value; Configure(); }
			}

			void ChangeParallel()
			{
				Configure();
			}

			public void Configure()
			{
				colour.Visible = active;
				parallel.Visible = active && view.relayStyle.Value == RelayStyleType.LegsInParallel;
				changeoverFirstFinisher.Visible = parallel.Visible;
				// Changeover on first finisher only makes sense with more than one runner in
				// parallel.
				changeoverFirstFinisher.Enabled = parallel.Value > 1;
				entryNumber.Visible = active && view.relayStyle.Value == RelayStyleType.MultipleLegsPerEntry;
			}

			/// <summary>
			/// Only the fields belonging to the current relay style are filled; the others keep
			/// RelayLegConfig's defaults. The colour is stored as an ARGB integer and stays unset
			/// when the box is empty.
			/// </summary>
			public RelayClassConfig.RelayLegConfig Value
			{
				get
				{
					RelayClassConfig.RelayLegConfig ret = new RelayClassConfig.RelayLegConfig();

					ret.LegNumber = legNumber;

					if (colour.Value != null)
						ret.Colour = colour.Value.Value.ToArgb();

					switch (view.relayStyle.Value)
					{
						case RelayStyleType.LegsInParallel:
							ret.Parallel = parallel.Value;
							ret.ChangeoverFirstFinisher = changeoverFirstFinisher.Value;
							break;
						case RelayStyleType.MultipleLegsPerEntry:
							ret.EntryNumber = entryNumber.Value;
							break;
						default:
							break;
					}

					return ret;
				}

				set
				{
					// Guards against loading a stored config into a leg panel with a different
					// number.
					if (value.LegNumber != legNumber)
						throw new InvalidOperationException("Leg number does not match!");

					if (value.Colour != null)
						colour.Value = Color.FromArgb(value.Colour.Value);
					else
						colour.Clear();

					parallel.Value = value.Parallel;
					changeoverFirstFinisher.Value = value.ChangeoverFirstFinisher;

					// A null entry number leaves the spin box at its current value.
					if (value.EntryNumber != null)
						entryNumber.Value = value.EntryNumber.Value;

					Configure();
				}
			}
		}
	}
}
