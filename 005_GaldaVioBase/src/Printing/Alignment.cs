namespace GaldaVio.Base
{
    /// <summary>
    /// Horizontal alignment of a printed item, grid cell or exported column. Center is the same
    /// value as Centre; Decimal lines numbers up on their right edge.
    /// </summary>
    public enum Alignment
    {
        Left,
        Centre,
        Right,
        Decimal,
        Center = Centre
    }
}
