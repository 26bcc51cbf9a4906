/*
 * Wraps an auto-sizing button with an optional bracketed label to its right for use in a view's
 * layout. Clicking clears application messages and runs the click delegate. SetAction binds the
 * button to a standard action instead: it checks that the containing view supports the action,
 * takes the label, image and shortcut keys from WinActionConstants, and routes clicks to
 * Application.DoAction. The view is asked to resize only when the button or label text actually
 * changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.Constants;

namespace GaldaVio.WinBase
{
	public class Button : ButtonBase
	{
		private SiButtonAutoSize buttonControl;
		private System.Windows.Forms.Label extraLabel;
		private ButtonClickDelegate click;
		private WinAction? action = null;

		public delegate void ButtonClickDelegate();

		public Button(LayoutBase layoutBase) : base(layoutBase)
		{
			buttonControl = new SiButtonAutoSize();
			buttonControl.Click += buttonControl_Click;
			AddWinFormsControl(buttonControl);
			extraLabel = new System.Windows.Forms.Label();
			extraLabel.AutoSize = true;
			AddWinFormsControl(extraLabel);
			FinishedAddingWinFormsControls();
			SetImage("Action.gif");
		}

		#region Event

		private void buttonControl_Click(object sender, EventArgs e)
		{
			LayoutBase.ContainingView.Application.ClearMessages();
			if (click != null)
			{
				click();
			}
		}

		#endregion

		#region Styling

		protected override int Resize(Rectangle bounds)
		{
			buttonControl.Top = bounds.Top;
			buttonControl.Left = bounds.Left;
			// The label sits 6 pixels lower to line up with the button text; the returned height
			// is the button's alone.
			extraLabel.Top = bounds.Top + 6;
			extraLabel.Left = buttonControl.Right;
			return buttonControl.Height;
		}

		public string Text
		{
			set
			{
				if (buttonControl.Text != value)
				{
					buttonControl.Text = value;
					// Only an actual change asks the containing view to resize.
					LayoutBase.ContainingView.ResizeIfNeeded();
				}
			}
		}

		public string ExtraLabel
		{
			set
			{
				string strLabel = "";
				if (!string.IsNullOrEmpty(value))
				{
					// Ampersands are doubled so WinForms shows them instead of treating them as
					// mnemonics: "A&B" becomes "(A&&B)" and displays as (A&B). Null or empty
					// clears the label.
					strLabel = "(" + value.Replace("&", "&&") + ")";
				}
				if (extraLabel.Text != strLabel)
				{
					extraLabel.Text = strLabel;
					LayoutBase.ContainingView.ResizeIfNeeded();
				}
			}
		}
		public Color ExtraLabelColour
		{
			set
			{
				extraLabel.ForeColor = value;
			}
		}

		public ButtonClickDelegate ClickDelegate
		{
			set
			{
				click = value;
			}
		}

		protected override void DoClear()
		{
		}
		protected internal override bool Validate()
		{
			return true;
		}
		public override bool SetFocus()
		{
			return buttonControl.Focus();
		}

		#endregion

		public void SetImage(string image)
		{
			buttonControl.SetImageAndColour(image);
		}
		/// <summary>
		/// Throws unless the containing view implements the interface the action needs; Up goes
		/// back from any view, and Save, or Print on a view that does not print, writes the file
		/// of an IWriteFileView. Other actions are rejected outright.
		/// </summary>
		public void SetAction(WinAction action)
		{
			// The remap runs before the checks, so Save on an IWriteFileView passes the WriteFile
			// case, while Save on any other view reaches default and throws.
			if ((action == WinAction.Save || (action == WinAction.Print && !(LayoutBase.ContainingView is IPrintView))) && LayoutBase.ContainingView is IWriteFileView)
			{
				action = WinAction.WriteFile;
			}
			switch (action)
			{
				case WinAction.Up:
					break;
				case WinAction.Print:
					if (!(LayoutBase.ContainingView is IPrintView))
					{
						throw new ApplicationException("Cannot add print except to IPrintView.");
					}
					break;
				case WinAction.Search:
					if (!(LayoutBase.ContainingView is ISearchView))
					{
						throw new ApplicationException("Cannot add search except to ISearchView.");
					}
					break;
				case WinAction.Clear:
					if (!(LayoutBase.ContainingView is IClearView))
					{
						throw new ApplicationException("Cannot add clear except to IClearView.");
					}
					break;
				case WinAction.ReadFile:
					if (!(LayoutBase.ContainingView is IReadFileView))
					{
						throw new ApplicationException("Cannot add read file except to IReadFileView.");
					}
					break;
				case WinAction.WriteFile:
					if (!(LayoutBase.ContainingView is IWriteFileView))
					{
						throw new ApplicationException("Cannot add write file except to IWriteFileView.");
					}
					break;
				default:
					throw new ApplicationException("Action should not be added to button: " + action);
			}
			// The parameter shadows the field, so this.action is needed; it stores the possibly
			// remapped action that HandleAction later dispatches.
			this.action = action;
			Text = WinActionConstants.Label(action, LayoutBase.ContainingView.Application, LayoutBase.ContainingView);
			SetImage(WinActionConstants.Image(action));
			Keys[][] shortcutKeys = WinActionConstants.ShortcutKey(action);
			if ((shortcutKeys != null) && (shortcutKeys.Length > 0))
			{
				buttonControl.ShortcutKey = shortcutKeys;
			}
			// Replaces any click delegate set earlier.
			ClickDelegate = HandleAction;
		}
		private void HandleAction()
		{
			if (action.HasValue)
			{
				LayoutBase.ContainingView.Application.DoAction(action.Value);
			}
		}

		protected override void SetVisible(bool visible)
		{
			buttonControl.Visible = visible;
			extraLabel.Visible = visible;
		}
		protected override void SetEnabled(bool enabled)
		{
			// Only the button is disabled; the extra label keeps its state.
			buttonControl.Enabled = enabled;
		}

		internal override int ButtonWidth
		{
			get
			{
				int result = buttonControl.Width;
				// An empty extra label adds no width.
				if (!string.IsNullOrEmpty(extraLabel.Text))
				{
					result += extraLabel.Width;
				}
				return result;
			}
		}
	}
}
