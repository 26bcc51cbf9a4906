/*
 * Shows, replaces, exports and deletes the certificate background held on the cached Event
 * singleton by filling in the hooks of ViewLogoViewBase. GetImage reads the background and
 * SaveImage writes it, and a null image clears it.
 */
using System.Drawing;

using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

using Image = System.Drawing.Image;

namespace GaldaVio.SiTiming
{
	public class ViewCertificateImageView : ViewLogoViewBase<DataTableCacheGetEvent>
	{
		public ViewCertificateImageView(SiTiming application, View parentView) : base(application, parentView)
		{}
		
		protected override bool CanShowView()
		{
			bool canShowView = base.CanShowView();
			
			// Hidden when no background is stored, which leaves AddCertificateImageView as the way
			// to add one.
			if(DataTableCacheGet.Event.CertificateBackground == null)
			{
				canShowView = false;
			}
			
			return canShowView;
		}

		protected override string ImageName
		{
			get
			{
				return "Certificate Image";
			}
		}

		protected override Image GetImage()
		{
			return DataTableCacheGet.Event.CertificateBackground;
		}
		
		/// <summary>
		/// The file name is ignored; only the image is stored on the event.
		/// </summary>
		protected override void SaveImage(DataTransaction transaction, string filename, Image image)
		{
			Event eventSingleton = DataTableCacheGet.Event;
			
			eventSingleton.CertificateBackground = image;
			eventSingleton.Save(transaction, false, false);
		}
		
		/// <summary>
		/// Clearing happens through SaveImage with a null image, so the delete callback has nothing
		/// left to do.
		/// </summary>
		protected override void DataTableCacheDeleted()
		{
			// Nothing to do.
		}
	}
}
