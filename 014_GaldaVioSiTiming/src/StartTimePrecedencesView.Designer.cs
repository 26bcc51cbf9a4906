#region GENERATED - DO NOT MODIFY
using System;
using System.Collections.Generic;
using System.Linq;

using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public partial class StartTimePrecedencesView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISaveView
    {
        private TimePrecedenceEditor<DataTableCacheGetEvent> editor;
        private Button relayDefault;

        public StartTimePrecedencesView(SiTiming application, View parentView) : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            this.editor = new TimePrecedenceEditor<DataTableCacheGetEvent>(this);
            this.relayDefault = new Button(this)
            {
                Text = "Relay Default",
                ClickDelegate = ApplyRelayDefaults,
            };
        }

        public override String GetName()
        {
            return "Start Time Precedences";
        }

        protected override bool CanShowView()
        {
            bool result = base.CanShowView();

            if (AllStartControls().Length == 0)
            {
                result = false;
            }

            return result;
        }

        protected override String CanOpenViewError() {
            String result = base.CanOpenViewError();

            foreach (var control in AllStartControls())
            {
                if ((control.ControlType & ControlType.FreeOrder) > 0)
                {
                    result = "One or more starts are Free Order so cannot have their Time Precedence set here.";
                    break;
                }
            }

            return result;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            var commonPrecedence = TimePrecedenceHelper.CommonPrecedence(this.AllStartControls());
            if (commonPrecedence != null)
            {
                this.editor.Value = commonPrecedence;
            }
            else
            {
                Application.ShowMessage("Existing Start Precedences are not all the same - editing not possible only saving new Precedences for all Courses.");
                this.editor.Value = null;
            }

            this.relayDefault.Visible = DataTableCacheGet.Event.IsRelay;
        }

        private CourseControl[] AllStartControls()
        {
            List<CourseControl> result = new List<CourseControl>();

            CourseControl startControl = null;
            foreach (var course in Course.GetCoursesForEvent(this.DataTableCacheGet.Event))
            {
                foreach (var courseVariant in course.Variants) {
                    startControl = courseVariant.StartControl;
                    if (startControl != null)
                    {
                        result.Add(startControl);
                    }
                }
            }

            return result.ToArray();
        }

        private void ApplyRelayDefaults()
        {
            this.Application.ShowQuestion("Load the default Start Time Precedences for relays on to the screen?",
                delegate()
                {
                    this.RedrawSmoothly(delegate()
                    {
                        this.editor.Value = TimePrecedenceHelper.RelayDefaultStartPrecedenceOrder();
                    });
                });
        }
    }
}
#endregion
