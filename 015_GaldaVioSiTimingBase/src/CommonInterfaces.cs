/*
 * Declares shared contracts with no logic of their own: read-only views of an entry and of points
 * settings, a renderable named output, named items with a settable sort index, and two bit-flag
 * enums.
 */
using System;
using System.IO;

namespace GaldaVio.SiTimingBase
{

    public interface IGotEntry
    {
        Entry Entry { get; }
    }

    public interface IPointsSettings
    {
        int PointsSetNumber { get; }
        string Currency { get; }
        string MoneyFormat { get; }
        bool LowestWins { get; }
    }

    /// <summary>
    /// Values are distinct powers of two so they combine; Results|Series gives 5.
    /// </summary>
    [Flags]
    public enum CompetitiveFlags : ushort
    {
        Results = 1,
        Rankings = 2,
        Series = 4,
        InterClub = 8,
        FinalsCalculatedStarts = 16
    }

    [Flags]
    public enum SpecialResultsFormats
    {
        None = 0,
        TalviNia = 1,
        TMPT = 8,
        SkyRunningWorldSeries = 16,
        UTMB = 32,
        DUV = 128,
        IOFSubSecond = 256,
        Eventor = 512
    }

    public interface IHTMLFile
    {
        string FilenameNoPath { get; }
        string ContentType { get; }
        void Render(Stream stream);
    }

    public interface INamedItem
    {
        string Name { get; }
    }

    public interface ISortIndex : INamedItem
    {
        int SortIndex { set; get; }
    }

}
