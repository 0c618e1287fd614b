/*
 * Holds one definition link of a taxonomy. AddRange sorts incoming objects by type into the base
 * element list, the arc list and the definition-element list, and both query methods then select
 * arcs by arc role. Each query resolves an arc's From and To labels through Locators to href
 * strings, so Locators must be filled before either is called. GetEssenceAlias pairs taxonomy
 * elements and throws on a mismatch, while ValidateRequiresElement checks an instance document and
 * appends messages to a list supplied by the caller instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Data.Linkbase;
using DraneTia.Xbrl.Data.Xlink;
using DraneTia.Xbrl.Properties;

namespace DraneTia.Xbrl.Data.Xbrl;

[DebuggerDisplay("{Description}")]
internal class Definition : LinkItem
{
    public Definition(Taxonomy taxonomy, string description)
        : base(taxonomy, description)
    {
        DefinitionElements = [];
        DefinitionArcs = [];
    }

    public string Role { get; set; }

    internal IList<DefinitionElement> DefinitionElements { get; private set; }

    internal IList<Arc> DefinitionArcs { get; private set; }

    internal IDictionary<string, string> Locators { get; set; }

    internal override void AddRange(IEnumerable range)
    {
        foreach (var item in range)
        {
            AddItem(item);
        }
    }

    /// <summary>
    /// The three checks are separate ifs, not else-if, so an object matching several types goes
    /// into every matching list, and an object matching none is dropped.
    /// </summary>
    private void AddItem(object item)
    {
        if (item is BaseElement element)
        {
            Elements.Add(element);
        }

        if (item is Arc arc)
        {
            DefinitionArcs.Add(arc);
        }

        if (item is DefinitionElement elem)
        {
            DefinitionElements.Add(elem);
        }
    }

    internal List<DefinitionLink.EssenceAlias> GetEssenceAlias()
    {
        List<DefinitionLink.EssenceAlias> essenceAliases = [];

        foreach (var arc in DefinitionArcs.Where(
            arc => arc.ArcRole == ArcRoles.EssenceAlias).ToList())
        {
            // Indexing the dictionary throws KeyNotFoundException when an arc label has no locator
            // entry.
            var fromHref = Locators[arc.From];
            var toHref = Locators[arc.To];

            // Single throws when no taxonomy element, or more than one, has the given href, so
            // each href must identify exactly one element.
            var essenceAlias = new DefinitionLink.EssenceAlias
            {
                From = Taxonomy.ElementsList.Single(el => el.Href.ToString() == fromHref),
                To = Taxonomy.ElementsList.Single(el => el.Href.ToString() == toHref)
            };

            // An alias is accepted only when both elements share the data type name and the period
            // type. Either mismatch throws with the same message naming both elements.
            if (essenceAlias.From.DataTypeName != essenceAlias.To.DataTypeName)
            {
                var message = string.Format(
                    CultureInfo.CurrentCulture,
                    Resources.InvalidEssenceAliasError,
                    essenceAlias.From.Name,
                    essenceAlias.To.Name);

                throw new InvalidEssenceAliasException(message);
            }

            if (essenceAlias.From.PeriodType != essenceAlias.To.PeriodType)
            {
                var message = string.Format(
                    CultureInfo.CurrentCulture,
                    Resources.InvalidEssenceAliasError,
                    essenceAlias.From.Name,
                    essenceAlias.To.Name);

                throw new InvalidEssenceAliasException(message);
            }

            essenceAliases.Add(essenceAlias);
        }

        return essenceAliases;
    }

    /// <summary>
    /// Validates whether all required elements are present in the instance.
    /// </summary>
    /// <remarks>
    /// http://www.xbrl.org/2003/XBRL-linkbase-2003-12-17.pdf
    /// section 5.2.5.6 Arcroles cube-declaration, requires-element
    /// </remarks>
    internal void ValidateRequiresElement(InstanceDocument document, List<string> result)
    {
        foreach (var arc in DefinitionArcs.Where(
            arc => arc.ArcRole == ArcRoles.RequiresElement).ToList())
        {
            var fromHref = Locators[arc.From];
            var toHref = Locators[arc.To];

            // Values are matched by comparing href strings, and only the first match on each side
            // is used.
            var fromValueItem = document.AllValues.FirstOrDefault(
                el => el.Element.Href.ToString() == fromHref);

            var toValueItem = document.AllValues.FirstOrDefault(el => el.Element.Href.ToString() == toHref);

            // The element is missing from the xbrl-file.
            if (fromValueItem != null && toValueItem == null)
            {
                // When the From value is absent the requirement does not apply and nothing is
                // reported. The message carries the href of the required element.
                result.Add(string.Format(
                    CultureInfo.CurrentCulture,
                    Resources.UnableToFindRequiredElementError,
                    toHref));
            }
        }
    }
}
