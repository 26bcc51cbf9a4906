/*
 * Defines flat Windows Forms buttons whose displayed caption is derived from a stored raw label.
 * UpdateText builds the caption from that label and the button's settings, then sets a tooltip
 * listing the full label and its shortcuts. Every property that affects the caption (text, image,
 * alignments, font, width, shortcuts, label hiding) stores its value and then runs UpdateText, so
 * the caption and tooltip stay in step. SiButton gives a fixed background and a hover colour.
 * SiButtonAutoSize sizes itself with a minimum width and picks its background colour from the name
 * of the image resource it loads.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using GaldaVio.Base;

namespace GaldaVio.WinBase
{
	internal class SiButtonBase : System.Windows.Forms.Button
	{
		/// <summary>
		/// Padding that pushes left-aligned text clear of a left-aligned image.
		/// </summary>
		internal const string ImageSpacing = "      ";
		internal const int WidthForNoImage = 30;

		private ToolTip toolTip;
		/// <summary>
		/// The raw label; base.Text holds the derived caption, which may be padded, escaped or
		/// shortened.
		/// </summary>
		private string text = String.Empty;
		private string extraToolTip = String.Empty;
		private bool hideLabel;
		private Keys [] [] shortCutKeys;
		private bool visible = true;

		public SiButtonBase ()
		{
			toolTip = new System.Windows.Forms.ToolTip ();

			ImageAlign = ContentAlignment.MiddleLeft;
			TextAlign = ContentAlignment.MiddleLeft;
			Height = 25;
			Font = Fonts.Default;
			AutoSize = false;
			AutoEllipsis = false;
			FlatStyle = FlatStyle.Flat;
			FlatAppearance.BorderColor = Color.LightGray;
			FlatAppearance.BorderSize = 1;
		}

		/// <summary>
		/// Returns the displayed caption; GetText returns the raw label.
		/// </summary>
		public override string Text {
			get {
				return base.Text;
			}

			set {
				text = value;

				UpdateText ();
			}
		}

		public string ExtraToolTip {
			get {
				return extraToolTip;
			}

			set {
				extraToolTip = value;

				UpdateText ();
			}
		}

		/// <summary>
		/// These properties hide the base members only so that each change re-runs UpdateText.
		/// </summary>
		public new System.Drawing.Image Image {
			get {
				return base.Image;
			}

			set {
				base.Image = value;

				UpdateText ();
			}
		}

		public new ContentAlignment ImageAlign {
			get {
				return base.ImageAlign;
			}

			set {
				base.ImageAlign = value;

				UpdateText ();
			}
		}

		public new ContentAlignment TextAlign {
			get {
				return base.TextAlign;
			}

			set {
				base.TextAlign = value;

				UpdateText ();
			}
		}

		public new Font Font {
			get {
				return base.Font;
			}

			set {
				base.Font = value;

				UpdateText ();
			}
		}

		public new int Width {
			get {
				return base.Width;
			}

			set {
				base.Width = value;

				UpdateText ();
			}
		}

		public string GetText ()
		{
			return text;
		}

		public Keys [] [] ShortcutKey {
			set {
				shortCutKeys = value;

				UpdateText ();
			}
		}

		public bool HideLabel {
			set {
				hideLabel = value;

				UpdateText ();
			}
		}

		/// <summary>
		/// With HideLabel set, the caption is empty and the steps below that pad or shorten it are
		/// skipped, while the tooltip still carries the label.
		/// </summary>
		private void UpdateText ()
		{
			string displayText = String.Empty;

			if (!hideLabel)
				displayText += text;

			// Padding is added only when the image and the text are both on the left.
			if ((displayText.Length > 0) && (Image != null)) {
				if ((ImageAlign == ContentAlignment.TopLeft) ||
				    (ImageAlign == ContentAlignment.MiddleLeft) ||
				    (ImageAlign == ContentAlignment.BottomLeft)) {
					if ((TextAlign == ContentAlignment.TopLeft) ||
					    (TextAlign == ContentAlignment.MiddleLeft) ||
					    (TextAlign == ContentAlignment.BottomLeft))
						displayText = ImageSpacing + displayText;
				}
			}

			// Doubling "&" stops Windows Forms from treating it as a mnemonic prefix, so "Save &
			// Exit" displays literally.
			displayText = displayText.Replace ("&", "&&");

			// Fixed-size buttons shorten the caption to fit the current width; auto-sized buttons
			// grow instead.
			if ((displayText.Length > 0) && !AutoSize)
				displayText = WinApplication.ShortenTextToFit (Font, Width, displayText);

			base.Text = displayText;

			string toolTipText = text;

			if (!String.IsNullOrEmpty (extraToolTip))
				toolTipText += " " + extraToolTip;

			if ((shortCutKeys != null) && (shortCutKeys.Length > 0)) {
				List <string> toolTipShortCutStrings = new List<string> ();

				// For example, shortcuts {{Control, D1}, {Return}} on a button labelled "Save"
				// give the tooltip "Save (Ctrl+1 or Enter)".
				foreach (Keys [] singleShortCut in shortCutKeys) {
					List <string> singleShortCutKeyStrings = new List<string> ();

					foreach (Keys singleKey in singleShortCut) {
						if (singleKey == Keys.Control)
							singleShortCutKeyStrings.Add ("Ctrl");
						else if (singleKey == Keys.Return)
							singleShortCutKeyStrings.Add ("Enter");
						else if ((singleKey.ToString ().Length == 2) &&
						         singleKey.ToString ().StartsWith ("D") &&
						         CommonFunctions.IsInt32 (singleKey.ToString ().Substring (1)))
							singleShortCutKeyStrings.Add (singleKey.ToString ().Substring (1));
						else
							singleShortCutKeyStrings.Add (singleKey.ToString ());
					}

					toolTipShortCutStrings.Add (String.Join ("+", singleShortCutKeyStrings.ToArray ()));
				}

				toolTipText += " (" + String.Join (" or ", toolTipShortCutStrings.ToArray ()) + ")";
			}

			toolTip.SetToolTip (this, toolTipText);
		}

		/// <summary>
		/// The requested value is kept separately because the base Visible getter also reports
		/// false while a parent is hidden.
		/// </summary>
		public new bool Visible {
			get { return visible; }

			set
			{
				visible = value;
				base.Visible = value;
			}
		}
	}

	internal class SiButton : SiButtonBase
	{
		public SiButton ()
		{
			BackColor = WinApplication.BackColourDisabled;

			FlatAppearance.MouseOverBackColor = Color.DarkGray;
		}
	}

	internal class SiButtonAutoSize : SiButtonBase
	{
		private const int ButtonWidthMinimum = 130;

		public SiButtonAutoSize ()
		{
			AutoSize = true;
			// The width never drops below 130, and the height keeps the current value of 25 set by
			// the base constructor.
			MinimumSize = new Size (ButtonWidthMinimum, Height);
		}

		/// <summary>
		/// Image names that are not listed give Plum.
		/// </summary>
		private static Color DefaultColourForImage (string image)
		{
			switch (image) {
				case "Copy.gif":
				case "database_add.png":
				case "database_edit.png":
				case "Plus.gif":
					return Color.PowderBlue;

				case "Alert.gif":
				case "Back.gif":
				case "Delete.gif":
				case "DeleteAll.gif":
				case "Download-icon.png":
				case "Clear.gif":
				case "ClearAll.png":
				case "False.gif":
				case "Minus.gif":
				case "Stop.gif":
					return Color.Pink;

				case "database_go.png":
				case "Find.gif":
				case "Forward.gif":
				case "Read.gif":
				case "Save.gif":
				case "Start.gif":
				case "True.gif":
				case "Write.gif":
				case "Action.gif":
				case "eventGo.png":
				case "Print.gif":
				case "Refresh.gif":
				case "Reorder.gif":
				case "ToggleDown.gif":
				case "ToggleLeft.gif":
				case "ToggleRight.gif":
				case "ToggleUp.gif":
					return Color.LightGreen;
			}

			return Color.Plum;
		}

		public void SetImageAndColour (string image)
		{
			// The same resource name selects both the image and the background colour.
			Image = System.Drawing.Image.FromStream (GaldaVio.Base.Application.GetResourceStream (image));

			BackColor = DefaultColourForImage (image);
		}
	}
}
