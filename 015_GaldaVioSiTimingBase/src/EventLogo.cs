/*
 * Stores event logo images as rows of the EventLogo table, each tied to one Event and classified
 * by a logo type and an optional specific use. The static queries build SQL with SqlBuilder,
 * filtering on the event ID (and on type and specific use in GetLogo), and create each row through
 * a factory that binds it to the same Event. GetAllLogos sorts its results in memory, while
 * GetLogo returns the first match or null, which SaveValidate reuses to stop a second logo of a
 * type that allows only one. The stored filename's extension picks both the MIME type and the
 * encoding Render uses. GetPatches adds the table and its two later columns in patch order.
 */
namespace GaldaVio.SiTimingBase {
    using System;
    using System.IO;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Collections.Generic;

    using GaldaVio.Data;
    using GaldaVio.Base;
   
    public class EventLogo : DataTable<SiTimingDatabase>, IHTMLFile {
        /// <summary>
        /// Values are stored in the LogoType column as their int cast, so reordering or inserting
        /// members changes what existing rows mean.
        /// </summary>
        public enum LogoType {
            Scoreboard, // landscape, needs transparency
            PrintBannerNarrow, // goes at top of print
            ScoreboardWithResultHighlight,
            PrintHeaderBanner,
            PrintHeaderLeft,
            PrintHeaderRight,
            PrintFooter,
            SplitsAdvertising,
            HtmlSkin
        }

        /// <summary>
        /// Stored as an int in the nullable SpecificUse column; a null column means the general
        /// logo of that type.
        /// </summary>
        public enum LogoSpecificUse {
            CombinedEvent // logo for event name on combined events, if set, then use for that instead of default
        }

        /// <summary>
        /// Member names double as the literal extension text: AllowedExtensions prefixes a dot, and
        /// ExtensionToFormat and ContentType parse the text after the dot with Enum.Parse, which by
        /// default matches case, so "JPG" would not parse.
        /// </summary>
        private enum AllowedExtension {
            jpg,
            jpeg,
            gif,
            png
        }

        private Event eventObj;

        private DataFieldGuid eventId;
        private DataFieldInt logoType;
        private DataFieldImage image;
        private DataFieldIntNullable specificUse;
        private DataFieldStringNullable filename;
        private DataIndex index1;

        public static EventLogo[] GetAllLogos(Event eventObj) {
            var commandBuilder = new SqlBuilder();
            var logoSample = new EventLogo(eventObj);
            commandBuilder.AddSimpleSelect(logoSample);
            commandBuilder.Append(" WHERE ");
            commandBuilder.AddWhereEquals(logoSample.eventId, eventObj.ID);
            var logos = GetDataSet(eventObj.Database, commandBuilder, () => new EventLogo(eventObj), null);

            // sort order
            Array.Sort(
                logos,
                (x, y) => {
                    // Sort order is type first, then a logo without a specific use before one with
                    // it, then the specific use value, then filename. For example, two Scoreboard
                    // logos, one plain and one CombinedEvent, give s = -1 with the plain one as x,
                    // so it comes first.
                    int s = x.Type.CompareTo(y.Type);
                    if (s == 0) {
                        if (!x.SpecificUse.HasValue && !y.SpecificUse.HasValue) {
                            s = 0;
                        } else if (x.SpecificUse.HasValue && !y.SpecificUse.HasValue) {
                            s = 1;
                        } else if (!x.SpecificUse.HasValue && y.SpecificUse.HasValue) {
                            s = -1;
                        } else {
                            s = x.SpecificUse.Value.CompareTo(y.SpecificUse.Value);
                        }
                    }
                    if (s == 0) {
                        // then by filename alphabetically
                        s = x.FilenameNoPath.CompareTo(y.FilenameNoPath);
                    }
                    return s;
                });

            return logos;
        }

        public static EventLogo GetById(Event eventObj, Guid id) {
            return GetRowById(eventObj.Database, id, () => new EventLogo(eventObj));
        }

        /// <summary>
        /// Returns only the first row the query yields; callers get null when the event has no logo
        /// of that type and use.
        /// </summary>
        public static EventLogo GetLogo(Event eventObj, LogoType logoType, LogoSpecificUse? specificUse) {
            var commandBuilder = new SqlBuilder();
            var logoSample = new EventLogo(eventObj);
            commandBuilder.AddSimpleSelect(logoSample);
            commandBuilder.Append(" WHERE ");
            commandBuilder.AddWhereEquals(logoSample.eventId, eventObj.ID);
            commandBuilder.Append(" AND ");
            commandBuilder.AddWhereEquals(logoSample.logoType, logoType);
            commandBuilder.Append(" AND ");
            if (specificUse.HasValue) {
                commandBuilder.AddWhereEquals(logoSample.specificUse, specificUse.Value);
            } else {
                commandBuilder.AddWhereEquals(logoSample.specificUse, null);
            }
            var foundLogos = GetDataSet(eventObj.Database, commandBuilder, () => new EventLogo(eventObj), null);
            if (foundLogos.Length == 0) {
                return null;
            } else {
                return foundLogos[0];
            }
        }

        /// <summary>
        /// Leaving specificUse at its null default asks for the general logo, not a combined event
        /// one.
        /// </summary>
        public static Image GetLogoImage(Event eventObj, LogoType logoType, LogoSpecificUse? specificUse = null) {
            var logo = GetLogo(eventObj, logoType, specificUse);
            if (logo == null) {
                return null;
            } else {
                return logo.Image;
            }
        }

        /// <summary>
        /// HtmlSkin is the only type for which SaveValidate skips its one-per-type check.
        /// </summary>
        public static bool LogoTypeMultipleAllowed(LogoType logoType) {
            switch (logoType) {
                case LogoType.HtmlSkin:
                    return true;
                default: 
                    return false;
            }
        }

        /// <summary>
        /// A CombinedEvent logo is allowed only when the combined event is not a single event, and
        /// then for every type except ScoreboardWithResultHighlight and SplitsAdvertising.
        /// </summary>
        public static bool SpecificUseAllowed(CombinedEvent combinedEvent, LogoType logoType, LogoSpecificUse specificUse) {
            switch(specificUse) {
                case LogoSpecificUse.CombinedEvent:
                    if (combinedEvent.IsSingleEvent) {
                        return false;
                    }
                    switch (logoType) {
                        case LogoType.Scoreboard:
                        case LogoType.PrintBannerNarrow:
                        case LogoType.PrintHeaderBanner:
                        case LogoType.PrintHeaderLeft:
                        case LogoType.PrintHeaderRight:
                        case LogoType.PrintFooter:
                        case LogoType.HtmlSkin:
                            return true;
                        default:
                            return false;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Builds a new array on each call, in enum order: ".jpg", ".jpeg", ".gif", ".png".
        /// </summary>
        public static string[] AllowedExtensions {
            get {
                var l = new List<string>();
                foreach (AllowedExtension ae in Enum.GetValues(typeof(AllowedExtension))) {
                    l.Add("." + ae);
                }
                return l.ToArray();
            }
        }

        public static ImageFormat ExtensionToFormat(string extension) {
            // The extension must include its leading dot, which Substring(1) strips: ".png"
            // becomes "png" and maps to Png. An empty string makes Substring throw, and any text
            // that is not an enum member makes Enum.Parse throw.
            switch ((AllowedExtension) Enum.Parse(typeof(AllowedExtension), extension.Substring(1))) {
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
        /// Creates the column descriptors for one row with no values beyond the event ID.
        /// PatchNumberCreated records the patch that added a later column, matching the patch list
        /// in GetPatches.
        /// </summary>
        internal EventLogo(Event eventObj) : base(eventObj.Database, "EventLogo", true) {
            this.eventObj = eventObj;
            this.eventId = new DataFieldGuid(this, "EventID", eventObj);
            this.eventId.Value = eventObj.ID;
            this.logoType = new DataFieldInt(this, "LogoType");
            this.image = new DataFieldImage(this, "Image");
            this.specificUse = new DataFieldIntNullable(this, "SpecificUse");
            this.specificUse.PatchNumberCreated = 255;
            this.filename = new DataFieldStringNullable(this, "Filename", 255, false);
            this.filename.PatchNumberCreated = 303;
            // Index 1 covers event and logo type together.
            this.index1 = new DataIndex(this, 1, true, eventId, logoType);
        }

        public EventLogo(Event eventObj, LogoType logoType, LogoSpecificUse? specificUse)
            : this(eventObj) {
            this.logoType.Value = (int)logoType;
            // A null specific use leaves the column unset, which marks the general logo of this
            // type.
            if (specificUse != null) {
                this.specificUse.Value = (int)specificUse.Value;
            }
        }

        protected override DataTable ParentObject {
            get { return eventObj; }
        }

        public Event Event {
            get { return eventObj; }
        }

        public override DataCollection[] Collections {
            get { return null; }
        }

        public override string RecordRepresentation {
            get {
                // Gives, for example, the formatted PrintHeaderLeft name, followed by a space and
                // the formatted specific use name when one is set.
                var s = CommonFunctions.FormatEnumName(((LogoType) this.logoType.Value).ToString());
                if (this.specificUse.Value != null) {
                    s = s + " " + CommonFunctions.FormatEnumName(((LogoSpecificUse) this.specificUse.Value.Value).ToString());
                }
                return s;
            }
        }

        public LogoType Type {
            get { return (LogoType) this.logoType.Value; }
        }

        public LogoSpecificUse? SpecificUse {
            get { return specificUse.Value == null ? (LogoSpecificUse?) null : (LogoSpecificUse) specificUse.Value.Value; }
        }

        public Image Image {
            get { return this.image.ValueAsImage; }
            set { this.image.ValueAsImage = value; }
        }

        public string FilenameNoPath {
            get { return this.filename.Value; }
            set { this.filename.Value = value; }
        }

        public string ContentType { // https://stackoverflow.com/questions/1029740/get-mime-type-from-filename-extension
            get {
                // Uses the same extension parsing as ExtensionToFormat, so a filename with no
                // extension gives an empty string and Substring throws.
                switch (( AllowedExtension)Enum.Parse(typeof(AllowedExtension), Path.GetExtension(FilenameNoPath).Substring(1))) {
                    case AllowedExtension.jpg:
                    case AllowedExtension.jpeg:
                        return "image/jpeg";
                    case AllowedExtension.gif:
                        return "image/gif";
                    case AllowedExtension.png:
                        return "image/png";
                    default:
                        throw new ArgumentException();
                }
            }
        }

        public void Render(Stream stream) {
            // The encoding follows the stored filename's extension, so the bytes written are
            // re-encoded from the decoded Image rather than copied from storage.
            this.Image.Save(stream, ExtensionToFormat(Path.GetExtension(FilenameNoPath)));
        }

        /// <summary>
        /// Compares the raw stored bytes, first by length and then byte by byte, so two visually
        /// equal images in different encodings count as different.
        /// </summary>
        internal bool ImageSameAs(EventLogo other) {
            if (this.image.Value.Length != other.image.Value.Length) {
                return false;
            }
            for (int i = 0; i < this.image.Value.Length; i++) {
                if (this.image.Value[i] != other.image.Value[i]) {
                    return false;
                }
            }
            return true;
        }

        protected override void SaveValidate() {
            base.SaveValidate();
            // Checked only for new rows, and only once the database has reached patch 255, because
            // GetLogo filters on the SpecificUse column that this patch creates.
            if (this.IsNewRecord && this.Database.DatabasePatchNumber >= 255 && !LogoTypeMultipleAllowed(this.Type)) {
                if (GetLogo(this.eventObj, this.Type, this.SpecificUse) != null) {
                    throw new ApplicationException("Cannot have more than one logo of the same type.");
                }
            }
        }

        protected override Database.Patch[] GetPatches() {
            // Patch numbers must match the PatchNumberCreated values set in the constructor: 252
            // creates the table, 255 adds SpecificUse and 303 adds Filename.
            return new List<Database.Patch>(base.GetPatches()) {
                CreatePatch(252, base.CreateTable),
                CreatePatch(255, specificUse.CreateField),
                CreatePatch(303, filename.CreateField)
            }.ToArray();
        }
    }
}
