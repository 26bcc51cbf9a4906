using System;
using System.Linq;
using GaldaVio.Base;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;
using Image = System.Drawing.Image;

namespace GaldaVio.SiTiming
{
    public abstract class AddModifyLogoViewBase : View<SiTiming>, IReadFileView
    {
        private TextBoxBrowseFile logoRead;

        protected abstract void SaveImage(DataTransaction transaction, string filename, Image image);

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="application"></param>
        /// <param name="parentView"></param>
        public AddModifyLogoViewBase(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            logoRead = new TextBoxBrowseFile(this, true);
            logoRead.Label = "Read Image from File";
            logoRead.SetFileExtension(EventLogo.AllowedExtensions);

            Button buttonRead = new Button(this);
            buttonRead.SetAction(WinAction.ReadFile);

        }

        //* ==========================================================================
        //* This service is called by the read file button click event
        //* ==========================================================================
        /// <summary>
        /// Provides a service to read data from a file. This services method may
        /// also return without action if the concrete element isn't a file reader.
        /// </summary>
        /// <remarks>
        /// Interface implementation.
        /// </remarks>
        public void ReadFile()
        {
            // ValidateView gates the read so that an empty or invalid path never reaches
            // Image.FromFile.
            if (ValidateView())
            {
                Image image = null;

                try
                {
                    // Image.FromFile keeps the file locked for as long as the image is alive. The
                    // image is passed to SaveImage rather than disposed here.
                    image = Image.FromFile(logoRead.Value);
                }
                catch (Exception ex)
                {
                    // A file that is missing or is not an image is only logged; image stays null
                    // and nothing is saved.
                    Application.LogException(ex);
                }

                if (image != null)
                    Application.Database.RunTransaction(transaction => SaveImage(transaction, Path.GetFileName(logoRead.Value), image), null, Application.LogException);

            }

        }
    }
}
