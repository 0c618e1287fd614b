using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

using DraneTia.Xbrl.Data.Linkbase;
using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Xbrl.Data.Xml;

namespace DraneTia.Xbrl.Data;

/// <summary>
/// Creates the taxonomy's elements from the global elements of its schemas.
/// </summary>
internal class ElementFactory
{
    private const string ItemTypeSuffix = "ItemType";

    private static readonly XmlQualifiedName Item = new("item", Namespaces.Xbrli.NamespaceName);
    private static readonly XmlQualifiedName Tuple = new("tuple", Namespaces.Xbrli.NamespaceName);

    private readonly SchemaFactory _schemaFactory;

    private Taxonomy _taxonomy;

    public ElementFactory(SchemaFactory schemaFactory)
    {
        _schemaFactory = schemaFactory;
    }

    /// <summary>
    /// Gets the element for a global schema element whose substitution group is xbrli:item or xbrli:tuple,
    /// directly or through other elements; null for every other global element.
    /// </summary>
    public BaseElement Load(Taxonomy taxonomy, XmlQualifiedName qname, XmlSchemaElement schemaElement)
    {
        _taxonomy = taxonomy;
        var head = GetSubstitutionGroupHead(taxonomy.XmlSchemaSet, schemaElement);
        if (head == Tuple)
        {
            return new TupleElement(taxonomy, qname, schemaElement) { Type = "Tuple", DataTypeName = "na" };
        }

        if (head == Item)
        {
            return new BaseElement(taxonomy, qname, schemaElement)
            {
                Type = schemaElement.SubstitutionGroup.Name,
                DataTypeName = GetDataTypeName(schemaElement.ElementSchemaType),
                EnumerationValues = string.Join("|", _schemaFactory.GetEnumerationValues(schemaElement.SchemaTypeName)),
            };
        }

        return null;
    }

    /// <summary>
    /// Links a tuple with the elements its content model refers to.
    /// </summary>
    public void Buildup(IElement element)
    {
        if (!element.IsTuple() || element.SchemaSetting.XmlSchemaElement.ElementSchemaType is not XmlSchemaComplexType complexType)
        {
            return;
        }

        var groupBase = complexType.Particle as XmlSchemaGroupBase;
        if (groupBase == null && complexType.ContentModel is XmlSchemaComplexContent complexContent)
        {
            groupBase = (complexContent.Content as XmlSchemaComplexContentRestriction)?.Particle as XmlSchemaGroupBase
                ?? (complexContent.Content as XmlSchemaComplexContentExtension)?.Particle as XmlSchemaGroupBase;
        }

        foreach (var reference in groupBase?.Items.OfType<XmlSchemaElement>() ?? [])
        {
            var child = _taxonomy.ElementsDict.GetValueOrDefault(XName.Get(reference.RefName.Name, reference.RefName.Namespace));
            if (child != null && !element.SchemaSetting.Children.Contains(child))
            {
                element.SchemaSetting.Children.Add(child);
                child.SchemaSetting.Parent = element;
            }
        }
    }

    /// <summary>
    /// Sets the element of each locator to the taxonomy element its href points at, and returns those elements.
    /// </summary>
    public static IList<IElement> LoadElements(Taxonomy taxonomy, List<Loc> locs, Uri uri)
    {
        Dictionary<string, IElement> elementsByHref = [];
        foreach (var element in taxonomy.ElementsList)
        {
            elementsByHref.TryAdd(element.Href.ToString(), element);
        }

        List<IElement> result = [];
        foreach (var loc in locs.Where(loc => !string.IsNullOrEmpty(loc.Href)))
        {
            if (elementsByHref.TryGetValue(new Uri(uri, loc.Href).ToString(), out var element))
            {
                loc.Element = element;
                result.Add(element);
            }
        }

        return result;
    }

    private static XmlQualifiedName GetSubstitutionGroupHead(XmlSchemaSet schemaSet, XmlSchemaElement schemaElement)
    {
        var group = schemaElement.SubstitutionGroup;
        while (!group.IsEmpty)
        {
            if (group == Item || group == Tuple)
            {
                return group;
            }

            group = (schemaSet.GlobalElements[group] as XmlSchemaElement)?.SubstitutionGroup ?? XmlQualifiedName.Empty;
        }

        return XmlQualifiedName.Empty;
    }

    /// <summary>
    /// Gets the XBRL item type that the type is or derives from, without "ItemType": "Monetary", "String", ...
    /// </summary>
    private static string GetDataTypeName(XmlSchemaType schemaType)
    {
        for (var type = schemaType; type != null; type = type.BaseXmlSchemaType)
        {
            var name = type.QualifiedName;
            if (name.Namespace == Namespaces.Xbrli.NamespaceName && name.Name.EndsWith(ItemTypeSuffix, StringComparison.Ordinal))
            {
                var itemType = name.Name[..^ItemTypeSuffix.Length];
                return char.ToUpperInvariant(itemType[0]) + itemType[1..].ToLowerInvariant();
            }
        }

        return "na";
    }
}
