/*
 * Wraps an element as a node of a definition link, and the internal constructor takes order, role,
 * use and parent from an arc. Almost every IElement member forwards to the wrapped element.
 * Neither constructor sets Weight, so it stays zero unless assigned, and Children returns null
 * rather than an empty array.
 */
using System;
using System.Xml;
using System.Xml.Linq;

using DraneTia.Xbrl.Data.Linkbase;
using DraneTia.Xbrl.Data.Xlink;

namespace DraneTia.Xbrl.Data.Xbrl;

internal class DefinitionElement : IElement
{
    /// <summary>
    /// This constructor does not reject null arguments. A null element shows up only when a
    /// forwarded member is read.
    /// </summary>
    public DefinitionElement(Definition definition, IElement element)
    {
        Definition = definition;
        Element = element;
    }

    internal DefinitionElement(Definition definition, Arc arc, DefinitionElement parent)
        : this(definition, arc.ToElement)
    {
        Order = arc.Order;
        DefinitionArc = arc;
        Parent = parent;
        ArcRole = arc.ArcRole;
        Use = arc.Use;
    }

    public Definition Definition { get; set; }

    public IElement Element { get; private set; }

    public string ArcRole { get; set; }

    public double Order { get; private set; }

    internal ArcUse Use { get; set; }

    internal DefinitionElement Parent { get; private set; }

    internal Arc DefinitionArc { get; private set; }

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

    public decimal Weight { get; set; }

    public string PeriodType => Element.PeriodType;

    public string TypedDomainRef => Element.TypedDomainRef;

    public bool Nillable => Element.Nillable;

    public decimal MinOccurs => Element.MinOccurs;

    public decimal MaxOccurs => Element.MaxOccurs;

    public Uri SchemaHref => Element.SchemaHref;

    public Uri Href => Element.Href;

    public ElementSchemaSettings SchemaSetting => Element.SchemaSetting;

    /// <summary>
    /// Returns null, so callers walking the tree must check for null before enumerating.
    /// </summary>
    public IElement[] Children => null;

    public string GetDescription(string language) => Element.GetDescription(language);

    public string GetDescriptionByRole(string language, string role) => Element.GetDescriptionByRole(language, role);

    /// <summary>
    /// Passes this node, not the wrapped element, to the property lookup.
    /// </summary>
    public object GetProperty(string name) => BaseElement.GetProperty(name, this);

    public ReferenceDetails[] GetReferences() => Element.GetReferences();

    public bool IsTuple() => Element.IsTuple();

    public bool IsAbstract() => Element.IsAbstract();

    public bool IsEnumeration() => Element.IsEnumeration();
}
