/*
 * Holds a non-nullable varbinary(MAX) image column as a byte array. It converts to and from
 * System.Drawing images, and to a comma-separated hex form for XML backups.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;

namespace GaldaVio.Data
{
	public class DataFieldImage : DataField
	{
		private byte[] value;
		private byte[] oldValue;

		public DataFieldImage(DataTable table, string strName, bool calculatedField = false)
			: base(table, strName, "varbinary(MAX)", false, calculatedField)
		{
			ApplyDefaultValue();
		}

		public byte[] Value
		{
			get { return value; }
			set { this.value = value; }
		}
		public Image ValueAsImage
		{
			get
			{
				// The stream is left open, because an Image made from a stream needs that stream
				// for as long as the image lives.
				MemoryStream fileMemoryStream = new MemoryStream();
				fileMemoryStream.Write(value, 0, value.Length);
				fileMemoryStream.Position = 0;
				return Image.FromStream(fileMemoryStream);
			}
			set
			{
				using (MemoryStream fileMemoryStream = new MemoryStream())
				{
					// An in-memory bitmap has no file format to be saved in, so it is stored as
					// PNG.
					value.Save(fileMemoryStream, value.RawFormat.Equals(ImageFormat.MemoryBmp) ? ImageFormat.Png : value.RawFormat);
					this.value = fileMemoryStream.ToArray();
				}
			}
		}
		public byte[] OldValue
		{
			get { return oldValue; }
		}

		internal override bool GotDefaultValue()
		{
			return false;
		}
		internal override void ApplyDefaultValue()
		{
			value = null;
			oldValue = null;
		}
		internal override void SetFieldValue(object value)
		{
			this.value = (byte[])value;
		}
		internal override void SetOldValue()
		{
			oldValue = value;
		}
		public override bool Changed
		{
			// Compares array references, so assigning a new array with the same bytes counts as a
			// change.
			get { return value != oldValue; }
		}
		internal override object SqlValue()
		{
			return value;
		}

		internal override string XmlValue
		{
			get { List<string> result = new List<string>();
				foreach (byte b in Value)
					result.Add(b.ToString("x"));
				return String.Join(",", result.ToArray());
			}
			set
			{
				List<byte> result = new List<byte>();
				foreach (string str in value.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
					result.Add(byte.Parse(str, NumberStyles.HexNumber));
				this.value = result.ToArray();
			}
		}
	}
}
