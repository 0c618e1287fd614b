/*
 * Base for a set of context ids that a validation rule evaluates together; ToDictionary maps each
 * role key to a context id for the XPath evaluation context.
 */
using System.Collections.Generic;
using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Data.Xml;
using DraneTia.Xbrl.Data.Xlink;
using DraneTia.Xbrl.HtmlGeneration;

namespace DraneTia.Xbrl.Data.Validation.ValidationLinkbase
{
    internal abstract class ContextGroup
    {
        public abstract Dictionary<string, string> ToDictionary();
    }
}
