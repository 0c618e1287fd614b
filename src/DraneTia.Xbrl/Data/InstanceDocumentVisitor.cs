/*
 * Walks a finished instance's values depth-first and reports each one to an IValuesVisitor. A
 * tuple is reported before its own values, which follow at a nesting level one higher, so the
 * visitor sees document order and can group by Nesting. Each callback carries an
 * InstanceDocumentVisitorContext copied from the value item.
 */
using System.Collections.Generic;
using DraneTia.Xbrl.Data.Instances;

namespace DraneTia.Xbrl.Data;

public class InstanceDocumentVisitor(InstanceDocument instanceDocument, IValuesVisitor visitor)
{
    private readonly InstanceDocument _instanceDocument = instanceDocument;
    private readonly IValuesVisitor _visitor = visitor;

    public void Execute()
    {
        VisitValues(_instanceDocument.Values, 0);
    }

    private void VisitValues(IEnumerable<ValueItem> values, int nesting)
    {
        foreach (ValueItem valueItem in values)
        {
            // Items that are neither plain values nor tuples are passed over without a callback.
            if (valueItem is InstanceValueItem instanceValueItem)
            {
                _visitor.VisitValueElement(valueItem.Element.Element, instanceValueItem.Value,
                    new InstanceDocumentVisitorContext(instanceValueItem, nesting));
            }
            else if (valueItem is TupleValueItem tupleValueItem)
            {
                _visitor.VisitTupleElement(valueItem.Element.Element,
                    new InstanceDocumentVisitorContext(tupleValueItem, nesting));
                VisitValues(tupleValueItem.Value.Values, nesting + 1);
            }
        }
    }
}

/// <summary>
/// Snapshot of a value item's metadata handed to the visitor; only code inside the library can
/// construct it.
/// </summary>
public class InstanceDocumentVisitorContext
{
    internal InstanceDocumentVisitorContext(InstanceValueItem item, int nesting)
    {
        Nesting = nesting;
        Context = item.Context;
        Unit = item.Unit;
        Decimals = item.Decimals;
        IsPercentage = item.IsPercentage;
        Precision = item.Precision;
        ReportValue = item.ReportValue;
    }

    /// <summary>
    /// Tuples carry only a context, so Unit, Decimals, Precision and ReportValue stay null and
    /// IsPercentage stays false.
    /// </summary>
    internal InstanceDocumentVisitorContext(TupleValueItem item, int nesting)
    {
        Nesting = nesting;
        Context = item.Context;
    }

    public Context Context { get; set; }

    public int Nesting { get; private set; }

    public Unit Unit { get; private set; }

    public string Decimals { get; private set; }

    public bool IsPercentage { get; private set; }

    public string Precision { get; private set; }

    public object ReportValue { get; private set; }
}
