/*
 * Builds a definition tree from one definition linkbase document, using the same breadth-first
 * walk as the calculation loader but with no weight or data-type validation.
 * ProcessDefinitionLinkbaseRef takes the description only from the roleRef matching
 * Definition.Role. It grows the element list from the roots found by FindRootLabels, with
 * CheckForRecursion guarding each new child. Finally it attaches a label-to-href map from
 * LoadLocators and adds the elements to Definition.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Xbrl.Data.Xlink;
using DraneTia.Xbrl.Data.Xml;
using DraneTia.Xbrl.Properties;

namespace DraneTia.Xbrl.Data
{
    internal class DefinitionFactory : LinkbaseFactory
    {
        public Definition Definition { get; private set; }

        public DefinitionFactory(Definition definition, Uri uri, string role)
            : base(definition, uri, "definitionLink", role)
        {
            Definition = definition;

            // Role is stored here because ProcessDefinitionLinkbaseRef later picks the roleRef by
            // comparing against it.
            Definition.Role = role;
        }

        internal void ProcessDefinitionLinkbaseRef()
        {
            var xdoc = XDocumentFactory.GetXDocument(Uri, true);

            var link = Namespaces.Linkbase;

            // Only the first roleRef whose RoleURI equals Role exactly is used; when none matches,
            // the existing description stays.
            var roleRef = xdoc.Descendants(link + "roleRef").Select(el => RoleRef.Parse(el, Uri)).FirstOrDefault(lb => lb.RoleURI == Definition.Role);

            if (roleRef != null)
            {
                var description = LoadDescription(roleRef);

                Definition.Description = description ?? Definition.Description;
            }

            var definitionArcNodes = GetArcs<DefinitionArc>(xdoc, "definition");

            var definitionElements = FindRootLabels(definitionArcNodes);

            // Count is re-read each pass so that children appended below are visited as parents in
            // turn.
            for(var x=0; x<definitionElements.Count; x++)
            {
                var parentElement = definitionElements[x];

                foreach (var definitionArc in definitionArcNodes.Where(ca => ca.FromElement == parentElement.Element))
                {
                    var childElement = new DefinitionElement(Definition, definitionArc, parentElement);

                    CheckForRecursion(parentElement, definitionArc);

                    definitionElements.Add(childElement);
                }
            }

            // LoadLocators fetches the document from Uri again instead of reusing xdoc.
            Definition.Locators = LoadLocators(Uri);

            Definition.AddRange(definitionElements);
        }

        /// <summary>
        /// Maps each loc's xlink:label to its parsed href, URL-decoded as a string. A repeated
        /// label keeps the last href, and a loc without the label attribute gives a null key, which
        /// Dictionary rejects with ArgumentNullException.
        /// </summary>
        private static IDictionary<string, string> LoadLocators(Uri uri)
        {
            var xdoc = XDocumentFactory.GetXDocument(uri, true);

            var locators = new Dictionary<string, string>();

            var xlink = Namespaces.Xlink;

            var baseNamespace = Namespaces.Linkbase;

            foreach(var element in xdoc.Descendants(baseNamespace + "loc").ToList())
            {
                var locatorInformation = (string)element.Attribute(xlink + "label");

                var href = Link.Parse(element, uri);

                locators[locatorInformation] = HttpUtility.UrlDecode(href.ToString());
            }

            return locators;
        }

        /// <summary>
        /// Uses the same root rule as the calculation factory: from-elements whose href string is
        /// never an arc target, ordered by arc Order and then name, with repeats removed.
        /// </summary>
        protected List<DefinitionElement> FindRootLabels(List<DefinitionArc> definitionArcNodes)
        {
            var toHrefs = definitionArcNodes.Select(pa => pa.ToElement.Href.ToString()).Distinct().ToList();

            var rootItems = definitionArcNodes
                .Where(pa => !toHrefs.Contains(pa.FromElement.Href.ToString()))
                .OrderBy(pa => pa.Order)
                .ThenBy(pa => pa.FromElement.Name)
                .Select(pa => pa.FromElement)
                .Distinct()
                .ToList();

            var rootElements = new List<DefinitionElement>();

            foreach (var rootItem in rootItems)
            {
                var rootElement = new DefinitionElement(Definition, rootItem);

                rootElements.Add(rootElement);
            }

            return rootElements;
        }

        /// <summary>
        /// Compares each ancestor's DefinitionArc to the arc by reference, starting above the
        /// parent. A match raises the calculation recursion exception and message.
        /// </summary>
        private void CheckForRecursion(DefinitionElement parentElement, Arc childArc)
        {
            for (var ancestor = parentElement.Parent; ancestor != null; ancestor = ancestor.Parent)
            {
                if (ReferenceEquals(ancestor.DefinitionArc, childArc))
                {
                    throw new RecursiveCalculationException(string.Format(CultureInfo.CurrentCulture, Resources.CalculationRecursionError, Definition.Description, childArc.From));
                }
            }
        }
    }
}
