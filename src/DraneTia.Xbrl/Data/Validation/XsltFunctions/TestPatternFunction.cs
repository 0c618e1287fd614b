/*
 * Checks whether a string, or the text of a single node, contains a match for the case-insensitive
 * regular expression passed as the first argument.
 */
using System.Text.RegularExpressions;

namespace DraneTia.Xbrl.Data.Validation.XsltFunctions;

internal class TestPatternFunction : XsltContextFunction
{
    public override object Invoke(System.Xml.Xsl.XsltContext xsltContext, object[] args, System.Xml.XPath.XPathNavigator docContext)
    {
        var pattern = (string) args[0];
        var arg = ArgToString((XbrlXsltContext) xsltContext, args[1]);

        var myRegex = new Regex(pattern, RegexOptions.IgnoreCase);

        return myRegex.IsMatch(arg);
    }
}
