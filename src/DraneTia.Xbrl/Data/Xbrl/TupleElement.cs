using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Schema;

namespace DraneTia.Xbrl.Data.Xbrl;

/// <summary>
/// A taxonomy concept that is a tuple.
/// </summary>
[ComVisible(true)]
public sealed class TupleElement : BaseElement
{
    internal TupleElement(Taxonomy taxonomy, XmlQualifiedName qname, XmlSchemaElement schemaElement)
        : base(taxonomy, qname, schemaElement)
    {
    }
}
