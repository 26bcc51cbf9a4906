using System;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.Constants;
using System.Drawing;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// This is a base View for events generally that must be deleted in a certain way.
    /// </summary>
    public abstract class DeleteEventViewBase<T> : View<SiTiming, SiTimingDatabase, T> where T : DataTableCacheGetCombinedEvent
    {
        private DataLabel eventStartedWarning;
        private Label replicationTurnedOnWarning;
        private Button delete;

        /// <summary>
        /// Create a new DeleteEventView using super View code.
        /// </summary>
        /// <param name="application">The application hosting the View.</param>
        /// <param name="parentView">The View that opened this View.</param>
        public DeleteEventViewBase(SiTiming application, View parentView)
            : base(application, parentView, false)
        { }
        
        /// <summary>
        /// Build the contents on the first open (but after constructor and after OpenStartup)
        /// </summary>
        /// <remarks>
        /// Although this code is called on IWin.OpenStartup and IWin.OpenMenu, it is only called once in the parent View's life as IWin.OpenEnd calls this if necessary.
        /// This method is only called if the View's the first to open. Consider caching object values in here if they are reused and may be slow to fetch.
        /// </remarks>
        protected override void DelayedBuild()
        {
            // Event started warning
            eventStartedWarning = new DataLabel(this);
            eventStartedWarning.SetFont(Label.FontType.Title);

            // Replication turned on warning
            replicationTurnedOnWarning = new Label(this);
            replicationTurnedOnWarning.SetFont(Label.FontType.Title, Color.Red);
            replicationTurnedOnWarning.Text = "Replication is enabled so delete is not permitted. You must disable replication before deletion.";

            // Delete
            delete = new Button(this);
            delete.Text = "Delete";
            delete.SetImage("Delete.gif");
            delete.ClickDelegate = StartDelete;
        }

        /// <summary>
        /// Get the event started warning text.
        /// </summary>
        protected abstract string EventStartedWarningText { get; }

        /// <summary>
        /// This shows data when the View is opened the second time.
        /// </summary>
        /// <remarks>
        /// This should be event-independent ie. it occurs when a view is selected, even if the event changes.
        /// This occurrs only when View is opened a second time, so child Views may be open.
        /// This presumes activeCombinedEvent and activeEvent are non-null.
        /// The IWin will try to avoid calling this when there are pending changes, but this may not always be avoided.
        /// </remarks>
        protected sealed override void OpenViewShowData()
        {
            base.OpenViewShowData();

            this.eventStartedWarning.Text = EventStartedWarningText;
            // The warning is hidden when the subclass returns an empty string, which means no
            // event has started.
            this.eventStartedWarning.Visible = !(String.IsNullOrEmpty(eventStartedWarning.Text));

            // Any replication mode set on the combined event disables delete. The button state is
            // recalculated each time the View reopens.
            this.replicationTurnedOnWarning.Visible = this.DataTableCacheGet.CombinedEvent.ReplicationMode != null;

            this.delete.Enabled = !this.replicationTurnedOnWarning.Visible;
        }

        /// <summary>
        /// Do the deletion on the Delete button click event.
        /// </summary>
        private void StartDelete()
        {
            Application.ShowSuperQuestion(CommonFunctions.FullDeleteQuestion(this.GetName() + "?"),
                () =>
                {
                    System.Exception[] exceptions = null;

                    // Do the deletion
                    Application.BackgroundProcess
                    (GetName(),
                        () => 
                        {
                            // DoDelete collects failures instead of throwing, so exceptions is
                            // non-null once the completion delegate runs.
                            exceptions = DoDelete();
                        },
                        () =>
                        {
                            // Close this view on success
                            if (exceptions.Length == 0)
                                Application.CloseView();

                            // Report any errors in a common panel
                            else
                                foreach (var exception in exceptions)
                                    Application.LogException(exception);
                        }
                    , Application.LogException);
                }
            );
        }

        /// <summary>
        /// Which IDatabase method to call for delete.
        /// </summary>
        /// <returns>An array of exceptions if any occurred during the delete process.</returns>
        protected abstract System.Exception[] DoDelete();
    }
}
