/*
 * Shared helpers for the tests: a one-time rewrite of the test data's folder mappings to absolute
 * paths, a taxonomy loader, and builders for instance documents of the fixture taxonomy. The
 * mappings are registered through one TaxonomyFactory when MappingsLoaded is initialized.
 * LoadTaxonomy reads that field before it creates its own factory, so the mappings are in place
 * before the first load. Test parallelization is switched off for the whole assembly, so the tests
 * run one at a time.
 */
using System.Xml.Linq;
using DraneTia.Xbrl.Data;
using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Data.Xbrl;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DraneTia.Xbrl.Tests;

/// <summary>
/// The test data: taxonomies reached by their http URLs through TestData/Xbrl_Mappings.xml.
/// </summary>
internal static class Fixture
{
    public const string TaxonomyUrl = "http://xbrl.example.com/2024/fixture.xsd";

    public const string Namespace = "http://xbrl.example.com/2024/fixture";

    public static readonly string TestData = Path.Combine(AppContext.BaseDirectory, "TestData");

    /// <summary>
    /// Static initialization runs LoadMappings once, at the latest when this field is first read.
    /// </summary>
    public static readonly bool MappingsLoaded = LoadMappings();

    public static Taxonomy LoadTaxonomy(string url = TaxonomyUrl)
    {
        // Reading the field triggers the one-time mapping load. The assertion fails the test if
        // LoadFolderMappings returned false.
        Assert.True(MappingsLoaded);
        return new TaxonomyFactory().Load(url);
    }

    public const string Iso4217 = "http://www.xbrl.org/2003/iso4217";

    public static readonly DateTime YearStart = new(2024, 1, 1);

    public static readonly DateTime YearEnd = new(2024, 12, 31);

    /// <summary>
    /// An instance of the fixture taxonomy with a balance at the year's end and general information over the year.
    /// </summary>
    public static InstanceDocument CreateInstance(Taxonomy taxonomy, string scheme = "http://www.kvk.nl/kvk-id", string identifier = "12345678")
    {
        // The balance adds up, since Assets 1000 equals Liabilities 400 plus NetAssets 600. The
        // general facts and the director tuple's DirectorName use the duration context.
        var document = taxonomy.GenerateInstanceDocument();
        var instant = document.CreateInstantContext(scheme, identifier, YearEnd);
        var year = document.CreateDurationContext(scheme, identifier, YearStart, YearEnd);
        var euro = document.CreateSingleUnit(Iso4217, "EUR");
        document.AddUnitValue(Namespace, "Assets", instant, euro, 1000m);
        document.AddUnitValue(Namespace, "Liabilities", instant, euro, 400m);
        document.AddUnitValue(Namespace, "NetAssets", instant, euro, 600m);
        document.AddStringValue(Namespace, "CompanyName", year, "Voorbeeld BV");
        document.AddStringValue(Namespace, "LegalForm", year, "BV");
        document.AddBooleanValue(Namespace, "IsAudited", year, true);
        var director = document.CreateTuple(Namespace, "Director");
        director.AddStringValue(Namespace, "DirectorName", year, "Jansen");
        document.AddTupleValue(director);
        return document;
    }

    /// <summary>
    /// A valid instance with contexts at the end of 2023 and 2024 and the year 2024 between them.
    /// </summary>
    public static InstanceDocument CreateTwoYearInstance(Taxonomy taxonomy, decimal liabilities)
    {
        var document = taxonomy.GenerateInstanceDocument();
        var current = document.CreateInstantContext("http://www.kvk.nl/kvk-id", "12345678", YearEnd);
        // YearStart minus one day is the last day of the previous year, which becomes the earlier
        // balance date.
        var previous = document.CreateInstantContext("http://www.kvk.nl/kvk-id", "12345678", YearStart.AddDays(-1));
        var year = document.CreateDurationContext("http://www.kvk.nl/kvk-id", "12345678", YearStart, YearEnd);
        var euro = document.CreateSingleUnit(Iso4217, "EUR");
        document.AddUnitValue(Namespace, "Assets", current, euro, 1000m);
        // Only the current liabilities vary. With 400 both years balance: 1000 = 400 + 600 now and
        // 900 = 400 + 500 before. Any other amount breaks the current year only.
        document.AddUnitValue(Namespace, "Liabilities", current, euro, liabilities);
        document.AddUnitValue(Namespace, "NetAssets", current, euro, 600m);
        document.AddUnitValue(Namespace, "Assets", previous, euro, 900m);
        document.AddUnitValue(Namespace, "NetAssets", previous, euro, 500m);
        document.AddUnitValue(Namespace, "Liabilities", previous, euro, 400m);
        document.AddStringValue(Namespace, "CompanyName", year, "Voorbeeld BV");
        document.AddStringValue(Namespace, "LegalForm", year, "BV");
        document.AddDateTimeValue(Namespace, "StartDateForFinancialPeriod", year, YearStart);
        return document;
    }

    /// <summary>
    /// Returns the value of the index-th item fact with that local name, in AllValues order, and
    /// OfType skips tuples. ElementAt throws ArgumentOutOfRangeException when fewer than index + 1
    /// facts match.
    /// </summary>
    public static object ValueOf(ValueContainer container, string name, int index = 0) =>
        container.AllValues.OfType<InstanceValueItem>().Where(v => v.Element.Name == name).ElementAt(index).Value;

    /// <summary>
    /// The GUID gives each call its own file, so tests never overwrite each other's output. Nothing
    /// here deletes these files.
    /// </summary>
    public static string TempFile(string extension) =>
        Path.Combine(Path.GetTempPath(), $"dranetia-{Guid.NewGuid():N}.{extension}");

    // Xbrl_Mappings.xml names the folders relative to itself; the resolver reads absolute folders.
    private static bool LoadMappings()
    {
        var mappings = XDocument.Load(Path.Combine(TestData, "Xbrl_Mappings.xml"));
        foreach (var to in mappings.Descendants("to"))
        {
            // Path.Combine returns the second path unchanged when it is rooted, so only relative
            // folders end up under TestData.
            to.Value = Path.Combine(TestData, to.Value);
        }

        // The rewritten copy goes to a fresh temp file, so the test data itself is left as it was.
        var path = TempFile("xml");
        mappings.Save(path);
        return new TaxonomyFactory().LoadFolderMappings(path);
    }
}
