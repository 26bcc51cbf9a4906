/*
 * Builds the screens for adding and editing a telemetry device of an event. The base builds every
 * field, shows or hides the push and collect-from fields according to the selected device type,
 * checks the number against the type, and copies all fields into a device and saves it inside a
 * transaction. The add view reconfigures on each type change and prefills the collect-from date
 * and time from the first device of the event that has one. The modify view fixes the type and,
 * once the device has receipts, also locks the number and collect-from fields.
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
	public abstract class AddModifyTelemetryDeviceViewBase<T>
		: View<SiTiming, SiTimingDatabase, T>
		where T : DataTableCacheGetEvent
	{
		protected DropDownList<TelemetryDevice.DeviceType> deviceType;
		protected CheckBox push;
		protected TextBoxText serialNumber;
		protected TextBoxText description;
		protected TextBoxDate dateFrom;
		protected TextBoxTime timeFrom;
		protected CheckBox disabled;

		public AddModifyTelemetryDeviceViewBase(SiTiming application, View parentView) : base(application, parentView)
		{
		}

		protected override void DelayedBuild()
		{
			deviceType = new DropDownList<TelemetryDevice.DeviceType>(this);
			deviceType.Label = "Device Type";
			// Clearing the list selects its first entry instead of leaving it blank.
			deviceType.BlankMode = DropDownListBlankMode.PickFirstOnClear;
			List<DropDownList<TelemetryDevice.DeviceType>.DropDownListData> datas = new List<DropDownList<TelemetryDevice.DeviceType>.DropDownListData>();
			// The type list is built once in StandardOrder. IncludeDefunctDevices is read here,
			// during the build, so each subclass answers with a constant.
			foreach (TelemetryDevice.DeviceType dt in TelemetryDevice.StandardOrder(IncludeDefunctDevices)) datas.Add(new DropDownList<TelemetryDevice.DeviceType>.DropDownListData(TelemetryDevice.DeviceTypeToString(dt), dt));
			deviceType.Data = datas.ToArray();
			push = new CheckBox(this);
			push.Text = "Receive data by Push?";
			serialNumber = new TextBoxText(this);
			serialNumber.Label = "Number";
			serialNumber.Length = 20;
			description = new TextBoxText(this);
			description.Label = "Description";
			description.Length = 50;
			dateFrom = new TextBoxDate(this);
			dateFrom.Label = "Collect From Date";
			dateFrom.Required = false;
			timeFrom = new TextBoxTime(this);
			timeFrom.Label = "Collect From Time";
			timeFrom.TimeFormat = "HH:MM:SS";
			timeFrom.Required = false;
			disabled = new CheckBox(this);
			disabled.Text = "Disabled?";
		}

		protected void ConfigureDeviceType()
		{
			push.Visible = deviceType.ValueSelected && TelemetryDevice.CanPush(deviceType.Value);
			// The number label follows the selected type; with nothing selected it keeps its
			// previous text.
			if (deviceType.ValueSelected) serialNumber.Label = TelemetryDevice.DeviceSerialNumberName(deviceType.Value);
			// Collect-from date and time are shown and required together, and only for types that
			// need them.
			bool necessary = deviceType.ValueSelected && TelemetryDevice.NeedFromDateTime(deviceType.Value);
			dateFrom.Visible = necessary;
			dateFrom.Required = necessary;
			timeFrom.Visible = necessary;
			timeFrom.Required = necessary;
		}

		abstract protected bool IncludeDefunctDevices { get; }

		protected override bool ExtraValidation()
		{
			bool valid = base.ExtraValidation();
			// The number is checked only when a type is chosen and a number was entered, so an
			// empty number passes here.
			if (deviceType.ValueSelected && !string.IsNullOrEmpty(serialNumber.Value) && !TelemetryDevice.ValidateSerialNumber(deviceType.Value, serialNumber.Value))
			{
				serialNumber.ValidationError = "This is not a valid number for " + TelemetryDevice.DeviceTypeToString(deviceType.Value) + ".";
				valid = false;
			}
			return valid;
		}

		protected void UpdateTelemetryDevice(DataTransaction transaction, TelemetryDevice telemetryDevice)
		{
			telemetryDevice.Type = deviceType.Value;
			// Push is stored only when the type can push, so a hidden but ticked checkbox is
			// ignored.
			telemetryDevice.Push = TelemetryDevice.CanPush(deviceType.Value) && push.Value;
			telemetryDevice.SerialNumber = serialNumber.Value;
			telemetryDevice.Description = description.Value;
			// Visibility decides the stored value: hidden gives null, visible gives date plus time
			// of day, for example a date plus 09:30:00. Both fields are required when visible.
			if (!dateFrom.Visible) telemetryDevice.FromDateTime = null;
			else telemetryDevice.FromDateTime = dateFrom.Value.Value + timeFrom.Value.Value;
			telemetryDevice.Disabled = disabled.Value;
			telemetryDevice.Save(transaction);
		}
	}

	public class AddTelemetryDeviceView : AddModifyTelemetryDeviceViewBase<DataTableCacheGetEvent>, ISaveView
	{
		public AddTelemetryDeviceView(SiTiming application, View parentView) : base(application, parentView)
		{
		}

		protected override void DelayedBuild()
		{
			base.DelayedBuild();
			// Only the add view reacts to type changes, since the modify view disables the type.
			deviceType.ChangeDelegate = ChangeDeviceType;
		}

		protected override bool IncludeDefunctDevices
		{
			get
			{
				return false;
			}
		}

		public override string GetName()
		{
			return "Add Telemetry Device";
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			ConfigureDeviceType();
		}

		void ChangeDeviceType()
		{
			ConfigureDeviceType();
			// Prefills only for types needing a start time and only when both fields are empty, so
			// the user's input is not overwritten; it takes the first device of the event with a
			// FromDateTime.
			if (deviceType.ValueSelected && TelemetryDevice.NeedFromDateTime(deviceType.Value) && !dateFrom.Value.HasValue && !timeFrom.Value.HasValue)
			{
				foreach (TelemetryDevice telemetryDevice in TelemetryDevice.GetForEvent(DataTableCacheGet.Event))
				{
					if (telemetryDevice.FromDateTime != null)
					{
						dateFrom.Value = new Date(telemetryDevice.FromDateTime.Value);
						timeFrom.Value = telemetryDevice.FromDateTime.Value.TimeOfDay;
						break;
					}
				}
			}
		}

		public void Save()
		{
			RunTransactionShowErrorOrClose(
				delegate(DataTransaction transaction)
				{
					// A new device is created for the current event and filled by the shared
					// update.
					UpdateTelemetryDevice(transaction, new TelemetryDevice(DataTableCacheGet.Event));
				}
			);
		}
	}

	public class ModifyTelemetryDeviceView : AddModifyTelemetryDeviceViewBase<DataTableCacheGetTelemetryDevice>, ISaveView
	{
		public ModifyTelemetryDeviceView(SiTiming application, View parentView) : base(application, parentView)
		{
		}

		protected override void DelayedBuild()
		{
			base.DelayedBuild();
			// An existing device keeps its type; IncludeDefunctDevices is true here so stored
			// defunct types can still be shown.
			deviceType.Enabled = false;
		}

		protected override bool IncludeDefunctDevices
		{
			get
			{
				return true;
			}
		}

		public override string GetName()
		{
			return "Modify Telemetry Device";
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			TelemetryDevice telemetryDevice = DataTableCacheGet.TelemetryDevice();
			deviceType.Value = telemetryDevice.Type;
			// Configured right after the type is set, so field visibility and the number label
			// match the device before the other values are filled.
			ConfigureDeviceType();
			push.Value = telemetryDevice.Push;
			serialNumber.Value = telemetryDevice.SerialNumber;
			description.Value = telemetryDevice.Description;
			if (telemetryDevice.FromDateTime != null)
			{
				dateFrom.Value = new Date(telemetryDevice.FromDateTime.Value);
				timeFrom.Value = telemetryDevice.FromDateTime.Value.TimeOfDay;
			}
			disabled.Value = telemetryDevice.Disabled;
			// Once any receipt exists, the number and collect-from fields are locked while the
			// rest stay editable.
			bool gotReceipts = TelemetryReceipt.GotAnyReceipts(telemetryDevice);
			serialNumber.Enabled = !gotReceipts;
			dateFrom.Enabled = !gotReceipts;
			timeFrom.Enabled = !gotReceipts;
		}

		public void Save()
		{
			RunTransactionShowErrorOrClose(
				delegate(DataTransaction transaction)
				{
					// Writes back into the same cached device rather than creating a new one.
					UpdateTelemetryDevice(transaction, DataTableCacheGet.TelemetryDevice());
				}
			);
		}
	}
}
