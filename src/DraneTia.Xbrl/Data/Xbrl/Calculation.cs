/*
 * Holds one calculation link role. AddRange sorts incoming items: plain elements go to the
 * inherited Elements list and calculation nodes to CalculationElements. The tree is not stored as
 * links; it is rebuilt on each request by filtering on Parent, with roots being the nodes without
 * a parent, ordered by Order.
 */
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;

using DraneTia.Xbrl.Data.Linkbase;

namespace DraneTia.Xbrl.Data.Xbrl;

/// <summary>
/// One calculation (extended link role) of the taxonomy.
/// </summary>
[ComVisible(true)]
[DebuggerDisplay("{Description}")]
public sealed class Calculation : LinkItem
{
    public Calculation(Taxonomy taxonomy, string description)
        : base(taxonomy, description)
    {
        CalculationElements = [];
    }

    public CalculationElement[] RootElements =>
        [.. CalculationElements.Where(ce => ce.Parent == null).OrderBy(ce => ce.Order)];

    internal List<CalculationElement> CalculationElements { get; }

    internal IEnumerable<CalculationElement> GetChildElements(CalculationElement node) =>
        CalculationElements.Where(ce => ce.Parent == node).OrderBy(ce => ce.Order);

    internal override void AddRange(IEnumerable range)
    {
        foreach (var item in range)
        {
            // Items of any other type are silently dropped.
            switch (item)
            {
                case BaseElement element:
                    Elements.Add(element);
                    break;
                case CalculationElement calculationElement:
                    CalculationElements.Add(calculationElement);
                    break;
            }
        }
    }
}
