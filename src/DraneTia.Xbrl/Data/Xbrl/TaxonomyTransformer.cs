using System.Xml.Linq;

using DraneTia.Xbrl.Data.Instances;

using XmlNamespaces = DraneTia.Xbrl.Data.Xml.Namespaces;

namespace DraneTia.Xbrl.Data.Xbrl;

/// <summary>
/// Transforms XBRL instance documents of a taxonomy into a simple GL (ledger) structure.
/// </summary>
internal class TaxonomyTransformer
{
    private readonly Taxonomy _taxonomy;

    public TaxonomyTransformer(Taxonomy taxonomy)
    {
        _taxonomy = taxonomy;
    }

    /// <summary>
    /// Raised after each presentation is transformed.
    /// </summary>
    public event EventHandler<EventArgs> ProcessStepDone;

    /// <summary>
    /// Gets the presentation element named as the target whose hyrarchical id is the target's text, or null.
    /// </summary>
    public PresentationElement GetPresentationElement(XElement target)
    {
        // The && means HyrarchicalId, which runs an instance search, is computed only for elements
        // whose name already matches. Presentations are searched in order and the first hit wins.
        return _taxonomy.Presentations
            .SelectMany(p => p.PresentationElements)
            .FirstOrDefault(pe => pe.XName == target.Name && pe.HyrarchicalId == target.Value);
    }

    /// <summary>
    /// Transforms the XBRL document at the uri into a simple GL structure: one element per fact, in presentation order.
    /// </summary>
    public XElement Process(string uri)
    {
        var document = new InstanceDocumentFactory().Load(uri);
        // A lookup yields an empty sequence for a name with no facts, so the loop below needs no
        // check.
        var factsByName = document.AllValues.OfType<InstanceValueItem>().ToLookup(f => f.Element.XName);
        var written = new HashSet<InstanceValueItem>();
        var root = new XElement(XmlNamespaces.Xbrli + "xbrl");

        foreach (var presentation in _taxonomy.Presentations)
        {
            foreach (var element in Flatten(presentation.RootElements))
            {
                // written.Add inside Where both filters and records. Each fact is written once,
                // under the first element in traversal order that names it, and repeats in later
                // presentations are skipped.
                foreach (var fact in factsByName[element.XName].Where(written.Add))
                {
                    // id holds the presentation's Id, so every fact written for one presentation
                    // shares it.
                    var ledger = new XElement(
                        element.XName,
                        new XAttribute("id", presentation.Id),
                        new XAttribute("contextRef", fact.Context.Id),
                        XbrlConvert.ToXmlValue(fact.Value, fact.Element));
                    if (fact.Unit != null)
                    {
                        ledger.Add(new XAttribute("unitRef", fact.Unit.Id));
                    }

                    root.Add(ledger);
                }
            }

            // Raised once per presentation, even when it wrote nothing.
            ProcessStepDone?.Invoke(this, EventArgs.Empty);
        }

        return root;
    }

    private static IEnumerable<PresentationElement> Flatten(IEnumerable<IElement> elements)
    {
        // Depth-first with each parent before its children. The foreach casts to
        // PresentationElement and throws InvalidCastException for any other IElement.
        foreach (PresentationElement element in elements)
        {
            yield return element;
            foreach (var child in Flatten(element.Children))
            {
                yield return child;
            }
        }
    }
}
