namespace DraneTia.Xbrl.Data.Validation.Schema;

/// <summary>
/// Validates an instance document against the XML schemas of its taxonomy.
/// </summary>
internal interface ISchemaValidator : IInstanceValidator
{
}
