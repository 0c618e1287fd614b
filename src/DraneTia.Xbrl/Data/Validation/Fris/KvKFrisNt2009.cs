/*
 * Checks instance documents whose schemaRef points at one of a fixed set of entry-point schemas.
 * Validate runs the context checks, the unit check and the financial-period date checks in that
 * order, then the shared duplicate and tuple checks from FrisPwd2004. All checks append resource
 * message strings to one list, and none of them stops the others. The order matters, because the
 * last context check runs only while that list is still empty.
 */
using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using DraneTia.Xbrl.Data.Xml;

namespace DraneTia.Xbrl.Data.Validation.Fris
{
    class KvKFrisNt2009 : IFrisValidator, IInstanceValidator
    {
        public bool AppliesTo(InstanceDocument document)
        {
            // The list is rebuilt on every call; Uri equality compares parsed URIs rather than raw
            // strings.
            List<Uri> validSchemas = new List<Uri> {
                    new Uri("http://www.nltaxonomie.nl/2009/report/kvk/rpt-kvk-balansb-wve-kasstroomd-2008.xsd"),
                    new Uri("http://www.nltaxonomie.nl/2009/report/kvk/rpt-kvk-balansb-wve-kasstroomi-2008.xsd"),
                    new Uri("http://www.nltaxonomie.nl/2009/report/kvk/rpt-kvk-balansb-wvf-kasstroomd-2008.xsd"),
                    new Uri("http://www.nltaxonomie.nl/2009/report/kvk/rpt-kvk-balansb-wvf-kasstroomi-2008.xsd"),
                    new Uri("http://www.nltaxonomie.nl/2009/report/kvk/rpt-kvk-balansd-2008.xsd"),
                    new Uri("http://www.nltaxonomie.nl/2009/report/kvk/rpt-kvk-balansd-wve-kasstroomd-2008.xsd"),
                    new Uri("http://www.nltaxonomie.nl/2009/report/kvk/rpt-kvk-balansd-wve-kasstroomi-2008.xsd"),
                    new Uri("http://www.nltaxonomie.nl/2009/report/kvk/rpt-kvk-balansd-wvf-kasstroomd-2008.xsd"),
                    new Uri("http://www.nltaxonomie.nl/2009/report/kvk/rpt-kvk-balansd-wvf-kasstroomi-2008.xsd"),
                    new Uri("http://www.nltaxonomie.nl/2009/report/kvk/rpt-kvk-ifrs-2008.xsd"),
                    new Uri("http://www.nltaxonomie.nl/2009/report/fjr/rpt-fjr-jr-klein-2008.xsd"),
                    new Uri("http://www.nltaxonomie.nl/2009/report/fjr/rpt-fjr-ps-klein-2008.xsd"),
                    new Uri("http://www.nltaxonomie.nl/2009/report/fjr/rpt-fjr-cns-ps-klein-2008.xsd"),
                    new Uri("http://www.nltaxonomie.nl/2009/report/fjr/rpt-fjr-cns-ps-klein-2008.xsd")
                };

            // One matching schemaRef is enough; a relative or malformed schemaRef string makes the
            // Uri constructor throw UriFormatException.
            return document.SchemaRef.Any(schemaRef => validSchemas.Contains(new Uri(schemaRef)));
        }

        public IList<string> Validate(InstanceDocument document)
        {
            List<string> result = new List<string>();
            // ValidateContexts must run first, since its scenario comparison is skipped once
            // result holds any message.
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

        private static void ValidateUnit(InstanceDocument document, List<string> result)
        {
            // Exactly one single unit in the ISO 4217 namespace is required; none, or two such as
            // EUR and USD, both give the error, while other unit kinds are not counted.
            if (document.Units.Count(unit => unit is SingleUnit singleUnit && singleUnit.XmlNamespace == Namespaces.Iso4217.NamespaceName) != 1)
            {
                result.Add(Resources.FrisKvkUnitMeasurePrefixError);
            }
        }


        private static void ValidateValues(InstanceDocument document, List<string> result)
        {
            var values = document.AllValues;
            var periods = document.Contexts.Where(context => context is PeriodContext).Select(context => (PeriodContext)context).ToList();
            // MinValue stands for a missing start date, so the end-after-start test cannot fail on
            // that account unless the end also equals MinValue.
            var startDateForFinancialPeriod = DateTime.MinValue;
            // Only the first fact with this element name is considered; if that fact is not an
            // InstanceValueItem, the as-cast gives null and the date is reported missing.
            var val = values.FirstOrDefault(val => val.Element.Name == "StartDateForFinancialPeriod") as InstanceValueItem;
            if (val == null)
            {
                result.Add(Resources.FrisKvkStartDatePeriodError);
            }
            else
            {
                // The cast requires the parsed value to be a boxed DateTime, and otherwise throws.
                startDateForFinancialPeriod = (DateTime)val.Value;
                // Some duration context must start on exactly this date; the time part takes part
                // in the comparison.
                if (periods.Where(period => period.StartDate == startDateForFinancialPeriod).ToList().Count == 0)
                {
                     result.Add(Resources.FrisKvkStartEndDatePeriodError);
                }
            }

            // MaxValue marks a missing end date, which the today and adoption checks below then
            // skip.
            var endDateForFinancialPeriod = DateTime.MaxValue;
            val = values.FirstOrDefault(val => val.Element.Name == "EndDateForFinancialPeriod") as InstanceValueItem;
            if (val == null)
            {
                result.Add(Resources.FrisKvkEndDatePeriodError);
            }
            else
            {
                endDateForFinancialPeriod = (DateTime)val.Value;

                if (periods.Where(period => period.EndDate == endDateForFinancialPeriod).ToList().Count == 0)
                {
                    result.Add(Resources.FrisKvkEndDateMustMatchPeriodError);
                }
            }

            // Start 2008-01-01 with end 2008-12-31 passes, while equal dates or a reversed pair
            // add the error.
            if (endDateForFinancialPeriod <= startDateForFinancialPeriod)
            {
                result.Add(Resources.FrisKvkEndAfterStartDatePeriodError);
            }

            // The end date is compared with the local machine's current date, so a future end date
            // is reported.
            if (endDateForFinancialPeriod != DateTime.MaxValue && endDateForFinancialPeriod > DateTime.Today)
            {
                result.Add(Resources.FrisKvkEndDateBeforeTodayPeriodError);
            }

            // MaxValue marks a missing adoption date, so the today check skips it, and the
            // after-end check compares MaxValue <= end, which is false.
            var dateOfAdoptionForIssueOfFinancialStatements = DateTime.MaxValue;
            val = values.FirstOrDefault(val => val.Element.Name == "DateOfAdoptionForIssueOfFinancialStatements") as InstanceValueItem;
            if (val == null)
            {
                result.Add(Resources.FrisKvkDateOfAdoptionForIssueOfFinancialStatementsMustBePresent);
            }
            else
            {
                dateOfAdoptionForIssueOfFinancialStatements = (DateTime)val.Value;
            }

            if (dateOfAdoptionForIssueOfFinancialStatements != DateTime.MaxValue && dateOfAdoptionForIssueOfFinancialStatements > DateTime.Today)
            {
                result.Add(Resources.FrisKvkDateOfAdoptionForIssueOfFinancialStatementsBeforeToday);
            }


            // Adoption must fall strictly after the period end; adoption 2008-12-31 with end
            // 2008-12-31 adds the error.
            if (endDateForFinancialPeriod != DateTime.MaxValue && dateOfAdoptionForIssueOfFinancialStatements <= endDateForFinancialPeriod)
            {
                result.Add(Resources.FrisKvkDateOfAdoptionForIssueOfFinancialStatementsAfterEndDataFinancial);
            }
        }

        private static void ValidateContexts(InstanceDocument document, List<string> result)
        {
            // At least one instant context and at least one duration context are required.
            if (document.Contexts.Count(context => context is InstantContext) == 0)
            {
                result.Add(Resources.FrisKvMustHaveContextWithInstantError);
            }

            if (document.Contexts.Count(context => context is PeriodContext) == 0)
            {
                result.Add(Resources.FrisKvMustHaveContextWithPeriodError);
            }

            ValidateTheContextIdentifier(document, result);

            // Only the first context's identifier is checked here; unequal identifiers across
            // contexts are already reported by ValidateTheContextIdentifier.
            if (document.Contexts.Count > 0)
            {
                ValidateTheKvKIdentifier(document.Contexts[0].IdentifierValue, result);
            }

            // Every context needs at least one scenario.
            if (document.Contexts.Any(context => context.Scenarios.Count == 0))
            {
                result.Add(Resources.FrisKvContextRequiresScenarioError);
            }

            // Any earlier message blocks this step, including one from another method run before
            // ValidateContexts; that includes a context without scenarios, whose Scenarios[0] the
            // next step reads.
            if (result.Count == 0)
            {
                ValidateContextWithEndDateUseSameScenario(document, result);
            }

        }

        private static void ValidateTheKvKIdentifier(string stringValue, List<string> result)
        {
            // Spaces are dropped only for the length test, and the two-digit prefix is then read
            // from the unmodified string. For example, "41234567" has prefix 41 and passes, while
            // "42345678" fails on its prefix.
            var valid = stringValue.Replace(" ", string.Empty).Length == 8;

            int kvkCode = 0;
            if (valid)
            {
                valid = int.TryParse(stringValue.Substring(0, 2), out kvkCode);
            }

            if (valid)
            {
                valid = kvkCode <= 41;
            }

            if (!valid)
            {
                result.Add(Resources.FrisKvValidIdentifierError);
            }

        }

        private static void ValidateTheContextIdentifier(InstanceDocument document, List<string> result)
        {
            // One message is added however many contexts use another scheme.
            if (document.Contexts.Any(c => c.IdentifierScheme != "http://www.kvk.nl/kvk-id"))
            {
                result.Add(Resources.FrisKvValidSchemeError);
            }

            if (document.Contexts.Select(c => c.IdentifierValue).Distinct().Count() > 1)
            {
                result.Add(Resources.FrisKvEqualIdentifiersError);
            }
        }

        private static void ValidateContextWithEndDateUseSameScenario(InstanceDocument document, List<string> result)
        {
            // The query pairs each instant date and each duration end date with the value of that
            // context's first scenario. Union drops identical pairs, so contexts sharing both date
            // and scenario count once. Grouping by date then leaves the dates that carry more than
            // one distinct scenario value. An instant on 2008-12-31 with scenario A plus a period
            // ending 2008-12-31 with scenario A collapse to one pair, while scenario B on the
            // period would form a group of two.
            var validationResults = (from ctx in document.Contexts
                                     select new { context = ctx, instant = ctx as InstantContext })
                  .Where(a => a.instant != null)
                  .Select(a => new { Date = a.instant.Instant, Scenario = a.instant.Scenarios[0].Value })
                .Union((from ctx in document.Contexts
                        select new { context = ctx, period = ctx as PeriodContext })
                        .Where(a => a.period != null)
                        .Select(a => new { Date = a.period.EndDate, Scenario = a.period.Scenarios[0].Value })
                )
                .GroupBy(value => value.Date)
                .Where(grp => grp.Count() > 1)
                .ToList();
            // One message is added however many dates clash.
            if (validationResults.Count > 0)
            {
                result.Add(Resources.FrisKvContextEqualEndDateError);
            }
        }
    }
}
