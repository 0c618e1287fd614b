using System.Runtime.InteropServices;
using System.Xml.Schema;

namespace DraneTia.Xbrl.Data.Xbrl;

/// <summary>
/// The place of an element in the taxonomy's schemas: its schema element and the tuple structure around it.
/// </summary>
[ComVisible(true)]
public sealed class ElementSchemaSettings
{
    internal ElementSchemaSettings(XmlSchemaElement xmlSchemaElement)
    {
        XmlSchemaElement = xmlSchemaElement;
        Children = [];
    }

    public XmlSchemaElement XmlSchemaElement { get; }

    /// <summary>
    /// Gets the tuple whose content model refers to the element; null for a root element.
    /// </summary>
    public IElement Parent { get; internal set; }

    /// <summary>
    /// Gets the elements that the content model of a tuple refers to, in order.
    /// </summary>
    public IList<IElement> Children { get; }
}
