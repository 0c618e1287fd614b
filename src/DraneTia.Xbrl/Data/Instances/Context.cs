/*
 * Builds the xbrli:context element of an XBRL instance: an entity identifier with optional segment
 * children, a period supplied by subclasses, and optional scenario children. CreateElement fixes
 * the order as entity, then period, then scenario, and subclasses plug in only through the
 * AddPeriod hook. Segment and scenario content arrives as XML strings, parsed against a prefix
 * dictionary that the owning document passes in by reference. Prefixes registered there before a
 * call to AddScenarioXml or AddSegmentsXml therefore resolve inside the fragment. ContextEquals
 * compares the identifier and normalized fragments, and subclasses can add their own period
 * checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;
using DraneTia.Xbrl.Data.Xml;

namespace DraneTia.Xbrl.Data.Instances
{
	[ComVisible(true)]
	public abstract class Context
	{
		Dictionary<string, XNamespace> _namespaces;
		/// <summary>
		/// Process-wide counter shared by every Context; it is incremented before use, so the first
		/// context gets Id CNT1 and the second CNT2, whichever document owns them.
		/// </summary>
		private static int _lastId;

		protected Context(Dictionary<string, XNamespace> namespaces)
		{
			_namespaces = namespaces;
			_lastId++;
			Id = "CNT" + _lastId.ToString(System.Globalization.CultureInfo.InvariantCulture);
			Scenarios = new List<XElement>();
			Segments = new List<XElement>();
		}

		public string Id { get; set; }
		public string IdentifierScheme { get; set; }
		public string IdentifierValue { get; set; }

		public IList<XElement> Scenarios { get; private set; }
		public IList<XElement> Segments { get; private set; }

		public void AddScenarioXml(string xml)
		{
			var element = CreateXElement(xml);
			Scenarios.Add(element);
		}

		public void AddSegmentsXml(string xml)
		{
			var element = CreateXElement(xml);
			Segments.Add(element);
		}

		internal static string DateToString(DateTime date)
		{
			// XmlConvert yields an ISO 8601 string that starts with yyyy-MM-dd; keeping the first
			// ten characters drops the time and the offset.
			return XmlConvert.ToString(date, XmlDateTimeSerializationMode.Local).Substring(0, 10);
		}

		internal XElement CreateElement()
		{
			var result = new XElement(Namespaces.Xbrli + "context");
			result.Add(new XAttribute("id", Id));

			AddEntity(result);
			AddPeriod(result);
			AddScenario(result);

			return result;
		}

		/// <summary>
		/// Neither Id nor the period is compared here, so two contexts with the same scheme and
		/// value and pairwise-equal fragments match even when their ids differ.
		/// </summary>
		internal virtual bool ContextEquals(Context context)
		{
			if (this == context) return true;
			var result = IdentifierScheme == context.IdentifierScheme && IdentifierValue == context.IdentifierValue;

			if (result)
			{
				result = ElementsEqual(Scenarios, context.Scenarios) && ElementsEqual(Segments, context.Segments);
			}

			return result;
		}

		private static bool ElementsEqual(IList<XElement> elements, IList<XElement> others)
		{
			var result = elements.Count == others.Count;

			// Fragments are paired in list order; only attribute order and child order inside each
			// fragment are ignored, through Normalize.
			for (int i = 0; result && i < elements.Count; i++)
			{
				result = Normalize(elements[i]).ToString() == Normalize(others[i]).ToString();
			}

			return result;
		}

		protected virtual void AddEntity(XElement result)
		{
			if (result == null) throw new ArgumentException("result");
			var identifier = new XElement(Namespaces.Xbrli + "identifier");
			identifier.Add(new XAttribute("scheme", IdentifierScheme));
			identifier.Add(IdentifierValue);

			var entity = new XElement(Namespaces.Xbrli + "entity", identifier);
			result.Add(entity);

			// Segments go inside entity after the identifier, not on the context itself.
			AddSegment(entity);
		}

		protected virtual void AddPeriod(XElement result)
		{
		}

		protected virtual void AddScenario(XElement result)
		{
			if (result == null) throw new ArgumentException("result");
			// The scenario element is left out entirely when the list is empty.
			if (Scenarios.Count > 0)
			{
				XElement scenario = new XElement(Namespaces.Xbrli + "scenario");

				foreach (var scenarioElement in Scenarios)
				{
					scenario.Add(scenarioElement);
				}

				result.Add(scenario);
			}
		}

		/// <summary>
		/// Rebuilds the element with attributes and children sorted by name, recursively, so &lt;a
		/// y='1' x='2'/&gt; and &lt;a x='2' y='1'/&gt; serialize the same. OrderBy is stable, so
		/// same-named siblings keep their order, and text mixed in with child elements is not
		/// copied.
		/// </summary>
		private static XElement Normalize(XElement element)
		{
			if (element.HasElements)
				return new XElement(element.Name,
									element.Attributes().OrderBy(a => a.Name.ToString()),
									element.Elements().OrderBy(a => a.Name.ToString()).Select(e => Normalize(e)));

			if (element.IsEmpty)
				return new XElement(element.Name, (element.Attributes().OrderBy(a => a.Name.ToString())));

			return new XElement(element.Name, element.Attributes().OrderBy(a => a.Name.ToString()), element.Value);
		}

		private XElement CreateXElement(string xml)
		{
			// Every prefix in the shared dictionary is declared to the parser, so a fragment such
			// as p:member needs no xmlns of its own.
			XmlNamespaceManager manager = new XmlNamespaceManager(new NameTable());

			foreach (var item in _namespaces)
			{
				manager.AddNamespace(item.Key, item.Value.ToString());
			}

			XmlParserContext parserContext = new XmlParserContext(null, manager, null, XmlSpace.None);
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.ConformanceLevel = ConformanceLevel.Fragment;
			XmlReader reader = XmlReader.Create(new StringReader(xml), settings, parserContext);
			XmlDocument doc = new XmlDocument();
			doc.Load(reader);

			// Round-trips through the XmlDocument text; XElement.Parse accepts a single root, so
			// each string should hold one element.
			return XElement.Parse(doc.OuterXml);
		}

		private void AddSegment(XElement result)
		{
			if (Segments.Count > 0)
			{
				XElement segment = new XElement(Namespaces.Xbrli + "segment");

				foreach (var segmentElement in Segments)
				{
					segment.Add(segmentElement);
				}

				result.Add(segment);
			}
		}
	}
}
