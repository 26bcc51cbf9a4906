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
    /// This is the View that shows a prompt then deletes an event possibly with its combined event.
    /// </summary>
    public class DeleteEventView : DeleteEventViewBase<DataTableCacheGetEvent>
    {
        /// <summary>
        /// Create a new DeleteEventView using super View code.
        /// </summary>
        /// <param name="application">The application hosting the View.</param>
        /// <param name="parentView">The View that opened this View.</param>
        public DeleteEventView(SiTiming application, View parentView)
            : base(application, parentView)
        { }

        /// <summary>
        /// Get the name of this View, used for TabPage text.
        /// </summary>
        /// <returns>The name of this View.</returns>
        public override string GetName()
        {
            return "Delete Event";
        }

        /// <summary>
        /// Get the event started warning text.
        /// </summary>
        protected override string EventStartedWarningText
        {
            get
            {
                if (this.DataTableCacheGet.Event.EventStarted)
                    return "The event has started!";
                else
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

            // A combined event that holds only this event is deleted whole, so no empty combined
            // event is left behind. Both cache entries are then marked deleted.
            if (DataTableCacheGet.Event.CombinedEvent.IsSingleEvent)
            {
                DeleteHelper.DeleteCombinedEvent(Application, DataTableCacheGet.Event.CombinedEvent, 
                    (e) => { exceptions.Add(e); }, 
                    () => 
                    {
                        this.DataTableCacheGet.EventDeleted();
                        this.DataTableCacheGet.CombinedEventDeleted();
                    }
                );
            }
            else
            {
                // Otherwise only this event is removed, and its combined event stays in place with
                // its other events.
                DeleteHelper.DeleteEvent(Application, DataTableCacheGet.Event, 
                    (e) => { exceptions.Add(e); }, 
                    () => { this.DataTableCacheGet.EventDeleted(); }
                );
            }

            return exceptions.ToArray();
        }
    }
}
