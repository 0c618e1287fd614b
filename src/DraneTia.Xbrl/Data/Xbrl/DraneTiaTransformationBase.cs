/*
 * Provides fixed IElement answers for synthetic elements that exist outside any schema. Subclasses
 * supply the name, qualified name, namespace, description, period type and balance type. This base
 * reports an abstract, non-tuple, non-nillable element with no id, href, schema settings, children
 * or references.
 */
using System;
using System.Xml;
using System.Xml.Linq;

using DraneTia.Xbrl.Data.Linkbase;

namespace DraneTia.Xbrl.Data.Xbrl;

public abstract class DraneTiaTransformationBase : IElement
{
    public abstract string Description { get; }

    /// <summary>
    /// Gets the concept name.
    /// </summary>
    /// <returns>
    /// A <see cref="T:System.Xml.Linq.XName" /> that contains the concept name.
    /// </returns>
    public abstract XName XName { get; }

    public string Id => string.Empty;

    public string Name => XName.LocalName;

    public string Type => "Abstract";

    public string DataType => string.Empty;

    public string TypedDomainRef => string.Empty;

    /// <summary>
    /// Gets the qualified name of the element.
    /// </summary>
    /// <value>The name of the qt.</value>
    public abstract XmlQualifiedName QName { get; }

    public abstract string NamespacePrefix { get; }

    public abstract string NamespaceName { get; }

    /// <summary>
    /// Returns the runtime class name of the subclass, so renaming that class changes this value.
    /// </summary>
    public string DataTypeName => GetType().Name;

    public abstract string PeriodType { get; }

    public decimal Weight => decimal.Zero;

    public bool Nillable => false;

    public decimal MinOccurs => decimal.Zero;

    /// <summary>
    /// Occurrence bounds are fixed at zero to one.
    /// </summary>
    public decimal MaxOccurs => decimal.One;

    public Uri SchemaHref => null;

    public Uri Href => null;

    public abstract string BalanceType { get; }

    /// <summary>
    /// HyrarchicalId is the only settable state in this base, and nothing here reads it.
    /// </summary>
    public string HyrarchicalId { get; set; }

    public ElementSchemaSettings SchemaSetting => null;

    public IElement[] Children => [];

    public abstract string GetDescription(string language);

    /// <summary>
    /// The role is ignored, so every role returns the language description.
    /// </summary>
    public string GetDescriptionByRole(string language, string role) => GetDescription(language);

    public object GetProperty(string name) => BaseElement.GetProperty(name, this);

    public ReferenceDetails[] GetReferences() => [];

    public bool IsTuple() => false;

    public bool IsAbstract() => true;

    public bool IsEnumeration() => false;
}
