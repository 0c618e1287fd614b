/*
 * Abstract base that ties a required taxonomy and a description to a list of elements, which
 * starts empty and which subclasses fill through AddRange.
 */
using System.Runtime.InteropServices;
using DraneTia.Xbrl.Data.Xbrl;

namespace DraneTia.Xbrl.Data.Linkbase
{
	[ComVisible(true)]
	public abstract class LinkItem
	{
		protected LinkItem(Taxonomy taxonomy, string description)
		{
			if (taxonomy == null)
			{
				throw new ArgumentNullException("taxonomy");
			}
			Taxonomy = taxonomy;
			Description = description;
			Elements = new List<IElement>();
		}

		public IList<IElement> Elements { get; private set; }

		public Taxonomy Taxonomy { get; set; }

		public string Description { get; internal set; }

		internal abstract void AddRange(System.Collections.IEnumerable range);
	}
}
