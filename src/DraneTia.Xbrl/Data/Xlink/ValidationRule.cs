/*
 * A locator that carries a validation rule. After the base locator attributes are read, the rule
 * expression is the element's full text content. The grouping role, context nodes, message and
 * name come from unqualified attributes.
 */
using DraneTia.Xbrl.Data.Xml;
using DraneTia.Xbrl.Properties;
using System;
using System.Xml.Linq;

namespace DraneTia.Xbrl.Data.Xlink
{
    class ValidationRule : Locator
    {
        public string Expression { get; set; }
        public string ContextGroupingRole { get; set; }
        public string ContextNodes { get; set; }
        public string Message { get; set; }
        public string Name { get; set; }
        protected override void ParseElement(XElement element)
        {
            base.ParseElement(element);
            Expression = element.Value;
            ContextGroupingRole = (string)element.Attribute("contextGroupingRole");
            ContextNodes = (string)element.Attribute("contextNodes");
            Message = (string)element.Attribute("message");
            Name = (string)element.Attribute("name");
        }
    }
}
