/*
 * Supplies the XPath context that maps prefixed function names to rule function objects and looks
 * up variables by prefix and name. It also carries the context-name map and the list of used
 * element names, which those functions read and fill.
 */
namespace DraneTia.Xbrl.Data.Validation.XsltFunctions;

public class XbrlXsltContext : System.Xml.Xsl.XsltContext
{
    public XbrlXsltContext()
    {
        Variables = [];
    }

    /// <summary>
    /// Maps a context name used in rules to the contextRef id that facts must carry.
    /// </summary>
    public Dictionary<string, string>? ContextGroup { get; set; }
    public List<XsltContextVariable> Variables { get; private set; }

    /// <summary>
    /// Functions append node names here, so it must be set before any expression is evaluated.
    /// </summary>
    public List<string>? ElementsUsed { get; set; }

    public override bool Whitespace => false;

    public override int CompareDocument(string? baseUri, string? nextbaseUri)
    {
        return string.CompareOrdinal(baseUri, nextbaseUri);
    }

    public override bool PreserveWhitespace(System.Xml.XPath.XPathNavigator node)
    {
        return false;
    }

    public override System.Xml.Xsl.IXsltContextFunction ResolveFunction(string prefix, string name, System.Xml.XPath.XPathResultType[] argTypes)
    {
        System.Xml.Xsl.IXsltContextFunction? result = null;
        // Matching is by namespace URI, so any prefix bound to the right URI resolves the same
        // functions.
        var ns = LookupNamespace(prefix);
        if (ns == "http://sbr-xbrl.org/2008/standard-validation-rules")
        {
            result = name switch
            {
                "getUnit" => new GetUnitFunction(),
                "getItemFactForContext" => new GetItemFactForContextFunction(),
                "getItemFactForContextOrZero" => new GetItemFactForContextOrZeroFunction(),
                "getItemFactsForContextOrZero" => new GetItemFactsForContextOrZeroFunction(),
                "getItemFactsForContextsOrZero" => new GetItemFactsForContextsOrZeroFunction(),
                "getItemFactsOrZero" => new GetItemFactsOrZero(),
                "date" => new DateFunction(),
                "maximum" => new MaximumFunction(),
                "minimum" => new MinimumFunction(),
                "testPattern" => new TestPatternFunction(),
                _ => result
            };
        }
        else if (ns == "http://www.w3.org/2005/xpath-functions" && name == "matches")
        {
            result = new MatchesFunction();
        }

        // An unknown name or namespace fails when the function is resolved, not later when it is
        // called.
        if (result == null)
        {
            throw new ArgumentException("Unkown XSLT function", name);
        }

        return result;
    }

    public override System.Xml.Xsl.IXsltContextVariable ResolveVariable(string prefix, string name)
    {
        // Returns null when nothing matches; more than one variable with the same prefix and name
        // makes SingleOrDefault throw.
        return Variables.SingleOrDefault(v => v.Prefix == prefix && v.Name == name)!;
    }
}
