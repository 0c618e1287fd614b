/*
 * Converts fact values between CLR objects and XML text according to the element's DataTypeName.
 * ToXmlValue formats only dates and passes anything else through. FromXmlString parses text into
 * decimal, double, long, DateTime or bool by type name. A bad value does not throw: the error is
 * logged and the input comes back unchanged, so callers may get a raw object or string where they
 * expected a typed value.
 */
#region

using System;
using System.Globalization;
using System.Reflection;
using System.Xml;
using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Shared.Logging;

#endregion

namespace DraneTia.Xbrl.Data.Instances;

public sealed class XbrlConvert
{
    public static object ToXmlValue(object value, IElement element)
    {
        if (element == null)
        {
            throw new ArgumentNullException("element");
        }

        object result = null;

        try
        {
            // Date is written as yyyy-MM-dd and Gyearmonth as yyyy-MM; a value that is not a
            // DateTime fails the cast and is returned as is after logging.
            switch (element.DataTypeName)
            {
                case "Date":
                    result = XmlConvert.ToString((DateTime)value, "yyyy-MM-dd");
                    break;
                case "Gyearmonth":
                    result = XmlConvert.ToString((DateTime)value, "yyyy-MM");
                    break;
                default:
                    result = value;
                    break;
            }
        }
        catch (Exception ex)
        {
            MessageLogger.LogError(ex, MethodInfo.GetCurrentMethod().DeclaringType.ToString());
            result = value;
        }

        return result;
    }

    public static object FromXmlString(string value, IElement element)
    {
        if (element == null)
        {
            throw new ArgumentNullException("element");
        }

        object result = null;
        try
        {
            // Type names are matched exactly and case-sensitively, so a name such as decimal in
            // lower case falls to the default branch.
            switch (element.DataTypeName)
            {
                case "Monetary":
                case "Decimal":
                case "Pure":
                    result = XmlConvert.ToDecimal(value);
                    break;
                case "Float":
                    result = XmlConvert.ToDouble(value);
                    break;
                case "Integer":
                // Gyear text is read as a whole number, so a four-digit year becomes a long rather
                // than a date.
                case "Gyear":
                case "Int":
                case "Nonnegativeinteger":
                case "Shares":
                    result = XmlConvert.ToInt64(value);
                    break;
                case "Token":
                case "String":
                    result = value;
                    break;
                case "Date":
                    // Dates are read into local time.
                    result = XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Local);
                    break;
                case "Boolean":
                    result = XmlConvert.ToBoolean(value);
                    break;
                // na leaves the result null, so no value is produced.
                case "na":
                    break;
                default:
                    MessageLogger.LogWarning(
                        string.Format(
                            CultureInfo.CurrentCulture,
                            "{0} - Unkown DataType conversion '{1}' for element '{2}'.",
                            MethodInfo.GetCurrentMethod().DeclaringType,
                            element.DataTypeName,
                            element.XName));
                    result = value;
                    break;
            }
        }
        catch (Exception ex)
        {
            MessageLogger.LogError(ex, MethodInfo.GetCurrentMethod().DeclaringType.ToString());
            result = value;
        }

        return result;
    }
}
