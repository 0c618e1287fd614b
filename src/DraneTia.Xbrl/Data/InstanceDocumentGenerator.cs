/*
 * Builds an XBRL instance from a taxonomy by asking a value provider for facts. Execute has the
 * provider create contexts and units first, then walks every root of every presentation tree
 * depth-first. Each element is offered once per context, and unit-typed elements once per unit as
 * well. Tuples are expanded once per tuple context the provider yields, and a tuple is kept only
 * if something beneath it received a value. Every recursive helper returns the number of facts it
 * added so that parents can make that decision.
 */
using System.Collections.Generic;
using System.Linq;
using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Data.Xbrl;

namespace DraneTia.Xbrl.Data;

public class InstanceDocumentGenerator(Taxonomy taxonomy, IValueProvider valueProvider)
{
    private readonly Taxonomy _taxonomy = taxonomy;
    private readonly IValueProvider _valueProvider = valueProvider;

    public InstanceDocument Execute()
    {
        InstanceDocument instanceDocument = _taxonomy.GenerateInstanceDocument();

        // Contexts and units must exist before the walk, because the loops below read
        // instanceDocument.Contexts and the container's Units; a provider that adds none leaves
        // every element with nothing to query.
        _valueProvider.GenerateContexts(instanceDocument);

        _valueProvider.GenerateUnits(instanceDocument);

        foreach (Presentation presentation in _taxonomy.Presentations)
        {
            foreach (PresentationElement presentationElement in presentation.RootElements)
            {
                // Root elements start outside any tuple, so the tuple context is null here.
                AddXbrlValues(instanceDocument, presentationElement, instanceDocument.Contexts, null);
            }
        }

        return instanceDocument;
    }

    /// <summary>
    /// Dispatches on whether the element is a tuple and returns how many facts were added under it,
    /// nested ones included.
    /// </summary>
    private int AddXbrlValues(
        ValueContainer document,
        IElement element,
        IList<Context> xbrlContexts,
        object tupleContext)
    {
        int xbrlValueCount = 0;

        if (element.IsTuple())
        {
            // Each object the provider yields stands for one tuple occurrence and is passed down
            // as the tuple context; yielding three gives three tuple instances, yielding none
            // gives no tuple at all.
            foreach (object tupleElementContext in _valueProvider.GetTupleValues(element, tupleContext))
            {
                xbrlValueCount += AddXbrlValuesForTupleElement(document, element, xbrlContexts, tupleElementContext);
            }
        }
        else
        {
            //for abstract et all add only children but no value, that we we determine on run time through value provider
            xbrlValueCount += AddXbrlValuesForSimpleElement(document, element, xbrlContexts, tupleContext);
        }

        return xbrlValueCount;
    }

    private int AddXbrlValuesForTupleElement(
        ValueContainer document,
        IElement element,
        IList<Context> xbrlContexts,
        object tupleContext)
    {
        int xbrlValueCount = 0;
        // The tuple is created first so its children can be written into it as their container,
        // but it is attached to the parent only after the children are counted.
        TupleInstance tuple = document.CreateTuple(element.NamespaceName, element.Name);
        foreach (IElement bodyElement in element.Children)
        {
            xbrlValueCount += AddXbrlValues(tuple, bodyElement, xbrlContexts, tupleContext);
        }

        // Empty tuples are dropped: if every child returned zero, the parent never sees this
        // tuple.
        if (xbrlValueCount > 0)
        {
            document.AddTupleValue(tuple);
        }

        return xbrlValueCount;
    }

    /// <summary>
    /// Adds this element's facts for every context, then recurses into its children with the same
    /// container and tuple context, so children of a non-tuple element become siblings in the
    /// container rather than nested items.
    /// </summary>
    private int AddXbrlValuesForSimpleElement(
        ValueContainer document,
        IElement element,
        IList<Context> xbrlContexts,
        object tupleContext)
    {
        int xbrlValueCount = 0;

        // The unit decision is made once per element; with two contexts and three units a Monetary
        // element gets up to six provider lookups, and a String element gets two.
        bool renderWithUnits = RenderWithUnits(element);
        foreach (Context xbrlContext in xbrlContexts)
        {
            if (renderWithUnits)
            {
                xbrlValueCount += AddXbrlValuesWithUnits(document, element, xbrlContext, tupleContext);
            }
            else
            {
                xbrlValueCount += AddXbrlValuesWithoutUnits(document, element, xbrlContext, tupleContext);
            }
        }

        foreach (IElement child in element.Children)
        {
            xbrlValueCount += AddXbrlValues(document, child, xbrlContexts, tupleContext);
        }

        return xbrlValueCount;
    }

    private int AddXbrlValuesWithoutUnits(
        ValueContainer document,
        IElement element,
        Context xbrlContext,
        object tupleContext)
    {
        int xbrlValueCount = 0;

        // A null unit asks for a unit-less value; when TryGetValue returns false nothing is added
        // and zero is counted.
        if (_valueProvider.TryGetValue(element, xbrlContext, null, tupleContext, out object values))
        {
            xbrlValueCount += AddXbrlSingleValueWithoutUnits(document, element, xbrlContext, values);
        }

        return xbrlValueCount;
    }

    /// <summary>
    /// Counts one fact per item in the returned value, so a provider can return a collection to
    /// emit several facts for the same element and context.
    /// </summary>
    private static int AddXbrlSingleValueWithoutUnits(
        ValueContainer document,
        IElement element,
        Context xbrlContext,
        object values)
    {
        int xbrlValueCount = 0;
        foreach (object value in AsEnumerableValue(values))
        {
            xbrlValueCount++;
            // Datatype checks are exact, case-sensitive matches of DataTypeName against the lists
            // below; an element matching none is written with the plain AddValue.
            if (RenderAsString(element))
            {
                document.AddStringValue(element.NamespaceName, element.Name, xbrlContext, value);
            }
            else if (RenderAsBoolean(element))
            {
                document.AddBooleanValue(element.NamespaceName, element.Name, xbrlContext, value);
            }
            else if (RenderAsDateTime(element))
            {
                document.AddDateTimeValue(element.NamespaceName, element.Name, xbrlContext, value);
            }
            else
            {
                document.AddValue(element.NamespaceName, element.Name, xbrlContext, value);
            }
        }

        return xbrlValueCount;
    }

    /// <summary>
    /// The string test must come first because string itself implements IEnumerable. For example,
    /// "abc" gives one item and new[] {1, 2} gives two. Null matches neither test, so it becomes a
    /// single null item.
    /// </summary>
    private static System.Collections.IEnumerable AsEnumerableValue(object values)
    {
        if (values is string)
        {
            return new[] { values }; // don't split string into characters
        }
        else if (values is System.Collections.IEnumerable)
        {
            return values as System.Collections.IEnumerable;
        }

        return new[] { values };
    }

    private int AddXbrlValuesWithUnits(
        ValueContainer document,
        IElement element,
        Context xbrlContext,
        object tupleContext)
    {
        int xbrlValueCount = 0;
        // Units come from the container passed in, and each unit is queried separately, so a
        // provider may report the same element once per unit.
        foreach (Unit unit in document.Units)
        {
            if (_valueProvider.TryGetValue(element, xbrlContext, unit, tupleContext, out object values))
            {
                xbrlValueCount += AddXbrlSingleValueWithUnits(document, element, xbrlContext, unit, values);
            }
        }

        return xbrlValueCount;
    }

    private static int AddXbrlSingleValueWithUnits(
        ValueContainer document,
        IElement element,
        Context xbrlContext,
        Unit unit,
        object values)
    {
        int xbrlValueCount = 0;
        foreach (object value in AsEnumerableValue(values))
        {
            xbrlValueCount++;
            if (RenderAsUnitvalue(element))
            {
                document.AddUnitValue(element.NamespaceName, element.Name, xbrlContext, unit, value);
            }
            else if (RenderAsPercentage(element))
            {
                document.AddUnitValue(element.NamespaceName, element.Name, xbrlContext, unit, value);
            }
            else if (RenderWithDecimals(element))
            {
                document.AddUnitWithDecimalsValue(element.NamespaceName, element.Name, xbrlContext, unit,
                    string.Empty, value);
            }
            else
            {
                document.AddValue(element.NamespaceName, element.Name, xbrlContext, unit, value);
            }
        }

        return xbrlValueCount;
    }

    private static readonly string[] DatatypeNamesAsDateTimes = [];

    private static bool RenderAsDateTime(IElement element)
    {
        return DatatypeNamesAsDateTimes.Contains(element.DataTypeName);
    }

    private static readonly string[] DatatypeNamesAsBoolean = [];

    private static bool RenderAsBoolean(IElement element)
    {
        return DatatypeNamesAsBoolean.Contains(element.DataTypeName);
    }

    private static readonly string[] DatatypeNamesWithDecimals = [];

    private static bool RenderWithDecimals(IElement element)
    {
        return DatatypeNamesWithDecimals.Contains(element.DataTypeName);
    }

    /// <summary>
    /// Unit handling is tied to the same list as RenderAsUnitvalue, so adding a datatype there also
    /// makes its elements be queried once per unit.
    /// </summary>
    private static bool RenderWithUnits(IElement element)
    {
        return RenderAsUnitvalue(element);
    }

    private static readonly string[] DatatypeNamesAsPercentage = [];

    private static bool RenderAsPercentage(IElement element)
    {
        return DatatypeNamesAsPercentage.Contains(element.DataTypeName);
    }

    /// <summary>
    /// Entries are compared to IElement.DataTypeName with ordinal string equality, so a lower-case
    /// "string" would not match.
    /// </summary>
    private static readonly string[] DatatypeNamesAsString = ["String", "Token"];

    private static bool RenderAsString(IElement element)
    {
        return DatatypeNamesAsString.Contains(element.DataTypeName);
    }

    private static readonly string[] DatatypeNamesAsUnitvalue = ["Monetary", "Nonnegativeinteger"];

    private static bool RenderAsUnitvalue(IElement element)
    {
        return DatatypeNamesAsUnitvalue.Contains(element.DataTypeName);
    }
}
