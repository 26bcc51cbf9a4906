/*
 * Adds a certificate background image to the cached Event singleton. The view can only be shown
 * while the event has no background, and the base class reads the chosen file and passes the image
 * to SaveImage inside a transaction.
 */
using System.Drawing;

using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

using Image = System.Drawing.Image;

namespace GaldaVio.SiTiming
{
	public class AddCertificateImageView : AddModifyLogoViewBase<DataTableCacheGetEvent>
	{
		public AddCertificateImageView(SiTiming application, View parentView) : base(application, parentView)
		{}

		public override string GetName()
		{
			return "Certificate Image";
		}
		
		protected override bool CanShowView()
		{
			bool canShowView = base.CanShowView();
			
			// Once a background exists this view is hidden, while ViewCertificateImageView needs a
			// non-null background, so the two views are never offered together.
			if(DataTableCacheGet.Event.CertificateBackground != null)
			{
				canShowView = false;
			}
			
			return canShowView;
		}
		
		protected override void SaveImage(DataTransaction transaction, string filename, Image image)
		{
			Event eventSingleton = DataTableCacheGet.Event;
			
			eventSingleton.CertificateBackground = image;
			eventSingleton.Save(transaction, false, false);
		}
	}
}
