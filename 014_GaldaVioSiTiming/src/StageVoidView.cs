/*
 * Lets the user mark stages of a stage course variant as void or optional, by ticking the stage
 * and giving the word to use. There is one StageControl row for each stage-finish control, taken
 * in the variant's control order. OpenViewShowData adds rows as needed and hides any extra ones.
 * Save walks the same controls in the same order and stores each row's word, or null when the
 * stage is unticked. It then recalculates if needed and closes. The two walks must stay in the
 * same order, because rows are matched to stages by position only.
 */
using System.Collections.Generic;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public partial class StageVoidView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCourseVariant>, ISaveView
    {
        /// <summary>
        /// Row i belongs to the i-th stage-finish control. Rows are kept and reused each time the
        /// view opens.
        /// </summary>
        List<StageControl> stages;

        public StageVoidView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }


        protected override void DelayedBuild()
        {
            stages = new List<StageControl>();
            // One row is built up front, and more are added when the view opens.
            stages.Add(new StageControl(this));
        }


        public override string GetName()
        {
            return "Void/Optional Stage(s)";
        }


        protected override bool CanShowView()
        {
            bool showView = base.CanShowView();

            if (!DataTableCacheGet.CourseVariant.Course.UseStages)
                showView = false;

            return showView;
        }


        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            int stage = 0;
            foreach (CourseControl cc in DataTableCacheGet.CourseVariant.Controls)
                if (cc.IsStageFinish)
                {
                    // Adds a row when there are more stages than rows. With 3 stage finishes and 1
                    // row, rows are added at stage 1 and stage 2.
                    if (stages.Count == stage)
                        stages.Add(new StageControl(this));
                    stages[stage++].Configure(cc);
                }

            // Rows left over from a variant with more stages are hidden by configuring them with
            // null.
            while (stage < stages.Count)
                stages[stage++].Configure(null);
        }


        /// <summary>
        /// After the save the results are recalculated if the change needs it, then the view closes.
        /// </summary>
        private void SaveSucceeded()
        {
            Recalculator.RecalcCheckCourse(this, Application.CloseView);
        }

        public void Save()
        {
            RunTransactionShowError(
                delegate (DataTransaction transaction)
                {
                    int stage = 0;
                    foreach (CourseControl cc in DataTableCacheGet.CourseVariant.Controls)
                        if (cc.IsStageFinish)
                        {
                            // Depends on OpenViewShowData having matched rows to the same
                            // stage-finish controls. An unticked row gives null.
                            cc.StageConfig.StageVoidWord = stages[stage++].StageVoidWord;

                            cc.Save(transaction, false, false);
                        }
                },
                SaveSucceeded);
        }


        class StageControl
        {
            bool active;
            CheckBox stageName;
            TextBoxText voidWord;

            public StageControl(StageVoidView view)
            {
                LayoutPanel panel = new LayoutPanel(view, true);
                stageName = new CheckBox(panel);
                stageName.ChangeDelegate = ChangeStageTicked;
                voidWord = new TextBoxText(panel);
            }


            /// <summary>
            /// Resets the row to the default word "Void", unticked. A null control hides the row. A
            /// stored non-empty void word ticks the stage and shows that word.
            /// </summary>
            public void Configure(CourseControl stageFinishCourseControl)
            {
                voidWord.Value = "Void";
                stageName.Value = false;
                active = stageFinishCourseControl != null;
                stageName.Visible = active;
                if (active)
                {
                    stageName.Text = stageFinishCourseControl.StageName;
                    if (!string.IsNullOrEmpty(stageFinishCourseControl.StageConfig.StageVoidWord))
                    {
                        stageName.Value = true;
                        voidWord.Value = stageFinishCourseControl.StageConfig.StageVoidWord;
                    }
                }
                ConfigureVoidWord();
            }


            void ChangeStageTicked()
            {
                ConfigureVoidWord();
            }


            /// <summary>
            /// The word box is shown, and required, only for an active row whose stage is ticked.
            /// </summary>
            void ConfigureVoidWord()
            {
                voidWord.Visible = active && stageName.Value;
                voidWord.Required = voidWord.Visible;
            }


            /// <summary>
            /// Null for inactive or unticked rows, which clears the stored void word on save.
            /// </summary>
            public string StageVoidWord
            {
                get
                {
                    if (active && stageName.Value)
                        return voidWord.Value;

                    return null;
                }
            }
        }
    }
}
