/*
 * Loads the fixture taxonomy and checks the model built from it: element types, balances and
 * labels, presentation and calculation trees, tuple children, references, enumerations and
 * hypercubes. The refusal tests use LoadWith, which sets up a TaxonomyFactory by hand: it adds the
 * schema, then one extra linkbase under a chosen role, then calls Process. This lets a single
 * faulty linkbase be added to the otherwise valid fixture so that the exception it raises can be
 * checked. The last test checks that one factory keeps the first taxonomy it loads.
 */
using DraneTia.Xbrl.Data;
using DraneTia.Xbrl.Data.Linkbase;
using DraneTia.Xbrl.Data.Xbrl;

namespace DraneTia.Xbrl.Tests;

public class TaxonomyTests
{
    /// <summary>
    /// Prefix of the standard XBRL role URIs; appending a name gives a full role, such as
    /// terseLabel or a linkbaseRef role.
    /// </summary>
    private const string Link = "http://www.xbrl.org/2003/role/";

    private readonly Taxonomy _taxonomy = Fixture.LoadTaxonomy();

    [Fact]
    public void ConceptsTakeTheirTypesBalancesAndLabelsFromTheTaxonomy()
    {
        var assets = _taxonomy.FindElement(Fixture.Namespace, "Assets");
        var liabilities = _taxonomy.FindElement(Fixture.Namespace, "Liabilities");
        var director = _taxonomy.FindElement(Fixture.Namespace, "Director");

        // An item reports a Monetary data type, a debit balance and an instant period.
        Assert.Equal(("Monetary", "debit", "instant", "item"), (assets.DataTypeName, assets.BalanceType, assets.PeriodType, assets.Type));
        Assert.Equal("credit", liabilities.BalanceType);
        // A tuple has no data type or balance and reports "na" for both, with Type "Tuple" instead
        // of "item".
        Assert.Equal(("na", "na", "Tuple"), (director.DataTypeName, director.BalanceType, director.Type));
        Assert.Equal("String", _taxonomy.FindElement(Fixture.Namespace, "LegalForm").DataTypeName);
        // Href is the schema URL with the element id, prefixed fx_, as its fragment.
        Assert.Equal(new Uri(Fixture.TaxonomyUrl + "#fx_Assets"), assets.Href);
        Assert.Contains(_taxonomy.Elements, e => e.Name == "StartDateForFinancialPeriod" && e.DataTypeName == "Date");
        // CustomerId is not among the elements, although the hypercube test finds it as a typed
        // member.
        Assert.DoesNotContain(_taxonomy.Elements, e => e.Name == "CustomerId");

        var namespaces = _taxonomy.Namespaces;
        // Namespaces is a two-column array of prefix and namespace, so the rows are searched for
        // the fx pair.
        Assert.Contains(Enumerable.Range(0, namespaces.GetLength(0)), i => namespaces[i, 0] == "fx" && namespaces[i, 1] == Fixture.Namespace);
        Assert.Equal(["nl", "en"], _taxonomy.Languages);
        // Description gives the nl label, while GetDescription gives the label for the language
        // passed in.
        Assert.Equal("Activa", assets.Description);
        Assert.Equal("Assets", assets.GetDescription("en"));
        Assert.Equal("Schulden (kort)", _taxonomy.GetLabel(liabilities.Href, "nl", Link + "terseLabel"));
        // An empty role still gives the English label, here the plain one and not the terse label
        // asked for above.
        Assert.Equal("Liabilities", liabilities.GetDescriptionByRole("en", string.Empty));
    }

    [Fact]
    public void PresentationsHoldTheirTreesInArcOrderWithPreferredLabels()
    {
        // There are two presentations, in this order: Description gives the Dutch title and Id the
        // role name.
        Assert.Equal(["Balans", "Algemene gegevens"], _taxonomy.Presentations.Select(p => p.Description));
        Assert.Equal(["BalanceSheet", "GeneralInfo"], _taxonomy.Presentations.Select(p => p.Id));

        // Assert.Single both checks that there is exactly one root and returns it.
        var root = Assert.Single(_taxonomy.Presentations[0].RootElements);
        Assert.Equal("BalanceSheetTitle", root.Name);
        Assert.Equal(["NetAssets", "SharesIssued"], root.Children.Select(c => c.Name));
        var netAssets = (PresentationElement)root.Children[0];
        Assert.Equal(["Activa", "Schulden (kort)"], netAssets.Children.Select(c => c.Description));
        // Parent points back to the same object, not to an equal copy.
        Assert.Same(netAssets, ((PresentationElement)netAssets.Children[1]).Parent);

        // Only the tuples above an element name it in the instance: not the abstract element between them.
        var director = LoadWith(Link + "presentationLinkbaseRef", "../fixture-pre-director.xml").Presentations.Single(p => p.Id == "fx_Director");
        // The id has two parts in Clark notation, the tuple and then the element, joined with |.
        Assert.Equal($"{{{Fixture.Namespace}}}Director|{{{Fixture.Namespace}}}DirectorName", director.PresentationElements.Single(p => p.Name == "DirectorName").HyrarchicalId);
    }

    [Fact]
    public void CalculationsHoldTheirWeights()
    {
        var calculation = Assert.Single(_taxonomy.Calculations);
        var total = Assert.Single(calculation.RootElements);

        Assert.Equal("NetAssets", total.Name);
        // The weights are decimals: +1 for Assets and -1 for Liabilities, so NetAssets = Assets −
        // Liabilities, for example 1000 − 400 = 600.
        Assert.Equal([("Assets", 1m), ("Liabilities", -1m)], total.Children.Select(c => (c.Name, c.Weight)));
    }

    [Fact]
    public void RootElementsGiveTheTupleWithItsChildrenAndOccurrences()
    {
        var director = Assert.Single(_taxonomy.RootElements, e => e.Name == "Director");
        // DirectorName lies inside the Director tuple, so it is not a root element.
        Assert.DoesNotContain(_taxonomy.RootElements, e => e.Name == "DirectorName");

        var children = director.InstanceChildren;
        Assert.Equal(["DirectorName", "DirectorRemuneration"], children.Select(c => c.Name));
        // The occurrence strings are exact: a required child reads "1" and "1".
        Assert.Equal(("1", "1"), (children[0].MinOccursString, children[0].MaxOccursString));
        // MinOccurs is numeric, and an unbounded maximum is only available as the string
        // "unbounded".
        Assert.Equal((0m, "unbounded"), (children[1].MinOccurs, children[1].MaxOccursString));

        var id = $"{{{Fixture.Namespace}}}Director|{{{Fixture.Namespace}}}DirectorRemuneration";
        Assert.Equal(id, children[1].HyrarchicalId);
        // The lookup returns the very child object, and null, not an exception, for an unknown id.
        Assert.Same(children[1], _taxonomy.FindInstanceElementByHyrarchicalId(id));
        Assert.Null(_taxonomy.FindInstanceElementByHyrarchicalId("{urn:unknown}Nothing"));

        // The presentation element for the same concept carries the same id and occurrences as the
        // instance child.
        var remuneration = _taxonomy.Presentations[1].PresentationElements.Single(p => p.Name == "DirectorRemuneration");
        Assert.Equal(id, remuneration.HyrarchicalId);
        Assert.Equal((0m, "unbounded"), (remuneration.MinOccurs, remuneration.MaxOccursString));
    }

    [Fact]
    public void ElementsGiveTheirReferencesAndEnumerations()
    {
        var reference = Assert.Single(_taxonomy.FindElement(Fixture.Namespace, "Assets").GetReferences());
        // The single reference's detail values are compared in order.
        Assert.Equal(["Burgerlijk Wetboek boek 2", "364"], reference.Details.Select(d => d.Value));

        var legalForm = (BaseElement)_taxonomy.FindElement(Fixture.Namespace, "LegalForm");
        Assert.True(legalForm.IsEnumeration());
        // The allowed values come back as one string joined with |.
        Assert.Equal("BV|NV|Stichting", legalForm.EnumerationValues);
        Assert.False(_taxonomy.FindElement(Fixture.Namespace, "CompanyName").IsEnumeration());
    }

    [Fact]
    public void HypercubesGiveTheirDimensionsAndMembers()
    {
        var hypercube = Assert.Single(_taxonomy.Hypercubes);

        Assert.Equal("Segmenten", hypercube.Description);
        Assert.Equal(["SegmentAxis", "CustomerAxis"], hypercube.Dimensions.Select(d => d.Name));
        // Besides the domain and its two members, the domain members also include the primary item
        // Assets.
        Assert.Equal(["Assets", "SegmentDomain", "SegmentRetail", "SegmentWholesale"], hypercube.DomainMembers.Select(d => d.Name));

        var explicitMembers = hypercube.MembersForDimension(hypercube.Dimensions[0]);
        Assert.Equal(["SegmentRetail", "SegmentWholesale"], explicitMembers.Select(m => m.Name));
        // Explicit members carry the axis they belong to and are not typed.
        Assert.All(explicitMembers, m => Assert.Equal(("SegmentAxis", false), (m.AxisName, m.IsTypedMember)));

        var typedMember = Assert.Single(hypercube.MembersForDimension(hypercube.Dimensions[1]));
        Assert.Equal(("fx", "CustomerId", "CustomerAxis", true), (typedMember.NamespacePrefix, typedMember.Name, typedMember.AxisName, typedMember.IsTypedMember));

        // 8 is the product of the four domain members, the two explicit members and the one typed
        // member asserted above.
        Assert.Equal(4 * 2 * 1, hypercube.ExplodeMembersWithDomains().Length);
    }

    [Fact]
    public void CalculationWeightAgainstTheBalancesIsRefused()
    {
        // A debit total with a debit part of negative weight is refused while the taxonomy loads,
        // with this Dutch message.
        var exception = Assert.Throws<InvalidCalculationWeightException>(() => LoadWith(Link + "calculationLinkbaseRef", "calc-weight.xml"));
        Assert.Equal("Een debet element in de berekening van een debet element moet een positief gewicht hebben.", exception.Message);
    }

    [Fact]
    public void CycleInAPresentationIsRefused()
    {
        Assert.Throws<RecursivePresentationException>(() => LoadWith(Link + "presentationLinkbaseRef", "pre-cycle.xml"));
    }

    [Fact]
    public void CycleInADefinitionIsRefused()
    {
        // A cycle in a definition linkbase is reported with RecursiveCalculationException, not
        // with a type of its own.
        Assert.Throws<RecursiveCalculationException>(() => LoadWith(Link + "definitionLinkbaseRef", "def-cycle.xml"));
    }

    [Fact]
    public void LinkbaseRefWhoseRoleDoesNotMatchItsLinksIsRefused()
    {
        // The presentation fixture offered under the calculation linkbaseRef role is refused
        // because its links do not fit that role.
        Assert.Throws<InvalidLinkbaseRefException>(() => LoadWith(Link + "calculationLinkbaseRef", "../fixture-pre.xml"));
    }

    [Fact]
    public void EssenceAliasBetweenDifferentTypesIsRefused()
    {
        var exception = Assert.Throws<InvalidEssenceAliasException>(() => LoadWith(Link + "definitionLinkbaseRef", "essence-alias.xml"));
        // CompanyName and InterestRate have different types, so an essence-alias between them is
        // refused, and the message names both.
        Assert.Contains("'CompanyName' en 'InterestRate'", exception.Message);
    }

    [Fact]
    public void FactoryLoadsOneTaxonomyOnly()
    {
        var factory = new TaxonomyFactory();
        var elements = factory.Load(Fixture.TaxonomyUrl).Elements.Length;

        // Loading the same URL again gives the same element count and still two presentations.
        // Assert.Throws matches the exact type, so a different URL must raise Exception itself,
        // not a subclass.
        Assert.Equal((elements, 2), (factory.Load(Fixture.TaxonomyUrl).Elements.Length, factory.Taxonomy.Presentations.Length));
        Assert.Throws<Exception>(() => factory.Load("http://xbrl.example.com/2024/other.xsd"));
    }

    /// <summary>
    /// The linkbase path is resolved against the errors folder URL, so "../fixture-pre.xml" reaches
    /// the fixture's own linkbases. Process has to run after the schema and the linkbase have been
    /// added.
    /// </summary>
    internal static Taxonomy LoadWith(string role, string linkbase)
    {
        var factory = new TaxonomyFactory();
        factory.AddSchema(Fixture.TaxonomyUrl);
        factory.AddLinkbase(role, "http://xbrl.example.com/2024/errors/", linkbase);
        factory.Process();
        return factory.Taxonomy;
    }
}
