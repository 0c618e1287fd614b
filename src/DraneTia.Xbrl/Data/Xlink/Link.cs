/*
 * Static XLink helpers. They turn prefixed text into an XName using the prefixes in scope at an
 * element, resolve an href through enclosing xml:base attributes and a base URI, and split an href
 * into document and fragment id.
 */
using DraneTia.Xbrl.Data.Xml;
using System;
using System.Web;
using System.Xml.Linq;

namespace DraneTia.Xbrl.Data.Xlink
{
    class Link
    {
        public static XName ToXName(XElement element)
        {
            return ToXName(element.Value, element);
        }

        public static XName ToXName(string value, XElement element)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            // Line breaks become spaces and the ends are trimmed. Only the first two colon parts
            // are used, so "a:b" gives prefix a and local name b. A value without a colon uses the
            // default namespace; an unknown prefix gives no namespace.
            value = value.Replace("\r\n", " ").Trim();
            var parts = value.Split(':');
            var prefix = string.Empty;
            var @namespace = string.Empty;

            if (parts.Length > 1)
            {
                prefix = parts[0];
                value = parts[1];
            }

            XNamespace xNamespace;
            if (!string.IsNullOrEmpty(prefix))
            {
                xNamespace = element.GetNamespaceOfPrefix(prefix);
            }
            else
            {
                xNamespace = element.GetDefaultNamespace();
            }

            if (xNamespace != null)
            {
                @namespace = xNamespace.NamespaceName;
            }

            return XName.Get(value, @namespace);
        }

        public static Uri Parse(XElement element, string baseUri)
        {
            return Parse(element, new Uri(baseUri));
        }

        public static Uri Parse(XElement element, Uri baseUri)
        {
            // http://www.xbrl.org/2003/xbrl-linkbase-2003-12-31.xsd

            var href = (string)element.Attribute(Namespaces.Xlink + "href");

            // Walking outward, each xml:base puts its directory part (up to and including its last
            // slash) in front of href, so inner bases apply first. Path.Combine keeps an href that
            // is already rooted.
            for (var current = element; current != null; current = current.Parent)
            {
                var xmlBase = current.Attribute(Namespaces.Xml + "base");
                if (xmlBase != null)
                {
                    href = System.IO.Path.Combine(xmlBase.Value.Substring(0, xmlBase.Value.LastIndexOf('/') + 1), href);
                }
            }

            return new Uri(baseUri, href);

        }

        internal static bool Split(string href, out string url, out string id)
        {
            href = HttpUtility.HtmlDecode(href);
            // Example: "a.xsd#x%20y" gives url "a.xsd", id "x y" and returns true. Text after a
            // second '#' is dropped.
            string[] parts = href.Split('#');
            url = parts[0];
            if (parts.Length > 1)
            {
                id = HttpUtility.UrlDecode(parts[1]);
                return true;
            }
            else
            {
                id = null;
                return false;
            }
        }
    }
}
