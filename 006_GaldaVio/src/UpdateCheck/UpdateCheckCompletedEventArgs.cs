/*
 * Reports the outcome of an update check together with the update details that were found, both
 * fixed when the event is raised.
 */
using System;
using GaldaVio.UpdateCheck;

namespace GaldaVio.UpdateCheck
{
    public class UpdateCheckCompletedEventArgs : EventArgs
    {
        public UpdateCheckResult Result { get; private set; }

        public ProductUpdate ProductUpdate { get; private set; }

        public UpdateCheckCompletedEventArgs(UpdateCheckResult result, ProductUpdate productUpdate)
        {
            Result = result;
            ProductUpdate = productUpdate;
        }
    }
}
