using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

using DraneTia.Xbrl.Data;
using DraneTia.Xbrl.Data.Linkbase;
using DraneTia.Xbrl.Data.Xlink;
using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Xbrl.Data.Xml;

namespace DraneTia.Xbrl.Data {

    /// <summary>
    /// This factory loads an DraneTia transformations document (transformationRules, instanceGenerator,
    /// FormulaLinkbase restructure, etc.) and an XBRL taxonomy and optimizes the document for the specific
    /// taxonomy which is being used. Optimizations include: (1) setting the taxonomy reference, (2) correcting
    /// id's to the presentation id, (3) removing links to unused concepts in the transformations document,
    /// (4) reporting unknown mapping help targets.
    /// </summary>
    public class OptimizationFactory {

        #region -----------------------------| Internal fields |------------------

        Taxonomy _taxonomy;
        XDocument _doc;
        List<string> _errors;
        string _taxonomyUrl;
        /// <summary>
        /// Every lookup of the transformations document uses this namespace, so elements outside it
        /// are never matched.
        /// </summary>
        static XNamespace _ns = DraneTia.Xbrl.Data.Xml.Namespaces.DraneTiaTransformations;

        #endregion

        #region -----------------------------| Public members |--------------------

        /// <summary>
        /// Load creates the list this wraps, so Load has to run before this property is read.
        /// </summary>
        public ReadOnlyCollection<string> Errors => _errors.AsReadOnly();

        /// <summary>
        /// Loads an DraneTia transformations document (transformationRules, instanceGenerator,
        /// FormulaLinkbase restructure, etc.) into a memory model.
        /// </summary>
        /// <param name="input">The flattened XML.</param>
        public void Load(string input, string taxonomyUrl) {

            if (string.IsNullOrEmpty(input)) {
                throw new ArgumentNullException("input");
            }

            if (string.IsNullOrEmpty(taxonomyUrl)) {
                throw new ArgumentNullException("taxonomyUrl");
            }

            // Each Load starts a fresh error list, so messages from an earlier run are dropped.
            _errors = new();

            var taxonomyFactory = new TaxonomyFactory();
            _taxonomy = taxonomyFactory.Load(taxonomyUrl);
            _taxonomyUrl = taxonomyUrl;
            // XDocument.Load reads input as a file path or URI, not as XML text.
            _doc = XDocument.Load(input);
        }

        /// <summary>
        /// Optimizes the loaded DraneTia transformations document and stores it.
        /// </summary>
        /// <param name="output">The optimized XML file.</param>
        public void Generate(string output) {

            if (string.IsNullOrEmpty(output)) {
                throw new ArgumentNullException("output");
            }

            // Steps run in this order because ReportErrors takes a snapshot of the errors. It has
            // to run last so that it captures the errors from the cleaning and checking steps.
            CleanInvalidLinks("source");
            CleanInvalidLinks("replaceWith");
            CheckInvalidMappingHelp();
            UpdateTargetTaxonomy();
            ReportErrors(_doc.Root);

            _doc.Save(output);
        }

        void CheckInvalidMappingHelp() {

            var mappingHelps = _doc.Elements(_ns + "transformations").Descendants(_ns + "mappingHelp");

            foreach (var mappingHelp in mappingHelps) {
                // The mappingHelp text holds escaped markup. It is wrapped in one root so it
                // parses as a single element, and malformed text makes Parse throw. The target
                // names are then matched with no namespace.
                var replacedXml = XElement.Parse("<mappingHelp>" + mappingHelp.Value + "</mappingHelp>");

                ValidateMappingHelpTarget(replacedXml, "AVcreditcopy");
                ValidateMappingHelpTarget(replacedXml, "AVreversecopy");
                ValidateMappingHelpTarget(replacedXml, "AVaddcopy");
                ValidateMappingHelpTarget(replacedXml, "AVdebetcopy");
                ValidateMappingHelpTarget(replacedXml, "AVlinkspecification");
                ValidateMappingHelpTarget(replacedXml, "AVspecification");
                ValidateMappingHelpTarget(replacedXml, "AVmakecopyof");
            }
        }

        void ValidateMappingHelpTarget(XElement mappingHelp, string nodeName) {

            foreach (var element in mappingHelp.Descendants(nodeName)) {
                // Each occurrence is checked on its own, so a repeated unknown target is reported
                // once per occurrence.
                if (GetPresentationElementByHyrarchicalId(element.Value) == null) {
                    AddError("Unkown target for an {0}: '{1}'", nodeName, element.Value );
                }
            }
        }

        /// <summary>
        /// Changes the taxonomy reference.
        /// </summary>
        void UpdateTargetTaxonomy() {
            // Single throws if the root has no direct taxonomyHref child or has more than one.
            var taxonomyHref = _doc.Elements(_ns + "transformations").Elements(_ns + "taxonomyHref").Single();
            taxonomyHref.Value = _taxonomyUrl;
        }

        /// <summary>
        /// Cleans the invalid links.
        /// </summary>
        void CleanInvalidLinks(string elementName) {
            // Removals are collected first, because removing nodes while the lazy Descendants
            // query is still being walked would disturb the iteration.
            var removeNodes = new List<XElement>();
            var sources = _doc.Elements(_ns + "transformations").Descendants(_ns + elementName);

            foreach (var source in sources) {
                try {
                    // An unknown name removes the whole parent rule, not just this element. Single
                    // throws if the element does not have exactly one child, and only a
                    // NullReferenceException is turned into an error.
                    if (GetPresentationElementByName(source.Elements().Single()) == null) {
                        removeNodes.Add(source.Parent);
                    }
                } catch (NullReferenceException ex) {
                    AddError(ex.Message, source);
                }
            }

            foreach (var node in removeNodes) {
                node.Remove();
            }
        }

        /// <summary>
        /// Adds an error to the error message.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The args.</param>
        void AddError(string format, params object[] args) {
            _errors.Add(string.Format(System.Globalization.CultureInfo.CurrentCulture, format, args));
        }

        /// <summary>
        /// Reports the errors encountered in optimizing the transformation rules.
        /// </summary>
        /// <param name="result">The result.</param>
        void ReportErrors(XElement result) {
            // An empty generationErrors element is still added when there are no errors.
            var errors = new XElement(_ns + "generationErrors",
                _errors.Select(e => new XElement(_ns + "generationError", e)));
            result.Add(errors);
        }

        #endregion

        #region -----------------------------| Private helpers |-------------------

        /// <summary>
        /// Gets the element by looking up its name.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns></returns>
        PresentationElement GetPresentationElementByName(XElement element) {

            // A match needs both the element name and the hierarchical id, and the first match
            // across presentations wins.
            PresentationElement pe = _taxonomy.Presentations.
                SelectMany(p => p.PresentationElements,
                    (p, pe) => new { p, pe }).
                Where(a => a.pe.XName == element.Name && a.pe.HyrarchicalId == element.Value).Select(a => a.pe).FirstOrDefault();

            // A missing id attribute throws NullReferenceException here, and CleanInvalidLinks
            // reports it. An empty id is left as it is, and any other id is rewritten to the
            // owning presentation's id.
            if (pe != null && !String.IsNullOrEmpty(element.Attribute("id").Value)) {
                element.Attribute("id").Value = pe.Presentation.Id;
            }

            return pe;
        }

        PresentationElement GetPresentationElementByHyrarchicalId(string hyrarchicalId) {

            // Only the hierarchical id is compared, so an element of any name with that id counts
            // as a known target.
            return _taxonomy.Presentations.
                SelectMany(p => p.PresentationElements,
                    (p, pe) => new { p, pe }).
                Where(a => a.pe.HyrarchicalId == hyrarchicalId).Select(a => a.pe).FirstOrDefault();
        }


        #endregion
    }
}
