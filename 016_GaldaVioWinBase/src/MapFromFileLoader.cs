/*
 * Lets the user pick an image file and the units of its world file, and turns that choice into a
 * MapFromFile. It adds a separate options panel to the parent layout holding a file box limited to
 * .jpg, .png and .gif and a drop-down of every WorldFileUnits value. A change to either control
 * raises the single Change callback. LoadMap returns null unless the chosen path names an existing
 * file.
 */
using GaldaVio.GPS;
using System.IO;
using static GaldaVio.GPS.MapFromFile;

namespace GaldaVio.WinBase
{
  public class MapFromFileLoader : LayoutPanel
  {
    public delegate void ChangeDelegate();

    private ChangeDelegate changeDelegate;

    private TextBoxBrowseFile overlayMap;
    private DropDownList<WorldFileUnits> overlayMapUnits;
    
    public MapFromFileLoader(LayoutBase layoutBase, string label) : base(layoutBase, true)
    {
      LayoutPanel overlayMapOptions = new LayoutPanel(layoutBase, true);

      this.overlayMap = new TextBoxBrowseFile(overlayMapOptions, true);
      this.overlayMap.SetFileExtension(".jpg", ".png", ".gif");
      this.overlayMap.Label = label;
      this.overlayMap.ChangeDelegate = ChangeOverlayMap;

      this.overlayMapUnits = new DropDownList<WorldFileUnits>(overlayMapOptions);
      // Clearing selects the first unit instead of leaving the list blank.
      this.overlayMapUnits.BlankMode = DropDownListBlankMode.PickFirstOnClear;
      this.overlayMapUnits.SetDataDirect(((WorldFileUnits[])System.Enum.GetValues(typeof(WorldFileUnits))));
      this.overlayMapUnits.ChangeDelegate = ChangeOverlayMapUnits;
    }

    public bool Required
    {
      set
      {
        overlayMap.Required = value;
      }
    }

    public ChangeDelegate Change
    {
      set
      {
        changeDelegate = value;
      }
    }

    private void ChangeOverlayMap()
    {
      if (changeDelegate != null)
        changeDelegate();
    }

    private void ChangeOverlayMapUnits()
    {
      if (changeDelegate != null)
        changeDelegate();
    }

    public MapFromFile LoadMap()
    {
      // Existence is checked when loading, so a chosen file that no longer exists yields null
      // rather than a load attempt.
      return
        !string.IsNullOrEmpty(overlayMap.Value) &&
        File.Exists(overlayMap.Value)
          ? MapFromFile.LoadMap(overlayMap.Value, overlayMapUnits.Value)
          : null;
    }
  }
}
