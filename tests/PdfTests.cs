/*
 * Renders an instance document to PDF, reads the words back with PdfPig and checks where labels
 * and values land on the page. CreateInstance builds the document that both tests use. ReadLines
 * regroups the PDF's words into text lines by their rounded baseline, top to bottom, and Line
 * gives each line's joined text and the left edge of any word in it. The first test compares
 * horizontal positions to tie each value to its context column and each label to its indentation
 * level. The second checks which rows remain when empty elements are left out.
 */
using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Xbrl.HtmlGeneration;
using UglyToad.PdfPig;

namespace DraneTia.Xbrl.Tests;

public class PdfTests
{
    /// <summary>
    /// xUnit creates a new instance of the test class for each test, so each test gets a freshly
    /// loaded taxonomy.
    /// </summary>
    private readonly Taxonomy _taxonomy = Fixture.LoadTaxonomy();

    [Fact]
    public void PdfHoldsTheLabelsUnderTheirParentsAndTheValuesUnderTheirContextColumns()
    {
        var document = CreateInstance();
        // Lists the .rdlc files in the temp folder before the save; the list is compared after the
        // save to check that SaveAsPdf leaves no new .rdlc file behind.
        var rdlcBefore = Directory.GetFiles(Path.GetTempPath(), "*.rdlc");
        var path = Fixture.TempFile("pdf");

        // Passing false, where the second test passes true, keeps rows without values, so the full
        // presentation trees are printed.
        document.SaveAsPdf(path, false);

        Assert.Equal(rdlcBefore, Directory.GetFiles(Path.GetTempPath(), "*.rdlc"));
        var lines = ReadLines(path);
        // The first two lines are the document path and the taxonomy URL; the next three hold the
        // column heads.
        Assert.Equal(document.Path, lines[0].Text);
        Assert.Equal(Fixture.TaxonomyUrl, lines[1].Text);

        // Contexts 1, 0 and 3 are the year, instant and forever contexts, in the order their
        // columns appear. Context 2 covers the same year as context 1 and gets no column of its
        // own. Each head is split at <br/> into the parts that the PDF prints on separate lines.
        var heads = new[] { document.Contexts[1], document.Contexts[0], document.Contexts[3] }
            .Select(c => c.WriteReportHeader(document).Split("<br/>")).ToList();
        Assert.Equal(["Van: 01/01/2024", "12/31/2024", "Eeuwig"], heads.Select(h => h[0]));
        // Only the first head line starts with the Omschrijving label of the label column.
        Assert.Equal("Omschrijving " + string.Join(" ", heads.Select(h => h[0])), lines[2].Text);
        Assert.Equal(string.Join(" ", heads.Select(h => h[1])), lines[3].Text);
        // The fifth line holds only the third part of the year column's head.
        Assert.Equal(heads[0][2], lines[4].Text);
        // Each column's x is taken from the first word of its head, so values are matched to a
        // column by their exact rounded left edge.
        var year = lines[2].X("Van:");
        var instant = lines[2].X("12/31/2024");
        var forever = lines[2].X("Eeuwig");

        var balance = lines.Single(l => l.Text.StartsWith("Netto vermogen", StringComparison.Ordinal));
        var assets = Row(lines, "Activa");
        // Besides the path, the URL and the first head line, the only lines at the page's left
        // edge are the presentation titles, in taxonomy order.
        Assert.Equal(["Balans", "Algemene gegevens"], lines.Where(l => l.Left == lines[0].Left).Skip(3).Select(l => l.Text));
        // Indentation grows with tree depth: Activa sits right of Netto vermogen, which sits right
        // of the Balans title.
        Assert.True(assets.Left > balance.Left && balance.Left > lines.First(l => l.Text == "Balans").Left);
        Assert.Equal(instant, assets.X("1,000"));
        Assert.Equal(instant, Row(lines, "Schulden (kort)").X("400"));
        // CompanyName has different values in the two contexts of the same year, so its cell in
        // the year column reads Dubbele (waarde) instead of either value.
        Assert.Equal(year, Row(lines, "Naam onderneming").X("Dubbele"));
        Assert.Equal(year, Row(lines, "Gecontroleerd").X("Ja"));
        Assert.Equal(forever, Row(lines, "Rechtsvorm").X("BV"));
        // The tuple's label stands on its own line, and its member follows on the next line,
        // indented further, with its value in the year column.
        var director = lines.FindIndex(l => l.Text == "Bestuurder");
        Assert.Equal(year, lines[director + 1].X("Jansen"));
        Assert.True(lines[director + 1].Left > lines[director].Left);
        // This label is present only because empty rows were kept.
        Assert.Contains(lines, l => l.Text == "Uitgegeven aandelen");
    }

    [Fact]
    public void PdfWithoutEmptyElementsKeepsTheRowsWithValuesAndTheirParents()
    {
        var document = CreateInstance();
        var path = Fixture.TempFile("pdf");

        // true drops the rows that have no value.
        document.SaveAsPdf(path, true);

        // Skip(5) drops the path, the URL and the three head lines. Each presentation's name
        // appears twice. Netto vermogen and Bestuurder have no value of their own, but they stay
        // because they are parents of rows that do.
        var rows = ReadLines(path).Skip(5).Select(l => l.Text).ToList();
        Assert.Equal(
            ["Balans", "Balans", "Netto vermogen", "Activa 1,000", "Schulden (kort) 400", "Algemene gegevens", "Algemene gegevens",
             "Naam onderneming Dubbele waarde", "Rechtsvorm BV", "Gecontroleerd Ja", "Bestuurder", "Naam bestuurder Jansen"],
            rows);
    }

    // Two period contexts for the same year (one column), an instant and a forever context.
    private InstanceDocument CreateInstance()
    {
        var document = _taxonomy.GenerateInstanceDocument();
        var instant = document.CreateInstantContext("s", "1", Fixture.YearEnd);
        var year = document.CreatePeriodContext("s", "1", Fixture.YearStart, Fixture.YearEnd);
        var sameYear = document.CreatePeriodContext("s", "1", Fixture.YearStart, Fixture.YearEnd);
        var forever = document.CreateForeverContext("s", "1");
        var euro = document.CreateSingleUnit(Fixture.Iso4217, "EUR");
        document.AddUnitValue(Fixture.Namespace, "Assets", instant, euro, 1000m);
        document.AddUnitValue(Fixture.Namespace, "Liabilities", instant, euro, 400m);
        document.AddStringValue(Fixture.Namespace, "CompanyName", year, "Voorbeeld BV");
        document.AddStringValue(Fixture.Namespace, "CompanyName", sameYear, "Ander BV");
        document.AddBooleanValue(Fixture.Namespace, "IsAudited", sameYear, true);
        document.AddStringValue(Fixture.Namespace, "LegalForm", forever, "BV");
        var director = document.CreateTuple(Fixture.Namespace, "Director");
        director.AddStringValue(Fixture.Namespace, "DirectorName", year, "Jansen");
        document.AddTupleValue(director);
        // The document is saved to a temp .xbrl file before the tests make a PDF from it.
        document.Save(Fixture.TempFile("xbrl"));
        return document;
    }

    /// <summary>
    /// The label must be followed by a space, so a label that merely begins a longer label does not
    /// match. Single throws when no line or more than one line matches.
    /// </summary>
    private static Line Row(List<Line> lines, string label) => lines.Single(l => l.Text.StartsWith(label + " ", StringComparison.Ordinal));

    private static List<Line> ReadLines(string path)
    {
        // The document is disposed when the method returns, so ToList must run the whole query
        // before then.
        using var pdf = PdfDocument.Open(path);
        // Words with the same rounded bottom form one line. PDF y coordinates grow upward, so
        // descending order puts lines top to bottom, and SelectMany keeps the page order.
        return pdf.GetPages()
            .SelectMany(page => page.GetWords().GroupBy(w => Math.Round(w.BoundingBox.Bottom)).OrderByDescending(g => g.Key))
            .Select(words => new Line(words.OrderBy(w => w.BoundingBox.Left).Select(w => (w.Text, Math.Round(w.BoundingBox.Left))).ToList()))
            .ToList();
    }

    /// <summary>
    /// Left edges are rounded to whole units, so x values from different lines can be compared with
    /// exact equality.
    /// </summary>
    private sealed record Line(List<(string Text, double Left)> Words)
    {
        public string Text => string.Join(" ", Words.Select(w => w.Text));

        /// <summary>
        /// Every line comes from a non-empty group of words, so Words[0] always exists.
        /// </summary>
        public double Left => Words[0].Left;

        /// <summary>
        /// First throws when no word equals the text, and that fails the test.
        /// </summary>
        public double X(string word) => Words.First(w => w.Text == word).Left;
    }
}
