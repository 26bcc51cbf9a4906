/*
 * Adds a view that, once opened, polls on a 25 ms timer. Each tick calls the subclass's
 * PollForData unless the application is locked, and then schedules the next tick.
 */
using GaldaVio.Data;

namespace GaldaVio.WinBase
{
    public abstract class ViewPollForData<T1, T2, T3> : View<T1, T2, T3>
        where T1 : WinDataApplication<T2>
        where T2 : Database
        where T3 : View.DataTableCacheGetBase
    {
        public ViewPollForData(T1 application, View parentView, bool horizontalFlow = false)
            : base(application, parentView, horizontalFlow)
        {
        }

        protected override void OpenViewStartAction()
        {
            base.OpenViewStartAction();
            
            PollForDataPrivate();
        }

        private const int ScreenRefreshMillis = 25;
        private void PollForDataPrivate()
        {
            // The callback reschedules itself on both branches. A new 25 ms wait starts after each
            // run, with no stop condition in this class.
            TimerExec(ScreenRefreshMillis,
                delegate
                {
                    T1 application = Application;
                    if (application.IsLocked)
                    {
                        // If something's locked, don't update the document, but retry in a short
                        // while.
                        PollForDataPrivate();
                    }
                    else
                    {
                        // Polling runs before the next tick is scheduled.
                        PollForData();
                        PollForDataPrivate();
                    }
                });
        }

        protected abstract void PollForData();
    }
}
