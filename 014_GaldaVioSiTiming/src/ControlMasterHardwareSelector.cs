using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// Wraps a drop-down of the event's control masters and decides whether it is shown and
	/// required by how many there are.
	/// </summary>
	public class ControlMasterHardwareSelector
	{
		private DropDownList<ControlMaster> dropDownList;
		private bool shouldBeVisible = true;

		public ControlMasterHardwareSelector(LayoutBase layoutBase)
		{
			dropDownList = new DropDownList<ControlMaster>(layoutBase);
		}

		public string Label { set { dropDownList.Label = value; } }

		public SerialPortConnectionControl ToConnectionControl()
		{
			return new SerialPortConnectionControl(dropDownList, SerialPortConnectionControlEnabledType.DisableOnConnect, ShouldBeVisible);
		}

		public void Configure(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view, StationMode[] modes,
			bool? stopControl = null, bool allowBlankIfNoMasters = false, bool stillShowIfOnlyOneMaster = false)
		{
			// only bother to remember the previous value, if it was from this event
			Event evt = view.DataTableCacheGet.Event;
			ControlMaster previouslySelected = null;
			// A selection from another event is never carried over, even if an equal-looking
			// master is listed.
			if ((dropDownList.Value != null) && (dropDownList.Value.Event == evt))
				previouslySelected = dropDownList.Value;

			dropDownList.BlankMode = allowBlankIfNoMasters ? DropDownListBlankMode.PickFirstOnClear : DropDownListBlankMode.PickFirstOnClear;

			bool previousValueStillPresent = false;
			List<DropDownList<ControlMaster>.DropDownListData> data = new List<DropDownList<ControlMaster>.DropDownListData>();
			ControlMasterSet cms = new ControlMasterSet(evt, modes, stopControl);
			foreach (ControlMaster controlMaster in cms.ControlMasters)
			{
				data.Add(new DropDownList<ControlMaster>.DropDownListData(controlMaster.RecordRepresentation, controlMaster));
				if ((previouslySelected != null) && (controlMaster == previouslySelected))
					previousValueStillPresent = true;
			}
			dropDownList.Data = data.ToArray();

			// With no masters the list is hidden and optional only if blanks are allowed;
			// otherwise it stays visible and required, so the missing choice is flagged.
			if (data.Count == 0)
			{
				// none available set and make it not required if allowed to not supply and blank works
				dropDownList.Value = null;
				if (allowBlankIfNoMasters)
				{
					shouldBeVisible = false;
					dropDownList.Required = false;
				}
				else
				{
					shouldBeVisible = true;
					dropDownList.Required = true;
				}
			}
			else if (data.Count == 1)
			{
				// With one master it is chosen automatically when the list is hidden. When it is
				// shown, it is only chosen if it was already the selection.
				shouldBeVisible = stillShowIfOnlyOneMaster;
				if ((previousValueStillPresent) || (!stillShowIfOnlyOneMaster))
				{
					// select the only entry unless it is always shown and the previous one has gone
					dropDownList.Value = data[0].Data;
				}
				dropDownList.Required = true;
			}
			else
			{
				shouldBeVisible = true;
				// preserve previous if there and was not last chance one with a key of null
				if (previousValueStillPresent)
					dropDownList.Value = previouslySelected;
				else
					dropDownList.Value = null;
				dropDownList.Required = true;
			}

			// Now make it visible or not, now we know whether it ought to be - it can also be affected by serial settings
			// which are changed by ones of these views which call this so their relevance sort of propogates in.
			dropDownList.Visible = shouldBeVisible;

			// This only warns the user; the list is still filled and the choice is kept.
			if (cms.NeedNoCodeError)
				view.Application.ShowError("There is at least one Control Masters listed which has no code. It is not recommended to continue as this " +
					"could cause data to be associated with the incorrect Control Master.");
		}

		public bool ShouldBeVisible()
		{
			return shouldBeVisible;
		}

		public ControlMaster Value { get { return dropDownList.Value; } }

		// allow change event on the drop down list to be replaced, what is there will still work based on the hardware
		public TextBoxBrowse.ChangeValueDelegate ChangeControlMaster { set { dropDownList.ChangeDelegate = value; } }

		/// <summary>
		/// Built fresh from the drop-down data on each read, in list order.
		/// </summary>
		public ControlMaster[] Data
		{
			get
			{
				List<ControlMaster> CMs = new List<ControlMaster>();
				foreach (var d in dropDownList.Data)
					CMs.Add(d.Data);
				return CMs.ToArray();
			}
		}
	}
}
