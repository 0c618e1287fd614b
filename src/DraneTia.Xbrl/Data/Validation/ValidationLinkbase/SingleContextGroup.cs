/*
 * Wraps one context id, exported under the key "context", for rules that evaluate each context on
 * its own.
 */
using System.Collections.Generic;

namespace DraneTia.Xbrl.Data.Validation.ValidationLinkbase
{
    internal class SingleContextGroup : ContextGroup
    {
        public string ContextId { get; set; }

        public override Dictionary<string, string> ToDictionary()
        {
            return new Dictionary<string, string>() { { "context", ContextId } };
        }
    }
}
