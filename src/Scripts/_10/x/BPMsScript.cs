/*
 * Reads enabled, up-to-date business process directives from the database, parses each directive's
 * XML body and collects the Code attribute of every CustomCodeAction element, with a count of its
 * non-empty lines. Each directive's type code is resolved to a name through a lookup of the
 * directive type table, which is loaded on first need and kept on the instance for later
 * directives. The name is then mapped to a short label. The whole form and form control tables are
 * read as well and returned alongside the directive list.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Brironix.ERPAnalyser.Core;
using System.Xml.Linq;

namespace Brironix.ERPAnalyser.Probe.Scripts._10.x
{
    [ProbeScript("BPMs")]
    public class BPMsScript : ProbeScript<BPMDetails>
    {
        public override BPMDetails Run()
        {//returns BPMDetails object
			// The form table is materialized now, while the form control query stays deferred
			// until ToList in the returned object.
			var IPForm = Db.GetTable<TblIPForm>().ToList();
            var IPFormCtrl = Db.GetTable<TblIPFormCtrl>();

            // Deferred query, so the enabled and up-to-date filter runs in the database when the
            // foreach below enumerates it.
            var directivesQuery = from directive in Db.GetTable<TblBpDirective>()
                                  where directive.IsEnabled && directive.IsUpToDate
                                  select directive;

            var Details = new BPMDetails();
            Details.bpmDetails = new List<BpmInfo>();
            Details.IPForm = new List<TblIPForm>();
            Details.IPFormCtrl = new List<TblIPFormCtrl>();

            foreach (var directive in directivesQuery)
            {
                // A directive with a null or empty body is skipped entirely and does not appear in
                // the result; a malformed body makes XDocument.Parse throw and ends Run.
                if (!string.IsNullOrEmpty(directive.Body))
                {
                    var xml = XDocument.Parse(directive.Body);

                    var info = new BpmInfo();
                    info.Company = directive.Company;
                    info.DirectiveId = directive.DirectiveID;
                    info.Name = directive.Name;
                    info.Order = directive.Order;
                    info.DirectiveGroup = directive.DirectiveGroup;
                    info.BpMethodCode = directive.BpMethodCode;
                    info.SourceFiles = new List<SourceFileDetails>();
                    info.Source = directive.Source;

                    var typeName = DirectiveTypeNameFor(directive);
                    // Known names get short labels, for example "PreProcessing" becomes "Pre"; any
                    // other name, including null, is kept as it is through the default branch.
                    switch (typeName)
                    {
                        case "PreProcessing":
                            info.BpmType = "Pre";
                            break;
                        case "BaseProcessing":
                            info.BpmType = "Base";
                            break;
                        case "PostProcessing":
                            info.BpmType = "Post";
                            break;
                        case "OutOfTrans":
                            info.BpmType = "Standard";
                            break;
                        case "InTrans":
                            info.BpmType = "InTrans";
                            break;
                        default:
                            info.BpmType = typeName;
                            break;
                    }

                    // Matching on LocalName ignores any XML namespace, and Descendants finds these
                    // actions at any depth of the body.
                    foreach (XElement customCodeAction in xml.Descendants().Where(element => element.Name.LocalName == "CustomCodeAction"))
                    {//only looking to get custom code action
                        var sourceFile = new SourceFileDetails();

                        string source = customCodeAction.Attribute("Code").Value;
                        sourceFile.Source = source;
                        // Counts the pieces left after splitting on Environment.NewLine and
                        // dropping empty ones. Where NewLine is "\r\n", "a\r\n\r\nb\r\n" gives
                        // two, while code separated only by "\n" counts as one line.
                        sourceFile.linesOfCode = source.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Length;

                        info.SourceFiles.Add(sourceFile);
                    }

                    Details.bpmDetails.Add(info);
                    
                }
            }
            // The form control query executes here.
            return new BPMDetails 
            {
				bpmDetails = Details.bpmDetails.ToList(),
                IPForm = IPForm,
                IPFormCtrl = IPFormCtrl.ToList()
            };
        }

        /// <summary>
        /// Maps (Source, numeric directive type) to the type name; null until the first directive
        /// with an int type needs it.
        /// </summary>
        Dictionary<Tuple<string, int>, string> DirectiveTypeNames { get; set; }

        /// <summary>
        /// DirectiveType is read as object, so it can come back as int or string; an int is looked
        /// up, and anything else is cast to string, which throws for other types.
        /// </summary>
        string DirectiveTypeNameFor(TblBpDirective directive)
        {
            if (directive.DirectiveType is int)
            {
                if (DirectiveTypeNames == null)
                {
                    // ToDictionary throws if two rows share the same Source and DirectiveType.
                    DirectiveTypeNames = Db.GetTable<TblBpDirectiveType>()
                        .ToDictionary(type => Tuple.Create(type.Source, type.DirectiveType),
                                      type => type.Name);
                }

                // Throws KeyNotFoundException when no type row matches the directive's Source and
                // numeric type.
                return DirectiveTypeNames[Tuple.Create(directive.Source, (int)directive.DirectiveType)];
            }
            else
            {
                return (string)directive.DirectiveType;
            }
        }

        /// <summary>
        /// Row shape of the form table; rows are read whole and returned unchanged.
        /// </summary>
        [System.Data.Linq.Mapping.Table(Name = "Ice.IPForm")]
		public class TblIPForm
		{
			[System.Data.Linq.Mapping.Column]
			public string FormId { get; set; }

			[System.Data.Linq.Mapping.Column]
			public string FormTitle { get; set; }

			[System.Data.Linq.Mapping.Column]
			public string FormText { get; set; }

			[System.Data.Linq.Mapping.Column]
			public Guid SysRowID { get; set; }

			[System.Data.Linq.Mapping.Column]
			public byte[] SysRevID { get; set; }
		}

		/// <summary>
		/// Row shape of the form control table, returned in full with the forms.
		/// </summary>
		[System.Data.Linq.Mapping.Table(Name = "Ice.IPFormCtrl")]
		public class TblIPFormCtrl
		{
			[System.Data.Linq.Mapping.Column]
			public string ControlId { get; set; }

			[System.Data.Linq.Mapping.Column]
			public string FormId { get; set; }

			[System.Data.Linq.Mapping.Column]
			public string DataSource { get; set; }

			[System.Data.Linq.Mapping.Column]
			public string ControlLabel { get; set; }

			[System.Data.Linq.Mapping.Column]
			public string ControlFormat { get; set; }

			[System.Data.Linq.Mapping.Column]
			public bool Mandatory { get; set; }

			[System.Data.Linq.Mapping.Column]
			public string DefaultValue { get; set; }

			[System.Data.Linq.Mapping.Column]
			public int DisplayOrder { get; set; }

			[System.Data.Linq.Mapping.Column]
			public string ControlType { get; set; }

			[System.Data.Linq.Mapping.Column]
			public Guid SysRowID { get; set; }

			[System.Data.Linq.Mapping.Column]
			public byte[] SysRevID { get; set; }
		}

		/// <summary>
		/// Row shape of the directive table; DirectiveType is object so that either an int or a
		/// string column value can be mapped.
		/// </summary>
		[System.Data.Linq.Mapping.Table(Name = "Ice.BpDirective")]
        public class TblBpDirective
        {
            [System.Data.Linq.Mapping.Column]
            public string Source { get; set; }

            [System.Data.Linq.Mapping.Column]
            public string BpMethodCode { get; set; }

            [System.Data.Linq.Mapping.Column]
            public object DirectiveType { get; set; }

            [System.Data.Linq.Mapping.Column]
            public string Name { get; set; }

            [System.Data.Linq.Mapping.Column]
            public string Body { get; set; }

            [System.Data.Linq.Mapping.Column]
            public Guid DirectiveID { get; set; }

            [System.Data.Linq.Mapping.Column]
            public int Order { get; set; }

            [System.Data.Linq.Mapping.Column]
            public string Company { get; set; }

            [System.Data.Linq.Mapping.Column]
            public string DirectiveGroup { get; set; }

            [System.Data.Linq.Mapping.Column]
            public bool IsEnabled { get; set; }

            [System.Data.Linq.Mapping.Column]
            public bool IsUpToDate { get; set; }
        }

        /// <summary>
        /// Lookup table that gives the name for each numeric directive type within a Source.
        /// </summary>
        [System.Data.Linq.Mapping.Table(Name = "Ice.BpDirectiveType")]
        public class TblBpDirectiveType
        {
            [System.Data.Linq.Mapping.Column]
            public string Source { get; set; }

            [System.Data.Linq.Mapping.Column]
            public int DirectiveType { get; set; }

            [System.Data.Linq.Mapping.Column]
            public string Name { get; set; }
        }
    }
}
