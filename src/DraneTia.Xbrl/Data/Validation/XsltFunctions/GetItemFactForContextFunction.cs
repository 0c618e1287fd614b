using System.Xml.XPath;
using System.Xml.Xsl;

namespace DraneTia.Xbrl.Data.Validation.XsltFunctions;

/// <summary>
/// getItemFactForContext(facts, 'role'): the facts in the context that the current context group gives that role.
/// </summary>
internal class GetItemFactForContextFunction : XsltContextFunction
{
    public override object Invoke(XsltContext xsltContext, object[] args, XPathNavigator docContext)
    {
        var myContext = (XbrlXsltContext)xsltContext;
        return GetContextItems(myContext, (XPathNodeIterator)args[0], ArgToString(myContext, args[1]), false);
    }
}
