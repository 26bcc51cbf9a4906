using System;
using System.Collections.Generic;
using System.Text;

namespace GaldaVio.Base
{
    /// <summary>
    /// The outcome of a job that goes through many items (an import, a recalculation…): its
    /// errors, whether it failed as a whole, and a report of both for the log window.
    /// </summary>
    public class ProcessingResult : IReportable
    {
        private readonly Application application;
        private readonly string name;
        private readonly List<string> errors = new List<string>();

        public ProcessingResult()
            : this(null, null)
        {
        }

        public ProcessingResult(Application application, string name)
        {
            this.application = application;
            this.name = name;
            this.Started = DateTime.Now;
        }

        /// <summary>
        /// When the job started.
        /// </summary>
        public DateTime Started { get; private set; }

        /// <summary>
        /// Set by the job when it could not be done as a whole; errors alone do not set it.
        /// </summary>
        public bool Failed { get; set; }

        public string[] Errors
        {
            get { return this.errors.ToArray(); }
        }

        public bool AreErrors
        {
            get { return this.errors.Count > 0; }
        }

        /// <summary>
        /// Text put before every error, e.g. to name the device or file it came from.
        /// </summary>
        protected virtual string ErrorPrefix
        {
            get { return string.Empty; }
        }

        public void AddError(string error)
        {
            this.errors.Add(this.ErrorPrefix + error);
        }

        /// <summary>
        /// The error names the row it was found on, e.g. "Row 4 (Course A): Invalid time".
        /// </summary>
        public void AddError(string error, CSV.Row row)
        {
            AddError(row + ": " + error);
        }

        /// <summary>
        /// The exception is logged without telling the user, and its messages become the error.
        /// </summary>
        public void AddError(Exception e)
        {
            AddError(ExceptionText(e));
        }

        public void AddError(Exception e, CSV.Row row)
        {
            AddError(ExceptionText(e), row);
        }

        private string ExceptionText(Exception e)
        {
            if (this.application == null)
            {
                return e.Message;
            }
            this.application.LogExceptionNonVocal(e);
            return this.application.ExceptionMessage(e);
        }

        /// <summary>
        /// The job's name and outcome, the counts a subclass adds, then every error.
        /// </summary>
        public string Report()
        {
            StringBuilder report = new StringBuilder();
            string title = string.IsNullOrEmpty(this.name) ? "Processing" : this.name;
            report.AppendLine(title + (this.Failed ? " failed." : this.AreErrors ? " completed with errors." : " completed."));
            ReportCounts(report);
            if (this.AreErrors)
            {
                report.AppendLine("The following errors occurred:");
                foreach (string error in this.errors)
                {
                    report.AppendLine(error);
                }
            }
            return report.ToString();
        }

        protected virtual void ReportCounts(StringBuilder report)
        {
        }
    }
}
