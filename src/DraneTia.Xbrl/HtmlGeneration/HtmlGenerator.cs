namespace DraneTia.Xbrl.HtmlGeneration;

using System.Runtime.InteropServices;
using System.Xml.Linq;
using DraneTia.Xbrl.Data.Xbrl;

/// <summary>
/// Generates the documentation of a taxonomy as an HTML page.
/// </summary>
[ComVisible(true)]
public class HtmlGenerator
{
    private readonly Taxonomy _taxonomy;

    public HtmlGenerator(Taxonomy taxonomy)
    {
        _taxonomy = taxonomy;
    }

    /// <summary>
    /// Writes one HTML page: per presentation its description and its elements as nested lists.
    /// </summary>
    /// <param name="path">The file to write.</param>
    public void Generate(string path)
    {
        var body = new XElement("body");
        foreach (var presentation in _taxonomy.Presentations)
        {
            body.Add(new XElement("h2", presentation.Description));
            body.Add(CreateList(presentation.RootElements));
        }

        var html = new XElement("html",
            new XElement("head", new XElement("title", string.Join(", ", _taxonomy.SchemaRef))),
            body);

        new XDocument(new XDocumentType("html", null, null, null), html).Save(path);
    }

    private static XElement CreateList(IEnumerable<IElement> elements)
    {
        var list = new XElement("ul");
        foreach (PresentationElement element in elements)
        {
            var item = new XElement("li",
                new XElement("a", new XAttribute("id", element.ElementId()), element.Description),
                new XElement("span",
                    $" ({element.Name}, {element.DataTypeName}, {element.PeriodType}, {element.BalanceType})"));
            if (element.Children.Length > 0)
            {
                item.Add(CreateList(element.Children));
            }

            list.Add(item);
        }

        return list;
    }
}
