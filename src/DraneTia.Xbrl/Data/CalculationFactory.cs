/*
 * Builds a calculation tree from one calculation linkbase document and checks it.
 * ProcessCalculationLinkbaseRef loads the document, takes a description from its roleRefs and
 * reads the calculation arcs. It seeds a list with root elements from FindRootLabels, then grows
 * that list breadth-first with one child per matching arc, calling CheckForRecursion before each
 * child is kept. The whole list goes to Calculation and then to ValidateCalculations, which checks
 * weight signs against balance types, forbids zero weights and rejects string-typed items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DraneTia.Xbrl.Data.Linkbase;
using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Xbrl.Data.Xlink;
using DraneTia.Xbrl.Data.Xml;
using DraneTia.Xbrl.Properties;

namespace DraneTia.Xbrl.Data
{
    internal class CalculationFactory : LinkbaseFactory
    {
        public Calculation Calculation { get; private set;}

        public CalculationFactory(Calculation calculation, Uri uri, string role)
            : base(calculation, uri, "calculationLink", role)
        {
            Calculation = calculation;
        }

        internal void ProcessCalculationLinkbaseRef()
        {
            var xdoc = XDocumentFactory.GetXDocument(Uri, true);

            var link = Namespaces.Linkbase;

            var roleRefs = xdoc.Descendants(link + "roleRef").Select(el => RoleRef.Parse(el, Uri)).ToList();

            foreach (var roleRef in roleRefs)
            {
                var description = LoadDescription(roleRef);

                // Every roleRef is consulted with no filter on role. When several yield a
                // description the last non-null one wins, and a null result keeps the earlier
                // value.
                Calculation.Description = description ?? Calculation.Description;
            }

            var calculationArcNodes = GetArcs<CalculationArc>(xdoc, "calculation");

            var calculationElements = FindRootLabels(calculationArcNodes);

            // The list grows inside this loop, and re-reading Count each pass lets every appended
            // child be visited as a parent in turn, giving a breadth-first walk; a foreach would
            // throw on the modification. Without CheckForRecursion a cyclic arc chain would keep
            // this list growing.
            for(int x=0; x<calculationElements.Count; x++)
            {
                var parentElement = calculationElements[x];

                foreach (var calculationArc in calculationArcNodes.Where(ca => ca.FromElement == parentElement.Element))
                {
                    var childCalculationElement = new CalculationElement(Calculation, calculationArc, parentElement);

                    // Runs before the child is added, so a repeated arc aborts the load instead of
                    // entering the list.
                    CheckForRecursion(parentElement, calculationArc);

                    calculationElements.Add(childCalculationElement);
                }
            }

            // Validation runs after the elements are added to Calculation, so a validation
            // exception leaves them in place.
            Calculation.AddRange(calculationElements);

            ValidateCalculations(calculationElements);
        }

        /// <summary>
        /// Roots are from-elements whose href, compared as a string, never occurs as any arc's
        /// to-href. Example: arcs A→B, B→C and A→D give to-hrefs {B, C, D}, so only A qualifies;
        /// its two arcs yield A twice, and Distinct collapses the repeat by the element type's
        /// equality. Roots are ordered by arc Order, then by name, and wrapped without a parent.
        /// </summary>
        protected List<CalculationElement> FindRootLabels(List<CalculationArc> calculationArcNodes)
        {
            var toHrefs = calculationArcNodes.Select(pa => pa.ToElement.Href.ToString()).Distinct().ToList();

            var rootItems = calculationArcNodes
                .Where(pa => !toHrefs.Contains(pa.FromElement.Href.ToString()))
                .OrderBy(pa => pa.Order)
                .ThenBy(pa => pa.FromElement.Name)
                .Select(pa => pa.FromElement)
                .Distinct()
                .ToList();

            var rootElements = new List<CalculationElement>();

            foreach (var rootItem in rootItems)
            {
                var rootElement = new CalculationElement(Calculation, rootItem);

                rootElements.Add(rootElement);
            }

            return rootElements;
        }

        /// <summary>
        /// Matching balances (credit/credit, debit/debit) reject a negative weight, and opposite
        /// balances reject a positive one. For example, a credit parent with a debit child and
        /// weight 1 throws, while weight -1 passes. Balance types other than the exact strings
        /// credit and debit skip the sign check.
        /// </summary>
        private static void ValidateCalculations(List<CalculationElement> calculationElements)
        {
            foreach (var calculationElement in calculationElements)
            {
                foreach (CalculationElement childCalculationElement in calculationElement.Children)
                {
                    var weight = childCalculationElement.Weight;

                    var parentBalanceType = calculationElement.BalanceType;

                    switch (parentBalanceType)
                    {
                        case "credit":
                            switch (childCalculationElement.BalanceType)
                            {
                                case "credit":
                                    if (weight < 0)
                                        throw new InvalidCalculationWeightException(Resources.CalculationCreditCreditNegWeightError);
                                    break;
                                case "debit":
                                    if (weight > 0)
                                        throw new InvalidCalculationWeightException(Resources.CalculationDebitCreditPosWeightError);
                                    break;
                            }
                            break;
                        case "debit":
                            switch (childCalculationElement.BalanceType)
                            {
                                case "credit":
                                    if (weight > 0)
                                        throw new InvalidCalculationWeightException(Resources.CalculationCreditDebitPosWeightError);
                                    break;
                                case "debit":
                                    if (weight < 0)
                                        throw new InvalidCalculationWeightException(Resources.CalculationDebitDebitPosWeight);
                                    break;
                            }
                            break;
                    }

                    // Zero is refused for every pair, including those without a balance type; it
                    // is tested after the sign check, which zero always passes.
                    if (weight == 0)
                    {
                        throw new InvalidCalculationWeightException(Resources.CalculationWeightMustNotBeZero);
                    }

                    // Only children whose arc role starts with the XBRL arc role, ignoring case,
                    // get the data-type check, while any parent with at least one child always
                    // gets it.
                    if (childCalculationElement.ArcRole.StartsWith(ArcRoles.XbrlArcRole, StringComparison.OrdinalIgnoreCase))
                    {
                        ValidateDataType(childCalculationElement);
                    }
                }

                if (calculationElement.Children.Length != 0)
                {
                    ValidateDataType(calculationElement);
                }
            }
        }

        private static void ValidateDataType(CalculationElement element)
        {
            // The comparison is exact and case-sensitive, so only a DataTypeName of precisely
            // String is refused.
            if (element.DataTypeName == "String")
            {
                throw new InvalidCalculationException(Resources.CalculationInvalidDataTypeError);
            }
        }

        /// <summary>
        /// Walks from the parent's parent up to the root and throws if any ancestor's
        /// CalculationArc is this same arc object, compared by reference rather than content. The
        /// parent itself is not compared, so a cycle is reported once the arc would repeat further
        /// up the path.
        /// </summary>
        private void CheckForRecursion(CalculationElement parentElement, CalculationArc childArc)
        {
            for (var ancestor = parentElement.Parent; ancestor != null; ancestor = ancestor.Parent)
            {
                if (ReferenceEquals(ancestor.CalculationArc, childArc))
                {
                    throw new RecursiveCalculationException(string.Format(CultureInfo.CurrentCulture, Resources.CalculationRecursionError, Calculation.Description, childArc.From));
                }
            }
        }
    }
}
