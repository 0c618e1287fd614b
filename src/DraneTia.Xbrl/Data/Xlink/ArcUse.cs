/*
 * The lowercase member names match the values of the XLink use attribute, optional and prohibited.
 */
namespace DraneTia.Xbrl.Data.Xlink;

internal enum ArcUse
{
	optional,
	prohibited
}
