/*
 * Collects validation messages from a fixed sequence of validator kinds: schema, XBRL, four FRIS
 * validators, calculations, validation linkbase and formula linkbase. Validate appends them in
 * that order to one list, so messages of earlier kinds come first. A kind is skipped entirely
 * unless its flag is set in the options given to the constructor. Within a kind, each validator
 * runs only when its AppliesTo accepts the document.
 */
using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Data.Validation.Calculations;
using DraneTia.Xbrl.Data.Validation.Fris;
using DraneTia.Xbrl.Data.Validation.FormulaLinkbase;
using DraneTia.Xbrl.Data.Validation.Schema;
using DraneTia.Xbrl.Data.Validation.ValidationLinkbase;
using DraneTia.Xbrl.Data.Validation.XBRL;

namespace DraneTia.Xbrl.Data.Validation;

/// <summary>
/// Runs the validators of each kind of validation that the options ask for.
/// </summary>
internal class InstanceValidator
{
    private readonly ValidationOptions _options;

    public InstanceValidator(ValidationOptions options)
    {
        _options = options;
    }

    public List<string> Validate(InstanceDocument document)
    {
        List<string> result = [];
        Validate(document, ValidationOptions.Schema, result, new SchemaValidator());
        Validate(document, ValidationOptions.Xbrl, result, new XBRLValidator());
        // All four validators share the Fris flag. Each still filters itself through AppliesTo, so
        // none, one or several may add messages.
        Validate(document, ValidationOptions.Fris, result, new CbsFrisNt2010(), new BdFrisICL2009(), new BdFrisOb2009(), new KvKFrisNt2009());
        Validate(document, ValidationOptions.Calculations, result, new CalculationValidator());
        Validate(document, ValidationOptions.ValidationLinkbase, result, new ValidationLinkbaseValidator());
        Validate(document, ValidationOptions.FormulaLinkbase, result, new FormulaLinkbaseValidator());
        return result;
    }

    private void Validate(InstanceDocument document, ValidationOptions kind, List<string> result, params IInstanceValidator[] validators)
    {
        if (!_options.HasFlag(kind))
        {
            return;
        }

        foreach (var validator in validators.Where(validator => validator.AppliesTo(document)))
        {
            result.AddRange(validator.Validate(document));
        }
    }
}
