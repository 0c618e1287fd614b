/*
 * Turns definitionLink XML elements into DefinitionLink objects and adds them to a taxonomy.
 * LoadDefinitions makes one object per element, all sharing the same source uri. It fills each
 * object with the definitionArc descendants parsed by Arc.Parse and a locator map from xlink:label
 * to a URL-decoded target. EssenceAlias is a plain pair of From and To elements.
 */
using System.Diagnostics;
using System.Xml.Linq;
using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Xbrl.Data.Xlink;
using DraneTia.Xbrl.Data.Xml;
using System.Web;

namespace DraneTia.Xbrl.Data.Linkbase
{
	[DebuggerDisplay("{Uri}")]
	internal sealed class DefinitionLink
	{
		public Uri Uri { get; private set; }

		internal IList<Arc> Arcs { get; set; }

		internal IDictionary<string, string> Locators { get; set; }

		public string Role { get; set; }

		public static void LoadDefinitions(Taxonomy taxonomy, Uri uri, List<XElement> definitionLinks)
		{
			XNamespace ns = Namespaces.Xlink;
			foreach (var definitionLink in definitionLinks)
			{
				var link = new DefinitionLink();
				link.Uri = uri;
				// Role is null when the element has no xlink:role attribute.
				link.Role = (string)definitionLink.Attribute(ns + "role");
				link.Arcs = LoadArcs(definitionLink);
				link.Locators = LoadLocators(definitionLink, uri);
				taxonomy.DefinitionLinks.Add(link);
			}
		}

		private static IList<Arc> LoadArcs(XElement definitionLink)
		{
			List<Arc> result = new List<Arc>();
			XNamespace linkNs = Namespaces.Linkbase;
			(from element in definitionLink.Descendants(linkNs + "definitionArc") select element).ToList().ForEach(element => result.Add(Arc.Parse(element)));
			return result;
		}

		private static IDictionary<string, string> LoadLocators(XElement definitionLink, Uri uri)
		{
			var result = new Dictionary<string, string>();
			XNamespace xlinkNs = Namespaces.Xlink;
			XNamespace linkNs = Namespaces.Linkbase;
			var locatorElements = (from element in definitionLink.Descendants(linkNs + "loc") select element).ToList();
			foreach (var locator in locatorElements)
			{
				string label = (string)locator.Attribute(xlinkNs + "label");
				Uri refUri = Link.Parse(locator, uri);
				// Keys are locator labels and values are the decoded target uri strings; a
				// repeated label keeps the last locator's target.
				result[label] = HttpUtility.UrlDecode(refUri.ToString());
			}
			return result;
		}

		internal class EssenceAlias
		{
			public IElement From { get; set; }
			public IElement To { get; set; }
		}
	}
}
