namespace GaldaVio.SiTimingBase.InterClubConfig
{
    // Enumerations of InterClubConfig.xsd that the config classes and InterClubCalculator name.
    // Defaults come first.

    [System.SerializableAttribute()]
    public enum InterClubResolveDrawType
    {
        NextScorer,
        NextNonScorerPosition,
        LastScorer
    }

    [System.SerializableAttribute()]
    public enum InterClubScorePerPositionEqualPlace
    {
        Highest,
        Average,
        Lowest
    }

    [System.SerializableAttribute()]
    public enum InterClubTeamTotalType
    {
        Total,
        Average,
        Max
    }
}
