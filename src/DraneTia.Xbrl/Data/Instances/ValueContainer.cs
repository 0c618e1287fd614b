/*
 * Holds the facts of an instance document or a tuple, with the contexts and units they use. The
 * typed Add methods convert raw input through InputSanitizer and resolve the element by name in
 * the taxonomy. They end in one AddValueInternal, which registers the context and unit, builds an
 * InstanceValueItem and stores it unless a fact for that element and context exists. Tuples are
 * built with CreateTuple, filled, then added as a value of their own; each change flags this
 * container and its ancestors.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Xbrl.Properties;

#endregion

namespace DraneTia.Xbrl.Data.Instances;

[ComVisible(true)]
public abstract class ValueContainer
{
    private Taxonomy _taxonomy;
    /// <summary>
    /// Null for a top-level container; set for tuples so MarkAsChanged can climb the chain.
    /// </summary>
    private ValueContainer _parent;
    private IList<ValueItem> _values;
    private InstanceDocument _instanceDocument;

    protected ValueContainer(Taxonomy taxonomy)
    {
        _taxonomy = taxonomy;
        _values = new List<ValueItem>();
        Contexts = new List<Context>();
        Units = new List<Unit>();
    }

    /// <summary>
    /// A child takes the parent's taxonomy and the parent's very Contexts and Units lists, so a
    /// context or unit added through a tuple shows up in the parent and the other way round.
    /// </summary>
    protected ValueContainer(ValueContainer parent, InstanceDocument instanceDocument)
    {
        if (parent == null)
        {
            throw new ArgumentNullException("parent");
        }

        _instanceDocument = instanceDocument;
        _parent = parent;
        _taxonomy = parent._taxonomy;
        _values = new List<ValueItem>();
        Contexts = parent.Contexts;
        Units = parent.Units;
    }

    protected ValueContainer(Taxonomy taxonomy, InstanceDocument instanceDocument) : this(taxonomy)
    {
        _instanceDocument = instanceDocument;
    }

    public IList<Context> Contexts { get; private set; }

    public IList<Unit> Units { get; private set; }

    public ValueItem[] Values => _values.ToArray();

    /// <summary>
    /// The loop re-reads Count while appending each tuple's values, so tuples inside tuples are
    /// reached at any depth, listed after the container's direct values.
    /// </summary>
    public ValueItem[] AllValues
    {
        get
        {
            List<ValueItem> result = [];
            result.AddRange(_values);
            for (var index = 0; index < result.Count; index++)
            {
                if (result[index] is TupleValueItem tupleValueItem)
                {
                    result.AddRange(tupleValueItem.Value.Values);
                }
            }

            return result.ToArray();
        }
    }

    public bool HasChanges { get; internal set; }

    /// <summary>
    /// Falls back to this object when no document was passed but the container is itself an
    /// InstanceDocument.
    /// </summary>
    private InstanceDocument InstanceDocument => _instanceDocument ?? this as InstanceDocument;

    /// <summary>
    /// No duplicate check here: every call appends a new item for the tuple.
    /// </summary>
    public IValueItem AddValue(TupleInstance value)
    {
        MarkAsChanged();
        var valueItem = new TupleValueItem(InstanceDocument)
        {
            Element = value.Element,
            Value = value
        };

        _values.Add(valueItem);
        return valueItem;
    }

    public IValueItem AddValue(InstanceElement element, Context context, Unit unit, string decimals, object value)
    {
        return AddValueInternal(element, context, unit, decimals, null, value);
    }

    public IValueItem AddValue(InstanceElement element, Context context, Unit unit, string decimals, string precision, object value)
    {
        return AddValueInternal(element, context, unit, decimals, precision, value);
    }

    public IValueItem AddValue(XNamespace namespaceName, string name, Context context, object value)
    {
        return AddValueInternal(namespaceName, name, context, null, null, null, value);
    }

    /// <summary>
    /// The string namespace converts to XNamespace, so this lands in the overload that sets
    /// decimals to INF; INF does not parse as an integer, so InferredPrecision is 0 and the value
    /// is never rounded.
    /// </summary>
    public IValueItem AddUnitValue(string namespaceName, string name, Context context, Unit unit, object value)
    {
        decimal decimalValue = InputSanitizer.ToDecimal(namespaceName, name, value);

        return AddValue(namespaceName, name, context, unit, decimalValue);
    }

    public IValueItem AddPercentageValue(string namespaceName, string name, Context context, Unit unit, object value)
    {
        decimal decimalValue = InputSanitizer.ToDecimal(namespaceName, name, value);

        // The cast holds because AddValueInternal builds an InstanceValueItem; the flag makes
        // ReportValue multiply by 100, so 0.07 reports as 7.
        var result = AddValue(namespaceName, name, context, unit, decimalValue);
        ((InstanceValueItem)result).IsPercentage = true;
        return result;
    }

    public IValueItem AddValue(XNamespace namespaceName, string name, Context context, Unit unit, object value)
    {
        return AddValueInternal(namespaceName, name, context, unit, "INF", null, value);
    }

    public IValueItem AddUnitWithDecimalsValue(string namespaceName, string name, Context context, Unit unit, string decimals, object value)
    {
        decimal decimalValue = InputSanitizer.ToDecimal(namespaceName, name, value);

        return AddValue(namespaceName, name, context, unit, decimals, decimalValue);
    }

    public IValueItem AddValue(XNamespace namespaceName, string name, Context context, Unit unit, string decimals, object value)
    {
        return AddValueInternal(namespaceName, name, context, unit, decimals, null, value);
    }

    public IValueItem AddValue(XNamespace namespaceName, string name, Context context, Unit unit, int decimals, object value)
    {
        return AddValueInternal(namespaceName, name, context, unit, decimals.ToString(CultureInfo.InvariantCulture), null, value);
    }

    public IValueItem AddTupleValue(TupleInstance value)
    {
        return AddValue(value);
    }

    /// <summary>
    /// Non-numeric values go through the overload without unit, decimals or precision, so none of
    /// those attributes is written for them.
    /// </summary>
    public IValueItem AddStringValue(string namespaceName, string name, Context context, object value)
    {
        string stringValue = InputSanitizer.ToString(namespaceName, name, value);
        return AddValue(namespaceName, name, context, stringValue);
    }

    public IValueItem AddDateTimeValue(string namespaceName, string name, Context context, object value)
    {
        DateTime dateValue = InputSanitizer.ToDateTime(namespaceName, name, value);
        return AddValue(namespaceName, name, context, dateValue);
    }

    public IValueItem AddBooleanValue(string namespaceName, string name, Context context, object value)
    {
        bool booleanValue = InputSanitizer.ToBoolean(namespaceName, name, value);
        return AddValue(namespaceName, name, context, booleanValue);
    }

    [ComVisible(false)]
    public TupleInstance CreateTuple(InstanceElement element)
    {
        // The tuple is linked to this container but not stored in it; it becomes a fact only when
        // passed to AddValue or AddTupleValue.
        return new TupleInstance(this, element, InstanceDocument);
    }

    [ComVisible(false)]
    public TupleInstance CreateTuple(XNamespace ns, string name)
    {
        XName xName = ns + name;
        // The lookup is by full XName in the taxonomy's element list; an unknown name throws
        // InvalidOperationException.
        IElement element = _taxonomy.ElementsList.FirstOrDefault(el => el.XName == xName);
        if (element == null)
        {
            throw new InvalidOperationException(
                string.Format(CultureInfo.CurrentCulture, Resources.UnableToFindElementError, name));
        }

        return CreateTuple(new InstanceElement(element));
    }

    public TupleInstance CreateTuple(string ns, string name)
    {
        return CreateTuple((XNamespace)ns, name);
    }

    /// <summary>
    /// Only the new tuple receives the string value; this container's own values stay as they were.
    /// </summary>
    internal TupleInstance AddTupleValue(XNamespace tupleNamespaceName, string tupleName,
        XNamespace elementNamespaceName, string elementName, Context context, string value)
    {
        TupleInstance result = CreateTuple(tupleNamespaceName, tupleName);
        result.AddValue(elementNamespaceName, elementName, context, value);

        return result;
    }

    private IValueItem AddValueInternal(XNamespace ns, string name, Context context, Unit unit, string decimals,
        string precision, object value)
    {
        XName xName = ns + name;
        IElement element = _taxonomy.ElementsList.FirstOrDefault(el => el.XName == xName);
        if (element == null)
        {
            throw new InvalidOperationException(
                string.Format(CultureInfo.CurrentCulture, Resources.UnableToFindElementError, name));
        }

        var instanceElement = new InstanceElement(element);
        return AddValueInternal(instanceElement, context, unit, decimals, precision, value);
    }

    /// <summary>
    /// Changes are marked and the element is claimed before the duplicate check, so even a dropped
    /// fact sets HasChanges and the element's Container.
    /// </summary>
    private ValueItem AddValueInternal(InstanceElement element, Context context, Unit unit, string decimals,
        string precision, object value)
    {
        MarkAsChanged();
        element.Container = this;
        if (context != null && !Contexts.Contains(context))
        {
            Contexts.Add(context);
        }

        if (unit != null && !Units.Contains(unit))
        {
            Units.Add(unit);
        }

        // Building the item takes a new Id from ValueItem's static counter even when it is not
        // stored below.
        var valueItem = new InstanceValueItem(InstanceDocument)
        {
            Element = element,
            Context = context,
            Unit = unit,
            Decimals = decimals,
            Precision = precision,
            Value = value
        };

        // A second fact for the same element name and context Id is dropped, yet the new item is
        // still returned; facts without a context match each other too. Example: adding Revenue
        // twice for context C1 keeps only the first value.
        if (_values.Where(valueItem => valueItem.Element.Name == element.Name && valueItem.Context?.Id == context?.Id).Count() == 0)
        {
            _values.Add(valueItem);
        }

        return valueItem;
    }

    /// <summary>
    /// Propagates upward so that a change inside a nested tuple also flags every enclosing
    /// container.
    /// </summary>
    private void MarkAsChanged()
    {
        HasChanges = true;
        _parent?.MarkAsChanged();
    }
}
