/*
 * Rewrites a transformation document made for one taxonomy so that it targets the next one,
 * following the changes listed in a versioning report. Load reads the report once. Convert then
 * builds four lookup tables (namespace renames, concept type changes, concept ID changes and AV
 * element changes) and widens them with essence aliases from the source taxonomy. It checks the
 * document's taxonomyHref and streams the document through the nested Transformer, which renames
 * elements, rewrites qualified names in text and re-resolves presentation ids. Mappings whose
 * source or replacement has no presentation element in the target taxonomy are then cut out as
 * warnings, and blocks listing the applied mappings, the errors and the warnings are appended. The
 * tables and lists belong to the factory, are shared by reference with the Transformer, and are
 * rebuilt at the start of each Convert call.
 */
using DraneTia.Xbrl.Data.Linkbase;
using DraneTia.Xbrl.Data.Versioning;
using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Xbrl.Data.Xlink;
using DraneTia.Xbrl.Data.Xml;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace DraneTia.Xbrl.Data
{
    /// <summary>
    /// One instance serves one versioning report: Load may succeed only once, while Convert may run
    /// repeatedly, each time rebuilding its tables and lists.
    /// </summary>
    public class VersioningFactory
    {
        /// <summary>
        /// Root of the versioning report; null until Load succeeds, and once set it makes any
        /// further Load call throw.
        /// </summary>
        private XElement _versionXml;
        /// <summary>
        /// Namespace URI to namespace URI, filled from namespaceRename entries.
        /// </summary>
        private Dictionary<string, string> _namespaceMappings;
        /// <summary>
        /// Concept renames from conceptTypeChange actions, keyed and valued by XName strings of the
        /// form {namespace}local.
        /// </summary>
        private Dictionary<string, string> _elementMappings;
        /// <summary>
        /// Same form as _elementMappings, filled from conceptIDChange actions.
        /// </summary>
        private Dictionary<string, string> _conceptIdMappings;
        /// <summary>
        /// Same form, filled from AV elementChange entries whose names are not checked against
        /// either taxonomy.
        /// </summary>
        private Dictionary<string, string> _avChanges;
        /// <summary>
        /// Loaded lazily by FromTaxonomy and ToTaxonomy and kept for the life of the factory.
        /// </summary>
        private Taxonomy _fromTaxonomy;
        private Taxonomy _toTaxonomy;
        /// <summary>
        /// Messages collected during one Convert call; null before the first call, which is why the
        /// count properties guard against null.
        /// </summary>
        private List<string> _errors;
        /// <summary>
        /// Mapping elements removed from the result because their source or replacement is unknown
        /// in the target taxonomy.
        /// </summary>
        private List<XElement> _warnings;

        public void Load(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentException("path");
            if (_versionXml != null)
            {
                throw new InvalidOperationException("Een VersioningFactory object kan niet herbruikt worden voor verschillende XBRL versioning documenten.");
            }

            XElement versionXml = XElement.Load(path);

            /* Make some basic tests */
            XNamespace nmsp = Namespaces.VersioningBase;
            // Both DTS references are required, since FromDts and ToDts read them and the
            // conversion loads both taxonomies from them.
            if (versionXml.Element(nmsp + "fromDTS") == null || versionXml.Element(nmsp + "toDTS") == null)
                throw new InvalidVersioningException("Het opgegeven XBRL versioning document lijkt niet geldig te zijn.");

            // Assigned only after the checks pass, so a rejected document leaves the factory
            // unloaded and Load may be called again.
            _versionXml = versionXml;
        }

        /// <summary>
        /// Reads the xlink:href of the schemaRef under fromDTS; Load must have run first, as
        /// _versionXml is read without a null check. ValidateConversion compares this string with
        /// the document's taxonomyHref, so the two must match exactly.
        /// </summary>
        public string FromDts
        {
            get
            {
                XNamespace nsVersion = Namespaces.VersioningBase;
                XNamespace nsLink = Namespaces.Linkbase;
                XNamespace nsXlink = Namespaces.Xlink;
                XElement fromDts = _versionXml.Element(nsVersion + "fromDTS");
                if (fromDts != null) return (string) fromDts.Element(nsLink + "schemaRef").Attribute(nsXlink + "href");
                else return string.Empty;
            }
        }

        /// <summary>
        /// Loads the source taxonomy on first access and caches it; the three concept readers and
        /// AddSourceAlias all reach it through this property.
        /// </summary>
        public Taxonomy FromTaxonomy
        {
            get
            {
                if (_fromTaxonomy == null)
                {
                    TaxonomyFactory factory = new TaxonomyFactory();
                    _fromTaxonomy = factory.Load(FromDts);
                }
                return _fromTaxonomy;
            }
        }

        /// <summary>
        /// Counterpart of FromDts for toDTS; its value replaces the document's taxonomyHref in
        /// ConvertTaxonomyHref.
        /// </summary>
        public string ToDts
        {
            get
            {
                XNamespace nsVersion = Namespaces.VersioningBase;
                XNamespace nsLink = Namespaces.Linkbase;
                XNamespace nsXlink = Namespaces.Xlink;
                XElement toDts = _versionXml.Element(nsVersion + "toDTS");
                if (toDts != null) return (string) toDts.Element(nsLink + "schemaRef").Attribute(nsXlink + "href");
                else return string.Empty;
            }
        }

        /// <summary>
        /// Cached like FromTaxonomy; the Transformer, its prefix and id lookups and the target
        /// checks all use this taxonomy.
        /// </summary>
        public Taxonomy ToTaxonomy
        {
            get
            {
                if (_toTaxonomy == null)
                {
                    TaxonomyFactory factory = new TaxonomyFactory();
                    _toTaxonomy = factory.Load(ToDts);
                }
                return _toTaxonomy;
            }
        }

        /// <summary>
        /// Returns 0 before any Convert call has created the table; afterwards it counts the
        /// concept-type renames, including those added for aliases.
        /// </summary>
        public int ElementMappingsCount
        {
            get
            {
                return _elementMappings != null ? _elementMappings.Count : 0;
            }
        }

        /// <summary>
        /// Like the other counts, returns 0 before the first Convert.
        /// </summary>
        public int ErrorCount
        {
            get
            {
                return _errors != null ? _errors.Count : 0;
            }
        }

        public int WarningCount
        {
            get
            {
                return _warnings != null ? _warnings.Count : 0;
            }
        }

        /// <summary>
        /// Unlike the counts, this has no null guard, so it is usable only after Convert has run.
        /// </summary>
        public ReadOnlyCollection<string> Errors
        {
            get { return _errors.AsReadOnly(); }
        }

        /// <summary>
        /// File wrapper around Convert; the input is loaded whole into memory and the result is
        /// written to output.
        /// </summary>
        public void ConvertFile(string input, string output)
        {
            if (string.IsNullOrEmpty(input)) throw new ArgumentException("input");
            if (string.IsNullOrEmpty(output)) throw new ArgumentException("output");

            XElement source = XElement.Load(input);
            XElement result = Convert(source);
            result.Save(output);
        }

        /// <summary>
        /// Each call replaces all tables and lists, so the results of an earlier call are discarded
        /// and errors never carry over.
        /// </summary>
        public XElement Convert(XElement source)
        {
            if (source == null) throw new ArgumentException("source");

            _namespaceMappings = new Dictionary<string, string>();
            _elementMappings = new Dictionary<string, string>();
            _conceptIdMappings = new Dictionary<string, string>();
            _avChanges = new Dictionary<string, string>();
            _errors = new List<string>();
            _warnings = new List<XElement>();

            // Order matters: the three concept readers must finish before AddSourceAlias copies
            // their entries to aliases, validation comes before any transforming so a mismatched
            // document throws without producing output, and CheckForInvalidTargets must run before
            // AddWarnings because it fills the warning list.
            ReadNamespaceMappings();
            ReadConceptTypeChange();
            ReadConceptIdChange();
            ReadAvChange();
            AddSourceAlias();
            ValidateConversion(source);
            XElement result = InternalConvert(source);
            ConvertTaxonomyHref(result);
            CheckForInvalidTargets(result);
            // These three blocks are appended after the transformation; because Transformer drops
            // blocks with the same names, converting an already converted document replaces them
            // instead of stacking them.
            AddVersioningInfo(result);
            AddErrors(result);
            AddWarnings(result);
            return result;
        }

        /// <summary>
        /// Looks up the first child of each source and replaceWith element in the target taxonomy's
        /// presentation and removes the whole mapping when it is not found.
        /// </summary>
        private void CheckForInvalidTargets(XElement result)
        {
            XNamespace xaNamespace = Namespaces.DraneTiaTransformations;
            TaxonomyTransformer transformer = new TaxonomyTransformer(ToTaxonomy);

            // De source moet bestaan in de nieuwe taxonomie, anders wordt die hele mapping overgeslagen
            var sources = result.Descendants(xaNamespace + "source").Select(s => s.Elements().First()).ToList();
            // The sources list is materialised with ToList before any removal, since detaching
            // mappings while enumerating the live Descendants query would disturb it.
            CheckForInvalidTargets(transformer, sources);

            // targets moeten in de taxonomie bestaan
            var replaceWith = result.Descendants(xaNamespace + "replaceWith").Select(s => s.Elements().First()).ToList();
            // The replaceWith query runs only after the source pass, so mappings already removed
            // for an unknown source are not examined or reported again.
            CheckForInvalidTargets(transformer, replaceWith);
        }

        private void CheckForInvalidTargets(TaxonomyTransformer transformer, IEnumerable<XElement> targets)
        {
            foreach (var target in targets)
            {
                // A null from GetPresentationElement means the target taxonomy has no presentation
                // entry for this element.
                if (transformer.GetPresentationElement(target) == null)
                {
                    // target.Parent is the source or replaceWith element and its parent is the
                    // mapping itself, which is logged as a warning and then detached from the
                    // result.
                    var mapping = target.Parent.Parent;
                    _warnings.Add(mapping);
                    mapping.Remove();
                }
            }
        }

        /// <summary>
        /// Extends each concept table with essence aliases from the source taxonomy: when a key
        /// equals an alias arc's From name, the arc's To name gets the same target. With {a}X
        /// mapped to {b}Y and an alias from {a}X to {a}Z, the entry {a}Z to {b}Y is added.
        /// </summary>
        private void AddSourceAlias()
        {
            IEnumerable<DefinitionLink.EssenceAlias> aliases =
                from dl in FromTaxonomy.DefinitionsList
                from ea in dl.GetEssenceAlias()
                select ea;

            var additional =
                from el in _elementMappings
                from m in aliases
                where el.Key == m.From.XName.ToString()
                select new {Key = m.To.XName.ToString(), el.Value};

            // ToList is needed because the query enumerates the dictionary the loop writes to; it
            // also means aliases are followed one step only, and an existing entry under the alias
            // name is overwritten.
            foreach (var add in additional.ToList())
            {
                _elementMappings[add.Key] = add.Value;
            }

            // Same alias expansion for the concept ID table.
            additional =
                from el in _conceptIdMappings
                from m in aliases
                where el.Key == m.From.XName.ToString()
                select new {Key = m.To.XName.ToString(), el.Value};

            foreach (var add in additional.ToList())
            {
                _conceptIdMappings[add.Key] = add.Value;
            }

            // Same alias expansion for the AV table.
            additional =
                from el in _avChanges
                from m in aliases
                where el.Key == m.From.XName.ToString()
                select new {Key = m.To.XName.ToString(), el.Value};

            foreach (var add in additional.ToList())
            {
                _avChanges[add.Key] = add.Value;
            }
        }

        /// <summary>
        /// Throws before any output is produced when the document names a taxonomy other than the
        /// report's fromDTS; the comparison is an exact ordinal string match, and the exception's
        /// Data carries both DTS hrefs and the document's own href.
        /// </summary>
        private void ValidateConversion(XElement source)
        {
            XNamespace xaNamespace = Namespaces.DraneTiaTransformations;
            string sourceTaxonomy = (string)source.Element(xaNamespace + "taxonomyHref");
            if (sourceTaxonomy != FromDts)
            {
                throw new InvalidVersioningException(
                    string.Format(CultureInfo.CurrentUICulture,
                    "Origineel XBRL optimalisatie bestand is bestemd voor deze versioning.\nXBRL optimalisatie is voor '{0}', versioning is voor '{1}'", sourceTaxonomy, FromDts))
                                  { Data = { { "FromDTS", FromDts }, { "ToDTS", ToDts }, { "taxonomyHref", sourceTaxonomy } } };
            }
        }

        /// <summary>
        /// The Transformer is built only here, after all tables are filled, because its constructor
        /// captures references to them.
        /// </summary>
        private XElement InternalConvert(XElement source)
        {
            var transformer = new Transformer(this);
            return transformer.Execute(source);
        }

        /// <summary>
        /// Turns each conceptTypeChange action into a concept rename. An action is skipped with an
        /// error unless it has exactly one fromConcept and one toConcept, the from name exists in
        /// the source taxonomy and the to name in the target taxonomy; SingleOrDefault would throw
        /// if a taxonomy held two elements with the same name.
        /// </summary>
        private void ReadConceptTypeChange()
        {
            XNamespace ceNamespace = Namespaces.VersioningConceptExtended;
            XNamespace versioningNamespace = Namespaces.VersioningBase;
            XNamespace ceNamespaceBasic = Namespaces.VersioningConceptBasic;

            Taxonomy from = FromTaxonomy;
            Taxonomy to = ToTaxonomy;
            var typeChanges =
                from act in _versionXml.Elements(versioningNamespace + "action")
                from ctc in act.Elements(ceNamespace + "conceptTypeChange")
                select new {act, ctc} into x
                select new {x, fromConcept = x.ctc.Elements(ceNamespaceBasic + "fromConcept")} into y
                select new {y, toConcept = y.x.ctc.Elements(ceNamespaceBasic + "toConcept")} into z
                select new {id = (string)z.y.x.ctc.Attribute("id"), conceptDelete = z.y.fromConcept, conceptAdd = z.toConcept }
                into a
                where a.conceptDelete != null && a.conceptAdd != null
                select a;

            foreach (var typeChange in typeChanges)
            {
                var conceptDeletes = typeChange.conceptDelete.ToList();
                var conceptAdds = typeChange.conceptAdd.ToList();
                if (conceptDeletes.Count != 1 || conceptAdds.Count != 1)
                {
                    AddError("Action '{0}' wordt overgeslagen omdat er {1} conceptDelete en {2} conceptAdd elementen zijn.",
                        typeChange.id, conceptDeletes.Count, conceptAdds.Count);
                    continue;
                }

                // Link.ToXName receives the concept element as well as its name attribute to build
                // the XName compared below.
                XName fromXName = Link.ToXName((string)conceptDeletes[0].Attribute("name"), conceptDeletes[0]);
                XName toXName = Link.ToXName((string)conceptAdds[0].Attribute("name"), conceptAdds[0]);

                var fromElement = from.Elements.SingleOrDefault(el => el.XName == fromXName);
                if (fromElement == null)
                {
                    AddError("Action '{0}', conceptDelete '{1}' wordt overgeslagen omdat het element niet bestaat in de bron taxonomy.",
                      typeChange.id, fromXName);
                    continue;
                }
                var toElement = to.Elements.SingleOrDefault(el => el.XName == toXName);
                if (toElement == null)
                {
                    AddError("Action '{0}', conceptAdd '{1}' wordt overgeslagen omdat het element niet bestaat in de doel taxonomy.", typeChange.id, toXName);
                    continue;
                }
                // The first mapping for a source name wins: a later action with the same target is
                // ignored silently, one with a different target only logs an error. The key
                // written equals fromXName because fromElement was found by that name.
                if (!_elementMappings.ContainsKey(fromXName.ToString()))
                {
                    _elementMappings[fromElement.XName.ToString()] = toElement.XName.ToString();
                }
                else if (_elementMappings[fromXName.ToString()] != toXName.ToString())
                {
                    AddError("Action '{0}'. Meerdere mappings vanaf hetzelfde conceptDelete '{1}'", typeChange.id, fromXName);
                }

            }
        }

        /// <summary>
        /// Same rules as ReadConceptTypeChange, but for conceptIDChange actions, whose fromConcept
        /// and toConcept elements use another namespace; results go to _conceptIdMappings.
        /// </summary>
        private void ReadConceptIdChange()
        {
            XNamespace ceNamespace = Namespaces.VersioningConceptDetails;
            XNamespace versioningNamespace = Namespaces.VersioningBase;
            XNamespace ceNamespaceBasic = Namespaces.VersioningConceptUse;

            Taxonomy from = FromTaxonomy;
            Taxonomy to = ToTaxonomy;
            var idChanges =
                from act in _versionXml.Elements(versioningNamespace + "action")
                from ctc in act.Elements(ceNamespace + "conceptIDChange")
                select new { act, ctc } into x
                select new { x, fromConcept = x.ctc.Elements(ceNamespaceBasic + "fromConcept") } into y
                select new { y, toConcept = y.x.ctc.Elements(ceNamespaceBasic + "toConcept") } into z
                select new { id = (string)z.y.x.ctc.Attribute("id"), conceptDelete = z.y.fromConcept, conceptAdd = z.toConcept }
                into a
                where a.conceptDelete != null && a.conceptAdd != null
                select a;

            foreach (var idChange in idChanges)
            {
                var conceptDeletes = idChange.conceptDelete.ToList();
                var conceptAdds = idChange.conceptAdd.ToList();
                if (conceptDeletes.Count != 1 || conceptAdds.Count != 1)
                {
                    AddError("Action '{0}' wordt overgeslagen omdat er {1} conceptDelete en {2} conceptAdd elementen zijn.",
                        idChange.id, conceptDeletes.Count, conceptAdds.Count);

                    continue;
                }

                XName fromXName = Link.ToXName((string) conceptDeletes[0].Attribute("name"), conceptDeletes[0]);
                XName toXName = Link.ToXName((string) conceptAdds[0].Attribute("name"), conceptAdds[0]);

                var fromElement = from.Elements.SingleOrDefault(el => el.XName == fromXName);
                if (fromElement == null)
                {
                    AddError("Action '{0}', conceptDelete '{1}' wordt overgeslagen omdat het element niet bestaat in de bron taxonomy.",
                      idChange.id, fromXName);
                    continue;
                }
                var toElement = to.Elements.SingleOrDefault(el => el.XName == toXName);
                if (toElement == null)
                {
                    AddError("Action '{0}', conceptAdd '{1}' wordt overgeslagen omdat het element niet bestaat in de doel taxonomy.", idChange.id, toXName);
                    continue;
                }
                if (!_conceptIdMappings.ContainsKey(fromXName.ToString()))
                {
                    _conceptIdMappings[fromElement.XName.ToString()] = toElement.XName.ToString();
                }
                else if (_conceptIdMappings[fromXName.ToString()] != toXName.ToString())
                {
                    AddError("Action '{0}'. Meerdere mappings vanaf hetzelfde conceptDelete '{1}'", idChange.id, fromXName);
                }
            }
        }

        /// <summary>
        /// Reads elementChange entries under AVchange elements that sit directly under the report
        /// root and carry no namespace. Unlike the concept readers it looks neither name up in a
        /// taxonomy, so these entries may name elements found only in schemas; the count and
        /// duplicate rules are the same.
        /// </summary>
        private void ReadAvChange()
        {
            Taxonomy from = FromTaxonomy;
            Taxonomy to = ToTaxonomy;
            XName av = "AVchange";
            XName elementChange = "elementChange";

            var avChanges = from m in
                            (from act in _versionXml.Elements(av)
                             from ct in act.Elements(elementChange)
                             select new { act, ct } into x
                             select new { x, fromElement = x.ct.Elements("fromElement") } into y
                             select new { y, toElement = y.x.ct.Elements("toElement") } into z
                             select new { id = (string)z.y.x.ct.Attribute("id"), conceptDelete = z.y.fromElement, conceptAdd = z.toElement }
                             into a where a.conceptDelete != null && a.conceptAdd != null
                             select a).ToList()
                            select m;

            foreach (var avChange in avChanges)
            {
                var conceptDeletes = avChange.conceptDelete.ToList();
                var conceptAdds = avChange.conceptAdd.ToList();
                if (conceptDeletes.Count != 1 || conceptAdds.Count != 1)
                {
                    AddError("Action '{0}' wordt overgeslagen omdat er {1} conceptDelete en {2} conceptAdd elementen zijn.",
                        avChange.id, conceptDeletes.Count, conceptAdds.Count);

                    continue;
                }
                string fromName = (string)conceptDeletes[0].Attribute("name");
                string toName = (string)conceptAdds[0].Attribute("name");
                XName fromXName = Link.ToXName(fromName, conceptDeletes[0]);
                XName toXName = Link.ToXName(toName, conceptAdds[0]);

                if (!_avChanges.ContainsKey(fromXName.ToString()))
                {
                    _avChanges[fromXName.ToString()] = toXName.ToString();
                }
                else if (_avChanges[fromXName.ToString()] != toXName.ToString())
                {
                    AddError("Action '{0}'. Meerdere mappings vanaf hetzelfde conceptDelete '{1}'", avChange.id, fromXName);
                }
            }
        }

        /// <summary>
        /// Collects namespaceRename entries at any depth of the report; both fromURI and toURI must
        /// be present, and a later entry for the same fromURI overwrites an earlier one.
        /// </summary>
        private void ReadNamespaceMappings()
        {
            XNamespace nsVersioning = Namespaces.VersioningBase;
            var namespaceMappings = _versionXml.Descendants(nsVersioning + "namespaceRename");

            foreach (var namespaceMapping in namespaceMappings)
            {
                XElement fromUri = namespaceMapping.Element(nsVersioning + "fromURI");
                if (fromUri != null)
                {
                    string from = (string)fromUri.Attribute("value");
                    XElement toUri = namespaceMapping.Element(nsVersioning + "toURI");
                    if (toUri != null)
                    {
                        _namespaceMappings[from] = (string)toUri.Attribute("value");
                    }
                }
            }
        }

        /// <summary>
        /// Points the result at the target taxonomy by swapping a taxonomyHref equal to FromDts for
        /// ToDts; any other value is kept and logged as an error rather than thrown.
        /// </summary>
        private void ConvertTaxonomyHref(XElement result)
        {
            XNamespace av = Namespaces.DraneTiaTransformations;
            string source = (string)result.Element(av + "taxonomyHref");
            if (source == FromDts) result.Element(av + "taxonomyHref").Value = ToDts;
            else AddError("Origineel XBRL optimalisatie bestand is bestemd voor deze versioning.\nXBRL optimalisatie is voor '{0}', versioning is voor '{1}'",
                    source, FromDts);
        }

        /// <summary>
        /// Formats with the current culture and appends to _errors; the Transformer reaches this
        /// method through a delegate, so its messages end up in the same list.
        /// </summary>
        private void AddError(string format, params object[] args)
        {
            string error = string.Format(CultureInfo.CurrentCulture, format, args);
            _errors.Add(error);
        }

        /// <summary>
        /// Appends one taxonomyVersioning block listing every namespace rename, concept rename,
        /// concept ID change and AV change as from/to pairs, written exactly as stored, such as
        /// {ns}Name.
        /// </summary>
        private void AddVersioningInfo(XElement result)
        {
            XNamespace ns = Namespaces.DraneTiaTransformations;
            XElement info =
                new XElement(ns + "taxonomyVersioning",
                    from mapping in _namespaceMappings
                    select new XElement(ns + "namespaceRename",
                                       new XElement(ns + "fromURI", mapping.Key),
                                       new XElement(ns + "toURI", mapping.Value)),
                    from mapping in _elementMappings
                    select new XElement(ns + "conceptRename",
                                       new XElement(ns + "fromConcept", mapping.Key),
                                       new XElement(ns + "toConcept", mapping.Value)),
                    from mapping in _conceptIdMappings
                    select new XElement(ns + "conceptIDChange",
                                       new XElement(ns + "fromConcept", mapping.Key),
                                       new XElement(ns + "toConcept", mapping.Value)),
                     from mapping in _avChanges
                     select new XElement(ns + "avChange",
                                       new XElement(ns + "fromElement", mapping.Key),
                                       new XElement(ns + "toElement", mapping.Value))    
                    );

            result.Add(info);
        }

        /// <summary>
        /// The errors block is always added, even when it stays empty.
        /// </summary>
        private void AddErrors(XElement result)
        {
            XNamespace ns = Namespaces.DraneTiaTransformations;
            XElement errors = new XElement(ns + "versioningErrors",
                                           from e in _errors select new XElement(ns + "versioningError", e));

            result.Add(errors);
        }

        /// <summary>
        /// Each warning wraps a whole mapping element removed by CheckForInvalidTargets; the block
        /// is added even when empty.
        /// </summary>
        private void AddWarnings(XElement result)
        {
            XNamespace ns = Namespaces.DraneTiaTransformations;
            XElement warnings = new XElement(ns + "versioningWarnings",
                                             from e in _warnings select new XElement(ns + "versioningWarning", e));

            result.Add(warnings);
        }

        /// <summary>
        /// Copies the document node by node from an XmlReader to an XmlWriter, renaming and
        /// rewriting on the way. Its flags record which special element was opened last; they
        /// decide how text is rewritten and which generated blocks are skipped.
        /// </summary>
        private class Transformer
        {
            /// <summary>
            /// These four tables are the factory's own dictionaries, held by reference, not copies.
            /// </summary>
            private readonly Dictionary<string, string> _namespaceMappings;
            private readonly Dictionary<string, string> _elementMappings;
            private readonly Dictionary<string, string> _conceptIdMappings;
            private readonly Dictionary<string, string> _avChanges;
            private readonly Taxonomy _toTaxonomy;
            /// <summary>
            /// True until the first start element is written; WriteAttributes uses it to emit
            /// namespace declarations once, on the root.
            /// </summary>
            private bool _isRootElement = true;
            /// <summary>
            /// Set when the matching element opens and cleared by WriteEndElement on any end tag,
            /// so each covers text up to the first closing tag after its start.
            /// </summary>
            private bool _inMappingHelp;
            private bool _inScenarioDimensions;
            private bool _inXbrlCode;
            private bool _inXbrlNmsp;
            /// <summary>
            /// Set while inside a previously generated block so CheckNode drops all of its content;
            /// cleared only by that block's own end tag.
            /// </summary>
            private bool _inVersioningErrors;
            private bool _inVersioningWarnings;
            private bool _inTaxonomyVersioning;

            /// <summary>
            /// Names of the special elements, compared with the current element's {namespace}local
            /// name.
            /// </summary>
            private readonly XName _mappingHelpName = Namespaces.DraneTiaTransformations + "mappingHelp";
            private readonly XName _scenarioDimensionsName = Namespaces.DraneTiaTransformations + "scenarioDimensions";
            private readonly XName _xbrlCode = Namespaces.DraneTiaTransformations + "xbrl_code";
            private readonly XName _xbrlNmsp = Namespaces.DraneTiaTransformations + "xbrl_nmsp";
            private readonly XName _versioningWarnings = Namespaces.DraneTiaTransformations + "versioningWarnings";
            private readonly XName _versioningErrors = Namespaces.DraneTiaTransformations + "versioningErrors";
            private readonly XName _taxonomyVersioning = Namespaces.DraneTiaTransformations + "taxonomyVersioning";

            /// <summary>
            /// Bound to the factory's AddError, so messages land in the factory's error list.
            /// </summary>
            private readonly Action<string, object[]> _addError;

            public Transformer(VersioningFactory factory)
            {
                _namespaceMappings = factory._namespaceMappings;
                _elementMappings = factory._elementMappings;
                _conceptIdMappings = factory._conceptIdMappings;
                _avChanges = factory._avChanges;
                _toTaxonomy = factory.ToTaxonomy;
                _addError = factory.AddError;
            }

            /// <summary>
            /// Streams the source through the writer into a memory buffer and then parses the
            /// buffer back into a new XElement; the source tree is only read.
            /// </summary>
            public XElement Execute(XElement source)
            {
                using (var intermediate = new MemoryStream())
                {
                    using (var outputWriter = XmlWriter.Create(intermediate))
                    {
                        using (var reader = source.CreateReader())
                        {
                            while (reader.Read())
                            {
                                // Nodes inside a skipped block bypass the switch entirely.
                                if (CheckNode(reader))
                                {
                                    switch (reader.NodeType)
                                    {
                                        case XmlNodeType.Element:
                                            WriteStartElement(outputWriter, reader);
                                            break;
                                        case XmlNodeType.Attribute:
                                            outputWriter.WriteAttributeString(reader.LocalName, reader.NamespaceURI, reader.Value);
                                            break;
                                        case XmlNodeType.Comment:
                                            outputWriter.WriteComment(reader.Value);
                                            break;
                                        case XmlNodeType.EndElement:
                                            WriteEndElement(outputWriter);
                                            break;
                                        case XmlNodeType.Text:
                                            WriteTextString(outputWriter, reader);
                                            break;
                                        case XmlNodeType.CDATA:
                                            outputWriter.WriteCData(reader.Value);
                                            break;
                                        case XmlNodeType.EntityReference:
                                        case XmlNodeType.Entity:
                                        case XmlNodeType.ProcessingInstruction:
                                        // Node types not handled above are left out of the output
                                        // and reported as errors.
                                        default:
                                            AddError("XmlNodeType '{0}' wordt niet verwerkt.", reader.NodeType);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    // Rewinding comes after the writer's using block has ended, because disposing
                    // the writer flushes its buffered output into the stream; reading earlier
                    // could see an incomplete document.
                    intermediate.Position = 0;
                    using (var resultReader = XmlReader.Create(intermediate))
                    {
                        return XElement.Load(resultReader);
                    }
                }
            }

            /// <summary>
            /// Decides whether the current node is written. The answer is computed before any flag
            /// is cleared, so the end tag of a skipped block is itself suppressed, matching its
            /// start tag, which WriteStartElement never writes. Empty blocks never set a flag,
            /// since XmlReader yields no end tag for them.
            /// </summary>
            private bool CheckNode(XmlReader reader)
            {
                bool output = !(_inVersioningErrors || _inVersioningWarnings || _inTaxonomyVersioning);
                if (!output)
                {
                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        string local = reader.LocalName;
                        string ns = reader.NamespaceURI;
                        XName element = XName.Get(local, ns);
                        if (element == _versioningErrors)
                        {
                            _inVersioningErrors = false;
                        }
                        else if (element == _versioningWarnings)
                        {
                            _inVersioningWarnings = false;
                        }
                        else if (element == _taxonomyVersioning)
                        {
                            _inTaxonomyVersioning = false;
                        }
                    }
                }
                
                return output;
            }

            /// <summary>
            /// Chooses the text rewrite by context: embedded names in free text inside mappingHelp
            /// or scenarioDimensions, whole-value lookups inside xbrl_nmsp or xbrl_code, and
            /// name-list rewriting everywhere else.
            /// </summary>
            private void WriteTextString(XmlWriter writer, XmlReader reader)
            {
                if (_inMappingHelp || _inScenarioDimensions)
                {
                    ConvertMappingHelp(writer, reader);
                }
                else if (_inXbrlNmsp || _inXbrlCode)
                {
                    ConvertAvStdText(writer, reader);
                }
                else
                {
                    ConvertTextNamespaces(writer, reader);
                }
            }

            /// <summary>
            /// Replaces the text only when it equals a table key: inside xbrl_nmsp only the
            /// namespace table is consulted, inside xbrl_code the element, concept ID and AV tables
            /// in that order, with the short-circuit making the first hit win. Unmatched text is
            /// written unchanged.
            /// </summary>
            private void ConvertAvStdText(XmlWriter writer, XmlReader reader)
            {
                string value = reader.Value;
                string mappedValue;
                if ((_inXbrlNmsp && _namespaceMappings.TryGetValue(value, out mappedValue)) ||
                    (_inXbrlCode && _elementMappings.TryGetValue(value, out mappedValue)) ||
                    (_inXbrlCode && _conceptIdMappings.TryGetValue(value, out mappedValue)) ||
                    (_inXbrlCode && _avChanges.TryGetValue(value, out mappedValue)))
                {
                    value = mappedValue;
                }
                writer.WriteString(value);
            }

            /// <summary>
            /// Rewrites names inside free text in two passes: a literal search-and-replace of every
            /// AV change key, then conversion of each name that follows a '&gt;{' marker up to the
            /// next '&lt;'.
            /// </summary>
            private void ConvertMappingHelp(XmlWriter writer, XmlReader reader)
            {
                string text = reader.Value;
                string result = "";

                // First get mappings that only exist in schemas
                foreach (KeyValuePair<string, string> element in _avChanges)
                {
                    // The key is escaped so braces and dots match literally, and the lookahead
                    // prevents partial matches, so {ns}Amount is not replaced inside
                    // {ns}AmountTotal; the evaluator inserts the value verbatim, so a '$' in it is
                    // not read as a substitution.
                    text = Regex.Replace(text, Regex.Escape(element.Key) + @"(?![\w.-])", match => element.Value);
                }

                // Then proceed with mappings that exists in taxonomy presentation
                while (!string.IsNullOrEmpty(text))
                {
                    // search for a '{' that begins an element name
                    int elementStart = text.IndexOf(">{", StringComparison.Ordinal);
                    // Example: in '<b>{ns}A</b>' the marker is at 2, so '<b>' goes to result; the
                    // remaining '{ns}A</b>' has '<' at 5, so '{ns}A' is converted, and the next
                    // pass finds no marker in '</b>' and appends it as is.
                    if (elementStart >= 0)
                    {
                        // add characters before element to result
                        result += text.Substring(0, elementStart + 1);
                        // Only the text up to and including '>' is consumed here, so each pass
                        // shortens the text by at least one character and the loop ends.
                        text = text.Substring(elementStart + 1);

                        // search for other element name
                        elementStart = text.IndexOf(">{", StringComparison.Ordinal);
                        // search for element end
                        int elementEnd = text.IndexOf("<", StringComparison.Ordinal);
                        // A name is taken only when a '<' exists and comes before the next marker;
                        // otherwise nothing beyond the '>' is consumed, and the next pass copies
                        // this segment unchanged up to the following marker.
                        if (elementEnd >= 0 && (elementEnd < elementStart || elementStart == -1))
                        {
                            // extract elementname
                            string element = text.Substring(0, elementEnd);
                            text = text.Substring(elementEnd);
                            //try converting element name
                            element = VersionElementsInString(element);
                            result += element;
                        }
                    }
                    else
                    {
                        // No marker left: the rest is copied and the loop ends.
                        result += text;
                        text = "";
                    }
                }

                writer.WriteString(result);
            }

            private void ConvertTextNamespaces(XmlWriter writer, XmlReader reader)
            {
                string value = VersionElementsInString(reader.Value);
                writer.WriteString(value);
            }

            /// <summary>
            /// Converts text only when it starts with '{', treating it as '|'-separated names such
            /// as '{old}A|{old}B'. Each name is looked up in the element, concept ID and AV tables
            /// in that order; failing all three, only its namespace is swapped, so with old mapped
            /// to new the result is '{new}A|{new}B'. Trailing whitespace is trimmed first; any
            /// other first character leaves the text untouched.
            /// </summary>
            private string VersionElementsInString(string text)
            {
                if (text.StartsWith("{", StringComparison.Ordinal))
                {
                    string[] names = text.TrimEnd().Split('|');
                    for (int index = 0; index < names.Length; index++)
                    {
                        string qualifiedName;
                        if (_elementMappings.TryGetValue(names[index], out qualifiedName))
                        {
                            names[index] = qualifiedName;
                        }
                        else if (_conceptIdMappings.TryGetValue(names[index], out qualifiedName))
                        {
                            names[index] = qualifiedName;
                        }
                        else if (_avChanges.TryGetValue(names[index], out qualifiedName))
                        {
                            names[index] = qualifiedName;
                        }
                        else
                        {
                            // The implicit conversion parses the {namespace}local form; a name
                            // without braces has an empty namespace and changes only if the empty
                            // namespace is mapped.
                            XName from = names[index];
                            if (_namespaceMappings.TryGetValue(from.NamespaceName, out qualifiedName))
                            {
                                XName mapped = XNamespace.Get(qualifiedName) +
                                               from.LocalName;
                                names[index] = mapped.ToString();
                            }
                        }
                    }
                    text = string.Join("|", names);
                }
                return text;
            }

            /// <summary>
            /// Clears all four text-context flags on every end tag, whichever element is closing.
            /// </summary>
            private void WriteEndElement(XmlWriter writer)
            {
                writer.WriteEndElement();
                _inMappingHelp = false;
                _inScenarioDimensions = false;
                _inXbrlCode = false;
                _inXbrlNmsp = false;
            }

            /// <summary>
            /// Writes the start tag under its new name. Special elements only set their flag and
            /// keep their name, and the three generated blocks are not written at all. Other
            /// elements are renamed by the first matching table (element, concept ID, AV), and only
            /// when none matches is the namespace table applied.
            /// </summary>
            private void WriteStartElement(XmlWriter writer, XmlReader reader)
            {
                string local = reader.LocalName;
                string ns = reader.NamespaceURI;
                string prefix = reader.Prefix;

                string element = XName.Get(local, ns).ToString();
                // IsEmptyElement is read before WriteAttributes moves the reader onto the
                // attributes, where it would no longer describe the element; the name parts above
                // are captured for the same reason.
                bool empty = reader.IsEmptyElement;
                
                // deal with special elements
                if ((XName)element == _mappingHelpName)
                {
                    _inMappingHelp = true;
                }
                else if ((XName)element == _scenarioDimensionsName)
                {
                    _inScenarioDimensions = true;
                }
                else if ((XName)element == _xbrlNmsp)
                {
                    _inXbrlNmsp = true;
                }
                else if ((XName)element == _xbrlCode)
                {
                    _inXbrlCode = true;
                }
                else if ((XName)element == _versioningErrors)
                {
                    _inVersioningErrors = !empty;
                    // Returning here also skips the block's attributes; for an empty block the
                    // flag stays false, as no end tag will follow.
                    return;
                }
                else if ((XName)element == _versioningWarnings)
                {
                    _inVersioningWarnings = !empty;
                    return;
                }
                else if ((XName)element == _taxonomyVersioning)
                {
                    _inTaxonomyVersioning = !empty;
                    return;
                }

                // element mapping
                else if (_elementMappings.TryGetValue(element, out string target))
                {
                    // Element and AV renames keep the source prefix; only concept ID changes take
                    // the target taxonomy's prefix via GetPrefix.
                    XName name = target;
                    local = name.LocalName;
                    ns = name.NamespaceName;
                }
                else if (_conceptIdMappings.TryGetValue(element, out target))
                {
                    XName name = target;
                    local = name.LocalName;
                    ns = name.NamespaceName;
                    prefix = GetPrefix(ns);
                }
                else if (_avChanges.TryGetValue(element, out target))
                {
                    XName name = target;
                    local = name.LocalName;
                    ns = name.NamespaceName;
                }

                // namespace mapping
                else if (_namespaceMappings.TryGetValue(ns, out target))
                {
                    // Only the namespace changes; local name and prefix stay as they were.
                    ns = target;
                }

                writer.WriteStartElement(prefix, local, ns);
                // correct presentationIDs
                WriteAttributes(writer, reader, XName.Get(local, ns));
                // An empty source element produces no EndElement from the reader, so it is closed
                // here.
                if (empty)
                {
                    writer.WriteEndElement();
                }
            }

            /// <summary>
            /// Scans the target taxonomy's namespace table, whose rows hold the prefix in column 0
            /// and the URI in column 1, returning the first prefix bound to the URI, or an empty
            /// string when none is.
            /// </summary>
            private string GetPrefix(string namespaceUri)
            {
                var namespaces = _toTaxonomy.Namespaces;
                for (int nIndex = 0, max = namespaces.GetLength(0); nIndex < max; nIndex++)
                {
                    string value = namespaces[nIndex, 1];
                    if (value.Equals(namespaceUri))
                        return namespaces[nIndex, 0];
                }
                return "";
            }

            /// <summary>
            /// On the root element it writes an xmlns declaration for every target-taxonomy
            /// namespace and returns, so the root's own attributes are not copied; this puts the
            /// prefixes used by GetPrefix in scope for the whole document. On other elements
            /// attributes are copied, except an id, which is re-resolved against the target
            /// presentations.
            /// </summary>
            private void WriteAttributes(XmlWriter writer, XmlReader reader, XName targetElement)
            {
                if (_isRootElement)
                {
                    var namespaces = _toTaxonomy.Namespaces;
                    for (int nIndex = 0, max = namespaces.GetLength(0); nIndex < max; nIndex++)
                    {
                        string prefix = namespaces[nIndex, 0];
                        string uri = namespaces[nIndex, 1];
                        // Passing the xmlns namespace URI makes the writer emit this as an
                        // xmlns:prefix declaration.
                        writer.WriteAttributeString(prefix, XNamespace.Xmlns.ToString(), uri);
                    }
                    _isRootElement = false;
                    return;
                }
                if (reader.MoveToFirstAttribute())
                {
                    do
                    {
                        // reader.Name is the qualified name, so only an attribute named id without
                        // a prefix takes this path.
                        if (reader.Name == "id")
                        {
                            string attributeValue = reader.Value;
                            // change id to reference a valid presentation id
                            // Search for a presentation element with matching targetXName and attributeValue 
                            var presentationElements =
                                (from p in _toTaxonomy.PresentationsList
                                from el in p.PresentationElements
                                where el.XName == targetElement && p.Id == attributeValue
                                select p.Id).Distinct();
                            string presentationId;
                            try
                            {
                                // The first query filters on the old id, so after Distinct it
                                // yields either that id or nothing; if nothing, the fallback looks
                                // for the one presentation that contains the element.
                                presentationId = presentationElements.SingleOrDefault();
                                if (presentationId == null)
                                {
                                    // Search for a presentation element with matching targetXName
                                    var alternatives =
                                        (from p in _toTaxonomy.PresentationsList
                                        from el in p.PresentationElements
                                        where el.XName == targetElement
                                        select p.Id).Distinct();
                                    // SingleOrDefault gives null when no presentation contains the
                                    // element and throws when several do, which the catch below
                                    // handles.
                                    presentationId = alternatives.SingleOrDefault();
                                }
                            }
                            catch (InvalidOperationException)
                            {
                                // get alternatives
                                var alt =
                                    (from p in _toTaxonomy.PresentationsList
                                    from el in p.PresentationElements
                                    where el.XName == targetElement
                                    select p.Id).Distinct();
                                // Example: if the element appears in presentations p1 and p2 and
                                // the old id is p3, the error lists 'p1, p2' and p3 is kept.
                                string[] alternatives = alt.ToArray();
                                AddError("Cannot convert presentation ID '{0}' for element '{1}'. Possible values '{2}'",
                                    attributeValue, targetElement, string.Join(", ", alternatives));
                                presentationId = attributeValue;
                            }
                            // Null means no presentation holds the element, so the original id is
                            // written unchanged.
                            if (presentationId != null)
                            {
                                writer.WriteAttributeString(reader.Name, presentationId);
                            }
                            else
                            {
                                writer.WriteAttributeString(reader.Name, attributeValue);
                            }
                        }
                        else
                        {
                            // Other attributes are copied with their prefix, namespace and value
                            // as they are.
                            writer.WriteAttributeString(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                        }
                    } while (reader.MoveToNextAttribute());
                }
            }
            /// <summary>
            /// Forwards to the factory's delegate so messages raised during Execute share the
            /// factory's error list.
            /// </summary>
            private void AddError(string format, params object[] args)
            {
                _addError(format, args);
            }
        }
    }

}
