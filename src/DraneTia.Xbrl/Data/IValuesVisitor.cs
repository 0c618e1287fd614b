/*
 * Callbacks for walking the elements of an instance document, with one callback for tuples and one
 * for elements that have a value.
 */
using DraneTia.Xbrl.Data.Xbrl;

namespace DraneTia.Xbrl.Data;

public interface IValuesVisitor
{
	void VisitTupleElement(IElement element, InstanceDocumentVisitorContext context);

	void VisitValueElement(IElement element, object value, InstanceDocumentVisitorContext context);
}
