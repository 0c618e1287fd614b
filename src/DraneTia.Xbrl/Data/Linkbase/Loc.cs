using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Xbrl.Data.Xlink;
using DraneTia.Xbrl.Data.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace DraneTia.Xbrl.Data.Linkbase
{
    /// <summary>
    /// Represents an XBRL extended link locator element.
    /// </summary>
    internal sealed class Loc
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Loc"/> class.
        /// </summary>
        public Loc() { }
        /// <summary>
        /// Gets or sets the XBRL schema element.
        /// </summary>
        /// <value>
        /// The XBRL schema element.
        /// </value>
        public IElement Element { get; set; }
        /// <summary>
        /// Gets or sets the XBRL locator.
        /// </summary>
        /// <value>
        /// The XBRL locator.
        /// </value>
        public Locator Locator { get; set; }
        /// <summary>
        /// Gets the locator label.
        /// </summary>
        /// <value>
        /// The label.
        /// </value>
        public string Label
        {
            // Locator must be assigned before Label or Href is read. Load always sets it.
            get { return Locator.Label; }
        }
        /// <summary>
        /// Gets the locator href.
        /// </summary>
        /// <value>
        /// The href.
        /// </value>
        public string Href
        {
            get { return Locator.Href; }
        }
        /// <summary>
        /// Loads the specified document.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns></returns>
        public static IList<Loc> Load(XContainer document)
        {
            var xlink = Namespaces.Xlink;
            var locators = new List<Loc>();

            // Each loc needs xlink:label, href and type, or reading Value throws. Distinct
            // compares the anonymous objects by value, so repeated locators with the same three
            // values become one, and the result stays sorted by label.
            var list = document.Descendants(Namespaces.Linkbase + "loc")
                .OrderBy(node => node.Attribute(xlink + "label").Value)
                .Select(node => new
                {
                    href = node.Attribute(xlink + "href").Value,
                    label = node.Attribute(xlink + "label").Value,
                    type = node.Attribute(xlink + "type").Value,
                })
                .Distinct()
                .ToList();

            foreach (var elem in list)
            {
                var locator = new Loc();
                locator.Locator = Locator.Create(elem.href, elem.label, elem.type);
                // One href with an xpointer fragment makes the whole Load throw, and no partial
                // list is returned.
                locator.Validate();
                locators.Add(locator);
            }

            return locators;
        }
        /// <summary>
        /// Validate XLink:href
        /// </summary>
        internal void Validate()
        {
            if (!string.IsNullOrEmpty(Href))
            {
                // Only the text between the first and second '#' is checked. For example,
                // "a.xsd#xpointer(/x)" throws in any letter case, while "a.xsd#concept" passes.
                var parts = Href.Split('#');
                if (parts.Length > 1 && parts[1].StartsWith("xpointer(", System.StringComparison.OrdinalIgnoreCase))
                    throw new System.ArgumentException("xpointer");
            }
        }
    }
}
