/*
 * Checks an instance document against the taxonomy's calculation relationships and returns one
 * message per failed summation. Validate passes each root of each calculation to
 * ValidateContainer, which finds the root's values at the top level and then repeats the search
 * inside every tuple. For each root value, InnerCalculator adds up the weighted child values with
 * the same context and unit, found at any tuple depth, and compares the sum with the root.
 */
using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Xbrl.Properties;

namespace DraneTia.Xbrl.Data.Validation.Calculations
{
	public class CalculationValidator : IInstanceValidator
	{
		public bool AppliesTo(InstanceDocument document)
		{
			if (document == null)
				throw new ArgumentNullException("document");
			return document.Taxonomy.CalculationsList.Count > 0;
		}

		public IList<string> Validate(InstanceDocument document)
		{
			if (document == null)
				throw new ArgumentNullException("document");
			List<string> result = new List<string>();
			foreach (Calculation calculation in document.Taxonomy.CalculationsList)
			{
				foreach (CalculationElement root in calculation.RootElements)
				{
					ValidateContainer(document, root, result);
				}
			}
			return result;
		}

		private static void ValidateContainer(ValueContainer document, CalculationElement item, List<string> result)
		{
			var documentValues = document.Values;

			// Search all values with the same essence (i.e. the same element in the same context)
			// Doing this we will find the values belonging to the different domain members
			foreach (var element in (from v in documentValues.Select(v => new { v, iv = v as InstanceValueItem })
									 where v.iv != null && v.v.Element.XName == item.XName
									 select new { v.iv.Unit, v.iv.Context, item.XName })
										.Distinct().ToList())
			{
				// Takes the first value with this context, unit and name; nil roots are not
				// checked.
				var actualValue = documentValues.Where(v => v.Context == element.Context && v.Element.XName == element.XName && (v as InstanceValueItem).Unit == element.Unit).First() as InstanceValueItem;
				if (actualValue != null && !actualValue.IsNill)
				{
					InnerCalculator innerCalculator = new InnerCalculator(actualValue);
					innerCalculator.Calculate(item.Children, documentValues);
					if (innerCalculator.IsInvalid())
					{
						result.Add(Resources.InvalidCalculation);
					}
				}
			}

			// Recursive process the sub containers: tuples
			foreach (ValueItem value in documentValues)
			{
				if (value is TupleValueItem tuple)
				{
					// The same calculation root is checked again inside each tuple's own value
					// container.
					ValidateContainer(tuple.Value, item, result);
				}
			}
		}

		private class InnerCalculator
		{
			private readonly InstanceValueItem _root;
			private readonly Context _context;
			private readonly Unit _unit;

			public InnerCalculator(InstanceValueItem root)
			{
				_root = root;
				_context = root.Context;
				_unit = root.Unit;
				// Precision starts at the root's and only goes down as children are counted.
				InferredPrecision = root.InferredPrecision;
			}

			public decimal Sum { get; private set; }

			public int InferredPrecision { get; private set; }

			public bool ChildFound { get; private set; }

			public bool Cancel { get; private set; }

			internal void Calculate(IElement[] elements, ValueItem[] documentValues)
			{
				// Each element must be a CalculationElement, or the foreach cast throws.
				foreach (CalculationElement child in elements)
				{
					CalculateSum(documentValues, child);
				}
			}

			internal int CompareTo()
			{
				int result = 0;
				// When no child value was found or the sum was cancelled, this yields 0, so such a
				// root is never reported as invalid.
				if (ChildFound && !Cancel)
				{
					result = _root.CompareTo(Sum);
				}
				return result;
			}

			internal bool IsInvalid()
			{
				return CompareTo() != 0;
			}

			private void CalculateSum(ValueItem[] documentValues, CalculationElement child)
			{
				// Search inside tuples
				foreach (ValueItem value in documentValues)
				{
					if (value is TupleValueItem tuple)
					{
						CalculateSum(tuple.Value.Values, child);
					}
				}
				// Matches are counted per container, so a child found once here and once inside a
				// tuple adds to Sum twice without cancelling.
				var query = (from value in documentValues
							 let instanceValue = value as InstanceValueItem
							 where instanceValue != null && instanceValue.Element.XName == child.XName && instanceValue.Context.ContextEquals(_context) && instanceValue.Unit.UnitEquals(_unit)
							 select new { instanceValue.Context, instanceValue.Unit, child.XName }).ToList();
				if (query.Count != 0)
				{
					if (query.Count > 1)
					{
						// Cancel because the arguments are duplicated
						Cancel = true;
						return;
					}
					// The single match is looked up again with == on context and unit; a nil or
					// non-decimal value is skipped.
					InstanceValueItem childValue = documentValues.Where(value => value.Context == query[0].Context && value.Element.XName == query[0].XName && (value as InstanceValueItem).Unit == query[0].Unit).First() as InstanceValueItem;
					if (childValue != null && !childValue.IsNill && childValue.Unit.UnitEquals(_unit) && childValue.Value is decimal)
					{
						// For example, children with rounded values 60 and 45 and weights 1 and -1
						// give a Sum of 15.
						Sum += childValue.RoundPrecisionValue * child.Weight;
						InferredPrecision = Math.Min(InferredPrecision, childValue.InferredPrecision);
						ChildFound = true;
					}
				}
			}
		}
	}
}
