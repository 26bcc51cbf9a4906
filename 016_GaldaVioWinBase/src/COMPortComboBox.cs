/*
 * Fills a port list from the application each time the drop-down opens. The includeHID flag
 * chooses between all ports and serial ports only. A previous choice is kept when the same port is
 * still listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace GaldaVio.WinBase {
    public class COMPortComboBox : ComboBox<COMPort> {

        private bool includeHID;

        public COMPortComboBox(LayoutBase layoutBase, bool includeHID)
            : base(layoutBase) {

            this.includeHID = includeHID;

            this.Label = "Port";

            this.BlankMode = ComboBoxBlankMode.ClearButNoBlankOption;
        }

        protected override void OnDropDown() {
            this.RefreshComPorts();
        }

        public void RefreshComPorts() {
            // The selection is read before reloading because SetDataDirect clears it. It is
            // restored only if List.Contains finds an equal port.
            var current = this.Value;

            var portList = includeHID ? COMPort.GetPortsAll(LayoutBase.ContainingView.Application) : COMPortSerial.GetPortsSerial(LayoutBase.ContainingView.Application);

            this.SetDataDirect(portList);

            if (current != null) {
                var list = new List<COMPort>(portList);
                if (list.Contains(current)) {
                    this.Value = current;
                }
            }
        }

    }
}
