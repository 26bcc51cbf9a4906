/*
 * Lets the user pick a folder into a text box with a browse button; the chosen path is kept in a
 * private field and mirrored into the text box, and Validate checks that the folder exists on
 * disk.
 */
using System;
using System.Windows.Forms;
namespace GaldaVio.WinBase
{
	/// <summary>
	/// A text box, and browse button, to select a folder.
	/// </summary>
	public class TextBoxBrowseDirectory : TextBoxBrowse
	{
        private String value;

		/// <summary>
		/// Creates a new text box for selecting folders.
		/// </summary>
		public TextBoxBrowseDirectory(LayoutBase layoutBase)
			: base(layoutBase)
		{
            FinishedAddingWinFormsControls();
            this.ClearButtonEnabled = true;
		}

		override protected void StartBrowse()
		{
			FolderBrowserDialog dialog = new FolderBrowserDialog();
            // The dialog opens at the folder last chosen, read from the application's
            // LastDirectory ini setting, and an accepted pick writes that setting back so the next
            // browse starts there.
            if (!String.IsNullOrEmpty(LayoutBase.ContainingView.Application.GetIniSetting("LastDirectory")))
            {
                dialog.SelectedPath = LayoutBase.ContainingView.Application.GetIniSetting("LastDirectory");
            }    
            
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                LayoutBase.ContainingView.Application.WriteIniSetting("LastDirectory", dialog.SelectedPath);
                this.Value = dialog.SelectedPath;
            }
			// FinishedBrowse runs whether the dialog was accepted or cancelled.
			FinishedBrowse();
		}

		override protected void DoClear(Boolean fromClearButton)
		{
			this.Value = String.Empty;
            
		}

		/// <summary>
		/// Gets or sets the current selected folder.
		/// </summary>
		public String Value
		{
			get { return this.value; }
			set
			{
				this.value = value;
				SetTextBoxValue(value, true);
			}
		}

		override protected internal bool Validate()
		{
			// A required empty value fails first; a non-empty value must name a folder that exists
			// now, while an empty optional value passes.
			if (this.Required && String.IsNullOrEmpty(this.Value))
			{
				this.ValidationError = "Please select a value.";
				return false;
			}
            else if (!String.IsNullOrEmpty(Value) && !System.IO.Directory.Exists(Value))
			{
				this.ValidationError = "This folder does not exist.";
				return false;
			}
			return true;
		}
	}
}
