namespace DraneTia.Xbrl.Data.Validation.XBRL;

/// <summary>
/// Validates an instance document against the XBRL 2.1 rules.
/// </summary>
internal interface IXBRLValidator : IInstanceValidator
{
}
