/*
 * Holds one XLink arc read from an XML element. The static Parse methods create the object and
 * then run the virtual ParseElement, so subclasses such as DefinitionArc read their own attributes
 * after the base ones.
 */
using DraneTia.Xbrl.Data.Xbrl;
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;

namespace DraneTia.Xbrl.Data.Xlink
{
    [DebuggerDisplay("Arc: {From} => {To} = ({ArcRole})")]
    class Arc
    {
        public string ArcRole { get; private set; }

        public string From { get; private set; }

        public string To { get; private set; }

        /// <summary>
        /// ParseElement never sets FromElement or ToElement; they stay null until a caller assigns
        /// them.
        /// </summary>
        public IElement FromElement { get; set; }

        public IElement ToElement { get; set; }

        public string Type { get; private set; }

        public double Order { get; private set; }

        public ArcUse Use { get; private set; }

        public int Priority { get; private set; }

        internal static Arc Parse(XElement element)
        {
            return Parse<Arc>(element);
        }

        internal static T Parse<T>(XElement element) where T : Arc, new()
        {
            var arc = new T();
            arc.ParseElement(element);
            return arc;
        }

        protected virtual void ParseElement(XElement element)
        {
            XNamespace xns = Data.Xml.Namespaces.Xlink;

            ArcRole = (string)element.Attribute(xns + "arcrole");
            From = (string)element.Attribute(xns + "from");
            To = (string)element.Attribute(xns + "to");
            Type = (string)element.Attribute(xns + "type");
            // A missing order gives 1 and a missing priority gives 0. A present but non-numeric
            // value makes the cast throw.
            Order = (double?)element.Attribute("order") ?? 1;
            Priority = (int?)element.Attribute("priority") ?? default(int);
            // Enum.Parse is case-sensitive here, so a use value matching no ArcUse member name
            // throws. A missing attribute becomes optional.
            Use = (ArcUse)Enum.Parse(typeof(ArcUse), (string)element.Attribute("use") ?? ArcUse.optional.ToString());
        }
    }
}
