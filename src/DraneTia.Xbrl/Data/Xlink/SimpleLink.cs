/*
 * Base for simple XLink elements. Parse<T> creates the subclass, resolves the href through
 * Link.Parse, and requires xlink:type to be exactly "simple".
 */
using DraneTia.Xbrl.Data.Xml;
using DraneTia.Xbrl.Properties;
using System;
using System.Globalization;
using System.Xml.Linq;

namespace DraneTia.Xbrl.Data.Xlink
{
    class SimpleLink
    {
        public Uri Href { get; private set; }

        public string Type { get; private set; }

        protected static T Parse<T>(XElement element, Uri baseUri) where T : SimpleLink, new()
        {
            var simpleLink = new T();
            simpleLink.Href = Link.Parse(element, baseUri);
            simpleLink.Type = (string)element.Attribute(Namespaces.Xlink + "type");

            // A missing type attribute reads as null and also fails this check, throwing
            // InvalidOperationException that names the element.
            if (simpleLink.Type != "simple")
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.ElementMustBeSimpleLinkError, element.Name));
            }

            return simpleLink;
        }
    }
}
