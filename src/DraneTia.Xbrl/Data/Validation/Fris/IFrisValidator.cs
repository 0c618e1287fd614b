namespace DraneTia.Xbrl.Data.Validation.Fris;

/// <summary>
/// Validates an instance document against the Dutch FRIS rules of a taxonomy.
/// </summary>
internal interface IFrisValidator : IInstanceValidator
{
}
