/*
 * Base for probes that fill a ReportAnalysis: Run hands the report to the subclass's RunInternal,
 * and LogWarning prefixes each warning with ProbeName.
 */
using Brironix.ERPAnalyser.Schema;

namespace Brironix.ERPAnalyser.Core
{
    public abstract class ProbeBase
    {
        public abstract string ProbeName { get; }

        protected abstract void RunInternal(ReportAnalysis reportAnalysis);

        public void Run(ReportAnalysis reportAnalysis)
        {
            RunInternal(reportAnalysis);
        }

        protected void LogWarning(string message)
        {
            Logger.LogWarning($"{ProbeName}: {message}");
        }
    }
}
