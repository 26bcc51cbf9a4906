/*
 * Colour picker field in which a circle drawn left of the text box shows the current colour and
 * the browse button opens the standard Windows colour dialog. Setting Value repaints the circle
 * and rewrites the text as R, G and B values; clearing sets it to null. Custom colours from the
 * dialog live in one static array, so every instance shares them for the life of the process.
 */
using System.Drawing;
using GaldaVio.Base;
using System.Windows.Forms;
using System.Text;

namespace GaldaVio.WinBase
{
	public class TextBoxBrowseColour : TextBoxBrowse
	{
	    
	    private Panel canvas;
        private Color? value = null;
        
		public TextBoxBrowseColour(LayoutBase layoutBase) : base(layoutBase)
        {
            this.canvas = new Panel();
            this.canvas.Paint += new PaintEventHandler(canvas_Paint);
            AddWinFormsControl(this.canvas);
            FinishedAddingWinFormsControls();
            ClearButtonEnabled = true;
        }
		
        /// <summary>
        /// With no value the circle is painted Transparent.
        /// </summary>
        private void canvas_Paint(object sender, PaintEventArgs e)
        {
            Color colour;
            if (this.value.HasValue)
            {
                colour = this.value.Value;
            }
            else
            {
                colour = Color.Transparent;
            }
            WinApplication.DrawStatusCircle(e.Graphics, new Point(0, 0), this.canvas.Height, colour);
        }

        /// <summary>
        /// Puts a 19-pixel square at the top left and passes the remaining width, less 21 pixels
        /// for the swatch and a 2-pixel gap, to the base layout. For example, bounds at X=10 with
        /// width 200 become X=31 with width 179.
        /// </summary>
        protected override int Resize(Rectangle bounds)
        {
            int canvasSize = 19;
            this.canvas.Size = new Size(canvasSize, canvasSize);
            this.canvas.Location = new Point(bounds.Left, bounds.Top);

            int canvasAddition = canvasSize + 2;
            return base.Resize(new Rectangle(bounds.X + canvasAddition, bounds.Y, bounds.Width - canvasAddition, bounds.Height));
        }

        protected override void StartBrowse()
        {
            using (ColorDialog colourDialog = new ColorDialog())
            {
                colourDialog.AnyColor = true;
                colourDialog.AllowFullOpen = true;
                colourDialog.CustomColors = customColours;
                if (this.value.HasValue)
                {
                    colourDialog.Color = this.value.Value;
                }
                // The value and the stored custom colours change only when the dialog is accepted;
                // cancelling leaves both as they were.
                if (colourDialog.ShowDialog() == DialogResult.OK)
                {
                    this.Value = colourDialog.Color;
                    customColours = colourDialog.CustomColors;
                }
            }
        }

        protected override void DoClear(bool fromClearButton)
        {
            this.Value = null;
        }

        public Color? Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = value;
                this.canvas.Invalidate();
                // For example, a colour with red 255, green 128 and blue 0 shows "R=255, G=128,
                // B=0", while null gives empty text.
                StringBuilder stringValue = new StringBuilder();
                if (this.value.HasValue)
                {
                    stringValue.Append("R=");
                    stringValue.Append(this.value.Value.R.ToString());
                    stringValue.Append(", ");
                    stringValue.Append("G=");
                    stringValue.Append(this.value.Value.G.ToString());
                    stringValue.Append(", ");
                    stringValue.Append("B=");
                    stringValue.Append(this.value.Value.B.ToString());
                }
                SetTextBoxValue(stringValue.ToString(), true);
            }
        }

        /// <summary>
        /// Only checks that a required field has a colour; the text is never parsed back into a
        /// value.
        /// </summary>
        protected internal override bool Validate()
        {
            bool ret = true;
            if (Required && !this.value.HasValue)
            {
                ValidationError = "Please select a value.";
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Starts empty and is replaced after each accepted dialog, so later dialogs offer the same
        /// custom colours.
        /// </summary>
        private static int[] customColours = new int[0];
	}
}
