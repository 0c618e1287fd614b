namespace DraneTia.Xbrl.Data.Validation.XsltFunctions;

/// <summary>
/// getItemFactsForContextOrZero(facts, 'role'): the facts in the context of that role, a single 0 where there is none.
/// </summary>
internal class GetItemFactsForContextOrZeroFunction : GetItemFactForContextOrZeroFunction
{
}
