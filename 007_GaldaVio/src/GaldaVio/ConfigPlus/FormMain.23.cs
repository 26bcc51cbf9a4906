using System.Windows.Forms;

namespace GaldaVio.ConfigPlus
{
    public partial class FormMain : Form
    {
    }
}
