/*
 * Supplies a synthetic abstract element defined only by a given qualified name and description,
 * and returns the same description for every language.
 */
using System.Xml;
using System.Xml.Linq;

namespace DraneTia.Xbrl.Data.Xbrl;

public sealed class CustomDraneTiaElement : DraneTiaTransformationBase
{
    private readonly XName _xname;
    private readonly string _description;

    public CustomDraneTiaElement(XName xname, string description)
    {
        _xname = xname;
        _description = description;
    }

    public override string Description => _description;

    /// <summary>
    /// Gets the concept name.
    /// </summary>
    /// <returns>
    /// A <see cref="T:System.Xml.Linq.XName" /> that contains the concept name.
    /// </returns>
    public override XName XName => _xname;

    /// <summary>
    /// Builds a new qualified name from XName on each read, so it always matches the name given to
    /// the constructor.
    /// </summary>
    public override XmlQualifiedName QName => new XmlQualifiedName(
        XName.LocalName,
        XName.NamespaceName);

    /// <summary>
    /// The prefix is fixed, whatever namespace XName carries.
    /// </summary>
    public override string NamespacePrefix => "galbemex";

    public override string NamespaceName => XName.NamespaceName;

    /// <summary>
    /// The period type is empty and the balance type is the fixed marker "na".
    /// </summary>
    public override string PeriodType => string.Empty;

    public override string GetDescription(string language) => _description;

    #region IElement Members

    public override string BalanceType => "na";

    #endregion
}
