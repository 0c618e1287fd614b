using System.Globalization;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace DraneTia.Xbrl.Data.Validation.XsltFunctions;

/// <summary>
/// date(string): the date as a number (days), so that XPath 1.0 can compare dates.
/// </summary>
internal class DateFunction : XsltContextFunction
{
    public override object Invoke(XsltContext xsltContext, object[] args, XPathNavigator docContext)
    {
        var value = ArgToString((XbrlXsltContext)xsltContext, args[0]);
        return value.Length == 0 ? double.NaN : DateTime.Parse(value, CultureInfo.InvariantCulture).ToOADate();
    }
}
