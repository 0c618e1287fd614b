// Stand-in for Microsoft.Reporting.NETCore (ReportViewerCore), which is not served here.
// A plain report renderer with only what DraneTia.Xbrl's PdfGenerator calls: it reads an RDL 2005
// report definition and writes its textboxes, its table header and one line per data-source item
// into a real PDF built with PdfPig. It is no report engine.
namespace Microsoft.Reporting.NETCore;

using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

public sealed class LocalReport : IDisposable
{
    private const double PointsPerCm = 72 / 2.54;
    private const double FontSize = 8;
    private const double LineHeight = 11;
    private const double IndentWidth = 10;

    private readonly Dictionary<string, string> _parameters = [];
    private XNamespace _ns;
    private PdfDocumentBuilder _builder;
    private PdfDocumentBuilder.AddedFont _font;
    private PdfPageBuilder _page;
    private double _pageWidth;
    private double _pageHeight;
    private double _margin;
    private double _y;

    public string ReportPath { get; set; }

    public IList<ReportDataSource> DataSources { get; } = new List<ReportDataSource>();

    public void SetParameters(IEnumerable<ReportParameter> parameters)
    {
        foreach (var parameter in parameters)
        {
            _parameters[parameter.Name] = parameter.Value;
        }
    }

    /// <summary>
    /// This stub ignores format and deviceInfo and always returns PDF, with no streams or warnings.
    /// The real LocalReport renders the requested format, such as Excel or Word, and applies the
    /// device info.
    /// </summary>
    public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding,
        out string fileNameExtension, out string[] streams, out Warning[] warnings)
    {
        mimeType = "application/pdf";
        encoding = null;
        fileNameExtension = "pdf";
        streams = [];
        warnings = [];

        var report = XElement.Load(ReportPath);
        _ns = report.Name.Namespace;
        _pageWidth = ToPoints(report.Element(_ns + "PageWidth"));
        _pageHeight = ToPoints(report.Element(_ns + "PageHeight"));
        _margin = ToPoints(report.Element(_ns + "LeftMargin"));
        _builder = new PdfDocumentBuilder();
        _font = _builder.AddStandard14Font(Standard14Font.Helvetica);
        NewPage();

        // Only top-level Textbox and Table items are drawn, textboxes first, whatever their
        // position. The real engine lays out every report item at its defined location.
        var body = report.Element(_ns + "Body").Element(_ns + "ReportItems");
        foreach (var textbox in body.Elements(_ns + "Textbox"))
        {
            WriteLine(_margin, Evaluate(textbox, null));
        }

        foreach (var table in body.Elements(_ns + "Table"))
        {
            WriteTable(table);
        }

        return _builder.Build();
    }

    public void Dispose()
    {
        _builder?.Dispose();
    }

    private void WriteTable(XElement table)
    {
        var columns = new List<double>();
        var x = _margin;
        foreach (var column in table.Element(_ns + "TableColumns").Elements(_ns + "TableColumn"))
        {
            columns.Add(x);
            x += ToPoints(column.Element(_ns + "Width"));
        }

        _y -= LineHeight;
        WriteRows(table.Element(_ns + "Header"), columns, null);
        var dataSource = DataSources.First(ds => ds.Name == (string)table.Element(_ns + "DataSetName"));
        foreach (var item in (IEnumerable)dataSource.Value)
        {
            WriteRows(table.Element(_ns + "Details"), columns, item);
        }

        WriteRows(table.Element(_ns + "Footer"), columns, null);
    }

    private void WriteRows(XElement section, List<double> columns, object item)
    {
        foreach (var row in section?.Descendants(_ns + "TableRow") ?? [])
        {
            var lines = 1;
            var cells = row.Element(_ns + "TableCells").Elements(_ns + "TableCell").ToList();
            for (var i = 0; i < cells.Count && i < columns.Count; i++)
            {
                var textbox = cells[i].Descendants(_ns + "Textbox").Single();
                var indent = i == 0 && Field(item, "Indent") is int level ? level * IndentWidth : 0;
                var text = Evaluate(textbox, item).Split('\n');
                for (var line = 0; line < text.Length; line++)
                {
                    Write(columns[i] + indent, _y - (line * LineHeight), text[line]);
                }

                lines = Math.Max(lines, text.Length);
            }

            _y -= lines * LineHeight;
            if (_y < _margin)
            {
                NewPage();
            }
        }
    }

    private string Evaluate(XElement textbox, object item)
    {
        var value = Evaluate((string)textbox.Element(_ns + "Value"), item);
        var format = Evaluate((string)textbox.Element(_ns + "Style")?.Element(_ns + "Format"), item) as string;
        return value is IFormattable formattable && !string.IsNullOrEmpty(format)
            ? formattable.ToString(format, CultureInfo.CurrentCulture)
            : Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
    }

    // Expressions: literal text, =Parameters!Name.Value and =Fields!Name.Value.
    private object Evaluate(string expression, object item)
    {
        if (expression == null || !expression.StartsWith('='))
        {
            return expression;
        }

        // Any other expression is written as its own text without the '='. The real engine
        // evaluates full Visual Basic expressions.
        var parts = expression[1..].Split('!', '.');
        return parts[0] switch
        {
            "Parameters" => _parameters.GetValueOrDefault(parts[1]),
            "Fields" => Field(item, parts[1]),
            _ => expression[1..],
        };
    }

    private static object Field(object item, string name)
    {
        return item?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance)?.GetValue(item);
    }

    private void NewPage()
    {
        _page = _builder.AddPage(_pageWidth, _pageHeight);
        _y = _pageHeight - _margin;
    }

    private void WriteLine(double x, string text)
    {
        Write(x, _y, text);
        _y -= LineHeight;
    }

    private void Write(double x, double y, string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        var printable = new string(text.Select(c => c < 128 || CanWrite(c) ? c : '?').ToArray());
        _page.AddText(printable, FontSize, new PdfPoint(x, y), _font);
    }

    private bool CanWrite(char c)
    {
        try
        {
            _page.MeasureText(c.ToString(), FontSize, new PdfPoint(0, 0), _font);
            return true;
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }

    private static double ToPoints(XElement size)
    {
        var value = (string)size;
        return double.Parse(value[..^2], CultureInfo.InvariantCulture) * (value.EndsWith("cm") ? PointsPerCm : 1);
    }
}

public sealed class ReportDataSource(string name, object value)
{
    public string Name { get; } = name;

    public object Value { get; } = value;
}

public sealed class ReportParameter(string name, string value)
{
    public string Name { get; } = name;

    public string Value { get; } = value;
}

public sealed class Warning
{
}
