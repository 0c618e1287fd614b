using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Xbrl.Data.Xlink;
using DraneTia.Xbrl.Data.Xml;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;

namespace DraneTia.Xbrl.Data.Linkbase
{
    /// <summary>
    /// Represents a reference link element
    /// </summary>
    [DebuggerDisplay("{Uri}")]
    internal sealed class ReferenceLink
    {
        /// <summary>
        /// Prevents a default instance of the <see cref="ReferenceLink"/> class from being created.
        /// </summary>
        private ReferenceLink() { }
        /// <summary>
        /// Gets the taxonomy.
        /// </summary>
        /// <value>
        /// The taxonomy.
        /// </value>
        public Taxonomy Taxonomy { get; private set; }
        /// <summary>
        /// Gets the URI.
        /// </summary>
        /// <value>
        /// The URI.
        /// </value>
        public Uri Uri { get; private set; }
        /// <summary>
        /// Gets or sets the reference arcs.
        /// </summary>
        /// <value>
        /// The reference arcs.
        /// </value>
        private IList<Arc> ReferenceArcs { get; set; }
        /// <summary>
        /// Gets or sets the reference.
        /// </summary>
        /// <value>
        /// The reference.
        /// </value>
        private IList<Reference> References { get; set; }
        /// <summary>
        /// Gets or sets the locators.
        /// </summary>
        /// <value>
        /// The locators.
        /// </value>
        private IDictionary<string, string> Locators { get; set; }

        /// <summary>
        /// Adds one ReferenceLink per element, resolved against uri. A URI the taxonomy already
        /// holds is skipped, so each reference linkbase is read once.
        /// </summary>
        internal static void Load(Taxonomy taxonomy, Uri uri, List<XElement> referenceLinks)
        {
            foreach (var elem in referenceLinks)
            {
                var referenceUri = Link.Parse(elem, uri);
                // Uri == compares by value, not by reference.
                if (taxonomy.ReferenceLinks.Count(re => re.Uri == referenceUri) == 0)
                {
                    var referenceLink = new ReferenceLink();
                    referenceLink.Taxonomy = taxonomy;
                    referenceLink.Uri = referenceUri;
                    referenceLink.ProcessReferenceLinkbaseRef();
                    taxonomy.ReferenceLinks.Add(referenceLink);
                }
            }
        }
        internal static IList<Arc> LoadArcs(XDocument xdoc)
        {
            var arcs = new List<Arc>();
            var link = Namespaces.Linkbase;
            foreach (var node in xdoc.Descendants(link + "referenceArc").ToList())
            {
                arcs.Add(Arc.Parse<Arc>(node));
            }
            return arcs;
        }
        /// <summary>
        /// Recursive walk. It reads reference linkbaseRefs from the schema at uri, then follows
        /// every xs:import. visited records the schemas already seen, so import cycles and shared
        /// imports are read once; callers normally leave it null.
        /// </summary>
        internal static void Load(Taxonomy taxonomy, Uri uri, HashSet<Uri> visited = null)
        {
            visited ??= new HashSet<Uri>();
            // HashSet.Add returns false for a URI already seen.
            if (!visited.Add(uri))
            {
                return;
            }

            var xlink = Namespaces.Xlink;
            var doc = XDocumentFactory.GetXDocument(uri, true);

            // Keeps linkbaseRefs whose xlink:role equals LinkbaseRef.Reference. A missing role
            // casts to null and is dropped.
            var list = doc.Descendants(Namespaces.Linkbase + "linkbaseRef")
                .Select(elem => new
                {
                    elem,
                    role = elem.Attribute(xlink + "role"),
                })
                .Where(a => (string)a.role == LinkbaseRef.Reference)
                .Select(a => a.elem)
                .ToList();

            foreach (var elem in list)
            {
                var referenceUri = Link.Parse(elem, uri);
                // The check covers links from every schema in the taxonomy, not just this one.
                if (taxonomy.ReferenceLinks.Count(re => re.Uri == referenceUri) == 0)
                {
                    var referenceLink = new ReferenceLink();
                    referenceLink.Taxonomy = taxonomy;
                    referenceLink.Uri = referenceUri;
                    referenceLink.ProcessReferenceLinkbaseRef();
                    taxonomy.ReferenceLinks.Add(referenceLink);
                }                
            }

            var schema = Namespaces.Schema;
            var imports = doc.Descendants(schema + "import").ToList();
            foreach (var elem in imports)
            {
                var schemaLocation = (string)elem.Attribute("schemaLocation");
                // Imports without schemaLocation are skipped. Relative locations resolve against
                // the importing schema's URI.
                if (schemaLocation != null)
                {
                    Load(taxonomy, new Uri(uri, schemaLocation), visited);
                }
            }            
        }
        /// <summary>
        /// Returns the details of references reached from the locator whose resolved href equals
        /// uri. References are joined to arcs by label == arc.To, and only arcs from that locator's
        /// label are kept. Returns an empty list when no locator points at uri.
        /// </summary>
        internal IList<ReferenceDetails> GetReferences(Uri uri)
        {
            var label = string.Empty;
            var list = new List<ReferenceDetails>();

            if (this.Locators.TryGetValue(uri.ToString(), out label))
            {
                var items = this.References.Join(this.ReferenceArcs,
                    re => re.XlinkLabel,
                    arc => arc.To,
                    (re, arc) => new { re, arc })
                    .Where(a => a.arc.From == label)
                    .Select(a => a.re)
                    .ToList();
                foreach (var item in items)
                {
                    var reference = new ReferenceDetails(item.Details);
                    list.Add(reference);
                }
            }

            return list;
        }
        /// <summary>
        /// Maps each locator's resolved URI string to its xlink:label; a later loc with the same
        /// URI overwrites an earlier one. A loc without xlink:label throws NullReferenceException.
        /// </summary>
        private static IDictionary<string, string> LoadLocators(XDocument xdoc, Uri uri)
        {
            var dictionary = new Dictionary<string, string>();
            var xlink = Namespaces.Xlink;
            var link = Namespaces.Linkbase;
            var list = xdoc.Descendants(link + "loc").ToList();
            foreach (var node in list)
            {
                var label = node.Attribute(xlink + "label").Value;
                var locUri = Link.Parse(node, uri);
                dictionary[locUri.ToString()] = label;
            }
            return dictionary;
        }
        /// <summary>
        /// Reads the linkbase once and keeps its arcs, resources and locators for GetReferences.
        /// </summary>
        private void ProcessReferenceLinkbaseRef()
        {
            var doc = XDocumentFactory.GetXDocument(Uri, true);
            this.ReferenceArcs = LoadArcs(doc);
            this.References = Reference.Load(doc);
            this.Locators = LoadLocators(doc, Uri);
        }
        /// <summary>
        /// Represents a reference resource element.
        /// </summary>
        private class Reference
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Reference"/> class.
            /// </summary>
            public Reference()
            {
                this.Details = new List<ReferenceResource>();
            }
            /// <summary>
            /// Gets the xlink label.
            /// </summary>
            /// <value>
            /// The xlink label.
            /// </value>
            public string XlinkLabel { get; private set; }
            /// <summary>
            /// Gets the details.
            /// </summary>
            /// <value>
            /// The details.
            /// </value>
            internal IList<ReferenceResource> Details { get; private set; }
            /// <summary>
            /// Loads the specified document.
            /// </summary>
            /// <param name="xdoc">The document.</param>
            /// <returns></returns>
            public static IList<Reference> Load(XDocument xdoc)
            {
                var references = new List<Reference>();
                var xlink = Namespaces.Xlink;
                var link = Namespaces.Linkbase;

                var list = xdoc.Descendants(link + "reference").ToList();
                foreach (var node in list)
                {
                    var reference = new Reference();
                    // The cast yields null when the label attribute is absent.
                    reference.XlinkLabel = (string)node.Attribute(xlink + "label");
                    references.Add(reference);
                    // Each child element becomes a name/value pair, in document order;
                    // XElement.Value concatenates all descendant text.
                    foreach (var subnode in node.Elements())
                        reference.Details.Add(new ReferenceResource(subnode));
                }
                
                return references;
            }
        }
    }
    /// <summary>
    /// Represents a element as a Key value pair.
    /// </summary>
    public class ReferenceResource
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceResource"/> class.
        /// </summary>
        /// <param name="element">The element.</param>
        public ReferenceResource(XElement element) : this(element.Name, element.Value) { }
        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceResource"/> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public ReferenceResource(XName key, string value)
        {
            Key = key;
            Value = value;
        }
        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        public XName Key { get; private set; }
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value { get; private set; }
    }
}
