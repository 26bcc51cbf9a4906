namespace GaldaVio.Base.Measurements
{
    /// <summary>
    /// Units of a course's distance (kilometres, miles) and climb (metres, feet).
    /// </summary>
    public enum UnitOfMeasure
    {
        Kilometres,
        Miles,
        Metres,
        Feet
    }
}
