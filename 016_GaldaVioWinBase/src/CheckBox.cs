/*
 * Wraps a WinForms check box as a layout control with a fixed 20-pixel height, a change callback
 * held back while the view opens, and a value read that works from any thread.
 */
using System;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.Data;
using System.Windows.Forms;

namespace GaldaVio.WinBase
{
	public class CheckBox : Control
	{
		public delegate void CheckBoxChangeDelegate();

		internal const int Height = 20;

		private System.Windows.Forms.CheckBox checkBoxControl;
		private CheckBoxChangeDelegate changeDelegate;

		public CheckBox(LayoutBase layoutBase) : base(layoutBase)
		{
			checkBoxControl = new System.Windows.Forms.CheckBox();
			checkBoxControl.CheckedChanged += checkBoxControl_CheckedChanged;
			AddWinFormsControl(checkBoxControl);
			FinishedAddingWinFormsControls();
		}

		#region Event

		private void checkBoxControl_CheckedChanged(object sender, EventArgs e)
		{
			// Changes made while the containing view is opening do not fire the callback.
			if ((changeDelegate != null) && !LayoutBase.ContainingView.IsOpening)
			{
				changeDelegate();
			}
		}

		#endregion

		#region Styling

		protected override int Resize(Rectangle bounds)
		{
			checkBoxControl.Location = bounds.Location;
			checkBoxControl.Width = bounds.Width;
			checkBoxControl.Height = Height;
			return Height;
		}

		protected override void DoClear()
		{
			// Unchecking fires the change callback if the box was checked, unless the view is
			// opening.
			checkBoxControl.Checked = false;
		}
		protected internal override bool Validate()
		{
			return true;
		}

		public string Text
		{
			get
			{
				return checkBoxControl.Text;
			}
			set
			{
				// Ampersands are doubled so they show literally instead of as mnemonic markers.
				checkBoxControl.Text = value.Replace("&", "&&");
			}
		}
		public bool TitleFont
		{
			set
			{
				checkBoxControl.Font = value ? Fonts.Title : Fonts.Default;
			}
		}

		public bool Value
		{
			get
			{
				return GetCheckboxValue();
			}
			set
			{
				checkBoxControl.Checked = value;
			}
		}

		private delegate bool GetCheckboxValueDelegate();
		private bool GetCheckboxValue()
		{
			// Off the UI thread the read is marshalled through Invoke, which blocks until the UI
			// thread returns the value.
			if (checkBoxControl.InvokeRequired)
			{
				return (bool)checkBoxControl.Invoke(new GetCheckboxValueDelegate(GetCheckboxValue));
			}
			return checkBoxControl.Checked;
		}

		public override bool SetFocus()
		{
			return checkBoxControl.Focus();
		}

		#endregion

		public CheckBoxChangeDelegate ChangeDelegate
		{
			set
			{
				changeDelegate = value;
			}
		}

		protected override void SetVisible(bool visible)
		{
			checkBoxControl.Visible = visible;
		}
		protected override void SetEnabled(bool enabled)
		{
			checkBoxControl.Enabled = enabled;
		}
	}
}
