/*
 * Base for units: each new instance takes the next number from one static counter shared by all
 * subclasses, giving Ids UNIT1, UNIT2 and so on. By default two units are equal only when they are
 * the same object.
 */
#region

using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml.Linq;

#endregion

namespace DraneTia.Xbrl.Data.Instances;

[ComVisible(true)]
public abstract class Unit
{
    private static int _lastId;

    protected Unit()
    {
        _lastId++;
        Id = $"UNIT{_lastId.ToString(CultureInfo.InvariantCulture)}";
    }

    public string Id { get; set; }

    internal abstract XElement CreateElement(XElement root);

    internal virtual bool UnitEquals(Unit unit)
    {
        return this == unit;
    }
}
