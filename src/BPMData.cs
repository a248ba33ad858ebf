/*
 * Maps an XML document rooted at BpmData onto plain objects for XmlSerializer, where each kind of
 * t- element becomes one class whose properties bind to child elements by exact, case-sensitive
 * name. BpmData collects the repeated rows of each kind. Its lists carry XmlElement rather than
 * XmlArray, so rows sit directly under the root with no wrapper element. The row types hold no
 * behaviour and do not reference each other. Directives, actions, action data and conditions
 * instead repeat the same group and number fields, which leaves relating them to the code that
 * reads these objects.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Brironix.ERPAnalyser.Probe.Scripts._10.x;
using static Brironix.ERPAnalyser.Probe.Scripts._10.x.BPMsScript;

namespace Brironix.ERPAnalyser.Probe
{
    /// <summary>
    /// XmlRoot applies only when BpDirective is serialized on its own; inside BpmData the element
    /// name comes from the list's XmlElement attribute, which uses the same string.
    /// </summary>
    [XmlRoot(ElementName = "t-BpDirective")]
    public class BpDirective {
        [XmlElement(ElementName = "Company")]
        public string Company { get; set; }
        
        /// <summary>
        /// BpActionGroupNum and BpConditionGroupNum share their names with the group fields of
        /// BpAction, BpActionData and BpCondition.
        /// </summary>
        [XmlElement(ElementName = "BpActionGroupNum")]
        public int BpActionGroupNum { get; set; }
        
        [XmlElement(ElementName = "BpConditionGroupNum")]
        public int BpConditionGroupNum { get; set; }
        
        [XmlElement(ElementName = "BpMethodCode")]
        public string BpMethodCode { get; set; }
        
        [XmlElement(ElementName = "Order")]
        public int Order { get; set; }
        
        [XmlElement(ElementName = "BpmType")]
        public string BpmType { get; set; }
        
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }
        
        [XmlElement(ElementName = "DirectiveGroup")]
        public string DirectiveGroup { get; set; }
        
        /// <summary>
        /// The element name must match this spelling exactly, so input that spells the tag any
        /// other way is not bound and the property stays false.
        /// </summary>
        [XmlElement(ElementName = "CompanyIndependant")]
        public bool CompanyIndependant { get; set; }
        
        [XmlElement(ElementName = "ConditionText")]
        public string ConditionText { get; set; }
        
        [XmlElement(ElementName = "ActionText")]
        public string ActionText { get; set; }

        /// <summary>
        /// XmlSerializer reads booleans as xs:boolean, so only true, false, 1 or 0 are accepted;
        /// any other text makes deserialization throw.
        /// </summary>
        [XmlElement(ElementName = "CallsServiceConnect")]
        public bool CallsServiceConnect { get; set; }
        [XmlElement(ElementName = "Has4GLCode")]
        public bool Has4GLCode { get; set; }
        [XmlElement(ElementName = "Source")]
        public string Source { get; set; }
        [XmlElement(ElementName = "Scope")]
        public string Scope { get; set; }
    }

    [XmlRoot(ElementName = "t-BpAction")]
    public class BpAction {
        [XmlElement(ElementName = "Company")]
        public string Company { get; set; }
        
        [XmlElement(ElementName = "BpActionGroupNum")]
        public int BpActionGroupNum { get; set; }
        
        [XmlElement(ElementName = "BpActionNum")]
        public int BpActionNum { get; set; }
        
        [XmlElement(ElementName = "Order")]
        public int Order { get; set; }
        
        [XmlElement(ElementName = "TypeName")]
        public string TypeName { get; set; }
    }

    [XmlRoot(ElementName = "t-BpActionData")]
    public class BpActionData {
        [XmlElement(ElementName = "Company")]
        public string Company { get; set; }
        
        [XmlElement(ElementName = "BpActionGroupNum")]
        public int BpActionGroupNum { get; set; }
        
        /// <summary>
        /// BpActionData repeats BpActionGroupNum and BpActionNum beside its own BpActionDataNum, so
        /// each data row carries the same pair of numbers as an action row.
        /// </summary>
        [XmlElement(ElementName = "BpActionNum")]
        public int BpActionNum { get; set; }
        
        [XmlElement(ElementName = "BpActionDataNum")]
        public int BpActionDataNum { get; set; }
        
        /// <summary>
        /// Data is kept as raw text; nothing in these classes parses it.
        /// </summary>
        [XmlElement(ElementName = "Data")]
        public string Data { get; set; }
    }

    [XmlRoot(ElementName = "t-BpCondition")]
    public class BpCondition {
        [XmlElement(ElementName = "Company")]
        public string Company { get; set; }
        /// <summary>
        /// BpCondition has the same shape as BpAction, with condition numbers in place of action
        /// numbers.
        /// </summary>
        [XmlElement(ElementName = "BpConditionGroupNum")]
        public int BpConditionGroupNum { get; set; }
        [XmlElement(ElementName = "BpConditionNum")]
        public int BpConditionNum { get; set; }
        [XmlElement(ElementName = "Order")]
        public int Order { get; set; }
        [XmlElement(ElementName = "TypeName")]
        public string TypeName { get; set; }
    }

    [XmlRoot(ElementName = "t-IPForm")]
    public class IPForm {
        [XmlElement(ElementName = "FormId")]
        public string FormId { get; set; }
        [XmlElement(ElementName = "FormTitle")]
        public string FormTitle { get; set; }
        [XmlElement(ElementName = "FormText")]
        public string FormText { get; set; }
        [XmlElement(ElementName = "SysRowID")]
        public string SysRowID { get; set; }
        /// <summary>
        /// Missing int and bool elements leave their properties at 0 and false, because these are
        /// non-nullable value types.
        /// </summary>
        [XmlElement(ElementName = "SysRevID")]
        public int SysRevID { get; set; }
        [XmlElement(ElementName = "BitFlag")]
        public bool BitFlag { get; set; }
    }

    [XmlRoot(ElementName = "t-IPFormCtrl")]
    public class IPFormCtrl {
        [XmlElement(ElementName = "ControlId")]
        public string ControlId { get; set; }
        [XmlElement(ElementName = "FormId")]
        public string FormId { get; set; }
        [XmlElement(ElementName = "DataSource")]
        public string DataSource { get; set; }
        [XmlElement(ElementName = "ControlLabel")]
        public string ControlLabel { get; set; }
        [XmlElement(ElementName = "ControlFormat")]
        public string ControlFormat { get; set; }
        [XmlElement(ElementName = "Mandatory")]
        public bool Mandatory { get; set; }
        [XmlElement(ElementName = "DefaultValue")]
        public string DefaultValue { get; set; }
        [XmlElement(ElementName = "DisplayOrder")]
        public int DisplayOrder { get; set; }
        [XmlElement(ElementName = "ControlType")]
        public string ControlType { get; set; }
        [XmlElement(ElementName = "SysRowID")]
        public string SysRowID { get; set; }
        [XmlElement(ElementName = "SysRevID")]
        public int SysRevID { get; set; }
        [XmlElement(ElementName = "BitFlag")]
        public bool BitFlag { get; set; }
    }

    [XmlRoot(ElementName = "BpmData")]
    public class BpmData {
        /// <summary>
        /// A null list writes no elements on serialization; on reading, each t-BpDirective child of
        /// the root is added to this list in document order.
        /// </summary>
        [XmlElement(ElementName = "t-BpDirective")]
        public List<BpDirective> BpDirective { get; set; }
        [XmlElement(ElementName = "t-BpAction")]
        public List<BpAction> BpAction { get; set; }
        [XmlElement(ElementName = "t-BpActionData")]
        public List<BpActionData> BpActionData { get; set; }
        [XmlElement(ElementName = "t-BpCondition")]
        public List<BpCondition> BpCondition { get; set; }
        [XmlElement(ElementName = "t-IPForm")]
        public List<IPForm> IPForm { get; set; }
        [XmlElement(ElementName = "t-IPFormCtrl")]
        public List<IPFormCtrl> IPFormCtrl { get; set; }
        /// <summary>
        /// The namespace given is the reserved one for namespace declarations, so this attribute
        /// stands for the xmlns:xsi declaration on the root, held as a plain string.
        /// </summary>
        [XmlAttribute(AttributeName = "xsi", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Xsi { get; set; }
    }
}
