namespace DraneTia.Xbrl.Data.Validation.ValidationLinkbase;

/// <summary>
/// Validates an instance document against the validation linkbases added to its taxonomy.
/// </summary>
internal interface IValidationLinkbaseValidator : IInstanceValidator
{
}
