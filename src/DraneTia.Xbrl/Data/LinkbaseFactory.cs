/*
 * Reads the extended links of one role out of a linkbase and turns their arcs into objects bound
 * to taxonomy elements. The constructor fixes the role filter, the owning LinkItem and the base
 * Uri. GetArcs registers the locators, the elements they point to and finally the arcs on that
 * LinkItem, so it changes shared state as well as returning the arcs. LoadDescription resolves a
 * role's readable definition from the schema a RoleRef points to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DraneTia.Xbrl.Data.Linkbase;
using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Xbrl.Data.Xlink;

namespace DraneTia.Xbrl.Data;

internal class LinkbaseFactory(LinkItem linkItem, Uri uri, string linkName, string role)
{
    public string LinkName { get; private set; } = linkName;
    public string Role { get; private set; } = role;
    public LinkItem LinkItem { get; private set; } = linkItem;
    protected Uri Uri { get; private set; } = uri;

    /// <summary>
    /// Loads the document named by the href with its fragment stripped, then finds the first
    /// roleType whose id equals the fragment and returns the text of its first definition. For href
    /// "roles.xsd#r1" it looks for roleType id="r1". It returns null when either element is
    /// missing.
    /// </summary>
    protected static string LoadDescription(RoleRef roleRef)
    {
        string result = null;
        string id = roleRef.Href.GetComponents(UriComponents.Fragment, UriFormat.SafeUnescaped);
        XDocument linkBase = Xml.XDocumentFactory.GetXDocument(roleRef.Href.GetComponents(UriComponents.HttpRequestUrl, UriFormat.SafeUnescaped), true);
        XNamespace ns = Xml.Namespaces.Linkbase;
        XElement roleType = (from el in linkBase.Descendants(ns + "roleType")
                             let idAttr = el.Attribute("id")
                             where (string)idAttr == id
                             select el).FirstOrDefault();
        if (roleType != null)
        {
            XElement definition = (from el in roleType.Descendants(ns + "definition")
                                   select el).FirstOrDefault();
            if (definition != null)
            {
                result = (string)definition;
            }
        }

        return result;
    }

    protected static string GetIdOfDescription(RoleRef roleRef)
    {
        return roleRef.Href.GetComponents(UriComponents.Fragment, UriFormat.SafeUnescaped);
    }

    protected List<T> GetArcs<T>(XDocument xdoc, string elementName) where T : Arc, new()
    {
        XNamespace ns = Xml.Namespaces.Linkbase;
        // For elementName "presentation" this reads presentationLink and presentationArc elements
        // and loc locators, all in the linkbase namespace.
        return GetArcs<T, Locator>(xdoc, ns + elementName + "Link", ns + elementName + "Arc", ns + "loc");
    }

    protected List<TArc> GetArcs<TArc, TLoc>(XDocument xdoc, XName linkName, XName arcName, XName locName)
        where TArc : Arc, new()
        where TLoc : Locator, new()
    {
        List<TArc> arcs = [];
        XNamespace xlink = Xml.Namespaces.Xlink;
        // Only links whose xlink:role matches Role exactly are read; a link without the attribute
        // compares as null.
        IEnumerable<XElement> links = from link in xdoc.Descendants(linkName)
                                      where (string)link.Attribute(xlink + "role") == Role
                                      select link;
        foreach (XElement link in links)
        {
            List<Loc> locs = [];
            foreach (XElement xlocator in link.Elements(locName).ToList())
            {
                Loc loc = new()
                {
                    Locator = (Locator)Locator.Parse<TLoc>(xlocator)
                };
                loc.Validate();

                // Locators with the same Href and Label are kept only once, so repeated loc
                // entries do not yield duplicate arcs later.
                if (!locs.Any(l => l.Href == loc.Href && l.Label == loc.Label))
                {
                    locs.Add(loc);
                }
            }

            LinkItem.AddRange(locs);

            IList<IElement> elements = ElementFactory.LoadElements(LinkItem.Taxonomy, locs, Uri);
            LinkItem.AddRange(elements);

            foreach (XElement xarc in link.Elements(arcName))
            {
                TArc basicArc = Arc.Parse<TArc>(xarc);

                // An arc is expanded over every matching label pair: two locators labelled From
                // and three labelled To give six arcs. Each is parsed anew so the pairs do not
                // share one object. A label with no locator produces no arcs.
                List<Loc> tos = [.. locs.Where(loc => loc.Label == basicArc.To)];
                foreach (Loc from in locs.Where(loc => loc.Label == basicArc.From).ToList())
                {
                    foreach (Loc to in tos)
                    {
                        TArc arc = Arc.Parse<TArc>(xarc);
                        arc.ToElement = to.Element;
                        arc.FromElement = from.Element;
                        arcs.Add(arc);
                    }
                }
            }
        }
        // Arcs are registered only after all matching links have been read.
        LinkItem.AddRange(arcs);

        return arcs;
    }
}
