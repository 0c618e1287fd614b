/*
 * Handles documents whose schema reference contains the 2009 intra-community supplies report
 * schema. It runs the context, unit and decimal checks in turn, all adding to one list, so a
 * single document can yield several messages and an empty list means it passed.
 */
using System.Collections.Generic;
using System.Linq;
using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Properties;

namespace DraneTia.Xbrl.Data.Validation.Fris
{
    internal class BdFrisICL2009 : BdFrisCommon2009, IFrisValidator
    {
        public bool AppliesTo(InstanceDocument document)
        {
            return document.SchemaRef.Contains("http://www.nltaxonomie.nl/2009/report/bd/rpt-bd-intra-communautaire-leveringen-2009.xsd");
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
            // Having more than one context is reported once, and the identifier-scheme check still
            // runs afterwards.
            if (document.Contexts.Count > 1)
            {
                result.Add(Resources.FrisICLValidateContextsError);
            }
            ValidateContextIdentifiers(document, result);
        }
    }
}
