using System;
using System.IO;
using GaldaVio.WinBase;
using GaldaVio.Base;
using GaldaVio.GPS;
using System.Collections.Generic;
using OfficeOpenXml;
using System.Drawing;
using GaldaVio.Constants;
using System.Globalization;
using OfficeOpenXml.Style;
using PdfSharp;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// Summary description for ExportMapView.
	/// </summary>
	public class ExportMapView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCourseVariant>, IWriteFileView, ILicenceRestrictedView
	{
		TextBoxDecimal nwLat;
		TextBoxDecimal nwLon;
		TextBoxDecimal seLat;
		TextBoxDecimal seLon;
		TextBoxInteger zoomLevel;
		DropDownList<MapDrawHelper.BackgroundLayer> backgroundLayer;
		TextBoxBrowseFile overlayMap;
		TextBoxBrowseFile imageFilename;
		CheckBox exportWorldFile;

		/// <summary>
		/// Initializes a new instance of ExportMapView.
		/// </summary>
		/// <param name="application">The WinApplication that is ultimately responsible for this view.</param>
		/// <param name="parentView">The View that called this View.</param>
		public ExportMapView(SiTiming application, View parentView) : base(application, parentView, false)
		{
		}

		/// <summary>
		/// Called after the constructor to allow the view to initialise any expensive resources
		/// </summary>
		protected override void DelayedBuild()
		{
			LayoutPanel nwPanel = new LayoutPanel(this, true);
			nwLat = new TextBoxDecimal(nwPanel);
			nwLat.Label = "NW Lat/Lon";
			nwLon = new TextBoxDecimal(nwPanel);

			LayoutPanel sePanel = new LayoutPanel(this, true);
			seLat = new TextBoxDecimal(sePanel);
			seLat.Label = "SE Lat/Lon";
			seLon = new TextBoxDecimal(sePanel);

			zoomLevel = new TextBoxInteger(this);
			zoomLevel.Label = "Zoom Level";
			// The zoom is limited to 0 to 20; tile positions and image size scale with it.
			zoomLevel.SetMinValue(0);
			zoomLevel.SetMaxValue(20);

			backgroundLayer = new DropDownList<MapDrawHelper.BackgroundLayer>(this);
			backgroundLayer.BlankMode = DropDownListBlankMode.AddBlankOption;
			backgroundLayer.Label = "Background";
			backgroundLayer.Required = false;
			// The background layers offered depend on licences read from the
			// MapBackgroundLayerLicences ini setting.
			backgroundLayer.SetDataDirect(MapDrawHelper.GetBackgroundLayers(new ConnectionString(Application.GetIniSetting("MapBackgroundLayerLicences"))));

			overlayMap = new TextBoxBrowseFile(this, true);
			overlayMap.SetFileExtension(".jpg", ".png");
			overlayMap.Label = "Overlay Map";
			overlayMap.Required = false;

			imageFilename = new TextBoxBrowseFile(this, false);
			imageFilename.Label = "Image Filename";
			imageFilename.SetFileExtension(".png");

			exportWorldFile = new CheckBox(this);
			exportWorldFile.Text = "Export World File? (ESPG3857)";

			Button back = new Button(this);
			back.SetAction(WinAction.Up);
		}

		/// <summary>
		/// Returns the short name describing this view that is displayed in view history.
		/// </summary>
		/// <returns>The short name describing this view that is displayed in view history.</returns>
		public override string GetName()
		{
			return "Export Map";
		}

		#region ILicenceRestrictedView members

		/// <summary>
		/// Returns the Product required to view this screen.
		/// </summary>
		/// <returns>The Product required to view this screen.</returns>
		public LicenceDetails.Products LicenceProductRequired()
		{
			return LicenceDetails.Products.MapExport;
		}

		#endregion

		/// <summary>
		/// Gives the fractional tile position of the NW corner at the chosen zoom, or null while
		/// any input is missing.
		/// </summary>
		private PointDouble TileNWCorner
		{
			get
			{
				if (nwLon.Value != null && nwLat.Value != null && zoomLevel.Value != null)
				{
					return LonLatConversions.WorldToTilePos(new PointDouble(nwLon.ValueAsDouble.Value, nwLat.ValueAsDouble.Value), zoomLevel.Value.Value);
				}

				return null;
			}
		}

		private PointDouble TileSECorner
		{
			get
			{
				if (seLon.Value != null && seLat.Value != null && zoomLevel.Value != null)
				{
					return LonLatConversions.WorldToTilePos(new PointDouble(seLon.ValueAsDouble.Value, seLat.ValueAsDouble.Value), zoomLevel.Value.Value);
				}

				return null;
			}
		}

		#region ExtraValidation Method

		/// <summary>
		/// Order to do extra validation that can't be covered by the standard
		/// IBrowsable methods without having to derive.
		/// </summary>
		/// <returns>Whether to allow the action to continue.</returns>
		protected override bool ExtraValidation()
		{
			bool result = base.ExtraValidation();

			// Limits the export to 90 tiles on each axis, which at 256 px per tile is at most
			// 23040 px per side.
			const int MAX_TILES = 90;
			string errorMsg = "This would result in more than " + MAX_TILES.ToString() + " tiles in this direction.";
			string orderMsg = "The SE corner must lie south and east of the NW corner.";

			PointDouble topLeft = this.TileNWCorner;
			PointDouble bottomRight = this.TileSECorner;
			// The check is skipped while either corner is incomplete; the size on each axis must
			// be at least one pixel and is limited.
			if (topLeft != null && bottomRight != null)
			{
				if ((bottomRight.Y - topLeft.Y) > MAX_TILES)
				{
					seLat.ValidationError = errorMsg;
					result = false;
				}
				else if (Math.Round(256.0 * (bottomRight.Y - topLeft.Y)) < 1)
				{
					seLat.ValidationError = orderMsg;
					result = false;
				}
				if ((bottomRight.X - topLeft.X) > MAX_TILES)
				{
					seLon.ValidationError = errorMsg;
					result = false;
				}
				else if (Math.Round(256.0 * (bottomRight.X - topLeft.X)) < 1)
				{
					seLon.ValidationError = orderMsg;
					result = false;
				}
			}

			return result;
		}

		#endregion

		/// <summary>
		/// Writes the map image to the user's chosen file.
		/// </summary>
		public void WriteFile()
		{
			PointDouble nwCorner = this.TileNWCorner;
			PointDouble seCorner = this.TileSECorner;

			IMap[] overlayMaps = null;
			// An overlay path that does not exist is ignored silently, and the map is drawn
			// without an overlay.
			if (!String.IsNullOrEmpty(overlayMap.Value) && File.Exists(overlayMap.Value))
			{
				MapFromFile overlayMapFromFile = MapFromFile.LoadMap(overlayMap.Value, MapFromFile.WorldFileUnits.OSGridRef);
				overlayMaps = new IMap[] {overlayMapFromFile};
			}

			List <IMapFeature> controlItems = new List<IMapFeature>();
			// add all controls of this course variant that have a position

			foreach (IMapFeature feature in this.DataTableCacheGet.CourseVariant.Controls)
			{
				// Controls without a position cannot be placed on the map, so they are left out.
				if (feature.LonLat != null)
				{
					controlItems.Add(feature);
				}
			}

			// Tiles are 256 px wide, so the size is 256 times the tile span. For example, corners
			// at X 10.5 and 12.25 give 256 × 1.75 = 448 px.
			int imageWidthPx = (int) Math.Round((((double) 256) * (seCorner.X - nwCorner.X)));
			int imageHeightPx = (int) Math.Round((((double) 256) * (seCorner.Y - nwCorner.Y)));

			using (Bitmap bmpMap = new Bitmap(imageWidthPx, imageHeightPx))
			{
				using (Graphics graphMap = Graphics.FromImage(bmpMap))
				{
					Application.MapDrawHelper.DrawImage(graphMap, nwCorner, seCorner, zoomLevel.Value.Value, backgroundLayer.Value, null, overlayMaps, 1.0f, controlItems.ToArray(), null, null, null);
				}

				// Saves the image in the format the Bitmap uses by default, whatever the file
				// extension.
				bmpMap.Save(imageFilename.Value);

				if (exportWorldFile.Value)
				{
					// The world file is based on the NW tile corner in spherical Mercator, which
					// is the top-left pixel of the image.
					PointDouble sphericalNWPoint = LonLatConversions.TileToMercator(nwCorner.X, nwCorner.Y, zoomLevel.Value.Value);

					double pixelSizeMetres = LonLatConversions.MercatorPixelSizeMetres(zoomLevel.Value.Value);

					// The world file uses the image name with its extension replaced by .pgw, so
					// map.png gives map.pgw.
					string worldFilename = imageFilename.Value.Substring(0, imageFilename.Value.Length - Path.GetExtension(imageFilename.Value).Length) + ".pgw";
					using (TextWriter writerWld = new StreamWriter(worldFilename))
					{
						// The six lines are the pixel width, two zero rotation terms, the negative
						// pixel height because Y runs downward, and the top-left X and Y.
						// InvariantCulture keeps the decimal point whatever the user's locale.
						writerWld.WriteLine(pixelSizeMetres.ToString(CultureInfo.InvariantCulture));
						writerWld.WriteLine("0");
						writerWld.WriteLine("0");
						writerWld.WriteLine((-pixelSizeMetres).ToString(CultureInfo.InvariantCulture));
						writerWld.WriteLine(sphericalNWPoint.X.ToString(CultureInfo.InvariantCulture));
						writerWld.WriteLine(sphericalNWPoint.Y.ToString(CultureInfo.InvariantCulture));
					}
				}
			}

			string mapExportMessage = "Image ";
			if (exportWorldFile.Value)
			{
				mapExportMessage += "and world file ";
			}
			mapExportMessage += "exported.";

			Application.ShowMessage(mapExportMessage);
		}
	}
}
