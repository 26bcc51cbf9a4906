using System.Drawing;

namespace GaldaVio.Common
{
  /// <summary>
  /// Collection of standard custom colors
  /// </summary>
  public static class Colors
  {
    /// <summary>
    /// Standard red highlight color
    /// </summary>
    public static readonly Color HighlightRed = Color.FromArgb(0xff, 0x7f, 0x7f);
    /// <summary>
    /// Standard red highlight color (light shade)
    /// </summary>
    public static readonly Color HighlightRedLight = Color.FromArgb(0xff, 0xb3, 0xb3);
    /// <summary>
    /// Standard blue highlight color
    /// </summary>
    public static readonly Color HighlightBlue = Color.FromArgb(0x92, 0xbf, 0xfe);
    /// <summary>
    /// Standard blue highlight color (light shade)
    /// </summary>
    public static readonly Color HighlightBlueLight = Color.FromArgb(0xc1, 0xda, 0xfe);
    /// <summary>
    /// Standard orange highlight color
    /// </summary>
    public static readonly Color HighlightOrange = Color.FromArgb(0xfc, 0xb6, 0x6f);
    /// <summary>
    /// Standard orange highlight color (light shade)
    /// </summary>
    public static readonly Color HighlightOrangeLight = Color.FromArgb(0xff, 0xd8, 0x9e);
    /// <summary>
    /// Standard green highlight color
    /// </summary>
    public static readonly Color HighlightGreen = Color.FromArgb(0x89, 0xc9, 0x80);
    /// <summary>
    /// Standard green highlight color (light shade)
    /// </summary>
    public static readonly Color HighlightGreenLight = Color.FromArgb(0xc4, 0xe6, 0xbf);
    /// <summary>
    /// Standard violet highlight color
    /// </summary>
    public static readonly Color HighlightViolet = Color.FromArgb(0x9b, 0x4c, 0xeb);
    /// <summary>
    /// Standard violet highlight color (light shade)
    /// </summary>
    public static readonly Color HighlightVioletLight = Color.FromArgb(0xd7, 0x87, 0xff);
    /// <summary>
    /// Standard cyan highlight color
    /// </summary>
    public static readonly Color HighlightCyan = Color.FromArgb(0x99, 0xcc, 0xcc);
    /// <summary>
    /// Standard cyan highlight color (light shade)
    /// </summary>
    public static readonly Color HighlightCyanLight = Color.FromArgb(0x99, 0xff, 0xff);
    /// <summary>
    /// Standard yellow highlight color
    /// </summary>
    public static readonly Color HighlightYellow = Color.FromArgb(0xcc, 0xcc, 0x33);
    /// <summary>
    /// Standard yellow highlight color (light shade)
    /// </summary>
    public static readonly Color HighlightYellowLight = Color.FromArgb(0xff, 0xff, 0x99);
    /// <summary>
    /// Standard gold highlight color
    /// </summary>
    public static readonly Color HighlightGold = Color.FromArgb(0xcb, 0xca, 0x53);
    /// <summary>
    /// Standard silver highlight color
    /// </summary>
    public static readonly Color HighlightSilver = Color.FromArgb(0xba, 0xba, 0xba);
    /// <summary>
    /// Standard bronze highlight color
    /// </summary>
    public static readonly Color HighlightBronze = Color.FromArgb(0xd2, 0x9c, 0x78);
  }
}
