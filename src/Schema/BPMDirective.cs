/*
 * Data shapes for the BPM part of the report, written and read with XmlSerializer: a directive
 * with its settings, the source files saved from it and the reasons it may not upgrade, plus the
 * data forms that directives show and where they are used. The directive's lists start empty, so
 * code can add to them without a null check.
 */
using System.Collections.Generic;

namespace Brironix.ERPAnalyser.Schema
{
    public class BPMDirective
    {
        public string Name { get; set; }
        public string Company { get; set; }
        public bool CompanyIndependant { get; set; }
        public string BusinessObject { get; set; }
        public string MethodCode { get; set; }
        public bool ServiceConnectCall { get; set; }
        public string Group { get; set; }
        public string ActionText { get; set; }
        public string ConditionText { get; set; }
        public bool ExecuteABL { get; set; }
        public int Order { get; set; }
        public string TransactionScope { get; set; }
        public bool InvokeNet { get; set; }
        public string SysRowID { get; set; }
        public int SysRevID { get; set; }
        public bool Compatible { get; set; }
        /// <summary>
        /// The tests expect only non-blank lines to count: 3 for a();, b() and c() separated by
        /// blank lines, and 0 for a forwarded procedure whose file was not found.
        /// </summary>
        public int LinesOfCode { get; set; }
        public List<BPMFileAsset> SourceFiles { get; set; } = new List<BPMFileAsset>();
        /// <summary>
        /// The tests expect Compatible to be false whenever this holds any reason.
        /// </summary>
        public List<string> Incompatibilities { get; set; } = new List<string>();

        /// <summary>
        /// The BPM type, which the directive keeps as its TransactionScope.
        /// </summary>
        public string Type { get { return TransactionScope; } }
    }

    public enum CloudFolderCategoryType
    {
        SourceCode,
        SourceCodeExtracted
    }

    public class BPMFileAsset
    {
        /// <summary>
        /// The procedure named after the file path in a forward action, e.g. RunIt from
        /// ud/proc.p/RunIt in the tests.
        /// </summary>
        public string TargetProcedureName { get; set; }
        public string LocalFilePath { get; set; }
        public CloudFolderCategoryType Category { get; set; }

        public void SetLocalFilePath(string path, CloudFolderCategoryType category)
        {
            LocalFilePath = path;
            Category = category;
        }
    }

    public class BPMDataForm
    {
        public string FormID { get; set; }
        public string FormText { get; set; }
        public string FormTitle { get; set; }
        public List<BPMDataFormCtrl> Fields { get; set; }
        /// <summary>
        /// Unlike the directive's lists, Fields and UsedOn start null until the code filling the
        /// form sets them.
        /// </summary>
        public List<BPMDataFormUsed> UsedOn { get; set; }
    }

    public class BPMDataFormCtrl
    {
        public string DataSource { get; set; }
        public string ControlFormat { get; set; }
        public string ControlLabel { get; set; }
        public bool Mandatory { get; set; }
    }

    public class BPMDataFormUsed
    {
        public int BpActionGroupNum { get; set; }
        /// <summary>
        /// A readable reference such as "Inline on Customer.Update (Pre)": the directive's name,
        /// method and type.
        /// </summary>
        public string Label { get; set; }
    }
}
