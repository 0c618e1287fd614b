/*
 * Reads a validation linkbase into a Validation object: its namespace prefix declarations, a
 * description from its roleRefs, and the generic arcs that lead to rule elements. Root arcs come
 * first, sorted by Order, then their descendants in breadth-first order, and the whole list is
 * appended to the Validation.
 */
using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Xbrl.Data.Xlink;
using DraneTia.Xbrl.Data.Xml;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace DraneTia.Xbrl.Data
{
    internal class ValidationFactory : LinkbaseFactory
    {
        public ValidationFactory(Xbrl.Validation validation, Uri uri, string role):base(validation, uri, "link", role) => Validation = validation;
        public Xbrl.Validation Validation { get; set; }

        internal void ProcessValidationLinkbaseRef()
        { 
            XNamespace sbr = "http://sbr-xbrl.org/2008/standard-validation-rules";
            XNamespace gen = "http://xbrl.org/2008/generic";
            var document = XDocumentFactory.GetXDocument(this.Uri, true);
            foreach (XAttribute attribute in document.Root.Attributes())
            {
                if (attribute.Name.NamespaceName == XNamespace.Xmlns.NamespaceName)
                {
                    // Only xmlns:prefix declarations reach this point, and each is keyed by its
                    // prefix.
                    this.Validation.ValidationNamespaces.Add(attribute.Name.LocalName, attribute.Value);
                }
            }
            

            var nameSpace = Namespaces.Linkbase;
            foreach (RoleRef roleRef in document.Descendants(nameSpace + "roleRef").Select(el => RoleRef.Parse(el, this.Uri)).ToList())
            { 
                string roleRefDescription = LoadDescription(roleRef);
                // When there are several roleRefs, the last non-null description wins; a null
                // result keeps the earlier value.
                this.Validation.Description = roleRefDescription ?? this.Validation.Description;
            }
            List<Arc> validationRuleNodeArcs = GetArcs<Arc, ValidationRule>(document, gen + "link", gen + "arc", sbr + "rule");
            List<Arc> rootValidationRules = FindRootLabels(validationRuleNodeArcs);

            // The list grows while it is walked, and Count is re-read on each pass, so appended
            // child arcs are visited too. For example, root A→B appends B→C, which later appends
            // C's children.
            for (int i = 0; i < rootValidationRules.Count; i++)
            {
                var currentParentElement = rootValidationRules[i];
                foreach (var childArc in validationRuleNodeArcs.Where(ca => ca.From == currentParentElement.To && !rootValidationRules.Contains(ca)))
                {
                    rootValidationRules.Add(childArc);
                }
            }
            this.Validation.AddRange(rootValidationRules);
        }

        protected static List<Arc> FindRootLabels(List<Arc> arcNodes)
        {
            // an arc is a root if no other arc points to its source
            List<string> toHrefs = arcNodes.Select(pa => pa.To).Distinct().ToList();
            // For arcs A→B and B→C, toHrefs is {B, C}, so only A→B is returned.
            return arcNodes.Where(pa => !toHrefs.Contains(pa.From)).OrderBy(pa => pa.Order).Distinct().ToList();
        }
    }
}
