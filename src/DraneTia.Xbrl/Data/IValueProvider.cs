/*
 * Provides data for an instance document: contexts and units are created on the document, and then
 * tuple contents and item values are looked up for each element.
 */
using System.Collections;
using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Data.Xbrl;

namespace DraneTia.Xbrl.Data;

public interface IValueProvider
{
	void GenerateContexts(InstanceDocument document);

	void GenerateUnits(InstanceDocument document);

	IEnumerable GetTupleValues(IElement element, object context);

	bool TryGetValue(IElement el, Context ctx, Unit unit, object context, out object value);
}
