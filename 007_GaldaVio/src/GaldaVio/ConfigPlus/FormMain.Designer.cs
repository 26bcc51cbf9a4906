namespace GaldaVio.ConfigPlus
{
    partial class FormMain : System.Windows.Forms.Form
    {
    }
}
