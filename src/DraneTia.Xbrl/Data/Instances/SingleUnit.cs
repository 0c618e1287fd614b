/*
 * Unit with a single measure. It compares by namespace and measure text, and writes an xbrli:unit
 * carrying its Id and a measure qualified by the prefix that the target root declares for
 * XmlNamespace.
 */
#region

using System.Runtime.InteropServices;
using System.Xml.Linq;
using DraneTia.Xbrl.Data.Xml;

#endregion

namespace DraneTia.Xbrl.Data.Instances;

[ComVisible(true)]
public sealed class SingleUnit : Unit
{
    public string Measure { get; set; }

    public string XmlNamespace { get; set; }

    internal override XElement CreateElement(XElement root)
    {
        string namespacePrefix = DetermineNamespacePrefix(root);

        var result = new XElement(Namespaces.Xbrli + "unit");
        result.Add(new XAttribute("id", Id));

        var measure = new XElement(Namespaces.Xbrli + "measure", namespacePrefix + Measure);

        result.Add(measure);

        return result;
    }

    /// <summary>
    /// Id is not compared, so two units with different Ids but the same namespace and measure are
    /// equal.
    /// </summary>
    internal override bool UnitEquals(Unit unit)
    {
        if (this == unit)
        {
            return true;
        }

        var result = true;
        if (result)
        {
            if (unit is SingleUnit singleUnit)
            {
                result = XmlNamespace == singleUnit.XmlNamespace && Measure == singleUnit.Measure;
            }
            else
            {
                result = false;
            }
        }

        return result;
    }

    /// <summary>
    /// Starts from the namespace string itself and replaces it with the prefix of any root
    /// declaration whose value matches, the last match winning; a default xmlns declaration yields
    /// an empty prefix, so the measure is written bare. Example: a root declaring prefix iso4217
    /// for XmlNamespace with Measure EUR gives iso4217:EUR.
    /// </summary>
    private string DetermineNamespacePrefix(XElement root)
    {
        var result = XmlNamespace;
        foreach (XAttribute attribute in root.Attributes())
        {
            if (attribute.IsNamespaceDeclaration && attribute.Value == XmlNamespace)
            {
                result = attribute.Name.Namespace == XNamespace.Xmlns ? attribute.Name.LocalName : string.Empty;
            }
        }

        if (!string.IsNullOrEmpty(result))
        {
            result += ":";
        }

        return result;
    }
}
