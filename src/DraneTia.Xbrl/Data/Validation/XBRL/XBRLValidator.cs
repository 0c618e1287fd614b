/*
 * Checks an XBRL instance document against a set of instance-level rules and collects
 * human-readable error messages instead of throwing. Validate runs every check in a fixed order
 * against one shared result list, so messages appear grouped by check in that order. Some checks
 * walk the raw XML from GetDocument, such as unit references and footnote links. Others walk the
 * object model: values, contexts and units, recursing into tuple values so nested facts are
 * checked too. The last check hands the list to each taxonomy definition, so those definitions can
 * append their own messages.
 */
namespace DraneTia.Xbrl.Data.Validation.XBRL;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Data.Linkbase;
using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Xbrl.Data.Xlink;

/// <summary>
/// Stateless validator: every helper is static and writes only into the list passed in, so one
/// instance can be reused across documents.
/// </summary>
internal class XBRLValidator : IXBRLValidator
{
    /// <summary>
    /// Accepts every non-null document; only a null argument is rejected.
    /// </summary>
    public bool AppliesTo(InstanceDocument document)
    {
        if (document is null) throw new ArgumentNullException(nameof(document));
        return true;
    }

    /// <summary>
    /// Returns an empty list when no check fires; messages are formatted with the current culture,
    /// so their text can vary by thread culture.
    /// </summary>
    public IList<string> Validate(InstanceDocument document)
    {
        if (document is null) throw new ArgumentNullException(nameof(document));
        var result = new List<string>();

        // Fetched once and shared by the three value checks and the essence-alias check; each of
        // them recurses into tuples itself.
        var values = document.Values;
        ValidateGeneratedXml(document, result);
        ValidateValuesWithDurationPeriods(values, result);
        ValidateValuesWithInstantPeriods(values, result);
        ValidateValuesWithUnits(values, result);
        ValidateEssenceAliasValues(document, values, result);
        ValidatePeriods(document, result);
        ValidateSegment(document, result);
        ValidateScenario(document, result);
        ValidateUnits(document.Units, result);
        ValidateRequiresElement(document, result);
        return result;
    }

    /// <summary>
    /// Flags a period context whose start is strictly after its end; equal start and end dates
    /// pass, and instant or forever contexts are skipped.
    /// </summary>
    private static void ValidatePeriods(InstanceDocument document, List<string> result)
    {
        foreach (var context in document.Contexts)
        {
            if (context is PeriodContext period && period.StartDate > period.EndDate)
            {
                result.Add(
                    string.Format(
                        System.Globalization.CultureInfo.CurrentCulture,
                        Properties.Resources.XbrlStartDateAfterEndDateError,
                        period.StartDate,
                        period.EndDate));
            }
        }
    }

    /// <summary>
    /// Runs two independent checks per segment, so one segment can produce several messages: at
    /// most one for xbrli-namespace content, plus one for every descendant that is an item.
    /// </summary>
    private static void ValidateSegment(InstanceDocument document, List<string> result)
    {
        var xbrli = Xml.Namespaces.Xbrli;
        var contexts = document.Contexts;
        var schemaSet = document.Taxonomy.XmlSchemaSet;

        foreach (var context in contexts)
        {
            // DescendantsAndSelf below includes the segment element itself as well as every nested
            // element.
            foreach (var segment in context.Segments)
            {
                // Validate no elements of the XBRL instance namespace are in the segment
                if (segment.DescendantsAndSelf().Where(el => el.Name.Namespace == xbrli).ToList().Count > 0)
                {
                    result.Add(string.Format(
                            System.Globalization.CultureInfo.CurrentCulture,
                            Properties.Resources.XbrlSegmentContainsXbrlElementsError,
                            segment.Name));
                }

                // Validate no XBRL items are in any element in a dimension
                foreach (var el in segment.DescendantsAndSelf())
                {
                    // Each element name is looked up among the taxonomy schema's global elements;
                    // names that are not declared globally give null and are skipped.
                    var xmlElement = new XmlQualifiedName(el.Name.LocalName, el.Name.NamespaceName);
                    var item = schemaSet.GlobalElements[xmlElement] as XmlSchemaElement;
                    // An element counts as an item only when its declared substitution group is
                    // exactly xbrli:item; elements whose substitution group derives from item
                    // indirectly are not matched here.
                    if (item != null
                        && item.SubstitutionGroup.Name == "item"
                        && item.SubstitutionGroup.Namespace == Xml.Namespaces.Xbrli.ToString())
                    {
                        result.Add(string.Format(
                                System.Globalization.CultureInfo.CurrentCulture,
                                Properties.Resources.XbrlSegmentContainsXbrlItemsError,
                                segment.Name));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same two checks as ValidateSegment, applied to each context's scenarios and reported with
    /// the scenario-specific messages.
    /// </summary>
    private static void ValidateScenario(InstanceDocument document, List<string> result)
    {
        var xbrli = Xml.Namespaces.Xbrli;
        var contexts = document.Contexts;
        var schemaSet = document.Taxonomy.XmlSchemaSet;

        foreach (var context in contexts)
        {
            foreach (var scenario in context.Scenarios)
            {
                // Validate no elements of the XBRL instance namespace are in the scenario
                if (scenario.DescendantsAndSelf().Where(el => el.Name.Namespace == xbrli).ToList().Count > 0)
                {
                    result.Add(string.Format(
                            System.Globalization.CultureInfo.CurrentCulture,
                            Properties.Resources.XbrlScenarioContainsXbrlElementsError,
                            scenario.Name));
                }

                // Validate no XBRL items are in any element in a dimension
                foreach (var el in scenario.DescendantsAndSelf())
                {
                    var xmlElement = new XmlQualifiedName(el.Name.LocalName, el.Name.NamespaceName);
                    var item = schemaSet.GlobalElements[xmlElement] as XmlSchemaElement;
                    if (item != null
                        && item.SubstitutionGroup.Name == "item"
                        && item.SubstitutionGroup.Namespace == Xml.Namespaces.Xbrli.ToString())
                    {
                        result.Add(string.Format(
                                System.Globalization.CultureInfo.CurrentCulture,
                                Properties.Resources.XbrlScenarioContainsXbrlItemsError,
                                scenario.Name));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Works on the XML tree rather than the parsed model, so references that the parsed model may
    /// not show (dangling unitRef values, footnote locators) can still be checked.
    /// </summary>
    private static void ValidateGeneratedXml(InstanceDocument document, List<string> result)
    {
        var doc = document.GetDocument();
        ValidateUnitRefs(result, doc);
        ValidateFootnoteRefs(result, doc, document.Path);
    }


    /// <summary>
    /// Collects each distinct non-empty unitRef attribute from any element; Distinct means a
    /// missing unit used by many facts is reported once.
    /// </summary>
    private static void ValidateUnitRefs(List<string> result, XDocument doc)
    {
        var unitRefs = doc
            .Descendants()
            .Select(el => new
            {
                el,
                unitRef = (string?)el.Attribute("unitRef"),
            })
            .Where(a => !string.IsNullOrEmpty(a.unitRef))
            .Select(a => a.unitRef!)
            .Distinct()
            .ToList();

        var xbrli = Xml.Namespaces.Xbrli;
        foreach (var unit in unitRefs)
        {
            // For each referenced id, scans every xbrli:unit in the document; an id that appears
            // only on a non-unit element still counts as missing.
            if (doc.Descendants(xbrli + "unit").Where(el => (string?)el.Attribute("id") == unit).Count() == 0)
            {
                result.Add(
                    string.Format(
                        System.Globalization.CultureInfo.CurrentCulture,
                        Properties.Resources.XbrlInvalidUnitRefError,
                        unit));
            }
        }
    }

    /// <summary>
    /// Walks every locator inside footnote links and checks three things in turn: where it points,
    /// that an arc leaves it, and that each arc reaches a footnote carrying xml:lang.
    /// </summary>
    private static void ValidateFootnoteRefs(List<string> result, XDocument doc, string? path)
    {
        var link = Xml.Namespaces.Linkbase;
        var xbrli = Xml.Namespaces.Xbrli;
        var xlink = Xml.Namespaces.Xlink;
        var xml = Xml.Namespaces.Xml;

        var locators = doc
            .Descendants(link + "footnoteLink")
            .Descendants(link + "loc")
            .ToList();

        // When the document has no path, a fixed absolute URI is used instead, so relative locator
        // hrefs such as "#f1" can still be resolved into absolute URIs.
        var documentRoot = new Uri(new Uri(path ?? "http://localhost/dummy.xml").ToString());
        foreach (var loc in locators)
        {
            // Link.Parse turns the locator into a URI relative to documentRoot; the comparison
            // below tells same-document targets from others.
            var href = Link.Parse(loc, documentRoot);
            // Uri equality ignores the fragment, so an href of "#f1" resolved against the root
            // compares equal to the root and counts as a same-document reference.
            if (href == documentRoot)
            {
                // The fragment is the target id; SafeUnescaped decodes percent-escapes that are
                // safe to decode before matching it against id attributes.
                var id = href.GetComponents(UriComponents.Fragment, UriFormat.SafeUnescaped);
                // Single throws when no element, or more than one element, carries that id, so a
                // dangling or duplicated fragment ends validation with an exception rather than a
                // message.
                var idElement =
                    doc
                    .Descendants()
                    .Where(el => (string?)el.Attribute("id") == id)
                    .Single();
                // Footnotes may point at facts; a locator that reaches a unit or context is
                // reported, and any other element kind passes.
                if (idElement.Name == xbrli + "unit")
                {
                    result.Add(
                        string.Format(
                            System.Globalization.CultureInfo.CurrentCulture,
                            Properties.Resources.XbrlFootnotePointsToUnitError,
                            id));
                }
                else if (idElement.Name == xbrli + "context")
                {
                    result.Add(
                            string.Format(
                                System.Globalization.CultureInfo.CurrentCulture,
                                Properties.Resources.XbrlFootnotePointsToContextError,
                                id));
                }
            }
            else
            {
                // Any href that resolves outside this document is reported, even if the target
                // exists.
                result.Add(
                        string.Format(
                            System.Globalization.CultureInfo.CurrentCulture,
                            Properties.Resources.XbrlFootnotePointsToDocumentError,
                            href));
            }

            // Arcs are matched by comparing their xlink:from with the locator's label, and only
            // among siblings in the same footnoteLink; a locator without a label only matches arcs
            // that also lack xlink:from.
            var label = (string?)loc.Attribute(xlink + "label");
            var arcs = loc.Parent?.Elements(link + "footnoteArc")
                .Where(el => (string?)el.Attribute(xlink + "from") == label)
                .ToList() ?? [];

            // A locator with no outgoing arc is reported by its label; arcs that do exist are then
            // followed to footnotes.
            if (arcs.Count == 0)
            {
                result.Add(
                    string.Format(
                        System.Globalization.CultureInfo.CurrentCulture,
                        Properties.Resources.XbrlFootnoteArcNotFoundError,
                        label));
            }
            else
            {
                foreach (var arc in arcs)
                {
                    var to = (string?)arc.Attribute(xlink + "to");
                    // Footnotes are also searched only within the same footnoteLink, matching
                    // their xlink:label against the arc's xlink:to.
                    var footnotes = loc.Parent?.Elements(link + "footnote")
                        .Where(el => (string?)el.Attribute(xlink + "label") == to)
                        .ToList() ?? [];

                    if (footnotes.Count == 0)
                    {
                        result.Add(
                            string.Format(
                                System.Globalization.CultureInfo.CurrentCulture,
                                Properties.Resources.XbrlFootnoteLabelNotFoundError,
                                to));
                    }
                    else
                    {
                        foreach (var footnote in footnotes)
                        {
                            // Each matching footnote is checked on its own, so an arc reaching two
                            // unlabelled-language footnotes gives two messages with the same
                            // label.
                            if ((string?)footnote.Attribute(xml + "lang") == null)
                            {
                                result.Add(
                                    string.Format(
                                        System.Globalization.CultureInfo.CurrentCulture,
                                        Properties.Resources.XbrlFootnoteNoLanguageFoundError,
                                        to));
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Lets each taxonomy definition add its own required-element messages to the same list; any
    /// ordering among them comes from DefinitionsList.
    /// </summary>
    private static void ValidateRequiresElement(InstanceDocument document, List<string> result)
    {
        document.Taxonomy.DefinitionsList.ForEach(dl =>
        {
            dl.ValidateRequiresElement(document, result);
        });
    }

    /// <summary>
    /// Units in the xbrli namespace may only use the measures pure or shares, ISO 4217 units must
    /// use a known currency code, and single units in any other namespace are not checked.
    /// </summary>
    private static void ValidateUnits(IList<Unit> units, List<string> result)
    {
        foreach (var unit in units)
        {
            if (unit is SingleUnit singleUnit)
            {
                if (singleUnit.XmlNamespace == Xml.Namespaces.Xbrli.NamespaceName)
                {
                    switch (singleUnit.Measure)
                    {
                        case "pure":
                        case "shares":
                            /* valid standard measures */
                            break;

                        default:
                            result.Add(string.Format(
                                    System.Globalization.CultureInfo.CurrentCulture,
                                    Properties.Resources.XbrlMeasurePureShareError,
                                    singleUnit.Measure));
                            break;
                    }
                }
                else if (singleUnit.XmlNamespace == Xml.Namespaces.Iso4217.NamespaceName)
                {
                    /* check valid currency codes */
                    if (!ISO4217.Codes.Contains(singleUnit.Measure))
                    {
                        result.Add(string.Format(
                                System.Globalization.CultureInfo.CurrentCulture,
                                Properties.Resources.XbrlMeasureCurrencyInvalidError,
                                singleUnit.Measure));
                    }
                }
            }

            // For a divide unit, each denominator measure that also appears in the numerator adds
            // one message; numerator [USD, shares] over denominator [shares] gives one.
            if (unit is DivideMeasureUnit divideUnit)
            {
                foreach (var denominator in divideUnit.UnitDenominator)
                {
                    if (divideUnit.UnitNumerator.Contains(denominator))
                    {
                        // This resource is added as-is, so the message does not name the unit or
                        // measure involved.
                        result.Add(Properties.Resources.XbrlUnitMeasureCancelsError);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Facts whose element has duration period type need a PeriodContext or ForeverContext; an
    /// instant context, or any other kind, is reported with the element name and context.
    /// </summary>
    private static void ValidateValuesWithDurationPeriods(IEnumerable<ValueItem> values, List<string> result)
    {
        foreach (var itemValue in values)
        {
            if (itemValue.Element.PeriodType == "duration" && itemValue.Context is not PeriodContext && itemValue.Context is not ForeverContext)
            {
                result.Add(
                    string.Format(
                        System.Globalization.CultureInfo.CurrentCulture,
                        Properties.Resources.XbrlItemRequiresPeriodOrForeverError,
                        itemValue.Element.XName,
                        itemValue.Context));
            }

            if (itemValue is TupleValueItem tuple)
            {
                // Tuples are recursed into after their own check, so nested facts are validated at
                // any depth.
                ValidateValuesWithDurationPeriods(tuple.Value.Values, result);
            }
        }
    }

    private static void ValidateValuesWithInstantPeriods(IEnumerable<ValueItem> values, List<string> result)
    {
        foreach (var itemValue in values)
        {
            // Instant-typed facts accept only an InstantContext; unlike the duration check, a
            // forever context is not allowed here.
            if (itemValue.Element.PeriodType == "instant" && itemValue.Context is not InstantContext)
            {
                result.Add(
                    string.Format(
                        System.Globalization.CultureInfo.CurrentCulture,
                        Properties.Resources.XbrlItemRequiresInstantError,
                        itemValue.Element.XName,
                        itemValue.Context));
            }

            if (itemValue is TupleValueItem tuple)
            {
                ValidateValuesWithInstantPeriods(tuple.Value.Values, result);
            }
        }
    }

    /// <summary>
    /// Applies per-type rules only to simple facts: Decimal facts need exactly one of decimals or
    /// precision (neither when nil), Monetary facts need an ISO 4217 unit, and Shares facts need
    /// xbrli:shares.
    /// </summary>
    private static void ValidateValuesWithUnits(ValueItem[] values, List<string> result)
    {
        foreach (var itemValue in values)
        {
            if (itemValue is InstanceValueItem instanceValue)
            {
                if (instanceValue.Element.DataTypeName == "Decimal")
                {
                    if (instanceValue.IsNill)
                    {
                        // A nil Decimal fact must carry neither attribute; having both or just one
                        // is reported the same way.
                        if (instanceValue.Decimals != null || instanceValue.Precision != null)
                        {
                            result.Add(
                                string.Format(
                                    System.Globalization.CultureInfo.CurrentCulture,
                                    Properties.Resources.XbrlNoPrecisionWithNilItemError,
                                    instanceValue.Element.Name));
                        }
                    }
                    else if (instanceValue.Decimals == null && instanceValue.Precision == null)
                    {
                        // A non-nil Decimal fact with neither attribute is reported; one with both
                        // attributes falls to the next branch.
                        result.Add(
                                string.Format(
                                    System.Globalization.CultureInfo.CurrentCulture,
                                    Properties.Resources.XbrlPrecisionRequiredError,
                                    instanceValue.Element.Name));
                    }
                    else if (instanceValue.Decimals != null && instanceValue.Precision != null)
                    {
                        result.Add(
                                string.Format(
                                    System.Globalization.CultureInfo.CurrentCulture,
                                    Properties.Resources.XbrlEitherPrecisionOrDecimalsError,
                                    instanceValue.Element.Name));
                    }
                }
                else if (instanceValue.Element.DataTypeName == "Monetary")
                {
                    if (instanceValue.Unit == null)
                    {
                        result.Add(
                            string.Format(
                                System.Globalization.CultureInfo.CurrentCulture,
                                Properties.Resources.XbrlMonetaryNoUnitError,
                                instanceValue.Element.Name));
                    }
                    else
                    {
                        // Only single units can satisfy the monetary rule; a divide or
                        // multiple-measure unit casts to null, fails the namespace test, and is
                        // reported with a null namespace.
                        var unit = instanceValue.Unit as SingleUnit;
                        // Only the namespace is checked here; whether the currency code is valid
                        // is left to ValidateUnits.
                        if (unit?.XmlNamespace != Xml.Namespaces.Iso4217.NamespaceName)
                        {
                            result.Add(
                                string.Format(
                                    System.Globalization.CultureInfo.CurrentCulture,
                                    Properties.Resources.XbrlMonetaryInvalidUnitError,
                                    instanceValue.Element.Name,
                                    unit?.XmlNamespace));
                        }
                    }
                }
                else if (instanceValue.Element.DataTypeName == "Shares")
                {
                    if (instanceValue.Unit == null)
                    {
                        result.Add(
                            string.Format(
                                System.Globalization.CultureInfo.CurrentCulture,
                                Properties.Resources.XbrlSharesNoUnitError,
                                instanceValue.Element.Name));
                    }
                    else
                    {
                        var unit = instanceValue.Unit as SingleUnit;
                        // The null-conditional makes the first test true for non-single units, so
                        // the || short-circuits and Measure is never read on a null unit.
                        if (unit?.XmlNamespace != Xml.Namespaces.Xbrli.NamespaceName || unit.Measure != "shares")
                        {
                            result.Add(
                                string.Format(
                                    System.Globalization.CultureInfo.CurrentCulture,
                                    Properties.Resources.XbrlSharesInvalidUnitError,
                                    instanceValue.Element.Name,
                                    unit?.XmlNamespace));
                        }
                    }
                }
            }

            // check nested values
            if (itemValue is TupleValueItem tuple)
            {
                ValidateValuesWithUnits(tuple.Value.Values, result);
            }
        }
    }

    /// <summary>
    /// For every essence-alias pair declared by any definition, pairs every matching From fact with
    /// every matching To fact at this nesting level: two From facts and three To facts give six
    /// comparisons.
    /// </summary>
    private static void ValidateEssenceAliasValues(InstanceDocument document, ValueItem[] values, List<string> result)
    {
        foreach (var definition in document.Taxonomy.DefinitionsList)
        {
            // Only InstanceValueItem facts are paired; tuples are skipped here and handled by the
            // recursion below.
            var pairs = (from alias in definition.GetEssenceAlias()
                         from fromValue in values.Where(val => val.Element.Element == alias.From)
                         from toValue in values.Where(val => val.Element.Element == alias.To)
                         let fromItem = fromValue as InstanceValueItem
                         let toItem = toValue as InstanceValueItem
                         where fromItem != null && toItem != null
                         select new { From = fromItem!, To = toItem! }).ToList();

            foreach (var pair in pairs)
            {
                CheckValuesForEssenceAliasViolations(pair.From, pair.To, result);
            }
        }

        // check nested values
        foreach (var itemValue in values)
        {
            if (itemValue is TupleValueItem tuple)
            {
                ValidateEssenceAliasValues(document, tuple.Value.Values, result);
            }
        }
    }

    /// <summary>
    /// Starts consistent and lets each failed test switch it off; one message per inconsistent
    /// pair.
    /// </summary>
    private static void CheckValuesForEssenceAliasViolations(InstanceValueItem itemFrom, InstanceValueItem itemTo, List<string> result)
    {
        var consistent = true;

        // Units are compared only when != reports them different; then they must be the same unit
        // type with the same measures, e.g. SingleUnit USD against SingleUnit EUR fails on
        // Measure.
        if (itemFrom.Unit != itemTo.Unit)
        {
            consistent = consistent && itemFrom.Unit?.GetType() == itemTo.Unit?.GetType();
            if (itemFrom.Unit is SingleUnit sUnitFrom && itemTo.Unit is SingleUnit sUnitTo)
            {
                consistent = consistent && sUnitFrom.Measure == sUnitTo.Measure;
            }

            if (itemFrom.Unit is MultipleMeasureUnit mmUnitFrom && itemTo.Unit is MultipleMeasureUnit mmUnitTo)
            {
                // Multiple-measure and divide units compare their measure lists as multisets, so
                // order does not matter but repeated measures do.
                consistent = consistent && CompareListsIgnoringOrder(mmUnitFrom.Measures, mmUnitTo.Measures);
            }

            if (itemFrom.Unit is DivideMeasureUnit dmUnitFrom && itemTo.Unit is DivideMeasureUnit dmUnitTo)
            {
                consistent = consistent && CompareListsIgnoringOrder(dmUnitFrom.UnitDenominator, dmUnitTo.UnitDenominator);
                consistent = consistent && CompareListsIgnoringOrder(dmUnitFrom.UnitNumerator, dmUnitTo.UnitNumerator);
            }
        }

        // Values are compared only when the units matched and both facts share a context; facts in
        // different contexts may hold different values.
        if (consistent && itemFrom.Context == itemTo.Context)
        {
            // Two null values count as equal; otherwise object.Equals decides, so values of
            // different runtime types never match.
            consistent = (itemFrom.Value == null && itemTo.Value == null) || Equals(itemFrom.Value, itemTo.Value);
        }

        if (!consistent)
        {
            result.Add(
                string.Format(
                    System.Globalization.CultureInfo.CurrentCulture,
                    Properties.Resources.XbrlUnitEssenceAliasError,
                    itemFrom.Element.Name,
                    itemTo.Element.Name));
        }
    }

    /// <summary>
    /// Compares two lists as multisets: equal counts first, then both are sorted with the default
    /// comparer and compared pairwise; [a, b, a] matches [a, a, b] but [a, a, b] does not match [a,
    /// b, b].
    /// </summary>
    private static bool CompareListsIgnoringOrder<T>(IList<T> left, IList<T> right)
    {
        bool result = true;

        if (result)
        {
            result = left.Count == right.Count;
        }

        if (result)
        {
            // OrderBy needs T to be comparable under the default comparer; if it is not, sorting
            // throws when the lists are enumerated.
            var l = left.OrderBy(x => x).ToList();
            var r = right.OrderBy(x => x).ToList();

            for (int i = 0; i < l!.Count; i++)
            {
                // Once a mismatch sets result to false, the && skips the remaining Equals calls,
                // while the loop still runs to the end.
                result = result && l[i]!.Equals(r![i]);
            }
        }

        return result;
    }
}
