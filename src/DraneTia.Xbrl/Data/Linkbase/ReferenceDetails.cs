using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace DraneTia.Xbrl.Data.Linkbase
{
    /// <summary>
    /// Represents a element containing reference details
    /// </summary>
    [ComVisible(true)]
    public sealed class ReferenceDetails
    {
        /// <summary>
        /// Gets the details.
        /// </summary>
        /// <value>
        /// The details.
        /// </value>
        public IList<ReferenceResource> DetailsList { get; private set; }
        /// <summary>
        /// Gets the details.
        /// </summary>
        /// <value>
        /// The details.
        /// </value>
        public ReferenceDetailItem[] Details
        {
            // New items are built on every read, so editing them leaves DetailsList unchanged. A
            // null Key throws here.
            get 
            {
                var list = new List<ReferenceDetailItem>();
                foreach (var item in this.DetailsList)
                    list.Add(new ReferenceDetailItem() { Key = item.Key.ToString(), Value = item.Value });
                return list.ToArray();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceDetails"/> class.
        /// </summary>
        public ReferenceDetails()
        {
            // Starts empty, so Details returns an empty array rather than throwing.
            this.DetailsList = new List<ReferenceResource>();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceDetails"/> class.
        /// </summary>
        /// <param name="details">The details.</param>
        internal ReferenceDetails(IList<ReferenceResource> details)
        {
            // Copies the list, so later changes to the caller's list do not show here. The
            // resources themselves are shared.
            this.DetailsList = new List<ReferenceResource>(details);
        }
    }
}
