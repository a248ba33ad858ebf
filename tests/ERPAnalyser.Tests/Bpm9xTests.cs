/*
 * Drives the 9.x path end to end. Each test builds an export in memory from directive, action,
 * action-data, condition and form rows. Analyse saves it as BPMs.xml next to a settings file whose
 * ProPath lists the folders first and second, runs the program and reads the report back. The
 * assembly attribute stops tests from running in parallel; Program.Main sets the static
 * Settings.Current, and the 10.x tests share one database.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Brironix.ERPAnalyser.Schema;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brironix.ERPAnalyser.Tests
{
    /// <summary>
    /// The 9.x analysis: a hand-made BPMs.xml export in the backup folder, the program started on
    /// a settings file, and the report it writes read back.
    /// </summary>
    public class Bpm9xTests
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Every helper appends rows to this root, and it is saved only when Analyse runs.
        /// </summary>
        readonly XElement _export = new XElement("BpmData");

        string BpmSource => Path.Combine(_folder, "backup", "BpmSource");

        /// <summary>
        /// group serves as both the action and the condition group number, so Action and Condition
        /// calls with the same group attach to this directive.
        /// </summary>
        void Directive(int group, string name, string source, string methodCode, bool has4GLCode = false)
        {
            _export.Add(new XElement("t-BpDirective",
                new XElement("Company", "EPIC06"), new XElement("BpActionGroupNum", group),
                new XElement("BpConditionGroupNum", group), new XElement("BpMethodCode", methodCode),
                new XElement("BpmType", "Pre"), new XElement("Name", name),
                new XElement("Has4GLCode", has4GLCode), new XElement("Source", source)));
        }

        // The payload is cut into two data rows, written out of order, as the export may hold it.
        void Action(int group, int number, string typeName, params XElement[] payload)
        {
            _export.Add(new XElement("t-BpAction", new XElement("BpActionGroupNum", group),
                new XElement("BpActionNum", number), new XElement("TypeName", typeName)));
            // The action's XML becomes the escaped text of Body, so the split below cuts through
            // plain text.
            var data = new XElement("Root", new XElement("Body", new XElement("Action", payload).ToString())).ToString();
            // A 101-character string gives half 50: row 1 takes characters 0 to 49, row 2 takes
            // the other 51, and row 2 is added first.
            var half = data.Length / 2;
            foreach (var row in new[] { (2, data.Substring(half)), (1, data.Substring(0, half)) })
                _export.Add(new XElement("t-BpActionData", new XElement("BpActionGroupNum", group),
                    new XElement("BpActionNum", number), new XElement("BpActionDataNum", row.Item1),
                    new XElement("Data", row.Item2)));
        }

        void Condition(int group, string typeName)
        {
            _export.Add(new XElement("t-BpCondition", new XElement("BpConditionGroupNum", group),
                new XElement("TypeName", typeName)));
        }

        ReportAnalysis Analyse()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "backup"));
            // The export goes where BackupDataDirectory points, under the name that the BPMs
            // script result is read from.
            _export.Save(Path.Combine(_folder, "backup", "BPMs.xml"));
            // IsE10 false makes RunProbeScript read BPMs.xml instead of running a script against a
            // database.
            new XElement("Settings",
                new XElement("BackupDataDirectory", Path.Combine(_folder, "backup")),
                new XElement("CurrentEnvironment", new XElement("IsE10", false),
                    new XElement("ProPath", Path.Combine(_folder, "first") + "," + Path.Combine(_folder, "second"))))
                .Save(Path.Combine(_folder, "settings.xml"));

            Program.Main(new[] { Path.Combine(_folder, "settings.xml"), Path.Combine(_folder, "report.xml") });

            using (var reader = File.OpenRead(Path.Combine(_folder, "report.xml")))
                return (ReportAnalysis)new XmlSerializer(typeof(ReportAnalysis)).Deserialize(reader);
        }

        [Fact]
        public void ReportFilesDirectivesSavesInlineCodeAndReportsForms()
        {
            Directive(1, "Inline", "bo", "Customer.Update");
            Action(1, 1, "FourGlActionType", new XElement("IsForward", false),
                new XElement("Procedure", "DEFINE VARIABLE a AS CHAR.\n\nMESSAGE a.\n"));
            Action(1, 2, "InfoPromptActionType", new XElement("InfoPromptConfig_x002B_formID", "F1"));
            Directive(2, "Data", "DB", "Customer.GetNew");
            Directive(3, "Query", "dq", "BAQ.Run");
            // This prompt names f1, yet the Query directive is expected among the users of form
            // F1, so form IDs are matched without regard to case.
            Action(3, 1, "InfoPromptActionType", new XElement("InfoPromptConfig_x002B_formID", "f1"));
            Directive(4, "BAQ_MassUpdate", "dq", "BAQ.Update");
            // An info prompt without a form gives BAQ_MassUpdate no form use, and that directive
            // is expected in none of the lists.
            Action(4, 1, "InfoPromptActionType", new XElement("Message", "No form"));
            // Form Unused has no directive using it and is expected to be left out of the report.
            _export.Add(new XElement("t-IPForm", new XElement("FormId", "F1"), new XElement("FormTitle", "Title")),
                new XElement("t-IPForm", new XElement("FormId", "Unused")),
                new XElement("t-IPFormCtrl", new XElement("FormId", "F1"), new XElement("ControlLabel", "Reason"),
                    new XElement("Mandatory", true)));

            var custom = Analyse().Custom;

            var inline = Assert.Single(custom.MethodDirectives);
            Assert.Equal(("Customer", "Update"), (inline.BusinessObject, inline.MethodCode));
            Assert.Equal("Data", Assert.Single(custom.DataDirectives).Name);
            Assert.Equal("Query", Assert.Single(custom.BAQMethodDirectives).Name);

            // Inline code is saved under Internal, named by directive kind, method, company, name,
            // group and action number, with a .p extension.
            var saved = Path.Combine(BpmSource, "Internal", "MethodDirective-Customer.Update-EPIC06-Inline-1-1.p");
            Assert.Equal(saved, Assert.Single(inline.SourceFiles).LocalFilePath);
            Assert.StartsWith("DEFINE VARIABLE a AS CHAR.", File.ReadAllText(saved));
            // The procedure's two non-blank lines give 2.
            Assert.Equal(2, inline.LinesOfCode);
            // Has4GLCode is false and there is no condition, so no incompatibility is recorded.
            Assert.True(inline.Compatible);

            var form = Assert.Single(custom.BPMDataForms);
            Assert.Equal(("F1", "Title"), (form.FormID, form.FormTitle));
            Assert.Equal("Reason", Assert.Single(form.Fields).ControlLabel);
            Assert.Equal(new[] { "Inline on Customer.Update (Pre)", "Query on BAQ.Run (Pre)" },
                form.UsedOn.Select(used => used.Label));
        }

        [Fact]
        public void ForwardActionCopiesTheFileFoundOnProPathAndSkipsAMissingOne()
        {
            // proc.p exists only under the second ProPath folder, so finding it shows that folders
            // after the first are searched.
            Directory.CreateDirectory(Path.Combine(_folder, "second", "ud"));
            File.WriteAllText(Path.Combine(_folder, "second", "ud", "proc.p"), "/* proc */\n\nRUN x.\nRUN y.\n");
            Directive(1, "Forward", "bo", "Customer.Update");
            // A forward Procedure reads path/procedure: ud/proc.p is looked up on ProPath, and
            // RunIt becomes TargetProcedureName.
            Action(1, 1, "FourGlActionType", new XElement("IsForward", true), new XElement("Procedure", "ud/proc.p/RunIt"));
            Directive(2, "Missing", "bo", "Customer.Update");
            Action(2, 1, "FourGlActionType", new XElement("IsForward", true), new XElement("Procedure", "ud/none.p/RunIt"));

            var directives = Analyse().Custom.MethodDirectives;

            var forward = Assert.Single(directives, d => d.Name == "Forward");
            var file = Assert.Single(forward.SourceFiles);
            Assert.Equal("RunIt", file.TargetProcedureName);
            Assert.Equal(CloudFolderCategoryType.SourceCode, file.Category);
            Assert.Equal("/* proc */\n\nRUN x.\nRUN y.\n", File.ReadAllText(file.LocalFilePath));
            // The comment line counts; only the blank line does not.
            Assert.Equal(3, forward.LinesOfCode);

            var missing = Assert.Single(directives, d => d.Name == "Missing");
            // A file that is not found still leaves a source entry, but its path points nowhere
            // and no lines are counted.
            Assert.Equal(0, missing.LinesOfCode);
            Assert.False(File.Exists(Assert.Single(missing.SourceFiles).LocalFilePath));
        }

        [Fact]
        public void ABLCodeAndQueryConditionsEachMakeADirectiveIncompatible()
        {
            // Has4GLCode and a query condition each add one reason, so this directive gets two.
            Directive(1, "Both", "bo", "Customer.Update", has4GLCode: true);
            Condition(1, "QueryConditionType");
            Directive(2, "Query", "bo", "Customer.Update");
            // The lower-case type name is still recognised as a query condition.
            Condition(2, "queryconditiontype");

            var directives = Analyse().Custom.MethodDirectives;

            Assert.All(directives, directive => Assert.False(directive.Compatible));
            Assert.Equal(2, directives.Single(d => d.Name == "Both").Incompatibilities.Count);
            Assert.Equal("Has condition(s) that may not automatically upgrade.",
                Assert.Single(directives.Single(d => d.Name == "Query").Incompatibilities));
        }
    }
}
