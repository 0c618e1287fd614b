/*
 * Wraps a presentation element as a transformation whose description is the wrapped element's
 * description, in the requested language, placed after a fixed label.
 */
using System.Globalization;

namespace DraneTia.Xbrl.Data.Xbrl;

public sealed class AddLedgerXbrlSpecification(PresentationElement source) : DraneTiaTransformation(source)
{
    private PresentationElement _element = source;

    public string SourceHyrarchicalId { get; set; }

    public override string GetDescription(string language)
    {
        var baseDescription = _element.GetDescription(language);

        // Formats with the current culture. For a base description X, the result is the fixed
        // label followed by X in single quotes.
        return string.Format(
            CultureInfo.CurrentCulture,
            "Grootboekrekening XBRL-specificatie '{0}'",
            baseDescription);
    }
}
