/*
 * Base for text entry controls: it wraps a WinForms text box plus a label on its right that shows
 * a hint from TypeHelper. Resize places both, gives the hint room only if the box keeps at least
 * 100 pixels, and makes the box multiline whenever GetHeight differs from the default height. A
 * height of zero means fill the given bounds. Subclasses read and write the text through the
 * protected methods, and SetTextBoxValue moves the call to the control's thread when needed.
 * Disabling makes the box read-only with the disabled colour.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GaldaVio.Base;

namespace GaldaVio.WinBase
{
  public abstract class TextBox : Control, IFontSizeSettable
  {
    /// <summary>
    /// Minimum height used when GetHeight returns zero and the bounds are smaller.
    /// </summary>
    private const int MinHeightForZero = 80;
    private const int TypeHelperWidth = 85;

    private System.Windows.Forms.TextBox textBoxControl;
    private System.Windows.Forms.Label typeHelperControl;
    private TextBoxFocusDelegate entryDelegate, exitDelegate;
    private bool fontSizeOverride;
    /// <summary>
    /// Defaults to true; this class only stores it.
    /// </summary>
    private bool _bRequired = true;

    public TextBox(LayoutBase layoutBase)
      : base(layoutBase)
    {
      textBoxControl = new System.Windows.Forms.TextBox();
      textBoxControl.BorderStyle = BorderStyle.FixedSingle;
      textBoxControl.BackColor = GaldaVio.WinBase.WinApplication.BackColourEnabled;
      textBoxControl.ForeColor = GaldaVio.WinBase.WinApplication.ForeColourEnabled;
      textBoxControl.Enter += new EventHandler(this.textBoxControl_Enter);
      textBoxControl.Leave += new EventHandler(this.textBoxControl_Leave);
      this.AddWinFormsControl(textBoxControl);
      this.typeHelperControl = new System.Windows.Forms.Label();
      this.typeHelperControl.Height = 15;
      this.typeHelperControl.Width = TypeHelperWidth;
      this.AddWinFormsControl(this.typeHelperControl);
      this.FinishedAddingWinFormsControls();
    }

    private void textBoxControl_Enter(object sender, EventArgs e)
    {
      if (entryDelegate != null)
        this.entryDelegate(this);
    }

    private void textBoxControl_Leave(object sender, EventArgs e)
    {
      if (exitDelegate != null)
        this.exitDelegate(this);
    }

    public int FontSize
    {
      set
      {
        this.fontSizeOverride = true;
        // From here on DefaultHeight follows the font size.
        this.textBoxControl.Font = new Font(GaldaVio.Base.Fonts.DefaultFontFamily, (float) value);
      }
    }

    protected override int Resize(Rectangle bounds)
    {
      this.textBoxControl.Location = bounds.Location;
      this.textBoxControl.Width = bounds.Width;
      bool showTypeHelper = false;
      // e.g. at 300 pixels wide, 300 - 85 - 2 = 213 >= 100, so the box shrinks to 213 and the hint
      // sits in the right 85 pixels; at 180 wide only 93 would remain, so the hint stays hidden.
      if (!string.IsNullOrEmpty(TypeHelper()) && this.textBoxControl.Width - TypeHelperWidth - 2 >= 100)
      {
        showTypeHelper = true;
        this.textBoxControl.Width = this.textBoxControl.Width - TypeHelperWidth - 2;
      }
      this.typeHelperControl.Top = bounds.Top;
      this.typeHelperControl.Left = bounds.Right - TypeHelperWidth;
      // The label is always positioned, but it gets empty text when there is no room for the hint.
      this.typeHelperControl.Text = showTypeHelper ? TypeHelper() : "";
      int height = this.GetHeight();
      // Any non-default height, zero included, switches the box to multiline with a vertical
      // scroll bar.
      this.textBoxControl.Multiline = height != this.DefaultHeight;
      this.textBoxControl.ScrollBars = this.textBoxControl.Multiline ? ScrollBars.Vertical : ScrollBars.None;
      if (height == 0)
        height = Math.Max(bounds.Height, MinHeightForZero);
      this.textBoxControl.Height = height;
      return height;
    }

    protected int DefaultHeight
    {
      get
      {
        if (!this.fontSizeOverride)
          return 15;
        // Twice the point size, rounded; e.g. a 12 point font gives 24 pixels.
        return (int) Math.Round((double) this.textBoxControl.Font.Size * 2);
      }
    }

    protected virtual int GetHeight()
    {
      return this.DefaultHeight;
    }

    public bool Required
    {
      get
      {
        return _bRequired;
      }
      set
      {
        _bRequired = value;
      }
    }

    protected string GetTextBoxValue()
    {
      return this.textBoxControl.Text;
    }

    protected void SetTextBoxLength(int length)
    {
      this.textBoxControl.MaxLength = length;
    }

    private delegate void SetTextBoxValueDelegate(string value);

    protected void SetTextBoxValue(string value)
    {
      // From another thread the call is re-run synchronously on the control's thread through
      // Invoke.
      if (this.textBoxControl.InvokeRequired)
      {
        this.textBoxControl.Invoke(new SetTextBoxValueDelegate(this.SetTextBoxValue), new object[] { value });
        return;
      }
      this.textBoxControl.Text = value;
    }

    public override bool SetFocus()
    {
      return this.textBoxControl.Focus();
    }

    protected override void SetVisible(bool visible)
    {
      this.textBoxControl.Visible = visible;
      this.typeHelperControl.Visible = visible;
    }

    protected override void SetEnabled(bool enabled)
    {
      // Read-only blocks edits but leaves the text selectable.
      this.textBoxControl.ReadOnly = !enabled;
      this.textBoxControl.BackColor = enabled ? WinApplication.BackColourEnabled : WinApplication.BackColourDisabled;
    }

    public delegate void TextBoxFocusDelegate(TextBox textBox);

    public TextBoxFocusDelegate EntryDelegate
    {
      set
      {
        this.entryDelegate = value;
      }
    }

    public TextBoxFocusDelegate ExitDelegate
    {
      set
      {
        this.exitDelegate = value;
      }
    }

    protected void SetCapsLock(bool value)
    {
      // Upper casing converts letters as they are typed.
      this.textBoxControl.CharacterCasing = value ? CharacterCasing.Upper : CharacterCasing.Normal;
    }

    /// <summary>
    /// Hint text for the label; an empty string hides the hint and leaves the box full width.
    /// </summary>
    protected virtual string TypeHelper()
    {
      return "";
    }
  }
}
