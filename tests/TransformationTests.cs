/*
 * Covers the conversions built on a taxonomy. TransformXbrl turns a saved instance into a flat
 * list of ledger elements. OptimizationFactory checks a transformations file against the taxonomy.
 * TaxonomyFactory.LoadXbrlOpt loads the taxonomy that such a file names. VersioningFactory
 * rewrites a transformations file for a newer taxonomy using a versioning report. Each test writes
 * its result to a temp file or string and reads it back with LINQ to XML; Av is the namespace of
 * the transformations format and Fy the namespace of the newer fixture taxonomy.
 */
using System.Xml.Linq;
using DraneTia.Xbrl.Data;
using DraneTia.Xbrl.Data.Versioning;
using DraneTia.Xbrl.Data.Xbrl;

namespace DraneTia.Xbrl.Tests;

public class TransformationTests
{
    private const string Fy = "http://xbrl.example.com/2025/fixture";

    private static readonly XNamespace Av = "http://schemas.dranetia.com/2010/xbrl/transformations";

    private static readonly string Transformations = Path.Combine(Fixture.TestData, "transformations", "transformations.xml");

    private static readonly string Versioning = Path.Combine(Fixture.TestData, "transformations", "versioning.xml");

    private readonly Taxonomy _taxonomy = Fixture.LoadTaxonomy();

    [Fact]
    public void TransformXbrlGivesOneLedgerElementPerFactInPresentationOrder()
    {
        var path = Fixture.TempFile("xbrl");
        var document = Fixture.CreateInstance(_taxonomy);
        document.Save(path);
        var steps = 0;
        // Counts ProcessStepDone events; the handler stays on this test's own taxonomy instance.
        _taxonomy.ProcessStepDone += (s, e) => steps++;

        // TransformXbrl reads the saved file and returns the result as an XML string.
        var root = XElement.Parse(_taxonomy.TransformXbrl(path));

        Assert.Equal(2, steps);
        Assert.Equal("fx", root.GetPrefixOfNamespace(Fixture.Namespace));
        // Each element is rendered as its local name, its id (the presentation it belongs to), its
        // text and the first four characters of unitRef. Facts without a unit render an empty last
        // field. The order follows the presentations: the balance items first, then the general
        // data.
        Assert.Equal(
            ["NetAssets BalanceSheet 600 UNIT", "Assets BalanceSheet 1000 UNIT", "Liabilities BalanceSheet 400 UNIT",
             "CompanyName GeneralInfo Voorbeeld BV ", "LegalForm GeneralInfo BV ", "IsAudited GeneralInfo true ", "DirectorName GeneralInfo Jansen "],
            root.Elements().Select(e => $"{e.Name.LocalName} {e.Attribute("id").Value} {e.Value} {((string)e.Attribute("unitRef"))?[..4]}"));
        // The first ledger element refers to the document's first context.
        Assert.Equal(document.Contexts[0].Id, root.Elements().First().Attribute("contextRef").Value);
        // A concept in a second presentation still gives one element per fact.
        var twice = TaxonomyTests.LoadWith("http://www.xbrl.org/2003/role/presentationLinkbaseRef", "../fixture-pre-director.xml");
        // DirectorName also appears in a second presentation here, yet only one element is written
        // for its fact.
        Assert.Single(XElement.Parse(twice.TransformXbrl(path)).Elements(XName.Get("DirectorName", Fixture.Namespace)));

        var empty = Fixture.TempFile("xbrl");
        _taxonomy.GenerateInstanceDocument().Save(empty);
        // A document without facts gives a root element with no children.
        Assert.False(XElement.Parse(_taxonomy.TransformXbrl(empty)).HasElements);
    }

    [Fact]
    public void OptimizationRemovesUnknownMappingsCorrectsIdsAndReportsUnknownTargets()
    {
        var factory = new OptimizationFactory();
        var output = Fixture.TempFile("xml");
        // The error names the unknown target in Clark notation.
        const string unknown = $"Unkown target for an AVspecification: '{{{Fixture.Namespace}}}Turnover'";

        // Load must precede Generate, which writes the result file.
        factory.Load(Transformations, Fixture.TaxonomyUrl);
        factory.Generate(output);

        var result = XElement.Load(output);
        // Only three mappings remain, with their sources in this order; the mapping whose target
        // is unknown is gone.
        Assert.Equal(["Assets", "SharesIssued", "IsAudited"], result.Elements(Av + "mapping").Select(m => m.Element(Av + "source").Elements().Single().Name.LocalName));
        // Each source id becomes the presentation that holds its concept.
        Assert.Equal(["BalanceSheet", "BalanceSheet", "GeneralInfo"], result.Descendants(Av + "source").Select(s => s.Elements().Single().Attribute("id").Value));
        Assert.Equal([unknown], factory.Errors);
        // The same error is kept in Errors and is also written into generationErrors.
        Assert.Equal(unknown, result.Element(Av + "generationErrors").Value);
        Assert.Equal(Fixture.TaxonomyUrl, result.Element(Av + "taxonomyHref").Value);
    }

    [Fact]
    public void LoadXbrlOptLoadsTheTaxonomyThatTheDocumentNames()
    {
        // The fixture URL named in the transformations file ends up in the loaded taxonomy's
        // SchemaRef.
        Assert.Contains(Fixture.TaxonomyUrl, new TaxonomyFactory().LoadXbrlOpt(Transformations).SchemaRef);

        var withoutTaxonomy = Fixture.TempFile("xml");
        new XElement(Av + "transformations").Save(withoutTaxonomy);
        // A file without a taxonomyHref gives null rather than an exception.
        Assert.Null(new TaxonomyFactory().LoadXbrlOpt(withoutTaxonomy));
    }

    [Fact]
    public void VersioningConvertsNamesNamespacesAndTextsToTheNewTaxonomy()
    {
        var factory = new VersioningFactory();
        var output = Fixture.TempFile("xml");
        // Load reads the versioning report, and ConvertFile applies it to one transformations
        // file.
        factory.Load(Versioning);

        factory.ConvertFile(Transformations, output);

        var result = XElement.Load(output);
        var mappings = result.Elements(Av + "mapping").ToList();
        // The taxonomy href moves from the 2024 schema to the 2025 one.
        Assert.Equal(Fixture.TaxonomyUrl.Replace("2024", "2025"), result.Element(Av + "taxonomyHref").Value);
        // The sources of the first mapping are now elements in the Fy namespace, and their ids are
        // renamed to Balance.
        Assert.Equal([XName.Get("Assets", Fy), XName.Get("Obligations", Fy)], mappings[0].Elements().Take(2).Select(e => e.Elements().Single().Name));
        Assert.Equal(["Balance", "Balance"], mappings[0].Elements().Take(2).Select(e => e.Elements().Single().Attribute("id").Value));
        // Names are replaced inside text as well: in replaceWith, in the escaped markup of
        // mappingHelp, in xbrl_code and in scenarioDimensions.
        Assert.Equal($"{{{Fy}}}Obligations", mappings[0].Element(Av + "replaceWith").Value);
        Assert.Contains($"<AVcreditcopy>{{{Fy}}}Obligations</AVcreditcopy>", mappings[0].Element(Av + "mappingHelp").Value);
        Assert.Equal($"{{{Fy}}}SharesIssued", mappings[0].Element(Av + "xbrl_code").Value);
        Assert.Equal(Fy, mappings[0].Element(Av + "xbrl_nmsp").Value);
        // This xbrl_code is in a namespace other than Fy.
        Assert.Equal("{http://schemas.dranetia.com/av}GeneralLedger", mappings[1].Element(Av + "xbrl_code").Value);
        Assert.Equal($"<dimension>{{{Fy}}}Obligations</dimension>", result.Element(Av + "scenarioDimensions").Value);

        Assert.Equal(2, mappings.Count);
        // Three sources land in versioningWarnings in this order, and the counters report one
        // element mapping, one error and three warnings.
        Assert.Equal(["IsAudited", "Turnover", "Assets"], result.Element(Av + "versioningWarnings").Elements()
            .Select(w => w.Descendants(Av + "source").Single().Elements().Single().Name.LocalName));
        Assert.Equal((1, 1, 3), (factory.ElementMappingsCount, factory.ErrorCount, factory.WarningCount));
        // The one error names TurnoverType, and versioningErrors repeats the Errors list word for
        // word.
        Assert.Contains("'TurnoverType'", Assert.Single(factory.Errors));
        Assert.Equal(factory.Errors, result.Element(Av + "versioningErrors").Elements().Select(e => e.Value));
        // taxonomyVersioning holds five child elements.
        Assert.Equal(5, result.Element(Av + "taxonomyVersioning").Elements().Count());
    }

    [Fact]
    public void VersioningRefusesAReportWithoutDtsADocumentOfAnotherTaxonomyAndASecondReport()
    {
        var factory = new VersioningFactory();
        var report = Fixture.TempFile("xml");
        new XElement(XName.Get("report", "http://xbrl.org/2013/versioning-base")).Save(report);
        // A report without DTS references is refused at Load.
        Assert.Throws<InvalidVersioningException>(() => factory.Load(report));

        factory.Load(Versioning);
        var other = Fixture.TempFile("xml");
        new XElement(Av + "transformations", new XElement(Av + "taxonomyHref", "http://xbrl.example.com/2023/fixture.xsd")).Save(other);
        // After a valid Load, a file naming a 2023 taxonomy is refused at ConvertFile.
        Assert.Throws<InvalidVersioningException>(() => factory.ConvertFile(other, Fixture.TempFile("xml")));
        // A second Load on the same factory throws, so each factory takes only one report.
        Assert.Throws<InvalidOperationException>(() => factory.Load(Versioning));
    }
}
