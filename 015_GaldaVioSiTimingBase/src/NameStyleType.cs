/*
 * Models personal names and turns a name-style configuration into display and listing text for
 * competitors and entries. ForenameSurname holds the two parts in CaseInsensitiveString wrappers
 * and orders by surname, then forename. NameStyleType's static helpers format one competitor from
 * a CompetitorNameStyle and a whole entry from the first matching EntryNameStyle. They also
 * convert the numbered legacy name styles into NameStyleConfig objects. An instance wraps one
 * configuration, which may be null or lack UseCompetitorNames; then UseEntryNames is true and the
 * competitor-name methods return null or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
  public class ForenameSurname : IComparable<ForenameSurname>
  {
    /// <summary>
    /// Reference equality is checked first, so two nulls are equal and a single null gives false.
    /// </summary>
    public static bool operator ==(ForenameSurname x, ForenameSurname y)
    {
      if (object.ReferenceEquals(x, y)) return true;
      if ((object)x == null || (object)y == null) return false;

      return x.Equals(y);
    }

    public static bool operator !=(ForenameSurname x, ForenameSurname y)
    {
      return !(x == y);
    }

    /// <summary>
    /// True for a null reference or when both parts are null or empty; either part on its own is
    /// enough to count as a name.
    /// </summary>
    public static bool IsNullOrEmpty(ForenameSurname forenameSurname)
    {
      if (forenameSurname == null)
      {
        return true;
      }
      return string.IsNullOrEmpty(forenameSurname.Forename) && string.IsNullOrEmpty(forenameSurname.Surname);
    }

    private CaseInsensitiveString forename;
    private CaseInsensitiveString surname;
    public ForenameSurname(string forename, string surname)
    {
      this.forename = new CaseInsensitiveString(forename);
      this.surname = new CaseInsensitiveString(surname);
    }
    public string Forename
    {
      get
      {
        return forename.Value;
      }
    }
    public string Surname
    {
      get
      {
        return surname.Value;
      }
    }

    /// <summary>
    /// Surname decides first and forename only breaks ties, e.g. "Ann Lee" sorts before "Bob Lee"
    /// and after "Zoe Kim".
    /// </summary>
    public int CompareTo(ForenameSurname other)
    {
      var result = surname.CompareTo(other.surname);
      if (result == 0)
      {
        result = forename.CompareTo(other.forename);
      }
      return result;
    }
    public int CompareSurnames(ForenameSurname other)
    {
      return surname.CompareTo(other.surname);
    }

    public override bool Equals(object obj)
    {
      if (obj is ForenameSurname)
      {
          return Equals((ForenameSurname)obj);
      }

      return base.Equals(obj);
    }
    /// <summary>
    /// Equal exactly when CompareTo gives 0, so equality follows the same wrapper comparisons as
    /// ordering.
    /// </summary>
    public bool Equals(ForenameSurname other)
    {
      return (CompareTo(other) == 0);
    }
    /// <summary>
    /// XOR of the two wrapped parts' hash codes, so swapping forename and surname gives the same
    /// hash.
    /// </summary>
    public override int GetHashCode()
    {
      return forename.GetHashCode() ^ surname.GetHashCode();
    }
  }

  public class NameStyleType
  {
    public const int NameSize = 50;
    public const int ForenameSize = 35;
    public const int SurnameSize = 35;
    public const string EntryNameAutomaticStandardSeparator = "/";

    /// <summary>
    /// Builds a new object on each read, so a caller can change it without affecting others. The
    /// style is forename then surname, full parts, joined by one space.
    /// </summary>
    public static NameStyleConfig.CompetitorNameStyle CompetitorNameStyleStandard
    {
      get
      {
        return new NameStyleConfig.CompetitorNameStyle()
        {
          SurnameFirst = false,
          Separator = " ",
          Forename = new NameStyleConfig.CompetitorNameStyleForename(),
          Surname = new NameStyleConfig.CompetitorNameStyleSurname()
        };
      }
    }

    /// <summary>
    /// SurnameFirst decides whether the surname goes before or after the forename. A part whose
    /// config is null is left out, and a null separator becomes empty. Example: an InitialOnly
    /// forename, a CapsLock surname, a space separator and "Ann" "Lee" give "A LEE".
    /// </summary>
    public static string CompetitorNameForDisplay(NameStyleConfig.CompetitorNameStyle config, ForenameSurname forenameSurname)
    {
      var parts = new List<string>();
      if (config.Surname != null && config.SurnameFirst)
      {
        parts.Add(FormatNamePart(config.Surname, forenameSurname.Surname));
      }
      if (config.Forename != null)
      {
        parts.Add(FormatNamePart(config.Forename, forenameSurname.Forename));
      }
      if (config.Surname != null && !config.SurnameFirst)
      {
        parts.Add(FormatNamePart(config.Surname, forenameSurname.Surname));
      }
      return string.Join(config.Separator ?? string.Empty, parts.ToArray());
    }
    /// <summary>
    /// A null or empty part gives an empty string. Otherwise InitialOnly keeps the first character,
    /// and CapsLock then upper-cases the result.
    /// </summary>
    private static string FormatNamePart(NameStyleConfig.ICompetitorNamePart namePartConfig, string namePart)
    {
      if (string.IsNullOrEmpty(namePart))
      {
        return string.Empty;
      }
      var result = namePart;
      if (namePartConfig.InitialOnly)
      {
        result = result.Substring(0, 1);
      }
      if (namePartConfig.CapsLock)
      {
        result = result.ToUpper();
      }
      return result;
    }
    /// <summary>
    /// A null part config counts as not full, because CompetitorNameForDisplay leaves that part out
    /// altogether.
    /// </summary>
    private static bool NamePartIsNotFull(NameStyleConfig.ICompetitorNamePart namePartConfig)
    {
      return (namePartConfig == null || namePartConfig.InitialOnly);
    }
    /// <summary>
    /// Only the first style whose NumberCompetitors is null or equals the number of names is used;
    /// later styles are never tried. An automatic style joins each competitor's display name with
    /// its separator, e.g. "A LEE/B KIM" with "/". Free format, or no matching style, gives null.
    /// </summary>
    public static string EntryNameForDisplay(NameStyleConfig.EntryNameStyle[] entryNameStyleConfig, NameStyleConfig.CompetitorNameStyle competitorNameStyleConfig, ForenameSurname[] forenameSurnames)
    {
      foreach (var i in entryNameStyleConfig)
      {
        if (i.NumberCompetitors == null || i.NumberCompetitors.Value == forenameSurnames.Length)
        {
          switch (i.Type)
          {
            case NameStyleConfig.EntryNameStyleType.AutomaticallyGenerateFromCompetitorNames:
              var nameSections = new List<string>();
              foreach (var j in forenameSurnames)
              {
                nameSections.Add(CompetitorNameForDisplay(competitorNameStyleConfig, j));
              }
              return string.Join(i.Separator, nameSections.ToArray());
            default: // NameStyleConfig.EntryNameStyleType.FreeFormat
              return null;
          }
        }
      }
      return null;
    }
    /// <summary>
    /// The last space-separated token becomes the surname and the rest, rejoined with single
    /// spaces, the forename. "Mary Ann Lee" gives "Mary Ann" and "Lee", and a single word gives an
    /// empty forename.
    /// </summary>
    public static ForenameSurname StandardSplitLegacy(string name)
    {
      string[] tokens = name.Split(new string[] { " " }, StringSplitOptions.None);
      var forenameTokens = new List<string>();
      for (int count = 0; count < tokens.Length - 1; count++)
      {
        forenameTokens.Add(tokens[count].Trim());
      }
      return new ForenameSurname(string.Join(" ", forenameTokens.ToArray()), tokens[tokens.Length - 1].Trim());
    }

    /// <summary>
    /// Entries with a structured name sort before those without one, because false orders before
    /// true. Between two structured names, ForenameSurname.CompareTo decides. Otherwise the plain
    /// names are compared: a non-empty name comes first, two empty names are equal, and two
    /// non-empty names go by the culture-sensitive string.CompareTo.
    /// </summary>
    public static int Compare(ForenameSurname xForenameSurname, ForenameSurname yForenameSurname, string xNameNotForenameSurname, string yNameNotForenameSurname)
    {
      var result = ForenameSurname.IsNullOrEmpty(xForenameSurname).CompareTo(ForenameSurname.IsNullOrEmpty(yForenameSurname));
      if (result == 0)
      {
        if (!ForenameSurname.IsNullOrEmpty(xForenameSurname))
        {
          result = xForenameSurname.CompareTo(yForenameSurname);
        }
        else
        {
          if (string.IsNullOrEmpty(xNameNotForenameSurname) && string.IsNullOrEmpty(yNameNotForenameSurname))
          {
            result = 0;
          }
          else if (!string.IsNullOrEmpty(xNameNotForenameSurname) && string.IsNullOrEmpty(yNameNotForenameSurname))
          {
            result = -1;
          }
          else if (string.IsNullOrEmpty(xNameNotForenameSurname) && !string.IsNullOrEmpty(yNameNotForenameSurname))
          {
            result = 1;
          }
          else
          {
            result = xNameNotForenameSurname.CompareTo(yNameNotForenameSurname);
          }
        }
      }
      return result;
    }

    /// <summary>
    /// An absent value or either of the two team-name styles needs no warning. Any other old style,
    /// or text that does not parse as one, asks for a warning.
    /// </summary>
    public static bool NeedAutoConvertedFromWarning(string autoConvertedFrom)
    {
      if (string.IsNullOrEmpty(autoConvertedFrom))
      {
        return false;
      }
      OldNameStyleTypeEnum nameStyleTypeEnum;
      if (!Enum.TryParse(autoConvertedFrom, out nameStyleTypeEnum))
      {
        return true;
      }
      switch (nameStyleTypeEnum)
      {
        case OldNameStyleTypeEnum.TeamName:
        case OldNameStyleTypeEnum.TeamNameAndCompetitorNames:
          return false;
        default:
          return true;
      }
    }

    /// <summary>
    /// The integer is cast without a range check. A number outside the enum matches no case, gives
    /// an empty config, and leaves the number's text in AutoConvertedFrom.
    /// NeedAutoConvertedFromWarning and the skeleton restore read this recorded text back.
    /// </summary>
    internal static NameStyleConfig.NameStyleConfig ConvertOldNameStyleType(int nameStyleType)
    {
      var nameStyleTypeEnum = (OldNameStyleTypeEnum)nameStyleType;
      var nameStyleConfig = ConvertOldNameStyleTypeInternal(nameStyleTypeEnum, false);
      nameStyleConfig.AutoConvertedFrom = nameStyleTypeEnum.ToString();
      return nameStyleConfig;
    }
    /// <summary>
    /// Enum.Parse throws if the recorded text names no old style.
    /// </summary>
    internal static NameStyleConfig.NameStyleConfig ConvertOldNameStyleTypeSkeletonRestore(string autoConvertedFrom)
    {
      return ConvertOldNameStyleTypeInternal((OldNameStyleTypeEnum)Enum.Parse(typeof(OldNameStyleTypeEnum), autoConvertedFrom), true);
    }
    /// <summary>
    /// A plain conversion sets UseCompetitorNames only for the two styles that kept competitor
    /// names, both as free format. The skeleton form also builds automatic entry names, separated
    /// by "/", for the forename-based styles. TeamName matches no case, so it always gives a config
    /// without UseCompetitorNames.
    /// </summary>
    private static NameStyleConfig.NameStyleConfig ConvertOldNameStyleTypeInternal(OldNameStyleTypeEnum nameStyleTypeEnum, bool skeleton)
    {
      var nameStyleConfig = new NameStyleConfig.NameStyleConfig();
      switch (nameStyleTypeEnum)
      {
        case OldNameStyleTypeEnum.ForenameSurname:
          if (skeleton)
          {
            nameStyleConfig.UseCompetitorNames = new NameStyleConfig.NameStyleConfigUseCompetitorNames();
            nameStyleConfig.UseCompetitorNames.CompetitorNameStyle = CompetitorNameStyleStandard;
            nameStyleConfig.UseCompetitorNames.EntryNameStyle = new NameStyleConfig.EntryNameStyle[1];
            nameStyleConfig.UseCompetitorNames.EntryNameStyle[0] = new NameStyleConfig.EntryNameStyle();
            nameStyleConfig.UseCompetitorNames.EntryNameStyle[0].ShowCompetitorNamesResults = false;
            nameStyleConfig.UseCompetitorNames.EntryNameStyle[0].Type = NameStyleConfig.EntryNameStyleType.AutomaticallyGenerateFromCompetitorNames;
            nameStyleConfig.UseCompetitorNames.EntryNameStyle[0].Separator = EntryNameAutomaticStandardSeparator;
          }
          break;
        // Same as the plain style except that CapsLock upper-cases the surname. It builds its own
        // CompetitorNameStyle instead of reading CompetitorNameStyleStandard.
        case OldNameStyleTypeEnum.ForenameWithSurnameCaps:
          if (skeleton)
          {
            nameStyleConfig.UseCompetitorNames = new NameStyleConfig.NameStyleConfigUseCompetitorNames();
            nameStyleConfig.UseCompetitorNames.CompetitorNameStyle = new NameStyleConfig.CompetitorNameStyle();
            nameStyleConfig.UseCompetitorNames.CompetitorNameStyle.SurnameFirst = false;
            nameStyleConfig.UseCompetitorNames.CompetitorNameStyle.Separator = " ";
            nameStyleConfig.UseCompetitorNames.CompetitorNameStyle.Forename = new NameStyleConfig.CompetitorNameStyleForename();
            nameStyleConfig.UseCompetitorNames.CompetitorNameStyle.Surname = new NameStyleConfig.CompetitorNameStyleSurname();
            nameStyleConfig.UseCompetitorNames.CompetitorNameStyle.Surname.CapsLock = true;
            nameStyleConfig.UseCompetitorNames.EntryNameStyle = new NameStyleConfig.EntryNameStyle[1];
            nameStyleConfig.UseCompetitorNames.EntryNameStyle[0] = new NameStyleConfig.EntryNameStyle();
            nameStyleConfig.UseCompetitorNames.EntryNameStyle[0].ShowCompetitorNamesResults = false;
            nameStyleConfig.UseCompetitorNames.EntryNameStyle[0].Type = NameStyleConfig.EntryNameStyleType.AutomaticallyGenerateFromCompetitorNames;
            nameStyleConfig.UseCompetitorNames.EntryNameStyle[0].Separator = EntryNameAutomaticStandardSeparator;
          }
          break;
        // Identical in both modes: entry names stay free format, and competitor names are shown in
        // results.
        case OldNameStyleTypeEnum.TeamNameAndCompetitorNames:
          nameStyleConfig.UseCompetitorNames = new NameStyleConfig.NameStyleConfigUseCompetitorNames();
          nameStyleConfig.UseCompetitorNames.CompetitorNameStyle = CompetitorNameStyleStandard;
          nameStyleConfig.UseCompetitorNames.EntryNameStyle = new NameStyleConfig.EntryNameStyle[1];
          nameStyleConfig.UseCompetitorNames.EntryNameStyle[0] = new NameStyleConfig.EntryNameStyle();
          nameStyleConfig.UseCompetitorNames.EntryNameStyle[0].Type = NameStyleConfig.EntryNameStyleType.FreeFormat;
          nameStyleConfig.UseCompetitorNames.EntryNameStyle[0].ShowCompetitorNamesResults = true;
          break;
        // Both modes turn off showing competitor names in results. Only the skeleton form
        // generates the entry name automatically.
        case OldNameStyleTypeEnum.ForenameSurnameAndCompetitorNames:
          nameStyleConfig.UseCompetitorNames = new NameStyleConfig.NameStyleConfigUseCompetitorNames();
          nameStyleConfig.UseCompetitorNames.CompetitorNameStyle = CompetitorNameStyleStandard;
          nameStyleConfig.UseCompetitorNames.EntryNameStyle = new NameStyleConfig.EntryNameStyle[1];
          nameStyleConfig.UseCompetitorNames.EntryNameStyle[0] = new NameStyleConfig.EntryNameStyle();
          nameStyleConfig.UseCompetitorNames.EntryNameStyle[0].ShowCompetitorNamesResults = false;
          if (!skeleton)
          {
            nameStyleConfig.UseCompetitorNames.EntryNameStyle[0].Type = NameStyleConfig.EntryNameStyleType.FreeFormat;
          }
          else
          {
            nameStyleConfig.UseCompetitorNames.EntryNameStyle[0].Type = NameStyleConfig.EntryNameStyleType.AutomaticallyGenerateFromCompetitorNames;
            nameStyleConfig.UseCompetitorNames.EntryNameStyle[0].Separator = EntryNameAutomaticStandardSeparator;
          }
          break;
      }
      return nameStyleConfig;
    }
    /// <summary>
    /// The numbers match the legacy integers given to ConvertOldNameStyleType. Member names are
    /// recorded as text in AutoConvertedFrom and parsed back, so renaming a member stops earlier
    /// recorded values from parsing.
    /// </summary>
    private enum OldNameStyleTypeEnum
    {
      ForenameSurname = 0,
      TeamName = 1,
      ForenameWithSurnameCaps = 2,
      TeamNameAndCompetitorNames = 3,
      ForenameSurnameAndCompetitorNames = 4
    }

    /// <summary>
    /// May be null; every instance member checks it through UseCompetitorNames or a direct null
    /// test before use.
    /// </summary>
    private NameStyleConfig.NameStyleConfig config;
    public NameStyleType(NameStyleConfig.NameStyleConfig config)
    {
      this.config = config;
    }
    public bool UseCompetitorNames
    {
      get
      {
        return (config != null && config.UseCompetitorNames != null);
      }
    }
    public string CompetitorNameForDisplay(ForenameSurname forenameSurname)
    {
      if (config != null && config.UseCompetitorNames != null)
      {
        return CompetitorNameForDisplay(config.UseCompetitorNames.CompetitorNameStyle, forenameSurname);
      }
      return null;
    }
    /// <summary>
    /// True when no competitor-name config exists, when no style matches the count, or when the
    /// first matching style is free format. It is false only for a matching automatic style.
    /// </summary>
    public bool UseEntryNames(int numberCompetitors)
    {
      if (!UseCompetitorNames)
      {
        return true;
      }
      foreach (var i in config.UseCompetitorNames.EntryNameStyle)
      {
        if (i.NumberCompetitors == null || i.NumberCompetitors.Value == numberCompetitors)
        {
          return (i.Type == NameStyleConfig.EntryNameStyleType.FreeFormat);
        }
      }
      return true;
    }
    /// <summary>
    /// Needs a free-format first matching style with ShowCompetitorNamesResults set. When
    /// competitor names are configured but no style matches the count, it returns true.
    /// </summary>
    public bool ShowCompetitorNames(int numberCompetitors)
    {
      if (!UseCompetitorNames)
      {
        return false;
      }
      foreach (var i in config.UseCompetitorNames.EntryNameStyle)
      {
        if (i.NumberCompetitors == null || i.NumberCompetitors.Value == numberCompetitors)
        {
          return ((i.Type == NameStyleConfig.EntryNameStyleType.FreeFormat) && i.ShowCompetitorNamesResults);
        }
      }
      return true;
    }
    /// <summary>
    /// True if any entry's competitor count qualifies; an empty array gives false.
    /// </summary>
    public bool ShowCompetitorNames(IGotEntry[] entries)
    {
      foreach (var i in entries)
      {
        if (ShowCompetitorNames(i.Entry.Competitors.Length))
        {
          return true;
        }
      }
      return false;
    }
    public string EntryNameForDisplay(ForenameSurname[] forenameSurnames)
    {
      if (UseCompetitorNames)
      {
        return EntryNameForDisplay(config.UseCompetitorNames.EntryNameStyle, config.UseCompetitorNames.CompetitorNameStyle, forenameSurnames);
      }
      return null;
    }
    /// <summary>
    /// Starts from the entry's own display name. When competitor names are configured, it appends "
    /// (name/name)" in the standard style, where every part is shown in full. Names are added when
    /// entry names are used for this number of competitors, or when the configured forename or
    /// surname style is missing or reduced to an initial.
    /// </summary>
    public string EntryNameForListing(Entry entry)
    {
      var entryNameForListing = entry.NameForDisplay;
      if (UseCompetitorNames)
      {
        var addCompetitorNames = false;
        if (UseEntryNames(entry.Competitors.Length))
        {
          addCompetitorNames = true;
        }
        else
        {
          addCompetitorNames = NamePartIsNotFull(config.UseCompetitorNames.CompetitorNameStyle.Forename) || NamePartIsNotFull(config.UseCompetitorNames.CompetitorNameStyle.Surname);
        }
        if (addCompetitorNames)
        {
          entryNameForListing += " (" + CommonFunctions.GenericJoin("/", entry.Competitors, (Competitor comp) => { return CompetitorNameForDisplay(CompetitorNameStyleStandard, comp.ForenameSurname); }) + ")";
        }
      }
      return entryNameForListing;
    }
  }
}
