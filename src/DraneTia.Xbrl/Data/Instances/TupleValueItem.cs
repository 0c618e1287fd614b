/*
 * Fact whose value is a TupleInstance: its XML element is named after the tuple element and filled
 * by the tuple's AddElements, and its footnote arcs come from the tuple's values.
 */
#region

using System.Collections.Generic;
using System.Xml.Linq;

#endregion

namespace DraneTia.Xbrl.Data.Instances;

internal sealed class TupleValueItem : ValueItem
{
    public TupleValueItem(InstanceDocument instanceDocument) : base(instanceDocument)
    {
    }

    public TupleInstance Value { get; set; }

    internal override List<XElement> CreateFootnoteArcs()
    {
        return Value.CreateFootnoteArcs();
    }

    internal override XElement CreateXElement()
    {
        var result = new XElement(Element.XName);
        Value.AddElements(result);

        return result;
    }
}
