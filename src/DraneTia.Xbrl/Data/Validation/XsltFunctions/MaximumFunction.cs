/*
 * Returns whichever of two arguments is numerically larger, as the argument object passed in
 * rather than its double value. On a tie, or when either argument converts to NaN, the second
 * argument is returned.
 */
namespace DraneTia.Xbrl.Data.Validation.XsltFunctions;

internal class MaximumFunction : XsltContextFunction
{
    public override object Invoke(System.Xml.Xsl.XsltContext xsltContext, object[] args, System.Xml.XPath.XPathNavigator docContext)
    {
        var myContext = (XbrlXsltContext)xsltContext;
        object output;

        var arg0 = ArgToDouble(myContext, args[0]);
        var arg1 = ArgToDouble(myContext, args[1]);

        if (arg0 > arg1)
        {
            output = args[0];
        }
        else
        {
            output = args[1];
        }

        return output;
    }
}
