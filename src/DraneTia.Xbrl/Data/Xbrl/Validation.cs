using System.Collections;
using System.Diagnostics;

using DraneTia.Xbrl.Data.Linkbase;
using DraneTia.Xbrl.Data.Xlink;

namespace DraneTia.Xbrl.Data.Xbrl;

/// <summary>
/// The rules of one link role of a validation linkbase.
/// </summary>
[DebuggerDisplay("{Description}")]
internal sealed class Validation : LinkItem
{
    public Validation(Taxonomy taxonomy, string path)
        : base(taxonomy, path)
    {
        ValidationNamespaces = [];
        ValidationRules = [];
    }

    /// <summary>
    /// Gets the namespaces of the validation linkbase, by prefix.
    /// </summary>
    public Dictionary<string, string> ValidationNamespaces { get; }

    public IList<ValidationRule> ValidationRules { get; }

    internal override void AddRange(IEnumerable range)
    {
        foreach (var item in range)
        {
            if (item is Loc { Locator: ValidationRule rule } && !ValidationRules.Contains(rule))
            {
                ValidationRules.Add(rule);
            }
        }
    }
}
