/*
 * Wraps a MapControl with a background-layer drop-down, an overlay map loader and an opacity spin
 * box; a change to any of these redraws the map through RefreshMap. Features given to
 * SetMapFeatures are stored and applied again on every refresh, together with the chosen
 * background and overlay. Right-clicks are passed to a handler set through RightClick, if one is
 * set.
 */
namespace GaldaVio.SiTiming {
	using System.Collections.Generic;
	using GaldaVio.Base;
	using GaldaVio.Data;
	using GaldaVio.Constants;
	using GaldaVio.GPS;
	using GaldaVio.WinBase;
	
	public class MapControlWithMapSelector {

		private DropDownList<MapDrawHelper.BackgroundLayer> backgroundLayer;
		private MapFromFileLoader mapfromFileLoader;
		private SpinBox opacity;
		private MapControl mapControl;
		private IMapFeature[] features;

		private MapControl.RightClick rightClick;

		public MapControlWithMapSelector(View view) {
			//backgroundLayer
			this.backgroundLayer = new DropDownList<MapDrawHelper.BackgroundLayer>(view);
			this.backgroundLayer.BlankMode = DropDownListBlankMode.AddBlankOption;
			this.backgroundLayer.Label = "Background";
			this.backgroundLayer.ChangeDelegate = this.ChangeBaseLayer;
			this.backgroundLayer.Required = false;
			// The background layers are built from the MapBackgroundLayerLicences ini setting.
			this.backgroundLayer.SetDataDirect(MapDrawHelper.GetBackgroundLayers(new ConnectionString(view.Application.GetIniSetting("MapBackgroundLayerLicences"))));

			//mapfromFileLoader
			this.mapfromFileLoader = new MapFromFileLoader(view, "Overlay Map");
			this.mapfromFileLoader.Required = false;
			this.mapfromFileLoader.Change = this.ChangeOverlayMap;

			//opacity
			this.opacity = new SpinBox(this.mapfromFileLoader);
			this.opacity.Text = "Opacity %";
			this.opacity.SetRange(100, 5, 100, 5);
			this.opacity.ChangeDelegate = this.ChangeOpacity;

			//mapControl
			this.mapControl = new MapControl(view, delegate(PointDouble lonLat) {
				if(this.rightClick != null) {
					this.rightClick(lonLat);
				}
			});
		}

		private void ChangeBaseLayer() {
			this.RefreshMap();
		}

		private void ChangeOverlayMap() {
			this.RefreshMap();
		}

		private void ChangeOpacity() {
			this.RefreshMap();
		}

		public void SetMapFeatures(IMapFeature[] features, bool alsoSetInitialLocation) {
			List<IMapFeature> featuresList = new List<IMapFeature>();
			List<PointDouble> pointList = new List<PointDouble>();
			foreach(IMapFeature feature in features) {
				// Features without a position are dropped both from drawing and from the points
				// used for the initial view.
				if(feature.LonLat != null) {
					featuresList.Add(feature);
					pointList.Add(feature.LonLat);
				}
			}
			this.features = featuresList.ToArray();

			if(alsoSetInitialLocation) {
				this.mapControl.SetInitialFromAllPoints(pointList.ToArray());
			}
		}

		public void SetTrack(MapTrackpoint[] track, MapTrackpoint[] trackFeatures) {
			this.mapControl.SetTrack(track, trackFeatures);
		}

		public void RefreshMap() {
			//Background
			this.mapControl.SetBackgroundLayer(this.backgroundLayer.Value, null);

			//Course
			this.mapControl.SetCourse(this.features);

			//From File
			MapFromFile map = this.mapfromFileLoader.LoadMap();
			// SetMaps is called only when the loader returns a map.
			if(map != null) {
				// The percentage becomes a fraction; for example 60 gives 0.6.
				float transparentFraction = this.opacity.Value/100F;
				this.mapControl.SetMaps(transparentFraction, new GaldaVio.GPS.IMap[] { map });
			}

			//Update
			this.mapControl.RefreshMap();
		}

		public MapControl.RightClick RightClick {
			set {
				this.rightClick = value;
			}
		}
	}
}
