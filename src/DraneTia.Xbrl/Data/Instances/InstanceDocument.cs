/*
 * Assembles an XBRL instance from the contexts, units, values and footnotes held by this document
 * and its ValueContainer base. The factory methods create contexts that share this document's
 * prefix dictionary, so prefixes added through AddNamespace also resolve in fragments parsed
 * afterwards. GenerateDocument rebuilds the whole XDocument on every call in a fixed order, and
 * GetXml, the save methods and GetDocument all go through it unless the file at Path can be
 * reused. Validation is handed to InstanceValidator with a set of option flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using DraneTia.Xbrl.Data.Linkbase;
using DraneTia.Xbrl.Data.Validation;
using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Xbrl.Data.Xml;
using DraneTia.Xbrl.PdfGeneration;
using DraneTia.Shared.Logging;

namespace DraneTia.Xbrl.Data.Instances
{
	[ComVisible(true)]
	public sealed class InstanceDocument : ValueContainer
	{
		private readonly Taxonomy _taxonomy;
		private readonly Dictionary<string, XNamespace> _namespaces;
		/// <summary>
		/// AddFootnote keeps entries unique; the Footnotes property hands out a copy, so edits to
		/// that array do not reach this list.
		/// </summary>
		private readonly List<Footnote> _footnotes = new List<Footnote>();

		internal InstanceDocument(Taxonomy taxonomy) : base(taxonomy)
		{
			_taxonomy = taxonomy;
			_namespaces = new Dictionary<string, XNamespace>();
			SchemaRef = new List<string>();
		}

		public Taxonomy Taxonomy
		{
			get { return _taxonomy; }
		}
		public IList<string> SchemaRef { get; private set; }
		public string Path { get; internal set; }
		public Footnote[] Footnotes
		{
			get { return _footnotes.ToArray(); }
		}

        internal Dictionary<string, XNamespace> NamespacesUsed
        {
            get { return _namespaces; }
        }

		public ForeverContext CreateForeverContext(string scheme, string value)
		{
			if (string.IsNullOrEmpty(scheme)) throw new ArgumentNullException("scheme");
			if (string.IsNullOrEmpty(value)) throw new ArgumentNullException("value");

			// The dictionary is passed by reference and stored as is, so the context sees
			// namespaces added later.
			return new ForeverContext(this._namespaces) { IdentifierScheme = scheme, IdentifierValue = value };
		}

		public PeriodContext CreateDurationContext(string scheme, string value, DateTime startDate, DateTime endDate)
		{
			// Same as CreatePeriodContext; the start and end dates are stored without checking
			// their order.
			return CreatePeriodContext(scheme, value, startDate, endDate);
		}

		public PeriodContext CreatePeriodContext(string scheme, string value, DateTime startDate, DateTime endDate)
		{
			if (string.IsNullOrEmpty(scheme)) throw new ArgumentNullException("scheme");
			if (string.IsNullOrEmpty(value)) throw new ArgumentNullException("value");

			return new PeriodContext(this._namespaces) { IdentifierScheme = scheme, IdentifierValue = value, StartDate = startDate, EndDate = endDate };
		}

		public InstantContext CreateInstantContext(string scheme, string value, DateTime instant)
		{
			if (string.IsNullOrEmpty(scheme)) throw new ArgumentNullException("scheme");
			if (string.IsNullOrEmpty(value)) throw new ArgumentNullException("value");

			return new InstantContext(this._namespaces) { IdentifierScheme = scheme, IdentifierValue = value, Instant = instant };
		}

		public SingleUnit CreateSingleUnit(string xmlNamespace, string measure)
		{
			if (string.IsNullOrEmpty(measure)) throw new ArgumentNullException("measure");

			// The namespace argument is not checked, so it may be null or empty.
			return new SingleUnit() { Measure = measure, XmlNamespace = xmlNamespace };
		}

		public MultipleMeasureUnit CreateMultiMeasureUnit(string[] measures)
		{
			// The array is stored as given, without any check.
			return new MultipleMeasureUnit() { Measures = measures };
		}

		public DivideMeasureUnit CreateDivideMeasureUnit()
		{
			return new DivideMeasureUnit();
		}

		public XDocument GenerateDocument()
		{
			var result = new XDocument();
			var root = new XElement(Namespaces.Xbrli + "xbrl");
			result.Add(root);

			// Children are added in this order: namespace declarations on the root, schemaRef,
			// contexts, units, facts, then the footnote link.
			AddNamespaces(root);

			AddSchemaRef(root);

			AddContexts(root);

			AddUnits(root);

			AddElements(root);

			AddFootnotes(root);

			// see page 82 of Taxonomiearchtectuur-NT11-ontwerp-Stelselpublicatie-00.pdf
			if (!root.ToString().Contains("http://www.nltaxonomie.nl/nt11/") && !root.Attributes().Contains(new XAttribute(XNamespace.Xml + "lang", "nl")))
			{
				// Reached only when the serialized root nowhere contains that namespace URI and
				// does not already carry xml:lang="nl"; the whole tree is turned into a string for
				// this test on every call.
				AddLanguageElement(root);
			}

			return result;
		}

		private static void AddLanguageElement(XElement root)
		{
			root.Add(new XAttribute(XNamespace.Xml + "lang", "nl"));
		}

		public XDocument GetDocument()
		{
			XDocument document;

			// Regenerates when there are unsaved changes or no Path is known; otherwise it rereads
			// the file at Path.
			if (HasChanges || string.IsNullOrEmpty(Path))
			{
				document = XDocument.Parse(this.GetXml());
			}
			else
			{
				document = XDocument.Load(this.Path);
			}

			return document;
		}

		public string GetXml()
		{
			return GenerateDocument().ToString();
		}

		public void Save(string path)
		{
			if (path == null || string.IsNullOrEmpty(path)) throw new ArgumentNullException("path");
			GenerateDocument().Save(path);
			// Path is recorded only after a successful write, while SaveWithEncoding leaves Path
			// unchanged.
			Path = path;
		}

		public void SaveWithEncoding(string path, string encodingName)
		{
			if (path == null || string.IsNullOrEmpty(path)) throw new ArgumentNullException("path");
			if (encodingName == null || string.IsNullOrEmpty(encodingName)) throw new ArgumentNullException("encodingName");

			// Exception fallbacks make an unrepresentable character throw during the write instead
			// of being replaced.
			var encoding = Encoding.GetEncoding(
				encodingName,
				new EncoderExceptionFallback(),
				new DecoderExceptionFallback());

			XDocument document = GenerateDocument();

			using (StreamWriter writer = new StreamWriter(path, false, encoding))
			{
				document.Save(writer);
			}
		}

		public void SaveAsPdf(string path, bool removeEmptyElements)
		{
			var generator = new PdfGenerator(this) { RemoveEmptyElements = removeEmptyElements };
			generator.Generate(path);
		}

		public string[] Validate()
		{
			return this.ValidatePartial(ValidationOptions.Full);
		}

		public string[] ValidateNoFris()
		{
			// Five flags combined explicitly in place of Full.
			return ValidatePartial(ValidationOptions.Schema | ValidationOptions.Xbrl | ValidationOptions.Calculations | ValidationOptions.ValidationLinkbase | ValidationOptions.FormulaLinkbase);
		}

		public string[] ValidatePartial(ValidationOptions options)
		{
			var validator = new InstanceValidator(options);
			var errors = validator.Validate(this);

			if (errors.Count == 0)
			{
				MessageLogger.LogInformation(string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} - Validation of document '{1}' passed.", MethodBase.GetCurrentMethod().DeclaringType, this.Path));
			}
			else
			{
				MessageLogger.LogInformation(string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} - Validation of document '{1}' failed with {2} errors.", MethodBase.GetCurrentMethod().DeclaringType, this.Path, errors.Count));
			}

			// An empty array means validation passed.
			return errors.ToArray();
		}

		public string GetPrefixOfNamespace(string ns)
		{
			// Declares on a throwaway element every namespace the root would get, so the lookup
			// answers as it would for the generated document; it returns null when the namespace
			// has no prefix.
			var temp = new XElement("temp");
			this.AddNamespaces(temp);
			return temp.GetPrefixOfNamespace(ns);
		}

		public void AddNamespace(string prefix, XNamespace ns)
		{
			// Adding an identical pair again is ignored; a known prefix with a different namespace
			// reaches Dictionary.Add, which throws ArgumentException.
			if (_namespaces.ContainsKey(prefix) && _namespaces[prefix] == ns)
			{
				return;
			}
			else
			{
				_namespaces.Add(prefix, ns);
			}
		}

		public void AddNamespaceString(string prefix, string ns)
		{
			// The string converts implicitly to XNamespace.
			this.AddNamespace(prefix, ns);
		}

		public Footnote CreateFootnote()
		{
			return new Footnote();
		}

		internal static void AddAdditionalNamespaces(XElement root, Dictionary<string, XNamespace> namespaces)
		{
			foreach (var ns in namespaces)
			{
				// Each entry becomes an xmlns:prefix attribute.
				root.Add(new XAttribute(XNamespace.Xmlns + ns.Key, ns.Value));
			}
		}

		internal void AddFootnote(Footnote footnote)
		{
			// Contains uses the equality of Footnote, so the same instance is stored only once.
			if (!_footnotes.Contains(footnote))
			{
				_footnotes.Add(footnote);
			}
		}

		private void AddNamespaces(XElement root)
		{
			// Taxonomy namespaces are declared before those added through AddNamespace.
			Taxonomy.AddNamespaces(root);

			AddAdditionalNamespaces(root, _namespaces);
		}

		private void AddSchemaRef(XElement root)
		{
			foreach (var item in SchemaRef)
			{
				var schemaRef = new XElement(Namespaces.Linkbase + "schemaRef");
				schemaRef.Add(new XAttribute(Namespaces.Xlink + "type", "simple"));
				schemaRef.Add(new XAttribute(Namespaces.Xlink + "arcrole", "http://www.w3.org/1999/xlink/properties/linkbase"));
				schemaRef.Add(new XAttribute(Namespaces.Xlink + "href", item));
				root.Add(schemaRef);
			}
		}

		private void AddContexts(XElement root)
		{
			foreach (var item in Contexts)
			{
				root.Add(item.CreateElement());
			}
		}

		private void AddUnits(XElement root)
		{
			foreach (var item in Units)
			{
				root.Add(item.CreateElement(root));
			}
		}

		private void AddElements(XElement root)
		{
			var result = new List<XElement>();

			foreach (var item in Values)
			{
				result.Add(item.CreateXElement());
			}

			// Values whose CreateXElement returned an element already attached to a parent are
			// skipped, so only parentless elements become children of the root.
			root.Add(result.Where((el) => { return el.Parent == null; }));
		}

		private void AddFootnotes(XElement root)
		{
			if (_footnotes.Count > 0)
			{
				// The footnote link is written only when at least one footnote exists; footnote
				// resources go first, then the arcs from every value.
				var footnoteLink = new XElement(Namespaces.Linkbase + "footnoteLink");
				footnoteLink.Add(new XAttribute(Namespaces.Xlink + "role", "http://www.xbrl.org/2003/role/link"));
				footnoteLink.Add(new XAttribute(Namespaces.Xlink + "type", "extended"));
				foreach (var footnote in _footnotes)
				{
					footnoteLink.Add(footnote.CreateXElement());
				}

				foreach (var valueItem in Values)
				{
					var arcs = valueItem.CreateFootnoteArcs();
					footnoteLink.Add(arcs);
				}

				root.Add(footnoteLink);
			}
		}
	}
}
