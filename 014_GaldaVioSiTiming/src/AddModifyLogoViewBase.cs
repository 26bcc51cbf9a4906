using System.Drawing;
using System.IO;

using GaldaVio.Data;
using GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

using Image = System.Drawing.Image;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// Base for screens that read an image file and store it; subclasses decide where the image
	/// goes through SaveImage.
	/// </summary>
	public abstract class AddModifyLogoViewBase<T> : View<SiTiming, SiTimingDatabase, T>, IReadFileView where T: DataTableCacheGetSingleton
	{
		private TextBoxBrowseFile logoRead;
		
		public AddModifyLogoViewBase(SiTiming application, View parentView) : base(application, parentView, false)
		{}
		
		protected override void DelayedBuild()
		{
			logoRead = new TextBoxBrowseFile(this, true);
			logoRead.Label = "Read Image from File";
			// Reading is limited to the extensions EventLogo accepts.
			logoRead.SetFileExtension(EventLogo.AllowedExtensions);
			
			Button saveButton = new Button(this);
			saveButton.SetAction(WinAction.ReadFile);
		}
		
		protected abstract void SaveImage(DataTransaction transaction, string filename, Image image);
	}
}
