/*
 * Base for views that display one stored image and let the user replace, export or delete it. The
 * constructor adds two nested child views to the navigation panel. ModifyLogoView forwards the
 * image it loads to this view's SaveImage, and ExportLogoView writes GetImage's result to a file
 * in the format chosen by its extension. The display control is filled from GetImage when data is
 * shown and emptied on close. Delete stores a null image through SaveImage and passes
 * DataTableCacheDeleted to the transaction helper.
 */
using System;
using System.Drawing;
using System.IO;

using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

using Image = System.Drawing.Image;

namespace GaldaVio.SiTiming
{
	public abstract class ViewLogoViewBase<T> : View<SiTiming, SiTimingDatabase, T>, IDeleteView where T : DataTableCacheGetSingleton
	{
		private ModifyLogoView modifyView;
		/// <summary>
		/// This is a WinBase display control, not a System.Drawing.Image, which is why DoShowImage
		/// writes this.image to tell it apart from its parameter.
		/// </summary>
		private GaldaVio.WinBase.Image image;
		
		public ViewLogoViewBase(SiTiming application, View parentView) 
			: base(application, parentView, false)
		{
			// The field keeps the modify view, while the export view is referenced only by the
			// navigation panel.
			AddToNavigationPanel(modifyView = new ModifyLogoView(application, this));
			AddToNavigationPanel(new ExportLogoView(application, this));
		}
		
		protected override void DelayedBuild()
		{
			image = new GaldaVio.WinBase.Image(this);
		}
		
		protected abstract string ImageName
		{ get; }
		
		public override string GetName()
		{
			return ImageName;
		}
		
		protected override bool OpenViewFromChildReshowData
		{
			get
			{
				return true;
			}
		}
		
		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			
			DoShowImage(GetImage());
		}
		
		protected override void CloseView()
		{
			base.CloseView();
			
			DoShowImage(null);
		}
		
		/// <summary>
		/// The assignment runs inside RedrawSmoothly, and a null argument, as CloseView passes,
		/// empties the control.
		/// </summary>
		private void DoShowImage(Image image)
		{
			RedrawSmoothly(delegate
			{
				this.image.ActualImage = image;
			});
		}
		
		protected abstract Image GetImage();
		
		public void Delete()
		{
			RunTransactionDeleteShowErrorOrClose(delegate(DataTransaction transaction)
			{
				// A null file name and image make the subclass's SaveImage clear what it stores.
				SaveImage(transaction, null, null);
			}, DataTableCacheDeleted);
		}
		
		protected abstract void SaveImage(DataTransaction transaction, string filename, Image image);
		
		protected abstract void DataTableCacheDeleted();
		
		private class ModifyLogoView : AddModifyLogoViewBase<T>
		{
			private ViewLogoViewBase<T> parentView;
			
			public ModifyLogoView(SiTiming application, ViewLogoViewBase<T> parentView) : base(application, parentView)
			{
				this.parentView = parentView;
			}
			
			public override string GetName()
			{
				return "Modify " + parentView.ImageName;
			}
			
			/// <summary>
			/// A replacement goes through the same SaveImage that Delete uses, so the subclass
			/// alone decides where the image is kept.
			/// </summary>
			protected override void SaveImage(DataTransaction transaction, string filename, Image image)
			{
				parentView.SaveImage(transaction, filename, image);
			}
		}
		
		private class ExportLogoView : View<SiTiming, SiTimingDatabase, T>, IWriteFileView
		{
			private ViewLogoViewBase<T> parentView;
			private TextBoxBrowseFile logoWrite;
			
			public ExportLogoView(SiTiming application, ViewLogoViewBase<T> parentView) : base(application, parentView, false)
			{
				this.parentView = parentView;
			}

			protected override void DelayedBuild()
			{
				logoWrite = new TextBoxBrowseFile(this, false);
				logoWrite.Label = "Write Image to File";
				logoWrite.SetFileExtension(EventLogo.AllowedExtensions);

				Button saveButton = new Button(this);
				saveButton.SetAction(WinAction.WriteFile);
			}
			
			public override string GetName()
			{
				return "Export " + parentView.ImageName;
			}
			
			public void WriteFile()
			{
				if(ValidateView())
				{
					try
					{
						Image image = parentView.GetImage();
						// The extension is passed with its leading dot, so out.png gives .png to
						// ExtensionToFormat.
						image.Save(logoWrite.Value, EventLogo.ExtensionToFormat(Path.GetExtension(logoWrite.Value)));
						Application.ShowMessage("Image written.");
					}
					catch(Exception e)
					{
						// Any failure in reading or writing is only logged, and the success
						// message is then not shown.
						Application.LogException(e);
					}
				}
			}
		}
	}
}
