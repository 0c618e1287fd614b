/*
 * Runs a regular-expression test for XPath. Both arguments are converted to strings and matched
 * with .NET Regex syntax, where a match anywhere in the input counts, not only on the whole
 * string.
 */
using System.Text.RegularExpressions;

namespace DraneTia.Xbrl.Data.Validation.XsltFunctions;

/// <summary>
/// fn:matches(string, pattern): whether the string matches the regular expression.
/// </summary>
internal class MatchesFunction : XsltContextFunction
{
    public override object Invoke(System.Xml.Xsl.XsltContext xsltContext, object[] args, System.Xml.XPath.XPathNavigator docContext)
    {
        var myContext = (XbrlXsltContext)xsltContext;
        var input = ArgToString(myContext, args[0]);
        var pattern = ArgToString(myContext, args[1]);

        return Regex.IsMatch(input, pattern);
    }
}
