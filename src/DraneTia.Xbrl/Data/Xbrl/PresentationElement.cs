namespace DraneTia.Xbrl.Data.Xbrl;

using DraneTia.Xbrl.Data.Linkbase;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

#pragma warning disable CA2225 // Operator overloads have named alternates

/// <summary>
/// Representation of TaxonomyElement object within the context of a Linkbase
/// </summary>
[DebuggerDisplay("{Element.Id} (Parent={ParentElementId}")]
public sealed class PresentationElement : IElement
{
    // light weight cache
    private string? _hyrarchicalId;

    /// <summary>
    /// Creates a PresentationElement.
    /// </summary>
    /// <param name="presentation">The Presentation that this PresentationElement belongs to.</param>
    /// <param name="element">IElement</param>
    public PresentationElement(Presentation presentation, IElement element)
    {
        // Both arguments are required; every delegated property reads through Element, and
        // Description reads through Presentation.
        ArgumentNullException.ThrowIfNull(presentation);
        ArgumentNullException.ThrowIfNull(element);

        Presentation = presentation;
        Element = element;
    }

    /// <summary>
    /// Internal constructor used when aggregating PresentationElements up until the root.
    /// </summary>
    /// <param name="presentation">Parent document fragment.</param>
    /// <param name="presentationArc">The arc that connnects with the previous PresentationElement.</param>
    /// <param name="parent">PresentationElement parent.</param>
    internal PresentationElement(Presentation presentation, PresentationArc presentationArc, PresentationElement? parent)
        : this(presentation, presentationArc.ToElement)
    {
        // Order and PresentationArc are set only by this constructor. The public one leaves Order
        // at 0, PresentationArc null and PreferredLabel empty.
        Order = presentationArc.Order;
        Parent = parent;
        PresentationArc = presentationArc;
    }

    /// <summary>
    /// Gets the Presentation this element belongs to.
    /// </summary>
    public Presentation Presentation { get; internal set; }

    /// <summary>
    /// Gets the Element.
    /// </summary>
    public IElement Element { get; private set; }

    /// <summary>
    /// Gets the Parent PresentationElement.
    /// </summary>
    public PresentationElement? Parent { get; internal set; }

    /// <summary>
    /// Gets the position among siblings arcs fron the same focus.
    /// </summary>
    public double Order { get; internal set; }

    /// <summary>
    /// Gets the PreferredLabel constructed in the PresentationLink between arcs.
    /// </summary>
    public string PreferredLabel
        => PresentationArc == null ? string.Empty : PresentationArc.PreferredLabel;

    /// <summary>
    /// Localized language definition.
    /// </summary>
    public string? Description
        => GetDescription(Presentation.Language);

    /// <summary>
    /// Set of presentation elements that use this as the parent.
    /// </summary>
    public IElement[] Children => Presentation.GetChildElements(this).ToArray();

    /// <summary>
    /// Gets a string that uniquely identifies this item in an XBRL instance document.
    /// </summary>
    public string Id => Element.Id;

    /// <summary>
    /// Generated hyrarchical id containing all parents.
    /// </summary>
    public string HyrarchicalId
    {
        get
        {
            // Computed once and cached. The empty string is also cached when no instance element
            // matches, so a failed search is not repeated. A later change of Parent through MoveTo
            // or ReplaceWith does not refresh it.
            if (_hyrarchicalId == null)
            {
                string searchId = string.Empty;

                InstanceElement? value = FindMatchingInstanceElement();
                if (value != null)
                {
                    searchId = value.HyrarchicalId;
                }

                _hyrarchicalId = searchId;
            }

            return _hyrarchicalId;
        }
    }

    /// <summary>
    /// Minimum occourance (fact in instance document)
    /// </summary>
    public decimal MinOccurs
    {
        get
        {
            // Defaults to 1 when no instance element matches. Unlike HyrarchicalId this is not
            // cached, so every read repeats the search and its logging.
            decimal minOccurs = 1;

            InstanceElement? value = FindMatchingInstanceElement();
            if (value != null)
            {
                minOccurs = value.MinOccurs;
            }

            return minOccurs;
        }
    }

    /// <summary>
    /// Maximum occourance (fact in instance document)
    /// </summary>
    public decimal MaxOccurs
    {
        get
        {
            // Defaults to 1 when nothing matches, and repeats the uncached search on every read.
            decimal maxOccurs = 1;

            InstanceElement? value = FindMatchingInstanceElement();
            if (value != null)
            {
                maxOccurs = value.MaxOccurs;
            }

            return maxOccurs;
        }
    }

    /// <summary>
    /// Minimum occourance as a string (fact in instance document)
    /// </summary>
    public string MinOccursString
    {
        get
        {
            // Defaults to "1" when nothing matches, and repeats the uncached search on every read.
            string minOccurs = "1";

            InstanceElement? value = FindMatchingInstanceElement();

            if (value != null)
            {
                minOccurs = value.MinOccursString;
            }

            return minOccurs;
        }
    }

    /// <summary>
    ///  Maximum occourance as a string (fact in instance document)
    /// </summary>
    public string MaxOccursString
    {
        get
        {
            // Defaults to "1" when nothing matches, and repeats the uncached search on every read.
            string maxOccurs = "1";

            InstanceElement? value = FindMatchingInstanceElement();
            if (value != null)
            {
                maxOccurs = value.MaxOccursString;
            }

            return maxOccurs;
        }
    }

    /// <summary>
    /// Name of the element.
    /// </summary>
    public string Name => Element.Name;

    /// <summary>
    /// Gets the XML name.
    /// </summary>
    public XName XName => Element.XName;

    /// <summary>
    /// Gets the QName.
    /// </summary>
    public XmlQualifiedName? QName => Element.QName;

    /// <summary>
    /// Gets the XML Schema data type.
    /// </summary>
    public string? Type => Element.Type;

    /// <summary>
    /// Prefix of the namespace the element belongs to
    /// </summary>
    public string NamespacePrefix => Element.NamespacePrefix;

    /// <summary>
    /// Namespace of the element
    /// </summary>
    public string NamespaceName => Element.XName.NamespaceName;

    /// <summary>
    /// Gets the XML Schema data type.
    /// </summary>
    public string? DataType => Element.DataType;

    /// <summary>
    /// Name of the element's type
    /// </summary>
    public string? DataTypeName => Element.DataTypeName;

    /// <summary>
    /// Balance type.
    /// </summary>
    public string? BalanceType => Element.BalanceType;

    /// <summary>
    /// Weight of the focus
    /// </summary>
    public decimal Weight => Element.Weight;

    /// <summary>
    /// Period type.
    /// </summary>
    public string? PeriodType => Element.PeriodType;

    /// <summary>
    /// Typed domain ref.
    /// </summary>
    public string? TypedDomainRef => Element.TypedDomainRef;

    /// <summary>
    /// Gets a value indicating whether the element can be omitted.
    /// </summary>
    public bool Nillable => Element.Nillable;

    /// <summary>
    /// Uri to Schema file and Id
    /// </summary>
    public Uri? SchemaHref => Element.SchemaHref;

    /// <summary>
    /// Reference to underlying Schema Element object model
    /// </summary>
    public ElementSchemaSettings SchemaSetting => Element.SchemaSetting;

    /// <summary>
    /// Href insofar one is specified.
    /// </summary>
    public Uri? Href => Element.Href;

    /// <summary>
    /// Gets the arc that connects this element with its parent.
    /// </summary>
    internal PresentationArc? PresentationArc { get; private set; }

    /// <summary>
    /// Gets the assumed hyrarchical id based on the element and its parents.
    /// </summary>
    private string AssumedHyrarchicalId
    {
        get
        {
            // The queue holds this element first, then its qualifying ancestors from nearest to
            // root.
            Queue<string> queue = new();
            queue.Enqueue(XName.ToString());

            PresentationElement? ancestor = Parent;
            for (; ancestor != null; ancestor = ancestor.Parent)
            {
                // Only non-abstract tuples become segments. Abstract or non-tuple ancestors are
                // skipped, so grouping headers do not change the id.
                if (!ancestor.IsAbstract() && ancestor.IsTuple())
                {
                    queue.Enqueue(ancestor.XName.ToString());
                }
            }

#pragma warning disable CA1851 // Possible multiple enumerations of 'IEnumerable' collection.
            // Reversing puts the root-most tuple first. Example: C under tuple T1, under abstract
            // A, under tuple T0 gives "{ns}T0|{ns}T1|{ns}C".
            return string.Join("|", queue.Reverse().ToArray());
#pragma warning restore CA1851 // Possible multiple enumerations of 'IEnumerable' collection.
        }
    }

    /// <summary>
    /// Determines whether the efective element is a tuple, as defined in the presentation.
    /// </summary>
    /// <returns>true if it is a tuple.</returns>
    public bool IsTuple() => Element.IsTuple();

    /// <summary>
    /// Determines whether the efective element is Abstract, as defined in the presentation.
    /// </summary>
    /// <returns>true if it is abstract.</returns>
    public bool IsAbstract() => Element.IsAbstract();

    /// <summary>
    /// Determines whether the efective element is an Enumeration.
    /// </summary>
    /// <returns>true if it is enumeration.</returns>
    public bool IsEnumeration() => Element.IsEnumeration();

    /// <summary>
    /// Gets the label.
    /// </summary>
    /// <param name="language">Language CEI code in use.</param>
    /// <returns>String matching the efective element description.</returns>
    public string? GetDescription(string? language)
        => Element.GetDescriptionByRole(language, PreferredLabel);

    /// <summary>
    /// Gets the label.
    /// </summary>
    /// <param name="language">Language CEI code in use.</param>
    /// <param name="role">Role reference</param>
    /// <returns>String matching the efective element description.</returns>
    public string? GetDescriptionByRole(string? language, string? role)
        => Element.GetDescriptionByRole(language, role);

    /// <summary>
    /// Gets a dynamic property from the element based on the name.
    /// </summary>
    /// <param name="name">Property name.</param>
    /// <returns>Property specific result</returns>
    public object? GetProperty(string name)
        => BaseElement.GetProperty(
            name,
            Element,
            this);

    /// <summary>
    /// Gets the references associated with this element.
    /// </summary>
    /// <returns>ReferenceDetails array.</returns>
    public ReferenceDetails[] GetReferences()
        => Element.GetReferences().ToArray();

    /// <summary>
    /// Finds the underlying InstanceElement Equivalent
    /// </summary>
    /// <returns>InstanceElement or null when not found</returns>
    internal InstanceElement? FindMatchingInstanceElement()
    {
        // Find InstanceElementParent
        InstanceElement? retVal = null;

        // List of Dictionaries stored in the Instance
        Dictionary<string, InstanceElement> all = Presentation.Taxonomy.AllInstanceElementsByHyrarchicalId();

        // Search progressivly more specific Ids including unqualified parents.
        string searchId = AssumedHyrarchicalId;
        // Tries the full id first, then drops the leftmost segment on each miss. The loop ends on
        // a hit or when searchId becomes empty, in which case it returns null.
        do
        {
            if (!all.TryGetValue(searchId, out retVal))
            {
                // Break when using the | separator
                // and pop the first one off to continue
                // the search.
                int index = searchId.IndexOf("|", StringComparison.Ordinal) + 1;
                // index is 0 only when no '|' is left (IndexOf returned -1), meaning the last
                // single segment has also missed.
                if (index > 0)
                {
                    string message = string.Format(CultureInfo.CurrentCulture, "{0} - Unable to find InstanceElement with hyrarchicalId: '{1}' removing the root and trying again.", MethodBase.GetCurrentMethod()!.DeclaringType!, searchId);
                    DraneTia.Shared.Logging.MessageLogger.LogWarning(message);

                    // Keeps everything after the first '|'; for example, "{ns}T0|{ns}T1|{ns}C"
                    // becomes "{ns}T1|{ns}C", then "{ns}C".
                    searchId = searchId[index..];
                }
                else
                {
                    // The error reports the full assumed id, rebuilt by walking the parents again,
                    // not the shortened searchId.
                    string message = string.Format(CultureInfo.CurrentCulture, "{0} - Unable to find InstanceElement with hyrarchicalId: '{1}'", MethodBase.GetCurrentMethod()!.DeclaringType!, AssumedHyrarchicalId);
                    DraneTia.Shared.Logging.MessageLogger.LogError(message);

                    searchId = string.Empty;
                }
            }
        }
        while (retVal == null && !string.IsNullOrEmpty(searchId));

        return retVal;
    }

    /// <summary>
    /// Gets the UX Dragon view type.
    /// </summary>
    /// <returns>String</returns>
    internal string GetDragonViewType()
    {
        string type = Type;

        // Recurses up to the root. Once any ancestor's Type is "Tuple", this element and every
        // descendant of it report "Tuple".
        if ((Parent == null ? string.Empty : Parent.GetDragonViewType()) == "Tuple")
        {
            type = "Tuple";
        }

        return type;
    }

    /// <summary>
    /// Replace this element with the given PresentationElement
    /// </summary>
    /// <param name="target">PresentationElement object reference</param>
    internal void ReplaceWith(PresentationElement target)
    {
        // Copy parent and order
        target.Parent = Parent;
        // Order is copied as well, so the target takes this element's place among its siblings.
        target.Order = Order;

        // Update all children
        foreach (PresentationElement pe in Children)
        {
            // Children was turned into an array before the loop, so re-parenting here does not
            // change what is iterated. The foreach casts each child to PresentationElement and
            // throws InvalidCastException for any other IElement.
            pe.Parent = target;
        }

        // Add to list
        if (!Presentation.PresentationElements.Contains(target))
        {
            // The Contains check keeps the target from being listed twice when it is already part
            // of the presentation.
            Presentation.PresentationElements.Add(target);
        }

        // Remove from list
        Presentation.PresentationElements.Remove(this);
    }

    /// <summary>
    /// Changes the parent to the one specified.
    /// </summary>
    /// <param name="parent">New parent placement.</param>
    internal void MoveTo(PresentationElement parent)
    {
        // Only Parent changes; Order, PresentationArc and any cached HyrarchicalId are kept.
        Parent = parent;
    }
}
