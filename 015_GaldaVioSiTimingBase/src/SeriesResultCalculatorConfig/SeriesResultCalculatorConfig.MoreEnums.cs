namespace GaldaVio.SiTimingBase.SeriesResultCalculatorConfig
{
    // Enumerations of SeriesResultCalculatorConfig.xsd that the config classes and
    // SeriesResultCalculator name. Defaults come
    // first.

    [System.SerializableAttribute()]
    public enum SeriesResultCalculatorClassEventDateType
    {
        /// <summary>
        /// Reordering changes defaults: an unset field holds the member with value zero, which is
        /// the first one.
        /// </summary>
        First,
        Current
    }

    [System.SerializableAttribute()]
    public enum SeriesResultCalculatorDrawResolutionInterClub
    {
        None,
        TotalRankingScore
    }

    [System.SerializableAttribute()]
    public enum SeriesResultCalculatorBaseScoreType
    {
        WinnerCourse,
        WinnerClass,
        AverageCourse
    }

    [System.SerializableAttribute()]
    public enum SeriesResultCalculatorClubScoreType
    {
        Total,
        Average
    }

    [System.SerializableAttribute()]
    public enum SeriesResultCalculatorPercentageTimeBehindType
    {
        WinnerSeriesClass,
        WinnerCourseClass
    }

    /// <summary>
    /// Which element a draw resolution holds.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        BestEvent,
        FinalEvent,
        TotalTime
    }
}
