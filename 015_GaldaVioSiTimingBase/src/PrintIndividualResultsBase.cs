/*
 * Adds the parts of results printing that belong to individual competitors on top of
 * PrintResultsBase: options for how category and handicap results appear, plus an eligibility
 * setting from the caller. The nested group adds eligibility, category and custom-field columns to
 * the shared results grid, and decides for each event whether each column applies and what heading
 * it gets. The nested row fills each of those cells from the competitor's entry. Concrete print
 * jobs derive from the group and row classes, and any column not handled here falls through to the
 * base class overrides.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase.EventConfig;

namespace GaldaVio.SiTimingBase
{
    public abstract class PrintIndividualResultsBase : PrintResultsBase
    {
        /// <summary>
        /// Wraps one of the integer codes below. The constructor does not check the value, so any
        /// integer is accepted, and Value cannot change after construction.
        /// </summary>
        public class ExtraResultsFormat
        {
           public const int None = 0;
           public const int Full = 1;
           /// <summary>
           /// Inline means a position is added in brackets after another value in the same cell;
           /// see InlinePositionValue.
           /// </summary>
           public const int Inline = 2;

           private int value;

           public ExtraResultsFormat(int value)
           {
               this.value = value;
           }

          public int Value
          {
              get { return value; }
          }
        }

        /// <summary>
        /// Adds Selection, where only the chosen category groupings are included. The list of
        /// choices exists only when the array constructor is used.
        /// </summary>
        public class CategoryResultsFormat : ExtraResultsFormat
        {
            public const int Selection = 3;

            private List<CategoryResultsCategories> categoriesSelected;

            /// <summary>
            /// Selection is refused here because this constructor leaves the selected-categories
            /// list null, and IncludeCategories would call Contains on it.
            /// </summary>
            public CategoryResultsFormat(int value)
                : base(value)
            {
                if (value == Selection)
                {
                    throw new ArgumentException("Cannot use this constructor with Selection.");
                }
            }

            public CategoryResultsFormat(CategoryResultsCategories[] categoriesSelected)
                : base(Selection)
            {
                // The array is copied into a new list, so later changes to the caller's array do
                // not change the selection.
                this.categoriesSelected = new List<CategoryResultsCategories>(categoriesSelected);
            }

            /// <summary>
            /// True for Full and for Selection, where full results are printed but perhaps only for
            /// some categories. None and Inline give false.
            /// </summary>
            public bool FullCategoryResults()
            {
                switch (Value)
                {
                    case Full:
                    case Selection:
                        return true;

                    default:
                        return false;
                }
            }

            /// <summary>
            /// Full includes every grouping, Selection includes only those in the list, and None or
            /// Inline include none.
            /// </summary>
            public bool IncludeCategories(CategoryResultsCategories categories)
            {
                switch (Value)
                {
                    case Full:
                        return true;

                    case Selection:
                        return categoriesSelected.Contains(categories);

                    default:
                        return false;
                }
            }
        }

        protected CategoryResultsFormat categoryResultsFormat;
        protected ExtraResultsFormat handicapResultsFormat;
        protected EligibilityFieldResult eligibility;

        public PrintIndividualResultsBase(Application application, PrintJobParameters printJobParameters, Event eventObj, bool printFlags, bool printCompetitorNames, bool newPagePerCourse,  int? topN, CategoryResultsFormat categoryResultsFormat, ExtraResultsFormat handicapResultsFormat, EligibilityFieldResult eligibility)
            : base(application, printJobParameters, eventObj, printFlags, printCompetitorNames, newPagePerCourse, topN)
        {
            this.categoryResultsFormat = categoryResultsFormat;
            this.handicapResultsFormat = handicapResultsFormat;
            this.eligibility = eligibility;
        }

        protected abstract class IndividualResultsGroup<T1> : ResultsBaseGroup<T1> where T1 : PrintIndividualResultsBase
        {
            protected Column Eligibility { get; private set; }
            protected RepeatingColumn CustomFields { get; private set; }

            private SiTimingPrintJobParticipant.EntriesParameters entriesParameters;

            /// <summary>
            /// The base constructors run first, so the Eligibility and custom-field columns are
            /// added to the shared columns list after the position and basic columns.
            /// </summary>
            public IndividualResultsGroup(T1 printJob, string title, string bibNumberTypeLabel, SiTimingPrintJobParticipant.EntriesParameters entriesParameters)
                : base(printJob, title, bibNumberTypeLabel, entriesParameters.MaxCompetitors)
            {
                this.entriesParameters = entriesParameters;

                Eligibility = new Column(this.columns);
                // The repeat count equals the number of custom fields to print, so repeat index n
                // stands for CustomFieldsToPrint[n]. ColumnTitle and ColumnValue both rely on this
                // mapping.
                CustomFields = new RepeatingColumn(columns, entriesParameters.CustomFieldsToPrint.Length);
            }

            /// <summary>
            /// Custom-field columns always apply. The category column applies only when the
            /// combined event has a category type, and the eligibility column only when it has at
            /// least one eligibility entry. The base class decides every other column.
            /// </summary>
            protected override bool ColumnApplies(int columnNo)
            {
                if (CustomFields.ContainsColumnNo(columnNo))
                {
                    return true;
                }
                else if (columnNo == Category.Number)
                {
                    return PrintJob.eventObj.CombinedEvent.CategoryType != null;
                }
                else if (columnNo == Eligibility.Number)
                {
                    return PrintJob.eventObj.CombinedEvent.Eligibility.Length > 0;
                }
                return base.ColumnApplies(columnNo);
            }

            protected override Alignment ColumnAlign(int colNo)
            {
                if (colNo == Eligibility.Number)
                {
                    return Alignment.Centre;
                }
                return base.ColumnAlign(colNo);
            }

            protected override string ColumnTitle(int colNo)
            {
                if (CustomFields.ContainsColumnNo(colNo))
                {
                    return this.entriesParameters.CustomFieldsToPrint[CustomFields.GetRepeatPtrFromColumnNumber(colNo)].CustomFieldName;
                }
                else if (colNo == Name.Number)
                {
                    return "Name";
                }
                else if (colNo == Eligibility.Number)
                {
                    // With exactly one eligibility entry, its name becomes the heading; with
                    // several, the generic heading "Eligibility" is used.
                    return PrintJob.eventObj.CombinedEvent.Eligibility.Length == 1 ? PrintJob.eventObj.CombinedEvent.Eligibility[0].Name : "Eligibility";
                }
                return base.ColumnTitle(colNo);
            }

            protected abstract class IndividualResultsGroupRow<T2> : ResultsBaseGroupRow<T2> where T2 : IndividualResultsGroup<T1>
            {
                private IGotEntry result;

                public IndividualResultsGroupRow(T2 group, IGotEntry result, string club, string country)
                    : base(group, club, country, result.Entry.CompetitorNamesForDisplay)
                {
                    this.result = result;
                }

                /// <summary>
                /// Custom-field cells use the same repeat-index mapping as ColumnTitle, so each
                /// value sits under the heading of its own field.
                /// </summary>
                public override string ColumnValue(int colNo)
                {
                    if (Group.CustomFields.ContainsColumnNo(colNo))
                    {
                        return result.Entry.GetManualValueAsString(Group.entriesParameters.CustomFieldsToPrint[Group.CustomFields.GetRepeatPtrFromColumnNumber(colNo)]);
                    }
                    else if (colNo == Group.Name.Number)
                    {
                        return result.Entry.NameForDisplay;
                    }
                    else if (colNo == Group.Category.Number)
                    {
                        return result.Entry.Category;
                    }
                    else if (colNo == Group.Eligibility.Number)
                    {
                        return result.Entry.EligibilityString;
                    }
                    return base.ColumnValue(colNo);
                }

                /// <summary>
                /// Returns baseValue followed by a space and the position in brackets, but only
                /// when the format code is Inline and the position exists and has a result.
                /// Otherwise baseValue comes back unchanged.
                /// </summary>
                protected string InlinePositionValue(int formatValue, string baseValue, Position position)
                {
                    var result = baseValue;
                    if (PrintIndividualResultsBase.ExtraResultsFormat.Inline == formatValue && position != null && position.GotResult)
                    {
                        result += " (" + FormatPosition(position) + ")";
                    }
                    return result;
                }
            }
        }
    }
}
