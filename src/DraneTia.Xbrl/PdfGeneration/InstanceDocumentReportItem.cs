/*
 * Turns an instance document and its taxonomy into an ordered list of report rows: for each
 * presentation, a header row and then its elements depth-first, with every row after its parent
 * and indented by nesting level. Each row has one value slot per grouped context, keyed by the
 * group's first context Id, and exposes the slots by position through Value0 to Value9.
 * GetReportItems drives GetPresentationItems and the recursive AddElements, which descends into
 * tuple instances and fills slots from matching facts. When asked, RemoveEmptyElements then drops
 * rows whose whole subtree holds no value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Data.Linkbase;
using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Xbrl.Properties;

namespace DraneTia.Xbrl.PdfGeneration;

internal class InstanceDocumentReportItem
{
    /// <summary>
    /// Keyed by each group's first context Id; GetValue reads slots by enumeration position, so the
    /// constructor's seeding order sets the column order. Two groups with the same first Id share
    /// one slot.
    /// </summary>
    private readonly Dictionary<string, object?> _values = [];
    private bool? _isEmpty;

    /// <summary>
    /// The chained private constructor runs first. DisplayFormat is a .NET format string chosen by
    /// data type: Monetary gives "n0" (grouped, no decimals), Decimal gives "n", and Date gives
    /// "d"; Boolean, String, na and unlisted types leave it null.
    /// </summary>
    public InstanceDocumentReportItem(ValueContainer instanceDocument, IList<GroupedContext> groupedContext,
        int presentationNr, IElement element, int indent, Color color) :
        this(instanceDocument, groupedContext, presentationNr, color)
    {
        if (element == null)
        {
            throw new ArgumentNullException("element");
        }

        Element = element;
        Description = element.Description;
        Name = element.Name;
        DataTypeName = element.DataTypeName;
        Indent = indent;

        switch (DataTypeName)
        {
            case "Boolean":
            case "String":
            case "na":
                break;

            case "Decimal":
            case "Short":
                DisplayFormat = "n";
                break;

            case "Integer":
            case "Nonnegativeinteger":
            case "Monetary":
            case "Shares":
                DisplayFormat = "n0";
                break;

            case "Date":
                DisplayFormat = "d";
                break;
        }
    }

    /// <summary>
    /// Header row for a presentation: only Description is set, so Name and DataTypeName stay null
    /// and Indent stays 0.
    /// </summary>
    public InstanceDocumentReportItem(ValueContainer instanceDocument, IList<GroupedContext> groupedContext,
        int presentationNr, LinkItem item, Color color) :
        this(instanceDocument, groupedContext, presentationNr, color)
    {
        if (item == null)
        {
            throw new ArgumentNullException("item");
        }

        Description = item.Description;
    }

    private InstanceDocumentReportItem(ValueContainer instanceDocument, IList<GroupedContext> groupedContext,
        int presentationNr, Color color)
    {
        PresentationNR = presentationNr;
        // Kept as HTML color text: the header color FromArgb(204, 224, 235) becomes "#CCE0EB", and
        // the named Color.White becomes "White".
        Color = ColorTranslator.ToHtml(color);

        // Seeds every column with null so all rows share the same keys in the same order. A group
        // with no contexts makes Contexts[0] throw.
        foreach (var c in groupedContext)
        {
            _values[c.Contexts[0].Id] = null;
        }
    }

    public int PresentationNR { get; private set; }

    public string Description { get; private set; }

    private IElement Element { get; set; }

    public InstanceDocumentReportItem Parent { get; set; }

    public string Name { get; private set; }

    public string DataTypeName { get; set; }

    public string Color { get; private set; }

    public int Indent { get; private set; }
    public string DisplayFormat { get; set; }

    /// <summary>
    /// A position past the last slot yields null, and slots after the tenth have no property.
    /// </summary>
    public object Value0 => GetValue(0);

    public object Value1 => GetValue(1);

    public object Value2 => GetValue(2);

    public object Value3 => GetValue(3);

    public object Value4 => GetValue(4);

    public object Value5 => GetValue(5);

    public object Value6 => GetValue(6);

    public object Value7 => GetValue(7);

    public object Value8 => GetValue(8);

    public object Value9 => GetValue(9);

    public bool IsEmpty
    {
        get
        {
            // Computed on first read, giving empty unless some slot is non-null. The setter
            // overrides this cached result, and RemoveEmptyElements uses that to mark ancestors.
            if (!_isEmpty.HasValue)
            {
                _isEmpty = true;
                foreach (var o in _values.Values)
                {
                    if (o != null)
                    {
                        _isEmpty = false;
                    }
                }
            }

            return _isEmpty.Value;
        }
        set { _isEmpty = value; }
    }

    public static IList<InstanceDocumentReportItem> GetReportItems(InstanceDocument instanceDocument,
        IList<GroupedContext> groupedContext, bool removeEmptyElements)
    {
        var taxonomy = instanceDocument.Taxonomy;
        var reportItems = new List<InstanceDocumentReportItem>();
        GetPresentationItems(instanceDocument, groupedContext, taxonomy, reportItems);
        if (removeEmptyElements)
        {
            RemoveEmptyElements(reportItems);
        }

        return reportItems;
    }

    /// <summary>
    /// Builds an order-independent key: each scenario entry becomes "dimension=value", and a
    /// missing attribute gives "=value". The string hash codes are then summed. String hashes can
    /// differ between processes, so results only compare within one run.
    /// </summary>
    private static int GetContextHashCode(Context ctx)
    {
        var contextKeys = new List<string>();
        foreach (var instanceData in ctx.Scenarios)
        {
            var ns = (string?)instanceData.Attribute("dimension");
            contextKeys.Add($"{ns}={instanceData.Value}");
        }

        var contextHashCode = 0;
        contextKeys.Sort();
        contextKeys.ForEach(c => contextHashCode += c.GetHashCode());
        return contextHashCode;
    }

    private static int GetDimensionHashCode(InstanceDocument instanceDocument, ExplodedDomainMember domainMember)
    {
        var dimensionKeys = new List<string>();
        foreach (var dimensionElement in domainMember.Dimensions)
        {
            var axisNamespaceNameAbbr = instanceDocument.GetPrefixOfNamespace(dimensionElement.AxisNamespaceName);
            var dimensionNamespaceNameAbbr = string.Empty;
            // Index 2 is skipped when the member has no namespace: axis prefix p, axis Ax and
            // member M give "p:Ax=M"; a member prefix q gives "p:Ax=q:M".
            var dimensionKey = "{0}:{1}={3}";
            var hasChildNamespace = !string.IsNullOrEmpty(dimensionElement.NamespaceName);

            if (hasChildNamespace)
            {
                dimensionNamespaceNameAbbr = instanceDocument.GetPrefixOfNamespace(dimensionElement.NamespaceName);
                dimensionKey = "{0}:{1}={2}:{3}";
            }

            var keyOutput = string.Format(dimensionKey, axisNamespaceNameAbbr, dimensionElement.AxisName,
                dimensionNamespaceNameAbbr, dimensionElement.Name);
            dimensionKeys.Add(keyOutput);
        }

        var dimensionHashCode = 0;
        dimensionKeys.Sort();
        dimensionKeys.ForEach(c => dimensionHashCode += c.GetHashCode());
        return dimensionHashCode;
    }

    private static void GetPresentationItems(InstanceDocument instanceDocument, IList<GroupedContext> groupedContext,
        Taxonomy taxonomy, List<InstanceDocumentReportItem> reportItems)
    {
        // The header row and all rows under it share the presentation's index as presentationNr.
        // Root elements start at nesting 1.
        for (var index = 0; index < taxonomy.Presentations.Length; index++)
        {
            var presentation = taxonomy.Presentations[index];
            var r = new InstanceDocumentReportItem(instanceDocument, groupedContext, index, presentation,
                System.Drawing.Color.FromArgb(204, 224, 235));
            reportItems.Add(r);
            AddElements(reportItems, groupedContext, r, instanceDocument, index, presentation.RootElements, 1);
        }
    }

    private static void RemoveEmptyElements(List<InstanceDocumentReportItem> reportItems)
    {
        //Pass1 markeer elementen met een value als not-empty
        foreach (var instanceDocumentPrintItem in reportItems)
        {
            // Each row's own result is computed here before its descendants override it. A row
            // with a value clears the flag on every ancestor up to the header row.
            if (!instanceDocumentPrintItem.IsEmpty)
            {
                var parent = instanceDocumentPrintItem.Parent;
                while (parent != null)
                {
                    parent.IsEmpty = false;
                    parent = parent.Parent;
                }
            }
        }

        //Pass2 onthoud alle lege elementen
        //Een element is alleen leeg als er geen kinderen met waarden in zitten
        //De opbouw in reportItems zit zo in elkaar dat een child item altijd achter een parent item aan komt, dus het is veilig om op deze manier het overbodige te verwijderen.
        for (var i = reportItems.Count - 1; i >= 0; i--)
        {
            // Walking backwards keeps the indices still to be visited valid after a removal.
            var instanceDocumentPrintItem = reportItems[i];
            if (instanceDocumentPrintItem.IsEmpty)
            {
                reportItems.Remove(instanceDocumentPrintItem);
            }
        }
    }

    /// <summary>
    /// instanceDocument is this level's value source: the whole document at the top, and a tuple
    /// occurrence's contents inside a tuple.
    /// </summary>
    private static void AddElements(List<InstanceDocumentReportItem> result, IList<GroupedContext> groupedContext,
        InstanceDocumentReportItem parent, ValueContainer instanceDocument, int presentationNr,
        IEnumerable<IElement> elements, int nesting)
    {
        foreach (var element in elements)
        {
            var addedTuplesReported = false;
            var elementXName = element.XName;
            var item = new InstanceDocumentReportItem(instanceDocument, groupedContext, presentationNr, element, nesting,
                System.Drawing.Color.White)
            {
                Parent = parent
            };

            result.Add(item);

            //zijn er tuples in te vinden?
            if (instanceDocument != null && element.IsTuple())
            {
                // Each match is one tuple occurrence and adds a full set of child rows, read from
                // that occurrence's values. The foreach cast requires every match to be a
                // TupleValueItem.
                var tupleInstances = instanceDocument.Values.Where(v => v.Element.XName == elementXName).ToList();
                if (tupleInstances.Count > 0)
                {
                    foreach (TupleValueItem tupleInstance in tupleInstances)
                    {
                        //subrapport toevoegen
                        AddElements(result, groupedContext, item, tupleInstance.Value, presentationNr, element.Children,
                            nesting + 1);
                        addedTuplesReported = true;
                    }
                }
                else
                {
                    //er zijn geen tuples gevonden met de tagnaam
                    //We gaan alsnog met TupleValueItem sub-rapporteren om
                    //te kijken of er daaronder nog gegevens zitten, als dat zo is worden de gegevens ook gesubrapporteerd.
                    var tupleValueItem = new TupleInstance((Taxonomy)null, null, null);
                    AddElements(result, groupedContext, item, tupleValueItem, presentationNr, element.Children, nesting + 1);
                    addedTuplesReported = true;
                }
            }

            // Reached when the element was not expanded as a tuple. Tuple rows keep their null
            // slots.
            if (!addedTuplesReported)
            {
                var valueItems = instanceDocument.Values.Where(v => v.Element.XName == elementXName).ToList();

                if (valueItems.Count > 0)
                {
                    //voor iedere context moet een kolom opgemaakt worden
                    foreach (var ctx in groupedContext)
                    {
                        object existingValue = null;
                        foreach (var context in ctx.Contexts)
                        {
                            // Only the first fact per context counts, and facts that are not
                            // InstanceValueItem are ignored.
                            var valueItem = valueItems.FirstOrDefault(v => v.Context == context) as InstanceValueItem;
                            if (valueItem != null)
                            {
                                if (existingValue == null)
                                {
                                    existingValue = valueItem.ReportValue;
                                }
                                //Double entry issue:
                                else
                                {
                                    // With group {A, B}, a fact in A only shows A's ReportValue,
                                    // but facts in both show the double-entry text.
                                    existingValue = Resources.PdfDoubleEntry;
                                }
                            }
                        }

                        item._values[ctx.Contexts[0].Id] = existingValue;
                    }
                }

                // Children are walked even when this element has no facts, so values deeper down
                // still appear.
                AddElements(result, groupedContext, item, instanceDocument, presentationNr, element.Children, nesting + 1);
            }
        }
    }

    private object GetValue(int index)
    {
        object value = null;
        if (_values.Count > 0 && _values.Count > index)
        {
            var keyValuePair = _values.Skip(index).First();
            value = keyValuePair.Value;
        }

        // Text that parses as a boolean (case-insensitive "true" or "false") is shown as Ja/Nee.
        // Other text, such as the double-entry marker, passes through unchanged.
        if (value != null && DataTypeName == "Boolean" && bool.TryParse(value.ToString(), out var b))
        {
            value = b ? "Ja" : "Nee";
        }

        return value;
    }
}
