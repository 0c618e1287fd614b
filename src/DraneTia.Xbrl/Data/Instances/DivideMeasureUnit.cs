/*
 * Serializes a ratio unit as xbrli:unit with a divide child that holds numerator and denominator
 * measure lists.
 */
using System.Collections.ObjectModel;
using System.Xml.Linq;
using DraneTia.Xbrl.Data.Xml;

namespace DraneTia.Xbrl.Data.Instances
{
	public sealed class DivideMeasureUnit : Unit
	{
		public ReadOnlyCollection<string> UnitNumerator { get; set; }
		public ReadOnlyCollection<string> UnitDenominator { get; set; }

		internal override XElement CreateElement(XElement root)
		{
			var result = new XElement(Namespaces.Xbrli + "unit");
			result.Add(new XAttribute("id", Id));

			var divide = new XElement(Namespaces.Xbrli + "divide");
			result.Add(divide);

			// Each side is written only when it has measures, while divide is always written; with
			// both lists empty the unit holds an empty divide.
			if (UnitNumerator.Count > 0)
			{
				var unitNumerator = new XElement(Namespaces.Xbrli + "unitNumerator");
				divide.Add(unitNumerator);
				// Measure strings are written as element text unchanged, so prefixed names rely on
				// declarations made elsewhere in the document.
				foreach (var item in UnitNumerator)
				{
					var element = new XElement(Namespaces.Xbrli + "measure", item);
					unitNumerator.Add(element);
				}
			}

			if (UnitDenominator.Count > 0)
			{
				var unitDenominator = new XElement(Namespaces.Xbrli + "unitDenominator");
				divide.Add(unitDenominator);
				foreach (var item in UnitDenominator)
				{
					var element = new XElement(Namespaces.Xbrli + "measure", item);
					unitDenominator.Add(element);
				}
			}
			return result;
		}
	}
}
