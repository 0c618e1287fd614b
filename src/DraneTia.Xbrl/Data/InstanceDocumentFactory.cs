/*
 * Reads an XBRL instance document from a path or URL and builds an InstanceDocument from it. Load
 * reads the XML, passes each schemaRef, linkbaseRef, roleRef and arcroleRef to a TaxonomyFactory,
 * and asks the processed taxonomy for an empty instance. Contexts and units are parsed next into
 * two dictionaries held on this object. The fact loader then uses those dictionaries to resolve
 * contextRef and unitRef, so they must be filled before facts are read. Facts are matched by name
 * against taxonomy elements, descending into tuples, and footnotes come last because they find
 * facts by id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

using DraneTia.Shared.Logging;
using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Data.Linkbase;
using DraneTia.Xbrl.Data.Xlink;
using DraneTia.Xbrl.Data.Xml;
using DraneTia.Xbrl.Data.Xbrl;

using Taxonomy = DraneTia.Xbrl.Data.Xbrl.Taxonomy;
using System.Runtime.InteropServices;

namespace DraneTia.Xbrl.Data
{
    /// <summary>
    /// Holds state between steps: the context and unit dictionaries are cleared and refilled by
    /// each Load, so two Loads running at once on one object would overwrite each other's lookups.
    /// </summary>
    [ComVisible(true)]
    public sealed class InstanceDocumentFactory
    {
        /// <summary>
        /// Throws ArgumentNullException for an empty string as well as for null. The steps run in a
        /// fixed order: taxonomy references, then processing, then contexts and units, then facts,
        /// then footnotes.
        /// </summary>
        public InstanceDocument Load(string path)
        {
            if(string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            if(!path.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                !path.StartsWith("https://", StringComparison.OrdinalIgnoreCase) &&
                !path.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                path = "file://" + path;
            }
            
            // The normalized path is also passed as the base path to every reference parser and
            // stored on the result.
            var instanceXml = XDocumentFactory.GetXDocument(path, false);
            var taxonomyFactory = new TaxonomyFactory();
            AddSchemas(taxonomyFactory, instanceXml, path);
            AddLinkbase(taxonomyFactory, instanceXml, path);
            AddRole(taxonomyFactory, instanceXml, path);
            AddArcrole(taxonomyFactory, instanceXml, path);
            // Process runs only after every schema, linkbase, role and arcrole reference has been
            // added.
            taxonomyFactory.Process();

            var taxonomy = taxonomyFactory.Taxonomy;
            var result = taxonomy.GenerateInstanceDocument();
            result.Path = path;
            // Contexts and units must be loaded before the facts, because fact loading looks them
            // up by id in the dictionaries these calls fill.
            LoadContextList(instanceXml, result);
            LoadUnitList(instanceXml, result);
            LoadElementsFromXml(taxonomy,
                instanceXml, result);
            LoadFootnotes(instanceXml, result);
            // Marks the freshly loaded document as unchanged, whatever the filling calls above
            // recorded.
            result.HasChanges = false;
            return result;
        }

        /// <summary>
        /// Reads only footnoteLink elements that are direct children of an xbrli:xbrl element
        /// directly under instanceXml. Each link gets its own FootnoteFactory, which attaches that
        /// link's footnotes to facts already in result.
        /// </summary>
        private static void LoadFootnotes(XContainer instanceXml, InstanceDocument result)
        {
            if(instanceXml == null)
            {
                throw new ArgumentNullException("instanceXml");
            }

            if(result == null)
            {
                throw new ArgumentNullException("result");
            }

            XNamespace link = Namespaces.Linkbase;
            var footnoteXmlList = instanceXml.Elements(Namespaces.Xbrli + "xbrl").Elements(link + "footnoteLink");

            foreach(var item in footnoteXmlList)
            {
                var footnoteFactory = new FootnoteFactory(result);
                footnoteFactory.Parse(item);
            }
        }

        /// <summary>
        /// Uses Descendants, so a schemaRef is found at any depth. At least one is required: with
        /// none, XmlSchemaValidationException is thrown before any schema is added.
        /// </summary>
        private static void AddSchemas(TaxonomyFactory taxonomyFactory,
            XContainer instanceXml, string basePath)
        {
            if(taxonomyFactory == null)
            {
                throw new ArgumentNullException("taxonomyFactory");
            }

            if(instanceXml == null)
            {
                throw new ArgumentNullException("instanceXml");
            }

            var refList = instanceXml.Descendants(Namespaces.Linkbase + "schemaRef").ToList();
            
            if(refList.Count == 0)
            {
                throw new XmlSchemaValidationException("Required schemaRef element is missing");
            }

            foreach(var item in refList)
            {
                var link = Link.Parse(item, basePath);
                taxonomyFactory.AddSchema(link);
            }
        }

        /// <summary>
        /// Linkbase references are optional; with none the loop does nothing. They are parsed with
        /// LinkbaseRef.Parse rather than Link.Parse.
        /// </summary>
        private static void AddLinkbase(TaxonomyFactory taxonomyFactory,
            XContainer instanceXml, string basePath)
        {
            if(taxonomyFactory == null)
            {
                throw new ArgumentNullException("taxonomyFactory");
            }

            if(instanceXml == null)
            {
                throw new ArgumentNullException("instanceXml");
            }

            var refList = instanceXml.Descendants(Namespaces.Linkbase + "linkbaseRef").ToList();

            foreach(var item in refList)
            {
                var link = LinkbaseRef.Parse(item, basePath);
                taxonomyFactory.AddLinkbase(link);
            }
        }

        /// <summary>
        /// Arcrole references are optional. Each is parsed against basePath and handed to the
        /// taxonomy factory.
        /// </summary>
        private static void AddArcrole(TaxonomyFactory taxonomyFactory,
            XContainer instanceXml, string basePath)
        {
            if(taxonomyFactory == null)
            {
                throw new ArgumentNullException("taxonomyFactory");
            }

            if(instanceXml == null)
            {
                throw new ArgumentNullException("instanceXml");
            }

            var refList = instanceXml.Descendants(Namespaces.Linkbase + "arcroleRef").ToList();

            foreach(var item in refList)
            {
                var link = Link.Parse(item, basePath);
                taxonomyFactory.AddArcrole(link);
            }
        }

        /// <summary>
        /// Role references are optional and are handled the same way as arcrole references.
        /// </summary>
        private static void AddRole(TaxonomyFactory taxonomyFactory,
            XContainer instanceXml, string basePath)
        {
            if(taxonomyFactory == null)
            {
                throw new ArgumentNullException("taxonomyFactory");
            }

            if(instanceXml == null)
            {
                throw new ArgumentNullException("instanceXml");
            }

            var refList = instanceXml.Descendants(Namespaces.Linkbase + "roleRef").ToList();

            foreach(var item in refList)
            {
                var link = Link.Parse(item, basePath);
                taxonomyFactory.AddRole(link);
            }
        }

        /// <summary>
        /// Starts the recursive fact load from the taxonomy's root elements. The parent null check
        /// is left to the overload it calls.
        /// </summary>
        private void LoadElementsFromXml(Taxonomy taxonomy,
            XContainer instanceXml, ValueContainer parent)
        {
            if(taxonomy == null)
            {
                throw new ArgumentNullException("taxonomy");
            }

            if(instanceXml == null)
            {
                throw new ArgumentNullException("instanceXml");
            }

            var elements = taxonomy.RootElements;
            LoadElementsFromXml(elements, instanceXml, parent);
        }

        /// <summary>
        /// Walks only the direct children of instanceXml, matching each by name against the given
        /// candidate elements. The candidate set narrows to a tuple's InstanceChildren as the walk
        /// descends into tuples.
        /// </summary>
        private void LoadElementsFromXml(InstanceElement[] instanceElements,
            XContainer instanceXml, ValueContainer parent)
        {
            if(instanceElements == null)
            {
                throw new ArgumentNullException("instanceElements");
            }

            if(instanceXml == null)
            {
                throw new ArgumentNullException("instanceXml");
            }

            if(parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            foreach(var xmlElement in instanceXml.Elements())
            {
                // contemperary instance document - look for xbrli:xbrl
                if(xmlElement.Name == Namespaces.Xbrli + "xbrl")
                {
                    // An xbrli:xbrl element is not a fact. The walk goes into it with the same
                    // candidates and parent, which is how a document's root leads to the facts.
                    LoadElementsFromXml(instanceElements, xmlElement, parent);
                }
                else
                {
                    // Takes the first candidate with the same XName. A child whose name matches no
                    // candidate is skipped without error.
                    var instanceElement = instanceElements.FirstOrDefault(el => el.XName == xmlElement.Name);

                    if(instanceElement != null)
                    {
                        if(instanceElement.IsTuple())
                        {
                            // The tuple is added to its parent before its children are read. Its
                            // children then load into the tuple itself, matched only against the
                            // tuple's own child elements.
                            var tuple = parent.CreateTuple(instanceElement);
                            parent.AddValue(tuple);
                            LoadElementsFromXml(instanceElement.InstanceChildren, xmlElement, tuple);
                        }
                        else
                        {
                            // retrieve context and unit
                            Context context = null;
                            Unit unit = null;
                            string decimals = null;
                            string precision = null;
                            // A missing contextRef, or an id absent from _contextList, leaves
                            // context null. TryGetValue writes null when the id is not found.
                            var contextRef = xmlElement.Attribute("contextRef");

                            if(contextRef != null)
                            {
                                var contextId = contextRef.Value;
                                _contextList.TryGetValue(contextId, out context);
                            }

                            // Unit resolution follows the same rule: no unitRef or an unknown id
                            // gives a null unit.
                            var unitRef = xmlElement.Attribute("unitRef");

                            if(unitRef != null)
                            {
                                var unitId = unitRef.Value;
                                _unitList.TryGetValue(unitId, out unit);
                            }

                            // decimals and precision are kept as raw attribute text and are null
                            // when the attribute is missing.
                            decimals = (string)xmlElement.Attribute("decimals");
                            precision = (string)xmlElement.Attribute("precision");
                            object value = null;
                            // The explicit bool? conversion gives null when xsi:nil is absent. It
                            // reads "true" or "1" as true and throws FormatException for text that
                            // is not a valid xs:boolean.
                            var nil = (bool?)xmlElement.Attribute(Namespaces.Xsi + "nil");

                            // A nil fact is never converted and keeps a null value. For any other
                            // fact the element text is converted according to the matched taxonomy
                            // element.
                            if(nil == null || nil == false)
                            {
                                value = XbrlConvert.FromXmlString(xmlElement.Value,
                                    instanceElement);
                            }

                            var valueItem = parent.AddValue(instanceElement, context, unit,
                                decimals, precision, value);
                            var id = (string)xmlElement.Attribute("id");

                            // An id is copied only when it is non-empty. FootnoteFactory matches
                            // facts by this id, so facts without one never receive footnotes.
                            if(!string.IsNullOrEmpty(id))
                            {
                                valueItem.Id = id;
                            }

                            // IsNill is true only when the xsi:nil attribute is present and true.
                            valueItem.IsNill = nil != null && nil.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads unit elements that are direct children of any xbrli:xbrl element. If two units
        /// share an id, both go into instance.Units but the dictionary keeps the later one, so
        /// facts resolve to it.
        /// </summary>
        private void LoadUnitList(XContainer instanceXml, InstanceDocument instance)
        {
            _unitList.Clear();

            foreach(var xmlUnit in instanceXml
                                   .Descendants(Namespaces.Xbrli + "xbrl")
                                   .Elements(Namespaces.Xbrli + "unit")
                                   .ToList())
            {
                var unitFactory = new UnitFactory(instance);
                var unit = unitFactory.Parse(xmlUnit);
                _unitList[unit.Id] = unit;
                instance.Units.Add(unit);
            }
        }

        /// <summary>
        /// A context whose period form is not recognized comes back null. It is then left out of
        /// both the dictionary and instance.Contexts, and facts that refer to it get a null
        /// context.
        /// </summary>
        private void LoadContextList(XContainer instanceXml, InstanceDocument instance)
        {
            _contextList.Clear();

            foreach(var xmlContext in instanceXml
                                      .Descendants(Namespaces.Xbrli + "xbrl")
                                      .Elements(Namespaces.Xbrli + "context")
                                      .ToList())
            {
                var contextFactory = new ContextFactory(instance);
                var context = contextFactory.Parse(xmlContext);

                if(context != null)
                {
                    _contextList[context.Id] = context;
                    instance.Contexts.Add(context);
                }
            }
        }

        /// <summary>
        /// Maps unit id to parsed unit for the fact loader. It is rebuilt on every Load.
        /// </summary>
        private Dictionary<string, Unit> _unitList =
            new Dictionary<string, Unit>();

        /// <summary>
        /// Maps context id to parsed context. It is cleared and refilled per Load in the same way
        /// as _unitList.
        /// </summary>
        private Dictionary<string, Context> _contextList =
            new Dictionary<string, Context>();

        /// <summary>
        /// Resolves one footnoteLink by chaining locator, arc and footnote resource through their
        /// xlink labels.
        /// </summary>
        private class FootnoteFactory
        {
            private InstanceDocument _instance;

            public FootnoteFactory(InstanceDocument instance)
            {
                _instance = instance;
            }

            /// <summary>
            /// Tries every locator, arc and footnote combination for each fact with an id. For
            /// example, fact id "f1", a locator with href "#f1" and label "L1", an arc from "L1" to
            /// "N1", and a footnote labelled "N1" attach that footnote to the fact. Only an href of
            /// exactly "#" plus the id matches.
            /// </summary>
            public void Parse(XElement footnoteLink)
            {
                var arcs = GetArcs(footnoteLink);
                var locs = GetLocs(footnoteLink);
                var allFootnotes = GetAllFootnotes(footnoteLink);

                foreach(var valueItem in _instance.AllValues) 
                {
                    if(!string.IsNullOrEmpty(valueItem.Id))
                    {
                        var footnotes = locs
                                   .SelectMany(loc => arcs, (loc, arc) => new { loc, arc })
                                   .SelectMany(a => allFootnotes, (a, footnote) => new { a, footnote })
                                   .Where(a => a.a.loc.Label == a.a.arc.From &&
                                       a.a.arc.To == a.footnote.Label &&
                                       a.a.loc.Href == "#" + valueItem.Id)
                                   .Select(a => a.footnote)
                                   .ToList();

                        foreach(var footnote in footnotes)
                        {
                            valueItem.AddFootnote(footnote);
                        }
                    }
                }
            }

            /// <summary>
            /// Keeps only footnoteArc elements whose xlink:arcrole equals ArcRoles.FactFootnote.
            /// Arcs with any other or no arcrole are dropped before parsing.
            /// </summary>
            static List<Arc> GetArcs(XElement xml)
            {
                return xml
                       .Descendants(Namespaces.Linkbase + "footnoteArc")
                       .Select(arc => new { arc, arcRole = (string)arc.Attribute(Namespaces.Xlink + "arcrole")})
                       .Where(a => a.arcRole == ArcRoles.FactFootnote)
                       .Select(a => Arc.Parse<Arc>(a.arc))
                       .ToList();
            }

            /// <summary>
            /// Keeps only loc elements whose xlink:type is exactly "locator".
            /// </summary>
            static List<Locator> GetLocs(XElement xml)
            {
                return xml
                       .Descendants(Namespaces.Linkbase + "loc")
                       .Select(loc => new { loc, type = (string)loc.Attribute(Namespaces.Xlink + "type")})
                       .Where(a => a.type == "locator")
                       .Select(a => Locator.Parse<Locator>(a.loc))
                       .ToList();
            }

            /// <summary>
            /// Keeps only footnote elements whose xlink:type is exactly "resource". These become
            /// the candidates matched against arc targets.
            /// </summary>
            static List<Footnote> GetAllFootnotes(XElement xml)
            {
                return xml
                               .Descendants(Namespaces.Linkbase + "footnote")
                               .Select(note => new { note, type = (string)note.Attribute(Namespaces.Xlink + "type")})
                               .Where(a => a.type == "resource")
                               .Select(a => Footnote.Parse(a.note))
                               .ToList();
            }
        }

        /// <summary>
        /// Builds one Context per instance. The entity scheme and identifier are held in fields
        /// between ParseEntity and ParsePeriod, which is why a new factory is created for each
        /// context element.
        /// </summary>
        private class ContextFactory
        {
            private InstanceDocument _instance;
            private string _identifierScheme;
            private string _identifierValue;

            public ContextFactory(InstanceDocument instance)
            {
                _instance = instance;
            }

            /// <summary>
            /// ParseEntity must run before ParsePeriod, because the Create*Context calls read the
            /// identifier fields it sets. The id, scenario and segments are read only when a period
            /// was recognized. A missing id attribute throws NullReferenceException.
            /// </summary>
            public Context Parse(XElement xmlContext)
            {
                Context context = null;
                ParseEntity(xmlContext);
                context = ParsePeriod(xmlContext);
                
                if(context != null)
                {
                    var id = xmlContext.Attribute("id").Value;
                    context.Id = id;
                    ParseScenario(xmlContext, context);
                    ParseSegments(xmlContext, context);
                }

                return context;
            }

            /// <summary>
            /// Takes the first entity and its first identifier. If either is missing, First throws
            /// InvalidOperationException.
            /// </summary>
            private void ParseEntity(XElement xmlContext)
            {
                XNamespace xbrli = Namespaces.Xbrli;
                var xmlEntity = xmlContext
                                .Descendants(xbrli + "entity")
                                .First()
                                .Descendants(xbrli + "identifier")
                                .First();

                _identifierScheme = xmlEntity.Attribute("scheme").Value;
                _identifierValue = xmlEntity.Value;
            }

            /// <summary>
            /// Checks instant, then start and end dates, then forever, with each later match
            /// replacing the earlier one. So if several are present, forever wins over a duration,
            /// and a duration wins over an instant. A startDate without an endDate creates nothing,
            /// and null is returned if no form matches.
            /// </summary>
            private Context ParsePeriod(XElement xmlContext)
            {
                Context context = null;
                XNamespace xbrli = Namespaces.Xbrli;
                var xmlPeriod = xmlContext.Descendants(xbrli + "period").First();
                var xmlInstant = xmlPeriod.Descendants(xbrli + "instant").FirstOrDefault();

                if(xmlInstant != null)
                {
                    // Dates are parsed with XmlDateTimeSerializationMode.Local, so values carrying
                    // a time zone are converted to the machine's local time.
                    var instant = XmlConvert.ToDateTime(xmlInstant.Value,
                        XmlDateTimeSerializationMode.Local);
                    context = _instance.CreateInstantContext(_identifierScheme,
                        _identifierValue, instant);
                }

                var xmlStart = xmlPeriod.Descendants(xbrli + "startDate").FirstOrDefault();
                var xmlEnd = xmlPeriod.Descendants(xbrli + "endDate").FirstOrDefault();

                if((xmlStart != null) && (xmlEnd != null))
                {
                    var start = XmlConvert.ToDateTime(xmlStart.Value,
                        XmlDateTimeSerializationMode.Local);
                    var end = XmlConvert.ToDateTime(xmlEnd.Value,
                        XmlDateTimeSerializationMode.Local);
                    context = _instance.CreatePeriodContext(_identifierScheme,
                        _identifierValue, start, end);
                }

                var xmlForever = xmlPeriod.Descendants(xbrli + "forever").FirstOrDefault();

                if(xmlForever != null)
                {
                    context = _instance.CreateForeverContext(_identifierScheme,
                        _identifierValue);
                }

                return context;
            }

            /// <summary>
            /// Registers each scenario child's namespace with the instance before storing the
            /// element. When the element has no prefix in scope, the prefix is taken from the
            /// taxonomy's global element declaration for that qualified name.
            /// </summary>
            private void ParseScenario(XElement xmlContext, Context context)
            {
                XNamespace xbrli = Namespaces.Xbrli;
                var taxonomy = _instance.Taxonomy;
                var scenario = xmlContext.Descendants(xbrli + "scenario").Elements();
                var embeddedScenario = scenario.ToList();

                foreach(var element in embeddedScenario)
                {
                    try
                    {
                        var prefix = element.GetPrefixOfNamespace(element.Name.Namespace);

                        if(string.IsNullOrEmpty(prefix))
                        {
                            var qname = new XmlQualifiedName(element.Name.LocalName,
                                element.Name.NamespaceName);
                            prefix = Namespaces.GetTargetNamespacePrefix(taxonomy.XmlSchemaSet.GlobalElements[qname]);
                        }

                        _instance.AddNamespace(prefix, element.Name.Namespace);
                    }
                    catch(ArgumentException ex)
                    {
                        MessageLogger.LogError(ex, string.Format(CultureInfo.CurrentCulture,
                            "{0} - Duplicate namespace prefix",
                            MethodBase.GetCurrentMethod().DeclaringType));
                    }

                    context.Scenarios.Add(element);
                }
            }

            /// <summary>
            /// Reads segment children under the first entity only. Unlike scenarios, there is no
            /// fallback to the taxonomy when the element has no prefix.
            /// </summary>
            private void ParseSegments(XElement xmlContext, Context context)
            {
                XNamespace xbrli = Namespaces.Xbrli;
                var xmlSegment = xmlContext
                                 .Descendants(xbrli + "entity")
                                 .First()
                                 .Descendants(xbrli + "segment")
                                 .Elements().ToList();

                foreach(var element in xmlSegment)
                {
                    try
                    {
                        var prefix = element.GetPrefixOfNamespace(element.Name.Namespace);
                        _instance.AddNamespace(prefix, element.Name.Namespace);
                    }
                    catch(ArgumentException ex)
                    {
                        MessageLogger.LogError(ex, string.Format(CultureInfo.CurrentCulture,
                            "{0} - Duplicate namespace prefix",
                            MethodBase.GetCurrentMethod().DeclaringType));
                    }

                    context.Segments.Add(element);
                }
            }
        }

        /// <summary>
        /// Turns an xbrli:unit element into one of three unit kinds created through the instance.
        /// </summary>
        private class UnitFactory
        {
            private InstanceDocument _instance;

            public UnitFactory(InstanceDocument instance)
            {
                _instance = instance;
            }

            /// <summary>
            /// A divide element takes priority over plain measures, and SingleOrDefault throws if
            /// there is more than one divide. Two or more direct measures make a multi-measure
            /// unit; otherwise the first measure makes a single unit. With neither a divide nor a
            /// measure, xmlMeasures[0] throws ArgumentOutOfRangeException.
            /// </summary>
            internal Unit Parse(XElement xmlUnit)
            {
                Unit unit = null;
                var xmlMeasures = xmlUnit.Elements(Namespaces.Xbrli + "measure").ToList();
                var xmlDivide = xmlUnit.Elements(Namespaces.Xbrli + "divide").SingleOrDefault();

                if(xmlDivide != null)
                {
                    var divideUnit = _instance.CreateDivideMeasureUnit();
                    // The numerator and denominator keep the measure text in document order,
                    // stored as read-only lists.
                    var xmlNumerator = xmlDivide
                                       .Descendants(Namespaces.Xbrli + "unitNumerator")
                                       .Elements(Namespaces.Xbrli + "measure").ToList();
                    List<string> values = new List<string>();

                    foreach(var xmlMeasure in xmlNumerator)
                    {
                        values.Add(xmlMeasure.Value);
                    }

                    divideUnit.UnitNumerator = values.AsReadOnly();
                    var xmlDenominator = xmlDivide
                                         .Descendants(Namespaces.Xbrli + "unitDenominator")
                                         .Elements(Namespaces.Xbrli + "measure").ToList();
                    values = new List<string>();

                    foreach(var xmlMeasure in xmlDenominator)
                    {
                        values.Add(xmlMeasure.Value);
                    }

                    divideUnit.UnitDenominator = values.AsReadOnly();
                    unit = divideUnit;
                }
                else if(xmlMeasures.Count > 1)
                {
                    List<string> values = new List<string>();
                    xmlMeasures.ForEach(m => values.Add(m.Value));
                    unit = _instance.CreateMultiMeasureUnit(values.ToArray());
                }
                else
                {
                    // The measure text is turned into a qualified name so that the namespace and
                    // local name can be passed separately.
                    var qname = Link.ToXName(xmlMeasures[0]);
                    unit = _instance.CreateSingleUnit(qname.NamespaceName, qname.LocalName);
                }

                // Every unit needs an id attribute; without one, reading Value throws
                // NullReferenceException.
                var id = xmlUnit.Attribute("id").Value;
                unit.Id = id;

                return unit;
            }
        }
    }
}
