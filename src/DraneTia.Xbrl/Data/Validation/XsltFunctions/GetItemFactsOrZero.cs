using System.Xml.XPath;
using System.Xml.Xsl;

namespace DraneTia.Xbrl.Data.Validation.XsltFunctions;

/// <summary>
/// getItemFactsOrZero(facts): all the facts, a single 0 where there is none.
/// </summary>
internal class GetItemFactsOrZero : XsltContextFunction
{
    public override object Invoke(XsltContext xsltContext, object[] args, XPathNavigator docContext)
    {
        return GetItems((XbrlXsltContext)xsltContext, (XPathNodeIterator)args[0], true);
    }
}
