/*
 * Defines XmlSerializer shapes for a BpmSource document: a list of BpmInfo directive summaries
 * alongside input-form and form-control tables whose types come from BPMsScript. Each BpmInfo can
 * carry several SourceFileDetails, and each of those pairs source text with a line count that is
 * stored here but not computed.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using static Brironix.ERPAnalyser.Probe.Scripts._10.x.BPMsScript;

namespace Brironix.ERPAnalyser.Probe
{
	[XmlRoot(ElementName = "BpmInfo")]
	public class BpmInfo
	{
		[XmlElement(ElementName = "Company")]
		public string Company { get; set; }
		[XmlElement(ElementName = "Order")]
		public int Order { get; set; }
		/// <summary>
		/// DirectiveId is parsed as a Guid, and text not in a Guid format makes deserialization
		/// throw.
		/// </summary>
		[XmlElement(ElementName = "DirectiveId")]
		public Guid DirectiveId { get; set; }
		[XmlElement(ElementName = "Name")]
		public string Name { get; set; }
		[XmlElement(ElementName = "BpmType")]
		public string BpmType { get; set; }
		[XmlElement(ElementName = "DirectiveGroup")]
		public string DirectiveGroup { get; set; }
		[XmlElement(ElementName = "BpMethodCode")]
		public string BpMethodCode { get; set; }
		[XmlElement(ElementName = "SourceFiles")]
		public List<SourceFileDetails> SourceFiles { get; set; }
		[XmlElement(ElementName = "Source")]
		public string Source { get; set; }
	}

	/// <summary>
	/// The class name differs from its root element, so readers and writers must expect BpmSource
	/// as the document element.
	/// </summary>
	[XmlRoot(ElementName = "BpmSource")]
	public class BPMDetails
	{
		[XmlElement(ElementName = "bpmDetails")]
		public List<BpmInfo> bpmDetails { get; set; }
		[XmlElement(ElementName = "IPForm")]
		public List<TblIPForm> IPForm { get; set; }
		[XmlElement(ElementName = "IPFormCtrl")]
		public List<TblIPFormCtrl> IPFormCtrl { get; set; }
	}

	[XmlRoot(ElementName = "SourceFileDetails")]
	public class SourceFileDetails
	{
		[XmlElement(ElementName = "Source")]
		public string Source { get; set; }
		[XmlElement(ElementName = "linesOfCode")]
		public int linesOfCode { get; set; }
	}

}
