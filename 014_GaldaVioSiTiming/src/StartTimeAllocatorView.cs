using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public partial class StartTimeAllocatorView
    {
        /// <summary>
        /// Checks the start times already held by the entries against the allocator rules, in the
        /// background, and shows the errors found.
        /// </summary>
        private void Validate()
        {
            if (ValidateView())
            {
                string[] errors = null;
                Application.BackgroundProcess("Validate start times.",
                    delegate ()
                    {
                        errors = new StartTimeAllocatorHelper(Application.Database, this.DataTableCacheGet.Event,
                            StartTimeAllocatorHelper.Mode.Validate).ValidateExistingTimes();
                    },
                    delegate ()
                    {
                        this.results.Value = errors.Length > 0 ? "Start times have the following errors:\r\n\r\n" + string.Join("\r\n", errors) : "Start times have no errors.";
                    }, Application.LogException);
            }
        }
    }
}
