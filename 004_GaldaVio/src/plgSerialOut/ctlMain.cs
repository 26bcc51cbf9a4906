using System.Drawing;
using System.Windows.Forms;

namespace plgSerialOut
{
    /// <summary>
    /// Main user interface of the plug-in (IPlugin_v20.MainInterface): what the plug-in does.
    /// </summary>
    public class ctlMain : UserControl
    {
        public ctlMain()
        {
            Name = "ctlMain";
            Size = new Size(300, 60);
            Controls.Add(new Label
            {
                Name = "lblDescription",
                Dock = DockStyle.Fill,
                Text = "Sends every punch of a card read-out and every online punch as a trigger punch record (command 211) on a serial port."
            });
        }
    }
}
