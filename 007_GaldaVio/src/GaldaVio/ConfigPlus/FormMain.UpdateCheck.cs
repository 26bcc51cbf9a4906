/*
 * Menu handler that sets _manualUpdateCheck to true and then starts the update check through
 * _updateCheckProgramInit.
 */
using System;
using System.Resources;
using System.Windows.Forms;
using GaldaVio.Common;
using YAXLib;

namespace GaldaVio.ConfigPlus
{
  public partial class FormMain : Form
  {
    private void mnuNewVersionAvail_Click(object sender, EventArgs e)
    {
      _manualUpdateCheck = true;
      _updateCheckProgramInit();
    }
  }
}
