/*
 * Shows one line of text with an optional status circle to its left, within the layout system. A
 * Panel canvas paints the circle and a WinForms Label holds the text; Resize places them side by
 * side and reports the label's height. Changing the text or adding or removing the status colour
 * can change the label's size, so those setters ask the containing view to re-layout, while a
 * colour-only change just repaints the canvas. Text set from another thread is passed to the
 * label's UI thread.
 */
using System;

using Drawing = System.Drawing;
using Windows = System.Windows.Forms;
using Threading = System.Threading;

using GaldaVio.Base;

namespace GaldaVio.WinBase
{
    public class Label : Control, IFontSizeSettable
    {
        /// <summary>
        /// Square panel for the status circle; it is sized to zero when there is no status colour.
        /// </summary>
        private Windows.Panel canvas;
        private Windows.Label _objLabelControl;
        private Drawing.Color? statusColour = null;

        public Label(LayoutBase layoutBase) : base(layoutBase)
        {
            canvas = new Windows.Panel();
            canvas.Paint += canvas_Paint;

            AddWinFormsControl(canvas);

            _objLabelControl = new Windows.Label();
            _objLabelControl.AutoSize = false;
            // Fixed size with an ellipsis, so long text is cut to the width Resize gives.
            _objLabelControl.AutoEllipsis = true;

            AddWinFormsControl(_objLabelControl);

            FinishedAddingWinFormsControls();
        }

        /// <summary>
        /// The circle's diameter equals the canvas height and it is drawn from the top-left corner.
        /// </summary>
        void canvas_Paint(object sender, Windows.PaintEventArgs e)
        {
            if (statusColour.HasValue)
            {
                WinApplication.DrawStatusCircle(e.Graphics, new Drawing.Point(0, 0), canvas.Height, statusColour.Value);
            }
        }

        /// <summary>
        /// A label takes no input, so validation always passes.
        /// </summary>
        protected internal override bool Validate()
        {
            // doesn't have to do anything
            return true;
        }

        protected override void DoClear()
        {
            // no action required for this object type
        }

        /// <summary>
        /// Lays out within bounds and returns the height used. With a status colour, the canvas is
        /// a square of PreferredHeight + 4 and the label moves right by that plus 2. For example,
        /// PreferredHeight 15 gives a 19 px square and a label starting 21 px in, with width
        /// bounds.Width - 21.
        /// </summary>
        protected override int Resize(Drawing.Rectangle bounds)
        {
            int statusCanvasWidth = 0;

            if (statusColour.HasValue == false)
            {
                canvas.Size = new Drawing.Size(0, 0);
            }
            else
            {
                // two pixels for padding
                int cellSize = _objLabelControl.PreferredHeight + 4;

                canvas.Size = new Drawing.Size(cellSize, cellSize);
                canvas.Location = new Drawing.Point(bounds.Left, bounds.Top);

                statusCanvasWidth = cellSize + 2;
            }

            Drawing.Point point = new Drawing.Point(bounds.Left + statusCanvasWidth, bounds.Top);
            
            _objLabelControl.Location = point;
            _objLabelControl.Width = bounds.Width - statusCanvasWidth;
            _objLabelControl.Height = _objLabelControl.PreferredHeight;
            return _objLabelControl.Height;
        }

        public string Text
        {
            set
            {
                this.SetText(value);
            }

            get
            {
                return _objLabelControl.Text;
            }
        }

        private delegate void SetLabelValueDelegate(string value);

        /// <summary>
        /// Re-invokes itself on the label's UI thread when called from another thread, then doubles
        /// ampersands so WinForms does not treat them as mnemonic markers. The view is asked to
        /// re-layout only when the text actually changes and the label's height no longer matches
        /// its preferred height.
        /// </summary>
        private void SetText(string value)
        {
            if (_objLabelControl.InvokeRequired == true)
            {
                _objLabelControl.Invoke(new SetLabelValueDelegate(SetText), value);
                return;
            }

            string formattedValue = (value ?? string.Empty).Replace("&", "&&");

            if (_objLabelControl.Text != formattedValue)
            {
                _objLabelControl.Text = formattedValue;
             
                if (_objLabelControl.Height != _objLabelControl.PreferredHeight)
                {
                    this.LayoutBase.ContainingView.ResizeIfNeeded();
                }
            }
        }

        /// <summary>
        /// Labels never take focus, so this always reports false.
        /// </summary>
        public override bool SetFocus()
        {
            return false;
        }

        public enum FontType
        {
            Default,
            Title,
            Big,
            VeryBig
        }

        public void SetFont(FontType type, Drawing.Color colour)
        {
            this.SetFont(type);
            this.ForeColour = colour;
        }

        public void SetFont(FontType type)
        {
            switch (type)
            {
                case FontType.Default:
                    this.SetFont(Fonts.Default);
                    break;
                case FontType.Title:
                    this.SetFont(Fonts.Title);
                    break;
                case FontType.Big:
                    this.SetFont(Fonts.BigLabel);
                    break;
                case FontType.VeryBig:
                    this.SetFont(Fonts.VeryBigLabel);
                    break;
            }
        }

        /// <summary>
        /// Builds a new font of the default family at the given size.
        /// </summary>
        public int FontSize
        {
            set
            {
                this.SetFont(new Drawing.Font(Fonts.DefaultFontFamily, value));
            }
        }

        private void SetFont(Drawing.Font objFont)
        {
            _objLabelControl.Font = objFont;
        }

        public Drawing.Color ForeColour
        {
            set
            {
                _objLabelControl.ForeColor = value;
            }
        }

        /// <summary>
        /// Switching between no colour and some colour resizes the view, because Resize sizes the
        /// canvas and shifts the label. A different colour only repaints the canvas, and setting
        /// the same value does nothing.
        /// </summary>
        public Drawing.Color? StatusColour
        {
            set
            {
                if (statusColour.HasValue != value.HasValue)
                {
                    statusColour = value;

                    this.LayoutBase.ContainingView.ResizeIfNeeded();
                    return;
                }

                if (statusColour.HasValue && value.HasValue)
                {
                    if (statusColour.Value != value.Value)
                    {
                        statusColour = value;
                        canvas.Invalidate();
                    }
                }
            }
        }

        public void SetText(string text, Drawing.Color foreColour)
        {
            this.Text = text;
            this.ForeColour = foreColour;
        }

        protected override void SetVisible(bool visible)
        {
            _objLabelControl.Visible = visible;
        }

        protected override void SetEnabled(bool enabled)
        {
        }
    }
}
