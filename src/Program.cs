/*
 * Entry point. It loads the settings named by the first argument into Settings.Current, which the
 * probe reads, then runs the BPM probe on an empty report. The report is written as XML to the
 * second argument, replacing any file there.
 */
using System.IO;
using System.Xml.Serialization;
using Brironix.ERPAnalyser.Core;
using Brironix.ERPAnalyser.Probe;
using Brironix.ERPAnalyser.Schema;

namespace Brironix.ERPAnalyser
{
    /// <summary>
    /// ERPAnalyser.exe SETTINGS.xml REPORT.xml: runs the BPM probe and writes its report.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Settings.Current = Settings.Load(args[0]);

            var reportAnalysis = new ReportAnalysis();
            new BPMProbe().Run(reportAnalysis);

            using (var writer = File.Create(args[1]))
            {
                new XmlSerializer(typeof(ReportAnalysis)).Serialize(writer, reportAnalysis);
            }
        }
    }
}
