/*
 * Tests building, saving, reloading, generating and visiting instance documents of the fixture
 * taxonomy. Most tests start from Fixture.CreateInstance, change the document, save it to a temp
 * file and load it back through InstanceDocumentFactory, so they check what survives the XML round
 * trip. Two private classes implement the library's interfaces. ValueProvider feeds
 * InstanceDocumentGenerator with contexts, units and values, and ValuesVisitor records what
 * InstanceDocumentVisitor reports.
 */
using System.Collections;
using System.Text;
using System.Xml.Linq;
using System.Xml.Schema;
using DraneTia.Xbrl.Data;
using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Data.Xbrl;

namespace DraneTia.Xbrl.Tests;

public class InstanceDocumentTests
{
    private const string Customer = "http://xbrl.example.com/2024/customer";

    private readonly Taxonomy _taxonomy = Fixture.LoadTaxonomy();

    [Fact]
    public void SavedDocumentLoadsBackWithItsContextsUnitsFactsTupleAndFootnote()
    {
        var document = Fixture.CreateInstance(_taxonomy);
        document.AddNamespace("cust", Customer);
        var forever = document.CreateForeverContext("http://www.kvk.nl/kvk-id", "12345678");
        // The forever context gets a segment and the period context a scenario, both in the
        // namespace declared just above. After reload they are told apart by these parts.
        forever.AddSegmentsXml("<cust:Id>C2</cust:Id>");
        var period = document.CreatePeriodContext("http://www.kvk.nl/kvk-id", "12345678", Fixture.YearStart, Fixture.YearEnd);
        period.AddScenarioXml("<cust:Id>C1</cust:Id>");
        var shares = document.CreateSingleUnit("http://www.xbrl.org/2003/instance", "shares");
        var perShare = document.CreateDivideMeasureUnit();
        perShare.UnitNumerator = new List<string> { "iso4217:EUR" }.AsReadOnly();
        perShare.UnitDenominator = new List<string> { "xbrli:shares" }.AsReadOnly();
        // Numerator and denominator are assigned after creation. The reflection check requires
        // every property of DivideMeasureUnit to have a public setter; one without a setter fails
        // here through the null-forgiving SetMethod.
        Assert.All(typeof(DivideMeasureUnit).GetProperties(), p => Assert.True(p.SetMethod!.IsPublic, p.Name));
        document.AddValue(Fixture.Namespace, "SharesIssued", forever, shares, 100m);
        // Precision is "4" and decimals null; the reload checks that both come back exactly so.
        document.AddValue(_taxonomy.RootElements.Single(e => e.Name == "InterestRate"), period, perShare, null, "4", 1.5m);
        // The value is passed as the text "400.50" with decimals "2". Units[0] is the EUR unit
        // that CreateInstance created first.
        document.AddUnitWithDecimalsValue(Fixture.Namespace, "Liabilities", forever, document.Units[0], "2", "400.50");
        document.AddDateTimeValue(Fixture.Namespace, "StartDateForFinancialPeriod", period, Fixture.YearStart);
        // A fact with a null value whose returned item is marked nil. The reload checks both the
        // null value and the IsNill flag.
        document.AddValue(Fixture.Namespace, "Debts", forever, document.CreateMultiMeasureUnit(["iso4217:EUR", "xbrli:pure"]), null).IsNill = true;
        var footnote = document.CreateFootnote();
        footnote.Content = "Toelichting";
        footnote.Language = "nl";
        document.Values.First(v => v.Element.Name == "Assets").AddFootnote(footnote);
        var path = Fixture.TempFile("xbrl");

        document.Save(path);
        var loaded = new InstanceDocumentFactory().Load(path);

        Assert.Equal(Fixture.TaxonomyUrl, Assert.Single(loaded.SchemaRef));
        // The instant and duration contexts from CreateInstance come first, then the forever and
        // period contexts added here. The duration context reloads as a PeriodContext.
        Assert.Equal(["InstantContext", "PeriodContext", "ForeverContext", "PeriodContext"], loaded.Contexts.Select(c => c.GetType().Name));
        Assert.Equal(Fixture.YearEnd, ((InstantContext)loaded.Contexts[0]).Instant);
        Assert.Equal((Fixture.YearStart, Fixture.YearEnd), (((PeriodContext)loaded.Contexts[1]).StartDate, ((PeriodContext)loaded.Contexts[1]).EndDate));
        Assert.All(loaded.Contexts, c => Assert.Equal(("http://www.kvk.nl/kvk-id", "12345678"), (c.IdentifierScheme, c.IdentifierValue)));
        Assert.Equal("C2", Assert.Single(loaded.Contexts[2].Segments).Value);
        Assert.Equal(XName.Get("Id", Customer), Assert.Single(loaded.Contexts[3].Scenarios).Name);
        // Units keep their creation order: EUR, shares, the divide unit, then the multi-measure
        // unit.
        Assert.Equal(["SingleUnit", "SingleUnit", "DivideMeasureUnit", "MultipleMeasureUnit"], loaded.Units.Select(u => u.GetType().Name));
        Assert.Equal(["xbrli:shares"], ((DivideMeasureUnit)loaded.Units[2]).UnitDenominator);

        object Value(string name) => Fixture.ValueOf(loaded, name);
        Assert.Equal(1000m, Value("Assets"));
        // SharesIssued was added as 100m but reads back as a long, not as the decimal that was
        // passed in.
        Assert.Equal(100L, Value("SharesIssued"));
        Assert.Equal(Fixture.YearStart, Value("StartDateForFinancialPeriod"));
        Assert.Equal(true, Value("IsAudited"));
        var interestRate = loaded.Values.OfType<InstanceValueItem>().Single(v => v.Element.Name == "InterestRate");
        Assert.Equal((1.5m, "4", null), (interestRate.Value, interestRate.Precision, interestRate.Decimals));
        var liabilities = loaded.Values.OfType<InstanceValueItem>().Single(v => v.Element.Name == "Liabilities" && v.Context == loaded.Contexts[2]);
        Assert.Equal((400.50m, "2"), (liabilities.Value, liabilities.Decimals));
        Assert.Null(Value("Debts"));
        Assert.True(loaded.AllValues.Single(v => v.Element.Name == "Debts").IsNill);
        var director = loaded.Values.OfType<TupleValueItem>().Single();
        Assert.Equal(["DirectorName"], director.Value.Values.Select(v => v.Element.Name));
        Assert.Equal("Jansen", Fixture.ValueOf(director.Value, "DirectorName"));
        var assets = loaded.Values.OfType<InstanceValueItem>().Single(v => v.Element.Name == "Assets");
        Assert.Equal("Toelichting", Assert.Single(assets.Footnotes).Content);
        // After loading, the footnote reached through the fact is the very object held in the
        // document's footnote list.
        Assert.Same(assets.Footnotes[0], Assert.Single(loaded.Footnotes));
    }

    [Fact]
    public void LoadedDocumentIsReadFromItsFileUntilItChanges()
    {
        var path = Fixture.TempFile("xbrl");
        Fixture.CreateInstance(_taxonomy).Save(path);
        // The appended comment exists only in the file. GetDocument returns it while the document
        // has no changes, and stops returning it once a value is added.
        File.AppendAllText(path, "<!-- saved -->");

        var loaded = new InstanceDocumentFactory().Load(path);
        Assert.False(loaded.HasChanges);
        Assert.Contains("saved", loaded.GetDocument().ToString());

        loaded.AddStringValue(Fixture.Namespace, "LegalForm", loaded.Contexts[0], "NV");
        Assert.True(loaded.HasChanges);
        Assert.DoesNotContain("saved", loaded.GetDocument().ToString());
    }

    [Fact]
    public void SaveWithEncodingWritesTheDocumentInThatEncoding()
    {
        var document = Fixture.CreateInstance(_taxonomy);
        // CreateInstance already has a CompanyName, so this second one, holding a non-ASCII
        // character, is read back with index 1.
        document.AddStringValue(Fixture.Namespace, "CompanyName", document.CreateForeverContext("s", "1"), "Café");
        var path = Fixture.TempFile("xbrl");

        document.SaveWithEncoding(path, "iso-8859-1");

        var bytes = File.ReadAllBytes(path);
        Assert.StartsWith("<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>", Encoding.Latin1.GetString(bytes));
        // In ISO-8859-1 the é is one byte, 0xE9, rather than a multi-byte sequence.
        Assert.Contains((byte)0xE9, bytes);
        Assert.Equal("Café", Fixture.ValueOf(new InstanceDocumentFactory().Load(path), "CompanyName", 1));
    }

    [Fact]
    public void ValueThatIsNoNumberIsRefused()
    {
        var document = Fixture.CreateInstance(_taxonomy);

        var exception = Assert.Throws<ArgumentException>(() =>
            document.AddUnitValue(Fixture.Namespace, "Assets", document.Contexts[0], document.Units[0], "veel"));
        // Text that is not a number is refused with an ArgumentException whose message names the
        // value, the namespace and the element.
        Assert.StartsWith($"The value 'veel' added for '{Fixture.Namespace}' 'Assets'", exception.Message);
    }

    [Fact]
    public void UnknownElementIsRefused()
    {
        var document = Fixture.CreateInstance(_taxonomy);

        var exception = Assert.Throws<InvalidOperationException>(() =>
            document.AddStringValue(Fixture.Namespace, "Nothing", document.Contexts[0], "x"));
        Assert.Equal("Element 'Nothing' is niet gevonden in de taxonomie.", exception.Message);
    }

    [Fact]
    public void InstanceWithoutSchemaRefIsRefused()
    {
        var path = Fixture.TempFile("xbrl");
        File.WriteAllText(path, "<xbrli:xbrl xmlns:xbrli=\"http://www.xbrl.org/2003/instance\"/>");

        // A root without schemaRef already fails schema validation during Load.
        Assert.Throws<XmlSchemaValidationException>(() => new InstanceDocumentFactory().Load(path));
    }

    [Fact]
    public void GeneratorAddsTheProviderValuesOfThePresentationElements()
    {
        // The provider answers only for Assets in an instant context, CompanyName and DirectorName
        // in a period context, and the tuple values. So Liabilities, DirectorRemuneration and
        // BalanceSheetTitle get no fact.
        var document = new InstanceDocumentGenerator(_taxonomy, new ValueProvider()).Execute();

        Assert.Equal(2, document.Contexts.Count);
        Assert.Equal(1000m, Fixture.ValueOf(document, "Assets"));
        Assert.Same(document.Units[0], document.Values.OfType<InstanceValueItem>().Single(v => v.Element.Name == "Assets").Unit);
        Assert.Equal("Voorbeeld BV", Fixture.ValueOf(document, "CompanyName"));
        var directors = document.Values.OfType<TupleValueItem>().ToList();
        // There is one Director tuple for each value from GetTupleValues. TryGetValue hands that
        // value back as the DirectorName.
        Assert.Equal(["Jansen", "De Vries"], directors.Select(d => Fixture.ValueOf(d.Value, "DirectorName")));
        Assert.DoesNotContain(document.AllValues, v => v.Element.Name is "Liabilities" or "DirectorRemuneration" or "BalanceSheetTitle");
    }

    [Fact]
    public void VisitorVisitsEachValueAndTupleOnceWithItsNesting()
    {
        var document = Fixture.CreateInstance(_taxonomy);
        document.AddPercentageValue(Fixture.Namespace, "InterestRate", document.Contexts[1], document.CreateSingleUnit("http://www.xbrl.org/2003/instance", "pure"), 0.05m);
        var visitor = new ValuesVisitor();

        new InstanceDocumentVisitor(document, visitor).Execute();

        // Nesting is 0 for top-level facts and 1 inside the tuple. The tuple itself is visited
        // before its member. InterestRate 0.05 is reported as 5.00, and facts without a single
        // unit end with an empty measure.
        Assert.Equal(
            ["Assets 0 1000 EUR", "Liabilities 0 400 EUR", "NetAssets 0 600 EUR", "CompanyName 0 Voorbeeld BV ", "LegalForm 0 BV ",
             "IsAudited 0 True ", "Director 0 tuple", "DirectorName 1 Jansen ", "InterestRate 0 5.00 pure"],
            visitor.Visits);
        // DirectorName reports the duration context that it was added with, not a context of the
        // tuple.
        Assert.Equal(document.Contexts[1], visitor.Contexts["DirectorName"]);
    }

    private sealed class ValueProvider : IValueProvider
    {
        public void GenerateContexts(InstanceDocument document)
        {
            document.Contexts.Add(document.CreateInstantContext("s", "1", Fixture.YearEnd));
            document.Contexts.Add(document.CreateDurationContext("s", "1", Fixture.YearStart, Fixture.YearEnd));
        }

        public void GenerateUnits(InstanceDocument document) => document.Units.Add(document.CreateSingleUnit(Fixture.Iso4217, "EUR"));

        public IEnumerable GetTupleValues(IElement element, object context) => new[] { "Jansen", "De Vries" };

        public bool TryGetValue(IElement el, Context ctx, Unit unit, object context, out object value)
        {
            // Matches on name and context type. Any other combination gives null, so TryGetValue
            // returns false and the element gets no fact.
            value = (el.Name, ctx) switch
            {
                ("Assets", InstantContext) => 1000m,
                ("CompanyName", PeriodContext) => "Voorbeeld BV",
                ("DirectorName", PeriodContext) => context,
                _ => null,
            };
            return value != null;
        }
    }

    private sealed class ValuesVisitor : IValuesVisitor
    {
        public List<string> Visits { get; } = [];

        public Dictionary<string, Context> Contexts { get; } = [];

        public void VisitTupleElement(IElement element, InstanceDocumentVisitorContext context) =>
            Visits.Add($"{element.Name} {context.Nesting} tuple");

        public void VisitValueElement(IElement element, object value, InstanceDocumentVisitorContext context)
        {
            Visits.Add($"{element.Name} {context.Nesting} {context.ReportValue} {(context.Unit as SingleUnit)?.Measure}");
            // Only the last context seen per element name is kept.
            Contexts[element.Name] = context.Context;
        }
    }
}
