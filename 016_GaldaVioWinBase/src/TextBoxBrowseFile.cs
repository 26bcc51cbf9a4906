using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
namespace GaldaVio.WinBase
{
	/// <summary>
	/// A text box and browse button to select one file.
	/// </summary>
	public class TextBoxBrowseFile : TextBoxBrowse
	{
		private Boolean isOpen;

		private String value;

		private List<string> extensions = new List<string>();

		/// <summary>
		/// Creates a new text box, to allow the user to select a file. This text box does not allow multiple files to be selected,
		/// either for reading or for writing.
		/// </summary>
		/// <param name="isOpen">True, to open an existing file. False, to save a new file.</param>
		public TextBoxBrowseFile(LayoutBase layoutBase, Boolean isOpen)
			: base(layoutBase)
		{
			this.isOpen = isOpen;
            FinishedAddingWinFormsControls();
            this.ClearButtonEnabled = true;
		}

		/// <summary>
		/// Open mode requires an existing file to be picked; save mode allows a new name.
		/// </summary>
		private FileDialog CreateDialog()
		{
			if (this.isOpen)
			{
				 return new OpenFileDialog();
			}
			else
			{
				return new SaveFileDialog();
			}
		}

		override protected void StartBrowse()
		{
            using (FileDialog dialog = CreateDialog())
            {
                String currentFileValue = this.Value;
                if (!String.IsNullOrEmpty(currentFileValue))
                {
                    // Strips the file name to leave the folder, keeping the trailing separator.
                    // For example, C:\data\a.csv gives C:\data\.
                    currentFileValue = currentFileValue.Substring(0, currentFileValue.Length - Path.GetFileName(currentFileValue).Length);
                    dialog.InitialDirectory = currentFileValue;
                }

                List<String> allExtensions = new List<string>();
                foreach (String ext in this.extensions)
                {
                    allExtensions.Add("*" + ext);
                }
                
                // Builds one filter entry, e.g. extensions .csv and .txt give ".csv or
                // .txt|*.csv;*.txt". With no extensions this is "|", an empty filter.
                dialog.Filter = String.Join(" or ", this.extensions.ToArray()) + "|" + String.Join(";", allExtensions.ToArray());

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    this.Value = dialog.FileName;
                }
            }

			FinishedBrowse();
		}

		override protected void DoClear(bool fromClearButton)
		{
			this.Value = String.Empty;
		}

		/// <summary>
		/// Gets ors sets the value (file name) of the control.
		/// </summary>
		public String Value
		{
			get
			{
				return this.value;
			}

			set
			{
				this.value = value;
				if(!String.IsNullOrEmpty(this.value))
				{
					Boolean found = false;
					foreach(String ext in this.extensions)
					{
						// The match ignores case and needs the name to be longer than the
						// extension, so a bare ".csv" does not count.
						if(ext == ".*" || this.value.Length > ext.Length && this.value.Substring(this.value.Length - ext.Length).ToLower() == ext.ToLower())
						{
							found = true;
							break;
						}
					}
					// A name without any allowed extension gets the first one appended; ".*" as
					// first would be appended literally, but it always matches first.
					if(!found && this.extensions.Count > 0)
					{
						this.value += this.extensions[0];
					}
				}
				this.SetTextBoxValue(this.value, true);
			}
		}
		
		/// <summary>
		/// Specify array of valid file extensions.
		/// </summary>
		/// <param name="extensions">each extension must begin with a "dot", for example ".txt". Use ".*" to permit any file extension.</param>
		public void SetFileExtension(params string[] extensions)
		{
			this.extensions.Clear();
			foreach (String ext in extensions)
			{
				// Each extension must start with a dot; an empty string throws on Substring rather
				// than this message.
				if(ext.Substring(0,1) != ".")
				{
					throw new ApplicationException("File extension must begin with a \"dot\".");
				}
				this.extensions.Add(ext);
			}
		}

		override protected internal bool Validate()
		{
            if (this.Required && String.IsNullOrEmpty(this.Value))
			{
				this.ValidationError = "Please select a value.";
				return false;
			}

            else if (!String.IsNullOrEmpty(Value) && !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(Value)))
			{
				this.ValidationError = "The path to this file does not exist.";
				return false;
			}

			return true;
		}

		/// <summary>
		/// Gets or sets whether to open (read) an existing file (true), or save (write) a new file.
		/// </summary>
		public Boolean IsOpen
		{
			get { return this.isOpen; }
			set { this.isOpen = value; }
		}
	}
}
