/*
 * Implements the XPath extension that keeps the facts whose contextRef is one of several context
 * roles, then hands them to the shared GetItems with the or-zero flag set. Each argument after the
 * first is mapped to a context id through the context group. The matching facts are collected and
 * wrapped in a small list iterator, because GetItems takes an XPathNodeIterator.
 */
using System.Xml.XPath;
using System.Xml.Xsl;

namespace DraneTia.Xbrl.Data.Validation.XsltFunctions;

/// <summary>
/// getItemFactsForContextsOrZero(facts, 'role', 'role', ...): the facts in any of those roles' contexts, a single 0 where there is none.
/// </summary>
internal class GetItemFactsForContextsOrZeroFunction : XsltContextFunction
{
    public override object Invoke(XsltContext xsltContext, object[] args, XPathNavigator docContext)
    {
        var myContext = (XbrlXsltContext)xsltContext;
        var contexts = args.Skip(1).Select(arg => myContext.ContextGroup![ArgToString(myContext, arg)]).ToList();
        List<XPathNavigator> facts = [];
        foreach (XPathNavigator item in (XPathNodeIterator)args[0])
        {
            if (contexts.Contains(item.GetAttribute("contextRef", string.Empty)))
            {
                // The node iterator may reuse one navigator for every node it visits. Without
                // Clone, every list entry could end up on the last node.
                facts.Add(item.Clone());
            }
        }

        return GetItems(myContext, new NodeListIterator(facts), true);
    }
}

/// <summary>
/// Iterates over a list of nodes.
/// </summary>
file class NodeListIterator(List<XPathNavigator> nodes) : XPathNodeIterator
{
    private int _position;

    /// <summary>
    /// Position 0 means before the first node, so Current is null until MoveNext is called. After n
    /// calls, Current is nodes[n-1].
    /// </summary>
    public override XPathNavigator Current => _position > 0 ? nodes[_position - 1] : null;

    public override int CurrentPosition => _position;

    public override XPathNodeIterator Clone() => new NodeListIterator(nodes) { _position = _position };

    public override bool MoveNext()
    {
        // Once the position reaches the count, MoveNext keeps returning false. An empty list
        // therefore yields no nodes at all.
        if (_position < nodes.Count)
        {
            _position++;
            return true;
        }

        return false;
    }
}
