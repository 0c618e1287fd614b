/*
 * Wraps an IElement as a node in a Hypercube tree, adding the arc that reached it, its Order, its
 * Parent and its own settable Weight. Almost every property and method forwards to the wrapped
 * element. Children instead asks the owning Hypercube to scan its list for nodes whose Parent is
 * this exact instance, so the tree exists only through those Parent references.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using DraneTia.Xbrl.Data.Linkbase;
using DraneTia.Xbrl.Data.Xlink;

namespace DraneTia.Xbrl.Data.Xbrl
{
    [System.Diagnostics.DebuggerDisplay("HypercubeElement: {Id}")]
    public class HypercubeElement : IElement
    {
        /// <summary>
        /// Used for nodes not reached through an arc: Parent stays null, so GetRootElements treats
        /// the node as a root, and Order defaults to 0.
        /// </summary>
        internal HypercubeElement(Hypercube hypercube, IElement element)
        {
            if (hypercube == null)
            {
                throw new ArgumentNullException("hypercube");
            }

            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            Hypercube = hypercube;
            this.Element = element;
        }

        /// <summary>
        /// Wraps the arc's target element; a null arc throws NullReferenceException while
        /// arc.ToElement is read, and a null target throws ArgumentNullException from the chained
        /// constructor.
        /// </summary>
        internal HypercubeElement(Hypercube hypercube, Arc arc, HypercubeElement parent)
            : this(hypercube, arc.ToElement)
        {
            Order = arc.Order;
            Arc = arc;
            Parent = parent;
            ArcRole = arc.ArcRole;
            Use = arc.Use;
        }

        internal Hypercube Hypercube { get; set; }
        internal IElement Element { get; set; }
        internal Arc Arc { get; set; }
        /// <summary>
        /// Sort key for roots, children, DomainMembers and Dimensions, copied from the arc.
        /// </summary>
        internal double Order { get; set; }
        /// <summary>
        /// Read by Hypercube.GetChildElements to rebuild the tree; null marks a root.
        /// </summary>
        internal HypercubeElement Parent { get; set; }
        internal string ArcRole { get; set; }
        internal ArcUse Use { get; set; }

        public string Id
        {
            get { return Element.Id; }
        }

        public string Name
        {
            get { return Element.Name; }
        }

        public string Description
        {
            get { return Element.Description; }
        }

        public XName XName
        {
            get { return Element.XName; }
        }

        public XmlQualifiedName QName
        {
            get { return Element.QName; }
        }

        public string Type
        {
            get { return Element.Type; }
        }

        public string NamespacePrefix
        {
            get { return Element.NamespacePrefix; }
        }

        public string NamespaceName
        {
            get { return Element.NamespaceName; }
        }

        public string DataType
        {
            get { return Element.DataType; }
        }

        public string DataTypeName
        {
            get { return Element.DataTypeName; }
        }

        public string BalanceType
        {
            get { return Element.BalanceType; }
        }

        /// <summary>
        /// Unlike the surrounding properties, Weight is stored on this node and not read from the
        /// wrapped element.
        /// </summary>
        public decimal Weight { get; set; }

        public string PeriodType
        {
            get { return Element.PeriodType; }
        }

        /// <summary>
        /// A non-empty value makes Hypercube.MembersForDimension add typed entries for this
        /// dimension.
        /// </summary>
        public string TypedDomainRef
        {
            get { return Element.TypedDomainRef; }
        }

        public bool Nillable
        {
            get
            {
                return Element.Nillable;
            }
        }

        public decimal MinOccurs
        {
            get
            {
                return Element.MinOccurs;
            }
        }

        public decimal MaxOccurs
        {
            get
            {
                return Element.MaxOccurs;
            }
        }

        /// <summary>
        /// Gets the taxonomy where element is defined.
        /// </summary>
        public Uri SchemaHref
        {
            get { return Element.SchemaHref; }
        }

        /// <summary>
        /// Gets the location where net element is located within taxonomy.
        /// </summary>
        public Uri Href
        {
            get { return Element.Href; }
        }

        public ElementSchemaSettings SchemaSetting
        {
            get { return Element.SchemaSetting; }
        }

        public IElement[] Children
        {
            get
            {
                // Each read rescans the whole hypercube list and returns a new array of direct
                // children only.
                return Hypercube.GetChildElements(this).ToArray();
            }
        }

        /// <summary>
        /// Gets label for net element recorded in Standard Role Description as specified by language parameter.
        /// </summary>
        /// <param name="language">Language for description.</param>
        /// <returns>Label of element.</returns>
        public string GetDescription(string language)
        {
            return Element.GetDescription(language);
        }

        public string GetDescriptionByRole(string language, string role)
        {
            return Element.GetDescriptionByRole(language, role);
        }

        public object GetProperty(string name)
        {
            // Passes this wrapper, not the wrapped Element, to the static lookup.
            return BaseElement.GetProperty(name, this);
        }

        public ReferenceDetails[] GetReferences()
        {
            return Element.GetReferences();
        }

        public bool IsTuple()
        {
            return Element.IsTuple();
        }

        public bool IsAbstract()
        {
            return Element.IsAbstract();
        }

        public bool IsEnumeration()
        {
            return Element.IsEnumeration();
        }
    }
}
