/*
 * Builds the labelled category groupings used for results. Each public GetCategories overload
 * collects the distinct categories in use for a combined event class, an event, a course class, a
 * set of entries or relay teams. It then passes them, with the matching category type and results
 * type, to the private worker. The worker may add extra valid categories and sorts them. For each
 * category it finds the input categories that share its results by gender and date of birth, and
 * yields a label plus a sorted member list. Instances compare by their member lists only and
 * ignore the label.
 */
namespace GaldaVio.SiTimingBase
{
  using GaldaVio.Constants;
  using System;
  using System.Collections.Generic;

  public class CategoryResultsCategories
  {
    private string label;
    private string[] categories;

    /// <summary>
    /// Labels play no part, because Equals compares only the category arrays, in order.
    /// </summary>
    public static bool operator ==(CategoryResultsCategories x, CategoryResultsCategories y)
    {
      if (Object.ReferenceEquals(x, y))
      {
        return true;
      }

      if ((object)x == null || (object)y == null)
      {
        return false;
      }

      return x.Equals(y);
    }

    public static bool operator !=(CategoryResultsCategories x, CategoryResultsCategories y)
    {
      return !(x == y);
    }

    /// <summary>
    /// Keeps the first-seen order of the distinct categories across all event details.
    /// </summary>
    public static CategoryResultsCategories[] GetCategories(CombinedEventClass combinedEventClass)
    {
      List<string> basicCategories = new List<string>();
      foreach (CombinedEventClass.CombinedEventClassEventDetail detail in combinedEventClass.EventDetails)
      {
        foreach (string category in detail.CourseClass.GetCategories())
        {
          if (!basicCategories.Contains(category))
          {
            basicCategories.Add(category);
          }
        }
      }

      return GetCategories(combinedEventClass.CombinedEvent, basicCategories.ToArray());
    }

    public static CategoryResultsCategories[] GetCategories(Event eventObj)
    {
      return GetCategories(eventObj.CombinedEvent, EntryEvent.GetCategories(eventObj));
    }

    public static CategoryResultsCategories[] GetCategories(ICourseClass courseClass)
    {
      return GetCategories(courseClass.Event.CombinedEvent, courseClass.GetCategories());
    }

    /// <summary>
    /// Skips null or empty entry categories and drops duplicates.
    /// </summary>
    public static CategoryResultsCategories[] GetCategories(Event eventObj, EntryEvent[] entries)
    {
      List<string> basicCategories = new List<string>();
      foreach (EntryEvent entry in entries)
      {
        if (!string.IsNullOrEmpty(entry.Entry.Category) && !basicCategories.Contains(entry.Entry.Category))
        {
          basicCategories.Add(entry.Entry.Category);
        }
      }

      return GetCategories(eventObj.CombinedEvent, basicCategories.ToArray());
    }

    /// <summary>
    /// Uses the combined event's individual settings. The relay overload passes the event's relay
    /// category type and results type instead.
    /// </summary>
    private static CategoryResultsCategories[] GetCategories(CombinedEvent combinedEvent, string[] basicCategoriesInput)
    {
      return GetCategories(combinedEvent, combinedEvent.CategoryType, combinedEvent.CategoryResultsType, basicCategoriesInput);
    }

    public static CategoryResultsCategories[] GetCategories(RelayClass relayClass)
    {
      return GetCategories(relayClass.Event, RelayTeam.GetTeamsInClass(relayClass));
    }

    public static CategoryResultsCategories[] GetCategories(Event eventObj, RelayTeam[] relayTeams)
    {
      List<string> basicCategories = new List<string>();
      foreach (RelayTeam team in relayTeams)
      {
        if (!string.IsNullOrEmpty(team.Category) && !basicCategories.Contains(team.Category))
        {
          basicCategories.Add(team.Category);
        }
      }
      return GetCategories(eventObj.CombinedEvent, eventObj.RelayCategoryType, eventObj.RelayCategoryResultsType, basicCategories.ToArray());
    }

    /// <summary>
    /// With no category type or no results type, the result is empty. Otherwise each sorted
    /// category starts a match list that holds itself. The list is extended with input categories
    /// that fit the results type rules, and a group is emitted only if at least one match is an
    /// input category.
    /// </summary>
    private static CategoryResultsCategories[] GetCategories(CombinedEvent combinedEvent, CategoryType categoryType, CategoryResultsType? categoryResultsType, string[] basicCategoriesInput)
    {
      List<CategoryResultsCategories> genderCategories = new List<CategoryResultsCategories>();
      List<CategoryResultsCategories> results = new List<CategoryResultsCategories>();

      if (categoryType != null && categoryResultsType.HasValue)
      {
        Date dateForAge = combinedEvent.DateForAge;

        // Add in extra categories for results, which are for gender strict or gender open categories
        List<string> allCategories = new List<string>(basicCategoriesInput);
        // Extras are added only when the type was not auto-converted. They are valid categories
        // with a strict-gender open-age or open-gender strict-age counterpart, so they can head a
        // group even when nobody entered them.
        if (string.IsNullOrEmpty(categoryType.AutoConvertedFrom))
        {
          if ((categoryResultsType.Value & (CategoryResultsType.AgePlus | CategoryResultsType.AgeOpenAndStrict)) > 0)
          {
            foreach (string category in categoryType.ValidCategories)
            {
              if (!allCategories.Contains(category) && !string.IsNullOrEmpty(categoryType.StrictGenderOpenAgeCategory(category)))
              {
                allCategories.Add(category);
              }
            }
          }
          if ((categoryResultsType.Value & (CategoryResultsType.GenderOpenPlusStrict)) > 0)
          {
            foreach (string category in categoryType.ValidCategories)
            {
              if (!allCategories.Contains(category) && !string.IsNullOrEmpty(categoryType.OpenGenderStrictAgeCategory(category)))
              {
                allCategories.Add(category);
              }
            }
          }
        }

        string[] cats = allCategories.ToArray();
        // Sorting by the category type fixes the order of the output groups and of the
        // first-counterpart search further down.
        Array.Sort<string>(cats, categoryType.CompareCategories);

        foreach (string category in cats)
        {
          string representative = category;
          string suffix = string.Empty;
          List<string> categoryMatches = new List<string>();
          categoryMatches.Add(category);

          bool doBothSearch = false;
          bool isGenderStrict = false;
          // AgePlus makes every category gender strict. AgeOpenAndStrict does so only for
          // categories that have a strict-gender open-age counterpart, and also asks for a
          // separate single-category group.
          if ((categoryResultsType.Value & CategoryResultsType.AgePlus) > 0)
          {
            isGenderStrict = true;
          }
          if ((categoryResultsType.Value & CategoryResultsType.AgeOpenAndStrict) > 0 && !string.IsNullOrEmpty(categoryType.StrictGenderOpenAgeCategory(category)))
          {
            isGenderStrict = true;
            doBothSearch = true;
          }
          bool isGenderOpen = (categoryResultsType.Value & CategoryResultsType.GenderOpenPlusStrict) > 0;

          // The label becomes the counterpart category when one exists. If both counterparts
          // exist, the open-gender one set later wins.
          if (isGenderStrict || isGenderOpen)
          {
            bool isGenderStrictAgeStrict = false;
            if (isGenderStrict)
            {
              string representativeCategory = categoryType.StrictGenderOpenAgeCategory(category);
              if (!string.IsNullOrEmpty(representativeCategory))
              {
                isGenderStrictAgeStrict = true;
                representative = representativeCategory;
              }
            }
            bool isGenderOpenAgeStrict = false;
            if (isGenderOpen)
            {
              string representativeCategory = categoryType.OpenGenderStrictAgeCategory(category);
              if (!string.IsNullOrEmpty(representativeCategory))
              {
                isGenderOpenAgeStrict = true;
                representative = representativeCategory;
              }
            }

            //
            // Don't want both gender strict and open age strict for same category, as this will
            // just give strict/strict.
            //
            if (isGenderStrictAgeStrict && isGenderOpenAgeStrict)
            {
              // Emptying the list drops even the category itself, so matchesInBasic stays zero and
              // no group is emitted.
              categoryMatches.Clear();
            }
            else
            {
              // Works out genders and date of birth as of the event's age date. A gender-strict
              // grouping needs a date of birth and a gender-open one needs at least one gender;
              // otherwise only the category itself remains in the list.
              CategoryType.GenderDateOfBirthCalculated categoryDOB = categoryType.GetGenderDateOfBirthCalculatedFromCategory(dateForAge, category);
              bool badCategory = false;
              if (isGenderStrict && categoryDOB.DateOfBirth == null)
              {
                // Bad category class (e.g. no Q youth category, number class is too strict)
                badCategory = true;
              }
              else if (isGenderOpen && categoryDOB.Genders.Length == 0)
              {
                // Bad category class (e.g. no Open category, Q gender category only)
                badCategory = true;
              }
              if (!badCategory)
              {
                Date? doBforAgeOpenInclusion = null;
                // Gender strict but not age strict takes the age-open boundary from the first
                // sorted category that has a strict-gender open-age counterpart. If none has one,
                // the boundary stays null and the special case below is skipped.
                if (isGenderStrict && !isGenderStrictAgeStrict)
                {
                  // Determine which DOB on this range are included in age open age category
                  foreach (string searchCategory in cats)
                  {
                    if (!string.IsNullOrEmpty(categoryType.StrictGenderOpenAgeCategory(searchCategory)))
                    {
                      doBforAgeOpenInclusion = categoryType.GetGenderDateOfBirthCalculatedFromCategory(dateForAge, searchCategory).DateOfBirth;
                      break;
                    }
                  }
                }
                // Candidates come only from the input, so extra categories added above never join
                // another category's group.
                foreach (string searchCategory in basicCategoriesInput)
                {
                  if (searchCategory == category)
                  {
                    continue;
                  }
                  CategoryType.GenderDateOfBirthCalculated categoryDOBsearch = categoryType.GetGenderDateOfBirthCalculatedFromCategory(dateForAge, searchCategory);
                  if (isGenderStrict && categoryDOBsearch.DateOfBirth == null)
                  {
                    // Bad category class (e.g. no Q youth category, number class is too strict)
                    continue;
                  }
                  if (isGenderOpen && categoryDOBsearch.Genders.Length == 0)
                  {
                    // Bad category class (e.g. no Open category, Q gender category only)
                    continue;
                  }
                  bool doSecondCheck;
                  // Open-gender strict-age ignores gender. Every other case needs genders equal in
                  // count and order.
                  if (isGenderOpenAgeStrict)
                  {
                    doSecondCheck = true;
                  }
                  else
                  {
                    doSecondCheck = GendersMatch(categoryDOBsearch, categoryDOB);
                  }
                  bool? youngerThanStrict = null;
                  bool genderAndAgeMatch;
                  // Strict-gender strict-age accepts any candidate that passed the checks above
                  // without comparing dates. Otherwise the dates of birth must be equal, unless
                  // the special case applies.
                  if (isGenderStrictAgeStrict)
                  {
                    genderAndAgeMatch = true;
                  }
                  else
                  {
                    if (categoryDOBsearch.DateOfBirth.Value == categoryDOB.DateOfBirth.Value)
                    {
                      genderAndAgeMatch = true;
                    }
                    else if (isGenderStrict && doBforAgeOpenInclusion != null)
                    {
                      //
                      // Special case: Gender strict Age Open.
                      // A category matches when its date of birth lies on the other side of
                      // this category's date of birth than the age open category does.
                      //
                      youngerThanStrict = doBforAgeOpenInclusion.Value < categoryDOB.DateOfBirth.Value;
                      bool searchYounger = categoryDOBsearch.DateOfBirth.Value < categoryDOB.DateOfBirth.Value;
                      if (searchYounger != youngerThanStrict.Value)
                      {
                        genderAndAgeMatch = true;
                      }
                      else
                      {
                        genderAndAgeMatch = false;
                      }
                    }
                    else
                    {
                      genderAndAgeMatch = false;
                    }
                  }
                  if (doSecondCheck && genderAndAgeMatch)
                  {
                    categoryMatches.Add(searchCategory);

                    // The suffix is set only by a special-case match: '-' when the boundary is
                    // earlier than this date of birth, and '+' when it is later.
                    if (youngerThanStrict.HasValue)
                    {
                      if (youngerThanStrict.Value)
                      {
                        suffix = "-";
                      }
                      else
                      {
                        suffix = "+";
                      }
                    }
                  }
                }
              }
            }
          }

          // Every added candidate came from the input. The count is therefore zero only when the
          // list was emptied, or when the category is an extra with no matches.
          int matchesInBasic = 0;
          foreach (string matchCategory in categoryMatches)
          {
            foreach (string myCategory in basicCategoriesInput)
            {
              if (matchCategory == myCategory)
              {
                matchesInBasic++;
                break;
              }
            }
          }

          if (matchesInBasic > 0)
          {
            string label = representative + suffix;
            string[] matches = categoryMatches.ToArray();
            Array.Sort<string>(matches, categoryType.CompareCategories);
            // Under AgeOpenAndStrict the category gets its own single-category group. The combined
            // group is kept in genderCategories only if it holds more than one input category.
            if (!doBothSearch)
            {
              results.Add(new CategoryResultsCategories(label, matches));
            }
            else
            {
              results.Add(new CategoryResultsCategories(category, new string[] { category }));
              if (matchesInBasic > 1)
              {
                genderCategories.Add(new CategoryResultsCategories(label, matches));
              }
            }
          }
        }
      }

      // Combined groups come first, in their own order, followed by the per-category groups.
      if (genderCategories.Count > 0)
      {
        results.InsertRange(0, genderCategories);
      }
      return results.ToArray();
    }

    public static bool GendersMatch(CategoryType.GenderDateOfBirthCalculated x, CategoryType.GenderDateOfBirthCalculated y)
    {
      // Order matters, so the same genders listed in a different order do not match.
      if (x.Genders.Length != y.Genders.Length)
      {
        return false;
      }

      for (int i = 0; i < x.Genders.Length; i++)
      {
        if (x.Genders[i] != y.Genders[i])
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// A null or empty category gives an empty label and no members, so IncludeCategory on it
    /// always returns false.
    /// </summary>
    public CategoryResultsCategories(string category) :
      this(category ?? string.Empty, string.IsNullOrEmpty(category) ? new string[] { } : new string[] { category })
    {
    }

    private CategoryResultsCategories(string label, string[] categories)
    {
      this.label = label;
      this.categories = categories;
    }

    public string[] Categories
    {
      get { return this.categories; }
    }

    public bool IncludeCategory(string category)
    {
      // Matching lowercases both sides, so it ignores case, unlike Equals. A null or empty
      // argument never matches.
      if (string.IsNullOrEmpty(category))
      {
        return false;
      }

      foreach (string myCategory in this.Categories)
      {
        if (category.ToLower() == myCategory.ToLower())
        {
          return true;
        }
      }

      return false;
    }

    public string Label
    {
      get { return this.label; }
    }

    public override string ToString()
    {
      return this.Label;
    }

    public override bool Equals(object obj)
    {
      if (obj is CategoryResultsCategories)
      {
        return this.Equals(obj as CategoryResultsCategories);
      }

      return base.Equals(obj);
    }

    /// <summary>
    /// Compares the two category arrays element by element, case-sensitively and in order, ignoring
    /// labels. other must not be null.
    /// </summary>
    public bool Equals(CategoryResultsCategories other)
    {
      bool result = false;
      if (categories.Length == other.categories.Length)
      {
        result = true;
        for (int i = 0; i < this.categories.Length; i++)
        {
          if (other.categories[i] != this.categories[i])
          {
            result = false;
            break;
          }
        }
      }
      return result;
    }

    public override int GetHashCode()
    {
      // Combining with XOR ignores order and cancels duplicate pairs, but arrays that are equal
      // under Equals still get equal hashes.
      int result = 0;
      foreach (string category in this.categories)
      {
        result = result ^ category.GetHashCode();
      }

      return result;
    }
  }
}
