/*
 * Checks the page that the taxonomy's view generator writes: one h2 per presentation, in order,
 * and one anchor per presentation element with its element id. The list nesting mirrors the
 * presentation tree.
 */
using System.Xml.Linq;
using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Xbrl.HtmlGeneration;

namespace DraneTia.Xbrl.Tests;

public class HtmlGenerationTests
{
    [Fact]
    public void ViewGeneratorWritesEachPresentationAsNestedListsOfLabelledElements()
    {
        var taxonomy = Fixture.LoadTaxonomy();
        var path = Fixture.TempFile("html");

        taxonomy.CreateViewGenerator().Generate(path);

        var html = XDocument.Load(path);
        Assert.Equal(["Balans", "Algemene gegevens"], html.Descendants("h2").Select(h => h.Value));
        var anchors = html.Descendants("a").ToDictionary(a => a.Attribute("id").Value);
        var elements = taxonomy.Presentations.SelectMany(p => p.PresentationElements).ToList();
        Assert.Equal(elements.Select(e => e.ElementId()).Order(), anchors.Keys.Order());

        var liabilities = anchors[elements.Single(e => e.Name == "Liabilities").ElementId()];
        Assert.Equal("Schulden (kort) (Liabilities, Monetary, instant, credit)", liabilities.Parent.Value);
        // The anchor's parent is its li, the li's parent is a ul, and that ul's parent is the li
        // of the element above Liabilities in the tree.
        Assert.Equal("Netto vermogen", liabilities.Parent.Parent.Parent.Element("a").Value);
    }
}
