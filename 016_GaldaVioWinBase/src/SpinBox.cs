/*
 * A whole-number spin box with a label to its right, shortened to fit, with the full text shown as
 * a tooltip. Callers set a default and range with SetRange, read and write Value, and may hook a
 * change delegate. Clearing restores the default recorded by the last SetRange.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using GaldaVio.Base;

namespace GaldaVio.WinBase
{
    public class SpinBox : Control
    {
        /// <summary>
        /// Fixed height returned to the layout, whatever bounds are offered.
        /// </summary>
        private const Int32 _nHeight = 20;
        private const Int32 SpinBoxWidth = 40;

        private NumericUpDown spinBoxControl;
        private System.Windows.Forms.Label labelControl;
        private ToolTip toolTip;

        public delegate void SpinBoxChangeDelegate();
        private SpinBoxChangeDelegate changeDelegate;
        private int defaultValue;
        private string text = "";

        public SpinBox(LayoutBase layoutBase)
            : base(layoutBase)
        {
            spinBoxControl = new NumericUpDown();
            spinBoxControl.DecimalPlaces = 0;
            spinBoxControl.ValueChanged += spinBoxControl_ValueChanged;
            AddWinFormsControl(spinBoxControl);

            labelControl = new System.Windows.Forms.Label();
            labelControl.AutoSize = false;
            AddWinFormsControl(labelControl);

            toolTip = new ToolTip();

            FinishedAddingWinFormsControls();
        }

        /// <summary>
        /// Changes made while the containing view is opening don't reach the delegate.
        /// NumericUpDown raises ValueChanged for programmatic changes too, so setting Value from
        /// code also calls the delegate.
        /// </summary>
        void spinBoxControl_ValueChanged(object sender, EventArgs e)
        {
            if (changeDelegate != null && !LayoutBase.ContainingView.IsOpening)
            {
                changeDelegate();
            }
        }

        /// <summary>
        /// The spinner is fixed at 40 pixels and the label takes the rest less 4 pixels of gaps, so
        /// 200-pixel bounds give a 156-pixel label. The label text is re-shortened because its
        /// width may have changed.
        /// </summary>
        protected override Int32 Resize(Rectangle bounds)
        {
            spinBoxControl.Left = bounds.Left;
            spinBoxControl.Top = bounds.Top;
            spinBoxControl.Width = SpinBoxWidth;

            labelControl.Top = bounds.Top + 2;
            labelControl.Left = bounds.Left + SpinBoxWidth + 2;
            labelControl.Width = bounds.Width - SpinBoxWidth - 4;

            ShowText();

            return _nHeight;
        }

        protected override void DoClear()
        {
            spinBoxControl.Value = defaultValue;
        }

        protected internal override bool Validate()
        {
            return true;
        }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
                ShowText();
            }
        }

        private void ShowText()
        {
            labelControl.Text =
                WinApplication.ShortenTextToFit(
                labelControl.Font,
                labelControl.Width,
                text);
            toolTip.SetToolTip(labelControl, text);
        }

        /// <summary>
        /// The decimal is rounded to an int on read; NumericUpDown throws
        /// ArgumentOutOfRangeException when a value outside Minimum..Maximum is set.
        /// </summary>
        public int Value
        {
            get
            {
                return (int) Math.Round(spinBoxControl.Value);
            }
            set
            {
                spinBoxControl.Value = value;
            }
        }

        public override bool SetFocus()
        {
            return spinBoxControl.Focus();
        }

        public SpinBoxChangeDelegate ChangeDelegate
        {
            set
            {
                changeDelegate = value;
            }
        }
        protected override void SetVisible(bool visible)
        {
            labelControl.Visible = visible;
            spinBoxControl.Visible = visible;
        }

        /// <summary>
        /// Only the spinner is disabled; the label is left as it is.
        /// </summary>
        protected override void SetEnabled(bool enabled)
        {
            spinBoxControl.Enabled = enabled;
        }
        
        /// <summary>
        /// Records the default for DoClear without changing the current value.
        /// </summary>
        public void SetRange(int defaultValue, int minValue, int maxValue, int step)
        {
            this.defaultValue = defaultValue;
            spinBoxControl.Minimum = minValue;
            spinBoxControl.Maximum = maxValue;
            spinBoxControl.Increment = step;
        }
    }
}
