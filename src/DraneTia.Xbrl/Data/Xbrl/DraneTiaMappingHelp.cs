/*
 * A presentation-element transformation. Its description takes the source element's own
 * description in the requested language and wraps it in a fixed mapping-help text, formatted with
 * the current culture. Only code inside this assembly can set MappingHelp.
 */
using DraneTia.Xbrl.Data.Xlink;
using System.Globalization;

namespace DraneTia.Xbrl.Data.Xbrl
{
    public sealed class DraneTiaMappingHelp : DraneTiaTransformation
    {
        private PresentationElement _element;

        public DraneTiaMappingHelp(PresentationElement source) : base(source)
        {
            _element = source;
        }

        public string MappingHelp { get; internal set; }

        public override string GetDescription(string language)
        {
            var reference = _element.GetDescription(language);
            return string.Format(CultureInfo.CurrentCulture, "DraneTia XBRL mapping hulp'{0}'", reference);
        }
    }
}
