/*
 * Lets each validator decide whether it handles a document before it returns its messages.
 */
using System.Collections.Generic;
using DraneTia.Xbrl.Data.Instances;

namespace DraneTia.Xbrl.Data.Validation;

internal interface IInstanceValidator
{
	bool AppliesTo(InstanceDocument document);

	IList<string> Validate(InstanceDocument document);
}
