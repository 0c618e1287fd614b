using DraneTia.Xbrl.Data.Xlink;
using System.Diagnostics;
using System.Xml.Linq;

namespace DraneTia.Xbrl.Data.Linkbase
{
    /// <summary>
    /// Represents an extended link presentation arc element.
    /// </summary>
    [DebuggerDisplay("PresentationArc: {From} => {To}")]
    internal sealed class PresentationArc : Arc
    {
        /// <summary>
        /// Gets the preferred label.
        /// </summary>
        /// <value>
        /// The preferred label.
        /// </value>
        public string PreferredLabel { get; set; }
        /// <summary>
        /// Parses the element.
        /// </summary>
        /// <param name="element">The element.</param>
        protected override void ParseElement(XElement element)
        {
            base.ParseElement(element);

            // The attribute is looked up without a namespace. When it is missing the value is an
            // empty string, never null, so PreferredLabel can be compared without null checks.
            var attribute = element.Attribute("preferredLabel");
            this.PreferredLabel = (string)attribute ?? string.Empty;
        }
    }
}
