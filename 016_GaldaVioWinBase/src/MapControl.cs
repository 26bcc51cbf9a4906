/*
 * Shows a tile map in a panel. The view position is held as a fractional tile coordinate
 * (centreTile) at an integer zoom, and each paint passes the visible tile range, background layer,
 * overlay maps, course, track and track features to the application's MapDrawHelper. Left-drag
 * pans and right-click reports the clicked world position through a callback. The wheel and the
 * +/- buttons zoom while keeping the same world centre. During drawing the helper reports label
 * positions through AddTooltip, which groups them into 10-pixel cells that mouse moves look up.
 * The setters only store data, so callers call RefreshMap to repaint.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GaldaVio.GPS;

namespace GaldaVio.WinBase
{
  public class MapControl : Control
  {
    /// <summary>
    /// Tooltip positions are divided by this, so points in the same 10x10 pixel cell share one
    /// tooltip.
    /// </summary>
    private const int TooltipRoundingFactor = 10;

    public delegate void RightClick(PointDouble lonLat);

    private Panel panel;
    private ToolTip toolTip;
    private System.Windows.Forms.Button zoomIn;
    private System.Windows.Forms.Button zoomOut;
    /// <summary>
    /// Set when a paint throws; paints are then skipped, so the exception is logged once rather
    /// than on each repaint, until DoClear resets it.
    /// </summary>
    private bool drawFailure;

    private MapDrawHelper.BackgroundLayer layer;
    private string key;
    private IMap[] maps;
    private IMapFeature[] course;
    private MapTrackpoint[] track;
    private MapTrackpoint[] trackFeatures;

    private PointDouble centreTile;
    private int zoom;
    private RightClick rightClick;
    /// <summary>
    /// Rebuilt on each paint and keyed by the cell from TooltipRoundingPoint.
    /// </summary>
    private Dictionary<Point, List<string>> toolTips = new Dictionary<Point, List<string>>();
    /// <summary>
    /// Pixel position of the last left press; MouseUp measures the pan from it.
    /// </summary>
    private Point dragStart;
    private float mapOpacity = 1;

    public MapControl(LayoutBase layoutBase, RightClick rightClick = null)
      : base(layoutBase)
    {
      this.rightClick = rightClick;
      panel = new Panel();
      panel.AutoScroll = false;
      panel.MouseDown += panel_MouseDown;
      panel.MouseUp += panel_MouseUp;
      panel.MouseWheel += panel_MouseWheel;
      panel.MouseMove += panel_MouseMove;
      panel.Paint += panel_Paint;
      AddWinFormsControl(panel);
      toolTip = new ToolTip();
      toolTip.UseAnimation = false;
      toolTip.UseFading = false;
      toolTip.InitialDelay = 0;

      zoomIn = new System.Windows.Forms.Button();
      zoomIn.Text = "+";
      zoomIn.Location = new Point(0, 0);
      zoomIn.Size = new Size(20, 20);
      zoomIn.Click += zoomIn_Click;
      panel.Controls.Add(zoomIn);
      layoutBase.ContainingView.Application.AddActionsToControl(zoomIn);
      zoomOut = new System.Windows.Forms.Button();
      zoomOut.Text = "-";
      zoomOut.Location = new Point(20, 0);
      zoomOut.Size = new Size(20, 20);
      zoomOut.Click += zoomOut_Click;
      panel.Controls.Add(zoomOut);
      layoutBase.ContainingView.Application.AddActionsToControl(zoomOut);

      FinishedAddingWinFormsControls();
    }

    private void panel_MouseDown(object sender, MouseEventArgs e)
    {
      if ((e.Button & MouseButtons.Left) > 0)
        dragStart = e.Location;
    }

    private void panel_MouseUp(object sender, MouseEventArgs e)
    {
      if ((e.Button & MouseButtons.Left) > 0)
      {
        // The centre moves opposite to the drag at 256 pixels per tile, so the map follows the
        // cursor; e.g. dragging 128 pixels right lowers centreTile.X by 0.5.
        centreTile = new PointDouble(centreTile.X + (dragStart.X - e.Location.X) / 256f,
                                     centreTile.Y + (dragStart.Y - e.Location.Y) / 256f);
        RefreshMap();
        return;
      }
      if ((e.Button & MouseButtons.Right) > 0 && rightClick != null)
      {
        // The click's offset from the panel centre, in tiles, is added to centreTile and converted
        // back to world coordinates at the current zoom before the callback gets it.
        rightClick(LonLatConversions.TileToWorldPos(new PointDouble(centreTile.X + (e.Location.X - panel.Width / 2) / 256f,
                                                                    centreTile.Y + (e.Location.Y - panel.Height / 2) / 256f), zoom));
      }
    }

    private void panel_MouseWheel(object sender, MouseEventArgs e)
    {
      // Zooms one step per event, whatever the wheel delta; a positive delta zooms in and any
      // other value, zero included, zooms out.
      if (e.Delta > 0)
        Zoom(1);
      else
        Zoom(-1);

    }

    private void panel_MouseMove(object sender, MouseEventArgs e)
    {
      string tooltipText = string.Empty;
      Point gridPoint = TooltipRoundingPoint(e.Location);
      if (toolTips.ContainsKey(gridPoint))
        tooltipText = string.Join(", ", toolTips[gridPoint].ToArray());
      toolTip.SetToolTip(panel, tooltipText);
    }

    private void panel_Paint(object sender, PaintEventArgs e)
    {
      if (drawFailure)
        return;
      try
      {
        // Cleared first because the helper re-adds tooltips only for what it draws in this paint.
        toolTips.Clear();
        using (Graphics graphics = e.Graphics)
        {
          // The visible range spans half the panel size either side of the centre, at 512 = 2 x
          // 256 pixels per tile; e.g. an 800x600 panel centred on tile (100, 50) covers about
          // 98.44 to 101.56 across and 48.83 to 51.17 down.
          LayoutBase.ContainingView.Application.MapDrawHelper.DrawImage(graphics, new PointDouble(centreTile.X - panel.Width / 512f,
                                                                                                  centreTile.Y - panel.Height / 512f),
                                                                                  new PointDouble(centreTile.X + panel.Width / 512f,
                                                                                                  centreTile.Y + panel.Height / 512f),
                                                                        zoom, layer, key, maps, mapOpacity, course, track, trackFeatures, AddTooltip);
          return;
        }
      }
      catch (Exception ex)
      {
        drawFailure = true;
        LayoutBase.ContainingView.Application.LogException(ex);
      }
    }

    private void zoomIn_Click(object sender, EventArgs e)
    {
      Zoom(1);
    }

    private void zoomOut_Click(object sender, EventArgs e)
    {
      Zoom(-1);
    }

    private void Zoom(int zoomDelta)
    {
      // Converting to world coordinates at the old zoom and back to tiles at the new one keeps the
      // same place centred.
      PointDouble mapCentre = LonLatConversions.TileToWorldPos(centreTile, zoom);
      SetInitialCentre(mapCentre, zoom + zoomDelta);
      RefreshMap();
    }

    private void AddTooltip(Point exactPoint, string text)
    {
      Point gridPoint = TooltipRoundingPoint(exactPoint);
      // A text already present in the cell is not added again, so overlapping features don't
      // repeat a label.
      if (!toolTips.ContainsKey(gridPoint))
        toolTips.Add(gridPoint, new List<string>());
      if (!toolTips[gridPoint].Contains(text))
        toolTips[gridPoint].Add(text);
    }

    private Point TooltipRoundingPoint(Point exactPoint)
    {
      // Integer division; e.g. (27, 43) falls in cell (2, 4).
      return new Point(exactPoint.X / TooltipRoundingFactor, exactPoint.Y / TooltipRoundingFactor);
    }

    protected override int Resize(Rectangle bounds)
    {
      panel.Bounds = bounds;
      // The map takes the full height it is given.
      return bounds.Height;
    }

    protected override void DoClear()
    {
      drawFailure = false;
      // The centre, zoom and opacity are kept, so the view stays where it was.
      this.layer = null;
      this.key = null;
      this.maps = null;
      this.course = null;
      this.track = null;
      RefreshMap();
    }

    protected internal override bool Validate()
    {
      return true;
    }

    protected override void SetEnabled(bool enabled)
    {
      panel.Enabled = enabled;
    }

    protected override void SetVisible(bool visible)
    {
      panel.Visible = visible;
    }

    public override bool SetFocus()
    {
      return panel.Focus();
    }

    /// <summary>
    /// Only stores the values; RefreshMap is needed to repaint.
    /// </summary>
    public void SetBackgroundLayer(MapDrawHelper.BackgroundLayer layer, string key = null)
    {
      this.layer = layer;
      this.key = key;
    }

    public void SetMaps(float opacity, IMap[] maps)
    {
      this.mapOpacity = opacity;
      this.maps = maps;
    }

    public void SetCourse(IMapFeature[] course)
    {
      this.course = course;
    }

    public void SetTrack(MapTrackpoint[] track, MapTrackpoint[] trackFeatures)
    {
      this.track = track;
      this.trackFeatures = trackFeatures;
    }

    /// <summary>
    /// Stores the centre as a tile position for the given zoom; Zoom later reconverts it when the
    /// zoom changes.
    /// </summary>
    public void SetInitialCentre(PointDouble location, int zoom)
    {
      this.centreTile = LonLatConversions.WorldToTilePos(location, zoom);
      this.zoom = zoom;
    }

    public void SetInitialFromAllPoints(params PointDouble[] allPoints)
    {
      // With no points a fixed default location at zoom 10 is used; a single point is shown at
      // zoom 15.
      if (allPoints.Length == 0)
        SetInitialCentre(new PointDouble(-2.64702012042746040, 54.48784568898073000), 10);
      else if (allPoints.Length == 1)
        SetInitialCentre(allPoints[0], 15);
      else
      {
        // Bounding box of all points; its midpoint becomes the centre.
        double minX = double.MaxValue;
        double maxX = double.MinValue;
        double minY = double.MaxValue;
        double maxY = double.MinValue;
        foreach (PointDouble p in allPoints)
        {
          minX = Math.Min(minX, p.X);
          maxX = Math.Max(maxX, p.X);
          minY = Math.Min(minY, p.Y);
          maxY = Math.Max(maxY, p.Y);
        }
        {
          PointDouble centre = new PointDouble(minX + (maxX - minX) / 2, minY + (maxY - minY) / 2);
          // Zoom drops by one per tenfold growth of the bounding-box diagonal; e.g. a 2500 m
          // diagonal gives log10 of about 3.4, so the zoom is 17 - 3 = 14.
          // Points that all share one location are shown like a single point.
          double distance = LonLatConversions.DistanceMetres(new PointDouble(minX, minY), new PointDouble(maxX, maxY));
          int zoom = distance > 0 ? 17 - ((int)Math.Floor(Math.Log10(distance))) : 15;
          SetInitialCentre(centre, zoom);
        }
      }
    }

    public void RefreshMap()
    {
      // Invalidate only queues a repaint; drawing happens later in panel_Paint.
      panel.Invalidate();
    }
  }
}
