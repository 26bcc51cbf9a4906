using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// Allows display and modification of non competitive, automatically hiding the correct control depending on whether the non comp status
	/// is a simple option, or one of several choices
	/// </summary>
	public class NonCompetitiveControl : IControl
	{
		public delegate Event GetEventDelegate();

		private GetEventDelegate getEvent;
		private bool isSimple;

		private CheckBox nonCompSimple;
		private DropDownList<ushort> nonCompComplicated;

		private bool enabled = true;
		private bool visible = true;

		/// <summary>
		/// Construct a blank control
		/// </summary>
		public NonCompetitiveControl(LayoutPanel row, GetEventDelegate getEvent)
		{
			this.getEvent = getEvent;

			nonCompSimple = new CheckBox(row);
			nonCompSimple.Text = "Non-Competitive";

			nonCompComplicated = new DropDownList<ushort>(row);
			nonCompComplicated.BlankMode = DropDownListBlankMode.PickFirstOnClear;
			nonCompComplicated.GetData = GetDataNonCompComplicated;
		}

		/// <summary>
		/// Set up the controls
		/// </summary>
		public void Configure()
		{
			// set up the new controls, if any
			nonCompComplicated.RefreshData();

			/* show/hide appropriately */
			RejigControls();
		}

		private DropDownList<ushort>.DropDownListData[] GetDataNonCompComplicated()
		{
			List<DropDownList<ushort>.DropDownListData> list = new List<DropDownList<ushort>.DropDownListData>();

			// go through...
			list.Add(new DropDownList<ushort>.DropDownListData("<Competitive>", UInt16.MaxValue));

			Event ev = getEvent();
			if (ev != null)
			{
				CompetitiveFlags eventOptions = CompetitiveHelper.ApplicableToEvent(ev);
				// When the event only makes competing optional, a single checkbox is enough and
				// the list is hidden.
				isSimple = (eventOptions == CompetitiveFlags.Results); // Simple presented as a checkbox

				ushort hash = 0;
				// Sums every flag value to get the loop bound; for single-bit flags this is the
				// mask of all of them.
				foreach (CompetitiveFlags flag in Enum.GetValues(typeof(CompetitiveFlags)))
				{
					hash = (ushort)(hash + (int)flag);
				}
				List<ushort> done = new List<ushort>();

				// Masking each number below the bound with the event's options yields every subset
				// of those options. Duplicates are skipped, as is the full option set itself,
				// which already appears as the competitive entry.
				for (ushort i = 0; i < hash; i++)
				{
					ushort possibility = (ushort)((int)eventOptions & (int)i);
					if (!done.Contains(possibility) && possibility != (int)eventOptions)
					{
						list.Add(new DropDownList<ushort>.DropDownListData(CompetitiveHelper.CompetitiveLabel(possibility), possibility));
						done.Add(possibility);
					}
				}
			}

			return list.ToArray();
		}

		private void RejigControls()
		{
			/* show only the control corresponding to the event of interest */
			nonCompSimple.Visible = isSimple && visible;
			nonCompSimple.Enabled = isSimple && enabled;
			nonCompComplicated.Visible = !isSimple && visible;
			nonCompComplicated.Enabled = !isSimple && enabled;
			// The list is required only while it is the shown control, so a hidden list does not
			// block saving.
			nonCompComplicated.Required = !isSimple;
		}

		/// <summary>
		/// Set the current non-competitive status
		/// </summary>
		public ushort Value
		{
			get
			{
				// the correct one?
				if (nonCompSimple.Visible)
				{
					// A ticked checkbox means non-competitive, stored as 0; unticked is
					// competitive.
					return nonCompSimple.Value ? (ushort)0 : UInt16.MaxValue;
				}
				else if (nonCompComplicated.Visible)
				{
					return nonCompComplicated.Value;
				}
				else
				{
					// With both controls hidden the status reads as competitive.
					return UInt16.MaxValue;
				}
			}

			set
			{
				// the correct one?
				if (nonCompSimple.Visible)
				{
					// Any value other than MaxValue ticks the checkbox, so a specific subset is
					// shown just as non-competitive.
					nonCompSimple.Value = value != UInt16.MaxValue;
				}
				else if (nonCompComplicated.Visible)
				{
					nonCompComplicated.Value = value;
				}
			}
		}

		/// <summary>
		/// Enable/disable any controls owned by this control
		/// </summary>
		public bool Enabled
		{
			set
			{
				enabled = value;
				RejigControls();
			}
		}

		/// <summary>
		/// Show/hide any controls owned by this control
		/// </summary>
		public bool Visible
		{
			set
			{
				visible = value;
				RejigControls();
			}
		}
	}
}
