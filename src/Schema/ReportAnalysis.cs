/*
 * The report root. Probes put each directive into the list for its kind (method, data or BAQ) and
 * add data forms there too. Every list starts empty, so probes only append.
 */
using System.Collections.Generic;

namespace Brironix.ERPAnalyser.Schema
{
    /// <summary>
    /// The report that the probes fill; written as XML when the run ends.
    /// </summary>
    public class ReportAnalysis
    {
        public CustomAnalysis Custom { get; set; } = new CustomAnalysis();
    }

    public class CustomAnalysis
    {
        public List<BPMDirective> MethodDirectives { get; set; } = new List<BPMDirective>();

        public List<BPMDirective> DataDirectives { get; set; } = new List<BPMDirective>();

        public List<BPMDirective> BAQMethodDirectives { get; set; } = new List<BPMDirective>();

        public List<BPMDataForm> BPMDataForms { get; set; } = new List<BPMDataForm>();

        /// <summary>
        /// Appends as is, so the same directive added twice appears twice.
        /// </summary>
        public void AddBAQMethodDirective(BPMDirective directive)
        {
            BAQMethodDirectives.Add(directive);
        }
    }
}
