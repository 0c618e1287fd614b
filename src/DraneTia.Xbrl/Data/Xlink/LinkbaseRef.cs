/*
 * Data holder for a linkbaseRef element. Its XLink type, actuate, role and arcrole attributes are
 * copied as text, and its href becomes an absolute Uri through Link.Parse, which applies any
 * enclosing xml:base. The constants are the standard role values that tell presentation,
 * calculation, label, reference and definition linkbase references apart.
 */
using System;
using System.Xml.Linq;

namespace DraneTia.Xbrl.Data.Xlink
{
    class LinkbaseRef
    {
        public const string Presentation = "http://www.xbrl.org/2003/role/presentationLinkbaseRef";
        public const string Calculation = "http://www.xbrl.org/2003/role/calculationLinkbaseRef";
        public const string Label = "http://www.xbrl.org/2003/role/labelLinkbaseRef";
        public const string Reference = "http://www.xbrl.org/2003/role/referenceLinkbaseRef";
        public const string Definition = "http://www.xbrl.org/2003/role/definitionLinkbaseRef";

        public string Type { get; set; }
        public Uri Href { get; set; }
        public string Actuate { get; set; }
        public string Role { get; set; }
        public string ArcRole { get; set; }

        internal static LinkbaseRef Parse(XElement item, string basePath)
        {
            // basePath must be an absolute URI string; otherwise the Uri constructor throws
            // UriFormatException.
            var baseUri = new Uri(basePath);
            return Parse(item, baseUri);
        }

        /// <summary>
        /// Parses the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="baseUri">The base URI.</param>
        /// <returns></returns>
        internal static LinkbaseRef Parse(XElement element, Uri baseUri)
        {
            var lbRef = new LinkbaseRef();
            XNamespace xns = Data.Xml.Namespaces.Xlink;
            lbRef.Type = (string)element.Attribute(xns + "type");
            // Href is resolved relative to baseUri, so the same element read with a different base
            // gives a different Href.
            lbRef.Href = Link.Parse(element, baseUri);
            lbRef.Actuate = (string)element.Attribute(xns + "actuate");
            lbRef.Role = (string)element.Attribute(xns + "role");
            lbRef.ArcRole = (string)element.Attribute(xns + "arcrole");
            return lbRef;
        }
    }
}
