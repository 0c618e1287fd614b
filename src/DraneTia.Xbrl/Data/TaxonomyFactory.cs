/*
 * Builds one in-memory XBRL taxonomy from an entry schema and the schemas, linkbases, roles and
 * arcroles registered through the Add methods. Process runs fixed stages in order. It first loads
 * the schema set until no new referenced schema appears, then turns global schema elements into
 * taxonomy elements and copies occurrence bounds from content models. Next it parses every
 * linkbase into presentations, calculations, labels, definitions and references, builds hypercubes
 * from the definitions, and checks them. The URI lists and the lazily created Taxonomy are shared
 * state across the stages. A factory serves a single start URI, so a different taxonomy needs a
 * new factory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Xbrl.Data.Xlink;
using DraneTia.Xbrl.Data.Xml;

namespace DraneTia.Xbrl.Data;

/// <summary>
/// Create a taxonomy from a URI.
/// </summary>
[ComVisible(true)]
public sealed class TaxonomyFactory
{
    /// <summary>
    /// Created on first access of Taxonomy and then filled in place by every processing stage.
    /// </summary>
    private Taxonomy? _taxonomy;

    /// <summary>
    /// The first URI passed to Load(Uri). Once set, it locks this factory to that taxonomy and
    /// makes repeat loads of the same URI return the existing result.
    /// </summary>
    private Uri? _startUri;

    /// <summary>
    /// Entry schemas and schemas added explicitly. These are the only ones recorded as SchemaRef,
    /// and PreProcessSchemas checks against them so it adds no duplicates.
    /// </summary>
    private readonly List<Uri> _schemaUris = [];
    /// <summary>
    /// Schemas discovered while pre-processing, either through linkbaseRefs that point at schemas
    /// or through .xsd targets of loc elements, stored without fragments.
    /// </summary>
    private readonly List<Uri> _additionalSchemaUris = [];
    /// <summary>
    /// Linkbases added explicitly, plus every linkbaseRef found in the final schema set by
    /// ProcessSchemas. ProcessLinkbaseRefs reads them in insertion order.
    /// </summary>
    private readonly List<LinkbaseRef> _linkbaseUris = [];
    private readonly List<Uri> _arcroleUris = [];
    private readonly List<Uri> _roleUris = [];

    /// <summary>
    /// The same instance is handed to ElementFactory in the constructor, so element loading and
    /// schema set building share one SchemaFactory.
    /// </summary>
    private readonly SchemaFactory _schemaFactory = new();

    public TaxonomyFactory()
    {
        ElementFactory = new ElementFactory(_schemaFactory);
    }

    /// <summary>
    /// Lazily creates the taxonomy, so every stage and every caller get the same instance whether
    /// or not Load has run.
    /// </summary>
    public Taxonomy Taxonomy
    {
        get
        {
            if (_taxonomy == null)
            {
                _taxonomy = new Taxonomy();
            }
            return _taxonomy;
        }
    }

    private ElementFactory ElementFactory { get; set; }

    /// <summary>
    /// Returns null when the file's root is not a transformations element in the DraneTia
    /// transformations namespace, or when that root has no taxonomyHref child.
    /// </summary>
    public Taxonomy? LoadXbrlOpt(string path)
    {
        XDocument document = XDocument.Load(path);
        XNamespace transformationsNamespace = Namespaces.DraneTiaTransformations;
        // XDocument.Element only matches the root element, so a transformations element nested
        // deeper is not found.
        XElement? taxonomyHrefElement = document.Element(transformationsNamespace + "transformations")?.Element(transformationsNamespace + "taxonomyHref");
        if (taxonomyHrefElement != null)
        {
            // The element's text is used as the path and goes through CreateUri, so it must be an
            // absolute path or URI.
            return Load((string)taxonomyHrefElement);
        }

        return null;
    }

    public Taxonomy Load(string path)
    {
        Uri uri = CreateUri(path);

        return Load(uri);
    }

    /// <summary>
    /// Registers the URI as an entry schema and runs the whole pipeline. Any other schemas or
    /// linkbases must be added before this call to take part.
    /// </summary>
    public Taxonomy Load(Uri uri)
    {
        if (uri == null)
            throw new ArgumentNullException(nameof(uri));

        // Uri's inequality operator compares values, so two separately built Uri objects for the
        // same address count as the same taxonomy.
        if (_startUri != null && _startUri != uri)
            throw new Exception("Cannot use a TaxonomyFactory to load multiple different taxonomies. Please create a new TaxonomyFactory first.");

        // A repeat load of the same URI skips Process and returns the taxonomy already built.
        if (_startUri == uri)
            return Taxonomy;

        // The start URI is recorded before processing, so the checks above apply from this point
        // on.
        _startUri = uri;
        AddSchema(uri);

        Process();

        return Taxonomy;
    }

    public void AddSchema(string basePath, string relativePath)
    {
        Uri schemaBaseUri = CreateUri(basePath);
        // The relative path is resolved against the base, replacing its last segment. A base
        // ending in /tax/entry.xsd with "types.xsd" resolves to /tax/types.xsd.
        Uri schemaUri = new(schemaBaseUri, relativePath);
        AddSchema(schemaUri);
    }

    public void AddSchema(string path)
    {
        Uri uri = CreateUri(path);
        AddSchema(uri);
    }

    public void AddSchema(Uri uri)
    {
        if (uri == null)
            throw new ArgumentNullException(nameof(uri));

        _schemaUris.Add(uri);
    }

    /// <summary>
    /// The base path goes through CreateUri, so it must be absolute. The role is checked later
    /// against the kinds of extended link found in the linkbase.
    /// </summary>
    public void AddLinkbase(string role, string basePath, string relativePath)
    {
        Uri baseUri = CreateUri(basePath);
        AddLinkbase(role, baseUri, relativePath);
    }

    public void AddLinkbase(string role, Uri baseUri, string relativePath)
    {
        if (baseUri == null)
            throw new ArgumentNullException(nameof(baseUri));

        // Href is resolved against the base URI in the same way as in AddSchema(basePath,
        // relativePath).
        var linkbaseRef = new LinkbaseRef
        {
            Role = role,
            Href = new Uri(baseUri, relativePath)
        };
        AddLinkbase(linkbaseRef);
    }

    /// <summary>
    /// Only records the URI. Null is rejected, and duplicates are kept.
    /// </summary>
    public void AddRole(Uri uri)
    {
        if (uri == null)
            throw new ArgumentNullException(nameof(uri));

        _roleUris.Add(uri);
    }

    public void AddArcrole(Uri uri)
    {
        if (uri == null)
            throw new ArgumentNullException(nameof(uri));

        _arcroleUris.Add(uri);
    }

    /// <summary>
    /// Delegates to XDocumentFactory, whose static state then affects how every later document load
    /// in this process resolves paths.
    /// </summary>
    public bool LoadFolderMappings(string path)
    {
        if (string.IsNullOrEmpty(path))
            throw new ArgumentNullException(nameof(path));

        return XDocumentFactory.LoadFolderMappings(path);
    }

    /// <summary>
    /// Replaces the process-wide WebRequest.DefaultWebProxy, not a setting of this factory. A null
    /// or empty URI gives a proxy with no address.
    /// </summary>
    public void SetDefaultWebProxy(string? uri, bool bypassOnLocal, bool useDefaultCredentials)
    {
        try
        {
            Uri? webProxyUri = null;

            if (!string.IsNullOrEmpty(uri))
                webProxyUri = new Uri(uri);

            // Assigning the property changes the default proxy for every later WebRequest in the
            // application domain.
            WebRequest.DefaultWebProxy = new WebProxy
            {
                UseDefaultCredentials = useDefaultCredentials,
                Address = webProxyUri,
                BypassProxyOnLocal = bypassOnLocal
            };
        }
        catch (UriFormatException ex)
        {
            Shared.Logging.MessageLogger.LogError(ex, string.Format(CultureInfo.CurrentCulture, "{0} - {1}: uri: {2}", MethodBase.GetCurrentMethod()?.DeclaringType, nameof(UriFormatException), uri));
            // A malformed proxy URI is logged, then surfaced as ArgumentOutOfRangeException rather
            // than UriFormatException.
            throw new ArgumentOutOfRangeException(nameof(uri));
        }
    }

    /// <summary>
    /// Stage order matters. ProcessSchemas needs the schema set from PreProcessSchemas,
    /// SetMinMaxOccurs needs the built elements, ProcessLinkbaseRefs needs the linkbaseRefs
    /// collected by ProcessSchemas, and hypercubes need the definitions loaded from linkbases.
    /// </summary>
    public void Process()
    {
        Stopwatch sw = Stopwatch.StartNew();

        try
        {
            PreProcessSchemas();
            ProcessSchemas();

            // Runs after Buildup so that RootElements and Children already reflect the element
            // tree.
            SetMinMaxOccurs();

            ProcessLinkbaseRefs();
            // Depends on DefinitionsList, which only ProcessLinkbaseDefinitionLinks fills.
            ProcessHypercubeDimensions();

            ValidateDefinitionLinks();

            // Walks the element tree breadth-first by appending children to the list while
            // indexing through it. Each child is cast to InstanceElement, so a child of another
            // type throws and the error is logged as fatal.
            List<InstanceElement> queue = new(Taxonomy.RootElements);
            for (int i = 0; i < queue.Count - 1; i++)
            {
                foreach (IElement? child in queue[i].Children)
                {
                    queue.Add((InstanceElement)child);
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure in any stage is logged and rethrown unchanged. The taxonomy keeps
            // whatever the earlier stages already added.
            Shared.Logging.MessageLogger.LogError(ex, string.Format(CultureInfo.CurrentCulture, "{0} - Fatal error while loading the taxonomy.", MethodBase.GetCurrentMethod()?.DeclaringType));
            throw;
        }
        finally
        {
            sw.Stop();
            // Runs in finally, so the elapsed time is logged for both successful and failed loads.
            Shared.Logging.MessageLogger.LogInformation(string.Format(CultureInfo.CurrentCulture, "{0} - Loading taxonomy took {1}", MethodBase.GetCurrentMethod()?.DeclaringType, sw.Elapsed));
        }
    }

    /// <summary>
    /// Builds one hypercube per definition, ordered by description. It then keeps only hypercubes
    /// that contain an element whose substitution group is xbrlt:hypercubeItem.
    /// </summary>
    private void ProcessHypercubeDimensions()
    {
        Taxonomy taxonomy = Taxonomy;

        // Sorting makes HypercubesList ordered by definition description regardless of the order
        // in which linkbases were read.
        foreach (Definition definition in taxonomy.DefinitionsList.OrderBy(d => d.Description))
        {
            Hypercube hypercube = new(taxonomy, definition.Description!, definition.Role!);
            HypercubeFactory hypercubeFactory = new(Taxonomy, hypercube, definition);
            hypercubeFactory.ProcessHypercubeDimensions();
            taxonomy.HypercubesList.Add(hypercube);
        }

        string xbrltNamespace = Namespaces.Xbrlt.ToString()!;

        // Iterates a copy, because hypercubes are removed from the live list inside the loop.
        foreach (Hypercube hypercube in taxonomy.HypercubesList.ToList())
        {
            // Compares the substitution group's namespace string and local name, so the test is
            // true as soon as one hypercube element is declared as a hypercubeItem.
            bool hasHypercubeItem = hypercube.HypercubeElements
                .Select(he => new { he, sg = he.SchemaSetting.XmlSchemaElement.SubstitutionGroup })
                .Where(a => a.sg.Namespace == xbrltNamespace && a.sg.Name == "hypercubeItem")
                .Select(a => a.he).Any();

            if (!hasHypercubeItem)
            {
                taxonomy.HypercubesList.Remove(hypercube);
            }
        }
    }

    /// <summary>
    /// Internal entry used both by the public AddLinkbase overloads and by ProcessSchemas. It does
    /// not check for duplicates or null.
    /// </summary>
    internal void AddLinkbase(LinkbaseRef uri)
    {
        _linkbaseUris.Add(uri);
    }

    /// <summary>
    /// Accepts absolute URIs and rooted file paths. A relative path such as "entry.xsd" fails the
    /// first Uri constructor and is reported as ArgumentOutOfRangeException.
    /// </summary>
    private static Uri CreateUri(string? path)
    {
        if (string.IsNullOrEmpty(path))
            throw new ArgumentNullException(nameof(path));

        try
        {
            Uri uri = new(path);

            if (!path.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                !path.StartsWith("https://", StringComparison.OrdinalIgnoreCase) &&
                !path.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                uri = new Uri("file://" + path);

            return uri;
        }
        catch (UriFormatException ex)
        {
            Shared.Logging.MessageLogger.LogError(ex, string.Format(CultureInfo.CurrentCulture, "{0} - {1}", MethodBase.GetCurrentMethod()?.DeclaringType, nameof(UriFormatException)));
            throw new ArgumentOutOfRangeException(nameof(path));
        }
    }

    /// <summary>
    /// Fills the two output lists passed in by the caller. It collects every declared arcroleURI
    /// and every usedOn element name allowed by the referenced arcroleType definitions.
    /// </summary>
    private static void ProcessLinkbaseArcroleRefs(Uri uri, List<XElement> arcroleRefs, List<string> arcroleURIs, List<XName> possibleRoles)
    {
        if (uri == null)
            throw new ArgumentNullException(nameof(uri));
        if (arcroleRefs == null)
            throw new ArgumentNullException(nameof(arcroleRefs));
        if (arcroleURIs == null)
            throw new ArgumentNullException(nameof(arcroleURIs));
        if (possibleRoles == null)
            throw new ArgumentNullException(nameof(possibleRoles));

        XNamespace link = Namespaces.Linkbase;

        foreach (var arcroleRef in arcroleRefs)
        {
            // A missing arcroleURI attribute adds null, which then only matches arcs that also
            // lack an arcrole.
            string? arcroleURI = (string?)arcroleRef.Attribute("arcroleURI");
            arcroleURIs.Add(arcroleURI);

            // The href is resolved relative to the linkbase URI, so the fragment identifies the
            // arcroleType's id in the target document.
            Uri newuri = Link.Parse(arcroleRef, uri);

            string? id = newuri.GetComponents(UriComponents.Fragment, UriFormat.SafeUnescaped);

            // Single throws unless exactly one arcroleType has both the fragment id and the same
            // arcroleURI, so a missing or duplicated definition aborts the load.
            XElement arcroleType = XDocumentFactory.GetXDocument(newuri, true).Descendants(link + "arcroleType")
                .Where(e => (string?)e.Attribute("id") == id && (string?)e.Attribute("arcroleURI") == arcroleURI).Single();

            /* Store all possible usedOn roles that the specified arcrole can be used with. */
            foreach (XElement usedOn in arcroleType.Elements(link + "usedOn").ToList())
            {
                // Each usedOn value becomes an XName such as link:presentationArc. The per-type
                // checks later test membership against these names.
                XName role = Link.ToXName(usedOn);
                possibleRoles.Add(role);
            }
        }
    }

    /// <summary>
    /// Returns each distinct xlink:role once, including null when an extended link has no role.
    /// Each entry drives one Presentation, Calculation or Definition.
    /// </summary>
    private static List<string?> GetRoles(List<XElement> elements)
    {
        if (elements == null)
            throw new ArgumentNullException(nameof(elements));

        return elements.Select(link => (string?)link.Attribute(Namespaces.Xlink + "role")).Distinct().ToList();
    }

    /// <summary>
    /// Repeats until a full pass adds no schema. Each pass rebuilds the schema set from both URI
    /// lists, so schemas found in one pass are compiled and scanned in the next.
    /// </summary>
    private void PreProcessSchemas()
    {
        /* Pre processes the schemas in order to make sure that all referenced schemas are included. */
        bool newSchemaUris;
        do
        {
            newSchemaUris = false;
            // Built from the entry and discovered lists together, so compiled includes and imports
            // appear in Schemas() along with the registered URIs.
            XmlSchemaSet xmlSchemaSet = _schemaFactory.GetXmlSchemaSet(_schemaUris, _additionalSchemaUris);

            foreach (XmlSchema? xmlSchema in xmlSchemaSet.Schemas())
            {
                // Reads the schema source as XML again, because linkbaseRefs live in appinfo,
                // which the compiled schema object does not expose as elements.
                XDocument document = XDocumentFactory.GetXDocument(xmlSchema.SourceUri, true);
                XNamespace link = Namespaces.Linkbase;
                XNamespace xsNamespace = Namespaces.Schema;
                foreach (var linkbaseRefElement in document.Descendants(xsNamespace + "appinfo").SelectMany(appinfo => appinfo.Descendants(link + "linkbaseRef"), (appinfo, linkbase) => linkbase).ToList())
                {
                    // Resolved against the schema's own source URI, so relative hrefs work from
                    // schemas in other folders.
                    Uri uri = Link.Parse(linkbaseRefElement, xmlSchema.SourceUri);

                    var xdoc = XDocumentFactory.GetXDocument(uri, true);
                    var locs = xdoc.Descendants(link + "loc").ToList();

                    // A linkbaseRef may point straight at a schema. In that case the schema itself
                    // is added rather than its loc targets.
                    if (xdoc.Root.Name == Namespaces.Schema + "schema")
                    {
                        // HttpRequestUrl drops the fragment, so "types.xsd#item" and
                        // "types.xsd#other" both reduce to the same types.xsd URI and are added
                        // once.
                        Uri newuri = new(uri.GetComponents(UriComponents.HttpRequestUrl, UriFormat.SafeUnescaped));

                        if (!_schemaUris.Contains(newuri) && !_additionalSchemaUris.Contains(newuri))
                        {
                            _additionalSchemaUris.Add(newuri);
                            newSchemaUris = true;
                        }
                    }
                    else
                    {
                        foreach (XElement loc in locs)
                        {
                            // Each loc href is resolved against the linkbase URI and stripped of
                            // its fragment before the duplicate check.
                            Uri newuri = new(Link.Parse(loc, uri).GetComponents(UriComponents.HttpRequestUrl, UriFormat.SafeUnescaped));

                            // Only .xsd targets count, so locs pointing at other linkbases or
                            // non-schema resources never enter the schema set.
                            if (!_schemaUris.Contains(newuri) && !_additionalSchemaUris.Contains(newuri) &&
                                newuri.AbsoluteUri.EndsWith(".xsd", StringComparison.OrdinalIgnoreCase))
                            {
                                _additionalSchemaUris.Add(newuri);
                                newSchemaUris = true;
                            }
                        }
                    }
                }
            }

            // Overwritten on every pass, so after the loop the taxonomy holds the set from the
            // final pass, which includes every discovered schema.
            Taxonomy.XmlSchemaSet = xmlSchemaSet;
        }
        /* Keep loading schemas until no new ones are encountered */ while (newSchemaUris);
    }

    /// <summary>
    /// Turns every global element in the compiled schema set into a taxonomy element. It then
    /// builds the element relationships and queues the linkbaseRefs of every schema in the set.
    /// </summary>
    private void ProcessSchemas()
    {
        var taxonomy = Taxonomy;
        var schemaSet = taxonomy.XmlSchemaSet;

        // Only the explicitly registered schemas are recorded as SchemaRef. Schemas discovered
        // during pre-processing are not listed there.
        foreach (Uri uri in _schemaUris)
        {
            taxonomy.SchemaRef.Add(uri.ToString());
        }

        /* Extract the element definitions of the taxonomy. */
        foreach (DictionaryEntry schemaElement in schemaSet.GlobalElements)
        {
            // GlobalElements also covers elements from discovered schemas, because the set was
            // built from both URI lists.
            ProcessXmlSchemaElement(taxonomy, (XmlQualifiedName)schemaElement.Key, (XmlSchemaElement)schemaElement.Value!);
        }

        /* Build up so we get Element's depth etc. correctly */
        foreach (var element in taxonomy.ElementsList)
        {
            ElementFactory.Buildup(element);
        }

        /* Extract the link bases ... */
        foreach (XmlSchema xmlSchema in schemaSet.Schemas())
        {
            // Iterates the final schema set, so linkbaseRefs in discovered schemas are queued too.
            // A linkbase referenced from several schemas is queued once per reference.
            XDocument document = XDocumentFactory.GetXDocument(xmlSchema.SourceUri, true);
            XNamespace link = Namespaces.Linkbase;
            XNamespace xsNamespace = Namespaces.Schema;
            foreach (var linkbaseRefElement in document.Descendants(xsNamespace + "appinfo").SelectMany(appinfo => appinfo.Descendants(link + "linkbaseRef"), (appinfo, linkbase) => linkbase).ToList())
            {
                // Unlike pre-processing, the role attribute is kept here so that each linkbase can
                // be checked against the kinds of extended link it contains.
                LinkbaseRef item = LinkbaseRef.Parse(linkbaseRefElement, xmlSchema.SourceUri);
                AddLinkbase(item);
            }
        }
    }

    /// <summary>
    /// For each queued linkbase, this reads its arcroleRefs and then hands each kind of extended
    /// link to its own loader. When all are done it merges presentation trees that were split
    /// across linkbases.
    /// </summary>
    private void ProcessLinkbaseRefs()
    {
        foreach (LinkbaseRef item in _linkbaseUris)
        {
            Uri uri = item.Href;
            // Every linkbase document is loaded whole, and its extended links are split by element
            // name. One file may hold several kinds, each of which must pass its own role check.
            XDocument document = XDocumentFactory.GetXDocument(uri, true);
            XNamespace link = Namespaces.Linkbase;

            /* Get all the different extended links. */
            List<XElement> calculationLinks = document.Descendants(link + "calculationLink").ToList();
            List<XElement> presentationLinks = document.Descendants(link + "presentationLink").ToList();
            List<XElement> labelLinks = document.Descendants(link + "labelLink").ToList();
            List<XElement> referenceLinks = document.Descendants(link + "referenceLink").ToList();
            List<XElement> definitionLinks = document.Descendants(link + "definitionLink").ToList();

            /* Also make sure that all roles are present as arc's used on */
            List<XElement> arcroleRefs = document.Descendants(link + "arcroleRef").ToList();
            // Both lists are rebuilt per linkbase, so arcrole declarations in one file never allow
            // arcs in another.
            List<string?> arcroleURIs = [];
            List<XName> possibleRoles = [];
            // When a linkbase has no arcroleRef, both lists stay empty, and the arcrole and usedOn
            // checks in the loaders are skipped.
            ProcessLinkbaseArcroleRefs(uri, arcroleRefs, arcroleURIs, possibleRoles);

            /* Presentation linkbases */
            ProcessLinkbasePresentationLinks(item, uri, presentationLinks, arcroleURIs, possibleRoles);

            /* Calculation linkbases */
            ProcessLinkbaseCalculationLinks(item, uri, calculationLinks, possibleRoles);

            /* Label linkbases */
            ProcessLinkbaseLabelLinks(item, uri, labelLinks, possibleRoles);

            /* Definition linkbases */
            ProcessLinkbaseDefinitionLinks(item, uri, definitionLinks, possibleRoles);

            /* Reference linkbases */
            ProcessLinkbaseReferenceLinks(item, uri, referenceLinks, possibleRoles);
        }

        // Runs once after all linkbases, because a root in one linkbase may continue a tree that
        // another linkbase started.
        MergePresentations();
    }

    /// <summary>
    /// For each root presentation element, this looks for another element with the same role URI
    /// and Id anywhere in the taxonomy. If one exists, the root's subtree moves under it and the
    /// root is dropped. Presentations left without roots are then removed.
    /// </summary>
    private void MergePresentations()
    {
        using var presentationElements = Taxonomy.PresentationsList.SelectMany(p => p.RootElements, (p, e) => e).GetEnumerator();
        while (presentationElements.MoveNext())
        {
            PresentationElement element = presentationElements.Current;

            // ReferenceEquals excludes the root itself, so a match must be a different node,
            // typically a non-root occurrence of the same concept in another linkbase.
            PresentationElement? presentationElement = Taxonomy.PresentationsList
                .SelectMany(p => p.PresentationElements, (p, e) => new { p, e })
                .Where(a => a.e.Presentation.RoleURI == element.Presentation.RoleURI && a.e.Id == element.Id && !ReferenceEquals(a.e, element))
                .Select(a => a.e)
                .FirstOrDefault();

            if (presentationElement != null)
            {
                // Copies the root's descendants into the matching element's presentation before
                // reparenting, so they belong to the presentation they are being attached to.
                AddChildPresentationElements(presentationElement.Presentation, element);

                // Only direct children are reparented. Deeper descendants keep their parents,
                // which move along with them.
                foreach (IElement e in element.Children)
                {
                    ((PresentationElement)e).Parent = presentationElement;
                }

                // Removing the root from its own presentation can leave that presentation empty,
                // which the loop below handles.
                element.Presentation.PresentationElements.Remove(element);
            }
        }

        foreach (Presentation presentation in Taxonomy.Presentations)
        {
            if (presentation.RootElements.Length == 0)
            {
                Taxonomy.PresentationsList.Remove(presentation);
            }
        }
    }

    /// <summary>
    /// Depth-first and post-order, so grandchildren are added before their parent. Each added child
    /// is re-owned by the target presentation.
    /// </summary>
    private void AddChildPresentationElements(Presentation presentation, PresentationElement element)
    {
        foreach (PresentationElement child in element.Children.Cast<PresentationElement>())
        {
            AddChildPresentationElements(presentation, child);

            // A child is skipped when the target already holds an element with the same Id that
            // has children, which avoids duplicating a populated subtree. Leaf duplicates are
            // still added.
            bool add = !presentation.PresentationElements.Where(e => e.Id == child.Id && e.Children.Length != 0).Any();

            if (add)
            {
                presentation.PresentationElements.Add(child);
                child.Presentation = presentation;
            }
        }
    }

    /// <summary>
    /// Checks that the linkbase may contain presentation links. It then builds one Presentation per
    /// distinct role found in them, each tagged with the linkbase URI.
    /// </summary>
    private void ProcessLinkbasePresentationLinks(LinkbaseRef item, Uri uri, List<XElement> presentationLinks, List<string> arcroleURIs, List<XName> possibleRoles)
    {
        if (item == null)
            throw new ArgumentNullException(nameof(item));
        if (uri == null)
            throw new ArgumentNullException(nameof(uri));
        if (presentationLinks == null)
            throw new ArgumentNullException(nameof(presentationLinks));
        if (arcroleURIs == null)
            throw new ArgumentNullException(nameof(arcroleURIs));
        if (possibleRoles == null)
            throw new ArgumentNullException(nameof(possibleRoles));

        XNamespace link = Namespaces.Linkbase;
        Taxonomy taxonomy = Taxonomy;

        if (presentationLinks.Count > 0)
        {
            // A null role on the linkbaseRef means unrestricted. Any other role must be the
            // presentation role.
            if (item.Role != null && item.Role != LinkbaseRef.Presentation)
                throw new InvalidLinkbaseRefException();

            // The check applies only when some arcroleRef declared usedOn elements, and then
            // presentationArc must be one of them.
            if ((possibleRoles.Count > 0) && (!possibleRoles.Contains(link + "presentationArc")))
                throw new InvalidLinkbaseRefException();

            // When arcroles are declared, every presentationArc's arcrole must be among them. A
            // single undeclared arcrole rejects the whole linkbase.
            if (arcroleURIs.Count > 0)
            {
                foreach (XElement arc in presentationLinks.Descendants(link + "presentationArc").ToList())
                {
                    string? arcrole = (string?)arc.Attribute(Namespaces.Xlink + "arcrole");
                    if (!arcroleURIs.Contains(arcrole))
                        throw new InvalidLinkbaseRefException();
                }
            }

            foreach (string? role in GetRoles(presentationLinks))
            {
                // The Presentation is created per role, but the factory reloads the document from
                // the URI and filters by role itself.
                var taxonomyPresentation = new Presentation(taxonomy, uri.ToString());
                var factory = new PresentationFactory(taxonomyPresentation, uri, role);
                factory.ProcessPresentationLinkbaseRef();
                taxonomy.PresentationsList.Add(taxonomyPresentation);
            }
        }
    }

    /// <summary>
    /// Same checks as for presentations, except that calculation arcroles are not compared with the
    /// declared arcroleURIs.
    /// </summary>
    private void ProcessLinkbaseCalculationLinks(LinkbaseRef item, Uri uri, List<XElement> calculationLinks, List<XName> possibleRoles)
    {
        if (item == null)
            throw new ArgumentNullException(nameof(item));
        if (uri == null)
            throw new ArgumentNullException(nameof(uri));
        if (calculationLinks == null)
            throw new ArgumentNullException(nameof(calculationLinks));
        if (possibleRoles == null)
            throw new ArgumentNullException(nameof(possibleRoles));

        XNamespace link = Namespaces.Linkbase;
        Taxonomy taxonomy = Taxonomy;

        if (calculationLinks.Count > 0)
        {
            if (item.Role != null && item.Role != LinkbaseRef.Calculation)
                throw new InvalidLinkbaseRefException();

            if ((possibleRoles.Count > 0) && (!possibleRoles.Contains(link + "calculationArc")))
                throw new InvalidLinkbaseRefException();

            /* Calculation linkbases */
            foreach (string? role in GetRoles(calculationLinks))
            {
                var taxonomyCalculation = new Calculation(taxonomy, uri.ToString());
                var factory = new CalculationFactory(taxonomyCalculation, uri, role);

                factory.ProcessCalculationLinkbaseRef();
                taxonomy.CalculationsList.Add(taxonomyCalculation);
            }
        }
    }

    /// <summary>
    /// Unlike the presentation and calculation loaders, this one has no null checks. It loads all
    /// label links of the file in one call rather than per role.
    /// </summary>
    private void ProcessLinkbaseLabelLinks(LinkbaseRef item, Uri uri, List<XElement> labelLinks, List<XName> possibleRoles)
    {
        XNamespace link = Namespaces.Linkbase;
        Taxonomy taxonomy = Taxonomy;

        if (labelLinks.Count > 0)
        {
            if (item.Role != null && item.Role != LinkbaseRef.Label)
                throw new InvalidLinkbaseRefException();

            if ((possibleRoles.Count > 0) && (!possibleRoles.Contains(link + "labelArc")))
                throw new InvalidLinkbaseRefException();
            // Labels are attached to the taxonomy directly, so no per-role container is created
            // for them.
            Linkbase.LabelLink.LoadLabelLinks(taxonomy, uri, labelLinks);
        }
    }

    /// <summary>
    /// Each distinct role gives one Definition. These later feed ProcessHypercubeDimensions and
    /// ValidateDefinitionLinks.
    /// </summary>
    private void ProcessLinkbaseDefinitionLinks(LinkbaseRef item, Uri uri, List<XElement> definitionLinks, List<XName> possibleRoles)
    {
        XNamespace link = Namespaces.Linkbase;
        Taxonomy taxonomy = Taxonomy;

        if (definitionLinks.Count > 0)
        {
            if (item.Role != null && item.Role != LinkbaseRef.Definition)
                throw new InvalidLinkbaseRefException();

            if ((possibleRoles.Count > 0) && (!possibleRoles.Contains(link + "definitionArc")))
                throw new InvalidLinkbaseRefException();

            foreach (string? role in GetRoles(definitionLinks))
            {
                var taxonomyDefinition = new Definition(taxonomy, uri.ToString());
                var factory = new DefinitionFactory(taxonomyDefinition, uri, role);
                factory.ProcessDefinitionLinkbaseRef();
                taxonomy.DefinitionsList.Add(taxonomyDefinition);
            }
        }
    }

    /// <summary>
    /// Follows the same role and usedOn checks as labels. All reference links of the file are
    /// loaded in one call.
    /// </summary>
    private void ProcessLinkbaseReferenceLinks(LinkbaseRef item, Uri uri, List<XElement> referenceLinks, List<XName> possibleRoles)
    {
        XNamespace link = Namespaces.Linkbase;
        Taxonomy taxonomy = Taxonomy;

        if (referenceLinks.Count > 0)
        {
            if (item.Role != null && item.Role != LinkbaseRef.Reference)
                throw new InvalidLinkbaseRefException();

            if ((possibleRoles.Count > 0) && (!possibleRoles.Contains(link + "referenceArc")))
                throw new InvalidLinkbaseRefException();
            Linkbase.ReferenceLink.Load(taxonomy, uri, referenceLinks);
        }
    }

    /// <summary>
    /// ElementFactory.Load may return null, in which case the schema element is left out of the
    /// taxonomy.
    /// </summary>
    private void ProcessXmlSchemaElement(Taxonomy taxonomy, XmlQualifiedName qname, XmlSchemaElement schemaElement)
    {
        var element = ElementFactory.Load(taxonomy, qname, schemaElement);
        if (element != null)
        {
            taxonomy.ElementsList.Add(element);
            // The dictionary is keyed by XName with an indexer, so a second element with the same
            // name replaces the first in ElementsDict but stays in ElementsList.
            taxonomy.ElementsDict[element.XName] = element;
        }
    }

    /// <summary>
    /// Starts the occurrence-bound pass at every root element with depth 0.
    /// </summary>
    private void SetMinMaxOccurs()
    {
        var rootElements = Taxonomy.RootElements;
        foreach (var item in rootElements)
        {
            SetMinMaxOccurs(item, 0);
        }
    }

    /* recursive function */
    private void SetMinMaxOccurs(InstanceElement parent, int level)
    {
        // Stops descending below 100 levels, which bounds the recursion when the element graph is
        // very deep or cyclic. Deeper elements keep their current bounds.
        if (level > 100)
            return;

        var children = parent.Children;

        foreach (var child in children)
        {
            // Children are handled before the parent, so the whole subtree is done before the
            // parent's own content model is read.
            SetMinMaxOccurs((InstanceElement)child, level + 1);
        }

        // The parent's global declaration is looked up by QName. Elements without one, or with a
        // simple type, keep their bounds.
        if (Taxonomy.XmlSchemaSet.GlobalElements[parent.QName] is XmlSchemaElement schemaElement)
        {
            if (schemaElement.SchemaType is XmlSchemaComplexType schemaComplexType)
            {
                // The particle group (sequence, choice or all) is taken directly from the type.
                // Failing that, it comes from a complexContent restriction and then from an
                // extension.
                XmlSchemaGroupBase? schemaGroupBase = schemaComplexType.Particle as XmlSchemaGroupBase;
                if (schemaGroupBase == null)
                {
                    XmlSchemaComplexContent? schemaComplexContent = schemaComplexType.ContentModel as XmlSchemaComplexContent;
                    if (schemaComplexContent != null)
                    {
                        XmlSchemaComplexContentRestriction? schemaComplexContentRestriction = schemaComplexContent.Content as XmlSchemaComplexContentRestriction;
                        if (schemaComplexContentRestriction != null)
                        {
                            schemaGroupBase = schemaComplexContentRestriction.Particle as XmlSchemaGroupBase;
                        }

                        if (schemaGroupBase == null)
                        {
                            XmlSchemaComplexContentExtension? schemaComplexContentExtension = schemaComplexContent.Content as XmlSchemaComplexContentExtension;
                            if (schemaComplexContentExtension != null)
                            {
                                schemaGroupBase = schemaComplexContentExtension.Particle as XmlSchemaGroupBase;
                            }
                        }
                    }
                }

                if (schemaGroupBase != null)
                {
                    // OfType skips nested groups and wildcards, so only element references
                    // directly inside the group set bounds.
                    foreach (XmlSchemaElement? innerSchemaElement in schemaGroupBase.Items.OfType<XmlSchemaElement>())
                    {
                        XmlQualifiedName refName = innerSchemaElement.RefName;
                        // Single throws unless exactly one child has the referenced QName, so the
                        // content model and the built children must match one to one.
                        InstanceElement instanceElement = (InstanceElement)children.Single(el => el.QName == refName);

                        instanceElement.MinOccurs = innerSchemaElement.MinOccurs;
                        instanceElement.MaxOccurs = innerSchemaElement.MaxOccurs;

                        // The strings are copied only when the schema wrote the attribute, so a
                        // default keeps whatever string the instance element already had.
                        if (innerSchemaElement.MinOccursString != null)
                            instanceElement.MinOccursString = innerSchemaElement.MinOccursString;
                        if (innerSchemaElement.MaxOccursString != null)
                            instanceElement.MaxOccursString = innerSchemaElement.MaxOccursString;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Calls GetEssenceAlias on every definition. Its return value is not kept, so only what the
    /// call does or throws matters here.
    /// </summary>
    private void ValidateDefinitionLinks()
    {
        foreach (Definition definition in Taxonomy.DefinitionsList)
        {
            definition.GetEssenceAlias();
        }
    }
}
