/*
 * Typed layers over View: View<T1> exposes the application as its concrete type, and View<T1, T2>
 * adds a data cache accessor created by reflection. The two ViewPollForData classes start a
 * self-rearming timer when the view opens, and that timer calls PollForData while the application
 * is unlocked. Each tick schedules the next one through TimerExec.
 */
using System;

namespace GaldaVio.WinBase
{
    public abstract class View<T1> : View where T1 : WinApplication
    {
        public View(T1 application, View parentView, bool horizontalFlow = false) : base(application, parentView,
            horizontalFlow)
        {
        }

        /// <summary>
        /// Hides the base property behind a cast, which relies on the constructor passing a T1 to
        /// the base.
        /// </summary>
        public new T1 Application => (T1) base.Application;
    }

    public abstract class View<T1, T2> : View<T1>
            where T1 : WinApplication
            where T2 : GaldaVio.WinBase.View.DataTableCacheGetBase
    {
        /// <summary>
        /// Contructor for View
        /// </summary>
        /// <param name="application">the running application</param>
        public View(T1 application, View parentView, bool horizontalFlow = false) : base(application, parentView, horizontalFlow)
        {
            // T2 needs a public constructor that accepts this view, otherwise Activator throws
            // MissingMethodException. Because this runs in the base constructor, the accessor
            // already exists when derived constructor bodies run.
            dataTableCacheAccessor = (T2)Activator.CreateInstance(typeof(T2), this);
        }

        #region dataAccessor
        private T2 dataTableCacheAccessor;
        public T2 DataTableCacheGet => dataTableCacheAccessor;
        #endregion
    }

    #region stackedView specialisations
    public abstract class ViewPollForData<T1, T2> : View<T1, T2>
            where T1 : WinApplication
            where T2 : GaldaVio.WinBase.View.DataTableCacheGetBase
    {
        private const int ScreenRefreshMillis = 25;

        public ViewPollForData(T1 application, View parentView, bool horizontalFlow = false) : base(application, parentView, horizontalFlow)
        {
        }

        /// <summary>
        /// called on open if this screen is dominant    Start the poll Cycle
        /// </summary>
        protected override void OpenViewStartAction()
        {
            // The base start actions run before the poll cycle begins.
            base.OpenViewStartAction();
            // zyklischen Screen-Update anstossen
            PollForDataPrivate();
        }

        private void PollForDataPrivate()
        {
            // The next tick is scheduled on every tick, locked or not, so a locked application
            // only skips PollForData and the check repeats after ScreenRefreshMillis.
            TimerExec(ScreenRefreshMillis, delegate ()
            {
                if (Application.IsLocked)
                {
                    PollForDataPrivate();
                    return;
                }
                PollForData();
                PollForDataPrivate();
            });
        }

        protected abstract void PollForData();
    }

    /// <summary>
    /// ViewPollForData for a view with no data cache: polls every 25 ms while the application is
    /// not locked.
    /// </summary>
    public abstract class ViewPollForData<T1> : View<T1>
            where T1 : WinApplication
    {
        private const int ScreenRefreshMillis = 25;

        public ViewPollForData(T1 application, View parentView, bool horizontalFlow = false) : base(application, parentView, horizontalFlow)
        {
        }

        protected override void OpenViewStartAction()
        {
            base.OpenViewStartAction();
            PollForDataPrivate();
        }

        private void PollForDataPrivate()
        {
            TimerExec(ScreenRefreshMillis, delegate ()
            {
                // Same cycle as the two-argument version, written as a single condition.
                if (!Application.IsLocked) { PollForData(); }
                PollForDataPrivate();
            });
        }

        protected abstract void PollForData();
    }
    #endregion

}
