/*
 * Builds short text labels for XBRL contexts, plus an id for presentation elements. The header is
 * chosen by the context's concrete type: period, instant or forever. It starts with that type's
 * date part and then lists the measure of every single unit in the instance document, with each
 * entry ending in an HTML line break. The error description flattens that same header into one
 * slash-separated line.
 */
namespace DraneTia.Xbrl.HtmlGeneration;

using System.Globalization;
using System.Text;
using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Data.Xbrl;

public static class ElementExtensions
{
    /// <summary>
    /// Takes the hierarchical id, or the element's XName when that id is null or empty, and returns
    /// its hash code prefixed with "e", so the id never starts with a digit or a minus sign. String
    /// hash codes in .NET are randomized per process, so the id matches only within one run.
    /// </summary>
    internal static string ElementId(this PresentationElement element)
    {
        var result = element.HyrarchicalId;
        if (string.IsNullOrEmpty(result))
        {
            result = element.XName.ToString();
        }

        return "e" + result.GetHashCode().ToString(CultureInfo.InvariantCulture);
    }

    internal static string WriteErrorDescription(
        this Context context,
        InstanceDocument instanceDocument)
    {
        var result = context.WriteReportHeader(instanceDocument);
        // For a header "A<br/>B<br/>", the replace gives "A/B/" and the trim below gives "A/B".
        result = result.Replace("<br/>", "/");
        if (result.EndsWith("/", StringComparison.Ordinal))
        {
            result = result.Remove(result.Length - 1);
        }

        return result;
    }

    internal static string WriteReportHeader(
        this Context context,
        InstanceDocument instanceDocument)
    {
        // A context of any type other than the three handled here yields an empty string.
        var result = new StringBuilder();

        if (context is PeriodContext period)
        {
            result.Append(period.WriteReportHeader(instanceDocument));
        }
        else if (context is InstantContext instant)
        {
            result.Append(instant.WriteReportHeader(instanceDocument));
        }
        else if (context is ForeverContext forever)
        {
            result.Append(forever.WriteReportHeader(instanceDocument));
        }

        return result.ToString();
    }

    internal static string WriteReportHeader(
        this PeriodContext period,
        InstanceDocument instanceDocument)
    {
        var result = new StringBuilder();
        // Without a format provider, "d" uses the current culture's short date pattern.
        result.AppendFormat("Van: {0:d}<br/>", period.StartDate);
        result.AppendFormat("Tot: {0:d}<br/>", period.EndDate);

        WriteCommonReportHeader(period, instanceDocument, result);

        return result.ToString();
    }

    internal static string WriteReportHeader(
        this InstantContext instant,
        InstanceDocument instanceDocument)
    {
        var result = new StringBuilder();
        result.AppendFormat("{0:d}<br/>", instant.Instant);

        WriteCommonReportHeader(instant, instanceDocument, result);

        return result.ToString();
    }

    internal static string WriteReportHeader(this ForeverContext forever, InstanceDocument instanceDocument)
    {
        var result = new StringBuilder();
        result.Append("Eeuwig<br/>");

        WriteCommonReportHeader(forever, instanceDocument, result);

        return result.ToString();
    }

    private static void WriteCommonReportHeader(
        Context context,
        InstanceDocument instanceDocument,
        StringBuilder result)
    {
        // The units come from the whole document, not from the given context; units that are not
        // SingleUnit add nothing.
        foreach (var unit in instanceDocument.Units)
        {
            if (unit is SingleUnit singleUnit)
            {
                result.AppendFormat("{0}<br/>", singleUnit.Measure);
            }
        }
    }
}
