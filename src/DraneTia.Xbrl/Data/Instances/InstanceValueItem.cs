/*
 * Holds one simple fact: its value with unit, decimals or precision, and the footnotes attached to
 * it. The numeric helpers first derive a significant-digit count in InferredPrecision. They then
 * round or truncate the absolute value to that many digits by rewriting it in 28-digit scientific
 * notation, and put the sign back at the end. CreateXElement writes the fact and
 * CreateFootnoteArcs writes a locator and an arc per footnote, both keyed on the fact's Id.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using DraneTia.Xbrl.Data.Linkbase;
using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Xbrl.Data.Xml;

#endregion

namespace DraneTia.Xbrl.Data.Instances;

internal sealed class InstanceValueItem : ValueItem
{
    /// <summary>
    /// Static, so footnote labels keep counting up across every item and every CreateFootnoteArcs
    /// call instead of restarting per document.
    /// </summary>
    private static int _lastId;
    private List<Footnote> _footnotes = [];

    public InstanceValueItem(InstanceDocument instanceDocument) : base(instanceDocument)
    {
    }

    public object Value { get; set; }

    public Unit Unit { get; set; }

    public string Decimals { get; set; }

    public bool IsPercentage { get; set; }

    public string Precision { get; set; }

    /// <summary>
    /// Precision wins when set, with INF taken as 28, the digit count of a decimal; otherwise it is
    /// the integral digit count of the absolute value plus Decimals. Unparsable text counts as 0
    /// and negatives are raised to 0, and at 0 the rounding helpers leave the value alone.
    /// </summary>
    public int InferredPrecision
    {
        get
        {
            var precision = 0;
            if (Precision != null)
            {
                if (Precision == "INF")
                {
                    precision = 28;
                }
                else
                {
                    int.TryParse(Precision, out precision);
                }
            }
            else
            {
                if (int.TryParse(Decimals, out var decimals))
                {
                    // Value must hold a boxed decimal or this unboxing cast throws. Example: Value
                    // 1234.56 with Decimals 2 gives four integral digits, so precision 6; Decimals
                    // -2 gives 2; Value 0.05 with Decimals 2 counts no integral digits and gives
                    // 2; Decimals INF does not parse, so precision stays 0.
                    var integral = Math.Floor(Math.Abs((decimal)Value));
                    var integralLength = 0;
                    if (integral != 0)
                    {
                        integralLength = integral.ToString(System.Globalization.CultureInfo.InvariantCulture).Length;
                    }

                    precision = integralLength + decimals;
                }
            }

            precision = Math.Max(precision, 0);
            return precision;
        }
    }

    public object ReportValue
    {
        get
        {
            if (IsPercentage)
            {
                // A stored ratio is reported as a percentage, e.g. 0.125 becomes 12.5.
                return (decimal)Value * 100;
            }

            return Value;
        }
    }

    public decimal PrecisionValue
    {
        get
        {
            return GetPrecisionValue(InferredPrecision);
        }
    }

    public decimal RoundPrecisionValue
    {
        get
        {
            return GetRoundPrecisionValue(InferredPrecision);
        }
    }

    public Footnote[] Footnotes => _footnotes.ToArray();

    /// <summary>
    /// The base call registers the footnote with the instance document; the local list is what
    /// drives the id attribute and the arcs written for this fact.
    /// </summary>
    public override void AddFootnote(Footnote footNote)
    {
        base.AddFootnote(footNote);
        _footnotes.Add(footNote);
    }

    internal override XElement CreateXElement()
    {
        var value = XbrlConvert.ToXmlValue(Value, Element);
        var result = new XElement(Element.XName, value);

        // An id is written only when footnotes exist, because the locators from CreateFootnoteArcs
        // point at "#" plus this Id.
        if (_footnotes.Count > 0)
        {
            result.Add(new XAttribute("id", Id));
        }

        result.Add(new XAttribute("contextRef", Context.Id));

        if (Unit != null)
        {
            result.Add(new XAttribute("unitRef", Unit.Id));
        }

        if (Decimals != null)
        {
            result.Add(new XAttribute("decimals", Decimals));
        }

        if (Precision != null)
        {
            result.Add(new XAttribute("precision", Precision));
        }

        if (IsNill)
        {
            result.Add(new XAttribute(Namespaces.Xsi + "nil", true));
        }

        return result;
    }

    /// <summary>
    /// For each footnote, a locator with a fresh label points at this fact and an arc links that
    /// label to the footnote's own label with the fact-footnote arcrole; the footnote resources
    /// themselves are not written here.
    /// </summary>
    internal override List<XElement> CreateFootnoteArcs()
    {
        List<XElement> result = [];
        foreach (Footnote footnote in _footnotes)
        {
            _lastId++;
            string footNoteFromId = $"footnote{_lastId.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
            var locNode = new XElement(Namespaces.Linkbase + "loc");
            locNode.Add(new XAttribute(Namespaces.Xlink + "label", footNoteFromId));
            locNode.Add(new XAttribute(Namespaces.Xlink + "href", "#" + Id));
            locNode.Add(new XAttribute(Namespaces.Xlink + "type", "locator"));
            result.Add(locNode);

            var footNoteArcNode = new XElement(Namespaces.Linkbase + "footnoteArc");
            footNoteArcNode.Add(new XAttribute(Namespaces.Xlink + "from", footNoteFromId));
            footNoteArcNode.Add(new XAttribute(Namespaces.Xlink + "to", footnote.Label));
            footNoteArcNode.Add(new XAttribute(Namespaces.Xlink + "type", "arc"));
            footNoteArcNode.Add(new XAttribute(Namespaces.Xlink + "arcrole", ArcRoles.FactFootnote));
            result.Add(footNoteArcNode);
        }

        return result;
    }

    /// <summary>
    /// The fact's value and the argument are both rounded to this fact's inferred precision before
    /// comparing, so differences past the reported digits count as equal: Value 1234.4 with
    /// Decimals 0 has precision 4, and comparing with 1234.2 rounds both to 1234 and returns 0.
    /// </summary>
    internal int CompareTo(decimal value)
    {
        var d1 = GetRoundPrecisionValue(InferredPrecision);
        var d2 = GetRoundPrecisionValue(value, InferredPrecision);

        return d1.CompareTo(d2);
    }

    /// <summary>
    /// With precision 0 or less the value comes back unchanged. Otherwise the absolute value is
    /// written as d.ddd…e±x, its digits are joined into a mantissa 0.dddd…, and that mantissa is
    /// rounded to precision places with Math.Round's default to-even rule.
    /// </summary>
    private static decimal GetRoundPrecisionValue(decimal value, int precision)
    {
        var result = value;
        if (precision > 0)
        {
            var split = Math.Abs(result).ToString("e27", System.Globalization.CultureInfo.InvariantCulture)
                .Split('.', 'e');
            var rounded = Math.Round(decimal.Parse("0." + split[0] + split[1], System.Globalization.CultureInfo.InvariantCulture), precision);
            var resultSplit = rounded.ToString("e27", System.Globalization.CultureInfo.InvariantCulture).Split('.', 'e');

            // rounded is 0.d... (exponent -1), or 1 (exponent 0) when it rounded up: shift the value's exponent by that
            var exponent = int.Parse(split[2], System.Globalization.CultureInfo.InvariantCulture) + int.Parse(resultSplit[2], System.Globalization.CultureInfo.InvariantCulture) + 1;
            // Example: 1234.5 at precision 3 gives mantissa 0.12345, rounded 0.123, written
            // 1.23e-1; exponent 3 + (-1) + 1 = 3, so 1230. 9996 at precision 3 rounds up to 1,
            // giving exponent 3 + 0 + 1 = 4 and 10000.
            result = decimal.Parse($"{resultSplit[0]}.{resultSplit[1]}e{exponent}", NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture);
            if (value < 0)
            {
                result = 0 - result;
            }
        }

        return result;
    }

    /// <summary>
    /// Truncates to precision significant digits. The mantissa 0.dddd… is scaled by 10^precision
    /// and cut to a whole number of precision digits, which is then rebuilt with the value's
    /// original exponent. Example: 1234.5 at precision 3 gives 123.45, truncated to 123, written
    /// 1.23 and rebuilt with exponent 3 as 1230.
    /// </summary>
    private decimal GetPrecisionValue(int precision)
    {
        var result = (decimal)Value;
        if (precision > 0)
        {
            var split = Math.Abs(result).ToString("e27", System.Globalization.CultureInfo.InvariantCulture)
                .Split('.', 'e');
            var truncated = Math.Truncate(decimal.Parse("0." + split[0] + split[1], System.Globalization.CultureInfo.InvariantCulture) *
                                          (decimal)Math.Pow(10, precision));
            var resultSplit = truncated.ToString("e27", System.Globalization.CultureInfo.InvariantCulture).Split('.', 'e');

            result = decimal.Parse($"{resultSplit[0]}.{resultSplit[1]}e{split[2]}", NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture);

            if ((decimal)Value < 0)
            {
                result = 0 - result;
            }
        }

        return result;
    }

    private decimal GetRoundPrecisionValue(int precision)
    {
        return GetRoundPrecisionValue((decimal)Value, precision);
    }
}
