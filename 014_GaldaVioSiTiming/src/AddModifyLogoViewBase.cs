/*
 * Base for views that load an image from a file the user picks and hand it to a subclass to store.
 * DelayedBuild creates the file box and a button bound to WinAction.ReadFile. ReadFile validates
 * the view and loads the file with Image.FromFile. Only if loading worked does it pass the file
 * name and the image to the abstract SaveImage inside a transaction.
 */
using System.Drawing;
using System.IO;

using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

using Image = System.Drawing.Image;

namespace GaldaVio.SiTiming
{
	public abstract class AddModifyLogoViewBase<T> : View<SiTiming, SiTimingDatabase, T>, IReadFileView where T: DataTableCacheGetSingleton
	{
		/// <summary>
		/// Created in DelayedBuild, so ReadFile depends on the view having been built first.
		/// </summary>
		private TextBoxBrowseFile logoRead;
		
		public AddModifyLogoViewBase(SiTiming application, View parentView) : base(application, parentView, false)
		{}
		
		protected override void DelayedBuild()
		{
			logoRead = new TextBoxBrowseFile(this, true);
			logoRead.Label = "Read Image from File";
			logoRead.SetFileExtension(EventLogo.AllowedExtensions);
			
			Button saveButton = new Button(this);
			saveButton.SetAction(WinAction.ReadFile);
		}
		
		protected abstract void SaveImage(DataTransaction transaction, string filename, Image image);

		public void ReadFile()
		{
			if (ValidateView())
			{
				Image image = null;
				try
				{
					image = Image.FromFile(logoRead.Value);
				}
				catch (System.Exception ex)
				{
					// A file that is missing or is not an image is only logged, and nothing is saved.
					Application.LogException(ex);
				}

				if (image != null)
				{
					// Only the name part of the path reaches SaveImage, so a path ending in
					// \img\logo.png passes logo.png.
					RunTransactionShowErrorOrClose(transaction => SaveImage(transaction, Path.GetFileName(logoRead.Value), image));
				}
			}
		}
	}
}
