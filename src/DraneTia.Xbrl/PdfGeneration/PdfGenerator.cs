/*
 * Renders an XBRL instance document to a PDF file through a local RDLC report. Contexts are
 * grouped into report columns: periods by start and end date, instants by date, and each forever
 * context on its own. An embedded report template is widened in memory with one data field, table
 * column, and value, header and footer cell for each group beyond the first. It then gets column
 * headers, widths and a page width that fits the table. The edited template is written to a
 * temporary file, rendered with the instance data as its data source, and then deleted.
 */
namespace DraneTia.Xbrl.PdfGeneration;

using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Xbrl.HtmlGeneration;
using Microsoft.Reporting.NETCore;

internal class PdfGenerator
{
    /// <summary>
    /// RDL 2005 report definition namespace; every template element lookup and every added element
    /// uses it.
    /// </summary>
    private static XNamespace _ns = @"http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition";
    /// <summary>
    /// Report designer namespace, used only for the TypeName of added fields.
    /// </summary>
    private static XNamespace _rd = @"http://schemas.microsoft.com/SQLServer/reporting/reportdesigner";

    private InstanceDocument _instanceDocument;
    /// <summary>
    /// One entry per report column, in order: period groups, then instant groups, then forever
    /// contexts. It is filled by GenerateTemporaryReportDefinition and read by Generate,
    /// SetColumnHeaders and SetColumnWidths.
    /// </summary>
    private List<GroupedContext> _groupContexts = [];
    private Taxonomy _taxonomy;
    
    public PdfGenerator(InstanceDocument instanceDocument)
    {
        _instanceDocument = instanceDocument;
        _taxonomy = instanceDocument.Taxonomy;
        MinimumColumnWidth = 5;
        _groupContexts = [];
    }
    
    /// <summary>
    /// Lower bound in centimetres for each group column's width; SetColumnWidths applies it.
    /// </summary>
    public double MinimumColumnWidth { get; set; }

    public bool RemoveEmptyElements { get; set; }

    public void Generate(string path)
    {
        // The output file is created, or truncated, before the report is built, so a later failure
        // can leave an empty file behind.
        using var fileStream = new FileStream(path, FileMode.Create);
        // This call must come before GetReportItems, because it is what fills _groupContexts.
        var reportDefinition = GenerateTemporaryReportDefinition();
        try
        {
            using var localReport = new LocalReport();
            localReport.ReportPath = reportDefinition;
            var instanceDocumentReportItems = InstanceDocumentReportItem.GetReportItems(
                _instanceDocument,
                _groupContexts,
                RemoveEmptyElements);
            var reportDataSource = new ReportDataSource(
                "DraneTia_Xbrl_PdfGeneration_InstanceDocumentReportItem",
                instanceDocumentReportItems);
            localReport.DataSources.Add(reportDataSource);

            // SchemaRef needs at least one entry; a null path is passed as an empty string.
            var reportParameters = new List<ReportParameter>
            {
                new("SchemaRef", _taxonomy.SchemaRef[0]),
                new("Path", _instanceDocument.Path ?? string.Empty),
            };

            localReport.SetParameters(reportParameters);
            var bytes = localReport.Render("PDF", null, out _, out _, out _, out _, out _);
            fileStream.Write(bytes, 0, bytes.Length);
        }
        finally
        {
            // Runs even when rendering throws, so the temporary template never outlives the call.
            File.Delete(reportDefinition);
        }
    }

    private string GenerateTemporaryReportDefinition()
    {
        using var stream = System.Reflection.Assembly.GetExecutingAssembly()
            .GetManifestResourceStream("DraneTia.Xbrl.PdfGeneration.InstanceDocument.rdlc")!;

        using var reader = XmlReader.Create(stream);
        var rdlc = XElement.Load(reader);

        var periodContexts = _instanceDocument.Contexts
            .Where(c => c is PeriodContext)
            .Select(c => c as PeriodContext)
            .ToList();

        // Contexts with the same start and end date share one column; for example, two contexts
        // covering the same year become one group.
        _groupContexts = periodContexts
            .GroupBy(p => new { p.StartDate, p.EndDate }, (key, group) =>
                new GroupedContext(group.Select(g => (Context)g).ToList()))
            .ToList();

        var instantContexts = _instanceDocument.Contexts
            .Where(c => c is InstantContext)
            .Select(c => c as InstantContext)
            .ToList();

        _groupContexts.AddRange(instantContexts
            .GroupBy(i => i.Instant, (key, group) => new GroupedContext(group.Select(g => (Context)g).ToList()))
            .ToList());

        _groupContexts.AddRange(_instanceDocument.Contexts
            .Where(c => c is ForeverContext)
            .Select(c => new GroupedContext([c]))
            .ToList());

        // Each loop pass takes three ids (value, header, footer). With three groups, passes 1 and
        // 2 produce Value100/Header101/Footer102 and Value103/Header104/Footer105.
        int controlId = 100;

        // Starts at 1 because the template already carries the cells for the first group; only
        // Count - 1 copies are added.
        for (int i = 1; i < _groupContexts.Count; i++)
        {
            AddDataField(rdlc, i);
            AddNewColumn(rdlc);
            AddValueTextBox(rdlc, i, ref controlId);
            AddHeaderTextBox(rdlc, ref controlId);
            AddFooterTextBox(rdlc, ref controlId);
        }

        SetColumnHeaders(rdlc);
        SetColumnWidths(rdlc);
        SetPageWidth(rdlc);

        // A random file name in the temp folder with an .rdlc extension, returned so Generate can
        // load and delete it.
        var resultFile = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Path.GetRandomFileName(), "rdlc"));
        rdlc.Save(resultFile);
        return resultFile;
    }

    private static void AddDataField(XElement rdlc, int i)
    {
        // Throws unless the template holds exactly one data set with this name.
        var fields = rdlc
            .Descendants(_ns + "DataSet")
            .Single(el => (string)el.Attribute("Name")! == "DraneTia_Xbrl_PdfGeneration_InstanceDocumentReportItem")
            .Element(_ns + "Fields");

        // Field Value{i} is the name that AddValueTextBox's expression binds to.
        var newField = new XElement(_ns + "Field",
            new XAttribute("Name", $"Value{i}"),
            new XElement(_ns + "DataField", $"Value{i}"),
            new XElement(_rd + "TypeName", "System.Object"));

        fields.Add(newField);
    }

    private static void AddNewColumn(XElement rdlc)
    {
        var tableColumns = GetTableColumns(rdlc);

        // Deep-copies the last column through a text round trip, so the new column carries the
        // same width and settings.
        var newColumn = XElement.Parse(tableColumns.Elements(_ns + "TableColumn").Last().ToString());
        tableColumns.Add(newColumn);
    }

    private static void AddValueTextBox(XElement rdlc, int index, ref int controlId)
    {
        // Two levels up from the template textbox is its table cell; that cell's parent receives
        // the copy at its end.
        var cells = rdlc
            .Descendants(_ns + "Textbox")
            .First(el => (string)el.Attribute("Name") == "TemplateValue")
            .Parent!.Parent!;

        var tableRow = cells.Parent!;
        var newCells = XElement.Parse(cells.ToString());
        // The copied cell must hold exactly one Value element; it is pointed at field
        // Value{index}.
        newCells.Descendants(_ns + "Value").Single().Value =
            $"=Fields!Value{index.ToString(CultureInfo.InvariantCulture)}.Value";

        // Renames the copy so it does not repeat the template's textbox name.
        newCells.Descendants(_ns + "Textbox")
            .First(el => (string)el.Attribute("Name") == "TemplateValue")
            .Attribute("Name")!.Value = $"Value{controlId++}";

        tableRow.Add(newCells);
    }

    private static void AddHeaderTextBox(XElement rdlc, ref int controlId)
    {
        var cells = rdlc
            .Descendants(_ns + "Textbox")
            .First(el => (string)el.Attribute("Name") == "TemplateHeader")
            .Parent!.Parent!;

        var tableHeader = cells.Parent!;
        // Header copies keep the template text; SetColumnHeaders fills them in later.
        var newCells = XElement.Parse(cells.ToString());

        var headerTextBox = newCells
            .Descendants(_ns + "Textbox")
            .First(el => (string)el.Attribute("Name") == "TemplateHeader");

        headerTextBox.Attribute("Name")!.Value = $"Header{controlId++}";
        tableHeader.Add(newCells);
    }

    private static void AddFooterTextBox(XElement rdlc, ref int controlId)
    {
        var cells = rdlc
            .Descendants(_ns + "Textbox")
            .First(el => (string)el.Attribute("Name") == "TemplateFooter")
            .Parent!.Parent!;

        var tableFooter = cells.Parent!;
        // The footer cell is copied unchanged apart from the textbox name below.
        var newCells = XElement.Parse(cells.ToString());

        var footerTextBox = newCells
            .Descendants(_ns + "Textbox")
            .First(el => (string)el.Attribute("Name") == "TemplateFooter");

        footerTextBox.Attribute("Name")!.Value = $"Footer{controlId++}";

        tableFooter.Add(newCells);
    }

    private void SetColumnHeaders(XElement rdlc)
    {
        // Skip(i + 1) leaves the first header cell untouched, so group 0 goes to the second cell,
        // group 1 to the third, and so on.
        for (int i = 0; i < _groupContexts.Count; i++)
        {
            var textBox = rdlc
                .Descendants(_ns + "Header")
                .Descendants(_ns + "TableCells")
                .Elements(_ns + "TableCell")
                .Skip(i + 1)
                .First()
                .Descendants(_ns + "Textbox")
                .Single();

            var context = _groupContexts[i].Contexts[0];
            // Uses the first context of the group, with HTML breaks turned into newlines for the
            // report text.
            textBox.Element(_ns + "Value")!.Value = context.WriteReportHeader(_instanceDocument).Replace("<br/>", "\n");
        }
    }

    private void SetColumnWidths(XElement rdlc)
    {
        var tableColumns = GetTableColumns(rdlc);

        // Splits 13.8 cm evenly, with MinimumColumnWidth as the floor. Two groups give 6.9 cm
        // each; four give 3.45 cm, which is raised to the default of 5 cm.
        var columnWidth = 13.8 / _groupContexts.Count;
        columnWidth = Math.Max(columnWidth, MinimumColumnWidth);

        for (var i = 0; i < _groupContexts.Count; i++)
        {
            tableColumns
                .Elements(_ns + "TableColumn")
                .Skip(i + 1)
                .First()
                .Element(_ns + "Width")!.Value = DoubleToRdlcWidth(columnWidth);
        }
    }

    private static void SetPageWidth(XElement rdlc)
    {
        // Receives all tablecolumns and change pagewidth and pageheight

        var newTableWidth = 0.0;
        // Sum of both margins and every column width, in the units the strings carry.
        newTableWidth += RdlcWidthToDouble(rdlc.Descendants(_ns + "RightMargin").Single());

        newTableWidth += RdlcWidthToDouble(rdlc.Descendants(_ns + "LeftMargin").Single());

        var tableColumns = GetTableColumns(rdlc);
        foreach (var columnWidth in tableColumns.Descendants(_ns + "Width"))
        {
            newTableWidth += RdlcWidthToDouble(columnWidth);
        }

        var pageWidthControl = rdlc.Descendants(_ns + "PageWidth").Single();
        var oldPageWidth = RdlcWidthToDouble(pageWidthControl);

        // The page only ever grows. For example, with 1 cm margins, a 4 cm first column and three
        // 5 cm columns, the sum is 21 cm. Against a 20 cm page, the width becomes 21 cm, the
        // height is scaled by 21/20, and both header textboxes grow by 1 cm.
        if (newTableWidth > oldPageWidth)
        {
            pageWidthControl.Value = DoubleToRdlcWidth(newTableWidth);
            var pageHeightControl = rdlc.Descendants(_ns + "PageHeight").Single();
            var oldPageHeight = RdlcWidthToDouble(pageHeightControl);
            pageHeightControl.Value = DoubleToRdlcWidth(oldPageHeight * newTableWidth / oldPageWidth);

            AdjustHeaderTextbox(rdlc, "TextInstanceDocument", newTableWidth - oldPageWidth);
            AdjustHeaderTextbox(rdlc, "TextSchemaRef", newTableWidth - oldPageWidth);
        }
    }

    private static void AdjustHeaderTextbox(XElement rdlc, string name, double extraWidth)
    {
        // Throws unless exactly one textbox has this name.
        var clientWidth = rdlc
            .Descendants(_ns + "Textbox")
            .Where(el => (string)el.Attribute("Name") == name)
            .Single()
            .Element(_ns + "Width")!;

        var width = RdlcWidthToDouble(clientWidth);
        width += extraWidth;
        clientWidth.Value = DoubleToRdlcWidth(width);
    }

    /// <summary>
    /// The template must contain exactly one TableColumns element.
    /// </summary>
    private static XElement GetTableColumns(XElement rdlc) => rdlc
        .Descendants(_ns + "TableColumns")
        .Single();

    private static double RdlcWidthToDouble(XElement element) =>
        RdlcWidthToDouble(element.Value);

    /// <summary>
    /// Drops the last two characters, the unit, without any conversion, and parses with a decimal
    /// point: "2.5cm" gives 2.5.
    /// </summary>
    private static double RdlcWidthToDouble(string value) =>
        double.Parse(value.Remove(value.Length - 2), CultureInfo.InvariantCulture);

    /// <summary>
    /// Invariant formatting writes 6.9 as "6.9cm", which RdlcWidthToDouble reads back unchanged.
    /// </summary>
    private static string DoubleToRdlcWidth(double value) =>
        string.Format(CultureInfo.InvariantCulture, "{0}cm", value);
}
