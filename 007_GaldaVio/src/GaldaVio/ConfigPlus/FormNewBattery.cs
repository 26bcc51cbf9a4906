/*
 * Runs a borderless dialog where the caller's battery capacity, consumed charge, battery date and
 * device-time sync choice are edited, then handed back. The caller sets NewBatteryParameters
 * before showing the form, Load fills the controls from it, and OK replaces it with a new object
 * built from the controls. Cancel sets it to null. The usage slider and the usage number box
 * mirror each other.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GaldaVio.Common;
using GaldaVio.Communication;
using GaldaVio.Localization;

namespace GaldaVio.ConfigPlus
{
	public partial class FormNewBattery : Form
	{
		public NewBatteryParameters NewBatteryParameters;
		private DateTime _oldBatteryDate = DateTime.Now;

		public FormNewBattery()
		{
			InitializeComponent();
		}
		
		
		//----------------------------------------------------------------
		//--- Form events ------------------------------------------------
		//----------------------------------------------------------------
		
		private void FormNewBattery_Load(object sender, EventArgs e)
		{
			// Subscribed on load and removed in FormClosing, so a closed dialog no longer gets
			// language events.
			Program.UiLanguageChanged += _uiLanguageChanged;
			_uiLanguageChanged(this, new EventArgs());

			// With no input the designer defaults stay, such as a capacity of 2000.
			if (NewBatteryParameters == null)
				return;

			// Set battery capacity
			if (NewBatteryParameters.BatteryCapacity >= (double)udCapacity.Minimum && NewBatteryParameters.BatteryCapacity <= (double)udCapacity.Maximum)
				udCapacity.Value = (decimal)NewBatteryParameters.BatteryCapacity;

			// Set battery usage - only if the device supports it
			double usage = 0;
			// Percent of capacity, e.g. 500 of 2000 mAh gives 25.0; usage feeds only
			// lblCurrentUsage, which shows "(invalid)" above 200.
			if (NewBatteryParameters.BatteryCapacityConsumed > 0)
				usage = NewBatteryParameters.BatteryCapacityConsumed * 100 / NewBatteryParameters.BatteryCapacity;
			// A negative consumed value disables both usage controls, and OK then writes -1 back.
			if (NewBatteryParameters.BatteryCapacityConsumed < 0)
			{
				trackUsage.Enabled = false;
				udUsage.Enabled = false;
			}

			// Set battery date
			_oldBatteryDate = NewBatteryParameters.BatteryDate;
			txtOldDate.Text = Program.GetShortDateString(_oldBatteryDate, false, "(invalid)");

			// Set "Sync device time" checkbox
			chkUpdateDeviceTime.Checked = NewBatteryParameters.SyncDeviceTime;
			
			
			lblCurrentUsage.Text = Program.Localization.LoadStringResource("FormMain", "msgCurrentUsage", "Current usage") + ": " +
				(usage <= 200 ? $"{usage:##0.0}" : $"({Program.Localization.LoadStringResource("FormMain", "msgInvalid", "invalid")})") + " %";

			// The handler ignores its arguments, so nulls are enough to colour the checked radio
			// button.
			rdoKeepDate_CheckedChanged(null, null); // Trigger GUI update
		}
		
		private void _uiLanguageChanged(object sender, EventArgs e)
		{
			Localization.Localization.GetLocalizationToControl(Program.Localization, this);
		}
		
		private void btnCancel_Click(object sender, EventArgs e)
		{
			NewBatteryParameters = null;
			DialogResult = DialogResult.Cancel;
			Close();
		}
		
		private void btnOk_Click(object sender, EventArgs e)
		{
			// Consumed charge is rebuilt from the percentage, e.g. 25 % of 2000 mAh gives 500.
			NewBatteryParameters = new NewBatteryParameters
			{
				BatteryCapacity = (double)udCapacity.Value,
				BatteryCapacityConsumed = trackUsage.Enabled ? (double)udUsage.Value / 100.0 * (double)udCapacity.Value : -1,
				BatteryDate = rdoNewDate.Checked ? dtNewDate.Value : _oldBatteryDate,
				HasBattery = true,
				SyncDeviceTime = chkUpdateDeviceTime.Checked
			};
			
			DialogResult = DialogResult.OK;
			Close();
		}
		
		private void trackUsage_Scroll(object sender, EventArgs e)
		{
			// Detached so that setting the box does not write back into the slider during the
			// scroll.
			udUsage.ValueChanged -= udUsage_ValueChanged;
			udUsage.Value = trackUsage.Value;
			udUsage.ValueChanged += udUsage_ValueChanged;
		}
		
		private void udUsage_ValueChanged(object sender, EventArgs e)
		{
			// The box allows up to 200 but the slider stops at 100, so larger values pin it at
			// 100.
			trackUsage.Value = udUsage.Value > 100 ? 100 : (int)udUsage.Value;
		}
		
		private void chkUpdateDeviceTime_CheckedChanged(object sender, EventArgs e)
		{
			chkUpdateDeviceTime.BackColor = chkUpdateDeviceTime.Checked ? Colors.HighlightGreenLight : SystemColors.Window;
		}
		
		private void rdoKeepDate_CheckedChanged(object sender, EventArgs e)
		{
			rdoKeepDate.BackColor = rdoKeepDate.Checked ? Colors.HighlightGreenLight : SystemColors.Window;
			rdoNewDate.BackColor = rdoNewDate.Checked ? Colors.HighlightGreenLight : SystemColors.Window;
		}
		
		private void FormNewBattery_FormClosing(object sender, FormClosingEventArgs e)
		{
			Program.UiLanguageChanged -= _uiLanguageChanged;
		}
	}
}
