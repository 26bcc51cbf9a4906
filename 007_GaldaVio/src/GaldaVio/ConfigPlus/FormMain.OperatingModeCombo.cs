/*
 * Rebuilds the operating-mode combo box for a product type and firmware version, and keeps a
 * dictionary that maps each selectable combo index to the OperatingConfiguration it stands for.
 * Each mode is offered only when HardwareConfigurationMatrix allows it for that product and
 * firmware. Separator rows split the modes into groups but get no dictionary entry, so the
 * dictionary keys skip their indexes. Once the list is filled, the entry that matches the
 * requested mode and code number is selected, with the SelectedIndexChanged handler detached while
 * that happens.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using GaldaVio.Communication;
using YAXLib;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.ConfigPlus
{
	public partial class FormMain
	{
		/// <summary>
		/// configToSelect is dereferenced after filling, so it must not be null. Pass a config
		/// whose Mode is OperatingMode.Undefined to fill the list without selecting anything.
		/// </summary>
		private void _fillOperatingModeCombo(ProductType productType, OperatingConfiguration configToSelect, int firmwareVersion)
		{
			// Clearing first makes combo indexes restart at zero, in step with the fresh
			// dictionary built next.
			this.cmbConfigOpMode.Items.Clear();

			_availableOpModes = new Dictionary<int, OperatingConfiguration>();

			if (HardwareConfigurationMatrix.Instance.IsOperatingModeAllowed(productType, OperatingMode.Clear, firmwareVersion))
			{
				// The key is Items.Count taken before the Add, which is the index the label on the
				// next line receives. For example, if Clear and Check are both allowed, Clear gets
				// key 0 and Check gets key 1.
				_availableOpModes.Add(cmbConfigOpMode.Items.Count, new OperatingConfiguration() { Mode = OperatingMode.Clear });
				this.cmbConfigOpMode.Items.Add("CLR - " + Program.Localization.LoadStringResource("FormMain", "msgOpModeClear", "Clear"));
			}

			if (HardwareConfigurationMatrix.Instance.IsOperatingModeAllowed(productType, OperatingMode.Check, firmwareVersion))
			{
				_availableOpModes.Add(cmbConfigOpMode.Items.Count, new OperatingConfiguration() { Mode = OperatingMode.Check });
				this.cmbConfigOpMode.Items.Add("CHK - " + Program.Localization.LoadStringResource("FormMain", "msgOpModeCheck", "Check"));
			}

			if (HardwareConfigurationMatrix.Instance.IsOperatingModeAllowed(productType, OperatingMode.Start, firmwareVersion))
			{
				_availableOpModes.Add(cmbConfigOpMode.Items.Count, new OperatingConfiguration() { Mode = OperatingMode.Start });
				this.cmbConfigOpMode.Items.Add("STA - " + Program.Localization.LoadStringResource("FormMain", "msgOpModeStart", "Start"));
			}

			if (HardwareConfigurationMatrix.Instance.IsOperatingModeAllowed(productType, OperatingMode.Control, firmwareVersion))
			{
				_availableOpModes.Add(cmbConfigOpMode.Items.Count, new OperatingConfiguration() { Mode = OperatingMode.Control });
				this.cmbConfigOpMode.Items.Add("CN - " + Program.Localization.LoadStringResource("FormMain", "msgOpModeControl", "Control"));
			}

			if (HardwareConfigurationMatrix.Instance.IsOperatingModeAllowed(productType, OperatingMode.Finish, firmwareVersion))
			{
				_availableOpModes.Add(cmbConfigOpMode.Items.Count, new OperatingConfiguration() { Mode = OperatingMode.Finish });
				this.cmbConfigOpMode.Items.Add("FIN - " + Program.Localization.LoadStringResource("FormMain", "msgOpModeFinish", "Finish"));
			}

			if (HardwareConfigurationMatrix.Instance.IsOperatingModeAllowed(productType, OperatingMode.Readout, firmwareVersion))
			{
				// The separator is added only when an item already precedes it, so this group
				// never opens the list with a separator. For example, if only Check came before,
				// the separator takes index 1 and Readout is keyed 2.
				if (this.cmbConfigOpMode.Items.Count != 0)
				{
					this.cmbConfigOpMode.Items.Add("-   -   -   -   -   -   -   -");
				}
				_availableOpModes.Add(cmbConfigOpMode.Items.Count, new OperatingConfiguration() { Mode = OperatingMode.Readout });
				this.cmbConfigOpMode.Items.Add("RDO - " + Program.Localization.LoadStringResource("FormMain", "msgOpModeReadout", "Readout"));
			}

			// The Start, Control and Finish beacon modes form one group, so only the first of them
			// is preceded by a separator.
			if (HardwareConfigurationMatrix.Instance.IsOperatingModeAllowed(productType, OperatingMode.BeaconModeHybridStart, firmwareVersion))
			{
				if (this.cmbConfigOpMode.Items.Count != 0)
				{
					this.cmbConfigOpMode.Items.Add("-   -   -   -   -   -   -   -");
				}
				_availableOpModes.Add(cmbConfigOpMode.Items.Count, new OperatingConfiguration() { Mode = OperatingMode.BeaconModeHybridStart });
				this.cmbConfigOpMode.Items.Add("BC STA - " + Program.Localization.LoadStringResource("FormMain", "msgOpModeBeaconStart", "Beacon Start"));
			}

			if (HardwareConfigurationMatrix.Instance.IsOperatingModeAllowed(productType, OperatingMode.BeaconModeHybridControl, firmwareVersion))
			{
				_availableOpModes.Add(cmbConfigOpMode.Items.Count, new OperatingConfiguration() { Mode = OperatingMode.BeaconModeHybridControl });
				this.cmbConfigOpMode.Items.Add("BC CN - " + Program.Localization.LoadStringResource("FormMain", "msgOpModeBeaconControl", "Beacon Control"));
			}

			if (HardwareConfigurationMatrix.Instance.IsOperatingModeAllowed(productType, OperatingMode.BeaconModeHybridFinish, firmwareVersion))
			{
				_availableOpModes.Add(cmbConfigOpMode.Items.Count, new OperatingConfiguration() { Mode = OperatingMode.BeaconModeHybridFinish });
				this.cmbConfigOpMode.Items.Add("BC FIN - " + Program.Localization.LoadStringResource("FormMain", "msgOpModeBeaconFinish", "Beacon Finish"));
			}

			if (HardwareConfigurationMatrix.Instance.IsOperatingModeAllowed(productType, OperatingMode.BeaconModeHybridSlave, firmwareVersion))
			{
				if (this.cmbConfigOpMode.Items.Count != 0)
				{
					this.cmbConfigOpMode.Items.Add("-   -   -   -   -   -   -   -");
				}
				// This entry carries CodeNo 300. The selection step at the end compares CodeNo as
				// well as Mode, so a config to select must carry 300 to match it.
				_availableOpModes.Add(cmbConfigOpMode.Items.Count, new OperatingConfiguration() { Mode = OperatingMode.BeaconModeHybridSlave, CodeNo = 300 });
				this.cmbConfigOpMode.Items.Add("BC SLA - " + Program.Localization.LoadStringResource("FormMain", "msgOpModeBeaconSlave", "Beacon Slave"));
			}

			if (HardwareConfigurationMatrix.Instance.IsOperatingModeAllowed(productType, OperatingMode.StartWithTimeTrigger, firmwareVersion))
			{
				// This separator is added without the item-count check used elsewhere, so it
				// appears even when it would be the first row.
				this.cmbConfigOpMode.Items.Add("-   -   -   -   -   -   -   -");
				_availableOpModes.Add(cmbConfigOpMode.Items.Count, new OperatingConfiguration() { Mode = OperatingMode.StartWithTimeTrigger });
				this.cmbConfigOpMode.Items.Add("STT - " + Program.Localization.LoadStringResource("FormMain", "msgOpModeStartTimeTrigger", "Start with time trigger"));
			}

			if (HardwareConfigurationMatrix.Instance.IsOperatingModeAllowed(productType, OperatingMode.FinishWithTimeTrigger, firmwareVersion))
			{
				_availableOpModes.Add(cmbConfigOpMode.Items.Count, new OperatingConfiguration() { Mode = OperatingMode.FinishWithTimeTrigger });
				this.cmbConfigOpMode.Items.Add("FIT - " + Program.Localization.LoadStringResource("FormMain", "msgOpModeFinishTimeTrigger", "Finish with time trigger"));
			}

			if (HardwareConfigurationMatrix.Instance.IsOperatingModeAllowed(productType, OperatingMode.Printout, firmwareVersion))
			{
				// This separator is also added unconditionally, ahead of the Printout entry.
				this.cmbConfigOpMode.Items.Add("-   -   -   -   -   -   -   -");
				_availableOpModes.Add(cmbConfigOpMode.Items.Count, new OperatingConfiguration() { Mode = OperatingMode.Printout });
				this.cmbConfigOpMode.Items.Add("PRN - " + Program.Localization.LoadStringResource("FormMain", "msgOpModePrinout", "Printout"));
			}


			if (HardwareConfigurationMatrix.Instance.IsOperatingModeAllowed(productType, OperatingMode.Special, firmwareVersion))
			{
				if (this.cmbConfigOpMode.Items.Count != 0)
				{
					this.cmbConfigOpMode.Items.Add("-   -   -   -   -   -   -   -");
				}
				// One allowed Special mode expands into four entries that share the same Mode and
				// differ only by CodeNo (123, 124, 125, 127). CodeNo is therefore the only thing
				// that tells them apart when selecting.
				_availableOpModes.Add(cmbConfigOpMode.Items.Count, new OperatingConfiguration() { Mode = OperatingMode.Special, CodeNo = 123 });
				this.cmbConfigOpMode.Items.Add(Program.Localization.LoadStringResource("FormMain", "msgOpModeSiacBatteryTest", "SIAC battery test"));
				_availableOpModes.Add(cmbConfigOpMode.Items.Count, new OperatingConfiguration() { Mode = OperatingMode.Special, CodeNo = 124 });
				this.cmbConfigOpMode.Items.Add(Program.Localization.LoadStringResource("FormMain", "msgOpModeSiacOn", "SIAC on"));
				_availableOpModes.Add(cmbConfigOpMode.Items.Count, new OperatingConfiguration() { Mode = OperatingMode.Special, CodeNo = 125 });
				this.cmbConfigOpMode.Items.Add(Program.Localization.LoadStringResource("FormMain", "msgOpModeSiacOff", "SIAC off"));
				_availableOpModes.Add(cmbConfigOpMode.Items.Count, new OperatingConfiguration() { Mode = OperatingMode.Special, CodeNo = 127 });
				this.cmbConfigOpMode.Items.Add(Program.Localization.LoadStringResource("FormMain", "msgOpModeSiacRrdo", "SIAC radio readout"));
			}

			if (HardwareConfigurationMatrix.Instance.IsOperatingModeAllowed(productType, OperatingMode.SiacTest, firmwareVersion))
			{
				// Here the separator depends on the product type rather than on whether earlier
				// items exist.
				if (productType == ProductType.SIAC ||
					productType == ProductType.SIAC45 ||
					productType == ProductType.SIAC46)
				{
					this.cmbConfigOpMode.Items.Add("-   -   -   -   -   -   -   -");
				}
				// CodeNo 124 is also used by the Special "SIAC on" entry, but the Mode differs, so
				// the selection match still tells them apart.
				_availableOpModes.Add(cmbConfigOpMode.Items.Count, new OperatingConfiguration() { Mode = OperatingMode.SiacTest, CodeNo = 124 });
				this.cmbConfigOpMode.Items.Add(Program.Localization.LoadStringResource("FormMain", "msgOpModeSiacTest", "SIAC test"));
			}

			if (configToSelect.Mode != OperatingMode.Undefined)
			{
				// Detaching the handler keeps the programmatic SelectedIndex assignment below from
				// running cmbConfigOpMode_SelectedIndexChanged. It is reattached right after.
				cmbConfigOpMode.SelectedIndexChanged -= cmbConfigOpMode_SelectedIndexChanged;
				// Every Mode and CodeNo pair added above is distinct, so at most one entry
				// matches. If none matches, no index is set here. Separator rows are never
				// candidates because they have no dictionary entry.
				foreach (var element in _availableOpModes.Where(item => item.Value.Mode == configToSelect.Mode && item.Value.CodeNo == configToSelect.CodeNo))
				{
					// The dictionary key is the combo index recorded when the item was added, so
					// it can be used as the selected index directly.
					this.cmbConfigOpMode.SelectedIndex = element.Key;
				}
				cmbConfigOpMode.SelectedIndexChanged += cmbConfigOpMode_SelectedIndexChanged;
			}
		}
	}
}
