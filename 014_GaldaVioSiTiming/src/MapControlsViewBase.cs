/*
 * Abstract map view for a set of controls supplied by a subclass through the Controls property.
 * Features without coordinates are filtered out; the map is fitted to the remaining points when
 * the view opens and then redrawn. RefreshMap applies the chosen background layer, the filtered
 * course and an optional overlay image, and runs again whenever the background or overlay field
 * changes. Opening the view needs the Map licence product.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using System.Windows.Forms;
using GaldaVio.WinBase;
using GaldaVio.GPS;
using System.IO;
using View = GaldaVio.WinBase.View;

namespace GaldaVio.SiTiming
{
    public abstract class MapControlsViewBase : View<SiTiming>, ILicenceRestrictedView
    {
        private ComboBox3<MapDrawHelper.BackgroundLayer?> backgroundLayer;
        private TextBoxBrowseFile overlayMap;
        private MapControl mapControl;

        public MapControlsViewBase(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }
        protected override void DelayedBuild()
        {
            backgroundLayer = new ComboBox3<MapDrawHelper.BackgroundLayer?>(this);
            // Forced blank entry and Required false let the user pick no background, in which case
            // a null layer is passed to the map.
            backgroundLayer.BlankMode = ComboBoxBlankMode.Force;
            backgroundLayer.Label = "Background";
            backgroundLayer.ChangeDelegate = ChangeBaseLayer;
            backgroundLayer.Required = false;
            backgroundLayer.SetDataDirect(CommonFunctions.GetEnumData<MapDrawHelper.BackgroundLayer?>(typeof(MapDrawHelper.BackgroundLayer)));
            overlayMap = new TextBoxBrowseFile(this, true);
            // The overlay accepts .jpg and .png images only.
            overlayMap.SetFileExtension(".jpg", ".png");
            overlayMap.Label = "Overlay Map";
            overlayMap.ChangeDelegate = ChangeOverlayMap;
            overlayMap.Required = false;
            // Right-clicks go to the virtual RightClick handler, which does nothing unless a
            // subclass overrides it.
            mapControl = new MapControl(this, RightClick);
        }
        public LicenceDetails.Products LicenceProductRequired()
        {
            return LicenceDetails.Products.Map;
        }
        protected override void OpenView(bool closingChildView)
        {
            base.OpenView(closingChildView);

            ClearView();

            List<PointDouble> lonLats = new List<PointDouble>();

            foreach (IMapFeature mapFeature in GetFilteredControls())
            {
                lonLats.Add(mapFeature.LonLat);
            }

            // Fits the initial view to the filtered points before the first draw, so the map opens
            // on the controls.
            mapControl.SetInitialFromAllPoints(lonLats.ToArray());
            RefreshMap();
        }
        private void ChangeBaseLayer()
        {
            RefreshMap();
        }
        private void ChangeOverlayMap(string value)
        {
            RefreshMap();
        }
        protected void RefreshMap()
        {
            mapControl.SetBackgroundLayer(backgroundLayer.Value, null);

            mapControl.SetCourse(GetFilteredControls());

            // The overlay is loaded only when a path is set and the file exists; a missing file is
            // skipped and the map draws without it. The file is reloaded on every refresh.
            if (!string.IsNullOrEmpty(overlayMap.Value) && File.Exists(overlayMap.Value))
            {
                MapFromFile map = MapFromFile.LoadMap(overlayMap.Value);

                mapControl.SetMaps(1.0f, map);
            }

            mapControl.RefreshMap();
        }
        /// <summary>
        /// Drops features with a null LonLat, so they are neither drawn nor counted in the initial
        /// extent; Controls is read again on each call.
        /// </summary>
        private IMapFeature[] GetFilteredControls()
        {
            List<IMapFeature> filteredControls = new List<IMapFeature>();

            foreach (IMapFeature callCard in Controls)
            {
                if (callCard.LonLat != null)
                {
                    filteredControls.Add(callCard);
                }
            }

            return filteredControls.ToArray();
        }
        protected abstract IMapFeature[] Controls { get; }

        /// <summary>
        /// Default handler that ignores the right-clicked coordinate.
        /// </summary>
        protected virtual void RightClick(PointDouble lonLat)
        {
        }
    }
}
