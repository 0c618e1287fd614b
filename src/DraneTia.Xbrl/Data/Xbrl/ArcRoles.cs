/*
 * Arcrole URIs from the XBRL 2003 specification and from the XBRL Dimensions specification, used
 * to recognise relationship arcs.
 */
namespace DraneTia.Xbrl.Data.Xbrl;

internal static class ArcRoles
{
	/// <summary>
	/// This is the shared base of the 2003 arcroles below. The dimension arcroles use the separate
	/// xbrl.org/int/dim base and do not start with it.
	/// </summary>
	public const string XbrlArcRole = "http://www.xbrl.org/2003/arcrole/";

	public const string FactFootnote = "http://www.xbrl.org/2003/arcrole/fact-footnote";

	public const string RequiresElement = "http://www.xbrl.org/2003/arcrole/requires-element";

	public const string EssenceAlias = "http://www.xbrl.org/2003/arcrole/essence-alias";

	public const string HypercubeDimension = "http://xbrl.org/int/dim/arcrole/hypercube-dimension";

	public const string DimensionDomain = "http://xbrl.org/int/dim/arcrole/dimension-domain";

	public const string DimensionDefault = "http://xbrl.org/int/dim/arcrole/dimension-default";

	public const string DomainMember = "http://xbrl.org/int/dim/arcrole/domain-member";

	public const string All = "http://xbrl.org/int/dim/arcrole/all";
}
