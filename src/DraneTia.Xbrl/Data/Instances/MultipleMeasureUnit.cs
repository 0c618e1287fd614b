/*
 * Writes a unit whose measures appear as sibling xbrli:measure elements directly under xbrli:unit,
 * one for each entry of Measures in array order.
 */
using DraneTia.Xbrl.Data.Xml;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace DraneTia.Xbrl.Data.Instances
{
	[ComVisible(true)]
	public sealed class MultipleMeasureUnit : Unit
	{
		public string[] Measures { get; set; }

		internal override XElement CreateElement(XElement root)
		{
			var result = new XElement(Namespaces.Xbrli+ "unit");
			result.Add(new XAttribute("id", Id));
			
			// An empty array yields a unit with no measure element.
			foreach (var item in Measures)
			{
				var element = new XElement(Namespaces.Xbrli + "measure", item);
				result.Add(element);
			}

			return result;
		}
	}
}
