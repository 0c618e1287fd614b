/*
 * Collects label linkbases for a taxonomy and answers label lookups for a concept. Load walks a
 * schema document and loads each linkbaseRef with the label role into one LabelLink per label
 * document. It then recurses into every xs:import schemaLocation, using the visited set so each
 * schema is read once and import cycles end. LoadLabelLinks merges all labelLink elements of one
 * document into shared label, arc and locator lists and records new languages on the taxonomy.
 * GetLabel goes from a concept uri to its locator label, follows labelArcs to label resources, and
 * picks one by role and language.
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
	public sealed class LabelLink
	{
		private LabelLink()
		{
			Labels = new List<Label>();
			LabelArcs = new List<Arc>();
			Locators = new Dictionary<string, string>();
		}

		internal Uri Uri { get; private set; }

		private IList<Label> Labels { get; set; }

		private IList<Arc> LabelArcs { get; set; }

		private IDictionary<string, string> Locators { get; set; }

		internal static void Load(Taxonomy taxonomy, Uri uri, HashSet<Uri> visited = null)
		{
			visited ??= new HashSet<Uri>();
			if (!visited.Add(uri))
			{
				return;
			}

			XDocument xDoc = XDocumentFactory.GetXDocument(uri, true);
			XNamespace ns = Namespaces.Linkbase;
			IEnumerable<XElement> imports = from import in xDoc.Descendants(ns + "linkbaseRef")
											let role = import.Attribute(Namespaces.Xlink + "role")
											where (string)role == LinkbaseRef.Label
											select import;
			foreach (XElement linkbaseRef in imports.ToList())
			{
				var labelUri = Link.Parse(linkbaseRef, uri);

				// A label document already loaded for the taxonomy, whether it was reached from
				// this schema or another, is skipped.
				if (taxonomy.LabelLinks.Count(re => re.Uri == labelUri) == 0)
				{
					XDocument labelDoc = XDocumentFactory.GetXDocument(labelUri, true);
					LoadLabelLinks(taxonomy, labelUri, labelDoc.Descendants(Namespaces.Linkbase + "labelLink").ToList());
				}
			}
			XNamespace schemaNs = Namespaces.Schema;
			var schemaImports = from import in xDoc.Descendants(schemaNs + "import")
						   select import;
			foreach (XElement schemaImport in schemaImports.ToList())
			{
				string schemaLocation = (string)schemaImport.Attribute("schemaLocation");
				if (schemaLocation != null)
				{
					// schemaLocation is resolved against the current document's uri, so relative
					// paths work at any depth.
					Load(taxonomy, new Uri(uri, schemaLocation), visited);
				}
			}
		}

		internal static void LoadLabelLinks(Taxonomy taxonomy, Uri uri, List<XElement> labelLinks)
		{
			var labelLink = new LabelLink();
			labelLink.Uri = uri;
			labelLink.Labels = Label.Load(labelLinks);
			labelLink.LabelArcs = LoadArcs(labelLinks);
			labelLink.Locators = LoadLocators(labelLinks, uri);

			// Load languages
			foreach (var lang in labelLink.Labels.Select(label => label.Lang).Distinct().ToList())
			{
				// Each distinct language is added once, so LanguagesList has no duplicates across
				// documents.
				if (!taxonomy.LanguagesList.Contains(lang))
				{
					taxonomy.LanguagesList.Add(lang);
				}
			}
			taxonomy.LabelLinks.Add(labelLink);
		}

		internal string GetLabel(Uri uri, string language, string role)
		{
			string result = null;
			string label;
			string url = uri.ToString();
			// The lookup needs the exact string form of the uri, because locator keys are stored
			// with refUri.ToString() and, unlike DefinitionLink, are not URL-decoded.
			if (Locators.TryGetValue(url, out label))
			{
				List<string> queryArcs = (from arc in LabelArcs
										  where arc.From == label
										  select arc.To).ToList();
				// For example, a locator labelled loc_Assets with an arc to lab_Assets selects the
				// lab_Assets label whose role and language match; if several match, the one with
				// the lowest Type string wins.
				Label descriptionLabel = Labels.Where(la => queryArcs.Contains(la.XlinkLabel) && la.Role == role && la.Lang == language).OrderBy(la => la.Type).FirstOrDefault();
				if (descriptionLabel != null)
				{
					// Trailing whitespace is trimmed; the result stays null when the uri has no
					// locator or no matching label.
					result = descriptionLabel.Description.TrimEnd();
				}
			}
			return result;
		}

		internal string GetLabel(Uri uri, string language)
		{
			// Defaults the role to the standard XBRL label role.
			return GetLabel(uri, language, "http://www.xbrl.org/2003/role/label");
		}

		private static IDictionary<string, string> LoadLocators(List<XElement> elements, Uri uri)
		{
			var result = new Dictionary<string, string>();
			XNamespace xlinkNs = Namespaces.Xlink;
			XNamespace linkNs = Namespaces.Linkbase;
			var locatorElements = (from element in elements.Descendants(linkNs + "loc") select element).ToList();
			foreach (var locator in locatorElements)
			{
				string label = (string)locator.Attribute(xlinkNs + "label");
				Uri refUri = Link.Parse(locator, uri);
				// Maps the uri string to the locator label, the reverse of DefinitionLink; a uri
				// seen twice keeps the last label.
				result[refUri.ToString()] = label;
			}
			return result;
		}


		private static IList<Arc> LoadArcs(List<XElement> labelLinks)
		{
			List<Arc> result = new List<Arc>();
			XNamespace linkNs = Namespaces.Linkbase;
			var labelArcs = (from element in labelLinks.Descendants(linkNs + "labelArc")
							 select element).ToList();
			foreach (var arc in labelArcs)
			{
				result.Add(Arc.Parse(arc));
			}
			return result;
		}

		[DebuggerDisplay("{Lang} {XlinkLabel} {Description}")]
		private class Label
		{
			public string XlinkLabel { get; set; }

			public string Role { get; set; }

			public string Type { get; set; }

			public string Lang { get; set; }

			public string Description { get; set; }

			public static IList<Label> Load(List<XElement> labelLinks)
			{
				List<Label> result = new List<Label>();
				XNamespace linkNs = Namespaces.Linkbase;
				var labels = (from element in labelLinks.Descendants(linkNs + "label") select element).ToList();
				foreach (var label in labels)
				{
					result.Add(Parse(label));
				}
				return result;
			}

			private static Label Parse(XElement element)
			{
				XNamespace ns = Namespaces.Xlink;
				XNamespace xmlns = Namespaces.Xml;
				// Description is the element's concatenated text; any missing attribute becomes
				// null.
				return new Label
				{
					XlinkLabel = (string)element.Attribute(ns + "label"),
					Role = (string)element.Attribute(ns + "role"),
					Type = (string)element.Attribute(ns + "type"),
					Lang = (string)element.Attribute(xmlns + "lang"),
					Description = (string)element
				};
			}
		}
	}
}
