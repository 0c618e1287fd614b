/*
 * Models a hypercube as a flat list of HypercubeElement nodes linked by Parent, and derives domain
 * members, dimensions and dimension members from that tree. AddRange fills the lists by runtime
 * type. GetRootElements and GetChildElements rebuild the tree by scanning Parent links, sorted by
 * arc Order. ExplodeMembersWithDomains runs a recursive cartesian product over the dimensions,
 * calling MembersForDimension for each one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DraneTia.Xbrl.Data.Linkbase;
using DraneTia.Xbrl.Data.Xlink;

namespace DraneTia.Xbrl.Data.Xbrl
{
    [System.Diagnostics.DebuggerDisplay("Hypercube: {Role} {Description}")]
    public class Hypercube : LinkItem
    {
        public Hypercube(Taxonomy taxonomy, string description, string role)
            : base(taxonomy, description)
        {
            this.Role = role;
            this.Arcs = new List<DefinitionArc>();
            this.HypercubeElements = new List<HypercubeElement>();
        }

        public string Role { get; set; }
        internal List<DefinitionArc> Arcs { get; private set; }
        internal List<HypercubeElement> HypercubeElements { get; private set; }

        public HypercubeElement[] RootElements
        {
            get
            {
                return GetRootElements().ToArray();
            }
        }

        public HypercubeElement[] DomainMembers
        {
            get
            {
                // Keeps elements whose substitution group local name is "item", sorts them by
                // Order, then keeps the first per Id, so an element reached by several arcs
                // appears once with its lowest Order; the array is rebuilt on each read.
                return HypercubeElements.Where(he => he.SchemaSetting.XmlSchemaElement.SubstitutionGroup.Name == "item").OrderBy(he => he.Order).GroupBy(he => he.Id).Select(g => g.First()).ToArray();
            }
        }

        public HypercubeElement[] Dimensions
        {
            get
            {
                // Uses the same deduplication as DomainMembers; this order fixes each dimension's
                // slot in ExplodedDomainMember.Dimensions.
                return HypercubeElements.Where(he => he.Type == "dimensionItem" || he.Type == "*").OrderBy(he => he.Order).GroupBy(he => he.Id).Select(g => g.First()).ToArray();
            }
        }

        /// <summary>
        /// Takes direct children typed domainMemberItem and every grandchild, then, for a typed
        /// dimension, either the dimension itself or one entry per enumeration value; duplicates
        /// are kept.
        /// </summary>
        public DimensionElement[] MembersForDimension(HypercubeElement dimension)
        {
            var result = new List<DimensionElement>();
            var children = GetChildElements(dimension);
            foreach (var item in children)
            {
                if (item.SchemaSetting.XmlSchemaElement.SubstitutionGroup.Name == "domainMemberItem")
                {
                    result.Add(DimensionElement.ForMember(item));
                }

                // Grandchildren are added even when their parent child was skipped; deeper levels
                // are never visited.
                var grandChildren = GetChildElements(item);
                foreach (var grandChild in grandChildren)
                {
                    result.Add(DimensionElement.ForMember(grandChild));
                }
            }

            if (!string.IsNullOrEmpty(dimension.TypedDomainRef))
            {
                var baseElement = dimension.Element as BaseElement;
                if (string.IsNullOrEmpty(baseElement.EnumerationValues))
                {
                    result.Add(DimensionElement.ForMember(dimension));
                }
                else
                {
                    // For example, "A|B|C" yields three entries, all tied to the same dimension.
                    var enums = baseElement.EnumerationValues.Split('|');
                    foreach (var item in enums)
                    {
                        result.Add(DimensionElement.ForEnumeration(dimension, item));
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Each item goes into every list whose type it matches, so a HypercubeElement, being an
        /// IElement, lands in both Elements and HypercubeElements; other types are ignored.
        /// </summary>
        internal override void AddRange(IEnumerable range)
        {
            foreach (var item in range)
            {
                AddItem(item);
            }
        }

        private void AddItem(object item)
        {
            var elementItem = item as IElement;
            if (elementItem != null)
            {
                Elements.Add(elementItem);
            }

            var definitionArc = item as DefinitionArc;
            if (definitionArc != null)
            {
                Arcs.Add(definitionArc);
            }

            var hypercubeElement = item as HypercubeElement;
            if (hypercubeElement != null)
            {
                HypercubeElements.Add(hypercubeElement);
            }
        }

        internal List<HypercubeElement> GetRootElements()
        {
            return HypercubeElements.Where(pe => pe.Parent == null).OrderBy(pe => pe.Order).ToList();
        }

        internal List<HypercubeElement> GetChildElements(HypercubeElement node)
        {
            // Compares Parent by reference, so only this exact node instance finds its children;
            // the whole list is scanned on each call.
            return HypercubeElements.Select(pe => new { pe, parent = pe.Parent }).Where(a => a.parent != null && a.parent == node).OrderBy(a => a.pe.Order).Select(a => a.pe).ToList();
        }

        /// <summary>
        /// With dimensions of 3 and 2 members, each domain member yields 6 entries; a dimension
        /// with no members yields nothing at all, and no dimensions yields one entry per domain
        /// member with an empty array.
        /// </summary>
        public ExplodedDomainMember[] ExplodeMembersWithDomains()
        {
            var result = new List<ExplodedDomainMember>();
            var domainMembers = this.DomainMembers;
            foreach (var item in domainMembers)
            {
                // One scratch buffer per domain member, overwritten slot by slot during the
                // recursion.
                var values = new DimensionElement[this.Dimensions.Length];
                this.Process(result, item, 0, values);
            }

            return result.ToArray();
        }

        void Process(List<ExplodedDomainMember> result, HypercubeElement domainMember, int dimensionIndex, DimensionElement[] values)
        {
            if (dimensionIndex < values.Length)
            {
                var dimension = Dimensions[dimensionIndex];
                var members = MembersForDimension(dimension);
                foreach (var membersItem in members)
                {
                    values[dimensionIndex] = membersItem;
                    Process(result, domainMember, dimensionIndex + 1, values);
                }

                return;
            }

            var ed = new ExplodedDomainMember { DomainMember = domainMember, Dimensions = new DimensionElement[values.Length] };
            // Copied because later iterations overwrite the buffer; storing it directly would
            // leave every entry holding the last combination.
            values.CopyTo(ed.Dimensions, 0);
            result.Add(ed);
        }
    }
}
