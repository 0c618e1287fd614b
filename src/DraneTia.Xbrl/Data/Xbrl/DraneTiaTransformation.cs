/*
 * Abstract base for transformations built on one presentation element. Every identity property
 * (names, namespace, balance type and period type) is read directly from that element. Description
 * asks the subclass's GetDescription for the language of the element's presentation.
 */
using DraneTia.Xbrl.Data.Xlink;
using DraneTia.Xbrl.Data.Xml;
using DraneTia.Xbrl.Properties;
using DraneTia.Shared.Logging;
using System.Diagnostics.CodeAnalysis;

namespace DraneTia.Xbrl.Data.Xbrl
{
    public abstract class DraneTiaTransformation : DraneTiaTransformationBase
    {
        private PresentationElement _element;

        protected DraneTiaTransformation(PresentationElement source)
        {
            _element = source;
        }

        public override string Description
        {
            get
            {
                // The element's Presentation must be set here. The language is read from it on
                // each access, not stored.
                return GetDescription(_element.Presentation.Language);
            }
        }

        public override System.Xml.Linq.XName XName
        {
            get { return _element.XName; }
        }
        public override System.Xml.XmlQualifiedName QName
        {
            get { return _element.QName; }
        }

        public override string NamespacePrefix
        {
            get { return _element.NamespacePrefix; }
        }

        public override string NamespaceName
        {
            get { return _element.NamespaceName; }
        }

        public override string BalanceType
        {
            get { return _element.BalanceType; }
        }

        public override string PeriodType
        {
            get { return _element.PeriodType; }
        }
    }
}
