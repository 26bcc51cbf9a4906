/*
 * An optional XML value edited as text, checked by deserialising it to T against a schema. A check
 * box switches the value on. While it is checked, a multi-line text box appears below it, with a
 * button that hands the schema to the application to save. While it is unchecked, Value reads as
 * null. Toggling the box, changing visibility and assigning Value all go through Configure.
 * Configure shows or hides the text box and button and asks the containing view to re-layout.
 * Resize then returns a height that includes them only while checked.
 */
using GaldaVio.Base;
using System.Drawing;
using System.Windows.Forms;

namespace GaldaVio.WinBase
{
    public abstract class XmlEditor : Control
    {
        /// <summary>
        /// This is both the text box height and the fixed part of the height Resize adds while
        /// checked.
        /// </summary>
        public const int XmlStandardHeight = 250;

        public XmlEditor(LayoutBase layoutBase)
            : base(layoutBase)
        {
        }
    }

    public class XmlEditor<T> : XmlEditor
    {
        private string schema;
        private System.Windows.Forms.CheckBox checkBoxControl;
        private System.Windows.Forms.TextBox textBoxControl;
        private SiButtonAutoSize writeSchemaButton;

        public XmlEditor(LayoutBase layoutBase, string schema)
            : base(layoutBase)
        {
            this.schema = schema;

            this.checkBoxControl = new System.Windows.Forms.CheckBox();
            this.checkBoxControl.Height = 20;
            this.checkBoxControl.CheckedChanged += new System.EventHandler(this.checkBoxControl_CheckedChanged);
            this.AddWinFormsControl(this.checkBoxControl);

            this.textBoxControl = new System.Windows.Forms.TextBox();
            this.textBoxControl.BorderStyle = BorderStyle.FixedSingle;
            this.textBoxControl.BackColor = WinApplication.BackColourEnabled;
            this.textBoxControl.ForeColor = WinApplication.ForeColourEnabled;
            this.textBoxControl.Height = XmlStandardHeight;
            // Raises the TextBox default limit of 32767 characters so long documents are not cut
            // off.
            this.textBoxControl.MaxLength = int.MaxValue;
            this.textBoxControl.Multiline = true;
            this.textBoxControl.ScrollBars = ScrollBars.Vertical;
            this.AddWinFormsControl(this.textBoxControl);

            this.writeSchemaButton = new SiButtonAutoSize();
            this.writeSchemaButton.SetImageAndColour("Write.gif");
            this.writeSchemaButton.Text = "Schema";
            this.writeSchemaButton.Click += new System.EventHandler(this.writeSchemaButton_Click);
            this.AddWinFormsControl(this.writeSchemaButton);

            // Called once, after all three controls have been added.
            this.FinishedAddingWinFormsControls();
        }

        private void checkBoxControl_CheckedChanged(object sender, System.EventArgs e)
        {
            this.Configure();
        }

        private void writeSchemaButton_Click(object sender, System.EventArgs e)
        {
            // The same schema string given to Validate is passed here.
            this.LayoutBase.ContainingView.Application.SaveEmbeddedResourceAs(this.schema, "Schema written.");
        }

        protected override void SetVisible(bool visible)
        {
            // Only the check box follows visibility directly. The text box and button follow
            // through Configure, which combines this.Visible with Checked.
            this.checkBoxControl.Visible = visible;

            this.Configure();
        }

        protected internal override bool Validate()
        {
            bool ok = true;

            // Null or empty text, whether from an unchecked box or an empty checked one, passes
            // without deserialising.
            if (!string.IsNullOrEmpty(this.Value))
            {
                var deserialise = XmlSerialisationHelper.DeserialiseWithErrors<T>(this.Value, this.schema);

                if (deserialise.Errors.Length > 0)
                {
                    // With errors "a" and "b" the message becomes "Invalid XML:", a blank line,
                    // then "a" and "b" on separate lines.
                    this.ValidationError = "Invalid XML:\r\n\r\n" + string.Join("\r\n", deserialise.Errors);
                    ok = false;
                }
            }

            return ok;
        }

        /// <summary>
        /// The text box and button are placed even while hidden, but the returned height counts
        /// them only when checked. With the 20-pixel check box, a margin of 5 and a 23-pixel
        /// button, checked gives 20+5+250+5+23 = 303. Unchecked gives 20.
        /// </summary>
        protected override int Resize(System.Drawing.Rectangle bounds)
        {
            this.checkBoxControl.Location = bounds.Location;
            this.checkBoxControl.Width = bounds.Width;

            this.textBoxControl.Left = bounds.Left;
            this.textBoxControl.Top = this.checkBoxControl.Bottom + YControlMargin;
            this.textBoxControl.Width = bounds.Width;

            this.writeSchemaButton.Left = bounds.Left;
            this.writeSchemaButton.Top = this.textBoxControl.Bottom + YControlMargin;
            
            int height = this.checkBoxControl.Height;
            if (this.checkBoxControl.Checked)
            {
                height += YControlMargin + XmlStandardHeight + YControlMargin + this.writeSchemaButton.Height;
            }

            return height;
        }

        private void Configure()
        {
            bool visible = this.Visible && this.checkBoxControl.Checked;
            // The button's current visibility serves as the record of the last state, so controls
            // change and the view re-lays out only on an actual change.
            if (this.writeSchemaButton.Visible != visible)
            {
                //We move this here, so that Change doesn't blow up
                this.textBoxControl.Visible = visible;
                this.writeSchemaButton.Visible = visible;

                this.LayoutBase.ContainingView.ResizeIfNeeded();
            }
        }

        protected override void DoClear()
        {
            // Goes through the Value setter, which unchecks the box and hides the text box and
            // button.
            this.Value = null;
        }

        public string Value
        {
            get
            {
                if(this.checkBoxControl.Checked)  
                {
                    return this.textBoxControl.Text;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Changing Checked raises CheckedChanged, which already runs Configure. The
                // Configure call below then covers an unchanged check state.
                this.checkBoxControl.Checked = !string.IsNullOrEmpty(value);
                this.textBoxControl.Text = XML.Format(value);
                this.Configure();
            }
        }

        public override bool SetFocus()
        {
            // Focus goes to the check box, the one part that is shown whether or not the value is
            // on.
            return this.checkBoxControl.Focus();
        }

        protected override void SetEnabled(bool enabled)
        {
            this.checkBoxControl.Enabled = enabled;
            // The text box is made read-only rather than disabled, and its back colour is switched
            // to show the state.
            this.textBoxControl.ReadOnly = !enabled;
            this.textBoxControl.BackColor = enabled ? WinApplication.BackColourEnabled : WinApplication.BackColourDisabled;
        }

        public string Text
        {
            set
            {
                // Each ampersand is doubled so WinForms shows it literally instead of treating it
                // as a mnemonic marker.
                this.checkBoxControl.Text = value.Replace("&", "&&");
            }
        }
    }
}
