namespace GaldaVio.Base
{
    /// <summary>
    /// Default leaves the printer's own orientation (portrait for a PDF).
    /// </summary>
    public enum PrintOrientation
    {
        Default,
        Portrait,
        Landscape
    }
}
