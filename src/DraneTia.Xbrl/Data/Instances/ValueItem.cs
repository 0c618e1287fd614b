/*
 * Base for facts: each new item takes the next number from one static counter shared by all
 * subclasses, giving Ids e1, e2 and so on. Footnotes added through AddFootnote are registered with
 * the document passed at construction.
 */
#region

using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using DraneTia.Xbrl.Data.Linkbase;
using DraneTia.Xbrl.Data.Xbrl;

#endregion

namespace DraneTia.Xbrl.Data.Instances;

public abstract class ValueItem : IValueItem
{
    private static int _lastId;
    private InstanceDocument _instanceDocument;

    protected ValueItem(InstanceDocument instanceDocument)
    {
        _instanceDocument = instanceDocument;
        _lastId++;
        Id = $"e{_lastId.ToString(CultureInfo.InvariantCulture)}";
    }

    public InstanceElement Element { get; internal set; }

    public Context Context { get; set; }

    public string Id { get; set; }

    public bool IsNill { get; set; }

    internal abstract XElement CreateXElement();

    internal abstract List<XElement> CreateFootnoteArcs();

    public virtual void AddFootnote(Footnote footnote)
    {
        _instanceDocument.AddFootnote(footnote);
    }
}
