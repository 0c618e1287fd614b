/*
 * Models an XBRL footnote resource that can be read from a footnote element or written back as
 * one. The constructor gives each new instance a label from a static counter (f1, f2, ...), the
 * standard footnote role and the resource xlink type. Parse then overwrites all fields from the
 * element.
 */
using System.Runtime.InteropServices;
using System.Xml.Linq;
using DraneTia.Xbrl.Data.Xml;
using System.Globalization;

namespace DraneTia.Xbrl.Data.Linkbase
{
	[ComVisible(true)]
	public sealed class Footnote
	{
		private static int _lastId;

		public Footnote()
		{
			_lastId++;
			Label = "f" + _lastId.ToString(CultureInfo.InvariantCulture);
			Role = "http://www.xbrl.org/2003/role/footnote";
			XlinkType = "resource";
		}

		public string Label { get; set; }

		public string Role { get; set; }

		public string Content { get; set; }

		public string Language { get; set; }

		public string XlinkType { get; set; }

		internal static Footnote Parse(XElement note)
		{
			// Parsing still advances the shared counter even though the generated label is
			// replaced.
			Footnote result = new Footnote();
			XNamespace ns = Namespaces.Xlink;
			XNamespace xmlNs = Namespaces.Xml;
			result.Label = (string)note.Attribute(ns + "label");
			result.Role = (string)note.Attribute(ns + "role");
			result.XlinkType = (string)note.Attribute(ns + "type");
			result.Language = (string)note.Attribute(xmlNs + "lang");
			result.Content = note.Value;
			return result;
		}

		internal List<XElement> CreateXElement()
		{
			List<XElement> result = new List<XElement>();
			XElement node = new XElement(Namespaces.Linkbase + "footnote");
			// XAttribute rejects a null value, so Language and the other attributes must be set
			// before this is called.
			node.Add(new XAttribute(Namespaces.Xlink + "type", XlinkType));
			node.Add(new XAttribute(Namespaces.Xlink + "role", Role));
			node.Add(new XAttribute(Namespaces.Xlink + "label", Label));
			node.Add(new XAttribute(Namespaces.Xml + "lang", Language));
			node.Add(Content);
			result.Add(node);
			return result;
		}
	}
}
