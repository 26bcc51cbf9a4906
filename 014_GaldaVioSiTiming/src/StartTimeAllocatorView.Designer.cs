#region GENERATED - DO NOT MODIFY
using System;
using System.Collections.Generic;
using System.Linq;

using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using System.Threading.Tasks;

namespace GaldaVio.SiTiming
{
    public partial class StartTimeAllocatorView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        private bool isValidator;
        private StartTimeAllocatorHelper provisionalStartTimes;
        private LogWindow results;
        private Button saveTimes;

        public StartTimeAllocatorView(SiTiming application, View parentView, bool isValidator) : base(application, parentView, false)
        {
            this.isValidator = isValidator;
        }

        protected override void DelayedBuild()
        {
            LayoutPanel buttons = new LayoutPanel(this, true);
            if (isValidator)
            {
                new Button(buttons)
                {
                    Text = "Validate",
                    ClickDelegate = this.Validate,
                };
            }
            else
            {
                this.saveTimes = new Button(buttons)
                {
                    Text = "Save Times",
                    ClickDelegate = SaveStartTimes,
                };
                new Button(buttons)
                {
                    Text = "Allocate",
                    ClickDelegate = AllocateStartTimes,
                };
            }
            this.results = new LogWindow(this, false);
        }

        public override String GetName()
        {
            return isValidator ? "Start Time Validator" : "Start Time Allocator";
        }

        protected override bool CanShowView()
        {
            bool result = base.CanShowView();

            Event evt = DataTableCacheGet.Event;
            if (!evt.UseAllocatedStartTimes || evt.StartTimeAllocatorConfig == null)
            {
                result = false;
            }

            return result;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            this.provisionalStartTimes = null;
            if (!isValidator)
            {
                this.saveTimes.Visible = false;
            }
        }

        protected override void CloseView()
        {
            base.CloseView();
            this.provisionalStartTimes = null;
        }

        private void AllocateStartTimes()
        {
            if (ValidateView())
            {
                Application.ShowQuestion("Generate start times?",
                    delegate ()
                    {
                        StartTimeAllocatorHelper startAllocator = null;
                        string[] strErrors = null;
                        Application.BackgroundProcess("Allocate start times.",
                            delegate ()
                            {
                                startAllocator = new StartTimeAllocatorHelper(Application.Database, this.DataTableCacheGet.Event,
                                    StartTimeAllocatorHelper.Mode.Allocate);
                                strErrors = startAllocator.Allocate();
                            },
                            delegate ()
                            {
                                string strText = "Start List proposed ";
                                if (strErrors.Length > 0)
                                {
                                    strText = strText + "with the following errors:\r\n\r\n" + String.Join("\r\n", strErrors);
                                }
                                else
                                {
                                    strText += "with no errors.";
                                }

                                this.results.Value = strText;
                                this.provisionalStartTimes = startAllocator;
                                this.saveTimes.Visible = true;
                            }, Application.LogException);
                    });
            }
        }

        private void SaveStartTimes()
        {
            if (provisionalStartTimes != null)
            {
                Application.ShowQuestion("Save the start times into the event?",
                    delegate ()
                    {
                        Exception exception = null;
                        Application.Database.RunTransaction(transaction => provisionalStartTimes.SaveStartTimes(transaction, false),
                            null,
                            e => exception = e);
                        {
                            if (exception != null)
                            {
                                Application.LogException(exception);
                            }
                            else 
                            {
                                this.provisionalStartTimes = null;
                                this.saveTimes.Visible = false;
                                Application.ShowMessage("Start times updated.");
                            }
                        }
                    });
            }
        }
    }
}
#endregion
