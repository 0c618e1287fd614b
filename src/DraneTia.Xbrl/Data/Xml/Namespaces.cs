using System.Xml.Linq;
using System.Xml.Schema;
using DraneTia.Shared.Logging;
using System.Xml;
using System.Linq;
using System.Xml.XPath;

namespace DraneTia.Xbrl.Data.Xml
{
    /// <summary>
    /// Namespace constants used when reading taxonomies, linkbases, instances and versioning
    /// reports.
    /// </summary>
    public static class Namespaces
    {
        /// <summary>
        /// The dranetia transformations
        /// </summary>
        public static readonly XNamespace DraneTiaTransformations = "http://schemas.dranetia.com/2010/xbrl/transformations";

        /// <summary>
        /// The iso4217
        /// </summary>
        public static readonly XNamespace Iso4217 = "http://www.xbrl.org/2003/iso4217";

        /// <summary>
        /// The linkbase
        /// </summary>
        public static readonly XNamespace Linkbase = "http://www.xbrl.org/2003/linkbase";

        /// <summary>
        /// The schema
        /// </summary>
        public static readonly XNamespace Schema = "http://www.w3.org/2001/XMLSchema";

        /// <summary>
        /// The galbemex taxonomie
        /// </summary>
        public static readonly XNamespace GalbemexTaxonomie = "http://www.vismasoftware.nl/vismataxonomie";

        /// <summary>
        /// The versioning base
        /// </summary>
        public static readonly XNamespace VersioningBase = "http://xbrl.org/2013/versioning-base";

        /// <summary>
        /// The versioning concept basic
        /// </summary>
        public static readonly XNamespace VersioningConceptBasic = "http://xbrl.org/2013/versioning-concept-basic";

        /// <summary>
        /// The versioning concept extended
        /// </summary>
        public static readonly XNamespace VersioningConceptExtended = "http://xbrl.org/2013/versioning-concept-extended";

        /// <summary>
        /// The versioning concept details
        /// </summary>
        public static readonly XNamespace VersioningConceptDetails = "http://xbrl.org/2013/versioning-concept-details";

        /// <summary>
        /// The versioning concept use
        /// </summary>
        public static readonly XNamespace VersioningConceptUse = "http://xbrl.org/2013/versioning-concept-use";

        /// <summary>
        /// The xbrli
        /// </summary>
        public static readonly XNamespace Xbrli = "http://www.xbrl.org/2003/instance";

        /// <summary>
        /// The xbrl XLINK
        /// </summary>
        public static readonly XNamespace XbrlXlink = "http://www.xbrl.org/2003/XLink";

        /// <summary>
        /// The xbrlt
        /// </summary>
        public static readonly XNamespace Xbrlt = "http://xbrl.org/2005/xbrldt";

        /// <summary>
        /// The xlink
        /// </summary>
        public static readonly XNamespace Xlink = "http://www.w3.org/1999/xlink";

        /// <summary>
        /// The XML
        /// </summary>
        public static readonly XNamespace Xml = "http://www.w3.org/XML/1998/namespace";

        /// <summary>
        /// The xsi
        /// </summary>
        public static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>
        /// Returns the prefix declared for the target namespace of the schema that directly holds
        /// the object. Returns empty when the object is null or its parent is not a schema.
        /// </summary>
        internal static string GetTargetNamespacePrefix(XmlSchemaObject schemaObject)
        {
            var targetNamespacePrefix = string.Empty;
            if (schemaObject != null)
            {

                var schema = schemaObject.Parent as XmlSchema;

                if (schema != null)
                {
                    targetNamespacePrefix = GetTargetNamespacePrefix(schema);
                }
            }
            return targetNamespacePrefix;
        }

        /// <summary>
        /// The first prefix bound to the target namespace wins, and the result is empty when none
        /// matches. A default namespace declaration has an empty name, so it also yields empty.
        /// </summary>
        internal static string GetTargetNamespacePrefix(XmlSchema schema)
        {
            string targetNamespacePrefix = string.Empty;
            foreach (var item in schema.Namespaces.ToArray())
            {
                if (item.Namespace == schema.TargetNamespace)
                {
                    targetNamespacePrefix = item.Name;
                    break;
                }
            }
            return targetNamespacePrefix;
        }
    }
}
