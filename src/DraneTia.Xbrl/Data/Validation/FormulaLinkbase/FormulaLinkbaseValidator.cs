/*
 * Checks the instance document against the value assertions in each formula linkbase its taxonomy
 * lists. For every valueAssertion it builds an XPath context from the namespace prefixes on the
 * linkbase and instance roots. It then follows variableArcs from the assertion to its variables,
 * and variableFilterArcs from each variable to a conceptName filter. Every instance element
 * carrying the filter's qname is bound as a variable value, and the assertion's test expression is
 * evaluated against the instance, adding one message per false result. FormulaLinkbase only
 * carries the path that is loaded for each linkbase.
 */
using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Data.Validation.XsltFunctions;
using DraneTia.Xbrl.Data.Xml;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace DraneTia.Xbrl.Data.Validation.FormulaLinkbase
{
    public class FormulaLinkbase
    {
        public FormulaLinkbase(string path)
        {
            Path = path;
        }

        public string Path { get; set; }

    }

    class FormulaLinkbaseValidator : IFormulaLinkbaseValidator, IInstanceValidator
    {
        /// <summary>
        /// Only runs when the taxonomy lists at least one formula linkbase.
        /// </summary>
        public bool AppliesTo(InstanceDocument document)
        {
            return document.Taxonomy.FormulaLinkbaseList.Count > 0;
        }

        public IList<string> Validate(InstanceDocument document)
        {
            XNamespace gen = "http://xbrl.org/2008/generic";
            XNamespace link = Namespaces.Linkbase;
            XNamespace xlink = Namespaces.Xlink;
            XNamespace va = "http://xbrl.org/2008/assertion/value";
            XNamespace variable = "http://xbrl.org/2008/variable";
            XNamespace filter = "http://xbrl.org/2008/filter/concept";

            var result = new List<string>();

            var docx = document.GetDocument();
            // One navigator over the instance serves every node selection and every assertion
            // evaluation.
            var docNav = docx.CreateNavigator();

            foreach (FormulaLinkbase formulaLink in document.Taxonomy.FormulaLinkbaseList)
            {
                var baseDoc = XDocumentFactory.GetXDocument(formulaLink.Path, true);

                foreach (var assertionNode in baseDoc.Element(link + "linkbase").Elements(gen + "link").Elements(va + "valueAssertion"))
                {
                    // A new context per assertion keeps variables bound for one assertion out of
                    // the next.
                    XsltFunctions.XbrlXsltContext ctx = new XbrlXsltContext();

                    foreach (var ns in baseDoc.Root.Attributes())
                    {
                        if (ns.Name.NamespaceName == XNamespace.Xmlns.NamespaceName)
                        {
                            ctx.AddNamespace(ns.Name.LocalName, ns.Value);
                        }
                    }

                    foreach (var ns in docx.Root.Attributes())
                    {
                        if (ns.Name.NamespaceName == XNamespace.Xmlns.NamespaceName)
                        {
                            ctx.AddNamespace(ns.Name.LocalName, ns.Value);
                        }
                    }

                    string assertionLabel = (string)assertionNode.Attribute(xlink + "label");

                    XElement parent = assertionNode.Parent;
                    // Arcs are searched among the siblings inside the same generic link, matched
                    // by xlink:from equal to the assertion's xlink:label.
                    foreach (var variableArc in parent.Elements(variable + "variableArc").Where(el => (string)el.Attribute(xlink + "from") == assertionLabel))
                    {
                        string variableTo = (string)variableArc.Attribute(xlink + "to");
                        string variableName = (string)variableArc.Attribute("name");

                        // A name such as "eg:total" yields prefix "eg" and name "total"; an
                        // unprefixed name keeps the empty prefix.
                        var nameParts = variableName.Split(':');
                        string variablePrefix = "";
                        if (nameParts.Length > 1)
                        {
                            variablePrefix = nameParts[0];
                            variableName = nameParts[1];
                        }
                        foreach (var variableFilterArc in parent.Elements(variable + "variableFilterArc").Where(el => (string)el.Attribute(xlink + "from") == variableTo))
                        {
                            string filterTo = (string)variableFilterArc.Attribute(xlink + "to");
                            // Single throws unless exactly one conceptName carries the label, and
                            // First throws when it has no qname descendant; the string cast yields
                            // the qname text as written, e.g. "ns:Concept".
                            string filterQName = (string)parent.Elements(filter + "conceptName").Single(el => (string)el.Attribute(xlink + "label") == filterTo).Descendants(filter + "qname").First();

                            // "//ns:Concept" matches that element at any depth, with the prefix
                            // resolved through the namespaces added to ctx above.
                            var nodeIterator = docNav.Select(string.Format(CultureInfo.InvariantCulture, @"//{0}", filterQName), ctx);
                            foreach (XPathItem selectedNode in nodeIterator)
                            {
                                // Each matching node adds its own entry under the same prefix and
                                // name, so three matching facts give three entries.
                                ctx.Variables.Add(new XsltContextVariable { Prefix = variablePrefix, Name = variableName, Value = selectedNode.Value });
                            }
                        }
                    }
                    var expression = XPathExpression.Compile((string)assertionNode.Attribute("test"));
                    // Binding the context makes the collected prefixes and variables visible to
                    // the test expression.
                    expression.SetContext(ctx);

                    // The unboxing cast requires the test to evaluate to a boolean; a number or
                    // node-set result throws InvalidCastException.
                    if (!(bool)docNav.Evaluate(expression))
                    {
                        result.Add("Oops");
                    }
                }
            }

            return result;
        }
    }
}
