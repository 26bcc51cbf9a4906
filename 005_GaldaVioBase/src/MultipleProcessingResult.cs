using System.Collections.Generic;
using System.Text;

namespace GaldaVio.Base
{
    /// <summary>
    /// The results of one job done in several parts (an import per event, a calculation per
    /// class…), reported together. It failed when any part failed.
    /// </summary>
    public class MultipleProcessingResult : IReportable
    {
        private readonly string name;
        private readonly List<ProcessingResult> results = new List<ProcessingResult>();

        public MultipleProcessingResult()
            : this(null)
        {
        }

        public MultipleProcessingResult(string name)
        {
            this.name = name;
        }

        public void AddResult(ProcessingResult result)
        {
            this.results.Add(result);
        }

        public bool Failed
        {
            get { return this.results.Exists(result => result.Failed); }
        }

        /// <summary>
        /// The job's name, then each part's report.
        /// </summary>
        public string Report()
        {
            StringBuilder report = new StringBuilder();
            if (!string.IsNullOrEmpty(this.name))
            {
                report.AppendLine(this.name + (this.Failed ? " failed." : " completed."));
            }
            foreach (ProcessingResult result in this.results)
            {
                report.AppendLine(result.Report());
            }
            return report.ToString();
        }
    }
}
