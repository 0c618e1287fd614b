/*
 * Validates the instance XML against the compiled schema set of its taxonomy and returns each
 * schema problem as a message. It applies to every document.
 */
using System.Collections.Generic;
using DraneTia.Xbrl.Data.Instances;
using System.Xml.Schema;
using System.Reflection;
using DraneTia.Shared.Logging;
using System.Globalization;

namespace DraneTia.Xbrl.Data.Validation.Schema
{
    internal class SchemaValidator : ISchemaValidator
    {
        #region IInstanceValidator implementatie

        public bool AppliesTo(InstanceDocument document)
        {
            return true;
        }

        public IList<string> Validate(InstanceDocument document)
        {
            var result = new List<string>();
            var doc = document.GetDocument();
            var schemaSet = document.Taxonomy.XmlSchemaSet;
            try
            {
                // Because a handler is passed, schema errors and warnings go to the callback
                // instead of being thrown, so every problem is collected and logged rather than
                // only the first.
                doc.Validate(schemaSet, (s, e) =>
                {
                    result.Add(e.Message);
                    MessageLogger.LogWarning(string.Format(CultureInfo.CurrentCulture,
                        "{0} - XmlSchemaValidationException: '{1}'",
                        MethodInfo.GetCurrentMethod().DeclaringType,
                        e.Message));
                });
            }
            catch (XmlSchemaValidationException ex)
            {
                // If a validation exception is still thrown, it is logged as an error and its
                // message becomes one more result, so the caller gets a list instead of an
                // exception.
                MessageLogger.LogError(ex, string.Format(CultureInfo.CurrentCulture, 
                    "{0} - Unexpected XmlSchemaValidationException",
                    MethodInfo.GetCurrentMethod().DeclaringType));
                result.Add(ex.Message);
            }
            return result;
        }

        #endregion
    }
}
