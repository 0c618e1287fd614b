namespace DraneTia.Xbrl.Data.Xbrl;

using DraneTia.Shared.Logging;

using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Data.Linkbase;
using DraneTia.Xbrl.Data.Validation;
using DraneTia.Xbrl.Data.Validation.FormulaLinkbase;
using DraneTia.Xbrl.Data.Xml;
using DraneTia.Xbrl.HtmlGeneration;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using XmlNamespaces = DraneTia.Xbrl.Data.Xml.Namespaces;

[SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "The arrays cannot be accessed by index anyway.")]
[SuppressMessage("Microsoft.Design", "CA1722:IdentifiersShouldNotHaveIncorrectPrefix", MessageId = "iD", Justification = "Since when did XML usage become illigal?")]
#pragma warning disable CA1815 // Override equals and operator equals on value types
#pragma warning disable CA2235 // Mark all non-serializable fields
#pragma warning disable CA2225 // Operator overloads have named alternates

[ComVisible(true)]
public sealed class Taxonomy
{
    // Default unknown language
    private string? _language;

    // light weight cache
    private List<InstanceElement>? _rootElements;
    private List<InstanceElement>? _instanceElements;
    private Dictionary<string, InstanceElement>? _allInstanceElementsByHyrarchicalId;

    internal Taxonomy()
    {
        // Every collection starts empty so the properties never return null before loading fills
        // them.
        PresentationsList = [];
        CalculationsList = [];
        HypercubesList = [];
        ValidationList = [];
        FormulaLinkbaseList = [];
        ElementsList = [];
        ElementsDict = [];
        Tuples = [];
        LabelLinks = [];
        ReferenceLinks = [];
        DefinitionLinks = [];
        DefinitionsList = [];
        LanguagesList = [];
        Path = [];
        SchemaRef = [];

        // Callers cannot remove this initial no-op handler, so the event field is never null.
        ProcessStepDone = (s, e) => { };
    }

    /// <summary>
    /// Event notifying when the Taxonomy has finished applying the next XBRL file.
    /// </summary>
    public event EventHandler<EventArgs> ProcessStepDone;

    /// <summary>
    /// Gets the value of the schemaRef attribute, if it is specified in the instance document.
    /// </summary>
    public IList<string> SchemaRef { get; private set; }

    /// <summary>
    /// Gets the underlying raw XMLSchemaSet object.
    /// </summary>
    public XmlSchemaSet? XmlSchemaSet { get; internal set; }

    /// <summary>
    /// Gets the URI or URL of the loaded XBRL file.
    /// </summary>
    public IList<string> Path { get; private set; }

    /// <summary>
    /// Gets/sets the language.
    /// </summary>
    public string Language
    {
        get
        {
            // _language may still be null here; IsNullOrEmpty covers both null and empty. Example:
            // _language null and LanguagesList ["da", "en"] gives "da". The "en" fallback applies
            // only when the result is still null; an empty _language with no languages loaded
            // returns the empty string.
            string selection = _language!;
            if (string.IsNullOrEmpty(selection)
                && LanguagesList.Count > 0)
            {
                selection = LanguagesList[0];
            }

            // Default to English
            return selection ?? "en";
        }

        set
        {
            _language = value;
        }
    }

    /// <summary>
    /// Gets the calculations stored in this Taxonomy.
    /// </summary>
    public Calculation[] Calculations
        => [.. CalculationsList];

    /// <summary>
    /// Gets the tuple elements in this taxonomy.
    /// </summary>
    public IList<TupleElement> Tuples { get; private set; }

    /// <summary>
    /// Gets array of languages loaded.
    /// </summary>
    public string[] Languages
        => [.. LanguagesList];

    /// <summary>
    /// List for Languages.
    /// </summary>
    public IList<string> LanguagesList { get; private set; }

    /// <summary>
    /// Gets a unique array of all namspaces referenced in this loaded taxonomy.
    /// </summary>
    public string[,] Namespaces
    {
        get
        {
            // Distinct compares the anonymous pairs by value, so one prefix bound to two
            // namespaces yields two rows. Example: three elements, two sharing prefix and
            // namespace, give a 2x2 array.
            var namespaceList = ElementsList!
                .Select(el => new { Prefix = el.NamespacePrefix, Namespace = el.NamespaceName })
                .Distinct()
                .ToList();


            // Column 0 holds the prefix and column 1 the namespace name, in first-seen order.
            string[,] namespaces = new string[namespaceList.Count, 2];
            for (int i = 0; i < namespaceList.Count; i++)
            {
                namespaces[i, 0] = namespaceList[i].Prefix;
                namespaces[i, 1] = namespaceList[i].Namespace;
            }

            return namespaces;
        }
    }

    /// <summary>
    /// Gets a list of presentations from this Taxonomy.
    /// </summary>
    public Presentation[] Presentations
        => [.. PresentationsList];

    /// <summary>
    /// Gets a count of available hypercubes in this Taxonomy.
    /// </summary>
    public int HypercubeCount => HypercubesList.Count;

    /// <summary>
    /// Gets an array of the available hypercubes in this Taxonomy.
    /// </summary>
    public Hypercube[] Hypercubes
    => [.. HypercubesList.OrderBy(hc => hc.Description)];

    /// <summary>
    /// Gets a snapshot list of the Elements in this taxonomy.
    /// </summary>
    public IElement[] Elements
        => [.. ElementsList];

    /// <summary>
    /// Gets the root elements.
    /// </summary>
    public InstanceElement[] RootElements
    {
        get
        {
            if (_rootElements == null)
            {
                // Roots are the elements whose schema setting has no parent.
                List<IElement> roots = ElementsList.Where(el => el.SchemaSetting.Parent == null).ToList();
                _rootElements = [];
                foreach (IElement root in roots)
                {
                    _rootElements.Add(new InstanceElement(root));
                }
            }

            // Callers get a fresh array each time, but it holds the same cached InstanceElement
            // objects.
            return [.. _rootElements];
        }
    }

    /// <summary>
    /// List of Calculations for the internal operation.
    /// </summary>
    internal IList<Calculation> CalculationsList { get; private set; }

    /// <summary>
    /// List of element Definitions for the internal operation.
    /// </summary>
    internal List<Definition> DefinitionsList { get; private set; }

    /// <summary>
    /// List of validation assets for the internal operation.
    /// </summary>
    internal IList<Validation> ValidationList { get; private set; }

    /// <summary>
    /// List of formula assets for the internal operation.
    /// </summary>
    public IList<FormulaLinkbase> FormulaLinkbaseList { get; private set; }

    /// <summary>
    /// Gets a collected snapshot of InstanceElement, the entire taxonomy tree.
    /// </summary>
    internal InstanceElement[] InstanceElements
        => [.. InstanceElementsList];

    /// <summary>
    /// Gets a collected list of InstanceElement, the entire taxonomy tree.
    /// </summary>
    internal List<InstanceElement> InstanceElementsList
    {
        get
        {
            if (_instanceElements == null)
            {
                // Built once on first read and never rebuilt, so elements added to ElementsList
                // afterwards are missing from this list.
                _instanceElements = [];
                _instanceElements.AddRange(RootElements);
                // The list grows while this loop runs, so it indexes instead of using foreach,
                // which would throw on modification; Count is re-read every pass, so children
                // appended here are walked too. The result is breadth-first: all roots, then their
                // children, and so on.
                for (int i = 0; i < _instanceElements.Count; i++)
                {
                    foreach (InstanceElement ie in _instanceElements[i].Children)
                    {
                        _instanceElements.Add(ie);
                    }
                }
            }

            return _instanceElements;
        }
    }

    /// <summary>
    /// Gets the presentation related information.
    /// </summary>
    internal List<Presentation> PresentationsList { get; private set; }

    /// <summary>
    /// Gets a list of available hypercubes in this Taxonomy
    /// </summary>
    internal List<Hypercube> HypercubesList { get; private set; }

    /// <summary>
    /// Gets the list of elements in the Taxonomy.
    /// </summary>
    internal List<IElement> ElementsList { get; private set; }

    /// <summary>
    /// Gets the element list in the Taxonomy
    /// </summary>
    internal Dictionary<XName, IElement> ElementsDict { get; private set; }

    /// <summary>
    /// Gets the Linkbases containing label information.
    /// </summary>
    internal IList<LabelLink> LabelLinks { get; private set; }

    /// <summary>
    /// Gets the Linkbases containing references information.
    /// </summary>
    internal IList<ReferenceLink> ReferenceLinks { get; private set; }

    /// <summary>
    /// Gets the Linkbases containing definition information.
    /// </summary>
    internal List<DefinitionLink> DefinitionLinks { get; private set; }

    /// <summary>
    /// Set to true when the feedback detection should be activated.
    /// </summary>
    internal bool DisplayValidationLinkbaseName { get; set; }

    /// <summary>
    /// Transforms the XBRL document specified in the URL in to simple GL structure.
    /// </summary>
    /// <param name="uri">URI that is readable by the underlying XDocument object.</param>
    /// <returns>XDocument</returns>
    public string TransformXbrl(string uri)
    {
        TaxonomyTransformer taxonomyTransformer = new(this);
        taxonomyTransformer.ProcessStepDone += (s, e) =>
        {
            // Re-raises each transformer step as this taxonomy's event. The handler field starts
            // as a no-op lambda, so Invoke needs no null check.
            ProcessStepDone.Invoke(this, EventArgs.Empty);
        };

        XElement root = taxonomyTransformer.Process(uri);
        // An empty root gets no namespace declarations at all.
        if (root.HasElements)
        {
            AddNamespaces(root);
        }

        return root.ToString();
    }

    /// <summary>
    /// Adds the default name spaces such as xbrli and link to the document container.
    /// </summary>
    /// <param name="root">Root element.</param>
    public void AddNamespaces(XContainer root)
    {
        // Add a couple of default namespaces to the root element
        root.Add(new XAttribute(XNamespace.Xmlns + "xbrli", XmlNamespaces.Xbrli));
        root.Add(new XAttribute(XNamespace.Xmlns + "link", XmlNamespaces.Linkbase));
        root.Add(new XAttribute(XNamespace.Xmlns + "xlink", XmlNamespaces.Xlink));
        root.Add(new XAttribute(XNamespace.Xmlns + "xsi", XmlNamespaces.Xsi));
        root.Add(new XAttribute(XNamespace.Xmlns + "iso4217", XmlNamespaces.Iso4217));

        // Add all prefix/namespace tuples using LINQ
        var namespaces = ElementsList
            .GroupBy(el => el.NamespacePrefix)
            .Select(g => new { g, schema = (XmlSchema)g.First().SchemaSetting.XmlSchemaElement.Parent! })
            .Select(a => new { NamespacePrefix = a.g.Key, a.schema.TargetNamespace })
            .ToList();

        foreach (var nsData in namespaces)
        {
            // A prefix already declared above, such as xbrli, would repeat an attribute name,
            // which XElement rejects with an exception.
            root.Add(new XAttribute(XNamespace.Xmlns + nsData.NamespacePrefix, nsData.TargetNamespace));
        }
    }

    /// <summary>
    /// Gets the label for the element as defined by the URI and temporarily loaded language.
    /// </summary>
    /// <param name="uri">Unique identifier in the underlying Schema.</param>
    /// <param name="language">String representing a valid language code, eg: "DA".</param>
    /// <returns>String</returns>
    public string GetLabel(Uri uri, string language)
    {
        ArgumentNullException.ThrowIfNull(uri);

        string? retVal = string.Empty;

        // The first non-empty label in LabelLinks order wins. With no label links the empty string
        // is returned; otherwise it is whatever the last link returned.
        foreach (LabelLink ll in LabelLinks)
        {
            // Attempt to get the label in the requested language.
            retVal = ll.GetLabel(uri, language);

            // Done when something is found.
            if (!string.IsNullOrEmpty(retVal))
            {
                break;
            }
        }

        return retVal!;
    }

    /// <summary>
    /// Gets the label for the element as defined by the URI and temporarily loaded language.
    /// </summary>
    /// <param name="uri">Unique identifier in the underlying Schema.</param>
    /// <param name="language">String representing a valid language code, eg: "DA".</param>
    /// <param name="role">Role string</param>
    /// <returns>String</returns>
    public string GetLabel(Uri uri, string language, string role)
    {
        ArgumentNullException.ThrowIfNull(uri);

        string? retVal = string.Empty;

        // Same search as the two-argument overload, with the role also passed to each link.
        foreach (LabelLink ll in LabelLinks)
        {
            // Attempt to get the label in the requested language and role.
            retVal = ll.GetLabel(uri, language, role);

            // Done when something is found.
            if (!string.IsNullOrEmpty(retVal))
            {
                break;
            }
        }

        return retVal!;
    }

    /// <summary>
    /// Generates an Instance document from the available presentation structure.
    /// </summary>
    /// <returns>Instance document that represents all non-abstract entries in all available Presentation structures.</returns>
    public InstanceDocument GenerateInstanceDocument()
    {
        // Set up the return value
        InstanceDocument retVal = new(this);

        // XBRl SchemaRef
        foreach (string schemaRef in this.SchemaRef)
        {
            retVal.SchemaRef.Add(schemaRef);
        }

        return retVal;
    }

    /// <summary>
    /// Gets an InstanceElement based on the search id.
    /// </summary>
    /// <param name="hyrarchicalId">Instance element hyrarchical ID.</param>
    /// <returns>InstanceElement or null</returns>
    public InstanceElement? FindInstanceElementByHyrarchicalId(string hyrarchicalId)
    {
        InstanceElement? retVal = null;

        // On a miss TryGetValue leaves retVal null, so the caller gets null after the error is
        // logged. A null id makes the dictionary throw.
        if (!AllInstanceElementsByHyrarchicalId().TryGetValue(hyrarchicalId, out retVal))
        {
            string message = string.Format(CultureInfo.CurrentCulture, "{0} - FindInstanceElementByHyrarchicalId failed with hyrarchicalId: '{1}'.", MethodBase.GetCurrentMethod()!.DeclaringType!, hyrarchicalId);
            MessageLogger.LogError(message);
        }

        return retVal;
    }

    /// <summary>
    /// Gets an element based on the search criteria.
    /// </summary>
    /// <param name="ns">Namespace name.</param>
    /// <param name="name">Element name.</param>
    /// <returns>IElement</returns>
    public IElement? FindElement(string ns, string name)
    {
        // Linear scan over the elements; the first match in load order is returned, or null.
        return ElementsList.FirstOrDefault(el => el.NamespaceName == ns && el.Name == name);
    }

    /// <summary>
    /// Creates an HtmlGenerator instance for generation of documentation for this taxonomy.
    /// </summary>
    /// <returns>HtmlGenerator</returns>
    public HtmlGenerator CreateViewGenerator()
    {
        return new HtmlGenerator(this);
    }

    /// <summary>
    /// ValidationLinkbase support.
    /// </summary>
    /// <exception cref="System.ArgumentNullException">path is null.</exception>
    /// <param name="path">Path or URL.</param>
    public void AddValidationLinkbase(string? path)
    {
        XDocument xml = XDocumentFactory.GetXDocument(path, true);
        XNamespace ns = "http://xbrl.org/2008/generic";
        List<XElement> links = [.. xml.Descendants(ns + "link")];

        // One Validation is built per distinct xlink:role among the generic links, all from the
        // same path.
        List<string> roles = GetRoles(links);
        foreach (string role in roles)
        {
            Validation validation = new(this, path);
            // Reached only when at least one role exists; a relative path makes the Uri
            // constructor throw.
            ValidationFactory vf = new(validation, new Uri(path!), role);
            vf.ProcessValidationLinkbaseRef();

            // Finished product.
            ValidationList.Add(validation);
        }
    }

    /// <summary>
    /// Loads the assests from the given URL or Path.
    /// </summary>
    /// <param name="path">Path or URL to the Validation Linkbase.</param>
    public void AddFormulaLinkbase(string path)
    {
        // No duplicate check: adding the same path twice gives two entries.
        FormulaLinkbase flb = new(path);
        FormulaLinkbaseList.Add(flb);
    }

    /// <summary>
    /// Clears all validation linkbase implementations from the taxonomy.
    /// </summary>
    public void ClearValidationLinkbases()
    {
        // Only validation linkbases are cleared; formula linkbases stay.
        ValidationList.Clear();
    }

    /// <summary>
    /// Gets a list of ReferenceDetail objects.
    /// </summary>
    /// <param name="uri">Linkbase key.</param>
    /// <returns>List containing located matches.</returns>
    internal List<ReferenceDetails> GetReferences(Uri uri)
    {
        List<ReferenceDetails> retVal = [];

        foreach (ReferenceLink rl in ReferenceLinks)
        {
            // Results are concatenated in ReferenceLinks order without removing duplicates.
            retVal.AddRange(rl.GetReferences(uri));
        }

        return retVal;
    }

    /// <summary>
    /// Gets all possible instance elements by their id.
    /// </summary>
    /// <returns>Instance element id</returns>
    internal Dictionary<string, InstanceElement> AllInstanceElementsByHyrarchicalId()
    {
        if (_allInstanceElementsByHyrarchicalId == null)
        {
            Dictionary<string, InstanceElement> all = [];

            foreach (InstanceElement ie in InstanceElementsList)
            {
                // The indexer overwrites instead of throwing, so for a duplicate HyrarchicalId the
                // element latest in breadth-first order wins.
                all[ie.HyrarchicalId] = ie;
            }

            _allInstanceElementsByHyrarchicalId = all;
        }

        return _allInstanceElementsByHyrarchicalId;
    }

    /// <summary>
    /// Gets the available roles based on the elements.
    /// </summary>
    /// <param name="elements">List of XElement</param>
    /// <returns>String list containing the available unique roles</returns>
    private static List<string> GetRoles(List<XElement> elements)
    {
        return elements
            .Select((XElement link) => (string)link.Attribute(XmlNamespaces.Xlink + "role")!)
            .Distinct()
            .ToList();
    }
}
