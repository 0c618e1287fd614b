/*
 * Builds instance documents that break one kind of rule at a time and checks the Dutch messages
 * that ValidatePartial returns for each ValidationOptions kind: schema, XBRL, per-taxonomy FRIS
 * rules, calculations, the validation linkbase and the formula linkbase. Most tests first show
 * that a document from Fixture passes the kind under test, then add or change facts and compare
 * the exact message list. Segmented, CreateBalance and WriteRule produce the variants: a context
 * with a segment, a balance whose total can be chosen, and a linkbase file holding one rule. Tests
 * that add linkbases change _taxonomy, which is loaded anew for each test.
 */
using System.Xml.Linq;
using DraneTia.Xbrl.Data;
using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Data.Validation;
using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Xbrl.HtmlGeneration;

namespace DraneTia.Xbrl.Tests;

public class ValidationTests
{
    /// <summary>
    /// Identifier schemes that the FRIS rules of the different taxonomies demand, as their messages
    /// show; Belastingdienst has no http prefix.
    /// </summary>
    private const string Kvk = "http://www.kvk.nl/kvk-id";
    private const string Belastingdienst = "www.belastingdienst.nl/omzetbelastingnummer";
    private const string Cbs = "http://www.cbs.nl/KvK-nr";

    private readonly Taxonomy _taxonomy = Fixture.LoadTaxonomy();

    [Fact]
    public void SchemaValidationReportsContentThatItsTypeDoesNotAllow()
    {
        var document = Fixture.CreateInstance(_taxonomy);
        Assert.Empty(document.ValidatePartial(ValidationOptions.Schema));

        // "veel" is not a number, so the element's type refuses it; the one error names the
        // element and quotes the value.
        document.AddValue(Fixture.Namespace, "SharesIssued", document.Contexts[0], document.Units[0], "veel");

        var error = Assert.Single(document.ValidatePartial(ValidationOptions.Schema));
        Assert.Contains("SharesIssued", error);
        Assert.Contains("'veel'", error);
    }

    [Fact]
    public void XbrlRulesReportWhatBreaksThem()
    {
        Assert.Empty(Fixture.CreateInstance(_taxonomy).ValidatePartial(ValidationOptions.Xbrl));

        // Each fact below breaks one XBRL rule, and each rule gets its own message in the list.
        var document = _taxonomy.GenerateInstanceDocument();
        var instant = document.CreateInstantContext(Kvk, "12345678", Fixture.YearEnd);
        var year = document.CreateDurationContext(Kvk, "12345678", Fixture.YearStart, Fixture.YearEnd);
        var backwards = document.CreatePeriodContext(Kvk, "12345678", Fixture.YearEnd, Fixture.YearStart);
        var euro = document.CreateSingleUnit(Fixture.Iso4217, "EUR");
        // A divide unit whose numerator and denominator both hold EUR, so the measures cancel.
        var cancelling = document.CreateDivideMeasureUnit();
        cancelling.UnitNumerator = new List<string> { "iso4217:EUR" }.AsReadOnly();
        cancelling.UnitDenominator = new List<string> { "iso4217:EUR" }.AsReadOnly();
        // NetAssets is given no unit.
        document.AddValue(Fixture.Namespace, "NetAssets", instant, 600m);
        // InterestRate gets three facts, yet the precision message below must appear exactly once.
        document.AddValue(Fixture.Namespace, "InterestRate", year, 0.05m);
        // A nil fact with a null value, in a zero-length duration whose start equals its end.
        document.AddValue(Fixture.Namespace, "InterestRate", document.CreateDurationContext(Kvk, "12345678", Fixture.YearStart, Fixture.YearStart), null).IsNill = true;
        // Assets needs an instant context and is given the year duration.
        document.AddUnitValue(Fixture.Namespace, "Assets", year, euro, 1000m);
        // backwards runs from the year end to the year start, which gives the start-after-end
        // message.
        document.AddStringValue(Fixture.Namespace, "CompanyName", backwards, "Voorbeeld BV");
        // IsAudited needs a duration or forever context and is given an instant.
        document.AddBooleanValue(Fixture.Namespace, "IsAudited", instant, true);
        document.AddUnitValue(Fixture.Namespace, "Liabilities", instant, euro, 400m);
        // Liabilities and Debts are essence-aliases with different values, 400 and 300.
        document.AddUnitValue(Fixture.Namespace, "Debts", instant, euro, 300m);
        document.AddUnitValue(Fixture.Namespace, "InterestRate", backwards, cancelling, 1m);
        // XYZ is no ISO 4217 currency code.
        document.AddUnitValue(Fixture.Namespace, "Assets", instant, document.CreateSingleUnit(Fixture.Iso4217, "XYZ"), 1m);

        var errors = document.ValidatePartial(ValidationOptions.Xbrl);

        Assert.Contains("Bedrag 'NetAssets' heeft geen eenheid.", errors);
        Assert.Single(errors, "Element 'InterestRate' moet precision of decimals hebben.");
        Assert.Contains($"Element '{{{Fixture.Namespace}}}Assets' vereist een context met een tijdstip.", errors);
        Assert.Contains($"Element '{{{Fixture.Namespace}}}IsAudited' vereist een context met een periode of eeuwig.", errors);
        Assert.Contains($"De begindatum {Fixture.YearEnd} ligt na de einddatum {Fixture.YearStart}.", errors);
        Assert.Contains("De waarden van essence-alias 'Liabilities' en 'Debts' zijn niet gelijk.", errors);
        Assert.Contains("Een maat van een deling komt zowel in de teller als in de noemer voor.", errors);
        Assert.Contains("De valuta 'XYZ' is geen geldige ISO 4217 code.", errors);
        // LegalForm is never added, and the message names it by its href.
        Assert.Contains($"Het verplichte element '{Fixture.TaxonomyUrl}#fx_LegalForm' ontbreekt.", errors);
    }

    [Fact]
    public void XbrlRulesReportAFootnoteLocatorPointingAtAContext()
    {
        var document = Fixture.CreateInstance(_taxonomy);
        var footnote = document.CreateFootnote();
        footnote.Content = "Toelichting";
        footnote.Language = "nl";
        // The footnote is attached to the first fact; after the save and reload, the footnote's
        // locator points at that fact and passes.
        document.Values[0].AddFootnote(footnote);
        var path = Fixture.TempFile("xbrl");
        document.Save(path);
        Assert.Empty(new InstanceDocumentFactory().Load(path).ValidatePartial(ValidationOptions.Xbrl));

        var xml = XDocument.Load(path);
        // The single footnote locator is pointed at a context instead of a fact, which gives
        // exactly one error.
        xml.Descendants(XName.Get("loc", "http://www.xbrl.org/2003/linkbase")).Single()
            .SetAttributeValue(XName.Get("href", "http://www.w3.org/1999/xlink"), "#" + document.Contexts[0].Id);
        xml.Save(path);

        Assert.Equal(
            [$"Een footnote locator verwijst naar context '{document.Contexts[0].Id}'."],
            new InstanceDocumentFactory().Load(path).ValidatePartial(ValidationOptions.Xbrl));
    }

    [Fact]
    public void KvkFrisRulesApplyToKvkTaxonomiesOnly()
    {
        // The fixture taxonomy is not a KvK one, so FRIS reports nothing even for scheme "x" and
        // identifier "9".
        Assert.Empty(Fixture.CreateInstance(_taxonomy, "x", "9").ValidatePartial(ValidationOptions.Fris));

        // Loading this KvK report schema makes the KvK FRIS rules apply.
        var taxonomy = Fixture.LoadTaxonomy("http://www.nltaxonomie.nl/2009/report/kvk/rpt-kvk-balansd-2008.xsd");
        const string kvk = "http://www.nltaxonomie.nl/2009/report/kvk/rpt-kvk-balansd-2008";
        var document = Fixture.CreateInstance(taxonomy);
        document.AddNamespace("cust", "http://xbrl.example.com/2024/customer");
        // Each context needs a scenario, so every one gets a cust:Report scenario.
        foreach (var context in document.Contexts)
        {
            context.AddScenarioXml("<cust:Report>Jaarrekening</cust:Report>");
        }

        // The financial year's start date, end date and adoption date are each required; the last
        // two are in the kvk namespace.
        document.AddDateTimeValue(Fixture.Namespace, "StartDateForFinancialPeriod", document.Contexts[1], Fixture.YearStart);
        document.AddDateTimeValue(kvk, "EndDateForFinancialPeriod", document.Contexts[1], Fixture.YearEnd);
        document.AddDateTimeValue(kvk, "DateOfAdoptionForIssueOfFinancialStatements", document.Contexts[1], new DateTime(2025, 3, 1));
        Assert.Empty(document.ValidatePartial(ValidationOptions.Fris));
        // A nil top-level fact gives exactly this one message.
        document.AddValue(Fixture.Namespace, "InterestRate", document.Contexts[1], null).IsNill = true;
        Assert.Equal(["Een tuple op het hoogste niveau mag niet nil zijn."], document.ValidatePartial(ValidationOptions.Fris));

        // Validate runs every kind. A wrong scheme, a seven-digit identifier, no scenarios and no
        // dates give the FRIS messages in this order.
        var errors = Fixture.CreateInstance(taxonomy, "http://www.kvk.nl/other", "9912345").Validate();

        Assert.Equal(
            ["Het identifier scheme van elke context moet 'http://www.kvk.nl/kvk-id' zijn.",
             "De identifier van de context moet een geldig KvK-nummer van 8 cijfers zijn.",
             "Elke context moet een scenario bevatten.",
             "De begindatum van het boekjaar ontbreekt.",
             "De einddatum van het boekjaar ontbreekt.",
             "De datum van vaststelling van de jaarrekening ontbreekt."],
            errors);
        // ValidateNoFris on the same document finds nothing, so all messages above come from FRIS.
        Assert.Empty(Fixture.CreateInstance(taxonomy, "http://www.kvk.nl/other", "9912345").ValidateNoFris());
    }

    [Fact]
    public void OmzetbelastingFrisRulesCheckOneMonthlyContextInEurosWithInfiniteDecimals()
    {
        var taxonomy = Fixture.LoadTaxonomy("http://www.nltaxonomie.nl/2009/report/bd/rpt-bd-omzetbelasting-2009.xsd");
        var document = taxonomy.GenerateInstanceDocument();
        // A single period from the first of a month to the last day of a month, with the
        // belastingdienst scheme and a EUR amount, passes.
        var quarter = document.CreatePeriodContext(Belastingdienst, "123456789B01", Fixture.YearStart, new DateTime(2024, 3, 31));
        document.AddUnitValue(Fixture.Namespace, "DirectorRemuneration", quarter, document.CreateSingleUnit(Fixture.Iso4217, "EUR"), 100m);
        Assert.Empty(document.ValidatePartial(ValidationOptions.Fris));

        document = Fixture.CreateInstance(taxonomy);
        // January 15 to February 14 starts and ends mid-month and adds a context to those of the
        // fixture.
        var midMonth = document.CreatePeriodContext(Kvk, "12345678", new DateTime(2024, 1, 15), new DateTime(2024, 2, 14));
        // USD and the 2 passed with the value break the euro rule and the INF decimals rule.
        document.AddValue(Fixture.Namespace, "InterestRate", midMonth, document.CreateSingleUnit(Fixture.Iso4217, "USD"), 2, 1.5m);

        Assert.Equal(
            ["Het document mag maar een context bevatten.",
             "De begindatum van een periode moet op de eerste dag van een maand vallen.",
             "De einddatum van een periode moet op de laatste dag van een maand vallen.",
             "Het identifier scheme van elke context moet 'www.belastingdienst.nl/omzetbelastingnummer' zijn.",
             "Bedragen moeten in euro's worden opgegeven.",
             "Bedragen moeten met decimals 'INF' worden opgegeven."],
            document.ValidatePartial(ValidationOptions.Fris));
    }

    [Fact]
    public void IntraCommunautaireLeveringenFrisRulesCheckOneContextOfTheBelastingdienst()
    {
        var taxonomy = Fixture.LoadTaxonomy("http://www.nltaxonomie.nl/2009/report/bd/rpt-bd-intra-communautaire-leveringen-2009.xsd");
        var document = taxonomy.GenerateInstanceDocument();
        var quarter = document.CreatePeriodContext(Belastingdienst, "123456789B01", Fixture.YearStart, new DateTime(2024, 3, 31));
        document.AddStringValue(Fixture.Namespace, "CompanyName", quarter, "Voorbeeld BV");
        Assert.Empty(document.ValidatePartial(ValidationOptions.Fris));

        // The fixture document has more than one context, and none of them uses the
        // belastingdienst scheme.
        Assert.Equal(
            ["Het document mag maar een context bevatten.",
             "Het identifier scheme van elke context moet 'www.belastingdienst.nl/omzetbelastingnummer' zijn."],
            Fixture.CreateInstance(taxonomy).ValidatePartial(ValidationOptions.Fris));
    }

    [Fact]
    public void CbsFrisRulesCheckIdentifiersUnitsAndDuplicates()
    {
        var taxonomy = Fixture.LoadTaxonomy("http://www.nltaxonomie.nl/2010/report/cbs/rpt-cbs-investeringsstatistiek-2009.xsd");
        // With the Cbs scheme and the fixture's default identifier, the document passes.
        Assert.Empty(Fixture.CreateInstance(taxonomy, Cbs).ValidatePartial(ValidationOptions.Fris));

        // 1234567 has only seven digits.
        var document = Fixture.CreateInstance(taxonomy, Cbs, "1234567");
        // A second context with another scheme and another identifier.
        var other = document.CreateInstantContext("http://www.cbs.nl/other", "7654321", Fixture.YearStart);
        // JPY adds a second iso4217 unit, and one outside EUR, USD and GBP.
        document.AddUnitValue(Fixture.Namespace, "Assets", other, document.CreateSingleUnit(Fixture.Iso4217, "JPY"), 1m);
        // A Director holding Jansen and an empty Director yield the duplicate-tuple and
        // empty-tuple messages.
        var director = document.CreateTuple(Fixture.Namespace, "Director");
        director.AddStringValue(Fixture.Namespace, "DirectorName", document.Contexts[1], "Jansen");
        document.AddTupleValue(director);
        document.AddTupleValue(document.CreateTuple(Fixture.Namespace, "Director"));

        Assert.Equal(
            ["Het identifier scheme van elke context moet 'http://www.cbs.nl/KvK-nr' zijn.",
             "Alle contexten moeten dezelfde identifier hebben.",
             "De identifier van de context moet het KvK-nummer van 8 cijfers zonder spaties zijn.",
             "Het document moet precies een iso4217 eenheid bevatten.",
             "De maat van een iso4217 eenheid moet EUR, USD of GBP zijn.",
             "Het document mag geen gelijke tuples bevatten.",
             "Een tuple moet minstens een element bevatten."],
            document.ValidatePartial(ValidationOptions.Fris));
    }

    [Fact]
    public void CalculationValidationReportsATotalThatIsNotTheWeightedSum()
    {
        var document = Fixture.CreateInstance(_taxonomy);
        Assert.Empty(document.ValidatePartial(ValidationOptions.Calculations));
        // 9960 at two digits rounds up to 10000, the sum of its one part.
        document = _taxonomy.GenerateInstanceDocument();
        var instant = document.CreateInstantContext(Kvk, "12345678", Fixture.YearEnd);
        document.AddUnitWithDecimalsValue(Fixture.Namespace, "NetAssets", instant, document.CreateSingleUnit(Fixture.Iso4217, "EUR"), "-2", 9960m);
        document.AddUnitWithDecimalsValue(Fixture.Namespace, "Assets", instant, document.Units[0], "-3", 10000m);
        Assert.Empty(document.ValidatePartial(ValidationOptions.Calculations));

        // 700 differs from 1000 − 400 = 600, so the total is wrong.
        document = CreateBalance(netAssets: 700m);
        // A fact in a context that differs only in its segment is no part of the plain context's sum.
        document.AddUnitValue(Fixture.Namespace, "Liabilities", Segmented(document, document.CreateInstantContext(Kvk, "12345678", Fixture.YearEnd)), document.Units[0], 300m);

        // Only one message results, because the segmented Liabilities is left out of the plain
        // context's sum.
        Assert.Equal(
            ["De berekening klopt niet: het totaal is niet gelijk aan de gewogen som van zijn onderdelen."],
            document.ValidatePartial(ValidationOptions.Calculations));
    }

    [Fact]
    public void ValidationLinkbaseReportsTheBrokenRulesWithTheirContextsAndElements()
    {
        // Adds the rules file to this test's taxonomy; it stays there until
        // ClearValidationLinkbases.
        _taxonomy.AddValidationLinkbase(Path.Combine(Fixture.TestData, "validation", "validation-rules.xml"));
        // With 400 the rules hold for both years, and with 4000 one rule fails.
        Assert.Empty(Fixture.CreateTwoYearInstance(_taxonomy, 400m).ValidatePartial(ValidationOptions.ValidationLinkbase));
        // Segmented contexts share the periods of the plain ones: each period may match several groups.
        var segmented = Fixture.CreateTwoYearInstance(_taxonomy, 400m);
        // An Assets fact in a segmented instant one day before the year start.
        segmented.AddUnitValue(Fixture.Namespace, "Assets", Segmented(segmented, segmented.CreateInstantContext(Kvk, "12345678", Fixture.YearStart.AddDays(-1))), segmented.Units[0], 100m);
        var retail = Segmented(segmented, segmented.CreateDurationContext(Kvk, "12345678", Fixture.YearStart, Fixture.YearEnd));
        segmented.AddStringValue(Fixture.Namespace, "CompanyName", retail, "Retail BV");
        segmented.AddDateTimeValue(Fixture.Namespace, "StartDateForFinancialPeriod", retail, Fixture.YearStart);
        Assert.Empty(segmented.ValidatePartial(ValidationOptions.ValidationLinkbase));

        var document = Fixture.CreateTwoYearInstance(_taxonomy, 4000m);
        // Only the 2024 instant context fails. The message appends that context's description and
        // the element list, each on a tab-indented line, and the list ends with a comma and a
        // space.
        var current = document.Contexts.Single(c => c is InstantContext { Instant.Year: 2024 });
        Assert.Equal(
            [$"De activa moeten de schulden dekken.\n\tcontext = {current.WriteErrorDescription(document)}\n\tElementen: fx:Assets, fx:Liabilities, "],
            document.ValidatePartial(ValidationOptions.ValidationLinkbase));

        // With DisplayValidationLinkbaseName set, the rule's name replaces its message.
        _taxonomy.DisplayValidationLinkbaseName = true;
        Assert.Equal(["AssetsCoverLiabilities"], document.ValidatePartial(ValidationOptions.ValidationLinkbase));
        // date() of an absent fact is NaN, as the other functions give for no value: the rule is false.
        Assert.Contains("CompanyNameAndStartDate", Fixture.CreateInstance(_taxonomy).ValidatePartial(ValidationOptions.ValidationLinkbase));

        _taxonomy.ClearValidationLinkbases();
        // After the linkbases are cleared, the same failing document gives no messages.
        Assert.Empty(document.ValidatePartial(ValidationOptions.ValidationLinkbase));
    }

    [Fact]
    public void ValidationLinkbaseWithAnUnknownGroupingRoleOrFunctionIsAnError()
    {
        var document = Fixture.CreateTwoYearInstance(_taxonomy, 400m);

        // An unknown grouping role throws ArgumentException from ValidatePartial instead of
        // producing a message.
        _taxonomy.AddValidationLinkbase(WriteRule("http://www.sbr-xbrl.org/validation/contextgrouping/yearly", "true()"));
        Assert.Throws<ArgumentException>(() => document.ValidatePartial(ValidationOptions.ValidationLinkbase));

        _taxonomy.ClearValidationLinkbases();
        // An unknown function in the expression throws in the same way.
        _taxonomy.AddValidationLinkbase(WriteRule("http://www.sbr-xbrl.org/validation/contextgrouping/single", "sbr:average(1, 2) > 0"));
        Assert.Throws<ArgumentException>(() => document.ValidatePartial(ValidationOptions.ValidationLinkbase));
    }

    [Fact]
    public void FormulaLinkbaseReportsAFailingValueAssertion()
    {
        _taxonomy.AddFormulaLinkbase(Path.Combine(Fixture.TestData, "validation", "formula.xml"));
        var document = Fixture.CreateInstance(_taxonomy);
        Assert.Empty(document.ValidatePartial(ValidationOptions.FormulaLinkbase));

        document = CreateBalance(netAssets: 700m);

        // The unbalanced total makes the value assertion fail, and its message is returned as it
        // stands.
        Assert.Equal(["Oops"], document.ValidatePartial(ValidationOptions.FormulaLinkbase));
    }

    [Fact]
    public void ValidatePartialRunsOnlyTheKindsAskedFor()
    {
        var document = Fixture.CreateInstance(_taxonomy);
        // A non-numeric value gives a schema error.
        document.AddValue(Fixture.Namespace, "SharesIssued", document.Contexts[0], document.CreateSingleUnit("http://www.xbrl.org/2003/instance", "shares"), "veel");
        // Liabilities in a new instant at the year start, then NetAssets 5 in the last context,
        // give a calculation error.
        document.AddUnitValue(Fixture.Namespace, "Liabilities", document.CreateInstantContext(Kvk, "12345678", Fixture.YearStart), document.Units[0], 1m);
        document.AddUnitValue(Fixture.Namespace, "NetAssets", document.Contexts[^1], document.Units[0], 5m);

        var schema = document.ValidatePartial(ValidationOptions.Schema);
        var calculations = document.ValidatePartial(ValidationOptions.Calculations);

        // Validate returns the schema messages followed by the calculation ones, so the other
        // kinds add nothing for this document.
        Assert.Equal(schema.Concat(calculations), document.Validate());
    }

    /// <summary>
    /// Declares the cust prefix on the document and adds a Retail segment to the context, then
    /// returns the same context for inline use. One test calls it twice on the same document.
    /// </summary>
    private static Context Segmented(InstanceDocument document, Context context)
    {
        document.AddNamespace("cust", "http://xbrl.example.com/2024/customer");
        context.AddSegmentsXml("<cust:Segment>Retail</cust:Segment>");
        return context;
    }

    /// <summary>
    /// Assets 1000 and Liabilities 400 in one instant; a netAssets of 600 balances, and any other
    /// value breaks the calculation.
    /// </summary>
    private InstanceDocument CreateBalance(decimal netAssets)
    {
        var document = _taxonomy.GenerateInstanceDocument();
        var instant = document.CreateInstantContext(Kvk, "12345678", Fixture.YearEnd);
        var euro = document.CreateSingleUnit(Fixture.Iso4217, "EUR");
        document.AddUnitValue(Fixture.Namespace, "NetAssets", instant, euro, netAssets);
        document.AddUnitValue(Fixture.Namespace, "Assets", instant, euro, 1000m);
        document.AddUnitValue(Fixture.Namespace, "Liabilities", instant, euro, 400m);
        return document;
    }

    /// <summary>
    /// Writes a generic linkbase holding one sbr:rule resource to a temp file and returns the path.
    /// The rule carries the chosen grouping role and expression, and /xbrli:xbrl as its context
    /// nodes, with the xbrli prefix declared for that path.
    /// </summary>
    private static string WriteRule(string contextGroupingRole, string expression)
    {
        var sbr = XNamespace.Get("http://sbr-xbrl.org/2008/standard-validation-rules");
        var xlink = XNamespace.Get("http://www.w3.org/1999/xlink");
        var linkbase = new XElement(XName.Get("linkbase", "http://www.xbrl.org/2003/linkbase"),
            new XAttribute(XNamespace.Xmlns + "sbr", sbr),
            new XAttribute(XNamespace.Xmlns + "xbrli", "http://www.xbrl.org/2003/instance"),
            new XElement(XName.Get("link", "http://xbrl.org/2008/generic"),
                new XAttribute(xlink + "type", "extended"),
                new XAttribute(xlink + "role", "http://www.xbrl.org/2003/role/link"),
                new XElement(sbr + "rule", new XAttribute(xlink + "type", "resource"), new XAttribute(xlink + "label", "rule"),
                    new XAttribute("contextGroupingRole", contextGroupingRole), new XAttribute("contextNodes", "/xbrli:xbrl"), expression)));
        var path = Fixture.TempFile("xml");
        linkbase.Save(path);
        return path;
    }
}
