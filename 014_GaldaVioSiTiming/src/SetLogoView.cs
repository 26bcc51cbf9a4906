/*
 * Displays, adds, replaces, exports and deletes one logo image stored against the current event.
 * The abstract base holds the view flow and file handling, while a subclass decides which image it
 * means through ImageName, GetImage and SaveImage. SetLogoView picks the image by logo type and an
 * optional specific use, which must be set before the view is used. Opening the base view without
 * an image sends the user straight into the add view; with an image it shows that image. The
 * export child is offered only when an image exists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using Image = System.Drawing.Image;

namespace GaldaVio.SiTiming
{
    public abstract class SetLogoViewBase : View<SiTiming>, IDeleteView
    {
        private enum AllowedExtension
        {
            jpg,
            jpeg,
            gif,
            png
        }

        /// <summary>
        /// Builds the extension list from the enum names with a leading dot, giving ".jpg",
        /// ".jpeg", ".gif" and ".png"; the same list restricts both the read and the write file
        /// browsers.
        /// </summary>
        private static string[] AllowedExtensions
        {
            get
            {
                List<string> result = new List<string>();
                foreach (AllowedExtension extension in Enum.GetValues(typeof(AllowedExtension)))
                {
                    result.Add("." + extension);
                }
                return result.ToArray();
            }
        }

        /// <summary>
        /// Drops the leading dot and parses the rest as an enum name; both jpg and jpeg map to the
        /// JPEG format. Enum.Parse here is case-sensitive, so ".JPG" throws, and an empty extension
        /// makes Substring throw; the export view catches and logs both.
        /// </summary>
        private static ImageFormat ExtensionToFormat(string extension)
        {
            switch ((AllowedExtension)Enum.Parse(typeof(AllowedExtension), extension.Substring(1)))
            {
                case AllowedExtension.jpg:
                case AllowedExtension.jpeg:
                    return ImageFormat.Jpeg;

                case AllowedExtension.gif:
                    return ImageFormat.Gif;

                case AllowedExtension.png:
                    return ImageFormat.Png;

                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Kept so OpenView can jump straight into the add view when no image exists.
        /// </summary>
        private AddModifyLogoView addModifyView;

        protected abstract String ImageName { get; }

        protected abstract Image GetImage(Event eventObj);

        protected abstract void SaveImage(DataTransaction transaction, Event eventObj, Image image);

        /// <summary>
        /// Offers a file to read plus, for a combined event of more than one event, a choice of
        /// which events the logo applies to.
        /// </summary>
        private class AddModifyLogoView : View<SiTiming>, IReadFileView
        {
            private SetLogoViewBase parentView;
            private bool addCombinedEventOptions;

            private TextBoxBrowseFile logoRead;
            private CheckBoxList<Event> events;

            public AddModifyLogoView(SiTiming application, SetLogoViewBase parentView, bool addCombinedEventOptions)
                : base(application, parentView)
            {
                this.parentView = parentView;
                this.addCombinedEventOptions = addCombinedEventOptions;
            }
            protected override void DelayedBuild()
            {
                logoRead = new TextBoxBrowseFile(this, true);
                logoRead.Label = "Read Image from File";
                logoRead.SetFileExtension(AllowedExtensions);
                events = new CheckBoxList<Event>(this, CheckBoxListStyle.Vertical);
                events.Label = "Events";
                Button read = new Button(this);
                read.SetAction(WinAction.ReadFile);
            }

            /// <inheritdoc />
            public override string GetName()
            {
                // The title reflects whether the current event already has the image: "Add" when
                // it has none, "Modify" when it does.
                string verb;
                if (parentView.GetImage(DataTableCacheGet<Event>()) == null)
                {
                    verb = "Add";
                }
                else
                {
                    verb = "Modify";
                }
                return verb + " " + parentView.ImageName;
            }

            /// <summary>
            /// True only when the view was built with combined event options and the combined event
            /// holds more than one event; for a single event the selector is hidden and not
            /// validated.
            /// </summary>
            private bool UseEventsSelector
            {
                get
                {
                    return addCombinedEventOptions && !DataTableCacheGet<CombinedEvent>().IsSingleEvent;
                }
            }

            protected override void OpenView(bool closingChildView)
            {
                base.OpenView(closingChildView);
                ClearView();

                events.Visible = UseEventsSelector;
                if (UseEventsSelector)
                {
                    // Every event is listed unchecked, then Value is set to the current event, so
                    // the current event starts out ticked.
                    List<CheckBoxList<Event>.CheckBoxListData> eventsData = new List<CheckBoxList<Event>.CheckBoxListData>();
                    foreach (Event @event in DataTableCacheGet<CombinedEvent>().Events)
                    {
                        eventsData.Add(new CheckBoxList<Event>.CheckBoxListData(@event.Name, @event, false));
                    }
                    events.Data = eventsData.ToArray();
                    events.Value = new Event[] { DataTableCacheGet<Event>() };
                }
            }

            protected override bool ExtraValidation()
            {
                bool result = base.ExtraValidation();
                // Applies only while the selector is in use, since a hidden list would otherwise
                // block saving.
                if (UseEventsSelector)
                {
                    if (events.Value.Length == 0)
                    {
                        events.ValidationError = "Please select at least one event.";
                        result = false;
                    }
                }
                return result;                
            }
        }

        private class ExportLogoView : View<SiTiming>, IWriteFileView
        {
            private SetLogoViewBase parentView;

            private TextBoxBrowseFile logoWrite;

            public ExportLogoView(SiTiming application, SetLogoViewBase parentView)
                : base(application, parentView)
            {
                this.parentView = parentView;
            }

            protected override void DelayedBuild()
            {
                logoWrite = new TextBoxBrowseFile(this, false);
                logoWrite.Label = "Write Image to File";
                logoWrite.SetFileExtension(AllowedExtensions);
                Button write = new Button(this);
                write.SetAction(WinAction.WriteFile);
            }

            /// <inheritdoc />
            public override string GetName()
            {
                return "Export Logo";
            }

            /// <inheritdoc />
            protected override bool CanShowView()
            {
                bool result = base.CanShowView();
                if (parentView.GetImage(DataTableCacheGet<Event>()) == null)
                {
                    result = false;
                }
                return result;
            }

            /// <inheritdoc />
            public void WriteFile()
            {
                // The write happens only after validation; save or format errors are logged rather
                // than shown as an image-written message.
                if (ValidateView())
                {
                    try
                    {
                        Image image = parentView.GetImage(DataTableCacheGet<Event>());
                        // The file format comes from the chosen file's extension, so the same
                        // image can be written as JPEG, GIF or PNG.
                        image.Save(logoWrite.Value, ExtensionToFormat(Path.GetExtension(logoWrite.Value)));
                        Application.ShowMessage("Image written.");
                    }
                    catch (Exception ex)
                    {
                        Application.LogException(ex);
                    }
                }
            }
        }

        public SetLogoViewBase(SiTiming application, View parentView, bool addCombinedEventOptions)
            : base(application, parentView)
        {
            AddToNavigationPanel(addModifyView = new AddModifyLogoView(application, this, addCombinedEventOptions));
            AddToNavigationPanel(new ExportLogoView(application, this));
        }

        protected override void DelayedBuild()
        {
            image = new WinBase.Image(this);
        }

        /// <inheritdoc />
        public override string GetName()
        {
            return ImageName;
        }

        /// <summary>
        /// With no image, returning from a child view closes this view too; reopening the add view
        /// here would send the user straight back into the view they just left. Opening fresh with
        /// no image goes straight to the add view.
        /// </summary>
        protected override void OpenView(bool closingChildView)
        {
            base.OpenView(closingChildView);

            if (GetImage(DataTableCacheGet<Event>()) == null)
            {
                if (closingChildView)
                {
                    Application.CloseView();
                }
                else
                {
                    Application.OpenView(addModifyView);
                }
            }
            else
            {
                ClearView();

                DoShowImage(GetImage(DataTableCacheGet<Event>()));
            }
        }

        /// <summary>
        /// Clears the displayed image on close.
        /// </summary>
        protected override void CloseView()
        {
            base.CloseView();

            DoShowImage(null);
        }

        private WinBase.Image image;

        /// <summary>
        /// The image is swapped inside RedrawSmoothly; the using block disposes its result once the
        /// swap is done.
        /// </summary>
        private void DoShowImage(Image image)
        {
            using (RedrawSmoothly())
            {
                this.image.ActualImage = image;
            }
        }

        /// <inheritdoc />
        public override bool DeleteEnabled
        {
            get
            {
                return GetImage(DataTableCacheGet<Event>()) != null;
            }
        }

        /// <summary>
        /// Deleting is a save with a null image; for SetLogoView that removes the stored logo
        /// record if there is one.
        /// </summary>
        private void DeleteImage(DataTransaction transaction)
        {
            SaveImage(transaction, DataTableCacheGet<Event>(), null);
        }
    }

    /// <summary>
    /// The logo is picked by logoType and the optional specificUse; both feed ImageName, GetImage
    /// and SaveImage, so SetLogoTypeAndSpecificUse must be called before the view opens.
    /// </summary>
    public class SetLogoView : SetLogoViewBase
    {
        private EventLogo.LogoType logoType;
        private EventLogo.SpecificUse? specificUse;

        public SetLogoView(SiTiming application, View parentView)
            : base(application, parentView, true)
        {
        }

        protected override string ImageName
        {
            get
            {
                // Builds the name from the formatted logo type plus " Logo", then adds the
                // formatted specific use when one is set.
                string result = CommonFunctions.FormatEnumName(logoType.ToString()) + " Logo";
                if (specificUse != null)
                {
                    result += " " + CommonFunctions.FormatEnumName(specificUse.ToString());
                }
                return result;
            }
        }

        protected override Image GetImage(Event eventObj)
        {
            return EventLogo.GetLogoImage(eventObj, logoType, specificUse);
        }

        protected override void SaveImage(DataTransaction transaction, Event eventObj, Image image)
        {
            // A null image deletes the matching logo if one exists; otherwise the existing record
            // is updated, or a new one is created, and saved within the caller's transaction.
            if (image == null)
            {
                EventLogo eventLogo = EventLogo.GetLogo(eventObj, logoType, specificUse);
                if (eventLogo != null)
                {
                    eventLogo.Delete(transaction);
                }
            }
            else
            {
                EventLogo eventLogo = EventLogo.GetLogo(eventObj, logoType, specificUse);
                if (eventLogo == null)
                {
                    eventLogo = new EventLogo(eventObj, logoType, specificUse);
                }
                eventLogo.Image = image;
                eventLogo.Save(transaction, false);
            }
        }

        public void SetLogoTypeAndSpecificUse(EventLogo.LogoType logoType, EventLogo.SpecificUse? specificUse)
        {
            this.logoType = logoType;
            this.specificUse = specificUse;
        }
    }
}
