/*
 * Provides a port picker that reloads its list of ports every time it drops down. The constructor
 * flag chooses between all ports and serial ports only. After each reload it restores the earlier
 * selection if an equal port is still listed.
 */
using System.Collections.Generic;

namespace GaldaVio.WinBase
{
    public class ComPortDropDownList : DropDownList<COMPort>
    {
        private bool includeHID;

        public ComPortDropDownList(LayoutBase layoutBase, bool includeHID) : base(layoutBase)
        {
            this.includeHID = includeHID;
            Label = "Port";
            BlankMode = DropDownListBlankMode.ClearButNoBlankOption;
        }

        protected override void OnDropDown()
        {
            RefreshComPorts();
        }

        public void RefreshComPorts()
        {
            COMPort selectedItem = Value;
            COMPort[] data;
            if (includeHID)
                data = COMPort.GetPortsAll(LayoutBase.ContainingView.Application);
            else
                data = COMPortSerial.GetPortsSerial(LayoutBase.ContainingView.Application);
            SetDataDirect(data);
            // Setting new data resets the selection. The earlier port is put back only if it is
            // still listed. Otherwise the list keeps whatever the reset picked.
            if (selectedItem != null && new List<COMPort>(data).Contains(selectedItem))
                Value = selectedItem;
        }
    }
}
