using System.Xml.Linq;
using DraneTia.Xbrl.Data;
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

    public static readonly bool MappingsLoaded = LoadMappings();

    public static Taxonomy LoadTaxonomy(string url = TaxonomyUrl)
    {
        Assert.True(MappingsLoaded);
        return new TaxonomyFactory().Load(url);
    }

    public static string TempFile(string extension) =>
        Path.Combine(Path.GetTempPath(), $"dranetia-{Guid.NewGuid():N}.{extension}");

    // Xbrl_Mappings.xml names the folders relative to itself; the resolver reads absolute folders.
    private static bool LoadMappings()
    {
        var mappings = XDocument.Load(Path.Combine(TestData, "Xbrl_Mappings.xml"));
        foreach (var to in mappings.Descendants("to"))
        {
            to.Value = Path.Combine(TestData, to.Value);
        }

        var path = TempFile("xml");
        mappings.Save(path);
        return new TaxonomyFactory().LoadFolderMappings(path);
    }
}
