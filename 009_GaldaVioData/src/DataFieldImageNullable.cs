/*
 * Holds a nullable varbinary(MAX) column value as a byte array, with an original copy so the field
 * can report whether it changed since the last write-back. Callers read or set the bytes directly,
 * or go through ValueAsImage, which encodes an Image into bytes and decodes bytes back into an
 * Image. XmlValue turns the bytes into comma-separated hex text and back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace GaldaVio.Data
{
    // Field wrapper for SQL varbinary field
    public class DataFieldImageNullable : DataField
    {
        // Byte array for database, null when not set.
        private byte[] value;
        private byte[] oldValue;

        public DataFieldImageNullable(DataTable table, String strName, Boolean calculatedField = false)
            : base(table, strName, "varbinary(MAX)", true, calculatedField, null, false)
        {
            // Apply the default value.
            ApplyDefaultValue();
        }

        // Value
        public byte[] Value
        {
            get { return (value); }
            set { this.value = value; }
        }

        /// <summary>
        /// Nothing is cached here, so each get decodes a new Image from the current bytes.
        /// </summary>
        public Image ValueAsImage
        {
            get
            {
                if (value == null) return null;
                MemoryStream memoryStream = new MemoryStream();
                memoryStream.Write(value, 0, value.Length);
                // Rewind after writing, otherwise Image.FromStream would start reading at the end
                // of the stream.
                memoryStream.Position = 0;
                return Image.FromStream(memoryStream);
            }
            set 
            {
                if (value == null)
                {
                    this.value = null;
                    return;
                }
                // An image built in memory reports MemoryBmp as its raw format and is stored as
                // PNG. Any other image is saved in the format it was loaded from.
                using (MemoryStream oStream = new MemoryStream()) 
                {
                    // We want a img. Save it in raw format, or PNG for in-memory bitmaps.
                    value.Save(oStream, value.RawFormat.Equals(ImageFormat.MemoryBmp) ? ImageFormat.Png : value.RawFormat);
                    this.value = oStream.ToArray();
                }
            }
        }

        public byte[] OldValue { get { return (this.oldValue); } }

        // Reset the field.
        internal override bool GotDefaultValue()
        {
            return false;
        }

        internal override void ApplyDefaultValue()
        {
            this.value = null;
            this.oldValue = null;
        }

        internal override void SetFieldValue(object value)
        {
            if (value == null)
            {
                this.value = null;
                return;
            }

            this.value = (byte[])value;
        }

        // Write back done. The new values is the old values now.
        internal override void SetOldValue()
        {
            this.oldValue = this.value;
        }

        public override bool Changed
        {
            // Compares array references, not contents. Assigning a new array with the same bytes
            // counts as changed, while editing bytes inside the current array does not.
            get { return (this.value != this.oldValue); }
        }

        // Fields to objects for Sql.
        internal override object SqlValue()
        {
            return (this.value);
        }

        // Field to XML string.
        internal override string XmlValue
        {
            get
            {
                if (Value == null) return null;
                // Each byte is written as lowercase hex without padding, so bytes 10 and 255
                // become "a,ff".
                List<String> strValues = new List<String>();
                foreach (byte btValue in this.Value)
                {
                    strValues.Add(btValue.ToString("x"));
                }
                return String.Join(",", strValues.ToArray());
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    this.Value = null;
                    return;
                }

                // Empty pieces from doubled or trailing commas are dropped. A piece that is not
                // hex, or is above ff, makes byte.Parse throw.
                List<byte> byteValues = new List<byte>();
                foreach (String hexValue in value.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                {
                    byteValues.Add(byte.Parse(hexValue, System.Globalization.NumberStyles.HexNumber));
                }
                this.value = byteValues.ToArray();
            }
        }
    }
}
