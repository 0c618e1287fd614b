/*
 * Returns the measure text of the unit that a fact's unitRef names, found by an XPath query from
 * the document root. Every fact in the node set is visited and recorded as used, but only the last
 * fact's measure is returned. An empty node set or an unknown unit gives an empty string.
 */
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

using DraneTia.Xbrl.Data.Xml;

namespace DraneTia.Xbrl.Data.Validation.XsltFunctions;

/// <summary>
/// getUnit(fact): the measure of the unit that the fact's unitRef names.
/// </summary>
internal class GetUnitFunction : XsltContextFunction
{
    public override object Invoke(XsltContext xsltContext, object[] args, XPathNavigator docContext)
    {
        var myContext = (XbrlXsltContext)xsltContext;
        var result = string.Empty;
        foreach (XPathNavigator fact in (XPathNodeIterator)args[0])
        {
            myContext.ElementsUsed!.Add(fact.Name);
            var unitRef = fact.GetAttribute("unitRef", string.Empty);
            var namespaces = new XmlNamespaceManager(fact.NameTable);
            namespaces.AddNamespace("xbrli", Namespaces.Xbrli.NamespaceName);
            var measure = fact.SelectSingleNode($"/xbrli:xbrl/xbrli:unit[@id='{unitRef}']/xbrli:measure", namespaces);
            result = measure?.Value ?? string.Empty;
        }

        return result;
    }
}
