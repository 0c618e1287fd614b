/*
 * Wraps a taxonomy element to give it a position in an instance tree. Most members forward to the
 * wrapped element, while Parent, Container and the occurrence bounds belong to this node. Children
 * are created lazily, one new wrapper per child in the wrapped element's SchemaSetting, each
 * pointing back to this node as Parent. The tree is therefore built only as deep as it is walked.
 */
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;

using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Data.Linkbase;

namespace DraneTia.Xbrl.Data.Xbrl;

/// <summary>
/// An element at its place in the instance tree: a root element or a child of a tuple.
/// </summary>
[ComVisible(true)]
[DebuggerDisplay("{HyrarchicalId}")]
public sealed class InstanceElement : IElement
{
    private InstanceElement[] _children;
    private string _minOccursString;
    private string _maxOccursString;

    public InstanceElement(IElement element)
    {
        Element = element;
        // The bounds are copied once here, so later changes on either side are not seen by the
        // other.
        MinOccurs = element.MinOccurs;
        MaxOccurs = element.MaxOccurs;
    }

    public IElement Element { get; }

    public InstanceElement Parent { get; private set; }

    public ValueContainer Container { get; internal set; }

    public IElement[] Children => InstanceChildren;

    public InstanceElement[] InstanceChildren
    {
        get
        {
            // The array is built once and cached, so repeated calls return the same wrappers along
            // with any Container set on them. An element whose SchemaSetting is null gets an empty
            // array.
            _children ??= Element.SchemaSetting?.Children
                .Select(child => new InstanceElement(child) { Parent = this })
                .ToArray() ?? [];

            return _children;
        }
    }

    /// <summary>
    /// Gets the XNames from the root down to this element, joined with '|'.
    /// </summary>
    public string HyrarchicalId => Parent == null ? XName.ToString() : Parent.HyrarchicalId + "|" + XName;

    public decimal MinOccurs { get; set; }

    public decimal MaxOccurs { get; set; }

    public string MinOccursString
    {
        // A value set through the setter overrides the computed text, and setting null returns to
        // it. Example: MinOccurs 0 gives "0".
        get => _minOccursString ?? MinOccurs.ToString(CultureInfo.InvariantCulture);
        set => _minOccursString = value;
    }

    public string MaxOccursString
    {
        // The schema model reports an unbounded maximum as decimal.MaxValue, which is shown as
        // "unbounded". Example: MaxOccurs 3 gives "3".
        get => _maxOccursString ?? (MaxOccurs == decimal.MaxValue ? "unbounded" : MaxOccurs.ToString(CultureInfo.InvariantCulture));
        set => _maxOccursString = value;
    }

    public string Id => Element.Id;

    public string Name => Element.Name;

    public string Description => Element.Description;

    public XName XName => Element.XName;

    public XmlQualifiedName QName => Element.QName;

    public string Type => Element.Type;

    public string NamespacePrefix => Element.NamespacePrefix;

    public string NamespaceName => Element.NamespaceName;

    public string DataType => Element.DataType;

    public string DataTypeName => Element.DataTypeName;

    public string BalanceType => Element.BalanceType;

    public decimal Weight => Element.Weight;

    public string PeriodType => Element.PeriodType;

    public string TypedDomainRef => Element.TypedDomainRef;

    public bool Nillable => Element.Nillable;

    public Uri SchemaHref => Element.SchemaHref;

    public Uri Href => Element.Href;

    public ElementSchemaSettings SchemaSetting => Element.SchemaSetting;

    public string GetDescription(string language) => Element.GetDescription(language);

    public string GetDescriptionByRole(string language, string role) => Element.GetDescriptionByRole(language, role);

    /// <summary>
    /// Reflection runs on this wrapper, not on Element, so only InstanceElement's own public
    /// properties are found. For example, "EnumerationValues" returns null here even when the
    /// wrapped element has values.
    /// </summary>
    public object GetProperty(string name) => BaseElement.GetProperty(name, this);

    public ReferenceDetails[] GetReferences() => Element.GetReferences();

    public bool IsTuple() => Element.IsTuple();

    public bool IsAbstract() => Element.IsAbstract();

    public bool IsEnumeration() => Element.IsEnumeration();
}
