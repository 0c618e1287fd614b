/*
 * Builds one presentation tree from the presentation linkbase document at Uri and adds it to the
 * Presentation given to the constructor. Roles whose URI matches Role supply the description, role
 * URI and id. Arc sources that are never arc targets become roots at Weight 1. The tree then grows
 * level by level, and each new child is checked against its ancestors' arcs so that a cyclic
 * linkbase throws RecursivePresentationException instead of looping forever.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Xml.Linq;

using DraneTia.Xbrl.Data.Linkbase;
using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Xbrl.Data.Xml;
using DraneTia.Xbrl.Data.Xlink;

namespace DraneTia.Xbrl.Data {

	internal class PresentationFactory : LinkbaseFactory {

		#region -----------------------------| Protected properties |--------------

		/// <summary>
		/// Gets or sets the presentation.
		/// </summary>
		/// <value>The presentation.</value>
		private Presentation Presentation { get; set; }

		#endregion

		#region -----------------------------| Public methods |--------------------

		/// <summary>
		/// Initializes a new instance of the <see cref="PresentationFactory"/> class.
		/// </summary>
		/// <param name="presentation">The presentation.</param>
		/// <param name="uri">The URI.</param>
		/// <param name="role">The role.</param>
		public PresentationFactory(Presentation presentation, Uri uri, string role) 
			: base(presentation, uri, "presentationLink", role) {

			this.Presentation = presentation;
		}

		/// <summary>
		/// Processes the presentation linkbase ref.
		/// </summary>
		public void ProcessPresentationLinkbaseRef() {

			var doc = XDocumentFactory.GetXDocument(Uri, true);

			XNamespace linkNameSpace = Namespaces.Linkbase;
			var roleRefs = doc.Descendants(linkNameSpace + "roleRef").Select(ParseRoleRef).Where(rr => rr.RoleURI == Role).ToList();
			foreach (var roleRef in roleRefs) {
				// When several roleRefs match, each one overwrites the values, so the last wins;
				// null description or role URI keeps the earlier value, but Id is always
				// overwritten.
				Presentation.Description = LoadDescription(roleRef) ?? Presentation.Description;
				Presentation.RoleURI = roleRef.RoleURI ?? Presentation.RoleURI;
				Presentation.Id = GetIdOfDescription(roleRef);
			}

			var presentationArcNodes = this.GetArcs<PresentationArc>(doc, "presentation");

			var rootElements = FindRootLabels(presentationArcNodes);

			var elements = new List<PresentationElement>();

			foreach (var el in rootElements) {
				(el as BaseElement).Weight = 1;
				var pe = new PresentationElement(Presentation, el);
				elements.Add(pe);

				// Falls back to the first root's id only when no roleRef produced one.
				if (Presentation.Id == null) {
					Presentation.Id = el.Id;
				}
			}

			// Count is re-read on each pass because children are appended during the loop, so
			// every added element is later visited as a parent; a foreach would fail on the
			// modified list.
			for (int i = 0; i < elements.Count; i++) {
				var parentElement = elements[i];
				var childArcsOfElement = presentationArcNodes.Where(ca => ca.FromElement == parentElement.Element);
				foreach (var childArc in childArcsOfElement) {
					var childElement = new PresentationElement(Presentation, childArc, parentElement);
					// Runs before the child is added, so a repeated arc stops the build instead of
					// letting the list grow without end.
					CheckForRecursion(parentElement, childArc);
					elements.Add(childElement);
				}
			}

			Presentation.AddRange(elements);
		}

		/// <summary>
		/// Finds the root labels.
		/// </summary>
		/// <param name="presentationArcNodes">The presentation arc nodes.</param>
		/// <returns></returns>
		protected static List<IElement> FindRootLabels(List<PresentationArc> presentationArcNodes) {

			// Example: arcs A→B and B→C give targets {B, C}, so only A is a root; roots are
			// ordered by arc Order, then name, and duplicates are removed.
			var toHrefs = presentationArcNodes.
				Select(pa => pa.ToElement.Href.ToString()).
				Distinct().ToList();
			return presentationArcNodes.
				Where(pa => !toHrefs.Contains(pa.FromElement.Href.ToString())).
				OrderBy(pa => pa.Order).
				ThenBy(pa => pa.FromElement.Name).
				Select(pa => pa.FromElement).Distinct().ToList();

		}

		/// <summary>
		/// Checks for recursion.
		/// </summary>
		/// <param name="parentElement">The parent element.</param>
		/// <param name="childArc">The child arc.</param>
		void CheckForRecursion(PresentationElement parentElement, PresentationArc childArc) {
			// The walk starts at the parent's parent and climbs to the root, comparing each stored
			// arc with the new one.
			var current = parentElement.Parent;
			while (current != null) {
				if (current.PresentationArc == childArc) {
					throw new RecursivePresentationException(string.Format(CultureInfo.CurrentCulture,
						"Recursion on presentation '{0}' at element '{1}'",
						Presentation.Description,
						childArc.From));
				}

				current = current.Parent;
			}
		}

		RoleRef ParseRoleRef(XElement el) => RoleRef.Parse(el, Uri);

		#endregion
	}
}
