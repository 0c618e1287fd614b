/*
 * Represents one concept read from a global schema element. Most properties are read on demand
 * from the XmlSchemaElement held in SchemaSetting, while Type, DataTypeName and EnumerationValues
 * are set by ElementFactory after construction. XBRL attributes such as balance and periodType are
 * not part of the schema object model, so they are looked up among the element's unhandled
 * attributes. Labels and references are fetched from the owning taxonomy by Href, which makes Href
 * the concept's key across linkbases.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

using DraneTia.Xbrl.Data.Linkbase;
using DraneTia.Xbrl.Data.Xml;

namespace DraneTia.Xbrl.Data.Xbrl;

/// <summary>
/// One taxonomy concept, defined by a global element of the taxonomy's schemas.
/// </summary>
[ComVisible(true)]
[DebuggerDisplay("{XName}")]
public class BaseElement : IElement
{
    private readonly Taxonomy _taxonomy;

    internal BaseElement(Taxonomy taxonomy, XmlQualifiedName qname, XmlSchemaElement schemaElement)
    {
        _taxonomy = taxonomy;
        QName = qname;
        SchemaSetting = new ElementSchemaSettings(schemaElement);
        // The cast expects the element's parent to be the schema itself, as it is for a global
        // element. SourceUri must be absolute for this Uri constructor.
        SchemaHref = new Uri(((XmlSchema)schemaElement.Parent).SourceUri);
        Href = new Uri(SchemaHref, "#" + Id);
    }

    public string Id => SchemaSetting.XmlSchemaElement.Id;

    public string Name => QName.Name;

    public string Description => GetDescription(_taxonomy.Language);

    public XName XName => XName.Get(QName.Name, QName.Namespace);

    public XmlQualifiedName QName { get; }

    public string Type { get; internal set; }

    public string NamespacePrefix => Namespaces.GetTargetNamespacePrefix(SchemaSetting.XmlSchemaElement);

    public string NamespaceName => QName.Namespace;

    public string DataType => SchemaSetting.XmlSchemaElement.ElementSchemaType?.QualifiedName.Name;

    public string DataTypeName { get; internal set; }

    /// <summary>
    /// Gives "na" when the element has no xbrli:balance attribute. PeriodType below falls back to
    /// an empty string, and TypedDomainRef to null.
    /// </summary>
    public string BalanceType => GetXbrlAttribute(Namespaces.Xbrli, "balance") ?? "na";

    public decimal Weight { get; set; }

    public string PeriodType => GetXbrlAttribute(Namespaces.Xbrli, "periodType") ?? string.Empty;

    public string TypedDomainRef => GetXbrlAttribute(Namespaces.Xbrlt, "typedDomainRef");

    public bool Nillable => SchemaSetting.XmlSchemaElement.IsNillable;

    public decimal MinOccurs => SchemaSetting.XmlSchemaElement.MinOccurs;

    public decimal MaxOccurs => SchemaSetting.XmlSchemaElement.MaxOccurs;

    public Uri SchemaHref { get; }

    public Uri Href { get; }

    public ElementSchemaSettings SchemaSetting { get; }

    /// <summary>
    /// Builds a new array on each call, so changing it does not alter SchemaSetting.Children.
    /// </summary>
    public IElement[] Children => [.. SchemaSetting.Children];

    /// <summary>
    /// Gets the enumeration values of the element's type, joined with '|'.
    /// </summary>
    public string EnumerationValues { get; internal set; }

    /// <summary>
    /// Gets the value of the public property called <paramref name="name"/> on the first of the elements that has one.
    /// </summary>
    public static object GetProperty(string name, params IElement[] elements)
    {
        // Null entries are skipped, and properties are looked up on the runtime type. Example:
        // GetProperty("Name", null, e) returns e.Name.
        foreach (var element in elements)
        {
            var property = element?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property != null)
            {
                return property.GetValue(element);
            }
        }

        return null;
    }

    public string GetDescription(string language) => _taxonomy.GetLabel(Href, language);

    /// <summary>
    /// A null or empty role falls back to the taxonomy's default label for the language.
    /// </summary>
    public string GetDescriptionByRole(string language, string role) =>
        string.IsNullOrEmpty(role) ? GetDescription(language) : _taxonomy.GetLabel(Href, language, role);

    public object GetProperty(string name) => GetProperty(name, this);

    public ReferenceDetails[] GetReferences() => [.. _taxonomy.GetReferences(Href)];

    public bool IsTuple() => Type == "Tuple";

    public bool IsAbstract() => SchemaSetting.XmlSchemaElement.IsAbstract;

    public bool IsEnumeration() => !string.IsNullOrEmpty(EnumerationValues);

    /// <summary>
    /// UnhandledAttributes is null when the element has none, hence the null-conditional. Matching
    /// uses namespace URI and local name, so the prefix written in the schema does not matter.
    /// </summary>
    private string GetXbrlAttribute(XNamespace ns, string name) => SchemaSetting.XmlSchemaElement.UnhandledAttributes?
        .FirstOrDefault(a => a.NamespaceURI == ns.NamespaceName && a.LocalName == name)?.Value;
}
