/*
 * Decorates an existing element with its place in a calculation tree. The public constructor wraps
 * a root element, and the internal one builds a child from a calculation arc, copying the arc's
 * order, weight, role and use and linking to the parent node. Nearly every IElement member
 * forwards to the wrapped element. The exceptions are Weight, which is stored on the node, and
 * Children, which asks the owning Calculation for the nodes below this one each time it is read.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using DraneTia.Xbrl.Data.Linkbase;
using DraneTia.Xbrl.Data.Xlink;

namespace DraneTia.Xbrl.Data.Xbrl;

public sealed class CalculationElement : IElement
{
    public CalculationElement(Calculation calculation, IElement element)
    {
        if (calculation == null)
        {
            throw new ArgumentNullException("calculation");
        }

        if (element == null)
        {
            throw new ArgumentNullException("element");
        }

        Calculation = calculation;
        Element = element;
    }

    /// <summary>
    /// Chains to the public constructor with the arc's target element, so a null calculation or
    /// null target throws before any arc field is copied.
    /// </summary>
    internal CalculationElement(Calculation calculation, CalculationArc calculationArc, CalculationElement parent)
        : this(calculation, calculationArc.ToElement)
    {
        Order = calculationArc.Order;
        CalculationArc = calculationArc;
        Parent = parent;
        Weight = calculationArc.Weight;
        ArcRole = calculationArc.ArcRole;
        Use = calculationArc.Use;
    }

    public Calculation Calculation { get; set; }

    public IElement Element { get; private set; }

    public string ArcRole { get; set; }

    public double Order { get; private set; }

    internal ArcUse Use { get; set; }

    internal CalculationElement Parent { get; private set; }

    internal CalculationArc CalculationArc { get; private set; }

    public string Id => Element.Id;

    public string Name => Element.Name;

    public string Description => Element.Description;

    public XName XName => Element.XName;

    public XmlQualifiedName QName => Element.QName;

    public string Type => Element.Type;

    public string NamespacePrefix => Element.NamespacePrefix;

    public string NamespaceName => Element.NamespaceName;

    public string DataType => Element.DataType;

    public string TypedDomainRef => Element.TypedDomainRef;

    public string DataTypeName => Element.DataTypeName;

    public string BalanceType => Element.BalanceType;

    /// <summary>
    /// Weight is held on the node rather than forwarded. For child nodes it is copied from the arc;
    /// for a root it stays zero unless someone sets it.
    /// </summary>
    public decimal Weight { get; set; }

    public string PeriodType => Element.PeriodType;

    public bool Nillable => Element.Nillable;

    public decimal MinOccurs => Element.MinOccurs;

    public decimal MaxOccurs => Element.MaxOccurs;

    public Uri SchemaHref => Element.SchemaHref;

    public Uri Href => Element.Href;

    public ElementSchemaSettings SchemaSetting => Element.SchemaSetting;

    /// <summary>
    /// Builds a new array on every read by querying the calculation, so repeated reads repeat the
    /// lookup and return separate arrays.
    /// </summary>
    public IElement[] Children
    {
        get
        {
            return Calculation.GetChildElements(this).ToArray();
        }
    }

    public string GetDescription(string language)
    {
        return Element.GetDescription(language);
    }

    public string GetDescriptionByRole(string language, string role)
    {
        return Element.GetDescriptionByRole(language, role);
    }

    /// <summary>
    /// Passes this node, not the wrapped element, so the property lookup runs against the
    /// calculation node's own members.
    /// </summary>
    public object GetProperty(string name)
    {
        return BaseElement.GetProperty(name, this);
    }

    public ReferenceDetails[] GetReferences()
    {
        return Element.GetReferences();
    }

    public bool IsTuple()
    {
        return Element.IsTuple();
    }

    public bool IsAbstract()
    {
        return Element.IsAbstract();
    }

    public bool IsEnumeration()
    {
        return Element.IsEnumeration();
    }
}
