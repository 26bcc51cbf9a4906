using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.Constants;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// This is the View that shows a prompt then deletes a combined event and its events.
    /// </summary>
    public class DeleteCombinedEventView : DeleteEventViewBase<DataTableCacheGetCombinedEvent>
    {
        /// <summary>
        /// Create a new DeleteCombinedEventView using super View code.
        /// </summary>
        /// <param name="application">The application hosting the View.</param>
        /// <param name="parentView">The View that opened this View.</param>
        public DeleteCombinedEventView(SiTiming application, View parentView)
            : base(application, parentView)
        { }

        /// <summary>
        /// Get the name of this View, used for TabPage text.
        /// </summary>
        /// <returns>The name of this View.</returns>
        public override string GetName()
        {
            return "Delete Combined Event";
        }

        /// <summary>
        /// Get the event started warning text.
        /// </summary>
        protected override string EventStartedWarningText
        {
            get
            {
                // The warning shows if any event in the combined event has started.
                foreach (var e in this.DataTableCacheGet.CombinedEvent.Events)
                {
                    if (e.EventStarted)
                        return "At least one event has started!";
                }

                return string.Empty;
            }
        }
        
        /// <summary>
        /// Which IDatabase method to call for delete.
        /// </summary>
        /// <returns>An array of exceptions if any occurred during the delete process.</returns>
        protected override System.Exception[] DoDelete()
        {
            List<Exception> exceptions = new List<Exception>();

            // Errors are gathered through the callback. The cache is told the combined event is
            // gone through the second delegate, whose timing DeleteHelper controls.
            DeleteHelper.DeleteCombinedEvent(Application, this.DataTableCacheGet.CombinedEvent, 
                (e) => { exceptions.Add(e); }, 
                () => { this.DataTableCacheGet.CombinedEventDeleted(); }
            );

            return exceptions.ToArray();
        }
    }
}
