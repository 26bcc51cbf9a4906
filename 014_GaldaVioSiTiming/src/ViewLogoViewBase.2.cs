/*
 * Shows a stored logo image in a view and gives it two child views: one replaces the image from a
 * file, and one writes it to a file. Concrete subclasses supply the image name, how the image is
 * loaded, and how it is saved. Both child views reach that storage through their reference to this
 * parent. The image is loaded when the view opens and cleared when it closes, and deleting saves a
 * null image and filename through the same SaveImage path.
 */
using System;
using System.Drawing;
using GaldaVio.Data;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using System.IO;
using Image = System.Drawing.Image;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// a view for displaying an EventLogo - typically containing two sub-views,  one that allows
    /// modifying the image via upload, and one to export it.
    /// </summary>
    public abstract class ViewLogoViewBase : View<SiTiming>, IDeleteView
    {
        /// <summary>
        /// Kept so the modify sub-view is reachable after it has been added to the navigation
        /// panel.
        /// </summary>
        ModifyLogoView modifyView;
        GaldaVio.WinBase.Image image;


        /// <summary>
        /// Used as this view's name and as the suffix of both child view names, such as "Modify "
        /// plus this value.
        /// </summary>
        protected abstract string ImageName { get; } 

        /// <summary>
        /// returns the image currently in the database
        /// </summary>
        /// <returns></returns>
        protected abstract Image GetImage();

        /// <summary>
        /// tells the implementing view to save the image to the database
        /// </summary>
        /// <param name="image"></param>
        protected abstract void SaveImage(DataTransaction transaction, string filename, Image image);

        public ViewLogoViewBase(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            // Child views are created in the constructor and added to the navigation panel, so
            // they exist before the image control is built in DelayedBuild.
            AddToNavigationPanel(modifyView = new ModifyLogoView(application, this));

            AddToNavigationPanel(new ExportLogoView(application, this));
        }


        protected override void DelayedBuild()
        {
            image = new GaldaVio.WinBase.Image(this);
        }

        public override string GetName()
        {
            return ImageName;
        }

        /// <summary>
        /// Returning true asks the base view to show its data again when it is reopened from a
        /// child view, which reloads the image after the modify view has stored a new one.
        /// </summary>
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

            // The image is fetched from the subclass each time data is shown, so it reflects the
            // latest saved version.
            DoShowImage(GetImage());
        }

        protected override void CloseView()
        {
            base.CloseView();
            // The image is cleared after the base close runs, so a closed view does not keep
            // showing it.
            DoShowImage(null);
        }

        void DoShowImage(Image image)
        {
            // The control update is wrapped in RedrawSmoothly instead of assigning ActualImage
            // directly.
            RedrawSmoothly(delegate()
                {
                    this.image.ActualImage = image;
                });
        }


        public void DeleteData()
        {
            // Deletion is expressed as saving a null filename and null image inside a transaction;
            // what that stores is decided by the subclass's SaveImage.
            Application.DataBase.Transaction(transaction => SaveImage(transaction, null, null));
        }

        class ModifyLogoView : AddModifyLogoViewBase
        {
            ViewLogoViewBase parentView;
            public ModifyLogoView(SiTiming application, ViewLogoViewBase parentView)
                : base(application, parentView)
            {
                this.parentView = parentView;
            }

            public override string GetName()
            {
                return "Modify " + parentView.ImageName;
            }

            protected override void SaveImage(DataTransaction transaction, string filename, Image image)
            {
                // Forwards to the enclosing view's abstract SaveImage, so the file reading done by
                // AddModifyLogoViewBase is stored by the concrete parent.
                parentView.SaveImage(transaction, filename, image);
            }

        }

        class ExportLogoView : View<SiTiming>, IWriteFileView
        {
            ViewLogoViewBase parentView;
            TextBoxBrowseFile logoWrite;

            /// <summary>
            /// constructor
            /// </summary>
            /// <param name="application"></param>
            /// <param name="parentView"></param>
            public ExportLogoView(SiTiming application, ViewLogoViewBase parentView)
                : base(application, parentView, false)
            {
                this.parentView = parentView;
            }


            protected override void DelayedBuild()
            {
                // The second argument is false here, while the read view passes true; both
                // restrict the file to EventLogo.AllowedExtensions.
                logoWrite = new TextBoxBrowseFile(this, false);
                logoWrite.Label = "Write Image to File";
                logoWrite.SetFileExtension(EventLogo.AllowedExtensions);

                Button buttonWrite = new Button(this);
                buttonWrite.SetAction(WinAction.WriteFile);

            }

            public override string GetName()
            {
                return "Export " + parentView.ImageName;
            }

            public void WriteFile()
            {
                if (ValidateView())
                {
                    // write file
                    try
                    {
                        // Any exception while fetching or saving the image is caught and logged,
                        // and then the success message is skipped. The file format is chosen from
                        // the target file's extension.
                        Image imageToWrite = parentView.GetImage();
                        imageToWrite.Save(logoWrite.Value, EventLogo.ExtensionToFormat(Path.GetExtension(logoWrite.Value)));
                        Application.ShowMessage("Image written.");
                    }
                    catch (Exception ex)
                    {
                        Application.LogException(ex);
                    }

                }

            }
        }
    }
}
