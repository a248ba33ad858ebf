/*
 * Gathers business process directives from a probe script's output and files each as a method
 * directive, data directive or BAQ directive on the report analysis. It also writes the
 * directive's code under a BpmSource folder in the backup data directory. E10 environments give
 * one record per directive with its source files, which CreateBpmFile joins into a single .cs
 * file. Other environments give related tables linked by action and condition group numbers. From
 * these, ParseBpmXmlAndAdd pulls inline code or copies an external procedure file for each ABL
 * action, and info-prompt forms used by actions become BPMDataForm entries. RunInternal must set
 * the source folder before either helper runs.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using Brironix.ERPAnalyser.Core;
using Brironix.ERPAnalyser.ProgressFileInfo;
using Brironix.ERPAnalyser.Schema;

namespace Brironix.ERPAnalyser.Probe
{
    public class BPMProbe : ProbeBase
    {
        /// <summary>
        /// Root folder for extracted code, set in RunInternal before any directive is processed;
        /// CreateBpmFile and ParseBpmXmlAndAdd build their paths from it.
        /// </summary>
        private string _bpmSourceDirectory;

        /// <summary>
        /// Chosen from each record's Source text in RunInternal; it decides which analysis
        /// collection receives the directive and, for inline code, starts the saved file name.
        /// </summary>
        enum BPMSource
        {
            MethodDirective = 0,
            DataDirective = 1,
            DynamicQuery = 2
        }

        public override string ProbeName { get { return "BPM"; } }

        protected override void RunInternal(ReportAnalysis reportAnalysis)
        {
            // The two branches read different result types from the same "BPMs" script: E10
            // records already carry their source files, while the other shape is a set of tables
            // joined by group numbers.
            if (Settings.Current.CurrentEnvironment.IsE10)
            {
                var bpmObj = Utils.RunProbeScript<BPMDetails>("BPMs");

                // Each branch creates the folder itself, since the helpers write into it and its
                // subfolders.
                _bpmSourceDirectory = Path.Combine(Settings.Current.BackupDataDirectory, "BpmSource");
                if (!Directory.Exists(_bpmSourceDirectory))
                {
                    Directory.CreateDirectory(_bpmSourceDirectory);
                }
                foreach (var bpm in bpmObj?.bpmDetails)
                {
                    // BpMethodCode is split at its last dot, so "Abc.Order.Update" gives business
                    // object "Abc.Order" and method "Update". A company that is null or empty
                    // marks the directive company-independent.
                    var directive = new BPMDirective
                    {
                        Name = bpm.Name,
                        Company = bpm.Company,
                        CompanyIndependant = String.IsNullOrEmpty(bpm.Company),
                        BusinessObject = bpm.BpMethodCode.Substring(0, bpm.BpMethodCode.LastIndexOf('.')),
                        MethodCode = bpm.BpMethodCode.Substring(bpm.BpMethodCode.LastIndexOf('.') + 1),
                        Group = bpm.DirectiveGroup,
                        Order = bpm.Order,
                        TransactionScope = bpm.BpmType,
                        InvokeNet = false,
                        SysRowID = string.Empty,
                        SysRevID = 0,
                        Compatible = true  //default compatible
                    };

                    // The .cs file is written before the skip checks below, so directives skipped
                    // there still leave a file on disk.
                    CreateBpmFile(directive, bpm.SourceFiles);

                    // Sum of the record's own line counts, taken from the source files rather than
                    // from the written file; with no source files it is 0.
                    directive.LinesOfCode = bpm.SourceFiles.Sum(file => file.linesOfCode);

                    // Matching is case-insensitive: "db" gives a data directive, "dq" a dynamic
                    // query, and any other text a method directive.
                    var bpmSource = bpm.Source.Equals("db", StringComparison.InvariantCultureIgnoreCase)
                    ? BPMSource.DataDirective
                    : (bpm.Source.Equals("dq", StringComparison.InvariantCultureIgnoreCase)
                            ? BPMSource.DynamicQuery
                            : BPMSource.MethodDirective);

                    // Do not consider duplicate BAQs on Services
                    if (bpm.Name == "##BASE##")
                        continue;

                    if (bpmSource == BPMSource.DynamicQuery && bpm.Name == "BAQ_MassUpdate")
                        continue;

                    switch (bpmSource)
                    {
                        case BPMSource.MethodDirective:
                            // Add to the collection
                            reportAnalysis.Custom.MethodDirectives.Add(directive);
                            break;
                        case BPMSource.DataDirective:
                            // Add to the collection
                            reportAnalysis.Custom.DataDirectives.Add(directive);
                            break;
                        case BPMSource.DynamicQuery:
                            // Add dynamic queries (BAQs) on business methods to analysis
                            reportAnalysis.Custom.AddBAQMethodDirective(directive);
                            break;
                    }
                }
            }
            else
            {
                var bpmObj = Utils.RunProbeScript<BpmData>("BPMs");

                _bpmSourceDirectory = Path.Combine(Settings.Current.BackupDataDirectory, "BpmSource");
                if (!Directory.Exists(_bpmSourceDirectory))
                {
                    Directory.CreateDirectory(_bpmSourceDirectory);
                }
                foreach (var bpm in bpmObj?.BpDirective)
                {
                    // Unlike the E10 branch, only the first two dot-separated parts are used, so
                    // "Order.Update" gives "Order" and "Update".
                    var methodCode = bpm.BpMethodCode.Split('.');
                    var directive = new BPMDirective
                    {
                        Name = bpm.Name,
                        Company = bpm.Company,
                        CompanyIndependant = bpm.CompanyIndependant,
                        BusinessObject = methodCode[0],
                        MethodCode = methodCode[1],
                        ServiceConnectCall = bpm.CallsServiceConnect,
                        Group = bpm.DirectiveGroup,
                        ActionText = bpm.ActionText,
                        ConditionText = bpm.ConditionText,
                        ExecuteABL = bpm.Has4GLCode,
                        Order = bpm.Order,
                        TransactionScope = bpm.BpmType,
                        InvokeNet = false,
                        SysRowID = string.Empty,
                        SysRevID = 0,
                        Compatible = true  //default compatible
                    };

                    var bpmSource = bpm.Source.Equals("db", StringComparison.InvariantCultureIgnoreCase)
                    ? BPMSource.DataDirective
                    : (bpm.Source.Equals("dq", StringComparison.InvariantCultureIgnoreCase)
                            ? BPMSource.DynamicQuery
                            : BPMSource.MethodDirective);

                    // This skip comes before action parsing, so no code files are written for
                    // these directives in this branch.
                    if (bpmSource == BPMSource.DynamicQuery && bpm.Name == "BAQ_MassUpdate")
                        continue;

                    // Only ABL actions in this directive's action group are parsed. Each payload
                    // is stored in numbered chunks, which are joined in BpActionDataNum order;
                    // chunks numbered 2 then 1 join as 1+2.
                    foreach (var action in bpmObj.BpAction.Where(action => action.BpActionGroupNum == bpm.BpActionGroupNum && action.TypeName.Equals("FourGlActionType", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        var data = string.Join("", bpmObj.BpActionData.Where(r => r.BpActionGroupNum == action.BpActionGroupNum && r.BpActionNum == action.BpActionNum).OrderBy(r => r.BpActionDataNum).Select(r => r.Data));
                        ParseBpmXmlAndAdd(bpmSource, directive, bpm.BpActionGroupNum, action.BpActionNum, data);
                    }
                    // Both checks can apply, leaving Compatible false with two reasons listed.
                    if (bpm.Has4GLCode)
                    {
                        directive.Compatible = false;
                        directive.Incompatibilities.Add("Has ABL code which will not automatically upgrade.");
                    }
                    // A directive fails the check when any condition in its condition group is a
                    // query condition.
                    if (bpmObj.BpCondition.Any(condition => condition.BpConditionGroupNum == bpm.BpConditionGroupNum && condition.TypeName.Equals("QueryConditionType", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        directive.Compatible = false;
                        directive.Incompatibilities.Add("Has condition(s) that may not automatically upgrade.");
                    }

                    switch (bpmSource)
                    {
                        case BPMSource.MethodDirective:
                            // Add to the collection
                            reportAnalysis.Custom.MethodDirectives.Add(directive);
                            break;
                        case BPMSource.DataDirective:
                            // Add to the collection
                            reportAnalysis.Custom.DataDirectives.Add(directive);
                            break;
                        case BPMSource.DynamicQuery:
                            // Add dynamic queries (BAQs) on business methods to analysis
                            reportAnalysis.Custom.AddBAQMethodDirective(directive);
                            break;
                    }
                }

                // Each tuple holds (action group, action number, form ID) for one info-prompt
                // action. The form ID is read from that action's reassembled payload; an action
                // whose payload names no form is left out.
                var formLink = bpmObj?.BpAction?
                               .Where(action => action.TypeName.Equals("InfoPromptActionType", StringComparison.InvariantCultureIgnoreCase))?
                               .Select(action =>
                                       new Tuple<int, int, string>(
                                           action.BpActionGroupNum,
                                           action.BpActionNum,
                                           GetBPMFormIDFromBpActionData(string.Join("",
                                                   bpmObj?.BpActionData?.Where(data => data.BpActionGroupNum == action.BpActionGroupNum && data.BpActionNum == action.BpActionNum)?.OrderBy(data => data.BpActionDataNum)?
                                                   .Select(data => data.Data)))))?
                               .Where(link => link.Item3 != null)
                               .ToArray();

                // A form is kept only when some info-prompt link names its ID, compared
                // case-insensitively. UsedOn holds one entry per matching link. Its label comes
                // from the first directive sharing that action group, as "Name on Method (Type)",
                // or null when none does.
                reportAnalysis.Custom.BPMDataForms.AddRange(bpmObj?.IPForm?
                                                            .Where(form => formLink.Any(link => link.Item3.Equals(form.FormId, StringComparison.InvariantCultureIgnoreCase)))?
                                                            .Select(form => new BPMDataForm
                {
                    FormID = form.FormId,
                    FormText = form.FormText,
                    FormTitle = form.FormTitle,
                    Fields = bpmObj?.IPFormCtrl?.Where(ctrl => ctrl.FormId.Equals(form.FormId, StringComparison.InvariantCultureIgnoreCase))?.Select(ctrl => new BPMDataFormCtrl
                    {
                        DataSource = ctrl.DataSource,
                        ControlFormat = ctrl.ControlFormat,
                        ControlLabel = ctrl.ControlLabel,
                        Mandatory = ctrl.Mandatory
                    }).ToList(),
                    UsedOn = formLink.Where(link => link.Item3.Equals(form.FormId, StringComparison.InvariantCultureIgnoreCase)).Select(link => new BPMDataFormUsed
                    {
                        BpActionGroupNum = link.Item1,
                        Label = bpmObj?.BpDirective?.Where(directive => directive.BpActionGroupNum == link.Item1)?.Select(directive => $"{directive.Name} on {directive.BpMethodCode} ({directive.BpmType})")?
                                  .FirstOrDefault()
                    }).ToList()
                }));
            }
        }

        /// <summary>
        /// The payload is passed through GetSoapMessage, so it must hold the same outer Root/Body
        /// wrapper as ABL action data.
        /// </summary>
        private string GetBPMFormIDFromBpActionData(string data)
        {
            var soap = GetSoapMessage(data);

            // The first matching element is taken. A payload without one gives a null form ID.
            return soap.Descendants("InfoPromptConfig_x002B_formID").FirstOrDefault()?.Value;
        }

        /// <summary>
        /// Parsing is done twice: the outer document is loaded with no XmlResolver, so external
        /// resources are not fetched. The text content of its Root/Body element is then parsed
        /// again as the inner XML document that callers search.
        /// </summary>
        private XDocument GetSoapMessage(string data)
        {
            var envelope = new XmlDocument();
            envelope.XmlResolver = null;
            envelope.LoadXml(data);

            return XDocument.Load(new StringReader(envelope.SelectSingleNode("Root/Body").InnerText));
        }

        /// <summary>
        /// Each call adds one file asset to the directive. An external (forward) procedure is
        /// copied from ProPath into BpmSource\External, and inline code is written into
        /// BpmSource\Internal. Either way LinesOfCode is overwritten, so when a directive has
        /// several ABL actions the last one handled sets the count.
        /// </summary>
        private void ParseBpmXmlAndAdd(BPMSource source, BPMDirective directive, int bpActionGroupNum, int bpActionNum, string data)
        {
            var localFilePath = string.Empty;

            var input = GetSoapMessage(data);

            var isForward = input.Descendants("IsForward").FirstOrDefault()?.Value;
            bool forward;
            var file = new BPMFileAsset();
            // TryParse accepts "true" or "false" in any letter case. A missing or other value logs
            // a warning and leaves forward false, so the action is handled as inline code.
            if (!bool.TryParse(isForward, out forward))
            {
                Logger.LogWarning($"Unable to parse BPM Action Data for directive {directive.Name} on {directive.BusinessObject}.{directive.MethodCode} ({directive.Type})");
            }

            var procedure = input.Descendants("Procedure").FirstOrDefault()?.Value;
            if (forward)
            {
                // The last separator of either kind splits the path from the procedure name.
                // "ud/hooks.p/OnSave" gives file "ud/hooks.p" and target "OnSave"; in "a/b\c" the
                // backslash is later, giving "a/b" and "c".
                var last = procedure.LastIndexOf('/');
                if (procedure.LastIndexOf('\\') > last) last = procedure.LastIndexOf('\\');
                var fileName = procedure.Substring(0, last);
                var targetProcedureName = procedure.Substring(last + 1);

                // Normalise external procedure files to the local file system
                ProgressFile progFile = null;

                try
                {
                    string fullPath;
                    // When the file is not found, progFile stays null and LinesOfCode keeps its
                    // earlier value. The asset below still gets a path, but nothing is saved
                    // there.
                    if (ProgressFile.GetFirstProgressFileFromProPath(Settings.Current.CurrentEnvironment.ProPath, fileName, out fullPath))
                    {
                        progFile = new ProgressFile(fullPath, Settings.Current.CurrentEnvironment.ProPath);

                        directive.LinesOfCode = progFile.LinesOfCode;

                    }
                    else
                    {
                        LogWarning($"Could not find file \"{fileName}\" existing in ProPath.");
                    }
                }
                catch (Exception e)
                {
                    Logger.LogWarning($"Unable to Determine Full Path for Progress File {fileName} {e.Message}", e);
                }
                
                // Forward slashes become backslashes before the name is passed to
                // MakeValidFileName.
                var newFileName = Utils.MakeValidFileName(fileName.Replace("/", "\\"));
                try
                {
                    localFilePath = Path.Combine(_bpmSourceDirectory, "External", newFileName);
                }
                catch (Exception ex)
                {
                    Logger.LogWarning($"Unable to make new File name \"{newFileName}\" for External BPM - {ex.Message}", ex);
                }
                Utils.CreateDirectoryFromFileName(localFilePath);

                // An existing copy is not overwritten, so an external file shared by several
                // directives is saved only once.
                if (!File.Exists(localFilePath))
                    progFile?.Save(localFilePath);

                file.TargetProcedureName = targetProcedureName;
                
                file.SetLocalFilePath(localFilePath, CloudFolderCategoryType.SourceCode);
            }
            else
            {
                // The first replace removes the two-character text backslash followed by r. The
                // second turns each line feed into the platform newline before writing.
                procedure = procedure.Replace("\\r", "");
                procedure = procedure.Replace("\n", Environment.NewLine);

                // The enum's name is used in the text. For example, DataDirective on Order.Update
                // for company C1, named Check, with action group 3 and action 2, gives
                // "DataDirective-Order.Update-C1-Check-3-2.p" before MakeValidFileName.
                var newFileName = Utils.MakeValidFileName(
                    $"{source}-{directive.BusinessObject}.{directive.MethodCode}-{directive.Company}-{directive.Name}-{bpActionGroupNum}-{bpActionNum}.p");
                try
                {
                    localFilePath = Path.Combine(_bpmSourceDirectory, "Internal", newFileName);
                }
                catch (Exception ex)
                {
                    Logger.LogWarning($"Unable to make new File name \"{newFileName}\" for Internal BPM - {ex.Message}", ex);
                }
                Utils.CreateDirectoryFromFileName(localFilePath);
                File.WriteAllText(localFilePath, procedure);

                // Empty lines are not counted. "a\n\nb" becomes three lines after the newline
                // replacement but counts as 2.
                directive.LinesOfCode = procedure.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Length;
                
                file.SetLocalFilePath(localFilePath, CloudFolderCategoryType.SourceCodeExtracted);
            }

            directive.SourceFiles.Add(file);
        }

        private void CreateBpmFile(BPMDirective directive, IList<SourceFileDetails> files)
        {
            // With no source files, no .cs file is written and no asset is added.
            if (files.Count == 0) return;

            var localFilePath =
                Path.Combine(_bpmSourceDirectory, Utils.MakeValidFileName(
                                 $"{directive.BusinessObject}.{directive.MethodCode}-{directive.Company}-{directive.Name}.cs"));
            try
            {
                Utils.CreateDirectoryFromFileName(localFilePath);
                // Sources are joined with three CRLF pairs, which leaves two blank lines between
                // consecutive sources.
                File.WriteAllText(localFilePath, string.Join("\r\n\r\n\r\n", files.Select(x => x.Source)));
                var file = new BPMFileAsset();
                file.SetLocalFilePath(localFilePath, CloudFolderCategoryType.SourceCodeExtracted);
                file.TargetProcedureName = directive.Name;
                // The asset is added only when the write succeeds. On failure the warning below is
                // logged and the directive keeps no file entry from this call.
                directive.SourceFiles.Add(file);
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Unable to make new file \"{localFilePath}\" for BPM - {ex.Message}", ex);
            }
        }
    }
}
