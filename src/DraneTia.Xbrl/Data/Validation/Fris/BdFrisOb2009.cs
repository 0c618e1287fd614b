/*
 * Handles documents whose schema reference contains the 2009 turnover tax report schema. It runs
 * its own context checks and then the shared unit and decimal checks, all adding to one list. The
 * context checks require a single context whose period covers whole calendar months, a fixed
 * identifier scheme and no scenarios or segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Properties;

namespace DraneTia.Xbrl.Data.Validation.Fris
{
    internal class BdFrisOb2009 : BdFrisCommon2009, IFrisValidator
    {
        public bool AppliesTo(InstanceDocument document)
        {
            return document.SchemaRef.Contains("http://www.nltaxonomie.nl/2009/report/bd/rpt-bd-omzetbelasting-2009.xsd");
        }

        public IList<string> Validate(InstanceDocument document)
        {
            var result = new List<string>();
            ValidateContexts(document, result);
            ValidateUnitsAreInEuros(document, result);
            ValidateDecimalsAreInfinite(document, result);
            return result;
        }

        private static void ValidateContexts(InstanceDocument document, List<string> result)
        {
            if (document.Contexts.Count > 1)
            {
                result.Add(Resources.FrisOBValidateContextsError);
            }
            // Only contexts that are PeriodContext get their dates checked; other contexts skip
            // this loop.
            foreach (var periodContext in document.Contexts.Select(cnt => cnt as PeriodContext).Where(a => a != null))
            {
                var startDate = periodContext.StartDate;
                if (startDate.Day != 1)
                {
                    // There is no break here, so each bad context adds its own start-date message.
                    result.Add(Resources.FrisOBValidateContextsStartDateError);
                }
                // The end date must be the last day of a month: 31 March plus one day gives 1
                // April and passes, while 30 March gives 31 March and fails. AddDays handles month
                // lengths, so 28 February 2009 passes.
                var dayAfterEndDate = periodContext.EndDate.AddDays(1);
                if (dayAfterEndDate.Day != 1)
                {
                    result.Add(Resources.FrisOBValidateContextsEndDateError);
                }
            }
            foreach (var ctx in document.Contexts)
            {
                // Same test as the shared ValidateContextIdentifiers, but it reports this
                // validator's own message.
                if (ctx.IdentifierScheme != "www.belastingdienst.nl/omzetbelastingnummer")
                {
                    result.Add(Resources.FrisOBValidateContextsIdentifierSchemeError);
                    break;
                }
            }
            foreach (var ctx in document.Contexts)
            {
                // Any scenario or segment on any context fails the document, and the message is
                // added once.
                if (ctx.Scenarios.Count > 0 || ctx.Segments.Count > 0)
                {
                    result.Add(Resources.FrisOBValidateContextsScenariosError);
                    break;
                }
            }
        }
    }
}
