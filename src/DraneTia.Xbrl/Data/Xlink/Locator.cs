/*
 * Holds an XLink locator's type, label and href as raw strings. Create builds one from given
 * values, while Parse<T> creates the requested subclass and fills it through the virtual
 * ParseElement, which ValidationRule extends.
 */
using System;
using System.Xml.Linq;

namespace DraneTia.Xbrl.Data.Xlink
{
    class Locator
    {
        public string Label { get; private set; }

        public string Type { get; private set; }

        public string Href { get; private set; }

        internal static Locator Create(string href, string label, string type)
        {
            return new Locator
            {
                Href = href,
                Label = label,
                Type = type
            };
        }

        internal static T Parse<T>(XElement element) where T : Locator, new()
        {
            var loc = new T();
            loc.ParseElement(element);
            return loc;
        }

        protected virtual void ParseElement(XElement element)
        {
            XNamespace xns = Data.Xml.Namespaces.Xlink;
            Type = (string)element.Attribute(xns + "type");
            Label = (string)element.Attribute(xns + "label");
            // Href is kept exactly as written, with no xml:base or base-URI resolution.
            Href = (string)element.Attribute(xns + "href");
        }
    }
}
