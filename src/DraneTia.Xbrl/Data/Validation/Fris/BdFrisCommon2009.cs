/*
 * Shared checks for the 2009 FRIS tax reports, run in sequence by derived validators against one
 * result list. Each check appends at most one resource error message to the caller's list and
 * never throws for a failed rule. A check stops at its first offending item, so a message says
 * that some item failed, not how many did.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Data.Xml;
using DraneTia.Xbrl.HtmlGeneration;
using DraneTia.Xbrl.Properties;

namespace DraneTia.Xbrl.Data.Validation.Fris
{
    internal abstract class BdFrisCommon2009
    {
        protected static void ValidateContextIdentifiers(InstanceDocument document, List<string> result)
        {
            foreach (var ctx in document.Contexts)
            {
                if (ctx.IdentifierScheme != "www.belastingdienst.nl/omzetbelastingnummer")
                {
                    result.Add(Resources.FrisValidateContextIdentifiersError);
                    break;
                }
            }
        }
        protected static void ValidateUnitsAreInEuros(InstanceDocument document, List<string> result)
        {
            // Only a SingleUnit in the ISO 4217 namespace with a measure other than "EUR" counts
            // as a violation; units in other namespaces and other unit types pass.
            if (document.Units.Any(unit => unit is SingleUnit su && su.XmlNamespace == Namespaces.Iso4217.NamespaceName && su.Measure != "EUR"))
            {
                result.Add(Resources.FrisValidateUnitsAreInEurosError);
            }
        }

        protected static void ValidateDecimalsAreInfinite(InstanceDocument document, List<string> result)
        {
            foreach (var valueItem in document.AllValues.Select(val => new {val, nv = val as InstanceValueItem}).Where(a => a.nv != null).Select(a => a.nv))
            {
                // A null Decimals value passes; only an explicit value other than "INF", for
                // example "2", fails.
                if (valueItem.Decimals != null && !valueItem.Decimals.Equals("INF"))
                {
                    result.Add(Resources.FrisValidateDecimalsAreInfiniteError);
                    break;
                }
            }
        }
    }
}
