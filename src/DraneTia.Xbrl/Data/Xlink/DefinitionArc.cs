/*
 * A definition arc that also reads the dimension attributes targetRole and closed from the xbrldt
 * namespace, after the base XLink attributes. A missing closed attribute gives false, and a null
 * element throws before anything is parsed.
 */
using System;
using System.Xml.Linq;

namespace DraneTia.Xbrl.Data.Xlink
{
    class DefinitionArc : Arc
    {
        public string TargetRole { get; set; }
        public bool Closed { get; set; }

        protected override void ParseElement(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            base.ParseElement(element);
            XNamespace xns = Data.Xml.Namespaces.Xbrlt;
            TargetRole = (string)element.Attribute(xns + "targetRole");
            Closed = (bool?)element.Attribute(xns + "closed") ?? default(bool);
        }
    }
}
