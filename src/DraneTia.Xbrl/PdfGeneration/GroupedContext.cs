/*
 * Wraps a list of contexts that the report shows together as one value column.
 */
using System.Collections.Generic;
using DraneTia.Xbrl.Data.Instances;

namespace DraneTia.Xbrl.PdfGeneration;

public class GroupedContext(List<Context> contexts)
{
    private IList<Context> _contexts = contexts;

    public IList<Context> Contexts => _contexts;
}
