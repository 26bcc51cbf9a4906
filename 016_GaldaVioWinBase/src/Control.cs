/*
 * This is the base for each labelled input placed in a layout. It registers itself with its
 * LayoutBase, owns a caption label and an alert button that shows its validation error, and
 * positions these beside the subclass's controls in DoResize. Subclasses add their own WinForms
 * controls, call FinishedAddingWinFormsControls once to hand them to the layout panel, and
 * implement the abstract sizing, state, validation and focus members. Enabled and Locked are
 * tracked separately, and the widget is enabled only when it is enabled and not locked.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GaldaVio.Base;
using System.Drawing;

namespace GaldaVio.WinBase
{
	public abstract class Control : LayoutItem, IControl
	{
		protected const int StandardHeight = 15;
		const int LabelWidth = 200;
		protected const int MinControlWidth = 100;

		/// <summary>
		/// Passes 12 to LayoutItem as the vertical gap left below each control.
		/// </summary>
		private Control()
			: base(12)
		{
		}

		System.Windows.Forms.Label label;
		SiButton errorControl;

		LayoutBase layoutBase;
		/// <summary>
		/// Registering in the constructor makes creation order the control's position in the
		/// layout.
		/// </summary>
		public Control(LayoutBase layoutBase)
			: this()
		{
			this.layoutBase = layoutBase;
			layoutBase.AddLayoutItem(this);

			label = new System.Windows.Forms.Label();
			label.AutoSize = false;
			label.AutoEllipsis = true;
			label.Height = StandardHeight;
			AddWinFormsControl(label);

			errorControl = new SiButton();
			errorControl.HideLabel = true;
			errorControl.Width = 30;
			errorControl.TabStop = false;
			errorControl.ImageAlign = ContentAlignment.MiddleCenter;
			errorControl.Image = System.Drawing.Image.FromStream(GaldaVio.Base.Application.GetResourceStream("Alert.gif"));
			// The button hides its label, so clicking it shows the full error text in a message
			// instead.
			errorControl.Click += errorControl_Click;
			errorControl.FlatAppearance.BorderColor = Color.Red;
			AddWinFormsControl(errorControl);
		}

		void errorControl_Click(object sender, EventArgs e)
		{
			LayoutBase.ContainingView.Application.ShowMessage(errorControl.GetText());
		}

		public LayoutBase LayoutBase
		{
			get
			{
				return layoutBase;
			}
		}


		bool visible = true;
		bool enabled = true;
		string labelText = "";

		List<System.Windows.Forms.Control> winFormsControls = new List<System.Windows.Forms.Control>();
		protected void AddWinFormsControl(System.Windows.Forms.Control control)
		{
			winFormsControls.Add(control);
		}
		protected void FinishedAddingWinFormsControls()
		{
			LayoutBase.AddWinformsControls(winFormsControls.ToArray());
			// After the list is set to null, any later AddWinFormsControl call throws a
			// NullReferenceException. All controls must therefore be added before this call.
			winFormsControls = null;
		}

		public bool Visible
		{
			get
			{
				return visible;
			}
			set
			{
				if (visible != value)
				{
					visible = value;
					SetVisible(value);
					// Showing or hiding a control changes the layout height, so the view is asked
					// to relayout.
					LayoutBase.ContainingView.ResizeIfNeeded();
				}
			}
		}

		internal override bool HasVisibleControls()
		{
			return Visible;
		}

		protected abstract int Resize(Rectangle bounds);

		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				if (enabled != value)
				{
					// Locked takes precedence over Enabled. While locked, the widget stays
					// disabled, and a new Enabled value only shows once the control is unlocked.
					enabled = value;
					if (enabled)
					{
						if (!locked)
						{
							SetEnabled(true);
						}
					}
					else
					{
						if (!locked)
						{
							SetEnabled(false);
						}
					}
				}
			}
		}

		bool locked;
		internal bool Locked
		{
			get
			{
				return locked;
			}
			set
			{
				if (locked != value)
				{
					locked = value;
					if (locked)
					{
						if (enabled)
						{
							SetEnabled(false);
						}
					}
					else
					{
						if (enabled)
						{
							SetEnabled(true);
						}
					}
				}
			}
		}

		public string Label
		{
			get
			{
				return labelText;
			}
			set
			{
				// Only a change between an empty and a non-empty label shows or hides the caption
				// column, so only then is a relayout requested.
				bool sizeChanges = !(string.IsNullOrEmpty(value) == string.IsNullOrEmpty(labelText));
				labelText = value;
				// Ampersands are doubled so WinForms shows them literally instead of treating them
				// as mnemonic markers.
				label.Text = labelText.Replace("&", "&&") + ":";
				if (sizeChanges)
					LayoutBase.ContainingView.ResizeIfNeeded();
			}
		}
		protected abstract void SetVisible(bool visible);
		protected abstract void SetEnabled(bool enabled);

		string validationError;
		public string ValidationError
		{
			get
			{
				return validationError;
			}
			set
			{
				validationError = value;
			}
		}

		protected internal abstract bool Validate();

		public void Clear()
		{
			DoClear();
			ValidationError = null;
		}

		protected abstract void DoClear();

		internal override int DoResize(Rectangle bounds)
		{
			int maxHeight = 0;
			Rectangle valueBounds = bounds;
			bool showLabel = visible && !string.IsNullOrEmpty(labelText);
			label.Visible = showLabel;
			if (showLabel)
			{
				// Example: at width 250, the 300 needed for a full label plus a minimum control
				// does not fit. The label gets 150 and the value area 100. Below width 100, the
				// label shrinks to 0.
				int labelWidth;
				// If space enough reserve LabelWidth width for the label,
				// otherwise reserve min label width
				if (valueBounds.Width >= (LabelWidth + MinControlWidth))
					labelWidth = LabelWidth;
				else
				{
					labelWidth = valueBounds.Width - MinControlWidth;
					if (labelWidth < 0)
						labelWidth = 0;
				}

				label.Top = bounds.Top;
				label.Left = bounds.Left;
				label.Width = labelWidth;

				valueBounds.Width -= labelWidth;
				valueBounds.Location = new Point(bounds.Left + labelWidth, bounds.Top);

				maxHeight = Math.Max(maxHeight, label.Height);
			}

			bool showErrorControl = visible && !string.IsNullOrEmpty(validationError);
			errorControl.Visible = showErrorControl;

			if (showErrorControl)
			{
				errorControl.Text = validationError;
				errorControl.Top = bounds.Top;
				errorControl.Left = bounds.Right - errorControl.Width;
				// The alert button sits at the right edge, and the value area shrinks by the
				// button's width plus a 5-pixel gap.
				valueBounds.Width -= (errorControl.Width + 5);
				maxHeight = Math.Max(maxHeight, errorControl.Height);
			}

			// The returned height is the tallest of the label, the alert button and the subclass's
			// own controls.
			maxHeight = Math.Max(maxHeight, Resize(valueBounds));
			return maxHeight;
		}

		public abstract bool SetFocus();
	}
}
