/*
 * Edits the per-section settings of a course variant made of linear parts with free-order
 * sections. Opening the view splits the variant's controls into sections and shows one row for
 * each section that starts with a free-order control. Each row is filled from the stored config at
 * the same position, or from a default. Rows are created on demand and kept, with surplus rows
 * hidden. Saving gathers the visible rows in order and replaces the stored array, so the array
 * index equals the ordinal of the free-order section.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.CourseVariantConfig;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
    public class LinearWithFreeOrderSectionsConfigView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCourseVariant>,
                                                         ISaveView
    {
        #region Public Methods

        public LinearWithFreeOrderSectionsConfigView(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

        #endregion

        #region Private Methods

        protected override void DelayedBuild()
        {
            // The header captions line up with the six text boxes each row adds in its
            // constructor, in the same order.
            LayoutPanel headerPanel = new LayoutPanel(this, true);
            new Label(headerPanel).Text = "Section Name";
            new Label(headerPanel).Text = "Total Controls";
            new Label(headerPanel).Text = "Optional Controls";
            new Label(headerPanel).Text = "Num Optional Required";
            new Label(headerPanel).Text = "Penalty Per Missing";
            new Label(headerPanel).Text = "Bonus Per Extra";
            // The list starts empty; OpenViewShowData adds rows as free-order sections are found.
            freeOrderSectionControls = new List<FreeOrderSectionControl>();
        }
        /// <summary>
        /// One row of inputs for a free-order section. The two counts are read-only, and only the
        /// name, the required number, the penalty and the bonus are edited.
        /// </summary>
        private class FreeOrderSectionControl : LayoutPanel
        {
            #region Private Fields

            private LinearWithFreeOrderSectionsConfigView view;
            private TextBoxText sectionName;
            private TextBoxInteger totalControls;
            private TextBoxInteger totalFreeOrderControls;
            private TextBoxInteger minFreeOrderControls;
            private TextBoxTime penaltyPerMissing;
            private TextBoxTime bonusPerExtra;

            #endregion

            #region Public Methods

            public FreeOrderSectionControl(LinearWithFreeOrderSectionsConfigView view)
                : base(view, true)
            {
                this.view = view;
                sectionName = new TextBoxText(this);
                totalControls = new TextBoxInteger(this);
                totalControls.Enabled = false;
                totalControls.Required = false;
                totalFreeOrderControls = new TextBoxInteger(this);
                totalFreeOrderControls.Enabled = false;
                totalFreeOrderControls.Required = false;
                minFreeOrderControls = new TextBoxInteger(this);
                penaltyPerMissing = new TextBoxTime(this);
                penaltyPerMissing.Required = false;
                bonusPerExtra = new TextBoxTime(this);
                bonusPerExtra.Required = false;
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// Fills the row. The counts are for display only, and the maximum for the required
            /// number is set from the optional count before the stored value is applied; for
            /// example, 4 optional controls cap it at 4.
            /// </summary>
            public void Configure(int totalControls, int optionalControls, LinearWithFreeOrderSectionsConfigFreeOrderSectionConfig config)
            {
                this.totalControls.Value = totalControls;
                totalFreeOrderControls.Value = optionalControls;
                minFreeOrderControls.SetMaxValue(optionalControls);
                sectionName.Value = config.SectionName;
                minFreeOrderControls.Value = config.MinimumOptionalControls;
                penaltyPerMissing.Value = config.PenaltyPerMissing;
                bonusPerExtra.Value = config.BonusPerExtra;
            }

            #endregion

            #region Public Properties

            /// <summary>
            /// Hiding a row also drops the Required flag on the name and the required number, so
            /// hidden rows do not demand input. The getter reports the name box's visibility as the
            /// row's state.
            /// </summary>
            public bool Visible
            {
                set
                {
                    sectionName.Visible = value;
                    sectionName.Required = value;
                    totalControls.Visible = value;
                    totalFreeOrderControls.Visible = value;
                    minFreeOrderControls.Visible = value;
                    minFreeOrderControls.Required = value;
                    penaltyPerMissing.Visible = value;
                    bonusPerExtra.Visible = value;
                }
                get
                {
                    return sectionName.Visible;
                }
            }

            /// <summary>
            /// Builds a fresh config from the boxes. Reading minFreeOrderControls.Value.Value
            /// relies on that box being required, which holds only for visible rows, and saveView
            /// reads only visible rows.
            /// </summary>
            public LinearWithFreeOrderSectionsConfigFreeOrderSectionConfig Config
            {
                get
                {
                    LinearWithFreeOrderSectionsConfigFreeOrderSectionConfig config = new LinearWithFreeOrderSectionsConfigFreeOrderSectionConfig();
                    config.SectionName = sectionName.Value;
                    config.MinimumOptionalControls = minFreeOrderControls.Value.Value;
                    config.PenaltyPerMissing = penaltyPerMissing.Value;
                    config.BonusPerExtra = bonusPerExtra.Value;
                    return config;
                }
            }

            #endregion
        }
        /// <summary>
        /// Rows are reused across openings and indexed by free-order section ordinal.
        /// </summary>
        private List<FreeOrderSectionControl> freeOrderSectionControls;
        public override string GetName()
        {
            return "Free Order Section Settings";
        }
        /// <summary>
        /// Shown only when the base allows it and the variant's config includes the
        /// LinearWithFreeOrderSectionsConfig element.
        /// </summary>
        protected override bool CanShowView()
        {
            bool canShow = base.CanShowView();
            if (canShow)
            {
                if (!DataTableCacheGet.CourseVariant.CourseVariantConfigElementApplies(typeof(LinearWithFreeOrderSectionsConfig)))
                {
                    canShow = false;
                }
            }
            return canShow;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            CourseVariant variant = DataTableCacheGet.CourseVariant;
            // iterator counts only free-order sections, so it indexes both the rows and the stored
            // config array.
            CourseControl[][] sections = CalculatedResult.SplitCourseIntoSections(variant.Controls);
            int iterator = 0;
            foreach (CourseControl[] section in sections)
            {
                // A section counts as free order when its first control has the FreeOrder flag;
                // ControlType is tested bitwise.
                if ((section[0].ControlType & ControlType.FreeOrder) > 0)
                {
                    // A row is appended only when the count reaches the list size, so rows from an
                    // earlier opening are reused.
                    if (iterator == freeOrderSectionControls.Count)
                    {
                        freeOrderSectionControls.Add(new FreeOrderSectionControl(this));
                    }
                    // Total is the section length, and optional is the number of FreeOrder-flagged
                    // controls in it; a 6-control section with 4 flagged controls shows 6 and 4.
                    int optionalControls = 0;
                    foreach (CourseControl control in section)
                    {
                        if ((control.ControlType & ControlType.FreeOrder) > 0)
                        {
                            optionalControls += 1;
                        }
                    }
                    LinearWithFreeOrderSectionsConfigFreeOrderSectionConfig sectionConfig;
                    // A stored entry is used only if the array exists and reaches this position.
                    // Otherwise a default is built with a 1-based name, so with a one-entry array
                    // the second free-order section gets "Section 2".
                    if (variant.CourseVariantConfig.LinearWithFreeOrderSectionsConfig != null
                        && variant.CourseVariantConfig.LinearWithFreeOrderSectionsConfig.Length > iterator)
                    {
                        sectionConfig = variant.CourseVariantConfig.LinearWithFreeOrderSectionsConfig[iterator];
                    }
                    else
                    {
                        sectionConfig = new LinearWithFreeOrderSectionsConfigFreeOrderSectionConfig();
                        sectionConfig.SectionName = "Section " + (iterator + 1);
                    }
                    freeOrderSectionControls[iterator].Configure(section.Length, optionalControls, sectionConfig);
                    freeOrderSectionControls[iterator].Visible = true;
                    iterator += 1;
                }
            }
            // Rows left over from an opening that had more free-order sections are hidden, so Save
            // ignores them.
            while (iterator < freeOrderSectionControls.Count)
            {
                freeOrderSectionControls[iterator++].Visible = false;
            }
        }
        public void Save()
        {
            RunTransactionShowErrorOrClose(saveView);
        }

        private void saveView(DataTransaction transaction)
        {
            CourseVariant variant = DataTableCacheGet.CourseVariant;
            List<LinearWithFreeOrderSectionsConfigFreeOrderSectionConfig> freeOrderSectionConfigs = new List<LinearWithFreeOrderSectionsConfigFreeOrderSectionConfig>();
            foreach (FreeOrderSectionControl freeOrderSectionControl in freeOrderSectionControls)
            {
                if (freeOrderSectionControl.Visible)
                {
                    freeOrderSectionConfigs.Add(freeOrderSectionControl.Config);
                }
            }
            // The whole array is replaced, so stored entries beyond the current number of
            // free-order sections are dropped.
            variant.CourseVariantConfig.LinearWithFreeOrderSectionsConfig = freeOrderSectionConfigs.ToArray();
            variant.Save(transaction);
        }

        #endregion
    }
}
