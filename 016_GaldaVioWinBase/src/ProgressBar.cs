/*
 * Wraps a WinForms progress bar as a layout control that also serves as an ICSVProgress, so
 * progress can be reported from another thread. The Maximum and Value setters go through
 * SetMaximum and SetValue, which re-enter themselves on the control's UI thread with Invoke when
 * needed before touching the bar.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using GaldaVio.Base;

namespace GaldaVio.WinBase
{
	public class ProgressBar : Control, ICSVProgress
	{
		private const Int32 _nHeight = 10;
		private System.Windows.Forms.ProgressBar _objProgressControl;

		public ProgressBar(LayoutBase layoutBase)
			: base(layoutBase)
		{
			this._objProgressControl = new System.Windows.Forms.ProgressBar();
			this.AddWinFormsControl(this._objProgressControl);
			this.FinishedAddingWinFormsControls();
		}

		protected override Int32 Resize(Rectangle bounds)
		{
			this._objProgressControl.Location = bounds.Location;
			this._objProgressControl.Width = bounds.Width;
			this._objProgressControl.Height = _nHeight;
			// The height is fixed at 10 pixels whatever the bounds, and returning it tells the
			// layout how much vertical space this control took.
			return _nHeight;
		}

		private delegate void SetValueDelegate(Int32 value);
		private void SetValue(Int32 value)
		{
			if (this._objProgressControl.InvokeRequired)
			{
				this._objProgressControl.Invoke(new SetValueDelegate(SetValue), new object[] { value });
			}
			else
			{
                // Out-of-range values are clamped rather than assigned, because the WinForms bar
                // throws for a value outside Minimum to Maximum; with Maximum 100, a value of 150
                // shows as 100.
                if (value > this._objProgressControl.Maximum)
                {
                    this._objProgressControl.Value = this._objProgressControl.Maximum;
                    return;
                }
                if (value < this._objProgressControl.Minimum)
                {
                    this._objProgressControl.Value = this._objProgressControl.Minimum;
                    return;
                }

				this._objProgressControl.Value = value;
			}
		}

		private delegate void SetMaximumDelegate(Int32 value);
		private void SetMaximum(Int32 value)
		{
			if (this._objProgressControl.InvokeRequired)
			{
				this._objProgressControl.Invoke(new SetMaximumDelegate(SetMaximum), new object[] { value });
			}
			else
			{
				this._objProgressControl.Maximum = value;
			}
		}

		public Int32 Maximum { set { this.SetMaximum(value); } }
		
		public Int32 Value { set { this.SetValue(value); } }

		protected override void DoClear()
		{
			this.Value = 0;
		}

		protected internal override bool Validate()
		{
			return true;
		}

		public override bool SetFocus()
		{
			return this._objProgressControl.Focus();
		}

		protected override void SetVisible(bool visible)
		{
			this._objProgressControl.Visible = visible;
		}

		protected override void SetEnabled(bool enabled)
		{
			//do nothing
		}
	}
}
