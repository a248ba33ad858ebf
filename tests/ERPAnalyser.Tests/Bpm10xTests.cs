/*
 * Drives the 10.x path against a MySQL database. Each test gets a fresh instance whose constructor
 * points the loaded settings at a new temp folder, opens the connection, empties four tables and
 * reseeds the six directive types. Tests add rows through Insert and Directive, then run either
 * the whole program or the BPMs probe script through RunScript. The tables and the static
 * Settings.Current are shared by every test.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Brironix.ERPAnalyser.Core;
using Brironix.ERPAnalyser.Probe;
using Brironix.ERPAnalyser.Schema;
using MySqlConnector;
using Xunit;

namespace Brironix.ERPAnalyser.Tests
{
    /// <summary>
    /// The 10.x analysis against the ERP database stand-in (stubs/erp-db, started before the tests),
    /// with the stand-in's own settings file.
    /// </summary>
    public class Bpm10xTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Only BackupDataDirectory is changed in the constructor; the connection string and
        /// environment come from this file as loaded.
        /// </summary>
        readonly Settings _settings = Settings.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "erp-db-settings.xml"));
        readonly MySqlConnection _db;

        public Bpm10xTests()
        {
            _settings.BackupDataDirectory = _folder;
            _db = new MySqlConnection(_settings.CurrentEnvironment.ConnectionString);
            _db.Open();
            // Emptied first so each test sees only its own rows, e.g. the six directives counted
            // in BPMs.xml.
            Execute("DELETE FROM Ice.BpDirective; DELETE FROM Ice.BpDirectiveType; DELETE FROM Ice.IPForm; DELETE FROM Ice.IPFormCtrl");
            // Each entry reads Source:DirectiveType:Name, so "BO:1:PreProcessing" inserts BO, 1
            // and PreProcessing.
            foreach (var type in new[] { "BO:1:PreProcessing", "BO:2:BaseProcessing", "BO:3:PostProcessing", "DB:1:InTrans", "DB:2:OutOfTrans", "DQ:1:Custom" })
                Insert("BpDirectiveType", ("Source", type.Split(':')[0]), ("DirectiveType", int.Parse(type.Split(':')[1])), ("Name", type.Split(':')[2]));
        }

        public void Dispose()
        {
            _db.Dispose();
        }

        void Execute(string sql)
        {
            using (var command = new MySqlCommand(sql, _db))
                command.ExecuteNonQuery();
        }

        void Insert(string table, params (string Column, object Value)[] values)
        {
            // Columns are backtick-quoted and values passed as @p0, @p1 and so on, so
            // Insert("IPForm", ("FormId", "F1")) runs INSERT INTO Ice.IPForm (`FormId`) VALUES
            // (@p0).
            using (var command = new MySqlCommand($"INSERT INTO Ice.{table} ({string.Join(", ", values.Select(v => $"`{v.Column}`"))}) " +
                                                  $"VALUES ({string.Join(", ", values.Select((v, i) => "@p" + i))})", _db))
            {
                for (var i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i].Value);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// directiveType is an object so that a test can store a text type once the column is
        /// changed. The defaults give a directive the script will read.
        /// </summary>
        void Directive(string source, string methodCode, object directiveType, string name, string body = "<Directive/>",
                       bool isEnabled = true, bool isUpToDate = true)
        {
            Insert("BpDirective", ("Source", source), ("BpMethodCode", methodCode), ("DirectiveType", directiveType), ("Name", name),
                   ("Body", body), ("Company", "EPIC06"), ("IsEnabled", isEnabled), ("IsUpToDate", isUpToDate));
        }

        BPMDetails RunScript()
        {
            // RunProbeScript takes its environment and backup folder from this static, not from a
            // parameter.
            Settings.Current = _settings;
            return Utils.RunProbeScript<BPMDetails>("BPMs");
        }

        [Fact]
        public void ReportFilesEachDirectiveWithItsSavedCustomCode()
        {
            // The body holds one code action in the default namespace and one in another
            // namespace. The saved file is expected to join both codes, with the &#10; entities
            // read as newlines.
            Directive("BO", "Erp.BO.Customer.Update", 1, "Custom",
                "<Directive><Actions><CustomCodeAction Code=\"a();&#10;&#10;b();\"/></Actions>" +
                "<x:CustomCodeAction xmlns:x=\"urn:x\" Code=\"c();\"/></Directive>");
            Directive("BO", "Erp.BO.Customer.Update", 3, "NoCode");
            // Expected to be left out of MethodDirectives, as BAQ_MassUpdate is left out of the
            // BAQ list, though both are saved in BPMs.xml.
            Directive("BO", "Erp.BO.Customer.Update", 3, "##BASE##");
            Directive("DB", "Erp.Tables.Customer", 1, "Data");
            Directive("DQ", "Ice.BO.DynamicQuery.Execute", 1, "Query");
            Directive("DQ", "Ice.BO.DynamicQuery.Execute", 1, "BAQ_MassUpdate");
            Insert("IPForm", ("FormId", "F1"), ("FormTitle", "Title"), ("SysRevID", new byte[] { 0, 0, 0, 0, 0, 0, 0, 7 }));
            Insert("IPFormCtrl", ("ControlId", "C1"), ("FormId", "F1"), ("Mandatory", true));
            // Program.Main loads settings from a path, so the adjusted settings are written to a
            // file first.
            var settingsFile = Path.Combine(_folder, "settings.xml");
            Directory.CreateDirectory(_folder);
            using (var writer = File.Create(settingsFile))
                new XmlSerializer(typeof(Settings)).Serialize(writer, _settings);

            Program.Main(new[] { settingsFile, Path.Combine(_folder, "report.xml") });

            ReportAnalysis report;
            using (var reader = File.OpenRead(Path.Combine(_folder, "report.xml")))
                report = (ReportAnalysis)new XmlSerializer(typeof(ReportAnalysis)).Deserialize(reader);
            var custom = report.Custom;
            Assert.Equal(new[] { "Custom", "NoCode" }, custom.MethodDirectives.Select(d => d.Name));
            Assert.Equal("Data", Assert.Single(custom.DataDirectives).Name);
            Assert.Equal("Query", Assert.Single(custom.BAQMethodDirectives).Name);

            var withCode = custom.MethodDirectives[0];
            // DirectiveType 1 on a BO directive is expected as the scope Pre, and the method code
            // is split at its last dot.
            Assert.Equal(("Erp.BO.Customer", "Update", "Pre"), (withCode.BusinessObject, withCode.MethodCode, withCode.TransactionScope));
            var file = Assert.Single(withCode.SourceFiles).LocalFilePath;
            Assert.Equal(Path.Combine(_folder, "BpmSource", "Erp.BO.Customer.Update-EPIC06-Custom.cs"), file);
            // The two codes are joined by three CRLF breaks, while the LF breaks inside the first
            // code are kept as they are.
            Assert.Equal("a();\n\nb();\r\n\r\n\r\nc();", File.ReadAllText(file));
            // Blank lines are not counted, so a(), b() and c() give 3.
            Assert.Equal(3, withCode.LinesOfCode);
            Assert.Empty(custom.MethodDirectives[1].SourceFiles);
            // The directive without code writes no file, so the folder holds just this one.
            Assert.Equal(file, Assert.Single(Directory.GetFiles(Path.Combine(_folder, "BpmSource"))));

            using (var reader = File.OpenRead(Path.Combine(_folder, "BPMs.xml")))
            {
                var saved = (BPMDetails)new XmlSerializer(typeof(BPMDetails)).Deserialize(reader);
                Assert.Equal(6, saved.bpmDetails.Count);
                Assert.Equal(7, Assert.Single(saved.IPForm).SysRevID.Last());
                Assert.True(Assert.Single(saved.IPFormCtrl).Mandatory);
            }
        }

        [Fact]
        public void ScriptReadsOnlyEnabledUpToDateDirectivesWithABody()
        {
            Directive("BO", "Erp.BO.Customer.Update", 1, "Read");
            Directive("BO", "Erp.BO.Customer.Update", 1, "Disabled", isEnabled: false);
            Directive("BO", "Erp.BO.Customer.Update", 1, "Outdated", isUpToDate: false);
            Directive("BO", "Erp.BO.Customer.Update", 1, "Empty", body: "");
            Directive("BO", "Erp.BO.Customer.Update", 1, "Null", body: null);

            Assert.Equal("Read", Assert.Single(RunScript().bpmDetails).Name);
        }

        [Fact]
        public void ScriptNamesTheTypeFromTheTypeTableOrFromTheTextItself()
        {
            foreach (var type in new[] { "BO:1", "BO:2", "BO:3", "DB:1", "DB:2", "DQ:1" })
                Directive(type.Split(':')[0], "Erp.BO.Customer.Update", int.Parse(type.Split(':')[1]), type);

            // Numbers are mapped per source to shortened names: BO 1 gives Pre rather than the
            // table's PreProcessing, and DB 2 gives Standard.
            Assert.Equal(new[] { "Pre", "Base", "Post", "InTrans", "Standard", "Custom" }, RunScript().bpmDetails.Select(bpm => bpm.BpmType));

            Execute("DELETE FROM Ice.BpDirective; ALTER TABLE Ice.BpDirective MODIFY DirectiveType varchar(50) NULL");
            try
            {
                Directive("BO", "Erp.BO.Customer.Update", "PostProcessing", "Text");
                Directive("BO", "Erp.BO.Customer.Update", "Update", "Other text");

                // A text type that matches a table name, PostProcessing, is shortened to Post; one
                // that matches none, Update, is passed through unchanged.
                Assert.Equal(new[] { "Post", "Update" }, RunScript().bpmDetails.Select(bpm => bpm.BpmType));
            }
            finally
            {
                // Runs even when an assertion fails, so later tests find the int column again.
                // Rows are deleted first so that no text value has to be converted.
                Execute("DELETE FROM Ice.BpDirective; ALTER TABLE Ice.BpDirective MODIFY DirectiveType int NULL");
            }
        }
    }
}
