/*
 * Holds the shared helpers that the rule functions use to turn XPath arguments into node sets,
 * numbers and strings. Each helper that reads a real node appends its name to the context's
 * ElementsUsed, so that list must be set before a function runs. When a caller asks for it, an
 * empty node set is replaced by a single placeholder navigator whose value is "0". Results are
 * handed back through a one-pass list iterator. Variables bound through the context return a fixed
 * value.
 */
using System.Diagnostics;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace DraneTia.Xbrl.Data.Validation.XsltFunctions;

internal abstract class XsltContextFunction : IXsltContextFunction
{
    /// <summary>
    /// Subclasses receive the evaluated XPath arguments in call order and return the function
    /// result.
    /// </summary>
    public abstract object? Invoke(XsltContext xsltContext, object?[] args, XPathNavigator? docContext);

    public XPathResultType[] ArgTypes => throw new NotImplementedException();

    public int Maxargs => throw new NotImplementedException();

    public int Minargs => throw new NotImplementedException();

    /// <summary>
    /// Any lets a function return a node set, a number, a string or a boolean.
    /// </summary>
    public XPathResultType ReturnType => XPathResultType.Any;

    /// <summary>
    /// Copies the nodes into a list first, because the source iterator can be walked only once and
    /// the names must be recorded before any padding.
    /// </summary>
    protected static object GetItems(XbrlXsltContext myContext, XPathNodeIterator items, bool addZeroIfEmpty)
    {
        var filteredItems = new List<XPathNavigator>();
        foreach (XPathNavigator item in items)
        {
            filteredItems.Add(item);
        }

        foreach (var item in filteredItems)
        {
            myContext.ElementsUsed!.Add(item.Name);
        }

        // The placeholder is added after names are recorded because its Name throws; for example,
        // no matches with the flag set yields one node whose value is "0".
        if (filteredItems.Count == 0 & addZeroIfEmpty)
        {
            filteredItems.Add(new EmptyXPathNavigator());
        }

        return new MyXPathNodeIterator(filteredItems);
    }

    protected static object GetContextItems(XbrlXsltContext myContext, XPathNodeIterator items, string contextName, bool addZeroIfEmpty)
    {
        // Throws KeyNotFoundException when the context name is not in ContextGroup.
        var contextId = myContext.ContextGroup![contextName];
        var filteredItems = new List<XPathNavigator>();
        foreach (XPathNavigator item in items)
        {
            // Keeps only the facts whose contextRef equals the mapped id.
            if (item.GetAttribute("contextRef", string.Empty) == contextId)
            {
                filteredItems.Add(item);

            }
        }

        foreach (var item in filteredItems)
        {
            myContext.ElementsUsed!.Add(item.Name);
        }

        if (filteredItems.Count == 0 & addZeroIfEmpty)
        {
            filteredItems.Add(new EmptyXPathNavigator());
        }

        return new MyXPathNodeIterator(filteredItems);
    }

    /// <summary>
    /// A double passes through and a node set may hold at most one node; any other argument type,
    /// or an empty set, gives NaN.
    /// </summary>
    protected static double ArgToDouble(XbrlXsltContext myContext, object? arg)
    {
        var result = double.NaN;
        var items = arg as XPathNodeIterator;
        if (arg is double d)
        {
            result = d;
        }
        else if (items != null)
        {
            foreach (XPathNavigator item in items)
            {
                // A second node finds the result already set and throws, so two matching facts
                // fail here.
                if (!double.IsNaN(result))
                {
                    throw new ArgumentException("More than 1 node found", nameof(arg));
                }

                result = item.ValueAsDouble;
                // The placeholder reads as 0 through its Value and is skipped here because its
                // Name throws.
                if (item is not EmptyXPathNavigator)
                {
                    myContext.ElementsUsed!.Add(item.Name);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// A string passes through and a single node gives its text; no node, or any other argument
    /// type, gives an empty string.
    /// </summary>
    protected static string ArgToString(XbrlXsltContext myContext, object? arg)
    {
        var result = string.Empty;
        var items = arg as XPathNodeIterator;
        if (arg is string s)
        {
            result = s;
        }
        else if (items != null)
        {
            foreach (XPathNavigator item in items)
            {
                // Count is checked before a value is read, so a set of two throws on the first
                // pass.
                if (items.Count > 1)
                {
                    throw new ArgumentException("More than 1 node found", nameof(arg));
                }

                result = item.Value;
                myContext.ElementsUsed!.Add(item.Name);
            }
        }

        return result;
    }
}

/// <summary>
/// Binds a prefixed variable name to a fixed value; Evaluate returns Value unchanged on every read.
/// </summary>
public class XsltContextVariable : IXsltContextVariable
{
    public string? Prefix { get; set; }
    public string? Name { get; set; }
    public object? Value { get; set; }

    public object Evaluate(XsltContext xsltContext)
    {
        return Value!;
    }

    public bool IsLocal => throw new NotImplementedException();

    public bool IsParam => throw new NotImplementedException();

    public XPathResultType VariableType => throw new NotImplementedException();
}

/// <summary>
/// Stands in for a missing fact as the number zero; only Value and Clone work, and its other
/// overridden members throw.
/// </summary>
file class EmptyXPathNavigator : XPathNavigator
{
    public override string BaseURI => throw new NotImplementedException();

    public override bool IsEmptyElement => throw new NotImplementedException();

    public override string LocalName => throw new NotImplementedException();

    public override string Name => throw new NotImplementedException();

    public override XmlNameTable NameTable => throw new NotImplementedException();

    public override string NamespaceURI => throw new NotImplementedException();

    public override XPathNodeType NodeType => throw new NotImplementedException();

    public override string Prefix => throw new NotImplementedException();

    public override string Value => "0";

    public override XPathNavigator Clone()
    {
        return new EmptyXPathNavigator();
    }

    public override bool IsSamePosition(XPathNavigator other)
    {
        throw new NotImplementedException();
    }

    public override bool MoveTo(XPathNavigator other)
    {
        throw new NotImplementedException();
    }

    public override bool MoveToFirstAttribute()
    {
        throw new NotImplementedException();
    }

    public override bool MoveToFirstChild()
    {
        throw new NotImplementedException();
    }

    public override bool MoveToFirstNamespace(XPathNamespaceScope namespaceScope)
    {
        throw new NotImplementedException();
    }

    public override bool MoveToId(string id)
    {
        throw new NotImplementedException();
    }

    public override bool MoveToNext()
    {
        throw new NotImplementedException();
    }

    public override bool MoveToNextAttribute()
    {
        throw new NotImplementedException();
    }

    public override bool MoveToNextNamespace(XPathNamespaceScope namespaceScope)
    {
        throw new NotImplementedException();
    }

    public override bool MoveToParent()
    {
        throw new NotImplementedException();
    }

    public override bool MoveToPrevious()
    {
        throw new NotImplementedException();
    }
}

/// <summary>
/// Walks the given list once, in order; the list must not change after it is wrapped, or MoveNext
/// throws.
/// </summary>
file class MyXPathNodeIterator(List<XPathNavigator> nodes) : XPathNodeIterator
{
    private readonly IEnumerator<XPathNavigator> _nodesEnumerator = nodes.GetEnumerator();

    public override XPathNavigator Current { [DebuggerStepThrough] get => _nodesEnumerator.Current; }

    /// <summary>
    /// Position is always reported as 0, not as the index of Current.
    /// </summary>
    public override int CurrentPosition { [DebuggerStepThrough] get => 0; }

    public override XPathNodeIterator Clone()
    {
        throw new NotImplementedException();
    }

    [DebuggerStepThrough]
    public override bool MoveNext()
    {
        return _nodesEnumerator.MoveNext();
    }
}
