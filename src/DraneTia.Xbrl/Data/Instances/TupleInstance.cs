/*
 * Group of facts nested under a tuple element; when created from a parent container it shares that
 * container's contexts and units. It writes its values in the order of the tuple element's
 * children and collects their footnote arcs.
 */
#region

using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using DraneTia.Xbrl.Data.Xbrl;

#endregion

namespace DraneTia.Xbrl.Data.Instances;

[ComVisible(true)]
public sealed class TupleInstance : ValueContainer
{
    private InstanceElement _element;

    public TupleInstance(ValueContainer parent, InstanceElement element, InstanceDocument instanceDocument) : base(parent, instanceDocument)
    {
        _element = element;
    }

    public TupleInstance(Taxonomy taxonomy, InstanceElement element, InstanceDocument instanceDocument) : base(taxonomy, instanceDocument)
    {
        _element = element;
    }

    public InstanceElement Element => _element;

    internal void AddElements(XContainer root)
    {
        // Output order follows the element's Children, not the order in which values were added.
        // Values whose element is not among the children are not written, and several values for
        // one child are all written.
        IElement[] children = _element.Children;
        for (var index = 0; index < children.Length; index++)
        {
            IElement child = children[index];
            foreach (ValueItem valueItem in Values.Where(val => val.Element.XName == child.XName))
            {
                root.Add(valueItem.CreateXElement());
            }
        }
    }

    internal List<XElement> CreateFootnoteArcs()
    {
        List<XElement> result = [];
        foreach (ValueItem valueItem in Values)
        {
            result.AddRange(valueItem.CreateFootnoteArcs());
        }

        return result;
    }
}
