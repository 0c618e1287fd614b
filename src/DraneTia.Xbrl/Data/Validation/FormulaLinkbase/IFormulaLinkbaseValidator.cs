namespace DraneTia.Xbrl.Data.Validation.FormulaLinkbase;

/// <summary>
/// Validates an instance document against the formula linkbases added to its taxonomy.
/// </summary>
internal interface IFormulaLinkbaseValidator : IInstanceValidator
{
}
