/*
 * Reads a role reference as a simple link. SimpleLink's Parse resolves the href and rejects any
 * element whose xlink:type is not simple. Then the XLink role and arcrole and the unqualified
 * roleURI attribute are copied.
 */
using System;
using System.Xml.Linq;
using System.Xml.Schema;
using DraneTia.Xbrl.Data.Xml;

namespace DraneTia.Xbrl.Data.Xlink
{
    class RoleRef : SimpleLink
    {
        public string Role { get; private set; }
        public string RoleURI { get; private set; }
        public string ArcRole { get; private set; }

        public static RoleRef Parse(XElement element, Uri baseUri)
        {
            var rr = Parse<RoleRef>(element, baseUri);
            rr.Role = (string)element.Attribute(Namespaces.Xlink + "role");
            rr.RoleURI = (string)element.Attribute("roleURI");
            rr.ArcRole = (string)element.Attribute(Namespaces.Xlink + "arcrole");
            return rr;
        }
    }
}
