/*
 * Context whose period runs from StartDate to EndDate. ContextEquals extends the base comparison
 * with both dates. AddPeriod appends an xbrli:period holding startDate, then endDate, after
 * whatever the base class writes.
 */
#region

using System;
using System.Collections.Generic;
using System.Xml.Linq;
using DraneTia.Xbrl.Data.Xml;

#endregion

namespace DraneTia.Xbrl.Data.Instances;

public sealed class PeriodContext : Context
{
    internal PeriodContext(Dictionary<string, XNamespace> namespaces) : base(namespaces)
    {
    }

    public DateTime StartDate { get; set; }

    public DateTime EndDate { get; set; }

    internal override bool ContextEquals(Context obj)
    {
        if (this == obj)
        {
            return true;
        }

        // Dates matter only once the base comparison has passed; any other Context subtype never
        // equals this one.
        var result = base.ContextEquals(obj);
        if (result)
        {
            if (obj is PeriodContext context)
            {
                result = StartDate == context.StartDate && EndDate == context.EndDate;
            }
            else
            {
                result = false;
            }
        }

        return result;
    }

    protected override void AddPeriod(XElement result)
    {
        // A null target throws before the base writes anything.
        if (result == null)
        {
            throw new ArgumentException("result");
        }

        base.AddPeriod(result);
        var xmlPeriod = new XElement(Namespaces.Xbrli + "period");
        result.Add(xmlPeriod);

        xmlPeriod.Add(new XElement(Namespaces.Xbrli + "startDate", DateToString(StartDate)));
        xmlPeriod.Add(new XElement(Namespaces.Xbrli + "endDate", DateToString(EndDate)));
    }
}
