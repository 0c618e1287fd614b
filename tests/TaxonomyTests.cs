using DraneTia.Xbrl.Data;
using DraneTia.Xbrl.Data.Xbrl;

namespace DraneTia.Xbrl.Tests;

public class TaxonomyTests
{
    [Fact]
    public void LoadsTheConceptsOfTheTaxonomy()
    {
        var taxonomy = Fixture.LoadTaxonomy();

        Assert.Equal("Activa", taxonomy.FindElement(Fixture.Namespace, "Assets").GetDescription("nl"));
    }
}
