/*
 * Tests the conformance-suite test cases. Each case is built from a file name and its folder,
 * Execute returns whether the file passes, and the messages are collected in Errors. Valid inputs
 * come from the fixture taxonomy folder and failing ones from its errors subfolder. Instance and
 * validation cases run on documents that Fixture writes to temporary files.
 */
using DraneTia.Xbrl.ConformanceSuite;
using DraneTia.Xbrl.Data.Xbrl;

namespace DraneTia.Xbrl.Tests;

public class ConformanceSuiteTests
{
    private static readonly string Taxonomy = Path.Combine(Fixture.TestData, "taxonomy");

    private static readonly string Errors = Path.Combine(Taxonomy, "errors");

    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own taxonomy.
    /// LoadTaxonomy also asserts that the folder mappings were loaded.
    /// </summary>
    private readonly Taxonomy _taxonomy = Fixture.LoadTaxonomy();

    [Fact]
    public void XsdTestCaseFailsOnASchemaThatDoesNotCompile()
    {
        // A compiling schema passes. A schema that does not compile and one that uses an
        // undeclared type both make Execute return false instead of throwing.
        Assert.True(new XsdTestCase("fixture.xsd", Taxonomy).Execute());
        Assert.False(new XsdTestCase("not-compiling.xsd", Errors).Execute());
        Assert.False(new XsdTestCase("undeclared-type.xsd", Errors).Execute());
    }

    [Fact]
    public void LinkbaseTestCaseRefusesAnXpointerLocator()
    {
        Assert.True(new LinkbaseTestCase("fixture-pre.xml", Taxonomy).Execute());

        var path = Fixture.TempFile("xml");
        // The copy differs from def-cycle.xml only in one locator fragment, which becomes an
        // xpointer expression. Execute throws ArgumentException for it rather than returning
        // false.
        File.WriteAllText(path, File.ReadAllText(Path.Combine(Errors, "def-cycle.xml")).Replace("#fx_SegmentRetail", "#xpointer(/schema/element[1])"));
        Assert.Throws<ArgumentException>(() => new LinkbaseTestCase(Path.GetFileName(path), Path.GetDirectoryName(path)).Execute());
    }

    [Fact]
    public void DimensionTestCaseReportsABrokenDimension()
    {
        var valid = new DimensionTestCase("fixture.xsd", Taxonomy);
        Assert.True(valid.Execute());
        Assert.Single(valid.Taxonomy.Hypercubes);

        var broken = new DimensionTestCase("broken-dimension.xsd", Errors);
        Assert.False(broken.Execute());
        // The broken schema yields exactly one error, and its text starts with the library's
        // recursion message.
        Assert.StartsWith("Recursie in berekening", Assert.Single(broken.Errors));
    }

    [Fact]
    public void InstanceTestCaseReportsAnInstanceThatBreaksAnXbrlRule()
    {
        var valid = Fixture.TempFile("xbrl");
        Fixture.CreateInstance(_taxonomy).Save(valid);
        Assert.True(new InstanceTestCase(Path.GetFileName(valid), Path.GetDirectoryName(valid)).Execute());

        var document = Fixture.CreateInstance(_taxonomy);
        // The period context starts at YearEnd and ends at YearStart, so its start lies after its
        // end. The single expected error names the two dates in that order.
        document.AddStringValue(Fixture.Namespace, "IsAudited", document.CreatePeriodContext("s", "1", Fixture.YearEnd, Fixture.YearStart), "true");
        var invalid = Fixture.TempFile("xbrl");
        document.Save(invalid);
        var testCase = new InstanceTestCase(Path.GetFileName(invalid), Path.GetDirectoryName(invalid));
        Assert.False(testCase.Execute());
        Assert.Equal([$"De begindatum {Fixture.YearEnd} ligt na de einddatum {Fixture.YearStart}."], testCase.Errors);
    }

    [Fact]
    public void ValidationTestCaseReportsTheNamesOfTheBrokenRules()
    {
        var rules = Path.Combine(Fixture.TestData, "validation", "validation-rules.xml");
        var valid = Fixture.TempFile("xbrl");
        // Current Assets are 1000 and NetAssets 600, so Liabilities of 400 make 1000 = 400 + 600.
        // Of 4000 they do not, and that case must report the rule named AssetsCoverLiabilities.
        Fixture.CreateTwoYearInstance(_taxonomy, 400m).Save(valid);
        var validCase = new ValidationTestCase(Path.GetFileName(valid), Path.GetDirectoryName(valid));
        validCase.AddValidationLinkbase(rules);
        Assert.True(validCase.Execute());

        var invalid = Fixture.TempFile("xbrl");
        Fixture.CreateTwoYearInstance(_taxonomy, 4000m).Save(invalid);
        var invalidCase = new ValidationTestCase(Path.GetFileName(invalid), Path.GetDirectoryName(invalid));
        invalidCase.AddValidationLinkbase(rules);
        Assert.False(invalidCase.Execute());
        Assert.Contains("AssetsCoverLiabilities", invalidCase.Errors);
    }
}
