/*
 * Adds an id, a role URI and a language to the inherited presentation link. Id and RoleURI can be
 * set only inside the assembly, and Language always reflects the taxonomy's current language.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

using DraneTia.Xbrl.Data.Linkbase;

namespace DraneTia.Xbrl.Data.Xbrl;

/// <summary>
/// One presentation (extended link role) of the taxonomy.
/// </summary>
[ComVisible(true)]
[DebuggerDisplay("{Id} {Description}")]
public sealed class Presentation : PresentationLink
{
    public Presentation(Taxonomy taxonomy, string description)
        : base(taxonomy, description)
    {
    }

    public string Id { get; internal set; }

    public string RoleURI { get; internal set; }

    public string Language => Taxonomy.Language;
}
