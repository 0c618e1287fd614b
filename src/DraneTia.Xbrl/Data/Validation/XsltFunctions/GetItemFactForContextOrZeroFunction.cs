using System.Xml.XPath;
using System.Xml.Xsl;

namespace DraneTia.Xbrl.Data.Validation.XsltFunctions;

/// <summary>
/// getItemFactForContextOrZero(facts, 'role'): as getItemFactForContext, a single 0 where there is none.
/// </summary>
internal class GetItemFactForContextOrZeroFunction : XsltContextFunction
{
    public override object Invoke(XsltContext xsltContext, object[] args, XPathNavigator docContext)
    {
        var myContext = (XbrlXsltContext)xsltContext;
        return GetContextItems(myContext, (XPathNodeIterator)args[0], ArgToString(myContext, args[1]), true);
    }
}
