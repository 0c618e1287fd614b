/*
 * Builds a hypercube's element tree from one definition. Arcs from a taxonomy hypercube with the
 * same role are merged in. The definition's elements and arcs with dimensional arc roles are added
 * unless already present. Source elements that are never an arc target become roots, and the tree
 * is walked down from them. Arcs with a target role are followed into other definitions of that
 * role. ProcessHypercubeDimensions is the entry point and calls ProcessArcs last, once all arcs
 * are gathered.
 */
using DraneTia.Xbrl.Data.Xlink;
using DraneTia.Xbrl.Properties;
using System.Globalization;

namespace DraneTia.Xbrl.Data.Xbrl;

internal class HypercubeFactory(Taxonomy taxonomy, Hypercube hypercube, Definition definition)
{
    private readonly Taxonomy _taxonomy = taxonomy;
    private readonly Hypercube _hypercube = hypercube;
    private readonly Definition _definition = definition;

    public void ProcessHypercubeDimensions()
    {
        string[] roles = [ArcRoles.HypercubeDimension,
                          ArcRoles.DimensionDomain,
                          ArcRoles.DimensionDefault,
                          ArcRoles.DomainMember,
                          ArcRoles.All];

        // SingleOrDefault throws if more than one taxonomy hypercube has this role.
        Hypercube? hc = _taxonomy.HypercubesList.SingleOrDefault(hc => hc.Role == _definition.Role);

        if (hc != null)
        {
            _hypercube.AddRange(hc.Arcs);
            // Once merged, the hypercube leaves the taxonomy list, so a later lookup for this role
            // finds nothing.
            _taxonomy.HypercubesList.Remove(hc);
        }

        // Elements are treated as duplicates by Id and arcs by their From/To pair.
        IEnumerable<DefinitionElement> elements = _definition.DefinitionElements.Where(el => roles.Contains(el.ArcRole) && !_hypercube.Elements.Any(e => e.Id == el.Id));
        _hypercube.AddRange(elements);

        IEnumerable<Arc> arcs = _definition.DefinitionArcs.Where(el => roles.Contains(el.ArcRole) && !_hypercube.Arcs.Any(e => e.From == el.From && e.To == el.To));
        _hypercube.AddRange(arcs);

        ProcessArcs();
    }

    private void ProcessArcs()
    {
        // The index loop reads Count on each pass and children are appended inside it, so the list
        // works as a queue. With R→A and A→B, index 0 (R) appends A, then index 1 (A) appends B.
        var hypercubeElements = FindRootLabels(_hypercube.Arcs);
        for (int i = 0; i < hypercubeElements.Count; i++)
        {
            HypercubeElement parentElement = hypercubeElements[i];

            foreach (DefinitionArc childArc in _hypercube.Arcs.Where(ca => ca.FromElement == parentElement.Element))
            {
                HypercubeElement childElement = new(_hypercube, childArc, parentElement);

                // Throws if an ancestor above parentElement already holds this arc.
                CheckForRecursion(parentElement, childArc);

                hypercubeElements.Add(childElement);

                AddChildViaTargetRole(childArc, childElement, parentElement, hypercubeElements, childArc.TargetRole);
            }
        }
        _hypercube.AddRange(hypercubeElements);
    }

    private void AddChildViaTargetRole(DefinitionArc childArc, HypercubeElement childElement,
                                        HypercubeElement parentElement,
                                        List<HypercubeElement> hypercubeElements, string targetRole)
    {
        // An empty or null target role leaves the branch in the current definition.
        if (!string.IsNullOrEmpty(targetRole))
        {
            string to = childArc.To;
            IEnumerable<Definition> allDefinition = _taxonomy.DefinitionsList
                .Where(d => d.Role == targetRole);

            foreach (var rootChild in allDefinition.ToList())
            {
                // Continues from arcs whose source is the child's target element.
                foreach (var targetArc in rootChild.DefinitionArcs.Where(a => a.From == to))
                {
                    HypercubeElement targetElement = new(_hypercube, targetArc, childElement);
                    CheckForRecursion(parentElement, targetArc);

                    hypercubeElements.Add(targetElement);

                    // Recursion passes the original targetRole on, not the nested arc's own target
                    // role.
                    AddChildViaTargetRole((DefinitionArc)targetArc, targetElement, childElement, hypercubeElements, targetRole);
                }
            }
        }
    }

    private void CheckForRecursion(HypercubeElement parentElement, Arc childArc)
    {
        HypercubeElement? parent = parentElement.Parent;
        while (parent != null)
        {
            // If we keep getting a parent that has an arc that points to our child we have a recursive situation, throw an exception.
            if (parent.Arc == childArc)
            {
                throw new RecursiveCalculationException(
                    string.Format(CultureInfo.CurrentCulture, Resources.CalculationRecursionError,
                        this._hypercube.Description, childArc.From));
            }

            parent = parent.Parent;
        }
    }

    private List<HypercubeElement> FindRootLabels(List<DefinitionArc> hypercubeArcNodes)
    {
        // Roots are compared by href string: an arc is a root arc when its source never appears as
        // any arc's target.
        List<string> toHrefs = hypercubeArcNodes
            .Select(pa => pa.ToElement.Href.ToString())
            .Distinct().ToList();

        // Sorting by Order then name fixes the root order. Distinct keeps one root per element and
        // arc role pair.
        List<(IElement FromElement, string ArcRole)> arcs = hypercubeArcNodes
            .Where(pa => toHrefs.Contains(pa.FromElement.Href.ToString()) == false)
            .OrderBy(pa => pa.Order)
            .ThenBy(pa => pa.FromElement.Name)
            .Select(pa => (pa.FromElement, pa.ArcRole))
            .Distinct().ToList();

        List<HypercubeElement> hypercubeElementsList = [];
        foreach ((IElement FromElement, string ArcRole) in arcs)
        {
            HypercubeElement c = new(_hypercube, FromElement)
            {
                ArcRole = ArcRole
            };

            hypercubeElementsList.Add(c);
        }
        return hypercubeElementsList;
    }
}
