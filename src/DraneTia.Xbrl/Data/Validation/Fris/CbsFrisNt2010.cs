using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Data.Xml;
using DraneTia.Xbrl.Properties;

namespace DraneTia.Xbrl.Data.Validation.Fris;

/// <summary>
/// Next valid schemas are added:
/// http://www.nltaxonomie.nl/2010/report/cbs/rpt-cbs-investeringsstatistiek-2009.xsd
/// http://www.nltaxonomie.nl/2010/report/cbs/rpt-cbs-korte-termijn-statistiek-bouw-2010.xsd
/// http://www.nltaxonomie.nl/2010/report/cbs/rpt-cbs-korte-termijn-statistiek-handel-2010.xsd
/// http://www.nltaxonomie.nl/2010/report/cbs/rpt-cbs-korte-termijn-statistiek-industrie-2010.xsd
/// http://www.nltaxonomie.nl/2010/report/cbs/rpt-cbs-korte-termijn-statistiek-overige-2010.xsd
/// http://www.nltaxonomie.nl/2010/report/cbs/rpt-cbs-productiestatistiek-bouw-2009.xsd
/// http://www.nltaxonomie.nl/2010/report/cbs/rpt-cbs-productiestatistiek-handel-2009.xsd
/// http://www.nltaxonomie.nl/2010/report/cbs/rpt-cbs-productiestatistiek-industrie-2009.xsd
/// http://www.nltaxonomie.nl/2010/report/cbs/rpt-cbs-productiestatistiek-overig-2009.xsd
/// http://www.nltaxonomie.nl/2010/report/cbs/rpt-cbs-productiestatistiek-zorg-2009.xsd
/// </summary>
internal class CbsFrisNt2010 : IFrisValidator
{
    /// <summary>
    /// Determines whether this is applicable to the specified <see cref="DraneTia.Xbrl.Data.Instances.InstanceDocument"/>.
    /// </summary>
    /// <param name="document"> The <see cref="DraneTia.Xbrl.Data.Instances.InstanceDocument"/>.</param>
    /// <returns>
    /// True if applicable.
    ///   <c>true</c> if this is applicable; otherwise, <c>false</c>.
    /// </returns>
    public bool AppliesTo(InstanceDocument document)
    {
        // Only these ten CBS report schemas make this validator apply; keep the list in step with
        // the class summary.
        List<Uri> validSchemas = [
            new Uri("http://www.nltaxonomie.nl/2010/report/cbs/rpt-cbs-investeringsstatistiek-2009.xsd"),
            new Uri("http://www.nltaxonomie.nl/2010/report/cbs/rpt-cbs-korte-termijn-statistiek-bouw-2010.xsd"),
            new Uri("http://www.nltaxonomie.nl/2010/report/cbs/rpt-cbs-korte-termijn-statistiek-handel-2010.xsd"),
            new Uri("http://www.nltaxonomie.nl/2010/report/cbs/rpt-cbs-korte-termijn-statistiek-industrie-2010.xsd"),
            new Uri("http://www.nltaxonomie.nl/2010/report/cbs/rpt-cbs-korte-termijn-statistiek-overige-2010.xsd"),
            new Uri("http://www.nltaxonomie.nl/2010/report/cbs/rpt-cbs-productiestatistiek-bouw-2009.xsd"),
            new Uri("http://www.nltaxonomie.nl/2010/report/cbs/rpt-cbs-productiestatistiek-handel-2009.xsd"),
            new Uri("http://www.nltaxonomie.nl/2010/report/cbs/rpt-cbs-productiestatistiek-industrie-2009.xsd"),
            new Uri("http://www.nltaxonomie.nl/2010/report/cbs/rpt-cbs-productiestatistiek-overig-2009.xsd"),
            new Uri("http://www.nltaxonomie.nl/2010/report/cbs/rpt-cbs-productiestatistiek-zorg-2009.xsd")
        ];

        // One matching schemaRef is enough. Comparing as Uri rather than as raw strings lets a
        // difference in scheme or host casing still match.
        return document.SchemaRef.Any(schemaRef => validSchemas.Contains(new(schemaRef)));
    }

    /// <summary>
    /// Validates the specified <see cref="DraneTia.Xbrl.Data.Instances.InstanceDocument"/>.
    /// </summary>
    /// <param name="document"> The <see cref="DraneTia.Xbrl.Data.Instances.InstanceDocument"/>.</param>
    /// <returns>
    /// The errors.
    /// </returns>
    public IList<string> Validate(InstanceDocument document)
    {
        // Every check appends to this list and none stops the others, so an empty list means the
        // document passed.
        List<string> result = [];

        // The CBS-specific checks run first, then the shared FRIS checks; each adds its own
        // messages.
        ValidateContexts(document, result);
        ValidateUnit(document, result);
        ValidateValues(document, result);

        FrisPwd2004.CheckForDoubleElementsWithSameContextAndUnit(document, result);
        FrisPwd2004.CheckForDoubleTuples(document, result);
        FrisPwd2004.ElementsPartOfATupleMustNotAppearAtTheTopLevel(document, result);
        FrisPwd2004.EveryNonNilTupleMustContainAnElement(document, result);
        FrisPwd2004.TopLevelTuplesMustNotBeNil(document, result);

        return result;
    }

    // Every document must contain a exactly 1 iso4217 unit
    private static void ValidateUnit(InstanceDocument document, List<string> result)
    {
        // maar een iso4217 unit
        if (document.Units.Count(unit => unit is SingleUnit d && d.XmlNamespace == Namespaces.Iso4217.NamespaceName) != 1)
            result.Add(Resources.FrisCBSValidateUnitsError);

        // In alle iso4217 eenheden moet de maat EUR, USD of GBP bevatten.
        foreach (SingleUnit unit in document.Units.OfType<SingleUnit>())
            if (unit.XmlNamespace == Namespaces.Iso4217.NamespaceName)
                if (unit.Measure != "EUR" && unit.Measure != "USD" && unit.Measure != "GBP")
                    result.Add(Resources.FrisCBSValidateUnitsMeasureError);
    }

    private static void ValidateValues(InstanceDocument document, List<string> result)
    {
    }

    private static void ValidateContexts(InstanceDocument document, List<string> result)
    {
        // Elke xbrl file moet minstens 1 period context hebben
        Int32 periodContextsCount = document.Contexts.Count(context => context is PeriodContext);
        // Only PeriodContext instances count here, so a document with only other context types
        // still fails.
        if (periodContextsCount == 0)
            result.Add(Resources.FrisCBSValidateContextCountError);

        // Voeg een identifier toe aan de entity context met 
        // identifier scheme "http://www.cbs.nl/KvK-nr" 
        // identifier waarde met het KvK nr van Stichting / Vereniging "8 numeriek zonder spaties".
        ValidateTheContextIdentifier(document, result);

        // Contexts[0] needs this guard on an empty list. Only the first context gets the 8-digit
        // check. A later context with a different value is reported by the distinct-value check
        // instead.
        if (document.Contexts.Count > 0)
            ValidateTheCbsIdentifier(document.Contexts[0].IdentifierValue, result);
    }

    /// <summary>
    /// For example, "12345678" passes, while "1234567" and "1234 567" fail. char.IsDigit also
    /// accepts Unicode decimal digits outside 0-9.
    /// </summary>
    private static void ValidateTheCbsIdentifier(string stringValue, List<string> result)
    {
        // --cbs "8 numeriek zonder spaties
        if (stringValue.Length != 8 || !stringValue.All(char.IsDigit))
            result.Add(Resources.FrisCBSValidateIdentifierError);
    }


    static void ValidateTheContextIdentifier(InstanceDocument document, List<string> result)
    {
        // One context with any other scheme is enough for a single error. No contexts means no
        // error.
        if (document.Contexts.Any(c => c.IdentifierScheme != "http://www.cbs.nl/KvK-nr"))
            result.Add(Resources.FrisCBSValidateIdentifierSchemeError);

        // Distinct compares the raw strings exactly, so "01234567" and "1234567" count as two
        // different identifiers.
        IEnumerable<String> uniqueKvkIds = document.Contexts.Select(c => c.IdentifierValue).Distinct();
        if (uniqueKvkIds.Count() > 1)
            result.Add(Resources.FrisCBSValidateIdentifierValueError);
    }
}
