/*
 * Read-only text field with an optional coloured status circle to its left. SetValue sets the text
 * and colour; when the circle appears or disappears it asks the containing view to re-layout,
 * because Resize makes room for the circle only while a colour is set. When only the colour
 * changes, the circle is just repainted. Enabling has no effect and validation always passes.
 */
using System.Windows.Forms;
using System.Drawing;
using GaldaVio.Base;

namespace GaldaVio.WinBase
{
	public class TextBoxStatus : Control
    {
        private Panel canvas;
        private System.Windows.Forms.TextBox textBoxControl;
        private Color? statusColour = null;
	    
		public TextBoxStatus(LayoutBase layoutBase) : base(layoutBase)
        {
            this.canvas = new Panel();
            this.canvas.Paint += new PaintEventHandler(canvas_Paint);
            AddWinFormsControl(this.canvas);

            this.textBoxControl = new System.Windows.Forms.TextBox();
            this.textBoxControl.BorderStyle = BorderStyle.FixedSingle;
            this.textBoxControl.ReadOnly = true;
            AddWinFormsControl(this.textBoxControl);
            
            FinishedAddingWinFormsControls();
        }

        private void canvas_Paint(object sender, PaintEventArgs e)
        {
            if (this.statusColour.HasValue)
            {
                WinApplication.DrawStatusCircle(e.Graphics, new Point(0, 0), this.canvas.Height, this.statusColour.Value);
            }
        }

        /// <summary>
        /// The height is fixed at 15. With a colour, the 19-pixel circle sits at the left and the
        /// text box is shifted and narrowed by 21 pixels; without one, the canvas shrinks to zero
        /// and the text box takes the full width.
        /// </summary>
        protected override int Resize(Rectangle bounds)
        {
            int canvasAddition = 0;
            if (!this.statusColour.HasValue)
            {
                this.canvas.Size = new Size(0, 0);
            }
            else
            {
                int canvasSize = 19;
                this.canvas.Size = new Size(canvasSize, canvasSize);
                this.canvas.Location = new Point(bounds.Left, bounds.Top);
                canvasAddition = canvasSize + 2;
            }
            
            this.textBoxControl.Size = new Size(bounds.Width - canvasAddition, 15);
            this.textBoxControl.Location = new Point(bounds.Left + canvasAddition, bounds.Top);
            
            return 15;
        }

        protected override void DoClear()
        {
            // Clearing removes the circle as well as the text, which triggers a re-layout if a
            // circle was shown.
            SetValue("", null);
        }
        
        public override bool SetFocus()
        {
            return this.textBoxControl.Focus();
        }
        
        protected override void SetVisible(bool visible)
        {
            this.canvas.Visible = visible;
            this.textBoxControl.Visible = visible;
        }
        
        /// <summary>
        /// Left empty, so the field looks and behaves the same whether enabled or disabled.
        /// </summary>
        protected override void SetEnabled(bool enabled)
        { }
        
        protected internal override bool Validate()
        {
            return true;
        }
        
        public void SetValue(string value, Color? colour)
        {
            this.textBoxControl.Text = value;
            // Covers the no-colour-to-colour and colour-to-no-colour cases. The new colour is
            // stored before ResizeIfNeeded so Resize sees it; equal colours, or none before and
            // after, change only the text.
            if ((!this.statusColour.HasValue && colour.HasValue) || (this.statusColour.HasValue && !colour.HasValue))
            {
                // if the canvas status have changed, need to resize control
                this.statusColour = colour;
                this.LayoutBase.ContainingView.ResizeIfNeeded();
            }
            else if (this.statusColour.HasValue && colour.HasValue && this.statusColour.Value != colour.Value)
            {
                this.statusColour = colour;
                this.canvas.Invalidate();
            }
        }
    }
}
