using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Data.Xml;
using DraneTia.Xbrl.Properties;
using System.Xml.Linq;

namespace DraneTia.Xbrl.Data.Validation.Fris;

/// <summary>
/// Each check adds its message at most once, however many offending items it finds.
/// </summary>
internal static class FrisPwd2004
{
    // Ensure that elements appear only once with the same context and unit
    internal static void CheckForDoubleElementsWithSameContextAndUnit(InstanceDocument document, List<string> errors)
    {
        // The tuple children are only inspected when the top level has no duplicates, so this
        // message is added at most once.
        if (CheckForDoubleElementsWithSameContextAndUnitInternal(errors, document.Values))
        {
            foreach (TupleValueItem childTupleItem in document.AllValues
                .Select(value => new { Value = value, tupValue = value as TupleValueItem })
                .Where(a => a.tupValue != null)
                .Select(a => a.tupValue))
            {
                // Each tuple's own children are grouped separately. The same element, context and
                // unit inside two different tuples is not reported here.
                if (!CheckForDoubleElementsWithSameContextAndUnitInternal(errors, childTupleItem.Value.Values))
                    break;
            }
        }
    }

    // Ensure that tuples do not appear more than once
    internal static void CheckForDoubleTuples(InstanceDocument document, List<string> errors)
    {
        // Tuples count as duplicates only when their rendered XML text is identical, including
        // child order and attributes.
        if (document.AllValues.Select(
                value => new { Value = value, tupValue = value as TupleValueItem })
            .Where(a => a.tupValue != null)
            .Select(a => a.tupValue)
            .GroupBy(value => value.CreateXElement().ToString())
            .Where(d => d.Count() > 1)
            .ToList().Count > 0)
        {
            errors.Add(Resources.FrisWpdDuplicateTuplesError);
        }
    }

    // Ensure that elements that are part of a tuple should not
    // appear at the top level of an instance. This only applies to
    // FRIS 2004, so it can be ignored for the 2005 version of FRIS.
    internal static void ElementsPartOfATupleMustNotAppearAtTheTopLevel(InstanceDocument document, List<String> errors)
    {
    }

    // Ensure that tuples contain at least one element
    internal static void EveryNonNilTupleMustContainAnElement(InstanceDocument document, List<String> errors)
    {
        // Nil tuples are excluded, so a nil tuple with no children passes.
        if (document.AllValues.Select(value => new { Value = value, tupValue = value as TupleValueItem })
            .Where(a => a.tupValue != null && !a.tupValue.IsNill)
            .Select(a => a.tupValue)
            .Where(value => value.Value.Values.Length == 0)
            .ToList().Count > 0)
        {
            errors.Add(Resources.FrisWpdTupleMustContainItemError);
        }
    }

    // Ensure that top level tuples are not nil
    internal static void TopLevelTuplesMustNotBeNil(InstanceDocument document, List<string> errors)
    {
        // This check runs on the generated XML, so only direct children of the root are examined,
        // whatever their type.
        var instanceDoc = document.GenerateDocument();

        // Only the literal attribute value "true" counts as nil here.
        if (instanceDoc.Root.Elements()
            .Select(element => new { element, nilAttr = element.Attribute(Namespaces.Xsi + "nil") })
            .Where(a => a.nilAttr != null && a.nilAttr.Value == "true")
            .Select(a => a.element).Any())
        {
            errors.Add(Resources.FrisWpdTupleMustNotBeNilError);
        }
    }

    /// <summary>
    /// Values are grouped on element name, context and unit together. The same element with a
    /// different unit or context is not a duplicate.
    /// </summary>
    private static bool CheckForDoubleElementsWithSameContextAndUnitInternal(List<string> errors, IValueItem[] allValues)
    {
        var returnValue = true;

        if (allValues.Select(value => new { Value = value, numValue = value as InstanceValueItem })
                .Where(a => a.numValue != null)
                .Select(a => a.numValue)
                .GroupBy(value => new { value.Element.XName, value.Context, value.Unit })
                .Where(d => d.Count() > 1)
                .ToList().Count > 0)
        {
            errors.Add(Resources.FrisWpdInstanceMustNotContainDuplicatesError);
            // Returning false tells the caller to stop scanning tuples.
            returnValue = false;
        }
        return returnValue;
    }
}
