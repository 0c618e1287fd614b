/*
 * Describes one dimension member or enumeration value taken from a hypercube node. The constructor
 * walks up the parent chain to the nearest node whose arc role is hypercube-dimension and records
 * that node's name and namespace as the axis; if no such node exists, both stay null. For explicit
 * members the name comes from the node itself, and for typed members it comes from the typed
 * domain reference. The ForEnumeration factories skip both paths and set name and description from
 * the values they are given.
 */
using System;
using System.Diagnostics;

namespace DraneTia.Xbrl.Data.Xbrl;

[DebuggerDisplay("{Description}")]
public class DimensionElement
{
    private DimensionElement(HypercubeElement hypercubeElement, bool isEnumeration)
    {
        var currentHypercube = hypercubeElement;

        // The walk starts at the given node, so a node that is itself the dimension becomes its
        // own axis.
        while (currentHypercube != null && currentHypercube.ArcRole != ArcRoles.HypercubeDimension)
        {
            currentHypercube = currentHypercube.Parent;
        }

        if (currentHypercube != null)
        {
            AxisName = currentHypercube.Name;
            AxisNamespaceName = currentHypercube.NamespaceName;
        }

        // IsTypedMember is computed for enumerations too, even though they never use the typed
        // path.
        IsTypedMember = !string.IsNullOrEmpty(hypercubeElement.TypedDomainRef);

        if (!isEnumeration)
        {
            if (IsTypedMember)
            {
                //e.g. //xbrl/xmlns:typedMember/@dimension
                ProcessTypedMember(hypercubeElement);
            }
            else
            {
                //e.g. //xbrl/a/xmlns:segment/xmlns:explicitMember/@dimension
                Name = hypercubeElement.Name;
                NamespaceName = hypercubeElement.NamespaceName;
                NamespacePrefix = hypercubeElement.NamespacePrefix;
                Description = hypercubeElement.Description;
            }
        }

        IsEnumeration = isEnumeration;
    }

    public string Name { get; private set; }

    public string NamespaceName { get; private set; }

    public string NamespacePrefix { get; set; }

    public string Description { get; private set; }

    public bool IsEnumeration { get; private set; }

    public bool IsTypedMember { get; private set; }

    public string AxisName { get; private set; }

    public string AxisNamespaceName { get; private set; }

    public static DimensionElement ForMember(HypercubeElement domain) => new(domain, false);

    /// <summary>
    /// The value is used as both the name and the description. Namespace name and prefix stay unset
    /// for enumerations.
    /// </summary>
    public static DimensionElement ForEnumeration(HypercubeElement dimension, string value)
    {
        return new DimensionElement(dimension, true)
        {
            Description = value,
            Name = value
        };
    }

    public static DimensionElement ForEnumeration(HypercubeElement dimension, string value, string description)
    {
        return new DimensionElement(dimension, true)
        {
            Description = description,
            Name = value
        };
    }

    private void ProcessTypedMember(HypercubeElement hypercubeElement)
    {
        var refValue = hypercubeElement.TypedDomainRef;
        // Example: a reference ending in "#abc_Name" gives fragment "abc_Name", then prefix "abc"
        // and name "Name". The split limit of 2 keeps later underscores in the name, so
        // "abc_My_Name" yields "My_Name". With no '#' or no underscore, name, prefix and
        // description all stay null.
        var refParts = refValue.Split('#');

        if (refParts.Length > 1)
        {
            var fragment = refParts[1];
            var fragmentParts = fragment.Split('_', 2);

            if (fragmentParts.Length > 1)
            {
                Name = fragmentParts[1];
                NamespacePrefix = fragmentParts[0];
                Description = hypercubeElement.Description;
            }
        }
    }
}
