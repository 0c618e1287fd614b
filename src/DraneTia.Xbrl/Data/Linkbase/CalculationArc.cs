/*
 * Calculation arc that adds a decimal weight to the base arc parsing, using 1 when the weight
 * attribute is absent.
 */
using System.Xml.Linq;
using DraneTia.Xbrl.Data.Xlink;

namespace DraneTia.Xbrl.Data.Linkbase
{
	internal sealed class CalculationArc : Arc
	{
		public decimal Weight { get; set; }

		protected override void ParseElement(XElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			base.ParseElement(element);
			Weight = (decimal?)element.Attribute("weight") ?? 1;
		}
	}
}
