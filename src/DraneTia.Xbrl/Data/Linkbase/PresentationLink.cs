using DraneTia.Xbrl.Data.Xbrl;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace DraneTia.Xbrl.Data.Linkbase
{
    /// <summary>
    /// Represents a Link Base Presentation Link element.
    /// </summary>
    [ComVisible(true)]
    public abstract class PresentationLink : LinkItem
    {
        #region Public Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="PresentationLink"/> class.
        /// </summary>
        /// <param name="taxonomy">The Taxonomy.</param>
        /// <param name="description">The description.</param>
        protected PresentationLink(Taxonomy taxonomy, string description)
            : base(taxonomy, description)
        {
            // All three lists exist from construction and their setters are private, so they are
            // never null.
            this.PresentationArcs = new List<PresentationArc>();
            this.PresentationElements = new List<PresentationElement>();
            this.Tuples = new List<TupleElement>();
        }
        #endregion //Public Constructors

        #region Public Properties
        /// <summary>
        /// Gets the presentation elements.
        /// </summary>
        /// <value>
        /// The presentation elements.
        /// </value>
        public IList<PresentationElement> PresentationElements { get; private set; }
        /// <summary>
        /// Gets the tuple elements.
        /// </summary>
        /// <value>
        /// The tuple elements.
        /// </value>
        public IList<TupleElement> Tuples { get; private set; }
        /// <summary>
        /// Gets the root elements.
        /// </summary>
        /// <value>
        /// The root elements.
        /// </value>
        public PresentationElement[] RootElements
        {
            // Rebuilt on every read, so changing the returned array does not change the link.
            get { return this.GetRootElements().ToArray(); }
        }
        #endregion //Public Properties

        #region Internal Properties
        /// <summary>
        /// Gets the presentation arcs.
        /// </summary>
        /// <value>
        /// The presentation arcs.
        /// </value>
        internal IList<PresentationArc> PresentationArcs { get; private set; }
        #endregion //Internal Properties

        #region Internal Methods
        /// <summary>
        /// Gets the child elements.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        internal List<PresentationElement> GetChildElements(PresentationElement node)
        {
            // Scans every presentation element on each call. Passing null returns an empty list,
            // not the roots. OrderBy is stable, so siblings with equal Order keep insertion order.
            return this.PresentationElements.Select(
                pe => new { pe, parent = pe.Parent })
                .Where(a => a.parent != null && a.parent == node)
                .OrderBy(a => a.pe.Order).Select(a => a.pe)
                .ToList();
        }
        /// <summary>
        /// Adds a collection of items.
        /// </summary>
        /// <param name="range">The range.</param>
        internal override void AddRange(IEnumerable range)
        {
            // Items that match none of the recognized types are ignored.
            foreach (var item in range)
                this.AddItem(item);
        }
        /// <summary>
        /// Adds a new item...
        /// </summary>
        /// <param name="item">The item.</param>
        private void AddItem(object item)
        {
            // The checks are independent, so an item matching several types lands in each list.
            // Only Elements and the taxonomy's tuples skip items already present; Tuples, arcs and
            // presentation elements accept repeats.
            var element = item as BaseElement;
            if (element != null && !this.Elements.Contains(element))
                this.Elements.Add(element);
            var tuple = item as TupleElement;
            if (tuple != null)
            {
                this.Tuples.Add(tuple);
                if (!this.Taxonomy.Tuples.Contains(tuple))
                    this.Taxonomy.Tuples.Add(tuple);
            }
            var arc = item as PresentationArc;
            if (arc != null)
                this.PresentationArcs.Add(arc);
            var pe = item as PresentationElement;
            if (pe != null)
                this.PresentationElements.Add(pe);
        }
        /// <summary>
        /// Gets the elements without a parent, ordered by their order.
        /// </summary>
        /// <returns></returns>
        private List<PresentationElement> GetRootElements()
        {
            // Equal Order values keep insertion order, since OrderBy is stable.
            return this.PresentationElements.Where(
                pe => pe.Parent == null)
                .OrderBy(pe => pe.Order).ToList();
        }
        #endregion //Internal Methods
    }
}
