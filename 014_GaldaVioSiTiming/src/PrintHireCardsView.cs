/*
 * Collects the options for a hire card printout of the current event and passes them to the
 * PrintHireCards job. DelayedBuild creates the controls, OpenViewShowData fills the sort list from
 * the event's settings, and ConfigurePageBreaks keeps the page-break checkbox in line with the
 * chosen sort. Validation requires at least one include option before Print builds the job.
 */
using GaldaVio.Base;
using GaldaVio.Base.SiData;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
    public class PrintHireCardsView : PrintViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        private CheckBoxList<SiTimingBase.PrintHireCards.DataInclude> dataInclude;
        private DropDownList<SiTimingBase.PrintHireCards.SortOrder> sortBy;
        private CheckBox pageBreaks;

        public PrintHireCardsView(SiTiming application, View parentView)
            : base(application, parentView, "Hire Cards")
        {
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            dataInclude = new CheckBoxList<SiTimingBase.PrintHireCards.DataInclude>(this, CheckBoxListStyle.Vertical);
            dataInclude.Label = "Include";
            // Offers every defined value of the DataInclude enum as a checkbox.
            dataInclude.SetDataDirect((SiTimingBase.PrintHireCards.DataInclude[])Enum.GetValues(typeof(SiTimingBase.PrintHireCards.DataInclude)));

            sortBy = new DropDownList<SiTimingBase.PrintHireCards.SortOrder>(this);
            // The blank option lets the user leave the sort unchosen, which ValueSelected then
            // reports as false.
            sortBy.BlankMode = DropDownListBlankMode.AddBlankOption;
            // Changing the sort re-evaluates whether the page-break checkbox is shown.
            sortBy.ChangeDelegate = ChangeSortBy;
            sortBy.Label = "Sort by";

            pageBreaks = new CheckBox(this);
            pageBreaks.Text = "New Page on change of primary sort?";
        }

        private void ChangeSortBy()
        {
            ConfigurePageBreaks();
        }

        private void ConfigurePageBreaks()
        {
            // Shown only when a sort is selected and that sort allows page breaks; with the blank
            // option chosen the checkbox stays hidden.
            pageBreaks.Visible = sortBy.ValueSelected && SiTimingBase.PrintHireCards.SortOrderAllowPageBreaks(sortBy.Value);
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            Event eventObj = DataTableCacheGet.Event;

            // The sort list is rebuilt on each open because the bib number choice depends on the
            // current event.
            List<DropDownList<SiTimingBase.PrintHireCards.SortOrder>.DropDownListData> sortData
                = new List<DropDownList<SiTimingBase.PrintHireCards.SortOrder>.DropDownListData>();
            sortData.Add(new DropDownList<SiTimingBase.PrintHireCards.SortOrder>.DropDownListData(SiTimingBase.PrintHireCards.SortOrder.SiCard));
            sortData.Add(new DropDownList<SiTimingBase.PrintHireCards.SortOrder>.DropDownListData(SiTimingBase.PrintHireCards.SortOrder.Owner));

            // Bib number sorting is offered only when the event uses bib numbers, and its label
            // comes from the event's bib number type.
            if (eventObj.BibNumberApplies(true))
            {
                sortData.Add(new DropDownList<SiTimingBase.PrintHireCards.SortOrder>
                    .DropDownListData(SiCard.BibNumberTypeLabel(eventObj, true), SiTimingBase.PrintHireCards.SortOrder.BibNumber));
            }

            sortData.Add(new DropDownList<SiTimingBase.PrintHireCards.SortOrder>.DropDownListData("Name", SiTimingBase.PrintHireCards.SortOrder.Name));
            sortData.Add(new DropDownList<SiTimingBase.PrintHireCards.SortOrder>.DropDownListData("Club", SiTimingBase.PrintHireCards.SortOrder.Club));

            sortBy.Data = sortData.ToArray();

            // Runs after the list data is replaced so the checkbox visibility matches the
            // selection the list now holds.
            ConfigurePageBreaks();
        }

        protected override bool ExtraValidation()
        {
            bool ret = base.ExtraValidation();

            // The ticked options are read as one DataInclude value, and zero means none are
            // ticked.
            if (dataInclude.ValueFlags == (SiTimingBase.PrintHireCards.DataInclude)0)
            {
                dataInclude.ValidationError = "Please select at least one value.";
                ret = false;
            }

            return ret;
        }

        protected override PrintJobBase Print(PrintJobParameters printJobParameters)
        {
            // The selected include flags, sort order and page-break setting go straight to the
            // print job.
            return new SiTimingBase.PrintHireCards

                (Application, printJobParameters, DataTableCacheGet.Event, dataInclude.ValueFlags, sortBy.Value, pageBreaks.Value);
        }
    }
}
