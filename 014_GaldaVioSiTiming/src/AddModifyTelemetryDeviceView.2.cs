/*
 * A form for adding or modifying one telemetry device of the current event. Controls are created
 * in DelayedBuild. When modifying, OpenViewShowData copies the cached device into them and locks
 * type and number once the device has receipts. ConfigureDeviceType runs on open and on every type
 * change to show the push option and the start date and time per type. For a new device it also
 * pre-fills an empty start from the event's other devices. ExtraValidation checks the number
 * against the type, and SaveView writes all fields to a new or the cached device inside the
 * caller's transaction.
 */
using System;
using System.Collections.Generic;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.Constants;

namespace GaldaVio.SiTiming
{
	public class AddModifyTelemetryDeviceView : View<SiTiming>, ISaveView
	{
		private readonly bool isModify;

		private DropDownList<TelemetryDevice.DeviceType> deviceType;
		private CheckBox push;
		private TextBoxText serialNumber;
		private TextBoxText description;
		private TextBoxDate dateFrom;
		private TextBoxTime timeFrom;
		private CheckBox disabled;

		public AddModifyTelemetryDeviceView(SiTiming application, View parentView, bool isModify) :
			base(application, parentView, false)
		{
			this.isModify = isModify;
		}

		protected override void DelayedBuild()
		{
			deviceType = new DropDownList<TelemetryDevice.DeviceType>(this);
			deviceType.Label = "Device Type";
			deviceType.ChangeDelegate = ChangeDeviceType;
			// With a blank option nothing is selected until the user picks a type, which is why
			// the code below checks ValueSelected before reading Value.
			deviceType.BlankMode = DropDownListBlankMode.AddBlankOption;

			List<DropDownList<TelemetryDevice.DeviceType>.DropDownListData> df = new List<DropDownList<TelemetryDevice.DeviceType>.DropDownListData>();
			foreach(TelemetryDevice.DeviceType option in TelemetryDevice.StandardOrder(true)) df.Add(new DropDownList<TelemetryDevice.DeviceType>.DropDownListData(TelemetryDevice.DeviceTypeToString(option), option));
			deviceType.Data = df.ToArray();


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

		public override string GetName()
		{
			if(!isModify) return "Add Telemetry Device";
			return "Modify Telemetry Device";
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			if(!isModify)
			{
				ConfigureDeviceType();
			}
			else
			{
				TelemetryDevice telemetryDevice = DataTableCacheGet<TelemetryDevice>();

				deviceType.Value = telemetryDevice.Type;
				// The stored type is set before ConfigureDeviceType so the push option, number
				// label and date fields match it before their values are filled in.
				ConfigureDeviceType();
				push.Value = telemetryDevice.Push;
				serialNumber.Value = telemetryDevice.SerialNumber;
				description.Value = telemetryDevice.Description;
				// A device without a start keeps both date and time empty.
				if(telemetryDevice.FromDateTime.HasValue)
				{
					dateFrom.Value = new Constants.Date(telemetryDevice.FromDateTime.Value);
					timeFrom.Value = telemetryDevice.FromDateTime.Value.TimeOfDay;
				}
				disabled.Value = telemetryDevice.Disabled;

                bool anyReceipts = TelemetryReceipt.GotAnyReceipts(telemetryDevice);

				// Once receipts exist for the device, its type and number can no longer be edited.
				deviceType.Enabled = !anyReceipts;
				serialNumber.Enabled = !anyReceipts;
			}
		}

		private void ChangeDeviceType()
		{
			ConfigureDeviceType();
		}

		private void ConfigureDeviceType()
		{
			push.Visible = deviceType.ValueSelected && TelemetryDevice.CanPush(deviceType.Value);
			
			// With no type selected the label is left as it was, not reset.
			if(deviceType.ValueSelected) serialNumber.Label = TelemetryDevice.DeviceSerialNumberName(deviceType.Value);

			bool needFromDateTime = deviceType.ValueSelected && TelemetryDevice.NeedFromDateTime(deviceType.Value);

			dateFrom.Visible = needFromDateTime;
			dateFrom.Required = needFromDateTime;

			timeFrom.Visible = needFromDateTime;
			timeFrom.Required = needFromDateTime;

			//If no value for date/time, and it's not modify, find first valid yet for event
			if(needFromDateTime && !isModify && !dateFrom.Value.HasValue && !timeFrom.Value.HasValue)
			{
				//Find first
                TelemetryDevice[] telemetryDevices = TelemetryDevice.GetForEvent(DataTableCacheGet<global::GaldaVio.SiTimingBase.Event>());
				// Takes the start of the first device, in the order GetForEvent returns them, that
				// has one set. If none has a start, both fields stay empty.
				foreach(TelemetryDevice telemetryDevice in telemetryDevices)
				{
					if(telemetryDevice.FromDateTime.HasValue)
					{
						dateFrom.Value = new Constants.Date(telemetryDevice.FromDateTime.Value);
						timeFrom.Value = telemetryDevice.FromDateTime.Value.TimeOfDay;

						break;
					}
				}
			}
		}

		protected override bool ExtraValidation()
		{
			bool ok = base.ExtraValidation();

			// An empty number or an unselected type skips the format check entirely.
			if(deviceType.ValueSelected && !String.IsNullOrEmpty(serialNumber.Value))
			{
				if(!TelemetryDevice.ValidateSerialNumber(deviceType.Value, serialNumber.Value))
				{
					serialNumber.ValidationError = "This is not a valid number for " + deviceType.Value + ".";
					
					ok = false;
				}
			}
			
			return ok;
		}

		public void SaveView(DataTransaction transaction)
		{
			TelemetryDevice telemetryDevice = isModify
				? DataTableCacheGet<TelemetryDevice>()
				: new TelemetryDevice(DataTableCacheGet<global::GaldaVio.SiTimingBase.Event>());

			telemetryDevice.Type = deviceType.Value;
			// Push is stored as false for types that cannot push, even if the box was ticked
			// before the type changed and hid it.
			telemetryDevice.Push = TelemetryDevice.CanPush(deviceType.Value) && push.Value;
			telemetryDevice.SerialNumber = serialNumber.Value;
			telemetryDevice.Description = description.Value;
			// The date and time are added into one value only when the date field is visible.
			// Visible also means required, so validation has already ensured both are filled.
			telemetryDevice.FromDateTime = dateFrom.Visible
				? dateFrom.Value.Value + timeFrom.Value.Value
				: (DateTime?)null;
			telemetryDevice.Disabled = disabled.Value;
			
			telemetryDevice.Save(transaction);
		}

	}
}
